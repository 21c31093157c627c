/*
 * Contract for a video view that exposes its native window handle and its connection-state
 * display.
 */
using System;

namespace Branelor.VideoRecorder.Views
{
    internal interface IVideoView
    {
        IntPtr GetHandle();

        void ChangeConnectionDisplay(bool connected);
    }
}
