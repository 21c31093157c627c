using System;
using System.Drawing;
using System.Collections.Generic;
using System.Threading.Tasks;

using Branelor.VideoControl.Settings;

namespace Branelor.VideoControl.IO
{
    /// <summary>
    /// IControlManager interface definition
    /// </summary>
    public interface IControlManager
    {
        /// <summary>
        /// Event indicating some error.
        /// </summary>
        event EventHandler<ControlErrorEventArgs> EvtError;

        /// <summary>
        /// Event indicating a valid frame is available for further preparations.
        /// </summary>
        event EventHandler<ControlFrameEventArgs> EvtFrame;

        /// <summary>
        /// Event indicating that some connection state has changed.
        /// </summary>
        event EventHandler<ControlCameraConnectionStateEventArgs> EvtCameraConnectionStateChanged;

        /// <summary>
        /// Initializes the lower layer.
        /// For Ueye cameras the initialize is slightly different to e.g. Logitech interfaces, for the logitech interface
        /// this function can be adapted.
        /// </summary>
        /// <returns>Success.</returns>
        bool Initialize();

        #region Methods.

        /// <summary>
        /// Adds a camera to the camera manager.
        /// </summary>
        /// <param name="cameraInfo">Camera information.</param>
        /// <param name="hardwareColorCorrection">Activate the hardware color correction.</param>
        /// <returns>Asynchronous operation.</returns>
        Task AddCameraAsync(CameraInfo cameraInfo, bool hardwareColorCorrection);

        /// <summary>
        /// Removes a camera from the camera manager.
        /// </summary>
        /// <param name="cameraInfo">Camera information.</param>
        void RemoveCamera(CameraInfo cameraInfo);

        /// <summary>
        /// Updates the settings of the video codec and
        /// all registered cameras.
        /// </summary>
        /// <param name="settings">New settings.</param>
        /// <returns>Asynchronous operation.</returns>
        Task UpdateVideoAndCameraSettingsAsync(VideoControlSettings settings);

        /// <summary>
        /// Gets the settings used by the several camera controls.
        /// </summary>
        /// <returns>Camera settings.</returns>
        Dictionary<CameraInfo, CameraSettings> GetCameraSettings();

        /// <summary>
        /// Sets the automatical gain level calculation.
        /// </summary>
        /// <param name="camera">Camera object.</param>
        /// <param name="auto">Enabled flag.</param>
        /// <returns>Asynchronous operation.</returns>
        Task<bool> SetMasterGainAutoAsync(CameraInfo camera, bool auto);

        /// <summary>
        /// Sets the automatical exposure time calculation.
        /// </summary>
        /// <param name="camera">Camera object.</param>
        /// <param name="auto">Enabled flag.</param>
        /// <returns>Asynchronous operation.</returns>
        Task<bool> SetExposureTimeAutoAsync(CameraInfo camera, bool auto);

        /// <summary>
        /// Gets the current gain level.
        /// </summary>
        /// <param name="camera">Camera object.</param>
        /// <returns>Current gain level.</returns>
        int GetMasterGain(CameraInfo camera);

        /// <summary>
        /// Sets the gain level.
        /// </summary>
        /// <param name="camera">Camera object.</param>
        /// <param name="gain">Gain level.</param>
        /// <returns>Asynchronous operation.</returns>
        Task<bool> SetMasterGainAsync(CameraInfo camera, int gain);

        /// <summary>
        /// Gets the current exposure time.
        /// </summary>
        /// <param name="camera">Camera object.</param>
        /// <returns>Current exposure time in ms.</returns>
        double GetExposureTime(CameraInfo camera);

        /// <summary>
        /// Sets the exposure time manually.
        /// </summary>
        /// <param name="camera">Camera object.</param>
        /// <param name="exposure">Exposure time in ms.</param>
        /// <returns>Asynchronous operation.</returns>
        Task<bool> SetExposureTimeAsync(CameraInfo camera, double exposure);

        /// <summary>
        /// Gets the minimal exposure time in ms.
        /// </summary>
        /// <param name="camera">Camera object.</param>
        /// <returns>The minimal exposure time in ms.</returns>
        double GetMinExposureTime(CameraInfo camera);

        /// <summary>
        /// Gets the maximum exposure time in ms for the given image resolution.
        /// </summary>
        /// <param name="camera">Camera object.</param>
        /// <param name="resolution">The image resolution.</param>
        /// <returns>The maximum exposure time in ms.</returns>
        double GetMaxExposureTime(CameraInfo camera, Size resolution);

        /// <summary>
        /// Sets the frame rate for the video output.
        /// Therefore the amount of frames per hour is calculated
        /// and the desired frame rate will be adjusted (or more than that)
        /// by creating extra frames, if there are not enough.
        /// The "not-recorded" cameras also get their frame rate according
        /// to the definition.
        /// </summary>
        /// <param name="frameRate">Desired frame rate in fps.</param>
        /// <returns>Asynchronous operation.</returns>
        Task<bool> SetFrameRateAsync(int frameRate);
        
        /// <summary>
        /// Remove all cameras from control manager without any changes on parameters, so all
        /// other functions remain clean
        /// </summary>
        void RemoveAll();

