/*
 * Runs an ONNX segmentation model over RGBA pixel data and writes one of the model's output
 * channels back into one byte of each pixel, in place. The constructor loads the model bytes
 * through LoadAsset and builds an InferenceSession, optionally with a named execution provider.
 * Any failure is stored in InitError instead of thrown, and both image methods do nothing while
 * InitError is non-empty. ReplaceImageChannelForRegions clips each rectangle and runs
 * ReplaceImageChannel on it as a sub-image sharing the frame's row stride.
 */
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace Once.VideoAnalyser.AI
{
    public class Segmentator : IDisposable
    {
        InferenceSession onnx;
        public string InitError { get; private set; } = string.Empty;

        /// <summary>
        /// Kept between calls and reallocated only when the padded image size changes.
        /// </summary>
        DenseTensor<float> input;

        public Segmentator(string modelpath, string executionSettings = null)
        {
            try
            {
                var bytes = LoadAsset(modelpath);
                if (string.IsNullOrEmpty(executionSettings))
                    onnx = new InferenceSession(bytes);
                else
                    using (var sessionOptions = new SessionOptions())
                    {
                        // Provider names are matched without regard to case. An unknown name
                        // throws, and the catch below turns that into InitError.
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

                        onnx = new InferenceSession(bytes, sessionOptions);
                    }
            }
            catch (Exception ex)
            {
                this.InitError = ex.ToString();
            }
        }

        /// <summary>
        /// ic is the byte within each 4-byte pixel to overwrite, oc the model output channel to
        /// read, and nrowbytes the row stride, defaulting to 4 * width when zero or negative.
        /// </summary>
        public unsafe void ReplaceImageChannel(byte* rgba, int height, int width, int nrowbytes = 0, int ic = 3, int oc = 1)
        {
            if (!string.IsNullOrEmpty(this.InitError))
                return;

            if (nrowbytes <= 0) nrowbytes = 4 * width;

            // Padding always rounds up past the current multiple of 32, so a height of 480 gives
            // 512 and 500 also gives 512.
            int mH = (int)((1 + Math.Floor((float)height / 32)) * 32);
            int mW = (int)((1 + Math.Floor((float)width / 32)) * 32);
            // Reusing the tensor needs a clear, because the padding area must be zero and a
            // smaller image would leave old values there.
            if (input == null || input.Dimensions[2] != mH || input.Dimensions[3] != mW)
                input = new DenseTensor<float>(new[] { 1, 3, mH, mW });
            else
                input.Buffer.Span.Clear();

            var inbuffer = input.Buffer.Span;
            int nch = mH * mW;

            // Bytes 0, 1 and 2 of each pixel go, scaled to 0..1, into three separate planes of
            // size mH * mW at the same row and column.
            for (int i = 0; i < height; i++)
            {
                var rgbao = rgba + i * nrowbytes;
                int index = i * mW;
                for (int j = 0; j < width; j++)
                {
                    inbuffer[index] = (*rgbao) / 255.0f;
                    inbuffer[nch + index] = (*(rgbao + 1)) / 255.0f;
                    inbuffer[2 * nch + index] = (*(rgbao + 2)) / 255.0f;
                    ++index;
                    rgbao += 4;
                }
            }

            // The model input is bound by the name "image", and the first result is taken as the
            // output tensor.
            var inputs = new List<NamedOnnxValue> { NamedOnnxValue.CreateFromTensor("image", input) };
            using var results = onnx.Run(inputs);

            var output = results.ToArray()[0].AsTensor<float>();

            // Only the unpadded height by width area is copied back, scaled from 0..1 to a byte.
            for (int i = 0; i < height; i++)
                for (int j = 0; j < width; j++)
                    rgba[i * nrowbytes + j * 4 + ic] = (byte)(255f * output[new int[] { 0, oc, i, j }]);
        }


        /// <summary>
        /// Regions are (x, y, w, h) in pixels; each is shifted to start inside the frame and
        /// trimmed to end before the last row and column, then processed in place.
        /// </summary>
        public unsafe void ReplaceImageChannelForRegions(byte* rgba, int height, int width, List<(int, int, int, int)> regions, int nrowbytes = 0, int ic = 3, int oc = 1)
        {
            if (!string.IsNullOrEmpty(this.InitError))
                return;
            if (nrowbytes <= 0) nrowbytes = 4 * width;
            for (int i = 0; i < regions.Count; ++i)
            {
                int y = regions[i].Item2;
                int x = regions[i].Item1;
                int h = regions[i].Item4;
                int w = regions[i].Item3;
                if (y < 0) y = 0;
                if (x < 0) x = 0;
                if (y + h > height - 1) h = height - 1 - y;
                if (x + w > width - 1) w = width - 1 - x;
                var rch = rgba + y * nrowbytes + x * 4;
                ReplaceImageChannel(rch, h, w, nrowbytes, ic, oc);
            }
        }



        /// <summary>
        /// Reads the whole file and XORs its leading bytes, up to the key length, with the key
        /// bytes.
        /// </summary>
        public static byte[] LoadAsset(string path)
        {
            var key = new byte[] { /* ASSET_KEY_PLACEHOLDER */ };
            var bytes = File.ReadAllBytes(path);
            for (int i = 0; i < Math.Min(key.Length, bytes.Length); ++i)
                bytes[i] ^= key[i];
            return bytes;
        }

        /// <summary>
        /// Frees the inference session if one was created.
        /// </summary>
        public void Dispose()
        {
            onnx?.Dispose();
        }


    }
}
