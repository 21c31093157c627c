using System;
using System.Drawing;
using System.Collections.Generic;

using uEye;
using uEye.Defines;
using uEye.Types;

using Branelor.VideoControl.Settings;
using Branelor.Tools;
using CameraInfo = Branelor.VideoControl.Settings.CameraInfo;


namespace Branelor.VideoControl.IO
{
    /// <summary>
    /// This IDS camera interface is for UI3240NIR directly derived from IDSCamera3140Interface
    ///  it is needed for calculating max exposure time during triggered recording.
    /// </summary>
    internal class IDSCamera3240NIRInterface : IDSCamera3140Interface
    {
        /// <summary>
        /// This constructor uses base classes constructor and sets the camera model (this is always UI3240ML-NIR).
        /// </summary>
        public IDSCamera3240NIRInterface() : base() 
        {
            // Every instance reports UI3240NIR, so callers that pick behaviour by model treat it
            // as this camera and not as the 3140 base.
            CameraModel = CameraInfo.enCameraModel.UI3240NIR;
        }
        /// <summary>
        /// Sets default pixel format for an UI3240NIR.
        /// </summary>
        /// <param name="parameter">an array containing more than one (null) arguments.the couse, the array length is needed to indicate
        /// whether hardware color correction (a bayer format) is requested or not.</param>
		protected override void SetDefaultPixelFormatInternal(params object[] parameter)
        {
            
            this.CheckSuccess(this.camera.PixelFormat.Set(ColorMode.BGR8Packed), "");
            Range<int> pixelClock;

            // The pixel clock range is read from the camera so that its maximum can be set in both
            // branches below.
            this.camera.Timing.PixelClock.GetRange(out pixelClock);

            if (this.hardwareColorCorrection)
            {
                this.CheckSuccess(this.camera.Timing.PixelClock.Set(pixelClock.Maximum), "");
                // Only the colour converter mode depends on the hardwareColorCorrection flag. The
                // output pixel format is always BGR8Packed.
                this.CheckSuccess(this.camera.Color.Converter.Set(ColorMode.BGR8Packed, ColorConvertMode.Hardware3X3), "");
            }
            else
            {
                this.CheckSuccess(this.camera.Timing.PixelClock.Set(pixelClock.Maximum), "");
                this.CheckSuccess(this.camera.Color.Converter.Set(ColorMode.BGR8Packed, ColorConvertMode.Default), "");
            }
        }

        /// <summary>
        /// The dictionaries for calculating maximum exposure times during record trigger mode.
        /// </summary>
        internal static Dictionary<int, Dictionary<int, double>> MaxExposuresForSafeTriggering = new Dictionary<int, Dictionary<int, double>>()
        {
            {
                10, new Dictionary<int, double>()
                {
                    {640 * 480, -1}, {800 * 600, -1}, {786432, -1}, {921600, -1}, {1310720, -1}
                }
            },
            {
                20, new Dictionary<int, double>()
                {
                    {640 * 480, 34.2}, {800 * 600, 40}, {786432, 37.2}, {921600, 38.1}, {1310720, 33.2}
                }
            },
            {
                25, new Dictionary<int, double>()
                {
                    {640 * 480, 24.25}, {800 * 600, 29.9}, {786432, 27.3}, {921600, 28}, {1310720, 23.3}
                }
            },
            {
                40, new Dictionary<int, double>()
                {
                    {640 * 480, 9.3}, {800 * 600, 15}, {786432, 12.3}, {921600, 13.1}, {1310720, 8.2}
                }
            },
            {
                50, new Dictionary<int, double>()
                {
                    {640 * 480, 4.3}, {800 * 600, 10}, {786432, 7.4}, {921600, 8}, {1310720, 3.28}
                }
            }
        };
        /// <summary>
        /// Gets the maximum exposure time for the current frame rate.
        /// </summary>
        /// <param name="resolution"></param>
        /// <returns></returns>
        public override double GetMaxExposureTime(Size resolution)
        {
            double maxExposure = base.GetMaxExposureTime(resolution);
            // The frame rate is rounded to the nearest whole number because the table keys are
            // integers. For example, 24.6 fps becomes 25.
            int fps = (int)Math.Round(GetFramerate());
            if (this.recordingIsRunning && this.recordingTriggerMode != TriggerMode.Off)
            {
                // While a triggered recording is running, the offset is subtracted from the
                // rounded rate before the lookup. Outside recording, or with the trigger off, the
                // unchanged rate is used.
                fps = fps - VideoControlSettings.FrameRateOffsetForTriggeredRecording;
            }
            // Any frame rate that has no row in the table keeps the base maximum unchanged.
            if (MaxExposuresForSafeTriggering.ContainsKey(fps))
            {
                // Resolutions are matched by pixel count only, so two sizes with the same area
                // share an entry. For example, 640x480 gives 307200.
                int resolutionInPix = resolution.Width * resolution.Height;
                if (MaxExposuresForSafeTriggering[fps].ContainsKey(resolutionInPix))
                {
                    // if maximum exposure is not defined, 
                    // it cannot be determined by now and returns the original max value. 
                    if (MaxExposuresForSafeTriggering[fps][resolutionInPix] < 0)
                    {
                        // A negative entry means there is no cap for this combination. All
                        // resolutions at 10 fps fall into this case.
                        return maxExposure;
                    } 
                    else 
                    {
                        // The table value can only lower the base maximum, never raise it. For
                        // example, at 25 fps and 640x480 with a base maximum of 40 ms, the result
                        // is 24.25 ms.
                        maxExposure = Math.Min(maxExposure, MaxExposuresForSafeTriggering[fps][resolutionInPix]);    
                    }                
                }                
            }
            return maxExposure;
        }
    }
}
