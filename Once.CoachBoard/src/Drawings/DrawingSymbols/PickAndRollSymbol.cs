/*
 * Draws a straight line between two points, with a short crossbar at its end and a blurred, offset
 * shadow of the same shape beneath it, and lets both end points be dragged. When a
 * PickAndRollSymbolViewModel is attached, the start and end points live in it, and private fields
 * are kept in step as a fallback. The color is held in the inherited property list and mirrored to
 * the view model. The constructor adds two plain child handles, index 0 at the start and index 1
 * at the end. View-model changes move those handles, and OnChildUpdated copies a moved handle back
 * into the matching point.
 */
using Avalonia.Media;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;
using System;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public class PickAndRollSymbol : DrawingSymbol, IDrawingSymbol
    {
        /// <summary>
        /// Yields null when the attached view model is of another type, so every caller below that
        /// dereferences the result assumes a PickAndRollSymbolViewModel was set.
        /// </summary>
        private PickAndRollSymbolViewModel GetViewModel()
        {
            return this.ViewModel as PickAndRollSymbolViewModel;
        }

        public SKPoint StartPoint
        {
            get
            {
                // Reads from the view model whenever one is attached; the private field is
                // consulted only when there is none.
                if (this.ViewModel != null)
                {
                    return GetViewModel().StartPoint;
                }
                else
                {
                    return this._startPoint;
                }
            }
            set
            {
                if (this.ViewModel != null)
                {
                    GetViewModel().StartPoint = value;
                }
                // The field is written even when a view model exists, so it always holds the last
                // value assigned through this property.
                this._startPoint = value;
            }
        }

        public SKPoint EndPoint
        {
            get
            {
                if (this.ViewModel != null)
                {
                    return GetViewModel().EndPoint;
                }
                else
                {
                    return this._endPoint;
                }
            }
            set
            {
                if (this.ViewModel != null)
                {
                    GetViewModel().EndPoint = value;
                }
                // Same write-through as StartPoint: the field mirrors every end point assigned
                // here.
                this._endPoint = value;
            }
        }

        public SKColor Color
        {
            get
            {
                // The color comes from the inherited property list, not from the view model; the
                // constructor seeds that list with opaque white, so the entry exists once
                // construction has run.
                return (SKColor)this.GetProperty("Color").Value;
            }
            set
            {
                // Writes the property list first and then the view model, so both agree after each
                // assignment.
                this.SetProperty("Color", value);
                if (this.ViewModel != null)
                {
                    GetViewModel().Color = value;
                }
            }
        }

        public const string Stringdef = "PickAndRollSymbol";
        private SKPoint _startPoint;
        private SKPoint _endPoint;

        private float thickness = 2;
        /// <summary>
        /// Stroke width scales with the canvas width. With CanvasSize.X of 1500 and the default
        /// factor 2, the getter returns 1500 / 150 * 2 = 20. Assigning only changes the unscaled
        /// factor.
        /// </summary>
        private float Thickness
        {
            get
            {
                return (CanvasSize.X / 150) * thickness;
            }
            set
            {
                this.thickness = value;
            }
        }

        /// <summary>
        /// Kept between draws: Draw overwrites this for white, black and two other fixed colors,
        /// and any other color keeps whatever value was set last.
        /// </summary>
        private SKColor ShadowColor = new SKColor(0, 0, 0, 120);
        public PickAndRollSymbol(DrawingSymbolViewModelBase? viewModel = null)
        {
            this.IsLineSymbol = true;

            // Without a supplied view model, a new database element typed with Stringdef is built
            // and passed to the shared factory; the rest of the constructor relies on the result
            // being a PickAndRollSymbolViewModel.
            if (viewModel == null)
            {
                viewModel = DrawingSymbol.CreateDrawingElementViewModel(new DBDrawingElement() { Type = Stringdef });
            }
            this.SetViewModel(viewModel);
            // Default color is opaque white; it is replaced below only if the stored element has a
            // Color entry.
            this.Properties.Add(new DrawingSymbolProperty("Color", new SKColor(255, 255, 255, 255)));

            // Subscribed before the points are assigned below, so those assignments raise
            // PropertyChanged while Children is still empty, which OnPropertyChanged skips.
            viewModel.PropertyChanged += this.OnPropertyChanged;

            this.StartPoint = GetViewModel().StartPoint;
            this.EndPoint = GetViewModel().EndPoint;

            // Checking the key keeps the white default for elements stored without a color,
            // instead of taking whatever GetColorOrDefault would return.
            if (GetViewModel().Element.Properties.ContainsKey("Color"))
            {
                this.Color = GetViewModel().Color;
            }

            // Reassigning each value to itself runs the setters again, which writes the points and
            // the current color, including a white default, back into the view model's element.
            this.StartPoint = this.StartPoint; this.EndPoint = this.EndPoint; this.Color = this.Color; this.Layer = GetViewModel().Layer;

            // Handle at index 0 tracks the start point; OnPropertyChanged and OnChildUpdated both
            // depend on this order.
            var s = new DrawingSymbol()
            {
                Position = GetViewModel().StartPoint,
                ParentSymbol = this,
            };
            this.Children.Add(s);

            // Handle at index 1 tracks the end point.
            var e = new DrawingSymbol()
            {
                Position = GetViewModel().EndPoint,
                ParentSymbol = this,
            };
            this.Children.Add(e);
        }

        private void OnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            // Skips the notifications raised during construction, before the handles exist.
            if (this.Children.Count == 0)
            {
                return;
            }

            if (e.PropertyName == "StartPoint")
            {
                this.Children[0].Position = GetViewModel().StartPoint;
            }
            if (e.PropertyName == "EndPoint")
            {
                this.Children[1].Position = GetViewModel().EndPoint;
            }

        }

        public override void OnChildUpdated(DrawingSymbol childSymbol)
        {
            // Only the first child is compared; any other child is taken to be the end handle.
            if (childSymbol == this.Children[0])
            {
                StartPoint = childSymbol.Position;
            }
            else
            {
                EndPoint = childSymbol.Position;
            }
        }

        public override void UpdatePosition(SKPoint position)
        {
            this.Position = (position);
        }


        public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
        {
            var translatedPoint = point;
            // All three points are converted to absolute coordinates, and the distance from the
            // point to the start–end segment is compared with two thirds of Thickness. With
            // Thickness 20, anything within about 13.3 units is a hit. useBoundingBoxOnly is not
            // consulted.
            var distance = DrawingSymbol.DistanceFromPointToLine(this.ConvertToAbsolutePoint(this.StartPoint), this.ConvertToAbsolutePoint(this.EndPoint), this.ConvertToAbsolutePoint(translatedPoint));
            return distance < Thickness / 1.5f;
        }

        private float DistanceBetweenPoints(SKPoint p1, SKPoint p2)
        {
            var dx = p2 - p1;
            return dx.Length;
        }

        public override void Draw(SKCanvas canvas)
        {
            // The inverse of the canvas matrix is stored and applied to the absolute points, so
            // once the canvas applies its own matrix the line lands at those absolute coordinates.
            TransformationMatrix = canvas.TotalMatrix.Invert();

            SKMatrix t = TransformationMatrix; // Based on ratio

            SKPoint sp = t.MapPoint(ConvertToAbsolutePoint(StartPoint));
            SKPoint ep = t.MapPoint(ConvertToAbsolutePoint(EndPoint));

            Color toRGB = new Color(255, (byte)(Color.Red * 0.75f), (byte)(Color.Green * 0.75f), (byte)(Color.Blue * 0.75f));
            var shadowThicknessMultiply = 0.0f;
            var endColor = Color;

            var c2 = new SKColor(toRGB.R, toRGB.G, toRGB.B, toRGB.A);

            var shadowThicknessDivide = 14.3f;
            // Shadow offset, stroke divisor and shadow alpha depend on the color. Black and two
            // other fixed colors use divisor 7.3, offset Thickness*0.25 and alpha 90. White uses
            // 7.8, 0.3 and 110. Any other color uses 7.75 and 0.26 and keeps the previous
            // ShadowColor. With Thickness 20 and white, the stroke is about 2.56 wide and the
            // shadow is shifted by 6.
            if (Color == new SKColor(0, 0, 0, 255) || Color == new SKColor(39, 40, 41, 255) || Color == new SKColor(0, 32, 96, 255))
            {
                shadowThicknessDivide = 7.3f;
                shadowThicknessMultiply = Thickness * 0.25f;
                ShadowColor = new(0, 0, 0, 90);
            }
            else if (Color == new SKColor(255, 255, 255, 255))
            {
                shadowThicknessDivide = 7.8f;
                shadowThicknessMultiply = Thickness * 0.3f;
                ShadowColor = new(0, 0, 0, 110);
            }
            else
            {
                shadowThicknessMultiply = Thickness * 0.26f;
                shadowThicknessDivide = 7.75f;
            }

            // The shadow is moved sideways from the line and ends slightly before the end point
            var angle = (float)Math.Atan2(ep.Y - sp.Y, ep.X - sp.X);
            // Both shadow ends are shifted by the same distance at 90 degrees to the line's angle,
            // so the shadow stays parallel to the line.
            SKPoint shadowStart = new SKPoint(sp.X + shadowThicknessMultiply * (float)Math.Cos(angle + Math.PI / 2), sp.Y + shadowThicknessMultiply * (float)Math.Sin(angle + Math.PI / 2));
            SKPoint shadowEnd = new SKPoint(ep.X + shadowThicknessMultiply * (float)Math.Cos(angle + Math.PI / 2), ep.Y + shadowThicknessMultiply * (float)Math.Sin(angle + Math.PI / 2));
            float shadowLength = 0.98f;
            // The shadow stops at 98% of the shifted segment, so its crossbar sits just short of
            // the line's end.
            SKPoint shadowArrowEnd = new SKPoint(shadowStart.X + (shadowEnd.X - shadowStart.X) * shadowLength, shadowStart.Y + (shadowEnd.Y - shadowStart.Y) * shadowLength);

            // The shadow shares the line's stroke width but is softened by a normal blur of radius
            // 1.
            SKPaint shadowPen = new SKPaint() { IsAntialias = true, Color = ShadowColor, Style = SKPaintStyle.StrokeAndFill, StrokeWidth = Thickness / shadowThicknessDivide, StrokeCap = SKStrokeCap.Round, MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 1.0f) };
            SKPaint _symbolPen = new SKPaint() { IsAntialias = true, Color = Color, Style = SKPaintStyle.StrokeAndFill, StrokeWidth = Thickness / shadowThicknessDivide, StrokeCap = SKStrokeCap.Round };
            

            var shader = SKShader.CreateLinearGradient(
      new SKPoint(sp.X, sp.Y),
      new SKPoint(ep.X, ep.Y),
      new SKColor[] { endColor, c2 },
      new float[] { 0.0f, 1.0f },
      SKShaderTileMode.Clamp);


            SKPath shadowPath = new SKPath();
            shadowPath.MoveTo(shadowStart);
            shadowPath.LineTo(shadowArrowEnd);
            shadowPath.MoveTo(shadowArrowEnd);

            // The arrow is created using addition and substraction with the end point. It is generated by rotating a small arbitary arrow so it look nice with the end of the line
            SKPoint line = default;
            // Direction of the shadow segment, from which the crossbar's perpendicular is built.
            line.X = shadowArrowEnd.X - shadowStart.X;
            line.Y = shadowArrowEnd.Y - shadowStart.Y;
             
            var pDistance = DistanceBetweenPoints(shadowStart, shadowArrowEnd);
            SKPoint normal = default;
            // The perpendicular is normalized to a length of CanvasSize.X / 100 whatever the
            // segment length; with CanvasSize.X 1500 it is 15 long. If start and end coincide,
            // pDistance is zero and the division gives non-finite values.
            normal.X = line.Y / (pDistance / this.CanvasSize.X * 100);
            normal.Y = -line.X / (pDistance / this.CanvasSize.X * 100);
            
            
            SKPoint sideways = default;
            // Offsets of plus and minus 1.57075 times the normal place the crossbar ends
            // symmetrically on both sides of the end point. With a normal of length 15, each half
            // is about 23.6 long.
            sideways.X = shadowArrowEnd.X + 1.57075f * normal.X;
            sideways.Y = shadowArrowEnd.Y + 1.57075f * normal.Y;


            
            SKPoint sideways2 = default;
            sideways2.X = shadowArrowEnd.X + -1.57075f * normal.X;
            sideways2.Y = shadowArrowEnd.Y + -1.57075f * normal.Y;

            // From the end point, one stroke runs to each side; the MoveTo between them keeps the
            // two halves separate strokes.
            shadowPath.LineTo(sideways);
            shadowPath.MoveTo(shadowArrowEnd);
            shadowPath.LineTo(sideways2);

            var fillShadow = new SKPath();
            // GetFillPath turns the round-capped strokes into an outline, which is then drawn with
            // the StrokeAndFill paint.
            shadowPen.GetFillPath(shadowPath, fillShadow);
            canvas.DrawPath(fillShadow, shadowPen);


            // The visible line repeats the construction on the unshifted points over the full
            // length, so its crossbar sits exactly on the end point.
            SKPath path = new SKPath();
            path.MoveTo(sp.X, sp.Y);
            path.LineTo(ep.X, ep.Y);
            path.MoveTo(ep.X, ep.Y);
            
            // The arrow is created using addition and substraction with the end point. It is generated by rotating a small arbitary arrow so it look nice with the end of the line
            SKPoint line2 = default;
            line2.X = ep.X - sp.X;
            line2.Y = ep.Y - sp.Y;
            var pDistance2 = DistanceBetweenPoints(sp, ep);
             
            SKPoint normal2 = default;
            // Same normalization as for the shadow: a perpendicular of length CanvasSize.X / 100.
            normal2.X = line2.Y / (pDistance2 / this.CanvasSize.X * 100);
            normal2.Y = -line2.X / (pDistance2 / this.CanvasSize.X * 100);
            
            
            SKPoint sideways3 = default;
            sideways3.X = ep.X + 1.57075f * normal2.X;
            sideways3.Y = ep.Y + 1.57075f * normal2.Y;


            
            SKPoint sideways4 = default;
            sideways4.X = ep.X + -1.57075f * normal2.X;
            sideways4.Y = ep.Y + -1.57075f * normal2.Y;

            path.LineTo(sideways3);
            path.MoveTo(ep.X, ep.Y);
            path.LineTo(sideways4);
            
            var fillPath = new SKPath();
            // Drawn after the shadow, so the colored line appears on top of it.
            _symbolPen.GetFillPath(path, fillPath);
            canvas.DrawPath(fillPath, _symbolPen);
        }
    }
}
