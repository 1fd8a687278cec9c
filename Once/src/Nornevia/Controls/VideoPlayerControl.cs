using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Nornevia.Controls
{
    /// <summary>
    /// A video player in its plainest form: an image showing the frames VideoPlayer delivers
    /// through OnNewFrame, an optional subtitle line over it and a slider for the position.
    /// </summary>
    public static class VideoPlayerControl
    {
        /// <summary>
        /// Opens the source, builds the control and starts the player's loop on a worker thread.
        /// The loop starts paused on the first frame unless autoPlay is set; onLoopExit runs on
        /// the UI thread when the loop ends. Returns once the loop has processed its start seek (or
        /// rejected it, or ended), so a message queued then is acted on, not rejected; returns
        /// (null, null) when the source cannot be opened.
        /// </summary>
        public static async Task<(Control?, VideoPlayer?)> ConstructVideoPlayerControlWithSlider(
            string source,
            Action<string> log,
            Action onLoopExit,
            bool autoPlay,
            Dictionary<string, string>? options,
            string backgroundColor,
            Action<TextBlock, double>? subtitleRenderer = null)
        {
            var player = new VideoPlayer();
            if (!await player.Open(source, options, null, null, log))
                return (null, null);

            var (height, width) = player.OutputResolution;
            var bitmap = new WriteableBitmap(new PixelSize(width, height), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);
            var image = new Image { Source = bitmap, Stretch = Stretch.Uniform };
            var subtitle = new TextBlock
            {
                Foreground = Brushes.White,
                FontSize = 18,
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(8),
            };
            var slider = new Slider { Minimum = 0, Maximum = Math.Max(player.SourceDuration, 0), Margin = new Thickness(8, 0) };
            var grid = new Grid { RowDefinitions = new RowDefinitions("*,Auto"), Background = Brush.Parse(backgroundColor) };
            var picture = new Panel { Children = { image, subtitle } };
            Grid.SetRow(slider, 1);
            grid.Children.Add(picture);
            grid.Children.Add(slider);

            // The player reuses its frame buffers, so each frame is copied before the UI is told.
            bool updatingSlider = false;
            player.OnNewFrame = ((IntPtr data, double time) frame) =>
            {
                using (var fb = bitmap.Lock())
                {
                    unsafe
                    {
                        for (int y = 0; y < height; y++)
                            Buffer.MemoryCopy((byte*)frame.data + (long)y * width * 4, (byte*)fb.Address + (long)y * fb.RowBytes, fb.RowBytes, width * 4);
                    }
                }
                Dispatcher.UIThread.Post(() =>
                {
                    image.InvalidateVisual();
                    subtitleRenderer?.Invoke(subtitle, frame.time);
                    updatingSlider = true;
                    slider.Value = frame.time - player.SourceStartTime;
                    updatingSlider = false;
                });
            };

            // Moving the slider seeks; a Continue after the seek shows the frame while paused.
            slider.PropertyChanged += (s, e) =>
            {
                if (e.Property == Slider.ValueProperty && !updatingSlider && player.IsOpen)
                    player.QueueMessages(new VideoPlayerMessage_Seek { Time = player.SourceStartTime + slider.Value }, new VideoPlayerMessage_Continue());
            };

            var loopTakesMessages = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var startMessages = new List<VideoPlayerMessage> { new VideoPlayerMessage_Seek
            {
                Time = player.SourceStartTime,
                OnProcessed = () => loopTakesMessages.TrySetResult(),
                OnRejected = _ => loopTakesMessages.TrySetResult(),
            } };
            if (autoPlay)
                startMessages.Add(new VideoPlayerMessage_Play());
            _ = Task.Run(() =>
            {
                player.StartLoop(startMessages);
                loopTakesMessages.TrySetResult();
                Dispatcher.UIThread.Post(onLoopExit);
            });
            await loopTakesMessages.Task;

            return (grid, player);
        }

        /// <summary>
        /// A subtitle renderer that shows the text the function gives for the frame's time.
        /// </summary>
        public static Action<TextBlock, double> MakeSubtitleRenderer(Func<double, string> textAt)
        {
            return (textBlock, time) => textBlock.Text = textAt(time);
        }
    }
}
