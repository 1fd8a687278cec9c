/*
 * Wraps a native media reader from the ffio library, called through LibraryImport with the cdecl
 * convention, behind a handle kept in Reader. Open creates the handle and Close releases it and
 * sets it back to zero; every instance method in between throws when the handle is zero. Getters
 * such as GetFps, GetDuration and GetResolution query the handle directly, while StartLoop hands
 * managed callbacks to native code, which pushes decoded video and audio through them until
 * ExitLoop asks it to stop. Static helpers such as GetDuration, GetStartTime and GetFrame open a
 * temporary reader, do one task and close it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Nornevia
{
    public partial class FrameReader
    {
        private const string LIBPATH = "./ffio";

        public string Source { get; private set; }
        public string Format { get; private set; }

        /// <summary>
        /// Native handle; zero means never opened, failed to open or already closed, which every
        /// guard below checks.
        /// </summary>
        private nint Reader = 0;

        private static class CallbackRefs
        {
            public static Action<string>? Log;
        }

        /// <summary>
        /// Delegates handed to native code are kept in these fields so they stay reachable, and are
        /// not collected, while native code may still call them.
        /// </summary>
        private OnMsgCallback OnMsg;
        private OnBeforeIterCallback OnBeforeIter;
        private AcquireOuputBufferCallback AcquireOutputBuffer;
        private OnDataCallback OnVideoData;
        private OnDataCallback OnAudioData;

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial nint FrameReader_open([MarshalAs(UnmanagedType.LPUTF8Str)] string path, [MarshalAs(UnmanagedType.LPUTF8Str)] string optdict, [MarshalAs(UnmanagedType.LPUTF8Str)] string fmtstring, OnMsgCallback onMsg);

        public bool Open(string source, Dictionary<string,string>? options, string? format, Action<string> log)
        {
            this.Source = source;
            this.Format = format;
            // Converts the UTF-8 pointer from native code into a string before passing it to the
            // caller's log.
            this.OnMsg = (msg) =>
            {
                var s = Marshal.PtrToStringUTF8(msg);
                log(s);
            };

            // Options become one string of key::value; pairs, e.g. {rtsp_transport: tcp, timeout:
            // 5} gives rtsp_transport::tcp;timeout::5; while null or empty options give an empty
            // string.
            var opt = string.Empty;
            if (options != null)
            {
                opt = "";
                foreach (var (k, v) in options)
                {
                    opt += $"{k}::{v};";
                }
            }

            // A zero handle means the open failed; Source and Format are still set, but the
            // guarded methods will throw.
            this.Reader = FrameReader_open(this.Source, opt, this.Format, OnMsg);
            return this.Reader != IntPtr.Zero;
        }

        public bool IsOpen()
        {
            return this.Reader != IntPtr.Zero;
        }

        public bool IsSourceCaptureDevice()
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            // A null Format never counts as a device; names are matched case-insensitively, so
            // DShow matches as well.
            if (this.Format != null)
            {
                if (this.Format.ToLower().Equals("dshow") 
                    || this.Format.ToLower().Equals("avfoundation") 
                    || this.Format.ToLower().Equals("v4l2")
                    )
                {
                    return true;
                }
            }

            return false;
        }
        
        public bool IsSourceStreamPrefix()
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }
            
            string[] prefixes = { "rtsp://", "rtsps://", "rtmp://", "rtmps://", "srt://", "udp://", "tcp://" };
            if (prefixes.Any(prefix =>
                    Source.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            return false;
        }

        public void SetOnMsg(Action<string> log)
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            // Replaces the delegate stored by Open before registering it, so the one native code
            // now holds stays referenced.
            this.OnMsg = (msg) =>
            {
                var s = Marshal.PtrToStringUTF8(msg);
                log(s);
            };

            FrameReader_set_on_msg(this.Reader, this.OnMsg);

        }

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial double FrameReader_get_fps(nint reader);

        public double GetFps()
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            return FrameReader_get_fps(this.Reader);
        }

        //* 비디오파일에 명시된 duration 을 가져오기에 실제와 상이한 경우가 있음
        //* 장치에서 읽어들이는 비디오 소스의 경우에도 0을 반환.
        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial double FrameReader_get_duration(nint reader);

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial double get_video_duration_via_pts([MarshalAs(UnmanagedType.LPUTF8Str)] string path);

        public double GetDuration()
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            // Exact, case-sensitive match: a concat list is summed entry by entry instead of being
            // asked of the native reader.
            if (this.Format == "concat")
            {
                double duration = 0;
                // Splits on \n only, so a CRLF line keeps its trailing \r, which lands after the
                // closing quote and not in the path.
                var lines = File.ReadAllText(this.Source).Split("\n");
                foreach (var line in lines)
                {
                    if (string.IsNullOrEmpty(line.Trim()))
                    {
                        continue;
                    }

                    // Takes the text between the first pair of single quotes, so each non-blank
                    // line must look like file 'path'. A line without a quote throws
                    // IndexOutOfRangeException.
                    // As in ffmpeg's concat demuxer, a relative entry is taken from the list file's
                    // folder; absolute paths and URLs are kept as written.
                    var entry = line.Split("'")[1];
                    var file = entry.Contains("://")
                        ? entry
                        : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(this.Source)) ?? string.Empty, entry);
                    // Each entry opens its own reader and logs to the console; an entry that fails
                    // to open throws from the null-handle guard of the instance GetDuration.
                    var subDuration = GetDuration(file, Console.WriteLine);
                    duration += subDuration;
                }
                return duration;
            }
            else
            {
                // Streams and capture devices report 0 without asking the native reader.
                if (IsSourceStreamPrefix() || IsSourceCaptureDevice())
                {
                    return 0;
                }

                var duration = FrameReader_get_duration(this.Reader);
                // A zero or negative native value falls back to reading packet timestamps, except
                // for .m3u8 playlists (matched case-sensitively), which return 0.
                if (duration <= 0)
                {
                    if (this.Source.EndsWith(".m3u8"))
                    {
                        return 0;
                    }

                    duration = get_video_duration_via_pts(this.Source);    
                }
                
                return duration;
            }
        }

        /// <summary>
        /// Opens a throwaway reader without options or format; if the open fails, the instance
        /// GetDuration throws before Close is reached.
        /// </summary>
        public static double GetDuration(string videoPath, Action<string> log)
        {
            var reader = new FrameReader();
            reader.Open(videoPath, null, null, log);
            var duration = reader.GetDuration();
            reader.Close();
            return duration;
        }

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial nint FrameReader_get_video_codec(nint reader);

        public string GetVideoCodec()
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            // Copies the native string into a managed one; a null pointer yields null.
            return Marshal.PtrToStringAnsi(FrameReader_get_video_codec(this.Reader));
        }

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial nint FrameReader_get_audio_codec(nint reader);

        public string GetAudioCodec()
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            return Marshal.PtrToStringAnsi(FrameReader_get_audio_codec(this.Reader));
        }

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial int FrameReader_get_video_height(nint reader);

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial int FrameReader_get_video_width(nint reader);

        public (int, int) GetResolution()
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            // Order is (height, width): a 1920x1080 video gives (1080, 1920).
            return (FrameReader_get_video_height(this.Reader), FrameReader_get_video_width(this.Reader));
        }

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial double FrameReader_get_video_start_time(nint reader);

        public double GetStartTime()
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            return FrameReader_get_video_start_time(this.Reader);
        }

        /// <summary>
        /// Same open, query and close pattern as the static GetDuration, with the same throw when
        /// the open fails.
        /// </summary>
        public static double GetStartTime(string videoPath, Action<string> log)
        {
            var reader = new FrameReader();
            reader.Open(videoPath, null, null, log);
            var startTime = reader.GetStartTime();
            reader.Close();
            return startTime;
        }

        /// <summary>
        /// Seeks a temporary reader to timestamp, decodes video scaled to h by w in pixfmt_out, and
        /// returns the first frame's bytes with the time reported for it; returns (null, 0) if the
        /// file won't open.
        /// </summary>
        public static (byte[]?,double) GetFrame(string videoPath, int h, int w, string pixfmt_out, double timestamp, Action<string> log)
        {
            var tmpReader = new FrameReader();
            var openSucceeded = tmpReader.Open(videoPath, null, null, log);
            if (openSucceeded == false)
            {
                log($"[Nornevia.FrameReader.GetFrame] FrameReader.Open('{videoPath}') error)");
                return (null, 0);
            }
            else
            {
                log($"[Nornevia.FrameReader.GetFrame] FrameReader.Open('{videoPath}') success)");
            }

            byte[]? bytes = null;
            double obtainedTimestamp = 0;
            // Seek's result is not used; the loop starts from wherever the reader stands after it.
            tmpReader.Seek(timestamp);
            tmpReader.StartLoop(h, w, pixfmt_out,
                () => {
                    log("[Nornevia.FrameReader.GetFrame] OnBeforeIterCallback");
                },
                null,
                (nint data, nuint size, double t) => {
                    // Only the first video frame is kept: its bytes are copied out of native
                    // memory inside the callback and ExitLoop is called; any frame delivered after
                    // that is logged and dropped.
                    if (bytes == null)
                    {
                        log($"[Nornevia.FrameReader.GetFrame] obtained {size} frame bytes (pointer: {data}) for time {t} [s]");
                        bytes = new byte[(int)size];
                        Marshal.Copy(data, bytes, 0, (int)size);
                        obtainedTimestamp = t;
                        tmpReader.ExitLoop();
                    }
                    else
                    {
                        log($"[Nornevia.FrameReader.GetFrame] discarding this frame");
                    }
                },
                (nint data, nuint size, double timestamp) =>
                {}
                );
            // The frame is taken from the captured locals only after StartLoop has returned and
            // the reader is closed.
            tmpReader.Close();

            if (bytes == null)
            {
                log($"[Nornevia.FrameReader.GetFrame] error: frame bytes is null");
            }
            
            // Any nonzero difference is logged, e.g. asking for 10.0 and getting 9.96 logs about
            // 0.04.
            if (Math.Abs(obtainedTimestamp - timestamp) > 0)
            {
                log($"[Nornevia.FrameReader.GetFrame] timestamp diff: {Math.Abs(obtainedTimestamp - timestamp)}");
            }
            return (bytes, obtainedTimestamp);
        }

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial int FrameReader_is_sound_available(nint reader);

        public bool HasAudio()
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            // Any nonzero native value counts as having audio.
            return FrameReader_is_sound_available(this.Reader) != 0;
        }

        // Returns true for Success, false for FailedAvError, FailedNotSupported
        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial int FrameReader_seek(nint reader, double t);

        public bool Seek(double t)
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            // Only a native return of 1 counts as success; every other code gives false.
            return 1 == FrameReader_seek(this.Reader, t);
        }

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial void FrameReader_set_loop_t_lwr(nint reader, double t);

        /// <summary>
        /// Forwarded unchecked; no ordering between the lwr and upr values is enforced on this
        /// side.
        /// </summary>
        public void SetLoopTimeLwr(double t)
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            FrameReader_set_loop_t_lwr(this.Reader, t);
        }

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial double FrameReader_get_loop_t_lwr(nint reader);

        public double GetLoopTimeLwr()
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            return FrameReader_get_loop_t_lwr(this.Reader);
        }

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial void FrameReader_set_loop_t_upr(nint reader, double t);

        /// <summary>
        /// As with SetLoopTimeLwr, the value reaches native code exactly as given.
        /// </summary>
        public void SetLoopTimeUpr(double t)
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            FrameReader_set_loop_t_upr(this.Reader, t);
        }

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial double FrameReader_get_loop_t_upr(nint reader);

        public double GetLoopTimeUpr()
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            return FrameReader_get_loop_t_upr(this.Reader);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnMsgCallback(IntPtr msg);

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial void FrameReader_set_on_msg(nint reader, OnMsgCallback onMsg);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnBeforeIterCallback();

        /// <summary>
        /// Native code passes linesize and receives a buffer pointer through buffer; GetFrame and
        /// Test pass null for this callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AcquireOuputBufferCallback(out nint buffer, nint linesize);

        /// <summary>
        /// data and size describe one decoded block; GetFrame copies the bytes inside the callback
        /// instead of keeping the pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnDataCallback(nint data, nuint size, double timestamp);

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial void FrameReader_start_loop(nint reader, int rHeight, int rWidth, [MarshalAs(UnmanagedType.LPUTF8Str)] string pixfmtOut, OnBeforeIterCallback? onBeforeIter, AcquireOuputBufferCallback? acquireOutputBuffer, OnDataCallback? onVideoData, OnDataCallback? onAudioData);

        public void StartLoop(int rHeight, int rWidth, string pixfmt, 
            OnBeforeIterCallback? onBeforeIter,
            AcquireOuputBufferCallback? acquireOutputBuffer, 
            OnDataCallback? onVideoData, OnDataCallback? onAudioData)
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            // Stored in fields before the native call so the delegates stay referenced for as long
            // as the loop may invoke them; any of them may be null.
            this.OnBeforeIter = onBeforeIter;
            this.AcquireOutputBuffer = acquireOutputBuffer;
            this.OnVideoData = onVideoData;
            this.OnAudioData = onAudioData;
            FrameReader_start_loop(this.Reader, rHeight, rWidth, pixfmt, this.OnBeforeIter, this.AcquireOutputBuffer, this.OnVideoData, this.OnAudioData);
        }

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial void FrameReader_close(nint reader);

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static partial void Framereader_exit_loop(nint reader);

        public void ExitLoop()
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            // GetFrame calls this from inside its own video callback, while the loop is still
            // running.
            Framereader_exit_loop(Reader);
        }

        public void Close()
        {
            if (this.Reader == IntPtr.Zero)
            {
                throw new Exception($"Nornevia.FrameReader: pointer is NULL");
            }

            FrameReader_close(this.Reader);
            // Zeroing the handle makes later calls, a second Close included, throw; Format keeps
            // its value.
            this.Reader = 0;
            this.Source = string.Empty;
        }

        // Test Example
        public static void Test(string path)
        {
            var reader = new FrameReader();
            // new() gives an empty dictionary, so the option string is empty; the format is an
            // empty string, not null, which IsSourceCaptureDevice treats as no device.
            reader.Open(path, new(), string.Empty, (string msg) => Console.WriteLine($"* [nornevia] {msg}"));
            Console.WriteLine($"* fps: {reader.GetFps()}");
            Console.WriteLine($"* duration: {reader.GetDuration()}");
            Console.WriteLine($"* resolution: {reader.GetResolution()}");
            // Arguments are passed as height 1280 and width 720, in that order.
            reader.StartLoop(1280, 720, "rgb24", 
                () => Console.WriteLine("* on_before_iter"),
                null, 
                (nint data, nuint size, double timestamp) => Console.WriteLine($"* video: {data} {size} {timestamp:F5}"), 
                (nint data, nuint size, double timestamp) => Console.WriteLine($"* audio: {data} {size} {timestamp:F5}"));
            reader.Close();
        }
    }
}
