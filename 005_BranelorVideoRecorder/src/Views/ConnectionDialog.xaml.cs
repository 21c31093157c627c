/*
 * Window that hands itself and the remote connection to its view model, scrolls the log list to
 * its newest entry on request, and tells the view model when it closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Branelor.VideoRecorder.RemoteConnection;
using Branelor.VideoRecorder.ViewModels;

namespace Branelor.VideoRecorder.Views
{
    /// <summary>
    /// Interaction logic for ConnectionDialog.xaml
    /// </summary>
    public partial class ConnectionDialog : Window, IConnectionDialog
    {
        /// <summary>
        /// SetDialog runs only if DataContext is a ConnectionDialogViewModel after
        /// InitializeComponent.
        /// </summary>
        public ConnectionDialog(RemoteConnection.RemoteConnection remote)
        {
            InitializeComponent();
            (DataContext as ConnectionDialogViewModel)?.SetDialog(this, remote);
        }

        private void ButtonClick_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void UpdateLog()
        {
            // BeginInvoke queues the scroll on the UI thread, so any thread can call this, and it
            // returns before the scroll happens.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                LogBox.Items.MoveCurrentToLast();
                LogBox.ScrollIntoView(LogBox.Items.CurrentItem);
            }));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            (DataContext as ConnectionDialogViewModel)?.Closing();
        }
    }
}
