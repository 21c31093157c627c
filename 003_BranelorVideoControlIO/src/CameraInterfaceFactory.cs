/*
 * Maps a camera model to its interface: the two NIR models get their own classes, and every other
 * model falls back to IDSCamera3140Interface.
 */
using Branelor.Tools;
using Branelor.VideoControl.Settings;

namespace Branelor.VideoControl.IO
{
  public class CameraInterfaceFactory
  {
    public virtual ICameraInterface CreateCameraInterface(CameraInfo.enCameraModel model)
    {
      if (model == CameraInfo.enCameraModel.UI3240NIR)
      {
        return new IDSCamera3240NIRInterface();
      }
      if (model == CameraInfo.enCameraModel.UI3360NIR)
      {
        return new IDSCamera3360NIRInterface();
      }
      
      return new IDSCamera3140Interface();
    }
  }
}
