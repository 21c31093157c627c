using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Branelor.VideoControl.Settings;
using Branelor.VideoRecorder.ViewModels;

namespace Branelor.VideoRecorder.Views
{
    /// <summary>
    /// Interaction logic for ParameterDialog.xaml
    /// </summary>
    public partial class ParameterDialog : Window
    {
        /// <summary>
        /// Asks for the current exposure and gain of the cameras with an auto setting.
        /// </summary>
        public class RequestCurrentValuesEventArgs : EventArgs
        {
            public RequestCurrentValuesEventArgs(Dictionary<CameraInfo, CameraSettingsViewModel> camerasWithAutoSettings)
            {
                CamerasWithAutoSettings = camerasWithAutoSettings;
            }

            public Dictionary<CameraInfo, CameraSettingsViewModel> CamerasWithAutoSettings { get; }
        }

        private readonly ParameterDialogViewModel viewModel;

        /// <summary>
        /// Raises EvtRequestCurrentValues once a second while the dialog is open and a camera has an auto setting.
        /// </summary>
        private readonly DispatcherTimer refreshTimer;

        /// <summary>
        /// Raised with the dialog's view model as sender.
        /// </summary>
        public event EventHandler<ParameterDialogViewModel.FrameRateChangedEventArgs> EvtFrameRateChanged
        {
            add { viewModel.EvtFrameRateChanged += value; }
            remove { viewModel.EvtFrameRateChanged -= value; }
        }

        /// <summary>
        /// Raised with the dialog's view model as sender.
        /// </summary>
        public event EventHandler<ParameterDialogViewModel.ResolutionChangedEventArgs> EvtResolutionChanged
        {
            add { viewModel.EvtResolutionChanged += value; }
            remove { viewModel.EvtResolutionChanged -= value; }
        }

        /// <summary>
        /// Raised with the camera's CameraSettingsViewModel as sender.
        /// </summary>
        public event EventHandler<CameraSettingsViewModel.ExposureTimeChangedEventArgs> EvtExposureTimeChanged
        {
            add { viewModel.CameraSettings.ForEach(e => e.EvtExposureTimeChanged += value); }
            remove { viewModel.CameraSettings.ForEach(e => e.EvtExposureTimeChanged -= value); }
        }

        /// <summary>
        /// Raised with the camera's CameraSettingsViewModel as sender.
        /// </summary>
        public event EventHandler<CameraSettingsViewModel.MasterGainChangedEventArgs> EvtMasterGainChanged
        {
            add { viewModel.CameraSettings.ForEach(e => e.EvtMasterGainChanged += value); }
            remove { viewModel.CameraSettings.ForEach(e => e.EvtMasterGainChanged -= value); }
        }

        public event EventHandler<RequestCurrentValuesEventArgs> EvtRequestCurrentValues;

        /// <summary>
        /// Raised with this dialog as sender.
        /// </summary>
        public event EventHandler<CameraSettingsViewModel.DefaultParameterFileEventArgs> EvtDefaultParameterFile;

        /// <summary>
        /// Raised with this dialog as sender.
        /// </summary>
        public event EventHandler<CameraSettingsViewModel.ResetParameterEventArgs> EvtResetParameter;

        public ParameterDialog(VideoSettings videoSettings, FileNameCreatorSettings fileNameSettings, Dictionary<CameraInfo, CameraSettings> cameraSettings, bool isPreview)
        {
            viewModel = new ParameterDialogViewModel(videoSettings, fileNameSettings, cameraSettings, isPreview);
            foreach (var camera in viewModel.CameraSettings)
            {
                camera.EvtDefaultParameterFile += (s, e) => EvtDefaultParameterFile?.Invoke(this, e);
                camera.EvtResetParameter += (s, e) => EvtResetParameter?.Invoke(this, e);
            }
            DataContext = viewModel;
            InitializeComponent();

            refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            refreshTimer.Tick += RefreshTimer_Tick;
            refreshTimer.Start();
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // Only cameras with auto exposure or auto gain change their values on their own.
            var cameras = viewModel.GetCamerasWithAutoSettings();
            if (cameras.Count > 0)
            {
                EvtRequestCurrentValues?.Invoke(this, new RequestCurrentValuesEventArgs(cameras));
            }
        }

        private void ButtonClick_Ok(object sender, RoutedEventArgs e)
        {
            viewModel.ReadOut();
            DialogResult = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            refreshTimer.Stop();
        }
    }
}
