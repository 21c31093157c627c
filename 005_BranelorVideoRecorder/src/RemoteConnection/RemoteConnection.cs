/*
 * Wraps a pipe server that talks to a remote suite process, tracks whether it is connected, and
 * passes the suite's events on to its own subscribers. Initialize must run before StartServer: it
 * tears down any previous server and communicator subscriptions, then builds a new PipeServer
 * around the given SuiteCommunicator. StartServer runs the server's Start on a background task and
 * sets State from the result. Server state and error events feed setState and a bounded reconnect
 * loop. Communicator events for file names and recording starts are raised again with this object
 * as sender, and log entries are added through the WPF dispatcher.
 */
using Branelor.ProcessCommunication;
using Branelor.ProcessCommunication.Pipes;
using Branelor.VideoControl.Sync;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

/// <summary>
/// This class implements two way communication between a server and the VideoControl
/// </summary>
namespace Branelor.VideoRecorder.RemoteConnection
{
    public class RemoteConnection : IDisposable
    {
        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(string message) { Message = message; }
            public string Message { get; set; }
        }

        public class StateEventArgs : EventArgs
        {
            public StateEventArgs( enState state) { State = state; }
            public enState State { get; set; }
        }

        public enum enState
        {
            Connected = 0,
            Disconnected = 1,
        }

        #region Properties
        /// <summary>
        /// Counts reconnect attempts since the last successful StartServer; it goes back to zero on
        /// success and is compared with MaxReconnectAttempts in OnSenderError.
        /// </summary>
        private int retryCount = 0;
        public CommunicationLog Log { get; set; }
        public IVideoCommunicationProtocol Communicator { get; set; }
        public IClientServer Server { get; set; }
        public int MaxReconnectAttempts { get; set; }
        public enState State { get; private set; }
        public bool IsConnected
        {
            // The null-conditional comparison makes this false before Initialize has created a
            // server.
            get { return Server?.IsConnected == true; }
        }
        /// <summary>
        /// Set by Dispose; OnSenderError checks it so that errors arriving after teardown neither
        /// log nor reconnect.
        /// </summary>
        private bool disposed = false;
        #endregion

        #region Constructor
        public RemoteConnection()
        {
            MaxReconnectAttempts = 3;
            State = enState.Disconnected;
            Log = new CommunicationLog();
        }
        #endregion

        #region Evt Error
        /// <summary>
        /// occures, when there is an error
        /// </summary>
        public event EventHandler<ErrorEventArgs> EvtError;
        #endregion

        #region Evt State
        /// <summary>
        /// Occures when the connection state has changed
        /// </summary>
        public event EventHandler<StateEventArgs> EvtState;
        #endregion


        #region Evt SuiteReceivedFileName
        /// <summary>
        /// Raised when the filename to be used by video control has been received from suite.
        /// </summary>
        public event EventHandler EvtSuiteReceivedFilename;

        #endregion

        #region Evt SuiteRecordingStarted
        /// <summary>
        /// Raised when suite has started a recording.
        /// </summary>
        public event EventHandler<Branelor.VideoRecorder.RemoteConnection.SuiteCommunicator.RecordingStartedEventArgs> EvtSuiteRecordingStarted;
        #endregion

        #region method Initialize
        /// <summary>
        /// Initializes this this communication object. 
        /// Must be called before the server can be started
        /// </summary>
        public void Initialize(SuiteCommunicator communicator)
        {
            // Handlers are detached before the old server is closed and disposed, so repeated
            // Initialize calls do not leave the old server's events wired to this object.
            if (Server != null)
            {
                Server.EvtError -= OnSenderError;
                Server.EvtState -= OnSenderState;

                if (Server.IsConnected == true)
                    Server.Close(true);

                Server.Dispose();
            }

            // The previous communicator's handlers are removed so its events no longer reach this
            // object once it is replaced.
            if (Communicator != null)
            {
                ((SuiteCommunicator)Communicator).EvtReceivedFileName -= onReceivedFileName;
                ((SuiteCommunicator)Communicator).EvtRecordingStarted -= onRecordingStarted;
            }

            Communicator = communicator;
            communicator.EvtReceivedFileName += onReceivedFileName;
            communicator.EvtRecordingStarted += onRecordingStarted;

            // A fresh server is built on every Initialize call, and its handlers are attached only
            // after construction.
            var cConfig = new PipeServerConfig("VideoControlIO", PipeNames.VideoControlIncoming, PipeNames.VideoControlOutgoing, -1);
            Server = new PipeServer(communicator, cConfig );
            Server.EvtError += OnSenderError;
            Server.EvtState += OnSenderState;
        }
        #endregion

