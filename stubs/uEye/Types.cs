// Stand-in for the IDS uEye camera API: the value types of uEye.Types. Only the members the
// project calls.
using System;
using System.Drawing;

namespace uEye.Types
{
    public class Range<T> where T : IComparable<T>
    {
        public Range(T minimum, T maximum, T increment)
        {
            Minimum = minimum;
            Maximum = maximum;
            Increment = increment;
        }

        public T Minimum { get; }
        public T Maximum { get; }
        public T Increment { get; }

        public bool ContainsValue(T value)
        {
            return value.CompareTo(Minimum) >= 0 && value.CompareTo(Maximum) <= 0;
        }
    }

    public struct CameraInfo
    {
        public string SerialNumber;
        public string BoardType;
        public int CameraID;
    }

    public struct CameraInformation
    {
        public string SerialNumber;
        public string Model;
        public int DeviceID;
        public bool InUse;
    }

    public struct DeviceInformation
    {
    }

    public struct SensorInfo
    {
        public string SensorName;
    }

    public struct ImageFormatInfo
    {
        public int FormatID;
        public Size Size;
    }

    public struct ImageInfo
    {
        public ulong FrameNumber;
        /// <summary>Camera time of the frame in units of 1e-7 s.</summary>
        public ulong TimestampTick;
        public DateTime TimestampSystem;
    }

    /// <summary>
    /// Capture errors since the last reset; the stand-in counts a frame that finds no free
    /// sequence buffer under Driver.OutOfBuffer.
    /// </summary>
    public class CaptureStatus
    {
        public class UsbErrors { public uint TransferFailed; }
        public class DriverErrors { public uint DeviceNotReady; public uint OutOfBuffer; }
        public class ApiErrors { public uint ConversionFailed; public uint ImageLocked; public uint NoDestMem; }
        public class DeviceErrors { public uint FrameCaptureFailed; public uint MissedImages; public uint Timeout; }

        public UsbErrors Usb { get; } = new UsbErrors();
        public DriverErrors Driver { get; } = new DriverErrors();
        public ApiErrors Api { get; } = new ApiErrors();
        public DeviceErrors Device { get; } = new DeviceErrors();

        public uint Total => Usb.TransferFailed + Driver.DeviceNotReady + Driver.OutOfBuffer + Api.ConversionFailed
            + Api.ImageLocked + Api.NoDestMem + Device.FrameCaptureFailed + Device.MissedImages + Device.Timeout;
    }
}
