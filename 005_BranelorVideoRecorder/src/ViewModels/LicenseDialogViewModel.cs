/*
 * Backs a license dialog by listing usable licenses and the cameras that still lack one.
 * Initialize must run before anything else: it fills ValidLicenses from the license manager, keeps
 * both managers, subscribes to camera list changes and computes the unlicensed cameras.
 * ImportLicenseFile reads a file and warns if it has expired; otherwise AddNewLicense may ask the
 * user to confirm a replacement, updates the displayed list, saves the file through the license
 * manager and recomputes the unlicensed cameras. Rows shown in the dialog are License objects
 * built from license files, with the expiration already turned into text.
 */
using Branelor.LicenseFileHandler;
using Branelor.VideoControl.Settings;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using WpfTools.MVVM;

namespace Branelor.VideoRecorder.ViewModels
{
  class LicenseDialogViewModel : ViewModelBase
  {

    #region Properties implementing INotifyPropertyChanged

    /// <summary>
    /// An import replaces any entry with the same SerialNumber instead of adding a second row for
    /// it.
    /// </summary>
    public ObservableCollection<License> ValidLicenses { get; }
    public ObservableCollection<CameraInfo> CamerasWithoutLicense { get; }

    #endregion

    #region Private members

    private LicenseManager licenseManager;
    private CameraManager cameraManager;

    private bool showCamerasWithoutLicense;
    /// <summary>
    /// True exactly when the last refresh found at least one unlicensed camera; the setter raises a
    /// change notice even when the value is unchanged.
    /// </summary>
    public bool ShowCamerasWithoutLicense
    {
      get => this.showCamerasWithoutLicense;
      private set
      {
        this.showCamerasWithoutLicense = value;
        this.OnChanged(nameof(ShowCamerasWithoutLicense));
      }
    }

    #endregion

    /// <summary>
    /// Both collections are created once here and never replaced, so views bound to them stay
    /// attached; later code only changes their contents.
    /// </summary>
    public LicenseDialogViewModel()
    {
      ShowCamerasWithoutLicense = false;

      ValidLicenses = new ObservableCollection<License>();
      CamerasWithoutLicense = new ObservableCollection<CameraInfo>();
    }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    /// <param name="licenseManager">The license manager.</param>
    /// <param name="cameraManager">The camera manager.</param>
    public void Initialize(LicenseManager licenseManager, CameraManager cameraManager)
    {
      // Fill the list of valid licenses
      foreach (LicenseFile licenseFile in licenseManager.GetLicenses())
      {
        // License files that fail this check are left out of the dialog list.
        if (licenseFile.HasValidExpirationDate())
        {
          License license = License.FromLicenseFile(licenseFile);
          ValidLicenses.Add(license);
        }
      }

      this.licenseManager = licenseManager;

      this.cameraManager = cameraManager;
      // From here on, every camera list change rebuilds CamerasWithoutLicense through
      // OnCameraListChanged.
      this.cameraManager.EvtCameraListChanged += this.OnCameraListChanged;
      this.UpdateCamerasWithoutLicense();
    }

    private void OnCameraListChanged(object sender, CameraManager.CameraListChangedEventArgs e)
    {
      this.UpdateCamerasWithoutLicense();
    }

    private void UpdateCamerasWithoutLicense()
    {
      // The list is rebuilt from scratch, so a camera that has gained a license drops out on the
      // next refresh.
      this.CamerasWithoutLicense.Clear();
      foreach (CameraInfo camera in this.cameraManager.GetCameras())
      {
        // The camera's serial number is the key checked against the stored licenses.
        if (!this.licenseManager.IsRequestedProductLicensed(camera.SerialNumber))
        {
          this.CamerasWithoutLicense.Add(camera);
        }
      }

      this.ShowCamerasWithoutLicense = (this.CamerasWithoutLicense.Count > 0);
    }

