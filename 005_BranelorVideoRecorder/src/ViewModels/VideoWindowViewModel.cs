/*
 * View model behind the video recorder window. It owns a control manager that drives camera
 * acquisition, plus a camera manager and a license manager, and it exposes bound labels, tooltips,
 * panel sizes and four commands. Initialize must run first, and InitializeCamerasAsync then adds
 * cameras in parallel and starts the preview. The record command toggles between preview and
 * recording; before recording it builds per-camera file names and, if suite sync is on and
 * connected, waits up to 2 s for the suite to accept the base name. Parameter dialog, control
 * manager and remote connection events are turned into camera calls, label updates, preview
 * restarts and sync file writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Branelor.VideoControl.IO;
using Branelor.VideoControl.Settings;
using Branelor.VideoControl.Sync;
using Branelor.VideoRecorder.Views;
using Branelor.Tools;
using Branelor.WebUpdate;
using Branelor.WebUpdate.Dialog;
using WpfTools.MVVM;

namespace Branelor.VideoRecorder.ViewModels {

    /// <summary>
    /// Window state lives in change-notifying properties; each setter stores its value and then
    /// raises OnChanged with its own name so bindings refresh.
    /// </summary>
    internal class VideoWindowViewModel : ViewModelBase, IVideoWindowViewModel {

        #region Properties
        public VideoControlSettings Settings { get; set; }
        public ICommand CmdStartVideo { get; set; }
        public ICommand CmdAboutDlg { get; set; }
        public ICommand CmdVideoParameter { get; set; }
        public ICommand CmdSyncSuite { get; set; }

        public string RecordingModeLabelText {
            get { return recordingModeLabelText; }
            set {
                recordingModeLabelText = value;
                OnChanged("RecordingModeLabelText");
            }
        }
        public string TimeStampLabelText {
            get { return timeStampLabelText; }
            set {
                timeStampLabelText = value;
                OnChanged("TimeStampLabelText");
            }
        }
        public string LostFramesLabelText {
            get { return lostFramesLabelText; }
            set {
                lostFramesLabelText = value;
                OnChanged("LostFramesLabelText");
            }
        }
        /// <summary>
        /// Also raises ShortenedFileName, because that property has no backing field and is
        /// computed from this one on every read.
        /// </summary>
        public string FileNameText {
            get { return fileNameText; }
            set {
                fileNameText = value;
                OnChanged("FileNameText");
                OnChanged("ShortenedFileName");
            }
        }
        /// <summary>
        /// Shortens the full path to 60 characters through StringTools for display; a null or empty
        /// FileNameText gives an empty string.
        /// </summary>
        public string ShortenedFileName {
            get {
                if (!string.IsNullOrEmpty(FileNameText)) {
                    return StringTools.ShortenPathname(FileNameText, 60);
                }
                return "";
            }
        }
        public int MaxVideoPanelWidth {
            get { return maxVideoPanelWidth; }
            set {
                maxVideoPanelWidth = value;
                OnChanged("MaxVideoPanelWidth");
            }
        }
        public int MaxVideoPanelHeight {
            get { return maxVideoPanelHeight; }
            set {
                maxVideoPanelHeight = value;
                OnChanged("MaxVideoPanelHeight");
            }
        }
        public bool RecordingIsStarted {
            get { return recordingIsStarted; }
            set {
                recordingIsStarted = value;
                OnChanged("RecordingIsStarted");
            }
        }
        public string RecButtonToolTip {
            get { return recButtonToolTip; }
            set {
                recButtonToolTip = value;
                OnChanged("RecButtonToolTip");
            }
        }
        public bool RecButtonChecked {
            get { return recButtonChecked; }
            set {
                recButtonChecked = value;
                OnChanged("RecButtonChecked");
            }
        }
        public string SyncButtonToolTip {
            get { return syncButtonToolTip; }
            set {
                syncButtonToolTip = value;
                OnChanged("SyncButtonToolTip");
            }
        }
        public bool ShowLicenseWarning {
            get { return showLicenseWarning; }
            set {
                showLicenseWarning = value;
                OnChanged("ShowLicenseWarning");
            }
        }

        /// <summary>
        /// The view accessing this viewModel
        /// </summary>
        public Views.IVideoWindowView View { get; set; }

        /// <summary>
        /// Moves the three event subscriptions from the current manager to the new one. The
        /// constructor always creates a manager, so the first replacement detaches from that
        /// instance, and the old manager no longer delivers errors, connection changes or frames.
        /// </summary>
        public IControlManager ControlManager {
            get { return controlManager; }
            set {
                controlManager.EvtError -= ControlManager_EvtError;
                controlManager.EvtCameraConnectionStateChanged -= ControlManager_EvtCameraConnectionStateChanged;
                controlManager.EvtFrame -= ControlManager_EvtFrame;
                controlManager = value;
                controlManager.EvtError += ControlManager_EvtError;
                controlManager.EvtCameraConnectionStateChanged += ControlManager_EvtCameraConnectionStateChanged;
                controlManager.EvtFrame += ControlManager_EvtFrame;
            }
        }
        /// <summary>
        /// Asks the camera manager on every read, so it is only usable after Initialize has created
        /// that manager.
        /// </summary>
        public List<CameraInfo> Cameras {
            get { return this.cameraManager.GetCameras(); }
        }
        public MultiVideoViewModel MultiVideoViewModel { get; set; }
        public bool InitInProgress {
            get { return initInProgress; }
            set {
                initInProgress = value;
                OnChanged("InitInProgress");
            }
        }
        public int NumCamerasInitialized {
            get { return numCamerasInitialized; }
            set {
                numCamerasInitialized = value;
                OnChanged("NumCamerasInitialized");
            }
        }
        public int CameraCount {
            get { return cameraCount; }
            set {
                cameraCount = value;
                OnChanged("CameraCount");
            }
        }

        public Branelor.VideoRecorder.RemoteConnection.RemoteConnection RemoteConnection {
            get {
                return remoteConnection;
            }

            // Handlers are removed only from a previous connection; the new value gets them
            // attached right away, so the assigned connection must not be null.
            set {
                if (remoteConnection != null) {
                    remoteConnection.EvtState -= RemoteConnection_EvtState;
                    remoteConnection.EvtSuiteReceivedFilename -= RemoteConnection_EvtSuiteReceivedFilename;
                    remoteConnection.EvtSuiteRecordingStarted -= RemoteConnection_EvtSuiteRecordingStarted;
                }

                remoteConnection = value;

                remoteConnection.EvtState += RemoteConnection_EvtState;
                remoteConnection.EvtSuiteReceivedFilename += RemoteConnection_EvtSuiteReceivedFilename;
                remoteConnection.EvtSuiteRecordingStarted += RemoteConnection_EvtSuiteRecordingStarted;
            }
        }

        #endregion
        #region Events
        #endregion

        #region Construction
        /// <summary>
        /// Subscribes the same three control manager handlers that the ControlManager setter moves.
        /// The panel maximum starts at 1280 x 1024 until a camera resolution is applied by
        /// UpdatedSettingsFromDialogAsync or AddCameraToControlManagerAsync.
        /// </summary>
        public VideoWindowViewModel() {
            controlManager = new ControlManager();
            controlManager.EvtError += ControlManager_EvtError;
            controlManager.EvtCameraConnectionStateChanged += ControlManager_EvtCameraConnectionStateChanged;
            controlManager.EvtFrame += ControlManager_EvtFrame;
            CmdStartVideo = new ActionCommand((e) => StartVideo(e), (e) => CmdStartVideo_Can(e));
            CmdAboutDlg = new ActionCommand((e) => ShowAboutDialog(e), (e) => CmdAboutDlg_Can(e));
            CmdVideoParameter = new ActionCommand((e) => ShowVideoParameterDialog(e), (e) => CmdVideoParameter_Can(e));
            CmdSyncSuite = new ActionCommand((e) => CmdSyncSuite_Exec(e), (e) => CmdSyncSuite_Can(e));
            RecordingModeLabelText = "Start Recording";
            MaxVideoPanelWidth = 1280;
            MaxVideoPanelHeight = 1024;
            RecButtonToolTip = "Start synchronized Recording";
            SyncButtonToolTip = "Suite Synchronization Disabled";
            TimeStampLabelText = "";
            LostFramesLabelText = "Lost Frames: 0";
            // Starts empty, so RestoreDisplayHandles does nothing until SetDisplayHandles has
            // stored a map.
            displayHandles = new Dictionary<CameraInfo, IntPtr>();
            MultiVideoViewModel = new MultiVideoViewModel();
            // The layout handler is attached before SetMultiLayout so that the layout set here is
            // also reported to it.
            MultiVideoViewModel.EvtLayoutChanged += MultiVideoViewModel_EvtLayoutChanged;
            MultiVideoViewModel.SetMultiLayout();
        }

        private void MultiVideoViewModel_EvtLayoutChanged(object sender, MultiVideoViewModel.LayoutChangedEventArgs e) {
            this.View.ResizeVideoPanel();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Flips the sync flag stored in the settings, and the tooltip follows it.
        /// PrepareForRecording, StopRecordingAsync and the suite handlers read this flag later.
        /// </summary>
        private void CmdSyncSuite_Exec(object obj) {
            Settings.VideoSettings.SynchronizeWithSuite = !Settings.VideoSettings.SynchronizeWithSuite;
            SyncButtonToolTip = Settings.VideoSettings.SynchronizeWithSuite ? "Suite Synchronization Enabled" : "Suite Synchronization Disabled";
        }
        /// <summary>
        /// Disabled while recording, so the sync flag cannot change between starting and stopping a
        /// recording.
        /// </summary>
        private bool CmdSyncSuite_Can(object obj) {
            return controlManager.IsStartPossible() && !RecordingIsStarted;
        }
        /// <summary>
        /// Builds a camera-to-label map for the about texts. The dialog is modal, so the license
        /// warning is recomputed only after it closes.
        /// </summary>
        protected virtual void ShowAboutDialog(object o) {

            Dictionary<CameraInfo, string> allCameras = this.cameraManager.GetCameras().ToDictionary(e => e, e => this.cameraManager.GetCameraLabel(e));

            AboutDialog d = new AboutDialog(controlManager.GetCameraAboutTexts(allCameras), licenseManager, cameraManager, this.RemoteConnection, softwareUpdateAvailable);
            d.EvtCheckForUpdate += D_EvtCheckForUpdate;

            d.ShowDialog();
            ShowLicenseWarning = !CheckForLicense();
        }

        private bool CmdAboutDlg_Can(object o) {
            return true;
        }

        /// <summary>
        /// The dialog works on live cameras: frame rate, exposure and gain handlers send changes at
        /// once. On OK the acquisition is restarted with Settings. On cancel, and only when not
        /// recording, the preview is stopped, Settings is pushed to the control manager again and
        /// the preview is restarted.
        /// </summary>
        protected async virtual void ShowVideoParameterDialog(object o) {
            // Looks up each camera by serial number, so every connected camera needs an entry in
            // CameraSettingsCollection or the indexer throws.
            Dictionary<CameraInfo, CameraSettings> cameraSettings = this.cameraManager.GetCameras().ToDictionary(e => e, e => Settings.CameraManagerSettings.CameraSettingsCollection[e.SerialNumber]);

            var pd = new ParameterDialog(Settings.VideoSettings, Settings.FileNameCreatorSettings, cameraSettings, !RecordingIsStarted);
            pd.EvtFrameRateChanged += Pd_EvtFrameRateChanged;
            pd.EvtResolutionChanged += Pd_EvtResolutionChanged;

            // Runs before the exposure and gain handlers are attached, so values written here are
            // not sent back to the cameras through those handlers.
            UpdateExposureRanges((ParameterDialogViewModel)pd.DataContext);
            pd.EvtExposureTimeChanged += Pd_EvtExposureTimeChanged;
            pd.EvtMasterGainChanged += Pd_EvtMasterGainChanged;
            pd.EvtRequestCurrentValues += Pd_EvtRequestCurrentValues;
            pd.EvtDefaultParameterFile += DefaultParameterFileFromFile;
            pd.EvtResetParameter += ResetParameters;

            // ShowDialog returns a nullable bool; only an explicit true counts as OK, and false or
            // null take the cancel path.
            if (pd.ShowDialog() == true) {
                await RestartAcquisitionAsync();
            }
            else {
                if (!RecordingIsStarted) {
                    await controlManager.StopAcquisitionAsync();
                    await controlManager.UpdateVideoAndCameraSettingsAsync(Settings);
                    await controlManager.StartPreviewAsync();
                }
            }
        }

        /// <summary>
        /// The order matters. The camera is reset first, and its values are then read back into the
        /// dialog and Settings. Pixel format is set next, followed by the optional EEPROM save.
        /// Settings is pushed only after the read-back, because pushing the old Settings first
        /// would overwrite the reset values. Only the reset camera's preview is restarted.
        /// </summary>
        private async void ResetParameters(object sender, CameraSettingsViewModel.ResetParameterEventArgs e) {
            await controlManager.ResetParametersAsync(e.CameraInfo);
            await UpdateCameraSettings((ParameterDialogViewModel)((ParameterDialog)sender).DataContext, e.CameraInfo); //Handles case, where in ParameterDialog Settings were reset via button
            await controlManager.SetDefaultPixelFormatAsync(e.CameraInfo, Settings.VideoSettings.HardwareColorCorrection);

            if (e.ResetEEPROM) {
                await controlManager.SaveParameterToCameraAsync(e.CameraInfo);
            }
            await UpdatedSettingsFromDialogAsync();
            await controlManager.StartPreviewAsync(e.CameraInfo);

        }
        /// <summary>
        /// Same sequence as ResetParameters, but the applied parameter file is always saved to the
        /// camera.
        /// </summary>
        private async void DefaultParameterFileFromFile(object sender, CameraSettingsViewModel.DefaultParameterFileEventArgs e) {
            await controlManager.ApplyDefaultParameterFromFileAsync(e.CameraInfo, e.DefaultParameterFile);
            await UpdateCameraSettings((ParameterDialogViewModel)((ParameterDialog)sender).DataContext, e.CameraInfo); //Handles case where parameter file was set
            await controlManager.SetDefaultPixelFormatAsync(e.CameraInfo, Settings.VideoSettings.HardwareColorCorrection);
            await controlManager.SaveParameterToCameraAsync(e.CameraInfo);
            await UpdatedSettingsFromDialogAsync();
            await controlManager.StartPreviewAsync(e.CameraInfo);
        }

        /// <summary>
        /// The camera reports a fractional rate, which is rounded, so 29.97 Hz becomes 30. The
        /// result goes into both Settings and the dialog selection.
        /// </summary>
        private async Task AdjustFrameRateAsync(ParameterDialogViewModel viewModel, CameraInfo camera) {
            await controlManager.AdjustFrameRateAsync(camera);
            var frameRate = (int)Math.Round(controlManager.GetFrameRate(camera));
            Settings.VideoSettings.FrameRate = frameRate;
            viewModel.SelectedFrameRate = frameRate;
        }

        /// <summary>
        /// If the camera's resolution is not in the shared static list, it is inserted at the front
        /// and the dialog list is refreshed. Either way Settings and the dialog end up with the
        /// same value.
        /// </summary>
        private void ChangeSelectedResolution(ParameterDialogViewModel viewModel, CameraInfo camera) {
            if (GetResolution(camera, out var currentResolution)) {
                Settings.VideoSettings.Resolution = currentResolution;
            }
            else {
                VideoSettings.AvailableResolutions.Insert(0, currentResolution);
                viewModel.RefreshResolutionDisplayList();
                Settings.VideoSettings.Resolution = currentResolution;
            }

            viewModel.SelectedResolution = currentResolution;
        }

        /// <summary>
        /// Matches on width and height. On a hit the out value is replaced by the list's own entry
        /// so the dialog can select that item. For example, a camera at 1920 x 1080 with that size
        /// listed returns true, while 1000 x 800 not in the list returns false and keeps the
        /// camera's size.
        /// </summary>
        private bool GetResolution(CameraInfo camera, out System.Drawing.Size currentResolution) {
            currentResolution = controlManager.GetResolution(camera);
            var result = false;

            foreach (var size in VideoSettings.AvailableResolutions) {
                if (size.Width == currentResolution.Width && size.Height == currentResolution.Height) {
                    result = true;
                    currentResolution = size;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Frame rate is adjusted before the resolution and exposure values are read back.
        /// </summary>
        private async Task UpdateCameraSettings(ParameterDialogViewModel viewModel, CameraInfo camera) {
            await AdjustFrameRateAsync(viewModel, camera);
            ChangeSelectedResolution(viewModel, camera);
            UpdateExposureTimes(viewModel);
        }

        /// <summary>
        /// Copies exposure time, gain and both auto flags from the control manager into both
        /// Settings and the dialog row, only for cameras known to both. Notify is off on the dialog
        /// and on each row so these writes raise no change events that would be sent back to the
        /// cameras.
        /// </summary>
        private void UpdateExposureTimes(ParameterDialogViewModel viewModel) {
            Dictionary<CameraInfo, CameraSettings> cameraSettings = controlManager.GetCameraSettings();
            viewModel.Notify = false;

            foreach (CameraSettingsViewModel setting in viewModel.CameraSettings) {
                if (cameraSettings.ContainsKey(setting.CameraInfo)) {
                    if (Settings.CameraManagerSettings.CameraSettingsCollection.ContainsKey(setting.CameraInfo.SerialNumber)) {
                        CameraSettings settingsFromManager = cameraSettings[setting.CameraInfo];
                        CameraSettings currentSettings = Settings.CameraManagerSettings.CameraSettingsCollection[setting.CameraInfo.SerialNumber];
                        setting.Notify = false;

                        currentSettings.ExposureTime = settingsFromManager.ExposureTime;
                        setting.ExposureTime = settingsFromManager.ExposureTime;
                        currentSettings.MasterGain = settingsFromManager.MasterGain;
                        setting.MasterGain = settingsFromManager.MasterGain;
                        currentSettings.AutoExposure = settingsFromManager.AutoExposure;
                        setting.AutoExposure = settingsFromManager.AutoExposure;
                        currentSettings.AutoMasterGain = settingsFromManager.AutoMasterGain;
                        setting.AutoMasterGain = settingsFromManager.AutoMasterGain;

                        setting.Notify = true;
                    }
                }
            }

            viewModel.Notify = true;
        }

        // Answers the parameter dialog: the cameras with auto exposure or gain show their current exposure time and gain
        private void Pd_EvtRequestCurrentValues(object sender, ParameterDialog.RequestCurrentValuesEventArgs e) {
            // Cameras the control manager does not know are skipped.
            var cameraSettings = controlManager.GetCameraSettings();
            foreach (var camera in e.CamerasWithAutoSettings) 
            {
                if (cameraSettings.ContainsKey(camera.Key)) 
                {
                    // Notify is off while the values are written so the rows do not send them back
                    // to the cameras as new settings.
                    camera.Value.Notify = false;
                    camera.Value.ExposureTime = cameraSettings[camera.Key].ExposureTime;
                    camera.Value.MasterGain = cameraSettings[camera.Key].MasterGain;
                    camera.Value.Notify = true;
                }
            }

        }
        /// <summary>
        /// Handles changes of master gain value from main UI
        /// </summary>
        private async void Pd_EvtMasterGainChanged(object sender, CameraSettingsViewModel.MasterGainChangedEventArgs e) {
            // In auto mode, auto gain is enabled and the gain the camera then reports is written
            // into the row with Notify off so it is not sent back. In manual mode the requested
            // gain is sent as is.
            if (e.Auto) {
                await controlManager.SetMasterGainAutoAsync(e.CameraInfo, e.Auto);
                var settingsViewModel = (CameraSettingsViewModel)sender;
                settingsViewModel.Notify = false;
                settingsViewModel.MasterGain = controlManager.GetMasterGain(e.CameraInfo);
                settingsViewModel.Notify = true;
            }
            else {
                await controlManager.SetMasterGainAsync(e.CameraInfo, e.MasterGain);
            }
        }
        /// <summary>
        /// Handles changes of exposure value from main UI
        /// </summary>
        private async void Pd_EvtExposureTimeChanged(object sender, CameraSettingsViewModel.ExposureTimeChangedEventArgs e) {
            // Same pattern as the gain handler: auto mode enables auto exposure and reads the
            // resulting time back silently, and manual mode sends the chosen time.
            if (e.Auto) {
                await controlManager.SetExposureTimeAutoAsync(e.CameraInfo, e.Auto);
                var settingsViewModel = (CameraSettingsViewModel)sender;
                settingsViewModel.Notify = false;
                settingsViewModel.ExposureTime = controlManager.GetExposureTime(e.CameraInfo);
                settingsViewModel.Notify = true;
            }
            else {
                await controlManager.SetExposureTimeAsync(e.CameraInfo, e.ExposureTime);
            }            
        }

        /// <summary>
        /// Handles changes of frame rate value from within parameter dialog 
        /// </summary>
        private async void Pd_EvtFrameRateChanged(object sender, ParameterDialogViewModel.FrameRateChangedEventArgs e) {
            // Ignored while recording. A new frame rate changes the allowed exposure range, so the
            // ranges are recomputed afterwards.
            if (!RecordingIsStarted) {
                // update stream settings in SDK
                await controlManager.SetFrameRateAsync(e.FrameRateInHz);

                // update exposure times
                var viewModel = (ParameterDialogViewModel)sender;
                UpdateExposureRanges(viewModel);
            }
        }

        /// <summary>
        /// Ignored while recording. Nothing is sent to the camera here; only the maximum exposure
        /// is recomputed for the newly selected resolution.
        /// </summary>
        private void Pd_EvtResolutionChanged(object sender, ParameterDialogViewModel.ResolutionChangedEventArgs e) {
            if (RecordingIsStarted) {
                return;
            }
            var viewModel = (ParameterDialogViewModel)sender;
            UpdateExposureRanges(viewModel);
        }

        /// <summary>
        /// For each camera row, sets the current, minimum and maximum exposure times. The maximum
        /// depends on the dialog's selected resolution.
        /// </summary>
        private void UpdateExposureRanges(ParameterDialogViewModel viewModel) {
            foreach (CameraSettingsViewModel cs in viewModel.CameraSettings) {
                var cameraInfo = cs.CameraInfo;
                cs.ExposureTime = controlManager.GetExposureTime(cameraInfo);
                cs.MinExposureTime = controlManager.GetMinExposureTime(cameraInfo);
                cs.MaxExposureTime = controlManager.GetMaxExposureTime(cameraInfo, viewModel.SelectedResolution);
            }
        }


        /// <summary>
        /// Exit from view mode and change some settings that cannot be changed in view mode.
        /// </summary>
        internal async Task RestartAcquisitionAsync() {
            // Stops only when a start is possible. Settings is pushed in between, and the preview
            // is restarted only if a start is still possible afterwards.
            if (controlManager.IsStartPossible()) {
                await controlManager.StopAcquisitionAsync();
            }

            await UpdatedSettingsFromDialogAsync();

            if (controlManager.IsStartPossible()) {
                await controlManager.StartPreviewAsync();
            }
        }

        /// <summary>
        /// The parameter dialog can only be opened when the control manager reports that a start is
        /// possible.
        /// </summary>
        private bool CmdVideoParameter_Can(object o) {
            return controlManager.IsStartPossible();
        }
        /// <summary>
        /// Derives the base name from the file name settings, then gives each camera its full name
        /// built from the base and its label. The UI shows the first non-empty name; with more than
        /// one camera, that name is built with the label "cam1" instead of the first camera's own
        /// label. With no cameras, the shown name is cleared.
        /// </summary>
        private void CreateBaseFileName() {
            string fileName = "";

            // create video file base name
            this.baseFileName = FileNameCreator.CreateBaseFileName(this.Settings.FileNameCreatorSettings);

            // complete file name for each camera (used internally in FileSaver)
            foreach (CameraInfo camera in this.cameraManager.GetCameras()) {
                string cameraLabel = this.cameraManager.GetCameraLabel(camera);

                string fn = FileNameCreator.CreateFileNameFromBase(this.Settings.FileNameCreatorSettings, this.baseFileName, cameraLabel);

                this.controlManager.SetFileName(camera, fn);

                // save file name of the first camera (for user interface)
                if (fileName == "") {
                    if (this.cameraManager.NumCameras > 1)
                        fileName = FileNameCreator.CreateFileNameFromBase(this.Settings.FileNameCreatorSettings, this.baseFileName, "cam1");
                    else
                        fileName = fn;
                }
            }

            this.FileNameText = fileName;
        }

        /**
         * Get list of actual filenames (per camera), no need for extra storage within this VieModel as these are stored internally the FileSaver objects.
         * */
        internal Dictionary<CameraInfo, string> GetFileNames() {
            return this.controlManager.GetFilenames();
        }


        /// <summary>
        /// Initializes controlmanager with list of cameras and settings
        /// </summary>
        public void Initialize(VideoControlSettings newSettings, bool updateSoftwareUpdateAvailable = false) {
            Settings = newSettings;
            softwareUpdateAvailable = updateSoftwareUpdateAvailable;
            cameraManager = new CameraManager(Settings.CameraManagerSettings);
            licenseManager = new LicenseManager(GetLicenseFolder());
            licenseManager.LoadLicenseFiles();
            if (controlManager.Initialize()) {
                RecordingModeLabelText = "Start Acquisition";
              
                ShowLicenseWarning = !CheckForLicense();

            }

            // Render handles are requested only when the view can render video, so otherwise no
            // display handle is set.
            if (View.CanRenderVideo) {
                var cameras = cameraManager.GetCameras().ToDictionary(e => e, e => this.cameraManager.GetCameraLabel(e));

                SetDisplayHandles(View.GetVideoRenderHandles(cameras));
            }
        }

        /// <summary>
        /// Keeps the map so that RestoreDisplayHandles can reattach the same windows after
        /// RemoveDisplayHandle.
        /// </summary>
        public void SetDisplayHandles(Dictionary<CameraInfo, IntPtr> handles) {
            displayHandles = handles; // needed for restoring handles when starting/stopping preview

            foreach (var kvp in handles) {
                controlManager.SetDisplayHandle(kvp.Key, kvp.Value);
            }
        }
        /// <summary>
        /// Dispose of all SDK connections
        /// </summary>
        public void Shutdown() {
            showErrors = false;
            controlManager.Finish();
        }
        /// <summary>
        /// Delegates the event handling for errors during runtime to the UI
        /// </summary>
        private void ControlManager_EvtError(object sender, ControlErrorEventArgs e) {
            ShowErrorMessage(e.ErrorMessage);
        }

        /// <summary>
        /// The dialog title comes from the string table.
        /// </summary>
        protected virtual void ShowErrorMessage(string message) {
            if (showErrors) {
                View.ShowError(message, StringTable.LookupString(30572));
            }
        }

        /// <summary>
        /// A disconnect during recording shows a message and stops the recording, then restores the
        /// preview through ToggleRecordingAsync; the record button is then reset in every
        /// disconnect case. A reconnect after startup restarts only that camera's preview unless
        /// recording. Command states are requeried at the end because start depends on the
        /// connection and license.
        /// </summary>
        private async void ControlManager_EvtCameraConnectionStateChanged(object sender, ControlCameraConnectionStateEventArgs e) {
            if (!e.Connected) {
                if (RecordingIsStarted) {
                    View.ShowError("One of the cameras was disconnected. Please wait for the cameras to be connected before recording again.", "Camera Disconnection");
                    await ToggleRecordingAsync();
                }
                RecordingModeLabelText = "Start Recording";
                RecButtonChecked = false;
                RecButtonToolTip = "Start synchronized Recording";
            }
            else {
                if (!e.IsStartup) {
                    // the camera reconnected => restart its preview
                    if (!RecordingIsStarted)
                    {
                        await controlManager.StopAcquisitionAsync(e.Camera);
                        await controlManager.StartPreviewAsync(e.Camera);
                    }
                }

                RecordingModeLabelText = "Start Acquisition";
                if (!CheckForLicense()) {
                    // Opens non-modally, so this handler finishes and the warning is recomputed
                    // again when the dialog closes.
                    ShowLicenseDialog();
                }              
            }

            View.ChangeConnectionDisplay(e.Camera, e.Connected);
            ShowLicenseWarning = !CheckForLicense();
            CommandManager.InvalidateRequerySuggested();
        }

        protected virtual void ShowLicenseDialog() {
            var licenseDialog = new Views.LicenseDialog();
            licenseDialog.SetLicense(licenseManager, cameraManager);
            licenseDialog.Closed += LicenseDialog_Closed;
            licenseDialog.Show();
        }

        private void LicenseDialog_Closed(object sender, EventArgs e) {
            ShowLicenseWarning = !CheckForLicense();
        }

        /// <summary>
        /// Returns true when there are no cameras. Otherwise one licensed serial number is enough:
        /// with three cameras and only the second licensed, the loop stops there and returns true.
        /// </summary>
        private bool CheckForLicense() {
            var allRecordingCameras = cameraManager.GetCameras();
            if (allRecordingCameras.Count == 0) {
                return true;
            }

            var result = false;

            foreach (CameraInfo cameraInfo in allRecordingCameras) {
                if (licenseManager.IsRequestedProductLicensed(cameraInfo.SerialNumber)) {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Shows the elapsed time text from the frame and adds the errors reported since the
        /// previous frame to the running lost-frame count.
        /// </summary>
        private void ControlManager_EvtFrame(object sender, ControlFrameEventArgs e) {
            TimeStampLabelText = e.ElapsedTime;
            UpdateLostFrames(e.ErrorsSinceLastFrame);
        }
        /// <summary>
        /// Recording also needs a license, so unlicensed cameras can preview but not record.
        /// </summary>
        private bool CmdStartVideo_Can(object o) {
            return controlManager.IsStartPossible() && CheckForLicense();
        }

        /// <summary>
        /// Async void entry point for the command; the work happens in ToggleRecordingAsync.
        /// </summary>
        internal async void StartVideo(object o) {
            await ToggleRecordingAsync();
        }

        /// <summary>
        /// Recording stops before the preview resumes, and the preview stops before recording
        /// starts. Commands are requeried afterwards because RecordingIsStarted affects
        /// CmdSyncSuite_Can.
        /// </summary>
        private async Task ToggleRecordingAsync() {
            if (RecordingIsStarted) {
                await StopRecordingAsync();
                await RestorePreviewMode();
            } else {
                await StopPreviewAsync();
                await StartRecording();
            }
            CommandManager.InvalidateRequerySuggested();
        }

        private async Task StopPreviewAsync() {
            await controlManager.StopPreviewAsync();
        }

        /// <summary>
        /// The control manager gets both the requested acquisition rate and the configured frame
        /// rate. On failure the button is unchecked and the preview restored, and
        /// RecordingIsStarted stays false.
        /// </summary>
        private async Task StartRecording() {
            int frameRateInHz = await PrepareForRecording();
            bool success = await controlManager.StartRecordingAsync(Settings.VideoSettings.SynchronizeWithSuite, frameRateInHz, Settings.VideoSettings.FrameRate);

            if (!success) {
                RecButtonChecked = false;
                await RestorePreviewMode();
                return;
            }

            RecordingIsStarted = true;
            RecordingModeLabelText = "Recording in progress";
            TimeStampLabelText = "";
            RecButtonToolTip = "Stop recording and save data";
        }

        /// <summary>
        /// With sync on, the rate is raised by FrameRateOffsetForTriggeredRecording, so a
        /// configured 100 Hz becomes 100 plus that offset; with sync off it stays 100. The
        /// lost-frame count is reset and shown as 0. The communicator receives the sync flag even
        /// when it is false, and the wait for the suite happens only when connected and syncing.
        /// </summary>
        private async Task<int> PrepareForRecording() {
            CreateBaseFileName();
            int frameRateInHz = Settings.VideoSettings.SynchronizeWithSuite ? Settings.VideoSettings.FrameRate + VideoControlSettings.FrameRateOffsetForTriggeredRecording : Settings.VideoSettings.FrameRate;
            numLostFrames = 0;
            UpdateLostFrames();
            RemoteConnection?.Communicator.EnableSynchronization(Settings.VideoSettings.SynchronizeWithSuite);
            if (RemoteConnection?.IsConnected == true && Settings.VideoSettings.SynchronizeWithSuite) {
                await WaitForSuiteFilename();
            }
            return frameRateInHz;
        }

        /// <summary>
        /// Passes the same sync flag used at start, since CmdSyncSuite_Can blocks changing it
        /// during recording.
        /// </summary>
        private async Task StopRecordingAsync() {
            await controlManager.StopRecordingAsync(Settings.VideoSettings.SynchronizeWithSuite);
        }

        /// <summary>
        /// Handles the sending of the baseFilename to the suite and waits for its answer.
        /// </summary>
        /// <returns></returns>
        private async Task WaitForSuiteFilename() {

            waitForSuiteAnswer = new AsyncManualResetEvent();
            waitForSuiteAnswer.Reset();

            RemoteConnection?.Communicator.SetFileName(baseFileName);
            bool success = await waitForSuiteAnswer.WaitAsync(2000);
            if (!success) {
                // debug message in output window
                System.Console.WriteLine("No answer from Suite received.");
            }
        }

        /// <summary>
        /// The null-conditional covers an answer that arrives before any wait has created the
        /// event.
        /// </summary>
        private void RemoteConnection_EvtSuiteReceivedFilename(object sender, EventArgs e) {
            System.Console.WriteLine(StringTable.LookupString(25437));
            waitForSuiteAnswer?.Set(true);
        }

        /// <summary>
        /// Acts only while recording in sync mode. It strips each video path to its file name
        /// before writing the sync file.
        /// </summary>
        private void RemoteConnection_EvtSuiteRecordingStarted(object sender, Branelor.VideoRecorder.RemoteConnection.SuiteCommunicator.RecordingStartedEventArgs e) {
            if (RecordingIsStarted && Settings.VideoSettings.SynchronizeWithSuite) {
                List<string> videoFileNames = ControlManager.GetFilenames().Values.Select(Path.GetFileName).ToList();
                OnSyncRecordingStarted(e.RecordingGuid, e.SuiteInstanceIndex, videoFileNames);
            }
        }

        /// <summary>
        /// Writes the synchronization file for a recording started by the suite
        /// </summary>
        protected virtual void OnSyncRecordingStarted(Guid recordingGuid, int suiteInstanceIndex, List<string> videoFileNames) {
            VideoSyncFile syncFile = new VideoSyncFile();
            string fileName = Path.Combine(Settings.FileNameCreatorSettings.DataFilePath, baseFileName + StringTable.LookupString(25514));
            if (suiteInstanceIndex > 0) {
                fileName = Path.Combine(Settings.FileNameCreatorSettings.DataFilePath, baseFileName + "_cam" + (suiteInstanceIndex + 1) + StringTable.LookupString(25514));
            }
            syncFile.FileName = fileName;
            syncFile.FrameRate = Settings.VideoSettings.FrameRate;
            syncFile.VideoFileNames = videoFileNames;
            Task.Run(() => VideoSyncFileHandling.Write(syncFile, recordingGuid));
        }

        /// <summary>
        /// Restarts the preview at the configured frame rate, not the raised rate used for
        /// triggered recording, then resets the recording state and labels.
        /// </summary>
        private async Task RestorePreviewMode() {
            await controlManager.StartPreviewAsync(Settings.VideoSettings.FrameRate);
            RecordingIsStarted = false;
            RecordingModeLabelText = "Start Acquisition";
            TimeStampLabelText = "";
            RecButtonToolTip = "Start synchronized Recording";
        }

        /// <summary>
        /// Called with the default 0, it only refreshes the label with the current count.
        /// </summary>
        private void UpdateLostFrames(int errorCount = 0) {
            numLostFrames += errorCount;
            LostFramesLabelText = "Lost Frames: " + numLostFrames;
        }

        public void RemoveDisplayHandle() {
            controlManager.RemoveDisplayHandle();
        }

        /// <summary>
        /// Reattaches the handles saved by SetDisplayHandles. Before that call the map is empty and
        /// nothing happens.
        /// </summary>
        public void RestoreDisplayHandles() {
            foreach (KeyValuePair<CameraInfo, IntPtr> kvp in displayHandles)
                controlManager.SetDisplayHandle(kvp.Key, kvp.Value);
        }
        /// <summary>
        /// updates the control manager with the new settings from the dialog
        /// </summary>
        private async Task UpdatedSettingsFromDialogAsync() {
            await controlManager.UpdateVideoAndCameraSettingsAsync(Settings);
            RemoteConnection?.Communicator.SetFrameRate(Settings.VideoSettings.FrameRate);
            MaxVideoPanelWidth = Settings.VideoSettings.Resolution.Width;
            MaxVideoPanelHeight = Settings.VideoSettings.Resolution.Height;
            SyncButtonToolTip = Settings.VideoSettings.SynchronizeWithSuite ? "Suite Synchronization Enabled" : "Suite Synchronization Disabled";
            View.ResizeVideoPanel();
        }

        /// <summary>
        /// Creates two nested folders under the roaming application data folder when missing. Their
        /// names come from the string table.
        /// </summary>
        private string GetAppDataFolder() {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.LookupString(31463));
            if (!Directory.Exists(folder)) {
                Directory.CreateDirectory(folder);
            }
            folder = Path.Combine(folder, StringTable.LookupString(31486));
            if (!Directory.Exists(folder)) {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        /// <summary>
        /// Appends the looked-up part by string concatenation rather than Path.Combine, then
        /// creates the folder if it does not exist.
        /// </summary>
        private string GetLicenseFolder() {
            string folder = GetAppDataFolder() + StringTable.LookupString(31015);
            if (!Directory.Exists(folder)) {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        /// <summary>
        /// initializes the control manager with all cameras listed in cameras, the update of the settings has
        /// to happen before, and must update as well FrameRate, Resolution and Exposure of each camera. It puts the control manager to preparation/preview mode
        /// </summary>
        /// <param name="cameras"> List of all cameras that should be added to the control manager </param>
        public async Task InitializeCamerasAsync(Dictionary<CameraInfo, string> cameras) {
            CameraCount = cameras.Count;
            NumCamerasInitialized = 0;
            InitInProgress = true;

            await controlManager.UpdateVideoAndCameraSettingsAsync(Settings);
            View.ForceUiUpdate();

            // Each camera is added through AddCameraToControlManagerAsync; WhenAll waits for all
            // of them.
            await Task.WhenAll(cameras.Select(AddCameraToControlManagerAsync).ToArray());
            RemoteConnection?.Communicator.SetNumVideoControlCameras(cameras.Count);
            RemoteConnection?.Communicator.SetFrameRate(Settings.VideoSettings.FrameRate);

            await controlManager.StartPreviewAsync();
            InitInProgress = false;
            OnChanged("MaxVideoPanelWidth");
            OnChanged("MaxVideoPanelHeight");
            OnChanged("InitInProgress");

            View.ResizeVideoPanel();
        }
        /// <summary>
        /// Method used to add a camera to the control manager, as well as basic settings for the camera (color correction)
        /// </summary>
        /// <param name="kvp"> Keyvaluepair with the information about the camera and its serial number</param>
        private async Task AddCameraToControlManagerAsync(KeyValuePair<CameraInfo, string> kvp) {
            cameraManager.AddCamera(kvp.Key, kvp.Value);
            await controlManager.AddCameraAsync(kvp.Key, Settings.VideoSettings.HardwareColorCorrection);

            Interlocked.Increment(ref numCamerasInitialized);
            OnChanged("NumCamerasInitialized"); // Delegated to view, view takes care for incorporating new cameras into the view

            // The view is resized only when the panel maximum differs from the configured
            // resolution. In practice this is the first camera to finish, since later ones find it
            // already set.
            if (MaxVideoPanelHeight != Settings.VideoSettings.Resolution.Height || MaxVideoPanelWidth != Settings.VideoSettings.Resolution.Width) {
                MaxVideoPanelWidth = Settings.VideoSettings.Resolution.Width;
                MaxVideoPanelHeight = Settings.VideoSettings.Resolution.Height;
                View.ResizeVideoPanel();
            }

            View.ForceUiUpdate();
        }

        /// <summary>
        /// When the suite connects, it is sent the current frame rate and camera count, so a
        /// connection made after initialization still gets them.
        /// </summary>
        private void RemoteConnection_EvtState(object sender, Branelor.VideoRecorder.RemoteConnection.RemoteConnection.StateEventArgs e) {
            if (e.State == Branelor.VideoRecorder.RemoteConnection.RemoteConnection.enState.Connected) {
                RemoteConnection?.Communicator.SetFrameRate(Settings.VideoSettings.FrameRate);
                RemoteConnection?.Communicator.SetNumVideoControlCameras(CameraCount);
            }
        }

        private LicenseManager licenseManager;
        /// <summary>
        /// Volatile so that Shutdown's write is seen by error handlers running on other threads.
        /// </summary>
        private volatile bool showErrors = true;
        private CameraManager cameraManager;
        protected IControlManager controlManager;
        private bool softwareUpdateAvailable;
        private string fileNameText;
        private bool recordingIsStarted;

        /// <summary>
        /// The last handles passed to SetDisplayHandles, kept so they can be restored.
        /// </summary>
        Dictionary<CameraInfo, IntPtr> displayHandles;
        private string recordingModeLabelText;
        private string timeStampLabelText;
        private int maxVideoPanelWidth;
        private int maxVideoPanelHeight;
        private string recButtonToolTip;
        private string syncButtonToolTip;
        private bool recButtonChecked;
        private bool showLicenseWarning;
        private string lostFramesLabelText;
        /// <summary>
        /// Running total of lost frames since the last recording start.
        /// </summary>
        private int numLostFrames;
        bool initInProgress;
        private int numCamerasInitialized;
        private int cameraCount;
        private RemoteConnection.RemoteConnection remoteConnection;
        /// <summary>
        /// Created for each recording start in sync mode and set by the suite's file name answer.
        /// </summary>
        private AsyncManualResetEvent waitForSuiteAnswer;
        /// <summary>
        /// Set by CreateBaseFileName and reused for the suite handshake and the sync file name.
        /// </summary>
        private string baseFileName;

        private string GetVersionString() {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Starts an update check that shows its form only when a newer version is found, passing
        /// the running assembly version. Any exception is reported in the view instead of being
        /// thrown.
        /// </summary>
        private void D_EvtCheckForUpdate(object sender, EventArgs e) {
            try {
                WebUpdateSettings s = new WebUpdateSettings(Branelor.WebUpdate.SoftwareName.enSoftwareName.VideoRecorderPublic) {
                    DialogStyle = WebUpdateSettings.enDialogStyle.ShowFormOnlyIfNewVersionFound
                };
                string version = GetVersionString();

                var w = new WebUpdate.WebUpdate(s, version: version, silentMode: true);
                w.EvtDownloadFinished += W_EvtDownloadFinished;
                w.ShowDialogAndCheck();
            }
            catch (Exception ex) {
                View.ShowError("Error during update check: " + ex.Message, "Update Error");
            }
        }

        /// <summary>
        /// Continues only if the downloaded file exists, no recording is running and the user
        /// answers Yes. It then detaches from and closes the update dialog, starts the downloaded
        /// file with a hidden window and shuts the application down.
        /// </summary>
        private void W_EvtDownloadFinished(object sender, Branelor.WebUpdate.Dialog.FileDownloadFinishedEventArgs e) {
            if (!System.IO.File.Exists(e.FileName))
                return;

            if (RecordingIsStarted) {
                View.ShowError("Recording has to be stopped before update can continue!", "Stop of Recording");
                return;
            }

            if (MessageBox.Show("New Version has been downloaded!\nInstall and exit VideoRecorder?", "VideoRecorder",
        MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            var update = (IUpdateCheckDialog)sender;
            update.EvtFileDownloadFinished -= W_EvtDownloadFinished;
            update.Close();
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo() { FileName = e.FileName, WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden, CreateNoWindow = true });
            Application.Current.Shutdown();
        }
        #endregion
    }
}
