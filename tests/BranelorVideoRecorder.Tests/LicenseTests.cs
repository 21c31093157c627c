/*
 * Exercises the licence file format, the licence manager and the camera manager's label
 * bookkeeping. xUnit builds a fresh instance per test, so each test gets its own empty temporary
 * directory, and Dispose removes it afterwards. Tests build licences through NewLicense and write
 * them to disk. They read them back through ReadUnverified, which calls the non-public reader by
 * reflection so contents can be compared even though the public loader rejects them. Accepts folds
 * a thrown exception into false, so a check that refuses and a check that throws count alike.
 */
using System;
using System.IO;
using System.Reflection;
using Branelor.LicenseFileHandler;
using Branelor.VideoControl.Settings;
using Branelor.VideoRecorder;
using Xunit;

namespace BranelorVideoRecorder.Tests
{
    public sealed class LicenseTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form (32 hex digits, no dashes) keeps repeated or parallel runs from
        /// sharing files; the constructor creates the folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "LicenseTests" + Guid.NewGuid().ToString("N"));

        public LicenseTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes every .lic file the test wrote.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// ExpirationDate is relative to DateTime.Today, so expiry checks give the same answer
        /// whenever the tests run, while CreationDate is fixed so the serialized text is
        /// predictable.
        /// </summary>
        private static LicenseFile NewLicense(string device = "4102800001", LicenseFile.enLicenseExpiration mode = LicenseFile.enLicenseExpiration.Date, int expiresInDays = 365, string number = "42")
        {
            return new LicenseFile
            {
                CreationDate = new DateTime(2026, 2, 1), ExpirationMode = mode, ExpirationDate = DateTime.Today.AddDays(expiresInDays),
                VendorName = "Branelor", ProductName = "Video Recorder", LicenseNumber = number, DeviceInfo = device, Signature = "c2lnbmF0dXJl"
            };
        }

