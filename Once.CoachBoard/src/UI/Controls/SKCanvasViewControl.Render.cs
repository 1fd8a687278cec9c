using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Renderers;
using Once.CoachBoard.Fields;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using SkiaSharp;

namespace Once.CoachBoard.UI.Controls;

// The render pass and the board-bounds helpers of the board canvas.
public partial class SKCanvasViewControl : UserControl, IDrawingTarget
{
    /// <summary>Distance from a symbol's outline to its rotate knob, in canvas pixels.</summary>
    private const float RotateHandleGap = 22f;
    private const float RotateKnobRadius = 9f;

    /// <summary>
    /// The render pass, handed to CustomDrawOp by Render. A full pass draws field, markings,
    /// movement traces, symbols, drag ghost, the tool's overlay and the multi-selection handles into
    /// tmpCanvas; while the animation plays DrawAnimationStep updates only the animated symbols.
    /// The result is kept as _shown and copied onto the leased canvas, so passes that nothing asked
    /// for (_passWanted) reuse the last picture.
    /// </summary>
    private void Paint(SKCanvas canvas)
    {
        long t0 = PaintLog.On ? Stopwatch.GetTimestamp() : 0;
        lock (_renderSync)
        {
            if (_detached)
            {
                return;
            }

            PromotePendingBitmap();
            var field = _activeBitmap;

            int w = (int)Math.Ceiling(Bounds.Width);
            int h = (int)Math.Ceiling(Bounds.Height);
            if (w <= 0 || h <= 0)
            {
                return;
            }

            if (tmpBitmap == null || tmpBitmap.Width != w || tmpBitmap.Height != h)
            {
                tmpCanvas?.Dispose();
                if (tmpBitmap != null)
                {
                    _bitmapsToDispose.Enqueue(tmpBitmap);
                }
                tmpBitmap = new SKBitmap(new SKImageInfo(w, h, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
                tmpCanvas = new SKCanvas(tmpBitmap);
                fieldDirty = true;
            }

            if (fieldDirty)
            {
                fieldDestRect = field != null ? FitInto(field.Width, field.Height, w, h) : SKRect.Create(w, h);
                fieldDirty = false;
                DropLayers();
                Interlocked.Exchange(ref _passWanted, 1);
            }

            if (Interlocked.Exchange(ref _passWanted, 0) == 1 || _shown == null)
            {
                bool stepped = IsAnimationPlaying && field != null && DrawAnimationStep(field, w, h);
                if (!stepped)
                {
                    DropLayers();
                    tmpCanvas.SetMatrix(SKMatrix.Identity);
                    tmpCanvas.Clear(SKColors.Transparent);
                    if (field != null)
                    {
                        tmpCanvas.DrawBitmap(field, fieldDestRect);
                        DrawFieldMarkings(tmpCanvas, fieldDestRect, FieldRenderer.PickLineColor(field));
                    }
                    DrawMovementTraces(tmpCanvas);
                    Renderer.RenderToCanvas(tmpCanvas, null, Symbols.Cast<IDrawingSymbol>().ToList(), AnimationFrame, currentDrawingTool);
                    DrawDragGhost(tmpCanvas);
                    tmpCanvas.SetMatrix(SKMatrix.Identity);
                    currentDrawingTool?.OnDraw(tmpCanvas);
                    tmpCanvas.SetMatrix(SKMatrix.Identity);
                    DrawSelectionHandles(tmpCanvas);
                }
                Interlocked.Exchange(ref _edited, 0);
                _shown?.Dispose();
                _shown = SKImage.FromBitmap(tmpBitmap);
            }

            canvas.DrawImage(_shown, 0, 0);
            CleanupBitmaps();
        }

        if (PaintLog.On) PaintLog.Add("paint", t0);
    }

    /// <summary>The largest rect of the bitmap's aspect ratio centred in w × h.</summary>
    private static SKRect FitInto(int bitmapWidth, int bitmapHeight, int w, int h)
    {
        if (bitmapWidth <= 0 || bitmapHeight <= 0)
        {
            return SKRect.Create(w, h);
        }
        float scale = Math.Min((float)w / bitmapWidth, (float)h / bitmapHeight);
        float dw = bitmapWidth * scale;
        float dh = bitmapHeight * scale;
        return SKRect.Create((w - dw) / 2f, (h - dh) / 2f, dw, dh);
    }

    /// <summary>
    /// With several symbols selected, the canvas draws their corner handles (HitTestResizeHandle)
    /// and rotate knobs (HitTestRotateHandle); a single selection gets them from its edit element.
    /// </summary>
    private void DrawSelectionHandles(SKCanvas canvas)
    {
        if (_selectionSnapshot == null || _selectionSnapshot.Count < 2)
        {
            return;
        }

        using var fill = new SKPaint { IsAntialias = true, Color = SKColors.White.WithAlpha(220), Style = SKPaintStyle.Fill };
        using var stroke = new SKPaint { IsAntialias = true, Color = new SKColor(0x1D, 0xAD, 0x6F), Style = SKPaintStyle.Stroke, StrokeWidth = 2 };
        foreach (var sym in _selectionSnapshot)
        {
            if (sym.IsResizable && !sym.IsLineSymbol && sym is not TextSymbol)
            {
                for (int i = 1; i <= 4; i++)
                {
                    var p = GetResizeHandlePosition(sym, i);
                    var r = SKRect.Create(p.X - 5, p.Y - 5, 10, 10);
                    canvas.DrawRect(r, fill);
                    canvas.DrawRect(r, stroke);
                }
            }

            if (!sym.IsLineSymbol)
            {
                var center = sym.AbsolutePosition;
                canvas.Save();
                canvas.RotateDegrees((float)sym.ViewModel.Rotation, center.X, center.Y);
                DrawRotateHandle(canvas, center, GetRotateHandleRadius(sym), _selectionRotation, false);
                canvas.Restore();
            }
        }
    }

    /// <summary>Disposes the bitmaps retired since the last pass (the queue may hold nulls).</summary>
    private void CleanupBitmaps()
    {
        while (_bitmapsToDispose.TryDequeue(out var bitmap))
        {
            bitmap?.Dispose();
        }
    }

    /// <summary>Drops the animation layer cache built by DrawAnimationStep.</summary>
    private void DropLayers()
    {
        if (_layers != null)
        {
            foreach (var layer in _layers)
            {
                layer.bitmap?.Dispose();
            }
        }
        _layers = null;
        _layeredSymbols = null;
        _animatedBoxes = null;
    }

    /// <summary>The field layout changed (e.g. the presentation window resized the board): recompute and redraw.</summary>
    public void InvalidateFieldLayout()
    {
        fieldDirty = true;
        RequestRedraw();
    }

    /// <summary>Reloads the field bitmap after the training's field settings changed.</summary>
    public void RefreshField()
    {
        LoadFieldBitmap();
    }

    /// <summary>Union of the canvas-pixel bounds of the selected symbols.</summary>
    private SKRect GetSelectionBounds()
    {
        var bounds = SKRect.Empty;
        foreach (var sym in _selectionSnapshot)
        {
            var r = AbsoluteBounds(sym, sym.AbsolutePosition);
            bounds = bounds.IsEmpty ? r : SKRect.Union(bounds, r);
        }
        return bounds;
    }

    private static SKRect AbsoluteBounds(DrawingSymbol sym, SKPoint center)
    {
        var size = sym.AbsoluteSize;
        return new SKRect(center.X - Math.Abs(size.X) / 2f, center.Y - Math.Abs(size.Y) / 2f,
            center.X + Math.Abs(size.X) / 2f, center.Y + Math.Abs(size.Y) / 2f);
    }

    /// <summary>Angle of p around center in degrees (Skia's y-down axes, so clockwise is positive).</summary>
    private static float GetAngle(SKPoint center, SKPoint p)
    {
        return (float)(Math.Atan2(p.Y - center.Y, p.X - center.X) * 180.0 / Math.PI);
    }

    /// <summary>Wraps an angle difference into (-180, 180], so a drag across ±180° does not spin the symbol.</summary>
    private static float NormalizeAngleDelta(float delta)
    {
        delta %= 360f;
        if (delta > 180f) delta -= 360f;
        if (delta <= -180f) delta += 360f;
        return delta;
    }

    /// <summary>
    /// The largest factor that keeps sym, scaled from startSize about its position, inside its board.
    /// </summary>
    private float MaxScaleOnBoard(DrawingSymbol sym, SKPoint startSize)
    {
        var board = sym.CanvasSize;
        if (board.X <= 0 || board.Y <= 0)
        {
            return float.MaxValue;
        }
        var pos = sym.AbsolutePosition;
        float max = float.MaxValue;
        if (Math.Abs(startSize.X) > 0)
        {
            max = Math.Min(max, 2f * Math.Min(pos.X, board.X - pos.X) / Math.Abs(startSize.X));
        }
        if (Math.Abs(startSize.Y) > 0)
        {
            max = Math.Min(max, 2f * Math.Min(pos.Y, board.Y - pos.Y) / Math.Abs(startSize.Y));
        }
        return Math.Max(max, 0f);
    }

    /// <summary>After a drawing tool's gesture, moves the symbols it added back onto the board.</summary>
    private void KeepNewSymbolsOnBoard()
    {
        var before = _symbolsBeforeGesture;
        if (before == null)
        {
            return;
        }
        foreach (var sym in Symbols)
        {
            if (before.Contains(sym) || sym.IsLineSymbol)
            {
                continue;
            }
            var kept = KeepOnBoard(sym, sym.AbsolutePosition);
            if (kept != sym.AbsolutePosition)
            {
                sym.Position = sym.ConvertToRelativePoint(kept);
            }
        }
    }

    /// <summary>Clamps a symbol's centre so the whole symbol stays on its board.</summary>
    public static SKPoint KeepOnBoard(DrawingSymbol symbol, SKPoint absolutePosition)
    {
        var board = symbol.CanvasSize;
        if (board.X <= 0 || board.Y <= 0)
        {
            return absolutePosition;
        }
        float halfW = Math.Min(Math.Abs(symbol.AbsoluteSize.X) / 2f, board.X / 2f);
        float halfH = Math.Min(Math.Abs(symbol.AbsoluteSize.Y) / 2f, board.Y / 2f);
        return new SKPoint(
            Math.Clamp(absolutePosition.X, halfW, board.X - halfW),
            Math.Clamp(absolutePosition.Y, halfH, board.Y - halfH));
    }

    /// <summary>Clamps a single point onto the symbol's board.</summary>
    public static SKPoint KeepPointOnBoard(DrawingSymbol symbol, SKPoint absolutePosition)
    {
        var board = symbol.CanvasSize;
        if (board.X <= 0 || board.Y <= 0)
        {
            return absolutePosition;
        }
        return new SKPoint(Math.Clamp(absolutePosition.X, 0, board.X), Math.Clamp(absolutePosition.Y, 0, board.Y));
    }

    /// <summary>
    /// Reduces a shared move so that no symbol, moved from its start position, leaves its board.
    /// With an empty move the result is the shift that brings the symbols back onto the board,
    /// SKPoint.Empty when none is needed.
    /// </summary>
    public static SKPoint KeepMoveOnBoard(IEnumerable<KeyValuePair<DrawingSymbol, SKPoint>> startPositions, SKPoint move)
    {
        float dx = move.X;
        float dy = move.Y;
        foreach (var (symbol, start) in startPositions)
        {
            var target = new SKPoint(start.X + dx, start.Y + dy);
            var kept = KeepOnBoard(symbol, target);
            dx += kept.X - target.X;
            dy += kept.Y - target.Y;
        }
        return new SKPoint(dx, dy);
    }

    /// <summary>Whether the pointer is on the rotate knob of the single selected symbol.</summary>
    public bool IsOnRotateHandle(SKPoint pointer)
    {
        return _selectionSnapshot != null && _selectionSnapshot.Count == 1 && HitTestRotateHandle(pointer) != null;
    }

    /// <summary>Distance from a symbol's centre to its rotate knob.</summary>
    public float GetRotateHandleRadius(DrawingSymbol sym)
    {
        var size = sym.AbsoluteSize;
        return Math.Max(Math.Abs(size.X), Math.Abs(size.Y)) / 2f + RotateHandleGap;
    }

    /// <summary>
    /// Draws the rotate knob straight above center (callers rotate the canvas with the symbol): a
    /// line from the symbol to a ball with a turning-arrow mark, green while hovered.
    /// </summary>
    public void DrawRotateHandle(SKCanvas canvas, SKPoint center, float radius, float startAngle, bool isHovered)
    {
        var knob = new SKPoint(center.X, center.Y - radius);
        var accent = new SKColor(0x1D, 0xAD, 0x6F);
        using var line = new SKPaint { IsAntialias = true, Color = SKColors.White.WithAlpha(200), Style = SKPaintStyle.Stroke, StrokeWidth = 1.5f };
        canvas.DrawLine(center.X, center.Y - radius + RotateHandleGap, center.X, knob.Y + RotateKnobRadius, line);

        using var ball = new SKPaint { IsAntialias = true, Color = isHovered ? accent : SKColors.White.WithAlpha(230), Style = SKPaintStyle.Fill };
        canvas.DrawCircle(knob, RotateKnobRadius, ball);

        if (!_iconCache.TryGetValue("rotate", out var icon))
        {
            icon = new SKPath();
            icon.AddArc(SKRect.Create(-5, -5, 10, 10), -60, 270);
            icon.MoveTo(2.5f, -4.3f);
            icon.LineTo(5.5f, -6.5f);
            icon.MoveTo(2.5f, -4.3f);
            icon.LineTo(5.0f, -1.5f);
            _iconCache["rotate"] = icon;
        }
        _rotateIconPath = icon;
        using var mark = new SKPaint { IsAntialias = true, Color = isHovered ? SKColors.White : accent, Style = SKPaintStyle.Stroke, StrokeWidth = 1.6f, StrokeCap = SKStrokeCap.Round };
        canvas.Save();
        canvas.Translate(knob.X, knob.Y);
        canvas.RotateDegrees(startAngle);
        canvas.DrawPath(icon, mark);
        canvas.Restore();
    }
}