    /// <summary>
    /// Tries to load and import a license file.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    public void ImportLicenseFile(string filePath)
    {
      // Only LicenseFileException is caught, and its message is appended to the localized "can't
      // load" text.
      try
      {
        LicenseFile licenseFile = LicenseFile.FromLicenseFile(filePath);

        if (licenseFile.HasValidExpirationDate())
        {
          AddNewLicense(licenseFile);
        }
        else
        {
          MessageBox.Show(Properties.Resources.VideoRecorder_Dialog_License_ExpiredLicense, Properties.Resources.VideoRecorder_Dialog_License_LicenseFileDetected, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
      }
      catch (LicenseFile.LicenseFileException e)
      {
        MessageBox.Show(Properties.Resources.VideoRecorder_Dialog_License_CantLoadLicense + e.Message, Properties.Resources.App_Title, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    #region Private helpers

    /// <summary>
    /// Unlimited licenses show the localized "never expires" text; every other mode shows
    /// ExpirationDate in the current culture's short date pattern.
    /// </summary>
    private static string GetExpirationDate(LicenseFile licenseFile)
    {
      switch (licenseFile.ExpirationMode)
      {
        case LicenseFile.enLicenseExpiration.Unlimited:
          return Properties.Resources.License_Dialog_LicenseExpiration_NeverExpires;
        default:
          return licenseFile.ExpirationDate.ToShortDateString();
      }
    }

    /// <summary>
    /// Adds a new license.
    /// </summary>
    /// <param name="licenseFile">The license file.</param>
    private void AddNewLicense(LicenseFile licenseFile)
    {
      License license = License.FromLicenseFile(licenseFile);

      // The user is asked to confirm only when IsLicenseNewer returns true; answering No returns
      // before the list or the stored licenses change.
      if (licenseManager.IsLicenseNewer(licenseFile))
      {
        LicenseFile existingLicenseFile = licenseManager.GetLicense(licenseFile.DeviceInfo);
        // An unlimited existing license gets a plain replace prompt, while any other mode gets a
        // prompt that quotes both expiration dates.
        if (existingLicenseFile.ExpirationMode == LicenseFile.enLicenseExpiration.Unlimited)
        {
          if (MessageBox.Show(Properties.Resources.License_Handling_SameLicenseExists + licenseFile.DeviceInfo + Properties.Resources.License_Handling_ReplaceQuestion, Properties.Resources.License_Handling_ConfirmAction, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
          {
            return;
          }
        }
        else
        {
          if (MessageBox.Show(Properties.Resources.License_Handling_ExistingLicense + licenseFile.DeviceInfo + Properties.Resources.License_Handling_ExpirationWith + existingLicenseFile.ExpirationDate + Properties.Resources.License_Handling_ThanImportedLicenseWithExpiration + licenseFile.ExpirationDate + Properties.Resources.License_Handling_ReplaceQuestion, Properties.Resources.License_Handling_ConfirmAction, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
          {
            return;
          }
        }
      }

      // Remove existing license from list that matches new license's serial number.
      if (this.ValidLicenses.Any(x => x.SerialNumber == license.SerialNumber))
      {
        // The row is replaced at the same index, so its place in the list does not change.
        int index = this.ValidLicenses.IndexOf(this.ValidLicenses.First(x => x.SerialNumber == license.SerialNumber));
        this.ValidLicenses.RemoveAt(index);
        this.ValidLicenses.Insert(index, license);
      }
      else
      {
        this.ValidLicenses.Add(license);
      }

      // Saving happens after the list update, so the unlicensed-camera refresh below sees the new
      // license through IsRequestedProductLicensed.
      this.licenseManager.SaveLicense(licenseFile);

      this.UpdateCamerasWithoutLicense();
    }

    #endregion

    /// <summary>
    /// A flat display row whose ExpirationDate is ready-made text, not a date value.
    /// </summary>
    public class License
    {
      public string LicenseNumber { get; set; }
      public string SerialNumber { get; set; }
      public string ExpirationDate { get; set; }

      public static License FromLicenseFile(LicenseFile licenseFile)
      {
        // SerialNumber comes from DeviceInfo, the same value AddNewLicense matches rows on and
        // GetLicense looks up by.
        License result = new License
        {
          LicenseNumber = licenseFile.LicenseNumber,
          SerialNumber = licenseFile.DeviceInfo,
          ExpirationDate = GetExpirationDate(licenseFile)
        };
        return result;
      }
    }
  }
}
