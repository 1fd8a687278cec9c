/*
 * Finds whistle-like events in a spectrogram S, which is indexed [frequency bin, frame], and
 * returns their start and end times in seconds with a confidence. Each frame is described by
 * band-limited features: the share of total energy in the band, max over mean, geometric over
 * arithmetic mean, a pitch score from matching comb templates, and a harmonic ratio at the best
 * pitch. Each feature is thresholded, either from SignalProcessing percentiles or from fixed
 * constants. A 5-frame majority vote smooths the per-frame decisions into a mask. Runs in the mask
 * are then turned into events with minimum and maximum lengths and a refractory gap. Finally, any
 * event starting too soon after the previously kept one is dropped.
 */
using System.Collections.Generic;

namespace Once.VideoAnalyser.AI
{
    public static class WhistleDetector
    {
        /// <summary>
        /// Added to denominators so that all-zero vectors or band means do not divide by zero.
        /// </summary>
        private const double EPS = 1e-10;
        /// <summary>
        /// Builds one column per candidate f0 from f0Min to f0Max in f0Step steps. Each column
        /// places a triangular tooth at every multiple in teeth, sums any overlapping teeth, and is
        /// L2-normalised. With 2500 to 5500 in 30 Hz steps this gives floor(3000/30)+1 = 101
        /// columns.
        /// </summary>
        private static void BuildCombTemplates(double[] freqs, double f0Min, double f0Max, double f0Step, int[] teeth, double toothBwHz, out double[] f0s, out float[,] templates)
        {
            int nF0s = (int)System.Math.Floor((f0Max - f0Min) / f0Step) + 1;
            f0s = new double[nF0s];
            double halfBw = toothBwHz / 2.0;
            int nFreqs = freqs.Length;
            templates = new float[nFreqs, nF0s];
            for (int iF0 = 0; iF0 < nF0s; iF0++)
            {
                double f0 = f0Min + (iF0 * f0Step);
                f0s[iF0] = f0;
                double[] tpl = new double[nFreqs];
                foreach (int mul in teeth)
                {
                    double center = mul * f0;
                    // freqs[0] and freqs[last] are taken as the bounds, so a tooth centred outside
                    // them adds nothing. For f0 = 2500 over a 2500 to 5500 band, tooth 2 at 5000
                    // counts but tooth 3 at 7500 is skipped.
                    if (center < freqs[0] || center > freqs[nFreqs - 1])
                    {
                        continue;
                    }

                    for (int i = 0; i < nFreqs; i++)
                    {
                        double d = System.Math.Abs(freqs[i] - center);
                        // Weight is 1 at the centre and falls linearly to 0 at halfBw. With a 100
                        // Hz tooth, a bin 20 Hz away gets 1 - 20/50 = 0.6, and a bin 50 Hz or more
                        // away gets 0.
                        double w = 1.0 - (d / halfBw);
                        if (w < 0)
                        {
                            w = 0;
                        }
                        tpl[i] += w;
                    }
                }

                double sumSq = 0.0;
                for (int i = 0; i < nFreqs; i++)
                {
                    sumSq += tpl[i] * tpl[i];
                }
                // A column with no tooth in range stays all zeros rather than becoming NaN.
                double norm = System.Math.Sqrt(sumSq) + EPS;
                for (int i = 0; i < nFreqs; i++)
                {
                    templates[i, iF0] = (float)(tpl[i] / norm);
                }
            }
        }

