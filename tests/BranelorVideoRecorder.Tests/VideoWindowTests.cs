/*
 * Tests the parameter dialog and camera settings view models without any window. CreateDialog
 * gives the dialog video settings, file name settings and two cameras. Cam1 carries the settings
 * under test, and Cam2 has auto gain on, so per-camera behaviour can be compared. Changes made in
 * the dialog reach the passed settings objects only through ReadOut. Notify decides whether change
 * events fire, and the exposure limits pull the current exposure into range.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Branelor.VideoControl.Settings;
using Branelor.VideoRecorder.ViewModels;
using BranelorVideoCreator;
using Xunit;

namespace BranelorVideoRecorder.Tests
{
    public class VideoWindowTests
    {
        private static readonly CameraInfo Cam1 = new CameraInfo("4102800001", 1, CameraInfo.enCameraModel.UI3140);
        private static readonly CameraInfo Cam2 = new CameraInfo("4102800002", 2, CameraInfo.enCameraModel.UI3240NIR);

        private static ParameterDialogViewModel CreateDialog(VideoSettings video, FileNameCreatorSettings files, CameraSettings cam1, bool isPreview = true)
            => new ParameterDialogViewModel(video, files, new Dictionary<CameraInfo, CameraSettings> { { Cam1, cam1 }, { Cam2, new CameraSettings { AutoMasterGain = true } } }, isPreview);

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ParameterDialog_OkWritesChoicesCancelLeavesSettings(bool ok)
        {
            var video = new VideoSettings();
            var files = new FileNameCreatorSettings();
            var cam1 = new CameraSettings { ExposureTime = 12 };
            var vm = CreateDialog(video, files, cam1);
            // Camera rows follow the dictionary order, and each row starts from the settings
            // passed for it.
            Assert.Equal(new[] { Cam1, Cam2 }, vm.CameraSettings.Select(e => e.CameraInfo));
            Assert.Equal(12, vm.CameraSettings[0].ExposureTime);

            vm.SelectedFrameRate = 25;
            vm.SelectedResolution = new Size(640, 480);
            vm.SelectedFileFormat = new FileFormat(VideoCreatorSettings.enCodec.MJPEG, VideoCreatorSettings.enFormat.AVI);
            vm.IncludeTimestamp = true;
            vm.FileName = "Trial";
            vm.CameraSettings[0].ExposureTime = 20;
            if (ok)
            {
                vm.ReadOut();
            }

            // Without ReadOut the defaults remain: 50 Hz, 1280×1024, MPEG4 with extension "mp4",
            // no timestamp, and base name "BranelorVideo". With ReadOut, choosing an AVI format
            // also sets the extension to "avi".
            Assert.Equal(ok ? 25 : 50, video.FrameRate);
            Assert.Equal(ok ? new Size(640, 480) : new Size(1280, 1024), video.Resolution);
            Assert.Equal(ok ? "avi" : "mp4", files.FileExtension);
            Assert.Equal(ok ? VideoCreatorSettings.enCodec.MJPEG : VideoCreatorSettings.enCodec.MPEG4, video.VideoFormat.Codec);
            Assert.Equal(ok, video.IncludeTimestamp);
            Assert.Equal(ok ? "Trial" : "BranelorVideo", files.FileName);
            Assert.Equal(ok ? 20 : 12, cam1.ExposureTime);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ParameterDialog_FrameRateAndResolutionEventsComeFromViewModelUnlessNotifyOff(bool notify)
        {
            var vm = CreateDialog(new VideoSettings(), new FileNameCreatorSettings(), new CameraSettings());
            var raised = new List<(object, object)>();
            // The sender is recorded to check that the events come from the view model itself.
            vm.EvtFrameRateChanged += (s, e) => raised.Add((s, e.FrameRateInHz));
            vm.EvtResolutionChanged += (s, e) => raised.Add((s, e.Resolution));
            vm.Notify = notify;

            vm.SelectedFrameRate = 20;
            vm.SelectedResolution = new Size(800, 600);

            // With Notify off no event fires, but the new value is still stored.
            Assert.Equal(notify ? new (object, object)[] { (vm, 20), (vm, new Size(800, 600)) } : new (object, object)[0], raised);
            Assert.Equal(new Size(800, 600), vm.SelectedResolution);
        }

        [Fact]
        public void ParameterDialog_ResolutionListShowsInsertedCameraResolutionAfterRefresh()
        {
            var vm = CreateDialog(new VideoSettings(), new FileNameCreatorSettings(), new CameraSettings());
            var cameraResolution = new Size(1936, 1216);
            // AvailableResolutions is a shared static list, so finally removes the inserted size
            // for other tests. The dialog keeps its earlier list until
            // RefreshResolutionDisplayList copies the shared list again.
            VideoSettings.AvailableResolutions.Insert(0, cameraResolution);
            try
            {
                Assert.DoesNotContain(cameraResolution, vm.Resolutions);
                vm.RefreshResolutionDisplayList();
                Assert.Equal(VideoSettings.AvailableResolutions, vm.Resolutions);
            }
            finally
            {
                VideoSettings.AvailableResolutions.Remove(cameraResolution);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ParameterDialog_AutoCamerasAreRefreshedAndRecordingLocksLoadAndReset(bool isPreview)
        {
            var vm = CreateDialog(new VideoSettings(), new FileNameCreatorSettings(), new CameraSettings(), isPreview);
            // Only cameras with an auto setting on are listed. Turning on AutoExposure in Cam1's
            // row adds Cam1, and the entry's value is that row object itself.
            Assert.Equal(new[] { Cam2 }, vm.GetCamerasWithAutoSettings().Keys);
            vm.CameraSettings[0].AutoExposure = true;
            Assert.Same(vm.CameraSettings[0], vm.GetCamerasWithAutoSettings()[Cam1]);

            // The Load and Reset commands can run only in preview; with isPreview false both are
            // disabled for every camera.
            Assert.All(vm.CameraSettings, e => Assert.Equal(isPreview, e.CmdLoadSettings.CanExecute(null) && e.CmdResetSettings.CanExecute(null)));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CameraSettings_ExposureLimitsMoveExposure(bool notify)
        {
            var vm = new CameraSettingsViewModel();
            vm.Initialize(Cam1, new CameraSettings { ExposureTime = 10 });
            // Setting the maximum to 40 first keeps the later minimum of 20 inside the range.
            vm.MaxExposureTime = 40;
            var raised = new List<double>();
            vm.EvtExposureTimeChanged += (s, e) => raised.Add(e.ExposureTime);
            vm.Notify = notify;

            // Raising the minimum above the current 10 pulls exposure up to 20. Lowering the
            // maximum below that pulls it down to 15. With Notify on, each move raises one
            // exposure event.
            vm.MinExposureTime = 20;
            Assert.Equal(20, vm.ExposureTime);
            vm.MaxExposureTime = 15;
            Assert.Equal(15, vm.ExposureTime);

            Assert.Equal(notify ? new[] { 20.0, 15.0 } : new double[0], raised);
        }
    }
}
