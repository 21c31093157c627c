/*
 * Exposes the camera discovery and connection monitoring of IDSCamera3140Interface's static
 * members through ICameraDiscoverer. It also re-raises their connection events with this object as
 * sender.
 */
using System;
using System.Collections.Generic;
using Branelor.Tools;
using Branelor.VideoControl.Settings;

namespace Branelor.VideoControl.IO
{
  public class IDSCameraDiscoverer: ICameraDiscoverer
  {
    public event EventHandler EvtDeviceConnectionStateChanged;
    public int GetNumberOfDevices() => IDSCamera3140Interface.GetNumberOfDevices();

    public Dictionary<CameraInfo, bool> GetAvailableCameras()
    {
      try {
        return IDSCamera3140Interface.GetAvailableCameras();
      } catch(Exception) {}
      // Any exception while listing cameras yields an empty dictionary, so callers cannot tell a
      // failure from no cameras.
      return new Dictionary<CameraInfo, bool>();
    }

    public ResultTuple StartMonitoringCameraConnections()
    {
      // The handler is attached before monitoring starts and stays attached even if starting
      // throws.
      IDSCamera3140Interface.EvtDeviceConnectionStateChanged += OnDeviceConnectionChanged;
      try {
        IDSCamera3140Interface.StartMonitoringCameraConnections();
      } catch(Exception ex) {
        return ResultTuple.CreateFailTuple("Camera initialization failed, please make sure that the IDS uEye camera driver is installed!\n\nError message: " + ex.Message);
      }
      return ResultTuple.CreateOkTuple();
    }

    private void OnDeviceConnectionChanged(object sender, EventArgs e) 
      => EvtDeviceConnectionStateChanged?.Invoke(this, e);
    

    public ResultTuple StopMonitoringCameraConnections()
    {
      try {        
        IDSCamera3140Interface.StopMonitoringCameraConnections();        
      } catch(Exception ex) {
        // The message wording matches the start failure.
        return ResultTuple.CreateFailTuple("Camera initialization failed, please make sure that the IDS uEye camera driver is installed!\n\nError message: " + ex.Message);
      } finally {
        // Runs after both success and failure, so the handler is always detached.
        IDSCamera3140Interface.EvtDeviceConnectionStateChanged -= OnDeviceConnectionChanged;
      }
      return ResultTuple.CreateOkTuple();
    }
  }
}
