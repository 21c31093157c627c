/*
 * Drives one camera interface and turns its frames into a recorded video and UI events. Camera
 * frames are filtered in OnCameraFrame and queued as FrameInfo copies. ProcessFrame numbers each
 * frame and, while recording, draws overlays and passes it to the Recorder. It then disposes the
 * bitmap, calls Render for the frame's memory and posts EvtFrame to the WPF dispatcher. Recording
 * follows PrepareRecording (trigger mode and recorder start), then StartRecordingAsync (switches
 * the camera mode, resets numbering, turns recording on), then StopRecordingAsync. Most other
 * public methods forward to the camera interface, which CreateCameraControl can replace when the
 * model changes.
 */
using Branelor.DataStream;
using Branelor.VideoControl.Settings;
using BranelorVideoCreator;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Size = System.Drawing.Size;

using static Branelor.VideoControl.IO.IDSCamera3140Interface;

namespace Branelor.VideoControl.IO
{
  internal class Control: IControl
  {
    /// <summary>
    /// Keeps only the frame fields that ProcessFrame needs, copied from the camera event at queue
    /// time.
    /// </summary>
    private class FrameInfo
    {
      public Bitmap Bitmap { get; set; }
      public int MemoryID { get; private set; }
      public DateTime Timestamp { get; private set; }
      public long CameraTick { get; private set; }
      public int NumErrorFrames { get; private set; }

      public FrameInfo(CameraFrameEventArgs evtArgs)
      {        
        Bitmap = evtArgs.Bitmap;
        MemoryID = evtArgs.MemoryID;
        Timestamp = evtArgs.Timestamp;
        CameraTick = evtArgs.CameraTick;
        NumErrorFrames = evtArgs.NumErrorFrames;

      }
    }

    public event EventHandler<ControlErrorEventArgs> EvtError;
    public event EventHandler<ControlFrameEventArgs> EvtFrame;
    public event EventHandler<ControlCameraConnectionStateEventArgs> EvtCameraConnectionStateChanged;

    /// <summary>
    /// These are defaults until a setter runs. resolution is sent to the camera in Initialize and
    /// used as the recorder size. frameRate is the target for AdjustFrameRateAsync and the
    /// recorder's frame rate.
    /// </summary>
    private string fileName = "video.mp4";
    private int frameRate = 50;
    private Size resolution = new Size(1280, 1024);

    public CameraInfo CameraInfo { get; private set; }
    
    private readonly CameraInterfaceFactory cameraFactory;    
    private ICameraInterface cameraControl;
    /// <summary>
    /// Set by StartRecordingAsync and StopRecordingAsync and read in ProcessFrame; volatile so each
    /// read sees the latest write.
    /// </summary>
    private volatile bool isRecording;
    /// <summary>
    /// Incremented with Interlocked in ProcessFrame; the frame that brings it to 1 sets startTick,
    /// and StartRecordingAsync puts it back to 0.
    /// </summary>
    private int eventFrameNumber;
    private Recorder recorder;
    private bool includeDurationOnFrame;
    private bool includeNumberOnFrame;
    private bool includeTimestampOnFrame;
    private long startTick = 0;

    private DataQueue<FrameInfo> frameQueue;

    public Control(CameraInfo cameraInfo, CameraInterfaceFactory cameraFactory)
    {
      this.cameraFactory = cameraFactory;
      // The interface is built from the model before CameraInfo is assigned below.
      CreateCameraControl(cameraInfo.Model);

      recorder = new Recorder();
      frameQueue = new DataQueue<FrameInfo>();
      frameQueue.Start();
      frameQueue.EvtData += OnFrameQueueData;

      isRecording = false;      
      CameraInfo = cameraInfo;
    }

