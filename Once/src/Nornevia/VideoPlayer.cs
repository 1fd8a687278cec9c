/*
 * Plays a media source: it opens the source through FrameReader, paces decoded BGRA frames against
 * a stopwatch and passes them to OnNewFrame, while audio goes to WavePlay. When an encoder is
 * attached, both streams also go to a MediaEncoder. Open must succeed before StartLoop. StartLoop
 * runs the loop synchronously inside Reader.StartLoop and cleans up only after that call returns.
 * Other threads steer playback only by queueing VideoPlayerMessage objects, which the loop drains
 * in its message callback, and a shared lock guards the loop flags and the queue. Web links can
 * first be turned into direct stream URLs, or into a temporary DASH playlist, by running yt-dlp.
 */
using System;                  // <- dodato za Console.WriteLine
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.IO;


using System.Net.Http;         // <- dodato za IsConnectionAvailable
using System.Text.Json;
using System.Diagnostics.Metrics;
using Avalonia.Media.Imaging;


namespace Nornevia;

public class VideoPlayer
{
    /// <summary>
    /// Receives a pointer into one of the loop's ring buffers plus the frame timestamp in seconds.
    /// The pointer is reused once the ring wraps and is freed when the loop cleans up.
    /// </summary>
    public Action<(IntPtr, double)>? OnNewFrame = null;
    /// <summary>
    /// Raised inside the loop when play and pause switch, and once more after the loop has exited;
    /// Close relies on that last call to finish closing.
    /// </summary>
    public Action? OnLoopStateChanged = null;

    /// <summary>
    /// Speed multiplier used to scale frame timestamp deltas; both the VideoSpeed setter and the
    /// SetSpeed message clamp it to 0.1..32.
    /// </summary>
    private double VideoSpeed_private = 1.0f;

    private MediaEncoder? Encoder = null;

    /// <summary>
    /// Frame size used for the ring buffers and requested from Reader.StartLoop; Open sets it from
    /// hw or from the source resolution.
    /// </summary>
    private int Height;
    private int Width;

    private FrameReader? Reader = null;
    private WavePlay? Waveplay = null;

    /// <summary>
    /// Open can replace this logger; Close resets it to plain Console.WriteLine.
    /// </summary>
    private Action<string> Log = (msg) => Console.WriteLine($"* [nornevia] {msg}");
    /// <summary>
    /// Filled only while LoopActive is true and drained by the loop's message callback.
    /// </summary>
    private readonly ConcurrentQueue<VideoPlayerMessage> MessageQueue = new();
    private readonly object Lock = new();

    /// <summary>
    /// Returns false on an empty source, when a video is already open, when link resolution yields
    /// an empty path, or when the reader cannot open the source. A WavePlay that is not ready is
    /// only logged, so the video still opens.
    /// </summary>
    public async Task<bool> Open(
        string source,
        Dictionary<string,string>? options = null,
        string? format = null,
        (int h, int w)? hw = null,
        Action<string>? log = null,
        bool tryResolveLink = true)
    {
        if (log != null)
            Log = log;

        if (string.IsNullOrEmpty(source))
        {
            Log($"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(Open)}: source is null or empty");
            return false;
        }

        // Reader stays set until Close, so one instance holds one open source at a time.
        if (Reader != null)
        {
            Log($"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(Open)}: some video is already open for this instance of {nameof(Nornevia)}.{nameof(VideoPlayer)}");
            return false;
        }

        if (tryResolveLink)
        {
            Log($"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(Open)}: waiting {nameof(ResolvePathIfLink)}({source})");
            (source, var resolverMessage) = await ResolvePathIfLink(source);
            Log($"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(Open)}: {nameof(ResolvePathIfLink)} message: {resolverMessage}");
            // ResolvePathIfLink returns an empty path when the host is unreachable or yt-dlp
            // fails; other strings come back unchanged.
            if (string.IsNullOrEmpty(source))
                return false;
        }

        Reader = new FrameReader();

        Log($"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(Open)}: try {nameof(Reader)}.{nameof(Open)}({source})");

        if (!Reader.Open(source, options, format, Log))
        {
            // Cleared so that IsOpen stays false and a later Open can try again.
            Reader = null;
            Log($"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(Open)}: failed to open video {source}");
            return false;
        }

        Log($"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(Open)}: {nameof(Reader)}.{nameof(Open)}({source}) - success!");

        // Live sources reject seek, pause and speed messages and report 0 for start time and
        // duration.
        if (Reader.IsSourceCaptureDevice() || Reader.IsSourceStreamPrefix())
        {
            Log($"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(Open)}: Live mode");
            Live = true;
        }

        Log($"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(Open)}: input codecs: {Reader.GetVideoCodec()} / {Reader.GetAudioCodec()}");

        Waveplay = new WavePlay();

        if (!Waveplay.Ready())
        {
            Log($"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(Open)}: {nameof(Waveplay)}.{nameof(Waveplay.Ready)} retured false");
        }


        // An explicit hw overrides the source resolution for OutputResolution, the ring buffers
        // and the size requested from the reader.
        if (hw != null)
        {
            Height = hw!.Value.h;
            Width  = hw!.Value.w;
        }
        else
        {
            (Height, Width) = Reader!.GetResolution();
        }
        
        Log($"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(Open)}: success");
        return true;
    }


