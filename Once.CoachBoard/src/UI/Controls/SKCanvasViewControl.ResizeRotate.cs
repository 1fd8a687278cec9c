using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Rendering.SceneGraph;
using Avalonia.Skia;
using Avalonia.Threading;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.DrawingSymbols;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Helper;
using Once.CoachBoard.UI.Views.CoachBoard;
using System.Numerics;
using SkiaSharp;

namespace Once.CoachBoard.UI.Controls;

public partial class SKCanvasViewControl : UserControl, IDrawingTarget
{
    #region Z-Order

    /** <summary>
  * Moves the selected elements one layer forward in the z-order.
  * </summary>
  */
    public void MoveForward()
    {
        if (BoardViewModel == null)
            return;
            
        // Process selected symbols from highest z-order to lowest
        foreach (var sel in Symbols.OfType<DrawingSymbol>()
                     .Where(s => SelectedDrawingSymbols.Contains(s))
                     .OrderByDescending(s => Symbols.IndexOf(s))
                     .ToList())
        {
            // Layer 5 is the highest layer this method moves to; a symbol already there stays
            // where it is.
            if (sel.Layer < 5)
            {
                double newLayer = sel.Layer + 1;
                Symbols.Remove(sel);
                sel.Layer = newLayer;
                // The symbol is reinserted right after the last symbol whose layer is below its
                // new layer, which puts it at the bottom of its new layer; with no such symbol the
                // result is -1 and it goes to index 0.
                int index = Symbols
                                .Select((s, i) => new { s, i })
                                .Where(x => x.s != null)
                                .Where(x => x.s.Layer < newLayer)
                                .Select(x => (int?)x.i)
                                .Max() ?? -1;
                Symbols.Insert(index + 1, sel);
            }
        }
        
        // The list is reordered in place, so the drawing elements are synced before saving to
        // carry the new order into the view model.
        SyncDrawingElementsWithSymbols();
        
        BoardViewModel?.SaveChanges();
    }
    #endregion

    public SKPoint SetContextMenuPosition(ContextMenu contextMenu, double x, double y, double factorX, double factorY)
    {
        SKPoint absolutePosContextMenu = new SKPoint((float)x, (float)y);

        // Width is divided by factorX but height is multiplied by factorY, so the two factors work
        // in opposite directions when scaling the menu size.
        double contextMenuWidth = contextMenu.MaxWidth / factorX;
        double contextMenuHeight = contextMenu.MinHeight * factorY;

        double tempPosX = absolutePosContextMenu.X;
        double tempPosY = absolutePosContextMenu.Y;

        if (tempPosX + contextMenuWidth > Bounds.Width)
        {
            tempPosX = Bounds.Width - contextMenuWidth;
        }

        if (tempPosY + contextMenuHeight > Bounds.Height)
        {
            tempPosY = Bounds.Height - contextMenuHeight;
        }

        // The zero clamps run after the right and bottom clamps, so a menu larger than the bounds
        // is pinned at the top-left corner instead of going off to negative coordinates.
        if (tempPosX < 0.0)
        {
            tempPosX = 0.0;
        }

        if (tempPosY < 0.0)
        {
            tempPosY = 0.0;
        }

        return new SKPoint((float)tempPosX, (float)tempPosY);
    }
    
    public override void Render(DrawingContext context)
    {
        // Bail immediately after removal from the visual tree.
        if (_detached)
        {
            return;
        }

        // A NaN or non-positive size gives no drawable area, so no custom draw op is queued for
        // it.
        if (double.IsNaN(Bounds.Width) || double.IsNaN(Bounds.Height) || Bounds.Width <= 0 || Bounds.Height <= 0) return;
        
        context.Custom(new CustomDrawOp(new Rect(0, 0, Bounds.Width, Bounds.Height), Paint));

        // Trigger an immediate redraw if the board is playing (to follow progress without stuttering)
        if (BoardViewModel?.VideoPlayerState == Once.CoachBoard.Infrastructure.Enums.VideoPlayerState.PLAYING)
        {
            // While video plays, each render posts another redraw at Background priority, so
            // frames keep coming without starving input and layout work.
            Dispatcher.UIThread.Post(() => RequestRedraw(), DispatcherPriority.Background);
        }
    }