    /// <summary>
    /// Handlers are removed from the old interface before it is replaced, so only the current
    /// interface raises events into this Control.
    /// </summary>
    private void CreateCameraControl(CameraInfo.enCameraModel cameraModel)
    {
      if (cameraControl != null)
      {
        cameraControl.EvtError -= OnCameraError;
        cameraControl.EvtFrame -= OnCameraFrame;
        cameraControl.EvtCameraConnectionStateChanged -= OnCameraConnectionState;
      }

      cameraControl = cameraFactory.CreateCameraInterface(cameraModel);

      cameraControl.EvtError += OnCameraError;
      cameraControl.EvtFrame += OnCameraFrame;
      cameraControl.EvtCameraConnectionStateChanged += OnCameraConnectionState;
    }

    public async Task Initialize(CameraInfo cameraInfo, bool hardwareColorCorrection)
    {
      CameraInfo = cameraInfo;
      // The interface is rebuilt only when the model differs; the same model reuses the existing
      // instance.
      if (cameraInfo.Model != cameraControl.CameraModel)
      {
        CreateCameraControl(cameraInfo.Model);
      }

      // When initialization returns false, nothing further is set and no connection event is
      // raised.
      if (await cameraControl.InitializeAsync((int)cameraInfo.ID, hardwareColorCorrection))
      {
        await cameraControl.StopAcquisitionAsync();
        await cameraControl.SetImageFormatAsync(resolution);
        // Snaps the stored frameRate to the nearest available rate before sending it to the
        // camera.
        await AdjustFrameRateAsync();

        // Invoke blocks until the UI thread has run the handler; the third argument is true here
        // and false in OnCameraConnectionState.
        Application.Current.Dispatcher.Invoke(() =>
        {
          EvtCameraConnectionStateChanged?.Invoke(this, new ControlCameraConnectionStateEventArgs(CameraInfo, true, true));
        });
      }
    }

    private void OnCameraConnectionState(object sender, CameraConnectionEventArgs e)
    {
      Application.Current.Dispatcher.Invoke(() =>
      {
        EvtCameraConnectionStateChanged?.Invoke(this, new ControlCameraConnectionStateEventArgs(CameraInfo, e.Connected, false));
      });
    }

    private void OnCameraFrame(object sender, CameraFrameEventArgs e)
    {
      // Frames with no bitmap, a zero width or height, or a timestamp below 1000 ticks are dropped
      // here. They never reach ProcessFrame, so they are not counted, rendered or reported.
      if (e.Bitmap != null && e.Timestamp.Ticks >= 1000 && e.Bitmap.Width != 0 && e.Bitmap.Height != 0)
      {
        frameQueue.Add(new FrameInfo(e));
      }
    }

    private void OnFrameQueueData(object sender, FrameInfo e)
    {      
      ProcessFrame(e);
    }

    private void ProcessFrame(FrameInfo e)
    {      
      // The first frame after a reset gets number 1 and fixes startTick. The tick difference is
      // read as TimeSpan ticks of 100 ns, so a difference of 250,000,000 gives 25 s and
      // "00:00:25". hh shows only the hours part, so the string wraps after 24 hours.
      int frameNumberLocal = Interlocked.Increment(ref eventFrameNumber);
      if (frameNumberLocal == 1)
      {
        startTick = e.CameraTick;
      }
      TimeSpan timespan = TimeSpan.FromTicks(e.CameraTick - startTick);

      string timeString = timespan.ToString(@"hh\:mm\:ss");

      if (isRecording)
      {
        DrawOnBitmap(e.Bitmap, e.Timestamp, timeString, frameNumberLocal);
        recorder.Add(e.Bitmap);
        // The same bitmap is written once more for each reported error frame; NumErrorFrames of 2
        // puts three copies into the video.
        for (int i = 0; i < e.NumErrorFrames; i++)
        {
          recorder.Add(e.Bitmap);
        }
      }

      // The bitmap is disposed whether or not it was recorded, so EvtFrame below carries only
      // frame data and never the image.
      e.Bitmap?.Dispose();

      cameraControl.Render(e.MemoryID);

      // BeginInvoke queues the UI event without waiting, so this handler returns without waiting
      // for the UI thread.
      Application.Current.Dispatcher.BeginInvoke(new Action(() =>
      {        
        EvtFrame?.Invoke(this, new ControlFrameEventArgs(CameraInfo, e.Timestamp, timeString, frameNumberLocal, e.NumErrorFrames));
      }));      
    }

