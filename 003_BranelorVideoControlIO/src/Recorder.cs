/*
 * Wraps one VideoCreator so frames can be written to a video file. The properties pass their
 * values straight into the creator's settings. Start initializes the creator with a file name and
 * starts it, Add hands over each bitmap, and Stop ends the file. Start and Stop also set
 * IsRunning.
 */
using BranelorVideoCreator;
using System.Drawing;
using System.Drawing.Imaging;

namespace Branelor.VideoControl.IO
{
    /// <summary>
    /// single instance
    /// </summary>
    internal class Recorder
    {
        private VideoCreator videoCreator;

        public bool IsRunning
        {
            get;
            set;
        }

        public PixelFormat PixelFormat
        {
            get { return this.videoCreator.Settings.PixelFormat; }
            set { this.videoCreator.Settings.PixelFormat = value; }
        }

        public Size Size
        {
            get { return this.videoCreator.Settings.OutputSize; }
            set { this.videoCreator.Settings.OutputSize = value; }
        }

        private int frameRate;
        private Settings.FileFormat fileFormat;

        public int FrameRate
        {
            get { return this.frameRate; }
            // Input and output frame rates are always kept equal to this single value.
            set
            {
                this.frameRate = value;
                this.videoCreator.Settings.InputFrameRate = this.frameRate;
                this.videoCreator.Settings.OutputFrameRate = this.frameRate;
            }
        }

        public Settings.FileFormat VideoFormat
        {
            get { return fileFormat; }
            // Codec and container format both come from the FileFormat, replacing the
            // MSVC/Matroska defaults set in the constructor.
            set
            {
                fileFormat = value;
                this.videoCreator.Settings.Codec = fileFormat.Codec;
                this.videoCreator.Settings.Format = fileFormat.Format;
            }
        }

        public Recorder()
        {
            this.videoCreator = new VideoCreator(true);
            this.videoCreator.Settings.Codec = VideoCreatorSettings.enCodec.MSVC;
            this.videoCreator.Settings.Format = VideoCreatorSettings.enFormat.MATROSKA_VIDEO;
        }

        public void Start(string fileName)
        {
            // IsRunning is set only after Initialize and Start both return, so if either throws it
            // keeps its previous value.
            this.videoCreator.Initialize(fileName);
            this.videoCreator.Start();
            this.IsRunning = true;
        }

        public void Add(Bitmap bm)
        {
            this.videoCreator.Add(bm);
        }

        public void Stop()
        {
            this.videoCreator.Stop();
            this.IsRunning = false;
        }
    }
}
