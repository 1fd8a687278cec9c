/*
 * Builds the coach board's visual tree in code. Separate builders create the board area, the
 * sidebar shell, the toolbar overlay and the collapsed sidebar thumb, and InitializeComponent
 * stacks them in one grid so later children draw over earlier ones. The board nests the field
 * canvas and the mapping overlay inside a scaling, pannable viewport, and binds both to the shared
 * view model for drawing state and camera parameters. A Skia background canvas paints the pitch
 * texture into a board frame, which is recomputed whenever the viewport or the canvas resizes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Skia;
using Avalonia.Styling;
using Avalonia.Layout;
using Avalonia.Threading;
using SkiaSharp;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.Controls.Color;
using Once.CoachBoard.UI.Converters;

namespace Once.CoachBoard.UI.Views.CoachBoard;

public partial class CoachBoardView : UserControl
{
    private const double SidebarWidth = 200;

    private readonly List<KeyBinding> keyBindings = [];

    private readonly DispatcherTimer animationTimer;

    private readonly DispatcherTimer colourSaveTimer;

    private bool colourSaveDirty;

    private int colourSaveGeneration;

    private bool colourSaveAttached;

    private const int MaxColourSaveAttempts = 3;

    private const int ColourSaveRetryDelayMs = 800;

    private Task colourSaveTask = Task.CompletedTask;

    private int colourSaveTaskGeneration;

    private Window? _hostWindowStateWatched;

    private bool manualCloseSticky;

    private readonly float maxPulseRadius;

    private int animationFrame;

    private StackPanel? sidebarPropertiesPanel;

    private ObservableCollection<DrawingSymbol>? currentEditedSymbols;

    // Keeps track of the sidebar buttons
    private readonly List<SidebarButtonInfo> sidebarButtons = [];

    // Keeps track of the viewmodel
    private readonly CoachBoardViewModel CoachBoardViewModel;

    // Keeps track of the selected background converter
    private readonly SelectedBackgroundConverter selectedBackgroundConverter = new();

    // Keeps track of last used variant per tool type
    private readonly Dictionary<CoachBoardViewModel.SidebarContextType, string> lastUsedVariantPerTool = [];

    /// <summary>
    /// Holds the board area in column 0 and sits just above the background canvas in
    /// mainGridContainer.
    /// </summary>
    public readonly Grid fieldGrid;

    // The Drawings grid
    public readonly Grid drawings;

    // Grid containing the draggable player controls
    public readonly Grid playerGrid;

    // SidebarControl 
    public readonly Grid sidebar;

    // Sidebar toggle button
    public readonly Button sidebarToggleButton;

    // Collapsed sidebar toggle button
    public readonly Button sidebarCollapsedButton;

    // FieldMappingControl for quad/trapezoid field mapping
    public readonly FieldMappingControl fieldMappingControl;

    // Main content container
    private readonly Grid mainContent;

    // mainGridContainer: Grid layout container
    private readonly Grid mainGridContainer;

    // background canvas for pitch
    private readonly SkiaCanvas backgroundCanvas;

    // Board frame in backgroundCanvas
    private volatile object? boardFrameInView;

    /// <summary>
    /// Added after the sidebar in mainGridContainer, so it draws above both the field and the
    /// sidebar.
    /// </summary>
    private readonly Grid contentGrid;

    public readonly Grid functionalityButtons;
    private readonly Grid leftSidePlayers;
    private readonly Grid sidebarContainer;
    private readonly TextBlock sidebarTitle;
    private readonly Image sidebarToggleIcon;
    private readonly Image sidebarCollapsedIcon;
    /// <summary>
    /// Bound to the view model's drawing symbols, tool and edit mode, and its reported bitmap size
    /// sets the capture grid's size.
    /// </summary>
    private readonly SKCanvasViewControl skCanvasViewControl;
    private readonly ScrollViewer frameScrollViewer;
    private readonly TextBox txtDuration;
    /// <summary>
    /// Sized to match the field bitmap, and holds the canvas with the mapping overlay drawn on top.
    /// </summary>
    private readonly Grid boardCaptureGrid;
    private readonly SkiaCanvas viewEyeDropOverlay;

    private const double BoardFieldScale = 0.85;
    private readonly Viewbox boardViewport;
    private readonly Border boardPanHost;
    /// <summary>
    /// Applied as the pan host's render transform, so panning moves the board without affecting
    /// layout.
    /// </summary>
    private readonly TranslateTransform boardPan;
    private readonly Panel modalContainer;
    private readonly Slider sliderDuration;
    private readonly ToolbarToggleButton toggleEquipmentButton;
    private readonly ToolbarToggleButton toggleEditTrainingButton;
    private readonly ToolbarToggleButton toggleExportOptionsButton;
    private readonly ToolbarToggleButton toggleColorsButton;
    private readonly ToolbarToggleButton togglePlayerDesignButton;
    private bool sidebarExpanded = false;
    private readonly ColorControl colorControl;

    // Needed to reference the color control from the code behind of the class
    public ColorControl ColorControl
    {
        get { return colorControl; }
    }

    private const Key SelectionHotkey = Key.S;
    private const Key DeleteHotkey = Key.Delete;

    /// <summary>
    /// Builds each region, then fills mainGridContainer from bottom to top: background canvas,
    /// field, sidebar, toolbars, collapsed thumb, slider, modals, and the eye-drop overlay last.
    /// The background render skips zero-size bounds and paints into boardFrameInView, which is
    /// unboxed from object because C# allows no volatile SKRect field. When that frame is null the
    /// whole canvas is used, so bounds of 800×600 give SKRect(0,0,800,600). A timestamp is taken
    /// only when PaintLog is on, and both Bounds subscriptions keep the frame current on resize.
    /// </summary>
    private void InitializeComponent()
    {
        Name = "userControl";
        Focusable = true;
        DragDrop.SetAllowDrop(this, true);

        BuildBoardArea();
        BuildSidebarShell();
        BuildContentOverlay();
        BuildCollapsedSidebarButton();

        backgroundCanvas.RenderToCanvas = (canvas) =>
        {
            var size = backgroundCanvas.Bounds;
            if (size.Width <= 0 || size.Height <= 0)
            {
                return;
            }

            long paintStart = PaintLog.On ? Stopwatch.GetTimestamp() : 0;
            var render = GetBackgroundTextureGenerator(boardFrameInView as SKRect? ?? new SKRect(0f, 0f, (float)size.Width, (float)size.Height));
            render(canvas);
            if (PaintLog.On)
            {
                PaintLog.Add("background", paintStart);
            }
        };
        mainGridContainer.Children.Add(backgroundCanvas);
        boardViewport.GetObservable(Visual.BoundsProperty).Subscribe(_ => UpdateBoardFrameInView());
        backgroundCanvas.GetObservable(Visual.BoundsProperty).Subscribe(_ => UpdateBoardFrameInView());

        mainGridContainer.Children.Add(fieldGrid);
        mainGridContainer.Children.Add(sidebar);
        mainGridContainer.Children.Add(contentGrid);
        mainGridContainer.Children.Add(sidebarCollapsedButton);
        mainGridContainer.Children.Add(sliderDuration);
        mainGridContainer.Children.Add(modalContainer);
        mainGridContainer.Children.Add(viewEyeDropOverlay);

        mainContent.Children.Add(mainGridContainer);

        Content = mainContent;
    }

    private void BuildBoardArea()
    {
        // The capture grid hugs the field bitmap.
        skCanvasViewControl.FieldBitmapSizeChanged = (w, h) =>
        {
            // A zero or negative size would collapse the capture grid, so such reports are ignored
            // and the last valid size stays.
            if (w <= 0 || h <= 0) return;
            boardCaptureGrid.Width = w;
            boardCaptureGrid.Height = h;
        };
        // The mapping control is added after the canvas, so it draws over the canvas within the
        // same cell.
        boardCaptureGrid.Children.Add(skCanvasViewControl);
        boardCaptureGrid.Children.Add(fieldMappingControl);
        // DataContext is set, yet every binding below names the view model explicitly as Source,
        // so none of them relies on the DataContext.
        skCanvasViewControl.DataContext = CoachBoardViewModel;
        skCanvasViewControl.Bind(SKCanvasViewControl.VisibleDrawingSymbolsProperty, new Binding("VisibleDrawingSymbols")
        {
            Source = CoachBoardViewModel
        });
        skCanvasViewControl.Bind(SKCanvasViewControl.DrawingToolCategoryProperty, new Binding("SelectedDrawingToolCategory")
        {
            Source = CoachBoardViewModel
        });
        // DrawingSymbols and SelectedDrawingSymbol are TwoWay, so edits and selections made on the
        // canvas flow back into the view model; the other bindings use each property's default
        // mode.
        skCanvasViewControl.Bind(SKCanvasViewControl.DrawingSymbolsProperty, new Binding("DrawingSymbols")
        {
            Source = CoachBoardViewModel,
            Mode = BindingMode.TwoWay
        });
        skCanvasViewControl.Bind(SKCanvasViewControl.CurrentDrawingToolProperty, new Binding("CurrentToolbarTool")
        {
            Source = CoachBoardViewModel
        });
        skCanvasViewControl.Bind(SKCanvasViewControl.SelectedDrawingSymbolProperty, new Binding("SelectedDrawingSymbol")
        {
            Source = CoachBoardViewModel,
            Mode = BindingMode.TwoWay
        });
        skCanvasViewControl.Bind(SKCanvasViewControl.IsInEditModeProperty, new Binding("IsInEditMode")
        {
            Source = CoachBoardViewModel
        });
        // The mapping overlay shows only while the resize tool is active, and its camera type,
        // rotation, tilt, FOV and distance all come from the view model.
        fieldMappingControl.Bind(Visual.IsVisibleProperty, new Binding("IsResizeToolActive")
        {
            Source = CoachBoardViewModel
        });
        fieldMappingControl.Bind(FieldMappingControl.CameraTypeProperty, new Binding("CameraInfo.Type")
        {
            Source = CoachBoardViewModel
        });
        fieldMappingControl.Bind(FieldMappingControl.RotationProperty, new Binding("Rotation")
        {
            Source = CoachBoardViewModel
        });
        fieldMappingControl.Bind(FieldMappingControl.CameraTiltAngleProperty, new Binding("CameraTiltAngle")
        {
            Source = CoachBoardViewModel
        });
        fieldMappingControl.Bind(FieldMappingControl.CameraFOVProperty, new Binding("CameraFOV")
        {
            Source = CoachBoardViewModel
        });
        fieldMappingControl.Bind(FieldMappingControl.CameraDistanceProperty, new Binding("CameraDistance")
        {
            Source = CoachBoardViewModel
        });
        // Nesting runs Viewbox, then pan host, then capture grid, so the Viewbox scales the panned
        // board as one unit.
        boardPanHost.RenderTransform = boardPan;
        boardPanHost.Child = boardCaptureGrid;
        boardViewport.Child = boardPanHost;

        var boardArea = new Grid();
        boardArea.Children.Add(boardViewport);
        Grid.SetColumn(boardArea, 0);
        fieldGrid.Children.Add(boardArea);
    }

    private void BuildSidebarShell()
    {
        // Two auto-height rows: the header with the title and toggle, then the sidebar content
        // container.
        var sidebarStack = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto")
        };

        // The star column lets the title take the remaining width, while the Auto column sizes
        // itself to the toggle button on the right.
        var headerRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(10, 12, 8, 2)
        };

        Grid.SetColumn(sidebarTitle, 0);
        headerRow.Children.Add(sidebarTitle);

        sidebarToggleButton.Content = CreateSidebarToggleInner(29, 29, sidebarToggleIcon);
        // Shares its Click handler with the collapsed thumb, so both buttons toggle the sidebar
        // through the same handler.
        sidebarToggleButton.Click += SidebarToggleButton_Click;
        Grid.SetColumn(sidebarToggleButton, 1);
        headerRow.Children.Add(sidebarToggleButton);

        Grid.SetRow(headerRow, 0);
        sidebarStack.Children.Add(headerRow);

        Grid.SetRow(sidebarContainer, 1);
        sidebarStack.Children.Add(sidebarContainer);

        // Top alignment lets the rounded overlay panel size to its content instead of stretching
        // to the full height.
        sidebar.Children.Add(new Border
        {
            Background = OverlayBrush,
            CornerRadius = new CornerRadius(11),
            Margin = new Thickness(10),
            VerticalAlignment = VerticalAlignment.Top,
            Child = sidebarStack
        });
    }

    /// <summary>Toggle button's square background around the icon.</summary>
    private Border CreateSidebarToggleInner(double width, double height, Image icon)
    {
        // With 5.5 padding on each side the icon gets the width minus 11, so 29 leaves 18 in the
        // header and 33 leaves 22 in the collapsed thumb.
        var inner = new Border
        {
            Classes = { "toggleInner" },
            CornerRadius = new CornerRadius(8),
            Width = width,
            Height = height,
            Padding = new Thickness(5.5),
            Child = icon
        };
        // The hover highlight swaps this border's background, and exit resets it to transparent
        // rather than to any earlier value.
        inner.PointerEntered += (_, _) => inner.Background = HoverBrush;
        inner.PointerExited += (_, _) => inner.Background = Brushes.Transparent;
        return inner;
    }

    /// <summary>Thumb shown when the sidebar is collapsed.</summary>
    private void BuildCollapsedSidebarButton()
    {
        // Starts hidden and pinned top-right with a 10-pixel inset, matching the expanded sidebar
        // panel's 10-pixel margin.
        sidebarCollapsedButton!.IsVisible = false;
        sidebarCollapsedButton.HorizontalAlignment = HorizontalAlignment.Right;
        sidebarCollapsedButton.VerticalAlignment = VerticalAlignment.Top;
        sidebarCollapsedButton.Margin = new Thickness(0, 10, 10, 0);
        sidebarCollapsedButton.Click += SidebarToggleButton_Click;
        // The outer 47-pixel square with 7 padding leaves 47 - 14 = 33, exactly the inner toggle's
        // size.
        sidebarCollapsedButton.Content = new Border
        {
            Background = OverlayBrush,
            CornerRadius = new CornerRadius(11),
            Width = 47,
            Height = 47,
            Padding = new Thickness(7),
            Child = CreateSidebarToggleInner(33, 33, sidebarCollapsedIcon)
        };
    }

    private void BuildContentOverlay()
    {
        BuildTopToolbar();
        BuildLeftDrawingToolbar();
        BuildPlayerControls();
    }

    /// <summary>
    /// Zero border and padding let the content fill the button exactly, and the hand cursor marks
    /// it as clickable despite having no visible chrome.
    /// </summary>
    private static Button CreateChromeLessButton()
    {
        // Transparent icon buttons (no Fluent chrome).
        return new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
    }
}