    private void OnCameraError(object sender, CameraErrorEventArgs e)
    {
      // Unlike the connection and frame events, errors are raised on the calling thread and keep
      // the camera interface as sender.
      EvtError?.Invoke(sender, new ControlErrorEventArgs(e.ErrorMessage));
    }

    private void DrawOnBitmap(Bitmap bitmap, DateTime timestamp, string timeString, int frameNumber)
    {
      using (Graphics g = Graphics.FromImage(bitmap))
      using (Font drawFont = new Font("Arial", 9))
      {
        // The frame number is drawn 10 pixels right of baseOffset, which is the duration box's
        // width when one is drawn and 0 otherwise.
        float baseOffset = 0;

        if (includeTimestampOnFrame)
        {
          DrawTimestamp(bitmap, timestamp, g, drawFont);
        }

        if (includeDurationOnFrame)
        {
          baseOffset = DrawDuration(bitmap, timeString, g, drawFont);
        }

        if (includeNumberOnFrame)
        {
          DrawFrameNumber(bitmap, frameNumber, g, drawFont, baseOffset);
        }
      }
    }

    private static void DrawTimestamp(Bitmap bitmap, DateTime timestamp, Graphics g, Font drawFont)
    {
      // The DateTime's default string does not show milliseconds, so they are appended as three
      // digits, e.g. " 007".
      string timestampString = timestamp + " " + timestamp.Millisecond.ToString("000");
      SizeF stringSize = g.MeasureString(timestampString, drawFont);

      var stringRect = new RectangleF();
      // Places the text box in the bottom-right corner, sized to the measured string.
      stringRect.X = bitmap.Width - stringSize.Width;
      stringRect.Y = bitmap.Height - stringSize.Height;
      stringRect.Width = stringSize.Width;
      stringRect.Height = stringSize.Height;

      g.FillRectangle(Brushes.White, stringRect);

      g.DrawString(timestampString, drawFont, Brushes.Blue, stringRect.X, stringRect.Y);
    }

    private static void DrawFrameNumber(Bitmap bitmap, int frameNumber, Graphics g, Font drawFont, float offset)
    {
      string frameNumberString = frameNumber.ToString();
      SizeF stringSize = g.MeasureString(frameNumberString, drawFont);

      var stringRect = new RectangleF();
      stringRect.X = offset + 10;
      stringRect.Y = bitmap.Height - stringSize.Height;
      stringRect.Width = stringSize.Width;
      stringRect.Height = stringSize.Height;

      g.FillRectangle(Brushes.White, stringRect);

      g.DrawString(frameNumberString, drawFont, Brushes.Blue, stringRect.X, stringRect.Y);
    }

    private static float DrawDuration(Bitmap bitmap, string timeString, Graphics g, Font drawFont)
    {
      SizeF stringSize = g.MeasureString(timeString, drawFont);

      var stringRect = new RectangleF();
      // The duration sits at the bottom-left, and its width is returned so DrawFrameNumber can
      // start after it.
      stringRect.X = 0;
      stringRect.Y = bitmap.Height - stringSize.Height;
      stringRect.Width = stringSize.Width;
      stringRect.Height = stringSize.Height;

      g.FillRectangle(Brushes.White, stringRect);
      g.DrawString(timeString, drawFont, Brushes.Blue, stringRect.X, stringRect.Y);
      return stringRect.Width;
    }

    public void SetDisplayHandle(IntPtr newDisplayHandle)
    {
      cameraControl.SetDisplayHandle(newDisplayHandle);
    }

    public async Task<bool> SetFrameRateAsync(int newFrameRate)
    {
      // The stored rate changes even when the camera rejects the new value.
      frameRate = newFrameRate;
      return await cameraControl.SetFramerateAsync(frameRate);
    }