        // The file is read without the signature check, which no licence passes while the key is withheld.
        private static LicenseFile ReadUnverified(string path)
        {
            var license = new LicenseFile();
            // GetMethod finds the reader only by its exact name; any exception thrown inside it
            // reaches the caller wrapped in a TargetInvocationException.
            typeof(LicenseFile).GetMethod("ReadFromLicenseFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(license, new object[] { path });
            return license;
        }

        private static bool Accepts(Func<bool> check)
        {
            // Any exception counts as rejection, so an assert on the result holds whether the
            // check returns false or throws.
            try { return check(); }
            catch (Exception) { return false; }
        }

        [Fact]
        public void LicenseFileRoundTripsAndIsRefusedWithoutKey()
        {
            var license = NewLicense();
            // Pinning the expiry makes the "Expires" line of the expected text fixed.
            license.ExpirationDate = new DateTime(2027, 2, 1);
            string path = Path.Combine(dir, "a.lic");
            license.Write(path);

            var read = ReadUnverified(path);
            Assert.True(read.Equals(license));
            // The text is a header line followed by one "Key: value" line per field with CRLF
            // endings, and dates written day.month.year; 1 Feb 2026 becomes 01.02.2026.
            Assert.Equal("BranelorLicenseFile 1\r\nCreated: 01.02.2026\r\nExpiration Mode: Date\r\nExpires: 01.02.2027\r\nVendor: Branelor\r\n"
                + "Product: Video Recorder\r\nLicense Number: 42\r\nDevice Info: 4102800001\r\n", read.ToLicenseString(includeSignature: false));

            // The public loader checks the signature, so the same file that reads back above fails
            // here.
            Assert.ThrowsAny<Exception>(() => LicenseFile.FromLicenseFile(path));
            Assert.False(Accepts(read.HasValidSignature));
        }

        [Fact]
        public void MissingOrUnreadableFilesAreRejected()
        {
            // A missing file surfaces as FileNotFoundException, while both non-XML text and XML
            // lacking fields become LicenseFileException.
            Assert.Throws<FileNotFoundException>(() => LicenseFile.FromLicenseFile(Path.Combine(dir, "none.lic")));
            string path = Path.Combine(dir, "bad.lic");
            File.WriteAllText(path, "no xml");
            Assert.Throws<LicenseFile.LicenseFileException>(() => LicenseFile.FromLicenseFile(path));
            File.WriteAllText(path, "<License><Created>01.02.2026</Created></License>");
            Assert.Throws<LicenseFile.LicenseFileException>(() => LicenseFile.FromLicenseFile(path));
        }

        [Theory]
        [InlineData(LicenseFile.enLicenseExpiration.Unlimited, -1, true)]
        [InlineData(LicenseFile.enLicenseExpiration.Date, 1, true)]
        [InlineData(LicenseFile.enLicenseExpiration.Date, -1, false)]
        public void ExpiryFollowsTheMode(LicenseFile.enLicenseExpiration mode, int expiresInDays, bool valid)
        {
            // Unlimited passes even with a date in the past; Date mode passes one day ahead and
            // fails one day behind.
            Assert.Equal(valid, NewLicense(mode: mode, expiresInDays: expiresInDays).HasValidExpirationDate());
        }

        [Fact]
        public void ManagerSkipsUnreadableFilesAndRefusesUnlicensedSerials()
        {
            File.WriteAllText(Path.Combine(dir, "bad.lic"), "no xml");
            // Loading a folder that holds only an unreadable file yields no licences rather than
            // an exception.
            var manager = new LicenseManager(dir);
            manager.LoadLicenseFiles();

            Assert.Empty(manager.GetLicenses());
            Assert.False(manager.ValidateLicense("4102800001"));
            // With no licence stored for the serial, IsLicenseNewer gives false.
            Assert.False(manager.IsLicenseNewer(NewLicense()));
            manager.SaveLicense(NewLicense(mode: LicenseFile.enLicenseExpiration.Unlimited));
            // Even a saved unlimited licence cannot pass ValidateLicense, because it does not pass
            // the signature check.
            Assert.False(Accepts(() => manager.ValidateLicense("4102800001")));
        }

        [Theory]
        [InlineData(LicenseFile.enLicenseExpiration.Unlimited, LicenseFile.enLicenseExpiration.Date, 10, true)]
        [InlineData(LicenseFile.enLicenseExpiration.Date, LicenseFile.enLicenseExpiration.Date, -10, true)]
        [InlineData(LicenseFile.enLicenseExpiration.Date, LicenseFile.enLicenseExpiration.Date, 10, false)]
        [InlineData(LicenseFile.enLicenseExpiration.Date, LicenseFile.enLicenseExpiration.Unlimited, -10, false)]
        public void ManagerAsksBeforeReplacingABetterLicense(LicenseFile.enLicenseExpiration stored, LicenseFile.enLicenseExpiration imported, int laterByDays, bool worse)
        {
            var manager = new LicenseManager(dir);
            manager.SaveLicense(NewLicense(mode: stored));
            // Per the rows, the result is true when the stored licence is better than the import.
            // Stored Date at 365 days against imported Date at 375 gives false, and at 355 gives
            // true. Stored Unlimited beats any date, and an imported Unlimited always wins.
            Assert.Equal(worse, manager.IsLicenseNewer(NewLicense(mode: imported, expiresInDays: 365 + laterByDays)));
        }

        [Fact]
        public void SaveLicenseReplacesTheDevicesFile()
        {
            var manager = new LicenseManager(dir);
            manager.SaveLicense(NewLicense(number: "1"));
            manager.SaveLicense(NewLicense(number: "2"));

            // The second save for the same serial overwrites the single file License_<serial>.lic.
            // Both the file and the manager's GetLicense hold the later number.
            string file = Assert.Single(Directory.GetFiles(dir));
            Assert.Equal("License_4102800001.lic", Path.GetFileName(file));
            Assert.Equal("2", ReadUnverified(file).LicenseNumber);
            Assert.Equal("2", manager.GetLicense("4102800001").LicenseNumber);
        }

        [Fact]
        public void CameraManagerKeepsLabelsBySerialAndMirrorsThemIntoSettings()
        {
            var settings = new CameraManagerSettings();
            var manager = new CameraManager(settings);
            // Cameras are keyed by serial, so re-adding the left camera with label "Right" changes
            // its label instead of adding a third entry.
            var left = new CameraInfo("4102800001", 1, CameraInfo.enCameraModel.UI3140);
            var other = new CameraInfo("4102800002", 2, CameraInfo.enCameraModel.UI3240NIR);

            manager.AddCamera(left, "Left");
            // A camera added without a label gets its serial as the label.
            manager.AddCamera(other);
            manager.AddCamera(left, "Right");

            Assert.Equal(2, manager.NumCameras);
            Assert.Equal("Right", manager.GetCameraLabel(left));
            Assert.Equal("Right", settings.CameraSettingsCollection["4102800001"].Label);
            Assert.Equal("4102800002", settings.CameraSettingsCollection["4102800002"].Label);

            // Removing a camera from the manager leaves its entry in the settings collection.
            manager.RemoveCamera("4102800002");
            Assert.False(manager.ContainsCamera("4102800002"));
            Assert.True(manager.ContainsCamera("4102800001"));
            Assert.Equal("4102800002", settings.CameraSettingsCollection["4102800002"].Label);
        }
    }
}
