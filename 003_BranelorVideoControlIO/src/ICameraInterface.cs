using System;
using System.Collections.Generic;

using System.Drawing;
using System.Threading.Tasks;

using Branelor.VideoControl.Settings;

namespace Branelor.VideoControl.IO
{
    /// <summary>
    /// Camera interface with camera recording methods.
    /// </summary>
    public interface ICameraInterface
    {
        #region Properties.

        /// <summary>
        /// Specifies the camera type to properly initialize the camera.
        /// </summary>
        CameraInfo.enCameraModel CameraModel { get; set; }
        #endregion

        #region Events

        /// <summary>
        /// Event indicating some error.
        /// </summary>
        event EventHandler<IDSCamera3140Interface.CameraErrorEventArgs> EvtError;

        /// <summary>
        /// Event indicating a valid frame is available for further preparations.
        /// </summary>
        event EventHandler<IDSCamera3140Interface.CameraFrameEventArgs> EvtFrame;

        /// <summary>
        /// Event indicating that some connection state has changed.
        /// </summary>
        event EventHandler<IDSCamera3140Interface.CameraConnectionEventArgs> EvtCameraConnectionStateChanged;
        #endregion

        #region Methods.

        /// <summary>
        /// Initializes the connection.
        /// </summary>
        /// <param name="cameraID">The camera ID.</param>
        /// <param name="hardwareColorCorrection">Activate the hardware color correction (using a bayer format).</param>
        /// <returns>Success of the operation.</returns>
        Task<bool> InitializeAsync(int cameraID, bool hardwareColorCorrection);

        /// <summary>
        /// Gets very detailed information from the camera.
        /// This content is formatted in a proper way and could be
        /// shown to the user by the main program.
        /// </summary>
        /// <returns></returns>
        string GetCameraInfo();

        /// <summary>
        /// Gets all available (supported) image formats as a list of <see cref="Size"/>
        /// informations.
        /// From this list in combination with the connected camera model
        /// the IDS Peak framework sets camera internal Region of interest parameters.
        /// </summary>
        /// <returns></returns>
        List<Size> GetAvailableImageFormats();

        /// <summary>
        /// Gets the currently set image format.
        /// This method searches in all available image formats to find the coresponding
        /// <see cref="Size"/>.
        /// </summary>
        /// <returns></returns>
        Size GetCurrentImageFormat();

        /// <summary>
        /// Sets the camera image format to the specified resolution.
        /// </summary>
        /// <param name="size">Resolution.</param>
        /// <returns>Success of the operation.</returns>
        Task<bool> SetImageFormatAsync(Size size);

        /// <summary>
        /// Gets the actual frame rate in fps.
        /// </summary>
        /// <returns>Frame rate in fps.</returns>
        /// <remarks>While a video file recording it's not
        /// possible to get any other frame rate than the
        /// frame rate to save the video.</remarks>
        double GetFramerate();

        /// <summary>
        /// Gets the maximum frame rate of the current camera settings (e.g. exposure time).
        /// </summary>
        /// <returns>Maximum frame rate in fps.</returns>
        double GetMaxFramerate();

        /// <summary>
        /// Gets the minimum frame rate of the current camera settings (e.g. exposure time).
        /// </summary>
        /// <returns>Minimum frame rate in fps.</returns>
        double GetMinFramerate();

        /// <summary>
        /// Sets the frame rate for the aquisition.
        /// </summary>
        /// <param name="fps">The frame rate.</param>
        /// <returns>A success flag.</returns>
        Task<bool> SetFramerateAsync(double fps);

        /// <summary>
        /// Gets the actual exposure time in milliseconds.
        /// </summary>
        /// <returns>Exposure time in ms.</returns>
        double GetExposureTime();

        /// <summary>
        /// Gets the maximum exposure time for the actual image format and frame rate.
        /// The camera monitor / thera software has a default maximum frame rate for
        /// free run recording with 10 fps. That's why the exposure time could be up to
        /// 100ms at a reasonable image format resolution.
        /// </summary>
        /// <param name="resolution">The current image format resolution.</param>
        /// <returns>The exposure time in milliseconds.</returns>
        double GetMaxExposureTime(Size resolution);

        /// <summary>
        /// Gets the minimum exposure time in ms.
        /// This method is necessary to calculate the maximum possible frame rate
        /// to indicate this in the user interface when the user selects the frame rate.
        /// </summary>
        /// <returns>The minimum exposure time in ms.</returns>
        double GetMinExposureTime();

        /// <summary>
        /// Sets the exposure time in ms for computing the frame rate.
        /// After the camera gets the current image and has to process this image
        /// at first the exposure time has to be finished.
        /// That's why the computing of a new frame is limited by the exposure time quite
        /// a bit.
        /// </summary>
        /// <param name="exposure">Exposure time in ms.</param>
        /// <returns></returns>
        Task<bool> SetExposureTimeAsync(double exposure);

        /// <summary>
        /// Sets the exposure time automatically calculated by the camera.
        /// </summary>
        /// <param name="enabled">Status of enable.</param>
        /// <returns>Exposure time in ms.</returns>
        Task<bool> SetExposureTimeAutoAsync(bool enabled);

        /// <summary>
        /// Gets auto exposure settings.
        /// </summary>
        /// <returns>Flag indicating enable.</returns>
        bool GetExposureTimeAuto();