    public double GetFrameRate()
    {
      return cameraControl.GetFramerate();
    }

    public async Task AdjustFrameRateAsync()
    {
      // The strict < keeps the first of two equally close rates. If the available rates were 30
      // and 60, a stored 45 would pick 30. With no available rates, -1 would be sent to the
      // camera.
      int closestFrameRate = -1;
      double closestFrameRateDistance = double.MaxValue;

      foreach (int fps in VideoSettings.AvailableFrameRates)
      {
        if (Math.Abs(frameRate - fps) < closestFrameRateDistance)
        {
          closestFrameRate = fps;
          closestFrameRateDistance = Math.Abs(frameRate - fps);
        }
      }

      await SetFrameRateAsync(closestFrameRate);
    }

    public async Task<bool> SetExposureTimeAsync(double exposureTime)
    {
      return await cameraControl.SetExposureTimeAsync(exposureTime);
    }

    public double GetMinExposureTime()
    {
      return cameraControl.GetMinExposureTime();
    }

    public double GetMaxExposureTime(Size format)
    {
      return cameraControl.GetMaxExposureTime(format);
    }

    public double GetExposureTime()
    {
      return cameraControl.GetExposureTime();
    }

    public async Task<bool> SetExposureTimeAuto(bool enabled)
    {
      return await cameraControl.SetExposureTimeAutoAsync(enabled);
    }

    public bool GetExposureTimeAuto()
    {
      return cameraControl.GetExposureTimeAuto();
    }

    public async Task<bool> SetMasterGainAsync(int gain)
    {
      return await cameraControl.SetMasterGainAsync(gain);
    }

    public int GetMasterGain()
    {
      return cameraControl.GetMasterGain();
    }

    public async Task<bool> SetMasterGainAutoAsync(bool enabled)
    {
      return await cameraControl.SetMasterGainAutoAsync(enabled);
    }

    public bool GetMasterGainAuto()
    {
      return cameraControl.GetMasterGainAuto();
    }

    public async Task<bool> SetResolutionAsync(Size newResolution)
    {
      // The stored resolution is also used as the recorder size in StartVideoFileRecording,
      // whether or not the camera accepts it.
      resolution = newResolution;
      return await cameraControl.SetImageFormatAsync(resolution);
    }

    public Size GetResolution()
    {
      return cameraControl.GetCurrentImageFormat();
    }

    public async Task SetDefaultPixelFormatAsync(bool hardwareColorCorrection)
    {
      await cameraControl.SetDefaultPixelFormatAsync(hardwareColorCorrection);
    }

    public bool SetFileFormat(FileFormat format)
    {
      // An unsupported codec and container pair is rejected and leaves the recorder's format
      // unchanged.
      if (!BranelorVideoCreator.CodecFormatChecker.IsValidCombination(format.Codec, format.Format))
      {
        return false;
      }
      recorder.VideoFormat = format;
      return true;
    }

    public void SetFileName(string newFileName)
    {
      fileName = newFileName;
    }

    public string GetFileName()
    {
      return fileName;
    }

    public void IncludeDurationOnFrame(bool include)
    {
      includeDurationOnFrame = include;
    }

    public void IncludeNumberOnFrame(bool include)
    {
      includeNumberOnFrame = include;
    }

    public void IncludeTimestampOnFrame(bool include)
    {
      includeTimestampOnFrame = include;
    }

    public async Task StopRecordingAsync()
    {
      bool success = await cameraControl.StopRecordingAsync();
      // Finishing, clearing and restarting the queue drops frames still waiting, so none are
      // recorded after the recorder stops.
      frameQueue.Finish();
      frameQueue.Clear();
      frameQueue.Start();
      isRecording = false;
      StopVideoFileRecording();

      // The failure is reported only after the queue reset and recorder stop have run, so cleanup
      // happens either way.
      if (!success)
      {
        EvtError?.Invoke(this, new ControlErrorEventArgs("Stop recording failed"));
      }
    }

