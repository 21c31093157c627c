/*
 * Read-only view-model state for a video window: whether recording has started and which cameras
 * are shown.
 */
using System.Collections.Generic;
using System.Windows;
using Branelor.VideoControl.Settings;

namespace Branelor.VideoRecorder.ViewModels
{
    internal interface IVideoWindowViewModel
    {
        bool RecordingIsStarted { get; }

        List<CameraInfo> Cameras { get; }
    }

    /// <summary>
    /// Arrangement modes for several video panels, either uniform or zoomed.
    /// </summary>
    internal enum enMultiVideoLayout
    {
        Uniform,
        Zoom
    }
}
