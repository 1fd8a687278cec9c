/*
 * Builds the coach board's bottom playback bar in code. BuildPlayerControls is the entry point: it
 * first fills playerGrid with the play/step group in column 0 and a horizontally scrolling strip
 * of frame buttons in column 2, then wraps playerGrid in a Viewbox and places it in row 2 of
 * contentGrid. Commands, visibility and the selected frame come from CoachBoardViewModel, while
 * each frame button also binds to its own DBCoachBoard for its order, duration and background. The
 * frame strip's scrollbar is replaced by a thin custom template set through local styles.
 * AddPlayerButton separately adds persistent drawing-tool toggles to leftSidePlayers.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.Converters;
using Once.VideoAnalyser.Localization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using System;

namespace Once.CoachBoard.UI.Views.CoachBoard;

public partial class CoachBoardView : UserControl
{
    /// <summary>
    /// Adds one drawing-tool toggle to leftSidePlayers at the given row. The parameter string is
    /// both the argument passed to ToggleDrawingToolCommand and the key given to BindToolSelection.
    /// When bottomMargin is true the border gets a 10px bottom margin instead of 3.
    /// </summary>
    private void AddPlayerButton(int row, string icon, string parameter, bool bottomMargin = false)
    {
        ToggleButtonControl button = CreateToggleButton(icon, "Persistent", CoachBoardViewModel.ToggleDrawingToolCommand, parameter, iconWidth: 18, iconHeight: 18);
        // Keeps the button's content from drawing outside the button's own bounds.
        button.ClipToBounds = true;
        BindToolSelection(button, parameter);
        // Column is null and row is set, so the button is placed only by row.
        leftSidePlayers.Children.Add(CreateToolbarButtonBorder(
            button,
            column: null,
            row: row,
            groupKey: "Players",
            margin: bottomMargin ? new Thickness(3, 3, 3, 10) : new Thickness(3),
            width: 33,
            height: 33,
            cornerRadius: 5.5
        ));
    }

    /// <summary>
    /// The three group builders must run before playerGrid is put into the Viewbox below, so the
    /// Viewbox measures a fully populated grid.
    /// </summary>
    private void BuildPlayerControls()
    {
        BuildPlaybackGroup();
        BuildFramesGroup();
        BuildDurationGroup();

        // Viewbox scales the whole player uniformly, capped at MaxHeight.
        var playerViewbox = new Viewbox
        {
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.Both,
            MaxHeight = 47,
            Child = playerGrid
        };

        // With left alignment the container takes the Viewbox's scaled size instead of stretching
        // across column 0.
        var playerGridContainer = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(10, 0, 0, 10)
        };
        playerGridContainer.Children.Add(playerViewbox);

        // Row 2, column 0 of contentGrid holds the bar.
        Grid.SetRow(playerGridContainer, 2);
        Grid.SetColumn(playerGridContainer, 0);
        contentGrid.Children.Add(playerGridContainer);
    }

    /// <summary>
    /// Play and pause share column 0. Their visibility is bound to two separate view-model flags,
    /// which decide which of the two is shown. The two step buttons sit in columns 1 and 2.
    /// </summary>
    private void BuildPlaybackGroup()
    {
        var playbackGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*")
        };
        var playPlaybackButton = CreatePlaybackButton(column: 0, icon: "PlayControl|OnceColor-GreyLight", command: CoachBoardViewModel.PlayAnimationCommand, iconSize: 18, tooltip: CoachBoardViewModel.ToolTip_PlayControl);
        playPlaybackButton.Bind(Visual.IsVisibleProperty, new Binding("PlayAnimationCommandIsActivated") { Source = CoachBoardViewModel });
        playbackGrid.Children.Add(playPlaybackButton);

        var pausePlaybackButton = CreatePlaybackButton(column: 0, icon: "PauseControl|OnceColor-GreyLight", command: CoachBoardViewModel.PauseAnimationCommand, iconSize: 18, tooltip: CoachBoardViewModel.ToolTip_PauseControl);
        pausePlaybackButton.Bind(Visual.IsVisibleProperty, new Binding("PauseAnimationCommandIsActivated") { Source = CoachBoardViewModel });
        playbackGrid.Children.Add(pausePlaybackButton);

        playbackGrid.Children.Add(CreatePlaybackButton(column: 1, icon: "StepBackwardControl|OnceColor-GreyLight", command: CoachBoardViewModel.StepBackwardCommand, iconSize: 14, tooltip: CoachBoardViewModel.ToolTip_StepBakwardControl));
        playbackGrid.Children.Add(CreatePlaybackButton(column: 2, icon: "StepForwardControl|OnceColor-GreyLight", command: CoachBoardViewModel.StepForwardCommand, iconSize: 14, tooltip: CoachBoardViewModel.ToolTip_StepForwardControl));

        // The left offset depends on the application type. On web it is 0 + 10 + 8 = 18; otherwise
        // it is 47 + 10 + 8 = 65.
        int playbackLeftOffset = (CoachBoardViewModel.CommonViewModel.ApplicationTypeIsWeb ? 0 : 47) + 10 + 8;
        // The group has a fixed width of 135 and fillExtra is false, unlike the frame strip, which
        // takes the remaining width.
        playerGrid.Children.Add(CreatePlayerGroupBorder(
            column: 0,
            fixedWidth: 135,
            content: playbackGrid,
            margin: new Thickness(playbackLeftOffset, 0, 0, 0),
            fillExtra: false
        ));
    }

    // Shows a tooltip above a bottom-row button.
    private static void ApplyBottomBarTooltip(Border border, string tooltip)
    {
        ToolTip.SetTip(border, tooltip);
        ToolTip.SetPlacement(border, PlacementMode.Top);
        // With Top placement, a vertical offset of -6 and a 500 ms show delay are applied to the
        // border, not to the inner toggle.
        ToolTip.SetVerticalOffset(border, -6);
        ToolTip.SetShowDelay(border, 500);
    }

    /// <summary>
    /// Wraps a Momentary toggle in a 33×33 bordered cell at the given column with a hand cursor. A
    /// tooltip is attached only when one is passed.
    /// </summary>
    private Border CreatePlaybackButton(int column, string icon, System.Windows.Input.ICommand command, double iconSize = 14, string tooltip = null)
    {
        // Unlike AddPlayerButton, the fourth argument here is the view model itself rather than a
        // string parameter.
        var control = CreateToggleButton(icon, "Momentary", command, CoachBoardViewModel, iconWidth: iconSize, iconHeight: iconSize);
        var wrapped = CreateToolbarButtonBorder(control, column, null, groupKey: null, margin: new Thickness(0), width: 33, height: 33, cornerRadius: 5.5);
        wrapped.Cursor = new Cursor(StandardCursorType.Hand);
        if (tooltip != null)
        {
            ApplyBottomBarTooltip(wrapped, tooltip);
        }
        return wrapped;
    }

    /// <summary>
    /// Column 2 with fillExtra true lets the frame strip take the width left over after the
    /// fixed-width groups.
    /// </summary>
    private void BuildFramesGroup()
    {
        // The frame list lives inside a horizontally-scrolling ScrollViewer.
        // Each DBCoachBoard renders as a 47×47 button showing its order and
        // transition duration.
        var thumbnailList = new ItemsControl();
        thumbnailList.Bind(ItemsControl.ItemsSourceProperty, new Binding("TacticalBoards") { Source = CoachBoardViewModel });
        // Items are spaced 1px apart on a panel painted with SeparatorBrush, so the gaps show as
        // thin separators between frames.
        thumbnailList.ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 1,
            Background = SeparatorBrush
        });
        // The final false turns off recycling, so each frame gets its own built control.
        // CreateFrameTemplate binds every value straight to its frame.
        thumbnailList.ItemTemplate = new FuncDataTemplate<DBCoachBoard>((DBCoachBoard frame, INameScope _) => CreateFrameTemplate(frame), false);
        frameScrollViewer.Content = thumbnailList;

        ApplyThinFrameScrollbarStyle(frameScrollViewer);

        playerGrid.Children.Add(CreatePlayerGroupBorder(
            column: 2,
            fixedWidth: null,
            content: frameScrollViewer,
            margin: new Thickness(10, 0, 0, 0),
            fillExtra: true
        ));
    }

    // Thin, semi-transparent teal horizontal scrollbar; the thumb grows from
    // 3px to 5px on hover.
    private static void ApplyThinFrameScrollbarStyle(ScrollViewer scrollViewer)
    {
        // Auto-hide is turned off so the thin scrollbar stays visible rather than collapsing when
        // idle.
        scrollViewer.AllowAutoHide = false;

        // The template names its parts "thumb" and "PART_Track" and registers them in the template
        // scope. The styles below target the thumb by that name.
        IControlTemplate template = new FuncControlTemplate<ScrollBar>((ScrollBar parent, INameScope scope) =>
        {
            // MinWidth 28 keeps the thumb grabbable when there are many frames. MinHeight 0 lets
            // the styles set its height to 3 or 5.
            var thumb = new Thumb
            {
                Name = "thumb",
                MinHeight = 0,
                MinWidth = 28,
                VerticalAlignment = VerticalAlignment.Center,
                Template = new FuncControlTemplate<Thumb>((Thumb _, INameScope _) => new Border
                {
                    Background = new SolidColorBrush(Color.Parse("#8023D186"), 1.0),
                    CornerRadius = new CornerRadius(1.5)
                })
            };
            thumb.RegisterInNameScope(scope);

            // The track's page buttons come from CreateFrameButton, which receives the same scope.
            var track = new Track
            {
                Name = "PART_Track",
                Thumb = thumb,
                DecreaseButton = CreateFrameButton("PART_PageUpButton", scope),
                IncreaseButton = CreateFrameButton("PART_PageDownButton", scope)
            };
            track.Bind(Track.MinimumProperty, new TemplateBinding(RangeBase.MinimumProperty));
            track.Bind(Track.MaximumProperty, new TemplateBinding(RangeBase.MaximumProperty));
            // The value binding is TwoWay so that dragging the thumb writes back to the
            // ScrollBar's Value and scrolls the frame list.
            track.Bind(Track.ValueProperty, new TemplateBinding(RangeBase.ValueProperty) { Mode = BindingMode.TwoWay });
            track.Bind(Track.ViewportSizeProperty, new TemplateBinding(ScrollBar.ViewportSizeProperty));
            track.Bind(Track.OrientationProperty, new TemplateBinding(ScrollBar.OrientationProperty));
            track.RegisterInNameScope(scope);

            // The transparent 5px-high background keeps the whole strip hit-testable, so hovering
            // anywhere on it triggers the 5px thumb style.
            return new Border
            {
                Background = Brushes.Transparent,
                Height = 5,
                MinHeight = 5,
                UseLayoutRounding = false,
                Child = track
            };
        });

        scrollViewer.Styles.Add(new Style(x => x.OfType<ScrollBar>().Class(":horizontal")) { Setters = { new Setter(ScrollBar.TemplateProperty, template) } });
        // A second style applies the same template while IsExpanded is true, so the expanded state
        // keeps this thin look too.
        scrollViewer.Styles.Add(new Style(x => x.OfType<ScrollBar>().Class(":horizontal").PropertyEquals(ScrollBar.IsExpandedProperty, true)) { Setters = { new Setter(ScrollBar.TemplateProperty, template) } });
        // The default thumb height is 3; the next style raises it to 5 only while the pointer is
        // over the horizontal scrollbar.
        scrollViewer.Styles.Add(new Style(x => x.OfType<ScrollBar>().Class(":horizontal").Template().OfType<Thumb>().Name("thumb"))
        {
            Setters = { new Setter(Layoutable.HeightProperty, 3.0) }
        });
        scrollViewer.Styles.Add(new Style(x => x.OfType<ScrollBar>().Class(":horizontal").Class(":pointerover").Template().OfType<Thumb>().Name("thumb"))
        {
            Setters = { new Setter(Layoutable.HeightProperty, 5.0) }
        });
    }

    // Inline theme for the frame buttons: a bare Border + ContentPresenter
    // template whose Background and Padding come from the button itself.
    private static ControlTheme BuildFrameButtonTheme()
    {
        // The ContentPresenter takes its content, content template and padding from the Button
        // through template bindings.
        IControlTemplate template = new FuncControlTemplate<Button>((Button _, INameScope _) =>
        {
            var content = new ContentPresenter
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            content[!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty);
            content[!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty);
            content[!ContentPresenter.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty);

            var border = new Border
            {
                Child = content
            };
            // The Background is template-bound, so the brush that the MultiBinding in
            // CreateFrameTemplate sets on the Button is what actually shows.
            border[!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty);
            return border;
        });

        // The theme replaces only the template, so any other Button properties keep whatever
        // values are set directly on the control.
        return new ControlTheme(typeof(Button))
        {
            Setters = { new Setter(TemplatedControl.TemplateProperty, template) }
        };
    }

    // One frame = a Button bound to SelectFrameCommand with the frame as
    // parameter. Its Background is resolved by SelectedBackgroundConverter
    // from the selected frame, the frame itself and the hover state.
    private Control CreateFrameTemplate(DBCoachBoard? frame)
    {
        // A null item yields an empty Grid instead of a button.
        if (frame == null)
            return new Grid();

        // Every command on this button and its menu receives the same frame object as its
        // parameter, and DataContext is set to that frame too.
        var button = new Button
        {
            Classes = { "frameButton" },
            Width = 47,
            Height = 47,
            Padding = new Thickness(0),
            BorderThickness = new Thickness(0),
            CornerRadius = new CornerRadius(0),
            Command = CoachBoardViewModel.SelectFrameCommand,
            CommandParameter = frame,
            Cursor = new Cursor(StandardCursorType.Hand),
            DataContext = frame,
            Theme = FrameButtonTheme
        };

        // The converter receives three values: the view model's SelectedFrame, this frame and the
        // button's hover state. It re-evaluates when any one of them changes, so selecting another
        // frame repaints every button.
        button.Bind(Button.BackgroundProperty, new MultiBinding
        {
            Converter = selectedBackgroundConverter,
            Bindings =
            {
                new Binding("SelectedFrame") { Source = CoachBoardViewModel },
                new Binding { Source = frame },
                new Binding("IsPointerOver") { Source = button }
            }
        });

        // Right-click context menu — Add before / Add after / Delete frame.
        var frameMenuItemAddBefore = new MenuItem
        {
            Header = Labels.GetLabel("TacticalBoard_FrameMenu_AddBefore"),
            Command = CoachBoardViewModel.InsertBeforeNewFrameCommand,
            CommandParameter = frame
        };
        // Inserting after uses the same frame parameter as inserting before; the view-model
        // command decides where the new frame goes.
        var frameMenuItemAddAfter = new MenuItem
        {
            Header = Labels.GetLabel("TacticalBoard_FrameMenu_AddAfter"),
            Command = CoachBoardViewModel.InsertAfterNewFrameCommand,
            CommandParameter = frame
        };
        // Delete goes through RightClickDeleteFrameCommand with this frame as its parameter.
        var frameMenuItemDelete = new MenuItem
        {
            Header = Labels.GetLabel("CoachBoard_MenuItem_Delete"),
            Command = CoachBoardViewModel.RightClickDeleteFrameCommand,
            CommandParameter = frame
        };
        button.ContextMenu = new ContextMenu
        {
            Items = { frameMenuItemAddBefore, frameMenuItemAddAfter, frameMenuItemDelete }
        };

        // Order and transition duration, stacked and centred in the button.
        var textGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            RowSpacing = 2,
            VerticalAlignment = VerticalAlignment.Center
        };
        var order = new TextBlock
        {
            Foreground = Brushes.White,
            FontSize = 13,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // The order text tracks the frame's Order property through a binding to the frame itself,
        // not through DataContext.
        order.Bind(TextBlock.TextProperty, new Binding("Order") { Source = frame });
        Grid.SetRow(order, 0);
        textGrid.Children.Add(order);

        var duration = new TextBlock
        {
            Foreground = GreyTextBrush,
            FontSize = 10,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // The F1 format shows one decimal, for example 2 as "2.0" and 0.5 as "0.5".
        duration.Bind(TextBlock.TextProperty, new Binding("TransitionDuration") { Source = frame, StringFormat = "{0:F1}" });
        Grid.SetRow(duration, 1);
        textGrid.Children.Add(duration);

        // The two-row text grid becomes the button's content, which the theme's ContentPresenter
        // stretches over the whole 47×47 area.
        button.Content = textGrid;

        return button;
    }
}
