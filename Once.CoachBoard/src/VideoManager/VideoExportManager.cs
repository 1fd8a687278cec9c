/*
 * Renders a timed sequence of boards, each a symbol list with a duration in seconds, into a video
 * file. Each frame is drawn with Skia into a 1554x874 bitmap, and its raw BGRA pixels are piped
 * into an FFmpeg child process. ExportToSingleFile cleans the file name and calls
 * ExportToSingleVideo. That method starts FFmpeg, steps through time in 1/framerate increments,
 * and draws and writes each frame before closing FFmpeg's input. The _process field is shared by
 * the start, encode and stop methods, so an instance runs one export at a time. FFmpegPathProvider
 * must be set before exporting.
 */
using Avalonia.Media;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Renderers;
using Once.CoachBoard.Fields;
using Once.VideoAnalyser.Infrastructure.Resources;
using Once.CoachBoard.UI.Views.CoachBoard;
using Once.CoachBoard.VideoManager;

namespace Once.CoachBoard.VideoManager
{
    public class VideoExportManager
    {
        /// <summary>
        /// The logical frame size is also the pixel size of the encoded video, because it is passed
        /// to FFmpeg as -video_size.
        /// </summary>
        private const int LogicalWidth = 1554;
        private const int LogicalHeight = 874;
        private SKRect fieldDestRect;
        public string ErrorMessage;
        /// <summary>
        /// Persists across exports and wraps to 0 once it passes 1048576; it is passed to the
        /// symbol renderer as a frame counter.
        /// </summary>
        private int animationFrame;
        /// <summary>
        /// If this is unset, StartFrameEncodingProcess throws, and ExportToSingleVideo catches that
        /// and returns false.
        /// </summary>
        public static Func<string> FFmpegPathProvider;
        private Process _process;
        private Action<string> log;
        public event EventHandler<double>? ProgressChanged; // raised very frequently
        public event EventHandler? ExportCompleted; // raised once at end

        private readonly ResourceManager resourceManager = new ResourceManager();

        public VideoExportManager(Action<string> writeToLog = null)
        {
            log = writeToLog;
        }

        /// <summary>
        /// Falls back to Console.WriteLine when no logger was given and stores it, so later calls
        /// reuse it.
        /// </summary>
        private void Log(string message)
        {
            if (log == null)
                log = Console.WriteLine;
            log(message);
        }

        public async Task<bool> ExportToSingleFile(SKBitmap baseimg, List<(List<DrawingSymbol> symbols, double seconds)> symcol,
            double framerate, string bitrate, string outputFilePath, CoachBoardViewModel coachBoardViewModel, Func<SKRect, Action<SKCanvas>>? backgroundForFrame = null)
        {
            Log("\nExportToSingleFile ------------------------------------------------------");
            Log("- outputFilePath: " + outputFilePath);
            Log("- board count: " + symcol.Count.ToString());

            var directory = Path.GetDirectoryName(outputFilePath) ?? string.Empty;
            // Only the file-name part is cleaned, and the directory is kept exactly as given.
            string filename = CorrectPath(Path.GetFileName(outputFilePath));
            outputFilePath = Path.Combine(directory, filename);
            bool success = await ExportToSingleVideo(baseimg, symcol, framerate, bitrate, outputFilePath, coachBoardViewModel, backgroundForFrame);
            if(!success)
            {
                Log("-failed to export to " + outputFilePath);
                return false;
            }
            RaiseExportCompleted();
            return true;
        }

