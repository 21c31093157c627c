using System;
using System.Windows.Input;
using Branelor.VideoControl.Settings;
using WpfTools.MVVM;

namespace Branelor.VideoRecorder.ViewModels
{
    public class LauncherCameraViewModel : ViewModelBase
    {
        private string label;
        private string serialNumberLabelText;
        private enSelectionStatus selectionStatus;
        private enCameraStatus cameraStatus;

        /// <summary>
        /// Label of camera
        /// </summary>
        public string Label
        {
            get => label;
            set
            {
                label = value;

                // Default label
                if (string.IsNullOrEmpty(label))
                {
                    // An empty or null label falls back to the serial number. Camera must already
                    // be assigned, which is why the constructor sets it first.
                    label = Camera.SerialNumber;
                }
                OnChanged(nameof(Label));

            }
        }

        /// <summary>
        /// Label which gets the text from the serial number
        /// </summary>
        public string SerialNumberLabelText
        {
            get => serialNumberLabelText;
            private set
            {
                serialNumberLabelText = value;
                OnChanged(nameof(SerialNumberLabelText));
            }
        }

        /// <summary>
        /// Camera
        /// </summary>
        public CameraInfo Camera { get; }

        /// <summary>
        /// Selection status of camera
        /// </summary>
        public enSelectionStatus SelectionStatus
        {
            get => selectionStatus;
            set
            {
                selectionStatus = value;
                OnChanged(nameof(SelectionStatus));
                // CanBeSelected depends on SelectionStatus.
                OnChanged(nameof(CanBeSelected));
            }
        }

        /// <summary>
        /// Status of camera
        /// </summary>
        public enCameraStatus CameraStatus
        {
            get => cameraStatus;
            set
            {
                cameraStatus = value;
                OnChanged(nameof(CameraStatus));
                // DisconnectedLabelText and IsAvailable are derived from CameraStatus and need
                // their own change notices.
                OnChanged(nameof(DisconnectedLabelText));
                OnChanged(nameof(IsAvailable));

                // Re-evaluate commands after camera status changed
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// True, if camera can be selected
        /// </summary>
        public bool CanBeSelected => SelectionStatus != enSelectionStatus.Disabled;

        /// <summary>
        /// True, if camera is available
        /// </summary>
        public bool IsAvailable => CameraStatus == enCameraStatus.Available;

        /// <summary>
        /// Text to display befor the label when a camera is not connected / not available
        /// </summary>
        public string DisconnectedLabelText
        {
            get
            {
                switch (CameraStatus)
                {
                    case enCameraStatus.Available:
                        return "";
                    case enCameraStatus.InUse:
                        return "(In use)";
                    case enCameraStatus.Disconnected:
                        return "(Disconnected)";
                    default:
                        // Any status outside the three known values throws; a new enum member
                        // needs a case here.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Status of the camera selection
        /// </summary>
        public enum enSelectionStatus
        {
            /// <summary>
            /// Selection disabled
            /// </summary>
            Disabled,

            /// <summary>
            /// Not selected
            /// </summary>
            Unselected,

            /// <summary>
            /// Selected
            /// </summary>
            Selected
        }

        /// <summary>
        /// Status of the camera
        /// </summary>
        public enum enCameraStatus
        {
            /// <summary>
            /// Ready to use
            /// </summary>
            Available,

            /// <summary>
            /// Already used
            /// </summary>
            InUse,

            /// <summary>
            /// Not connected anymore
            /// </summary>
            Disconnected
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LauncherCameraViewModel(CameraInfo camera)
        {
            Camera = camera;
            Label = camera.SerialNumber;
            SerialNumberLabelText = "S/N: " + camera.SerialNumber;

            // Typ of camera
            if (camera.Model == CameraInfo.enCameraModel.Firewire ||
                camera.Model == CameraInfo.enCameraModel.GigE)
            {
                // The suffix becomes part of SerialNumberLabelText and so also affects sort order,
                // since the sorter compares that text.
                SerialNumberLabelText += ", 1394/GigE";
            }

            // Default
            SelectionStatus = enSelectionStatus.Unselected;
            // Both status setters run here and raise change notices; CameraStatus also triggers a
            // command requery.
            CameraStatus = enCameraStatus.Available;
        }
    }

    /// <summary>
    /// Comparer for cameras to provide correct sorting.
    /// </summary>
    internal class LauncherCameraSorter : System.Collections.IComparer
    {
        /// <summary>
        /// Compares two cameras
        /// </summary>
        /// <param name="o1">Camera 1</param>
        /// <param name="o2">Camera 2</param>
        /// <returns>
        /// Negative, zero or positive value for the sort order
        /// </returns>
        private int CompareCameras(LauncherCameraViewModel o1, LauncherCameraViewModel o2)
        {
            switch (o1.CameraStatus)
            {
                // Camera 1 is available
                case LauncherCameraViewModel.enCameraStatus.Available:
                    switch (o2.CameraStatus)
                    {
                        case LauncherCameraViewModel.enCameraStatus.Available:
                            return string.Compare(o1.SerialNumberLabelText, o2.SerialNumberLabelText, StringComparison.Ordinal);
                        default:
                            return -1;
                    }
                // Camera 1 is in use
                case LauncherCameraViewModel.enCameraStatus.InUse:
                    switch (o2.CameraStatus)
                    {
                        // Camera 2 is available
                        case LauncherCameraViewModel.enCameraStatus.Available:
                            return 1;
                        // Camera 2 is in use
                        case LauncherCameraViewModel.enCameraStatus.InUse:
                            return string.Compare(o1.SerialNumberLabelText, o2.SerialNumberLabelText, StringComparison.Ordinal);
                        default:
                            // Disconnected or unknown second camera ranks after an in-use one.
                            return -1;
                    }
                // Camera 1 is not connected
                case LauncherCameraViewModel.enCameraStatus.Disconnected:
                default:
                    switch (o2.CameraStatus)
                    {
                        // Camera 2 is available
                        case LauncherCameraViewModel.enCameraStatus.Available:
                        //  Camera 2 is in use
                        case LauncherCameraViewModel.enCameraStatus.InUse:
                            return 1;
                        // Camera 2 is also not connected
                        default:
                            return string.Compare(o1.SerialNumberLabelText, o2.SerialNumberLabelText, StringComparison.Ordinal);
                    }
            }
        }

        public int Compare(object x, object y)
        {
            if (x is LauncherCameraViewModel && y is LauncherCameraViewModel)
            {
                return CompareCameras((LauncherCameraViewModel)x, (LauncherCameraViewModel)y);
            }
            // Pairs that are not both camera view models compare as equal, so their order is left
            // to the sort.
            return 0;
        }
    }
}
