/*
 * Drives the named-pipe link to the Suite with a raw client that writes and reads text lines, and
 * tests the async reset event and the sync file writer. The server listens on two pipes, "In" for
 * lines from the client and "Out" for lines back. The client must connect both and send HELLO
 * before Start completes. Every await goes through Within, so a stalled step fails after five
 * seconds instead of hanging. Errors the server raises are collected and must stay empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Branelor.ProcessCommunication;
using Branelor.ProcessCommunication.Pipes;
using Branelor.VideoControl.IO;
using Branelor.VideoControl.Sync;
using Branelor.VideoRecorder;
using Branelor.VideoRecorder.RemoteConnection;
using Xunit;
using ErrorEventArgs = Branelor.ProcessCommunication.ErrorEventArgs;

namespace BranelorVideoRecorder.Tests
{
    public class SuiteLinkTests : IDisposable
    {
        // The name RemoteConnection starts the server with; pipe names of their own keep parallel runs apart.
        private readonly string suiteName = StringTable.LookupString(28794);
        private readonly string pipe = "SuiteLinkTest" + Guid.NewGuid().ToString("N");
        private readonly SuiteCommunicator communicator = new SuiteCommunicator();
        private readonly PipeServer server;
        private readonly List<ErrorEventArgs> errors = new List<ErrorEventArgs>();

        public SuiteLinkTests()
        {
            server = new PipeServer(communicator, new PipeServerConfig("VideoControlIO", pipe + "In", pipe + "Out", -1));
            // Errors are collected rather than thrown, so a test can assert at its end that none
            // occurred.
            server.EvtError += (s, e) => errors.Add(e);
        }

        public void Dispose() => server.Dispose();

        private static async Task<T> Within<T>(Task<T> task)
        {
            // WhenAny returns whichever task ends first; if the delay wins, Assert.Same fails,
            // otherwise the second await unwraps the finished result or rethrows its exception.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            return await task;
        }

        /// <summary>The Suite's end of the link, speaking the wire format raw.</summary>
        private sealed class SuiteClient : IDisposable
        {
            private readonly NamedPipeClientStream toServer, fromServer;
            public readonly StreamWriter Writer;
            private readonly StreamReader Reader;

            public SuiteClient(string pipe, string software)
            {
                // Directions are from the client's side: it writes into the server's In pipe and
                // reads from Out, waiting up to 5000 ms for each.
                toServer = new NamedPipeClientStream(".", pipe + "In", PipeDirection.Out);
                fromServer = new NamedPipeClientStream(".", pipe + "Out", PipeDirection.In);
                toServer.Connect(5000);
                fromServer.Connect(5000);
                // AutoFlush sends each line at once; without it lines would stay in the writer's
                // buffer and the server would never see them.
                Writer = new StreamWriter(toServer) { AutoFlush = true };
                Reader = new StreamReader(fromServer);
                // The host name has its space percent-encoded, and the server decodes it to "suite
                // host".
                Writer.WriteLine("HELLO " + software + " suite%20host");
            }

            public Task<string> Read() => Within(Reader.ReadLineAsync());

            public void Dispose() { toServer.Dispose(); fromServer.Dispose(); }
        }

        [Fact]
        public async Task SuiteConnectsReportsRecordingStartedAndGetsTheCalls()
        {
            // Start is begun before the client connects because it completes only after the
            // handshake; awaiting it first would block the test.
            Task<enConnectionResult> start = server.Start(suiteName);
            using (var suite = new SuiteClient(pipe, suiteName))
            {
                Assert.Equal(enConnectionResult.Success, await Within(start));
                Assert.True(server.IsConnected);
                Assert.Equal("suite host", server.ConnectedHostname);
                Assert.Equal("WELCOME VideoControlIO", await suite.Read());

                var started = new TaskCompletionSource<SuiteCommunicator.RecordingStartedEventArgs>();
                // The handler is attached before the line is sent, and TrySetResult ignores any
                // repeated event.
                communicator.EvtRecordingStarted += (s, e) => started.TrySetResult(e);
                Guid guid = Guid.NewGuid();
                // The message carries the command, the recording GUID and the Suite instance
                // index, separated by spaces.
                suite.Writer.WriteLine("RecordingStarted " + guid + " 1");
                SuiteCommunicator.RecordingStartedEventArgs args = await Within(started.Task);
                Assert.Equal(guid, args.RecordingGuid);
                Assert.Equal(1, args.SuiteInstanceIndex);

                communicator.SetFileName("Rec 1");
                // Outgoing arguments are percent-encoded as well: the space in "Rec 1" becomes
                // %20.
                Assert.Equal("SetFileName Rec%201", await suite.Read());
                suite.Writer.WriteLine("ClientRequestTest 7");
                Assert.Equal("ServerAnswerTest 7", await suite.Read());
                Assert.Empty(errors);
            }
        }

        /// <summary>
        /// The wait for the Suite's file name answer: a timeout ends only its own wait, also when
        /// an earlier wait's timer is still running after Set and Reset.
        /// </summary>
        [Fact]
        public async Task TimedWaitForTheAnswerEndsOnlyItsOwnWait()
        {
            AsyncManualResetEvent answer = new AsyncManualResetEvent();
            // Set completes this wait before its 300 ms timer fires, and Reset then rearms the
            // event while that timer may still be pending.
            Task<bool> answered = answer.WaitAsync(300);
            answer.Set(true);
            Assert.True(await Within(answered));
            answer.Reset();

            Task<bool> waiting = answer.WaitAsync();
            Task<bool> first = answer.WaitAsync(100);
            Task<bool> second = answer.WaitAsync(200);
            // Each timed wait returns false at its own timeout. The extra 200 ms lets the earlier
            // 300 ms timer run out too, yet the untimed wait must still be pending until Set.
            Assert.False(await Within(first));
            Assert.False(await Within(second));
            await Task.Delay(200);
            Assert.False(waiting.IsCompleted);
            answer.Set(true);
            Assert.True(await Within(waiting));
        }

        [Fact]
        public void WriteWritesGuidFrameRateAndEveryFileName()
        {
            string fileName = Path.GetTempFileName();
            Guid guid = Guid.NewGuid();
            // The temporary file is overwritten with the sync XML and then deleted after loading.
            VideoSyncFileHandling.Write(new VideoSyncFile { FileName = fileName, FrameRate = 25, VideoFileNames = new List<string> { "a_cam1.mp4", "a_cam2.mp4" } }, guid);

            XElement root = XElement.Load(fileName);
            File.Delete(fileName);
            Assert.Equal(guid, Guid.Parse(root.Element("RecordingGuid").Value));
            Assert.Equal("25", root.Element("FrameRate").Value);
            // Video file names become child elements in list order.
            Assert.Equal(new[] { "a_cam1.mp4", "a_cam2.mp4" }, root.Element("VideoFileNames").Elements().Select(e => e.Value));
        }
    }
}
