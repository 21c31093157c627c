/*
 * Writes the recorder settings to XML and reads them back, and checks how reading repairs old or
 * unsupported values. CreateChangedSettings moves every settings group off its defaults, so a
 * write/read pair shows whether each field survives; comparisons go through ToXml strings, so a
 * dropped field shows as a text difference. Further tests cover reading a version-1 file, snapping
 * frame rate and file format to supported values, format display names, finding the data path in
 * an ini file, and building file names from prefix and suffix. Each instance works in its own
 * GUID-named temporary folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Branelor.VideoControl.Settings;
using Xunit;
using Codec = BranelorVideoCreator.VideoCreatorSettings.enCodec;
using Format = BranelorVideoCreator.VideoCreatorSettings.enFormat;
using PrefixSuffix = Branelor.VideoControl.Settings.FileNameCreatorSettings.enPrefixSuffix;

namespace BranelorVideoRecorder.Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// The field initializer creates the folder, and FullName gives the absolute path later
        /// used as DataFilePath.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private VideoControlSettings CreateChangedSettings()
        {
            var settings = new VideoControlSettings();
            VideoSettings video = settings.VideoSettings;
            video.Resolution = new System.Drawing.Size(800, 600);
            video.FrameRate = 20;
            // The chained assignment sets all four flags to true.
            video.IncludeDuration = video.IncludeFrameNumber = video.IncludeTimestamp = video.SynchronizeWithSuite = true;
            video.HardwareColorCorrection = true;
            video.VideoFormat = new FileFormat(Codec.H264, Format.AVI);
            FileNameCreatorSettings names = settings.FileNameCreatorSettings;
            names.DataFilePath = dir;
            names.FileName = "Rat7";
            names.AutoPrefix = PrefixSuffix.Date;
            names.AutoSuffix = PrefixSuffix.DateTime;
            names.FileExtension = "avi";
            // The same serial keys both the default camera selection and the per-camera settings
            // dictionary.
            settings.CameraManagerSettings.DefaultSelection.Add(new CameraInfo("4102800001", 3, CameraInfo.enCameraModel.GigE));
            settings.CameraManagerSettings.CameraSettingsCollection["4102800001"] = new CameraSettings
            {
                ExposureTime = 12.5, MasterGain = 7, AutoExposure = true, AutoMasterGain = true, Label = "top_left"
            };
            return settings;
        }

        [Fact]
        public void SettingsWrittenAreReadBackIntoNewObjects()
        {
            VideoControlSettings written = CreateChangedSettings();
            string file = Path.Combine(dir, "settings.xml");
            written.Write(file);

            var read = new VideoControlSettings();
            read.Read(file);

            // Comparing serialized XML checks every written field at once without needing equality
            // members on the settings classes.
            Assert.Equal(written.VideoSettings.ToXml().ToString(), read.VideoSettings.ToXml().ToString());
            Assert.Equal(written.FileNameCreatorSettings.ToXml().ToString(), read.FileNameCreatorSettings.ToXml().ToString());
            Assert.Equal(written.CameraManagerSettings.ToXml().ToString(), read.CameraManagerSettings.ToXml().ToString());
            // After reading, the default selection holds exactly one camera, and its model
            // survives.
            Assert.Equal(CameraInfo.enCameraModel.GigE, read.CameraManagerSettings.DefaultSelection.Single().Model);
        }

        [Fact]
        public void Version1FileKeepsHardwareColorCorrectionAndCameraSettings()
        {
            string file = Path.Combine(dir, "settings.xml");
            CreateChangedSettings().Write(file);
            XElement root = XElement.Load(file);
            // The file is turned into a version-1 file: the root and video section are marked
            // version 1, and the camera section and the HardwareColorCorrection element are
            // removed.
            root.SetAttributeValue("Version", 1);
            root.Element(CameraManagerSettings.Name).Remove();
            root.Element(VideoSettings.Name).SetAttributeValue("Version", 1);
            root.Element(VideoSettings.Name).Element("HardwareColorCorrection").Remove();
            root.Save(file);

            var settings = new VideoControlSettings();
            // This entry exists before Read, to show that a file without a camera section leaves
            // the collection untouched.
            settings.CameraManagerSettings.CameraSettingsCollection["kept"] = new CameraSettings();
            settings.Read(file);

            // The missing element reads as false, while the frame rate still comes from the file
            // as 20.
            Assert.False(settings.VideoSettings.HardwareColorCorrection);
            Assert.Equal("kept", settings.CameraManagerSettings.CameraSettingsCollection.Keys.Single());
            Assert.Equal(20, settings.VideoSettings.FrameRate);
        }

        [Theory]
        [InlineData(30, 25)]
        [InlineData(15, 10)] // a tie keeps the earlier rate
        public void UnsupportedFrameRateIsSnappedToNearest(int stored, int expected)
        {
            var settings = new VideoSettings();
            // An unsupported rate from XML is replaced by the closest supported one; per the rows,
            // 30 becomes 25 and 15 becomes 10.
            settings.Read(new VideoSettings { FrameRate = stored }.ToXml());
            Assert.Equal(expected, settings.FrameRate);
        }

        [Theory]
        [InlineData(Codec.MJPEG, Format.MP4_VIDEO, Codec.MPEG4, Format.AVI)]
        [InlineData(Codec.H264, Format.AVI, Codec.H264, Format.AVI)]
        public void UnknownFileFormatBecomesFirstAvailable(Codec codec, Format format, Codec expectedCodec, Format expectedFormat)
        {
            var settings = new VideoSettings();
            // A codec and container pair that is not offered falls back to MPEG4 in AVI, while a
            // supported pair such as H264 in AVI passes unchanged.
            settings.Read(new VideoSettings { VideoFormat = new FileFormat(codec, format) }.ToXml());
            Assert.Equal(new FileFormat(expectedCodec, expectedFormat), settings.VideoFormat);
        }

        [Theory]
        [InlineData(Codec.MPEG4, Format.MP4_VIDEO, "Codec: MPEG-4, Container: MP4 (*.mp4)", "mp4")]
        [InlineData(Codec.MJPEG, Format.MPEG_TRANSPORT, "Codec: Motion JPEG, Container: MPEG-TS (*.mpg)", "mpg")]
        [InlineData(Codec.H264, Format.MATROSKA, "Codec: H264, Container: MATROSKA (*.webm)", "webm")]
        public void FileFormatNamesAndExtensions(Codec codec, Format format, string name, string extension)
        {
            var fileFormat = new FileFormat(codec, format);
            // AsString names codec and container and appends the extension pattern; FileExtension
            // gives the bare extension.
            Assert.Equal(name, fileFormat.AsString);
            Assert.Equal(extension, fileFormat.FileExtension);
            // A container value outside the enumeration is refused by the constructor.
            Assert.Throws<ArgumentOutOfRangeException>(() => new FileFormat(codec, (Format)99));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DataPathIsTakenFromExperimenterIni(bool directoryExists)
        {
            // The variable is restored in finally, so later tests see the original environment
            // even after a failed assert.
            string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            try
            {
                // Mono takes the application data folder from XDG_CONFIG_HOME.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
                string ini = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"Contoso Instruments\Contoso Experimenter\Contoso Experimenter.ini");
                Directory.CreateDirectory(Path.GetDirectoryName(ini));
                // When directoryExists is false the path lies under a "missing" folder that is
                // never created; only dir/data is created, so only the true case points at an
                // existing folder.
                string dataPath = Path.Combine(dir, directoryExists ? "" : "missing", "data");
                Directory.CreateDirectory(Path.Combine(dir, "data"));
                File.WriteAllText(ini, "[Config]\r\nPathToRecorderDataFiles = " + dataPath + "\r\n");

                // A configured folder that does not exist falls back to the desktop.
                string expected = directoryExists ? dataPath : Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                Assert.Equal(expected, new FileNameCreatorSettings().DataFilePath);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
            }
        }

        [Theory]
        [InlineData(PrefixSuffix.None, PrefixSuffix.None, @"Rat7")]
        [InlineData(PrefixSuffix.Date, PrefixSuffix.None, @"\d{4}-\d\d-\d\d_Rat7")]
        [InlineData(PrefixSuffix.DateTime, PrefixSuffix.None, @"\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d_Rat7")]
        [InlineData(PrefixSuffix.None, PrefixSuffix.Date, @"Rat7_\d{4}-\d\d-\d\d")]
        [InlineData(PrefixSuffix.None, PrefixSuffix.DateTime, @"Rat7_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d")]
        public void FileNamesFollowPrefixAndSuffix(PrefixSuffix prefix, PrefixSuffix suffix, string basePattern)
        {
            var settings = new FileNameCreatorSettings { DataFilePath = dir, FileName = "Rat7", AutoPrefix = prefix, AutoSuffix = suffix, FileExtension = "avi" };

            // The base name is built once per recording, then each camera name and the extension
            // are appended. With Date prefix this gives dir/yyyy-MM-dd_Rat7_cam1.avi, a prefix
            // ending and a suffix starting with an underscore.
            string baseFileName = FileNameCreator.CreateBaseFileName(settings);
            string fileName = FileNameCreator.CreateFileNameFromBase(settings, baseFileName, "cam1");

            Assert.Matches("^" + basePattern + "$", baseFileName);
            Assert.Equal(Path.Combine(dir, baseFileName + "_cam1.avi"), fileName);
        }
    }
}
