/*
 * Audio signal helpers. AudioUtils decodes a media file's audio to mono float samples by running
 * ffmpeg, and applies a pre-emphasis filter. SignalProcessing provides a periodic Hann window, a
 * radix-2 FFT, and a power spectrogram built from the two. It also provides a percentile threshold
 * and a 1-D median filter. StftMagSq windows each frame with HannWindow, zero-pads it to a power
 * of two and transforms it with FftInPlace. Decoding errors come back as a message in the result
 * tuple rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Numerics;

namespace Once.VideoAnalyser.AI
{
    public static class AudioUtils
    {
        /// <summary>
        /// Returns the samples, the requested rate and an empty message on success; on failure it
        /// returns an empty array, rate 0 and an "ERROR:" message.
        /// </summary>
        public static (float[] audio, int sampleRate, string errmsg) ReadPcmWithFfmpeg(string ffmpeg, string inputVideo, int targetSampleRate)
        {        
            int sr = targetSampleRate;

            var psi = new ProcessStartInfo
            {            
                FileName = ffmpeg,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };        

            // Asks ffmpeg to skip video and write one channel of signed 16-bit little-endian
            // samples at the target rate to stdout.
            psi.ArgumentList.Add("-hide_banner");
            psi.ArgumentList.Add("-loglevel"); psi.ArgumentList.Add("error");
            psi.ArgumentList.Add("-vn");
            psi.ArgumentList.Add("-i"); psi.ArgumentList.Add(inputVideo);
            psi.ArgumentList.Add("-f"); psi.ArgumentList.Add("s16le");
            psi.ArgumentList.Add("-ac"); psi.ArgumentList.Add("1");  
            psi.ArgumentList.Add("-ar"); psi.ArgumentList.Add(targetSampleRate.ToString(System.Globalization.CultureInfo.InvariantCulture));
            psi.ArgumentList.Add("-");

            try
            {
                using var p = Process.Start(psi) ?? throw new Exception("Could not start ffmpeg process.");
                using var ms = new MemoryStream();

                // Stdout is drained before waiting, so a full pipe cannot stall the child; stderr
                // is drained concurrently and reported only on failure.
                var errTask = p.StandardError.ReadToEndAsync();
                p.StandardOutput.BaseStream.CopyTo(ms);
                p.WaitForExit();

                if (p.ExitCode != 0)
                {
                    var err = errTask.GetAwaiter().GetResult();
                    return ([], 0, "ERROR: ffmpeg failed to decode audio: " + err);
                }

                var bytes = ms.ToArray();
                // A trailing odd byte, if any, is ignored.
                int n16 = bytes.Length / 2;
                var f32 = new float[n16];

                int bi = 0;
                for (int i = 0; i < n16; ++i)
                {
                    // Each pair is read low byte first and divided by 32768, so 0x00, 0x80 gives
                    // -32768 and becomes -1.0, and the result stays in [-1, 1).
                    short s = (short)(bytes[bi] | (bytes[bi + 1] << 8));
                    f32[i] = s / 32768.0f;
                    bi += 2;
                }
                return (f32, sr, string.Empty);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Process.Start throws this when the executable cannot be started.
                return ([], 0, "ERROR: ffmpeg not found. Install ffmpeg and ensure it's on PATH.");
            }
            catch (Exception ex)
            {
                return ([], 0, "ERROR: ffmpeg error: " + ex.Message);
            }
        }

        /// <summary>
        /// First-order high-pass: with pre = 0.97, inputs 1, 1 give outputs 1 and 0.03; the first
        /// sample is copied unchanged.
        /// </summary>
        public static float[] Preemphasis(float[] x, float pre = 0.97f)
        {
            var y = new float[x.Length];
            if (x.Length == 0) return y;
            y[0] = x[0];
            for (int i = 1; i < x.Length; ++i)
                y[i] = x[i] - pre * x[i - 1];
            return y;
        }
    }

    public static class SignalProcessing
    {
        private const double EPS = 1e-10;

        /// <summary>
        /// Divides by N rather than N - 1, so w[0] is 0 and the peak is at N/2; N = 4 gives 0, 0.5,
        /// 1, 0.5.
        /// </summary>
        public static float[] HannWindow(int N)
        {
            var w = new float[N];
            for (int n = 0; n < N; ++n)
                w[n] = (float)(0.5 - 0.5 * Math.Cos(2 * Math.PI * n / N));
            return w;
        }

        // --- simple FFT (iterative, in-place Cooley–Tukey, size must be power of two)
        private static void FftInPlace(Complex[] buffer, bool inverse)
        {
            int n = buffer.Length;
            int log2n = 0; while ((1 << log2n) < n) log2n++;

            // bit-reverse permutation
            int j = 0;
            // Builds the bit-reversed index j incrementally; for n = 8, index 1 (001) swaps with 4
            // (100), and the i < j check swaps each pair once.
            for (int i = 1; i < n - 1; ++i)
            {
                int bit = n >> 1;
                while ((j & bit) != 0) { j &= ~bit; bit >>= 1; }
                j |= bit;
                if (i < j) (buffer[j], buffer[i]) = (buffer[i], buffer[j]);
            }

            // The forward transform uses negative angles; the inverse uses positive ones and
            // divides by n at the end.
            double sign = inverse ? 1 : -1;
            for (int len = 2; len <= n; len <<= 1)
            {
                double ang = sign * 2 * Math.PI / len;
                var wlen = new Complex(Math.Cos(ang), Math.Sin(ang));
                for (int i = 0; i < n; i += len)
                {
                    var w = Complex.One;
                    int half = len >> 1;
                    for (int k = 0; k < half; ++k)
                    {
                        // classic butterfly
                        var u = buffer[i + k];
                        var v = buffer[i + k + half] * w;
                        buffer[i + k] = u + v;
                        buffer[i + k + half] = u - v;
                        w *= wlen;
                    }
                }
            }

            if (inverse)
            {
                double invN = 1.0 / n;
                for (int i = 0; i < n; ++i) buffer[i] *= invN;
            }
        }


        // --- STFT -> mag^2 (power), frames as columns ---
        // returns S[freq_bin, frame]
        public static void StftMagSq(float[] x, int sr, double winMs, double hopMs,
                                    out float[,] S, out double[] freqs, out int nhop)
        {
            // At 16000 Hz, a 25 ms window is 400 samples and a 10 ms hop is 160 samples.
            int nwin = (int)(sr * (winMs / 1000.0));
            nhop = (int)(sr * (hopMs / 1000.0));
            var win = HannWindow(nwin);
            // Zeros are appended so the last frame ends exactly at the signal end; 16000 samples
            // give (16000 - 400) % 160 = 80, so 80 zeros are added and there are 99 frames.
            int rem = (x.Length - nwin) % nhop;
            if (rem != 0)
            {
                int pad = nhop - rem;
                var xpad = new float[x.Length + pad];
                Array.Copy(x, xpad, x.Length);
                x = xpad; // reassigned local copy; (we don’t keep the pad outside)
            }

            int nframes = 1 + (x.Length - nwin) / nhop;
            // For 400 samples nfft is 512, giving 257 bins spaced 31.25 Hz apart at 16000 Hz.
            int nfft = 1; while (nfft < nwin) nfft <<= 1; // next power of 2
            int nbins = nfft / 2 + 1;

            S = new float[nbins, nframes];
            freqs = new double[nbins];
            for (int k = 0; k < nbins; ++k) freqs[k] = k * (sr / (double)nfft);

            var buf = new Complex[nfft];

            for (int t = 0; t < nframes; ++t)
            {
                int start = t * nhop;
                // copy + window frame
                for (int n = 0; n < nwin; ++n)
                    buf[n] = new Complex(x[start + n] * win[n], 0);
                // The buffer is reused across frames, so the tail past the window must be zeroed
                // again each time.
                for (int n = nwin; n < nfft; ++n) buf[n] = Complex.Zero;

                FftInPlace(buf, inverse: false);

                for (int k = 0; k < nbins; ++k)
                {
                    double re = buf[k].Real, im = buf[k].Imaginary;
                    // S[k,t] = re^2 + im^2
                    S[k, t] = (float)(re * re + im * im);
                }
            }
        }

        
        /// Global percentile -> fills a vector of the same length of 'values' with the scalar threshold
        
        // --- Percentile (no external deps) ---
        private static float PercentileFromSorted(float[] data, float perc)
        {
            // Expects ascending data; an empty array gives NaN and percentiles outside 0..100 give
            // the ends.
            var n = data.Length;
            if (n == 0) return float.NaN;
            if (perc <= 0) return data[0];
            if (perc >= 100) return data[n - 1];

            // Interpolates between neighbouring ranks: with 5 values and perc 30, rank is 1.2,
            // giving 0.8 * data[1] + 0.2 * data[2].
            double rank = perc / 100.0 * (n - 1);
            int lo = (int)Math.Floor(rank);
            int hi = (int)Math.Ceiling(rank);
            if (lo == hi) return data[lo];
            float w = (float)(rank - lo);
            return (1 - w) * data[lo] + w * data[hi];
        }

        /// <summary>
        /// Sorts a copy so the input keeps its order, then repeats the one threshold n times.
        /// </summary>
        public static float[] GlobalPercentile(float[] values, float perc)
        {
            int n = values.Length;
            if (n == 0) return Array.Empty<float>();

            var sorted = new float[n];
            Array.Copy(values, sorted, n);
            Array.Sort(sorted);
            float th = PercentileFromSorted(sorted, perc);

            var vth = new float[n];
            for (int i = 0; i < n; ++i) vth[i] = th;
            return vth;
        }

        
        /// Median filter k -> same size, window [i - k/2, i + k/2] with borders clipped
        
        public static float[] MedianFilter1D(float[] x, int k)
        {
            // k of 1 or less returns an unfiltered copy, and an even k is widened by one.
            if (k <= 1) { var y = new float[x.Length]; Array.Copy(x, y, x.Length); return y; }
            if (k % 2 == 0) k += 1;
            int half = k / 2;
            int n = x.Length;
            var y2 = new float[n];
            var buf = new float[k];

            for (int i = 0; i < n; ++i)
            {
                // Windows are clipped at the borders, and buf[m / 2] picks the upper middle when m
                // is even. With k = 5, index 0 uses entries 0 to 2 and index 1 uses 0 to 3, taking
                // sorted element 2.
                int start = Math.Max(0, i - half);
                int end = Math.Min(n, i + half + 1);
                int m = end - start;
                if (m > buf.Length) buf = new float[m];

                Array.Copy(x, start, buf, 0, m);
                Array.Sort(buf, 0, m);
                y2[i] = buf[m / 2];
            }
            return y2;
        }
    }
}