        /// <summary>
        /// Checks if the start of a video recording is possible.
        /// </summary>
        /// <returns>Flag.</returns>
        bool IsStartPossible();

        /// <summary>
        /// Adjust frame rate for given camera by camera itself and set the adjusted rate to settings
        /// </summary>
        /// <returns></returns>
        Task AdjustFrameRatesAsync();

        /// <summary>
        /// Gets readable information about all cameras.
        /// This text contains manufacturer, camera model, etc. and
        /// could be displayed to the user.
        /// </summary>
        /// <param name="cameraLabels">Optional camera labels (as given in UI section).</param>
        /// <returns>Formatted info text.</returns>
        string GetCameraAboutTexts(Dictionary<CameraInfo, string> cameraLabels);

        /// <summary>
        /// Resets the camera parameters to default for the given camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>Asynchronous call.</returns>
        Task ResetParametersAsync(CameraInfo camera);

        /// <summary>
        /// Saves the current camera parameters (only the given camera).
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>Asynchronous call.</returns>
        Task SaveParameterToCameraAsync(CameraInfo camera);

        /// <summary>
        /// Starts the preview mode.
        /// </summary>
        /// <returns>Asynchronous call.</returns>
        Task StartPreviewAsync();

        /// <summary>
        /// Starts the preview mode for the given camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>Asynchronous call.</returns>
        Task StartPreviewAsync(CameraInfo camera);

        /// <summary>
        /// Loads the given parameter file and transfers its content to the given camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="fileName">Parameter file name.</param>
        /// <returns>Asynchronous call.</returns>
        Task ApplyDefaultParameterFromFileAsync(CameraInfo camera, string fileName);

        /// <summary>
        /// Sets the color conversion mode of the given camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="hardwareAccelerated">Flag.</param>
        /// <returns>Asynchronous call.</returns>
        Task SetDefaultPixelFormatAsync(CameraInfo camera, bool hardwareAccelerated);

        #endregion

        #region Methods missing in CameraMonitor

        /// <summary>
        /// Gets the camera resolution.
        /// The difference between GetCameraSettings and GetResolution
        /// is that GetResolution excludes factors by DDT playing times.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>The resolution.</returns>
        Size GetResolution(CameraInfo camera);

        /// <summary>
        /// Sets the adjusted frame rate for a given camera
        /// </summary>
        /// <param name="camera"></param>
        Task AdjustFrameRateAsync(CameraInfo camera);
        #endregion

        #region Methods called in other modules

        /// <summary>
        /// Returns the current frame rate of the given camera in fps.
        /// </summary>
        double GetFrameRate(CameraInfo camera);

        /// <summary>
        /// Stops the continous acquisition (=video stream) of all cameras.
        /// </summary>
        Task StopAcquisitionAsync();

        /// <summary>
        /// Stops the continous acquisition (=video stream) of the given camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>Asynchronous call.</returns>
        Task StopAcquisitionAsync(CameraInfo camera);

        /// <summary>
        /// Stops the video recording of the given camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        void StopVideoRecording(CameraInfo camera);

        /// <summary>
        /// Sets file name of recorded file of a given camera
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="fileName"></param>
        void SetFileName(CameraInfo camera, string fileName);

        /// <summary>
        /// Returns the file names of all cameras.
        /// </summary>
        /// <returns>Dictionary with CameraInfo and filename.</returns>
        Dictionary<CameraInfo, string> GetFilenames();

        /// <summary>
        /// De-initializes the camera connection (free used resources).
        /// </summary>
        void Finish();

        /// <summary>
        /// Sets the window handle of the given camera.
        /// </summary>
        /// <param name="camera">A camera.</param>
        /// <param name="handle">The window handle.</param>
        void SetDisplayHandle(CameraInfo camera, IntPtr handle);

        /// <summary>
        /// Removes the display handles from each camera.
        /// </summary>
        void RemoveDisplayHandle();

        /// <summary>
        /// Starts the preview mode for all cameras.
        /// </summary>
        /// <param name="fps">Preview frame rate for all cameras.</param>
        /// <returns>Asynchronous call.</returns>
        Task StartPreviewAsync(int fps);

        /// <summary>
        /// Stops the preview for all cameras.
        /// </summary>
        /// <returns>Asynchronous call.</returns>
        Task StopPreviewAsync();

        /// <summary>
        /// Starts the video recording for all cameras.
        /// </summary>
        /// <param name="synchronize">Synchronized recording?</param>
        /// <param name="cameraFrameRate">Frame rate of camera.</param>
        /// <param name="videoFrameRate">Frame rate of video file.</param>
        /// <returns>Asynchronous call.</returns>
        Task<bool> StartRecordingAsync(bool synchronize, int cameraFrameRate, int videoFrameRate);

        /// <summary>
        /// Stops the video recording for all cameras. In case of these cameras are started in 
        /// periochal recording mode, the camera are stopped anyway.
        /// </summary>
        /// <param name="synchronize">Synchronized recording?</param>
        /// <returns>Asynchronous call.</returns>
        Task StopRecordingAsync(bool synchronize);

        #endregion

    }
}
