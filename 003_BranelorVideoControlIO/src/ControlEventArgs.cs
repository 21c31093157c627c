using System;

using Branelor.VideoControl.Settings;

namespace Branelor.VideoControl.IO
{
    /// <summary>
    /// Event data of an error reported by a camera control.
    /// </summary>
    public class ControlErrorEventArgs : EventArgs
    {
        public ControlErrorEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }

    /// <summary>
    /// Event data of a processed frame: its camera, time stamp, the elapsed time since the first
    /// frame as text, its number and the frames lost since the previous one.
    /// </summary>
    public class ControlFrameEventArgs : EventArgs
    {
        public ControlFrameEventArgs(CameraInfo camera, DateTime timestamp, string elapsedTime, int frameNumber, int errorsSinceLastFrame)
        {
            Camera = camera;
            Timestamp = timestamp;
            ElapsedTime = elapsedTime;
            FrameNumber = frameNumber;
            ErrorsSinceLastFrame = errorsSinceLastFrame;
        }

        public CameraInfo Camera { get; }
        public DateTime Timestamp { get; }
        public string ElapsedTime { get; }
        public int FrameNumber { get; }
        public int ErrorsSinceLastFrame { get; }
    }

    /// <summary>
    /// Event data of a camera that connected or disconnected; IsStartup marks the connection made
    /// by the first initialization.
    /// </summary>
    public class ControlCameraConnectionStateEventArgs : EventArgs
    {
        public ControlCameraConnectionStateEventArgs(CameraInfo camera, bool connected, bool isStartup)
        {
            Camera = camera;
            Connected = connected;
            IsStartup = isStartup;
        }

        public CameraInfo Camera { get; }
        public bool Connected { get; }
        public bool IsStartup { get; }
    }
}
