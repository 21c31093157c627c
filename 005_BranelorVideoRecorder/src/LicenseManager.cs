/*
 * Holds one license per DeviceInfo value, loaded from .lic files in a directory and written back
 * there, and answers whether a product is licensed. LoadLicenseFiles fills the map and uses
 * IsLicenseNewer to keep an already loaded license when a later file would give less coverage.
 * SaveLicense replaces both the map entry and its file. IsRequestedProductLicensed grants
 * everything when a valid debug entry is present; otherwise it needs a matching entry with a valid
 * expiration date and signature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Branelor.LicenseFileHandler;

namespace Branelor.VideoRecorder
{
    internal class LicenseManager : ILicenseManager
    {
        private const string debugLicenseString = "BranelorDebug";
        private readonly string licenseDirectory;
        /// <summary>
        /// Values also remember the file each license came from, so SaveLicense can delete it on
        /// replacement.
        /// </summary>
        private Dictionary<string, LicenseFileWithPath> licenseDict;
        public bool CanDisplayLicenseDialog => true;

        public LicenseManager(string licenseDirectory)
        {
            this.licenseDirectory = licenseDirectory;
            licenseDict = new Dictionary<string, LicenseFileWithPath>();
        }

        public async Task LoadLicensesAsync()
        {
            // Runs the synchronous load on a thread-pool thread so the caller can await it.
            await Task.Run(() =>
            {
                LoadLicenseFiles();
            });
        }

        public void LoadLicenseFiles()
        {
            if (Directory.Exists(licenseDirectory))
            {
                var allLicenseFiles = Directory.GetFiles(licenseDirectory, "*.lic");
                for (var i = 0; i < allLicenseFiles.Length; ++i)
                {
                    try
                    {
                        var licenseFile = LicenseFile.FromLicenseFile(allLicenseFiles[i]);
                        // A file is skipped when it would shorten coverage for a device already
                        // loaded; with equal expiration dates the later file replaces the earlier
                        // one.
                        if (!IsLicenseNewer(licenseFile))
                        {
                            licenseDict[licenseFile.DeviceInfo] = new LicenseFileWithPath(licenseFile, allLicenseFiles[i]);
                        }
                    }
                    catch (LicenseFile.LicenseFileException ex)
                    {
                        // Only license-format errors are logged and skipped; any other exception
                        // ends the loop and propagates.
                        Console.WriteLine("Error loading " + allLicenseFiles[i] + " : " + ex.Message);
                    }
                }
            }
        }

        public void SaveLicense(LicenseFile license)
        {
            if (licenseDict.ContainsKey(license.DeviceInfo))
            {
                var currentLicense = licenseDict[license.DeviceInfo];
                if (File.Exists(currentLicense.Path))
                {
                    // The replaced entry's old file is deleted first because it may sit under a
                    // different name than the one built below.
                    File.Delete(currentLicense.Path);
                }
            }

            var path = "License_" + license.DeviceInfo + ".lic";
            path = Path.Combine(licenseDirectory, path);
            // The map is updated even if the directory is missing, in which case the license
            // exists only in memory.
            licenseDict[license.DeviceInfo] = new LicenseFileWithPath(license, path);

            if (Directory.Exists(licenseDirectory))
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                license.Write(path);
            }
        }

        /// <summary>
        /// Returns true only when the device already has an entry and the incoming license either
        /// is limited while the current one is unlimited, or both are limited and the incoming one
        /// expires earlier; an unlimited incoming license or an unknown device gives false.
        /// </summary>
        public bool IsLicenseNewer(LicenseFile license)
        {
            if (licenseDict.ContainsKey(license.DeviceInfo))
            {
                var currentLicense = licenseDict[license.DeviceInfo];
                if (license.ExpirationMode != LicenseFile.enLicenseExpiration.Unlimited)
                {
                    if (currentLicense.ExpirationMode != LicenseFile.enLicenseExpiration.Unlimited)
                    {
                        return license.ExpirationDate < currentLicense.ExpirationDate;
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        public bool ValidateLicense(string pin)
        {
            // The pin is used as the map key, so it must equal a license's DeviceInfo.
            return IsRequestedProductLicensed(pin);
        }

        public bool IsRequestedProductLicensed(string productName)
        {
            var debugLicenseExists = CheckDebugLicenseExists();
            if (debugLicenseExists)
            {
                return true;
            }

            // Keys are DeviceInfo values, so productName is matched against those; expiration is
            // checked before the signature, and both must hold.
            if (licenseDict.ContainsKey(productName) && licenseDict[productName].HasValidExpirationDate())
            {
                return licenseDict[productName].HasValidSignature();
            }
            return false;
        }

        private bool CheckDebugLicenseExists()
        {
            if (licenseDict.ContainsKey(debugLicenseString))
            {
                if (licenseDict[debugLicenseString].HasValidExpirationDate())
                {
                    return licenseDict[debugLicenseString].HasValidSignature();
                }
            }
            return false;
        }

        public LicenseFile GetLicense(string productName)
        {
            return licenseDict.ContainsKey(productName) ? licenseDict[productName] : null;
        }

        public List<LicenseFile> GetLicenses()
        {
            return licenseDict.Count == 0 ? new List<LicenseFile>() : licenseDict.Values.Select(e => e as LicenseFile).ToList();
        }

        /// <summary>
        /// Copies the listed license fields into a subclass that also records the file path.
        /// </summary>
        private class LicenseFileWithPath : LicenseFile
        {
            public string Path { get; }

            public LicenseFileWithPath(LicenseFile license, string path)
            {
                Path = path;
                CreationDate = license.CreationDate;
                DeviceInfo = license.DeviceInfo;
                ExpirationDate = license.ExpirationDate;
                ExpirationMode = license.ExpirationMode;
                LicenseNumber = license.LicenseNumber;
                ProductName = license.ProductName;
                Signature = license.Signature;
                VendorName = license.VendorName;
            }
        }
    }
}
