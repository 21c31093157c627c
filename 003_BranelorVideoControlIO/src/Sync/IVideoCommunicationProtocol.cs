namespace Branelor.VideoControl.Sync
{
    /// <summary>
    /// The calls a video control makes to the Suite it records with.
    /// </summary>
    public interface IVideoCommunicationProtocol
    {
        /// <summary>
        /// Tells the Suite the frame rate of the video.
        /// </summary>
        void SetFrameRate(int frameRate);

        /// <summary>
        /// Tells the Suite the base file name of the next recording; the Suite answers when it has received it.
        /// </summary>
        void SetFileName(string baseFileName);

        /// <summary>
        /// Tells the Suite the number of cameras of the video control.
        /// </summary>
        void SetNumVideoControlCameras(int numCameras);

        /// <summary>
        /// Tells the Suite whether the next recording is synchronized with it.
        /// </summary>
        void EnableSynchronization(bool enable);
    }
}
