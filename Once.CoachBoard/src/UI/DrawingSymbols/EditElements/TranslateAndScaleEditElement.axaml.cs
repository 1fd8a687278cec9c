/*
 * Draws the selection box and four corner handles for one or more selected drawing symbols, and
 * turns pointer drags on them into moves or resizes of those symbols. A press hit-tests the handle
 * outline paths built by SetBoundingBoxOutlinePath and records the grab offset and each selected
 * symbol's starting position. Later moves go through the PointerPosition setter, which clamps the
 * point and then either shifts every selected symbol by one shared delta, or moves or resizes a
 * single symbol through CreateBoundingBox or UpdatePosition. Handles are kept in EditElements for
 * the single-symbol box and in EditElementsList as one group per selected symbol, each built in
 * the order center, upper-left, upper-right, bottom-left, bottom-right with EditIndex 0 to 4.
 * Render draws through a Skia custom draw operation and then repositions the floating button
 * panel. Context menu items forward to view model commands or to the canvas control.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Skia;
using Avalonia.Threading;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Localization = Once.VideoAnalyser.Localization;

namespace Once.CoachBoard.UI.DrawingSymbols.EditElements;

public partial class TranslateAndScaleEditElement : DrawingSymbolEditElement
{
    /// <summary>
    /// Corner labels passed to SubtractCorner when a bounding box outline is built.
    /// </summary>
    private enum CornerType
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    /// <summary>
    /// Handle found under the pointer at the last press, or null when the press hit none. It drives
    /// IsPointerDragActive and is the element the PointerPosition setter moves.
    /// </summary>
    public DrawingSymbolEditElement SelectedEditElement;
    private readonly CoachBoardViewModel _coachBoardViewModel;
    /// <summary>
    /// Fixed at construction from the type of the edited symbol. It changes when the
    /// PointerPosition setter records previousEditElementPosition for a corner drag.
    /// </summary>
    private readonly bool isImageSymbolSelected;
    /// <summary>
    /// True from a press on a handle until release or CancelPointerDrag. While set, OnLayoutUpdated
    /// does not rebuild the handle groups underneath the drag.
    /// </summary>
    private bool isDragging;
    /// <summary>
    /// Raw pointer position at the press. With pointPositionDifference it gives the grabbed
    /// handle's starting position, from which the group-move delta is measured.
    /// </summary>
    private SKPoint dragStartPoint;
    /// <summary>
    /// Only written here; its setter exists to force a redraw on every hover.
    /// </summary>
    private SKPoint hoverPointPosition;
    /// <summary>
    /// Updated when the pointer enters the control or moves over the selection; nothing in this
    /// class reads it back.
    /// </summary>
    private SKPoint pointerEnteredPosition;

    /// <summary>
    /// Write-only so that each pointer move both stores the point and triggers a redraw in one
    /// assignment.
    /// </summary>
    private SKPoint HoverPointPosition
    {
        set
        {
            hoverPointPosition = value;
            InvalidateVisual();
        }
    }

    /// <summary>
    /// Write-only drag entry point. The value is the pointer minus the grab offset, i.e. where the
    /// grabbed handle should now sit in absolute canvas coordinates. Nothing happens when no handle
    /// was hit at the press.
    /// </summary>
    private SKPoint PointerPosition
    {
        set
        {
            if (SelectedEditElement == null)
            {
                return;
            }

            // Clamping uses the single-symbol EditElements box; with fewer than five elements
            // there the value passes through unchanged.
            SKPoint clampedValue = getClampedValueForEditElement(SelectedEditElement, value);
            // An empty range from the clamp is reported as a NaN point; the move is then
            // dropped entirely.
            if (float.IsNaN(clampedValue.X) || float.IsNaN(clampedValue.Y))
            {
                return;
            }

            // Center handle with several symbols selected: all selected symbols move together
            // instead of one handle being moved.
            if (SelectedEditElement.EditIndex == 0 && SelectedDrawingSymbols.Count > 1)
            {
                // dragStartPoint minus the grab offset is where the handle was at the press, so
                // delta is the handle's total travel since then. Example: press at (100,100) on a
                // center at (90,95) gives an offset of (10,5); pointer at (130,120) gives value
                // (120,115) and delta (30,20).
                SKPoint delta = clampedValue - (dragStartPoint - pointPositionDifference);

                // Positions are computed for every symbol first; if any result is non-finite the
                // whole move is dropped, so no symbol is moved while another is left behind.
                var validTransforms = new List<(DrawingSymbol Symbol, SKPoint NewAbsolutePosition, SKPoint NewRelativePosition)>(initialSymbolPositions.Count);
                foreach (var kvp in initialSymbolPositions)
                {
                    DrawingSymbol symbol = kvp.Key;
                    SKPoint initialPosition = kvp.Value;

                    // Delta is applied to the position captured at the press rather than to the
                    // current one, so repeated moves do not add up errors.
                    SKPoint newAbsolutePosition = new SKPoint(initialPosition.X + delta.X, initialPosition.Y + delta.Y);
                    SKPoint newRelativePosition = symbol.ConvertToRelativePoint(newAbsolutePosition);
                    
                    if (!float.IsFinite(newAbsolutePosition.X) || !float.IsFinite(newAbsolutePosition.Y) ||
                        !float.IsFinite(newRelativePosition.X) || !float.IsFinite(newRelativePosition.Y))
                    {
                        return;
                    }

                    validTransforms.Add((symbol, newAbsolutePosition, newRelativePosition));
                }

                // Second pass, reached only when every symbol got finite positions.
                foreach (var transform in validTransforms)
                {
                    DrawingSymbol symbol = transform.Symbol;
                    SKPoint newAbsolutePosition = transform.NewAbsolutePosition;
                    SKPoint newRelativePosition = transform.NewRelativePosition;

                    // UpdatePosition is skipped when the relative position did not change.
                    if (symbol.Position != newRelativePosition)
                    {
                        symbol.UpdatePosition(newRelativePosition);
                    }

                    // Notifies a containing group so it can react to its moved child.
                    symbol.ParentSymbol?.OnChildUpdated(symbol);
                    
                    // The symbol's handle group is found through its center element; its handles
                    // are then re-laid around the new center with their stored size.
                    var editElements = EditElementsList.FirstOrDefault(g => g.First().DrawingSymbol == symbol);
                    if (editElements != null) 
                    {
                        UpdateEditElementsPositions(editElements, newAbsolutePosition);
                    }

                    InvalidateVisual();
                }

                InvalidateVisual();
                return;
            }

            // Single-symbol path: the grabbed handle itself is moved to the clamped point first.
            SelectedEditElement.SetAbsolutePosition(clampedValue);

            // Center handle: the model position is updated and the single-symbol box is rebuilt
            // around the new relative position; CreateBoundingBox rebuilds here because the
            // selected element's EditIndex is 0.
            if (SelectedEditElement.EditIndex == 0)
            {
                SelectedEditElement.DrawingSymbol.ParentSymbol?.OnChildUpdated(SelectedEditElement.DrawingSymbol);
                UpdateDrawingSymbolPosition(SelectedEditElement.DrawingSymbol, clampedValue);
                CreateBoundingBox(SelectedEditElement.DrawingSymbol.ConvertToRelativePoint(clampedValue));
            }
            else
            {
                // For images the handle's position before this move is stored before it is
                // reassigned, so UpdatePosition sees the previous point.
                if (isImageSymbolSelected)
                {
                    previousEditElementPosition = new SKPoint(SelectedEditElement.Position.X, SelectedEditElement.Position.Y);
                    SelectedEditElement.Position = clampedValue;
                }
                // Corner handle: UpdatePosition moves the neighbouring corners and resizes the
                // symbol.
                UpdatePosition(SelectedEditElement);
            }

            // For other symbols the handle position is stored after the update; the center case of
            // UpdatePosition uses this value as the start of its next delta.
            if (!isImageSymbolSelected)
            {
                previousEditElementPosition = new SKPoint(SelectedEditElement.Position.X, SelectedEditElement.Position.Y);
            }

            InvalidateVisual();
        }
    }

    /// <summary>
    /// The selection is held by the canvas control. DrawingTarget has to be an SKCanvasViewControl
    /// for this getter to return.
    /// </summary>
    public ObservableCollection<DrawingSymbol>? SelectedDrawingSymbols
    {
        get
        {
            var skCanvasViewControl = DrawingTarget as SKCanvasViewControl;
            return skCanvasViewControl!.SelectedDrawingSymbols;
        }
    }

    /// <summary>
    /// Handles of the single-symbol box built by CreateBoundingBox. Update clears and rebuilds it;
    /// clamping and ContainsPoint(SKPoint) read it.
    /// </summary>
    public List<DrawingSymbolEditElement> EditElements = new List<DrawingSymbolEditElement>();
    /// <summary>
    /// Offset from the grabbed handle's position to the press point. Subtracting it from every move
    /// keeps the handle from jumping to the pointer.
    /// </summary>
    private SKPoint pointPositionDifference = new SKPoint(0, 0);
    /// <summary>
    /// One five-element handle group per selected symbol, rebuilt by
    /// CreateBoundingBoxesForSelection. Presses hit-test it, and it is drawn in preference to
    /// EditElements when not empty.
    /// </summary>
    private readonly List<List<DrawingSymbolEditElement>> EditElementsList = new();
    /// <summary>
    /// Absolute positions of all selected symbols captured at the press; emptied on release and on
    /// CancelPointerDrag.
    /// </summary>
    private readonly Dictionary<DrawingSymbol, SKPoint> initialSymbolPositions = new();
    /// <summary>
    /// Handle position before the latest move; the center case of UpdatePosition shifts the corners
    /// by the difference from it.
    /// </summary>
    private SKPoint previousEditElementPosition = SKPoint.Empty;

    /// <summary>
    /// Only loads the markup; no handlers, symbol or view model are attached, so the pointer and
    /// menu members need the other constructor.
    /// </summary>
    public TranslateAndScaleEditElement()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Wires the named controls and events, then records the symbol and view model before
    /// prepareMenuItem, which reads both.
    /// </summary>
    public TranslateAndScaleEditElement(DrawingSymbol drawingSymbol, CoachBoardViewModel boardViewModel)
    {
        InitializeComponent();
        LayoutUpdated += OnLayoutUpdated;
        PointerEntered += OnPointerEntered;
        KeyUp += TranslateAndScaleEditElement_KeyUp;

        // Controls are looked up by name; any lookup can yield null, which is why the
        // subscriptions below use null-conditional access.
        spGrids = this.FindControl<StackPanel>("spGrids");
        buttonGrid = this.FindControl<Grid>("buttonGrid");
        deleteButtonGrid = this.FindControl<Grid>("deleteButtonGrid");
        contextMenu = this.FindControl<ContextMenu>("contextMenu");
        deleteMI = this.FindControl<MenuItem>("deleteMI");
        groupMI = this.FindControl<MenuItem>("groupMI");
        ungroupMI = this.FindControl<MenuItem>("ungroupMI");
        copyMI = this.FindControl<MenuItem>("copyMI");
        moveBehindMI = this.FindControl<MenuItem>("moveBehindMI");
        moveToFrontMI = this.FindControl<MenuItem>("moveToFrontMI");
        moveForwardMI = this.FindControl<MenuItem>("moveForwardMI");
        moveBackwardMI = this.FindControl<MenuItem>("moveBackwardMI");
        currentLayerMI = this.FindControl<MenuItem>("currentLayerMI");

        // The button panels stay hidden until SetButtonPosition shows and places them.
        if (buttonGrid != null && deleteButtonGrid != null)
        {
            spGrids?.IsVisible = false;
            buttonGrid.IsVisible = false;
            deleteButtonGrid.IsVisible = false;
        }

        buttonGrid?.PointerPressed += ButtonGrid_PointerPressed;
        deleteButtonGrid?.PointerPressed += DeleteButtonGrid_PointerPressed;
        deleteMI?.PointerPressed += DeleteButtonGrid_PointerPressed;
        groupMI?.PointerPressed += GroupMI_PointerPressed;
        ungroupMI?.PointerPressed += UngroupMI_PointerPressed;
        copyMI?.PointerPressed += CopyMI_PointerPressed;
        moveToFrontMI?.PointerPressed += MoveToFrontMI_PointerPressed;
        moveBehindMI?.PointerPressed += MoveBehindMI_PointerPressed;
        moveForwardMI?.PointerPressed += MoveForwardMI_PointerPressed;
        moveBackwardMI?.PointerPressed += MoveBackwardMI_PointerPressed;

        // Must be set before prepareMenuItem, which chooses item visibility and headers from the
        // symbol type.
        DrawingSymbol = drawingSymbol;
        if (DrawingSymbol is ImageSymbol)
        {
            isImageSymbolSelected = true;
        }
        else
        {
            isImageSymbolSelected = false;
        }

        _coachBoardViewModel = boardViewModel;
        // Registers this overlay with the view model.
        CoachBoardViewModel.DSEditElement = this;

        // Image-only menu items are looked up here and wired in prepareMenuItem.
        centerImageMI = this.FindControl<MenuItem>("centerImageMI");
        fitToCanvasMI = this.FindControl<MenuItem>("fitToCanvasMI");
        fillCanvasMI = this.FindControl<MenuItem>("fillCanvasMI");
        lockAspectRationMI = this.FindControl<MenuItem>("lockAspectRationMI");

        // The view model becomes the binding context only when none was set or inherited.
        if (DataContext == null)
        {
            DataContext = _coachBoardViewModel;
        }
        prepareMenuItem();
    }
    
    #region Context menu handling

    /// <summary>
    /// Layer order items forward to the canvas control and do nothing when DrawingTarget is another
    /// type.
    /// </summary>
    private void MoveBackwardMI_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        (DrawingTarget as SKCanvasViewControl)?.MoveBackward();
    }

    private void MoveForwardMI_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        (DrawingTarget as SKCanvasViewControl)?.MoveForward();
    }

    private void MoveBehindMI_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        (DrawingTarget as SKCanvasViewControl)?.MoveBehind();
    }

    private void MoveToFrontMI_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        (DrawingTarget as SKCanvasViewControl)?.MoveToFront();
    }

    /// <summary>
    /// Marks the press handled so it does not reach the canvas, copies the selection through the
    /// view model, then hides the menu.
    /// </summary>
    private void CopyMI_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        e.Handled = true;
        CoachBoardViewModel.CopySelectedSymbolsCommand.Execute(null);
        contextMenu.IsVisible = false;
    }

    /// <summary>
    /// Runs only when the context menu was found. The lock item is shown only for image symbols,
    /// and its header is chosen from the image's current lock state; the web application uses fixed
    /// English text instead of a localized label.
    /// </summary>
    private void prepareMenuItem()
    {
        if (contextMenu is not null)
        {
            if (DrawingSymbol is ImageSymbol)
            {
                lockAspectRationMI.IsVisible = true;
            }
            else
            {
                lockAspectRationMI.IsVisible = false;
            }

            if (centerImageMI != null)
            {
                centerImageMI.PointerPressed += CenterImage_OnClick;
            }
            if (fitToCanvasMI != null)
            {
                fitToCanvasMI.PointerPressed += FitToCanvas_OnClick;
            }

            if (fillCanvasMI != null)
            {
                fillCanvasMI.PointerPressed += FillCanvas_OnClick;
            }

            if (lockAspectRationMI != null)
            {
                lockAspectRationMI.PointerPressed += LockAspectRatio_OnClick;
                // A grouped symbol takes its parent as the image; when neither is an ImageSymbol,
                // image is null and the header falls to the lock label.
                var image = DrawingSymbol.ParentSymbol != null ? DrawingSymbol.ParentSymbol as ImageSymbol : DrawingSymbol as ImageSymbol;
                if (image != null && image.LockedAspectRatio == (double)LockedAspectRatio.UnLocked)
                {
                    if (!_coachBoardViewModel.CommonViewModel.ApplicationTypeIsWeb)
                        lockAspectRationMI.Header = Localization.Labels.GetLabel("ImageSymbol_MenuItem_UnLockAspectRatio");
                    else
                        lockAspectRationMI.Header = "Unlock aspect ratio";
                }
                else
                {
                    if (!_coachBoardViewModel.CommonViewModel.ApplicationTypeIsWeb)
                        lockAspectRationMI.Header = Localization.Labels.GetLabel("ImageSymbol_MenuItem_LockAspectRatio");
                    else
                        lockAspectRationMI.Header = "Lock aspect ratio";
                }
            }
        }
    }

    /// <summary>
    /// Centers the model, then moves the selected handle to the canvas center and sets the view
    /// model position to the matching relative point. With no selected handle only the model is
    /// centered.
    /// </summary>
    private void CenterSymbol()
    {
        DrawingSymbol.CenterSymbol();

        // Center in absolute coordinates: a canvas of 1920 by 1080 gives (960,540).
        SKPoint centeredPosition = new(DrawingSymbol.CanvasSize.X / 2, DrawingSymbol.CanvasSize.Y / 2);
        DrawingSymbol.ParentSymbol?.OnChildUpdated(DrawingSymbol);
        SelectedEditElement?.SetAbsolutePosition(centeredPosition);
        SelectedEditElement?.DrawingSymbol.ParentSymbol?.OnChildUpdated(SelectedEditElement.DrawingSymbol);
        SelectedEditElement?.DrawingSymbol.ViewModel.Position = SelectedEditElement.DrawingSymbol.ConvertToRelativePoint(centeredPosition);
    }

    /// <summary>
    /// After centering, Update rebuilds the single-symbol box from the new model position before
    /// the redraw.
    /// </summary>
    private void CenterImage_OnClick(object? sender, RoutedEventArgs e)
    {
        CenterSymbol();
        contextMenu.IsVisible = false;
        Update();
        InvalidateVisual();
        e.Handled = true;
    }

    /// <summary>
    /// Centers first, then resizes; the parent is notified after the resize so it sees the final
    /// size.
    /// </summary>
    private void FillCanvas_OnClick(object? sender, RoutedEventArgs e)
    {
        CenterSymbol();
        DrawingSymbol.FillCanvas();
        DrawingSymbol.ParentSymbol?.OnChildUpdated(DrawingSymbol);
        contextMenu.IsVisible = false;
        Update();
        InvalidateVisual();
        e.Handled = true;
    }

    /// <summary>
    /// Same order as filling: center, resize to fit, notify the parent, rebuild handles, redraw.
    /// </summary>
    private void FitToCanvas_OnClick(object? sender, RoutedEventArgs e)
    {
        CenterSymbol();
        DrawingSymbol.FitToCanvas();
        DrawingSymbol.ParentSymbol?.OnChildUpdated(DrawingSymbol);
        contextMenu.IsVisible = false;
        Update();
        InvalidateVisual();
        e.Handled = true;
    }

    /// <summary>
    /// Toggles the lock of the image or its image parent and refreshes the header with the same
    /// rule as prepareMenuItem. The menu is closed only when an image was found; the event is
    /// marked handled either way.
    /// </summary>
    private void LockAspectRatio_OnClick(object? sender, RoutedEventArgs e)
    {
        var image = DrawingSymbol.ParentSymbol != null ? DrawingSymbol.ParentSymbol as ImageSymbol : DrawingSymbol as ImageSymbol;
        if (image != null)
        {
            if (image.LockedAspectRatio == (double)LockedAspectRatio.UnLocked)
            {
                image.LockedAspectRatio = (double)LockedAspectRatio.Locked;
            }
            else
            {
                image.LockedAspectRatio = (double)LockedAspectRatio.UnLocked;
            }

            if (image.LockedAspectRatio == (double)LockedAspectRatio.UnLocked)
            {
                if (!_coachBoardViewModel.CommonViewModel.ApplicationTypeIsWeb)
                    lockAspectRationMI.Header = Localization.Labels.GetLabel("ImageSymbol_MenuItem_UnLockAspectRatio");
                else
                    lockAspectRationMI.Header = "Unlock aspect ratio";
            }
            else
            {
                if (!_coachBoardViewModel.CommonViewModel.ApplicationTypeIsWeb)
                    lockAspectRationMI.Header = Localization.Labels.GetLabel("ImageSymbol_MenuItem_LockAspectRatio");
                else
                    lockAspectRationMI.Header = "Lock aspect ratio";
            }

            contextMenu.IsVisible = false;
            Update();
            InvalidateVisual();
        }
        e.Handled = true;
    }

    /// <summary>
    /// The group is dissolved at once; the menu is hidden on a later dispatcher turn after a 10 ms
    /// delay.
    /// </summary>
    private void UngroupMI_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        CoachBoardViewModel.UngroupSelectedElementsCommand.Execute(null);
        Dispatcher.UIThread.Post(async () =>
        {
            await Task.Delay(10);
            contextMenu.IsVisible = false;
            e.Handled = true;
        });
    }

    /// <summary>
    /// The menu is hidden before the command runs, and the button panel is re-placed afterwards for
    /// the new selection.
    /// </summary>
    private void GroupMI_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        contextMenu.IsVisible = false;
        CoachBoardViewModel.GroupSelectedElementsCommand.Execute(null);
        e.Handled = true;
        SetButtonPosition();
    }

    /// <summary>
    /// Escape closes the context menu through the view model command.
    /// </summary>
    private void TranslateAndScaleEditElement_KeyUp(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            CoachBoardViewModel.CloseContextMenu.Execute(null);
            e.Handled = true;
        }
    }

    private CoachBoardViewModel CoachBoardViewModel
    {
        get
        {
            return _coachBoardViewModel;
        }
    }

    /// <summary>
    /// Marked handled first so the canvas does not also process the press. It finishes the active
    /// tool, clears the selection and sidebar, then after 100 ms switches the toolbar back to the
    /// selection tool with no selected symbol.
    /// </summary>
    private void ButtonGrid_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        e.Handled = true;

        var skCanvasViewControl = (SKCanvasViewControl?)DrawingTarget;
        var currentDrawingTool = skCanvasViewControl?.CurrentDrawingTool;
        currentDrawingTool?.Finish();

        if (CoachBoardViewModel != null)
        {
            CoachBoardViewModel.SelectedDrawingSymbol = null;
        }

        SelectedDrawingSymbols?.Clear();
        CoachBoardViewModel?.CoachBoardView?.SetSidebarContext(CoachBoardViewModel.SidebarContextType.Selection, false, false);
        CoachBoardViewModel?.CoachBoardView?.AutoCloseSidebar();

        Dispatcher.UIThread.Post(async () =>
        {
            await Task.Delay(100);
            DrawingTarget?.SetToolbarTool("Selection");
            DrawingTarget?.SetSelectedDrawingSymbol(null);
            CoachBoardViewModel?.ToggleDrawingToolCommand.Execute("Selection");
        });
    }
    #endregion Context menu handling

    /// <summary>
    /// Loads this control's markup; must run before any FindControl lookup.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
    #region Delete Button Handling and Methods

    /// <summary>
    /// Deletes through the view model, then finishes the active tool and hides the menu.
    /// </summary>
    private void DeleteButtonGrid_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        e.Handled = true;
        CoachBoardViewModel.DeleteSymbolCommand.Execute(null);
        DrawingTool? dt = ((SKCanvasViewControl)DrawingTarget)?.CurrentDrawingTool;
        if (dt != null)
        {
            dt.Finish();
        }
        contextMenu.IsVisible = false;
    }
    #endregion
    #region Pointer Events
    /// <summary>
    /// Coordinates are absolute canvas points; NaN or infinite values are replaced by 0. A drag is
    /// applied only while the canvas reports the pointer as pressed, using the pointer minus the
    /// grab offset. The hover test then sets the canvas symbolFound flag and a move cursor over the
    /// selection.
    /// </summary>
    public override void OnPointerMoved(double x, double y)
    {
        if (double.IsNaN(x) || double.IsInfinity(x)) x = 0;
        if (double.IsNaN(y) || double.IsInfinity(y)) y = 0;

        SKPoint pointerPosition = new((float)x, (float)y);
        HoverPointPosition = pointerPosition;
        Cursor = new Cursor(StandardCursorType.Arrow);

        if((DrawingTarget as SKCanvasViewControl).IsPointerPressed)
        {
            PointerPosition = new(pointerPosition.X - pointPositionDifference.X, pointerPosition.Y - pointPositionDifference.Y);
        }

        bool symbolFound = false;
        // Hover is tested against the most recently selected symbol, or against this overlay's own
        // symbol when nothing is selected.
        DrawingSymbol groupContext = SelectedDrawingSymbols == null || SelectedDrawingSymbols.Count == 0
            ? DrawingSymbol
            : SelectedDrawingSymbols.LastOrDefault();

        if (groupContext != null)
        {
            // ContainsPoint on the symbol takes a relative point, so the pointer is converted
            // first.
            SKPoint groupRelativePoint = groupContext.ConvertToRelativePoint(pointerPosition);
            if (groupContext.ContainsPoint(groupRelativePoint, false))
            {
                symbolFound = true;
            }
        }

        (DrawingTarget as SKCanvasViewControl).symbolFound = symbolFound;

        if ((DrawingTarget as SKCanvasViewControl).symbolFound)
        {
            pointerEnteredPosition = pointerPosition;
            Cursor = new Cursor(StandardCursorType.SizeAll);
        }
        else
        {
            (DrawingTarget as SKCanvasViewControl).symbolFound = false;
            Cursor = new Cursor(StandardCursorType.Arrow);
        }
    }

    /// <summary>
    /// Position relative to this control, converted to a Skia point.
    /// </summary>
    private void OnPointerEntered(object? sender, PointerEventArgs e)
    {
        pointerEnteredPosition = e.GetPosition(this).ToSKPoint();
    }

    /// <summary>
    /// Ends the drag and drops the captured positions. SelectedEditElement is kept, so
    /// IsPointerDragActive stays true until the next press or CancelPointerDrag.
    /// </summary>
    public override void OnPointerReleased(double x, double y)
    {
        if (double.IsNaN(x) || double.IsInfinity(x)) x = 0;
        if (double.IsNaN(y) || double.IsInfinity(y)) y = 0;

        isDragging = false;
        initialSymbolPositions.Clear();
        (DrawingTarget as SKCanvasViewControl).IsPointerPressed = false;
    }


    /// <summary>
    /// Marks the canvas pressed, builds handle groups if none exist yet and hit-tests every handle
    /// of every group. The break leaves only the inner loop, so when handles of several groups
    /// contain the point, the last group scanned wins.
    /// </summary>
    public override void OnPointerPressed(double x, double y)
    {
        if (double.IsNaN(x) || double.IsInfinity(x)) x = 0;
        if (double.IsNaN(y) || double.IsInfinity(y)) y = 0;

        var skCanvasViewControl = (SKCanvasViewControl)DrawingTarget;
        skCanvasViewControl.IsPointerPressed = true;

        SelectedEditElement = null;
        SKPoint pointerPosition = new((float)x, (float)y);

        if (SelectedDrawingSymbols!.Count > 0 && !EditElementsList.Any())
        {
            CreateBoundingBoxesForSelection();
        }

        if (SelectedDrawingSymbols.Count > 0)
        {
            foreach (List<DrawingSymbolEditElement> editElements in EditElementsList)
            {
                foreach (DrawingSymbolEditElement editElement in editElements)
                {
                    if (ContainsPoint(pointerPosition, editElement))
                    {
                        SelectedEditElement = editElement;
                        // Example: a press at (105,98) on a handle at (100,100) stores (5,-2),
                        // which every later move subtracts.
                        pointPositionDifference = new SKPoint(pointerPosition.X - editElement.Position.X, pointerPosition.Y - editElement.Position.Y);
                        break;
                    }
                }
            }
        }

        // A handle was hit: the drag starts and every selected symbol's absolute position is
        // captured; ToList iterates a snapshot of the selection.
        if (SelectedEditElement != null)
        {
            isDragging = true;
            dragStartPoint = pointerPosition;
            
            initialSymbolPositions.Clear();
            foreach (var symbol in SelectedDrawingSymbols.ToList())
            {
                initialSymbolPositions[symbol] = symbol.AbsolutePosition;
            }
        }

        // A right-button press also opens the context menu at the press point; the canvas's
        // pointer properties must be present here.
        if ((bool)skCanvasViewControl!.properties!.IsRightButtonPressed!)
        {
            OpenSymbolContextMenu(x, y);
        }

        // Every press makes this overlay's symbol the canvas's selected symbol.
        skCanvasViewControl.SelectedSymbol = DrawingSymbol;
    }
    #endregion Pointer Events

    #region Layout

    /// <summary>
    /// Handle groups are built lazily once the control has a size; a zero size or an active drag
    /// skips the rebuild.
    /// </summary>
    public void OnLayoutUpdated(object? sender, EventArgs e)
    {
        if (Bounds.Width == 0 || Bounds.Height == 0) return;
        if (isDragging) return;
        if (SelectedDrawingSymbols != null && SelectedDrawingSymbols.Count > 0 && !EditElementsList.Any())
        {
            CreateBoundingBoxesForSelection();
        }
    }
    #endregion Layout
    #region Methods
    /// <summary>
    /// Builds the five handles of the single-symbol box. A default argument, which is (0,0), means
    /// the model's Position is used. Example: center at (400,300) with absolute size 200 by 100
    /// puts the corners at (300,250), (500,250), (300,350) and (500,350).
    /// </summary>
    private void CreateBoundingBox(SKPoint currentPosition = new SKPoint())
    {
        var absoluteSize = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(DrawingSymbol.Width, DrawingSymbol.Height));
        float width = absoluteSize.X;
        float height = absoluteSize.Y;

        SKPoint size = new SKPoint(width, height);
        float originalSizeX = size.X;
        float originalSizeY = size.Y;

        // A passed (0,0) is treated the same as no argument.
        SKPoint currentLocationWithCorrection = currentPosition == new SKPoint() ? DrawingSymbol.Position : currentPosition;
        var locationInSKPoint = DrawingSymbol.ConvertToAbsolutePoint(currentLocationWithCorrection);

        // The box is rebuilt only when EditElements is empty or the center handle is selected;
        // otherwise the existing handles are left as they are.
        if ((EditElements != null && !EditElements.Any()) || (SelectedEditElement != null && SelectedEditElement.EditIndex.Equals(0)))
        {
            // The center element carries the full absolute size of the symbol as its width and
            // height.
            DrawingSymbolEditElement centerPoint = new DrawingSymbolEditElement
            {
                DrawingSymbol = DrawingSymbol,
                EditIndex = 0,
                Position = locationInSKPoint,
                Width = originalSizeX,
                Height = originalSizeY
            };

            // Corner handle size comes from a fixed relative size converted to absolute; its X
            // value is used for both width and height, so handles are square.
            DrawingSymbolEditElement upperLeft = new()
            {
                DrawingSymbol = DrawingSymbol,
                EditIndex = 1,
                Position = new SKPoint(locationInSKPoint.X - centerPoint.Width / 2f, locationInSKPoint.Y - centerPoint.Height / 2f),
                Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X
            };
            DrawingSymbolEditElement upperRight = new()
            {
                DrawingSymbol = DrawingSymbol,
                EditIndex = 2,
                Position = new SKPoint(locationInSKPoint.X + centerPoint.Width / 2f, locationInSKPoint.Y - centerPoint.Height / 2f),
                Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X
            };
            DrawingSymbolEditElement bottomLeft = new()
            {
                DrawingSymbol = DrawingSymbol,
                EditIndex = 3,
                Position = new SKPoint(locationInSKPoint.X - centerPoint.Width / 2f, locationInSKPoint.Y + centerPoint.Height / 2f),
                Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X
            };
            DrawingSymbolEditElement bottomRight = new()
            {
                DrawingSymbol = DrawingSymbol,
                EditIndex = 4,
                Position = new SKPoint(locationInSKPoint.X + centerPoint.Width / 2f, locationInSKPoint.Y + centerPoint.Height / 2f),
                Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X
            };

            // The list is replaced as a whole, and the outline path is then built on the center
            // element.
            EditElements = new List<DrawingSymbolEditElement> { centerPoint, upperLeft, upperRight, bottomLeft, bottomRight };
            SetBoundingBoxOutlinePath(ref centerPoint, EditElements);
        }
    }

    /// <summary>
    /// Builds one five-element group per selected symbol from its absolute position and size.
    /// Handle size comes from this overlay's DrawingSymbol, so every group gets the same handle
    /// size.
    /// </summary>
    private void CreateBoundingBoxesForSelection()
    {
        // Cleared first so repeated calls do not add duplicate groups.
        EditElementsList.Clear();

        foreach (var symbol in SelectedDrawingSymbols)
        {
            var absoluteSize = symbol.ConvertToAbsolutePoint(new SKPoint(symbol.Width, symbol.Height));
            float width = absoluteSize.X;
            float height = absoluteSize.Y;

            var absolutePosition = symbol.AbsolutePosition;
            DrawingSymbolEditElement centerPoint = new DrawingSymbolEditElement
            {
                DrawingSymbol = symbol,
                EditIndex = 0,
                Position = absolutePosition,
                Width = width,
                Height = height
            };

            DrawingSymbolEditElement upperLeft = new DrawingSymbolEditElement
            {
                DrawingSymbol = symbol,
                EditIndex = 1,
                Position = new SKPoint(absolutePosition.X - width / 2f, absolutePosition.Y - height / 2f),
                Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X
            };
            DrawingSymbolEditElement upperRight = new DrawingSymbolEditElement
            {
                DrawingSymbol = symbol,
                EditIndex = 2,
                Position = new SKPoint(absolutePosition.X + width / 2f, absolutePosition.Y - height / 2f),
                Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X
            };
            DrawingSymbolEditElement bottomLeft = new DrawingSymbolEditElement
            {
                DrawingSymbol = symbol,
                EditIndex = 3,
                Position = new SKPoint(absolutePosition.X - width / 2f, absolutePosition.Y + height / 2f),
                Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X
            };
            DrawingSymbolEditElement bottomRight = new DrawingSymbolEditElement
            {
                DrawingSymbol = symbol,
                EditIndex = 4,
                Position = new SKPoint(absolutePosition.X + width / 2f, absolutePosition.Y + height / 2f),
                Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X
            };

            var editElements = new List<DrawingSymbolEditElement> { centerPoint, upperLeft, upperRight, bottomLeft, bottomRight };
            EditElementsList.Add(editElements);

            SetBoundingBoxOutlinePath(ref centerPoint, editElements);
        }
    }

    /// <summary>
    /// The model stores relative coordinates, so the absolute center is converted before it is
    /// assigned.
    /// </summary>
    private void UpdateDrawingSymbolPosition(DrawingSymbol drawingSymbol, SKPoint absolutePosition)
    {
        drawingSymbol.Position = drawingSymbol.ConvertToRelativePoint(absolutePosition);
    }

    /// <summary>
    /// The size is converted with the same point conversion as positions.
    /// </summary>
    private void UpdateDrawingSymbolSize(DrawingSymbol drawingSymbol, SKPoint absoluteSize)
    {
        drawingSymbol.Size = drawingSymbol.ConvertToRelativePoint(new SKPoint(absoluteSize.X, absoluteSize.Y));
    }

    /// <summary>
    /// Limits a handle so the box cannot invert or leave the canvas. A corner must stay at least
    /// two handle widths from the adjacent corners, and its far edge stays limitOffset short of the
    /// opposite canvas edge. For example, with canvas width 1000, the upper-right corner at 500 and
    /// a handle width of 8, the upper-left X is limited to [0, 484]; with upper-right at 1000 the
    /// bound 984 is lowered to 940. When a range comes out empty, a NaN point is returned instead
    /// of a point.
    /// </summary>
    private SKPoint getClampedValueForEditElement(DrawingSymbolEditElement editElement, SKPoint value)
    {
        // Without a full single-symbol box no limits apply and the point passes through.
        if (EditElements == null || EditElements.Count < 5)
        {
            return value;
        }

        // A grouped symbol is limited by its parent's canvas size.
        SKPoint canvasSize = SelectedEditElement.DrawingSymbol.ParentSymbol != null ? SelectedEditElement.DrawingSymbol.ParentSymbol.CanvasSize : SelectedEditElement.DrawingSymbol.CanvasSize;
        DrawingSymbolEditElement upperLeft = EditElements[(int)BoundingBoxPoints.UpperLeft];
        DrawingSymbolEditElement upperRight = EditElements[(int)BoundingBoxPoints.UpperRight];
        DrawingSymbolEditElement bottomLeft = EditElements[(int)BoundingBoxPoints.BottomLeft];
        DrawingSymbolEditElement bottomRight = EditElements[(int)BoundingBoxPoints.BottomRight];

        float minX = 0;
        float maxX = 0;
        float minY = 0;
        float maxY = 0;

        int limitOffset = 60;
        switch (editElement.EditIndex)
        {
            case (int)BoundingBoxPoints.UpperLeft:
                minX = 0;
                maxX = upperRight.Position.X - (2 * upperRight.Width);
                if (maxX > canvasSize.X - limitOffset)
                {
                    maxX = canvasSize.X - limitOffset;
                }
                minY = 0;
                maxY = bottomLeft.Position.Y - (2 * bottomLeft.Height);
                if (maxY > canvasSize.Y - limitOffset)
                {
                    maxY = canvasSize.Y - limitOffset;
                }
                break;
            case (int)BoundingBoxPoints.UpperRight:
                minX = upperLeft.Position.X + (2 * upperLeft.Width);

                if (minX < limitOffset)
                {
                    minX = limitOffset;
                }
                maxX = canvasSize.X;
                minY = 0;
                maxY = bottomRight.Position.Y - (2 * bottomRight.Height);
                if (maxY > canvasSize.Y - limitOffset)
                {
                    maxY = canvasSize.Y - limitOffset;
                }
                break;
            case (int)BoundingBoxPoints.BottomLeft:
                minX = 0;
                maxX = bottomRight.Position.X - (2 * bottomRight.Width);
                if (maxX > canvasSize.X - limitOffset)
                {
                    maxX = canvasSize.X - limitOffset;
                }
                minY = upperLeft.Position.Y + (2 * upperLeft.Height);
                if (minY < limitOffset)
                {
                    minY = limitOffset;
                }
                maxY = canvasSize.Y;
                break;
            case (int)BoundingBoxPoints.BottomRight:
                minX = bottomLeft.Position.X + (2 * bottomLeft.Width);

                if (minX < limitOffset)
                {
                    minX = limitOffset;
                }
                maxX = canvasSize.X;
                minY = upperRight.Position.Y + (2 * upperRight.Height);
                if (minY < limitOffset)
                {
                    minY = limitOffset;
                }
                maxY = canvasSize.Y;
                break;
            // The center handle is kept on the board by the canvas control instead of by the
            // corner ranges.
            case (int)BoundingBoxPoints.Center:
                return SKCanvasViewControl.KeepOnBoard(editElement.DrawingSymbol, value);
        }

        // An EditIndex outside the five cases leaves all bounds at zero, which clamps the point to
        // (0,0).
        if (minX > maxX)
        {
            Trace.WriteLine($"minX > maxX: {editElement.EditIndex.ToString()} min {minX} max {maxX}");
            return new SKPoint(float.NaN, float.NaN);
        }

        if (minY > maxY)
        {
            Trace.WriteLine($"minY > maxY: {editElement.EditIndex.ToString()} min {minY} max {maxY}");
            return new SKPoint(float.NaN, float.NaN);
        }


        // Each axis is clamped on its own, so a pointer past one limit still follows along the
        // other axis.
        return new SKPoint(Math.Clamp(value.X, minX, maxX), Math.Clamp(value.Y, minY, maxY));
    }

    /// <summary>
    /// Resizes or moves the symbol from a changed handle. Its group comes from EditElementsList by
    /// symbol, falling back to EditElements. Adjacent corners follow so the box stays axis-aligned;
    /// center and size are then recomputed from the corners and written to the model. Example:
    /// upper-left moved from (300,250) to (280,230) with upper-right (500,250) and bottom-left
    /// (300,350) gives upper-right (500,230), bottom-left (280,350), center (390,290) and size 220
    /// by 120.
    /// </summary>
    public virtual void UpdatePosition(DrawingSymbolEditElement editelement)
    {
        // Keep this for resize operation because of aspect ratio
        float aspectRatio = DrawingSymbol.AspectRatio;
        var isAspectRatioLocked = DrawingSymbol is ImageSymbol ? ((ImageSymbol)DrawingSymbol).LockedAspectRatio == (double)LockedAspectRatio.UnLocked : DrawingSymbol.AspectRatioLocked;

        // The grabbed element and the element read from the group can be the same object, as in
        // the single-symbol box.
        var group = EditElementsList.FirstOrDefault(list => list[0].DrawingSymbol == editelement.DrawingSymbol) ?? EditElements;
        var upperLeft = group[(int)BoundingBoxPoints.UpperLeft];
        var upperRight = group[(int)BoundingBoxPoints.UpperRight];
        var bottomLeft = group[(int)BoundingBoxPoints.BottomLeft];
        var bottomRight = group[(int)BoundingBoxPoints.BottomRight];

        switch (editelement.EditIndex)
        {
            case (int)BoundingBoxPoints.UpperLeft:
                if (isAspectRatioLocked)
                {
                    AspectRatioLockedMove(upperLeft, upperRight, bottomLeft, bottomRight, aspectRatio);
                }
                else
                {
                    upperLeft.Position = editelement.Position;
                    upperRight.Position = new SKPoint(upperRight.Position.X, editelement.Position.Y);
                    bottomLeft.Position = new SKPoint(editelement.Position.X, bottomLeft.Position.Y);
                }
                break;

            case (int)BoundingBoxPoints.UpperRight:
                if (isAspectRatioLocked)
                {
                    AspectRatioLockedMove(upperRight, upperLeft, bottomRight, bottomLeft, aspectRatio);
                }
                else
                {
                    upperRight.Position = editelement.Position;
                    upperLeft.Position = new SKPoint(upperLeft.Position.X, editelement.Position.Y);
                    bottomRight.Position = new SKPoint(editelement.Position.X, bottomRight.Position.Y);
                }
                break;

            case (int)BoundingBoxPoints.BottomLeft:
                if (isAspectRatioLocked)
                {
                    AspectRatioLockedMove(bottomLeft, bottomRight, upperLeft, upperRight, aspectRatio);
                }
                else
                {
                    bottomLeft.Position = editelement.Position;
                    bottomRight.Position = new SKPoint(bottomRight.Position.X, editelement.Position.Y);
                    upperLeft.Position = new SKPoint(editelement.Position.X, upperLeft.Position.Y);
                }
                break;

            case (int)BoundingBoxPoints.BottomRight:
                if (isAspectRatioLocked)
                {
                    AspectRatioLockedMove(bottomRight, bottomLeft, upperRight, upperLeft, aspectRatio);
                }
                else
                {
                    bottomRight.Position = editelement.Position;
                    bottomLeft.Position = new SKPoint(bottomLeft.Position.X, editelement.Position.Y);
                    upperRight.Position = new SKPoint(editelement.Position.X, upperRight.Position.Y);
                }
                break;

            // Center handle: all four corners shift by the handle's travel since
            // previousEditElementPosition, which is then advanced, so the box moves without
            // resizing. Nothing moves while the symbol has no positive size.
            case (int)BoundingBoxPoints.Center:
                if (DrawingSymbol.Width > 0 && DrawingSymbol.Height > 0)
                {
                    var delta = new SKPoint(editelement.Position.X - previousEditElementPosition.X, editelement.Position.Y - previousEditElementPosition.Y);
                    upperLeft.Position = new SKPoint(upperLeft.Position.X + delta.X, upperLeft.Position.Y + delta.Y);
                    upperRight.Position = new SKPoint(upperRight.Position.X + delta.X, upperRight.Position.Y + delta.Y);
                    bottomLeft.Position = new SKPoint(bottomLeft.Position.X + delta.X, bottomLeft.Position.Y + delta.Y);
                    bottomRight.Position = new SKPoint(bottomRight.Position.X + delta.X, bottomRight.Position.Y + delta.Y);
                    previousEditElementPosition = editelement.Position;
                }

                break;
        }


        // The center uses the upper-left and upper-right X values and the upper-left and
        // bottom-left Y values; Math.Abs keeps the size positive if corners cross.
        SKPoint newOrigo = new((upperLeft.Position.X + upperRight.Position.X) / 2f, (upperLeft.Position.Y + bottomLeft.Position.Y) / 2f);
        SKPoint newSize = new(Math.Abs(upperRight.Position.X - upperLeft.Position.X), Math.Abs(bottomLeft.Position.Y - upperLeft.Position.Y));

        // Size is written before position, then Refresh is called on the symbol.
        UpdateDrawingSymbolSize(editelement.DrawingSymbol, newSize);
        UpdateDrawingSymbolPosition(editelement.DrawingSymbol, newOrigo);
        editelement.DrawingSymbol.Refresh();

        // The outline is rebuilt so hit-testing matches the new corners.
        DrawingSymbolEditElement? outlinePathSource = group[(int)BoundingBoxPoints.Center];
        if (outlinePathSource != null)
        {
            SetBoundingBoxOutlinePath(ref outlinePathSource, group);
        }

        // Keep the parent symbol chain consistent if applicable
        editelement.DrawingSymbol.ParentSymbol?.OnChildUpdated(editelement.DrawingSymbol);

        //Keep center point position synchronized
        group[(int)BoundingBoxPoints.Center].Position = newOrigo;
        // The center element's stored size, which UpdateEditElementsPositions reuses, changes only
        // while the symbol has a positive size.
        if (DrawingSymbol.Width > 0 && DrawingSymbol.Height > 0)
        {
            group[(int)BoundingBoxPoints.Center].Width = newSize.X;
            group[(int)BoundingBoxPoints.Center].Height = newSize.Y;
        }
    }

    /// <summary>
    /// Moves the grabbed corner while keeping width over height at aspectRatio, with staticPoint as
    /// the fixed opposite corner. Each axis proposes a matching value for the other axis, and the
    /// axis with the larger product wins. Example: static (0,0), pointer corner at (200,50), ratio
    /// 2: X proposes Y 100, Y proposes X 100; 200×100 beats 50×100, so the corner goes to (200,100)
    /// and the neighbours to (0,100) and (200,0).
    /// </summary>
    private void AspectRatioLockedMove(DrawingSymbolEditElement selectedPoint, DrawingSymbolEditElement neighbourUpDown, DrawingSymbolEditElement neighbourLeftRight, DrawingSymbolEditElement staticPoint, float aspectRatio)
    {
        var diffX = selectedPoint.Position.X - staticPoint.Position.X;
        var diffXCorrected = Math.Abs(diffX / aspectRatio);
        var diffY = selectedPoint.Position.Y - staticPoint.Position.Y;
        var diffYCorrected = Math.Abs(diffY * aspectRatio);

        // Each derived offset takes its sign from the other axis, so the box grows toward the
        // quadrant the pointer is in.
        diffXCorrected = diffY > 0 ? diffXCorrected : -diffXCorrected;
        diffYCorrected = diffX > 0 ? diffYCorrected : -diffYCorrected;

        float xToSet;
        float yToSet;
        if (Math.Abs(diffX * diffXCorrected) > Math.Abs(diffY * diffYCorrected))
        {
            xToSet = diffX;
            yToSet = diffXCorrected;
        }
        else
        {
            xToSet = diffYCorrected;
            yToSet = diffY;
        }

        // The two neighbours share one coordinate each with the static corner, which keeps the box
        // rectangular.
        selectedPoint.Position = new SKPoint(staticPoint.Position.X + xToSet, staticPoint.Position.Y + yToSet);
        neighbourUpDown.Position = new SKPoint(staticPoint.Position.X, staticPoint.Position.Y + yToSet);
        neighbourLeftRight.Position = new SKPoint(staticPoint.Position.X + xToSet, staticPoint.Position.Y);
    }

    /// <summary>
    /// The center element's outline is its rectangle with a square cut out around each corner, so a
    /// press on a corner hits only the corner handle and not the center. Groups with fewer than
    /// five elements are left without a new outline.
    /// </summary>
    private void SetBoundingBoxOutlinePath(ref DrawingSymbolEditElement boundingBox, List<DrawingSymbolEditElement> editElements)
    {
        if (editElements == null || editElements.Count < 5) return;

        // A new path is created on every call rather than edited in place.
        boundingBox.OutlinePath = new SKPath();

        // Add the central rectangle
        boundingBox.OutlinePath.AddRect(new SKRect(
            boundingBox.Position.X - boundingBox.Width / 2,
            boundingBox.Position.Y - boundingBox.Height / 2,
            boundingBox.Position.X + boundingBox.Width / 2,
            boundingBox.Position.Y + boundingBox.Height / 2));

        // Subtract corners based on the enum
        var upperLeft = editElements[(int)BoundingBoxPoints.UpperLeft];
        var upperRight = editElements[(int)BoundingBoxPoints.UpperRight];
        var bottomLeft = editElements[(int)BoundingBoxPoints.BottomLeft];
        var bottomRight = editElements[(int)BoundingBoxPoints.BottomRight];

        SubtractCorner(boundingBox.OutlinePath, upperLeft, CornerType.TopLeft);
        SubtractCorner(boundingBox.OutlinePath, upperRight, CornerType.TopRight);
        SubtractCorner(boundingBox.OutlinePath, bottomLeft, CornerType.BottomLeft);
        SubtractCorner(boundingBox.OutlinePath, bottomRight, CornerType.BottomRight);

        boundingBox.OutlinePath.Close();
    }

    /// <summary>
    /// The corner square extends the handle width on each side, so it is twice the handle size. The
    /// same square becomes the corner's own hit path and is subtracted from the box outline, with
    /// the result written back into boundingPath.
    /// </summary>
    private void SubtractCorner(SKPath boundingPath, DrawingSymbolEditElement cornerElement, CornerType type)
    {
        using SKPath cornerPath = new();

        SKRect rect = default;
        var position = cornerElement.Position;
        var width = cornerElement.Width;
        var height = cornerElement.Height;
        rect = new SKRect(
            position.X - width,
            position.Y - height,
            position.X + width,
            position.Y + height);

        cornerElement.OutlinePath = new SKPath();
        cornerElement.OutlinePath.AddRect(rect);
        cornerElement.OutlinePath.Close();

        cornerPath.AddRect(rect);
        boundingPath.Op(cornerPath, SKPathOp.Difference, boundingPath);
    }

    /// <summary>
    /// Draws on the Skia canvas. For each handle the canvas is rotated about the symbol's position
    /// when the symbol is rotated, and the box is derived from the symbol's size and position
    /// rather than from the handle positions. The center draws the box outline, corners draw small
    /// filled and outlined squares; nothing is drawn in television mode. The button panel is placed
    /// after drawing.
    /// </summary>
    private void RenderToCanvas(SKCanvas canvas)
    {
        if (DrawingSymbol == null)
            return;

        SKPaint editPointFillPaint = new()
        {
            IsAntialias = true,
            Color = new SKColor(255, 255, 255).WithAlpha(220),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 0,
        };

        // Per-symbol groups are drawn when any exist; otherwise the single-symbol box, or nothing
        // when that list is missing.
        List<List<DrawingSymbolEditElement>> lists = (EditElementsList != null && EditElementsList.Count > 0)
            ? EditElementsList
            : (EditElements == null ? new List<List<DrawingSymbolEditElement>>() : new List<List<DrawingSymbolEditElement>> { EditElements });
        foreach (List<DrawingSymbolEditElement> list in lists)
        {
            foreach (var editElement in list.ToList())
            {
                // Save and Restore use the same rotation test so every Save is matched.
                if (editElement.DrawingSymbol.ViewModel.Rotation > 0)
                {
                    canvas.Save();
                    canvas.RotateDegrees((float)editElement.DrawingSymbol.ViewModel.Rotation, editElement.DrawingSymbol.AbsolutePosition.X, editElement.DrawingSymbol.AbsolutePosition.Y);
                }

                // The scale of the symbol's inverted transformation matrix is applied to its
                // absolute size to give the drawn box size.
                var ancestorScales = editElement.DrawingSymbol.TransformationMatrix.Invert();
                SKPoint ancestorScaling = new(editElement.DrawingSymbol.AbsoluteSize.X * ancestorScales.ScaleX, editElement.DrawingSymbol.AbsoluteSize.Y * ancestorScales.ScaleY);

                float denominatorForX = 2;
                float denominatorForY = 2;

                float multiplierScaleX = 1;
                float multiplierScaleY = 1;

                if (editElement.EditIndex == 0)
                {
                    if (editElement.DrawingSymbol != null && !CoachBoardViewModel.TelevisionMode)
                    {
                        canvas.DrawRect(editElement.DrawingSymbol.AbsolutePosition.X - (float)ancestorScaling.X / (denominatorForX), editElement.DrawingSymbol.AbsolutePosition.Y - (float)ancestorScaling.Y / (denominatorForY), ancestorScaling.X * (multiplierScaleX), ancestorScaling.Y * (multiplierScaleY), editPointFillPaint);
                    }
                }
                else
                {
                    SKPaint editPointStrokePaint = new()
                    {
                        IsAntialias = true,
                        Color = new SKColor(255, 255, 255, 50),
                        Style = SKPaintStyle.StrokeAndFill,
                        StrokeWidth = 2,
                    };

                    SKPaint editPointOutlinePaint = new()
                    {
                        IsAntialias = true,
                        Color = new SKColor(255, 255, 255),
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = 0,
                    };

                    // Corner squares sit on the corners of the drawn box, so they follow rotation
                    // and scale even if the stored handle positions differ.
                    var x = editElement.DrawingSymbol.AbsolutePosition.X - (float)ancestorScaling.X / (denominatorForX);
                    var y = editElement.DrawingSymbol.AbsolutePosition.Y - (float)ancestorScaling.Y / (denominatorForY);
                    var width = (ancestorScaling.X * multiplierScaleX);
                    var height = (ancestorScaling.Y * multiplierScaleY);

                    var x1 = x + width;
                    var y1 = y + height;
                    SKPoint relativePosition;
                    switch (editElement.EditIndex)
                    {
                        case 1:
                            relativePosition = new SKPoint(x, y);
                            break;
                        case 2:
                            relativePosition = new SKPoint(x1, y);
                            break;
                        case 3:
                            relativePosition = new SKPoint(x, y1);
                            break;
                        case 4:
                            relativePosition = new SKPoint(x1, y1);
                            break;
                        default:
                            relativePosition = new SKPoint(x, y);
                            break;
                    }
                    float scale = 1f;
                    float scaledWidth = editElement.Width * scale;
                    float scaledHeight = editElement.Height * scale;

                    SKRect rect = new SKRect(
                        relativePosition.X - (scaledWidth / 2f),
                        relativePosition.Y - (scaledHeight / 2f),
                        relativePosition.X + (scaledWidth / 2f),
                        relativePosition.Y + (scaledHeight / 2f)
                    );
                    if (editElement.DrawingSymbol != null && !CoachBoardViewModel.TelevisionMode)
                    {
                        canvas.DrawRect(rect, editPointStrokePaint);
                        canvas.DrawRect(rect, editPointOutlinePaint);
                    }
                }

                // Outside television mode the button panel is made visible on a later dispatcher
                // turn, posted once per drawn element.
                if (CoachBoardViewModel.TelevisionMode == false)
                {
                    Dispatcher.UIThread.Post(async () =>
                    {
                        await Task.Delay(1);
                        spGrids.IsVisible = true;
                    });
                }

                if (editElement.DrawingSymbol.ViewModel.Rotation > 0)
                {
                    canvas.Restore();
                }
            }
        }

        SetButtonPosition();
    }

    #endregion Methods


    /// <summary>
    /// Hands RenderToCanvas to a custom draw operation over this control's bounds, so drawing
    /// happens on a Skia canvas.
    /// </summary>
    public override void Render(DrawingContext context)
    {
        context.Custom(new CustomDrawOp(Bounds, RenderToCanvas));
    }

    /// <summary>
    /// Runs after a 10 ms delay on the UI thread. The panel is shown when not in television mode,
    /// when the board view is focused or when the canvas click count is above one; otherwise it is
    /// moved off-screen.
    /// </summary>
    private void SetButtonPosition()
    {
        Dispatcher.UIThread.Post(async () =>
        {
            await Task.Delay(10);
            if (CoachBoardViewModel.TelevisionMode == false || CoachBoardViewModel.CoachBoardView.IsFocused || (DrawingTarget as SKCanvasViewControl).clickNo > 1)
            {
                if (!spGrids.IsVisible)
                {
                    spGrids.IsVisible = true!;
                }

                if (!buttonGrid.IsVisible)
                {
                    buttonGrid.IsVisible = true;
                }

                if (!deleteButtonGrid.IsVisible)
                {
                    deleteButtonGrid.IsVisible = true;
                }

                // The panel is placed for the most recently selected symbol, or this overlay's
                // symbol when nothing is selected.
                DrawingSymbol groupContext = SelectedDrawingSymbols == null || SelectedDrawingSymbols.Count == 0
                    ? DrawingSymbol
                    : SelectedDrawingSymbols.LastOrDefault();

                if (groupContext != null)
                {
                    SKRect rect = new() { Left = groupContext.AbsolutePosition.X - (groupContext.AbsoluteSize.X / 2), Top = groupContext.AbsolutePosition.Y - (groupContext.AbsoluteSize.Y / 2), Right = (groupContext.AbsolutePosition.X + (groupContext.AbsoluteSize.X / 2)), Bottom = (groupContext.AbsolutePosition.Y + (groupContext.AbsoluteSize.Y / 2)) };
                    // Default spot: left-aligned with the symbol box, 20 px below its bottom edge.
                    float x = groupContext.AbsolutePosition.X - (groupContext.AbsoluteSize.X / 2);
                    float y = (groupContext.AbsolutePosition.Y + groupContext.AbsoluteSize.Y / 2) + 20;

                    // If the box leaves the canvas, the panel moves to the opposite side and is
                    // clamped to at least 15 px from the top-left. Example: canvas height 600, box
                    // top 530 and bottom 630, panel height 40: y becomes 530 - 40 - 20 = 470.
                    if (rect.Top < 0 || rect.Right > groupContext.CanvasSize.X || rect.Left < 0 || (rect.Bottom + buttonGrid.Bounds.Height) > groupContext.CanvasSize.Y)
                    {
                        float margin = 20;
                        if (rect.Top < 0)
                            y = rect.Bottom + margin;
                        if (rect.Left < 0)
                            x = rect.Right + margin;
                        if (rect.Right > groupContext.CanvasSize.X)
                            x = rect.Left - (float)buttonGrid.Bounds.Width - margin;
                        if ((rect.Bottom + buttonGrid.Bounds.Height) > groupContext.CanvasSize.Y)
                            y = rect.Top - (float)buttonGrid.Bounds.Height - margin;
                        x = Math.Clamp(x, 15, Math.Max(15, groupContext.CanvasSize.X - (float)buttonGrid.Bounds.Width));
                        y = Math.Clamp(y, 15, Math.Max(15, groupContext.CanvasSize.Y - (float)buttonGrid.Bounds.Height));
                    }

                    spGrids.SetValue(Canvas.LeftProperty, x);
                    spGrids.SetValue(Canvas.TopProperty, y);
                }
            }
            else
            {
                // Hidden by placing it outside the visible canvas.
                spGrids.SetValue(Canvas.LeftProperty, -200d);
                spGrids.SetValue(Canvas.TopProperty, -200d);
            }
        });
    }

    /// <summary>
    /// Clearing EditElements first makes CreateBoundingBox rebuild the single-symbol box from the
    /// model position.
    /// </summary>
    public override void Update()
    {
        EditElements.Clear();
        CreateBoundingBox();
    }

    /// <summary>
    /// True while a handle remains selected; release does not clear it, the next press or
    /// CancelPointerDrag does.
    /// </summary>
    public override bool IsPointerDragActive => SelectedEditElement != null;

    public override ContextMenu? SymbolContextMenu => contextMenu;

    /// <summary>
    /// Positions the menu through the canvas control and shows the common items. For a
    /// multi-selection the image items are hidden; otherwise they keep their current visibility.
    /// Group and ungroup are shown exclusively based on whether a group is active.
    /// </summary>
    public override void OpenSymbolContextMenu(double x, double y)
    {
        SKPoint point = (DrawingTarget as SKCanvasViewControl)
            .SetContextMenuPosition(contextMenu, (float)x, (float)y, 1.5, 12d);
        Canvas.SetLeft(contextMenu, point.X);
        Canvas.SetTop(contextMenu, point.Y);

        contextMenu.IsVisible = true;
        copyMI.IsVisible = true;
        deleteMI.IsVisible = true;
        moveToFrontMI.IsVisible = true;
        moveBehindMI.IsVisible = true;
        moveBackwardMI.IsVisible = true;
        moveForwardMI.IsVisible = true;
        currentLayerMI.IsVisible = true;

        if (SelectedDrawingSymbols.Count > 1)
        {
            centerImageMI.IsVisible = false;
            fitToCanvasMI.IsVisible = false;
            fillCanvasMI.IsVisible = false;
            lockAspectRationMI.IsVisible = false;
        }

        if (!_coachBoardViewModel.CanvasViewControl!.IsGroupActive)
        {
            groupMI.IsVisible = true;
            ungroupMI.IsVisible = false;
        }
        else
        {
            ungroupMI.IsVisible = true;
            groupMI.IsVisible = false;
        }

        contextMenu.Focus();
    }

    /// <summary>
    /// Unlike release, this also drops the selected handle, but it leaves the canvas's pressed flag
    /// unchanged.
    /// </summary>
    public override void CancelPointerDrag()
    {
        isDragging = false;
        SelectedEditElement = null;
        initialSymbolPositions.Clear();
    }

    /// <summary>
    /// Moves every per-symbol group onto its symbol's current absolute position, keeping each
    /// group's stored size. Groups with fewer than five elements or without a symbol are skipped;
    /// outlines are rebuilt only when asked, otherwise hit-testing keeps the old paths.
    /// </summary>
    public override void SyncOverlayFromModel(bool rebuildOutlines)
    {
        foreach (List<DrawingSymbolEditElement> group in EditElementsList)
        {
            if (group.Count < 5)
            {
                continue;
            }

            DrawingSymbolEditElement center = group[0];
            if (center.DrawingSymbol == null)
            {
                continue;
            }

            UpdateEditElementsPositions(group, center.DrawingSymbol.AbsolutePosition);
            if (rebuildOutlines)
            {
                SetBoundingBoxOutlinePath(ref center, group);
            }
        }

        InvalidateVisual();
    }

    /// <summary>
    /// Lays the corners around center at half the center element's stored size. Only an empty list
    /// is guarded, so callers pass five-element groups. Example: center (400,300), size 200 by 100
    /// gives corners at (300,250), (500,250), (300,350) and (500,350).
    /// </summary>
    private static void UpdateEditElementsPositions(List<DrawingSymbolEditElement> editElements, SKPoint center)
    {
        if (editElements == null || editElements.Count == 0)
            return;

        var w = editElements[0].Width;
        var h = editElements[0].Height;

        editElements[0].Position = center;
        editElements[1].Position = new SKPoint(center.X - w / 2f, center.Y - h / 2f);
        editElements[2].Position = new SKPoint(center.X + w / 2f, center.Y - h / 2f);
        editElements[3].Position = new SKPoint(center.X - w / 2f, center.Y + h / 2f);
        editElements[4].Position = new SKPoint(center.X + w / 2f, center.Y + h / 2f);

    }

    /// <summary>
    /// Takes a relative point, converts it to absolute and tests only the single-symbol box, not
    /// the per-symbol groups. Returns false when that box has no elements.
    /// </summary>
    public override bool ContainsPoint(SKPoint point)
    {
        bool contains = false;
        var convertedPoint = DrawingSymbol.ConvertToAbsolutePoint(point);
        if (this.EditElements.Count == 0)
        {
            return contains;
        }

        foreach (DrawingSymbolEditElement boundingBox in this.EditElements.ToList())
        {
            if (ContainsPoint(convertedPoint, boundingBox))
            {
                contains = true;
                break;
            }
        }

        return contains;
    }

    /// <summary>
    /// Hit-testing uses each element's outline path; an element whose path has not been built never
    /// contains a point.
    /// </summary>
    private static bool ContainsPoint(SKPoint p, DrawingSymbolEditElement editElement)
    {
        bool contains = false;
        if (editElement.OutlinePath != null)
        {
            contains = editElement.OutlinePath.Contains(p.X, p.Y);
        }

        return contains;
    }
}
