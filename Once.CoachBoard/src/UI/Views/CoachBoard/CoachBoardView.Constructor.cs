/*
 * Builds the coach board view in code: the constructor creates the view model and every control,
 * hands the controls to the view model, then builds the sidebar and wires timers and input
 * handlers. Attaching and detaching start and stop the timers and notify the view model. A toolbar
 * press goes through ActivateToolbarTool to SetSidebarContext, which stores the context on the
 * view model, rebuilds the sidebar and may open it. BuildDurationGroup puts together the player
 * bar's column-1 card from text buttons, the bound duration box, a movement toggle and a path menu
 * button, and CreatePlayerGroupBorder places that card in playerGrid.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.Controls.Color;
using Once.CoachBoard.UI.ViewModels;
using Once.VideoAnalyser.Localization;

namespace Once.CoachBoard.UI.Views.CoachBoard;

// The view's constructor and the members that join its builders: sidebar context, toolbar tool
// activation, the duration group of the player bar.
public partial class CoachBoardView : UserControl
{
    public CoachBoardView(CommonViewModel commonViewModel)
    {
        // The view model comes first so the Get... calls below and the bindings built later have a
        // source. As DataContext it is the default binding source for the view's children.
        CoachBoardViewModel = new CoachBoardViewModel(commonViewModel);
        DataContext = CoachBoardViewModel;

        maxPulseRadius = 25;
        // A 33 ms interval gives about 30 ticks a second. The timer is started on attach and
        // stopped on detach, so it only ticks while the view is in the visual tree.
        animationTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(33) };
        // Its Tick goes to ColourSaveTimer_Tick. It is stopped on detach along with the animation
        // timer.
        colourSaveTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ColourSaveRetryDelayMs) };

        // Every control field is created before the view model receives it and before
        // InitializeComponent and ConstructSidebar add it to a layout.
        mainContent = new Grid();
        mainGridContainer = new Grid();
        backgroundCanvas = new SkiaCanvas { IsHitTestVisible = false };
        viewEyeDropOverlay = new SkiaCanvas { IsHitTestVisible = false };
        // The star column takes whatever width the Auto column leaves.
        fieldGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(67, 67, 10, 67)
        };
        // Uniform stretch in both directions scales the board up or down and keeps its aspect
        // ratio.
        boardViewport = new Viewbox { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.Both };
        boardPan = new TranslateTransform();
        boardPanHost = new Border();
        boardCaptureGrid = new Grid();
        skCanvasViewControl = new SKCanvasViewControl();
        fieldMappingControl = new FieldMappingControl();

        sidebar = new Grid
        {
            Width = SidebarWidth,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top
        };
        sidebarTitle = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            Foreground = Brushes.White,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        sidebarContainer = new Grid();
        // Two buttons and two images, both from the same icon resource; SetSidebarExpanded below
        // starts the sidebar open.
        sidebarToggleButton = CreateChromeLessButton();
        sidebarCollapsedButton = CreateChromeLessButton();
        sidebarToggleIcon = new Image { Source = Helper.IconExtension.Resolve("IconBack|OnceColor-GreyLight") };
        sidebarCollapsedIcon = new Image { Source = Helper.IconExtension.Resolve("IconBack|OnceColor-GreyLight") };

        // The middle star row takes the height left after the two Auto rows.
        contentGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            Margin = new Thickness(10, 10, 0, 0)
        };
        functionalityButtons = new Grid();
        leftSidePlayers = new Grid();
        drawings = new Grid { Margin = new Thickness(0, 10, 0, 0) };
        // All three columns start as Auto; CreatePlayerGroupBorder can turn one into a star column
        // or add more.
        playerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto") };
        frameScrollViewer = new ScrollViewer
        {
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled
        };
        // MinHeight 0 stops a larger minimum height from overriding the fixed Height of 29.
        txtDuration = new TextBox
        {
            Width = 44,
            Height = 29,
            MinHeight = 0,
            Padding = new Thickness(2, 4),
            FontSize = 13,
            TextAlignment = Avalonia.Media.TextAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        // The slider is hidden and limited to the range 0.5 to 5. The view model gets it through
        // GetDurationSlider.
        sliderDuration = new Slider { IsVisible = false, Minimum = 0.5, Maximum = 5 };
        modalContainer = new Panel();
        colorControl = new ColorControl();

        // These toggles are created here only so they can be handed to the view model below.
        toggleEquipmentButton = new ToolbarToggleButton();
        toggleEditTrainingButton = new ToolbarToggleButton();
        toggleExportOptionsButton = new ToolbarToggleButton();
        toggleColorsButton = new ToolbarToggleButton();
        togglePlayerDesignButton = new ToolbarToggleButton();

        // The view model reaches its view's controls through these setters.
        var vm = CoachBoardViewModel;
        // The view model receives the view itself as well as its single controls.
        vm.GetBoardView(this);
        vm.GetCanvasViewControl(skCanvasViewControl);
        vm.GetFrameScrollViewer(frameScrollViewer);
        vm.GetModalContainer(modalContainer);
        vm.GetDurationSlider(sliderDuration);
        vm.GetDurationBox(txtDuration);
        vm.GetEquipmentButton(toggleEquipmentButton);
        vm.GetEditTrainingButton(toggleEditTrainingButton);
        vm.GetExportOptionsButton(toggleExportOptionsButton);
        vm.GetColorsButton(toggleColorsButton);
        vm.GetPlayerDesignButton(togglePlayerDesignButton);
        vm.PropertyChanged += OnViewModelPropertyChanged;

        // The order is InitializeComponent, then ConstructSidebar, which fills the fields created
        // above, then opening the sidebar.
        InitializeComponent();
        ConstructSidebar();
        SetSidebarExpanded(true);

        // Subscribed here, not on Initialized: a view built in code is initialised when it joins the
        // tree, after its first attach has already asked for the hotkeys.
        TacticalBoardView_Initialized(this, EventArgs.Empty);
        // The timers' Tick handlers are added here, but the timers only start when the view
        // attaches.
        animationTimer.Tick += AnimationTimer_Tick;
        colourSaveTimer.Tick += ColourSaveTimer_Tick;
        txtDuration.KeyDown += TxtDuration_KeyDown;
        txtDuration.KeyUp += TxtDuration_KeyUp;
        // With Tunnel routing and handledEventsToo, RedrawOnInput sees every press, move and
        // release on its way down to the target, even when a child marks the event handled.
        AddHandler(PointerPressedEvent, RedrawOnInput, RoutingStrategies.Tunnel, handledEventsToo: true);
        AddHandler(PointerMovedEvent, RedrawOnInput, RoutingStrategies.Tunnel, handledEventsToo: true);
        AddHandler(PointerReleasedEvent, RedrawOnInput, RoutingStrategies.Tunnel, handledEventsToo: true);

        // On attach, the view model hears of the attach and the navigation before the colour save
        // is restored and the animation timer starts.
        AttachedToVisualTree += (_, _) =>
        {
            vm.OnViewAttached();
            // The view on screen is the one navigated to: its key bindings are enabled.
            vm.OnNavigatedTo();
            RestoreColourSaveOnAttach();
            animationTimer.Start();
        };
        DetachedFromVisualTree += (_, _) =>
        {
            // The colour-save flag is cleared and both timers are stopped before the view model is
            // told of the detach, so no tick arrives after that.
            colourSaveAttached = false;
            colourSaveTimer.Stop();
            animationTimer.Stop();
            vm.OnViewDetached();
        };
    }

    /// <summary>
    /// Switches the sidebar to a context and rebuilds it. clearSelection drops the sidebar's
    /// edit target and highlighted variant; revealSidebar opens a closed sidebar for any context
    /// but Selection (a sidebar the user closed stays closed). The sidebar has no open animation,
    /// so animateOpen changes nothing.
    /// </summary>
    public void SetSidebarContext(CoachBoardViewModel.SidebarContextType context, bool clearSelection = true, bool revealSidebar = true, bool animateOpen = true)
    {
        var vm = CoachBoardViewModel;
        // The context is set on the view model before the rebuild, because ConstructSidebar builds
        // for whichever context is current.
        vm.SidebarContext = context;
        // Clearing drops both the sidebar's edit target and the view model's selected symbol. With
        // clearSelection false, a rebuild keeps the current variant highlighted.
        if (clearSelection)
        {
            ClearSidebarEditTarget();
            vm.SelectedSidebarSymbol = null;
        }

        // The sidebar is rebuilt on every call, even when the context is unchanged; the button
        // state is then brought in line.
        ConstructSidebar();
        UpdateSidebarButtonState();

        // Selection never opens the sidebar on its own, so a sidebar the user closed stays closed
        // when the board returns to selecting.
        if (revealSidebar && context != CoachBoardViewModel.SidebarContextType.Selection)
        {
            AutoOpenSidebar(fromElementSelection: true);
        }
    }

    private void ToolbarButton_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Presses that hold the right button, and senders that are not ToggleButtonControl, do
        // nothing.
        if (sender is not ToggleButtonControl button || e.GetCurrentPoint(button).Properties.IsRightButtonPressed)
        {
            return;
        }

        ActivateToolbarTool(button);
    }

    /// <summary>
    /// A toolbar tool was pressed: its holder border's tag names the sidebar context. Lines,
    /// Areas and Formation arm their last used variant (or the default one); a tool switched
    /// off returns the sidebar to the selection default.
    /// </summary>
    private void ActivateToolbarTool(ToggleButtonControl button)
    {
        // The holder Border's string tag must parse to a context name; for example a tag of
        // "Lines" gives Lines. A button without such a holder is ignored.
        if (button.Parent is not Border holder || holder.Tag is not string tag
            || !Enum.TryParse(tag, out CoachBoardViewModel.SidebarContextType context))
        {
            return;
        }

        // This branch runs when a tool is switched off or when the Selection tool is pressed. The
        // sidebar goes back to Selection without opening, and only the Selection tool also closes
        // it.
        if (!button.IsChecked || context == CoachBoardViewModel.SidebarContextType.Selection)
        {
            SetSidebarContext(CoachBoardViewModel.SidebarContextType.Selection, revealSidebar: false);
            if (context == CoachBoardViewModel.SidebarContextType.Selection)
            {
                AutoCloseSidebar();
            }
            return;
        }

        // SetSidebarContext reveals the sidebar by default, and AutoOpenSidebar is also called
        // directly here.
        SetSidebarContext(context);
        AutoOpenSidebar();

        // Worked example: Areas with no entry in lastUsedVariantPerTool selects "PolygonSymbol",
        // while Areas with a stored last variant selects that one. Any context other than the
        // three listed gives null, and no variant is selected.
        string? defaultVariant = context switch
        {
            CoachBoardViewModel.SidebarContextType.Lines => "LineSymbol",
            CoachBoardViewModel.SidebarContextType.Areas => "PolygonSymbol",
            CoachBoardViewModel.SidebarContextType.Formation => "PlayerAreaSymbol",
            _ => null
        };
        if (defaultVariant != null)
        {
            SelectDrawingVariant(lastUsedVariantPerTool.TryGetValue(context, out var last) ? last : defaultVariant);
        }
    }

    /// <summary>
    /// The two toggle types share no base with IsChecked, so the check goes by type. Any other
    /// UserControl reads as unchecked.
    /// </summary>
    private static bool GetIsChecked(UserControl button)
    {
        return button switch
        {
            ToggleButtonControl toggle => toggle.IsChecked,
            ToolbarToggleButton toolbarToggle => toolbarToggle.IsChecked,
            _ => false
        };
    }

    /// <summary>
    /// Controls of any other type are left as they are.
    /// </summary>
    private static void SetIsChecked(UserControl button, bool isChecked)
    {
        switch (button)
        {
            case ToggleButtonControl toggle:
                toggle.IsChecked = isChecked;
                break;
            case ToolbarToggleButton toolbarToggle:
                toolbarToggle.IsChecked = isChecked;
                break;
        }
    }

    /// <summary>
    /// A group of the player bar: a rounded overlay card in its playerGrid column. The group that
    /// fills the extra width gets a star column.
    /// </summary>
    private Border CreatePlayerGroupBorder(int column, double? fixedWidth, Control content, Thickness margin, bool fillExtra)
    {
        // Auto columns are added until the index exists. For example, column 4 on the three-column
        // grid adds columns 3 and 4.
        while (playerGrid.ColumnDefinitions.Count <= column)
        {
            playerGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        }
        // A 1* width makes this column take the player bar's leftover width.
        if (fillExtra)
        {
            playerGrid.ColumnDefinitions[column].Width = new GridLength(1, GridUnitType.Star);
        }

        // Every group card has the same height of 47, padding of 7 and corner rounding of 11.
        var border = new Border
        {
            Background = OverlayBrush,
            CornerRadius = new CornerRadius(11),
            Height = 47,
            Padding = new Thickness(7),
            Margin = margin,
            Child = content
        };
        // With no fixed width, the card sizes to its content and to its column.
        if (fixedWidth is { } width)
        {
            border.Width = width;
        }
        Grid.SetColumn(border, column);
        return border;
    }

    /// <summary>
    /// Overload used by the player bar: groupKey is the holder's tag (as tag is in the other
    /// overload), cornerRadius its rounding.
    /// </summary>
    private Border CreateToolbarButtonBorder(Control button, int? column, int? row, string? groupKey, Thickness? margin, double width, double height, double cornerRadius)
    {
        // The other overload builds the holder, and only its CornerRadius is changed afterwards.
        var border = CreateToolbarButtonBorder(button, column, row, tag: groupKey, margin: margin, width: width, height: height);
        border.CornerRadius = new CornerRadius(cornerRadius);
        return border;
    }

    /// <summary>
    /// Frame duration and frame count: duration box between −/+, add and remove frame, the
    /// curved/straight movement toggle and the movement path display menu.
    /// </summary>
    private void BuildDurationGroup()
    {
        var vm = CoachBoardViewModel;
        var group = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, VerticalAlignment = VerticalAlignment.Center };

        // TwoWay with LostFocus: typed text reaches DurationText only when the box loses focus,
        // not on each key. The box is enabled only while IsInEditMode is true.
        txtDuration.Bind(TextBox.TextProperty, new Binding("DurationText") { Source = vm, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
        txtDuration.Bind(InputElement.IsEnabledProperty, new Binding("IsInEditMode") { Source = vm });

        // The order of these Add calls is the left-to-right order of the buttons in the group.
        group.Children.Add(CreateTextButton("−", vm.DecreaseTransitionDurationCommand, null));
        group.Children.Add(txtDuration);
        group.Children.Add(CreateTextButton("+", vm.IncreaseTransitionDurationCommand, null));
        group.Children.Add(CreateTextButton("⊕", vm.AddNewFrameCommand, vm.ToolTip_AddNewFrameControl));
        group.Children.Add(CreateTextButton("⊖", vm.RemoveCurrentFrameCommand, vm.ToolTip_RemoveFrameControl));

        // Curved or straight movement between frames.
        var curvedToggle = new ToggleButtonControl
        {
            Tag = "Persistent",
            UncheckedImage = "LineSymbol|OnceColor-GreyLight",
            CheckedImage = "CurvedLineArrowSymbol|OnceColor-GreyLight",
            IsImmediateCommand = true,
            Width = 18,
            Height = 18
        };
        // The TwoWay binding lets the toggle both show and set CurvedMovementEnabled.
        curvedToggle.Bind(ToggleButtonControl.IsCheckedProperty, new Binding("CurvedMovementEnabled") { Source = vm, Mode = BindingMode.TwoWay });
        var curvedBorder = CreateToolbarButtonBorder(curvedToggle, null, null, groupKey: null, margin: new Thickness(4, 0, 0, 0), width: 33, height: 33, cornerRadius: 5.5);
        // The helper holds the border and the toggle. UpdateTooltip runs once here for the
        // starting state and again through OnTogglePropertyChanged when the toggle changes.
        var toggleTooltip = new MovementToggleTooltip { border = curvedBorder, toggle = curvedToggle };
        toggleTooltip.UpdateTooltip();
        curvedToggle.PropertyChanged += toggleTooltip.OnTogglePropertyChanged;
        group.Children.Add(curvedBorder);

        group.Children.Add(BuildMovementPathMenuButton(vm));

        // The group goes into column 1 at its natural width, 10 pixels from the column before it.
        playerGrid.Children.Add(CreatePlayerGroupBorder(
            column: 1,
            fixedWidth: null,
            content: group,
            margin: new Thickness(10, 0, 0, 0),
            fillExtra: false));
    }

    /// <summary>
    /// Each text button is 29 by 29 inside a rounded border. The border shows HoverBrush while the
    /// pointer is over it and turns transparent when it leaves. A tooltip is added only when one is
    /// given.
    /// </summary>
    private Border CreateTextButton(string text, System.Windows.Input.ICommand command, string? tooltip)
    {
        var button = CreateChromeLessButton();
        button.Content = new TextBlock
        {
            Text = text,
            FontSize = 16,
            Foreground = GreyTextBrush,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        button.Width = 29;
        button.Height = 29;
        button.HorizontalContentAlignment = HorizontalAlignment.Center;
        button.VerticalContentAlignment = VerticalAlignment.Center;
        button.Command = command;

        var border = new Border { CornerRadius = new CornerRadius(5.5), Child = button };
        border.PointerEntered += (_, _) => border.Background = HoverBrush;
        border.PointerExited += (_, _) => border.Background = Brushes.Transparent;
        if (tooltip != null)
        {
            ApplyBottomBarTooltip(border, tooltip);
        }
        return border;
    }

    /// <summary>Button with a chevron opening the Off / Selected / All movement path menu.</summary>
    private Border BuildMovementPathMenuButton(CoachBoardViewModel vm)
    {
        // The chevron is a downward V, 10 by 6, in the same grey as the text buttons.
        var chevron = new Path
        {
            Data = Geometry.Parse("M 1,1 L 5,5 L 9,1"),
            Stroke = GreyTextBrush,
            StrokeThickness = 1.5,
            Width = 10,
            Height = 6,
            VerticalAlignment = VerticalAlignment.Center
        };
        var button = CreateChromeLessButton();
        button.Width = 29;
        button.Height = 29;
        button.HorizontalContentAlignment = HorizontalAlignment.Center;
        button.VerticalContentAlignment = VerticalAlignment.Center;
        button.Content = chevron;
        var hoverInset = new Border { CornerRadius = new CornerRadius(5.5), Child = button };

        // One MovementPathMenu object holds the menu, the button, the hover inset and the chevron.
        // Its items list keeps each menu item with its check mark and display value, so one
        // handler can update them all.
        var menu = new ContextMenu();
        var owner = new MovementPathMenu
        {
            items = new List<(MenuItem, Path, MovementPathDisplay)>(),
            vm = vm,
            menu = menu,
            button = button,
            hoverInset = hoverInset,
            chevron = chevron
        };
        // There are three items in the order Off, Selected, All, each headed by its enum name and
        // each with its own item handler.
        foreach (var display in new[] { MovementPathDisplay.Off, MovementPathDisplay.Selected, MovementPathDisplay.All })
        {
            var check = new Path { Data = Geometry.Parse("M 1,5 L 4,8 L 10,1"), Stroke = Brushes.White, StrokeThickness = 1.5, Width = 11, Height = 9 };
            var item = new MenuItem { Header = display.ToString(), Icon = check };
            var itemHandler = new MovementPathMenuItem { item = item, chosen = display, owner = owner };
            item.Click += itemHandler.OnItemClick;
            item.PropertyChanged += itemHandler.OnItemPropertyChanged;
            owner.items.Add((item, check, display));
            menu.Items.Add(item);
        }
        // UpdateSelection runs once all items exist, so the menu shows the current display before
        // any change.
        owner.UpdateSelection();

        // Through this handler the view model keeps a reference to the owner, and with it the menu
        // and the button.
        vm.PropertyChanged += owner.OnViewModelPropertyChanged;
        button.Click += owner.OnButtonClick;
        button.PropertyChanged += owner.OnButtonPropertyChanged;
        button.PointerEntered += owner.OnPointerEntered;
        button.PointerExited += owner.OnPointerExited;
        menu.Opened += owner.OnMenuOpened;
        menu.Closed += owner.OnMenuClosed;
        // The rounded hover inset is returned instead of the button, so the caller places the
        // whole bordered control.
        return hoverInset;
    }
}
