using System;
using System.Collections.Generic;
using Branelor.VideoControl.Settings;
using Branelor.VideoRecorder.Controls;
using WpfTools.MVVM;

namespace Branelor.VideoRecorder.ViewModels
{
    /// <summary>
    /// View model of the MultiVideoView: holds the presenter that shows the video panels of the
    /// window's cameras and the layout they are shown in.
    /// </summary>
    public class MultiVideoViewModel : ViewModelBase
    {
        #region LayoutMode, LayoutChangedEventArgs

        /// <summary>
        /// Combined shows every camera in one FormsPresenter grid, CamWise gives each camera a
        /// panel of its own beside a zoomed one (sized by NonZoomWidth and NonZoomHeight).
        /// </summary>
        public enum LayoutMode
        {
            Combined,
            CamWise
        }

        /// <summary>
        /// Raised when the layout changes; Layout holds the new layout.
        /// </summary>
        public class LayoutChangedEventArgs : EventArgs
        {
            public LayoutChangedEventArgs(LayoutMode layout)
            {
                Layout = layout;
            }

            public LayoutMode Layout { get; }
        }

        #endregion

        private FormsPresenter combinedPresenter;
        private object videoContent;
        private double nonZoomWidth;
        private double nonZoomHeight;

        public event EventHandler<LayoutChangedEventArgs> EvtLayoutChanged;

        /// <summary>
        /// Current layout
        /// </summary>
        public LayoutMode Layout { get; private set; }

        /// <summary>
        /// The element the view shows
        /// </summary>
        public object VideoContent
        {
            get => videoContent;

            set
            {
                videoContent = value;
                OnChanged(nameof(VideoContent));
            }
        }

        /// <summary>
        /// Width of a camera panel beside the zoomed one
        /// </summary>
        public double NonZoomWidth
        {
            get => nonZoomWidth;

            set
            {
                nonZoomWidth = value;
                OnChanged(nameof(NonZoomWidth));
            }
        }

        /// <summary>
        /// Height of a camera panel beside the zoomed one
        /// </summary>
        public double NonZoomHeight
        {
            get => nonZoomHeight;

            set
            {
                nonZoomHeight = value;
                OnChanged(nameof(NonZoomHeight));
            }
        }

        /// <summary>
        /// Shows every camera in one FormsPresenter; EvtLayoutChanged is raised only when the
        /// layout was another one, so the first call (before the window has its view) raises none.
        /// </summary>
        public void SetMultiLayout()
        {
            combinedPresenter = combinedPresenter ?? new FormsPresenter();
            VideoContent = combinedPresenter;

            if (Layout != LayoutMode.Combined)
            {
                Layout = LayoutMode.Combined;
                EvtLayoutChanged?.Invoke(this, new LayoutChangedEventArgs(Layout));
            }
        }

        /// <summary>
        /// Creates a video panel for each camera
        /// </summary>
        public void SetupCameras(Dictionary<CameraInfo, string> cameras)
        {
            combinedPresenter.Initialize(cameras);
        }

        /// <summary>
        /// Gets the window handle of each camera's video panel
        /// </summary>
        public Dictionary<CameraInfo, IntPtr> GetRenderHandles()
        {
            return combinedPresenter.GetPanelHandles();
        }

        /// <summary>
        /// Shows or hides the disconnect picture on the camera's panel
        /// </summary>
        public void ChangeConnectionDisplay(CameraInfo camera, bool connected)
        {
            combinedPresenter.ChangeConnectionDisplay(camera, connected);
        }
    }
}