        #region events OnRecordingStarted
        private void onRecordingStarted(object sender, Branelor.VideoRecorder.RemoteConnection.SuiteCommunicator.RecordingStartedEventArgs e)
        {
            RaiseRecordingStarted(e);
        }
        internal void RaiseRecordingStarted(Branelor.VideoRecorder.RemoteConnection.SuiteCommunicator.RecordingStartedEventArgs e)
        {
            EvtSuiteRecordingStarted?.Invoke(this, e);
        }
        #endregion

        #region events onReceivedFileName
        private void onReceivedFileName(object sender, EventArgs e)
        {
            EvtSuiteReceivedFilename?.Invoke(this, e);
        }
        #endregion

        #region events onSenderState
        private void OnSenderState(object sender, Branelor.ProcessCommunication.StateEventArgs e)
        {
            // Every library state other than Connected maps to Disconnected.
            setState(e.State == Branelor.ProcessCommunication.enState.Connected ? enState.Connected : enState.Disconnected);
        }
        #endregion

        #region method setState
        private void setState(enState state)
        {
            // State is assigned before EvtState fires, so handlers reading State see the new
            // value.
            State = state;

            EvtState?.Invoke(this, new StateEventArgs(state));
        }
        #endregion

        #region events onSenderError
        /// <summary>
        /// Being async void, any exception from the awaited StartServer goes to the synchronization
        /// context and not back to whoever raised the event.
        /// </summary>
        private async void OnSenderError(object sender, Branelor.ProcessCommunication.ErrorEventArgs e)
        {
            if (!disposed)
            {
                WriteToLog("Remote Communication Error: " + e.Message, LogEntry.enType.Warning);

                // Only these two codes lead to a reconnect; other errors are just logged. With
                // MaxReconnectAttempts at 3, the first three such errors since the last success
                // each restart the server, and the fourth raises EvtError instead.
                if (e.ErrorCode == enErrorCode.InitializationAborted || e.ErrorCode == enErrorCode.PipeClientDisconnected)
                {
                    setState(enState.Disconnected);

                    if (retryCount < MaxReconnectAttempts)
                    {
                        retryCount++;
                        await StartServer();
                        
                    }
                    else
                    {
                        raiseError("Client Disconnected. Error: " + e.Message);
                    }
                }
            }
        }
        #endregion

        #region method StartServer
        /// <summary>
        /// Try to connect to the remote client
        /// </summary>
        public async Task StartServer()
        {
                WriteToLog("Trying to connect to remote ...");
                // StartNew with a task-returning delegate gives a Task<Task<enConnectionResult>>;
                // awaiting twice unwraps both, so Server.Start begins on a thread-pool thread and
                // res is its final result.
                var res = await await Task.Factory.StartNew<Task<enConnectionResult>>(StartServerConnection);

                if (res == enConnectionResult.Success)
                {
                    WriteToLog(
                        "Client " + Server.ConnectedSoftware + " from " + Server.ConnectedHostname, LogEntry.enType.Success);

                    retryCount = 0;
                    setState(enState.Connected);
                }
                else
                {
                    // Every result other than Success takes this branch.
                    WriteToLog("Client connected but initialization aborted.", LogEntry.enType.Warning);
                    setState(enState.Disconnected);
                }
            
        }

        private Task<enConnectionResult> StartServerConnection()
        {
            return Server.Start(StringTable.LookupString(28794));
        }
        #endregion

        #region method WriteToLog
        /// <summary>
        /// Schreibt eintrag mit Meldung und Logeintragtyp ins Protokoll
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        public void WriteToLog(string message, LogEntry.enType type = LogEntry.enType.Information)
        {
            // Log.Add runs synchronously on the application's dispatcher thread; when
            // Application.Current is null the entry is silently dropped.
            Action<LogEntry> addLogEntry = Log.Add;
            System.Windows.Application.Current?.Dispatcher.Invoke(addLogEntry, new LogEntry(DateTime.Now, message, type));
        }
        #endregion

        #region method raiseError
        private void raiseError(string message)
        {
            EvtError?.Invoke(this, new ErrorEventArgs(message));
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            // The guard makes repeated Dispose calls do nothing; a connected server is closed
            // before it is disposed.
            if (disposed == true)
                return;

            if (IsConnected == true)
                Server.Close(true);

            Server?.Dispose();
            disposed = true;
        }
        #endregion
    }
}
