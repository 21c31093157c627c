using System;
using System.Drawing;
using System.Threading.Tasks;

using Branelor.Tools;
using Branelor.VideoControl.Settings;

namespace Branelor.VideoControl.IO
{
    /// <summary>
    /// Interface definition handling frame rate, recording, etc.
    /// </summary>
    public interface IControl
    {
        #region Events.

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
        #endregion

        #region Methods.

        /// <summary>
        /// Sets the window handle to display the camera image in.
        /// </summary>
        /// <param name="displayHandle">Window handle.</param>
        void SetDisplayHandle(IntPtr displayHandle);

        /// <summary>
        /// Sets the current frame rate.
        /// </summary>
        /// <param name="frameRate">The frame rate.</param>
        /// <returns>Success of the operation.</returns>
        Task<bool> SetFrameRateAsync(int frameRate);

        /// <summary>
        /// Returns the current frame rate.
        /// </summary>
        /// <returns>The frame rate in fps.</returns>
        double GetFrameRate();

        /// <summary>
        /// A second try for frame rate adapting.
        /// This could be necessary in case of a lacking camera level to
        /// reach the defined the frame rate (e.g. 100 fps). E.g. 75 fps is not
        /// enough for the "magic" item because the preview will be running at 75 fps.
        /// </summary>
        Task AdjustFrameRateAsync();

        /// <summary>
        /// Sets the exposure time of the camera.
        /// </summary>
        /// <param name="exposureTime">The exposure time.</param>
        /// <returns>Success of the operation.</returns>
        Task<bool> SetExposureTimeAsync(double exposureTime);

        /// <summary>
        /// Gets the minimum exposure time of the camera.
        /// </summary>
        /// <returns>The values in milliseconds.</returns>
        double GetMinExposureTime();

        /// <summary>
        /// Gets the maximum exposure time of the camera.
        /// </summary>
        /// <param name="resolution">Actual camera resolution.</param>
        /// <returns>The values in milliseconds.</returns>
        double GetMaxExposureTime(System.Drawing.Size resolution);

        /// <summary>
        /// Gets the actual exposure time of the camera.
        /// </summary>
        /// <returns>The values in milliseconds.</returns>
        double GetExposureTime();

        /// <summary>
        /// Enables the exposure time calculation by camera.
        /// </summary>
        /// <param name="enabled">Enable flag.</param>
        /// <returns>Success.</returns>
        Task<bool> SetExposureTimeAuto(bool enabled);

        /// <summary>
        /// Gets the exposure time calculation flag.
        /// </summary>
        /// <returns>Enable flag.</returns>
        bool GetExposureTimeAuto();

        /// <summary>
        /// Sets the master gain.
        /// </summary>
        /// <param name="gain">Gain.</param>
        /// <returns>Success.</returns>
        Task<bool> SetMasterGainAsync(int gain);

        /// <summary>
        /// Gets the master gain.
        /// </summary>
        /// <returns>Master gain.</returns>
        int GetMasterGain();

        /// <summary>
        /// Sets the master gain calculation by camera.
        /// </summary>
        /// <param name="enabled">Enable flag.</param>
        /// <returns>Success.</returns>
        Task<bool> SetMasterGainAutoAsync(bool enabled);

        /// <summary>
        /// Gets the master calculation by camera flag.
        /// </summary>
        /// <returns>The master flag.</returns>
        bool GetMasterGainAuto();

        /// <summary>
        /// Sets the output resolution.
        /// </summary>
        /// <param name="resolution">Resolution.</param>
        /// <returns>Success.</returns>
        Task<bool> SetResolutionAsync(Size resolution);

        /// <summary>
        /// Gets the actual camera image format resolution.
        /// </summary>
        /// <returns>Resolution - the actual camera resolution.</returns>
        Size GetResolution();

        /// <summary>
        /// Sets the color filter of the camera (Bayer Pattern for UI324 and UI368).
        /// </summary>
        /// <param name="hardwareColorCorrection">Enabled color correction.</param>
        Task SetDefaultPixelFormatAsync(bool hardwareColorCorrection);

        /// <summary>
        /// Sets the output file format.
        /// </summary>
        /// <param name="format">Desired format.</param>
        /// <returns>Success.</returns>
        bool SetFileFormat(FileFormat format);

        /// <summary>
        /// Sets the file name for saving the video data.
        /// </summary>
        /// <param name="fileName">File name.</param>
        void SetFileName(string fileName);

        /// <summary>
        /// Gets the filename for saving the video data.
        /// </summary>
        /// <returns>File name.</returns>
        string GetFileName();

        /// <summary>
        /// Prints the frame duration time in milliseconds at each recorded image.
        /// </summary>
        /// <param name="include">Enabled flag.</param>
        void IncludeDurationOnFrame(bool include);