    /// <summary>
    /// Writes BGRA frames at OutputResolution and source fps to dst. The loop handlers feed it, and
    /// CleanUp disposes it when the loop ends, so it covers a single StartLoop run. Returns false
    /// when nothing is open.
    /// </summary>
    public bool AttachMediaEncoder(
        string dst,
        string venc,
        int vbitrate,
        bool encodeAudioIfPresent = true)
    {
        if (!IsOpen)
            return false;

        Encoder = new MediaEncoder(
            dst,
            "bgra",
            OutputResolution.h,
            OutputResolution.w,
            SourceFps,
            vbitrate,
            HasAudio && encodeAudioIfPresent,
            venc,
            null,
            Log);

        return Encoder != null;
    }


    public bool IsOpen
    {
        get { return Reader != null && Reader.IsOpen(); }
    }

    public int AudioVolume
    {
        // Reads 0 when there is no WavePlay; the setter raises negative values to 0 and does
        // nothing without a WavePlay.
        get { return Waveplay == null ? 0 : Waveplay!.Volume; }
        set 
        {
            if (value < 0)
                value = 0;

            if (Waveplay == null)
                return;

            Waveplay!.Volume = value;
        }
    }

    public double VideoSpeed
    {
        get
        {
            return VideoSpeed_private;
        }
        set
        {
            // Clamps to 0.1..32; for example 0 becomes 0.1 and 50 becomes 32.
            if (value <= 0.0f)
                value = 0.1f;

            if (value > 32.0f)
                value = 32.0f;

            VideoSpeed_private = value;
        }
    }

    public double SourceStartTime
    {
        get { return Reader != null && !Live ? Reader!.GetStartTime() : 0.0f; }
    }

    public double SourceDuration
    {
        get { return Reader != null && !Live ? Reader!.GetDuration() : 0.0f; }
    }

    public double SourceFps
    {
        get { return Reader != null ? Reader!.GetFps() : 0.0f; }
    }

    public (int h, int w) SourceResolution
    {
        get { return Reader != null ? Reader!.GetResolution() : (0, 0); }
    }

    public (int h, int w) OutputResolution
    {
        get { return (Height, Width); }
    }

    public bool HasAudio
    { 
        get { return Reader != null && Reader!.HasAudio(); }
    }

    /// <summary>
    /// Enqueues under the lock, so no message can slip in after CleanUp has cleared the queue and
    /// set LoopActive to false. With no active loop, every message gets OnRejected with the reason
    /// and false is returned.
    /// </summary>
    public bool QueueMessages(IEnumerable<VideoPlayerMessage> messages)
    {
        if (MessageQueue == null || messages == null)
            return false;

        lock (Lock)
        {
            if (!LoopActive)
            {
                string reason = $"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(QueueMessages)}: cannot queue messages if loop is not active";
                Log(reason);
                foreach (var item in messages)
                    item.OnRejected?.Invoke(reason);
                return false;
            }

            foreach (var message in messages)
                MessageQueue!.Enqueue(message);
        }

        return true;
    }

