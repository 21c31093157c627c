using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Branelor.VideoRecorder.RemoteConnection;
using Branelor.VideoRecorder.Views;
using WpfTools.MVVM;

namespace Branelor.VideoRecorder.ViewModels
{
    /// <summary>AboutDialogViewModel.</summary>
    /// <seealso cref="ViewModelBase" />
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Common root concept with multiple inheritance")]
    internal class AboutDialogViewModel : ViewModelBase
    {
        private bool suiteIsConnected;
        private RemoteConnection.RemoteConnection remote;

        /// <summary>Gets or sets a value indicating whether [suite is connected].</summary>
        /// <value><c>true</c> if [suite is connected]; otherwise, <c>false</c>.</value>
        public bool SuiteIsConnected
        {
            get
            {
                return this.suiteIsConnected;
            }

            set
            {
                this.suiteIsConnected = value;
                this.OnChanged("SuiteIsConnected");
            }
        }

        /// <summary>Gets or sets the command that shows the connection log.</summary>
        /// <value>The command show log.</value>
        [SuppressMessage("Microsoft.Design", "CA1061:DoNotHideBaseClassMethods", Justification = "Common root concept")]
        public ICommand CmdShowLog { get; set; }

        /// <summary>Initializes a new instance of the <see cref="AboutDialogViewModel"/> class.</summary>
        public AboutDialogViewModel()
        {
            // Showing the log is always enabled.
            this.CmdShowLog = new ActionCommand(this.OnCmdShowLog, this.CanCmdShowLog);
        }

        /// <summary>Attaches the remote.</summary>
        /// <param name="remote">The remote.</param>
        public void AttachRemoteConnection(RemoteConnection.RemoteConnection remote)
        {
            this.remote = remote;
            // The handler stays subscribed until DetachRemoteConnection; attaching twice without
            // detaching would subscribe twice.
            remote.EvtState += this.OnRemoteStateChanged;
            // Takes the current state right away, so the display is correct before the first state
            // event arrives.
            this.SuiteIsConnected = remote.State == RemoteConnection.RemoteConnection.enState.Connected;
        }

        /// <summary>Called when [log].</summary>
        /// <param name="param">The parameter.</param>
        private void OnCmdShowLog(object param)
        {
            // Each execution opens another non-modal connection dialog; with no connection
            // attached, a null remote is passed in.
            var dialog = new ConnectionDialog(this.remote);
            dialog.Show();
        }

        /// <summary>Determines whether [can execute cmd log] [the specified parameter].</summary>
        /// <param name="param">The parameter.</param>
        /// <returns><c>true</c> if this instance [can execute cmd log] the specified parameter; otherwise, <c>false</c>.</returns>
        private bool CanCmdShowLog(object param)
        {
            return true;
        }

        public void DetachRemoteConnection()
        {
            // This must only be called after AttachRemoteConnection, because remote is null before
            // that.
            this.remote.EvtState -= this.OnRemoteStateChanged;
        }

        private void OnRemoteStateChanged(object sender, RemoteConnection.RemoteConnection.StateEventArgs e)
        {
            // Any state other than Connected counts as disconnected.
            this.SuiteIsConnected = e.State == RemoteConnection.RemoteConnection.enState.Connected;
        }
    }
}
