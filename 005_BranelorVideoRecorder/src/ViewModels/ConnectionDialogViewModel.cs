using System.Collections.Specialized;
using Branelor.ProcessCommunication;
using Branelor.VideoRecorder.Views;
using WpfTools.MVVM;

namespace Branelor.VideoRecorder.ViewModels
{
    /// <summary>Shows the log of a remote connection in a connection dialog.</summary>
    /// <seealso cref="ViewModelBase" />
    internal class ConnectionDialogViewModel : ViewModelBase
    {
        private IConnectionDialog dialog;
        private CommunicationLog entries;

        /// <summary>Gets the log entries of the connection.</summary>
        /// <value>The entries; null without a connection.</value>
        public CommunicationLog Entries
        {
            get
            {
                return this.entries;
            }

            private set
            {
                this.entries = value;
                this.OnChanged("Entries");
            }
        }

        /// <summary>Shows the log of the connection and lets the dialog follow each new entry.</summary>
        /// <param name="dialog">The dialog.</param>
        /// <param name="remote">The connection; may be null.</param>
        public void SetDialog(IConnectionDialog dialog, RemoteConnection.RemoteConnection remote)
        {
            this.dialog = dialog;
            this.Entries = remote?.Log;
            if (this.Entries != null)
            {
                this.Entries.CollectionChanged += this.OnLogChanged;
            }
        }

        /// <summary>Stops following the log when the dialog closes.</summary>
        public void Closing()
        {
            if (this.Entries != null)
            {
                this.Entries.CollectionChanged -= this.OnLogChanged;
            }
        }

        private void OnLogChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.dialog.UpdateLog();
        }
    }
}
