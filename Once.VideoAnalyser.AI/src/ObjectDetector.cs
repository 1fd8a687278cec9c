/*
 * Runs an ONNX box detector over an RGBA frame and returns non-overlapping boxes as integer corner
 * tuples. The constructor loads the model through LoadAsset and builds a session with a
 * thread-limited default or a named execution provider, storing any failure in InitError instead
 * of throwing. Detect copies the frame unscaled into a zero-padded planar tensor and reads rows of
 * six values from the first output. Rows above the confidence threshold become corner boxes, which
 * then pass through NonMaximumSuppression. DetectDummy returns random fixed-size boxes without a
 * model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace Once.VideoAnalyser.AI;
public class ObjectDetector
{
    /// <summary>
    /// Left unset when construction fails or when the parameterless constructor is used.
    /// </summary>
    private readonly InferenceSession onnx;

    /// <summary>
    /// Holds the full exception text from construction; Detect returns an empty list while it is
    /// non-empty.
    /// </summary>
    public string InitError { get; private set; } = string.Empty;
    public ObjectDetector(string modelpath, string executionSettings = null)
    {
        try
        {
            byte[] model = LoadAsset(modelpath);

            if (string.IsNullOrEmpty(executionSettings))
            {
                // With no provider named, the session uses all but two processors for intra-op
                // work, at least one: 8 processors give 6 threads.
                SessionOptions sessionOptions = new SessionOptions
                {
                    IntraOpNumThreads = Math.Max(1, Environment.ProcessorCount - 2)
                };
                onnx = new InferenceSession(model, sessionOptions);
            }
            else
            {
                SessionOptions sessionOptions = new SessionOptions();

                // Lowercased but not trimmed; an unknown name throws here and is caught below into
                // InitError.
                switch (executionSettings.ToLower())
                {
                    case "dml":
                    case "directml":
                        sessionOptions.AppendExecutionProvider_DML();
                        break;
                    case "cuda":
                    case "nvidia":
                        sessionOptions.AppendExecutionProvider_CUDA();
                        break;
                    case "coreml":
                        sessionOptions.AppendExecutionProvider_CoreML();
                        break;
                    case "cpu":
                        sessionOptions.AppendExecutionProvider_CPU();
                        break;
                    default:
                        throw new ArgumentException("Unknown execution provider: " + executionSettings);
                }
                onnx = new InferenceSession(model, sessionOptions);
            }
        }
        catch (Exception ex)
        {
            InitError = ex.ToString();
        }
    }
    public unsafe List<(int x1, int y1, int x2, int y2)> Detect(byte* rgba, int height, int width, int nrowbytes = 0, bool isTracking = false)
    {
        if (!string.IsNullOrEmpty(InitError))
            return new List<(int x1, int y1, int x2, int y2)>();
        float scale_x = isTracking ? 1 : 1f;
        float scale_y = isTracking ? 1 : 1f;
        if (nrowbytes <= 0)
            nrowbytes = 4 * width;

        // Pads each dimension to the next multiple of 32, always adding at least one block: 480
        // gives 512, and 500 also gives 512.
        int t_height = (int)((1 + Math.Floor((double)(height / 32f))) * 32);
        int t_width = (int)((1 + Math.Floor((double)(width / 32f))) * 32);

        // A new tensor starts zeroed, so the padding beyond the frame stays 0; pixels are copied
        // one-to-one, so no rescale is applied to the boxes.
        Tensor<float> tensor = new DenseTensor<float>([1, 3, t_height, t_width]);
        for (int j = 0; j < height; j++)
        {
            for (int i = 0; i < width; i++)
            {
                // Bytes 0 to 2 of each pixel fill planes 0 to 2 scaled to 0-1; the alpha byte is
                // skipped.
                tensor[0, 0, j, i] = rgba[j * nrowbytes + i * 4] / 255f;
                tensor[0, 1, j, i] = rgba[j * nrowbytes + i * 4 + 1] / 255f;
                tensor[0, 2, j, i] = rgba[j * nrowbytes + i * 4 + 2] / 255f;
            }
        }
        // The model's input must carry the fixed name "images".
        List<NamedOnnxValue> input =
        [
            NamedOnnxValue.CreateFromTensor("images", tensor)
        ];

        using (IDisposableReadOnlyCollection<DisposableNamedOnnxValue> results = onnx.Run(input))
        {
            var outputTensor = results.ToArray()[0].AsTensor<float>();

            var predictions = new List<(int x1, int y1, int x2, int y2, float conf)>();

            // Each row of the first output holds six values; offsets 0 to 3 are read as centre and
            // size, and offset 5 is the confidence that must exceed 0.5.
            for (int i = 0; i < outputTensor.Length / 6; i++)
            {
                if (outputTensor.GetValue(i * 6 + 5) > 0.5f)
                {
                    var x = outputTensor.GetValue(i * 6 + 0);
                    var y = outputTensor.GetValue(i * 6 + 1);
                    var w = outputTensor.GetValue(i * 6 + 2) * scale_x;
                    var h = outputTensor.GetValue(i * 6 + 3);
                    var confidence = outputTensor.GetValue(i * 6 + 5);

                    // Centre and size become corners, truncated to int in the tuple: centre (100,
                    // 60) with size 40x20 gives (80, 50, 120, 70).
                    var x1 = x - w / 2;
                    var y1 = y - h * scale_y / 2;
                    var x2 = x + w / 2;
                    var y2 = y + h / 2;

                    predictions.Add(((int)x1, (int)y1, (int)x2, (int)y2, confidence));
                }
            }
            // Confidence travels into the boxes so NMS can rank them; any box whose IoU with a
            // kept box exceeds 0.5 is dropped.
            var boundingBoxes = ConvertToBoundingBoxes(predictions);

            // apply NMS to reduce overlapping bounding boxes
            var filteredBoxes = NonMaximumSuppression.ApplyNMS(boundingBoxes, 0.5f);

            var result = new List<(int x1, int y1, int x2, int y2)>();

            foreach (var box in filteredBoxes)
            {
                result.Add(((int)box.X1, (int)box.Y1, (int)(box.X2), (int)(box.Y2)));
            }
            return result;
        }
    }

    /// <summary>
    /// Builds no session and leaves InitError empty; DetectDummy needs neither.
    /// </summary>
    public ObjectDetector()
    {
    }

    /// <summary>
    /// Returns ten random 40x70 boxes whose top-left lies in [10, canvas size minus box size); a
    /// canvas narrower than 50 or shorter than 80 makes Random.Next throw because its upper bound
    /// falls below 10.
    /// </summary>
    public List<(int x1, int y1, int x2, int y2)> DetectDummy(float canvasWidth, float canvasHeight)
    {
        if (canvasWidth <= 0 || canvasHeight <= 0)
            return new List<(int x1, int y1, int x2, int y2)>();

        float objectWidth = 40;
        float objectHeight = 70;

        List<(int x1, int y1, int x2, int y2)> objects = new List<(int x1, int y1, int x2, int y2)>();

        // Генерируем координаты для десяти объектов
        Random random = new Random();

        for (int i = 0; i < 10; i++)
        {
            int x = random.Next(10, (int)(canvasWidth - objectWidth));
            int y = random.Next(10, (int)(canvasHeight - objectHeight));
            int x2 = x + (int)objectWidth;
            int y2 = y + (int)objectHeight;
            objects.Add((x, y, x2, y2));
        }

        return objects;
    }

    /// <summary>
    /// Same loading as in KeypointDetector: the leading bytes are XORed with the key up to the
    /// shorter of the two lengths.
    /// </summary>
    public static byte[] LoadAsset(string path)
    {
        byte[] key = new byte[] { 0x00 }; // ASSET_KEY_PLACEHOLDER
        byte[] data = File.ReadAllBytes(path);
        for (int i = 0; i < Math.Min(key.Length, data.Length); i++)
            data[i] ^= key[i];
        return data;
    }
    /// <summary>
    /// Copies each tuple into a BoundingBox; Class stays at its default of 0.
    /// </summary>
    private static List<BoundingBox> ConvertToBoundingBoxes(List<(int x1, int y1, int x2, int y2, float conf)> boxes)
    {
        var result = new List<BoundingBox>();
        foreach (var box in boxes)
        {
            result.Add(new BoundingBox
            {
                X1 = box.x1,
                Y1 = box.y1,
                X2 = box.x2,
                Y2 = box.y2,
                Confidence = box.conf
            });
        }
        return result;
    }
}

/// <summary>
/// Corner coordinates that CalculateIOU treats as inclusive pixel bounds, adding 1 to each extent.
/// </summary>
public class BoundingBox
{
    public float X1 { get; set; }
    public float Y1 { get; set; }
    public float X2 { get; set; }
    public float Y2 { get; set; }

    public int Class { get; set; }
    public float Confidence { get; set; }
}

public static class NonMaximumSuppression
{
    /// <summary>
    /// Greedy suppression that sorts the caller's list in place and empties it, so the list cannot
    /// be reused afterwards. The highest-confidence remaining box is kept, every remaining box
    /// whose IoU with it exceeds the threshold is removed, and this repeats until none remain.
    /// </summary>
    public static List<BoundingBox> ApplyNMS(List<BoundingBox> boxes, float iouThreshold)
    {
        var selectedBoxes = new List<BoundingBox>();

        // Sort the boxes by confidence score (descending order)
        boxes.Sort((a, b) => b.Confidence.CompareTo(a.Confidence));

        while (boxes.Count > 0)
        {
            var box = boxes[0];
            selectedBoxes.Add(box);
            boxes.RemoveAt(0);

            // Walking backwards keeps the remaining indices valid while items are removed.
            for (int i = boxes.Count - 1; i >= 0; i--)
            {
                if (CalculateIOU(box, boxes[i]) > iouThreshold)
                {
                    boxes.RemoveAt(i);
                }
            }
        }

        return selectedBoxes;
    }

    /// <summary>
    /// With (0,0,9,9) and (5,0,14,9) the overlap is 5x10=50 of 100 pixels each, so IoU is 50/150,
    /// about 0.33; disjoint boxes give 0 because each overlap extent is floored at 0.
    /// </summary>
    private static float CalculateIOU(BoundingBox box1, BoundingBox box2)
    {
        float x1 = Math.Max(box1.X1, box2.X1);
        float y1 = Math.Max(box1.Y1, box2.Y1);
        float x2 = Math.Min(box1.X2, box2.X2);
        float y2 = Math.Min(box1.Y2, box2.Y2);

        float intersection = Math.Max(0, x2 - x1 + 1) * Math.Max(0, y2 - y1 + 1);
        float area1 = (box1.X2 - box1.X1 + 1) * (box1.Y2 - box1.Y1 + 1);
        float area2 = (box2.X2 - box2.X1 + 1) * (box2.Y2 - box2.Y1 + 1);

        return intersection / (area1 + area2 - intersection);
    }
}