        /// <summary>
        /// freqs gives the Hz of each row of S, and nhop/sr is the duration of one frame. Defaults
        /// are band limits in Hz and durations in seconds.
        /// </summary>
        public static IEnumerable<(double Start, double End, double Confidence)> DetectWhistles(
            float[,] S, double[] freqs, int nhop, int sr,
            double bandLo = 2500,
            double bandHi = 5500,
            double minEventS = 0.15,
            double maxEventS = 0.8,
            double refractoryS = 0.5,
            bool useAdaptive = true,
            double dedupGapSeconds = 5.0)
        {
            int nF = S.GetLength(0);
            int nT = S.GetLength(1);

            List<int> bandIdx = [];
            for (int fi = 0; fi < nF; fi++)
            {
                if (freqs[fi] >= bandLo && freqs[fi] <= bandHi)
                {
                    bandIdx.Add(fi);
                }
            }
            int nb = bandIdx.Count;
            // An empty band means no features can be computed, so no events are returned.
            if (nb == 0)
            {
                return System.Array.Empty<(double Start, double End, double Confidence)>();
            }

            float[] bandRatio = new float[nT];
            float[] bandEntropy = new float[nT];
            float[] bandPeak = new float[nT];
            float[] bandMax = new float[nT];
            float[] bandMean = new float[nT];

            for (int t = 0; t < nT; t++)
            {
                double total = 0;
                for (int fi = 0; fi < nF; fi++)
                {
                    // The 1e-10 added per bin keeps the ratio finite on silent frames.
                    total += S[fi, t] + 1e-10f;
                }

                double bandSum = 0;
                double bMax = 0;
                for (int j = 0; j < nb; j++)
                {
                    int fi = bandIdx[j];
                    double v = S[fi, t] + 1e-10f;
                    bandSum += v;
                    if (v > bMax)
                    {
                        bMax = v;
                    }
                }
                double bMean = bandSum / nb;

                bandRatio[t] = (float)(bandSum / total);
                bandMax[t] = (float)bMax;
                bandMean[t] = (float)bMean;
            }

            for (int t = 0; t < nT; t++)
            {
                double logSum = 0;
                for (int j = 0; j < nb; j++)
                {
                    int fi = bandIdx[j];
                    float v = S[fi, t] + 1e-10f;
                    logSum += System.Math.Log(v);
                }
                double gMean = System.Math.Exp(logSum / nb);
                // bandEntropy holds max over mean, which is high when one bin dominates. bandPeak
                // holds geometric over arithmetic mean, which is at most 1 and low when energy is
                // concentrated. For bins of 1 and 100 the mean is 50.5, giving bandEntropy ≈ 1.98
                // and bandPeak ≈ 10/50.5 ≈ 0.198.
                bandEntropy[t] = (float)(bandMax[t] / (bandMean[t] + EPS));
                bandPeak[t] = (float)(gMean / (bandMean[t] + EPS));
            }

            double[] bandF = new double[nb];
            for (int j = 0; j < nb; j++)
            {
                bandF[j] = freqs[bandIdx[j]];
            }

            // Templates span only the band bins, so template row j lines up with bandIdx[j].
            // Because every f0 is at least bandLo, the default band admits tooth 2 only for f0 ≤
            // 2750 and never admits tooth 3.
            BuildCombTemplates(bandF, bandLo, bandHi, 30.0, [1, 2, 3], 100.0, out double[] f0s, out float[,] templates);
            int nF0s = f0s.Length;

            float[] whistleF0Score = new float[nT];
            int[] whistlePeakF0Idx = new int[nT];

            float[] whistleHarmonicRatio = new float[nT];
            float bw = (float)(bandHi - bandLo);
            int nbMinus1 = nb - 1;
            // This buffer is reused for every frame.
            double[] bandEnergy = new double[nb];
            for (int t = 0; t < nT; t++)
            {
                double energySum = 0;
                for (int j = 0; j < nb; j++)
                {
                    int fi = bandIdx[j];
                    double v = S[fi, t] + 1e-10f;
                    bandEnergy[j] = v;
                    energySum += v * v;
                }
                // Dividing by the frame norm makes the score a cosine similarity between the band
                // spectrum and each unit-length template.
                double norm = System.Math.Sqrt(energySum) + EPS;

                float maxScore = float.NegativeInfinity;
                int bestIdx = 0;
                for (int iF0 = 0; iF0 < nF0s; iF0++)
                {
                    double score = 0.0;
                    for (int j = 0; j < nb; j++)
                    {
                        double vn = bandEnergy[j] / norm;
                        double tn = templates[j, iF0];
                        score += vn * tn;
                    }
                    float scoreF = (float)score;
                    // The strict comparison means a tie keeps the lowest f0.
                    if (scoreF > maxScore)
                    {
                        maxScore = scoreF;
                        bestIdx = iF0;
                    }
                }
                whistleF0Score[t] = maxScore;
                whistlePeakF0Idx[t] = bestIdx;

                double f0E = f0s[bestIdx];
                double[] harms = [f0E, 2 * f0E, 3 * f0E];
                double hSum = 0;
                for (int i = 0; i < 3; i++)
                {
                    // Maps a harmonic frequency to a band position by linear interpolation,
                    // treating the nb bins as evenly spread over bandLo to bandHi. Out-of-band
                    // harmonics clamp to an edge bin. For f0 = 4000 with nb = 70, (1500/3000)*69 =
                    // 34.5 rounds to 34, while 8000 maps past 69 and is clamped to 69.
                    int harmonicBin = (int)System.Math.Round((harms[i] - bandLo) / bw * nbMinus1);
                    if (harmonicBin < 0)
                    {
                        harmonicBin = 0;
                    }

                    if (harmonicBin > nbMinus1)
                    {
                        harmonicBin = nbMinus1;
                    }

                    int fIdx = bandIdx[harmonicBin];
                    hSum += S[fIdx, t];
                }
                double hMean = hSum / 3.0;
                whistleHarmonicRatio[t] = (float)(hMean / (bandMean[t] + EPS));
            }

            // The smoothed series feeds both the pitch test and the event confidence.
            float[] f0ScoreSmoothed = SignalProcessing.MedianFilter1D(whistleF0Score, 5);

            float[] ratioThr, entropyThr, compactnessThr, f0ScoreThr, harmonyThr;
            if (useAdaptive)
            {
                ratioThr = SignalProcessing.GlobalPercentile(bandRatio, 95f);
                entropyThr = SignalProcessing.GlobalPercentile(bandEntropy, 90f);
                compactnessThr = SignalProcessing.GlobalPercentile(bandPeak, 10f);
                f0ScoreThr = SignalProcessing.GlobalPercentile(f0ScoreSmoothed, 90f);
                harmonyThr = SignalProcessing.GlobalPercentile(whistleHarmonicRatio, 90f);

                // Floors keep each threshold from dropping too low on quiet recordings.
                // compactnessThr is capped instead, because a frame must fall below it.
                for (int t = 0; t < nT; t++)
                {
                    if (ratioThr[t] < 0.25f)
                        ratioThr[t] = 0.25f;
                    if (entropyThr[t] < 8.0f)
                        entropyThr[t] = 8.0f;
                    if (compactnessThr[t] > 0.5f)
                        compactnessThr[t] = 0.5f;
                    if (f0ScoreThr[t] < 0.35f)
                        f0ScoreThr[t] = 0.35f;
                    if (harmonyThr[t] < 3.0f)
                        harmonyThr[t] = 3.0f;
                }
            }
            else
            {
                ratioThr = new float[nT];
                entropyThr = new float[nT];
                compactnessThr = new float[nT];
                f0ScoreThr = new float[nT];
                harmonyThr = new float[nT];
                for (int t = 0; t < nT; t++)
                {
                    ratioThr[t] = 0.30f;
                    entropyThr[t] = 10.0f;
                    compactnessThr[t] = 0.45f;
                    f0ScoreThr[t] = 0.45f;
                    harmonyThr[t] = 4.0f;
                }
            }

            bool[] inst = new bool[nT];
            for (int t = 0; t < nT; t++)
            {
                // A frame qualifies only when the band dominates, is peaky and is not flat, and it
                // also needs either a strong harmonic ratio or a strong pitch score.
                inst[t] = bandRatio[t] > ratioThr[t] &&
                             bandEntropy[t] > entropyThr[t] &&
                             bandPeak[t] < compactnessThr[t] &&
                             (whistleHarmonicRatio[t] > harmonyThr[t] || f0ScoreSmoothed[t] > f0ScoreThr[t]);
            }

            bool[] whistleMask = new bool[nT];
            for (int t = 0; t < nT; t++)
            {
                // The window spans t-2 to t+2 and is truncated at the edges. Full windows need 3
                // of 5 frames. At t = 0 the window has 3 frames and needs 2. At t = 1 it has 4
                // frames and needs 3, since 2/4 is below 0.6.
                int start = System.Math.Max(0, t - 2);
                int end = System.Math.Min(nT, t + 3);
                int window = end - start;
                int sum = 0;
                for (int i = start; i < end; i++)
                {
                    if (inst[i])
                    {
                        sum++;
                    }
                }
                whistleMask[t] = (double)sum / window >= 0.6;
            }

            double frameDur = (double)nhop / sr;
            // With nhop 512 and sr 22050, frameDur ≈ 0.02322 s. That gives minFrames = round(6.46)
            // = 6, maxFrames = round(34.45) = 34, and refractory = round(21.53) = 22.
            int minFrames = (int)System.Math.Round(minEventS / frameDur);
            int maxFrames = (int)System.Math.Round(maxEventS / frameDur);
            int refractory = (int)System.Math.Round(refractoryS / frameDur);

            var events = new List<(double Start, double End, double Confidence)>();
            int i_loop = 0;
            while (i_loop < nT)
            {
                if (!whistleMask[i_loop])
                {
                    i_loop++;
                    continue;
                }

                int j = i_loop;
                while (j < nT && whistleMask[j])
                {
                    j++;
                }
                int lenRun = j - i_loop;

                // A run shorter than minFrames is ignored, and the scan resumes at j, which is the
                // false frame after it or the end.
                if (lenRun >= minFrames)
                {
                    if (lenRun <= maxFrames)
                    {
                        double st = i_loop * frameDur;
                        // j is exclusive, so the end time is the first frame after the run.
                        double en = j * frameDur;
                        int bestIdx = i_loop;
                        float bestS = float.NegativeInfinity;
                        for (int k = i_loop; k < j; k++)
                        {
                            if (f0ScoreSmoothed[k] > bestS)
                            {
                                bestS = f0ScoreSmoothed[k];
                                bestIdx = k;
                            }
                        }
                        // Confidence blends the best smoothed pitch score with bandEntropy/20,
                        // capped at 1, at that frame. A score of 0.5 with bandEntropy 12 gives 0.3
                        // + 0.24 = 0.54.
                        double conf = 0.6 * f0ScoreSmoothed[bestIdx] + 0.4 * System.Math.Min(bandEntropy[bestIdx] / 20.0, 1);
                        events.Add((st, en, conf));
                    }
                    else
                    {
                        // A run longer than maxFrames is cut into chunks of at most maxFrames,
                        // separated by refractory frames. An 80-frame run with maxFrames 34 and
                        // refractory 22 yields [0,34) and [56,80). The last chunk may be shorter
                        // than minFrames.
                        int cur = i_loop;
                        while (cur < j)
                        {
                            int segEnd = System.Math.Min(cur + maxFrames, j);
                            double st = cur * frameDur;
                            double en = segEnd * frameDur;
                            int bestIdx = cur;
                            float bestS = float.NegativeInfinity;
                            for (int k = cur; k < segEnd; k++)
                            {
                                if (f0ScoreSmoothed[k] > bestS)
                                {
                                    bestS = f0ScoreSmoothed[k];
                                    bestIdx = k;
                                }
                            }
                            double conf = 0.6 * f0ScoreSmoothed[bestIdx] + 0.4 * System.Math.Min(bandEntropy[bestIdx] / 20.0, 1);
                            events.Add((st, en, conf));
                            cur = segEnd + refractory;
                        }
                    }
                    // Skips refractory frames past the run even if the mask is still true there.
                    i_loop = j + refractory;
                }
                else
                {
                    i_loop = j;
                }
            }

            return DedupEvents(events, dedupGapSeconds);
        }

        private static List<(double Start, double End, double Confidence)> DedupEvents(List<(double Start, double End, double Confidence)> events, double gapSeconds)
        {
            // Sorts the caller's list in place by start time.
            events.Sort((a, b) => a.Start.CompareTo(b.Start));
            var final = new List<(double Start, double End, double Confidence)>();
            // A far-negative sentinel ensures the first event is always kept.
            double lastStart = -1e9;
            foreach (var ev in events)
            {
                // Comparison is against the last kept start, not the last seen one. With a 5 s
                // gap, starts at 1.0, 3.0 and 6.5 keep 1.0 and 6.5.
                if (ev.Start - lastStart < gapSeconds)
                {
                    continue;
                }

                final.Add(ev);
                lastStart = ev.Start;
            }
            return final;
        }
    }
}
