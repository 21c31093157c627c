using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Branelor.VideoControl.Settings;
using Branelor.VideoRecorder.RemoteConnection;
using Branelor.VideoRecorder.ViewModels;

namespace Branelor.VideoRecorder.Views
{
    public interface IVideoWindowView : ICommonView, IUpdateView
    {
        /// <summary>
        /// Raised while the window is closing.
        /// </summary>
        event EventHandler? EvtClosing;

        /// <summary>
        /// Get or sets the selected frame grid view model of this view
        /// </summary>
        object? DataContext { get; set; }

        /// <summary>
        /// Determines whether this view can render video.
        /// Needs to be true that video processing can initialize.
        /// </summary>
        bool CanRenderVideo { get; }

        /// <summary>
        /// Determines whether the control panel position needs to be update based on the view's script.
        /// </summary>
        bool ControlPanelPositionUpdateNecessary { get; set; }

        /// <summary>
        /// Get the window handles for the passed camera to specified video panels.
        /// </summary>
        /// <param name="cameras">Cameras to assign the handles</param>
        /// <returns>Dictionary of window handles for the cameras</returns>
        Dictionary<CameraInfo, IntPtr> GetVideoRenderHandles(Dictionary<CameraInfo, string> cameras);

        /// <summary>
        /// Used for updating the video layout by calculating the video panel resizing.
        /// </summary>
        void ResizeVideoPanel();

        /// <summary>
        /// Switches the connection display of the video control window and control panel.
        /// </summary>
        /// <param name="connected">Whether the display should show a connected state.</param>
        void ChangeConnectionDisplay(CameraInfo camera, bool connected);

        /// <summary>
        /// Sets the cameras to the view by creating a view model for each camera, connecting the 
        /// within the view model and sets afterwards the specific BackgroundColor,
        /// RecordingIsStarted and DisableVideoProcess properties.
        /// </summary>
        /// <param name="cameras">Camera and there used stream name</param>
        /// <returns>Task to know when it has been completed.</returns>
        Task SetCameras(Dictionary<CameraInfo, string> cameras);

        /// <summary>
        /// Initializes the view of video control, which includes a MvvM binding to the view model
        /// </summary>
        /// <param name="settings">VideoControl per format settings</param>
        /// <param name="updateAvailable">Whether update is available</param>
        void Initialize(VideoControlSettings settings, bool updateAvailable, RemoteConnection.RemoteConnection? remote = null);

        /// <summary>
        /// Forces immediate execution of any scheduled UI related messages in this window.
        /// </summary>
        void ForceUiUpdate();
    }
}
