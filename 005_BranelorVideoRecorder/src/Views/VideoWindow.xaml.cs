using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Branelor.VideoControl.Settings;
using Branelor.VideoRecorder.ViewModels;
using Branelor.WebUpdate;
using Branelor.WebUpdate.Dialog;

namespace Branelor.VideoRecorder.Views
{
    /// <summary>
    /// Interaction logic for VideoWindow.xaml
    /// </summary>
    public partial class VideoWindow : Window, IVideoWindowView, IUpdateView, ICommonView
    {
        /// <summary>
        /// Indicates if the <see cref="VideoWindow"/> is in size change process. This value is used to avoid unnecessary position renderings when a scale mode is set.
        /// </summary>
        private bool sizeChangeInProgress;

        /// <summary>
        /// Determines if an update of the control panel is necessary. True only if the adorner position needs to be updated.
        /// <seealso cref="ControlPanel"/>
        /// </summary>
        private volatile bool adornerUpdateNecessary;

        #region EventHandler Signatures

        /// <summary>
        /// Setup signature for EventHandler.
        /// </summary>
        /// <param name="sender">The object who raised the Event.</param>
        /// <param name="e">The corresponding Arguments.</param>
        public event EventHandler EvtClosing
        {
            add { evtClosing += value; }
            remove { evtClosing -= value; }
        }

        /// <summary>
        /// Backing delegate for EvtClosing; raised from OnClosing with the sender and arguments of
        /// the window's own Closing event, so subscribers can set Cancel.
        /// </summary>
        private EventHandler evtClosing;

        #endregion
        #region Constructor
        /// <summary>Initializes a new instance of the <see cref="VideoWindow"/> class.</summary>
        public VideoWindow()
        {
            this.InitializeComponent();

            // The view model is created by the XAML DataContext during InitializeComponent, so it
            // exists here and gets its view reference before any other setup.
            if (this.DataContext is VideoWindowViewModel vm)
            {
                vm.View = this;
            }
            // Check if BRANELOR signed this component
            if (!this.CheckBranelorSignature())
            {
                // If the signature check fails, the user is told and the window closes;
                // construction still runs to the end afterwards.
                MessageBox.Show(MultiLanguageResource.GetString("BranelorSignature"), this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                this.Close();
            }

            // Process SizeChanged Event as observable FromEventPattern
            Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(h => this.SizeChanged += h, h => this.SizeChanged -= h)
                .Select(e => e.EventArgs)
                .Throttle(TimeSpan.FromMilliseconds(300))
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(this.WindowSizeChangeFinished);

            // Forwards Closing to EvtClosing subscribers unless OnWindowClosing, wired in XAML and
            // so run first, has cancelled the close.
            this.Closing += this.OnClosing;
        }
        #endregion

        #region IVideoWindowView Impl
        /// <inheritdoc />
        public bool CanRenderVideo => true;

        /// <summary>Sets the cameras.</summary>
        /// <param name="cameras">The cameras.</param>
        /// <returns>Task</returns>
        public async Task SetCameras(Dictionary<CameraInfo, string> cameras)
        {
            if (this.DataContext is VideoWindowViewModel vm)
            {
                // Cameras must be initialized before render handles are requested, because the
                // handles come from the camera views set up for this same dictionary.
                await vm.InitializeCamerasAsync(cameras);
                var handles = this.GetVideoRenderHandles(cameras);
                vm.SetDisplayHandles(handles);
            }
        }

        /// <summary>Initializes the specified settings.</summary>
        /// <param name="settings">The settings.</param>
        /// <param name="updateAvailable">if set to <c>true</c> [update available].</param>
        /// <param name="remote">The remote.</param>
        public void Initialize(VideoControlSettings settings, bool updateAvailable, RemoteConnection.RemoteConnection remote = null)
        {
            var vm = this.DataContext as VideoWindowViewModel;
            if (vm != null)
            {
                vm.Initialize(settings, updateAvailable);
                vm.RemoteConnection = remote;
            }
        }

        /// <inheritdoc/>
        public bool ControlPanelPositionUpdateNecessary
        {
            get
            {
                return this.adornerUpdateNecessary;
            }

            set
            {
                this.adornerUpdateNecessary = value;
            }
        }

        /// <summary>Forces the UI update.</summary>
        public void ForceUiUpdate()
        {
            // An empty action queued at Background priority returns only after every pending
            // higher-priority work item, such as layout and render, has run.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        /// <summary>Shows the error.</summary>
        /// <param name="message">The message text.</param>
        /// <param name="title">The title.</param>
        public void ShowError(string message, string title)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>Gets the video render handles.</summary>
        /// <param name="cameras">The cameras.</param>
        /// <returns>Dictionary&lt;CameraInfo, IntPtr&gt;.</returns>
        public Dictionary<CameraInfo, IntPtr> GetVideoRenderHandles(Dictionary<CameraInfo, string> cameras)
        {
            if (this.FormsHost.DataContext is MultiVideoViewModel form)
            {
                form.SetupCameras(cameras);
                Dictionary<CameraInfo, IntPtr> handles = new Dictionary<CameraInfo, IntPtr>();
                // ContextIdle priority lets the hosted camera views finish layout first, so their
                // native handles exist when they are read.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    handles = form.GetRenderHandles();
                }), DispatcherPriority.ContextIdle);

                return handles;
            }

