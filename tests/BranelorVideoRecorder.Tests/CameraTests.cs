using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.VideoControl.IO;
using Branelor.VideoControl.Settings;
using BranelorVideoCreator;
using Xunit;
using Codec = BranelorVideoCreator.VideoCreatorSettings.enCodec;
using Format = BranelorVideoCreator.VideoCreatorSettings.enFormat;
using Model = Branelor.VideoControl.Settings.CameraInfo.enCameraModel;

namespace BranelorVideoRecorder.Tests
{
    /// <summary>
    /// Cameras and recording on the uEye stand-in; each test opens its own simulated device.
    /// </summary>
    public class CameraTests
    {
        /// <summary>
        /// Seven devices in serial:device id:model form; IDs 1 to 6 are each opened by one test,
        /// and the UI148xLE-C on ID 8 is the model the discoverer is expected to leave out.
        /// </summary>
        private const string Cameras = "4102800001:1:UI314xCP-C;4102800002:2:UI324xCP-NIR;4102800003:3:UI336xCP-NIR;"
            + "4102800004:4:UI314xCP-C;4102800005:5:UI314xCP-C;4102800006:6:UI314xCP-C;4102800008:8:UI148xLE-C";

        /// <summary>
        /// xUnit builds a new instance for every test, so this resets the process-wide setting
        /// before each one, undoing the device 9 that the discovery test adds.
        /// </summary>
        public CameraTests()
        {
            Environment.SetEnvironmentVariable("UEYE_STUB_CAMERAS", Cameras);
        }

        /// <summary>
        /// Fails the test unless InitializeAsync returns true for the device ID, then stops
        /// acquisition so each test starts preview or recording itself.
        /// </summary>
        private static async Task<T> OpenAsync<T>(int deviceID) where T : IDSCamera3140Interface, new()
        {
            T camera = new T();
            Assert.True(await camera.InitializeAsync(deviceID, false));
            await camera.StopAcquisitionAsync();
            return camera;
        }

        /// <summary>
        /// Finish closes the camera on its own thread; waits until the device is free again.
        /// </summary>
        private static async Task CloseAsync(IDSCamera3140Interface camera)
        {
            // The serial is taken before Finish so the wait below can still look the device up in
            // the list.
            string serial = camera.GetCameraSerialNumber();
            camera.Finish();
            // A camera's Value is true while it is in use; the wait ends once no listed camera
            // with this serial is in use, which also holds if the serial has left the list.
            await WaitForAsync(() => !IDSCamera3140Interface.GetAvailableCameras().Any(c => c.Key.SerialNumber == serial && c.Value));
        }

        private static async Task WaitForAsync(Func<bool> condition)
        {
            // Checks up to 100 times, 100 ms apart, about 10 s in all, then asserts once more so a
            // condition that never holds fails the test rather than hanging it.
            for (int i = 0; i < 100 && !condition(); i++)
                await Task.Delay(100);
            Assert.True(condition());
        }

        [Fact]
        public async Task SimulatedCameraPreviewDeliversFramesOfTheSetSize()
        {
            var camera = await OpenAsync<IDSCamera3140Interface>(1);
            var sizes = new List<Size>();
            // Frames arrive on another thread, so the list is locked; the handler keeps only the
            // size and disposes each bitmap.
            camera.EvtFrame += (s, e) => { lock (sizes) sizes.Add(e.Bitmap.Size); e.Bitmap.Dispose(); };
            Assert.True(await camera.SetImageFormatAsync(new Size(800, 600)));
            await camera.SetFramerateAsync(25);
            Assert.True(await camera.StartPreviewAsync());
            // Three frames show that preview runs; their sizes are checked only after the camera
            // is closed.
            await WaitForAsync(() => { lock (sizes) return sizes.Count >= 3; });
            await CloseAsync(camera);
            lock (sizes) Assert.All(sizes, size => Assert.Equal(new Size(800, 600), size));
        }

        [Fact]
        public async Task SetImageFormatTakesAListedFormatElseACentredAoiOnTheGrid()
        {
            var camera = await OpenAsync<IDSCamera3140Interface>(4);
            var errors = new List<string>();
            camera.EvtError += (s, e) => errors.Add(e.ErrorMessage);
            Assert.Contains(new Size(1024, 768), camera.GetAvailableImageFormats());
            Assert.DoesNotContain(new Size(1000, 500), camera.GetAvailableImageFormats());
            Assert.True(await camera.SetImageFormatAsync(new Size(1024, 768)));
            // 1000x500 is not listed but sits on the grid, 1000 = 125 × 8 wide and 500 lines even,
            // so it is expected to be taken as an AOI without any error.
            Assert.True(await camera.SetImageFormatAsync(new Size(1000, 500)));
            await camera.StartPreviewAsync();
            // The AOI is read back as the current format while preview runs.
            Assert.Equal(new Size(1000, 500), camera.GetCurrentImageFormat());
            await camera.StopAcquisitionAsync();
            // Off the 8-pixel width grid, off the 2-line height grid, larger than every format:
            // refused before the driver is asked.
            Assert.Empty(errors);
            Assert.False(await camera.SetImageFormatAsync(new Size(1001, 500)));
            Assert.False(await camera.SetImageFormatAsync(new Size(1000, 501)));
            Assert.False(await camera.SetImageFormatAsync(new Size(1400, 1000)));
            // Each refusal is expected to raise EvtError exactly once, in call order, with the
            // size written as width x height.
            Assert.Equal(new[] { "1001x500", "1000x501", "1400x1000" }.Select(s => "Image format " + s + " is not available for this camera."), errors);
            await CloseAsync(camera);
        }

