using System;
using System.Linq;
using System.Xml.Linq;
using BranelorVideoCreator;
using VideoCodecs = BranelorVideoCreator.VideoCreatorSettings.enCodec;
using VideoFormats = BranelorVideoCreator.VideoCreatorSettings.enFormat;

namespace Branelor.VideoControl.Settings
{
    /// <summary>
    /// Holds a defined combination of <see cref="VideoCodecs"/> and <see cref="VideoFormats"/>
    /// </summary>
    public struct FileFormat
    {
        /// <summary>
        /// Element name that FromXml checks; VideoSettings looks up this same name.
        /// </summary>
        private const string name = "FileFormat";//For XML-based storage purposes
        private const int version = 1;//For XML-based storage purposes

        /// <summary>
        /// The video codec that is used for encoding
        /// </summary>
        public VideoCodecs Codec { get; }

        /// <summary>
        /// The <see cref="VideoFormats"/> container format 
        /// </summary>
        public VideoFormats Format { get; }

        /// <summary>
        /// The human-readable string representation of this instance
        /// </summary>
        public string AsString { get; }

        /// <summary>
        /// The file extension (without dot) associated with this instance
        /// </summary>
        public string FileExtension { get; }

        /// <summary>
        /// Creates a new instance from the desired codec and format
        /// </summary>
        /// <param name="codec">The video codec to use for encoding</param>
        /// <param name="format">The video container format to use</param>
        public FileFormat(VideoCodecs codec, VideoFormats format)
        {
            Codec = codec;
            Format = format;
            // Built once in the constructor, e.g. MPEG4 with MP4_VIDEO gives "Codec: MPEG-4,
            // Container: MP4 (*.mp4)".
            AsString = string.Format(@"Codec: {0}, Container: {1}", GetCodecString(codec), GetFileFormatString(format));
            // Computed eagerly, so constructing an instance with an unmapped format throws here
            // and not later.
            FileExtension = GetExtension(Format);
        }

        private static string GetExtension(VideoFormats format)
        {
            switch (format)
            {
                case VideoFormats.AVI:
                    return "avi";
                case VideoFormats.MATROSKA:
                    // MATROSKA and MATROSKA_VIDEO are mapped to different extensions, webm and
                    // mkv.
                    return "webm";
                case VideoFormats.MATROSKA_VIDEO:
                    return "mkv";
                case VideoFormats.MPEG_VIDEO:
                // Both MPEG container variants share the mpg extension.
                case VideoFormats.MPEG_TRANSPORT:
                    return "mpg";
                case VideoFormats.MP4_VIDEO:
                    return "mp4";
                case VideoFormats.QUICKTIME:
                    return "mov";
                default:
                    // A format without a mapping is rejected instead of getting an empty
                    // extension; a new enFormat member needs a case here.
                    throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }
        }

        private static string GetCodecString(VideoCodecs codec)
        {
            switch (codec)
            {
                case VideoCodecs.MPEG1:
                    return "MPEG-1";
                case VideoCodecs.MPEG4:
                    return "MPEG-4";
                case VideoCodecs.MJPEG:
                    return "Motion JPEG";
                default:
                    // Codecs without a display name fall back to their enum member name.
                    return codec.ToString();
            }
        }

        private static string GetFileFormatString(VideoFormats format)
        {
            var s = "";
            switch (format)
            {
                case VideoFormats.MP4_VIDEO:
                    s += "MP4";
                    break;
                case VideoFormats.MPEG_VIDEO:
                    s += "MPEG";
                    break;
                case VideoFormats.MPEG_TRANSPORT:
                    s += "MPEG-TS";
                    break;
                default:
                    // Formats without a display name fall back to their enum member name, e.g.
                    // "AVI (*.avi)".
                    s += format.ToString();
                    break;
            }
            // Every label ends with its extension, so every format must also be mapped in
            // GetExtension.
            s += " (*." + GetExtension(format) + ")";
            return s;
        }
        #region XML Stuff

        /// <summary>
        /// Creates an <see cref="XElement"/> holding the values of this instance
        /// </summary>
        public XElement ToXml()
        {
            XElement el = new XElement(name);
            el.SetAttributeValue("Version", version);
            // Codec and format are stored by enum member name, so renaming a member breaks reading
            // of saved files.
            el.SetElementValue("Codec", Codec);
            el.SetElementValue("Format", Format);
            return el;
        }

        /// <summary>
        /// Reads the values from an <see cref="XElement"/> previously written using <see cref="ToXml"/> and returns a new instance
        /// </summary>
        /// <param name="el">The <see cref="XElement"/> holding the settings</param>
        public static FileFormat FromXml(XElement el)
        {
            if (el.Name.LocalName != name)
            {
                throw new System.FieldAccessException("Cannot read FileFormat from XML");
            }

            // Enum.Parse throws for an unknown name, and a missing element also throws.
            var codec = (VideoCodecs)Enum.Parse(typeof(VideoCodecs), el.Element("Codec").Value);
            var format = (VideoFormats)Enum.Parse(typeof(VideoFormats), el.Element("Format").Value);

            // Rebuilding through the constructor restores AsString and FileExtension, which are
            // not stored in XML.
            return new FileFormat(codec, format);
        }
        #endregion XML Stuff
    }
}
