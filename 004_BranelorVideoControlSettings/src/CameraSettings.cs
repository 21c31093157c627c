using System;
using System.Linq;
using System.Globalization;
using System.Xml.Linq;

namespace Branelor.VideoControl.Settings
{
    /// <summary>
    /// Holds settings for exposure and such
    /// </summary>
    public class CameraSettings
    {
        #region Public Properties
        /// <summary>
        /// The exposure time in milliseconds of the camera to which these settings belong
        /// </summary>
        public double ExposureTime { get; set; }

        /// <summary>
        /// The master gain of the camera to which these settings belong
        /// </summary>
        public int MasterGain { get; set; }

        /// <summary>
        /// A flag whether the camera should be in auto exposure mode
        /// </summary>
        public bool AutoExposure { get; set; }

        /// <summary>
        /// A flag whether the camera should be in auto master gain mode
        /// </summary>
        public bool AutoMasterGain { get; set; }

        /// <summary>
        /// An alphanumeric label to identify e.g. the cameras position within the setup like "top_left"
        /// </summary>
        public string Label { get; set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Creates a default instance, setting all values to their initial values
        /// </summary>
        public CameraSettings()
        {
            // Defaults: 10 ms exposure, gain 0, both auto modes off, and an empty label rather
            // than null.
            ExposureTime = 10.0;
            MasterGain = 0;
            AutoExposure = false;
            AutoMasterGain = false;
            Label = "";
        }
        #endregion Constructors

        #region XML Stuff
        /// <summary>
        /// Element name that FromXml checks and that CameraManagerSettings looks up inside each
        /// CameraSet.
        /// </summary>
        public const string Name = "CameraSettings";

        private const int version = 1;

        /// <summary>
        /// Creates an <see cref="XElement"/> holding the values of this instance
        /// </summary>
        public XElement ToXml()
        {
            XElement el = new XElement(Name);
            el.SetAttributeValue("Version", version);
            el.SetElementValue("Label", Label);
            el.SetElementValue("AutoExposure", AutoExposure);
            // Written with the invariant culture so the decimal separator is always '.', e.g. 12.5
            // rather than 12,5 on a German system.
            el.SetElementValue("ExposureTime", ExposureTime.ToString(CultureInfo.InvariantCulture));
            el.SetElementValue("AutoMasterGain", AutoMasterGain);
            // MasterGain is an int and is written and read with the current culture.
            el.SetElementValue("MasterGain", MasterGain);


            return el;
        }

        /// <summary>
        /// Reads the values from an <see cref="XElement"/> previously written using <see cref="ToXml"/> and returns a new instance
        /// </summary>
        /// <param name="el">The <see cref="XElement"/> holding the settings</param>
        public static CameraSettings FromXml(XElement el)
        {
            // Rejects elements with any other name before a partial instance is built.
            if (el.Name.LocalName != Name)
            {
                throw new System.FieldAccessException("Cannot read CameraSettings from XML");
            }
            // Starts from the defaults, but every field below is then required, so a missing
            // element throws instead of keeping its default.
            CameraSettings settings = new CameraSettings();
            settings.Label = el.Element("Label").Value;
            settings.AutoExposure = Boolean.Parse(el.Element("AutoExposure").Value);
            // Must be parsed with the same invariant culture used in ToXml, or "12.5" may be
            // misread on systems that use a comma.
            settings.ExposureTime = Double.Parse(el.Element("ExposureTime").Value, CultureInfo.InvariantCulture);
            settings.AutoMasterGain = Boolean.Parse(el.Element("AutoMasterGain").Value);
            settings.MasterGain = int.Parse(el.Element("MasterGain").Value);

            return settings;
        }
        #endregion XML Stuff
    }
}
