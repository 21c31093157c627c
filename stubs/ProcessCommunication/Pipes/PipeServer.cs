// Replacement for Branelor.ProcessCommunication.Pipes (outside code), written from its callers: PipeServer,
// PipeServerConfig and PipeNames, the server end of a link to one client over two named pipes
// (System.IO.Pipes; Mono on Linux makes them Unix domain sockets).
// Wire format: UTF-8 text, one message a line, its words split by single spaces, each word escaped with
// Uri.EscapeDataString, numbers and the like in invariant culture.
//   client -> server   HELLO <software> <hostname>     the first line on the incoming pipe
//   server -> client   WELCOME <server name>           the answer on the outgoing pipe: the link is up
//   both ways          <method> [<argument> ...]        a call; the server runs its communicator's public
//                                                       method of that name with these arguments
//   server -> client   ACK <method> [<argument> ...]    SignalReceivedCommand: the answer to that request came
//   server -> client   BYE                              Close(true)
// A client that closes its pipes has gone away.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Branelor.ProcessCommunication.Pipes
{
    /// <summary>
    /// The names of the pipes between the Suite and the video recorder, seen from the recorder.
    /// </summary>
    public static class PipeNames
    {
        public const string VideoControlIncoming = "BranelorVideoControlIncoming";
        public const string VideoControlOutgoing = "BranelorVideoControlOutgoing";
    }

    public class PipeServerConfig
    {
        /// <param name="name">the server's software name, sent to the client in the handshake</param>
        /// <param name="incomingPipeName">the pipe the client's calls come in on</param>
        /// <param name="outgoingPipeName">the pipe the calls to the client go out on</param>
        /// <param name="maxServerInstances">server instances a pipe name allows; -1 as many as the system allows</param>
        public PipeServerConfig(string name, string incomingPipeName, string outgoingPipeName, int maxServerInstances)
        {
            Name = name;
            IncomingPipeName = incomingPipeName;
            OutgoingPipeName = outgoingPipeName;
            MaxServerInstances = maxServerInstances;
        }

        public string Name { get; }
        public string IncomingPipeName { get; }
        public string OutgoingPipeName { get; }
        public int MaxServerInstances { get; }
    }

    /// <summary>
    /// Serves a communicator to one client: the client's calls run the communicator's methods, the
    /// communicator's SendOnExecute calls go to the client.
    /// </summary>
    public class PipeServer : IClientServer
    {
        internal const string Hello = "HELLO", Welcome = "WELCOME", Acknowledge = "ACK", Bye = "BYE";

        private readonly BaseCommunicator communicator;
        private readonly PipeServerConfig config;
        private readonly object sync = new object();
        private NamedPipeServerStream incoming;
        private NamedPipeServerStream outgoing;
        private StreamWriter writer;

        public PipeServer(BaseCommunicator communicator, PipeServerConfig config)
        {
            this.communicator = communicator;
            this.config = config;
            communicator.Server = this;
        }

        public bool IsConnected { get; private set; }
        public string ConnectedSoftware { get; private set; }
        public string ConnectedHostname { get; private set; }

        public event EventHandler<ErrorEventArgs> EvtError;
        public event EventHandler<StateEventArgs> EvtState;

        public async Task<enConnectionResult> Start(string clientSoftware)
        {
            NamedPipeServerStream inPipe = null, outPipe = null;
            try
            {
                lock (sync)
                {
                    inPipe = incoming = new NamedPipeServerStream(config.IncomingPipeName, PipeDirection.In, config.MaxServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    outPipe = outgoing = new NamedPipeServerStream(config.OutgoingPipeName, PipeDirection.Out, config.MaxServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                }
                await inPipe.WaitForConnectionAsync();
                await outPipe.WaitForConnectionAsync();

                var reader = new StreamReader(inPipe);
                string[] hello = Split(await reader.ReadLineAsync());
                if (hello.Length != 3 || hello[0] != Hello || hello[1] != clientSoftware)
                {
                    closePipes(inPipe, outPipe);
                    raiseError(enErrorCode.InitializationAborted, "The client did not introduce itself as " + clientSoftware + ".");
                    return enConnectionResult.Aborted;
                }

                lock (sync)
                {
                    ConnectedSoftware = hello[1];
                    ConnectedHostname = hello[2];
                    writer = new StreamWriter(outPipe) { AutoFlush = true };
                    writer.WriteLine(Join(Welcome, config.Name));
                    IsConnected = true;
                }
                EvtState?.Invoke(this, new StateEventArgs(enState.Connected));
                _ = Task.Factory.StartNew(() => readCalls(reader, inPipe, outPipe), TaskCreationOptions.LongRunning);
                return enConnectionResult.Success;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is UnauthorizedAccessException)
            {
                closePipes(inPipe, outPipe);
                raiseError(enErrorCode.PipeError, e.Message);
                return enConnectionResult.Failed;
            }
        }

        public void Close(bool notifyClient)
        {
            if (notifyClient)
                Send(Bye, new object[0]);

            bool wasConnected;
            NamedPipeServerStream inPipe, outPipe;
            lock (sync)
            {
                wasConnected = IsConnected;
                IsConnected = false;
                inPipe = incoming;
                outPipe = outgoing;
            }
            closePipes(inPipe, outPipe);
            if (wasConnected)
                EvtState?.Invoke(this, new StateEventArgs(enState.Disconnected));
        }

        public void Dispose()
        {
            Close(false);
        }

        /// <summary>
        /// Sends one message to the connected client; without a client it is dropped. A pipe that fails
        /// here is reported by the reading side.
        /// </summary>
        internal void Send(string command, object[] args)
        {
            lock (sync)
            {
                if (!IsConnected)
                    return;
                try
                {
                    writer.WriteLine(Join(new object[] { command }.Concat(args).ToArray()));
                }
                catch (IOException)
                {
                }
            }
        }

        private void readCalls(StreamReader reader, NamedPipeServerStream inPipe, NamedPipeServerStream outPipe)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string call = line;
                    if (communicator.ExecuteAsync)
                        Task.Run(() => execute(call));
                    else
                        execute(call);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }

            lock (sync)
            {
                // Closed here (Close) or replaced by a new Start: nothing to report.
                if (inPipe != incoming || !IsConnected)
                    return;
                IsConnected = false;
            }
            closePipes(inPipe, outPipe);
            EvtState?.Invoke(this, new StateEventArgs(enState.Disconnected));
            raiseError(enErrorCode.PipeClientDisconnected, "Client " + ConnectedSoftware + " from " + ConnectedHostname + " disconnected.");
        }

        /// <summary>
        /// Runs the communicator's public method that the call names, with the call's arguments converted
        /// to the method's parameter types.
        /// </summary>
        private void execute(string line)
        {
            string[] words = Split(line);
            try
            {
                MethodInfo method = communicator.GetType().GetMethods().FirstOrDefault(m => m.Name == words[0] && m.GetParameters().Length == words.Length - 1);
                if (method == null)
                    throw new MissingMethodException(communicator.GetType().Name, words[0]);

                object[] args = method.GetParameters().Select((p, i) => TypeDescriptor.GetConverter(p.ParameterType).ConvertFromInvariantString(words[i + 1])).ToArray();
                method.Invoke(communicator, args);
            }
            catch (Exception e)
            {
                raiseError(enErrorCode.CommandFailed, "Call '" + line + "' failed: " + (e.InnerException ?? e).Message);
            }
        }

        /// <summary>
        /// Closes two pipes of a link and forgets them if they are the current ones.
        /// </summary>
        private void closePipes(NamedPipeServerStream inPipe, NamedPipeServerStream outPipe)
        {
            lock (sync)
            {
                if (inPipe == incoming)
                {
                    incoming = outgoing = null;
                    writer = null;
                }
            }
            inPipe?.Dispose();
            outPipe?.Dispose();
        }

        private void raiseError(enErrorCode code, string message)
        {
            EvtError?.Invoke(this, new ErrorEventArgs(code, message));
        }

        internal static string Join(params object[] words)
        {
            return string.Join(" ", words.Select(w => Uri.EscapeDataString(Convert.ToString(w, CultureInfo.InvariantCulture))));
        }

        internal static string[] Split(string line)
        {
            return line == null ? new string[0] : line.Split(' ').Select(Uri.UnescapeDataString).ToArray();
        }
    }
}