        /// <summary>
        /// Prints a frame number on each record image.
        /// </summary>
        /// <param name="include">Enabled flag.</param>
        void IncludeNumberOnFrame(bool include);

        /// <summary>
        /// Prints the date and time in fractions of seconds at each recorded image.
        /// </summary>
        /// <param name="include">Enabled flag.</param>
        void IncludeTimestampOnFrame(bool include);

        /// <summary>
        /// Stops the continous aquisition (= video stream) of the camera.
        /// </summary>
        /// <returns>Asynchronous method.</returns>
        Task StopAcquisitionAsync();

        /// <summary>
        /// Stops the video file writing.
        /// </summary>
        void StopVideoFileRecording();

        /// <summary>
        /// Starts the preview mode.
        /// </summary>
        /// <returns>Success.</returns>
        Task StartPreviewAsync();

        /// <summary>
        /// UI-Module don't use this swich-over-function to start a free running triggered video file recording.
        /// the switch-over either to a triggered or freerunning video file recording is done here.
        /// FrameRateControlMode gets the operation mode from settings and depending on this mode, trigger mode and trigger counter
        /// are calculated and send to the camera manager.
        ///  The first image is used to adjust at least the camera level to and optimized set of frame rate and exposure time.
        /// </summary>
        /// <returns></returns>
        Task StopRecordingAsync();

        /// <summary>
        /// Starts the preview mode.
        /// </summary>
        /// <param name="fps">Frame rate for the running camera.</param>
        /// <returns>Success.</returns>
        Task StartPreviewAsync(int fps);

        /// <summary>
        /// Stops the preview mode.
        /// </summary>
        Task StopPreviewAsync();

        /// <summary>
        /// Sets up the camera for starting a video recording. It does not
        /// actually start the recording but checks and sets all needed
        /// parameters of amera and video recording just to be ready
        /// for the recording.
        /// </summary>
        /// <param name="synchronize">Is the recording externally controlled?</param>
        /// <param name="videoFrameRate">Frame rate for the saved video.</param>
        /// <returns>Success.</returns>
        bool PrepareRecording(bool synchronize, int videoFrameRate);
        
        /// <summary>
        /// Starts the video recording. The trigger mode
        /// for triggered acquisition will be determined by force
        /// and depending on enabled/disabled 'not-defined-state'.
        /// Theories are cooking to make recordings possible even
        /// with different frame rates (camera and video). This
        /// would give the chance to meet specific user demands.
        /// </summary>
        /// <param name="synchronize">Synchronized recording?</param>
        /// <param name="cameraFrameRate">Camera frame rate.</param>
        /// <param name="videoFrameRate">Video frame rate.</param>
        /// <returns>Asynchronous method.</returns>
        Task StartRecordingAsync(bool synchronize, int cameraFrameRate, int videoFrameRate);

        /// <summary>
        /// Starts this keep-camera-alive thread to allow triggered recordings whithout
        /// setting the trigger mode of the camera by set output high of the camera port 2
        /// </summary>
        /// <param name="synchronize"></param>
        /// <returns></returns>
        Task SetRecordingStartSignalAsync(bool synchronize);

        /// <summary>
        /// If externally triggered recording is requested the recording thread is finished by setting the port2 to low
        /// </summary>
        /// <param name="synchronize"></param>
        /// <returns></returns>
        Task SetRecordingStopSignalAsync(bool synchronize);
        
        /// <summary>
        /// De-initialize and free allocated camera resources.
        /// </summary>
        void Finish();

        /// <summary>
        /// Determines if a successful start of a video recording is possible.
        /// </summary>
        /// <returns>Flag.</returns>
        bool IsStartPossible();

        /// <summary>
        /// Gets the basic description of the current connected camera.
        /// Used for display in Help/info dialog.
        /// </summary>
        /// <returns>Settings of actual camera.</returns>
        string GetCameraAboutText();

        /// <summary>
        /// Loads the given file and transfer the parameter to the camera.
        /// </summary>
        /// <param name="parameterFileName">File name.</param>
        /// <returns>Asynchronous call.</returns>
        Task ApplyDefaultParameterFromFileAsync(string parameterFileName);

        /// <summary>
        /// Saves the actual camera parameter to the camera.
        /// It will be loaded at each restart.
        /// </summary>
        /// <returns>Asynchronous call.</returns>
        Task SaveParameterToCameraAsync();

        /// <summary>
        /// Resets all actual camera parameters to the default settings (factory defaults).
        /// </summary>
        /// <returns>Asynchronous call.</returns>
        Task ResetCameraParameterAsync();

        #endregion
    }
}
