/*
 * Lets the user drag out a circle, ellipse or rectangle symbol, plain or dashed, on a board
 * canvas, and adds it to the drawing target when the pointer is released. Pointer events store a
 * start and an end point in relative coordinates. A click or the start of a drag sets both points
 * to the same place, and each drag move updates only the end point. While the two points differ,
 * OnDraw turns them into a dashed white preview box in canvas coordinates. OnPointerReleased picks
 * the shape from the type of DrawingSymbol, builds and sizes a new symbol from the two points, and
 * copies its layer and colors from DrawingSymbol. After a short delay it selects either
 * DrawingSymbol or the new symbol and clears the points back to (0, 0).
 */
using Avalonia.Skia;
using Avalonia.Threading;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.DrawingSymbols.Tools.Events;
using SkiaSharp;

namespace Once.CoachBoard.UI.DrawingSymbols.Tools
{
    /// <summary>
    /// Relies on DrawingTool for DrawingSymbol, CurrentDrawingSymbol, CurrentStep, GetTarget and
    /// HideResizeTool. The type and properties of DrawingSymbol decide what each release creates.
    /// </summary>
    public class GeometricShapeDrawingTool : DrawingTool
    {
        /// <summary>
        /// Both points live in the same relative space as DrawingSymbol.Position. When both are (0,
        /// 0), this is the idle state written after a completed release, and OnPointerReleased then
        /// creates nothing.
        /// </summary>
        private SKPoint startPoint;
        private SKPoint endPoint;

        public SKPoint StartPoint { get => startPoint; set => startPoint = value; }
        public SKPoint EndPoint { get => endPoint; set => endPoint = value; }

        /// <summary>
        /// A click puts both points on the click position. OnDraw then shows no preview, and a
        /// release right after it takes the default-size path in OnPointerReleased.
        /// </summary>
        public override void OnClick(ClickArgs args)
        {
            StartPoint = args.ClickPoint.ToSKPoint();
            EndPoint = args.ClickPoint.ToSKPoint();
        }

        /// <summary>
        /// Starting a drag resets both points to the drag origin and discards any earlier pair.
        /// OnDragging then moves only EndPoint, so StartPoint stays the anchor corner.
        /// </summary>
        public override void OnStartDragging(DragArgs args)
        {
            StartPoint = args.DragOrigin.ToSKPoint();
            EndPoint = args.DragOrigin.ToSKPoint();
        }

        public override void OnDragging(DragArgs args)
        {
            EndPoint = args.CurrentPoint.ToSKPoint();
        }

        /// <summary>
        /// Draws the live preview on each render: the outline of the axis-aligned box spanned by
        /// the two points. It never adds anything to the board.
        /// </summary>
        public override void OnDraw(SKCanvas canvas)
        {
            // There is no preview while the points coincide, as after a click or before any drag
            // move. There is also none while the end point lies over DrawingSymbol's padded
            // bounds, which is also when a release creates nothing.
            if (StartPoint == EndPoint || IsMouseInsideSymbolBounds())
                return;

            // Both corners go through the same conversion, so the preview follows the canvas's
            // current transform.
            SKPoint absoluteStartPoint = ConvertToAbsolutePoint(canvas, StartPoint);
            SKPoint absoluteEndPoint = ConvertToAbsolutePoint(canvas, EndPoint);

            // The paint is opaque white, 2 px wide, with a 4-on, 8-off dash and round caps. Only
            // the outline is stroked; the box is never filled.
            SKPaint paint = new SKPaint
            {
                IsAntialias = true,
                Color = new SKColor(255, 255, 255, 255),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 2,
                StrokeMiter = 5,
                StrokeCap = SKStrokeCap.Round,
                PathEffect = SKPathEffect.CreateDash(new float[] { 4, 8 }, 0f),
            };

            // The centre plus and minus half the absolute extent gives a normalized box whatever
            // the drag direction. Example: start (100, 50) and end (40, 90) give size 60 x 40 and
            // centre (70, 70), so the rectangle is left 40, top 50, right 100, bottom 90.
            SKSize size = new SKSize(Math.Abs(absoluteEndPoint.X - absoluteStartPoint.X), Math.Abs(absoluteEndPoint.Y - absoluteStartPoint.Y));

            SKRect boundingRectangle = new SKRect(
                    (absoluteStartPoint.X + absoluteEndPoint.X) / 2 - size.Width / 2,
                    (absoluteStartPoint.Y + absoluteEndPoint.Y) / 2 - size.Height / 2,
                    (absoluteStartPoint.X + absoluteEndPoint.X) / 2 + size.Width / 2,
                    (absoluteStartPoint.Y + absoluteEndPoint.Y) / 2 + size.Height / 2);

            canvas.DrawRect(boundingRectangle, paint);
        }