    private void RedrawWhole()
    {
        // Stamp the edit time before raising the flags.
        _editedAt = Stopwatch.GetTimestamp();
        Interlocked.Exchange(ref _edited, 1);
        Interlocked.Exchange(ref _passWanted, 1);
        InvalidateVisual();
    }

    // RequestRedraw is the entry point for "something on the board changed". It also repaints
    // the presentation window's canvas, resolved through the view model, so the presentation
    // window does not have to wait for an unrelated frame.
    public void RequestRedraw()
    {
        // Redraw flags and InvalidateVisual are touched only on the UI thread; calls from other
        // threads are re-posted and handled later.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => RequestRedraw());
            return;
        }

        RedrawWhole();

        // The presentation canvas is looked up first through the view model's presentation window
        // and otherwise through this control's own top level, so the lookup also works when this
        // control itself lives in the presentation window.
        var companion = BoardViewModel?.WndPresentationWindow?.PresentationGrid?.Children.FirstOrDefault()?.DataContext as CoachBoardViewModel
                        ?? (TopLevel.GetTopLevel(this) as WndPresentationWindow)?.DataContext as CoachBoardViewModel;
        var companionCanvas = companion?.CanvasViewControl;
        // The reference check keeps a control from repainting itself twice when the lookup
        // resolves back to this instance; RedrawWhole is called rather than RequestRedraw so the
        // two canvases do not bounce requests back and forth.
        if (companionCanvas is not null && !ReferenceEquals(this, companionCanvas))
        {
            companionCanvas.RedrawWhole();
        }
    }

    // Requests a render pass for animation. An edit stamp younger than 250 ms is recorded once
    // without a pass; afterwards it marks the pass as edited.
    public void RequestAnimationRedraw()
    {
        // _editedAt is read once into a local so the age check and the seen-stamp comparison below
        // use the same value even if RedrawWhole stamps a new edit in between.
        var at = _editedAt;
        var aging = Stopwatch.GetElapsedTime(at).TotalMilliseconds < 250;
        // The first animation tick that sees a given fresh stamp only records it and returns
        // without a pass; a later tick within 250 ms marks the pass as edited, and after 250 ms
        // the stamp no longer counts as an edit at all.
        if (aging && at != _editSeenByClock)
        {
            _editSeenByClock = at;
            return;
        }
        if (aging) Interlocked.Exchange(ref _edited, 1);     // genuine fresh edit
        Interlocked.Exchange(ref _passWanted, 1);
        InvalidateVisual();
    }

    /*
     * Set the current active drawing tool.
     */
    private void OnCurrentDrawingToolPropertyChanged(AvaloniaPropertyChangedEventArgs e)
    {
        // React only to changes on this instance.
        if (!ReferenceEquals(e.Sender, this)) return;

        var tool = e.NewValue as DrawingTool;
        CurrentDrawingTool = tool;
        CurrentDrawingTool?.SetTarget(this);
        currentDrawingTool = CurrentDrawingTool;
        if (tool is SelectionTool selectionTool)
        {
            selectionTool.SetSymbols(Symbols);
            // Once detached, don't re-subscribe.
            if (_detached) return;
            // Unsubscribe first so a repeated change doesn't subscribe twice.
            selectionTool.ChangeCursorEventHandler -= St_ChangeCursorEventHandler;
            selectionTool.ChangeCursorEventHandler += St_ChangeCursorEventHandler;
            _cursorSubscribedTool = selectionTool;
        }
    }

    private void OnDrawingSymbols_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach (DrawingSymbol item in e.NewItems)
                {
                    AddElement(item, false, true);
                }
                break;
                
            case NotifyCollectionChangedAction.Remove:
                foreach (DrawingSymbol item in e.OldItems)
                {
                    RemoveElement(item);
                }
                break;
                
            case NotifyCollectionChangedAction.Replace:
                break;

            case NotifyCollectionChangedAction.Reset:
                RemoveAllElements();
                break;
        }
        // If the selected element left the collection, drop the edit state.
        if (DrawingSymbols is not null && SelectedDrawingSymbol is not null && !DrawingSymbols.Contains(SelectedDrawingSymbol))
        {
            ClearEditElements();
        }
    }

    public void RemoveAllElements()
    {
        Symbols.Clear();
        RequestRedraw();
    }

    public void RemoveElement(DrawingSymbol drawingSymbol)
    {
        var itemToRemove = Symbols.FirstOrDefault(a => a == drawingSymbol);
        if (itemToRemove != null)
        {
            Symbols.Remove(itemToRemove);
        }
        
        RequestRedraw();
    }

    private void OnDrawingSymbolsPropertyChanged(AvaloniaPropertyChangedEventArgs e)
    {
        // Ignore changes on other instances.
        if (!ReferenceEquals(e.Sender, this)) return;

        // The old symbols and selection are cleared before the handlers are swapped, so nothing
        // from the previous collection stays drawn or selected.
        Symbols.Clear();
        ClearEditElements();
        SelectedDrawingSymbol = null;

        if (e.OldValue is ObservableCollection<DrawingSymbol> oldCollection)
        {
            oldCollection.CollectionChanged -= OnDrawingSymbols_CollectionChanged;
        }
            
        if (e.NewValue is ObservableCollection<DrawingSymbol> newCollection)
        {
            // A detached control does not subscribe to the collection anymore.
            if (!_detached)
            {
                // Remember the collection we subscribed to.
                _subscribedSymbolsList = newCollection;
                // Unsubscribe first so repeated changes don't stack handlers.
                newCollection.CollectionChanged -= OnDrawingSymbols_CollectionChanged;
                newCollection.CollectionChanged += OnDrawingSymbols_CollectionChanged;
            }
            foreach (DrawingSymbol newItem in newCollection)
            {
                // Existing items are added even when the control is detached; only the
                // subscription is skipped.
                AddElement(newItem, false, false);
            }
        }
    }

    public void SetFieldBitmap(SKBitmap bitmap)
    {
        Dispatcher.UIThread.VerifyAccess();

        lock (_renderSync)
        {
            // Once detached, nothing will use or free the bitmap, so drop it and
            // skip the resize report.
            if (_detached)
            {
                // Ownership of the passed bitmap moves to this control; after detach it is freed
                // here because no render pass will promote it.
                bitmap?.Dispose();
                return;
            }
            // A bitmap set earlier but not yet promoted is replaced here and freed at once, since
            // the render side never saw it.
            _pendingBitmap?.Dispose();
            _pendingBitmap = bitmap;
        }

        if (bitmap != null)
        {
            // The size event is raised outside the lock, so handlers that call back into this
            // control cannot deadlock on _renderSync.
            FieldBitmapSizeChanged?.Invoke(bitmap.Width, bitmap.Height);
        }

        fieldDirty = true;
        RequestRedraw();
    }

    private void PromotePendingBitmap()
    {
        lock (_renderSync)
        {
            // Taking the pending bitmap with Exchange means each one is promoted only once, even
            // when several passes run this method.
            var nextBitmap = Interlocked.Exchange(ref _pendingBitmap, null);
            if (nextBitmap is null)
            {
                return;
            }

            var oldBitmap = _activeBitmap;
            _activeBitmap = nextBitmap;
            fieldDirty = true;
            // Retire the old bitmap through the dispose queue instead of freeing it
            // while it may still be in use.
            _bitmapsToDispose.Enqueue(oldBitmap);
        }
    }

    private void LoadFieldBitmap()
    {
        Dispatcher.UIThread.VerifyAccess();

        if (BoardViewModel == null)
            return;

        SKBitmap bitmap = null;
        var training = BoardViewModel?.CommonViewModel?.Training;
        var lines = training?.FieldLines;

        if (lines == "custom")
        {
            if (!string.IsNullOrWhiteSpace(training?.FieldCustomImage))
                bitmap = BitmapExtensions.LoadSKBitmap(training.FieldCustomImage);
        }
        else if (lines == "none")
        {
            if (training?.SportIndex == "0" && training.FieldStripes)
                bitmap = BitmapExtensions.LoadBitmapResource(GetType(), $"Once.CoachBoard.UI.Resources.Views.Images", $"0_stripes.png");

            if (bitmap is null)
            {
                // A transparent 1554 x 874 bitmap stands in when no stripes image exists, so the
                // board still has a size to lay symbols against.
                bitmap = new SKBitmap(1554, 874, SKColorType.Bgra8888, SKAlphaType.Premul);
                bitmap.Erase(SKColors.Transparent);
            }
        }
        else if (!string.IsNullOrWhiteSpace(lines))
        {
            if (training?.FieldStripes == false)
                bitmap = BitmapExtensions.LoadBitmapResource(GetType(), $"Once.CoachBoard.UI.Resources.Views.Images", $"{lines}_flat.png");
            if (bitmap is null)
                bitmap = BitmapExtensions.LoadBitmapResource(GetType(), $"Once.CoachBoard.UI.Resources.Views.Images", $"{lines}.png");
        }

        // Every earlier path may leave bitmap null, for example on a missing custom image or
        // resource, so the "00.png" resource is the final fallback.
        bitmap ??= BitmapExtensions.LoadBitmapResource(GetType(), $"Once.CoachBoard.UI.Resources.Views.Images", $"00.png");

        if (bitmap is not null)
        {
            SetFieldBitmap(bitmap);
        }
        else
        {
            Console.WriteLine("bitmap must not be null here");
        }
    }

    private static void TryPersistFieldBitmapToPath(SKBitmap bitmap, string outputPath)
    {
        if (bitmap is null || string.IsNullOrWhiteSpace(outputPath))
        {
            return;
        }

        try
        {
            var fullDir = Path.GetDirectoryName(outputPath);
            if (string.IsNullOrWhiteSpace(fullDir))
            {
                return;
            }

            Directory.CreateDirectory(fullDir);

            using var img = SKImage.FromBitmap(bitmap);
            using var data = img.Encode(SKEncodedImageFormat.Png, 100);

            // Write via a .tmp file and rename, so an interrupted write never
            // leaves a truncated PNG behind.
            var tmpPath = outputPath + ".tmp";
            using (var fs = File.Open(tmpPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                data.SaveTo(fs);
            }
            // File.Move without overwrite throws when the target exists, so the old file is
            // deleted first; the delete and the move are two steps, not one atomic replace.
            if (File.Exists(outputPath)) File.Delete(outputPath);
            File.Move(tmpPath, outputPath);
        }
        catch
        {
            // Best-effort cache; failures are ignored.
        }
    }

    /*
     * Check whether we hit the rotation handle.
     */
    private bool TryBeginRotation(SKPoint pointer)
    {
        if ((_selectionSnapshot == null) || !_selectionSnapshot.Any())
        {
            return false;
        }

        DrawingSymbol anchor;
        SKPoint anchorCenter;

        // One selected symbol uses a single rotate handle at the selection bounds; with several,
        // each symbol's own knob is hit-tested and that symbol's position becomes the pivot.
        if (_selectionSnapshot.Count == 1)
        {
            if (!IsOnRotateHandle(pointer))
            {
                return false;
            }

            anchor = _selectionSnapshot[0];

            var tempSelBounds = GetSelectionBounds();
            anchorCenter = new SKPoint(
                tempSelBounds.MidX,
                tempSelBounds.MidY);
        }
        else if (_selectionSnapshot.Count > 1)
        {
            anchor = HitTestRotateHandle(pointer);
            if (anchor is null)
            {
                return false;
            }

            anchorCenter = anchor.AbsolutePosition;
        }
        else
        {
            return false;
        }

        _rotationAnchorSymbol = anchor;
        _rotationAnchorCenter = anchorCenter;
        _isRotating = true;
        // The starting pointer angle is kept so later moves can rotate by the angle difference
        // instead of jumping to the absolute angle.
        _lastPointerAngle = GetAngle(_rotationAnchorCenter, pointer);
        IsPointerPressed = true;
        return true;
    }

    /*
     * Returns the temporary locator position for the selected resize handle.
     * returns (drawings are centered, so some calculation with 0.5)
     *
     * -----------
     * |   1   2  |
     * |          |
     * |   3   4  |
     * -----------
     */
    public SKPoint GetResizeHandlePosition(DrawingSymbol sym, int editIndex)
    {
        var matrix = sym.TransformationMatrix;
        // The TryInvert result is ignored; with a non-invertible matrix the inverse stays at its
        // default, and the scaled size is built from that value.
        matrix.TryInvert(out SKMatrix invMatrix);
        var absoluteSize = new SKPoint(sym.AbsoluteSize.X * invMatrix.ScaleX, sym.AbsoluteSize.Y * invMatrix.ScaleY);
        float factorX = 2;
        float factorY = 2;

        float factorD1X = 1f;
        float factorD1Y = 1f;

        var absolutePos = sym.AbsolutePosition;
        var left = absolutePos.X - (absoluteSize.X / factorX);
        var top = absolutePos.Y - (absoluteSize.Y / factorY);
        var deltaX = (absoluteSize.X * factorD1X);
        var deltaY = (absoluteSize.Y * factorD1Y);
        var right = left + deltaX;
        var bottom = top + deltaY;

        SKPoint edit_pos = editIndex switch
        {
            1 => new SKPoint(left, top),                 // linke obere
            2 => new SKPoint(right, top),               // rechte obere
            3 => new SKPoint(left, bottom),                // linke untere
            4 => new SKPoint(right, bottom),               // rechte untere
            _ => new SKPoint(absolutePos.X, absolutePos.Y) // Mitte
        };

        // Corners are computed on the unrotated box and then turned about the symbol position, so
        // the handles follow the symbol's rotation.
        edit_pos = RotatePoint(edit_pos, absolutePos, (float)sym.ViewModel.Rotation);

        return edit_pos;
    }

    /*
     * Check whether we hit one of the resize handles.
     */
    public (DrawingSymbol, int)? HitTestResizeHandle(SKPoint pointer)
    {
        foreach (var sel in _selectionSnapshot)
        {
            if (sel.IsResizable && !sel.IsLineSymbol && sel is not TextSymbol)
            {
                for (int i = 1; i <= 4; i++)
                {
                    var edit_pos = GetResizeHandlePosition(sel, i);

                    // A handle is hit inside a 20 x 20 square around it; the first symbol and
                    // corner that match win, with no nearest-handle choice.
                    if ((Math.Abs(pointer.X - edit_pos.X) <= 10.0) && (Math.Abs(pointer.Y - edit_pos.Y) <= 10.0))
                    {
                        return (sel, i);
                    }
                }
            }
        }

        return default((DrawingSymbol, int)?);
    }

    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        base.OnPointerWheelChanged(e);

        var delta = e.Delta.Y;

        PerformWheelResize((float)delta);
        e.Handled = true;
    }

    private void PerformWheelResize(float delta)
    {
        if (delta == 0f || !_selectionSnapshot.Any())
        {
            return;
        }

        // Normalize the stored sizes before scaling them.
        NormalizeSelectedSymbolCanvasSizes();

        // The snapshot is taken before any size changes, because later frames are updated from the
        // old values.
        var selectionValues = SnapshotSelectionForLaterFrames();

        float perStepLimitFactor = 1.05f;

        // Each wheel notch scales by 5 percent: up by 1.05, down by 1/1.05 (about 0.952), so one
        // notch up and one down return to the start size.
        float factor = delta > 0 ? perStepLimitFactor : 1f / perStepLimitFactor;

        // Clamp the whole selection against the board once, so it scales as one unit.
        foreach (var sym in _selectionSnapshot)
        {
            if (!sym.IsResizable || sym is TextSymbol)
                continue;
            var visualPaths = (sym.Children != null && sym.Children.Count > 0)
                ? sym.Children
                : new List<DrawingSymbol> { sym };
            foreach (var child in visualPaths)
                factor = Math.Min(factor, MaxScaleOnBoard(child, child.AbsoluteSize));
        }

        foreach (var sym in _selectionSnapshot)
        {
            if (!sym.IsResizable)
                continue;

            // Grouped symbols scale their children and not the parent, matching the clamp above,
            // which also checks the children.
            if (sym.Children != null && sym.Children.Count > 0)
            {
                foreach (var child in sym.Children)
                {
                    child.IsAutoFontSize = true;
                    var childSize = child.AbsoluteSize;
                    child.AbsoluteSize = new SKPoint(childSize.X * factor, childSize.Y * factor);
                }
                continue;
            }

            sym.IsAutoFontSize = true;
            var size = sym.AbsoluteSize;
            sym.AbsoluteSize = new SKPoint(size.X * factor, size.Y * factor);
        }

        NotifyCommittedMutation();

        // Keep frames we never visit current (see CoachBoardViewModel.PushChangeToLaterFrames).
        BoardViewModel?.PushChangeToLaterFrames(selectionValues);
    }

    // Pre-mutation snapshot of the selection for
    // CoachBoardViewModel.PushChangeToLaterFrames. Call BEFORE changing the symbols.
    private Dictionary<DBDrawingElement, Dictionary<string, object>> SnapshotSelectionForLaterFrames()
    {
        var snapped = new Dictionary<DBDrawingElement, Dictionary<string, object>>();
        foreach (var symbol in _selectionSnapshot)
        {
            if (symbol?.Element?.Properties is null || snapped.ContainsKey(symbol.Element))
            {
                continue;
            }
            // The first snapshot per element wins.
            snapped[symbol.Element] = CoachBoardViewModel.SnapshotForLaterFrames(symbol.Element);
        }

        return snapped;
    }

    /*
     * Called on pointer pressed: if a resize handle was hit, stash the start state
     * (pointer + the size of every selected resizable symbol at that moment).
     */
    private bool TryBeginResize(SKPoint pointer)
    {
        if (HitTestResizeHandle(pointer) is null)
        {
            return false;
        }

        _isResizing = true;
        _resizeStartPointer = pointer;
        _resizeStartSizes = new Dictionary<DrawingSymbol, SKPoint>();
        _resizeStartPositions = new Dictionary<DrawingSymbol, SKPoint>();
        // Start sizes are recorded here so each motion step scales from them, not from the
        // previous step, and rounding errors do not add up over a drag.
        _resizeStartValues = SnapshotSelectionForLaterFrames();

        foreach (var sym in _selectionSnapshot)
        {
            _resizeStartSizes[sym] = sym.AbsoluteSize;
            _resizeStartPositions[sym] = sym.AbsolutePosition;
        }

        IsPointerPressed = true;
        return true;
    }

    /*
     * Called during motion: scale every selected resizable symbol by the ratio of the
     * current pointer distance from the selection center to the distance at drag start.
     */
    private void PerformResize(SKPoint pointer)
    {
        if (!_selectionSnapshot.Any())
        {
            return;
        }

        var selBounds = GetSelectionBounds();
        var center = new SKPoint(selBounds.MidX, selBounds.MidY);

        var startDistance = SKPoint.Distance(center, _resizeStartPointer);
        var currentDistance = SKPoint.Distance(center, pointer);

        // pointer too close to the selection center → avoid jitter / division issues
        if (startDistance <= 0.1f)
        {
            return;
        }

        // Example: starting 40 from the center and now 60 away gives factor 1.5, so a 100 x 60
        // start size becomes 150 x 90.
        var factor = currentDistance / startDistance;

        if (!float.IsFinite(factor) || factor <= 0f)
        {
            return;
        }

        // Normalize the stored sizes before scaling them.
        NormalizeSelectedSymbolCanvasSizes();

        // Clamp the group factor so the resized selection (which may contain
        // formations) always stays fully on the board; min keeps the relative
        // proportions intact.
        foreach (var sym in _selectionSnapshot)
        {
            if (!sym.IsResizable || sym is TextSymbol)
                continue;
            factor = Math.Min(factor, MaxScaleOnBoard(sym, _resizeStartSizes[sym]));
        }

        foreach (var sym in _selectionSnapshot)
        {
            if (!sym.IsResizable)
                continue;

            var startSize = _resizeStartSizes[sym];

            sym.AbsoluteSize = new SKPoint(
                startSize.X * factor,
                startSize.Y * factor);
        }
    }

    /*
     * Hit-test the rotation knob. Returns the symbol whose knob the pointer is on,
     * or null if none. The knob sits above the symbol's center and rotates with
     * it. If several knobs are hit, the nearest one wins.
     */
    public DrawingSymbol HitTestRotateHandle(SKPoint pointer)
    {
        const float border = 18f;
        DrawingSymbol best = null;
        float bestDist = float.MaxValue;

        foreach (var sym in _selectionSnapshot)
        {
            if (sym.IsLineSymbol)
                continue;

            var center = sym.AbsolutePosition;
            var knob = GetRotateHandleRadius(sym);
            // knob direction in symbol-local coords is straight up, i.e. -Y in Skia
            // (y-down) canvas space, same convention as the resize handles
            var localTarget = new SKPoint(center.X, center.Y - knob);

            // rotate the knob position by the symbol's rotation to get its
            // center in canvas space
            var target = RotatePoint(localTarget, center, (float)sym.ViewModel.Rotation);

            var dx = pointer.X - target.X;
            var dy = pointer.Y - target.Y;
            // Squared distances are compared against 18 squared (324), so no square root is
            // needed; among several knobs within range, the closest one wins.
            var dist = dx * dx + dy * dy;

            if (dist <= border * border && dist < bestDist)
            {
                best = sym;
                bestDist = dist;
            }
        }

        return best;
    }

    /*
     * Rotates point p around center by the given degrees.
     */
    private static SKPoint RotatePoint(SKPoint p, SKPoint center, float degrees)
    {
        // With Skia's y-down axes, positive degrees turn clockwise on screen; for example (10, 0)
        // around the origin at 90 degrees becomes (0, 10).
        float radians = degrees * MathF.PI / 180.0f;
        float cos = MathF.Cos(radians);
        float sin = MathF.Sin(radians);

        float dx = p.X - center.X;
        float dy = p.Y - center.Y;

        return new SKPoint(
            center.X + (dx * cos - dy * sin),
            center.Y + (dx * sin + dy * cos));
    }

    private Point ClampToBoard(Point p)
    {
        // Math.Max guards the upper limit, since Math.Clamp throws when max is below min, for
        // example with negative bounds.
        return new Point(
            Math.Clamp(p.X, 0d, Math.Max(0d, Bounds.Width)),
            Math.Clamp(p.Y, 0d, Math.Max(0d, Bounds.Height)));
    }
}
