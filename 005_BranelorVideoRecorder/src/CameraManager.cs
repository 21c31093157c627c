/*
 * Keeps a two-way map between display labels and camera records, and copies each label into camera
 * settings kept per serial number. AddCamera and RemoveCamera change the map under a lock shared
 * by every instance. They take a snapshot list while holding it and raise EvtCameraListChanged
 * with that list after releasing it, so handlers never run under the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Tools;
using Branelor.Tools.Flow;
using Branelor.VideoControl.Settings;

namespace Branelor.VideoRecorder
{
    public class CameraManager
    {
        /// <summary>
        /// Carries a list built at the time of the change, so handlers can enumerate it without
        /// locking.
        /// </summary>
        public class CameraListChangedEventArgs : EventArgs
        {
            public List<CameraInfo> Cameras { get; }

            public CameraListChangedEventArgs(List<CameraInfo> cameras)
            {
                Cameras = cameras;
            }
        }

        /// <summary>
        /// Static, so all CameraManager instances serialize on the same lock.
        /// </summary>
        private static readonly object cameraLock = new object();
        private readonly CameraManagerSettings settings;

        private BiDirectionalDictionary<string, CameraInfo> cameras;

        public int NumCameras
        {
            get
            {
                lock (cameraLock)
                {
                    return cameras.Count;
                }
            }
        }

        public event EventHandler<CameraListChangedEventArgs> EvtCameraListChanged;

        public CameraManager(CameraManagerSettings settings)
        {
            this.settings = settings;
            cameras = new BiDirectionalDictionary<string, CameraInfo>();
        }

        public void AddCamera(CameraInfo camera, string label = null)
        {
            List<CameraInfo> cameraList;
            lock (cameraLock)
            {
                label = label ?? camera.SerialNumber;
                // Stores a new CameraInfo built from the caller's serial number, ID and model
                // rather than the passed object.
                cameras[label] = new CameraInfo(camera.SerialNumber, camera.ID, camera.Model);
                // Settings are keyed by serial number, not label, so adding the same camera again
                // under another label updates one settings entry.
                if (!settings.CameraSettingsCollection.ContainsKey(camera.SerialNumber))
                {
                    settings.CameraSettingsCollection.Add(camera.SerialNumber, new CameraSettings());
                }
                settings.CameraSettingsCollection[camera.SerialNumber].Label = label;
                cameraList = cameras.Values.ToList();
            }
            EvtCameraListChanged?.Invoke(this, new CameraListChangedEventArgs(cameraList));
        }

        public void RemoveCamera(string serialNumber)
        {
            List<CameraInfo> cameraList = null;
            var removed = false;
            lock (cameraLock)
            {
                // The map is keyed by label, so this finds the camera only when it was added under
                // its serial number, that is, without an explicit label.
                if (cameras.ContainsKey(serialNumber))
                {
                    cameras.Remove(serialNumber);
                    removed = true;
                    cameraList = cameras.Values.ToList();
                }
            }
            if (removed)
            {
                EvtCameraListChanged?.Invoke(this, new CameraListChangedEventArgs(cameraList));
            }
        }

        public List<CameraInfo> GetCameras()
        {
            lock (cameraLock)
            {
                return cameras.Count == 0 ? new List<CameraInfo>() : cameras.Values.ToList();
            }
        }

        public string GetCameraLabel(CameraInfo camera)
        {
            lock (cameraLock)
            {
                if (cameras.ContainsValue(camera))
                {
                    return cameras[camera];
                }
            }
            // Falls back to the camera's own string form when the record is not in the map.
            return camera.ToString();
        }

        public bool ContainsCamera(string serialNumber)
        {
            lock (cameraLock)
            {
                // Scans values by serial number, so it finds the camera whatever label it was
                // added under.
                return cameras.Values.Any(e => (e.SerialNumber == serialNumber));
            }
        }
    }
}
