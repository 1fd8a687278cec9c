/*
 * Tests for the ONNX-based detectors. Three of them write a tiny model with TinyOnnx.WriteAsset,
 * run it on the CPU provider over a hand-built RGBA buffer, and delete the model file in finally
 * so it is removed even when an assertion fails.
 */
using Once.VideoAnalyser.AI;
using Xunit;

namespace Once.Tests.AI;

public class DetectorTests
{
    [Fact]
    public void Runtime_probe_loads_onnx_runtime_and_names_its_native_module()
    {
        Assert.True(AiRuntime.EnsureAvailable());
        Assert.Equal(string.Empty, AiRuntime.LastError);
        Assert.Contains("onnxruntime", AiRuntime.DescribeNativeModules());
    }

    [Fact]
    public unsafe void Segmentator_writes_the_model_channel_into_alpha()
    {
        var path = TinyOnnx.WriteAsset(TinyOnnx.Segmentation(), Segmentator.LoadAsset);
        try
        {
            const int w = 40, h = 30;
            var rgba = new byte[w * h * 4];
            // Green is i*7 cut to its low byte (i = 40 gives 280, stored as 24), so most pixels
            // differ in green, and alpha starts at 0 so a copy into it shows.
            for (int i = 0; i < w * h; i++) { rgba[4 * i] = 10; rgba[4 * i + 1] = (byte)(i * 7); rgba[4 * i + 2] = 200; rgba[4 * i + 3] = 0; }
            using var seg = new Segmentator(path, "cpu");
            Assert.Equal(string.Empty, seg.InitError);
            // Height comes before width here and in the Detect calls below.
            fixed (byte* p = rgba) seg.ReplaceImageChannel(p, h, w);
            // The identity model's channel 1 is green, so alpha now holds green; red stays.
            for (int i = 0; i < w * h; i++)
            {
                Assert.Equal(rgba[4 * i + 1], rgba[4 * i + 3]);
                Assert.Equal(10, rgba[4 * i]);
            }
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public unsafe void Object_detector_keeps_confident_boxes_after_nms_as_corners()
    {
        // Columns 1 to 4 are centre x, centre y, width and height, and the last is the confidence.
        // The second box overlaps the first by 18 x 40 = 720 of a union of 880, an IoU of about
        // 0.82.
        var rows = new float[,]
        {
            { 50, 60, 20, 40, 1, 0.9f },   // kept: (40,40)-(60,80)
            { 52, 60, 20, 40, 1, 0.8f },   // overlaps the first: suppressed
            { 150, 30, 10, 20, 1, 0.7f },  // kept: (145,20)-(155,40)
            { 100, 100, 10, 10, 1, 0.3f }, // below the confidence cut
        };
        var path = TinyOnnx.WriteAsset(TinyOnnx.Detector(rows), ObjectDetector.LoadAsset);
        try
        {
            var det = new ObjectDetector(path, "cpu");
            Assert.Equal(string.Empty, det.InitError);
            var frame = new byte[200 * 120 * 4];
            List<(int, int, int, int)> boxes;
            fixed (byte* p = frame) boxes = det.Detect(p, 120, 200).Select(b => (b.Item1, b.Item2, b.Item3, b.Item4)).ToList();
            Assert.Equal([(40, 40, 60, 80), (145, 20, 155, 40)], boxes);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public unsafe void Object_detector_with_missing_model_reports_init_error_and_detects_nothing()
    {
        // No execution provider is passed and the file does not exist. The constructor is expected
        // to put this in InitError rather than throw, and Detect then returns no boxes.
        var det = new ObjectDetector(Path.Combine(Path.GetTempPath(), "once-no-such-model.onnx"));
        Assert.Contains("FileNotFoundException", det.InitError);
        var frame = new byte[64 * 64 * 4];
        fixed (byte* p = frame) Assert.Empty(det.Detect(p, 64, 64));
    }

    [Fact]
    public unsafe void Keypoint_detector_scales_to_the_frame_and_drops_hidden_and_border_points()
    {
        // Four keypoints as x,y pairs in the 64 x 32 model space. Slot 0 at (10,10) becomes
        // (20,20) and slot 1 at (32,16) becomes (64,32) in the 128 x 64 frame.
        var xy = new float[] { 10, 10, 32, 16, 0.5f, 5, 20, 10 };
        var vis = new float[] { 0.9f, 0.8f, 0.95f, 0.3f };
        var path = TinyOnnx.WriteAsset(TinyOnnx.Keypoints(64, 32, xy, vis), KeypointDetector.LoadAsset);
        try
        {
            using var kd = new KeypointDetector(path, 64, 32, executionProvider: "cpu");
            var frame = new byte[128 * 64 * 4];
            DetectedKeypoint[] kps;
            fixed (byte* p = frame) kps = kd.Detect(p, 64, 128);
            // Model pixels times 2 (128/64, 64/32); slot 2 lies on the border, slot 3 is below 0.4.
            Assert.Equal([new DetectedKeypoint(0, 20, 20, 0.89990234f), new DetectedKeypoint(1, 64, 32, 0.7998047f)], kps);
        }
        finally { File.Delete(path); }
    }
}
