using System;
using System.Xml.Linq;

namespace Branelor.VideoControl.Sync
{
    /// <summary>
    /// Writes <see cref="VideoSyncFile"/>s
    /// </summary>
    public static class VideoSyncFileHandling
    {
        private const string name = "VideoSyncFile";//For XML-based storage purposes
        private const int version = 1;//For XML-based storage purposes

        /// <summary>
        /// Writes the sync file as xml: the guid of the Suite's recording, the frame rate and the video file names
        /// </summary>
        /// <param name="syncFile">The sync file; its FileName says where to write it</param>
        /// <param name="recordingGuid">The guid the Suite gave its recording</param>
        public static void Write(VideoSyncFile syncFile, Guid recordingGuid)
        {
            XElement toXml = new XElement(name);
            XDocument doc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), toXml);
            toXml.SetAttributeValue("Version", version);
            toXml.SetElementValue("RecordingGuid", recordingGuid);
            toXml.SetElementValue("FrameRate", syncFile.FrameRate);
            XElement files = new XElement("VideoFileNames");
            foreach (string videoFileName in syncFile.VideoFileNames)
            {
                files.Add(new XElement("VideoFileName", videoFileName));
            }
            toXml.Add(files);

            var settings = new System.Xml.XmlWriterSettings { Indent = true };
            using (var xmlWriter = System.Xml.XmlWriter.Create(syncFile.FileName, settings))
            {
                doc.WriteTo(xmlWriter);
                xmlWriter.Flush();
            }
        }
    }
}
