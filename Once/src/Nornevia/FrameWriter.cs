/*
 * Wraps a native encoder library ("ffio") through P/Invoke and writes raw video frames and
 * optional audio to a file or network URL. Open stores the settings and picks a container format
 * from the URL scheme. It flattens the options into one string and passes everything, with a UTF-8
 * message callback, to the native open call, keeping the returned handle in Writer. The encode
 * methods need that handle to be nonzero and pass along either raw pointers or pinned managed
 * arrays. Close releases the handle and sets it back to zero, so later calls throw. Test streams a
 * file read by FrameReader into a new writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Avalonia.Controls;

namespace Nornevia;

public partial class FrameWriter
{
    /// <summary>
    /// Native writer handle. Zero means not opened or already closed, and IsOpen, the encode
    /// methods and Close all test it.
    /// </summary>
    private nint Writer = nint.Zero;
    private string OutputPath { get; set; }
    private int Width { get; set; }
    private int Height { get; set; }
    private double Fps { get; set; }
    private string VideoCodecName { get; set; } = "mpeg4";
    private string InpPixFmtName { get; set; }
    private int VideoBitrate { get; set; }
    private int GopSize { get; set; }
    private bool HasAudio { get; set; }
    private Dictionary<string, string> OptionsDict { get; set; }
    private OnMsgCallback OnMessage { get; set; }
    
    const string LIBPATH = "ffio";

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void OnMsgCallback(nint msg);

    [UnmanagedCallConv(CallConvs = [typeof(CallConvCdecl)])]
    [DllImport(LIBPATH, ExactSpelling = true)] private static extern int FrameWriter_encode_video(nint writer, nint frameData, double ptsSec);
    [UnmanagedCallConv(CallConvs = [typeof(CallConvCdecl)])]
    [DllImport(LIBPATH, ExactSpelling = true)] private static extern int FrameWriter_encode_audio(nint writer, nint audioData, nuint dataSize, double ptsSec);
    [UnmanagedCallConv(CallConvs = [typeof(CallConvCdecl)])]
    [DllImport(LIBPATH, ExactSpelling = true)] private static extern void FrameWriter_close(nint writer);

    public bool Open(string outputPath, int width, int height, double fps, string inpPixFmtName, int videoBitrate = 6000000, int gopSize = -1, bool hasAudio = true, string videoCodecName = null, Dictionary<string, string> options = null, Action<string> onMessage = null)
    {
        this.OutputPath = outputPath;
        this.Width = width;
        this.Height = height;
        this.Fps = fps;
        this.InpPixFmtName = inpPixFmtName;
        this.VideoBitrate = videoBitrate;
        // A value of -1 asks for a keyframe interval of two seconds: fps 30 gives 60, and fps
        // 29.97 gives (int)59.94 = 59.
        this.GopSize = gopSize == -1 ? (int)(2 * fps) : gopSize;
        this.HasAudio = hasAudio;
        // A null codec name keeps the current value, which starts as "mpeg4".
        this.VideoCodecName = videoCodecName ?? this.VideoCodecName;
        this.OptionsDict = options ?? [];

        bool isRtsp = new[] { "rtsp://", "rtsps://" }.Any(prefix => outputPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        bool isRtmp = new[] { "rtmp://", "rtmps://" }.Any(prefix => outputPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        bool isMpegts = new[] { "srt://", "udp://", "tcp://", "http://", "https://" }.Any(prefix => outputPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

        // TryAdd leaves any "f" option the caller supplied untouched, so an explicit format wins
        // over the one guessed from the scheme.
        if (isRtsp) OptionsDict.TryAdd("f", "rtsp");
        if (isRtmp) OptionsDict.TryAdd("f", "flv");
        if (isMpegts) OptionsDict.TryAdd("f", "mpegts");

        string optString = string.Empty;
        if (OptionsDict != null)
        {
            optString = String.Empty;
            foreach (var (prop, value) in OptionsDict)
            {
                // Each pair becomes "key::value;", so {"f":"flv"} becomes "f::flv;".
                optString += prop + "::" + value + ";";
            }
        }

        // The wrapper turns the native UTF-8 pointer into a string and drops null pointers. It is
        // stored in a property so the delegate stays referenced while native code holds its
        // function pointer.
        OnMessage = msg =>
        {
            if (onMessage != null && msg != IntPtr.Zero)
            {
                onMessage.Invoke(Marshal.PtrToStringUTF8(msg));
            }
        };
        
        Writer = FrameWriter_open(OutputPath, Width, Height, Fps, VideoCodecName, optString, InpPixFmtName, VideoBitrate, GopSize, hasAudio ? 1 : 0, OnMessage);

        // Any nonzero handle counts as a successful open.
        return (nuint)Writer > 0;
    }

    public bool IsOpen()
    {
        return Writer != IntPtr.Zero;
    }

    public int EncodeVideoFrame(nint frameData, double ptsSec)
    {
        ArgumentNullException.ThrowIfNull(frameData);

        if (!IsOpen())
            throw new InvalidOperationException("FrameWriter is not initialized or has been closed.");

        return FrameWriter_encode_video(Writer, frameData, ptsSec);
    }
    
    public int EncodeVideoFrame(byte[] frameData, double ptsSec)
    {
        if (frameData is null)
            throw new ArgumentNullException(nameof(frameData));

        if (!IsOpen())
            throw new InvalidOperationException("FrameWriter is not initialized or has been closed.");
        
        // Pinning stops the garbage collector from moving the array while native code reads from
        // its address. The finally block frees the pin even if encoding throws.
        var handle = GCHandle.Alloc(frameData, GCHandleType.Pinned);
        try
        {
            nint dataPtr = handle.AddrOfPinnedObject();
            // Hands off to the pointer overload, which checks again that the writer is open and
            // returns the native result unchanged.
            return EncodeVideoFrame(frameData: dataPtr, ptsSec: ptsSec);
        }
        finally
        {
            if (handle.IsAllocated)
                handle.Free();
        }
    }

    public int EncodeAudioSample(nint audioData, nuint size, double ptsSec)
    {
        ArgumentNullException.ThrowIfNull(audioData);

        if (!IsOpen())
            throw new InvalidOperationException("FrameWriter is not initialized or has been closed.");

        // The byte-array overload also reaches this check, because it forwards to this method.
        if (!HasAudio)
            throw new InvalidOperationException("FrameWriter was initialized without an audio stream but EncodeAudioSample was called.");

        return FrameWriter_encode_audio(Writer, audioData, size, ptsSec);
    }

    public int EncodeAudioSample(byte[] audioData, double ptsSec)
    {
        if (audioData is null)
            throw new ArgumentNullException(nameof(audioData));

        if (!IsOpen())
        {
            if (!HasAudio)
                throw new InvalidOperationException("FrameWriter was initialized without an audio stream but EncodeAudioSample was called.");
            else
                throw new InvalidOperationException("FrameWriter is not initialized or has been closed.");
        }
        
        var handle = GCHandle.Alloc(audioData, GCHandleType.Pinned);
        try
        {
            nint dataPtr = handle.AddrOfPinnedObject();
            // The full array length is sent as the byte count, so callers must pass arrays holding
            // only sample data.
            nuint size = (nuint)audioData.Length;
            return EncodeAudioSample(audioData: dataPtr, size: size, ptsSec: ptsSec);
        }
        finally
        {
            if (handle.IsAllocated)
                handle.Free();
        }
    }

    public void Close()
    {
        // Calling Close a second time throws instead of being ignored.
        if (!IsOpen())
        {
            throw new InvalidOperationException("FrameWriter is not initialized or has been closed.");
        }
        
        FrameWriter_close(Writer);
        // Setting the handle to zero makes IsOpen false, so later encode calls throw instead of
        // handing a released handle to native code.
        Writer = IntPtr.Zero;
    }

    /// <summary>
    /// Reads a media file and re-encodes each decoded video frame and audio chunk into an .mkv file
    /// at 20 fps, printing the probed values and the arguments of each callback.
    /// </summary>
    public static void Test(string path)
    {
        var reader = new FrameReader();
        reader.Open(source: path, options: [], format: null, log: (msg) => Console.WriteLine($"* [nornevia] {msg}"));

        Console.WriteLine($"* fps: {reader.GetFps()}");
        Console.WriteLine($"* duration: {reader.GetDuration()}");
        Console.WriteLine($"* resolution: {reader.GetResolution()}");

        var (height, width) = reader.GetResolution();
        
        var writer = new FrameWriter();
        writer.Open(outputPath: "/Users/demo/Desktop/videos/output/test_1min_out_writer.mkv", width: width, height: height, fps: 20, inpPixFmtName: "rgb24");
        Thread.Sleep(1000);
        FrameReader.OnBeforeIterCallback onBeforeIter = () =>
        {
            Console.WriteLine("* on_before_iter");
        };
        FrameReader.OnDataCallback onVideoFrame = (data, size, timestamp) =>
        {
            Console.WriteLine($"* video: {data} {size} {timestamp:F5}");
            writer.EncodeVideoFrame(frameData: data, ptsSec: timestamp);
        };
        FrameReader.OnDataCallback onAudioFrame = (data, size, timestamp) =>
        {
            Console.WriteLine($"* audio: {data} {size} {timestamp:F5}");
            writer.EncodeAudioSample(audioData: data, size: size, ptsSec: timestamp);
        };
        
        // Video is requested as rgb24 at the source resolution, which matches the pixel format and
        // size given to Open, so each buffer goes straight to the writer.
        reader.StartLoop(rHeight: height, rWidth: width, pixfmt: "rgb24", onBeforeIter: onBeforeIter, acquireOutputBuffer: null, onVideoData: onVideoFrame, onAudioData: onAudioFrame);
        reader.Close();
    }
}
