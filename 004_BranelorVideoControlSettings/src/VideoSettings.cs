using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml.Linq;
using BranelorVideoCreator;

namespace Branelor.VideoControl.Settings
{
    /// <summary>
    /// Holds the settings for the video
    /// </summary>
    public class VideoSettings
    {

        #region Public Static Members
        /// <summary>
        /// A list of frame rates that are are supported by the software
        /// </summary>
        public static List<int> AvailableFrameRates = new List<int>
        {
            10,20,25,40,50
        };

        /// <summary>
        /// A list of resolutions that are are supported by the software
        /// </summary>
        public static List<Size> AvailableResolutions = new List<Size>
        {
            new Size(1280, 1024),
            new Size(1280, 720),
            new Size(1024, 768),
            new Size(800, 600),
            new Size(640, 480),
        };

        /// <summary>
        /// A list of <see cref="FileFormat"/>s that are are supported by the software
        /// </summary>
        public static List<FileFormat> AvailableFileFormats = new List<FileFormat>
        {
            new FileFormat(VideoCreatorSettings.enCodec.MPEG4, VideoCreatorSettings.enFormat.AVI),
            new FileFormat(VideoCreatorSettings.enCodec.MPEG4, VideoCreatorSettings.enFormat.MP4_VIDEO),
            new FileFormat(VideoCreatorSettings.enCodec.MPEG4, VideoCreatorSettings.enFormat.MPEG_TRANSPORT),
            new FileFormat(VideoCreatorSettings.enCodec.MPEG4, VideoCreatorSettings.enFormat.QUICKTIME),
            new FileFormat(VideoCreatorSettings.enCodec.H264, VideoCreatorSettings.enFormat.AVI),
            new FileFormat(VideoCreatorSettings.enCodec.MJPEG, VideoCreatorSettings.enFormat.AVI),
        };
        #endregion Public static members


        #region Public Properties
        /// <summary>
        /// The Size (width and height in pixels) of the video
        /// </summary>
        public Size Resolution { get; set; }

        /// <summary>
        /// The frame rate of the video (number of frames per second)
        /// <remarks>Valid values are listed in <see cref="AvailableFrameRates"/></remarks>
        /// </summary>
        public int FrameRate { get; set; }

        /// <summary>
        /// A flag whether to include the recording duration. 
        /// </summary>
        public bool IncludeDuration { get; set; }

        /// <summary>
        /// A flag whether to draw the current frame number into every frame of the video. 
        /// </summary>
        public bool IncludeFrameNumber { get; set; }

        /// <summary>
        /// A flag whether to draw the current time stamp into every frame of the video. 
        /// </summary>
        public bool IncludeTimestamp { get; set; }

        /// <summary>
        /// A flag whether to the video server(s) should also record rack optics data at the same time
        /// <remarks>Even/also happens when the start/stop buttons are used on the control form</remarks>
        /// </summary>
        public bool SynchronizeWithSuite { get; set; }

        /// <summary>
        /// The codec/container format that will be used for recording the video
        /// </summary>
        public FileFormat VideoFormat { get; set; }
        /// <summary>
        ///加速视频窗口创建过程，直接在硬件层执行颜色校正
        /// </summary>
        public bool HardwareColorCorrection { get; set; }
        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// Create an instance filled with default setting values
        /// </summary>
        public VideoSettings()
        {
            Resolution = new Size(1280, 1024);
            FrameRate = 50;
            IncludeDuration = false;
            IncludeFrameNumber = false;
            IncludeTimestamp = false;
            SynchronizeWithSuite = false;
            VideoFormat = new FileFormat(VideoCreatorSettings.enCodec.MPEG4, VideoCreatorSettings.enFormat.MP4_VIDEO);
            HardwareColorCorrection = false;
        }
        #endregion Constructors

        #region XML-Storage
        public const string Name = "VideoSettings";

