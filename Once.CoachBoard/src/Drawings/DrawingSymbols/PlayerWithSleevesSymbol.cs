/*
 * Draws a player marker on a Skia canvas: an optional fading ring, two curved sleeve shapes on
 * either side, and then a gradient-filled circle with its text centred inside. The three colours
 * are kept in the symbol's property list and are also copied into a view model, which stores them
 * on a database drawing element. Text, font size and the pulse setting come from the view model
 * when one is set and from local fields otherwise. Hit-testing depends on drawing: Draw stores the
 * inverted canvas matrix, and DrawCircleWithNumber builds the circle path that ContainsPoint
 * tests, so a hit test before the first draw finds nothing.
 */
using Once.CoachBoard.Drawings;
using Once.CoachBoard.Infrastructure;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Helper;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public class PlayerWithSleevesSymbol : DrawingSymbol, IDrawingSymbol
    {
        /// <summary>
        /// Scale for the ring's fade: alpha is 255 - 215 * (PulseRadius / 25), so 255 at radius 0,
        /// about 147 at 12.5 and 40 at 25.
        /// </summary>
        private float maxPulseRadius = 25;

        public const string Stringdef = "PlayerWithSleevesSymbol";

        /// <summary>
        /// Three draw helpers share this value. DrawPulsatingRing and DrawCircleWithNumber set it,
        /// and DrawSleeves reads whatever was set last. On a first draw with no pulse it is still
        /// 0, so the sleeves fall back to a size based on FontSize.
        /// </summary>
        private float halfWidth;

        private PlayerWithSleevesSymbolViewModel GetViewModel()
        {
            return (PlayerWithSleevesSymbolViewModel)ViewModel;
        }


        /// <summary>
        /// Read from the symbol's property list, not from the view model; the setter writes to both
        /// so the element keeps the same colour.
        /// </summary>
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
        public SKColor BackgroundColor
        {
            get
            {
                return (SKColor)GetProperty("BackgroundColor").Value;
            }
            set
            {
                SetProperty("BackgroundColor", value);
                if (ViewModel != null)
                {
                    GetViewModel().BackgroundColor = value;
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
        private double fontSize;
        /// <summary>
        /// The view model's value wins when a view model is set; the setter also updates the local
        /// field so the two stay equal.
        /// </summary>
        public double FontSize
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().FontSize;
                }
                else
                {
                    return fontSize;
                }
            }
            set
            {
                if (ViewModel != null)
                {
                    GetViewModel().FontSize = value;
                }
                fontSize = value;
            }
        }
        private string text = string.Empty;
        public string Text
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().Text;
                }
                else
                {
                    return text;
                }
            }
            set
            {
                if (ViewModel != null)
                {
                    GetViewModel().Text = value;
                }
                text = value;
            }
        }

        /// <summary>
        /// Derived from Size.X alone: setting 10 makes Size (20, 20), and Size (20, 20) reads back
        /// as 10.
        /// </summary>
        public double Radius
        {
            get
            {
                return Size.X / 2;
            }
            set
            {
                Size = new SKPoint((float)value * 2, (float)value * 2);
            }
        }

        public override float Width
        {
            get
            {
                return (float)Radius * 2;
            }
        }

        /// <summary>
        /// Scaled by the canvas aspect ratio: radius 10 on an 800 by 600 canvas gives 20 * 800 /
        /// 600, about 26.7.
        /// </summary>
        public override float Height
        {
            get
            {
                return ((float)Radius * 2) * CanvasSize.X / CanvasSize.Y;
            }
        }

        /// <summary>
        /// Position in absolute canvas units, mapped through TransformationMatrix, the inverted
        /// canvas matrix that Draw stores; the circle, sleeves and ring are all centred here.
        /// </summary>
        public SKPoint TransformationPosition
        {
            get
            {
                return TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));
            }
        }
        private string pulsate;
        public string Pulsate
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().Pulsate;
                }
                else
                {
                    return pulsate;
                }
            }
            set
            {
                if (ViewModel != null)
                {
                    GetViewModel().Pulsate = value;
                }
                pulsate = value;
            }
        }

        private float thickness = 2f;
        /// <summary>
        /// Scales with canvas width: at width 1500 and the default 2 this gives 20, and the strokes
        /// use a twelfth of that, about 1.8.
        /// </summary>
        public float Thickness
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

        public double TransformedRadius
        {
            get
            {
                // The radius converted to absolute units along X, then enlarged by 10 percent.
                return ConvertToAbsolutePoint(new SKPoint((float)Radius, 0)).X * 1.1;
            }
        }
        SKPath OutlinePath { get; set; }
        /// <summary>
        /// The view model must be set before the defaults are added and the values copied in,
        /// because those steps read and write through it. Color and FillColor are taken from the
        /// element only when it holds those keys, so the blue defaults stay otherwise;
        /// BackgroundColor is copied every time. Null text and pulse values become empty strings.
        /// </summary>
        public PlayerWithSleevesSymbol(DrawingSymbolViewModelBase viewModel = null)
        {
            RequiresMatrixTransform = false;
            IsPlayerSymbol = true;
            if (viewModel == null)
            {
                viewModel = CreateDrawingElementViewModel(new Infrastructure.DatabaseModels.DBDrawingElement()
                {
                    Type = PlayerWithSleevesSymbol.Stringdef
                });
            }
            SetViewModel(viewModel);
            Properties.Add(new DrawingSymbolProperty("Color", new SKColor(31, 95, 255, 255)));
            Properties.Add(new DrawingSymbolProperty("BackgroundColor", new SKColor(255, 255, 255, 255)));
            Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor(31, 95, 255, 255)));
            Position = GetViewModel().Position;
            Size = GetViewModel().Size;
            Layer = GetViewModel().Layer;
            if (GetViewModel().Element.Properties.ContainsKey("Color"))
            {
                Color = GetViewModel().Color;
            }
            BackgroundColor = GetViewModel().BackgroundColor;
            if (GetViewModel().Element.Properties.ContainsKey("FillColor"))
            {
                FillColor = GetViewModel().FillColor;
            }
            FontSize = GetViewModel().FontSize;
            Text = GetViewModel().Text == null ? string.Empty : GetViewModel().Text;
            Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;
        }
        public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
        {
            // Maps the point the same way the circle centre is mapped, so it can be tested against
            // the path built while drawing.
            SKPoint transformedPoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(point));
            bool result = false;
            if (OutlinePath != null && OutlinePath.Contains(transformedPoint.X, transformedPoint.Y))
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Writes the position to the property list, the view model and Position, then tells any
        /// parent symbol that this child has moved.
        /// </summary>
        public override void UpdatePosition(SKPoint position)
        {
            SetProperty("Position", position);
            GetViewModel().Position = position;
            Position = position;
            ParentSymbol?.OnChildUpdated(this);
        }
        /// <summary>
        /// Rebuilds the hit-test path as a circle of radius AbsoluteSize.X / 2 around
        /// TransformationPosition, copied into a new path.
        /// </summary>
        private void CreateOutline()
        {
            SKPath path = new SKPath();
            path.AddCircle(TransformationPosition.X, TransformationPosition.Y, AbsoluteSize.X / 2);
            {
                SKPath outline = new SKPath();
                outline.AddPath(path, 0, 0);
                OutlinePath = outline;
            }
        }
        /// <summary>
        /// The fill runs from Color at the top edge to half of Color at the bottom edge: (31, 95,
        /// 255) gives (15, 47, 127) after the byte casts. The outline and text are black when Color
        /// is white, and white otherwise.
        /// </summary>
        void DrawCircleWithNumber(SKCanvas canvas)
        {
            var opacity = 255;
            var color = new Avalonia.Media.Color((byte)opacity, (byte)(Color.Red * 0.5), (byte)(Color.Green * 0.5), (byte)(Color.Blue * 0.5));
            CreateOutline();
            halfWidth = AbsoluteSize.X / 2;
            var paint = new SKPaint()
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 11
            };
            var fillPaint = new SKPaint()
            {
                IsAntialias = true,
                Color = Color,
                Style = SKPaintStyle.Fill,
                Shader = SKShader.CreateLinearGradient(new SKPoint(TransformationPosition.X, TransformationPosition.Y - halfWidth), new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth), new SKColor[] {Color, new SKColor(color.R, color.G, color.B, color.A) }, null, SKShaderTileMode.Clamp),
            };
            var numberPaint = new SKPaint()
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                TextAlign = SKTextAlign.Center,
                FilterQuality = SKFilterQuality.High,
                TextSize = Text.Length > 2 ? halfWidth : (halfWidth * 1.34375f), // Text longer than two characters needs a smaller font size
            };
            canvas.DrawPath(OutlinePath, fillPaint);
            canvas.DrawPath(OutlinePath, paint);
            // Both the main text and the underscore drawn below use this typeface.
            numberPaint.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");
            canvas.DrawText(Text, TransformationPosition.X, TransformationPosition.Y + (halfWidth / 2), numberPaint); // We have to add a touch to the y value to achieve vertical centering.
            if(Text == "6" || Text == "9") // Add an underscore to 6's and 9's to differentiate between upside-down 6's and 9's
            {
                canvas.DrawText("_", TransformationPosition.X, TransformationPosition.Y + (halfWidth / 1.9f), numberPaint);
            }
        }
        /// <summary>
        /// Builds two closed curved shapes. The left one starts at x - r and the right one, a
        /// mirror image, at x + r, and both end at the bottom of the circle (x, y + r). They are
        /// drawn before the circle, which covers their inner parts. The gradient runs from a fifth
        /// of Color at y - r/2 to full Color at y + r.
        /// </summary>
        void DrawSleeves(SKCanvas canvas)
        {
            var opacity = 255;
            var color = new Avalonia.Media.Color((byte)opacity, (byte)(Color.Red * 0.2), (byte)(Color.Green * 0.2), (byte)(Color.Blue * 0.2));
            // Used only while no circle or ring has set halfWidth yet.
            if(halfWidth == 0)
            {
                halfWidth = (float)FontSize * 1.28f;
            }
            float x = TransformationPosition.X;
            float y = TransformationPosition.Y;
            float r = halfWidth;
            var rankLetter = new SKPath();
            float bend = r * 0.6f;
            float bend2 = r * 0.6f;
            float bend3 = r * 0.4f;
            float x1 = x - r;
            float y1 = y;

            rankLetter.MoveTo(x1, y1);
            rankLetter.CubicTo(x1 - (bend * 0.6f), y1 - (bend2 * 0.35f), x1 - (bend * 0.75f), y1 + (bend2 * 0.5f), x1 - (bend * 0.6f), y1 + (bend2 * 0.35f));
            rankLetter.CubicTo(x1 - (bend3 * 0.75f), y1 + bend2, x - (r * 0.5f), y + r, x, y + r);
            rankLetter.Close();
            float x2 = x + r;
            float y2 = y;

            rankLetter.MoveTo(x2, y2);
            rankLetter.CubicTo(x2 + (bend * 0.6f), y2 - (bend2 * 0.35f), x2 + (bend * 0.75f), y2 + (bend2 * 0.5f), x2 + (bend * 0.6f), y2 + (bend2 * 0.35f));
            rankLetter.CubicTo(x2 + (bend3 * 0.75f), y2 + bend2, x + (r * 0.5f), y + r, x, y + r);
            rankLetter.Close();
            var sleevePaint = new SKPaint()
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Shader = SKShader.CreateLinearGradient(new SKPoint(x, y - (r * 0.5f)),new SKPoint(x, y + r), new SKColor[] { new SKColor(color.R, color.G, color.B, color.A), Color }, new float[] { 0.0f, 1.0f }, SKShaderTileMode.Clamp)
            };
            var strokePaint = new SKPaint()
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 11
            };
            canvas.DrawPath(rankLetter, sleevePaint);
            canvas.DrawPath(rankLetter, strokePaint);
        }

        /// <summary>
        /// The ring fades as PulseRadius grows. Either of the two listed blues is drawn as plain
        /// SKColors.Blue, and every other colour keeps its own RGB. The ring's radius is 78 percent
        /// of the half width plus PulseRadius.
        /// </summary>
        void DrawPulsatingRing(SKCanvas canvas)
        {
            var paint = new SKPaint()
            {
                IsAntialias = true,
                Color = (Color == new SKColor(31, 95, 255, 255) || Color == new SKColor(0, 112, 192, 255)) ? SKColors.Blue.WithAlpha((byte)(255 - (215 * (PulseRadius/maxPulseRadius)))) : Color.WithAlpha((byte)(255 - (215 * (PulseRadius / maxPulseRadius)))),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 2f
            };
            halfWidth = AbsoluteSize.X / 2;
            canvas.DrawCircle(TransformationPosition.X, TransformationPosition.Y, (halfWidth * 0.78f) + PulseRadius, paint);
        }

        /// <summary>
        /// Only Color is reported as drawn; FillColor and BackgroundColor are excluded.
        /// </summary>
        public override bool IsColorPropertyDrawn(string propertyName)
        {
            return !(propertyName == "FillColor" || propertyName == "BackgroundColor");
        }
        public override void Draw(SKCanvas canvas)
        {
            // Must come first, because every TransformationPosition read in the helpers uses this
            // frame's inverted matrix.
            TransformationMatrix = canvas.TotalMatrix.Invert();
            canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);
            // The ring comes first and the circle last, so each layer is painted over the one
            // before it.
            if(!string.IsNullOrEmpty(Pulsate))
            {
                DrawPulsatingRing(canvas);
            }
            DrawSleeves(canvas);
            DrawCircleWithNumber(canvas);
        }
    }

    /// <summary>
    /// Reads and writes each value by key on the database element; the symbol class mirrors its
    /// colours and other settings into it.
    /// </summary>
    public class PlayerWithSleevesSymbolViewModel : DrawingSymbolViewModelBase
    {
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
        public SKColor BackgroundColor
        {
            get
            {
                return Element.GetColorOrDefault("BackgroundColor");
            }
            set
            {
                Element.SetColor("BackgroundColor", value);
            }
        }
        public SKColor FillColor
        {
            get
            {
                return Element.GetColorOrDefault("FillColor");
            }
            set
            {
                Element.SetColor("FillColor", value);
            }
        }
        public double FontSize
        {
            get
            {
                return Element.GetValueOrDefault<double>("FontSize");
            }
            set
            {
                Element.SetValue("FontSize", value);
            }
        }
        public double Radius
        {
            get
            {
                return Element.GetValueOrDefault<double>(nameof(Radius));
            }
            set
            {
                Element.SetValue<double>(nameof(Radius), value);
            }
        }
        public string Text
        {
            get
            {
                return Element.GetValueOrDefault<string>(nameof(Text));
            }
            set
            {
                Element.SetValue<string>(nameof(Text), value);
            }
        }
        public string Pulsate
        {
            get
            {
                return Element.GetValueOrDefault<string>(nameof(Pulsate));
            }
            set
            {
                Element.SetValue<string>(nameof(Pulsate), value);
            }
        }

        public PlayerWithSleevesSymbolViewModel(DBDrawingElement element)
        {
            Element = element;
        }
    }
}
