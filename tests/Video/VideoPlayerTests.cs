/*
 * Runs VideoPlayer's message loop on a worker task and watches it through OnNewFrame, which
 * records frame times in a concurrent queue or counts frames atomically. Send attaches a
 * completion to the last message of a batch so the test can await the loop reaching it, and
 * WaitFor polls a condition until a 30 s limit. The first test covers seek, end time, speed, pause
 * and exit; the second records while playing and reads the written file back.
 */
using System.Collections.Concurrent;
using Nornevia;
using Xunit;

namespace Once.Tests.Video;

public class VideoPlayerTests
{
    static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    /// <summary>Queues the messages; the last one's OnProcessed runs onProcessed on the loop thread.</summary>
    static async Task Send(VideoPlayer player, Action? onProcessed, params VideoPlayerMessage[] messages)
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // The completion sits on the last message only, so Send waits until the loop has reached
        // the end of the batch; passing frames.Clear there drops frames from before it.
        messages[^1].OnProcessed = () => { onProcessed?.Invoke(); done.TrySetResult(); };
        Assert.True(player.QueueMessages(messages));
        await done.Task.WaitAsync(Timeout);
    }

    static async Task WaitFor(Func<bool> condition)
    {
        var end = DateTime.UtcNow + Timeout;
        while (!condition() && DateTime.UtcNow < end)
            await Task.Delay(20);
        Assert.True(condition());
    }

    [Fact]
    public async Task StartLoop_PlaysThenObeysSeekEndTimeSpeedPauseAndExit()
    {
        var player = new VideoPlayer();
        Assert.True(await player.Open(TestClip.WithSound, log: _ => { }));
        var frames = new ConcurrentQueue<double>();
        player.OnNewFrame = f => frames.Enqueue(f.Item2);
        var loop = Task.Run(() => player.StartLoop(new VideoPlayerMessage[] { new VideoPlayerMessage_Play() }));

        await WaitFor(() => frames.Count >= 2);

        // After seeking to 1.0 with end time 1.2 at speed 4, at least six frames must arrive, all
        // between 0.95 and 1.15, so playback stays in that window instead of running on to the
        // clip's 1.5 s end.
        await Send(player, frames.Clear,
            new VideoPlayerMessage_SetEndTime { Time = 1.2 },
            new VideoPlayerMessage_SetSpeed { Speed = 4 },
            new VideoPlayerMessage_Seek { Time = 1.0 });
        await WaitFor(() => frames.Count >= 6);
        Assert.All(frames, t => Assert.InRange(t, 0.95, 1.15));
        Assert.Equal(4, player.VideoSpeed);

        await Send(player, frames.Clear, new VideoPlayerMessage_Pause());
        // While paused, no frame may arrive within 300 ms.
        await Task.Delay(300);
        Assert.Empty(frames);
        Assert.True(player.LoopPause);
        await Send(player, null, new VideoPlayerMessage_TogglePlayPause());
        Assert.False(player.LoopPause);

        await Send(player, null, new VideoPlayerMessage_ExitLoop());
        // StartLoop's result is a tuple whose first item is success.
        var (success, _) = await loop.WaitAsync(Timeout);
        Assert.True(success);
        Assert.False(player.LoopActive);
        player.Close();
        Assert.False(player.IsOpen);
    }

    [Fact]
    public async Task AttachMediaEncoder_RecordsWhilePlaying()
    {
        var output = Path.Combine(TestClip.Dir, "recorded.mkv");
        var player = new VideoPlayer();
        // hw (24, 32) scales output to height 24 and width 32, which the recorded file must match.
        Assert.True(await player.Open(TestClip.WithSound, hw: (24, 32), log: _ => { }));
        Assert.True(player.AttachMediaEncoder(output, "mpeg4", 1_000_000));
        var frames = 0;
        player.OnNewFrame = _ => Interlocked.Increment(ref frames);
        // Speed 8 shortens the wait for 12 frames; the file read back must hold audio and at least
        // 1.0 s.
        var loop = Task.Run(() => player.StartLoop(new VideoPlayerMessage[] { new VideoPlayerMessage_Play(), new VideoPlayerMessage_SetSpeed { Speed = 8 } }));

        await WaitFor(() => Volatile.Read(ref frames) >= 12);
        await Send(player, null, new VideoPlayerMessage_ExitLoop());
        await loop.WaitAsync(Timeout);
        player.Close();

        var reader = new FrameReader();
        Assert.True(reader.Open(output, null, null, _ => { }));
        Assert.Equal((24, 32), reader.GetResolution());
        Assert.True(reader.HasAudio());
        Assert.True(reader.GetDuration() >= 1.0);
        reader.Close();
    }
}
