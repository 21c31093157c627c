using System.Collections.Generic;

namespace Branelor.VideoControl.Sync
{
    /// <summary>
    /// Describes the video files of a recording the Suite started, for the file that joins them to the Suite's recording
    /// </summary>
    public class VideoSyncFile
    {
        /// <summary>
        /// Path and name of the sync file
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The frame rate of the videos (number of frames per second)
        /// </summary>
        public int FrameRate { get; set; }

        /// <summary>
        /// The names of the recording's video files, one per camera
        /// </summary>
        public List<string> VideoFileNames { get; set; }
    }
}
