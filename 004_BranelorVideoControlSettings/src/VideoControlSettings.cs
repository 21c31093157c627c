using System;
using System.Xml.Linq;

namespace Branelor.VideoControl.Settings
{
    /// <summary>
    /// Holds longterm settings of video control form instances
    /// </summary>
    public class VideoControlSettings
    {
        /// <summary>
        /// be used after force trigger, less than it will lead video recording results is one frame less than the success command number
        /// </summary>
        public static int FrameRateOffsetForTriggeredRecording = 2;
        #region Public properties

        /// <summary>
        /// Holds the current <see cref="FileNameCreatorSettings"/> object
        /// </summary>
        public FileNameCreatorSettings FileNameCreatorSettings { get; }

        /// <summary>
        /// Holds the current <see cref="VideoSettings"/> object
        /// </summary>
        public VideoSettings VideoSettings { get; }

        /// <summary>
        /// Holds the current <see cref="CameraManagerSettings"/> object
        /// </summary>
        public CameraManagerSettings CameraManagerSettings { get; }
        #endregion Public properties

        #region XML Storage

        /// <summary>
        /// Root element name of the settings file; version 2 added the CameraManagerSettings
        /// section.
        /// </summary>
        private string name = "VideoControlSettings";//For XML-based storage purposes
        private int version = 2;//For XML-based storage purposes

        /// <summary>
        /// Creates a new instance using the default settings
        /// </summary>
        public VideoControlSettings()
        {
            // All three child objects are created here and never replaced, because the properties
            // are get-only and Read fills them in place.
            FileNameCreatorSettings = new FileNameCreatorSettings();
            VideoSettings = new VideoSettings();
            CameraManagerSettings = new CameraManagerSettings();
        }

        /// <summary>
        /// Prepares the xml information and saves it to the harddrive
        /// </summary>
        public void Write(string fileName)
        {
            XElement toXml = new XElement(name);
            // The XML declaration declares UTF-8, matching the XmlWriter default encoding.
            XDocument doc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), toXml);
            toXml.SetAttributeValue("Version", version);

            // Child order is VideoSettings, FileNameCreatorSettings, CameraManagerSettings; Read
            // finds them by name, so order does not matter for reading.
            toXml.Add(VideoSettings.ToXml());
            toXml.Add(FileNameCreatorSettings.ToXml());
            toXml.Add(CameraManagerSettings.ToXml());


            var settings = new System.Xml.XmlWriterSettings { Indent = true };
            using (var xmlWriter = System.Xml.XmlWriter.Create(fileName, settings))
            {
                doc.WriteTo(xmlWriter);
                // Flushes before disposal so the whole document is written before the file is
                // closed.
                xmlWriter.Flush();
            }
        }

        /// <summary>
        /// Assigns all settings by the file's xml content.
        /// </summary>
        /// <param name="fileName">The file's path and name</param>
        public void Read(string fileName)
        {
            var reader = XElement.Load(fileName);
            // A missing Version attribute on the root makes reading throw before any settings are
            // changed.
            int readVersion = Int32.Parse(reader.Attribute("Version").Value);

            // Video:
            VideoSettings.Read(reader.Element("VideoSettings"));

            // Filename:
            FileNameCreatorSettings.Read(reader.Element("FileNameCreatorSettings"));
            // Version 1 files have no CameraManagerSettings section, so camera settings keep their
            // current values when reading them.
            if(readVersion > 1)
            {
                CameraManagerSettings.Read(reader.Element("CameraManagerSettings"));
            }
        }
        #endregion XML Storage
    }
}
