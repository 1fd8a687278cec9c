/*
 * An abstract dialog control that builds its own visual tree only once a non-null DataContext
 * arrives. The tree is a two-row grid with a rounded header, holding the title plus any extra
 * controls or a close button, over a content area that subclasses fill. The build calls the
 * subclass hooks in a fixed order: SetDialogDimensions, SetInitialPosition, SetupStyles,
 * PopulateHeaderContent (only when Title is non-empty), PopulateDialogContent, and finally
 * OnCreated after the size mirroring and drag handlers are wired. The control stays transparent
 * until Loaded. Dragging the header moves the dialog through a TranslateTransform that is kept
 * inside the parent, and size properties set on the control are copied onto MainGrid.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.Helper;
using System;
using System.Reactive.Linq;


namespace Once.CoachBoard.UI.Dialogs.NewTrainingDialog;

public abstract class DialogBase : UserControl
{
    /// <summary>
    /// Null until ConstructControl runs; the size observers and subclasses must tolerate that.
    /// </summary>
    protected Grid MainGrid;
    Border ContentBorder;
    Grid ContentGrid;
    Border HeaderBorder;
    Grid HeaderContentGrid;
    protected Point MoveStartPoint;

    /// <summary>
    /// Each access looks the brush up again, and the result is null when the key is missing or the
    /// resource is not a SolidColorBrush.
    /// </summary>
    protected static IBrush DialogContentBackgroundColor => Avalonia.Application.Current?.FindResource("OnceColor-Grey") as SolidColorBrush;
    protected static IBrush DialogHeaderBackgroundColor => Avalonia.Application.Current.FindResource("OnceColor-ButtonBackgroundDark") as SolidColorBrush;
    protected static IBrush HeaderTextBlockForeground => Brushes.White;
    protected static IBrush LabelTextBlockForeground => Avalonia.Application.Current?.FindResource("OnceColor-GreyLight") as SolidColorBrush;
    protected static IBrush CardBackground => Avalonia.Application.Current?.FindResource("OnceColor-GreyDark") as SolidColorBrush;
    protected static IBrush InputFieldBackground => Avalonia.Application.Current?.FindResource("OnceColor-GreyDarkInputBackground") as SolidColorBrush;
    protected static IBrush SeparatorLinesBrush => Avalonia.Application.Current?.FindResource("OnceColor-GreyInputBackground") as SolidColorBrush;
    protected virtual double TitleFontSize => 13;
    protected virtual double RegularTextFontSize => 12;
    protected virtual FontWeight DefaultFontWeight => FontWeight.SemiBold;
    protected virtual Thickness ContentMargin => new Thickness(12, 15, 12, 20);
    protected virtual Thickness HeaderContentMargin => new Thickness(16, 13, 11, 16);
    protected double ButtonMinWidth => 140;
    protected double ButtonMinHeight => 32;
    /// <summary>
    /// Stays empty unless the constructor gets a non-empty title, and an empty Title means no
    /// header text is created.
    /// </summary>
    public string Title { get; } = string.Empty;

    public DialogBase(string title = null)
    {
        if (!string.IsNullOrEmpty(title))
        {
            Title = title;
        }
        // Hidden until Loaded fires SetUpPosition, so the dialog is not shown before its layout is
        // ready.
        Opacity = 0;
        DataContextChanged += (_, _) =>
        {
            if(DataContext is not null)
            {
                // Each non-null DataContext rebuilds the whole tree, so state held in the previous
                // controls is lost.
                ConstructControl();
                base.Loaded += (_, _) => SetUpPosition();
                UserControl_DimensionObservable();
                SetupPointerEventsForMovingTheControl();
                OnCreated();
                
            }
            else
            {
                // A null DataContext drops the built tree, leaving an empty control until a new
                // DataContext arrives.
                if(Content is not null)
                {
                    Content = null;
                }
            }

        };
    }

    private void UserControl_DimensionObservable()
    {
        this.GetObservable(Avalonia.Layout.Layoutable.MaxHeightProperty).Subscribe(maxHeight =>
        {
            // Positive values are copied; MaxHeight's default of infinity passes this check,
            // whereas the observers below skip infinity.
            if (MainGrid != null && maxHeight > 0)
                MainGrid.MaxHeight = maxHeight;
        });

        this.GetObservable(Avalonia.Layout.Layoutable.MaxWidthProperty).Subscribe(maxWidth =>
        {
            if (MainGrid != null && maxWidth > 0 && maxWidth != double.PositiveInfinity)
                MainGrid.MaxWidth = maxWidth;
        });

        // An unset Width is NaN, and NaN > 0 is false, so MainGrid keeps stretching until a real
        // width is set.
        this.GetObservable(Avalonia.Layout.Layoutable.WidthProperty).Subscribe(width =>
        {
            if (MainGrid != null && width > 0 && width != double.PositiveInfinity)
                MainGrid.Width = width;
        });

        this.GetObservable(Avalonia.Layout.Layoutable.MinWidthProperty).Subscribe(minWidth =>
        {
            if (MainGrid != null && minWidth > 0 && minWidth != double.PositiveInfinity)
                MainGrid.MinWidth = minWidth;
        });

        this.GetObservable(Avalonia.Layout.Layoutable.HeightProperty).Subscribe(height =>
        {
            if (MainGrid != null && height > 0 && height != double.PositiveInfinity)
                MainGrid.Height = height;
        });

    }

    private void SetUpPosition()
    {
        Opacity = 1;
    }

    private void SetupPointerEventsForMovingTheControl()
    {
        if (HeaderBorder is null)
            return;
        // Detaching first means repeated setup never stacks a second set of handlers on the
        // header.
        RemovePointerEventsFromHeader();
        HeaderBorder.PointerPressed += HeaderBorder_PointerPressed;
        HeaderBorder.PointerMoved += HeaderBorder_PointerMoved;
        HeaderBorder.PointerReleased += HeaderBorder_PointerReleased;
    }

    protected void RemovePointerEventsFromHeader()
    {
        if (HeaderBorder is null)
            return;
        HeaderBorder.PointerPressed -= HeaderBorder_PointerPressed;
        HeaderBorder.PointerMoved -= HeaderBorder_PointerMoved;
        HeaderBorder.PointerReleased -= HeaderBorder_PointerReleased;
    }

    /// <summary>
    /// Makes any other control act as a drag handle; the remove-then-add pairs keep a control from
    /// getting duplicate handlers.
    /// </summary>
    protected void AddPointerEventsForMovingToControl(Control control)
    {
        if (control is null)
            return;
        control.PointerPressed -= HeaderBorder_PointerPressed;
        control.PointerPressed += HeaderBorder_PointerPressed;
        control.PointerMoved -= HeaderBorder_PointerMoved;
        control.PointerMoved += HeaderBorder_PointerMoved;
        control.PointerReleased -= HeaderBorder_PointerReleased;
        control.PointerReleased += HeaderBorder_PointerReleased;
    }

    protected virtual void HeaderBorder_PointerReleased(object sender, PointerReleasedEventArgs e)
    {
        // Marked handled so the release that ends a drag does not also reach controls underneath.
        e.Handled = true;
    }

    protected virtual void HeaderBorder_PointerMoved(object sender, PointerEventArgs e)
    {
        // Only a left-button drag moves the dialog; a plain hover over the header does nothing.
        if (!e.GetCurrentPoint(sender as Control).Properties.IsLeftButtonPressed)
            return;
        if (sender is not Control senderControl || senderControl.Parent is null)
            return;
        e.Handled = true;
        var currentPoint = e.GetCurrentPoint(sender as Control).Position;
        // The transform is created in ConstructControl; if something replaces RenderTransform,
        // dragging silently stops.
        if (RenderTransform is not TranslateTransform transform)
            return;
        // The position is measured relative to the sender, which moves with the transform, so the
        // start point does not need updating after each step.
        var offset = currentPoint - MoveStartPoint;
        transform.X += offset.X;
        transform.Y += offset.Y;

        if (Parent is Control parent)
        {
            var controlBounds = Bounds;
            var transformedBounds = new Rect(
                controlBounds.X + transform.X,
                controlBounds.Y + transform.Y,
                controlBounds.Width,
                controlBounds.Height
            );

            var mousePos = e.GetPosition(parent);
            bool isMousePointerOutOfBounds = mousePos.X < 0 || mousePos.X > parent.Bounds.Width || mousePos.Y < 0 || mousePos.Y > parent.Bounds.Height;
            // Going more than 30 units past an edge, or moving the pointer outside the parent,
            // calls OnDragDetachRequested; the clamp below still pulls the dialog back inside.
            bool isControlOutOfBounds = transformedBounds.X < -30 || transformedBounds.Right > parent.Bounds.Width + 30 || transformedBounds.Y < -30 ||transformedBounds.Bottom > parent.Bounds.Height + 30;

            if (isMousePointerOutOfBounds || isControlOutOfBounds)
            {
                OnDragDetachRequested();
            }

            // Example: parent width 800, Bounds.X 100, width 300 and transform.X pushed to 450
            // give Right 850. The overflow is 50, so transform.X drops to 400 and the right edge
            // sits at 800; since 850 > 830, the detach hook also fired above.
            var leftOverflow = -transformedBounds.X;
            var topOverflow = -transformedBounds.Y;
            var rightOverflow = transformedBounds.Right - parent.Bounds.Width;
            var bottomOverflow = transformedBounds.Bottom - parent.Bounds.Height;

            // Left wins over right and top over bottom, so a dialog larger than its parent is
            // pinned to the top-left.
            if (leftOverflow > 0)
                transform.X += leftOverflow;
            else if (rightOverflow > 0)
                transform.X -= rightOverflow;

            if (topOverflow > 0)
                transform.Y += topOverflow;
            else if (bottomOverflow > 0)
                transform.Y -= bottomOverflow;
        }
    }

    /// <summary>
    /// Hook for subclasses; the base does nothing, and the move is still clamped inside the parent.
    /// </summary>
    protected virtual void OnDragDetachRequested()
    {
    }

    protected virtual void HeaderBorder_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        e.Handled = true;
        // Recorded in the sender's own coordinates, which HeaderBorder_PointerMoved compares
        // against.
        MoveStartPoint = e.GetCurrentPoint(sender as Control).Position;

    }

    private void ConstructControl()
    {
        // A fresh transform on every build resets any earlier drag offset.
        RenderTransform = new TranslateTransform();
        SetDialogDimensionsAndInitialPosition();
        SetupStyles();
        
        // The header row is fixed at 48, and the content row takes its height from the content.
        MainGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("48, Auto"),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
            Focusable = true,
            Background = Brushes.Transparent
        };
        ConstructHeader();
        MainGrid.Children.Add(HeaderBorder);

        ConstructContent();
        MainGrid.Children.Add(ContentBorder);

        Content = MainGrid;
    }

    private void ConstructHeader()
    {
        HeaderBorder = new Border
        {
            [Grid.RowProperty] = 0,
            CornerRadius = new CornerRadius(7, 7, 0, 0),
            Background = DialogHeaderBackgroundColor,
        };
        // Created even without a title, so AddControlToHeaderContent and
        // AddCloseButtonToHeaderContent still have a grid to add to.
        HeaderContentGrid = new Grid { Margin = HeaderContentMargin };

        if(!string.IsNullOrEmpty(Title))
        {
            PopulateHeaderContent(HeaderContentGrid);
        }

        HeaderBorder.Child = HeaderContentGrid;
    }

    protected virtual void PopulateHeaderContent(Grid headerContentGrid)
    {
        if (headerContentGrid is null)
            return;

        // Clears existing children, so calling this again removes controls added earlier through
        // AddControlToHeaderContent or the close button.
        if(headerContentGrid.Children is not null && headerContentGrid.Children.Count > 0)
            headerContentGrid.Children.Clear();

        // Column 0 stretches for the title, and column 1 sizes to fit; column 1 is the default
        // target for added header controls.
        headerContentGrid.ColumnDefinitions = new ColumnDefinitions("*,Auto");
        headerContentGrid.Margin = HeaderContentMargin;
        if (!string.IsNullOrEmpty(Title))
        {
            headerContentGrid.Children.Add(new TextBlock
            {
                Text = Title,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                FontSize = TitleFontSize,
                FontWeight = DefaultFontWeight,
                Foreground = HeaderTextBlockForeground,
                [Grid.ColumnProperty] = 0
            });

        }
        

    }

    /// <summary>
    /// Does nothing before the dialog has been built, because HeaderContentGrid is still null then.
    /// </summary>
    protected void AddControlToHeaderContent(Control control ,int columnIndex = 1)
    {
        if (HeaderContentGrid is null || control is null)
            return;
        control[Grid.ColumnProperty] = columnIndex;
        HeaderContentGrid.Children.Add(control);
    }

    protected void AddCloseButtonToHeaderContent(Action onClosePressed, int columnIndex = 1)
    {
        if (HeaderContentGrid is null)
            return;

        // The 24×24 transparent border gives a larger hit area than the 12×12 icon inside it.
        Border closeButtonContainer = new Border
        {
            Background = Brushes.Transparent,
            Width = 24,
            Height = 24,
            [Grid.ColumnProperty] = columnIndex,
            Margin = new Thickness(10, 0, 0, 0)
        };

        HeaderContentGrid.Children.Add(closeButtonContainer);

        var closeButton = new Image
        {
            Source = IconExtension.Resolve("DeleteAnalysisIcon|OnceColor-GreyLight"),
            Cursor = new Cursor(StandardCursorType.Hand),
            Width = 12,
            Height = 12,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };

        closeButtonContainer.Child = closeButton;

        // Hovering switches the icon to white, and leaving restores the light grey it was created
        // with.
        closeButtonContainer.PointerEntered += (_, _) => IconExtension.RecolorGeometryIcon(closeButton, "OnceColor-White");
        closeButtonContainer.PointerExited += (_, _) => IconExtension.RecolorGeometryIcon(closeButton, "OnceColor-GreyLight");
        closeButtonContainer.PointerPressed += (_, _) => onClosePressed(); 
    }

    private void ConstructContent()
    {
        ContentBorder = new Border
        {
            [Grid.RowProperty] = 1,
            CornerRadius = new CornerRadius(0, 0, 7, 7),
            Background = DialogContentBackgroundColor,
        };

        ContentGrid = new Grid { Margin = ContentMargin };

        // Subclass content is added before the grid is attached to ContentBorder.
        PopulateDialogContent(ContentGrid);
        ContentBorder.Child = ContentGrid;
    }

    private void SetDialogDimensionsAndInitialPosition()
    {
        SetDialogDimensions();
        SetInitialPosition();
    }
    
    protected virtual void SetInitialPosition()
    {
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Center;
    }

    protected virtual void OnCreated()
    {
    }

    /// <summary>
    /// Returns a new, unattached border each call; callers set its child and place it themselves.
    /// </summary>
    protected Border CreateCard()
    {
        return new Border
        {
            Background = CardBackground,
            CornerRadius = new CornerRadius(11),
            Padding = new Thickness(20, 20, 20, 16)
        };
    }

    protected virtual void SetupStyles()
    {
    }
    protected abstract void PopulateDialogContent(Grid contentGrid);
    protected abstract void SetDialogDimensions();
}
