using System;
using System.Windows;
using Branelor.VideoRecorder.ViewModels;

namespace Branelor.VideoRecorder.Views
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        private readonly AboutDialogViewModel viewModel = new AboutDialogViewModel();
        private readonly LicenseManager licenseManager;
        private readonly CameraManager cameraManager;
        private readonly RemoteConnection.RemoteConnection remote;

        /// <summary>Raised when the user asks for an update check.</summary>
        public event EventHandler EvtCheckForUpdate;

        /// <summary>Initializes a new instance of the <see cref="AboutDialog"/> class.</summary>
        /// <param name="aboutTexts">The cameras' about texts.</param>
        /// <param name="licenseManager">The licenses the license dialog shows.</param>
        /// <param name="cameraManager">The cameras the license dialog shows.</param>
        /// <param name="remote">The connection to the Suite, or null.</param>
        /// <param name="softwareUpdateAvailable">Whether a newer version was found.</param>
        internal AboutDialog(string aboutTexts, LicenseManager licenseManager, CameraManager cameraManager, RemoteConnection.RemoteConnection remote, bool softwareUpdateAvailable)
        {
            this.InitializeComponent();
            this.licenseManager = licenseManager;
            this.cameraManager = cameraManager;
            this.remote = remote;
            this.AboutText.Text = aboutTexts;
            if (softwareUpdateAvailable)
            {
                this.UpdateAvailableText.Text = MultiLanguageResource.GetString("UpdateAvailable");
                this.UpdateAvailableText.Visibility = Visibility.Visible;
            }

            if (remote != null)
            {
                this.viewModel.AttachRemoteConnection(remote);
            }

            this.DataContext = this.viewModel;
        }

        private void OnLicenses(object sender, RoutedEventArgs e)
        {
            var dialog = new LicenseDialog();
            dialog.SetLicense(this.licenseManager, this.cameraManager);
            dialog.ShowDialog();
        }

        private void OnCheckForUpdate(object sender, RoutedEventArgs e)
        {
            this.EvtCheckForUpdate?.Invoke(this, EventArgs.Empty);
        }

        private void OnClosed(object sender, EventArgs e)
        {
            if (this.remote != null)
            {
                this.viewModel.DetachRemoteConnection();
            }
        }
    }
}
