using System.Collections.Concurrent;

namespace Nornevia;

/// <summary>
/// Encodes raw video/audio data from memory pointers to a media file.
/// Handles data queuing and native part synchronization internally.
/// </summary>
public class MediaEncoder : IDisposable
{
    /// <summary>
    /// Each item holds a managed copy of the caller's data, so callers may reuse their buffers as
    /// soon as Enqueue returns.
    /// </summary>
    private readonly BlockingCollection<(byte[] data, int size, double timestamp)> vQueue;
    private readonly BlockingCollection<(byte[] data, int size, double timestamp)> aQueue;
    private readonly string Output;
    private readonly string Pixfmt;
    private readonly int Height;
    private readonly int Width;
    private readonly double Fps;
    private readonly int VideoBitrate;
    private readonly bool HasAudio;
    private readonly string VideoCodecName;
    private readonly Dictionary<string, string> Options;
    private readonly Action<string> Log;
    
    private FrameWriter Writer;
    private readonly Task ProcessingTask;
    private readonly CancellationTokenSource Cts;
    private bool _disposed = false;

    /// <summary>
    /// Initializes the MediaEncoder and opens the native writer.
    /// </summary>
    /// <param name="output">Path to the output media file.</param>
    /// <param name="pixfmt">Pixel format name of the input video data (e.g., "rgb24", "yuv420p").</param>
    /// <param name="height">Video height.</param>
    /// <param name="width">Video width.</param>
    /// <param name="fps">Video frame rate.</param>
    /// <param name="videoBitrate">Video bitrate in bits per second.</param>
    /// <param name="hasAudio">Whether the output file should include an audio stream.</param>
    /// <param name="videoCodecName">Optional: Specify a video encoder (e.g., "libx264").</param>
    /// <param name="options">Optional: Key-value pairs for AVFormat options.</param>
    /// <param name="log">Optional: Action to receive native log messages.</param>
    /// <param name="cancellationToken">Optional: Token to gracefully cancel operations.</param>
    /// <exception cref="InvalidOperationException">Thrown if the native writer fails to open.</exception>
    public MediaEncoder(string output, string pixfmt, int height, int width, double fps, int videoBitrate, bool hasAudio,
        string? videoCodecName = null, Dictionary<string, string>? options = null, Action<string>? log = null, CancellationToken cancellationToken = default)
    {
        this.Output = output;
        this.Pixfmt = pixfmt;
        this.Height = height;
        this.Width = width;
        this.Fps = fps;
        this.VideoBitrate = videoBitrate;
        this.HasAudio = hasAudio;
        this.VideoCodecName = videoCodecName;
        this.Options = options;
        this.Log = log;

        // Video holds at most 3 frames; Add blocks the producer once full, which limits memory for
        // large raw frames.
        this.vQueue = new(boundedCapacity: 3);
        // aQueue stays null without audio, so every use of it is guarded by HasAudio.
        if (HasAudio)
        {
            // Audio chunks are small, so a deeper queue of 50 absorbs bursts without blocking the
            // reader.
            this.aQueue = new(boundedCapacity: 50);
        }

        this.Writer = new();
        var opened = this.Writer.Open(
            outputPath: this.Output,
            width: this.Width, height: this.Height,
            fps: this.Fps, inpPixFmtName: this.Pixfmt,
            videoBitrate: this.VideoBitrate,
            hasAudio: hasAudio,
            videoCodecName: this.VideoCodecName,
            options: this.Options,
            onMessage: Log
        );
        
        // On failure the native handle is zero, so the IsOpen guard usually skips Close; the
        // exception means Dispose is never reached for this instance.
        if (opened == false)
        {
            if (Writer?.IsOpen() == true)
                Writer.Close();
            Writer = null;
            throw new InvalidOperationException("Failed to open FrameWriter for output: " + output);
        }
        
        // Start the background processing task
        Cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The linked source lets either the caller's token or this instance cancel the loop.
        ProcessingTask = Task.Run(() => ProcessQueues(Cts.Token));
    }

    /// <summary>
    /// Queues video frame data for encoding.
    /// The encoder will make one copy from the provided pointer.
    /// </summary>
    /// <param name="ptr">Pointer to the start of the raw video frame data.</param>
    /// <param name="size">Size of the video frame data in bytes.</param>
    /// <param name="timestamp">Presentation timestamp (PTS) in seconds.</param>
    public void EnqueueVideoData(nint ptr, int size, double timestamp)
    {
        EnqueueData(vQueue, ptr, size, timestamp);
    }

    /// <summary>
    /// Queues audio sample data for encoding.
    /// The encoder will make one copy from the provided pointer.
    /// Ignored if the encoder was initialized without audio support.
    /// </summary>
    /// <param name="ptr">Pointer to the start of the raw audio sample data.</param>
    /// <param name="size">Size of the audio sample data in bytes.</param>
    /// <param name="timestamp">Presentation timestamp (PTS) in seconds.</param>
    public void EnqueueAudioData(nint ptr, int size, double timestamp)
    {
        if (!HasAudio)
        {
            return;
        }
        EnqueueData(aQueue, ptr, size, timestamp);
    }

