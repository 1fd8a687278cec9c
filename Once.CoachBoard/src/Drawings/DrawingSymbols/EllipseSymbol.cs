/*
 * Draws an ellipse symbol as a translucent filled oval with a stroked outline on a SkiaSharp
 * canvas. Colours are stored twice: once in the symbol's property list and once in the view
 * model's database element, and each setter writes to both. Each Draw stores the inverse of the
 * canvas matrix, rebuilds the outline from the current position and size, then paints it.
 * ContainsPoint tests against the outline built by the most recent Draw, so it returns false until
 * the symbol has been drawn at least once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public class EllipseSymbol : DrawingSymbol, IDrawingSymbol
    {
        public const string Stringdef = "EllipseSymbol";

        private EllipseSymbolViewModel GetViewModel() => (EllipseSymbolViewModel)ViewModel;

        public SKColor Color
        {
            get
            {
                // The cast relies on the constructor having already added a "Color" entry to the
                // property list.
                var color = GetProperty("Color").Value;
                return (SKColor)color;
            }
            set
            {
                SetProperty("Color", value);
                if (ViewModel != null)
                {
                    GetViewModel().Color = value;
                }
            }
        }

        public SKColor FillColor
        {
            get => (SKColor)GetProperty("FillColor").Value;
            set
            {
                SetProperty("FillColor", value);
                if (ViewModel != null)
                {
                    GetViewModel().FillColor = value;
                }
            }
        }
        private float thickness = 2.0f;
        public float Thickness {
            // The stored thickness is scaled by canvas width over 150. For example, a canvas 1500
            // wide with thickness 2 gives 20, which is used both as the hit tolerance and, divided
            // by 5, as the stroke width.
            get => (float)(CanvasSize.X / 150) * thickness;
            set => thickness = value;
        }


        private List<SKPath> OutlinePath = new();
        public EllipseSymbol(DrawingSymbolViewModelBase? viewModel = null)
        {
            RequiresMatrixTransform = false;
            if (viewModel == null)
            {
                viewModel = CreateDrawingElementViewModel(new DBDrawingElement
                {
                    Type = Stringdef
                });
            }
            SetViewModel(viewModel);
            // The default grey is seeded first. The saved colours below replace it only when the
            // element already stores those keys, so a new element keeps the default.
            Properties.Add(new DrawingSymbolProperty("Color", new SKColor(39, 40, 41)));
            Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor(39, 40, 41)));
            Position = GetViewModel().Position;
            if (GetViewModel().Element.Properties.ContainsKey("Color"))
            {
                Color = GetViewModel().Color;
            }
            if (GetViewModel().Element.Properties.ContainsKey("FillColor"))
            {
                FillColor = GetViewModel().FillColor;
            }
            Size = ((EllipseSymbolViewModel)ViewModel).Size;
            Layer = GetViewModel().Layer;
        }
        public double Radius
        {
            // The getter returns half the absolute width. The setter writes the doubled value into
            // Size.X and keeps Size.Y, so setting 0.05 gives a Size.X of 0.1.
            get => ((float)AbsoluteSize.X) / 2f;
            set => Size = new SKPoint((float)value * 2f, Size.Y);
        }
        public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
        {
            SKPoint absolutePoint = ConvertToAbsolutePoint(point);

            // Only the first outline path is used. The list is empty until the first Draw, which
            // makes this method return false.
            var OutlinePath = (this.OutlinePath != null && this.OutlinePath.Count > 0) ? this.OutlinePath[0] : null;
            if (OutlinePath == null)
            {
                return false;
            }
            // Check if the point is near any of the edges of the polygon.
            bool close = false;
            SKPoint[] pathPoints = OutlinePath.Points;
            for (int i = 0; i < pathPoints.Length; i++)
            {
                // j wraps to 0 after the last point, so the closing edge back to the first point
                // is also tested.
                int j = i < pathPoints.Length - 1 ? i + 1 : 0;
                // SKPath.Points includes the Bezier control points of the oval, so the edge test
                // measures distance to the polygon through those points. A single point is
                // measured against a made-up line to a point offset by (-1, -1).
                double dis = pathPoints.Length > 1
                                ? DrawingSymbol.DistanceFromPointToLine(pathPoints[i], pathPoints[j], ConvertToAbsolutePoint(point))
                                : DrawingSymbol.DistanceFromPointToLine(pathPoints[i], new SKPoint(pathPoints[i].X - 1, pathPoints[i].Y - 1), ConvertToAbsolutePoint(point));
                if (dis < Thickness)
                {
                    close = true;
                    break;
                }
            }

            // A hit is either within Thickness of an edge or inside the filled path.
            return close || OutlinePath.Contains(absolutePoint.X, absolutePoint.Y);
        }

        void CreateOutline()
        {
            // The centre is mapped through the inverse canvas matrix that Draw stored just before
            // calling this method.
            SKPoint position = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));
            // Each radius is a third of the absolute size, so the oval spans two thirds of it. For
            // example, a size of (90, 60) gives an oval 60 by 40 around the centre.
            float rx = (float)AbsoluteSize.X / 3f;
            float ry = (float)AbsoluteSize.Y / 3f;
            var path = new SKPath();
            SKRect oval = new SKRect(position.X - rx, position.Y - ry, position.X + rx, position.Y + ry);
            path.AddOval(oval);

            SKPath rectPath = new SKPath();
            rectPath.AddPath(path, 0, 0);
            OutlinePath = new List<SKPath>() { rectPath };

        }

        public override void UpdatePosition(SKPoint position)
        {
            // The position is written to the property list, the view model and the symbol. Only
            // after that is the parent notified, so it reads the new value.
            SetProperty("Position", position);
            GetViewModel().Position = position;
            Position = position;
            ParentSymbol?.OnChildUpdated(this);
        }

        public override void OnChildUpdated(DrawingSymbol childSymbol)
        {
            Position = new SKPoint(childSymbol.Position.X, childSymbol.Position.Y);
            // The width becomes the geometric mean of the child's size, because dividing by 2 and
            // multiplying by 2 cancel out. For example, a child of size (4, 9) gives a width of 6.
            // The height keeps this symbol's own Height.
            Size = new SKPoint((float)Math.Sqrt(childSymbol.Size.X * childSymbol.Size.Y) / 2 * 2, Height);
        }

        public override void Draw(SKCanvas canvas)
        {
            TransformationMatrix = canvas.TotalMatrix.Invert();
            SKPaint paint = new SKPaint()
            {
                IsAntialias = true,
                Color = Color,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 5,
                StrokeCap = SKStrokeCap.Round
            };
            SKPaint fillPaint = new SKPaint()
            {
                IsAntialias = true,
                Color = FillColor != SKColors.Transparent ? FillColor.WithAlpha(150) : FillColor,
                Style = SKPaintStyle.Fill
            };
            CreateOutline();

            if (OutlinePath.Count > 0)
            {
                // The fill is painted first and the stroke second, so the outline sits on top of
                // the fill.
                canvas.DrawPath(OutlinePath[0], fillPaint);
                canvas.DrawPath(OutlinePath[0], paint);
            }
        }
    }
}