        /// <summary>
        /// Version 2 added HardwareColorCorrection; Read checks this version before reading it.
        /// </summary>
        private const int version = 2;

        /// <summary>
        /// Creates an <see cref="XElement"/> holding the values of this instance
        /// </summary>
        public XElement ToXml()
        {
            XElement el = new XElement(Name);
            el.SetAttributeValue("Version", version);
            el.SetElementValue("FrameRate", FrameRate);
            XElement res = new XElement("Resolution");
            res.SetAttributeValue("Width", Resolution.Width);
            res.SetAttributeValue("Height", Resolution.Height);
            el.Add(res);
            el.SetElementValue("IncludeDuration", IncludeDuration);
            el.SetElementValue("IncludeFrameNumber", IncludeFrameNumber);
            el.SetElementValue("IncludeTimestamp", IncludeTimestamp);
            el.SetElementValue("SynchronizeWithSuite", SynchronizeWithSuite);
            // Written in every file of version 2 or later, so Read may require it.
            el.SetElementValue("HardwareColorCorrection", HardwareColorCorrection);
            // The format is nested as its own FileFormat element, which Read looks up by that
            // name.
            el.Add(VideoFormat.ToXml());
            return el;
        }

        /// <summary>
        /// Reads the values from an <see cref="XElement"/> previously written using <see cref="ToXml"/>
        /// </summary>
        /// <param name="el">The <see cref="XElement"/> holding the settings</param>
        public void Read(XElement el)
        {
            if(el.Name.LocalName != Name)
            {
                throw new System.FieldAccessException("Cannot read VideoSettings from XML");
            }
            // The element's own version decides which optional fields are present, independently
            // of the file's root version.
            int readVersion = int.Parse(el.Attribute("Version").Value);
            FrameRate = Int32.Parse(el.Element("FrameRate").Value);
            // Snaps an unsupported stored rate to the nearest supported one, e.g. 30 becomes 25
            // and 45 becomes 40.
            FrameRate = AdjustFrameRateIfNecessary(FrameRate);

            int w = Int32.Parse(el.Element("Resolution").Attribute("Width").Value);
            int h = Int32.Parse(el.Element("Resolution").Attribute("Height").Value);
            // The resolution is not checked against AvailableResolutions and is taken as stored.
            Resolution = new Size(w, h);

            IncludeDuration = Boolean.Parse(el.Element("IncludeDuration").Value);
            IncludeFrameNumber = Boolean.Parse(el.Element("IncludeFrameNumber").Value);
            IncludeTimestamp = Boolean.Parse(el.Element("IncludeTimestamp").Value);
            SynchronizeWithSuite = Boolean.Parse(el.Element("SynchronizeWithSuite").Value);
            // Version 1 elements have no HardwareColorCorrection, so the current value is kept for
            // them.
            if(readVersion > 1)
            {
                HardwareColorCorrection = Boolean.Parse(el.Element("HardwareColorCorrection").Value);
            }
            VideoFormat = FileFormat.FromXml(el.Element("FileFormat"));
            // A stored codec/container pair that is not in the list is replaced by the first entry
            // (MPEG-4 in AVI), not by the constructor default.
            VideoFormat = AdjustFileFormatIfNecessary(VideoFormat);
        }

        private int AdjustFrameRateIfNecessary(int frameRate)
        {
            if(AvailableFrameRates.Contains(frameRate))
            {
                return frameRate;
            }
            // On a tie, OrderBy keeps list order, so the earlier entry wins, e.g. 15 becomes 10
            // and not 20.
            return AvailableFrameRates.OrderBy(x => Math.Abs(x - frameRate)).First();
        }

        private FileFormat AdjustFileFormatIfNecessary(FileFormat format)
        {
            // Contains uses the struct's default Equals, which compares all fields, including the
            // derived strings.
            if(AvailableFileFormats.Contains(format))
            {
                return format;
            }
            return AvailableFileFormats[0];
        }
        #endregion XML-Storage
    }
}
