/*
 * Applies the 3360 NIR model's pixel format by overriding the base camera interface. It uses
 * BGR8Packed and chooses pixel clock and colour conversion by hardwareColorCorrection.
 */
namespace Branelor.VideoControl.IO
{
  internal class IDSCamera3360NIRInterface : IDSCamera3140Interface
  {
    public IDSCamera3360NIRInterface()
    {
      CameraModel = Branelor.VideoControl.Settings.CameraInfo.enCameraModel.UI3360NIR;
    }

    protected override void SetDefaultPixelFormatInternal(params object[] parameter)
    {
      CheckSuccess(camera.PixelFormat.Set(uEye.Defines.ColorMode.BGR8Packed), "");

      // With hardware correction the pixel clock is set to 120 and the hardware 3x3 converter is
      // used. Without it, the camera's default clock and converter are used.
      if (hardwareColorCorrection)
      {
        CheckSuccess(camera.Timing.PixelClock.Set(120), "");
        CheckSuccess(camera.Color.Converter.Set(uEye.Defines.ColorMode.BGR8Packed, uEye.Defines.ColorConvertMode.Hardware3X3), "");
      } else
      {
        int defaultPixelClock;

        camera.Timing.PixelClock.GetDefault(out defaultPixelClock);
        CheckSuccess(camera.Timing.PixelClock.Set(defaultPixelClock), "");
        CheckSuccess(camera.Color.Converter.Set(uEye.Defines.ColorMode.BGR8Packed, uEye.Defines.ColorConvertMode.Default), "");
      }
    }
  }
}