        [Fact]
        public async Task ExposureSurvivesFrameRateAndFormatChanges()
        {
            var camera = await OpenAsync<IDSCamera3140Interface>(5);
            await camera.SetFramerateAsync(50);
            // 12.5 ms fits inside the 20 ms frame period at 50 fps; the checks below expect
            // neither the drop to 25 fps nor a new image format to change it.
            Assert.True(await camera.SetExposureTimeAsync(12.5));
            await camera.SetFramerateAsync(25);
            Assert.Equal(12.5, camera.GetExposureTime());
            Assert.True(await camera.SetImageFormatAsync(new Size(640, 480)));
            Assert.Equal(12.5, camera.GetExposureTime());
            await CloseAsync(camera);
        }

        [Fact]
        public async Task Camera3240NIRCapsMaxExposureByTableWithOffsetOnlyInTriggeredRecording()
        {
            var camera = await OpenAsync<IDSCamera3240NIRInterface>(2);
            Size vga = new Size(640, 480);
            await camera.SetFramerateAsync(25);
            // At 25 fps the expected maximum comes from a per-size table, 24.25 for 640x480 and
            // 23.3 for 1280x1024, both below the 40 ms frame period.
            Assert.Equal(24.25, camera.GetMaxExposureTime(vga));
            Assert.Equal(23.3, camera.GetMaxExposureTime(new Size(1280, 1024)));
            await camera.SetFramerateAsync(10);
            // At 10 and 27 fps the expected maximum is the whole frame period, 1000 / 10 = 100 and
            // 1000 / 27 ≈ 37.04 ms, compared to six decimal places.
            Assert.Equal(100, camera.GetMaxExposureTime(vga), 6);
            await camera.SetFramerateAsync(27);
            Assert.Equal(1000 / 27.0, camera.GetMaxExposureTime(vga), 6);
            camera.EnableTrigger(true);
            Assert.True(await camera.SwitchPreviewToTriggeredRecordingAsync(27, 25));
            // In triggered recording at 27 camera fps for 25 fps video the VGA maximum is expected
            // back at the 24.25 table value instead of 1000 / 27.
            Assert.Equal(24.25, camera.GetMaxExposureTime(vga));
            await CloseAsync(camera);
        }

        /// <summary>
        /// The handler holds one frame long enough for the 20 buffers to run out; in triggered
        /// mode each frame's count is the timestamp gap in video frame intervals, not the driver's.
        /// </summary>
        [Fact]
        public async Task TriggeredRecordingCountsMissingFramesFromTheTimestampGap()
        {
            var camera = await OpenAsync<IDSCamera3140Interface>(3);
            await camera.SetImageFormatAsync(new Size(640, 480));
            var frames = new List<IDSCamera3140Interface.CameraFrameEventArgs>();
            camera.EvtFrame += (s, e) =>
            {
                // The bitmap is freed at once; only CameraTick and NumErrorFrames of the kept
                // arguments are read later.
                e.Bitmap.Dispose();
                lock (frames) frames.Add(e);
                // Sleeping inside the handler on the fifth frame holds up delivery for 1.5 s while
                // the camera keeps capturing.
                if (frames.Count == 5)
                    Thread.Sleep(1500);
            };
            camera.EnableTrigger(true);
            Assert.True(await camera.SwitchPreviewToTriggeredRecordingAsync(27, 25));
            // Waiting for 35 frames leaves frames both before and well after the stall.
            await WaitForAsync(() => { lock (frames) return frames.Count >= 35; });
            await CloseAsync(camera);

            lock (frames)
            {
                for (int i = 1; i < frames.Count; i++)
                {
                    long gap = (long)Math.Round((frames[i].CameraTick - frames[i - 1].CameraTick) / 400000.0);
                    Assert.Equal(Math.Max(0, gap - 1), frames[i].NumErrorFrames);
                }
                // The 1.5 s stall spans about 37 video intervals at 25 fps, part of which the 20
                // buffers absorb, so the total missing is expected between 10 and 30.
                Assert.InRange(frames.Sum(f => f.NumErrorFrames), 10, 30);
            }
        }

