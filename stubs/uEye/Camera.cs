// Stand-in for the IDS uEye camera API: uEye.Camera drives one simulated camera of the setting
// UEYE_STUB_CAMERAS. While capturing it fills its sequence buffers at the set frame rate with a
// moving test image in the set pixel format and AOI size and raises EventFrame; a frame that finds
// no free buffer is counted as missed. Ranges follow the settings, Parameter keeps a copy per
// camera, Display.Render draws nothing. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Branelor.Tools;
using uEye.Defines;
using uEye.Defines.IO;
using uEye.Types;
using ColorMode = uEye.Defines.ColorMode;
using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;

namespace uEye
{
    public class Camera
    {
        /// <summary>
        /// Sensor size, full-frame rate and AOI width step per model; unknown models get the first.
        /// </summary>
        private static readonly Dictionary<string, Tuple<System.Drawing.Size, double, int>> models =
            new Dictionary<string, Tuple<System.Drawing.Size, double, int>>
        {
            { "UI314xCP-C", Tuple.Create(new System.Drawing.Size(1280, 1024), 224.0, 8) },
            { "UI324xCP-NIR", Tuple.Create(new System.Drawing.Size(1280, 1024), 60.0, 4) },
            { "UI336xCP-NIR", Tuple.Create(new System.Drawing.Size(2048, 1088), 152.0, 16) },
        };

        private static readonly System.Drawing.Size[] formatSizes =
        {
            new System.Drawing.Size(2048, 1088), new System.Drawing.Size(1920, 1080), new System.Drawing.Size(1280, 1024),
            new System.Drawing.Size(1280, 960), new System.Drawing.Size(1280, 720), new System.Drawing.Size(1024, 768),
            new System.Drawing.Size(800, 600), new System.Drawing.Size(640, 480)
        };

        private static readonly Dictionary<ColorMode, GdiPixelFormat> pixelFormats = new Dictionary<ColorMode, GdiPixelFormat>
        {
            { ColorMode.BGR8Packed, GdiPixelFormat.Format24bppRgb }, { ColorMode.RGB8Packed, GdiPixelFormat.Format24bppRgb },
            { ColorMode.BGRA8Packed, GdiPixelFormat.Format32bppArgb }, { ColorMode.RGBA8Packed, GdiPixelFormat.Format32bppArgb },
            { ColorMode.BGR565Packed, GdiPixelFormat.Format16bppRgb565 }, { ColorMode.BGR5Packed, GdiPixelFormat.Format16bppRgb555 },
            { ColorMode.Mono10, GdiPixelFormat.Format16bppGrayScale }, { ColorMode.Mono12, GdiPixelFormat.Format16bppGrayScale },
            { ColorMode.Mono16, GdiPixelFormat.Format16bppGrayScale },
        };

        private const int PixelClockMin = 7, PixelClockMax = 474, PixelClockDefault = 86;
        private const int AoiMinWidth = 32, AoiMinHeight = 4, AoiStepY = 2;
        private const double FrameRateMin = 1.0, ExposureMin = 0.02;

        /// <summary>The settings Parameter saves, loads and resets.</summary>
        internal class Settings
        {
            public Rectangle Aoi;
            public ColorMode ColorMode = ColorMode.BGR8Packed;
            public int PixelClock = PixelClockDefault;
            public double FrameRate = 25;
            public double Exposure = 10;
            public int Gain;
            public bool AutoShutter;
            public bool AutoGain;

            public Settings Copy() => (Settings)MemberwiseClone();
        }

        private class Buffer
        {
            public int ID;
            public IntPtr Data;
            public int Width, Height, Pitch;
            public ColorMode ColorMode;
            public bool Filled, Locked, Released;
            public int SequenceID;
            public ImageInfo Info;
        }

        private static readonly HashSet<int> openDevices = new HashSet<int>();
        private static readonly Dictionary<string, Settings> storedSettings = new Dictionary<string, Settings>();

        private readonly object sync = new object();
        private readonly List<Buffer> buffers = new List<Buffer>();
        private readonly List<Buffer> sequence = new List<Buffer>();
        private readonly List<Buffer> filledBuffers = new List<Buffer>();
        private readonly AutoResetEvent frameSignal = new AutoResetEvent(false);
        private Thread eventThread;
        private CameraInformation device;
        private Tuple<System.Drawing.Size, double, int> model;
        private Settings settings;
        private int nextMemoryID = 1, activeMemoryID, nextSequenceIndex, lastSequenceID;
        private bool queueMode, live, present;
        private ulong frameNumber;
        private uint missedFrames;

