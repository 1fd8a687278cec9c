/*
 * Wraps a native audio library loaded from ./waveplay through P/Invoke: one process-wide init,
 * then one native device handle per instance. Each public method forwards to the matching native
 * call for that handle. It does nothing when the handle is zero, which happens when init or
 * creation failed or after Close.
 */
using System;
using System.Runtime.InteropServices;

namespace Nornevia;

public class WavePlay
{
    /// <summary>
    /// Set only after waveplay_init returns nonzero. A failed init leaves it false, so the next
    /// constructed instance tries again.
    /// </summary>
    private static bool WaveplayGlobalInit;
    private const string LIBPATH = "./waveplay";

    [DllImport(LIBPATH, EntryPoint = "waveplay_init", CallingConvention = CallingConvention.Cdecl)]
    private static extern int waveplay_init();

    [DllImport(LIBPATH, EntryPoint = "waveplay_deinit", CallingConvention = CallingConvention.Cdecl)]
    private static extern void waveplay_deinit();

    [DllImport(LIBPATH, EntryPoint = "waveplay_new", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint waveplay_new();

    [DllImport(LIBPATH, EntryPoint = "waveplay_delete", CallingConvention = CallingConvention.Cdecl)]
    private static extern void waveplay_delete(nint audio_device);

    [DllImport(LIBPATH, EntryPoint = "waveplay_queue", CallingConvention = CallingConvention.Cdecl)]
    private static extern void waveplay_queue(nint audio_device, nint buffer, int nbytes, int volume);

    [DllImport(LIBPATH, EntryPoint = "waveplay_play", CallingConvention = CallingConvention.Cdecl)]
    private static extern void waveplay_play(nint audio_device);

    [DllImport(LIBPATH, EntryPoint = "waveplay_pause", CallingConvention = CallingConvention.Cdecl)]
    private static extern void waveplay_pause(nint audio_device);

    [DllImport(LIBPATH, EntryPoint = "waveplay_flush", CallingConvention = CallingConvention.Cdecl)]
    private static extern void waveplay_flush(nint audio_device);

    /// <summary>
    /// Unlike the other entry points, this one takes no device handle, only a byte pointer and a
    /// volume.
    /// </summary>
    [DllImport(LIBPATH, EntryPoint = "waveplay_play_from_stream", CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern void waveplay_play_from_stream(byte* stream, int volume);

    /// <summary>
    /// Passed with every queued buffer. A value of 0 or less makes Queue drop buffers instead of
    /// calling the native side.
    /// </summary>
    public int Volume = 100;

    nint Context = IntPtr.Zero;

    public WavePlay()
    {
        if (!WaveplayGlobalInit)
        {
            // On failure the constructor returns before creating a device, leaving Context zero so
            // Ready reports false.
            if (waveplay_init() == 0)
                return;

            WaveplayGlobalInit = true;
        }

        // A zero handle from waveplay_new has the same effect as a failed init: Ready returns
        // false and every method does nothing.
        Context = waveplay_new();
    }

    public bool Ready()
    {
        if (Context == IntPtr.Zero)
            return false;

        return true;
    }

    public void Queue(IntPtr buffer, int nbytes)
    {
        if (Context == IntPtr.Zero)
            return;

        if (Volume > 0)
            waveplay_queue(Context, buffer, nbytes, Volume);
    }
    public void Play()
    {
        if (Context == IntPtr.Zero)
            return;

        waveplay_play(Context);
    }
    public void Pause()
    {
        if (Context == IntPtr.Zero)
            return;

        waveplay_pause(Context);
    }
    public void Flush()
    {
        if (Context == IntPtr.Zero)
            return;

        waveplay_flush(Context);
    }
    public void Close()
    {
        if (Context == IntPtr.Zero)
            return;

        waveplay_delete(Context);
        // Zeroing the handle makes a second Close, including the one from the finalizer, a no-op,
        // so the handle is passed to waveplay_delete only once.
        Context = IntPtr.Zero;
    }

    ~WavePlay()
    {
        Close();
    }
}
