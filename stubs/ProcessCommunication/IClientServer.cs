// Replacement for Branelor.ProcessCommunication (outside code), written from its callers: the server interface
// and its state, error and result types.
using System;
using System.Threading.Tasks;

namespace Branelor.ProcessCommunication
{
    public enum enState
    {
        Connected = 0,
        Disconnected = 1,
    }

    public enum enErrorCode
    {
        /// <summary>The client went away or did not introduce itself as expected before the link was up.</summary>
        InitializationAborted,
        /// <summary>The connected client went away.</summary>
        PipeClientDisconnected,
        /// <summary>A pipe could not be opened or was closed while waiting for the client.</summary>
        PipeError,
        /// <summary>An incoming call named no method of the communicator or failed.</summary>
        CommandFailed,
    }

    public enum enConnectionResult
    {
        Success,
        Aborted,
        Failed,
    }

    public class StateEventArgs : EventArgs
    {
        public StateEventArgs(enState state) { State = state; }
        public enState State { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(enErrorCode errorCode, string message) { ErrorCode = errorCode; Message = message; }
        public enErrorCode ErrorCode { get; }
        public string Message { get; }
    }

    /// <summary>
    /// The server end of a link to one client process.
    /// </summary>
    public interface IClientServer : IDisposable
    {
        bool IsConnected { get; }
        string ConnectedSoftware { get; }
        string ConnectedHostname { get; }

        /// <summary>Occurs when a pipe fails, the client goes away or a call fails.</summary>
        event EventHandler<ErrorEventArgs> EvtError;

        /// <summary>Occurs when the link comes up or goes down.</summary>
        event EventHandler<StateEventArgs> EvtState;

        /// <summary>
        /// Waits for a client and its handshake; the client must introduce itself as clientSoftware.
        /// </summary>
        Task<enConnectionResult> Start(string clientSoftware);

        /// <summary>
        /// Ends the link; notifyClient first tells the client (wire word BYE).
        /// </summary>
        void Close(bool notifyClient);
    }
}
