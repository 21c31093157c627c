/*
 * Launcher view contract that combines update and common view behavior with selecting launcher
 * cameras.
 */
using System.Collections.Generic;
using Branelor.VideoRecorder.ViewModels;

namespace Branelor.VideoRecorder.Views
{
    public interface ILauncherView : IUpdateView, ICommonView
    {
        void SetSelected(IEnumerable<LauncherCameraViewModel> cameras);
    }
}