        /// <summary>
        /// Fits the field image into the logical frame, centred with letterbox bands. For a
        /// 1000x500 image, scale = min(1.554, 1.748) = 1.554, giving 1554x777 at dy = 48.5, so the
        /// rect is (0, 48.5, 1554, 825.5).
        /// </summary>
        private void UpdateFieldLayout(SKBitmap drawingBitmap)
        {
            // A null bitmap leaves fieldDestRect as it was, either from an earlier export or
            // empty.
            if (drawingBitmap is null) return;

            float scale = Math.Min(LogicalWidth / (float)drawingBitmap.Width,
                                   LogicalHeight / (float)drawingBitmap.Height);
            float dw = drawingBitmap.Width * scale;
            float dh = drawingBitmap.Height * scale;
            float dx = (LogicalWidth - dw) / 2f;
            float dy = (LogicalHeight - dh) / 2f;

            fieldDestRect = new SKRect(dx, dy, dx + dw, dy + dh);
        }

        private async Task<bool> ExportToSingleVideo(SKBitmap baseimg, List<(List<DrawingSymbol> symbols, double seconds)> symcol,
            double framerate, string bitrate, string outputFilePath, CoachBoardViewModel coachBoardViewModel, Func<SKRect, Action<SKCanvas>>? backgroundForFrame)
        {
            const int w = LogicalWidth;
            const int h = LogicalHeight;

            double totalTime = 0;
            // The video length is the sum of all board durations; if the list is empty or all
            // durations are zero, no frames are written, though FFmpeg is still started and
            // stopped.
            for (int j = 0; j < symcol.Count; j++)
                totalTime += symcol[j].seconds;

            using var offscreen = new SKBitmap(new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Premul));
            using var offscreenCanvas = new SKCanvas(offscreen);

            UpdateFieldLayout(baseimg);

            // 1. Choose the hashmark colour that contrasts with baseimg -------------
            SKColor lineColor = FieldRenderer.PickLineColor(baseimg);

            // 2. Rasterise field without hashmarks ----------------------------------
            SKRect dest = fieldDestRect;
            // Clamped to at least 1 pixel so that an empty destination rect still yields a valid
            // bitmap.
            int fieldW = Math.Max(1, (int)Math.Round(dest.Width));
            int fieldH = Math.Max(1, (int)Math.Round(dest.Height));
            using var fieldBase = new SKBitmap(new SKImageInfo(fieldW, fieldH, SKColorType.Bgra8888, SKAlphaType.Premul));

            try
            {
                using var fieldCanvas = new SKCanvas(fieldBase);
                

                var srcRect = new SKRect(0, 0, fieldW, fieldH);
                // The optional background callback receives the field rect and is drawn once into
                // a full-frame bitmap that is then reused for every frame.
                var backgroundRenderer = backgroundForFrame?.Invoke(dest);
                SKBitmap? backgroundBitmap = null;
                if (backgroundRenderer is not null)
                {
                    backgroundBitmap = new SKBitmap(new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Premul));
                    using var bgCanvas = new SKCanvas(backgroundBitmap);
                    bgCanvas.Clear(SKColors.Transparent);
                    bgCanvas.SetMatrix(SKMatrix.Identity);
                    backgroundRenderer(bgCanvas);
                }
                var rnd = new Random();

                bool success = true;
                bool stopped = false;

