using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Branelor.VideoControl.Settings
{
    /// <summary>
    /// Holds the settings for the camera manager class
    /// </summary>
    public class CameraManagerSettings
    {
        #region Public Properties

        /// <summary>
        /// A dictionary for camera settings (<see cref="CameraSettings"/>) using the camera's serial number as key
        /// </summary>
        public Dictionary<string, CameraSettings> CameraSettingsCollection { get; private set; }

        /// <summary>
        /// List of <see cref="CameraInfo"/> objects that contains the default selected cameras
        /// </summary>
        public List<CameraInfo> DefaultSelection { get; set; }
        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Creates an instance 
        /// </summary>
        public CameraManagerSettings()
        {
            // Both collections start empty and are never null, so ToXml and Read can use them
            // without checks.
            CameraSettingsCollection = new Dictionary<string, CameraSettings>();
            DefaultSelection = new List<CameraInfo>();
        }
        #endregion Constructors

        #region XML Stuff
        public const string Name = "CameraManagerSettings";

        private const int version = 1;

        /// <summary>
        /// Creates an <see cref="XElement"/> object containing the current settings
        /// </summary>
        /// <returns>An <see cref="XElement"/> holding the current settings</returns>
        public XElement ToXml()
        {
            XElement xel = new XElement(Name);
            xel.SetAttributeValue("Version", version);

            XElement selEl = new XElement("DefaultSelection");
            // Count is informational only; Read walks the child elements and ignores this
            // attribute.
            selEl.SetAttributeValue("Count", DefaultSelection.Count);
            foreach(CameraInfo info in DefaultSelection)
            {
                // Each selected camera keeps its full identity (serial, ID, model), not only its
                // serial.
                var cEl = info.ToXml();
                selEl.Add(cEl);
            }
            xel.Add(selEl);

            XElement setsEl = new XElement("CameraSettingsCollection");
            setsEl.SetAttributeValue("Count", CameraSettingsCollection.Count);
            foreach (KeyValuePair<string, CameraSettings> pair in CameraSettingsCollection)
            {
                // Each dictionary key is stored as an attribute of its own CameraSet wrapper, next
                // to the settings element.
                XElement setEl = new XElement("CameraSet");
                setEl.SetAttributeValue("SerialNumber", pair.Key);
                setEl.Add(pair.Value.ToXml());
                setsEl.Add(setEl);
            }
            xel.Add(setsEl);

            return xel;
        }

        /// <summary>
        /// Reads the values from an <see cref="XElement"/> that has been previously created using <see cref="ToXml"/>
        /// </summary>
        /// <param name="el">The <see cref="XElement"/> holding the settings</param>
        public void Read(XElement el)
        {
            // The name is checked before anything is cleared, so a wrong element leaves the
            // current values intact.
            if(el.Name.LocalName != Name)
            {
                throw new System.FieldAccessException("Cannot read CameraManagerSettings from XML");
            }
            // Clearing first makes the read replace the old values rather than merge with them; a
            // failure later in the method leaves the collections partly filled.
            DefaultSelection.Clear();
            CameraSettingsCollection.Clear();

            var selEl = el.Element("DefaultSelection");
            // Every child element is read as a CameraInfo, so any other element inside
            // DefaultSelection makes FromXml throw.
            var selEls = selEl.Elements();
            foreach(XElement infoEl in selEls)
            {
                CameraInfo info = CameraInfo.FromXml(infoEl);
                DefaultSelection.Add(info);
            }

            var setsEl = el.Element("CameraSettingsCollection");
            var setEls = setsEl.Elements();
            foreach (XElement setEl in setEls)
            {
                XAttribute serialAttr = setEl.Attribute("SerialNumber");
                XElement csEl = setEl.Element("CameraSettings");
                string serial = serialAttr.Value;
                CameraSettings set = CameraSettings.FromXml(csEl);
                // The indexer overwrites instead of throwing, so a serial that appears twice keeps
                // the last settings read.
                CameraSettingsCollection[serial] = set;
            }
        }
        #endregion XML Stuff
    }
}