    /// <summary>
    /// Helper method to copy data from pointer and add to the specified queue.
    /// </summary>
    /// <param name="queue">The target queue (vQueue or aQueue).</param>
    /// <param name="ptr">Source data pointer.</param>
    /// <param name="size">Size of data in bytes.</param>
    /// <param name="timestamp">Timestamp in seconds.</param>
    private static unsafe void EnqueueData(BlockingCollection<(byte[] data, int size, double timestamp)> queue, nint ptr, int size, double timestamp)
    {
        // Size must match the readable bytes at ptr; MemoryCopy copies exactly size bytes with no
        // bounds check on the source.
        byte[] buffer = new byte[size];
        fixed (byte *ptr_ = buffer)
        {
            // Access the native memory data from the pointer provided and copy it to the buffer's address.
            Buffer.MemoryCopy(source: ptr.ToPointer(), destination: ptr_, destinationSizeInBytes: size, sourceBytesToCopy: size);
        }
        // Add throws InvalidOperationException once Dispose has called CompleteAdding.
        queue.Add((buffer, size, timestamp));
    }
    
    /// <summary>
    /// Main processing loop for the background task. Takes data from queues and sends to native encoder.
    /// </summary>
    private void ProcessQueues(CancellationToken token)
    {
        // Video waits up to 10 ms per pass; audio is polled without waiting and drained fully each
        // pass so it does not fall behind the slower video path.
        int videoWaitMs = 10;
        int audioWaitMs = 0;
        int emptyQueueSleepMs = 10;
        
        try
        {
            while (!token.IsCancellationRequested)
            {
                bool processedSomething = false;

                // --- Process Video ---
                // Try to get video data (blocks briefly if queue is empty)
                if (vQueue.TryTake(out var videoItem, videoWaitMs, token))
                {
                    var (data, size, ts) = videoItem;
                    // Send to native writer
                    int result = Writer.EncodeVideoFrame(frameData: data, ptsSec: ts);
                    // Encoding errors are only logged; the loop continues with the next item.
                    if (result < 0)
                    {
                        // Handle native encoding error
                        Log?.Invoke($"[MediaEncoder] Error: FrameWriter.EncodeVideoFrame returned {result} for ts {ts}");
                    }
                    processedSomething = true;
                }

                // --- Process Audio (only if enabled) ---
                while (HasAudio && aQueue.TryTake(out var audioItem, audioWaitMs, token))
                {
                    var (data, size, ts) = audioItem;
                    int result = Writer.EncodeAudioSample(audioData: data, ptsSec: ts);
                     if (result < 0)
                    {
                        Log?.Invoke($"[MediaEncoder] Error: FrameWriter.EncodeAudioSample returned {result} for ts {ts}");
                    }
                    processedSomething = true;
                }

                // If nothing was processed, check for completion or sleep briefly
                if (!processedSomething)
                {
                    // The loop exits only when nothing was taken and each active queue is both
                    // marked complete and empty, so Dispose lets all queued data reach the writer
                    // first.
                    if ((!HasAudio || aQueue.IsCompleted) && vQueue.IsCompleted)
                    {
                        break; // Exit loop if both queues are complete and empty (or video only and video queue is complete)
                    }
                    
                    // Sleep keeps the loop from spinning when the audio poll returns at once.
                    Thread.Sleep(emptyQueueSleepMs);
                }
            }
            // A cancellation seen by the loop condition is handled like one thrown by TryTake.
            token.ThrowIfCancellationRequested();
        }
        catch(OperationCanceledException)
        {
            // After cancellation the pending items are discarded rather than encoded.
            Log?.Invoke("[MediaEncoder]: Processing queues canceled.");

                // Keep discarding until Dispose completes adding, so the producer never blocks on a
                // full queue.
                while (!vQueue.IsCompleted || (HasAudio && !aQueue.IsCompleted))
                {
                    vQueue.TryTake(out _, emptyQueueSleepMs);
                    while (HasAudio && aQueue.TryTake(out _)) { }
                }
        }
        catch (Exception ex)
        {
            // Log unexpected errors in the background task
            Log?.Invoke($"[MediaEncoder] Error in ProcessQueues: {ex}");
            // Rethrowing faults the task, so ProcessingTask.Wait in Dispose surfaces it as an
            // AggregateException.
            throw;
        }
        finally
        {
            Log?.Invoke("[MediaEncoder]: Finished processing queues.");
        }
    }

    
    /// <summary>
    /// Finalizes the encoding and closes native resources.
    /// Signals completion to the background processing thread and waits for it to finish.
    /// Must be called to properly clean up resources and ensure the output file is valid.
    /// </summary>
    public void Dispose()
    {
        // A second Dispose returns at once; native close must not run twice.
        if (_disposed)
            return;

        // Signal no more data will be added
        if (!vQueue.IsAddingCompleted)
        {
            // Completing adding lets the loop see IsCompleted once the queues drain, which is its
            // normal exit.
            vQueue.CompleteAdding();
        }
        if (HasAudio && !aQueue.IsAddingCompleted)
        {
            aQueue.CompleteAdding();
        }
    
        // Wait for background thread to finish processing remaining queue items
        try
        {
            ProcessingTask.Wait();
        }
        finally
        {
            // Close native writer
            Writer.Close();
            // The token source is disposed only after the task has finished using its token.
            Cts.Dispose();
            
            
            vQueue.Dispose();
            if (HasAudio)
            {
                aQueue.Dispose();
            }
            
            _disposed = true;
        }
    }
}