        /// <summary>
        /// Maps a point given as fractions of the device clip size into local canvas coordinates.
        /// Example: (0.25, 0.5) on an 800 x 600 clip becomes (200, 300) device pixels. If the total
        /// matrix scales by 2, the inverse maps that to (100, 150), which the canvas transform
        /// draws back at (200, 300).
        /// </summary>
        private SKPoint ConvertToAbsolutePoint(SKCanvas canvas, SKPoint relativePoint)
        {
            SKPoint absolutePoint = new SKPoint(
                relativePoint.X * canvas.DeviceClipBounds.Width,
                relativePoint.Y * canvas.DeviceClipBounds.Height);

            // The inversion is skipped when no transform is active, because mapping through the
            // identity would leave the point unchanged.
            if (!canvas.TotalMatrix.IsIdentity)
            {
                SKMatrix matrix = canvas.TotalMatrix;
                matrix = matrix.Invert();
                absolutePoint = matrix.MapPoint(absolutePoint);
            }

            return absolutePoint;
        }

        /// <summary>
        /// Tests whether EndPoint falls inside DrawingSymbol's box, taking Position as its centre
        /// and Size as its full extent, grown by a fixed margin on every side. It reports false
        /// unless both CurrentDrawingSymbol and DrawingSymbol are set, so until
        /// CurrentDrawingSymbol is assigned this check never blocks drawing.
        /// </summary>
        private bool IsMouseInsideSymbolBounds()
        {
            if (CurrentDrawingSymbol == null)
                return false;

            if (DrawingSymbol == null)
                return false;

            // The margin is in the same units as Position and Size. Example: Position (0.5, 0.5)
            // and Size (0.2, 0.1) give a box from X 0.3 to 0.7 and Y 0.35 to 0.65.
            float symbolBoundThreshold = 0.1f;

            SKRect symbolRectangle = new SKRect(
                DrawingSymbol.Position.X - DrawingSymbol.Size.X / 2 - symbolBoundThreshold,
                DrawingSymbol.Position.Y - DrawingSymbol.Size.Y / 2 - symbolBoundThreshold,
                DrawingSymbol.Position.X + DrawingSymbol.Size.X / 2 + symbolBoundThreshold,
                DrawingSymbol.Position.Y + DrawingSymbol.Size.Y / 2 + symbolBoundThreshold);

            // Only the end point is tested, so a drag may start inside the box as long as it ends
            // outside.
            return symbolRectangle.Contains(EndPoint);
        }