    /// <summary>
    /// Convenience overload for passing messages inline.
    /// </summary>
    public bool QueueMessages(params VideoPlayerMessage[] messages)
    {
        return QueueMessages((IEnumerable<VideoPlayerMessage>)messages);
    }

    /// <summary>
    /// Maps the yt-dlp argument string, which holds format and source, to a single resolved URL. It
    /// is shared by all instances and filled only by one-line results.
    /// </summary>
    private static readonly Dictionary<string, string> ytdlpCache = new();

    /// <summary>
    /// Runs the whole playback loop on the calling thread and returns after the reader's loop ends.
    /// Playback starts paused, so a Play or TogglePlayPause message, for example in messages, is
    /// needed before frames advance. Refuses to start when nothing is open or a loop is already
    /// active.
    /// </summary>
    public (bool success, string message) StartLoop(IEnumerable<VideoPlayerMessage> messages)
    {
        if (Reader == null)
        {
            string reason = $"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(StartLoop)}: {nameof(Reader)} must not be null - please use {nameof(Open)} first";
            Log(reason);
            return (false, reason);
        }

        lock (Lock)
        {
            if (LoopActive)
            {
                string reason = $"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(StartLoop)}: cannot start another loop";
                Log(reason);
                return (false, reason);
            }

            LoopActive = true;
            // Starting paused makes the message callback wait until a play request arrives.
            LoopPause = true;
            ExitSignal = false;
        }

        // Accepted only because LoopActive was set above; before that, QueueMessages would reject
        // every initial message.
        QueueMessages(messages);
        
        // required_time accumulates when, in stopwatch seconds, the next frame is due, built from
        // timestamp deltas divided by speed. A last_timestamp of -1 means no frame has been seen
        // since the last reset.
        var Timer = new Stopwatch();
        double required_time;
        double last_timestamp;
        // Called at start, on seek and on resume, so the schedule restarts from now instead of
        // trying to catch up on paused or skipped time.
        void ResetRealtimeSynchronizer()
        {
            Timer.Restart();
            required_time = 0.0f;
            last_timestamp = -1.0f;
        }

        double GetElapsedSeconds()
        {
            return Timer.Elapsed.TotalSeconds;
        }

        
        // Capture devices are shown at once. Otherwise it waits until the frame is due. For
        // example, at speed 2 frames 0.04 s apart add 0.02 s each; if the stopwatch shows 0.015 s
        // when required_time is 0.02, the delay is 5 ms, so it sleeps 4 ms and spins for the rest.
        void TryRenderData(IntPtr bitmap, double timestamp)
        {
            Action<(nint, double)>? a = OnNewFrame;

            if (Reader!.IsSourceCaptureDevice())
            {
                a?.Invoke((bitmap, timestamp));
                return;
            }

            // The first frame after a reset adds a zero delta and is therefore shown without
            // delay.
            if (last_timestamp < 0.0f)
            {
                last_timestamp = timestamp;
            }

            required_time += (timestamp - last_timestamp) / VideoSpeed;
            last_timestamp = timestamp;

            double t0 = GetElapsedSeconds();

            double delay_milliseconds = 1000.0f * (required_time - t0);

            if (delay_milliseconds > 0.0f)
            {
                // Sleeps to about 1 ms before the deadline and skips sleeps of 1 ms or less,
                // because Thread.Sleep can overshoot; the spin loop below covers the remainder.
                if ((int)(delay_milliseconds - 1.0f) > 1)
                {
                    Thread.Sleep((int)(delay_milliseconds - 1.0f));
                }

                double t1 = GetElapsedSeconds();
                // The real sleep length varies, so the remaining wait is measured again from t1.
                delay_milliseconds = 1000.0f * (required_time - t1); // <- recalculate again!

                do
                {
                    double t2 = GetElapsedSeconds();
                    if ((t2 - t1) * 1000.0f >= delay_milliseconds)
                        break;
                }
                while (true);
            }

            a?.Invoke((bitmap, timestamp));
        }


        // Ring of 11 frame buffers: the frame queue may hold up to 9 entries (the wait below only
        // blocks when more than 8 are queued), one more frame may be rendering and the next one
        // is copied in before that wait, so no buffer is overwritten while it is still in use.
        List<IntPtr> Bitmaps = new(capacity: 11);
        // Each buffer holds one frame at 4 bytes per pixel; at 1920x1080 that is 8,294,400 bytes,
        // about 91 MB for all 11.
        for (int i = 0; i < 11; i++)
            Bitmaps.Add(Marshal.AllocHGlobal(Height * Width * 4));

        // clean up before exit from the loop
        void CleanUp(bool success)
        {
            // Clearing the queue and dropping LoopActive under the lock keeps QueueMessages from
            // adding messages no loop will handle. The buffers are freed after the lock, once the
            // reader's loop has returned, so frame pointers handed out earlier are no longer
            // valid.
            lock (Lock)
            {
                MessageQueue.Clear();
                LoopActive = false;
                LoopPause = true;
                Encoder?.Dispose();
            }
            foreach (var ptr in Bitmaps)
                Marshal.FreeHGlobal(ptr);
        }

        int BitmapIndex = 0;

        // Copies the reader's frame into the next ring slot, advancing the index round-robin, and
        // throws when the byte count differs from Height*Width*4.
        IntPtr BufferBitmapData(IntPtr data, UIntPtr size)
        {
            IntPtr bitmap = Bitmaps[BitmapIndex];
            BitmapIndex = (BitmapIndex + 1) % Bitmaps.Count;

            if (Height * Width * 4 != size.ToUInt32())
            {
                Log("Size of data does not match expected bitmap size.");
                throw new ArgumentException("Size of data does not match expected bitmap size.");
            }

            unsafe
            {
                Buffer.MemoryCopy(data.ToPointer(), bitmap.ToPointer(), (long)size, Height * Width * 4);
            }

            return bitmap;
        }

        // First timestamp seen from a capture device by either handler; subtracting it makes
        // capture timestamps start near 0. Negative means not set yet.
        double t0 = -1.0f;
        // Frames copied but not yet rendered. MetaHandler adds to it, the message callback drains
        // it in order, and a seek clears it.
        Queue<(nint,double)> BTQ = new();

        // Set by a seek while paused, so the callback renders exactly one frame at the new
        // position and then resumes waiting.
        var skipUntilNextFrame = false;
        // Called by the reader's loop. It handles queued messages, polls every 32 ms while paused,
        // then renders pending frames. Most messages continue straight to the next one. Continue,
        // and a seek that absorbed Continue messages, fall through to the pause check, which ends
        // message handling when playing or when one frame is due.
        void HandleMessageQueueIfAny()
        {
            // While a paused seek still awaits its frame, messages are left queued and only
            // rendering is tried.
            if (!skipUntilNextFrame)
            while (true)
            {
                if (MessageQueue.TryDequeue(out var message))
                {
                    if (message is VideoPlayerMessage_Continue)
                    {
                        message.OnProcessed?.Invoke();
                    }
                    else if (message is VideoPlayerMessage_Seek)
                    {
                        if (Live)
                        {
                            message.OnRejected?.Invoke("Does not work in Live == true");
                            continue;
                        }


                        var seekMessage = message as VideoPlayerMessage_Seek;

                        // we are trying to optimize "scrubbing"..
                        bool instant_skip = false;
                        // Continue messages right after a seek are consumed with it, and a later
                        // seek replaces the earlier one, which is reported processed without
                        // seeking. For example, Seek(10), Continue, Seek(12), Continue performs
                        // only the 12 s seek, and the trailing Continue ends message handling so a
                        // frame renders at once.
                        while (MessageQueue.TryPeek(out var nextMessage) && nextMessage is VideoPlayerMessage_Continue)
                        {
                            MessageQueue.TryDequeue(out var y);
                            nextMessage.OnProcessed?.Invoke();
                            instant_skip = true;

                            if (MessageQueue.TryPeek(out nextMessage))
                            {
                                if (nextMessage is VideoPlayerMessage_Seek)
                                {
                                    seekMessage.OnProcessed?.Invoke(); // cancel it
                                    MessageQueue.TryDequeue(out y);
                                    seekMessage = nextMessage as VideoPlayerMessage_Seek;
                                    instant_skip = false;
                                }
                            }
                        }
                        // ... done

                        double ts = seekMessage!.Time;
                        // Negative targets become 0; the target also becomes the reader's lower
                        // loop time.
                        if (ts < 0.0f) ts = 0.0f;
                        Reader!.SetLoopTimeLwr(ts);                        
                        Reader!.Seek(ts);
                        // Flushing audio and clearing pending frames drops data from before the
                        // seek; the reset shows the first new frame at once.
                        Waveplay?.Flush();
                        ResetRealtimeSynchronizer();
                        BTQ.Clear();

                        if (LoopPause)
                            skipUntilNextFrame = true;

                        seekMessage.OnProcessed?.Invoke();
                        
                        if (!instant_skip)
                            continue;
                    }
                    else if (message is VideoPlayerMessage_SetEndTime)
                    {
                        Reader!.SetLoopTimeUpr((message as VideoPlayerMessage_SetEndTime)!.Time);
                        message.OnProcessed?.Invoke();
                        continue;
                    }
                    else if (message is VideoPlayerMessage_Play)
                    {
                        // The schedule is reset only on a real transition, so time spent paused is
                        // not made up by rushing frames.
                        if (LoopPause)
                        {
                            ResetRealtimeSynchronizer();
                            LoopPause = false;
                            OnLoopStateChanged?.Invoke();
                        }

                        Waveplay?.Play();
                        message.OnProcessed?.Invoke();
                        continue;
                    }
                    else if (message is VideoPlayerMessage_Pause)
                    {
                        if (Live)
                        {
                            message.OnRejected?.Invoke("Does not work in Live == true");
                            continue;
                        }

                        if (!LoopPause)
                        {
                            LoopPause = true;
                            OnLoopStateChanged?.Invoke();
                        }

                        Waveplay?.Pause();
                        message.OnProcessed?.Invoke();
                        continue;
                    }
                    else if (message is VideoPlayerMessage_TogglePlayPause)
                    {
                        if (LoopPause)
                        {
                            ResetRealtimeSynchronizer();
                            LoopPause = false;
                            Waveplay?.Play();
                            OnLoopStateChanged?.Invoke();
                        }
                        else
                        {
                            if (Live)
                            {
                                message.OnRejected?.Invoke("Cannot pause, Live == true");
                                continue;
                            }

                            LoopPause = true;
                            Waveplay?.Pause();
                            OnLoopStateChanged?.Invoke();
                        }
                        message.OnProcessed?.Invoke();
                        continue;
                    }
                    else if (message is VideoPlayerMessage_SetSpeed)
                    {
                        if (Live)
                        {
                            message.OnRejected?.Invoke("Cannot change video speed, Live == true");
                            continue;
                        }

                        // Same clamp as the VideoSpeed setter. AudioHandler queues audio only at
                        // speed 1, so changing speed while playing flushes what is buffered.
                        VideoSpeed_private = Math.Max(Math.Min((message as VideoPlayerMessage_SetSpeed)!.Speed, 32.0000), 0.1);

                        if (VideoSpeed != 1.0 && !LoopPause)
                            Waveplay?.Flush();

                        message.OnProcessed?.Invoke();
                        continue;
                    }
                    else if (message is VideoPlayerMessage_ExitLoop)
                    {
                        // Unpausing lets the message callback return, so the reader can finish its
                        // loop; ExitSignal makes the request visible.
                        Reader.ExitLoop();
                        LoopPause = false;
                        ExitSignal = true;
                        Waveplay?.Flush();
                        message.OnProcessed?.Invoke();
                        continue;
                    }
                    else
                    {
                        message.OnRejected?.Invoke("Unknown VideoPlayerMessage");
                        continue;
                    }
                }

                // While paused, the callback keeps polling here and holds the reader's loop until
                // play starts or a post-seek frame is due.
                if (!LoopPause || skipUntilNextFrame)
                    break;

                Thread.Sleep(32);
            }

           
            // Renders every pending frame with pacing; after a paused seek it renders only the
            // first one and returns.
            while (BTQ.TryDequeue(out var data))
            {
                TryRenderData(data.Item1, data.Item2);

                if (skipUntilNextFrame)
                {
                    skipUntilNextFrame = false;
                    break;
                }
            }            
        }

        // Video callback from the reader. It rebases capture timestamps, copies the frame into the
        // ring and feeds the encoder. Capture frames render at once; other frames are queued for
        // paced rendering.
        void MetaHandler(IntPtr data, UIntPtr size, double timestamp)
        {
            if (data == IntPtr.Zero)
                return;

            // stability for case > ./nornevia chrome://gpu
            if (Reader!.IsSourceCaptureDevice())
            {
                // Checked again under the lock so that, if the audio handler sets t0 at the same
                // moment, only the first timestamp is kept.
                if (t0 < 0.0f)
                {
                    lock (Lock)
                    {
                        if (t0 < 0.0f)
                        {
                            t0 = timestamp;
                        }
                    }
                }
                timestamp -= t0;
            }

            // Time tracks the latest decoded frame, not the last one displayed.
            Time = timestamp;
            var bitmap = BufferBitmapData(data, size);
            // The encoder gets the reader's buffer, not the ring copy.
            Encoder?.EnqueueVideoData(data, (int)size, timestamp);


            if (Reader.IsSourceCaptureDevice())
            {
                TryRenderData(bitmap, timestamp);
                return;
            }

            // Waits in 10 ms steps while more than 8 frames are pending, which limits how far
            // decoding runs ahead of rendering.
            while (BTQ.Count > 8)
            {
                Thread.Sleep(10);
            }

            BTQ.Enqueue((bitmap, timestamp));
        }

        // Audio is played only at normal speed and never for capture devices; the encoder gets all
        // of it with rebased timestamps.
        void AudioHandler(IntPtr data, UIntPtr size, double timestamp)
        {
            if (data == IntPtr.Zero)
                return;

            if (Reader!.IsSourceCaptureDevice())
            {
                if (t0 < 0.0f)
                {
                    lock (Lock)
                    {
                        if (t0 < 0.0f)
                        {
                            t0 = timestamp;
                        }
                    }
                }
                timestamp -= t0;
            }

            if (VideoSpeed == 1 && !Reader.IsSourceCaptureDevice())
            {
                Waveplay?.Queue(data, (int)size);
            }

            Encoder?.EnqueueAudioData(data, (int)size, timestamp);         
        }
        
        // LoopPause is true here, so audio starts paused until a play message arrives.
        ResetRealtimeSynchronizer();

        if (LoopPause)
            Waveplay?.Pause();
        else
            Waveplay?.Play();

        skipUntilNextFrame = false;
        // Height, Width and the BGRA format must match the 4-byte-per-pixel ring buffers that
        // BufferBitmapData checks against.
        Reader!.StartLoop(
            Height,
            Width,
            "bgra",
            HandleMessageQueueIfAny,
            null,
            MetaHandler,
            AudioHandler);

        // The OnLoopStateChanged call that follows tells listeners, including a pending Close,
        // that the loop is gone.
        CleanUp(success: true);

        OnLoopStateChanged?.Invoke();

        Log($"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(StartLoop)}: loop exit");
        return (true, $"{nameof(Nornevia)}.{nameof(VideoPlayer)}.{nameof(StartLoop)}: loop exited");
    }

