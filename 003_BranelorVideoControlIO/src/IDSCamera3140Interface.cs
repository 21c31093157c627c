/*
 * Wraps one uEye camera behind ICameraInterface. It opens the camera by device ID, sets image
 * format, frame rate, exposure, gain, pixel format and the flash output, and hands each captured
 * frame out through EvtFrame as a copied Bitmap. Setters and state changes are queued to
 * cameraThread and awaited, while most getters call the camera directly on the caller's thread.
 * Frames arrive through the camera's frame event and are pulled from a 20-buffer image queue; each
 * one is checked for repeats and lost frames, copied, unlocked and then raised, unless the
 * volatile discard flag is set. A failed open is retried once a second by a dispatcher timer, and
 * plug and unplug events update the presence flag that IsCameraConnected reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using Branelor.VideoControl.Settings;
using uEye.Defines;
using uEye.Defines.IO;
using uEye.Types;
using CameraInfo = Branelor.VideoControl.Settings.CameraInfo;
using ColorMode = uEye.Defines.ColorMode;

namespace Branelor.VideoControl.IO
{
    public class IDSCamera3140Interface : ICameraInterface
    {
        /// <summary>
        /// Created once in the constructor and kept for the object's lifetime. All capture, timing
        /// and IO calls go through it, and ExitCamera closes it.
        /// </summary>
        protected uEye.Camera camera;
        private int cameraID;
        protected bool hardwareColorCorrection;
        /// <summary>
        /// Set true in the constructor and by the reconnect event, and false by the remove event.
        /// IsCameraConnected needs it together with camera.IsOpened, so after an unplug the guarded
        /// methods return their fallback values.
        /// </summary>
        private bool cameraIsPresent;
        /// <summary>
        /// Stops InitializeAsync from creating a second retry timer, and makes OnRetry ignore ticks
        /// once Finish or a successful retry has cleared it.
        /// </summary>
        private bool isRetryTimerRunning;
        private DispatcherTimer retryTimer;
        private int retryInterval = 1000;

        /// <summary>
        /// When true, OnFrame stops waiting for images and ProcessFrame disposes frames instead of
        /// raising EvtFrame. It is volatile because queued camera work and Finish write it while
        /// the frame event handler reads it in its wait loop.
        /// </summary>
        private volatile bool discard;

        /// <summary>
        /// Static, so this one lock serialises rendering and handle changes across all instances of
        /// the class.
        /// </summary>
        private static readonly object renderLock = new object();

        /// <summary>
        /// Off means free-run recording and any other value means triggered recording.
        /// EnableTrigger sets it. It decides which SwitchPreviewTo… method is accepted, how missing
        /// frames are counted and whether StopAcquisition sets discard.
        /// </summary>
        protected TriggerMode recordingTriggerMode;

        public CameraInfo.enCameraModel CameraModel { get; set; }

        /// <summary>
        /// Running total of errors already reported. GetNumErrors returns only the part of the
        /// driver's capture total above this value, so each error is counted once. It is reset to 0
        /// together with the driver status after a recording switch.
        /// </summary>
        private long lastErrorCount;
        /// <summary>
        /// -1 marks that no frame has been accepted since the last recording switch. Together with
        /// lastCameraTick it identifies a repeated frame.
        /// </summary>
        private long lastCameraFrameNumber = -1;
        /// <summary>
        /// Tick of the last accepted frame. The value 0 makes GetMissingFrames take the next frame
        /// as its reference instead of measuring a gap.
        /// </summary>
        private long lastCameraTick;
        /// <summary>
        /// Expected distance between frames in TimestampTick units, computed as 1e7 / fps, so 25
        /// fps gives 400000. It is used only to turn a tick gap into a count of missing frames.
        /// </summary>
        private long expectedFrameInterval;
        protected bool recordingIsRunning;

        /// <summary>
        /// Raw block copy that Kernel32CopyBitmap uses to duplicate a locked bitmap buffer in one
        /// call.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
        private static extern void CopyMemory(IntPtr destination, IntPtr source, uint length);
        
        /// <summary>
        /// Executor for camera work. Each …Internal method is handed to it through ExecuteAsync or
        /// BeginExecute, with its arguments packed into an object array.
        /// </summary>
        private CameraThread cameraThread;

        public event EventHandler<CameraErrorEventArgs> EvtError;
        public event EventHandler<CameraFrameEventArgs> EvtFrame;
        public event EventHandler<CameraConnectionEventArgs> EvtCameraConnectionStateChanged;
        /// <summary>
        /// Static and shared by all instances. While StartMonitoringCameraConnections is in effect,
        /// it is raised for any camera added to or removed from the system, passing on the
        /// library's sender and arguments unchanged.
        /// </summary>
        public static event EventHandler EvtDeviceConnectionStateChanged;

        /// <summary>
        /// Window handle used by RenderInternal; IntPtr.Zero means nothing is rendered. It is read
        /// and written under renderLock.
        /// </summary>
        private volatile IntPtr displayHandle = IntPtr.Zero;
        /// <summary>
        /// Only creates the camera object and subscribes to its frame, reconnect and remove events.
        /// The camera is not opened until InitializeAsync runs, so IsCameraConnected stays false
        /// until then even though cameraIsPresent starts true.
        /// </summary>
        public IDSCamera3140Interface()
        {
            cameraIsPresent = true;
  
            CameraModel = CameraInfo.enCameraModel.UI3140;

            camera = new uEye.Camera();
            camera.EventFrame += OnFrame;
            camera.EventDeviceReconnect += OnCameraPluggedIn;
            camera.EventDeviceRemove += OnCameraUnPlugged;

            cameraThread = new CameraThread();
        }

        /// <summary>
        /// Pairs a GDI+ pixel format with a channel order, because GetPixelFormat returns the same
        /// PixelFormat value for both RGB and BGR camera modes.
        /// </summary>
        public class ColorPixelMode
        {
            public ColorPixelMode(PixelFormat pixelFormat, enColorMode colorMode)
            {
                PixelFormat = pixelFormat;
                ColorMode = colorMode;
            }

            public PixelFormat PixelFormat { get; }
            public enColorMode ColorMode { get; }
        }

        public enum enColorMode
        {
            RAW = 0,
            Grayscale = 1,
            RGB = 2,
            BGR = 3,
            YUV = 4,
            Undefined = 5,
        }


        public class CameraErrorEventArgs : EventArgs
        {
            public CameraErrorEventArgs(string errorMessage)
            {
                ErrorMessage = errorMessage;
            }

            public string ErrorMessage { get; }
        }
        /// <summary>
        /// MemoryID lets a listener pass the same buffer to Render. NumErrorFrames is the driver's
        /// error count for the frame, or, in triggered recording, the number of frames missing
        /// before it as measured from tick gaps.
        /// </summary>
        public class CameraFrameEventArgs : EventArgs
        {
            public CameraFrameEventArgs(Bitmap bitmap, DateTime timestamp, long cameraTick, int memoryID, int numErrors)
            {
                Bitmap = bitmap;
                Timestamp = timestamp;
                CameraTick = cameraTick;
                MemoryID = memoryID;
                NumErrorFrames = numErrors;
            }

            public int MemoryID { get; }
            public Bitmap Bitmap { get; }
            public DateTime Timestamp { get; }
            public long CameraTick { get; }
            public int NumErrorFrames { get; }
        }

        public class CameraConnectionEventArgs : EventArgs
        {
            public CameraConnectionEventArgs(bool connected, string serialNumber, int cameraID)
            {
                Connected = connected;
                SerialNumber = serialNumber;
                CameraID = cameraID;
            }

            public bool Connected { get; }
            public string SerialNumber { get; }
            public int CameraID { get; }
        }

        /// <summary>
        /// Replaces the camera's image buffers. It frees every allocated buffer, empties the
        /// sequence, allocates and adds 20 new buffers, and starts the image queue that
        /// WaitForNextImage reads. Only the queue start decides the return value; failures in
        /// earlier steps are reported through EvtError and the method carries on.
        /// </summary>
        private bool InitMemoryQueue()
        {
            Status stat;

            stat = camera.Memory.GetList(out int[] memList);
            CheckSuccess(stat);
            stat = camera.Memory.Free(memList);
            CheckSuccess(stat);

            // Clear sequence
            stat = camera.Memory.Sequence.Clear();
            CheckSuccess(stat);

            // Allocate and assign bandwidth limited number of buffers for a stream of 20fps
            for (int i = 0; i < 20; i++)
            {
                // The second argument is true only when i == 0, so only the first buffer is
                // allocated with that flag.
                stat = camera.Memory.Allocate(out int id, i == 0);
                CheckSuccess(stat);
                stat = camera.Memory.Sequence.Add(id);
                CheckSuccess(stat);
            }

            // WaitForNextImage reads from this queue. This is the only step whose failure makes
            // the method return false and raise "Allocate memory failed".
            Status status = camera.Memory.Sequence.InitImageQueue();
            if (status != Status.Success)
            {
                EvtError?.Invoke(this, new CameraErrorEventArgs("Allocate memory failed"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on cameraThread, with parameter[0] holding the device-ID-flagged number. A missing
        /// driver DLL, or any other exception, becomes an EvtError message and a NoSuccess result,
        /// which InitializeAsync treats like any failed open.
        /// </summary>
        private Status InitCamera(params object[] parameter)
        {
            Status stat = Status.NoSuccess;
            try
            {
                stat = camera.Init(Convert.ToInt32(parameter[0]));
            }
            catch (DllNotFoundException ex)
            {
                EvtError?.Invoke(this, new CameraErrorEventArgs("Camera initialization failed, please make sure that the IDS uEye camera driver is installed!\n\nError message: " + ex.Message));
            }
            catch (Exception ex)
            {
                EvtError?.Invoke(this, new CameraErrorEventArgs("Camera initialization failed!\n\nError message: " + ex.Message));
            }

            return stat;

        }

        /// <summary>
        /// Opens the camera on cameraThread. On success it loads parameters, sets the pixel format
        /// and flash, builds the image queue and starts capture. On a failed open it starts a
        /// once-a-second retry timer and returns false.
        /// </summary>
        public async Task<bool> InitializeAsync(int cameraID, bool hardwareColorCorrection)
        {
            try
            {
                this.cameraID = cameraID;
                this.hardwareColorCorrection = hardwareColorCorrection;

                // The ID is ORed with the UseDeviceID flag before Init, so a value of 3 becomes 3
                // | UseDeviceID.
                int camID = cameraID | (int)DeviceEnumeration.UseDeviceID;
                Status stat = await cameraThread.ExecuteAsync<Status>(InitCamera, new object[] { camID });
                // The timer is created only on the first failure. When OnRetry calls back here and
                // the open fails again, isRetryTimerRunning is already set, so no second timer is
                // made.
                if (stat != Status.Success)
                {
                    //set timer to retry every second
                    if(!isRetryTimerRunning)
                    { 
                        isRetryTimerRunning = true;
                        retryTimer = new DispatcherTimer();
                        retryTimer.Interval = TimeSpan.FromMilliseconds(retryInterval);
                        retryTimer.Tick += OnRetry;
                        retryTimer.Start();
                    }

                    return false;
                }

                return await cameraThread.ExecuteAsync<bool>(InitializeAfterSuccessfulInit);

            }
            catch (DllNotFoundException ex)
            {
                EvtError?.Invoke(this, new CameraErrorEventArgs("Camera initialization failed, please make sure that the IDS uEye camera driver is installed!\n\nError message: " + ex.Message));
                return false;
            }
            catch (Exception ex)
            {
                EvtError?.Invoke(this, new CameraErrorEventArgs("Camera initialization failed!\n\nError message: " + ex.Message));
                return false;
            }
            
        }

        /// <summary>
        /// Parameters are loaded first, then the pixel format is set on top of them, and the image
        /// queue is built before Capture starts. Errors in the queue or capture steps only raise
        /// EvtError. Because InitCameraIo returns true in every case, the result is true unless an
        /// exception is thrown.
        /// </summary>
        private bool InitializeAfterSuccessfulInit(params object[] parameter)
        {
            try
            {
                camera.Parameter.Load();
                SetDefaultPixelFormatInternal(hardwareColorCorrection);

                bool digitalOutInitiated = InitCameraIo();

                InitMemoryQueue();

                Status stat = camera.Acquisition.Capture();
                CheckSuccess(stat);

                return digitalOutInitiated;
            }
            catch (DllNotFoundException ex)
            {
                EvtError?.Invoke(this, new CameraErrorEventArgs("Camera initialization failed, please make sure that the IDS uEye camera driver is installed!\n\nError message: " + ex.Message));
                return false;
            }
            catch (Exception ex)
            {
                EvtError?.Invoke(this, new CameraErrorEventArgs("Camera initialization failed!\n\nError message: " + ex.Message));
                return false;
            }

        }

        /// <summary>
        /// Tick handler of the retry timer, running on the dispatcher thread. On success it stops
        /// the timer and raises a connected event with the camera's serial number and ID. A failed
        /// attempt leaves the timer running for the next tick.
        /// </summary>
        private async void OnRetry(object sender, EventArgs e)
        {
            if (isRetryTimerRunning)
            {
                bool success = await InitializeAsync(this.cameraID, this.hardwareColorCorrection);
                if (success)
                {
                    isRetryTimerRunning = false;
                    retryTimer.Stop();
                    Status stat = camera.Information.GetCameraInfo(out uEye.Types.CameraInfo info);
                    CheckSuccess(stat);
                    EvtCameraConnectionStateChanged?.Invoke(this, new CameraConnectionEventArgs(true, info.SerialNumber, info.CameraID));
                }
               
            }

        }

        /// <summary>
        /// Builds a newline-separated text with serial number, board type and sensor name. A
        /// disconnected camera instead gives a single line with a leading newline.
        /// </summary>
        public string GetCameraInfo()
        {
            if (!IsCameraConnected())
            {
                return "\nCamera Disconnected";
            }
            StringWriter sw = new StringWriter()
            {
                NewLine = "\n",
            };

            Status stat = camera.Information.GetCameraInfo(out uEye.Types.CameraInfo info);
            sw.WriteLine("Serial Number: {0}", info.SerialNumber);
            sw.WriteLine("Board Type: {0}", info.BoardType);

            stat = camera.Information.GetDeviceInfo(out DeviceInformation pDevInfo);
            stat = camera.Information.GetSensorInfo(out SensorInfo pSensorInfo);
            sw.WriteLine("Sensor: {0}", pSensorInfo.SensorName);


            return sw.ToString();
        }

        /// <summary>
        /// Lists every size in the camera's image format table, in the order the camera returns
        /// them. The list is empty when the camera is disconnected.
        /// </summary>
        public List<Size> GetAvailableImageFormats()
        {
            List<Size> availableSizes = new List<Size>();
            if (!IsCameraConnected())
            {
                return availableSizes;
            }
            Status stat = camera.Size.ImageFormat.GetList(out ImageFormatInfo[] formatList);
            CheckSuccess(stat);

            foreach (ImageFormatInfo frmtInfo in formatList)
            {
                availableSizes.Add(new Size(frmtInfo.Size.Width, frmtInfo.Size.Height));
            }
            return availableSizes;
        }

        /// <summary>
        /// Reads width and height of the active image buffer, not of the format table. Returns (-1,
        /// -1) when the camera is disconnected.
        /// </summary>
        public Size GetCurrentImageFormat()
        {
            if (!IsCameraConnected())
            {
                return new Size(-1, -1);
            }
            Status stat = camera.Memory.GetActive(out int memoryId);
            CheckSuccess(stat);
            stat = camera.Memory.GetWidth(memoryId, out int width);
            CheckSuccess(stat);
            stat = camera.Memory.GetHeight(memoryId, out int height);
            CheckSuccess(stat);
            return new Size(width, height);
        }

        /// <summary>
        /// Runs on cameraThread. An exact match in the format table is set directly; otherwise
        /// SetImageFormatViaAOI tries to cut the size out of a larger format. The exposure read at
        /// the start is written back only after a successful change. On failure, EvtError names the
        /// size, for example "Image format 1000x700 is not available for this camera."
        /// </summary>
        private bool SetImageFormatInternal(params object[] parameter)
        {
            camera.Timing.Exposure.Get(out double exposure);

            Status stat = camera.Size.ImageFormat.GetList(out ImageFormatInfo[] formatList);
            CheckSuccess(stat);

            Size size = (Size)parameter[0];

            bool found = false;
            foreach (ImageFormatInfo formatInfo in formatList)
            {
                if (formatInfo.Size.Width == size.Width && formatInfo.Size.Height == size.Height)
                {
                    stat = camera.Size.ImageFormat.Set((uint)formatInfo.FormatID);
                    CheckSuccess(stat);
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                found = this.SetImageFormatViaAOI(size, formatList);
            }

            if (found)
            {
                camera.Timing.Exposure.Set(exposure);
            }
            else
            {
                EvtError?.Invoke(this, new CameraErrorEventArgs("Image format " + size.Width + "x" + size.Height + " is not available for this camera."));
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Picks the smallest listed format that is at least as large as the request, then cuts a
        /// centred AOI of the exact size out of it. Returns false if the size falls outside the AOI
        /// range or is not on the increment grid. An unaligned size is rejected, not rounded.
        /// </summary>
        private bool SetImageFormatViaAOI(Size size, ImageFormatInfo[] formatList)
        {
            bool found = false;

            // Sorting by pixel count means the first format that covers both width and height is
            // the smallest one that does. For a request of 800×600, a 1024×768 format is chosen
            // before 1280×1024.
            ImageFormatInfo[] sortedFormatList = formatList.OrderBy(x => x.Size.Width * x.Size.Height).ToArray();
            foreach (ImageFormatInfo format in sortedFormatList)
            {
                if (format.Size.Width >= size.Width && format.Size.Height >= size.Height)
                {
                    Status stat = camera.Size.ImageFormat.Set((uint)format.FormatID);
                    CheckSuccess(stat);
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                return false;
            }

            // The AOI range is read after the format is set, so its limits and increments belong
            // to the chosen format.
            camera.Size.AOI.GetSizeRange(out Range<int> rangeX, out Range<int> rangeY);

            if (rangeX.ContainsValue(size.Width) && rangeY.ContainsValue(size.Height))
            {
                //set the width and height to fit increment
                int nX = (size.Width - rangeX.Minimum) / rangeX.Increment;
                // Example with minimum 16 and increment 8: width 1000 gives nX = 123 and 16 +
                // 123·8 = 1000, so it passes. Width 1002 also gives nX = 123, lands on 1000
                // instead and is rejected.
                bool widthOffGrid = (rangeX.Minimum + nX * rangeX.Increment) != size.Width;
                if (widthOffGrid)
                {
                    return false;
                }

                int nY = (size.Height - rangeY.Minimum) / rangeY.Increment;
                bool heightOffGrid = (rangeY.Minimum + nY * rangeY.Increment) != size.Height;
                if (heightOffGrid)
                {
                    return false;
                }

                //center the aoi
                int posX = (rangeX.Maximum - size.Width) / 2;
                // Centring uses the range maximum. With maximum 1280, width 1000 and increment 8,
                // posX = 140; since 140 % 8 = 4, it moves down to 136 so the offset stays on the
                // grid.
                if (posX % rangeX.Increment != 0)
                {
                    posX -= posX % rangeX.Increment;
                }

                int posY = (rangeY.Maximum - size.Height) / 2;
                if (posY % rangeY.Increment != 0)
                {
                    posY -= posY % rangeY.Increment;
                }

                // The AOI result becomes the method's result, and a failed Set also raises
                // EvtError through CheckSuccess.
                return this.CheckSuccess(camera.Size.AOI.Set(posX, posY, size.Width, size.Height));
            }

            return false;
        }

        public async Task<bool> SetImageFormatAsync(Size size)
        {
            if (!IsCameraConnected())
            {
                return false;
            }

            return await cameraThread.ExecuteAsync<bool>(SetImageFormatInternal, new object[] { size });
            
        }

        /// <summary>
        /// This getter and the ones below call the camera on the caller's thread, not through
        /// cameraThread, and return -1 (or false) when disconnected. A failed read is reported
        /// through EvtError, and the out value is returned anyway.
        /// </summary>
        public double GetFramerate()
        {
            if (!IsCameraConnected())
            {
                return -1;
            }
            Status stat = camera.Timing.Framerate.Get(out double frameRate);
            CheckSuccess(stat);
            return frameRate;
        }

        public double GetMaxFramerate()
        {
            if (!IsCameraConnected())
            {
                return -1;
            }
            Status stat = camera.Timing.Framerate.GetFrameRateRange(out double min, out double max, out double interval);
            CheckSuccess(stat);

            return max;
        }

        public double GetMinFramerate()
        {
            if (!IsCameraConnected())
            {
                return -1;
            }

            Status stat = camera.Timing.Framerate.GetFrameRateRange(out double min, out double max, out double interval);
            CheckSuccess(stat);

            return min;
        }

        /// <summary>
        /// Returns true once the queued work has finished, whether or not the camera accepted the
        /// rate. A rejected rate shows up only as EvtError.
        /// </summary>
        public async Task<bool> SetFramerateAsync(double fps)
        {
            if (!IsCameraConnected())
            {
                return false;
            }

            await cameraThread.ExecuteAsync(SetFramerateInternal, new object[] { fps });
            return true;
        }

        /// <summary>
        /// Exposure is read before the frame rate change and written back after it, so the previous
        /// exposure setting is applied again at the new rate.
        /// </summary>
        private void SetFramerateInternal(params object[] parameter)
        {
            double fps = (double)parameter[0];
            Status stat = camera.Timing.Exposure.Get(out double exposure);
            CheckSuccess(stat);
            stat = camera.Timing.Framerate.Set(fps);
            CheckSuccess(stat);
            stat = camera.Timing.Exposure.Set(exposure);
            CheckSuccess(stat);

            // Also resets the tick interval used to count missing frames; 20 fps gives 500000.
            this.expectedFrameInterval = (long)(1.0e7 / fps);
        }

        public double GetExposureTime()
        {
            if (!IsCameraConnected())
            {
                return -1;
            }
            Status stat = camera.Timing.Exposure.Get(out double exposureTime);
            CheckSuccess(stat);

            return exposureTime;
        }

        /// <summary>
        /// Virtual, and the resolution argument is not used here; the value is the maximum of the
        /// camera's exposure range.
        /// </summary>
        public virtual double GetMaxExposureTime(Size resolution)
        {
            if (!IsCameraConnected())
            {
                return -1;
            }

            Status stat = camera.Timing.Exposure.GetRange(out double min, out double max, out double interval);
            CheckSuccess(stat);

            return max;
        }

        public double GetMinExposureTime()
        {
            if (!IsCameraConnected())
            {
                return -1;
            }

            Status stat = camera.Timing.Exposure.GetRange(out double min, out double max, out double interval);
            CheckSuccess(stat);
            return min;
        }

        private bool SetExposureTimeInternal(params object[] parameter)
        {
            return CheckSuccess(camera.Timing.Exposure.Set((double)parameter[0]));
        }

        /// <summary>
        /// The value is passed to the camera as given, without comparing it to
        /// GetMin/GetMaxExposureTime. A value the camera refuses is reported through CheckSuccess
        /// and gives false.
        /// </summary>
        public async Task<bool> SetExposureTimeAsync(double exposure)
        {
            if (!IsCameraConnected())
            {
                return false;
            }
            return await cameraThread.ExecuteAsync<bool>(SetExposureTimeInternal, new object[] { exposure });
        }

        private bool SetExposureTimeAutoInternal(params object[] parameter)
        {
            return this.CheckSuccess(camera.AutoFeatures.Software.Shutter.SetEnable((bool)parameter[0]));
        }

        public async Task<bool> SetExposureTimeAutoAsync(bool enabled)
        {
            if (!IsCameraConnected())
            {
                return false;
            }

            return await cameraThread.ExecuteAsync<bool>(SetExposureTimeAutoInternal, new object[] { enabled });

        }

        public bool GetExposureTimeAuto()
        {
            if (!IsCameraConnected())
            {
                return false;
            }

            return camera.AutoFeatures.Software.Shutter.Enabled;
        }

        private bool SetMasterGainInternal(params object[] parameter)
        {
            return this.CheckSuccess(camera.Gain.Hardware.Scaled.SetMaster((int)parameter[0]));
        }

        public async Task<bool> SetMasterGainAsync(int masterGain)
        {
            if (!IsCameraConnected())
            {
                return false;
            }

            return await cameraThread.ExecuteAsync<bool>(SetMasterGainInternal, new object[] { masterGain });
        }

        public int GetMasterGain()
        {
            if (!IsCameraConnected())
            {
                return -1;
            }
            Status stat = camera.Gain.Hardware.Scaled.GetMaster(out int gain);
            CheckSuccess(stat);
            return gain;
        }

        private bool SetMasterGainAutoInternal(params object[] parameter)
        {
            return this.CheckSuccess(camera.AutoFeatures.Software.Gain.SetEnable((bool)parameter[0]));
        }

        public async Task<bool> SetMasterGainAutoAsync(bool enabled)
        {
            if (!IsCameraConnected())
            {
                return false;
            }
            return await cameraThread.ExecuteAsync<bool>(SetMasterGainAutoInternal, new object[] { enabled });
        }

        public bool GetMasterGainAuto()
        {
            if (!IsCameraConnected())
            {
                return false;
            }

            return camera.AutoFeatures.Software.Gain.Enabled;
        }

        /// <summary>
        /// Handler of the camera's frame event. It first waits, with a timeout of 1000 per call,
        /// for the next queued image and retries on failure until one arrives or discard is set. It
        /// then takes any images already queued using a zero timeout, so frames that piled up
        /// before this event was handled are processed too.
        /// </summary>
        private void OnFrame(object sender, EventArgs e)
        {
            //get actual frame
            bool hasErrorAtStart = false;
            Status stat;
            stat = camera.Memory.Sequence.WaitForNextImage(1000, out int memID, out int memSeqId);
            // Each failed wait is logged and sets hasErrorAtStart, which makes ProcessFrame print
            // the image and capture details for the frame that finally arrives.
            while (stat != Status.Success && !this.discard)
            {
                Console.WriteLine("capture error: " + stat);
                hasErrorAtStart = true;
                stat = camera.Memory.Sequence.WaitForNextImage(1000, out memID, out memSeqId);
            }

            // Once discard is set, the handler ends here, so a stopped acquisition delivers
            // nothing more from this event.
            if (discard)
            {
                return;
            }
            this.ProcessFrame(memID, memSeqId, hasErrorAtStart);

            //get additional frames that may have been recorded
            stat = camera.Memory.Sequence.WaitForNextImage(0, out memID, out memSeqId);
            while (stat == Status.Success)
            {
                Console.WriteLine("found additional frame");
                this.ProcessFrame(memID, memSeqId);
                stat = camera.Memory.Sequence.WaitForNextImage(0, out memID, out memSeqId);
            }
        }

        /// <summary>
        /// Handles one locked image buffer: it reads capture status and image info, drops a repeat
        /// of the previous frame, counts errors, copies the pixels into a separate Bitmap, unlocks
        /// the buffer and raises EvtFrame. The repeat path and the normal path both unlock
        /// sequenceID before returning.
        /// </summary>
        private void ProcessFrame(int memoryID, int sequenceID, bool printErrorInfo = false)
        {

            Status stat;

            // Capture status is read before the image info; its Total is the driver's running
            // error count used by GetNumErrors and PrintInfo.
            stat = camera.Information.GetCaptureStatus(out CaptureStatus captureStatus);

            stat = camera.Information.GetImageInfo(memoryID, out ImageInfo imageInfo);
            CheckSuccess(stat);

            if (printErrorInfo)
            {
                this.PrintInfo(imageInfo, captureStatus, memoryID, sequenceID);
            }

            //remove double frames that happen sometimes
            if ((long)imageInfo.TimestampTick == lastCameraTick && (long)imageInfo.FrameNumber == this.lastCameraFrameNumber)
            {
                // A frame counts as a repeat only when both tick and frame number equal those of
                // the last accepted frame. Its buffer is unlocked, and nothing is raised or
                // counted.
                Console.WriteLine("removed repeated frame");
                stat = camera.Memory.Sequence.Unlock(sequenceID);
                CheckSuccess(stat);
                return;
            }

            // A frame with the same tick but a different frame number is kept and only logged.
            if ((long)imageInfo.TimestampTick == lastCameraTick)
            {
                Console.WriteLine("almost removed frame");
            }

           


            //copy first, then unlock! no work while locked!
            int numErrors = GetNumErrors(captureStatus);
            // lastErrorCount grows by the driver-based count even when triggered recording
            // replaces numErrors below, so the driver total stays the reference for the next call.
            this.lastErrorCount += numErrors;

            // In triggered recording the driver count is replaced by the tick-gap count, and
            // GetMissingFrames itself updates lastCameraTick and the frame number. In every other
            // case they are updated in the else branch.
            if (recordingIsRunning && recordingTriggerMode != TriggerMode.Off)
            {
                //the amount of errors found by the uEye driver is not correct for trigger mode. It have to measure the actual number of missing image from the tick time.
                int newNumErrors = this.GetMissingFrames(imageInfo);
                if (numErrors != newNumErrors)
                {
                    Console.WriteLine("Corrected missing frames: found by driver: " + numErrors + ", found from tick: " + newNumErrors);
                    numErrors = newNumErrors;
                }

            }
            else
            {
                lastCameraTick = (long)imageInfo.TimestampTick;
                this.lastCameraFrameNumber = (long)imageInfo.FrameNumber;
            }

            // The driver's bitmap is copied into a separate Bitmap and disposed right away, so the
            // event receiver holds memory that does not depend on the camera buffer after it is
            // unlocked.
            stat = camera.Memory.CopyToBitmap(memoryID, out Bitmap bitmap);
            CheckSuccess(stat);
            Bitmap newBitmap = Kernel32CopyBitmap(bitmap);
            bitmap.Dispose();
            bitmap = null;

            // Unlocking hands the buffer back to the image queue so the driver can reuse it.
            stat = camera.Memory.Sequence.Unlock(sequenceID);
            CheckSuccess(stat);

            // A frame already being processed when discard is set is still unlocked, but it is not
            // delivered; its copy is disposed.
            if (!discard)
            {
                EvtFrame?.Invoke(this, new CameraFrameEventArgs(newBitmap, imageInfo.TimestampSystem, (long)imageInfo.TimestampTick, memoryID, numErrors));
            }
            else
            {
                newBitmap?.Dispose();
            }

        }

        /// <summary>
        /// Allocates a Bitmap with the same size and pixel format and fills it through the raw
        /// copy. Returns null if the copy reports the two bitmaps as incompatible. copyPalette
        /// defaults to true here, so an indexed source keeps its palette.
        /// </summary>
        private static Bitmap Kernel32CopyBitmap(Bitmap bmp, bool copyPalette = true)
        {
            Bitmap result = new Bitmap(bmp.Width, bmp.Height, bmp.PixelFormat);
            if (!Kernel32CopyBitmap(bmp, result, copyPalette))
                result = null;
            return result;
        }

        /// <summary>
        /// Locks the source read-only and the destination write-only over the full rectangle,
        /// copies the pixel block and unlocks both before touching the palette. If size or pixel
        /// format differ, it returns false without copying.
        /// </summary>
        private static bool Kernel32CopyBitmap(Bitmap bmpSrc, Bitmap bmpDest, bool copyPalette = false)
        {
            bool success = CheckCompatibility(bmpSrc, bmpDest);
            if (success)
            {
                Rectangle rectangle = new Rectangle(0, 0, bmpSrc.Width, bmpSrc.Height);
                BitmapData dataSrc = bmpSrc.LockBits(rectangle,
                    ImageLockMode.ReadOnly,
                    bmpSrc.PixelFormat);

                BitmapData dataDest = bmpDest.LockBits(rectangle,
                    ImageLockMode.WriteOnly,
                    bmpDest.PixelFormat);
                // Stride × Height bytes cover every row including padding; a 1024×1024 24-bit
                // image has stride 3072, giving 3145728 bytes. The single copy relies on the
                // destination rows having the same layout.
                int length = dataSrc.Stride * dataSrc.Height;

                CopyMemory(dataDest.Scan0, dataSrc.Scan0, (uint)length);

                bmpSrc.UnlockBits(dataSrc);
                bmpDest.UnlockBits(dataDest);

                // The palette is copied only when the source has palette entries, so 24-bit frames
                // such as BGR8 skip this step.
                if (copyPalette && bmpSrc.Palette.Entries.Length > 0)
                {
                    bmpDest.Palette = bmpSrc.Palette;
                }
            }
            return success;
        }

        private static bool CheckCompatibility(Bitmap bmp1, Bitmap bmp2)
        {
            return bmp1.Width == bmp2.Width &&
                   bmp1.Height == bmp2.Height &&
                   bmp1.PixelFormat == bmp2.PixelFormat;
        }


        /// <summary>
        /// captureStatus.Total is a running count from the driver, and the difference to
        /// lastErrorCount is the number of new errors. A Total of 7 with lastErrorCount 5 gives 2.
        /// A Total at or below lastErrorCount, for example after a status reset, gives 0.
        /// </summary>
        private int GetNumErrors(CaptureStatus captureStatus)
        {
            long total = (long)captureStatus.Total;
            if (total > lastErrorCount)
            {
                return (int)(total - lastErrorCount);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Estimates the frames lost before this one: the tick gap to the previous frame is divided
        /// by expectedFrameInterval and rounded. With 400000 expected, a gap of 1200000 gives 3.0 →
        /// 3 → 2 missing, and a gap of 390000 gives 0.975 → 1 → 0 missing.
        /// </summary>
        private int GetMissingFrames(ImageInfo imageInfo)
        {
            // lastCameraTick 0 marks the first frame since a recording switch. That frame only
            // becomes the reference and counts no missing frames.
            if (lastCameraTick == 0)
            {
                lastCameraTick = (long)imageInfo.TimestampTick;
                this.lastCameraFrameNumber = (long)imageInfo.FrameNumber;
                return 0;
            }
            
            double interval = ((long)imageInfo.TimestampTick - lastCameraTick) / (double)expectedFrameInterval;
            lastCameraTick = (long)imageInfo.TimestampTick;
            this.lastCameraFrameNumber = (long)imageInfo.FrameNumber;
            int intInterval = (int)Math.Round(interval);
            return Math.Max(0, intInterval - 1);
        }


        /// <summary>
        /// Writes debug output only. The first line holds the millisecond part of the system
        /// timestamp, the frame number, tick, error total, buffer IDs and the current DateTime
        /// ticks. The error breakdown follows only when the total has grown past lastErrorCount.
        /// </summary>
        private void PrintInfo(ImageInfo imageInfo, CaptureStatus captureStatus, int memoryID, int sequenceID)
        {
            //print timestamp (not absolute!)
            Console.WriteLine(imageInfo.TimestampSystem.Millisecond.ToString("000") + " " + imageInfo.FrameNumber + " " + imageInfo.TimestampTick + " " + captureStatus.Total + " " + memoryID + " " + sequenceID + " " + System.DateTime.Now.Ticks);

            //check for errors
            if ((long)captureStatus.Total > lastErrorCount)
            {
                Console.WriteLine("errors: "
                    + "USB: " + captureStatus.Usb.TransferFailed + " "
                    + "Driver: not ready: " + captureStatus.Driver.DeviceNotReady + " buffer: " + captureStatus.Driver.OutOfBuffer + " "
                    + "Api: conversion failed: " + captureStatus.Api.ConversionFailed + " image locked: " + captureStatus.Api.ImageLocked + " no dest mem: " + captureStatus.Api.NoDestMem + " "
                    + "device: frame capture failed: " + captureStatus.Device.FrameCaptureFailed + " missed: " + captureStatus.Device.MissedImages
                    + " timeout: " + captureStatus.Device.Timeout);
            }
            
        }

        /// <summary>
        /// Sets up camera IO after an open or a parameter load; the flash output is driven low, and
        /// the method returns true in every case.
        /// </summary>
        private bool InitCameraIo()
        {
            this.InitDigitalOut();
            this.InitTriggerIn();

            return true;
        }

        private void InitTriggerIn()
        {
        }

        /// <summary>
        /// ConstantLow is the flash output's resting state. Only SetTriggeredRecordingStartInternal
        /// raises it.
        /// </summary>
        private void InitDigitalOut()
        {
            Status status = camera.IO.Flash.SetMode(FlashMode.ConstantLow);
            CheckSuccess(status);
        }


        public async Task<bool> StartPreviewAsync()
        {
            if (!IsCameraConnected())
            {
                return false;
            }

            return await cameraThread.ExecuteAsync<bool>(StartPreviewInternal);
        }

        /// <summary>
        /// Restarts acquisition as a free-run preview: flash low, leftover queued frames processed,
        /// image queue rebuilt, trigger off, discard cleared and capture started without waiting.
        /// </summary>
        private bool StartPreviewInternal(params object[] parameter)
        {
            Status stat = camera.IO.Flash.SetMode(FlashMode.ConstantLow);
            CheckSuccess(stat);
            // Flushing before InitMemoryQueue passes images still in the old buffers through
            // ProcessFrame before those buffers are freed.
            this.FlushMemoryQueue();
            if (!this.InitMemoryQueue())
            {
                return false;
            }
         
            // Trigger off makes the preview free-running regardless of the Lo_Hi mode that
            // StopAcquisitionInternal leaves behind.
            stat = camera.Trigger.Set(TriggerMode.Off);
            CheckSuccess(stat);


            // discard must be cleared before capture starts; otherwise OnFrame would drop the
            // first preview frames.
            this.discard = false;
            bool captureStarted = this.StartCapture();
            if (!captureStarted)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Processes queued images until none arrives within a wait of 10. Each image goes through
        /// ProcessFrame, so it is unlocked and, unless discard is set, raised as a frame.
        /// </summary>
        private void FlushMemoryQueue()
        {
            Status stat = camera.Memory.Sequence.WaitForNextImage(10, out int memID, out int memSeqId);
            while (stat == Status.Success)
            {
                Console.WriteLine("flushed: " + memSeqId);
                this.ProcessFrame(memID, memSeqId);
                stat = camera.Memory.Sequence.WaitForNextImage(10, out memID, out memSeqId);
            }
        }

        /// <summary>
        /// DontWait makes Capture return without waiting for an image; a failure raises "Capture
        /// failed". The params signature lets the method be passed straight to
        /// cameraThread.ExecuteAsync.
        /// </summary>
        private bool StartCapture(params object[] parameter)
        {
            if (camera.Acquisition.Capture(DeviceParameter.DontWait) != Status.Success)
            {
                EvtError?.Invoke(this, new CameraErrorEventArgs("Capture failed"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops acquisition with the flash low and leaves the camera in Lo_Hi trigger mode.
        /// discard is set only in free-run mode; in triggered mode, frames still arriving continue
        /// to be delivered.
        /// </summary>
        private bool StopAcquisitionInternal(params object[] parameter)
        {
            Status stat = camera.IO.Flash.SetMode(FlashMode.ConstantLow);
            CheckSuccess(stat);

            if (recordingTriggerMode == TriggerMode.Off)
            {
                discard = true;
            }
            stat = camera.Acquisition.Stop(DeviceParameter.Wait);
            CheckSuccess(stat);
            // The trigger mode changes only after acquisition has stopped; StartPreviewInternal
            // sets it back to Off.
            stat = camera.Trigger.Set(TriggerMode.Lo_Hi);
            CheckSuccess(stat);
            return  true;
        }

        public async Task<bool> StopAcquisitionAsync()
        {
            if (!this.IsCameraConnected())
            {
                return false;
            }
            return await cameraThread.ExecuteAsync<bool>(StopAcquisitionInternal);
        }

        /// <summary>
        /// Shared by both recording switches. It sets the camera frame rate first, then rebuilds
        /// the 20-buffer image queue, then applies recordingTriggerMode.
        /// </summary>
        private void SwitchPreviewToRecordingInternal(params object[] parameters)
        {
            double cameraFps = (double)parameters[0];


            //increase framerate of camera
            Status stat = camera.Timing.Framerate.Set(cameraFps);
            CheckSuccess(stat);

            this.InitMemoryQueue();

            //go to triggered mode
            stat = camera.Trigger.Set(this.recordingTriggerMode);
            CheckSuccess(stat);
        }

        /// <summary>
        /// Accepted only when recordingTriggerMode is Off. It prepares recording without starting
        /// capture; SetFreeRunRecordingStartAsync starts it. videoFps sets the tick interval, so 30
        /// gives 333333.
        /// </summary>
        public async Task<bool> SwitchPreviewToFreeRunRecordingAsync(double cameraFps, double videoFps)
        {
            if (!IsCameraConnected() || recordingTriggerMode != TriggerMode.Off)
            {
                return false;
            }
            this.discard = false;

            await cameraThread.ExecuteAsync(this.SwitchPreviewToRecordingInternal, new object[] { cameraFps });


            //have to wait for the first set of frames to be valid, usually 5 frames at first
            await Task.Delay(1000);

            // After a one-second wait, the driver status and lastErrorCount are reset together, so
            // errors from the first frames are not counted against the recording. This runs on the
            // caller's thread, not on cameraThread.
            Status stat = camera.Information.ResetCaptureStatus();
            CheckSuccess(stat);
            lastErrorCount = 0;

            // With the trigger Off, recordingIsRunning does not switch ProcessFrame to tick-gap
            // counting, because that branch also needs a trigger mode other than Off.
            this.expectedFrameInterval = (long)(1.0e7 / videoFps);
            this.lastCameraTick = 0;
            this.lastCameraFrameNumber = -1;
            this.recordingIsRunning = true;

            return true;
        }

        /// <summary>
        /// Accepted only with a trigger mode other than Off. Unlike free-run, capture starts inside
        /// this method, and the tick sentinels and recordingIsRunning are set before it, so the
        /// first triggered frame becomes the reference in GetMissingFrames.
        /// </summary>
        public async Task<bool> SwitchPreviewToTriggeredRecordingAsync(double cameraFps, double videoFps)
        {
            if (!IsCameraConnected() ||recordingTriggerMode == TriggerMode.Off)
            {
                return false;
            }

            this.discard = false;

            await cameraThread.ExecuteAsync(this.SwitchPreviewToRecordingInternal, new object[] { cameraFps });

            this.expectedFrameInterval = (long)(1.0e7 / videoFps);
            this.lastCameraTick = 0;
            this.lastCameraFrameNumber = -1;
            this.recordingIsRunning = true;

            // If the capture start fails, the method returns false before the delay and the status
            // reset.
            bool success = await cameraThread.ExecuteAsync<bool>(this.StartCapture);
            if(!success)
            {
                return false;
            }

            //have to wait for the first set of frames to be valid, usually 5 frames at first
            await Task.Delay(1000);

            // Resetting after one second drops errors from the start-up frames; lastErrorCount
            // goes to 0 together with the driver total, so GetNumErrors counts from zero again.
            Status stat = camera.Information.ResetCaptureStatus();
            CheckSuccess(stat);
            lastErrorCount = 0;


            return true;
        }

        /// <summary>
        /// Does nothing in free-run mode. In triggered mode it raises the flash output, which
        /// StopTriggeredRecordingAsync and the stop methods drive low again.
        /// </summary>
        public async Task SetTriggeredRecordingStartAsync()
        {
            if (recordingTriggerMode != TriggerMode.Off)
            {
                await cameraThread.ExecuteAsync(SetTriggeredRecordingStartInternal);
            }
        }

        private void SetTriggeredRecordingStartInternal(params object[] parameter)
        {
            Status stat = camera.IO.Flash.SetMode(FlashMode.ConstantHigh);
            CheckSuccess(stat);
        }

        /// <summary>
        /// Sets the freerun recording to running. Has to be called afterwards since StartCapture should be called after setting up the streamer.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SetFreeRunRecordingStartAsync()
        {
            if (!IsCameraConnected())
            {
                return false;
            }

            return await cameraThread.ExecuteAsync<bool>(this.StartCapture);
        }

        /// <summary>
        /// Stops acquisition and waits for the stop, then drives the flash low; discard is left
        /// unchanged.
        /// </summary>
        private void StopPreviewInternal(params object[] parameter)
        {
            Status stat = camera.Acquisition.Stop(DeviceParameter.Wait);
            CheckSuccess(stat);

            stat = camera.IO.Flash.SetMode(FlashMode.ConstantLow);
            CheckSuccess(stat);
        }

        public async Task<bool> StopPreviewAsync()
        {
            if (!IsCameraConnected())
            {
                return false;
            }
            await this.cameraThread.ExecuteAsync(StopPreviewInternal);
            
            return true;
        }

        /// <summary>
        /// Clears recordingIsRunning first, so later frames use the driver error count again. In
        /// triggered mode it then waits one second for the last frames before stopping and draining
        /// the queue.
        /// </summary>
        public async Task<bool> StopRecordingAsync()
        {
            if (!IsCameraConnected())
            {
                return false;
            }

            this.recordingIsRunning = false;
            if (recordingTriggerMode != TriggerMode.Off)
            {
                //have to give some time to get the final frames processed..
                await Task.Delay(1000);
            }

            await cameraThread.ExecuteAsync(StopRecordingInternal);

            return true;
        }

        /// <summary>
        /// Frames still queued after the stop are drained through ProcessFrame. discard is set
        /// afterwards, so a frame event that comes after the drain does not wait for frames forever;
        /// the next preview or recording clears it.
        /// </summary>
        private void StopRecordingInternal(params object[] parameter)
        {
            Status stat = camera.Acquisition.Stop(DeviceParameter.Wait);
            CheckSuccess(stat);

            //get rid of recorded images
            this.FlushMemoryQueue();
            this.discard = true;
        }

        /// <summary>
        /// Counterpart of SetTriggeredRecordingStartAsync: nothing happens in free-run mode, and in
        /// triggered mode the flash is driven low. Acquisition keeps running.
        /// </summary>
        public async Task StopTriggeredRecordingAsync()
        {
            if (recordingTriggerMode != TriggerMode.Off)
            {
                await cameraThread.ExecuteAsync(StopTriggeredRecordingInternal);
            }
        }

        private void StopTriggeredRecordingInternal(params object[] parameter)
        {
            Status stat = camera.IO.Flash.SetMode(FlashMode.ConstantLow);
            CheckSuccess(stat);
        }

        /// <summary>
        /// Maps the camera's colour mode to a GDI+ format plus channel order, reading the mode on
        /// the caller's thread. A disconnected camera gives Undefined for both values, and a mode
        /// without a case throws ArgumentOutOfRangeException.
        /// </summary>
        public ColorPixelMode GetPixelFormat()
        {
            if (!IsCameraConnected())
            {
                return new ColorPixelMode(PixelFormat.Undefined, enColorMode.Undefined);
            }
            Status stat = camera.PixelFormat.Get(out ColorMode colorMode);
            CheckSuccess(stat);

            // Mono10, Mono12 and Mono16 all map to 16-bit grayscale. RGB and BGR packings of the
            // same size share one PixelFormat and differ only in enColorMode.
            switch (colorMode)
            {
                case ColorMode.Mono10:
                case ColorMode.Mono12:
                case ColorMode.Mono16:
                    return new ColorPixelMode(PixelFormat.Format16bppGrayScale, enColorMode.Grayscale);
                case ColorMode.BGR5Packed:
                    return new ColorPixelMode(PixelFormat.Format16bppRgb555, enColorMode.BGR);
                case ColorMode.BGR565Packed:
                    return new ColorPixelMode(PixelFormat.Format16bppRgb565, enColorMode.BGR);
                case ColorMode.RGB8Packed:
                    return new ColorPixelMode(PixelFormat.Format24bppRgb, enColorMode.RGB);
                case ColorMode.BGR8Packed:
                    return new ColorPixelMode(PixelFormat.Format24bppRgb, enColorMode.BGR);
                case ColorMode.RGBA8Packed:
                    return new ColorPixelMode(PixelFormat.Format32bppArgb, enColorMode.RGB);
                case ColorMode.BGRA8Packed:
                    return new ColorPixelMode(PixelFormat.Format32bppArgb, enColorMode.BGR);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Calls Freeze on the caller's thread when the camera is connected; its status goes
        /// through CheckSuccess.
        /// </summary>
        public void Trigger()
        {
            if (IsCameraConnected())
            {
                CheckSuccess(camera.Acquisition.Freeze());
            }
        }


        /// <summary>
        /// Queued without waiting. ExitCamera finally calls cameraThread.Finish, so no camera work
        /// can be queued after this. The retry timer is stopped and discard is set first so no
        /// further init is tried and no further frames are delivered while shutdown runs. This
        /// also runs for an unplugged camera or one that never opened.
        /// </summary>
        public void Finish()
        {
            isRetryTimerRunning = false;
            retryTimer?.Stop();
            this.discard = true;
            cameraThread.BeginExecute(ExitCamera, null);
        }

        /// <summary>
        /// Last item queued on cameraThread. The flash is driven low and the event handlers are
        /// removed before acquisition stops and the buffers are released, and cameraThread.Finish
        /// comes after camera.Exit.
        /// </summary>
        private void ExitCamera(params object[] parameter)
        {
            camera.IO.Flash.SetMode(FlashMode.ConstantLow);
            camera.EventFrame -= OnFrame;
            camera.EventDeviceRemove -= OnCameraUnPlugged;
            camera.EventDeviceReconnect -= OnCameraPluggedIn;
            camera.Acquisition.Stop(DeviceParameter.Wait);
            camera.Memory.Sequence.ExitImageQueue();
            camera.Memory.Sequence.Clear();
            camera.Exit();
            cameraThread.Finish();
        }

        /// <summary>
        /// Holding the lock makes a handle change wait for any render in progress, so
        /// RenderInternal never switches handles partway through a call.
        /// </summary>
        public void SetDisplayHandle(IntPtr handle)
        {
            lock (renderLock)
            {
                this.displayHandle = handle;
            }
        }

        /// <summary>
        /// Queued without waiting. The ID names an image buffer, such as the one in
        /// CameraFrameEventArgs.MemoryID. Nothing is queued when the camera is disconnected.
        /// </summary>
        public void Render(int memoryID)
        {
            if (IsCameraConnected())
            {
                cameraThread.BeginExecute(RenderInternal, new object[] { memoryID });
            }
        }

        /// <summary>
        /// The handle is checked inside the lock because it may have been cleared after Render
        /// queued this call. The image is fitted to the window.
        /// </summary>
        private void RenderInternal(params object[] parameter)
        {
            lock (renderLock)
            {
                //the displayhandle could have been changed
                if (displayHandle != IntPtr.Zero)
                {

                    var stat = camera.Display.Render((int)parameter[0], displayHandle, DisplayRenderMode.FitToWindow);
                    CheckSuccess(stat);
                }
            }

        }

        /// <summary>
        /// IsOpened becomes true only after Init, and cameraIsPresent is cleared by the remove
        /// event, so both must hold.
        /// </summary>
        public bool IsCameraConnected()
        {
            return this.camera.IsOpened && cameraIsPresent;
        }

        /// <summary>
        /// Handler for the camera's remove event. Acquisition is force-stopped and the capture
        /// status reset, then a disconnected event is raised with the serial number and ID read
        /// from the camera.
        /// </summary>
        private void OnCameraUnPlugged(object sender, EventArgs e)
        {
            this.cameraIsPresent = false;

            camera.Acquisition.Stop(DeviceParameter.Force);
            CheckSuccess(camera.Information.ResetCaptureStatus());
            CheckSuccess(camera.Information.GetCameraInfo(out uEye.Types.CameraInfo info));
            EvtCameraConnectionStateChanged?.Invoke(this, new CameraConnectionEventArgs(false, info.SerialNumber, info.CameraID));
        }

        /// <summary>
        /// Only marks the camera as present and raises a connected event; acquisition is not
        /// restarted here.
        /// </summary>
        private void OnCameraPluggedIn(object sender, EventArgs e)
        {
            this.cameraIsPresent = true;

            CheckSuccess(camera.Information.GetCameraInfo(out uEye.Types.CameraInfo info));
            EvtCameraConnectionStateChanged?.Invoke(this, new CameraConnectionEventArgs(true, info.SerialNumber, info.CameraID));
        }

        /// <summary>
        /// true selects Lo_Hi triggered recording and false selects free-run. The value is used by
        /// the next recording switch, frame processing and the stop methods.
        /// </summary>
        public void EnableTrigger(bool enable)
        {
            this.recordingTriggerMode = enable ? TriggerMode.Lo_Hi : TriggerMode.Off;
        }

        public async Task LoadParameterFileAsync(string parameterFileName)
        {
            await cameraThread.ExecuteAsync(LoadParameterFileInternal, new object[] { parameterFileName });
        }

        /// <summary>
        /// Loads the named file, then runs InitCameraIo again so the flash output is back to low
        /// after the loaded settings. A load error shows as "Error loading parameter file" followed
        /// by the status.
        /// </summary>
        private void LoadParameterFileInternal(params object[] parameter)
        {
            var parameterFileName = (string)parameter[0];
            CheckSuccess(camera.Parameter.Load(parameterFileName), "Error loading parameter file");

            InitCameraIo();
        }

        public async Task SaveCurrentParameterToCameraAsync()
        {
            await cameraThread.ExecuteAsync(SaveParameterFileInternal);
        }

        /// <summary>
        /// Writes the current parameters to the camera, the same set that the parameterless Load in
        /// InitializeAfterSuccessfulInit reads.
        /// </summary>
        private void SaveParameterFileInternal(params object[] parameter)
        {
            CheckSuccess(camera.Parameter.Save(), "Error storing parameters in EEPROM");
        }

        public async Task ResetDefaultParameterAsync()
        {
            await cameraThread.ExecuteAsync(ResetDefaultParameterInternal);
        }

        private void ResetDefaultParameterInternal(params object[] parameter)
        {
            CheckSuccess(camera.Parameter.ResetToDefault(), "Error resetting camera parameters");
        }

        /// <summary>
        /// The flag is stored before queuing, and SetDefaultPixelFormatInternal reads the field
        /// rather than its argument, so the stored field is what takes effect.
        /// </summary>
        public async Task SetDefaultPixelFormatAsync(bool colorCorrection)
        {
            this.hardwareColorCorrection = colorCorrection;
            await cameraThread.ExecuteAsync(SetDefaultPixelFormatInternal, new object[] { this.hardwareColorCorrection });
        }

        /// <summary>
        /// Sets BGR8Packed in every case. With colour correction, the pixel clock is set to 120 and
        /// the hardware 3×3 converter is used; otherwise the camera's default pixel clock and the
        /// software 3×3 converter are used. Virtual, so a subclass may replace this choice.
        /// </summary>
        protected virtual void SetDefaultPixelFormatInternal(params object[] parameter)
        {
                Status stat = camera.PixelFormat.Set(ColorMode.BGR8Packed);
                CheckSuccess(stat);

                if(hardwareColorCorrection)
                {
                    CheckSuccess(camera.Timing.PixelClock.Set(120));
                    stat = camera.Color.Converter.Set(ColorMode.BGR8Packed, ColorConvertMode.Hardware3X3);
                    CheckSuccess(stat);
                }
                else
                {
                    camera.Timing.PixelClock.GetDefault(out int defaultPixelClock);
                    stat = camera.Timing.PixelClock.Set(defaultPixelClock);
                    CheckSuccess(stat);
                    stat = camera.Color.Converter.Set(ColorMode.BGR8Packed, ColorConvertMode.Software3X3);
                    CheckSuccess(stat);
                }
        }

        /// <summary>
        /// Returns true on Success; otherwise it raises EvtError and returns false. A message such
        /// as "Error resetting camera parameters" with a failing status gives that text, a blank
        /// line and the status name; an empty message gives just the status name.
        /// </summary>
        protected bool CheckSuccess(Status stat, string message = "")
        {
            if (stat != Status.Success)
            {
                string msg = message;
                if (!string.IsNullOrEmpty(message))
                {
                    msg += "\r\n\r\n";
                }
                msg += stat.ToString();
                EvtError?.Invoke(this, new CameraErrorEventArgs(msg));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks only cameraIsPresent, not IsOpened, and returns an empty string when the camera
        /// is absent.
        /// </summary>
        public string GetCameraSerialNumber()
        {
            if (this.cameraIsPresent)
            {
                Status stat = camera.Information.GetCameraInfo(out uEye.Types.CameraInfo info);
                CheckSuccess(stat, "GetCameraAboutText");
                return info.SerialNumber;
            }
            return "";

        }

        /// <summary>
        /// Static and independent of any instance; returns the library's count of connected
        /// cameras.
        /// </summary>
        public static int GetNumberOfDevices()
        {
            //get number of available cameras
            Status stat = uEye.Info.Camera.GetNumberOfDevices(out int numCameras);
            return numCameras;

        }

        /// <summary>
        /// Keeps only three models, matched by exact model string and mapped to their enCameraModel
        /// values; any other model is skipped. The bool is the library's in-use flag.
        /// </summary>
        public static Dictionary<CameraInfo, bool> GetAvailableCameras()
        {
            //get list of available cameras
            Status stat = uEye.Info.Camera.GetCameraList(out CameraInformation[] cameraInfoArray);

            Dictionary<CameraInfo, bool> availableCameraInfos = new Dictionary<CameraInfo, bool>();
            foreach (CameraInformation cameraInfo in cameraInfoArray)
            {
                if (cameraInfo.Model == "UI314xCP-C")
                {
                    availableCameraInfos.Add(new CameraInfo(cameraInfo.SerialNumber, cameraInfo.DeviceID, CameraInfo.enCameraModel.UI3140), cameraInfo.InUse);
                }
                else if (cameraInfo.Model == "UI336xCP-NIR")
                {
                    availableCameraInfos.Add(new CameraInfo(cameraInfo.SerialNumber, cameraInfo.DeviceID, CameraInfo.enCameraModel.UI3360NIR), cameraInfo.InUse);
                }
                else if (cameraInfo.Model == "UI324xCP-NIR")
                {
                    availableCameraInfos.Add(new CameraInfo(cameraInfo.SerialNumber, cameraInfo.DeviceID, CameraInfo.enCameraModel.UI3240NIR), cameraInfo.InUse);
                }
            }
            return availableCameraInfos;
        }
        /// <summary>
        /// Each Start adds the static handlers once more and each Stop removes one, so calls must
        /// be paired or the same change is raised more than once.
        /// </summary>
        public static void StartMonitoringCameraConnections()
        {
            uEye.Info.Camera.EventNewDevice += OnNewDevice;
            uEye.Info.Camera.EventDeviceRemoved += OnDeviceRemoved;
        }
        private static void OnDeviceRemoved(object sender, EventArgs e)
        {
            EvtDeviceConnectionStateChanged?.Invoke(sender, e);
        }

        private static void OnNewDevice(object sender, EventArgs e)
        {
            EvtDeviceConnectionStateChanged?.Invoke(sender, e);
        }
        public static void StopMonitoringCameraConnections()
        {
            uEye.Info.Camera.EventNewDevice -= OnNewDevice;
            uEye.Info.Camera.EventDeviceRemoved -= OnDeviceRemoved;
        }

        public static Version GetApiVersion()
        {
            Status stat = uEye.Info.System.GetApiVersion(out Version apiVersion);
            return apiVersion;
        }
    }
}
