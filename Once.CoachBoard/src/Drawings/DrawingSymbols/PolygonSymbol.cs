/*
 * Draws a closed polygon through a list of corner points, filling it with a half-transparent
 * colour and stroking the edge, which can be dashed. Each corner has a child DrawingSymbol, kept
 * in the same index order as Centers. The constructor makes one child per stored point, and the
 * collection handler adds, clears or moves children as Centers changes. OnChildUpdated writes a
 * moved child's position back into Centers, and the view model, which owns the collection, stores
 * the points on the element after every change. Draw rebuilds the outline that ContainsPoint
 * tests, so only the corner check works before the first draw.
 */
using Once.CoachBoard.Drawings;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public class PolygonSymbol : DrawingSymbol, IDrawingSymbol
    {
        public const string Stringdef = "PolygonSymbol";

        private PolygonSymbolViewModel GetViewModel()
        {
            return (PolygonSymbolViewModel)ViewModel;
        }
        private ObservableCollection<SKPoint> centers;
        /// <summary>
        /// The view model's collection is used when one is set; the setter writes both places.
        /// </summary>
        public ObservableCollection<SKPoint> Centers
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().Centers;
                }
                else
                {
                    return centers;
                }
            }
            set
            {
                if (ViewModel != null)
                {
                    GetViewModel().Centers = value;
                }
                centers = value;
            }
        }



        /// <summary>
        /// Handles three kinds of change. Add appends a child at the new point. Reset removes every
        /// child. Replace moves the child at the same index, which relies on Children and Centers
        /// staying in the same order. For example, OnChildUpdated sets Centers[2], which raises
        /// Replace and moves Children[2] to the same point.
        /// </summary>
        private void Centers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                DrawingSymbol child = new DrawingSymbol();
                child.Position = (SKPoint)e.NewItems[0];
                child.ParentSymbol = this;
                Children.Add(child);
            }
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                Children.Clear();
            }
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                SKPoint centerPoint = (SKPoint)e.NewItems[0];
                Children[e.NewStartingIndex].Position = centerPoint;
            }
        }
        public SKColor Color
        {
            get
            {
                return (SKColor)GetProperty("Color").Value;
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
            get
            {
                return (SKColor)GetProperty("FillColor").Value;
            }
            set
            {
                SetProperty("FillColor", value);
                if (ViewModel != null)
                {
                    GetViewModel().FillColor = value;
                }
            }
        }
        /// <summary>
        /// Stored as a number; Draw treats only the value 1 as dashed.
        /// </summary>
        public double IsDashed
        {
            get
            {
                return (double)GetProperty("IsDashed").Value;
            }
            set
            {
                SetProperty("IsDashed", value);
                if (ViewModel != null)
                {
                    GetViewModel().IsDashed = value;
                }
            }
        }

        private float thickness = 2f;
        /// <summary>
        /// Canvas width 1500 with the default 2 gives 20, so the edge stroke is 20 / 5 = 4.
        /// </summary>
        private float Thickness
        {
            get
            {
                return (CanvasSize.X / 150) * thickness;
            }
            set
            {
                thickness = value;
            }
        }

        List<SKPath> OutlinePath = new List<SKPath>();
        /// <summary>
        /// A new element starts with an empty Centers list stored. The handler is attached before
        /// the view model's Centers is assigned back; that assignment uses the same collection, so
        /// the handler stays attached. Color and FillColor are copied only when the element holds
        /// them, so the dark grey defaults stay otherwise. One child is created per existing
        /// corner.
        /// </summary>
        public PolygonSymbol(DrawingSymbolViewModelBase viewModel = null)
        {
            if(viewModel == null)
            {
                var dbDrawingElement = new DBDrawingElement()
                {
                    Type = Stringdef
                };
                dbDrawingElement.SetPoints("Centers", new List<SKPoint>());
                viewModel = CreateDrawingElementViewModel(dbDrawingElement);
            }
            SetViewModel(viewModel);
            
            
            if (Centers == null)
            {
                Centers = new ObservableCollection<SKPoint>();
            }
            Centers.CollectionChanged += Centers_CollectionChanged;
            Properties.Add(new DrawingSymbolProperty("Color", new SKColor(39, 40, 41, 255)));
            Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor(39, 40, 41, 255)));
            if (GetViewModel().Element.Properties.ContainsKey("Color"))
            {
                Color = GetViewModel().Color;
            }
            if (GetViewModel().Element.Properties.ContainsKey("FillColor"))
            {
                FillColor = GetViewModel().FillColor;
            }
            Centers = GetViewModel().Centers;
            Layer = GetViewModel().Layer;

            IsDashed = GetViewModel().IsDashed;


            foreach (var point in Centers)
            {
                DrawingSymbol child = new DrawingSymbol();
                child.Position = point;
                child.ParentSymbol = this;
                Children.Add(child);
            }
        }

        /// <summary>
        /// A hit counts if the point is within 10 units of any mapped corner, which allows corners
        /// to be grabbed, or inside the drawn outline.
        /// </summary>
        public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
        {
            SKPoint transformedPoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(point));
            for (int i = 0; i < Centers.Count; i++)
            {
                SKPoint centerAbsolute = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Centers[i]));
                float radius = 10f;
                if (SKPoint.Distance(transformedPoint, centerAbsolute) <= radius)
                {
                    return true;
                }
            }
            if (OutlinePath != null && OutlinePath.Count > 0)
            {
                for (int i = 0; i < OutlinePath.Count; i++)
                {
                    if (OutlinePath[i].Contains(transformedPoint.X, transformedPoint.Y))
                    {
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Writing Centers[index] raises Replace, which repositions the child and makes the view
        /// model store the updated points.
        /// </summary>
        public override void OnChildUpdated(DrawingSymbol childSymbol)
        {
            var index = Children.IndexOf(childSymbol);
            if (index > -1)
            {
                DrawingSymbol child = (DrawingSymbol)childSymbol;
                Centers[index] = child.Position;
            }
        }

        /// <summary>
        /// Adds nothing when there are no corners, so Draw then draws nothing. The first LineTo
        /// returns to the starting corner, and Close joins the last corner back to the first. The
        /// path is then mapped by the inverted canvas matrix into the same space that ContainsPoint
        /// uses.
        /// </summary>
        private void CreateOutline()
        {
            OutlinePath.Clear();
            SKPath path = new SKPath();
            if(Centers.Count > 0)
            {
                path.MoveTo(ConvertToAbsolutePoint(Centers[0]));
                foreach(var center in Centers.ToArray())
                {
                    path.LineTo(ConvertToAbsolutePoint(center));
                }
                path.Close();
                {
                    path.Transform(TransformationMatrix);
                    OutlinePath.Add(path);
                }
            }
        }
        /// <summary>
        /// Stores this frame's inverted matrix before building the outline, because CreateOutline
        /// and later hit tests both use it.
        /// </summary>
        public override void Draw(SKCanvas canvas)
        {
            TransformationMatrix = canvas.TotalMatrix.Invert();
            var paint = new SKPaint()
            {
                IsAntialias = true,
                Color = Color,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 5,
                StrokeCap = SKStrokeCap.Round
            };
            if(IsDashed == 1)
            {
                // Dashes are 18 units drawn and 12 units skipped.
                paint.PathEffect = SKPathEffect.CreateDash(new float[] { 18f, 12f }, 0.0f);
            }
            var fillPaint = new SKPaint()
            {
                IsAntialias = true,
                Color = FillColor != SKColors.Transparent ? FillColor.WithAlpha(150) : FillColor,
                Style = SKPaintStyle.Fill
            };
            CreateOutline();
            if (OutlinePath != null && OutlinePath.Count > 0)
            {
                // The fill is drawn first so the stroked edge stays on top.
                canvas.DrawPath(OutlinePath[0], fillPaint);
                canvas.DrawPath(OutlinePath[0], paint);
            }
        }
    }

    /// <summary>
    /// Owns the corner collection and keeps the element's stored points equal to it.
    /// </summary>
    public class PolygonSymbolViewModel : DrawingSymbolViewModelBase
    {
        private ObservableCollection<SKPoint> _centers;

        /// <summary>
        /// Moves the change handler from the old collection to the new one, so only the current
        /// collection updates the element, then stores its points.
        /// </summary>
        public ObservableCollection<SKPoint> Centers
        {
            get
            {
                return _centers;
            }
            set
            {
                if(_centers != null )
                {
                    _centers.CollectionChanged -= Centers_CollectionChanged;
                }

                _centers = value;

                if (_centers != null)
                {
                    _centers.CollectionChanged += Centers_CollectionChanged;
                }
                Element.SetPoints(nameof(Centers), value);
            }
        }

        private void Centers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Element.SetPoints(nameof(Centers), _centers);
        }

        public SKColor Color
        {
            get
            {
                return Element.GetColorOrDefault(nameof(Color));
            }
            set
            {
                Element.SetColor(nameof(Color), value);
            }
        }
        public SKColor FillColor
        {
            get
            {
                return Element.GetColorOrDefault(nameof(FillColor));
            }
            set
            {
                Element.SetColor(nameof(FillColor), value);
            }
        }
        public double IsDashed
        {
            get
            {
                // Read without a type argument, unlike the typed SetValue<double> call in the
                // setter.
                return Element.GetValueOrDefault((nameof(IsDashed)));
            }
            set
            {
                Element.SetValue<double>(nameof(IsDashed), value);
            }
        }
        /// <summary>
        /// Loads the stored points into a new collection and subscribes to it, so every later
        /// change is written back to the element.
        /// </summary>
        public PolygonSymbolViewModel(DBDrawingElement element)
        {
            Element = element;
            _centers = new ObservableCollection<SKPoint>(Element.GetPointsOrDefaults(nameof(Centers)));
            _centers.CollectionChanged += Centers_CollectionChanged;
        }
    }
}
