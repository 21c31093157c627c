// Stand-in for the IDS uEye camera API: uEye.Info lists the simulated cameras of the setting
// UEYE_STUB_CAMERAS ("serial:device id:model;..."; unset means no camera), reports plugging
// by watching that setting, and gives the API version. Only the members the project calls.
using System.Collections.Generic;
using System.Linq;
using uEye.Defines;
using uEye.Types;
using EventArgs = global::System.EventArgs;
using EventHandler = global::System.EventHandler;
using Timer = global::System.Threading.Timer;
using Version = global::System.Version;

namespace uEye.Info
{
    public static class Camera
    {
        private static readonly object sync = new object();
        private static EventHandler newDevice;
        private static EventHandler deviceRemoved;
        private static Timer watchTimer;
        private static HashSet<string> knownSerials;

        public static event EventHandler EventNewDevice
        {
            add { lock (sync) { newDevice += value; Watch(); } }
            remove { lock (sync) { newDevice -= value; Watch(); } }
        }

        public static event EventHandler EventDeviceRemoved
        {
            add { lock (sync) { deviceRemoved += value; Watch(); } }
            remove { lock (sync) { deviceRemoved -= value; Watch(); } }
        }

        public static Status GetNumberOfDevices(out int numberOfDevices)
        {
            numberOfDevices = Devices().Length;
            return Status.Success;
        }

        public static Status GetCameraList(out CameraInformation[] cameraList)
        {
            cameraList = Devices();
            return Status.Success;
        }

        /// <summary>
        /// The cameras UEYE_STUB_CAMERAS names now; malformed entries are skipped.
        /// </summary>
        internal static CameraInformation[] Devices()
        {
            string setting = global::System.Environment.GetEnvironmentVariable("UEYE_STUB_CAMERAS") ?? "";
            var devices = new List<CameraInformation>();
            foreach (string entry in setting.Split(';'))
            {
                string[] parts = entry.Trim().Split(':');
                if (parts.Length == 3 && int.TryParse(parts[1], out int deviceID))
                {
                    devices.Add(new CameraInformation
                    {
                        SerialNumber = parts[0],
                        DeviceID = deviceID,
                        Model = parts[2],
                        InUse = uEye.Camera.IsInUse(deviceID)
                    });
                }
            }
            return devices.ToArray();
        }

        /// <summary>
        /// Polls the setting twice a second while anyone listens and reports added and removed
        /// serial numbers.
        /// </summary>
        private static void Watch()
        {
            bool listening = newDevice != null || deviceRemoved != null;
            if (listening && watchTimer == null)
            {
                knownSerials = new HashSet<string>(Devices().Select(d => d.SerialNumber));
                // Changes show only at these half-second polls of the setting, while the uEye API
                // learns of plugging from its driver; a camera added and removed between two polls
                // is reported there but not here.
                watchTimer = new Timer(Poll, null, 500, 500);
            }
            else if (!listening && watchTimer != null)
            {
                watchTimer.Dispose();
                watchTimer = null;
            }
        }

        private static void Poll(object state)
        {
            EventHandler added = null, removed = null;
            lock (sync)
            {
                var serials = new HashSet<string>(Devices().Select(d => d.SerialNumber));
                if (serials.Except(knownSerials).Any())
                    added = newDevice;
                if (knownSerials.Except(serials).Any())
                    removed = deviceRemoved;
                knownSerials = serials;
            }
            added?.Invoke(null, EventArgs.Empty);
            removed?.Invoke(null, EventArgs.Empty);
        }
    }

    public static class System
    {
        public static Status GetApiVersion(out Version version)
        {
            // Always 4.90.0 in this stub, whatever is installed, whereas the uEye API reports the
            // version of the driver it finds.
            version = new Version(4, 90, 0);
            return Status.Success;
        }
    }
}