        [Fact]
        public async Task DiscovererListsOnlyTheKnownModelsAndReportsPlugging()
        {
            var discoverer = new IDSCameraDiscoverer();
            var models = discoverer.GetAvailableCameras().Keys.ToDictionary(c => c.SerialNumber, c => c.Model);
            // UI314xCP-C maps to UI3140, UI324xCP-NIR to UI3240NIR and UI336xCP-NIR to UI3360NIR,
            // while the UI148xLE-C on device 8 must not appear.
            Assert.Equal(Model.UI3140, models["4102800001"]);
            Assert.Equal(Model.UI3240NIR, models["4102800002"]);
            Assert.Equal(Model.UI3360NIR, models["4102800003"]);
            Assert.False(models.ContainsKey("4102800008"));

            var changed = new TaskCompletionSource<bool>();
            // TrySetResult, because the event may fire more than once and a second SetResult would
            // throw.
            discoverer.EvtDeviceConnectionStateChanged += (s, e) => changed.TrySetResult(true);
            Assert.True(discoverer.StartMonitoringCameraConnections().IsOK());
            Environment.SetEnvironmentVariable("UEYE_STUB_CAMERAS", Cameras + ";4102800009:9:UI314xCP-C");
            // WhenAny returns the event's task only if it completed before the 5 s delay.
            Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(5000)));
            discoverer.StopMonitoringCameraConnections();
        }

        [Theory]
        [InlineData(Model.UI3140, typeof(IDSCamera3140Interface))]
        [InlineData(Model.UI3240NIR, typeof(IDSCamera3240NIRInterface))]
        [InlineData(Model.UI3360NIR, typeof(IDSCamera3360NIRInterface))]
        public void FactoryPicksTheInterfaceByModel(Model model, Type type)
        {
            ICameraInterface camera = new CameraInterfaceFactory().CreateCameraInterface(model);
            Assert.IsType(type, camera);
            // The cast expects each created interface to be an IDSCamera3140Interface, and its
            // CameraModel to be the model asked for.
            Assert.Equal(model, ((IDSCamera3140Interface)camera).CameraModel);
        }

        [Fact]
        public void RecorderWritesEveryFrameInTheChosenCodecAndContainer()
        {
            FileFormat fileFormat = new FileFormat(Codec.MPEG4, Format.AVI);
            // A GUID names the file in the temp folder, and FileExtension gives it the container's
            // extension.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "." + fileFormat.FileExtension);
            var recorder = new Recorder { PixelFormat = PixelFormat.Format24bppRgb, Size = new Size(320, 240), FrameRate = 25, VideoFormat = fileFormat };
            recorder.Start(file);
            for (int i = 0; i < 30; i++)
            {
                using (Bitmap bitmap = new Bitmap(320, 240, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                        g.Clear(Color.FromArgb(i * 8, 255 - i * 8, 0));
                    recorder.Add(bitmap);
                }
            }
            recorder.Stop();

            // ffprobe is run from the PATH; -count_frames decodes the stream to count its frames,
            // and csv=p=0 prints codec, width, height and frame count as one comma-separated line.
            var probe = Process.Start(new ProcessStartInfo("ffprobe", "-v error -count_frames -select_streams v:0 -show_entries stream=codec_name,width,height,nb_read_frames -of csv=p=0 \"" + file + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The output is read to the end before WaitForExit so a full pipe cannot stall
            // ffprobe.
            string output = probe.StandardOutput.ReadToEnd().Trim();
            probe.WaitForExit();
            // The file is deleted before the assertion, so a failed check still leaves no file
            // behind.
            File.Delete(file);
            Assert.Equal("mpeg4,320,240,30", output);
        }

        [Fact]
        public async Task CameraThreadHandsAnActionsErrorToItsCallerAndRunsOn()
        {
            var thread = new CameraThread();
            // Both actions throw on the camera thread; each task is expected to fault with that
            // same exception rather than the thread stopping.
            Task failed = thread.ExecuteAsync(p => throw new InvalidOperationException("void"));
            Task<int> failedWithResult = thread.ExecuteAsync<int>(p => throw new InvalidOperationException("result"));
            // The 5 s limit turns a task that never completes into a failure instead of a hung
            // test.
            Assert.Same(failedWithResult, await Task.WhenAny(failedWithResult, Task.Delay(5000)));
            Assert.Equal("void", (await Assert.ThrowsAsync<InvalidOperationException>(() => failed)).Message);
            Assert.Equal("result", (await Assert.ThrowsAsync<InvalidOperationException>(() => failedWithResult)).Message);
            // Extra arguments reach the action as the array p; getting 7 back shows the thread
            // still runs after the two failures.
            Assert.Equal(7, await thread.ExecuteAsync<int>(p => (int)p[0], 7));
            thread.Finish();
        }

        [Fact]
        public void SetFileFormatRefusesAPairTheCheckerRejects()
        {
            var control = new Control(new CameraInfo("4102800006", 6, Model.UI3140), new CameraInterfaceFactory());
            // MSVC in an MP4 container is expected to be refused and MPEG4 in the same container
            // accepted.
            Assert.False(control.SetFileFormat(new FileFormat(Codec.MSVC, Format.MP4_VIDEO)));
            Assert.True(control.SetFileFormat(new FileFormat(Codec.MPEG4, Format.MP4_VIDEO)));
            control.Finish();
        }
    }
}
