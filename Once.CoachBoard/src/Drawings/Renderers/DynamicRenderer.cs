/*
 * Renders animated board frames with SkiaSharp. RenderToCanvas_AbsTime turns an absolute time into
 * a frame index and a time offset within that frame. RenderToCanvas_Internal then draws each
 * symbol of that frame, blending it toward its same-Id match in the following frame through
 * MakeInterpolatedSymbol. RenderExportFrame builds a standalone export bitmap from the field
 * image, the field markings and one frame of symbols. The static boardViewModel is kept from the
 * last call that supplied a view model and is shared by every later render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Once.CoachBoard.Drawings;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using SkiaSharp;
using Once.CoachBoard.Fields;
using Once.CoachBoard.UI.Views.CoachBoard;
using Once.CoachBoard.UI.ViewModels;
namespace Once.CoachBoard.Drawings.Renderers;

public class DynamicRenderer
{
    /// <summary>
    /// Last non-null view model given to RenderToCanvas_AbsTime; it stays set across calls, so
    /// renders that pass null still refresh player symbols through it.
    /// </summary>
    static CoachBoardViewModel boardViewModel;

    /// <summary>
    /// Returns the first next-frame entry with the same Id as the current symbol, or null when the
    /// list is null or nothing matches; null means the symbol is drawn without interpolation.
    /// </summary>
    static DrawingSymbol MatchSymbolFromNextFrame(
        List<DrawingSymbol> symbols,
        IDrawingSymbol symbolFromCurrentFrame)
    {
        if (symbols == null) return null;

        return symbols
            .FirstOrDefault(symbol =>
                symbol?.Id == (symbolFromCurrentFrame as DrawingSymbol)?.Id);
    }
    static SKPoint Interpolation(SKPoint start, SKPoint end, double t)
    {
        return MovementPathPlayback.Linear(start, end, t);
    }

    /// <summary>
    /// Builds a blended copy at fraction t (0 = this frame, 1 = next), so the stored frame symbol
    /// keeps its own state. Position follows the movement spline; each other point property found
    /// by reflection is blended linearly and written to both the copy and its ViewModel. The same
    /// property is read from nextSymbol's type, so matched symbols are expected to share it.
    /// </summary>
    static DrawingSymbol MakeInterpolatedSymbol(
        DrawingSymbol _symbol,
        DrawingSymbol nextSymbol,
        double t,
        double aspect)
    {
        DrawingSymbol symbol = (DrawingSymbol)DrawingSymbol.MakeCopyViaDBElement(_symbol);
        if (symbol == null || nextSymbol == null) return null;


        // The spline takes the surface aspect, e.g. 2.0 for a 1920x960 canvas, so curves keep
        // their shape on non-square canvases.
        var spline = MovementPathPlayback.GetSpline(nextSymbol, symbol.Position, nextSymbol.Position, aspect);
        SKPoint position = MovementPathPlayback.Position(spline, symbol.Position, nextSymbol.Position, t);
        symbol.UpdatePosition(position);

        if (symbol.GetType().GetProperty("Size") != null)
        {
            SKPoint startSize = (SKPoint)symbol.GetType().GetProperty("Size").GetValue(symbol);
            SKPoint endSize = (SKPoint)nextSymbol.GetType().GetProperty("Size").GetValue(nextSymbol);
            // Linear blend: with t = 0.5, a size of (10,10) going to (30,20) becomes (20,15).
            SKPoint currentSize = Interpolation(startSize, endSize, t);
            symbol.GetType().GetProperty("Size").SetValue(symbol, currentSize);
            symbol.ViewModel.GetType().GetProperty("Size").SetValue(symbol.ViewModel, currentSize);
        }

        if (symbol.GetType().GetProperty("StartPoint") != null)
        {
            SKPoint startPos = (SKPoint)symbol.GetType().GetProperty("StartPoint").GetValue(symbol);
            SKPoint endPos = (SKPoint)nextSymbol.GetType().GetProperty("StartPoint").GetValue(nextSymbol);
            SKPoint currentPos = Interpolation(startPos, endPos, t);
            symbol.GetType().GetProperty("StartPoint").SetValue(symbol, currentPos);
            symbol.ViewModel.GetType().GetProperty("StartPoint").SetValue(symbol.ViewModel, currentPos);
        }

        if (symbol.GetType().GetProperty("EndPoint") != null)
        {
            SKPoint startPos = (SKPoint)symbol.GetType().GetProperty("EndPoint").GetValue(symbol);
            SKPoint endPos = (SKPoint)nextSymbol.GetType().GetProperty("EndPoint").GetValue(nextSymbol);
            SKPoint currentPos = Interpolation(startPos, endPos, t);
            symbol.GetType().GetProperty("EndPoint").SetValue(symbol, currentPos);
            symbol.ViewModel.GetType().GetProperty("EndPoint").SetValue(symbol.ViewModel, currentPos);
        }

        if (symbol.GetType().GetProperty("CenterPoint") != null)
        {
            SKPoint startPos = (SKPoint)symbol.GetType().GetProperty("CenterPoint").GetValue(symbol);
            SKPoint endPos = (SKPoint)nextSymbol.GetType().GetProperty("CenterPoint").GetValue(nextSymbol);
            SKPoint currentPos = Interpolation(startPos, endPos, t);
            symbol.GetType().GetProperty("CenterPoint").SetValue(symbol, currentPos);
            symbol.ViewModel.GetType().GetProperty("CenterPoint").SetValue(symbol.ViewModel, currentPos);
        }

        if (symbol.GetType().GetProperty("Centers") != null)
        {
            // Complex properties are refreshed on both ends first, so the Centers lists read below
            // reflect current state.
            if (boardViewModel != null && (symbol.IsPlayerSymbol || symbol.IsPlayerAreaSymbol))
            {
                boardViewModel.CanvasViewControl.UpdateComplexElementsProps(symbol);
                boardViewModel.CanvasViewControl.UpdateComplexElementsProps(nextSymbol);
            }

            var startCenters = (System.Collections.ObjectModel.ObservableCollection<SKPoint>)symbol.GetType().GetProperty("Centers").GetValue(symbol);
            var endCenters = (System.Collections.ObjectModel.ObservableCollection<SKPoint>)nextSymbol.GetType().GetProperty("Centers").GetValue(nextSymbol);

            // Only indices present in both lists are blended; with 5 centers now and 3 next, the
            // last 2 keep their current values.
            int count = Math.Min(startCenters?.Count ?? 0, endCenters?.Count ?? 0);
            for (int i = 0; i < count; i++)
            {
                SKPoint startPoint = startCenters[i];
                SKPoint endPoint = endCenters[i];
                SKPoint currentPoint = Interpolation(startPoint, endPoint, t);
                startCenters[i] = currentPoint;
            }
        }

        return symbol;
    }

    /// <summary>
    /// Draws the frame at index after the base image, with videoTime being the time elapsed inside
    /// that frame; index must lie within symbolsCollection.
    /// </summary>
    private static void RenderToCanvas_Internal(SKCanvas canvas, SKBitmap baseImage,
        List<(List<DrawingSymbol> symbols, double duration)> symbolsCollection,
        int animationFrame, int index, DrawingTool drawingTool = null, double videoTime = 0,
        CoachBoardViewModel coachBoardViewModel = null)
    {
        canvas.SetMatrix(SKMatrix.Identity);

        if (baseImage != null) canvas.DrawBitmap(baseImage, new SKPoint());

        if (symbolsCollection == null) return;

        var (symbols, duration) = symbolsCollection[index];

        double surfaceAspect = canvas.DeviceClipBounds.Height > 0
            ? (double)canvas.DeviceClipBounds.Width / (double)canvas.DeviceClipBounds.Height
            : 1.0;

        // Iterates a copy of the list, so symbols added or removed while drawing do not break
        // enumeration.
        foreach (var symbol in symbols.ToList())
        {
            if (symbol == null) continue;

            var symbolNow = symbol;
            // Sets the background only when the symbol has none; this writes to the stored symbol,
            // not to an interpolated copy.
            symbolNow.BackgroundImage ??= baseImage;

            // In-between interpolation only exists when we KNOW the next
            // frame: either a real next element (eg. all-transition /
            // intermediate-transition frames, which carry the symbols of
            // frame[p] and frame[p+1] together) or a collected next frame
            // (eg. during video playback, where every regular frame only
            // holds its own symbols). On a static fixed frame - which is
            // what export uses - there is no next frame and nothing to
            // match, so the symbol is drawn from its own state only, with
            // no extra movement injected.
            if (index < symbolsCollection.Count - 1)
            {
                var symbolNext = MatchSymbolFromNextFrame(
                    symbolsCollection[index + 1].symbols,
                    symbolNow);
                if (symbolNext != null)
                {
                    // Fraction of this frame already played: 2 s into a 3 s frame gives t ≈ 0.667;
                    // a zero duration pins t to 0.
                    double t = duration > 0 ? videoTime / duration : 0.0;
                    // A failed copy returns null here, in which case the symbol is drawn from its
                    // own state.
                    symbolNow = MakeInterpolatedSymbol(
                        symbolNow,
                        symbolNext,
                        t,
                        surfaceAspect) ?? symbolNow;
                }
            }
            else if (boardViewModel != null && symbolNow.IsPlayerSymbol)
            {
                boardViewModel.CanvasViewControl.UpdateComplexElementsProps(symbolNow);
            }

            symbolNow.SetCanvasSize(new SKPoint(canvas.DeviceClipBounds.Width,
                canvas.DeviceClipBounds.Height));

            // The canvas keeps its matrix between symbols, so each branch sets one: a camera
            // transform over the whole canvas, one pivoting on the symbol's absolute position for
            // equipment, players and balls, or identity.
            if (symbolNow.DoesRequireMatrixTransform())
            {
                var cameraInfo = symbolNow.ViewModel.Element.CameraInfo ?? DBCameraInfo.Default2D;

                SKMatrix matrix = RendererMatrixHelper.GetMatrix(canvas.DeviceClipBounds.Width,
                    canvas.DeviceClipBounds.Height, cameraInfo);

                canvas.SetMatrix(matrix);
            }
            else if (symbolNow.IsEquipmentSymbol || symbolNow.IsPlayerSymbol || symbolNow.IsBallSymbol)
            {
                var cameraInfo = symbolNow.ViewModel.Element.CameraInfo ?? DBCameraInfo.Default2D;

                SKMatrix matrix = RendererMatrixHelper.GetMatrix(symbolNow.AbsolutePosition.X,
                    symbolNow.AbsolutePosition.Y, cameraInfo);
                canvas.SetMatrix(matrix);
            }
            else
            {
                canvas.SetMatrix(SKMatrix.Identity);
            }

            if (coachBoardViewModel != null)
                symbolNow.PulseRadius = coachBoardViewModel.PulseRadius;

            symbolNow.SetDrawingCanvas(canvas);
            symbolNow.SetAnimationFrame(animationFrame);
            symbolNow.Draw(canvas);
        }
    }

    /// <summary>
    /// Height cap for NativeAspect export frames.
    /// </summary>
    private const int MaxNativeAspectHeight = 8192;

    public enum ExportFrameMode
    {
        FixedFrame,
        NativeAspect
    }

    /// <summary>
    /// Returns a new bitmap owned by the caller. NativeAspect output is width wide and as tall as
    /// the field image's ratio gives; FixedFrame output is exactly width x height, with the field
    /// scaled to fit and centred on the generated background.
    /// </summary>
    public static SKBitmap RenderExportFrame(
        SKBitmap baseFieldBitmap,
        List<DrawingSymbol> symbols,
        int width,
        int height,
        CoachBoardViewModel vm,
        int animationFrame = 0,
        double time = 0,
        Action<SKCanvas> backgroundTextureGenerator = null,
        ExportFrameMode mode = ExportFrameMode.FixedFrame,
        List<DrawingSymbol> previousFrameSymbols = null)
    {
        vm?.CanvasViewControl?.RequestRedraw();

        // Fixed framing needs both a background generator and a field bitmap of positive size;
        // lacking either falls back to native aspect, so both are non-null in the else branch.
        bool nativeAspect = mode == ExportFrameMode.NativeAspect
            || backgroundTextureGenerator == null
            || baseFieldBitmap == null
            || baseFieldBitmap.Width <= 0
            || baseFieldBitmap.Height <= 0;

        int fW, fH;
        if (nativeAspect)
        {
            fW = width;
            // Width 1920 with a 1000x500 field gives 960; with no usable field bitmap the
            // requested height is kept.
            fH = baseFieldBitmap != null && baseFieldBitmap.Width > 0 && baseFieldBitmap.Height > 0
                ? (int)Math.Round(width * (double)baseFieldBitmap.Height / baseFieldBitmap.Width)
                : height;

            // Width 1920 with a 100x1000 field gives 19200, so fW becomes round(1920 × 8192 /
            // 19200) = 819 and fH 8192, keeping the ratio.
            if (fH > MaxNativeAspectHeight)
            {
                fW = Math.Max(1, (int)Math.Round(fW * (double)MaxNativeAspectHeight / fH));
                fH = MaxNativeAspectHeight;
            }
        }
        else
        {
            // Largest scale that fits both sides: 1920x1080 with a 1000x500 field gives min(1.92,
            // 2.16) = 1.92, so the field becomes 1920x960.
            float scale = Math.Min((float)width / baseFieldBitmap.Width,
                (float)height / baseFieldBitmap.Height);
            fW = (int)Math.Round(baseFieldBitmap.Width * scale);
            fH = (int)Math.Round(baseFieldBitmap.Height * scale);
        }

        var fitBmp = new SKBitmap(new SKImageInfo(fW, fH, SKColorType.Rgba8888, SKAlphaType.Premul));
        using var fitCanvas = new SKCanvas(fitBmp);
        fitCanvas.Clear(SKColors.Transparent);
        var fieldRect = new SKRect(0, 0, fW, fH);

        fitCanvas.SetMatrix(SKMatrix.Identity);

        // In native mode the background goes under the field here; in fixed mode it is painted
        // later onto the full-size canvas.
        if (nativeAspect && backgroundTextureGenerator != null)
        {
            backgroundTextureGenerator(fitCanvas);
        }

        using (var paint = new SKPaint { IsAntialias = true, FilterQuality = SKFilterQuality.High })
        {
            if (baseFieldBitmap != null)
                fitCanvas.DrawBitmap(baseFieldBitmap, fieldRect, paint);
        }

        var lineColor = FieldRenderer.PickLineColor(baseFieldBitmap);

        vm?.CanvasViewControl?.DrawFieldMarkings(fitCanvas, fieldRect, lineColor);

        fitCanvas.SetMatrix(SKMatrix.Identity);

        // A one-entry collection has no next frame, so symbols are drawn from their own state
        // without interpolation; passing vm also updates the shared boardViewModel.
        RenderToCanvas_AbsTime(
            fitCanvas,
            baseImage: null,
            symbolsCollection: new List<(List<DrawingSymbol> symbols, double duration)>(1)
            {
                (symbols, 0.0)
            },
            animationFrame,
            time,
            vm);

        if (nativeAspect)
        {
            return fitBmp;
        }

        // A non-positive target size leaves nothing to letterbox into, so the fitted bitmap is
        // returned as is.
        if (width <= 0 || height <= 0)
        {
            return fitBmp;
        }

        var bmp = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
        using var canvas = new SKCanvas(bmp);

        canvas.Clear(SKColors.Transparent);
        canvas.SetMatrix(SKMatrix.Identity);
        backgroundTextureGenerator(canvas);

        // Centres the field: a 1920x960 field on 1920x1080 sits at left 0, top 60.
        float left = (width - fW) / 2f;
        float top = (height - fH) / 2f;
        using var compositePaint = new SKPaint { IsAntialias = true, FilterQuality = SKFilterQuality.High };
        canvas.DrawBitmap(fitBmp, new SKPoint(left, top), compositePaint);

        fitBmp.Dispose();
        return bmp;
    }

    /// <summary>
    /// Draws a trace for each symbol supporting an entry path, built from where its element stood
    /// in previousFrameSymbols; does nothing when curved movement is off, an input is null, the
    /// size is non-positive or no paths are found.
    /// </summary>
    private static void DrawMovementTraces(
        SKCanvas canvas,
        List<DrawingSymbol> symbols,
        List<DrawingSymbol> previousFrameSymbols,
        int width,
        int height)
    {
        if (!MovementPathFeature.CurvedMovementEnabled)
        {
            return;
        }

        if (symbols == null || previousFrameSymbols == null || width <= 0 || height <= 0)
        {
            return;
        }

        var currents = new List<DBDrawingElement>();
        foreach (var ds in symbols)
        {
            if (SymbolDragTarget.SupportsEntryPathFor(ds))
            {
                currents.Add(ds.Element);
            }
        }

        if (currents.Count == 0)
        {
            return;
        }

        var previousElements = new List<DBDrawingElement>();
        foreach (var ds in previousFrameSymbols)
        {
            if (ds?.Element != null)
            {
                previousElements.Add(ds.Element);
            }
        }

        double aspect = (double)width / height;
        var paths = MovementPathTrace.Collect(currents, previousElements, aspect);
        if (paths.Count == 0)
        {
            return;
        }

        using var pen = MovementPathOverlay.CreatePaint(highlighted: false);
        foreach (var polyPx in paths)
        {
            MovementPathOverlay.Draw(canvas, polyPx, width, height, pen);
        }
    }

    /// <summary>
    /// Subtracts durations in order: with durations 2, 3, 1 and time 4, frame 0 uses 2 s, leaving
    /// 2, which is under 3, so index 1 is drawn with 2 s elapsed. The loop stops before the last
    /// entry, so time past the total stays with the last frame. symbolsCollection must be non-null
    /// and non-empty.
    /// </summary>
    public static void RenderToCanvas_AbsTime(SKCanvas canvas, SKBitmap baseImage,
        List<(List<DrawingSymbol> symbols, double duration)> symbolsCollection,
        int animationFrame, double time,
        CoachBoardViewModel coachBoardViewModel, DrawingTool drawingTool = null)
    {
        int index = 0;
        for (; index < symbolsCollection.Count - 1; index++)
        {
            var duration = symbolsCollection[index].duration;
            if (time < duration) break;
            time -= duration;
        }

        if (coachBoardViewModel != null)
        {
            boardViewModel = coachBoardViewModel;
        }
        RenderToCanvas_Internal(canvas, baseImage, symbolsCollection, animationFrame, index, drawingTool, time,
            coachBoardViewModel);
    }
}
