using System;
using System.Collections.Generic;

using Branelor.Tools;
using Branelor.VideoControl.Settings;

namespace Branelor.VideoControl.IO
{
    /// <summary>
    /// interface definition of generalized camera connection monitoring.
    /// </summary>
    public interface ICameraDiscoverer
    {
        /// <summary>
        /// event to transport back connection state to database
        /// </summary>
        event EventHandler EvtDeviceConnectionStateChanged;

        /// <summary>
        /// virtual usage for simulating threaded camera discovering.
        /// A derived class must overwrite this for actual usage.
        /// </summary>
        /// <returns>number of devices</returns>
        /// in this loop, connection state of each device 
        /// can be obtained by camera manager service class.
        /// usually, the camera manager does this for standard.
        int GetNumberOfDevices();

        /// <summary>
        /// same way as GetNumberOfDevices is used.
        /// </summary>
        /// <returns>future function</returns>
        Dictionary<CameraInfo, bool> GetAvailableCameras();

        /// <summary>
        /// Start camera monitoring.
        /// </summary>
        /// <returns></returns>
        ResultTuple StartMonitoringCameraConnections();

        /// <summary>
        /// Stops camera monitoring.
        /// </summary>
        /// <returns></returns>
        ResultTuple StopMonitoringCameraConnections();
    }
}
