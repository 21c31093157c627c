using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Branelor.Tools;

namespace Branelor.VideoControl.Settings
{
    /// <summary>
    /// Holds settings for the <see cref="FileNameCreator"/> class
    /// </summary>
    public class FileNameCreatorSettings
    {
        #region Enums
        /// <summary>
        /// How to automatically create a prefix or suffix (see <see cref="AutoPrefix"/> or <see cref="AutoSuffix"/>)
        /// </summary>
        public enum enPrefixSuffix { None, Date, DateTime }

        #endregion Enums

        #region Public Properties
        /// <summary>
        /// The path where to save the file (e.g. "C:\Users\Public\Documents\Data")
        /// </summary>
        public string DataFilePath { get; set; }

        /// <summary>
        /// The filename without path and extension (e.g. "TestFile")
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// How to automatically create a prefix
        /// If this value is other than <see cref="enPrefixSuffix.None"/>, prefix and underscore will be inserted before the filename when creating the new filename via <see cref="GetNewFileName()"/>
        /// </summary>
        public enPrefixSuffix AutoPrefix { get; set; }

        /// <summary>
        /// How to automatically create a suffix
        /// If this value is other than <see cref="enPrefixSuffix.None"/>, an underscore and the suffix will be added after the filename when creating the new filename via <see cref="GetNewFileName()"/>
        /// </summary>
        public enPrefixSuffix AutoSuffix { get; set; }

        /// <summary>
        /// The filename extension (e.g. "awf")
        /// <remarks>Must not include the dot (e.g. set to "awf", not ".awf")</remarks>
        /// </summary>
        public string FileExtension { get; set; }
        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Creates an instance with default settings
        /// </summary>
        public FileNameCreatorSettings()
        {
            // Resolved once on construction; Read replaces it with the stored path without
            // checking that it exists.
            DataFilePath = GetDataFilePath();
            FileName = "BranelorVideo";
            // By default the name is prefixed with date and time and has no suffix.
            AutoPrefix = enPrefixSuffix.DateTime;
            AutoSuffix = enPrefixSuffix.None;
            // Stored without the dot, as FileExtension requires.
            FileExtension = "mp4";
        }
        #endregion Constructors

        private string GetDataFilePath()
        {
            // Reads the recorder data path from the experimenter's ini file under the roaming
            // application data folder.
            var experimenterSettingsFilePath =
                  Path.Combine(
                  Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                  @"Contoso Instruments\Contoso Experimenter\Contoso Experimenter.ini");

            // The desktop is the fallback whenever the ini file, its Config section or the named
            // directory is missing.
            var defaultFilePath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Any error while reading the ini file falls back to the desktop, so the constructor
            // never fails because of it.
            try
            {
                if (File.Exists(experimenterSettingsFilePath))
                {
                    //If true: Can read the corresponding key from MEA experimenter's settings file
                    IniFileHandler settingsFileHandler = new IniFileHandler(experimenterSettingsFilePath);
                    if (settingsFileHandler.HasSection("Config"))
                    {
                        // The returned value is used only if that directory currently exists.
                        var resultPath = settingsFileHandler.GetString("Config", "PathToRecorderDataFiles", defaultFilePath);
                        if (Directory.Exists(resultPath))
                        {
                            return resultPath;
                        }                       
                    }
                }
            }
            catch (Exception)
            {
                // Not handled, return the default result.
            }

            return defaultFilePath;
        }

        #region XML Stuff
        public const string Name = "FileNameCreatorSettings";

        private const int version = 1;

        /// <summary>
        /// Creates an <see cref="XElement"/> object containing the current settings
        /// </summary>
        /// <returns>An <see cref="XElement"/> holding the current settings</returns>
        public XElement ToXml()
        {
            XElement xel = new XElement(Name);
            xel.SetAttributeValue("Version", version);
            // The path is stored as given; an empty or unavailable path is not checked here.
            xel.SetElementValue("DataFilePath", DataFilePath);
            xel.SetElementValue("FileName", FileName);
            xel.SetElementValue("AutoPrefix", AutoPrefix);
            xel.SetElementValue("AutoSuffix", AutoSuffix);
            xel.SetElementValue("FileExtension", FileExtension);

            return xel;
        }

        /// <summary>
        /// Reads the values from an <see cref="XElement"/> that has been previously created using <see cref="ToXml"/>
        /// </summary>
        /// <param name="el">The <see cref="XElement"/> holding the settings</param>
        public void Read(XElement el)
        {
            // The name check comes first, so a wrong element changes nothing.
            if(el.Name.LocalName != Name)
            {
                throw new System.FieldAccessException("Cannot read FileNameCreatorSettings from XML");
            }
            // Values are assigned one by one, so a missing element or an unknown enum name throws
            // after earlier properties have already changed.
            DataFilePath = el.Element("DataFilePath").Value;
            FileName = el.Element("FileName").Value;
            // Prefix and suffix are stored by enum member name, so renaming None, Date or DateTime
            // breaks reading of saved files.
            AutoPrefix = (enPrefixSuffix) Enum.Parse(typeof(enPrefixSuffix), el.Element("AutoPrefix").Value);
            AutoSuffix = (enPrefixSuffix)Enum.Parse(typeof(enPrefixSuffix), el.Element("AutoSuffix").Value);
            FileExtension = el.Element("FileExtension").Value;
        }
        #endregion XML Stuff
    }
}
