// Replacement for the outside library BranelorVideoCreator: VideoCreator writes the added frames to
// a video file through ffmpeg (found on PATH), a process fed raw frames on its standard input.
// Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace BranelorVideoCreator
{
    public class VideoCreator
    {
        /// <summary>
        /// ffmpeg's name for each pixel format's memory layout (GDI+ keeps 24/32 bit pixels as B, G, R, A).
        /// </summary>
        private static readonly Dictionary<PixelFormat, string> rawFormats = new Dictionary<PixelFormat, string>
        {
            { PixelFormat.Format24bppRgb, "bgr24" },
            { PixelFormat.Format32bppArgb, "bgra" },
            { PixelFormat.Format16bppRgb565, "rgb565le" },
            { PixelFormat.Format16bppRgb555, "rgb555le" },
            { PixelFormat.Format16bppGrayScale, "gray16le" },
        };

        private static readonly Dictionary<VideoCreatorSettings.enCodec, string> encoders = new Dictionary<VideoCreatorSettings.enCodec, string>
        {
            { VideoCreatorSettings.enCodec.MPEG1, "mpeg1video -q:v 3" },
            { VideoCreatorSettings.enCodec.MPEG4, "mpeg4 -q:v 3" },
            { VideoCreatorSettings.enCodec.MJPEG, "mjpeg -q:v 3" },
            { VideoCreatorSettings.enCodec.H264, "libx264 -pix_fmt yuv420p" },
            { VideoCreatorSettings.enCodec.MSVC, "msvideo1" },
        };

        private static readonly Dictionary<VideoCreatorSettings.enFormat, string> muxers = new Dictionary<VideoCreatorSettings.enFormat, string>
        {
            { VideoCreatorSettings.enFormat.AVI, "avi" },
            { VideoCreatorSettings.enFormat.MATROSKA, "matroska" },
            { VideoCreatorSettings.enFormat.MATROSKA_VIDEO, "matroska" },
            { VideoCreatorSettings.enFormat.MPEG_VIDEO, "mpeg" },
            { VideoCreatorSettings.enFormat.MPEG_TRANSPORT, "mpegts" },
            { VideoCreatorSettings.enFormat.MP4_VIDEO, "mp4" },
            { VideoCreatorSettings.enFormat.QUICKTIME, "mov" },
        };

        private readonly bool overwrite;
        private readonly object sync = new object();
        private string fileName;
        private Process ffmpeg;
        private byte[] frame;

        public VideoCreatorSettings Settings { get; } = new VideoCreatorSettings();

        /// <summary>
        /// With overwrite set, an existing file of the same name is replaced; otherwise ffmpeg
        /// refuses it and Stop throws.
        /// </summary>
        public VideoCreator(bool overwrite)
        {
            this.overwrite = overwrite;
        }

        public void Initialize(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// Starts ffmpeg with the current settings; frames are then expected in Settings.PixelFormat
        /// and Settings.OutputSize.
        /// </summary>
        public void Start()
        {
            Size size = Settings.OutputSize;
            string arguments = string.Format("-hide_banner -loglevel error {0} -f rawvideo -pix_fmt {1} -s {2}x{3} -framerate {4} -i - -r {5} -c:v {6} -f {7} \"{8}\"",
                overwrite ? "-y" : "-n", rawFormats[Settings.PixelFormat], size.Width, size.Height,
                Settings.InputFrameRate, Settings.OutputFrameRate, encoders[Settings.Codec], muxers[Settings.Format], fileName);
            ProcessStartInfo info = new ProcessStartInfo("ffmpeg", arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                CreateNoWindow = true
            };
            lock (sync)
            {
                frame = new byte[size.Width * Image.GetPixelFormatSize(Settings.PixelFormat) / 8 * size.Height];
                ffmpeg = Process.Start(info);
            }
        }

        /// <summary>
        /// Writes one frame; frames added while not started are dropped.
        /// </summary>
        public void Add(Bitmap bitmap)
        {
            lock (sync)
            {
                if (ffmpeg == null)
                {
                    return;
                }
                Size size = Settings.OutputSize;
                BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.ReadOnly, Settings.PixelFormat);
                try
                {
                    int rowLength = frame.Length / size.Height;
                    for (int y = 0; y < size.Height; y++)
                    {
                        Marshal.Copy(data.Scan0 + y * data.Stride, frame, y * rowLength, rowLength);
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
                ffmpeg.StandardInput.BaseStream.Write(frame, 0, frame.Length);
            }
        }

        /// <summary>
        /// Closes the file; throws if ffmpeg could not write it. Does nothing when not started.
        /// </summary>
        public void Stop()
        {
            Process process;
            lock (sync)
            {
                process = ffmpeg;
                ffmpeg = null;
            }
            if (process == null)
            {
                return;
            }
            try
            {
                process.StandardInput.Close();
            }
            catch (IOException)
            {
                // ffmpeg has already quit; its exit code tells why.
            }
            process.WaitForExit();
            int exitCode = process.ExitCode;
            process.Dispose();
            if (exitCode != 0)
            {
                throw new IOException(string.Format("ffmpeg could not write {0} (exit code {1})", fileName, exitCode));
            }
        }
    }
}
