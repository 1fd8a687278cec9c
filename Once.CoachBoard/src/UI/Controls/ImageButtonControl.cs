/*
 * Builds an image-and-text button whose picture switches between normal, hover and disabled
 * sources, and whose press dims it and runs a bound command. The constructor builds a Grid holding
 * an ImageControl inside a Viewbox and a TextBlock, both bound back to this control's properties,
 * and then hooks the pointer events. After construction, OnPropertyChanged routes changes of Text,
 * Command and IsEnabled to their handlers. The command's CanExecute drives IsEnabled, which in
 * turn picks the image source. A press posts the command's execution to the UI thread after a
 * short delay.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Once.CoachBoard.UI.Controls
{
    public class ImageButtonControl : UserControl
    {
        public static readonly StyledProperty<string?> ImageProperty = 
            AvaloniaProperty.Register<ImageButtonControl, string?>(nameof(Image), null);

        public static readonly StyledProperty<string?> HoverImageProperty = 
            AvaloniaProperty.Register<ImageButtonControl, string?>(nameof(HoverImage), null);

        public static readonly StyledProperty<string?> DisabledImageProperty = 
            AvaloniaProperty.Register<ImageButtonControl, string?>(nameof(DisabledImage), null);

        public static readonly StyledProperty<Thickness> ImageMarginProperty = 
            AvaloniaProperty.Register<ImageButtonControl, Thickness>(nameof(ImageMargin), new Thickness(0, 0, 0, 0));

        public static readonly StyledProperty<Thickness> BorderRadiusProperty = 
            AvaloniaProperty.Register<ImageButtonControl, Thickness>(nameof(BorderRadius), new Thickness(0, 0, 0, 0));

        public static readonly StyledProperty<string?> TextProperty = 
            AvaloniaProperty.Register<ImageButtonControl, string?>(nameof(Text), null);

        /// <summary>
        /// Command and its parameter bind two-way by default, unlike the other properties.
        /// </summary>
        public static readonly StyledProperty<ICommand?> CommandProperty = 
            AvaloniaProperty.Register<ImageButtonControl, ICommand?>(nameof(Command), null, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

        public static readonly StyledProperty<object?> CommandParameterProperty = 
            AvaloniaProperty.Register<ImageButtonControl, object?>(nameof(CommandParameter), null, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

        public string? Image
        {
            get => GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public string? HoverImage
        {
            get => GetValue(HoverImageProperty);
            set => SetValue(HoverImageProperty, value);
        }

        public string? DisabledImage
        {
            get => GetValue(DisabledImageProperty);
            set => SetValue(DisabledImageProperty, value);
        }

        public Thickness ImageMargin
        {
            get => GetValue(ImageMarginProperty);
            set => SetValue(ImageMarginProperty, value);
        }

        public Thickness BorderRadius
        {
            get => GetValue(BorderRadiusProperty);
            set => SetValue(BorderRadiusProperty, value);
        }

        public string? Text
        {
            get => GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand? Command
        {
            get => GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object? CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        private Grid _grid;
        private ImageControl _image;
        private TextBlock _label;
        /// <summary>
        /// Stays false until BuildVisualTree and the event hookups are done, so property changes
        /// raised during construction reach no handler.
        /// </summary>
        private bool _propReady = false;

        public ImageButtonControl()
        {
            BuildVisualTree();

            PointerPressed += ImageButtonControl_PointerPressed;
            PointerReleased += ImageButtonControl_PointerReleased;
            PointerEntered += ImageButtonControl_PointerEnter;
            PointerExited += ImageButtonControl_PointerLeave;

            _propReady = true;
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (!_propReady)
            {
                return;
            }

            if (change.Property == TextProperty)
            {
                OnTextPropertyChanged(change);
            }
            else if (change.Property == CommandProperty)
            {
                OnCommandPropertyChanged(change);
            }
            else if (change.Property == InputElement.IsEnabledProperty)
            {
                OnIsEnabledPropertyChanged(change);
            }
        }

        /// <summary>
        /// Creates the child controls in code. The image source, the image margin and the label
        /// text are bindings with this control as source, so later changes to Image, ImageMargin
        /// and Text flow through without handlers.
        /// </summary>
        private void BuildVisualTree()
        {
            this.Background = Brushes.Transparent;
            this.Cursor = new Cursor(StandardCursorType.Hand);
            this.Focusable = false;
            this.Classes.Add("AnimatedOpacity");

            _image = new ImageControl
            {
                Name = "image",
                HorizontalAlignment = HorizontalAlignment.Center,
                [!ImageControl.SourceProperty] = new Avalonia.Data.Binding("Image") { Source = this }
            };

            var imageViewbox = new Viewbox
            {
                [!Viewbox.MarginProperty] = new Avalonia.Data.Binding("ImageMargin") { Source = this },
                Child = _image
            };

            _label = new TextBlock
            {
                Name = "label",
                VerticalAlignment = VerticalAlignment.Center,
                [!TextBlock.TextProperty] = new Avalonia.Data.Binding("Text") { Source = this }
            };

            // The 50 ms DoubleTransition on Opacity animates the dimming to 0.5 on press and the
            // return to 1 on release.
            _grid = new Grid
            {
                Name = "grid",
                Background = Brushes.Transparent,
                IsEnabled = false,
                Opacity = 1,
                Transitions = new Transitions
                {
                    new DoubleTransition 
                    { 
                        Property = Visual.OpacityProperty, 
                        Duration = TimeSpan.FromMilliseconds(50) 
                    }
                }
            };
            // The image column takes all remaining width, while the label column takes only as
            // much as its text needs.
            _grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            _grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

            Grid.SetColumn(imageViewbox, 0);
            Grid.SetColumn(_label, 1);

            _grid.Children.Add(imageViewbox);
            _grid.Children.Add(_label);

            this.Content = _grid;
        }

        /// <summary>
        /// Switches the shown image when IsEnabled changes: true shows Image and false shows
        /// DisabledImage. A null new value is ignored.
        /// </summary>
        private void OnIsEnabledPropertyChanged(AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Sender == this && e.NewValue != null)
            {
                if ((bool)e.NewValue)
                {
                    _image.Source = Image;
                }
                else
                {
                    _image.Source = DisabledImage;
                }
            }
        }

        /// <summary>
        /// For a non-null command, sets IsEnabled from CanExecute at once and then follows
        /// CanExecuteChanged. Removing the handler before adding it keeps a single subscription
        /// when the same command is set again. A null command leaves IsEnabled as it was.
        /// </summary>
        private void OnCommandPropertyChanged(AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Sender == this && e.NewValue != null)
            {
                IsEnabled = Command.CanExecute(CommandParameter);
                Command.CanExecuteChanged -= Command_CanExecuteChanged;
                Command.CanExecuteChanged += Command_CanExecuteChanged;
            }
        }

        private void Command_CanExecuteChanged(object? sender, EventArgs e)
        {
            try
            {
                // Any exception from CanExecute or from setting IsEnabled is written to the
                // console and swallowed, so the control keeps its current state.
                IsEnabled = Command.CanExecute(CommandParameter);
            }
            catch (Exception ex)
            {
                Console.WriteLine("* did you try to set this.IsEnabled on a non-UI thread? " + ex.ToString());
            }
        }

        /// <summary>
        /// When the pointer leaves, restores the normal image, or the disabled one if the control
        /// is disabled.
        /// </summary>
        private void ImageButtonControl_PointerLeave(object? sender, PointerEventArgs e)
        {
            if (IsEnabled)
                _image.Source = Image;
            else
                _image.Source = DisabledImage;
        }

        /// <summary>
        /// Shows the hover image only while enabled; a disabled control keeps DisabledImage under
        /// the pointer.
        /// </summary>
        private void ImageButtonControl_PointerEnter(object? sender, PointerEventArgs e)
        {
            if (IsEnabled)
                _image.Source = HoverImage;
            else
                _image.Source = DisabledImage;
        }

        private void ImageButtonControl_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Dims the content whether or not a command is set; the release handler restores it.
            _grid.Opacity = 0.5;

            // Handle command execution on pointer pressed within this control
            if (Command != null)
            {
                e.Handled = true; // Prevent the event from bubbling up to parent controls

                // CanExecute is checked again at press time, so a command that can no longer run
                // does nothing, even if IsEnabled has not caught up.
                if (Command.CanExecute(CommandParameter))
                {
                    // Execution is queued on the UI thread and waits 100 ms, which is longer than
                    // the 50 ms opacity transition, so the dimming has finished before the command
                    // runs. The press handler itself returns at once.
                    Dispatcher.UIThread.Post(async () =>
                    {
                        await Task.Delay(100);
                        Command.Execute(CommandParameter);
                    });
                }
            }
        }

        private void ImageButtonControl_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            _grid.Opacity = 1;
            // Command execution is handled in ImageButtonControl_PointerPressed
        }

        /// <summary>
        /// A non-empty Text gives the label a 10 px left margin that separates it from the image.
        /// Null or empty text returns early and leaves any margin already set.
        /// </summary>
        private void OnTextPropertyChanged(AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Sender == this)
            {
                if (string.IsNullOrEmpty(e.NewValue?.ToString()))
                {
                    return;
                }
                _label.Margin = new Thickness(10, 0, 0, 0);
            }
        }
    }
}
