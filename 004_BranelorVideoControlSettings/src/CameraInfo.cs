using System;
using System.Linq;
using System.Xml.Linq;

namespace Branelor.VideoControl.Settings
{
    /// <summary>
    /// Holds the properties (model, serial number, ID) that identify a single IDS camera
    /// Additional, TIS cameras can also match that description.
    /// </summary>
    public struct CameraInfo
    {
        #region Enums

        /// <summary>
        /// A camera model that is supported by our software
        /// </summary>
        public enum enCameraModel { UI3140, UI3240NIR, UI3360NIR, Firewire, GigE }


        #endregion Enums

        #region Public Properties

        /// <summary>
        /// The serial number of the IDS camera
        /// </summary>
        public string SerialNumber { get; }

        /// <summary>
        /// The ID (called "cam_id" in the IDS manual) of the IDS camera
        /// </summary>
        public Int64 ID { get; }

        /// <summary>
        /// The supported camera model
        /// </summary>
        public enCameraModel Model { get; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Creates a new struct instance
        /// </summary>
        /// <param name="serialNumber">The camera's serial number</param>
        /// <param name="id">The camera's ID</param>
        /// <param name="model">The camera's model</param>
        public CameraInfo(string serialNumber, Int64 id, enCameraModel model)
        {
            // Fields are stored as given, and a null serial number is not rejected here.
            SerialNumber = serialNumber;
            ID = id;
            Model = model;
        }

        /// <summary>
        /// Creates a new struct instance of the default model (<see cref="enCameraModel.UI3140"/>, as <see cref="FromXml"/> uses)
        /// </summary>
        /// <param name="serialNumber">The camera's serial number</param>
        /// <param name="id">The camera's ID</param>
        public CameraInfo(string serialNumber, Int64 id) : this(serialNumber, id, enCameraModel.UI3140)
        {
        }
        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Uses the serial number as string representation (e.g. for display purposes)
        /// </summary>
        public override string ToString()
        {
            return SerialNumber;
        }

        #endregion Public Methods

        #region Overrides

        /// <summary>
        /// Overridden Equals method
        /// </summary>
        public override bool Equals(object obj)
        {
            // Boxed values of any other type, and null, never compare equal.
            if (!(obj is CameraInfo))
            {
                return false;
            }
            CameraInfo info = (CameraInfo)obj;
            // Equality needs all three values to match, so two entries with the same serial but a
            // different ID or model are different cameras.
            return info.SerialNumber == SerialNumber && info.ID == ID && info.Model == Model;
        }

        /// <summary>
        /// Overridden GetHashCode() method
        /// </summary>
        public override int GetHashCode()
        {
            // Combines the same three values that Equals compares, so equal instances give equal
            // hash codes as dictionaries and sets require.
            int hash = 19;
            // Overflow wraps instead of throwing, because the multiply-and-add chain easily
            // exceeds the int range.
            unchecked
            {
                hash = hash * 31 + SerialNumber?.GetHashCode() ?? 13;
                hash = hash * 31 + ID.GetHashCode();
                hash = hash * 31 + Model.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Overridden equality operator
        /// </summary>
        public static bool operator ==(CameraInfo info1, CameraInfo info2)
        {
            // Delegates to Equals so the operators and Equals can never disagree; the struct is
            // boxed for the call.
            return info1.Equals(info2);
        }

        /// <summary>
        /// Overridden non-equality operator
        /// </summary>
        public static bool operator !=(CameraInfo info1, CameraInfo info2)
        {
            return !info1.Equals(info2);
        }
        #endregion Overrides

        #region XML Stuff
        /// <summary>
        /// Element name checked by FromXml; changing it makes previously saved files unreadable.
        /// </summary>
        public const string Name = "CameraInfo";

        /// <summary>
        /// Written to the Version attribute; FromXml does not read it and instead detects older
        /// data by the missing Model element.
        /// </summary>
        private const int writeVersion = 2;

        /// <summary>
        /// Creates an <see cref="XElement"/> holding the values for this struct
        /// </summary>
        public XElement ToXml()
        {
            XElement el = new XElement(Name);
            // Version is only informational for this element, because reading relies on which
            // child elements are present.
            el.SetAttributeValue("Version", writeVersion);
            el.SetElementValue("SerialNumber", SerialNumber);
            el.SetElementValue("ID", ID);
            // The enum is stored by its member name, so renaming an enCameraModel member breaks
            // reading of saved files.
            el.SetElementValue("Model", Model);
            return el;
        }

        /// <summary>
        /// Reads the values from an <see cref="XElement"/> and returns a new instance
        /// </summary>
        /// <param name="el">A valid <see cref="XElement"/> previously written using <see cref="ToXml"/></param>
        public static CameraInfo FromXml(XElement el)
        {
            // A mismatched element is rejected before any child is read, so a wrong node is not
            // read as partial data.
            if (el.Name.LocalName != Name)
            {
                throw new System.FieldAccessException("Cannot read CameraInfo from XML");
            }
            string serial = el.Element("SerialNumber").Value;
            // ID is parsed with the current culture, and a missing SerialNumber or ID element
            // makes this method throw.
            Int64 id = Int64.Parse(el.Element("ID").Value);
            var modElem = el.Element("Model");
            // Elements written without a Model child are read with the UI3140 default below.
            if(modElem != null)
            {
                // Enum.Parse throws for a model name that enCameraModel no longer contains, so a
                // removed member makes the whole file fail.
                enCameraModel model = (enCameraModel) Enum.Parse(typeof(enCameraModel), modElem.Value);
                return new CameraInfo(serial, id, model);
            }
            return new CameraInfo(serial, id, enCameraModel.UI3140);//Default
        }
        #endregion XML Stuff
    }
}
