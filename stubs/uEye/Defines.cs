// Stand-in for the IDS uEye camera API: the enumerations of uEye.Defines and uEye.Defines.IO.
// Only the members the project calls.
namespace uEye.Defines
{
    public enum Status
    {
        NoSuccess = -1,
        Success = 0,
        InvalidCameraHandle = 1,
        CantOpenDevice = 3,
        TimedOut = 122,
        InvalidParameter = 125
    }

    /// <summary>
    /// Numbered 0 to 8 in order here, unlike the colour-mode codes of the uEye API.
    /// </summary>
    public enum ColorMode
    {
        BGR8Packed,
        RGB8Packed,
        BGRA8Packed,
        RGBA8Packed,
        BGR565Packed,
        BGR5Packed,
        Mono10,
        Mono12,
        Mono16
    }

    public enum ColorConvertMode
    {
        Default,
        Software3X3,
        Hardware3X3
    }

    public enum DeviceEnumeration
    {
        UseDeviceID = 0x8000
    }

    public enum DeviceParameter
    {
        Wait,
        DontWait,
        Force
    }

    public enum TriggerMode
    {
        Off,
        Lo_Hi
    }

    public enum DisplayRenderMode
    {
        FitToWindow
    }
}

namespace uEye.Defines.IO
{
    public enum FlashMode
    {
        ConstantLow,
        ConstantHigh
    }
}
