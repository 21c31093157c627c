// Replacement for Branelor.ProcessCommunication.BaseCommunicator (outside code), written from its callers:
// a communicator's public methods are the calls the other side may make, SendOnExecute makes a call there.
using System.Linq;

namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// Base of the communicators a <see cref="Pipes.PipeServer"/> serves.
    /// </summary>
    public class BaseCommunicator
    {
        /// <summary>
        /// Creates the communicator.
        /// </summary>
        /// <param name="executeAsync">true runs every incoming call on a task of its own, so a slow call does not hold up
        /// the next message; false runs the calls one after another on the pipe's reading thread</param>
        public BaseCommunicator(bool executeAsync)
        {
            ExecuteAsync = executeAsync;
        }

        internal bool ExecuteAsync { get; }

        /// <summary>
        /// The server whose client receives the calls; set by the server.
        /// </summary>
        internal Pipes.PipeServer Server { get; set; }

        /// <summary>
        /// Bundles the arguments of a call.
        /// </summary>
        protected object[] Args(params object[] args)
        {
            return args;
        }

        /// <summary>
        /// Sends the call command(args) to the connected client; without a client the call is dropped.
        /// </summary>
        protected void SendOnExecute(object[] args, string command)
        {
            Server?.Send(command, args);
        }

        /// <summary>
        /// Sends the call command() to the connected client; without a client the call is dropped.
        /// </summary>
        protected void SendOnExecute(string command)
        {
            SendOnExecute(Args(), command);
        }

        /// <summary>
        /// Tells the client that the answer to its request command(args) was received (wire word ACK).
        /// </summary>
        protected void SignalReceivedCommand(object[] args, string command)
        {
            Server?.Send(Pipes.PipeServer.Acknowledge, new object[] { command }.Concat(args).ToArray());
        }
    }
}
