using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Branelor.VideoControl.Settings;
using Branelor.VideoRecorder.ViewModels;

namespace Branelor.VideoRecorder.Controls
{
    // <summary>
    // Defines a custom collection for camera launcher view models
    // </summary>
    class CameraCollection : ObservableCollection<LauncherCameraViewModel>
    {
        // <summary>
        // Provides for a dictionary for the camera info to the view model
        // </summary>
        private Dictionary<CameraInfo, LauncherCameraViewModel> vmDict;

        // <summary>
        // Defines the lock object
        // </summary>
        private object accessLock = new object();

        // <summary>
        // Initializes the instance
        // </summary>
        public CameraCollection()
            : base()
        {
            // Maps each camera to its view model so lookups by camera need no scan of the list;
            // every override below keeps it in step with the items.
            vmDict = new Dictionary<CameraInfo, LauncherCameraViewModel>();
        }

        // <summary>
        // Clears all the items
        // </summary>
        protected override void ClearItems()
        {
            // The map and the list are cleared under one lock so a reader never sees one emptied
            // and the other not.
            lock (accessLock)
            {
                vmDict.Clear();

                base.ClearItems();
            }
        }

        // <summary>
        // Inserts the item
        // </summary>
        protected override void InsertItem(int index, LauncherCameraViewModel item)
        {
            lock (accessLock)
            {
                // A camera already in the map is overwritten, so inserting a second view model for
                // the same camera leaves the map pointing only at the newer one while both stay in
                // the list.
                vmDict[item.Camera] = item;

                base.InsertItem(index, item);
            }
        }

        // <summary>
        // Removes the item
        // </summary>
        protected override void RemoveItem(int index)
        {
            lock (accessLock)
            {
                // The outgoing view model is read before the base removal, because after it the
                // index points at a different item.
                var currVm = this[index];
                vmDict.Remove(currVm.Camera);

                base.RemoveItem(index);
            }
        }

        // <summary>
        // Sets the item
        // </summary>
        protected override void SetItem(int index, LauncherCameraViewModel item)
        {
            lock (accessLock)
            {
                var currVm = this[index];
                // Cameras are compared by serial number, so a replacement for the same serial
                // keeps its key and only the value is swapped.
                if (currVm.Camera.SerialNumber != item.Camera.SerialNumber)
                {
                    vmDict.Remove(currVm.Camera);
                }

                vmDict[item.Camera] = item;

                base.SetItem(index, item);
            }
        }

        // <summary>
        // Gets the item within the dictionary
        // </summary
        public LauncherCameraViewModel this[CameraInfo key]
        {
            get
            {
                lock (accessLock)
                {
                    // Throws KeyNotFoundException for a camera not in the collection; callers
                    // check ContainsCamera first.
                    return vmDict[key];
                }
            }
            set
            {
                // The key is ignored: assigning through the indexer appends the value and it is
                // keyed by its own camera.
                Add(value);
            }
        }

        // <summary>
        // Determines whether the collection has the key
        // </summary>
        public bool ContainsCamera(CameraInfo e)
        {
            lock (accessLock)
            {
                return vmDict.ContainsKey(e);
            }
        }

        // <summary>
        // Sets the selection status
        // </summary>
        public bool TrySetSelectionStatus(CameraInfo e, LauncherCameraViewModel.enSelectionStatus s)
        {
            // The check and the fetch take the lock separately, so a removal between them can
            // still make the indexer throw.
            if (ContainsCamera(e))
            {
                var vm = this[e];

                switch (s)
                {
                    case LauncherCameraViewModel.enSelectionStatus.Unselected:
                        {
                            vm.SelectionStatus = s;

                            return true;
                        }
                    default:
                        {
                            // Selecting a camera that is disconnected or in use is refused and
                            // reported as false; unselecting is always allowed.
                            if ((vm.CameraStatus == LauncherCameraViewModel.enCameraStatus.Disconnected) ||
                                (vm.CameraStatus == LauncherCameraViewModel.enCameraStatus.InUse))
                            {
                                break;
                            }

                            vm.SelectionStatus = s;

                            return true;
                        }
                }
            }

            return false;
        }

        // <summary>
        // Sets the camera status
        // </summary>
        public bool TrySetCameraStatus(CameraInfo e, LauncherCameraViewModel.enCameraStatus s)
        {
            if (ContainsCamera(e))
            {
                this[e].CameraStatus = s;

                return true;
            }

            return false;
        }

        // <summary>
        // Removes the entry with the camera info
        // </summary>
        public void RemoveCamera(CameraInfo e)
        {
            // Reads the map without the lock, unlike the other members.
            if (vmDict.ContainsKey(e))
            {
                RemoveItem(IndexOf(vmDict[e]));
            }
        }
    }

    // <summary>
    // Implements a multi selection view interface
    // </summary>
    public class CameraCollectionView : MultiSelectCollectionView<LauncherCameraViewModel>
    {
        private int maxNumSelected;
        public int MaxNumSelected
        {
            get { return maxNumSelected; }
            set { maxNumSelected = value; }
        }

        // <summary>
        // Initializes the instance
        // </summary>
        public CameraCollectionView(System.Collections.IList list, int maxNumSelected)
            : base(list)
        {
            this.MaxNumSelected = maxNumSelected;
            this.CustomSort = new LauncherCameraSorter();
            // Keeps each view model's SelectionStatus in step with the view's selected items, so
            // adds and removes through the view are reflected on the items.
            this.SelectedItems.CollectionChanged += ChangeSelectionStatus;
        }

        // <summary>
        // Changes the selection status of the result sequence
        // </summary>
        private void ChangeSelectionStatus(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var currRemoved in e.OldItems)
                {
                    ((LauncherCameraViewModel)currRemoved).SelectionStatus = LauncherCameraViewModel.enSelectionStatus.Unselected;
                }
            }
            if (e.NewItems != null)
            {
                foreach (var currAdded in e.NewItems)
                {
                    ((LauncherCameraViewModel)currAdded).SelectionStatus = LauncherCameraViewModel.enSelectionStatus.Selected;
                }
            }
        }

        // <summary>
        // Determines if the current selection is valid
        // </summary>
        public bool IsValidSelection()
        {
            // Valid only with at least one and at most MaxNumSelected cameras; with a maximum of
            // 3, counts 1 to 3 pass and 0 or 4 fail.
            return (SelectedItems.Count > 0) && (!(SelectedItems.Count > maxNumSelected));
        }

        // <summary>
        // Gets the selected cameras
        // </summary>
        public Dictionary<CameraInfo, string> GetSelectedCameras()
        {
            // ToDictionary throws if two selected view models share a camera.
            return SelectedItems.Cast<LauncherCameraViewModel>().ToDictionary(e => e.Camera, e => e.Label);
        }

        // <summary>
        // Sets the selected cameras
        // </summary>
        /// <param name="cameras">The cameras to select in the video recorder</param>
        public void SetSelectedCameras(List<CameraInfo> cameras)
        {
            // Clearing first unselects every item through ChangeSelectionStatus before the listed
            // cameras are selected again.
            SelectedItems.Clear();
            foreach (LauncherCameraViewModel currVm in InternalList)
            {
                // Cameras not present in the view are skipped, and the maximum is not enforced
                // here.
                if (cameras.Contains(currVm.Camera))
                {
                    SelectedItems.Add(currVm);
                }
            }
        }
    }
}
