using System.Windows;
using Branelor.VideoRecorder.ViewModels;
using Branelor.VideoRecorder.Views;

namespace Branelor.VideoRecorder
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Opens the launcher. The program ends when the launcher can't start or, as the launcher
        /// is the main window, when it closes.
        /// </summary>
        private void OnStartup(object sender, StartupEventArgs e)
        {
            var viewModel = new LauncherViewModel();
            var window = new LauncherWindow { DataContext = viewModel };
            viewModel.View = window;
            if (!viewModel.Initialize())
            {
                this.Shutdown();
                return;
            }

            window.Closed += (s, args) => viewModel.Finish();
            window.Show();
        }
    }
}