        public Camera()
        {
            Memory = new MemoryPart(this);
            Acquisition = new AcquisitionPart(this);
            Information = new InformationPart(this);
            Size = new SizePart(this);
            Timing = new TimingPart(this);
            AutoFeatures = new AutoFeaturesPart(this);
            Gain = new GainPart(this);
            IO = new IOPart(this);
            Trigger = new TriggerPart(this);
            PixelFormat = new PixelFormatPart(this);
            Color = new ColorPart(this);
            Parameter = new ParameterPart(this);
            Display = new DisplayPart(this);
        }

        public event EventHandler EventFrame;
        public event EventHandler EventDeviceRemove;
        public event EventHandler EventDeviceReconnect;

        public bool IsOpened { get; private set; }
        public MemoryPart Memory { get; }
        public AcquisitionPart Acquisition { get; }
        public InformationPart Information { get; }
        public SizePart Size { get; }
        public TimingPart Timing { get; }
        public AutoFeaturesPart AutoFeatures { get; }
        public GainPart Gain { get; }
        public IOPart IO { get; }
        public TriggerPart Trigger { get; }
        public PixelFormatPart PixelFormat { get; }
        public ColorPart Color { get; }
        public ParameterPart Parameter { get; }
        public DisplayPart Display { get; }

        internal static bool IsInUse(int deviceID)
        {
            lock (openDevices)
                return openDevices.Contains(deviceID);
        }

        /// <summary>
        /// Opens the camera with the given device ID, combined with DeviceEnumeration.UseDeviceID.
        /// </summary>
        public Status Init(int cameraID)
        {
            // The UseDeviceID flag is masked off and the rest is always matched against device IDs
            // in this stub, whereas the uEye driver reads a value without that flag as a camera ID
            // and takes 0 as the first free camera; here 0 opens nothing unless a device has that
            // device ID.
            int id = cameraID & ~(int)DeviceEnumeration.UseDeviceID;
            CameraInformation[] devices = Info.Camera.Devices();
            int index = Array.FindIndex(devices, d => d.DeviceID == id);
            if (IsOpened || index < 0)
                return Status.CantOpenDevice;
            lock (openDevices)
            {
                if (!openDevices.Add(devices[index].DeviceID))
                    return Status.CantOpenDevice;
            }
            lock (sync)
            {
                device = devices[index];
                model = models.TryGetValue(device.Model, out var m) ? m : models.Values.First();
                settings = DefaultSettings();
                present = true;
                IsOpened = true;
            }
            new Thread(Produce) { IsBackground = true, Name = "uEye frames " + device.SerialNumber }.Start();
            eventThread = new Thread(Deliver) { IsBackground = true, Name = "uEye events " + device.SerialNumber };
            eventThread.Start();
            return Status.Success;
        }

        public Status Exit()
        {
            lock (sync)
            {
                if (!IsOpened)
                    return Status.InvalidCameraHandle;
                IsOpened = false;
                live = false;
                filledBuffers.Clear();
                sequence.Clear();
                foreach (Buffer buffer in buffers.ToArray())
                    Release(buffer);
                Monitor.PulseAll(sync);
            }
            // Like the driver, returns once a frame handler still running has ended.
            if (Thread.CurrentThread != eventThread)
                eventThread.Join(2000);
            lock (openDevices)
                openDevices.Remove(device.DeviceID);
            return Status.Success;
        }

        private Settings DefaultSettings()
        {
            var size = model.Item1;
            return new Settings { Aoi = new Rectangle(0, 0, size.Width, size.Height) };
        }

        private double MaxFrameRate => model.Item2 * model.Item1.Height / settings.Aoi.Height;

        private double MaxExposure => 1000.0 / settings.FrameRate;

        /// <summary>
        /// Like the driver, a new AOI or frame rate sets the exposure to its new maximum.
        /// </summary>
        private void TimingChanged()
        {
            settings.FrameRate = Math.Min(settings.FrameRate, MaxFrameRate);
            settings.Exposure = MaxExposure;
        }

