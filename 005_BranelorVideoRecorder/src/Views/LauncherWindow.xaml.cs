/*
 * Implements ILauncherView for the launcher window: it sets which cameras are selected in
 * CameraList, shows error boxes and signals available updates. The update and shutdown methods run
 * their work on the window's UI thread through its Dispatcher. ShowUpdateAvailable queues the
 * change and returns at once, while ShowUpdateDialog and ForceShutdown block the caller until the
 * UI thread has run them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Branelor.VideoRecorder.ViewModels;
using Branelor.WebUpdate;
using Branelor.WebUpdate.Dialog;

namespace Branelor.VideoRecorder.Views
{
    /// <summary>
    /// Interaction logic for LauncherWindow.xaml
    /// </summary>
    public partial class LauncherWindow : Window, ILauncherView
    {
        /// <summary>Initializes a new instance of the <see cref="LauncherWindow"/> class.</summary>
        public LauncherWindow()
        {
            this.InitializeComponent();
        }

        /// <inheritdoc />
        public void SetSelected(IEnumerable<LauncherCameraViewModel> cameras)
        {
            // Clearing first makes the selection exactly the given cameras instead of adding to an
            // earlier one; an empty sequence leaves nothing selected.
            this.CameraList.SelectedItems.Clear();
            foreach (LauncherCameraViewModel camera in cameras)
            {
                this.CameraList.SelectedItems.Add(camera);
            }
        }

        /// <inheritdoc />
        public void ShowError(string message, string title)
        {
            // MessageBoxImage.Hand shows the same stop-sign icon as Error.
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <inheritdoc />
        public void ShowUpdateAvailable()
        {
            // Thread: needs async call
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Alpha 255 makes the green fully opaque.
                this.AboutButton.Background = new SolidColorBrush(Color.FromArgb(255, 20, 200, 20));
                this.AboutButton.ToolTip = MultiLanguageResource.GetString("UpdateAvailable");
            }));
        }

        /// <inheritdoc />
        public bool ShowUpdateDialog(Branelor.WebUpdate.WebUpdate update, UpdateInfo result)
        {
            // Thread: needs main ui thread
            return this.Dispatcher.Invoke(() => update.ShowDialogWithCheckResult(result, true, (IUpdateCheckDialog)null));
        }

        /// <inheritdoc />
        public void ForceShutdown()
        {
            // Invoke blocks the calling thread until Shutdown has run on the UI thread.
            this.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }
    }
}
