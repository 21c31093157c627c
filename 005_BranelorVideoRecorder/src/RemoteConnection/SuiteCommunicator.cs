/*
 * Implements the video communication protocol on top of BaseCommunicator. Outgoing commands pack
 * their arguments with Args and pass them to SendOnExecute under a command name taken from the
 * calling method's name. Incoming notifications such as ReceivedFileName and RecordingStarted
 * become .NET events, which RemoteConnection subscribes to and raises again for its own listeners.
 */
using Branelor.ProcessCommunication;
using System;

namespace Branelor.VideoRecorder.RemoteConnection
{
    public class SuiteCommunicator : BaseCommunicator, Branelor.VideoControl.Sync.IVideoCommunicationProtocol
    {
        #region EventArgs RecordingStarted
        /// <summary>
        /// Carries the recording guid and suite instance index passed to RecordingStarted.
        /// </summary>
        public class RecordingStartedEventArgs : EventArgs
        {
            public RecordingStartedEventArgs(Guid recordingGuid, int suiteInstanceIndex)
            {
                RecordingGuid = recordingGuid;
                SuiteInstanceIndex = suiteInstanceIndex;
            }
            public Guid RecordingGuid { get; set; }

            public int SuiteInstanceIndex { get; set; }
        }
        #endregion
        public SuiteCommunicator() : base(true)
        {
        }

        #region interface IVideoCommunicationProtocol

        /// <summary>
        /// Sends the framerate to suite
        /// </summary>
        /// <param name="frameRate"></param>
        public void SetFrameRate(int frameRate)
        {
            // The command name comes from nameof, so renaming this method changes the name sent to
            // the suite.
            SendOnExecute( Args(frameRate),nameof(SetFrameRate));
        }

        /// <summary>
        /// Sets the filename for the video file(s) to be saved
        /// </summary>
        /// <param name="baseFileName"></param>
        public void SetFileName(string baseFileName)
        {
            SendOnExecute( Args(baseFileName),nameof(SetFileName));
        }

      

        /// <summary>
        /// Tells suite the number of video control instances
        /// </summary>
        /// <param name="numCameras"></param>
        public void SetNumVideoControlCameras(int numCameras)
        {
            SendOnExecute( Args(numCameras),nameof(SetNumVideoControlCameras) );
        }


        #region method EnableSynchronization
        /// <summary>
        /// Tells the Suite to enable the autosync mode
        /// </summary>
        /// <param name="enable"></param>
        public void EnableSynchronization(bool enable)
        {
            SendOnExecute( Args(enable), nameof(EnableSynchronization));
        }
        #endregion

        public void ClientRequestTest(int argument)
        {
            // A test request is answered at once by sending ServerAnswerTest with the same value;
            // for example ClientRequestTest(5) sends ServerAnswerTest with 5.
            ServerAnswerTest(argument);
        }

        public void ServerAnswerTest(int argument)
        {
            SendOnExecute( Args(argument), nameof(ServerAnswerTest));
        }

        public void ServerRequestTest(int argument)
        {
            SendOnExecute( Args(argument), nameof(ServerRequestTest));
        }

        public void ClientAnswerTest(int argument)
        {
            // Receipt is signalled under the ServerRequestTest command name, not under this
            // method's own name.
            SignalReceivedCommand( Args(argument), nameof(ServerRequestTest));
        }

        #endregion


        #region method RequestSyncPossible

        /// <summary>
        /// Request, if suite it ready to sync, when new recording will be started
        /// </summary>
        public void RequestSyncPossible()
        {
            // Only the command name is sent, with no arguments.
            SendOnExecute( nameof(RequestSyncPossible));
        }
        #endregion

        #region method SyncPossible - obsolet
        /// <summary>
        /// Obsolet
        /// </summary>
        /// <param name="possible"></param>
        public void SyncPossible(bool possible)
        {
        }
        #endregion

        #region Event ReceivedFileName
        public event EventHandler EvtReceivedFileName;
        public void ReceivedFileName()
        {
            // Fires with empty EventArgs; RemoteConnection's handler raises
            // EvtSuiteReceivedFilename in turn.
            EvtReceivedFileName?.Invoke(this, new EventArgs());
        }
        #endregion

        #region Event RecordingStarted
        public event EventHandler<Branelor.VideoRecorder.RemoteConnection.SuiteCommunicator.RecordingStartedEventArgs> EvtRecordingStarted;
        public void RecordingStarted(Guid fileGuid, int suiteInstanceIndex)
        {
            // The guid and index are wrapped in RecordingStartedEventArgs; nothing is raised when
            // no handler is attached.
            EvtRecordingStarted?.Invoke(this, new RecordingStartedEventArgs(fileGuid, suiteInstanceIndex));
        } 
        #endregion
    }
}