        /// <summary>
        /// Sets the master gain (also called "Gain Boost") to increase
        /// the brighness of the image.
        /// As this larger gain values effects the frame rate (the camera needs
        /// extra time to do the magic job) especially for the magic 100 fps
        /// it would be helpfull to go for a lower value first.
        /// Even the high exposure time could overcome the lack of light caused
        /// by low gain value.
        /// </summary>
        /// <param name="masterGain">Master gain.</param>
        /// <returns>Success of the operation.</returns>
        Task<bool> SetMasterGainAsync(int masterGain);

        /// <summary>
        /// Gets the actual master level (gain).
        /// </summary>
        /// <returns>Actual master gain.</returns>
        int GetMasterGain();

        /// <summary>
        /// Activates the automatic master gain control by the IDS camera.
        /// </summary>
        /// <param name="enabled">Control flag.</param>
        /// <returns>Success of the operation.</returns>
        Task<bool> SetMasterGainAutoAsync(bool enabled);

        /// <summary>
        /// Gets the automatic master gain flag (= if this function is enabled)
        /// </summary>
        /// <returns>Flag.</returns>
        bool GetMasterGainAuto();

        /// <summary>
        /// Starts the preview mode.
        /// </summary>
        /// <returns>Success.</returns>
        Task<bool> StartPreviewAsync();

        /// <summary>
        /// Stops the continouos aquisition (= video stream).
        /// </summary>
        /// <returns>Success.</returns>
        Task<bool> StopAcquisitionAsync();

        /// <summary>
        /// Switches from preview to a free run recording. Therefore the exposure
        /// time needs recalculation for a larger frame rate (not needed for triggered recording).
        /// </summary>
        /// <param name="cameraFps">Frame rate for the (IDS) camera.</param>
        /// <param name="videoFps">Frame rate for the video file (only "magic" makes a difference).</param>
        /// <returns>Success.</returns>
        Task<bool> SwitchPreviewToFreeRunRecordingAsync(double cameraFps, double videoFps);

        /// <summary>
        /// Switches from preview to a triggered recording mode.
        /// </summary>
        /// <param name="cameraFps">Frame rate for the (IDS) camera.</param>
        /// <param name="videoFps">Frame rate for the video file (only "magic" makes a difference).</param>
        /// <returns>ResultTuple.</returns>
        Task<bool> SwitchPreviewToTriggeredRecordingAsync(double cameraFps, double videoFps);


        /// <summary>
        /// Sets the OutputSignal of the Ueye camera to high to start one single recording
        /// </summary>
        /// <returns></returns>
        Task SetTriggeredRecordingStartAsync();

        /// <summary>
        /// used for setting triggers according to free running mode.
        /// </summary>
        /// <returns></returns>
        Task<bool> SetFreeRunRecordingStartAsync();

        /// <summary>
        /// Stops the preview mode.
        /// </summary>
        /// <returns>Success.</returns>
        Task<bool> StopPreviewAsync();

        /// <summary>
        /// Stops the recording (free run mode).
        /// </summary>
        /// <returns>Success.</returns>
        Task<bool> StopRecordingAsync();

        /// <summary>
        /// Sets the OutputSignal of the Ueye camera to low to stop the current recording.
        /// The image aquisition itself will still going on.
        /// </summary>
        /// <returns></returns>
        Task StopTriggeredRecordingAsync();

        /// <summary>
        /// Gets the pixel format pf the camera images. At the moment it's Mono8 or
        /// BayerGR8.
        /// </summary>
        /// <returns>Color format.</returns>
        IDSCamera3140Interface.ColorPixelMode GetPixelFormat();

        /// <summary>
        /// Sets the software (!) trigger of the camera to generate a new frame.
        /// </summary>
        void Trigger();

        /// <summary>
        /// De-initializes the camera connection (frees used resources).
        /// </summary>
        void Finish();

        /// <summary>
        /// Sets the window handle to display the images.
        /// </summary>
        /// <param name="handle">The window handle.</param>
        void SetDisplayHandle(IntPtr handle);

        /// <summary>
        /// Renders the camera image in the asigned window.
        /// This processing step is done realtime but be carefull
        /// the performance is large depending of the used color
        /// conversion (e.g. hardware vs. software) and the
        /// used image format.
        /// </summary>
        /// <param name="memoryID">The buffer id of the image to render.</param>
        void Render(int memoryID);

        /// <summary>
        /// Returns if the camera is good connected. It checks the actual camera
        /// connection state.
        /// </summary>
        /// <returns>Connection state.</returns>
        bool IsCameraConnected();

        /// <summary>
        /// Returns the serial number of the connected camera.
        /// </summary>
        /// <returns>Serial number or empty string.</returns>
        string GetCameraSerialNumber();

        /// <summary>
        /// Enables/Disables the trigger mode.
        /// </summary>
        /// <param name="enable">Trigger flag.</param>
        void EnableTrigger(bool enable);

        /// <summary>
        /// Loads the given file and writes it's content to the camera.
        /// </summary>
        /// <param name="parameterFileName">Parameter file name.</param>
        /// <returns>Asynchronous call.</returns>
        Task LoadParameterFileAsync(string parameterFileName);

        /// <summary>
        /// Saves the current camera parameter to the camera.
        /// It will be loaded on next restart.
        /// </summary>
        /// <returns>Asynchronous call.</returns>
        Task SaveCurrentParameterToCameraAsync();

        /// <summary>
        /// Resets the camera paramter to factory/driver default.
        /// </summary>
        /// <returns>Asynchronous call.</returns>
        Task ResetDefaultParameterAsync();

        /// <summary>
        /// Sets the pixel color format of the acquired images.
        /// </summary>
        /// <returns>Asynchronous call.</returns>
        Task SetDefaultPixelFormatAsync(bool colorCorrection);          
        #endregion
    }
}