            // Without a MultiVideoViewModel no handles are available, so callers get an empty
            // dictionary, never null.
            return new Dictionary<CameraInfo, IntPtr>();
        }

        /// <summary>Changes the connection display of a camera.</summary>
        /// <param name="camera">The camera.</param>
        /// <param name="connected">if set to <c>true</c> the camera is connected.</param>
        public void ChangeConnectionDisplay(CameraInfo camera, bool connected)
        {
            (this.FormsHost.DataContext as MultiVideoViewModel)?.ChangeConnectionDisplay(camera, connected);
        }
        #endregion

        # region Events

        /// <summary>Called when [loaded].</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as VideoWindowViewModel;
            // Defaults to unchecked when there is no view model.
            bool sync = vm?.Settings.VideoSettings.SynchronizeWithSuite ?? false;
            this.SyncButton.IsChecked = sync;
        }

        /// <summary>Called when [closed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnClosed(object sender, EventArgs e)
        {
            (this.DataContext as VideoWindowViewModel)?.Shutdown();
        }

        /// <summary>Called when the window is about to close; cancels while a recording is running.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            var vm = this.DataContext as VideoWindowViewModel;
            if (vm?.RecordingIsStarted ?? false)
            {
                // Cancelling keeps the window open, so Closed and the view model shutdown do not
                // run while recording.
                e.Cancel = true;
                MessageBox.Show("A recording is running. Please stop the recording before closing.", "Recording active", MessageBoxButton.OK);
            }
        }

        /// <summary>Called when [size changed].</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the first SizeChanged of a resize burst removes the display handles;
            // WindowSizeChangeFinished restores them once size events have been quiet for 300 ms.
            if (!this.sizeChangeInProgress)
            {
                this.sizeChangeInProgress = true;
                (this.DataContext as VideoWindowViewModel)?.RemoveDisplayHandle();
            }

            // Layout is recalculated on every size event, even while the display handles are
            // removed.
            this.ResizeVideoPanel();
        }

        /// <summary>
        /// Positions image and panel when window size changed.
        /// </summary>
        public void ResizeVideoPanel()
        {
            if (!(this.DataContext is VideoWindowViewModel vm))
            {
                return;
            }
            else if(vm.MultiVideoViewModel.Layout == MultiVideoViewModel.LayoutMode.Combined)
            {
                this.ResizeAsCombined(vm);
                return;
            }

            this.ResizeAsCamWise(vm);
        }

        private void ResizeAsCamWise(VideoWindowViewModel vm)
        {
            var winWidth = this.VideoPanel.ActualWidth;
            var winHeight = this.VideoPanel.ActualHeight;
            // 70% of the panel height is kept for the zoomed view and 30% for the smaller non-zoom
            // row, so the usable width is the video width divided by 0.7.
            var zoomReserve = 0.7;

            // Example: with a 640x480 video panel, aspect is 1.333 and aspectZoom is (640 / 0.7) /
            // 480 = about 1.905.
            double aspect = (double)vm.MaxVideoPanelWidth / (double)vm.MaxVideoPanelHeight;
            double aspectZoom = vm.MaxVideoPanelWidth / zoomReserve / vm.MaxVideoPanelHeight;
            var maxWidth = Math.Min(winWidth, vm.MaxVideoPanelWidth / zoomReserve);
            var maxHeight = Math.Min(winHeight, vm.MaxVideoPanelHeight);
            // The minimum height grows by 100 for each camera beyond the first and is never below
            // 240; for example, 4 cameras give 300.
            var minHeight = Math.Max(100 * (vm.CameraCount - 1), 240);


            var width = maxWidth; var height = maxHeight;
            // A window too short for the minimum forces the minimum height, and the width follows
            // from the aspect ratio, even if that exceeds the panel.
            if (height < minHeight)
            {
                height = minHeight;
                width = height * aspectZoom;
            }
            else if (width < height * aspectZoom)
            {
                height = width / aspectZoom;
                if (height < minHeight)
                {
                    height = minHeight;
                    width = height * aspectZoom;
                }
            }
            else
            {
                width = height * aspectZoom;
            }

            this.FormsBorder.Width = width;
            this.FormsBorder.Height = height;
            // The 16 added to the window's minimum width is room for the window frame beyond the
            // video area.
            this.MinWidth = minHeight * aspectZoom + 16;

            var formVm = this.FormsHost.DataContext as MultiVideoViewModel;
            if (formVm == null)
            {
                return;
            }

            // The non-zoom height is 30% of the border height, but never below 100; for example, a
            // border height of 480 gives 144, and with aspect 1.333 the width is 192.
            formVm.NonZoomHeight = Math.Max((1 - zoomReserve) * this.FormsBorder.Height, 100);
            formVm.NonZoomWidth = formVm.NonZoomHeight * aspect;
        }

        private void ResizeAsCombined(VideoWindowViewModel vm)
        {
            var cams = vm.Cameras.Count;
            // Up to 2 cameras go side by side in one row; 3 or more use a 2x2 grid. Cameras beyond
            // 4 do not add cells.
            int cols = cams < 2 ? 1 : 2;
            int rows = cams < 3 ? 1 : 2;

            var winWidth = this.VideoPanel.ActualWidth;
            var winHeight = this.VideoPanel.ActualHeight;
            
            // Example: 3 cameras with a 640x480 panel give a 1280x960 grid, so the aspect is
            // 1.333.
            double aspect = (double)(vm.MaxVideoPanelWidth * cols) / (double)(vm.MaxVideoPanelHeight * rows);
            var maxWidth = Math.Min(winWidth, vm.MaxVideoPanelWidth * cols);
            var maxHeight = Math.Min(winHeight, vm.MaxVideoPanelHeight * rows);
            
            var width = maxWidth; var height = maxHeight;
            if (width < height * aspect)
            {
                height = width / aspect;
                // The combined view is never shrunk below 240 height, even if it then overflows
                // the panel width.
                if (height < 240)
                {
                    height = 240;
                    width = height * aspect;
                }
            }
            else
            {
                width = height * aspect;
            }

            this.FormsBorder.Width = width;
            this.FormsBorder.Height = height;
            // This uses 256 rather than the 240 height floor used above.
            this.MinWidth = 256 * aspect + 16;
        }

        /// <summary>Called when [size change finished].</summary>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        private void WindowSizeChangeFinished(SizeChangedEventArgs e)
        {
            this.sizeChangeInProgress = false;
            (this.DataContext as VideoWindowViewModel)?.RestoreDisplayHandles();
        }

        /// <summary>Called when [state changed].</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnStateChanged(object sender, EventArgs e)
        {
            // Only maximizing marks the control panel position as stale; restoring and minimizing
            // leave the flag unchanged.
            if (this.WindowState == WindowState.Maximized)
            {
                // Set Update Necessary
                this.adornerUpdateNecessary = true;
            }
        }

        /// <summary>Prüfen ob die Komponente von BRANELOR signiert ist.</summary>
        /// <returns>signiert ja/nein</returns>
        [SuppressMessage("Globalization", "CA1308:Normalize strings to uppercase", Justification = "For string comparison lower case is better")]
        [SuppressMessage("Microsoft.Design", "CA1031:Do not catch general exception types", Justification = "For signature processing we process general exception")]
        private bool CheckBranelorSignature()
        {
            // The check reads the executable that holds this code, the file actually running.
            string path = Assembly.GetExecutingAssembly().Location;
            try
            {
                // This throws if the file is missing or has no Authenticode signature; the catch
                // shows the message and returns false.
                X509Certificate cert = X509Certificate.CreateFromSignedFile(path);
                string publicKeyString = cert.GetPublicKeyString();

                // Windows must find the signature intact and its chain trusted; then the key must
                // end with one of two accepted public keys, and both the issuer and the subject
                // must contain the expected names. All comparisons are case-sensitive.
                return IsSignatureTrusted(path) && (publicKeyString != null) && (publicKeyString.EndsWith("2F62B39FDDE63EE18DB4B0E33E2C8FD294A9F7B8021201C079DD6472D0AE2BFCE9BFF8DCBF985D06A20DB27C14A0CEC6569AE927E16CAE619E8031DCDCC85859", StringComparison.Ordinal)
                    || publicKeyString.EndsWith("E7341FABC42E3105E95B60A0FB70E0BF1635B12C28947BFA964C8E895AE9BE55", StringComparison.Ordinal))
                    && cert.Issuer.Contains("Campbell") && cert.Subject.Contains("BRANELOR");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>WINTRUST_FILE_INFO: the file WinVerifyTrust checks.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustFileInfo
        {
            public int StructSize;
            public IntPtr FilePath;
            public IntPtr File;
            public IntPtr KnownSubject;
        }

        /// <summary>WINTRUST_DATA for one file, without UI and without revocation checks.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SIPClientData;
            public int UIChoice;
            public int RevocationChecks;
            public int UnionChoice;
            public IntPtr FileInfo;
            public int StateAction;
            public IntPtr StateData;
            public IntPtr URLReference;
            public int ProvFlags;
            public int UIContext;
            public IntPtr SignatureSettings;
        }

        [DllImport("wintrust.dll")]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid actionID, ref WinTrustData data);

        /// <summary>True if the file's Authenticode signature is intact and chains to a trusted root (WINTRUST_ACTION_GENERIC_VERIFY_V2).</summary>
        private static bool IsSignatureTrusted(string fileName)
        {
            IntPtr filePath = Marshal.StringToHGlobalUni(fileName);
            IntPtr fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                Marshal.StructureToPtr(new WinTrustFileInfo { StructSize = Marshal.SizeOf(typeof(WinTrustFileInfo)), FilePath = filePath }, fileInfo, false);
                // UI none (2), one file (1).
                WinTrustData data = new WinTrustData { StructSize = Marshal.SizeOf(typeof(WinTrustData)), UIChoice = 2, UnionChoice = 1, FileInfo = fileInfo };
                return WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11D0-8CC2-00C04FC295EE"), ref data) == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(fileInfo);
                Marshal.FreeHGlobal(filePath);
            }
        }

        #endregion

        #region IVideoWindowView implementation like ICommonView::Show() name explizit implicit member

        /// <inheritdoc />
        object IVideoWindowView.DataContext 
        { 
            get { return this.DataContext; } 
            set { this.DataContext = value; } 
        }
        #endregion

        #region IUpdateView Impl
        /// <inheritdoc />
        public void ShowUpdateAvailable()
        {
            // Thread: needs async call
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A green About button is the only update hint in the main window.
                this.AboutButton.Background = new SolidColorBrush(Color.FromArgb(255, 20, 200, 20));
                this.AboutButton.ToolTip = MultiLanguageResource.GetString("UpdateAvailable");
            }));
        }
        /// <inheritdoc />
        public bool ShowUpdateDialog(Branelor.WebUpdate.WebUpdate update, UpdateInfo result)
        {
            // Thread: needs main ui thread
            return this.Dispatcher.Invoke(() => update.ShowDialogWithCheckResult(result, true, (IUpdateCheckDialog)null));
        }

        /// <inheritdoc cref="IUpdateView"/>
        public void ForceShutdown()
        {
            // Shuts down the entire application, not just this window, on the UI thread.
            this.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }

        /// <inheritdoc/>
        System.Windows.Visibility IUpdateView.Visibility { get => this.Visibility; set => this.Visibility = value; }
        /// <inheritdoc cref="Window.Close"/>
        void IUpdateView.Close() { this.Close(); }
        #endregion

        #region IViewBase Impl

        /// <inheritdoc/>
        void ICommonView.Show() { this.Show(); }

        #endregion

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (!e.Cancel)
            {
                this.evtClosing?.Invoke(sender, e);
            }
        }
    }
}
