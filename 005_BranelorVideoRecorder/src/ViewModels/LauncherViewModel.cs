/*
 * Backs the launcher window, which lists the cameras that are connected or known from saved
 * settings and opens recording windows for the chosen cameras. Initialize checks the camera driver
 * API version, starts a background update check and the remote server, reads saved settings to add
 * placeholder rows, scans for cameras, applies the saved default selection and subscribes to
 * connection changes. Each device change runs UpdateAvailableCameras on the UI thread, which
 * rebuilds row status from discovery, open windows and licenses. ExecuteStart hands the selected
 * cameras to a new window and hides the launcher. OnWindowClosing gives that window's cameras back
 * as selected. Finish must run last to stop monitoring.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Branelor.Tools;
using Branelor.VideoControl.IO;
using Branelor.VideoControl.Settings;
using Branelor.VideoControl.Sync;
using Branelor.VideoRecorder.Controls;
using Branelor.VideoRecorder.RemoteConnection;
using Branelor.VideoRecorder.Views;
using WpfTools.MVVM;
using Version = System.Version;

namespace Branelor.VideoRecorder.ViewModels
{
    public class LauncherViewModel : ViewModelBase
    {
        /// <summary>
        /// Upper limit on cameras one recording window can take; passed to the collection view and
        /// restored there whenever the remote connection drops.
        /// </summary>
        private const int maxCamerasPerInstance = 4;
        private CameraManager cameraManager;
        private CameraCollection cameraList;
        private int selectedIndex;
        private bool softwareUpdateAvailable;
        /// <summary>
        /// View models of the recording windows that are open; used to mark their cameras as in use
        /// and to block update installs while any of them records.
        /// </summary>
        private List<IVideoWindowViewModel> runningInstances;
        private bool suiteIsConnected;
        private RemoteConnection.RemoteConnection remoteConnection;

        public VideoControlSettings Settings { get; }
        public CameraCollectionView Cameras { get; }
        public ICommand CmdStart { get; set; }
        public ICommand CmdAbout { get; set; }
        public ILauncherView View { get; set; }
        public ICommand CmdShowLog { get; set; }

        internal ICameraDiscoverer CameraDiscoverer { get; set; }
        internal ILicenseManager LicenseManager { get; set; }
        internal IVideoWindowFactory VideoWindowFactory { get; set; }

        /// <summary>
        /// Forwards to the remote connection; when there is no connection the getter yields null
        /// and the setter does nothing.
        /// </summary>
        internal IVideoCommunicationProtocol Communicator
        {
            get { return remoteConnection?.Communicator; }
            set
            {
                if (remoteConnection != null)
                {
                    remoteConnection.Communicator = value;
                }
            }
        }

        /// <summary>
        /// Minus one means no row; the setter always raises the change notification, even when the
        /// value is unchanged.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                OnChanged("SelectedIndex");
            }
        }

        public bool SuiteIsConnected
        {
            get { return suiteIsConnected; }
            set
            {
                suiteIsConnected = value;
                OnChanged("SuiteIsConnected");
            }
        }

        /// <summary>
        /// Enabled by default; derived classes can clear these flags so Initialize skips the API
        /// version check, the update check or the server start.
        /// </summary>
        protected bool canCheckForUpdate = true;
        protected bool canStartServer = true;
        protected bool canCheckApiVersion = true;

        /// <summary>
        /// Only builds objects; no scanning or file reading happens here apart from loading license
        /// files. View is not set here and must be assigned before Initialize, which uses it for
        /// selection and error dialogs.
        /// </summary>
        public LauncherViewModel()
        {
            SelectedIndex = -1;
            runningInstances = new List<IVideoWindowViewModel>();
            cameraList = new CameraCollection();
            Cameras = new CameraCollectionView(cameraList, maxCamerasPerInstance);

            CmdStart = new ActionCommand(ExecuteStart, CanExecuteStart);
            CmdAbout = new ActionCommand(ExecuteAbout, CanExecuteAbout);
            CmdShowLog = new ActionCommand(ExecuteShowLog, CanExecuteShowLog);
            CameraDiscoverer = new IDSCameraDiscoverer();
            // Creating the path also creates the profile and license folders on disk, so license
            // files can be loaded right after.
            LicenseManager = new LicenseManager(GetLicenseFolderPath());
            ((LicenseManager)LicenseManager).LoadLicenseFiles();
            Settings = new VideoControlSettings();
            cameraManager = new CameraManager(Settings.CameraManagerSettings);
            VideoWindowFactory = new VideoWindowFactory();
            remoteConnection = new RemoteConnection.RemoteConnection();
            // Subscribed before Initialize so the connection state is tracked from the first
            // change onward.
            remoteConnection.EvtState += RemoteConnectionEvtState;
            SuiteCommunicator communicator = new SuiteCommunicator();
            remoteConnection.Initialize(communicator);
        }

        private void RemoteConnectionEvtState(object sender, RemoteConnection.RemoteConnection.StateEventArgs e)
        {
            // Any state other than Connected, not just Disconnected, clears the flag; only
            // Disconnected also resets the selection limit.
            SuiteIsConnected = e.State == RemoteConnection.RemoteConnection.enState.Connected;
            if (e.State == RemoteConnection.RemoteConnection.enState.Disconnected)
            {
                Cameras.MaxNumSelected = maxCamerasPerInstance;
            }
        }

        private void ExecuteShowLog(object sender)
        {
            // Modal; blocks the launcher until the log dialog closes.
            var dlg = new ConnectionDialog(remoteConnection);
            dlg.ShowDialog();
        }

        private bool CanExecuteShowLog(object arg)
        {
            return true;
        }

        private void ExecuteAbout(object sender)
        {
            // Passes the current update flag, so the dialog shows whatever the background check
            // has found so far.
            var dlg = new AboutDialog("", (LicenseManager)LicenseManager, cameraManager, remoteConnection, softwareUpdateAvailable);
            dlg.EvtCheckForUpdate += ShowUpdateCheckDialog;
            dlg.ShowDialog();
        }

        private bool CanExecuteAbout(object arg)
        {
            return true;
        }

        /// <summary>
        /// Returns false only when the API version check fails, and in that case nothing else is
        /// started. Update check and server start are not awaited, so they can finish after this
        /// method returns. Settings are read before the camera scan so saved labels exist as
        /// placeholder rows that the scan then replaces. Selection is applied after the scan so
        /// only cameras that are not Disabled end up selected.
        /// </summary>
        public bool Initialize(bool readSettings = true)
        {
            if (canCheckApiVersion && !CheckApiVersion())
            {
                return false;
            }

            if (canCheckForUpdate)
            {
                Task.Run(() => CheckForUpdate());
            }

            if (canStartServer)
            {
                Task.Run(() => remoteConnection.StartServer());
            }

            if (readSettings)
            {
                string settingsFile = GetSettingsFileName();
                if (File.Exists(settingsFile))
                {
                    Settings.Read(settingsFile);
                    LinkLabelsWithSettings();
                }
            }

            UpdateAvailableCameras();
            UpdateSelectedCameras();
            // A failed start is reported but does not stop Initialize; the launcher still works
            // with the cameras found by the scan above.
            var result = CameraDiscoverer.StartMonitoringCameraConnections();
            if (!result.IsOK())
            {
                ShowErrorDialog(result.Message);
            }

            // Subscribed only after the first scan, so the handler never runs before the list has
            // been filled once.
            CameraDiscoverer.EvtDeviceConnectionStateChanged += CameraDiscoverer_EvtDeviceConnectionStateChanged;
            return true;
        }

        /// <summary>
        /// Adds one row per saved camera, with device index -1, Disconnected and Disabled, so saved
        /// labels show even when the camera is absent. EnableCameraLabel later swaps such a row for
        /// one carrying the real discovery info.
        /// </summary>
        private void LinkLabelsWithSettings()
        {
            foreach (KeyValuePair<string, CameraSettings> kvp in Settings.CameraManagerSettings.CameraSettingsCollection)
            {
                LauncherCameraViewModel vm = new LauncherCameraViewModel(new CameraInfo(kvp.Key, -1))
                {
                    Label = kvp.Value.Label, CameraStatus = LauncherCameraViewModel.enCameraStatus.Disconnected, SelectionStatus = LauncherCameraViewModel.enSelectionStatus.Disabled
                };
                cameraList.Add(vm);
            }
        }

        /// <summary>
        /// The view is told which rows to highlight, and SelectedItems is rebuilt in step with it.
        /// A default camera is skipped when setting its status fails or when it is already in the
        /// list, so repeated defaults are not added twice.
        /// </summary>
        private void UpdateSelectedCameras()
        {
            Cameras.SelectedItems.Clear();

            View.SetSelected(cameraList.Where(x => Settings.CameraManagerSettings.DefaultSelection.Contains(x.Camera) && x.SelectionStatus != LauncherCameraViewModel.enSelectionStatus.Disabled));
            foreach (CameraInfo ci in Settings.CameraManagerSettings.DefaultSelection)
            {
                if (!cameraList.TrySetSelectionStatus(ci, LauncherCameraViewModel.enSelectionStatus.Selected))
                {
                    continue;
                }

                if (Cameras.SelectedItems.Contains(cameraList[ci]))
                {
                    continue;
                }

                Cameras.SelectedItems.Add(cameraList[ci]);
            }
        }

        /// <summary>
        /// Virtual so derived classes can point reading and writing at a different file.
        /// </summary>
        protected virtual string GetSettingsFileName()
        {
            return Path.Combine(GetProfilePath(), "Settings.xml");
        }

        /// <summary>
        /// Builds the per-user application data path in two levels, creating each folder if it is
        /// missing, so callers can write into the result at once.
        /// </summary>
        private string GetProfilePath()
        {
            string path;

            path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string profilePath = Path.Combine(path, @"Branelor\VideoRecorder");
            if (!Directory.Exists(profilePath))
            {
                Directory.CreateDirectory(profilePath);
            }

            profilePath = Path.Combine(profilePath, "Profile");
            if (!Directory.Exists(profilePath))
            {
                Directory.CreateDirectory(profilePath);
            }

            return profilePath;
        }

        private string GetLicenseFolderPath()
        {
            // The string-table entry is appended straight to the profile path; this code adds no
            // separator.
            string licensePath = GetProfilePath() + StringTable.LookupString(31015);
            if (!Directory.Exists(licensePath))
            {
                Directory.CreateDirectory(licensePath);
            }

            return licensePath;
        }

        /// <summary>
        /// The selection is saved as the new default and edited labels are copied into settings
        /// before the window gets a copy of Settings. Once the cameras are handed over, each
        /// selected row is removed and appended again marked InUse and Disabled, moving it to the
        /// end: with rows [A, B, C] and A, C selected the order becomes [B, A, C]. The launcher is
        /// then hidden and settings are written.
        /// </summary>
        private async void ExecuteStart(object parameter)
        {
            Settings.CameraManagerSettings.DefaultSelection = Cameras.GetSelectedCameras().Keys.ToList();
            UpdateChangedSettingsFromListView();
            IVideoWindowView window = VideoWindowFactory.Create();
            window.EvtClosing += OnWindowClosing;
            window.Initialize(Settings, softwareUpdateAvailable, remoteConnection);
            window.Show();
            // Registered before the await, so a device change during SetCameras already sees these
            // cameras as in use.
            runningInstances.Add(window.DataContext as IVideoWindowViewModel);

            await window.SetCameras(Cameras.GetSelectedCameras());

            // reorder cameras
            List<LauncherCameraViewModel> selected = Cameras.SelectedItems.ToList();
            Cameras.SelectedItems.Clear();
            SelectedIndex = -1;
            foreach (LauncherCameraViewModel vm in selected)
            {
                cameraList.Remove(vm);
                vm.CameraStatus = LauncherCameraViewModel.enCameraStatus.InUse;
                vm.SelectionStatus = LauncherCameraViewModel.enSelectionStatus.Disabled;
                cameraList.Add(vm);
            }

            View.Visibility = Visibility.Collapsed;
            WriteSettings();
        }

        /// <summary>
        /// Only labels of cameras that already have a settings entry are copied back; cameras found
        /// at runtime without an entry are skipped rather than added.
        /// </summary>
        private void UpdateChangedSettingsFromListView()
        {
            foreach (LauncherCameraViewModel vm in Cameras)
            {
                if (!Settings.CameraManagerSettings.CameraSettingsCollection.ContainsKey(vm.Camera.SerialNumber))
                {
                    continue;
                }

                Settings.CameraManagerSettings.CameraSettingsCollection[vm.Camera.SerialNumber].Label = vm.Label;
            }
        }

        /// <summary>
        /// The closed window's cameras become Available and Selected again. Every other row that
        /// was Selected drops to Unselected, while its camera status and any Disabled state stay
        /// the same. SelectedItems is rebuilt from these results without duplicates. View.Close
        /// runs even when the sender has no matching view model.
        /// </summary>
        private void OnWindowClosing(object sender, EventArgs e)
        {
            IVideoWindowViewModel viewModel = ((IVideoWindowView)sender).DataContext as IVideoWindowViewModel;
            if (viewModel != null)
            {
                runningInstances.Remove(viewModel);
                List<CameraInfo> cameras = viewModel.Cameras;
                Cameras.SelectedItems.Clear();

                View.SetSelected(cameraList.Where(x => cameras.Contains(x.Camera)));

                foreach (LauncherCameraViewModel vm in cameraList.ToList())
                {
                    LauncherCameraViewModel.enCameraStatus cameraStatus;
                    LauncherCameraViewModel.enSelectionStatus selectionStatus;
                    // Matched by serial number, so a camera whose device index changed while the
                    // window was open is still returned.
                    if (cameras.Any(c => c.SerialNumber == vm.Camera.SerialNumber))
                    {
                        cameraStatus = LauncherCameraViewModel.enCameraStatus.Available;
                        selectionStatus = LauncherCameraViewModel.enSelectionStatus.Selected;
                    }
                    else
                    {
                        cameraStatus = vm.CameraStatus;
                        selectionStatus = vm.SelectionStatus == LauncherCameraViewModel.enSelectionStatus.Selected
                                              ? LauncherCameraViewModel.enSelectionStatus.Unselected
                                              : vm.SelectionStatus;
                    }

                    cameraList.TrySetCameraStatus(vm.Camera, cameraStatus);
                    cameraList.TrySetSelectionStatus(vm.Camera, selectionStatus);
                    if (selectionStatus == LauncherCameraViewModel.enSelectionStatus.Selected && !Cameras.SelectedItems.Contains(vm))
                    {
                        Cameras.SelectedItems.Add(vm);
                    }
                }
            }

            View.Close();
        }

        /// <summary>
        /// Lets the collection view decide validity, so the Start button follows its selection
        /// limit.
        /// </summary>
        private bool CanExecuteStart(object parameter)
        {
            return Cameras.IsValidSelection();
        }

        /// <summary>
        /// Discovery events can arrive on another thread, so the rebuild is marshalled
        /// synchronously onto the UI thread. Without a WPF application object it runs directly on
        /// the caller.
        /// </summary>
        private void CameraDiscoverer_EvtDeviceConnectionStateChanged(object sender, EventArgs e)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() => UpdateAvailableCameras());
                return;
            }

            UpdateAvailableCameras();
        }

        /// <summary>
        /// The do/while(false) body runs once; break only skips the license dialog. The dialog's
        /// Closed handler calls back with showLicense false, so a camera that is still unlicensed
        /// cannot reopen the dialog in an endless loop.
        /// </summary>
        private void UpdateAvailableCameras(bool showLicense = true)
        {
            int selectedIndex = SelectedIndex;
            do
            {
                Dictionary<CameraInfo, bool> connectedCameras = CameraDiscoverer.GetAvailableCameras();
                bool licenseMissing = false;
                foreach (KeyValuePair<CameraInfo, bool> kvp in connectedCameras)
                {
                    CameraInfo info = kvp.Key;
                    // A camera counts as in use if discovery says so or if any open window already
                    // holds it; otherwise it is Available.
                    LauncherCameraViewModel.enCameraStatus status = kvp.Value || runningInstances.Any(e => e.Cameras.Contains(kvp.Key))
                                                                        ? LauncherCameraViewModel.enCameraStatus.InUse
                                                                        : LauncherCameraViewModel.enCameraStatus.Available;

                    // Each camera is registered with the manager once. Its label comes from saved
                    // settings when present, otherwise the serial number, so a new camera "123" is
                    // labelled "123".
                    if (!cameraManager.ContainsCamera(info.SerialNumber))
                    {
                        string label = info.SerialNumber;
                        if (Settings.CameraManagerSettings.CameraSettingsCollection.ContainsKey(info.SerialNumber))
                        {
                            label = Settings.CameraManagerSettings.CameraSettingsCollection[info.SerialNumber].Label;
                        }

                        cameraManager.AddCamera(info, label);
                    }

                    // An unlicensed camera is shown as Disconnected, which disables its selection,
                    // even if the device is present.
                    if (!LicenseManager.ValidateLicense(info.SerialNumber))
                    {
                        licenseMissing = true;
                        status = LauncherCameraViewModel.enCameraStatus.Disconnected;
                    }

                    EnableCameraLabel(info, status);
                }

                DisableRemovedCameraLabels(connectedCameras);
                // Re-assigns the index captured on entry, so the row that was selected before the
                // rebuild is selected again.
                SelectedIndex = selectedIndex;
                Cameras.Refresh();

                if (!showLicense || !licenseMissing || !LicenseManager.CanDisplayLicenseDialog)
                {
                    break;
                }

                DisplayLicenseDialog();
            } while (false);
        }

        /// <summary>
        /// Only cameras that have saved settings are checked. A saved serial missing from discovery
        /// has its row deselected, marked Disconnected and made Disabled; SingleOrDefault assumes
        /// at most one row per serial.
        /// </summary>
        private void DisableRemovedCameraLabels(Dictionary<CameraInfo, bool> availableCameras)
        {
            foreach (string serialNumber in Settings.CameraManagerSettings.CameraSettingsCollection.Keys.Where(x => availableCameras.Keys.All(e => e.SerialNumber != x)))
            {
                var item = cameraList.SingleOrDefault(e => e.Camera.SerialNumber == serialNumber);
                if (item == null)
                {
                    continue;
                }
                if (Cameras.SelectedItems.Contains(item))
                {
                    Cameras.SelectedItems.Remove(item);
                }

                item.CameraStatus = LauncherCameraViewModel.enCameraStatus.Disconnected;
                item.SelectionStatus = LauncherCameraViewModel.enSelectionStatus.Disabled;
            }
        }

        /// <summary>
        /// Existing rows keep their object and only change status. For a new camera any placeholder
        /// row (same serial, index -1) is removed first, so the real row replaces it instead of
        /// appearing twice. New rows are Unselected only when Available, otherwise Disabled.
        /// </summary>
        private void EnableCameraLabel(CameraInfo info, LauncherCameraViewModel.enCameraStatus status)
        {
            if (cameraList.ContainsCamera(info))
            {
                LauncherCameraViewModel.enSelectionStatus selectionStatus = UpdateSelectionStatus(status, cameraList[info]);
                cameraList.TrySetCameraStatus(info, status);
                cameraList.TrySetSelectionStatus(info, selectionStatus);

                return;
            }

            CameraInfo camera = new CameraInfo(info.SerialNumber, -1);
            if (cameraList.ContainsCamera(camera))
            {
                cameraList.RemoveCamera(camera);
            }

            LauncherCameraViewModel.enSelectionStatus selection = status == LauncherCameraViewModel.enCameraStatus.Available ? LauncherCameraViewModel.enSelectionStatus.Unselected : LauncherCameraViewModel.enSelectionStatus.Disabled;

            LauncherCameraViewModel vm = new LauncherCameraViewModel(info)
            {
                Label = cameraManager.GetCameraLabel(info), CameraStatus = status, SelectionStatus = selection
            };
            cameraList.Add(vm);
        }

        /// <summary>
        /// Available turns Disabled into Unselected and otherwise keeps the row's current choice;
        /// InUse and Disconnected always give Disabled. Any other enum value throws.
        /// </summary>
        private static LauncherCameraViewModel.enSelectionStatus UpdateSelectionStatus(LauncherCameraViewModel.enCameraStatus cameraStatus, LauncherCameraViewModel vm)
        {
            switch (cameraStatus)
            {
                case LauncherCameraViewModel.enCameraStatus.Available when vm.SelectionStatus == LauncherCameraViewModel.enSelectionStatus.Disabled:
                    return LauncherCameraViewModel.enSelectionStatus.Unselected;
                case LauncherCameraViewModel.enCameraStatus.Available:
                    return vm.SelectionStatus;
                case LauncherCameraViewModel.enCameraStatus.InUse:
                case LauncherCameraViewModel.enCameraStatus.Disconnected:
                    return LauncherCameraViewModel.enSelectionStatus.Disabled;
            }

            throw new ArgumentOutOfRangeException(nameof(cameraStatus), cameraStatus, null);
        }

        /// <summary>
        /// Shown non-modally, so the rescan that opened it returns right away; closing it triggers
        /// a rescan that will not show the dialog again.
        /// </summary>
        private void DisplayLicenseDialog()
        {
            LicenseDialog dialog = new LicenseDialog();
            dialog.SetLicense((LicenseManager)LicenseManager, cameraManager);
            dialog.Closed += (s, e) => UpdateAvailableCameras(false);
            dialog.Show();
        }

        /// <summary>
        /// Unsubscribes before stopping so no change event can start a rebuild during shutdown.
        /// </summary>
        public void Finish()
        {
            CameraDiscoverer.EvtDeviceConnectionStateChanged -= CameraDiscoverer_EvtDeviceConnectionStateChanged;
            CameraDiscoverer.StopMonitoringCameraConnections();
            remoteConnection.Dispose();
        }

        /// <summary>
        /// Failures are shown to the user and not rethrown, so callers such as ExecuteStart carry
        /// on.
        /// </summary>
        public void WriteSettings()
        {
            try
            {
                Settings.Write(GetSettingsFileName());
            }
            catch (Exception e)
            {
                ShowErrorDialog("Can't write settings file: " + e.Message);
            }
        }

        private void ShowErrorDialog(string message)
        {
            View.ShowError(message, "Branelor Video Control");
        }

        /// <summary>
        /// Driver versions below 4.90.0 fail, for example 4.81.0. A missing driver library is
        /// caught as DllNotFoundException; any other exception reaches the caller.
        /// </summary>
        private bool CheckApiVersion()
        {
            try
            {
                Version apiversion = IDSCamera3140Interface.GetApiVersion();
                Version requiredVersion = new Version(4, 90, 0);
                if (apiversion < requiredVersion)
                {
                    string message = "Installed version of uEye drivers is not sufficient. Required version: " + requiredVersion + ".";
                    message += Environment.NewLine + Environment.NewLine;
                    message += "Please update your IDS uEye drivers.";
                    ShowErrorDialog(message);
                    return false;
                }
            }
            catch (DllNotFoundException exc)
            {
                string message = "uEye drivers are not installed properly.\nPlease check your installation.\n\nSee below for details:\n\n" + exc.Message;
                ShowErrorDialog(message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Manual check started from the About dialog. Any error is shown in a message box instead
        /// of being thrown into the dialog's event.
        /// </summary>
        private void ShowUpdateCheckDialog(object sender, EventArgs e)
        {
            try
            {
                WebUpdate.WebUpdate webUpdate = new WebUpdate.WebUpdate(new WebUpdate.WebUpdateSettings(WebUpdate.SoftwareName.enSoftwareName.VideoRecorder) { DialogStyle = WebUpdate.WebUpdateSettings.enDialogStyle.AlwaysVisible }, GetVersion(), true);
                webUpdate.EvtDownloadFinished += WebUpdateEvtDownloadFinished;
                webUpdate.ShowDialogAndCheck(null);
            }
            catch (Exception exc)
            {
                MessageBox.Show("An error has occured trying to check for updates.\n\nDetails: " + exc.Message, "Error", MessageBoxButton.OK);
            }
        }

        private string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Does nothing if the downloaded file is missing. While any open window is recording the
        /// install is refused. Otherwise, after the user agrees, the handler unsubscribes, closes
        /// the update dialog, starts the installer hidden and shuts the application down.
        /// </summary>
        private void WebUpdateEvtDownloadFinished(object sender, WebUpdate.Dialog.FileDownloadFinishedEventArgs e)
        {
            if (!File.Exists(e.FileName))
            {
                return;
            }

            if (AreSystemsRunning())
            {
                MessageBox.Show("Close all instances of Video Control before installing the update.\nClick 'Ok' when done.", "Update is Ready", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            var result = MessageBox.Show("The update is now ready.\n\nClose all instances of Video Control and run installer now?", "Update ready", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            ((WebUpdate.Dialog.IUpdateCheckDialog)sender).EvtFileDownloadFinished -= WebUpdateEvtDownloadFinished;
            ((WebUpdate.Dialog.IUpdateCheckDialog)sender).Close();
            Process.Start(new ProcessStartInfo { FileName = e.FileName, WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true });
            Application.Current.Shutdown();
        }

        /// <summary>
        /// True when at least one open window has recording started; idle open windows do not block
        /// an install.
        /// </summary>
        private bool AreSystemsRunning()
        {
            return runningInstances.Any(e => e.RecordingIsStarted);
        }

        /// <summary>
        /// Runs on a thread-pool thread via Task.Run in Initialize. When the user declines a
        /// mandatory update the view forces shutdown; an optional one only shows the dialog; other
        /// levels show nothing. Any newer version sets the flag that later About dialogs and new
        /// windows receive. Errors only reach the console.
        /// </summary>
        private async Task CheckForUpdate()
        {
            try
            {
                WebUpdate.WebUpdateSettings settings = new WebUpdate.WebUpdateSettings(WebUpdate.SoftwareName.enSoftwareName.VideoRecorder)
                {
                    DialogStyle = WebUpdate.WebUpdateSettings.enDialogStyle.AlwaysVisible
                };

                string version = GetVersion();
                WebUpdate.WebUpdate webUpdate = new WebUpdate.WebUpdate(settings, version, false);
                WebUpdate.UpdateInfo info = await webUpdate.CheckForUpdate();
                if (info.HasNewerVersion())
                {
                    WebUpdate.VersionInfo.enUpdateLevel updateLevel = info.GetHighestUpdateLevel();
                    switch (updateLevel)
                    {
                        case WebUpdate.VersionInfo.enUpdateLevel.mandatory:
                            webUpdate.EvtDownloadFinished += WebUpdateEvtDownloadFinished;
                            if (!View.ShowUpdateDialog(webUpdate, info))
                            {
                                View.ForceShutdown();
                            }

                            break;
                        case WebUpdate.VersionInfo.enUpdateLevel.optional:
                            webUpdate.EvtDownloadFinished += WebUpdateEvtDownloadFinished;
                            View.ShowUpdateDialog(webUpdate, info);
                            break;
                    }

                    View.ShowUpdateAvailable();
                    softwareUpdateAvailable = true;
                }

            }
            catch (Exception exc)
            {
                Console.WriteLine($"An error has occured trying to check for updates.\n\nDetails: {exc.Message}");
            }
        }
    }
}