                StartFrameEncodingProcess(framerate, w, h, bitrate, outputFilePath);
                try
                {
                    // Gives about totalTime*framerate frames, for example 2 s at 25 fps is 50
                    // frames; floating-point accumulation of the step can add one extra frame.
                    for (double second = 0; second < totalTime; second += 1.0 / framerate)
                    {
                        animationFrame++;
                        if (animationFrame > 1048576) { animationFrame = 0; }

                        // The field bitmap is rebuilt from the base image and field markings on
                        // every frame because the symbols drawn over it change with time.
                        fieldCanvas.SetMatrix(SKMatrix.Identity);
                        fieldCanvas.Clear(SKColors.Transparent);
                        fieldCanvas.DrawBitmap(baseimg, srcRect);
                        coachBoardViewModel.CanvasViewControl?.DrawFieldMarkings(fieldCanvas, srcRect, lineColor);

                        // Symbols are drawn at the absolute time of this frame, so board changes
                        // and animation follow the summed durations.
                        DynamicRenderer.RenderToCanvas_AbsTime(fieldCanvas, null, symcol, animationFrame, second, coachBoardViewModel);
                        offscreenCanvas.SetMatrix(SKMatrix.Identity);
                        // The background, or transparency, is laid down first, and the field is
                        // drawn on top at its letterboxed rect.
                        if (backgroundBitmap is not null)
                            offscreenCanvas.DrawBitmap(backgroundBitmap, 0, 0);
                        else
                            offscreenCanvas.Clear(SKColors.Transparent);
                        offscreenCanvas.DrawBitmap(fieldBase, dest);

                        // A failed write stops the loop, and the finally block still shuts FFmpeg
                        // down.
                        if (!EncodeFrame(offscreen))
                        {
                            Log($" - failed to render+encode frame @t={second}");
                            success = false;
                            break;
                        }

                        // The modulo by 1 is always 0, so progress is reported after every frame.
                        if ((rnd.Next() % 1) == 0)
                        {
                            // The short delay yields to the caller's context so progress handlers
                            // and the UI can run between frames.
                            await Task.Delay(1);
                            RaiseExportProgressChanged(100 * second / totalTime);
                        }
                    }
                }
                finally
                {
                    // Runs even if drawing throws, so FFmpeg's input is closed and the process
                    // disposed on every path out of the loop.
                    stopped = StopFrameEncodingProcess();
                }
                
