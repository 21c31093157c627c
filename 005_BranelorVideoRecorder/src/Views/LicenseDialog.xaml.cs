/*
 * Dialog bound to a LicenseDialogViewModel. Callers fill it with SetLicense before ShowDialog, and
 * the Import button passes a chosen license file to the same view model.
 */
using System.Windows;
using Microsoft.Win32;
using Branelor.VideoRecorder.ViewModels;

namespace Branelor.VideoRecorder.Views
{
    /// <summary>
    /// Interaction logic for LicenseDialog.xaml
    /// </summary>
    public partial class LicenseDialog : Window
    {
        private readonly LicenseDialogViewModel viewModel = new LicenseDialogViewModel();

        public LicenseDialog()
        {
            InitializeComponent();
            // The view model is readonly, so the bindings keep pointing at the one object that
            // SetLicense and the import later fill.
            DataContext = viewModel;
        }

        /// <summary>
        /// Fills the dialog from the given license manager and camera manager.
        /// </summary>
        internal void SetLicense(LicenseManager licenseManager, CameraManager cameraManager)
        {
            viewModel.Initialize(licenseManager, cameraManager);
        }

        private void ButtonClick_Import(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog { Filter = "License files|*.lic" };
            // ShowDialog returns bool?, and only true imports, so a cancelled dialog imports
            // nothing.
            if (ofd.ShowDialog(this) == true)
            {
                viewModel.ImportLicenseFile(ofd.FileName);
            }
        }
    }
}
