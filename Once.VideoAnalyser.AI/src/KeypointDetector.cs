/*
 * Runs an ONNX keypoint model on one RGBA frame and returns the most visible keypoints in frame
 * pixel coordinates. The constructor reads the model file through LoadAsset, picks DirectML or
 * CPU, and records the first input name and every output name. Detect resamples the frame into a
 * normalized planar tensor at the model size and, if configured, converts it to Float16. It then
 * runs the session, rescales the interleaved x,y output from model size to frame size, filters by
 * visibility and border, and keeps the topK by visibility. The session is held until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.ML.OnnxRuntime.Tensors;
using Microsoft.ML.OnnxRuntime;

namespace Once.VideoAnalyser.AI;

/// <summary>
/// Owns one InferenceSession built in the constructor; every Detect call reuses it, and Dispose
/// must come after the last Detect.
/// </summary>
public sealed class KeypointDetector : IDisposable
{
    private readonly InferenceSession _session;
    private readonly string _inputName;
    private readonly string[] _outputNames;

    private readonly int _modelW;   // 768
    private readonly int _modelH;   // 448
    private readonly bool _isFloat16;
    /// <summary>
    /// Chooses both the order of the mean/std values and the order of the planes in preprocessing,
    /// so it must match the channel order the model was exported with.
    /// </summary>
    private readonly bool _bgrInput; // true if exported model expects BGR


    public string ModelPath { get; private set; }
    public KeypointDetector(string modelPath, int modelInputW = 768, int modelInputH = 448, bool useFloat16 = true, bool bgrInput = true, string executionProvider = "directml")
    {
        _modelW = modelInputW;
        _modelH = modelInputH;
        _isFloat16 = useFloat16;
        _bgrInput = bgrInput;
        byte[] asset = LoadAsset(modelPath);
        SessionOptions opts = new SessionOptions();

        // The name is trimmed and lowercased, so " DML " matches; any unrecognised name falls
        // through to the CPU provider rather than failing.
        switch (executionProvider.Trim().ToLowerInvariant())
        {
            case "dml":
            case "directml":
                // AMD/Intel/NVIDIA on Windows – правильный GPU-бэкенд
                opts.AppendExecutionProvider_DML();
                break;
            case "cpu":
            default:
                opts.AppendExecutionProvider_CPU();
                break;
        }

        _session = new InferenceSession(asset, opts);

        // Only the first input is fed; every output is requested so Detect can read keypoints from
        // the first output and visibility from the last.
        _inputName = _session.InputMetadata.Keys.First();
        _outputNames = _session.OutputMetadata.Keys.ToArray();
        ModelPath = modelPath;
    }

    public unsafe DetectedKeypoint[] Detect(
        byte* rgba,
        int height,
        int width,
        int nrowbytes = 0,
        int topK = 12,
        float minVisibility = 0.4f)
    {
        if (rgba == null) throw new ArgumentNullException(nameof(rgba));
        if (height <= 0 || width <= 0) throw new ArgumentOutOfRangeException(nameof(height), "Invalid image size.");

        // A stride of zero or less means tightly packed rows of four bytes per pixel; a larger
        // stride lets rows with end padding be read.
        if (nrowbytes <= 0)
            nrowbytes = width * 4;

        // 1) Препроцессинг: RGBA -> RGB -> resize -> CHW -> float16 + нормализация
        var inputTensor = PreprocessRgbaToTensorResize(
            rgba, height, width, nrowbytes,
            _modelH, _modelW, _bgrInput);

        // 2) ORT run
        var inputValue = _isFloat16
            ? NamedOnnxValue.CreateFromTensor(_inputName, ConvertToFloat16(inputTensor))
            : NamedOnnxValue.CreateFromTensor(_inputName, inputTensor);

        using var outputs = _session.Run(new[] { inputValue }, _outputNames);

        // 3) Decode: keypoints + visibility
        var kpTensorF16 = outputs[0].Value as DenseTensor<Float16>;
        // Both outputs are read as Float16 or float32 tensors according to _isFloat16, and the
        // last output is read as visibility.
        var visTensorF16 = outputs[outputs.Count - 1].Value as DenseTensor<Float16>;

        // Float16 values are widened to float so the decode below works on one element type in
        // either mode.
        var kpArr = _isFloat16
            ? kpTensorF16.ToArray().Select(h => (float)h).ToArray()
            : outputs[0].AsTensor<float>().ToArray();
        var visArr = _isFloat16
            ? visTensorF16.ToArray().Select(h => (float)h).ToArray()
            : outputs[outputs.Count - 1].AsTensor<float>().ToArray();

        // Keypoints are interleaved x,y pairs, so each visibility score pairs with two
        // coordinates; whichever output is shorter bounds the loop.
        int count = Math.Min(kpArr.Length / 2, visArr.Length);

        // Model outputs are in model-input pixels; a 1920x1080 frame at 768x448 gives scaleX 2.5
        // and scaleY about 2.41, so (100, 50) maps to (250, about 120.5).
        float scaleX = (float)width / _modelW;
        float scaleY = (float)height / _modelH;

        var list = new List<DetectedKeypoint>(count);
        for (int i = 0; i < count; i++)
        {
            float v = visArr[i];
            if (v < minVisibility) continue;

            float x = kpArr[i * 2] * scaleX;
            float y = kpArr[i * 2 + 1] * scaleY;

            // простой внешний фильтр координат
            const float border = 2f;
            // Points within 2 pixels of any frame edge are dropped along with those below
            // minVisibility.
            if (x <= border || y <= border || x >= width - border || y >= height - border)
                continue;

            // The loop index is kept as the keypoint id, so ids stay tied to their model output
            // positions after filtering.
            list.Add(new DetectedKeypoint(i, x, y, v));
        }

        // сортируем по видимости и берём topK
        list.Sort((a, b) => b.Visibility.CompareTo(a.Visibility));
        // Sorting before truncation keeps the highest-visibility points; a topK of zero empties
        // the list.
        if (list.Count > topK)
            list.RemoveRange(topK, list.Count - topK);

        return list.ToArray();
    }

    /// <summary>
    /// Copies element by element into a new tensor of the same shape, casting each float to
    /// Float16.
    /// </summary>
    private static DenseTensor<Float16> ConvertToFloat16(DenseTensor<float> input)
    {
        var output = new DenseTensor<Float16>(input.Dimensions.ToArray());
        for (int i = 0; i < input.Length; i++)
            output.Buffer.Span[i] = (Float16)input.Buffer.Span[i];
        return output;
    }
    /// <summary>
    /// Per-channel mean and standard deviation on the 0-255 scale in R,G,B order; each sampled
    /// value becomes (value - mean) / std.
    /// </summary>
    private static readonly float[] MeanRgb = new[] { 123.675f, 116.28f, 103.53f };
    private static readonly float[] StdRgb = new[] { 58.395f, 57.12f, 57.375f };
    /// <summary>
    /// RGBA (HxW) -> planar Tensor [1,3,dstH,dstW] (float32),
    /// with resize (bilinear) and model normalization.
    /// </summary>
    private static unsafe DenseTensor<float> PreprocessRgbaToTensorResize(byte* srcRgba, int srcH, int srcW, int srcStrideBytes, int dstH, int dstW, bool bgrInput)
    {
        float[] planar = new float[3 * dstH * dstW];
        int plane = dstH * dstW;

        // For BGR models the arrays are reversed so index 0 holds the blue statistics, matching
        // the blue plane written first below.
        var meanRgb = bgrInput ? MeanRgb.Reverse().ToArray() : MeanRgb;
        var stdRgb = bgrInput ? StdRgb.Reverse().ToArray() : StdRgb;

        for (int y = 0; y < dstH; y++)
        {
            // Half-pixel centre mapping: downscaling 1920 to 768 puts output x=0 at source 0.75,
            // so x0=0, x1=1 and tx=0.75.
            float srcYf = (y + 0.5f) * srcH / dstH - 0.5f;
            int y0 = (int)MathF.Floor(srcYf);
            int y1 = y0 + 1;
            float ty = srcYf - y0;

            // Clamping comes after the fractional weight is taken; at an edge both samples land on
            // the same row or column, so the edge pixel is repeated instead of reading outside the
            // buffer.
            y0 = Math.Clamp(y0, 0, srcH - 1);
            y1 = Math.Clamp(y1, 0, srcH - 1);

            // Rows are addressed by stride rather than width, so any padding at row ends is
            // skipped.
            byte* row0 = srcRgba + y0 * srcStrideBytes;
            byte* row1 = srcRgba + y1 * srcStrideBytes;

            for (int x = 0; x < dstW; x++)
            {
                float srcXf = (x + 0.5f) * srcW / dstW - 0.5f;
                int x0 = (int)MathF.Floor(srcXf);
                int x1 = x0 + 1;
                float tx = srcXf - x0;

                x0 = Math.Clamp(x0, 0, srcW - 1);
                x1 = Math.Clamp(x1, 0, srcW - 1);

                byte* p00 = row0 + x0 * 4;
                byte* p01 = row0 + x1 * 4;
                byte* p10 = row1 + x0 * 4;
                byte* p11 = row1 + x1 * 4;

                // R,G,B channels
                float r00 = p00[0], g00 = p00[1], b00 = p00[2];
                float r01 = p01[0], g01 = p01[1], b01 = p01[2];
                float r10 = p10[0], g10 = p10[1], b10 = p10[2];
                float r11 = p11[0], g11 = p11[1], b11 = p11[2];

                // The alpha byte is never read; each row pair is blended across x first, then the
                // two results across y.
                float blendedB = b00 + (b01 - b00) * tx;
                float blendedG = g00 + (g01 - g00) * tx;
                float blendedR = r00 + (r01 - r00) * tx;
                float blendedB1 = b10 + (b11 - b10) * tx;
                float blendedG1 = g10 + (g11 - g10) * tx;
                float blendedR1 = r10 + (r11 - r10) * tx;

                float B = blendedB + (blendedB1 - blendedB) * ty;
                float G = blendedG + (blendedG1 - blendedG) * ty;
                float R = blendedR + (blendedR1 - blendedR) * ty;

                int idx = y * dstW + x;
                if (bgrInput)
                {
                    planar[idx] = (B - meanRgb[0]) / stdRgb[0];           // B plane
                    planar[plane + idx] = (G - meanRgb[1]) / stdRgb[1];     // G plane
                    planar[2 * plane + idx] = (R - meanRgb[2]) / stdRgb[2]; // R plane
                }
                else
                {
                    planar[idx] = (R - meanRgb[0]) / stdRgb[0];
                    planar[plane + idx] = (G - meanRgb[1]) / stdRgb[1];
                    planar[2 * plane + idx] = (B - meanRgb[2]) / stdRgb[2];
                }
            }
        }

        // The planar array becomes a single-image batch of shape [1,3,dstH,dstW].
        return new DenseTensor<float>(planar.AsMemory(), [1, 3, dstH, dstW]);
    }

    /// <summary>
    /// Reads the whole file and XORs its leading bytes with the key, as many as the shorter of key
    /// and file, before the bytes are handed to InferenceSession.
    /// </summary>
    public static byte[] LoadAsset(string path)
    {
        byte[] key = new byte[] { 0x00 }; // ASSET_KEY_PLACEHOLDER
        byte[] data = File.ReadAllBytes(path);
        for (int i = 0; i < Math.Min(key.Length, data.Length); i++) data[i] ^= key[i];
        return data;
    }

    /// <summary>
    /// Releases the native session; Detect must not be called afterwards.
    /// </summary>
    public void Dispose()
    {
        _session.Dispose();
        GC.SuppressFinalize(this);
    }
}
