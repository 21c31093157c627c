/*
 * Keeps one Control per camera, keyed by CameraInfo, and passes calls on to them. Per-camera calls
 * look up one Control and, for an unknown camera, return false, -1, a (-1, -1) size or a completed
 * task instead of an exception. Whole-set calls run on every Control at once through Task.WhenAll.
 * Each Control's error, frame and connection events are subscribed when it is added, unsubscribed
 * before it is finished, and re-raised with the manager as sender. Recording starts in three
 * passes over all cameras (prepare files, switch to recording, start signal) and stops in two.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

using Branelor.VideoControl.Settings;

namespace Branelor.VideoControl.IO
{
    /// <summary>
    /// Runs one Control per camera of a video window and relays their events. The settings last
    /// given to UpdateVideoAndCameraSettingsAsync, and the display handles, are kept for cameras
    /// added later.
    /// </summary>
    public class ControlManager : IControlManager
    {
        public event EventHandler<ControlErrorEventArgs> EvtError;
        public event EventHandler<ControlFrameEventArgs> EvtFrame;
        public event EventHandler<ControlCameraConnectionStateEventArgs> EvtCameraConnectionStateChanged;

        /// <summary>
        /// One factory instance is handed to every Control created here.
        /// </summary>
        private readonly CameraInterfaceFactory cameraFactory = new CameraInterfaceFactory();
        private readonly Dictionary<CameraInfo, Control> controls = new Dictionary<CameraInfo, Control>();
        /// <summary>
        /// Survives RemoveCamera and Finish, so a camera added again gets its window back; only
        /// RemoveDisplayHandle empties it.
        /// </summary>
        private readonly Dictionary<CameraInfo, IntPtr> displayHandles = new Dictionary<CameraInfo, IntPtr>();
        /// <summary>
        /// Null until the first UpdateVideoAndCameraSettingsAsync; while it is null, AddCameraAsync
        /// skips both apply steps.
        /// </summary>
        private VideoControlSettings settings;

        /// <summary>
        /// Succeeds when the uEye driver answers.
        /// </summary>
        public bool Initialize()
        {
            // The device count is only a probe and is discarded. Only DllNotFoundException is
            // caught, so any other exception from the probe reaches the caller.
            try
            {
                IDSCamera3140Interface.GetNumberOfDevices();
                return true;
            }
            catch (DllNotFoundException ex)
            {
                EvtError?.Invoke(this, new ControlErrorEventArgs("Camera initialization failed, please make sure that the IDS uEye camera driver is installed!\n\nError message: " + ex.Message));
                return false;
            }
        }

        public async Task AddCameraAsync(CameraInfo cameraInfo, bool hardwareColorCorrection)
        {
            Control control = new Control(cameraInfo, cameraFactory);
            control.EvtError += OnControlError;
            control.EvtFrame += OnControlFrame;
            control.EvtCameraConnectionStateChanged += OnControlCameraConnectionStateChanged;
            // Indexer assignment, so adding the same camera twice replaces the entry instead of
            // throwing; lookups, RemoveCamera and RemoveAll then reach only the newest Control.
            controls[cameraInfo] = control;
            // A handle set before the camera was added is applied at once.
            if (displayHandles.TryGetValue(cameraInfo, out IntPtr handle))
            {
                control.SetDisplayHandle(handle);
            }

            // Resolution and frame rate are stored before Initialize, which applies them; the
            // camera's own values need the opened camera.
            if (settings != null)
            {
                await ApplyVideoSettingsAsync(control);
            }
            await control.Initialize(cameraInfo, hardwareColorCorrection);
            if (settings != null)
            {
                await ApplyCameraSettingsAsync(control);
            }
        }

        /// <summary>
        /// An unknown camera is ignored. Handlers are removed before Control.Finish runs, so
        /// nothing the camera raises while finishing reaches the manager's listeners.
        /// </summary>
        public void RemoveCamera(CameraInfo cameraInfo)
        {
            if (controls.TryGetValue(cameraInfo, out Control control))
            {
                FinishControl(control);
                controls.Remove(cameraInfo);
            }
        }

        public async Task UpdateVideoAndCameraSettingsAsync(VideoControlSettings settings)
        {
            // Stored before the loop, so a camera added while the loop awaits also picks up these
            // settings. The loop walks a copy because its awaits let AddCameraAsync or
            // RemoveCamera change the dictionary, which would break enumeration of the live
            // collection. Cameras are configured one after another, not in parallel.
            this.settings = settings;
            foreach (Control control in controls.Values.ToList())
            {
                await ApplyVideoSettingsAsync(control);
                await ApplyCameraSettingsAsync(control);
            }
        }

        private async Task ApplyVideoSettingsAsync(Control control)
        {
            VideoSettings videoSettings = settings.VideoSettings;
            // A rejected format is reported, and the remaining video settings are still applied.
            if (!control.SetFileFormat(videoSettings.VideoFormat))
            {
                EvtError?.Invoke(this, new ControlErrorEventArgs("File format not supported: " + videoSettings.VideoFormat.AsString));
            }
            control.IncludeDurationOnFrame(videoSettings.IncludeDuration);
            control.IncludeNumberOnFrame(videoSettings.IncludeFrameNumber);
            control.IncludeTimestampOnFrame(videoSettings.IncludeTimestamp);
            await control.SetResolutionAsync(videoSettings.Resolution);
            await control.SetFrameRateAsync(videoSettings.FrameRate);
        }

        /// <summary>
        /// Set after the frame rate, which can change the exposure.
        /// </summary>
        private async Task ApplyCameraSettingsAsync(Control control)
        {
            // The lookup is by serial number, not by CameraInfo. A camera with no entry keeps its
            // current exposure and gain.
            if (settings.CameraManagerSettings.CameraSettingsCollection.TryGetValue(control.CameraInfo.SerialNumber, out CameraSettings cameraSettings))
            {
                await control.SetExposureTimeAsync(cameraSettings.ExposureTime);
                await control.SetExposureTimeAuto(cameraSettings.AutoExposure);
                await control.SetMasterGainAsync(cameraSettings.MasterGain);
                await control.SetMasterGainAutoAsync(cameraSettings.AutoMasterGain);
            }
        }

        public Dictionary<CameraInfo, CameraSettings> GetCameraSettings()
        {
            // Reads each camera's current values at call time into new CameraSettings objects.
            // Editing the result changes no camera until it is applied.
            return controls.ToDictionary(kvp => kvp.Key, kvp => new CameraSettings
            {
                ExposureTime = kvp.Value.GetExposureTime(),
                MasterGain = kvp.Value.GetMasterGain(),
                AutoExposure = kvp.Value.GetExposureTimeAuto(),
                AutoMasterGain = kvp.Value.GetMasterGainAuto()
            });
        }

        private Control GetControl(CameraInfo camera)
        {
            return controls.TryGetValue(camera, out Control control) ? control : null;
        }

        /// <summary>
        /// Starts the action on every control before awaiting any of them. The ToList copy fixes
        /// the set of controls at call time. The returned task waits for all actions and faults if
        /// any of them threw.
        /// </summary>
        private Task ForAll(Func<Control, Task> action)
        {
            return Task.WhenAll(controls.Values.ToList().Select(action));
        }

        /// <summary>
        /// An unknown camera gives false here and -1 from the getters below, without calling
        /// anything.
        /// </summary>
        public Task<bool> SetMasterGainAutoAsync(CameraInfo camera, bool auto) => GetControl(camera)?.SetMasterGainAutoAsync(auto) ?? Task.FromResult(false);

        public Task<bool> SetExposureTimeAutoAsync(CameraInfo camera, bool auto) => GetControl(camera)?.SetExposureTimeAuto(auto) ?? Task.FromResult(false);

        public int GetMasterGain(CameraInfo camera) => GetControl(camera)?.GetMasterGain() ?? -1;

        /// <summary>Switches the camera's auto gain off, then sets the gain by hand.</summary>
        public async Task<bool> SetMasterGainAsync(CameraInfo camera, int gain)
        {
            Control control = GetControl(camera);
            // The && short-circuits. With an unknown camera nothing is called. If switching auto
            // gain off returns false, the result is false and the gain is never set.
            return control != null && await control.SetMasterGainAutoAsync(false) && await control.SetMasterGainAsync(gain);
        }

        public double GetExposureTime(CameraInfo camera) => GetControl(camera)?.GetExposureTime() ?? -1;

        /// <summary>Switches the camera's auto exposure off, then sets the exposure time by hand.</summary>
        public async Task<bool> SetExposureTimeAsync(CameraInfo camera, double exposure)
        {
            Control control = GetControl(camera);
            // Same chain as for gain: the exposure time is set only after switching auto exposure
            // off has succeeded.
            return control != null && await control.SetExposureTimeAuto(false) && await control.SetExposureTimeAsync(exposure);
        }

        public double GetMinExposureTime(CameraInfo camera) => GetControl(camera)?.GetMinExposureTime() ?? -1;

        public double GetMaxExposureTime(CameraInfo camera, Size resolution) => GetControl(camera)?.GetMaxExposureTime(resolution) ?? -1;

        public async Task<bool> SetFrameRateAsync(int frameRate)
        {
            // Unlike ForAll, this collects each camera's result. It returns true only if every
            // camera accepted the rate. It is also true with no cameras, because All over an empty
            // array is true.
            bool[] results = await Task.WhenAll(controls.Values.ToList().Select(c => c.SetFrameRateAsync(frameRate)));
            return results.All(r => r);
        }

        public void RemoveAll()
        {
            foreach (Control control in controls.Values)
            {
                FinishControl(control);
            }
            // Cleared after the loop, because removing entries inside the foreach would invalidate
            // the enumerator.
            controls.Clear();
        }

        private void FinishControl(Control control)
        {
            control.EvtError -= OnControlError;
            control.EvtFrame -= OnControlFrame;
            control.EvtCameraConnectionStateChanged -= OnControlCameraConnectionStateChanged;
            control.Finish();
        }

        /// <summary>
        /// Possible when there are cameras and every one of them is connected.
        /// </summary>
        public bool IsStartPossible() => controls.Count > 0 && controls.Values.All(c => c.IsStartPossible());

        public Task AdjustFrameRatesAsync() => ForAll(c => c.AdjustFrameRateAsync());

        /// <summary>
        /// One block per camera: its label (else its serial number) and its about text.
        /// </summary>
        public string GetCameraAboutTexts(Dictionary<CameraInfo, string> cameraLabels)
        {
            // Blocks follow the dictionary's enumeration order and are separated by a blank line.
            // A null label map, or a camera missing from it, falls back to the serial number. For
            // example, cameras labelled cam1 and cam2 give "cam1\n<about>\n\ncam2\n<about>".
            return string.Join("\n\n", controls.Select(kvp =>
                (cameraLabels != null && cameraLabels.TryGetValue(kvp.Key, out string label) ? label : kvp.Key.SerialNumber)
                + "\n" + kvp.Value.GetCameraAboutText()));
        }

        public Task ResetParametersAsync(CameraInfo camera) => GetControl(camera)?.ResetCameraParameterAsync() ?? Task.CompletedTask;

        public Task SaveParameterToCameraAsync(CameraInfo camera) => GetControl(camera)?.SaveParameterToCameraAsync() ?? Task.CompletedTask;

        public Task StartPreviewAsync() => ForAll(c => c.StartPreviewAsync());

        public Task StartPreviewAsync(CameraInfo camera) => GetControl(camera)?.StartPreviewAsync() ?? Task.CompletedTask;

        public Task ApplyDefaultParameterFromFileAsync(CameraInfo camera, string fileName) => GetControl(camera)?.ApplyDefaultParameterFromFileAsync(fileName) ?? Task.CompletedTask;

        public Task SetDefaultPixelFormatAsync(CameraInfo camera, bool hardwareAccelerated) => GetControl(camera)?.SetDefaultPixelFormatAsync(hardwareAccelerated) ?? Task.CompletedTask;

        public Size GetResolution(CameraInfo camera) => GetControl(camera)?.GetResolution() ?? new Size(-1, -1);

        public Task AdjustFrameRateAsync(CameraInfo camera) => GetControl(camera)?.AdjustFrameRateAsync() ?? Task.CompletedTask;

        public double GetFrameRate(CameraInfo camera) => GetControl(camera)?.GetFrameRate() ?? -1;

        public Task StopAcquisitionAsync() => ForAll(c => c.StopAcquisitionAsync());

        public Task StopAcquisitionAsync(CameraInfo camera) => GetControl(camera)?.StopAcquisitionAsync() ?? Task.CompletedTask;

        public void StopVideoRecording(CameraInfo camera) => GetControl(camera)?.StopVideoFileRecording();

        public void SetFileName(CameraInfo camera, string fileName) => GetControl(camera)?.SetFileName(fileName);

        public Dictionary<CameraInfo, string> GetFilenames() => controls.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.GetFileName());

        /// <summary>
        /// Only the controls are dropped; stored settings and display handles stay for cameras
        /// added afterwards.
        /// </summary>
        public void Finish() => RemoveAll();

        public void SetDisplayHandle(CameraInfo camera, IntPtr handle)
        {
            // Stored even when the camera has no Control yet; AddCameraAsync applies it later.
            displayHandles[camera] = handle;
            GetControl(camera)?.SetDisplayHandle(handle);
        }

        public void RemoveDisplayHandle()
        {
            // Clearing the stored handles first means cameras added later get none; current
            // controls are given IntPtr.Zero.
            displayHandles.Clear();
            foreach (Control control in controls.Values)
            {
                control.SetDisplayHandle(IntPtr.Zero);
            }
        }

        public Task StartPreviewAsync(int fps) => ForAll(c => c.StartPreviewAsync(fps));

        public Task StopPreviewAsync() => ForAll(c => c.StopPreviewAsync());

        /// <summary>
        /// Opens every camera's video file, switches every camera to recording and then gives the
        /// start signal to all, so they start together. If a file cannot be opened, the files
        /// already opened are closed and nothing is switched.
        /// </summary>
        public async Task<bool> StartRecordingAsync(bool synchronize, int cameraFrameRate, int videoFrameRate)
        {
            // All stops at the first camera whose PrepareRecording fails, so later cameras are not
            // prepared, but the rollback calls StopVideoFileRecording on every control. For
            // example, with three cameras where the second fails, the third is never prepared, yet
            // all three get the stop call.
            if (!controls.Values.ToList().All(c => c.PrepareRecording(synchronize, videoFrameRate)))
            {
                foreach (Control control in controls.Values)
                {
                    control.StopVideoFileRecording();
                }
                return false;
            }
            // Each pass finishes on all cameras before the next begins, so no camera gets the
            // start signal until every camera has switched to recording.
            await ForAll(c => c.StartRecordingAsync(synchronize, cameraFrameRate, videoFrameRate));
            await ForAll(c => c.SetRecordingStartSignalAsync(synchronize));
            return true;
        }

        public async Task StopRecordingAsync(bool synchronize)
        {
            // Mirrors the start order: every camera gets the stop signal before any camera stops
            // recording.
            await ForAll(c => c.SetRecordingStopSignalAsync(synchronize));
            await ForAll(c => c.StopRecordingAsync());
        }

        /// <summary>
        /// Re-raised with the manager as sender, so the source Control is not visible. Frame and
        /// connection args carry the camera, while error args carry only a message.
        /// </summary>
        private void OnControlError(object sender, ControlErrorEventArgs e) => EvtError?.Invoke(this, e);

        private void OnControlFrame(object sender, ControlFrameEventArgs e) => EvtFrame?.Invoke(this, e);

        private void OnControlCameraConnectionStateChanged(object sender, ControlCameraConnectionStateEventArgs e) => EvtCameraConnectionStateChanged?.Invoke(this, e);
    }
}
