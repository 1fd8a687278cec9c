/*
 * Draws two jersey-shaped player markers with SkiaSharp and defines the view models that persist
 * their settings as keyed values on a DBDrawingElement. Each symbol keeps its colors in the
 * inherited property list and copies them to its view model. Font size, number, caption text and
 * the pulse flag are read from the view model whenever one is attached. Draw has to run before hit
 * testing, because it captures the inverse canvas matrix that both drawing and ContainsPoint use
 * to map positions, and it rebuilds the circle that ContainsPoint tests against.
 * PlayerWithJerseyAndTextSymbol also draws a caption box below the jersey, while
 * PlayerSymbolViewModel stores the same kind of values plus Number and PlayerDesign.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Helper;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    /// <summary>
    /// Represents a player symbol for drawing on a canvas.
    /// </summary>
    public class PlayerSymbolViewModel : DrawingSymbolViewModelBase
    {
        /// <summary>
        /// Each view-model property is a thin accessor over the element, keyed by the property's
        /// own name. Nothing is cached in the view model itself, so every get goes back to the
        /// element.
        /// </summary>
        public SKColor Color
        {
            get
            {
                return Element.GetColorOrDefault("Color");
            }
            set
            {
                Element.SetColor("Color", value);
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
                Element.SetValue<double>("FontSize", value);
            }
        }
        public double Radius
        {
            get
            {
                return Element.GetValueOrDefault<double>("Radius");
            }
            set
            {
                Element.SetValue<double>("Radius", value);
            }
        }
        /// <summary>
        /// Stored as a double under its own key, separate from the string PlayerNumber below. This
        /// class does not keep the two in step.
        /// </summary>
        public double Number
        {
            get
            {
                return Element.GetValueOrDefault<double>("Number");
            }
            set
            {
                Element.SetValue<double>("Number", value);
            }
        }
        public string PlayerNumber
        {
            get
            {
                return Element.GetValueOrDefault<string>("PlayerNumber");
            }
            set
            {
                Element.SetValue<string>("PlayerNumber", value);
            }
        }
        public string Text
        {
            get
            {
                return Element.GetValueOrDefault<string>("Text");
            }
            set
            {
                Element.SetValue<string>("Text", value);
            }
        }
        public string PlayerDesign
        {
            get
            {
                return Element.GetValueOrDefault<string>("PlayerDesign");
            }
            set
            {
                Element.SetValue<string>("PlayerDesign", value);
            }
        }
        public string Pulsate
        {
            get
            {
                return Element.GetValueOrDefault<string>("Pulsate");
            }
            set
            {
                Element.SetValue<string>("Pulsate", value);
            }
        }
        /// <summary>
        /// Every property above reads and writes through this element, so the element is the only
        /// state the view model holds.
        /// </summary>
        public PlayerSymbolViewModel(DBDrawingElement element) : base()
        {
            this.Element = element;
        }
    }
    /// <summary>
    /// Player marker that draws a jersey with the player number inside a circular hit area and,
    /// when Text is non-empty, a caption box underneath it.
    /// </summary>
    public class PlayerWithJerseyAndTextSymbol : DrawingSymbol, IDrawingSymbol
    {
        /// <summary>
        /// Used as the Type of the new DBDrawingElement the constructor creates when no view model
        /// is passed in. The new modifier hides the base constant of the same name.
        /// </summary>
        public new const string Stringdef = "PlayerWithJerseyAndTextSymbol";

        /// <summary>
        /// Divisor for the pulse fade: the ring's alpha reaches 40 when PulseRadius equals this
        /// value.
        /// </summary>
        private float maxPulseRadius = 25;
        private string playerNumber = string.Empty;
        private string text = string.Empty;
        private float thickness = 2;

        /// <summary>
        /// Rebuilt by CreateOutline on every jersey draw. It stays empty until the first Draw, so
        /// ContainsPoint returns false before then.
        /// </summary>
        private List<SKPath> OutlinePath = new List<SKPath>();
        /// <summary>
        /// These fields are used only when no view model is attached; the matching properties read
        /// the view model first.
        /// </summary>
        private double fontSize;
        private string pulsate;
        /// <summary>
        /// Returns null when the attached view model is of another type. Members that dereference
        /// it without a check therefore need a PlayerWithJerseyAndTextSymbolViewModel.
        /// </summary>
        private PlayerWithJerseyAndTextSymbolViewModel GetViewModel()
        {
            return ViewModel as PlayerWithJerseyAndTextSymbolViewModel;
        }

        /// <summary>
        /// Colors live in the inherited property list, where the constructor registers them with
        /// defaults, and each set also copies the value to the view model so the drawn and
        /// persisted colors match. The getter casts the stored object to SKColor, so the property
        /// must be registered before the first read.
        /// </summary>
        public SKColor Color
        {
            get
            {
                return (SKColor)GetProperty(nameof(Color)).Value;
            }
            set
            {
                SetProperty(nameof(Color), value);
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
                return (SKColor)GetProperty(nameof(FillColor)).Value;
            }
            set
            {
                SetProperty(nameof(FillColor), value);
                if (ViewModel != null)
                {
                    GetViewModel().FillColor = value;
                }
            }
        }
        /// <summary>
        /// Derived from the square Size, not from the view model's Radius key. For example, setting
        /// 0.05 gives Size (0.1, 0.1), and Radius then reads back 0.05.
        /// </summary>
        public double Radius
        {
            get
            {
                return this.Size.X / 2;
            }
            set
            {
                this.Size = new SKPoint((float)value * 2, (float)value * 2);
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
        /// Scales the width by the canvas aspect ratio. With Size.X 0.1 on a 1000 by 500 canvas,
        /// Height is 0.1 * 1000 / 500 = 0.2.
        /// </summary>
        public override float Height
        {
            get
            {
                return (float)Radius * 2 * CanvasSize.X / CanvasSize.Y;
            }
        }

        /// <summary>
        /// Maps the absolute position through TransformationMatrix, which Draw sets to the inverse
        /// of the canvas matrix. The result is the jersey centre in the canvas's local coordinates,
        /// and it depends on the matrix captured by the most recent Draw.
        /// </summary>
        public SKPoint TransformationPosition
        {
            get
            {
                return TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));
            }
        }

        public SKColor BackgroundColor
        {
            get
            {
                return (SKColor)GetProperty(nameof(BackgroundColor)).Value;
            }
            set
            {
                SetProperty(nameof(BackgroundColor), value);
                if (ViewModel != null)
                {
                    GetViewModel().BackgroundColor = value;
                }                
            }
        }
        /// <summary>
        /// Reads prefer the view model. Writes go to both the view model and the field, so the
        /// field always holds the last value written.
        /// </summary>
        public double FontSize
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().FontSize;
                }
                return fontSize;
            }
            set
            {
                if (ViewModel != null)
                {
                    GetViewModel().FontSize = value;
                }
                this.fontSize = value;
            }
        }
        public string PlayerNumber
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().PlayerNumber;
                }
                return playerNumber;
            }
            set
            {
                if (ViewModel != null)
                {
                    GetViewModel().PlayerNumber = value;
                }
                this.playerNumber = value;                
            }
        }
        public string Pulsate
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().Pulsate;
                }
                return pulsate;
            }
            set
            {
                if (ViewModel != null)
                {
                    GetViewModel().Pulsate = value;
                }
                this.pulsate = value;                
            }
        }
        public string Text
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().Text;
                }
                return text;
            }
            set
            {
                if (ViewModel != null)
                {
                    GetViewModel().Text = value;
                }
                this.text = value;                
            }
        }
        /// <summary>
        /// Scales the stored factor by canvas width: with the default 2 on a 1500-wide canvas, the
        /// result is 1500 / 150 * 2 = 20. The setter stores the raw factor, so a get does not
        /// return the value that was set.
        /// </summary>
        public float Thickness
        {
            get
            {
                return CanvasSize.X / 150 * this.thickness;
            }
            set
            {
                this.thickness = value;
            }
        }

        /// <summary>
        /// Order matters here. The view model is attached first because the property setters below
        /// write through it. The default colors are then registered, so the copies from the view
        /// model land on existing properties. Color and FillColor are copied only when the element
        /// already has those keys, so a new element keeps the blue and white defaults.
        /// BackgroundColor is copied unconditionally, so it always takes whatever the view model
        /// returns.
        /// </summary>
        public PlayerWithJerseyAndTextSymbol(DrawingSymbolViewModelBase viewModel = null)
        {
            RequiresMatrixTransform = false;
            IsPlayerSymbol = true;

            if (viewModel == null)
            {
                // The passed-in or created view model must be a
                // PlayerWithJerseyAndTextSymbolViewModel. Otherwise GetViewModel returns null and
                // the dereferences below throw.
                viewModel = DrawingSymbol.CreateDrawingElementViewModel(new DBDrawingElement { Type = Stringdef });
            }
            SetViewModel(viewModel);

            Properties.Add(new DrawingSymbolProperty("Color", new SKColor(31, 95, 255, 255)));
            Properties.Add(new DrawingSymbolProperty("BackgroundColor", new SKColor(255, 255, 255, 255)));
            Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor(255, 255, 255, 255)));
            
            // Position, Size and Layer are taken from the view model before any color is copied.
            // Size then drives Radius, Width and Height.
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

            // Null strings are turned into empty strings. Because these setters write through, the
            // empty value is also stored back into the element.
            PlayerNumber = GetViewModel().PlayerNumber == null ? string.Empty : GetViewModel().PlayerNumber;
            Text = GetViewModel().Text == null ? string.Empty : GetViewModel().Text;
            Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;
        }

        /// <summary>
        /// Maps the point the same way TransformationPosition maps Position, so the test runs in
        /// the space where CreateOutline built the circle. The hit area is the circle of radius
        /// AbsoluteSize.X / 2 around the jersey centre.
        /// </summary>
        public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
        {
            SKPoint relativePoint = ConvertToAbsolutePoint(point);
            var transformedPoint = TransformationMatrix.MapPoint(relativePoint);

            List<SKPath> localList = OutlinePath; // local copy (avoid lock)
            if (localList == null) return false;

            // An empty outline list, as before the first Draw, means no hit.
            int count = localList.Count;
            SKPath circlePath = count > 0 ? localList[0] : null;
            if (circlePath == null) return false;

            SKPath jerseyPath = count == 2 ? localList[1] : null;

            if (jerseyPath != null)
            {
                return circlePath.Contains(transformedPoint.X, transformedPoint.Y) ||
                       jerseyPath.Contains(transformedPoint.X, transformedPoint.Y);
            }
            else
            {
                return circlePath.Contains(transformedPoint.X, transformedPoint.Y);

            }
        }
       
        /// <summary>
        /// Writes the position to the property list, the view model and the base Position. Only
        /// then is the parent notified, so it sees the new value everywhere.
        /// </summary>
        public override void UpdatePosition(SKPoint position)
        {
            SetProperty(nameof(Position), position);
            GetViewModel().Position = position;

            Position = position;
            // Notification is skipped when the symbol has no parent.
            ParentSymbol?.OnChildUpdated(this);
        }

        /// <summary>
        /// Clears the list first, so it holds only the circle for the current frame. The circle is
        /// built in the same inverse-mapped space as the jersey, with radius half the absolute
        /// width.
        /// </summary>
        private void CreateOutline()
        {
            OutlinePath.Clear();
            SKPath circlePath = new SKPath();

            SKPoint point = this.TransformationPosition;

            // Draw a solid circle
            circlePath.AddCircle(point.X, point.Y, this.AbsoluteSize.X / 2, SKPathDirection.Clockwise);

            SKPath pointOutline = new SKPath();
            pointOutline.AddPath(circlePath, 0, 0, SKPathAddMode.Append);
            OutlinePath.Add(pointOutline);
        }

        /// <summary>
        /// Set by DrawJersey and read by DrawPulsatingRing. Draw calls the ring before the jersey,
        /// so the ring uses the previous frame's value. On the very first frame the value is still
        /// 0, and the ring falls back to FontSize * 2.
        /// </summary>
        private float halfWidth;
        /// <summary>
        /// Rebuilds the hit outline, then draws the jersey shape, its gradient fill, its white
        /// border and the number. Every coordinate is the centre plus a multiple of halfWidth, so
        /// the shape scales with AbsoluteSize.X. With halfWidth 40, the neck spans cx ± 7.8 at cy −
        /// 42, the widest torso points are at cx ± 32.8, and the hem runs from cx − 22 to cx + 22
        /// at cy + 36.
        /// </summary>
        private void DrawJersey(SKCanvas canvas)
        {
            CreateOutline();

            this.halfWidth = this.AbsoluteSize.X / 2;

            // Center of the circle
            float cx = this.TransformationPosition.X;
            // Screen y grows downward, so negative offsets lie above the centre. The neck line at
            // −1.05 halfWidth therefore sits just outside the top of the hit circle.
            float cy = this.TransformationPosition.Y;

            // Create the jersey path within the circle
            SKPath jerseyPath = new SKPath();

            // Jersey fits inside circle with sleeves slightly touching the edge
            float neckhalfWidth = halfWidth * 0.195f;

            // Start at neckhalfWidth left
            jerseyPath.MoveTo(cx - neckhalfWidth, cy - halfWidth * 1.05f);

            // NeckhalfWidth width
            jerseyPath.LineTo(cx + neckhalfWidth, cy - halfWidth * 1.05f);

            // Right shoulder and sleeve going out (towards circle edge)
            jerseyPath.CubicTo(
                cx + halfWidth * 0.28f, cy - halfWidth * 1.02f,      // right shoulder start
                cx + halfWidth * 0.29f, cy - halfWidth * 1.0f,        // shoulder bend
                cx + halfWidth * 0.3f, cy - halfWidth * 0.95f         // top sleeve right edge
            );

            jerseyPath.CubicTo(
                cx + halfWidth * 0.33f, cy - halfWidth * 0.9f,        // shoulder curve right down
                cx + halfWidth * 0.77f, cy - halfWidth * 0.75f,       // sleeve end right near circle edge
                cx + halfWidth * 0.79f, cy - halfWidth * 0.5f         // sleeve bottom right edge
            );

            // Right side torso straight down
            jerseyPath.CubicTo(
                cx + halfWidth * 0.82f, cy - halfWidth * 0.1f,        // control for vertical side
                cx + halfWidth * 0.82f, cy - halfWidth * 0.08f,       // control for vertical side
                cx + halfWidth * 0.82f, cy - halfWidth * 0.06f        // end torso right side
            );

            // Right inner side of torso going inwards
            jerseyPath.LineTo(cx + halfWidth * 0.535f, cy - halfWidth * 0.06f);

            // Right bottom inner corner
            jerseyPath.LineTo(cx + halfWidth * 0.52f, cy + halfWidth * 0.4f);
            // The right side steps in from 0.82 to 0.535 of halfWidth under the sleeve, narrows to
            // 0.52, then flares to 0.55 at the hem.
            jerseyPath.LineTo(cx + halfWidth * 0.55f, cy + halfWidth * 0.9f);

            // Bottom edge from right to left (wider bottom)
            jerseyPath.LineTo(cx - halfWidth * 0.55f, cy + halfWidth * 0.9f);
            // The left half retraces the right half's points with negated x offsets, so the
            // outline is mirror-symmetric about cx.
            jerseyPath.LineTo(cx - halfWidth * 0.52f, cy + halfWidth * 0.4f);

            // Left bottom inner corner
            jerseyPath.LineTo(cx - halfWidth * 0.535f, cy - halfWidth * 0.06f);

            // Left side torso going inwards
            jerseyPath.LineTo(cx - halfWidth * 0.82f, cy - halfWidth * 0.06f);

            // Left side torso straight up (mirror)
            jerseyPath.CubicTo(
                cx - halfWidth * 0.82f, cy - halfWidth * 0.08f,       // control for vertical side
                cx - halfWidth * 0.82f, cy - halfWidth * 0.1f,        // control for vertical side
                cx - halfWidth * 0.79f, cy - halfWidth * 0.5f         // end torso left side
            );

            // Left sleeve going out (mirror)
            jerseyPath.CubicTo(
                cx - halfWidth * 0.77f, cy - halfWidth * 0.75f,       // sleeve end left near circle edge
                cx - halfWidth * 0.33f, cy - halfWidth * 0.9f,        // shoulder curve left down
                cx - halfWidth * 0.3f, cy - halfWidth * 0.95f         // top sleeve left edge
            );

            jerseyPath.CubicTo(
                cx - halfWidth * 0.29f, cy - halfWidth * 1.0f,        // shoulder bend left
                cx - halfWidth * 0.28f, cy - halfWidth * 1.02f,       // left shoulder start
                cx - neckhalfWidth, cy - halfWidth * 1.05f            // back to neckhalfWidth top left
            );

            // Closing joins the last curve's end back to the left neck point, giving one closed
            // contour for both the fill and the stroke.
            jerseyPath.Close();

            // Convert the modified Color
            var lightenedColor = new Color(255, (byte)(Color.Red * 0.5f), (byte)(Color.Green * 0.5f), (byte)(Color.Blue * 0.5f));

            // Fill paint with origin's Color
            var fillPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Shader = SKShader.CreateLinearGradient(
                    new SKPoint(cx, cy - halfWidth * 1.05f),  // Gradient start point
                    new SKPoint(cx, cy + halfWidth * 0.9f),   // Gradient end point
                    [Color, new SKColor(lightenedColor.R, lightenedColor.G, lightenedColor.B, lightenedColor.A)],    // Gradient colors
                    null,                                    // Default color stops
                    SKShaderTileMode.Clamp                   // Tile mode
                )
            };

            // Stroke paint (white)
            var strokePaint = new SKPaint
            {
                IsAntialias = true,
                Color = SKColors.White,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = halfWidth * 0.06f
            };

            // Draw path
            canvas.DrawPath(jerseyPath, fillPaint);
            // The border is drawn after the fill so it stays on top of the gradient; it is white
            // and 0.06 halfWidth wide, which is 2.4 px at halfWidth 40. The gradient runs
            // vertically from Color at the neck line to a copy with every channel halved at the
            // hem, so (31, 95, 255) ends at (15, 47, 127). That copy is built through Avalonia's
            // Color, whose constructor takes alpha first. Clamp holds the end colors beyond the
            // two points.
            canvas.DrawPath(jerseyPath, strokePaint);

            // Text paint
            var textPaint = new SKPaint
            {
                IsAntialias = true,
                Color = SKColors.White,
                TextAlign = SKTextAlign.Center,
                TextSize = halfWidth * 0.85f
            };
            // Looked up on every draw through BitmapExtensions, using this symbol's runtime type
            // and the font file name.
            textPaint.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");

            // Slightly raise text position
            SKPoint textPosition = new SKPoint(cx, cy + halfWidth * 0.05f);

            // Centre-aligned at cx with the baseline 0.05 halfWidth below the centre, which is 2
            // px at halfWidth 40. Most of the glyph height, at a text size of 0.85 halfWidth,
            // therefore sits above the circle centre.
            canvas.DrawText(PlayerNumber, textPosition, textPaint);
            
            // Hacky way to underline number 6 and 9
            if (PlayerNumber == "6" || PlayerNumber == "9")
            {
                // An underscore in the same paint, with its baseline 0.035 halfWidth below the
                // centre, marks 6 and 9. Only those exact strings qualify, so "69" or " 6" gets no
                // mark.
                canvas.DrawText("_", new SKPoint(cx, cy + halfWidth * 0.035f), textPaint);
            }
        }
        /// <summary>
        /// Draws a fading stroke around the marker with alpha 255 − 215 × PulseRadius /
        /// maxPulseRadius. That gives 255 at PulseRadius 0, about 147 at 12.5 and 40 at 25. The two
        /// listed blues, one of them the default Color, are drawn as pure blue; any other Color
        /// keeps its own RGB.
        /// </summary>
        private void DrawPulsatingRing(SKCanvas canvas)
        {
            SKPaint paint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == new SKColor(31, 95, 255, 255) || Color == new SKColor(0, 112, 192, 255) ? SKColors.Blue.WithAlpha((byte)(255 - ((255 - 40) * (PulseRadius / maxPulseRadius)))) : Color.WithAlpha((byte)(255 - (255 - 40) * (PulseRadius / maxPulseRadius))),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 2
            };

            // halfWidth is still 0 before the first DrawJersey, because Draw calls this method
            // first. FontSize * 2 is used instead, so FontSize 12 gives 24.
            if (this.halfWidth == 0)
            {
                this.halfWidth = (float)FontSize * 2;
            }

            // Center of the circle
            float cx = this.TransformationPosition.X;
            // The ring radius is 0.78 halfWidth plus the pulse: 40 × 0.78 + 10 = 41.2 px for
            // halfWidth 40 and PulseRadius 10.
            float cy = this.TransformationPosition.Y;

            // Draw a circle around the point with the pulsation radius
            canvas.DrawCircle(cx, cy, this.halfWidth * 0.78f + PulseRadius, paint);
        }

        /// <summary>
        /// Draws the caption box under the jersey, centred horizontally, with its top edge at the
        /// circle's bottom. Its width is the widest text line plus 16. Its height is AbsoluteSize.Y
        /// / 2.6 × 1.25 whatever the number of lines, which gives 25 px for AbsoluteSize.Y 52.
        /// </summary>
        private void DrawTextBackground(SKCanvas canvas)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return;
            }

            SKPoint textSize = CalculateTextSize(16);

            // Half width of the jersey
            float halfWidth = this.AbsoluteSize.X / 2;
            // This halfWidth is a local value recomputed from AbsoluteSize, not the field set by
            // DrawJersey.
            float cy = this.TransformationPosition.Y + halfWidth;


            float rectWidth = textSize.X;
            float rectHeight = this.AbsoluteSize.Y / 2.6f * 1.25f;

            float rectX = this.TransformationPosition.X - rectWidth / 2;
            float rectY = cy;

            // Create a square path
            SKRect squareRect = new SKRect(rectX, rectY, rectX + rectWidth, rectY + rectHeight);

            // Define paints
            SKPaint fillPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = FillColor != SKColors.Transparent ? FillColor : BackgroundColor
            };

            // The fill above falls back to BackgroundColor only when FillColor is exactly
            // transparent. The border is Thickness / 11 wide, for example 20 / 11 ≈ 1.8 px on a
            // 1500-wide canvas. It is black only when Color is exactly white and white for every
            // other Color, and both passes use a fixed corner radius of 10.
            SKPaint strokePaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 11,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White
            };
            // Draw filled square
            canvas.DrawRoundRect(squareRect, 10, 10, fillPaint);

            // Draw stroked square
            canvas.DrawRoundRect(squareRect, 10, 10, strokePaint);
        }

        /// <summary>
        /// Draws the caption in black, centred on the jersey, at text size AbsoluteSize.X / 2.6.
        /// For AbsoluteSize.X 52, that is size 20, and the text top sits 2.6 px below the box's top
        /// edge.
        /// </summary>
        private void DrawText(SKCanvas canvas)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return;
            }

            SKPaint textPaint = new SKPaint
            {
                IsAntialias = true,
                TextAlign = SKTextAlign.Center,
                TextSize = (float)AbsoluteSize.X/2.6f,
                Color = SKColors.Black,
                Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Medium.ttf")
            };

            SKPoint textSize = CalculateTextSize(20);

            // Half width of the jersey
            float halfWidth = this.AbsoluteSize.X / 2;
            float cy = this.TransformationPosition.Y + halfWidth;

            float extraSpace = halfWidth * 0.1f;
            float textY = cy + extraSpace;

            // ✅ Adjust text position so the text stays above the rectangle
            SKFontMetrics fontMetrics = textPaint.FontMetrics;
            // Skia reports Ascent as a negative distance above the baseline. Subtracting it moves
            // the baseline down by the ascent height, so the tallest glyphs start at textY, 0.1
            // halfWidth below the box's top edge.
            float adjustedTextY = textY - fontMetrics.Ascent; // Pushes text down so it's properly positioned

            // ✅ Draw text last so it appears on top of all elements
            canvas.DrawText(Text, this.TransformationPosition.X, adjustedTextY, textPaint);
        }

        /// <summary>
        /// Returns (0, 0) for null or empty Text. Otherwise the width is the widest line, measured
        /// with the same text size and typeface DrawText uses, plus rightPadding. Lines are split
        /// only on Environment.NewLine, so other separators are not treated as line breaks on a
        /// given platform.
        /// </summary>
        private SKPoint CalculateTextSize(double rightPadding = 0)
        {
            SKPoint size = new SKPoint();

            if (!string.IsNullOrEmpty(Text))
            {
                SKPaint textPaint = new SKPaint
                {
                    IsAntialias = true,
                    Color = FillColor == SKColors.Black ? SKColors.White : SKColors.Black,
                    TextAlign = SKTextAlign.Center,
                    FilterQuality = SKFilterQuality.High,
                    TextSize = (float)AbsoluteSize.X / 2.6f,
                    Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Medium.ttf")
                };

                string[] splittedText = Text.Split(System.Environment.NewLine);

                int rows = splittedText.Count();

                // Convert spacing between lines
                float lineSpacing = (textPaint.FontSpacing - (float)FontSize) * 2;

                float textLineSpace = (float)FontSize + lineSpacing;

                double textWidth = 0;
                for (int i = 0; i < splittedText.Length; i++)
                {
                    float currentWidth = textPaint.MeasureText(splittedText[i]);
                    if (currentWidth > textWidth)
                    {
                        textWidth = currentWidth;
                    }
                }
                textWidth += rightPadding;

                float textHeight;

                // Height mixes the paint's FontSpacing with the symbol's FontSize property rather
                // than the paint's text size. FontSpacing 24 and FontSize 20 give a lineSpacing of
                // 8 and a step of 28 per line, so two lines come to 2 × 28 + 8 = 64.
                textHeight = rows * textLineSpace + lineSpacing;
                size = new SKPoint((float)textWidth, (float)textHeight);
            }
            return size;
        }

        /// <summary>
        /// Returns false only for BackgroundColor and true for every other property name.
        /// </summary>
        public override bool IsColorPropertyDrawn(string propertyName)
        {
            return (propertyName != "BackgroundColor");
        }

        /// <summary>
        /// The inverse matrix is captured before the rotation, so TransformationPosition and
        /// ContainsPoint share the unrotated mapping. The canvas is then rotated about
        /// AbsolutePosition. The layers paint in the order ring, jersey, box, caption, so each
        /// later layer covers the earlier ones.
        /// </summary>
        public override void Draw(SKCanvas canvas)
        {

            TransformationMatrix = canvas.TotalMatrix.Invert();
            canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);

            // Any non-empty Pulsate value turns the ring on. It is drawn first, so the jersey
            // paints over it where the two overlap.
            if (!string.IsNullOrEmpty(Pulsate))
            {
                DrawPulsatingRing(canvas);
            }
            DrawJersey(canvas);
            DrawTextBackground(canvas);
            DrawText(canvas);
        }
    }
    
    /// <summary>
    /// Represents a player symbol for drawing on a canvas.
    /// </summary>
    public class PlayerWithJerseyAndTextSymbolViewModel : DrawingSymbolViewModelBase
    {
        /// <summary>
        /// Same keyed-value pattern as PlayerSymbolViewModel, without Number and PlayerDesign. The
        /// symbol draws PlayerNumber on the jersey and Text in the caption box.
        /// </summary>
        public SKColor Color
        {
            get
            {
                return Element.GetColorOrDefault("Color");
            }
            set
            {
                Element.SetColor("Color", value);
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
                Element.SetValue<double>("FontSize", value);
            }
        }
        /// <summary>
        /// Stored separately; the symbol's Radius derives from Size and never reads this key.
        /// </summary>
        public double Radius
        {
            get
            {
                return Element.GetValueOrDefault<double>("Radius");
            }
            set
            {
                Element.SetValue<double>("Radius", value);
            }
        }
        public string PlayerNumber
        {
            get
            {
                return Element.GetValueOrDefault<string>("PlayerNumber");
            }
            set
            {
                Element.SetValue<string>("PlayerNumber", value);
            }
        }
        public string Text
        {
            get
            {
                return Element.GetValueOrDefault<string>("Text");
            }
            set
            {
                Element.SetValue<string>("Text", value);
            }
        }
        public string Pulsate
        {
            get
            {
                return Element.GetValueOrDefault<string>("Pulsate");
            }
            set
            {
                Element.SetValue<string>("Pulsate", value);
            }
        }

        public PlayerWithJerseyAndTextSymbolViewModel(DBDrawingElement element) : base()
        {
            this.Element = element;
        }
    }
    
    /// <summary>
    /// Represents a player symbol for drawing on a canvas.
    /// </summary>
    public class PlayerWithJerseySymbol : DrawingSymbol, IDrawingSymbol
    {
        /// <summary>
        /// Used as the Type of the new element the constructor creates when no view model is passed
        /// in.
        /// </summary>
        public new const string Stringdef = "PlayerWithJerseySymbol";

        private float maxPulseRadius = 25;
        private string text = string.Empty;
        private float thickness = 2;

        /// <summary>
        /// Replaced by each CreateOutline call. It is null until the first Draw, so ContainsPoint
        /// returns false before then.
        /// </summary>
        private SKPath OutlinePath { get; set; }
        private double fontSize;
        private string pulsate;
        /// <summary>
        /// Returns null when the attached view model is not a PlayerWithJerseySymbolViewModel, so
        /// the constructor and UpdatePosition need that type.
        /// </summary>
        private PlayerWithJerseySymbolViewModel GetViewModel()
        {
            return ViewModel as PlayerWithJerseySymbolViewModel;
        }

        /// <summary>
        /// Uses the same mirroring between the property list and the view model as the text
        /// variant. There is no FillColor here, and the BackgroundColor default is the same blue as
        /// Color.
        /// </summary>
        public SKColor Color
        {
            get
            {
                return (SKColor)GetProperty(nameof(Color)).Value;
            }
            set
            {
                SetProperty(nameof(Color), value);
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
                return (SKColor)GetProperty(nameof(BackgroundColor)).Value;
            }
            set
            {
                SetProperty(nameof(BackgroundColor), value);
                if (ViewModel != null)
                {
                    GetViewModel().BackgroundColor = value;
                }
            }
        }
        /// <summary>
        /// Derived from Size and independent of the view model's Radius key; setting 0.05 makes
        /// Size (0.1, 0.1).
        /// </summary>
        public double Radius
        {
            get
            {
                return this.Size.X / 2;
            }
            set
            {
                this.Size = new SKPoint((float)value * 2, (float)value * 2);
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
        /// Scales the width by the canvas aspect ratio, so Size.X 0.1 on a 1000 by 500 canvas gives
        /// 0.2.
        /// </summary>
        public override float Height
        {
            get
            {
                return (float)Radius * 2 * CanvasSize.X / CanvasSize.Y;
            }
        }

        /// <summary>
        /// Depends on the inverse matrix captured by the most recent Draw.
        /// </summary>
        public SKPoint TransformationPosition
        {
            get
            {
                return TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));
            }
        }

        /// <summary>
        /// Reads prefer the view model, and writes update both the view model and the field.
        /// </summary>
        public double FontSize
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().FontSize;
                }
                return fontSize;
            }
            set
            {
                if (ViewModel != null)
                {
                    GetViewModel().FontSize = value;
                }
                this.fontSize = value;
            }
        }
        /// <summary>
        /// In this variant, Text is the string drawn on the jersey itself, taking the place of
        /// PlayerNumber in the text variant.
        /// </summary>
        public string Text
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().Text;
                }
                return text;
            }
            set
            {
                if (ViewModel != null)
                {
                    GetViewModel().Text = value;
                }
                this.text = value;
            }
        }
        /// <summary>
        /// The stored factor is scaled by canvas width, so the default 2 on a 1500-wide canvas
        /// reads back as 20.
        /// </summary>
        public float Thickness
        {
            get
            {
                return CanvasSize.X / 150 * this.thickness;
            }
            set
            {
                this.thickness = value;
            }
        }
        public string Pulsate
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().Pulsate;
                }
                return pulsate;
            }
            set
            {
                if (ViewModel != null)
                {
                    GetViewModel().Pulsate = value;
                }
                this.pulsate = value;
            }
        }
        /// <summary>
        /// Follows the same order as the text variant: attach the view model, register the default
        /// colors, then copy values over them. Only Color depends on the element already having its
        /// key; BackgroundColor is copied unconditionally.
        /// </summary>
        public PlayerWithJerseySymbol(DrawingSymbolViewModelBase viewModel = null)
        {
            RequiresMatrixTransform = false;
            IsPlayerSymbol = true;

            if (viewModel == null)
            {
                viewModel = DrawingSymbol.CreateDrawingElementViewModel(new DBDrawingElement { Type = Stringdef });
            }
            SetViewModel(viewModel);

            Properties.Add(new DrawingSymbolProperty("Color", new SKColor(31, 95, 255, 255)));
            Properties.Add(new DrawingSymbolProperty("BackgroundColor", new SKColor(31, 95, 255, 255)));
            Position = GetViewModel().Position;
            Size = GetViewModel().Size;
            Layer = GetViewModel().Layer;

            if (GetViewModel().Element.Properties.ContainsKey("Color"))
            {
                Color = GetViewModel().Color; 
            }
            BackgroundColor = GetViewModel().BackgroundColor;
            FontSize = GetViewModel().FontSize;
            // Null strings from the element become empty strings, and the setters write those
            // empty values back into the element.
            Text = GetViewModel().Text == null ? string.Empty : GetViewModel().Text;
            Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;
        }

        /// <summary>
        /// Tests the mapped point against the single circle built by the last Draw. When
        /// OutlinePath is still null, the result is false.
        /// </summary>
        public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
        {
            SKPoint relativePoint = ConvertToAbsolutePoint(point);
            var transformedPoint = TransformationMatrix.MapPoint(relativePoint);
            bool containsPoint = false;

            if (OutlinePath != null)
            {
                if(OutlinePath.Contains(transformedPoint.X, transformedPoint.Y))
                {
                    containsPoint = true;
                }
            }
            return containsPoint;
        }

        /// <summary>
        /// Updates the property list, the view model and Position before notifying any parent.
        /// </summary>
        public override void UpdatePosition(SKPoint position)
        {
            SetProperty(nameof(Position), position);
            GetViewModel().Position = position;

            Position = position;
            ParentSymbol?.OnChildUpdated(this);
        }

        /// <summary>
        /// Builds a fresh circle on each call and replaces the previous path, so hit testing uses
        /// the centre and size of the last draw.
        /// </summary>
        private void CreateOutline()
        {
            SKPath circlePath = new SKPath();

            SKPoint point = this.TransformationPosition;

            // Draw a solid circle
            circlePath.AddCircle(point.X, point.Y, this.AbsoluteSize.X / 2, SKPathDirection.Clockwise);

            SKPath pointOutline = new SKPath();
            pointOutline.AddPath(circlePath, 0, 0, SKPathAddMode.Append);
            OutlinePath = pointOutline;
        }

        /// <summary>
        /// Written from AbsoluteSize by both DrawJersey and DrawPulsatingRing, so unlike the text
        /// variant the ring never sees a zero value.
        /// </summary>
        private float halfWidth;
        /// <summary>
        /// Uses the same geometry, gradient and white border as the text variant's jersey; here
        /// Text, not PlayerNumber, is drawn on it.
        /// </summary>
        private void DrawJersey(SKCanvas canvas)
        {
            CreateOutline();

            this.halfWidth = this.AbsoluteSize.X / 2;

            // Center of the circle
            float cx = this.TransformationPosition.X;
            float cy = this.TransformationPosition.Y;

            // Create the jersey path within the circle
            SKPath jerseyPath = new SKPath();

            // Jersey fits inside circle with sleeves slightly touching the edge
            float neckhalfWidth = halfWidth * 0.195f;

            // Start at neckhalfWidth left
            jerseyPath.MoveTo(cx - neckhalfWidth, cy - halfWidth * 1.05f);

            // NeckhalfWidth width
            jerseyPath.LineTo(cx + neckhalfWidth, cy - halfWidth * 1.05f);

            // Right shoulder and sleeve going out (towards circle edge)
            jerseyPath.CubicTo(
                cx + halfWidth * 0.28f, cy - halfWidth * 1.02f,      // right shoulder start
                cx + halfWidth * 0.29f, cy - halfWidth * 1.0f,        // shoulder bend
                cx + halfWidth * 0.3f, cy - halfWidth * 0.95f         // top sleeve right edge
            );

            jerseyPath.CubicTo(
                cx + halfWidth * 0.33f, cy - halfWidth * 0.9f,        // shoulder curve right down
                cx + halfWidth * 0.77f, cy - halfWidth * 0.75f,       // sleeve end right near circle edge
                cx + halfWidth * 0.79f, cy - halfWidth * 0.5f         // sleeve bottom right edge
            );

            // Right side torso straight down
            jerseyPath.CubicTo(
                cx + halfWidth * 0.82f, cy - halfWidth * 0.1f,        // control for vertical side
                cx + halfWidth * 0.82f, cy - halfWidth * 0.08f,       // control for vertical side
                cx + halfWidth * 0.82f, cy - halfWidth * 0.06f        // end torso right side
            );

            // Right inner side of torso going inwards
            jerseyPath.LineTo(cx + halfWidth * 0.535f, cy - halfWidth * 0.06f);

            // Right bottom inner corner
            jerseyPath.LineTo(cx + halfWidth * 0.52f, cy + halfWidth * 0.4f);
            jerseyPath.LineTo(cx + halfWidth * 0.55f, cy + halfWidth * 0.9f);

            // Bottom edge from right to left (wider bottom)
            jerseyPath.LineTo(cx - halfWidth * 0.55f, cy + halfWidth * 0.9f);
            jerseyPath.LineTo(cx - halfWidth * 0.52f, cy + halfWidth * 0.4f);

            // Left bottom inner corner
            jerseyPath.LineTo(cx - halfWidth * 0.535f, cy - halfWidth * 0.06f);

            // Left side torso going inwards
            jerseyPath.LineTo(cx - halfWidth * 0.82f, cy - halfWidth * 0.06f);

            // Left side torso straight up (mirror)
            jerseyPath.CubicTo(
                cx - halfWidth * 0.82f, cy - halfWidth * 0.08f,       // control for vertical side
                cx - halfWidth * 0.82f, cy - halfWidth * 0.1f,        // control for vertical side
                cx - halfWidth * 0.79f, cy - halfWidth * 0.5f         // end torso left side
            );

            // Left sleeve going out (mirror)
            jerseyPath.CubicTo(
                cx - halfWidth * 0.77f, cy - halfWidth * 0.75f,       // sleeve end left near circle edge
                cx - halfWidth * 0.33f, cy - halfWidth * 0.9f,        // shoulder curve left down
                cx - halfWidth * 0.3f, cy - halfWidth * 0.95f         // top sleeve left edge
            );

            jerseyPath.CubicTo(
                cx - halfWidth * 0.29f, cy - halfWidth * 1.0f,        // shoulder bend left
                cx - halfWidth * 0.28f, cy - halfWidth * 1.02f,       // left shoulder start
                cx - neckhalfWidth, cy - halfWidth * 1.05f            // back to neckhalfWidth top left
            );

            jerseyPath.Close();

            // Convert the modified Color
            var lightenedColor = new Color(255, (byte)(Color.Red * 0.5f), (byte)(Color.Green * 0.5f), (byte)(Color.Blue * 0.5f));

            // Fill paint with origin's Color
            var fillPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Shader = SKShader.CreateLinearGradient(
                    new SKPoint(cx, cy - halfWidth * 1.05f),  // Gradient start point
                    new SKPoint(cx, cy + halfWidth * 0.9f),   // Gradient end point
                    [Color, new SKColor(lightenedColor.R, lightenedColor.G, lightenedColor.B, lightenedColor.A)],    // Gradient colors
                    null,                                    // Default color stops
                    SKShaderTileMode.Clamp                   // Tile mode
                )
            };

            // Stroke paint (white)
            var strokePaint = new SKPaint
            {
                IsAntialias = true,
                Color = SKColors.White,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = halfWidth * 0.06f
            };

            // Draw path
            canvas.DrawPath(jerseyPath, fillPaint);
            canvas.DrawPath(jerseyPath, strokePaint);

            // Text paint
            var textPaint = new SKPaint
            {
                IsAntialias = true,
                Color = SKColors.White,
                TextAlign = SKTextAlign.Center,
                TextSize = halfWidth * 0.85f
            };
            textPaint.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");


            // Slightly raise text position
            SKPoint textPosition = new SKPoint(cx, cy + halfWidth * 0.05f);

            // Text is centred at cx with its baseline 0.05 halfWidth below the centre, at a size
            // of 0.85 halfWidth.
            canvas.DrawText(Text, textPosition, textPaint);

            // Hacky way to underline number 6 and 9
            if (Text == "6" || Text == "9")
            {
                // Only the exact strings "6" and "9" get the underscore mark.
                canvas.DrawText("_", new SKPoint(cx, cy + halfWidth * 0.035f), textPaint);
            }
        }
        /// <summary>
        /// Alpha fades from 255 at PulseRadius 0 to 40 at maxPulseRadius. The two listed blues are
        /// drawn as pure blue.
        /// </summary>
        private void DrawPulsatingRing(SKCanvas canvas)
        {
            SKPaint paint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == new SKColor(31, 95, 255, 255) || Color == new SKColor(0, 112, 192, 255) ? SKColors.Blue.WithAlpha((byte)(255 - ((255 - 40) * (PulseRadius / maxPulseRadius)))) : Color.WithAlpha((byte)(255 - ((255 - 40) * (PulseRadius / maxPulseRadius)))),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 2
            };

            // Recomputed here because Draw calls this method before DrawJersey. AbsoluteSize.X 80
            // gives 40, and a ring radius of 31.2 + PulseRadius.
            halfWidth = this.AbsoluteSize.X / 2;

            // Center of the circle
            float cx = this.TransformationPosition.X;
            float cy = this.TransformationPosition.Y;

            // Draw a circle around the point with the pulsation radius
            canvas.DrawCircle(cx, cy, this.halfWidth * 0.78f + PulseRadius, paint);
        }

        public override bool IsColorPropertyDrawn(string propertyName)
        {
            return (propertyName != "BackgroundColor");
        }

        /// <summary>
        /// Captures the inverse matrix before rotating, then draws the optional ring and the
        /// jersey. This variant has no caption box.
        /// </summary>
        public override void Draw(SKCanvas canvas)
        {
            TransformationMatrix = canvas.TotalMatrix.Invert();
            canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);

            if (!string.IsNullOrEmpty(Pulsate))
            {
                DrawPulsatingRing(canvas);
            }

            DrawJersey(canvas);
        }
    }
    
    /// <summary>
    /// Represents a player symbol for drawing on a canvas.
    /// </summary>
    public class PlayerWithJerseySymbolViewModel : DrawingSymbolViewModelBase
    {
        /// <summary>
        /// Keyed accessors for the jersey-only symbol; there are no FillColor or PlayerNumber keys
        /// here.
        /// </summary>
        public SKColor Color
        {
            get
            {
                return Element.GetColorOrDefault("Color");
            }
            set
            {
                Element.SetColor("Color", value);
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

        public double FontSize
        {
            get
            {
                return Element.GetValueOrDefault<double>("FontSize");
            }
            set
            {
                Element.SetValue<double>("FontSize", value);
            }
        }
        public double Radius
        {
            get
            {
                return Element.GetValueOrDefault<double>("Radius");
            }
            set
            {
                Element.SetValue<double>("Radius", value);
            }
        }
        public string Text
        {
            get
            {
                return Element.GetValueOrDefault<string>("Text");
            }
            set
            {
                Element.SetValue<string>("Text", value);
            }
        }
        public string Pulsate
        {
            get
            {
                return Element.GetValueOrDefault<string>("Pulsate");
            }
            set
            {
                Element.SetValue<string>("Pulsate", value);
            }
        }

        public PlayerWithJerseySymbolViewModel(DBDrawingElement element) : base()
        {
            this.Element = element;
        }
    }
}