                // The export counts as successful only if every frame was written and FFmpeg
                // exited with code 0.
                if (success & stopped)
                {
                    RaiseExportProgressChanged(100);
                }
                backgroundBitmap?.Dispose();
                return success & stopped;
            }
            catch (Exception ex)
            {
                Log("Exception: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Copies the whole pixel buffer into a managed array and writes it to FFmpeg's stdin. With
        /// tightly packed rows, a 1554x874 BGRA frame is 1554*874*4 = 5,432,784 bytes, the size
        /// that rawvideo bgra expects per frame.
        /// </summary>
        private bool EncodeFrame(SKBitmap frame)
        {
            try
            {
                nint ptr = frame.GetPixels();
                byte[] pixelData = new byte[frame.ByteCount];
                Marshal.Copy(ptr, pixelData, 0, frame.ByteCount);
                // With no running process the frame is dropped and the method still returns true.
                if (_process != null)
                    _process.StandardInput.BaseStream.Write(pixelData, 0, frame.ByteCount);
            }
            catch (Exception ex)
            {
                Log("EncodeFrame exception: " + ex.ToString());
                if (resourceManager.GetOperatingSystem() == "WinNT")
                {
                    Log("**** Is there problem with the video encoder (h264_mf)? Check if Media Foundation installed? ****");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closing stdin gives FFmpeg EOF so it can finish the file. It waits up to 5 s, and
        /// success means exit code 0. On timeout it kills the process tree and returns false. It
        /// also returns false when no process was started, and it always clears _process.
        /// </summary>
        public bool StopFrameEncodingProcess()
        {
            if (_process is null)
                return false;

            bool success = false;
            try
            {
                _process.StandardInput.BaseStream.Close();   // FFmpeg sees EOF
                // stdout is redirected but never read, so its pipe is closed here as well.
                _process.StandardOutput.BaseStream.Close();
                if (_process.WaitForExit(5000))
                    success = _process.ExitCode == 0;
                else
                {
                    try { _process.Kill(entireProcessTree: true); } catch { }
                }
            }
            catch (Exception ex)
            {
                Log("StopFrameEncodingProcess error: " + ex.Message);
            }
            finally
            {
                _process.Dispose();
                _process = null;
            }

            return success;
        }

        /// <summary>
        /// Chooses the codec by operating system: h264_mf on Windows, h264_videotoolbox on macOS
        /// and mpeg4 elsewhere. A bitrate of "default" becomes 12M in every case.
        /// </summary>
        private Process StartFrameEncodingProcess(double framerate, int width, int height, string bitrate, string outputVideoFile)
        {
            Log("\n");
            Log("StartFrameEncodingProcess");
            Log("-outputVideoFile: " + outputVideoFile);

            if (FFmpegPathProvider == null)
                throw new Exception("FFmpeg path not set");

            _process = new Process();
            string videoCodec = "?";

            if(resourceManager.GetOperatingSystem() == "WinNT")
            {
                videoCodec = "h264_mf";
                if(bitrate == "default")
                    bitrate = "12M";
            }
            else if (resourceManager.GetOperatingSystem() == "OSX")
            {
                videoCodec = "h264_videotoolbox";
                if (bitrate == "default")
                    bitrate = "12M"; 
            }
            else
            {
                videoCodec = "mpeg4";
                if (bitrate == "default")
                    bitrate = "12M";
            }

            // Escapes embedded double quotes so the output path stays a single quoted FFmpeg
            // argument.
            string quotedOutput = (outputVideoFile ?? string.Empty).Replace("\"", "\\\"");
            // Raw BGRA video is read from stdin, and a silent stereo track comes from anullsrc.
            // Because anullsrc never ends, -shortest ends the output with the video. -y overwrites
            // an existing file.
            string arguments =
                                $"-hide_banner -f rawvideo -pixel_format bgra -video_size {width}x{height} -framerate {framerate} " +
                                $"-i - " +
                                $"-f lavfi -i anullsrc " +
                                $"-acodec aac -ar 44100 -ac 2 " +
                                $"-vcodec {videoCodec}"+ //h264_nvenc for nVidia //h264_mf for Intel // mpeg4"
                                $" -b:v {bitrate}" + //2M for h264_mf //12M for mpeg4
                                $" -pix_fmt {"yuv420p"}" +
                                $" -shortest" +
                                $" -y " +
                                $"\"{quotedOutput}\"";


            _process.StartInfo.Arguments = arguments;
            _process.StartInfo.CreateNoWindow = true;
            _process.StartInfo.FileName = FFmpegPathProvider();
            _process.StartInfo.UseShellExecute = false;
            _process.StartInfo.RedirectStandardInput = true;
            _process.StartInfo.RedirectStandardOutput = true;
            _process.Disposed += (a, b) => { Log("Disposed"); };
            _process.Exited += (a, b) => { Log("Exited []"); };
            _process.ErrorDataReceived += (sender, args) =>
            {
                Log("StartFrameEncodingProcess - error occurred");
            };

            Log("FFmpeg args: " + _process.StartInfo.Arguments);
            _process.Start();

            return _process;
        }

        private void RaiseExportCompleted() =>
            ExportCompleted?.Invoke(this, null);

        private void RaiseExportProgressChanged(double percent) =>
            ProgressChanged?.Invoke(this, percent);


        /// <summary>
        /// Replaces invalid path characters plus * &gt; ? / with underscores. A ':' is replaced too
        /// when the result is not rooted, so "a/b:c" becomes "a_b_c". The second pass repeats the
        /// first set harmlessly.
        /// </summary>
        private static string CorrectPath(string path)
        {
            List<char> invalidCharacters = Path.GetInvalidPathChars().ToList();
            invalidCharacters.Add('*');
            invalidCharacters.Add('>');
            invalidCharacters.Add('?');
            invalidCharacters.Add('/');  // added to prevent path from being changed to a chile's path
            // ex. 'recording-test/itest1' changed to 'recording-test\itest1'
            StringBuilder sb = new StringBuilder(path);
            foreach (var c in invalidCharacters)
            {
                sb = sb.Replace(c, '_');
            }
            path = sb.ToString();
            if (!Path.IsPathRooted(path))
            {
                invalidCharacters.Add(':');
            }
            sb = new StringBuilder(path);
            foreach (var c in invalidCharacters)
            {
                sb = sb.Replace(c, '_');
            }
            return sb.ToString();
        }

    }

}
