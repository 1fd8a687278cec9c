/*
 * Shows a window that pages through slides, each given as three strings: a title, a second string
 * used both as placeholder text and as the video for the player, and a subtitle. Previous and next
 * buttons wrap around at either end. Each time a slide is shown, any open player is closed and a
 * new player control is built asynchronously on the UI dispatcher; a version counter lets only the
 * latest build be installed. Keyboard shortcuts drive the player only while it is open, and
 * closing the window closes it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using System.Collections.Generic;
using System.Linq;

namespace Nornevia.Controls
{
    public class SlidesWithVideoWindow : Window
    {
        int Index;
        readonly List<(string, string, string)> SlideDefinitions;
        /// <summary>
        /// Null until the first build finishes, and it is reassigned from each current build's
        /// result, which may be null. Every use checks it for null first.
        /// </summary>
        VideoPlayer? VideoPlayer;
        Grid MainGrid;
        Border SlideContainer;
        TextBlock TitleText;
        TextBlock ContentText;
        Button NextButton;
        Button PreviousButton;
        TextBlock SlideCounter;
        Border VideoPlayerBorder;
        /// <summary>
        /// Incremented by every ShowSlide call that passes the bounds check. Each posted build
        /// compares the value it captured with this field to know whether it is still the latest.
        /// </summary>
        int ShowVersion;
        bool IsWindowClosed;

        public SlidesWithVideoWindow(string title, IEnumerable<(string title, string content, string subtitle)> slideDefinitions, string backgroundColor = "#303133")
        {
            // The sequence is enumerated once into a list, so Count and indexing stay cheap, and
            // later changes to the caller's collection do not reach the window.
            SlideDefinitions = slideDefinitions.ToList();
            Width = 768;
            Height = 640;
            Title = title;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // BuildContent must run first, because ShowSlide writes into the text blocks and
            // border it creates. With an empty list, ShowSlide(0) returns at once and the counter
            // keeps its "-" text.
            BuildContent(backgroundColor);
            ShowSlide(0);

            KeyDown += (object? sender, KeyEventArgs e) =>
            {
                if (VideoPlayer == null || VideoPlayer.IsOpen == false)
                    return;

                // Space toggles play and pause, and R seeks to 0. Plus raises the speed by one,
                // jumping straight to 1 from anything below 1 (0.5 becomes 1, 2 becomes 3); minus
                // lowers it by one. The arrows seek 5 back or forward from the player's current
                // Time. Each speed or arrow key queues its message together with a Continue
                // message and logs a marker once processed.
                if (e.Key == Key.Space)
                    VideoPlayer.QueueMessages(new VideoPlayerMessage_TogglePlayPause());
                else if (e.Key == Key.R)
                    VideoPlayer.QueueMessages(new VideoPlayerMessage_Seek { Time = 0 });
                else if (e.Key == Key.OemPlus)
                    VideoPlayer.QueueMessages(
                        new VideoPlayerMessage_SetSpeed { Speed = VideoPlayer.VideoSpeed < 1 ? 1 : VideoPlayer.VideoSpeed + 1, OnProcessed = () => System.Console.WriteLine("+") },
                        new VideoPlayerMessage_Continue());
                else if (e.Key == Key.OemMinus)
                    VideoPlayer.QueueMessages(
                        new VideoPlayerMessage_SetSpeed { Speed = VideoPlayer.VideoSpeed - 1, OnProcessed = () => System.Console.WriteLine("-") },
                        new VideoPlayerMessage_Continue());
                else if (e.Key == Key.Left)
                    VideoPlayer.QueueMessages(
                        new VideoPlayerMessage_Seek { Time = VideoPlayer.Time - 5, OnProcessed = () => System.Console.WriteLine("<-") },
                        new VideoPlayerMessage_Continue());
                else if (e.Key == Key.Right)
                    VideoPlayer.QueueMessages(
                        new VideoPlayerMessage_Seek { Time = VideoPlayer.Time + 5, OnProcessed = () => System.Console.WriteLine("->") },
                        new VideoPlayerMessage_Continue());

                // Reached for every key while a player is open, whether matched or not, so those
                // presses go no further.
                e.Handled = true;
            };
            // Closes the player that is already installed; a player still being built is handled
            // by the IsWindowClosed check in ShowSlide.
            Closing += (s, e) =>
            {
                if (VideoPlayer != null && VideoPlayer.IsOpen == true)
                    VideoPlayer.Close();
            };
            // A construction still pending at close closes its own player when it completes.
            Closed += (s, e) => IsWindowClosed = true;
        }

        private void BuildContent(string backgroundColor)
        {
            MainGrid = new Grid()
            {
                Background = new SolidColorBrush(Color.Parse(backgroundColor)),
                RowDefinitions = new RowDefinitions("*, Auto")
            };
            // In the slide area, the title and content text size to their content, while the video
            // border in the middle row takes the remaining height.
            SlideContainer = new Border()
            {
                Padding = new Thickness(20),
                Margin = new Thickness(10),
                Background = Brushes.Transparent,
                Child = new Grid()
                {
                    RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                    ColumnDefinitions = new ColumnDefinitions("*"),
                    Children =
                    {
                        (TitleText = new TextBlock
                        {
                            FontSize = 24,
                            FontWeight = FontWeight.Bold,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Margin = new Thickness(0, 0, 0, 20),
                            Foreground = new SolidColorBrush(Colors.White),
                            TextWrapping = TextWrapping.Wrap
                        }),
                        (VideoPlayerBorder = new Border
                        {
                            Background = Brushes.Transparent,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Top,
                            Margin = new Thickness(0,0,0,20),
                            Child = new TextBlock
                            {
                                Text = "Video Placeholder",
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                            }
                        }),
                        (ContentText = new TextBlock
                        {
                            FontSize = 16,
                            Foreground = new SolidColorBrush(Colors.White),
                            TextWrapping = TextWrapping.Wrap,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Stretch
                        }),
                    }
                }
            };
            Grid.SetRow(TitleText, 0);
            Grid.SetRow(VideoPlayerBorder, 1);
            Grid.SetRow(ContentText, 2);
            Grid.SetRow(SlideContainer, 0);
            MainGrid.Children.Add(SlideContainer);

            // Both buttons are non-focusable, so keyboard focus never rests on them and Space
            // reaches the window's KeyDown handler instead of clicking a focused button.
            var controlPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Spacing = 10,
                Margin = new Thickness(0, 10, 0, 10),
                Children =
                {
                    (PreviousButton = new Button
                    {
                        Content = "<",
                        Foreground = new SolidColorBrush(Colors.White),
                        Padding = new Thickness(15, 5),
                        FontSize = 32,
                        Focusable = false
                    }),
                    (SlideCounter = new TextBlock
                    {
                        Text = "-",
                        FontSize = 32,
                        Padding = new Thickness(15, 5),
                        Foreground = new SolidColorBrush(Colors.White)
                    }),
                    (NextButton = new Button
                    {
                        Content = ">",
                        Foreground = new SolidColorBrush(Colors.White),
                        Padding = new Thickness(15, 5),
                        FontSize = 32,
                        Focusable = false
                    })
                }
            };
            PreviousButton.Click += (s, e) => Navigate(-1);
            NextButton.Click += (s, e) => Navigate(1);
            Grid.SetRow(controlPanel, 1);
            MainGrid.Children.Add(controlPanel);

            Content = MainGrid;
        }

        void ShowSlide(int index)
        {
            // Out-of-range indexes, including any index on an empty list, leave the window
            // unchanged and post no build.
            if (index < 0 || index >= SlideDefinitions.Count)
                return;

            Index = index;
            var slide = SlideDefinitions[index];
            TitleText.Text = slide.Item1;
            ContentText.Text = "";
            // Until the new player is installed, the middle row shows the slide's second string as
            // plain text.
            VideoPlayerBorder.Child = new TextBlock { Text = slide.Item2, Foreground = new SolidColorBrush(Colors.White), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            // The counter is one-based: index 2 of five slides shows "3 / 5".
            SlideCounter.Text = $"{Index + 1} / {SlideDefinitions.Count}";

            if (VideoPlayer != null && VideoPlayer.IsOpen == true)
                VideoPlayer.Close();

            // Construction is awaited on a later dispatcher turn. Only the latest construction is
            // kept; earlier ones, or ones finishing after the window closed, are closed instead.
            var version = ++ShowVersion;
            // For example, pressing next twice quickly raises ShowVersion from 1 to 3. The build
            // posted with version 2 then finishes, sees that 2 differs from 3 and closes its
            // player; only the version 3 build is installed.
            Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
            {
                // The subtitle renderer ignores the time it is given and returns the slide's third
                // string for any time.
                var video = slide.Item2;
                (var videoPlayerControl, var videoPlayer) = await VideoPlayerControl.ConstructVideoPlayerControlWithSlider(
                    video,
                    System.Console.WriteLine,
                    () => { },
                    false,
                    null,
                    "#00000000",
                    VideoPlayerControl.MakeSubtitleRenderer((double time) => slide.Item3));
                if (version != ShowVersion || IsWindowClosed)
                {
                    if (videoPlayer != null && videoPlayer.IsOpen == true)
                        videoPlayer.Close();
                    return;
                }
                // The field is replaced even when the build returned a null player. If no control
                // came back, the placeholder text stays in the middle row.
                VideoPlayer = videoPlayer;
                if (videoPlayerControl != null)
                {
                    VideoPlayerBorder.Child = videoPlayerControl;
                }
            });
        }

        /// <summary>
        /// Wraps around at both ends: with four slides, -1 from index 0 gives 3, and +1 from index
        /// 3 gives 0. With no slides the wrapped index is -1, which ShowSlide rejects.
        /// </summary>
        void Navigate(int direction)
        {
            var index = Index + direction;

            if (index < 0)
                index = SlideDefinitions.Count - 1;
            else if (index >= SlideDefinitions.Count)
                index = 0;

            ShowSlide(index);
        }
    }
}