    public bool LoopActive { get; private set; } = false;
    public bool LoopPause { get; private set; } = false;
    public bool ExitSignal { get; private set; } = false;
    public bool Live { get; private set; } = false;
    /// <summary>
    /// Seconds of the most recently decoded video frame, rebased to the first frame for capture
    /// devices.
    /// </summary>
    public double Time { get; private set; } = 0.0f;

    /// <summary>
    /// Works in two phases. While a loop runs, it queues ExitLoop, whose OnProcessed subscribes a
    /// handler that calls Close again after the loop's final OnLoopStateChanged, when LoopActive is
    /// false. The direct path then releases reader and audio under the lock, so IsOpen turns false
    /// and Open can be used again.
    /// </summary>
    public void Close()
    {
        if (LoopActive)
        {
            Log($"{nameof(VideoPlayer)}.{nameof(Close)}: loop is active => sending exit signal first");
            QueueMessages(new List<VideoPlayerMessage> {
                new VideoPlayerMessage_ExitLoop { OnProcessed = () =>
                {
                    Log($"{nameof(VideoPlayer)}.{nameof(Close)}: exit signal processed => going to call Close again");

                    OnLoopStateChanged += () =>
                    {
                        Log($"{nameof(VideoPlayer)}.{nameof(Close)}: OnLoopStateChanged entered after exit signal => safe to call Close now");
                        Close();
                        return;
                    };
                }}});
            return;
        }

        lock (Lock)
        {
            Log($"{nameof(VideoPlayer)}.{nameof(Close)}: entering lock-protected block");
            MessageQueue?.Clear();
            Reader?.Close();
            Reader = null; // <- make IsOpen return false
            Waveplay?.Close();
            Waveplay = null;
            OnLoopStateChanged = null;
            OnNewFrame = null;
            Log($"{nameof(VideoPlayer)}.{nameof(Close)}: success!");
            Log = Console.WriteLine;
        }
    }

