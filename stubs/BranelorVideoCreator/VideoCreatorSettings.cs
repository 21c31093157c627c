// Replacement for the outside library BranelorVideoCreator: the settings of a video file that
// VideoCreator writes through ffmpeg. Only the members the project calls.
using System.Drawing;
using System.Drawing.Imaging;

namespace BranelorVideoCreator
{
    public class VideoCreatorSettings
    {
        public enum enCodec
        {
            MPEG1,
            MPEG4,
            MJPEG,
            H264,
            MSVC
        }

        public enum enFormat
        {
            AVI,
            MATROSKA,
            MATROSKA_VIDEO,
            MPEG_VIDEO,
            MPEG_TRANSPORT,
            MP4_VIDEO,
            QUICKTIME
        }

        public PixelFormat PixelFormat { get; set; } = PixelFormat.Format24bppRgb;
        public Size OutputSize { get; set; }
        public int InputFrameRate { get; set; } = 25;
        public int OutputFrameRate { get; set; } = 25;
        public enCodec Codec { get; set; }
        public enFormat Format { get; set; }
    }
}
