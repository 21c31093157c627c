using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using Branelor.VideoControl.Settings;
using WpfTools.MVVM;

namespace Branelor.VideoRecorder.ViewModels
{
    /// <summary>
    /// View model of the parameter dialog. It holds the choices apart from the settings it was
    /// given; only ReadOut writes them back, so a cancelled dialog leaves the settings as they were.
    /// </summary>
    public class ParameterDialogViewModel : ViewModelBase
    {
        #region class FrameRateChangedEventArgs

        public class FrameRateChangedEventArgs : EventArgs
        {
            public FrameRateChangedEventArgs(int frameRateInHz)
            {
                FrameRateInHz = frameRateInHz;
            }

            public int FrameRateInHz { get; }
        }

        #endregion

        #region class ResolutionChangedEventArgs

        public class ResolutionChangedEventArgs : EventArgs
        {
            public ResolutionChangedEventArgs(Size resolution)
            {
                Resolution = resolution;
            }

            public Size Resolution { get; }
        }

        #endregion

        #region friends

        private readonly VideoSettings videoSettings;
        private readonly FileNameCreatorSettings fileNameSettings;
        private int selectedFrameRate;
        private Size selectedResolution;

        #endregion

        #region events

        public event EventHandler<FrameRateChangedEventArgs> EvtFrameRateChanged;
        public event EventHandler<ResolutionChangedEventArgs> EvtResolutionChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// Takes the current values of the settings and one CameraSettingsViewModel per camera
        /// </summary>
        /// <param name="isPreview">False while recording: video settings, loading and resetting are locked</param>
        public ParameterDialogViewModel(VideoSettings videoSettings, FileNameCreatorSettings fileNameSettings, Dictionary<CameraInfo, CameraSettings> cameraSettings, bool isPreview)
        {
            this.videoSettings = videoSettings;
            this.fileNameSettings = fileNameSettings;
            Notify = true;
            IsPreview = isPreview;

            Resolutions = new ObservableCollection<Size>();
            RefreshResolutionDisplayList();
            selectedFrameRate = videoSettings.FrameRate;
            selectedResolution = videoSettings.Resolution;
            SelectedFileFormat = videoSettings.VideoFormat;
            IncludeTimestamp = videoSettings.IncludeTimestamp;
            IncludeDuration = videoSettings.IncludeDuration;
            IncludeFrameNumber = videoSettings.IncludeFrameNumber;
            HardwareColorCorrection = videoSettings.HardwareColorCorrection;
            SynchronizeWithSuite = videoSettings.SynchronizeWithSuite;

            DataFilePath = fileNameSettings.DataFilePath;
            FileName = fileNameSettings.FileName;
            AutoPrefix = fileNameSettings.AutoPrefix;
            AutoSuffix = fileNameSettings.AutoSuffix;

            CameraSettings = new List<CameraSettingsViewModel>();
            foreach (var camera in cameraSettings)
            {
                var vm = new CameraSettingsViewModel { IsPreview = isPreview };
                vm.Initialize(camera.Key, camera.Value);
                CameraSettings.Add(vm);
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Rebuilds the displayed resolutions from VideoSettings.AvailableResolutions
        /// </summary>
        public void RefreshResolutionDisplayList()
        {
            Resolutions.Clear();
            foreach (var size in VideoSettings.AvailableResolutions)
            {
                Resolutions.Add(size);
            }
        }

        /// <summary>
        /// The cameras whose exposure or gain is automatic, whose current values the dialog asks for
        /// </summary>
        public Dictionary<CameraInfo, CameraSettingsViewModel> GetCamerasWithAutoSettings()
        {
            return CameraSettings.Where(e => e.AutoExposure || e.AutoMasterGain).ToDictionary(e => e.CameraInfo);
        }

        /// <summary>
        /// Writes the choices into the settings; the file extension follows the chosen format
        /// </summary>
        public void ReadOut()
        {
            videoSettings.FrameRate = SelectedFrameRate;
            videoSettings.Resolution = SelectedResolution;
            videoSettings.VideoFormat = SelectedFileFormat;
            videoSettings.IncludeTimestamp = IncludeTimestamp;
            videoSettings.IncludeDuration = IncludeDuration;
            videoSettings.IncludeFrameNumber = IncludeFrameNumber;
            videoSettings.HardwareColorCorrection = HardwareColorCorrection;
            videoSettings.SynchronizeWithSuite = SynchronizeWithSuite;

            fileNameSettings.DataFilePath = DataFilePath;
            fileNameSettings.FileName = FileName;
            fileNameSettings.AutoPrefix = AutoPrefix;
            fileNameSettings.AutoSuffix = AutoSuffix;
            fileNameSettings.FileExtension = SelectedFileFormat.FileExtension;

            foreach (var camera in CameraSettings)
            {
                camera.ReadOut();
            }
        }

        #endregion

        #region properties

        public List<int> FrameRates => VideoSettings.AvailableFrameRates;

        public ObservableCollection<Size> Resolutions { get; }

        public List<FileFormat> FileFormats => VideoSettings.AvailableFileFormats;

        public Array PrefixSuffixValues => Enum.GetValues(typeof(FileNameCreatorSettings.enPrefixSuffix));

        /// <summary>
        /// Frame rate; raises EvtFrameRateChanged while Notify is true
        /// </summary>
        public int SelectedFrameRate
        {
            get => selectedFrameRate;

            set
            {
                selectedFrameRate = value;
                OnChanged(nameof(SelectedFrameRate));
                if (Notify)
                {
                    EvtFrameRateChanged?.Invoke(this, new FrameRateChangedEventArgs(selectedFrameRate));
                }
            }
        }

        /// <summary>
        /// Resolution; raises EvtResolutionChanged while Notify is true
        /// </summary>
        public Size SelectedResolution
        {
            get => selectedResolution;

            set
            {
                selectedResolution = value;
                OnChanged(nameof(SelectedResolution));
                if (Notify)
                {
                    EvtResolutionChanged?.Invoke(this, new ResolutionChangedEventArgs(selectedResolution));
                }
            }
        }

        public FileFormat SelectedFileFormat { get; set; }

        public bool IncludeTimestamp { get; set; }

        public bool IncludeDuration { get; set; }

        public bool IncludeFrameNumber { get; set; }

        public bool HardwareColorCorrection { get; set; }

        public bool SynchronizeWithSuite { get; set; }

        public string DataFilePath { get; set; }

        public string FileName { get; set; }

        public FileNameCreatorSettings.enPrefixSuffix AutoPrefix { get; set; }

        public FileNameCreatorSettings.enPrefixSuffix AutoSuffix { get; set; }

        /// <summary>
        /// One view model per camera
        /// </summary>
        public List<CameraSettingsViewModel> CameraSettings { get; }

        /// <summary>
        /// Is in preview mode (not recording) when True
        /// </summary>
        public bool IsPreview { get; }

        /// <summary>
        /// Determines whether changed events should be fired
        /// </summary>
        public bool Notify { get; set; }

        #endregion
    }
}