    public async Task StartPreviewAsync(int fps)
    {
      // The result of setting the preview rate is ignored; preview starts even if the camera
      // refused the rate.
      await cameraControl.SetFramerateAsync(fps);
      await StartPreviewAsync();
    }

    public async Task StartPreviewAsync()
    {      
      if (!await cameraControl.StartPreviewAsync())
      {
        EvtError?.Invoke(this, new ControlErrorEventArgs("Start preview failed"));        
      }
    }

    public async Task StopAcquisitionAsync()
    {      
      if (!await cameraControl.StopAcquisitionAsync())
      {
        EvtError?.Invoke(this, new ControlErrorEventArgs("Stop acquisition failed"));        
      }
    }

    public async Task StopPreviewAsync()
    {
      await cameraControl.StopPreviewAsync();
      frameQueue.Finish();
      frameQueue.Clear();
      frameQueue.Start();
    }

    public bool PrepareRecording(bool synchronize, int videoFrameRate)
    {
      cameraControl.EnableTrigger(synchronize);
      // The video frame rate replaces the stored frameRate, which StartVideoFileRecording passes
      // to the recorder.
      frameRate = videoFrameRate;
      if (!StartVideoFileRecording())
      {
        return false;
      }

      return true;
    }

    public async Task StartRecordingAsync(bool synchronize, int cameraFrameRate, int videoFrameRate)
    {
      if (synchronize)
      {
        await cameraControl.SwitchPreviewToTriggeredRecordingAsync(cameraFrameRate, videoFrameRate);
      } else
      {
        await cameraControl.SwitchPreviewToFreeRunRecordingAsync(cameraFrameRate, videoFrameRate);
      }

      // Resets numbering after the switch, so numbers taken by frames from the preview phase are
      // dropped and the first recorded frame becomes frame 1 and sets the duration's zero point.
      eventFrameNumber = 0;

      isRecording = true;
    }

    public async Task SetRecordingStartSignalAsync(bool synchronize)
    {
      if (synchronize)
      {
        await cameraControl.SetTriggeredRecordingStartAsync();
      } else
      {
        await cameraControl.SetFreeRunRecordingStartAsync();
      }
    }

    public async Task SetRecordingStopSignalAsync(bool synchronize)
    {
      // Only triggered recording has a stop signal; in free-run mode this does nothing.
      if (synchronize)
      {
        await cameraControl.StopTriggeredRecordingAsync();
      }
    }

    public void StopVideoFileRecording()
    {
      recorder.Stop();
    }

    private bool StartVideoFileRecording()
    {
      try
      {
        // If reading the pixel format throws, an error event is raised and the recorder is not
        // started.
        ColorPixelMode colorPixelMode = cameraControl.GetPixelFormat();
        recorder.PixelFormat = colorPixelMode.PixelFormat;
      } catch (Exception)
      {
        EvtError?.Invoke(this, new ControlErrorEventArgs("Pixel format not supported!"));
        return false;
      }
      // The size and frame rate are the values last stored by SetResolutionAsync and by
      // PrepareRecording or the frame rate setters.
      recorder.Size = resolution;
      recorder.FrameRate = frameRate;
      recorder.Start(fileName);

      return true;
    }

    public void Finish()
    {
      cameraControl.Finish();
      frameQueue.Finish();
      // The recorder is stopped only if it is still running.
      if (recorder.IsRunning)
      {
        recorder.Stop();
      }
    }

    public bool IsStartPossible()
    {
      return cameraControl != null && cameraControl.IsCameraConnected();
    }

    public string GetCameraAboutText()
    {
      return cameraControl.GetCameraInfo();
    }

    public async Task ApplyDefaultParameterFromFileAsync(string parameterFileName)
    {
      await cameraControl.LoadParameterFileAsync(parameterFileName);
    }

    public async Task SaveParameterToCameraAsync()
    {
      await cameraControl.SaveCurrentParameterToCameraAsync();
    }

    public async Task ResetCameraParameterAsync()
    {
      await cameraControl.ResetDefaultParameterAsync();
    }
  }
}