    ~VideoPlayer()
    {
        Log($"~{nameof(VideoPlayer)}()");
        Close();
    }



    /// <summary>
    /// Determine if string source is a youtube link (or any other link, really),
    /// and return raw path.
    /// </summary>
    public static async Task<(string path, string resolverMessage)> ResolvePathIfLink(string source, string format = "")
    {
        // 1. not an http source? -> return original string
        if (!source.StartsWith("http://") && !source.StartsWith("https://"))
        {
            // Any string that is not an http or https URL is returned unchanged.
            return (path: source, resolverMessage: $"path not suitable for yt-dlp resolving.");
        }

        // 2. Test if connection can be even established
        var (Ok, status) = await IsConnectionAvailable(source);

        // An empty path here makes Open fail.
        if (!Ok)
        {
            return (path: string.Empty, resolverMessage: $"{nameof(IsConnectionAvailable)} (HEAD) is false  ...  {status}");
        }

        // 3. yt-dlp exe? -> if not return original string
        string? ytdlp = GetYtdlpPath();
        // Without yt-dlp the link is returned as is, so the reader may still try to open it
        // directly.
        if (ytdlp == null || string.IsNullOrEmpty(ytdlp))
        {
            {
                return (path: source, resolverMessage: $"cannot resolve path: yt-dlp not available - try raw link instead.");
            }
        }

        // Picks a default format per host: one host gets a fixed preset, YouTube is capped at
        // 1080p with AV1 excluded on macOS, and others use yt-dlp's "b".
        if (string.IsNullOrEmpty(format))
        {
            if (source.Split(@"://")[1].StartsWith("app.veo.co"))
            {
                format = "standard-1080p"; // we want this by default for now --> no need to process arguments to have this as the default
            }
            else if (source.Contains("youtube.com") || source.Contains("youtu.be"))
            {
                string no_av01 = System.OperatingSystem.IsMacOS() ? "[vcodec!^=av01]" : "";
                format = $"bestvideo[height<=1080]{no_av01}/best[height<=1080]/best";
            }
            else
            {
                format = "b";
            }
        }

        // Used only as the cache key; yt-dlp receives its arguments separately through
        // ArgumentList.
        string args = $"--format {format} --get-url \"{source}\"";
        
        if (ytdlpCache.TryGetValue(args, out string? path))
        {
            return (path: path, resolverMessage: $"resolved path loaded from cache: {source} -> {path}");
        }

        // yt-dlp --get-url prints one URL per selected stream, which the line count below relies
        // on.
        using (var process = new Process())
        {
            process.StartInfo = new ProcessStartInfo
            {
                FileName = ytdlp,
                ArgumentList = { "--format", format, "--get-url", source },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            process.Start();
            await process.WaitForExitAsync();

            string stdout = await process.StandardOutput.ReadToEndAsync();
            string stderr = await process.StandardError.ReadToEndAsync();

            // One line means a combined stream; two lines mean separate video and audio URLs; any
            // other count fails.
            if (process.ExitCode == 0)
            {
                var lines = stdout.Trim().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length == 1)
                {
                    // found video and audio in one source
                    ytdlpCache[args] = lines[0];
                    return (path: stdout.Trim(), resolverMessage: $"path resolved: {source} -> {lines[0]}");
                }
                else if (lines.Length == 2)
                {
                    // handle only one case - video and audio were separate on the source, we have to merge it ourselves

                    var video_src_escaped = lines[0].Replace("&", "&amp;");
                    // Query-string ampersands must be written as &amp; inside the XML BaseURL
                    // elements.
                    var audio_src_escaped = lines[1].Replace("&", "&amp;");

                    // Minimal static MPEG-DASH manifest with one video and one audio
                    // representation, each pointing at a whole-file URL, so one input carries both
                    // streams.
                    string mpd_playlist = $"""
<?xml version="1.0" encoding="UTF-8"?>
<MPD xmlns="urn:mpeg:dash:schema:mpd:2011"
     profiles="urn:mpeg:dash:profile:isoff-main:2011"
     type="static"
     minBufferTime="PT1.5S">

  <Period>

    <!-- VIDEO -->
    <AdaptationSet mimeType="video/mp4" contentType="video">
      <Representation id="v1">
        <BaseURL>{video_src_escaped}</BaseURL>
        <SegmentBase />
      </Representation>
    </AdaptationSet>

    <!-- AUDIO -->
    <AdaptationSet mimeType="audio/mp4" contentType="audio">
      <Representation id="a1">
        <BaseURL>{audio_src_escaped}</BaseURL>
        <SegmentBase />
      </Representation>
    </AdaptationSet>

  </Period>

</MPD>
""";

                    // This result is not cached, so each call writes a new temporary playlist.
                    string playlist_path = Path.GetTempFileName();
                    File.WriteAllText(playlist_path, mpd_playlist);

                    return (path: playlist_path, resolverMessage: $"video and audio data will be merged by the mpeg-dash muxer, temporary playlist path: {playlist_path}");
                }
                else
                {
                    return (path: string.Empty, resolverMessage: $"error number of lines");
                }
            }
            else
            {
                return (path: string.Empty, resolverMessage: $"cannot resolve path: {stderr.Trim()}");
            }
        }
    }