        /// <summary>
        /// Turns the stored point pair into a new symbol of DrawingSymbol's type. Each of the six
        /// type branches runs the same steps. It stops over DrawingSymbol's bounds or in the idle
        /// (0, 0) state, inflates a bare click to a default size, and derives the centre and
        /// extent. It then copies the layer and colors, adds the symbol to the target and remembers
        /// it. Nothing happens when DrawingSymbol is null.
        /// </summary>
        public override void OnPointerReleased()
        {
            if (DrawingSymbol != null)
            {
                // Stays null when DrawingSymbol matches none of the six types. In that case the
                // deferred callback passes null to SetSelectedDrawingSymbol.
                DrawingSymbol? createdSymbol = null;
                if (DrawingSymbol is CircleSymbol circleSymbol)
                {
                    // A release over DrawingSymbol's bounds creates nothing. Returning here also
                    // skips the deferred block below, so the points keep their values and no
                    // selection change is posted.
                    if (IsMouseInsideSymbolBounds())
                        return;
                    // Both points at (0, 0) is the state left by the previous release's deferred
                    // reset. It means no new click or drag has been recorded since then.
                    if (StartPoint.X == 0 && StartPoint.Y == 0 && EndPoint.X == 0 && EndPoint.Y == 0)
                        return;
                    // Use a default size if the left mouse button was released directly after clicking.
                    if (Math.Abs(StartPoint.X - EndPoint.X) < 0.01 && Math.Abs(StartPoint.Y - EndPoint.Y) < 0.01)
                    {
                        // Default extent for a bare click on a circle. Example: a click at (0.4,
                        // 0.6) makes StartPoint (0.3825, 0.5475) and EndPoint (0.4175, 0.6525).
                        // The difference below is then (0.035, 0.105), giving a circle of size
                        // (0.0525, 0.105) centred on (0.4, 0.6).
                        SKPoint sizeFactors = new SKPoint(0.035f, 0.035f);
                        SKPoint averagePosition = new SKPoint((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
                        // The vertical half-extent is three times the factor, so the default box
                        // is three factors tall but only one factor wide.
                        StartPoint = new SKPoint(averagePosition.X - sizeFactors.X / 2, averagePosition.Y - 3 * sizeFactors.Y / 2);
                        EndPoint = new SKPoint(averagePosition.X + sizeFactors.X / 2, averagePosition.Y + 3 * sizeFactors.Y / 2);
                    }
                    // The midpoint of the two points becomes Position, and the absolute distance
                    // per axis becomes the extent, so the drag direction does not matter.
                    SKPoint position = new SKPoint((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
                    SKPoint difference = new SKPoint(
                        EndPoint.X > StartPoint.X ? (EndPoint - StartPoint).X : (StartPoint - EndPoint).X,
                        EndPoint.Y > StartPoint.Y ? (EndPoint - StartPoint).Y : (StartPoint - EndPoint).Y);
                    var newCircle = new CircleSymbol();
                    // Circles and ellipses make the width 1.5 times the dragged width; the height
                    // is the dragged height unchanged.
                    SKPoint size = new SKPoint(1.5f * difference.X, difference.Y);
                    newCircle.Position = position;
                    // Layer comes from DrawingSymbol when it has such a property, with its value
                    // unboxed as double. Otherwise the new symbol goes on layer 1.0.
                    newCircle.Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : 1.0;
                    // DrawingSymbol must expose a Color property whose value is an SKColor. Unlike
                    // Layer and FillColor, this has no fallback.
                    newCircle.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    // FillColor falls back to the outline color when DrawingSymbol has no
                    // FillColor property.
                    newCircle.FillColor = DrawingSymbol.GetProperty("FillColor") != null ? (SKColor)DrawingSymbol.GetProperty("FillColor").Value : (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    newCircle.Size = size;
                    // CurrentDrawingSymbol holds whatever AddDrawingSymbol returns, while
                    // createdSymbol keeps the instance built here for the deferred selection.
                    CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(newCircle);
                    createdSymbol = newCircle;
                }
                // The dashed circle repeats the circle steps with the same 0.035 default factors
                // and the same 1.5 width stretch. Only the type it creates differs.
                if (DrawingSymbol is DashedCircleSymbol dashedCircleSymbol)
                {
                    if (IsMouseInsideSymbolBounds())
                        return;
                    if (StartPoint.X == 0 && StartPoint.Y == 0 && EndPoint.X == 0 && EndPoint.Y == 0)
                        return;
                    // Use a default size if the left mouse button was released directly after clicking.
                    if (Math.Abs(StartPoint.X - EndPoint.X) < 0.01 && Math.Abs(StartPoint.Y - EndPoint.Y) < 0.01)
                    {
                        SKPoint sizeFactors = new SKPoint(0.035f, 0.035f);
                        SKPoint averagePosition = new SKPoint((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
                        StartPoint = new SKPoint(averagePosition.X - sizeFactors.X / 2, averagePosition.Y - 3 * sizeFactors.Y / 2);
                        EndPoint = new SKPoint(averagePosition.X + sizeFactors.X / 2, averagePosition.Y + 3 * sizeFactors.Y / 2);
                    }
                    SKPoint position = new SKPoint((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
                    SKPoint difference = new SKPoint(
                        EndPoint.X > StartPoint.X ? (EndPoint - StartPoint).X : (StartPoint - EndPoint).X,
                        EndPoint.Y > StartPoint.Y ? (EndPoint - StartPoint).Y : (StartPoint - EndPoint).Y);
                    var newCircle = new DashedCircleSymbol();
                    newCircle.Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : 1.0;
                    SKPoint size = new SKPoint(1.5f * difference.X, difference.Y);
                    newCircle.Position = position;
                    newCircle.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    newCircle.FillColor = DrawingSymbol.GetProperty("FillColor") != null ? (SKColor)DrawingSymbol.GetProperty("FillColor").Value : (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    newCircle.Size = size;
                    CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(newCircle);
                    createdSymbol = newCircle;
                }
                // Ellipses follow the same steps, but with a default click box twice as wide.
                if (DrawingSymbol is EllipseSymbol ellipseSymbol)
                {
                    if (IsMouseInsideSymbolBounds())
                        return;
                    if (StartPoint.X == 0 && StartPoint.Y == 0 && EndPoint.X == 0 && EndPoint.Y == 0)
                        return;
                    // Use a default size if the left mouse button was released directly after clicking.
                    if (Math.Abs(StartPoint.X - EndPoint.X) < 0.01 && Math.Abs(StartPoint.Y - EndPoint.Y) < 0.01)
                    {
                        // Example: a click at (0.4, 0.6) gives a difference of (0.07, 0.105), so
                        // the ellipse size becomes (0.105, 0.105).
                        SKPoint sizeFactors = new SKPoint(0.07f, 0.035f);
                        SKPoint averagePosition = new SKPoint((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
                        StartPoint = new SKPoint(averagePosition.X - sizeFactors.X / 2, averagePosition.Y - 3 * sizeFactors.Y / 2);
                        EndPoint = new SKPoint(averagePosition.X + sizeFactors.X / 2, averagePosition.Y + 3 * sizeFactors.Y / 2);
                    }
                    SKPoint position = new SKPoint((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
                    SKPoint difference = new SKPoint(
                        EndPoint.X > StartPoint.X ? (EndPoint - StartPoint).X : (StartPoint - EndPoint).X,
                        EndPoint.Y > StartPoint.Y ? (EndPoint - StartPoint).Y : (StartPoint - EndPoint).Y);
                    var newEllipse = new EllipseSymbol();
                    newEllipse.Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : 1.0;
                    SKPoint size = new SKPoint(1.5f * difference.X, difference.Y);
                    newEllipse.Position = position;
                    newEllipse.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    newEllipse.FillColor = DrawingSymbol.GetProperty("FillColor") != null ? (SKColor)DrawingSymbol.GetProperty("FillColor").Value : (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    newEllipse.Size = size;
                    CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(newEllipse);
                    createdSymbol = newEllipse;
                }
                // Matches the ellipse branch, including its factors and the 1.5 stretch, but
                // creates the dashed type.
                if (DrawingSymbol is DashedEllipseSymbol dashedEllipseSymbol)
                {
                    if (IsMouseInsideSymbolBounds())
                        return;
                    if (StartPoint.X == 0 && StartPoint.Y == 0 && EndPoint.X == 0 && EndPoint.Y == 0)
                        return;
                    // Use a default size if the left mouse button was released directly after clicking.
                    if (Math.Abs(StartPoint.X - EndPoint.X) < 0.01 && Math.Abs(StartPoint.Y - EndPoint.Y) < 0.01)
                    {
                        SKPoint sizeFactors = new SKPoint(0.07f, 0.035f);
                        SKPoint averagePosition = new SKPoint((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
                        StartPoint = new SKPoint(averagePosition.X - sizeFactors.X / 2, averagePosition.Y - 3 * sizeFactors.Y / 2);
                        EndPoint = new SKPoint(averagePosition.X + sizeFactors.X / 2, averagePosition.Y + 3 * sizeFactors.Y / 2);
                    }
                    SKPoint position = new SKPoint((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
                    SKPoint difference = new SKPoint(
                        EndPoint.X > StartPoint.X ? (EndPoint - StartPoint).X : (StartPoint - EndPoint).X,
                        EndPoint.Y > StartPoint.Y ? (EndPoint - StartPoint).Y : (StartPoint - EndPoint).Y);
                    var newEllipse = new DashedEllipseSymbol();
                    newEllipse.Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : 1.0;
                    SKPoint size = new SKPoint(1.5f * difference.X, difference.Y);
                    newEllipse.Position = position;
                    newEllipse.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    newEllipse.FillColor = DrawingSymbol.GetProperty("FillColor") != null ? (SKColor)DrawingSymbol.GetProperty("FillColor").Value : (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    newEllipse.Size = size;
                    CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(newEllipse);
                    createdSymbol = newEllipse;
                }
                // Rectangle branches use the dragged extent as it is, without the 1.5 stretch.
                if (DrawingSymbol is RectangleSymbol rectangleSymbol)
                {
                    if (IsMouseInsideSymbolBounds())
                        return;
                    if (StartPoint.X == 0 && StartPoint.Y == 0 && EndPoint.X == 0 && EndPoint.Y == 0)
                        return;
                    // Use a default size if the left mouse button was released directly after clicking.
                    if (Math.Abs(StartPoint.X - EndPoint.X) < 0.01 && Math.Abs(StartPoint.Y - EndPoint.Y) < 0.01)
                    {
                        // Example: a click at (0.4, 0.6) gives a difference of (0.1, 0.105), which
                        // becomes the size directly.
                        SKPoint sizeFactors = new SKPoint(0.1f, 0.035f);
                        SKPoint averagePosition = new SKPoint((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
                        StartPoint = new SKPoint(averagePosition.X - sizeFactors.X / 2, averagePosition.Y - 3 * sizeFactors.Y / 2);
                        EndPoint = new SKPoint(averagePosition.X + sizeFactors.X / 2, averagePosition.Y + 3 * sizeFactors.Y / 2);
                    }
                    SKPoint position = new SKPoint((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
                    SKPoint difference = new SKPoint(
                        EndPoint.X > StartPoint.X ? (EndPoint - StartPoint).X : (StartPoint - EndPoint).X,
                        EndPoint.Y > StartPoint.Y ? (EndPoint - StartPoint).Y : (StartPoint - EndPoint).Y);
                    var newRectangle = new RectangleSymbol();
                    newRectangle.Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : 1.0;
                    // Unlike the circle and ellipse branches, the width here is not multiplied by
                    // 1.5.
                    SKPoint size = new SKPoint(difference.X, difference.Y);
                    newRectangle.Position = position;
                    newRectangle.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    newRectangle.FillColor = DrawingSymbol.GetProperty("FillColor") != null ? (SKColor)DrawingSymbol.GetProperty("FillColor").Value : (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    newRectangle.Size = size;
                    CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(newRectangle);
                    createdSymbol = newRectangle;
                }
                // Matches the rectangle branch, including its factors and the unstretched size,
                // but creates the dashed type.
                if (DrawingSymbol is DashedRectangleSymbol dashedRectangleSymbol)
                {
                    if (IsMouseInsideSymbolBounds())
                        return;
                    if (StartPoint.X == 0 && StartPoint.Y == 0 && EndPoint.X == 0 && EndPoint.Y == 0)
                        return;
                    // Use a default size if the left mouse button was released directly after clicking.
                    if (Math.Abs(StartPoint.X - EndPoint.X) < 0.01 && Math.Abs(StartPoint.Y - EndPoint.Y) < 0.01)
                    {
                        SKPoint sizeFactors = new SKPoint(0.1f, 0.035f);
                        SKPoint averagePosition = new SKPoint((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
                        StartPoint = new SKPoint(averagePosition.X - sizeFactors.X / 2, averagePosition.Y - 3 * sizeFactors.Y / 2);
                        EndPoint = new SKPoint(averagePosition.X + sizeFactors.X / 2, averagePosition.Y + 3 * sizeFactors.Y / 2);
                    }
                    SKPoint position = new SKPoint((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
                    SKPoint difference = new SKPoint(
                        EndPoint.X > StartPoint.X ? (EndPoint - StartPoint).X : (StartPoint - EndPoint).X,
                        EndPoint.Y > StartPoint.Y ? (EndPoint - StartPoint).Y : (StartPoint - EndPoint).Y);
                    var newRectangle = new DashedRectangleSymbol();
                    newRectangle.Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : 1.0;
                    SKPoint size = new SKPoint(difference.X, difference.Y);
                    newRectangle.Position = position;
                    newRectangle.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    newRectangle.FillColor = DrawingSymbol.GetProperty("FillColor") != null ? (SKColor)DrawingSymbol.GetProperty("FillColor").Value : (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    newRectangle.Size = size;
                    CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(newRectangle);
                    createdSymbol = newRectangle;
                }

                // The callback is queued on the UI thread instead of running inline. It is reached
                // only when no branch returned early, including when no branch matched at all.
                Dispatcher.UIThread.Post(async () =>
                {
                    // After this 100 ms delay, the bounds check below reads EndPoint as it stands
                    // at that moment, so any change made in between affects which symbol gets
                    // selected.
                    await Task.Delay(100);
                    // Over DrawingSymbol's bounds, DrawingSymbol itself is selected. Otherwise the
                    // symbol built by this release is selected, or null if no branch matched.
                    if (IsMouseInsideSymbolBounds())
                    {
                        GetTarget().SetSelectedDrawingSymbol(DrawingSymbol);
                    }
                    else
                    {
                        GetTarget().SetSelectedDrawingSymbol(createdSymbol);
                    }
                    // Resetting to (0, 0) marks the idle state that both the zero check in every
                    // branch and the coincident-point check in OnDraw recognize.
                    StartPoint = EndPoint = new SKPoint(0, 0);
                    HideResizeTool();
                });
            }
        }

        /// <summary>
        /// Places the confirm button at (-200, -200) and sets CurrentStep back to 0. The stored
        /// points are left as they are.
        /// </summary>
        public override void Finish()
        {
            GetTarget().SetConfirmButtonPosition(new SKPoint(-200, -200));
            CurrentStep = 0;
        }
    }
}
