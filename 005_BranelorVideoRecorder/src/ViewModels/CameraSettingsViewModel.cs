/*
 * Holds one camera's exposure and gain settings for a settings view. Initialize copies values from
 * a CameraInfo and a CameraSettings into bindable properties, and ReadOut writes them back into
 * that same settings object. Each setter raises a property change, and the exposure and gain
 * setters also fire change events when Notify is true, so listeners can apply the new values to
 * the camera. The load and reset commands can run only while IsPreview is true, and they report
 * their result through events rather than acting themselves. Because the constructor sets Notify
 * to true, the assignments inside Initialize also fire these events unless the caller clears
 * Notify first.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Branelor.VideoControl.Settings;
using Branelor.VideoRecorder.Properties;
using WpfTools.MVVM;

namespace Branelor.VideoRecorder.ViewModels
{
    /// <summary>
    ///     Diese Klasse realisiert die Kameraeinstellungen im Bezug zu den Oberflächenelementen.
    /// </summary>
    public class CameraSettingsViewModel : ViewModelBase
    {
        #region class ExposureTimeChangedEventArgs

        /// <summary>
        /// Raised both when the exposure value changes and when auto exposure is switched, so it
        /// always carries the current time and the current auto flag together.
        /// </summary>
        public class ExposureTimeChangedEventArgs : EventArgs
        {
            public ExposureTimeChangedEventArgs(CameraInfo cameraInfo, double exposure, bool auto)
            {
                CameraInfo = cameraInfo;
                ExposureTime = exposure;
                Auto = auto;
            }

            public CameraInfo CameraInfo { get; set; }

            public double ExposureTime { get; }

            public bool Auto { get; set; }
        }

        #endregion

            #region class MasterGainChangedEventArgs

            /// <summary>
            /// Raised both when the gain value changes and when auto gain is switched, so it always
            /// carries the current gain and the current auto flag together.
            /// </summary>
            public class MasterGainChangedEventArgs : EventArgs
            {
                public MasterGainChangedEventArgs(CameraInfo cameraInfo, int gain, bool auto)
                {
                    CameraInfo = cameraInfo;
                    MasterGain = gain;
                    Auto = auto;

            }

                public CameraInfo CameraInfo { get; set; }

                public int MasterGain { get; }

                public bool Auto { get; set; }
            }

            #endregion

            #region class ResetParameterEventArgs

            /// <summary>
            /// ResetEEPROM is true only when the user confirmed the reset dialog with Yes.
            /// </summary>
            public class ResetParameterEventArgs : EventArgs
            {
                public ResetParameterEventArgs(
                    CameraInfo cameraInfo,
                    bool resetEeprom)
                {
                    CameraInfo = cameraInfo;
                    ResetEEPROM = resetEeprom;
                }

                public CameraInfo CameraInfo { get; set; }

                public bool ResetEEPROM { get; set; }
            }

            #endregion

            #region class DefaultParameterFileEventArgs

            /// <summary>
            /// DefaultParameterFile holds the full path chosen in the open file dialog.
            /// </summary>
            public class DefaultParameterFileEventArgs : EventArgs
            {
                public DefaultParameterFileEventArgs(
                    CameraInfo cameraInfo,
                    string defaultParameterFile)
                {
                    CameraInfo = cameraInfo;
                    DefaultParameterFile = defaultParameterFile;
                }

                public CameraInfo CameraInfo { get; set; }

                public string DefaultParameterFile { get; set; }
            }

            #endregion

            #region friends

            // Members

            private CameraSettings cameraSettings;
            /// <summary>
            /// Stays null until Initialize runs, so any event fired before then carries a null
            /// camera.
            /// </summary>
            private CameraInfo cameraInfo;
            private double exposureTime;
            /// <summary>
            /// Initialize does not set these bounds, so they stay 0 until the caller assigns them,
            /// and each assignment clamps ExposureTime.
            /// </summary>
            private double minExposureTime;
            private double maxExposureTime;
            private int masterGain;
            private bool autoExposure;
            private bool autoExposureVisible;
            private bool autoMasterGain;
            private string cameraLabel;
            /// <summary>
            /// Gates both commands, because their CanExecute methods return this value.
            /// </summary>
            private bool isPreview;

            #endregion
            #region events

            /// <summary>
            /// Both the value setters and the auto-flag setters fire these events, but only while
            /// Notify is true.
            /// </summary>
            public event EventHandler<ExposureTimeChangedEventArgs> EvtExposureTimeChanged;
            public event EventHandler<MasterGainChangedEventArgs> EvtMasterGainChanged;
            public event EventHandler<ResetParameterEventArgs> EvtResetParameter;
            public event EventHandler<DefaultParameterFileEventArgs> EvtDefaultParameterFile;

            #endregion

            #region Constructor, Destructor

            /// <summary>
            /// CameraSettingsViewModel default constructor
            /// </summary>
            public CameraSettingsViewModel()
            {
                // Default values
                Notify = true;
                // Initialize replaces this placeholder, so a ReadOut before Initialize writes into
                // this object and not into the caller's settings.
                cameraSettings = new CameraSettings();

                // Commands
                CmdLoadSettings = new ActionCommand(_ => ExecCmdLoadSettings(), _ => GetCmdLoadSettingsEnabled());
                // Both commands share the same condition, IsPreview, for whether they can execute.
                CmdResetSettings = new ActionCommand(_ => ExecCmdResetSettings(), _ => GetCmdResetSettingsEnabled());
            }

            #endregion

            #region public methods

            /////////////////////////////////////////////////////////////////////////////////////////////
            // public methods
            /////////////////////////////////////////////////////////////////////////////////////////////

            /// <summary>
            /// Initialize the view model
            /// </summary>
            /// <param name="info">Infos of camera</param>
            /// <param name="settings">Settings of camera</param>
            public void Initialize(CameraInfo info, CameraSettings settings)
            {
                // ReadOut later writes into the object stored here.
                cameraSettings = settings;
                // Assigned before the property setters below, so that the events they fire carry
                // this camera and not the previous one.
                cameraInfo = info;
                // No clamping to MinExposureTime or MaxExposureTime happens here; the value is
                // taken exactly as stored in the settings.
                ExposureTime = settings.ExposureTime;
                MasterGain = settings.MasterGain;
                // Set after ExposureTime, so the event this fires carries the newly loaded time.
                AutoExposure = settings.AutoExposure;
                // AutoExposure can still be forced to false just after this, because the
                // AutoExposureVisible setter clears it whenever the selector is hidden, which
                // happens for Firewire cameras.
                AutoMasterGain = settings.AutoMasterGain;

                // Auto exposure is not possible with 1394 cameras
                AutoExposureVisible = !(info.Model == CameraInfo.enCameraModel.Firewire);                
                // The label is copied in one direction only; ReadOut does not write it back.
                CameraLabel = settings.Label;
            }

            #endregion

            #region public methods

            /////////////////////////////////////////////////////////////////////////////////////////////
            // public methods
            /////////////////////////////////////////////////////////////////////////////////////////////

            /// <summary>
            /// Writes the values back into the camera settings
            /// </summary>
            public void ReadOut()
            {
                // Gain / Exposure
                cameraSettings.ExposureTime = ExposureTime;
                // Only these four values are written back; the label and the exposure bounds are
                // not.
                cameraSettings.MasterGain = MasterGain;
                cameraSettings.AutoExposure = AutoExposure;
                cameraSettings.AutoMasterGain = AutoMasterGain;

            }
            #endregion

            private void ExecCmdLoadSettings()
            {
                // The filter lists .pfs files first, so that pattern is the default selection, and
                // all files second.
                var ofd = new OpenFileDialog // create file dialog and open it                
                {
                    Title = Resources.LoadSettings,
                    Filter = Resources.ParameterFiles + @"|*.pfs|" + Resources.AllFiles + @"|*.*",
                };

                // ShowDialog returns a nullable bool, so a cancelled or closed dialog does nothing
                // and no event is raised.
                if (ofd.ShowDialog() == true)
                {
                    // The listener receives only the path; loading the file is up to whoever
                    // handles the event.
                    EvtDefaultParameterFile?.Invoke(this, new DefaultParameterFileEventArgs(cameraInfo, ofd.FileName));
                }
            }

            private bool GetCmdLoadSettingsEnabled()
            {
                // Loading a parameter file is offered only while the preview is running.
                return IsPreview;
            }

            private void ExecCmdResetSettings()
            {
                // The reset event is raised whatever the user answers; the dialog only decides
                // whether ResetEEPROM is true.
                var resetEeprom= false;
                           
                // Show reset dialog
                if (MessageBox.Show(
                    Resources.ConfirmResetCameraProperties +  Resources.ConfirmResetCameraPropertiesReboot,
                        Resources.QuestionTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    resetEeprom = true;
                }

                // Fire reset event
                EvtResetParameter?.Invoke(this, new ResetParameterEventArgs(cameraInfo, resetEeprom));
            }

            private bool GetCmdResetSettingsEnabled()
            {
                // Resetting is offered only while the preview is running.
                return IsPreview;
            }
            #region properties

        ////////////////////////////////////////////////////////////////////////////
        // Properties
        ////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Shutter speed
        /// </summary>
        public double ExposureTime
        {
            get => exposureTime;

            set
            {
                // No range check is made here; the value is clamped only when MinExposureTime or
                // MaxExposureTime is assigned.
                exposureTime = value;
                OnChanged(nameof(ExposureTime));
                if (Notify)
                {
                    EvtExposureTimeChanged?.Invoke(this, new ExposureTimeChangedEventArgs(cameraInfo, exposureTime, AutoExposure));
                }
            }
        }

        /// <summary>
        /// Shutter speed min value
        /// </summary>
        public double MinExposureTime
        {
            get => minExposureTime;

            set
            {
                minExposureTime = value;
                // Example: if the minimum becomes 0.5 while the exposure is 0.2, ExposureTime
                // becomes 0.5. The setter then fires the exposure event when Notify is true. The
                // new minimum is not compared with the maximum.
                ExposureTime = Math.Max(minExposureTime, ExposureTime);
                OnChanged(nameof(MinExposureTime));
                OnChanged(nameof(MinExposureString));
  

            }
        }

        /// <summary>
        /// Shutter speed max value
        /// </summary>
        public double MaxExposureTime
        {
            get => maxExposureTime;

            set
            {
                maxExposureTime = value;
                // Example: if the maximum becomes 10 while the exposure is 20, ExposureTime
                // becomes 10 and the exposure event fires when Notify is true.
                ExposureTime = Math.Min(maxExposureTime, ExposureTime);
                OnChanged(nameof(MaxExposureTime));
                OnChanged(nameof(MaxExposureString));

            }
        }

        public string MaxExposureString
        {
            // The value is rounded to three decimals with midpoints going away from zero, and the
            // invariant culture always uses a dot. Example: 12.3456 gives "12.346 ms" and 2.5
            // gives "2.5 ms".
            get { return Math.Round(MaxExposureTime, 3, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + " ms"; }

        }

        public string MinExposureString
        {
            // Formatted the same way as MaxExposureString. Example: 0.0125 rounds away from zero
            // to "0.013 ms".
            get { return Math.Round(MinExposureTime, 3, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) + " ms"; }

        }
        /// <summary>
        /// Gain
        /// </summary>
        public int MasterGain
        {
            get => masterGain;

            set
            {
                // No range check is made on the gain; the value is stored and forwarded as it is.
                masterGain = value;
                OnChanged(nameof(MasterGain));
                if (Notify)
                {
                    EvtMasterGainChanged?.Invoke(this, new MasterGainChangedEventArgs(cameraInfo, masterGain, AutoMasterGain));
                }
            }
        }

        /// <summary>
        /// Auto exposure
        /// </summary>
        public bool AutoExposure
        {
            get => autoExposure;

            set
            {
                autoExposure = value;
                OnChanged(nameof(AutoExposure));
                // ExposureEnabled is derived from AutoExposure, so the view has to be told to
                // re-read it here.
                OnChanged(nameof(ExposureEnabled));
                if (Notify)
                {
                    // Sends the stored exposure time together with the new auto flag, so a
                    // listener can apply both in one step.
                    EvtExposureTimeChanged?.Invoke(this, new ExposureTimeChangedEventArgs(cameraInfo, exposureTime, AutoExposure));
                }
            }
        }

        /// <summary>
        /// Visibility of the auto exposure selector
        /// </summary>
        public bool AutoExposureVisible
        {
            get => autoExposureVisible;

            set
            {
                autoExposureVisible = value;
                OnChanged(nameof(AutoExposureVisible));

                // Disable auto exposure if the selector is hidden
                if (!autoExposureVisible)
                {
                    // This goes through the AutoExposure setter, so hiding the selector also fires
                    // an exposure event while Notify is true.
                    AutoExposure = false;
                }
            }
        }

        /// <summary>
        /// Exposure enabled (disabled if auto exposure is activated)
        /// </summary>
        public bool ExposureEnabled => !AutoExposure;

        /// <summary>
        /// Auto master gain
        /// </summary>
        public bool AutoMasterGain
        {
            get => autoMasterGain;

            set
            {
                autoMasterGain = value;
                OnChanged(nameof(AutoMasterGain));
                // MasterGainEnabled is derived from AutoMasterGain, so the view has to be told to
                // re-read it here.
                OnChanged(nameof(MasterGainEnabled));
                if (Notify)
                {
                    // Sends the stored gain together with the new auto flag, so a listener can
                    // apply both in one step.
                    EvtMasterGainChanged?.Invoke(this, new MasterGainChangedEventArgs(cameraInfo, masterGain, AutoMasterGain));
                }
            }
        }

        /// <summary>
        /// Master gain enabled (disabled if auto master gain is activated)
        /// </summary>
        public bool MasterGainEnabled => !AutoMasterGain;

        /// <summary>
        /// Custom label for camera
        /// </summary>
        public string CameraLabel
        {
            get => cameraLabel;

            set
            {
                cameraLabel = value;
                // The label is shown only in the view; no event is fired for it.
                OnChanged(nameof(CameraLabel));
            }
        }

        /// <summary>
        /// Is in preview mode when True
        /// </summary>
        public bool IsPreview
        {
            get => isPreview;

            set
            {
                isPreview = value;
                // Only a property change is raised here; no event goes to the camera.
                OnChanged(nameof(IsPreview));
            }
        }

        /// <summary>
        /// Determines whether changed events should be fired 
        /// </summary>
        public bool Notify { get; set; }
        /// <summary>
        /// Camera
        /// </summary>
        public CameraInfo CameraInfo => cameraInfo;

        /// <summary>
        /// Command to load camera settings file
        /// </summary>
        public ICommand CmdLoadSettings { get; set; }

        /// <summary>
        /// Command to load reset camera settings 
        /// </summary>
        public ICommand CmdResetSettings { get; set; }

        #endregion
    }
}