        private Status Locked(Func<Status> action)
        {
            lock (sync)
                return IsOpened ? action() : Status.InvalidCameraHandle;
        }

        private Status Get<T>(Func<T> value, out T result)
        {
            lock (sync)
            {
                result = IsOpened ? value() : default(T);
                return IsOpened ? Status.Success : Status.InvalidCameraHandle;
            }
        }

        #region frames

        /// <summary>
        /// Frame thread: while live, one frame per frame interval on the camera clock; watches the
        /// setting for the camera being unplugged and plugged in again.
        /// </summary>
        private void Produce()
        {
            long due = 0, nextPresenceCheck = 0;
            while (true)
            {
                EventHandler plugEvent = null;
                lock (sync)
                {
                    if (!IsOpened)
                        return;
                    long now = DateTime.UtcNow.Ticks;
                    if (now >= nextPresenceCheck)
                    {
                        nextPresenceCheck = now + 5000000;
                        bool nowPresent = Info.Camera.Devices().Any(d => d.SerialNumber == device.SerialNumber);
                        if (nowPresent != present)
                        {
                            present = nowPresent;
                            live &= present;
                            plugEvent = present ? EventDeviceReconnect : EventDeviceRemove;
                        }
                    }
                    long interval = (long)(1e7 / settings.FrameRate);
                    if (plugEvent == null)
                    {
                        if (!live)
                        {
                            due = 0;
                            Monitor.Wait(sync, 50);
                        }
                        else if (due == 0 || now - due > 10000000)
                        {
                            due = now + interval;
                        }
                        else if (now < due)
                        {
                            Monitor.Wait(sync, (int)Math.Min(50, Math.Max(1, (due - now) / 10000)));
                        }
                        else
                        {
                            CaptureFrame(due);
                            due += interval;
                        }
                    }
                }
                plugEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event thread: frames that arrive while a handler still runs share one EventFrame.
        /// </summary>
        private void Deliver()
        {
            while (IsOpened)
            {
                if (frameSignal.WaitOne(100) && IsOpened)
                    EventFrame?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Fills the next free sequence buffer (neither filled nor locked) or counts the frame as
        /// missed. Called with sync held.
        /// </summary>
        private void CaptureFrame(long tick)
        {
            frameNumber++;
            Buffer buffer = null;
            for (int i = 0; i < sequence.Count && buffer == null; i++)
            {
                int index = (nextSequenceIndex + i) % sequence.Count;
                if (!sequence[index].Filled && !sequence[index].Locked)
                {
                    buffer = sequence[index];
                    nextSequenceIndex = index + 1;
                }
            }
            if (buffer == null)
            {
                missedFrames++;
                return;
            }
            DrawTestImage(buffer);
            buffer.Info = new ImageInfo { FrameNumber = frameNumber, TimestampTick = (ulong)tick, TimestampSystem = DateTime.Now };
            if (queueMode)
            {
                buffer.Filled = true;
                filledBuffers.Add(buffer);
                Monitor.PulseAll(sync);
            }
            frameSignal.Set();
        }

        /// <summary>
        /// Vertical stripes that move right by 4 pixels a frame, crossed by a bright bar that
        /// moves down by 2 lines a frame.
        /// </summary>
        private void DrawTestImage(Buffer buffer)
        {
            int bytesPerPixel = buffer.Pitch / buffer.Width;
            byte[] stripes = new byte[buffer.Pitch];
            byte[] bar = new byte[buffer.Pitch];
            for (int x = 0; x < buffer.Width * bytesPerPixel; x++)
            {
                int pixel = x / bytesPerPixel;
                stripes[x] = (byte)((pixel + (int)frameNumber * 4) % 256 ^ (x % bytesPerPixel) * 85);
                bar[x] = 230;
            }
            for (int y = 0; y < buffer.Height; y++)
            {
                bool onBar = (y - (int)frameNumber * 2 % buffer.Height + buffer.Height) % buffer.Height < 16;
                Marshal.Copy(onBar ? bar : stripes, 0, buffer.Data + y * buffer.Pitch, buffer.Pitch);
            }
        }

        private void Release(Buffer buffer)
        {
            buffers.Remove(buffer);
            sequence.Remove(buffer);
            filledBuffers.Remove(buffer);
            if (buffer.Locked)
            {
                // Freed on Unlock, as the caller still reads it.
                buffer.Released = true;
                buffers.Add(buffer);
            }
            else
            {
                Marshal.FreeHGlobal(buffer.Data);
            }
        }

        #endregion

        public class MemoryPart
        {
            private readonly Camera c;
            internal MemoryPart(Camera camera) { c = camera; Sequence = new SequencePart(camera); }

            public SequencePart Sequence { get; }

            /// <summary>Allocates an image buffer of the current AOI size and pixel format.</summary>
            public Status Allocate(out int memoryID, bool setAsActive)
            {
                lock (c.sync)
                {
                    memoryID = 0;
                    if (!c.IsOpened)
                        return Status.InvalidCameraHandle;
                    int width = c.settings.Aoi.Width, height = c.settings.Aoi.Height;
                    int pitch = (width * Image.GetPixelFormatSize(pixelFormats[c.settings.ColorMode]) / 8 + 3) & ~3;
                    // One spare line: libgdiplus reads a few bytes past the last pixel of 24-bit images.
                    var buffer = new Buffer
                    {
                        ID = c.nextMemoryID++, Width = width, Height = height, Pitch = pitch,
                        ColorMode = c.settings.ColorMode, Data = Marshal.AllocHGlobal(pitch * (height + 1))
                    };
                    c.buffers.Add(buffer);
                    memoryID = buffer.ID;
                    if (setAsActive)
                        c.activeMemoryID = buffer.ID;
                    return Status.Success;
                }
            }

            public Status Free(int[] memoryIDs)
            {
                return c.Locked(() =>
                {
                    foreach (Buffer buffer in c.buffers.Where(b => memoryIDs.Contains(b.ID) && !b.Released).ToArray())
                        c.Release(buffer);
                    return Status.Success;
                });
            }

            public Status GetList(out int[] memoryIDs)
            {
                return c.Get(() => c.buffers.Where(b => !b.Released).Select(b => b.ID).ToArray(), out memoryIDs);
            }

            public Status GetActive(out int memoryID) => c.Get(() => c.activeMemoryID, out memoryID);

            public Status GetWidth(int memoryID, out int width) => c.Get(() => Find(memoryID)?.Width ?? 0, out width);

            public Status GetHeight(int memoryID, out int height) => c.Get(() => Find(memoryID)?.Height ?? 0, out height);

            /// <summary>
            /// A bitmap on the buffer's own memory, valid while the buffer is locked.
            /// </summary>
            public Status CopyToBitmap(int memoryID, out Bitmap bitmap)
            {
                // In this stub the bitmap wraps the buffer's own memory rather than holding a copy
                // as the library's CopyToBitmap does, so a later frame written into the same
                // buffer changes the bitmap's pixels.
                lock (c.sync)
                {
                    Buffer buffer = Find(memoryID);
                    bitmap = buffer == null ? null
                        : new Bitmap(buffer.Width, buffer.Height, buffer.Pitch, pixelFormats[buffer.ColorMode], buffer.Data);
                    return buffer == null ? Status.InvalidParameter : Status.Success;
                }
            }

            private Buffer Find(int memoryID) => c.buffers.FirstOrDefault(b => b.ID == memoryID);
        }

        public class SequencePart
        {
            private readonly Camera c;
            internal SequencePart(Camera camera) { c = camera; }

            public Status Add(int memoryID)
            {
                return c.Locked(() =>
                {
                    Buffer buffer = c.buffers.FirstOrDefault(b => b.ID == memoryID && !b.Released);
                    if (buffer == null || c.sequence.Contains(buffer))
                        return Status.InvalidParameter;
                    c.sequence.Add(buffer);
                    // Unique per camera, so a buffer still locked from a cleared sequence is told apart.
                    buffer.SequenceID = ++c.lastSequenceID;
                    return Status.Success;
                });
            }

            public Status Clear()
            {
                return c.Locked(() =>
                {
                    c.sequence.Clear();
                    c.filledBuffers.ForEach(b => b.Filled = false);
                    c.filledBuffers.Clear();
                    c.nextSequenceIndex = 0;
                    return Status.Success;
                });
            }

            public Status InitImageQueue() => c.Locked(() => { c.queueMode = true; return Status.Success; });

            public Status ExitImageQueue()
            {
                return c.Locked(() =>
                {
                    c.queueMode = false;
                    c.filledBuffers.ForEach(b => b.Filled = false);
                    c.filledBuffers.Clear();
                    return Status.Success;
                });
            }

            /// <summary>
            /// Takes the oldest filled buffer and locks it, waiting up to timeout ms for one.
            /// </summary>
            public Status WaitForNextImage(int timeout, out int memoryID, out int sequenceID)
            {
                lock (c.sync)
                {
                    memoryID = 0;
                    sequenceID = 0;
                    DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
                    while (c.filledBuffers.Count == 0 && DateTime.UtcNow < end)
                        Monitor.Wait(c.sync, end - DateTime.UtcNow);
                    if (c.filledBuffers.Count == 0)
                        return c.IsOpened ? Status.TimedOut : Status.InvalidCameraHandle;
                    Buffer buffer = c.filledBuffers[0];
                    c.filledBuffers.RemoveAt(0);
                    buffer.Filled = false;
                    buffer.Locked = true;
                    memoryID = buffer.ID;
                    sequenceID = buffer.SequenceID;
                    return Status.Success;
                }
            }

            public Status Unlock(int sequenceID)
            {
                lock (c.sync)
                {
                    Buffer buffer = c.buffers.FirstOrDefault(b => b.Locked && b.SequenceID == sequenceID);
                    if (buffer == null)
                        return Status.InvalidParameter;
                    buffer.Locked = false;
                    if (buffer.Released)
                    {
                        c.buffers.Remove(buffer);
                        Marshal.FreeHGlobal(buffer.Data);
                    }
                    return Status.Success;
                }
            }
        }

        public class AcquisitionPart
        {
            private readonly Camera c;
            internal AcquisitionPart(Camera camera) { c = camera; }

            /// <summary>
            /// Live capture; in trigger mode the simulated trigger input pulses at the set rate.
            /// </summary>
            public Status Capture(DeviceParameter parameter = DeviceParameter.DontWait)
            {
                return c.Locked(() =>
                {
                    if (!c.present)
                        return Status.NoSuccess;
                    c.live = true;
                    Monitor.PulseAll(c.sync);
                    return Status.Success;
                });
            }

            public Status Stop(DeviceParameter parameter)
            {
                return c.Locked(() => { c.live = false; return Status.Success; });
            }

            /// <summary>One frame now; ends live capture.</summary>
            public Status Freeze()
            {
                return c.Locked(() =>
                {
                    if (!c.present)
                        return Status.NoSuccess;
                    c.live = false;
                    c.CaptureFrame(DateTime.UtcNow.Ticks);
                    return Status.Success;
                });
            }
        }

        public class InformationPart
        {
            private readonly Camera c;
            internal InformationPart(Camera camera) { c = camera; }

            public Status GetCameraInfo(out CameraInfo info)
            {
                // BoardType is a fixed text in this stub, whatever the device, while the library
                // reports the camera's own data.
                return c.Get(() => new CameraInfo { SerialNumber = c.device.SerialNumber, BoardType = "USB3", CameraID = c.device.DeviceID }, out info);
            }

            /// <summary>
            /// Returns a DeviceInformation with nothing filled in, where the library reads the
            /// device's data.
            /// </summary>
            public Status GetDeviceInfo(out DeviceInformation info) => c.Get(() => new DeviceInformation(), out info);

            public Status GetSensorInfo(out SensorInfo info) => c.Get(() => new SensorInfo { SensorName = c.device.Model }, out info);

            public Status GetCaptureStatus(out CaptureStatus status)
            {
                return c.Get(() =>
                {
                    // Only the driver's OutOfBuffer counter is set, from the frames CaptureFrame
                    // found no free sequence buffer for; every other counter the library reports
                    // stays at its default in this stub.
                    var captureStatus = new CaptureStatus();
                    captureStatus.Driver.OutOfBuffer = c.missedFrames;
                    return captureStatus;
                }, out status);
            }

            public Status ResetCaptureStatus() => c.Locked(() => { c.missedFrames = 0; return Status.Success; });

            public Status GetImageInfo(int memoryID, out ImageInfo info)
            {
                return c.Get(() => c.buffers.FirstOrDefault(b => b.ID == memoryID)?.Info ?? new ImageInfo(), out info);
            }
        }

        public class SizePart
        {
            internal SizePart(Camera camera) { ImageFormat = new ImageFormatPart(camera); AOI = new AOIPart(camera); }

            public ImageFormatPart ImageFormat { get; }
            public AOIPart AOI { get; }
        }

        public class ImageFormatPart
        {
            private readonly Camera c;
            internal ImageFormatPart(Camera camera) { c = camera; }

            /// <summary>The listed sizes the sensor holds.</summary>
            public Status GetList(out ImageFormatInfo[] formatList)
            {
                return c.Get(() => formatSizes
                    .Select((size, index) => new ImageFormatInfo { FormatID = index + 1, Size = size })
                    .Where(f => f.Size.Width <= c.model.Item1.Width && f.Size.Height <= c.model.Item1.Height)
                    .ToArray(), out formatList);
            }

            /// <summary>Sets the format's size as an AOI centred on the sensor.</summary>
            public Status Set(uint formatID)
            {
                return c.Locked(() =>
                {
                    GetList(out ImageFormatInfo[] formats);
                    if (!formats.Any(f => f.FormatID == formatID))
                        return Status.InvalidParameter;
                    var size = formats.First(f => f.FormatID == formatID).Size;
                    int x = (c.model.Item1.Width - size.Width) / 2, y = (c.model.Item1.Height - size.Height) / 2;
                    c.settings.Aoi = new Rectangle(x - x % c.model.Item3, y - y % AoiStepY, size.Width, size.Height);
                    c.TimingChanged();
                    return Status.Success;
                });
            }
        }

        public class AOIPart
        {
            private readonly Camera c;
            internal AOIPart(Camera camera) { c = camera; }

            public Status GetSizeRange(out Range<int> width, out Range<int> height)
            {
                Status status = c.Get(() => new Range<int>(AoiMinWidth, c.model.Item1.Width, c.model.Item3), out width);
                c.Get(() => new Range<int>(AoiMinHeight, c.model.Item1.Height, AoiStepY), out height);
                return status;
            }

            /// <summary>
            /// Position and size must lie on the step grid and inside the sensor.
            /// </summary>
            public Status Set(int x, int y, int width, int height)
            {
                return c.Locked(() =>
                {
                    int stepX = c.model.Item3;
                    var sensor = c.model.Item1;
                    if (x < 0 || y < 0 || width < AoiMinWidth || height < AoiMinHeight || x + width > sensor.Width
                        || y + height > sensor.Height || x % stepX != 0 || width % stepX != 0 || y % AoiStepY != 0 || height % AoiStepY != 0)
                        return Status.InvalidParameter;
                    c.settings.Aoi = new Rectangle(x, y, width, height);
                    c.TimingChanged();
                    return Status.Success;
                });
            }
        }

        public class TimingPart
        {
            internal TimingPart(Camera camera)
            {
                Exposure = new ExposurePart(camera);
                Framerate = new FrameratePart(camera);
                PixelClock = new PixelClockPart(camera);
            }

            public ExposurePart Exposure { get; }
            public FrameratePart Framerate { get; }
            public PixelClockPart PixelClock { get; }
        }

        public class ExposurePart
        {
            private readonly Camera c;
            internal ExposurePart(Camera camera) { c = camera; }

            public Status Get(out double exposure) => c.Get(() => c.settings.Exposure, out exposure);

            /// <summary>In ms, kept within the range; the maximum is one frame interval.</summary>
            public Status Set(double exposure)
            {
                return c.Locked(() =>
                {
                    if (exposure <= 0)
                        return Status.InvalidParameter;
                    c.settings.Exposure = Math.Min(Math.Max(exposure, ExposureMin), c.MaxExposure);
                    return Status.Success;
                });
            }

            public Status GetRange(out double minimum, out double maximum, out double increment)
            {
                increment = 0.01;
                minimum = ExposureMin;
                return c.Get(() => c.MaxExposure, out maximum);
            }
        }

        public class FrameratePart
        {
            private readonly Camera c;
            internal FrameratePart(Camera camera) { c = camera; }

            public Status Get(out double frameRate) => c.Get(() => c.settings.FrameRate, out frameRate);

            /// <summary>Kept within the range, which narrows as the AOI grows taller.</summary>
            public Status Set(double frameRate)
            {
                return c.Locked(() =>
                {
                    if (frameRate <= 0)
                        return Status.InvalidParameter;
                    c.settings.FrameRate = Math.Max(frameRate, FrameRateMin);
                    c.TimingChanged();
                    return Status.Success;
                });
            }

            public Status GetFrameRateRange(out double minimum, out double maximum, out double increment)
            {
                minimum = FrameRateMin;
                increment = 0.01;
                return c.Get(() => c.MaxFrameRate, out maximum);
            }
        }

        public class PixelClockPart
        {
            private readonly Camera c;
            internal PixelClockPart(Camera camera) { c = camera; }

            public Status Set(int pixelClock)
            {
                // In this stub the clock is only stored: MaxFrameRate and MaxExposure do not
                // depend on it, whereas on a uEye camera the pixel clock bounds the frame rate
                // range.
                return c.Locked(() =>
                {
                    if (pixelClock < PixelClockMin || pixelClock > PixelClockMax)
                        return Status.InvalidParameter;
                    c.settings.PixelClock = pixelClock;
                    return Status.Success;
                });
            }

            public Status GetDefault(out int pixelClock) => c.Get(() => PixelClockDefault, out pixelClock);

            public Status GetRange(out Range<int> range) => c.Get(() => new Range<int>(PixelClockMin, PixelClockMax, 1), out range);
        }

        public class AutoFeaturesPart
        {
            internal AutoFeaturesPart(Camera camera) { Software = new SoftwarePart(camera); }

            public SoftwarePart Software { get; }
        }

        public class SoftwarePart
        {
            internal SoftwarePart(Camera camera)
            {
                Shutter = new AutoPart(camera, (s, on) => s.AutoShutter = on, s => s.AutoShutter);
                Gain = new AutoPart(camera, (s, on) => s.AutoGain = on, s => s.AutoGain);
            }

            public AutoPart Shutter { get; }
            public AutoPart Gain { get; }
        }

        public class AutoPart
        {
            private readonly Camera c;
            private readonly Action<Settings, bool> set;
            private readonly Func<Settings, bool> get;
            internal AutoPart(Camera camera, Action<Settings, bool> set, Func<Settings, bool> get) { c = camera; this.set = set; this.get = get; }

            public bool Enabled
            {
                get { lock (c.sync) return c.IsOpened && get(c.settings); }
            }

            /// <summary>
            /// In this stub the flag is only stored and neither exposure nor gain ever changes,
            /// unlike the uEye software auto features, which adjust them from the captured images.
            /// </summary>
            public Status SetEnable(bool enable) => c.Locked(() => { set(c.settings, enable); return Status.Success; });
        }

        public class GainPart
        {
            internal GainPart(Camera camera) { Hardware = new HardwarePart(camera); }

            public HardwarePart Hardware { get; }
        }

        public class HardwarePart
        {
            internal HardwarePart(Camera camera) { Scaled = new ScaledPart(camera); }

            public ScaledPart Scaled { get; }
        }

        public class ScaledPart
        {
            private readonly Camera c;
            internal ScaledPart(Camera camera) { c = camera; }

            /// <summary>0 to 100.</summary>
            public Status SetMaster(int gain)
            {
                return c.Locked(() =>
                {
                    if (gain < 0 || gain > 100)
                        return Status.InvalidParameter;
                    c.settings.Gain = gain;
                    return Status.Success;
                });
            }

            public Status GetMaster(out int gain) => c.Get(() => c.settings.Gain, out gain);
        }

        public class IOPart
        {
            internal IOPart(Camera camera) { Flash = new FlashPart(camera); }

            public FlashPart Flash { get; }
        }

        public class FlashPart
        {
            private readonly Camera c;
            internal FlashPart(Camera camera) { c = camera; }

            /// <summary>The output line is not simulated.</summary>
            public Status SetMode(FlashMode flashMode) => c.Locked(() => Status.Success);
        }

        public class TriggerPart
        {
            private readonly Camera c;
            internal TriggerPart(Camera camera) { c = camera; }

            /// <summary>The trigger input pulses at the set frame rate, so the mode changes nothing.</summary>
            public Status Set(TriggerMode triggerMode) => c.Locked(() => Status.Success);
        }

        public class PixelFormatPart
        {
            private readonly Camera c;
            internal PixelFormatPart(Camera camera) { c = camera; }

            /// <summary>Buffers allocated afterwards take the new format.</summary>
            public Status Set(ColorMode colorMode) => c.Locked(() => { c.settings.ColorMode = colorMode; return Status.Success; });

            public Status Get(out ColorMode colorMode) => c.Get(() => c.settings.ColorMode, out colorMode);
        }

        public class ColorPart
        {
            internal ColorPart(Camera camera) { Converter = new ConverterPart(camera); }

            public ConverterPart Converter { get; }
        }

        public class ConverterPart
        {
            private readonly Camera c;
            internal ConverterPart(Camera camera) { c = camera; }

            public Status Set(ColorMode colorMode, ColorConvertMode convertMode)
            {
                // Both arguments are ignored in this stub, so the color conversion never changes,
                // unlike the library, which sets the converter used for the given color mode.
                return c.Locked(() => Status.Success);
            }
        }

        public class ParameterPart
        {
            private readonly Camera c;
            internal ParameterPart(Camera camera) { c = camera; }

            /// <summary>Keeps a copy of the settings for this camera (the EEPROM).</summary>
            public Status Save()
            {
                // The copy sits in a static dictionary keyed by serial number and lasts only while
                // the process runs, unlike the camera's EEPROM, which keeps it across restarts.
                return c.Locked(() =>
                {
                    lock (storedSettings)
                        storedSettings[c.device.SerialNumber] = c.settings.Copy();
                    return Status.Success;
                });
            }

            /// <summary>Loads the copy Save kept; without one the settings stay.</summary>
            public Status Load()
            {
                return c.Locked(() =>
                {
                    lock (storedSettings)
                    {
                        if (storedSettings.TryGetValue(c.device.SerialNumber, out Settings stored))
                            c.settings = stored.Copy();
                    }
                    return Status.Success;
                });
            }

            /// <summary>
            /// Reads a uEye parameter file: AOI ([Image size] Start X, Start Y, Width, Height),
            /// [Timing] Pixelclock, Framerate and Exposure, [Gain] Master. Keys it lacks stay.
            /// </summary>
            public Status Load(string fileName)
            {
                IniFileHandler ini;
                try
                {
                    ini = new IniFileHandler(fileName);
                }
                catch (Exception)
                {
                    return Status.NoSuccess;
                }
                lock (c.sync)
                {
                    if (!c.IsOpened)
                        return Status.InvalidCameraHandle;
                    Rectangle aoi = c.settings.Aoi;
                    Status status = c.Size.AOI.Set(Read(ini, "Image size", "Start X", aoi.X), Read(ini, "Image size", "Start Y", aoi.Y),
                        Read(ini, "Image size", "Width", aoi.Width), Read(ini, "Image size", "Height", aoi.Height));
                    Status[] more =
                    {
                        c.Timing.PixelClock.Set(Read(ini, "Timing", "Pixelclock", c.settings.PixelClock)),
                        c.Timing.Framerate.Set(Read(ini, "Timing", "Framerate", c.settings.FrameRate)),
                        c.Timing.Exposure.Set(Read(ini, "Timing", "Exposure", c.settings.Exposure)),
                        c.Gain.Hardware.Scaled.SetMaster(Read(ini, "Gain", "Master", c.settings.Gain)),
                    };
                    return more.Prepend(status).FirstOrDefault(s => s != Status.Success);
                }
            }

            private static T Read<T>(IniFileHandler ini, string section, string key, T current)
            {
                string text = ini.GetString(section, key, null);
                return text == null ? current : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }

            public Status ResetToDefault() => c.Locked(() => { c.settings = c.DefaultSettings(); return Status.Success; });
        }

        public class DisplayPart
        {
            private readonly Camera c;
            internal DisplayPart(Camera camera) { c = camera; }

            /// <summary>Draws nothing: the renderer is not simulated.</summary>
            public Status Render(int memoryID, IntPtr windowHandle, DisplayRenderMode mode) => c.Locked(() => Status.Success);
        }
    }
}