    /// <summary>
    /// Null means not searched yet; an empty string means searched and not found. The result is
    /// reused for the rest of the process.
    /// </summary>
    static string? ytdlp = null;
    public static string GetYtdlpPath()
    {
        // caching first
        if (ytdlp != null)
            return ytdlp;

        // check if yt-dlp exists in one of the known locations
        ytdlp = "";

        // Fixed locations are checked in order before PATH.
        foreach (var path in new string[]
        {
            "./yt-dlp.exe",
            Path.Join(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    "yt-dlp.exe"
            ),
            Path.Join(
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    "yt-dlp.exe"
            ),
            "/opt/homebrew/bin/yt-dlp"
        })
        {
            if (File.Exists(path))
            {
                ytdlp = path;
                return ytdlp;
            }
        }

        // check if it's in path
        try
        {
            // Starting "yt-dlp --version" probes PATH: a successful start counts as found, and a
            // failed start throws, leaving the empty result.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "yt-dlp",
                    Arguments = "--version",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();
            ytdlp = "yt-dlp";
        }
        catch
        {
            // not found in path
        }

        return ytdlp;
    }

    /// <summary>
    /// Issues a GET that completes once headers arrive. Any response counts as available, including
    /// error status codes; only exceptions such as DNS failure, refused connections or the 5-second
    /// timeout report false.
    /// </summary>
    static async Task<(bool result,string status)> IsConnectionAvailable(string? link)
    {
        if (string.IsNullOrEmpty(link))
{
            return (false, "link is empty");
        }

        try
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(5); // Set a timeout of 5 seconds
                using (var response = await client.GetAsync(link, System.Net.Http.HttpCompletionOption.ResponseHeadersRead))
                {
                    return (true, $"{response.StatusCode}"); // If the request is successful, return true
                }
            }
        }
        catch (Exception ex)
        {
            return (false, $"connection not available: {ex.Message}"); // If an exception occurs, return false
        }
    }
}
