/*
 * Draws the same player marker as the card variant: a gradient circle with the number, an optional
 * pulsing ring, and an optional label under the circle. Here the label is drawn without a
 * background card. State lives in a PlayerWithNumberAndTextWithoutTextBackgroundSymbolViewModel
 * over a DBDrawingElement, with colours mirrored in the Properties list. Each Draw captures the
 * inverse canvas matrix used for all positions and rebuilds the circle outline that ContainsPoint
 * hit-tests, so Draw must precede meaningful hit tests.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Helper;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    /// <summary>
    /// Needs a PlayerWithNumberAndTextWithoutTextBackgroundSymbolViewModel. With any other type,
    /// GetViewModel yields null and the constructor and UpdatePosition fail on it.
    /// </summary>
    public class PlayerWithNumberAndTextWithoutTextBackgroundSymbol : DrawingSymbol, IDrawingSymbol
    {
        /// <summary>
        /// Used as the Type of a newly created element when the constructor gets no view model.
        /// </summary>
        public const string Stringdef = "PlayerWithNumberAndTextWithoutTextBackgroundSymbol";

        /// <summary>
        /// Denominator of the ring's fade. At this pulse radius, alpha reaches 255 − 215 = 40.
        /// </summary>
        private float maxPulseRadius = 25;
        /// <summary>
        /// Fallback storage for when ViewModel is null. With a view model, the properties read from
        /// it and these only mirror writes.
        /// </summary>
        private string playerNumber = string.Empty;
        private string text = string.Empty;
        private double fontSize;
        private string pulsate;
        /// <summary>
        /// Scales Thickness. The default 2 on a canvas 1500 wide gives 20.
        /// </summary>
        private float thickness = 2;

        /// <summary>
        /// Pixel radius recomputed by each draw helper before it is used.
        /// </summary>
        private float halfWidth;

        /// <summary>
        /// Refilled on every Draw and read by ContainsPoint, so it is empty before the first Draw.
        /// </summary>
        List<SKPath> OutlinePath = new();

        public PlayerWithNumberAndTextWithoutTextBackgroundSymbol(DrawingSymbolViewModelBase viewModel = null)
        {
            RequiresMatrixTransform = false;
            IsPlayerSymbol = true;
            // Size becomes (0.09, 0.09) here and is then overwritten from the view model a few
            // lines below.
            Radius = 0.045;

            // Without a view model, an element typed with Stringdef is created and wrapped.
            if (viewModel == null)
            {
                var element = new DBDrawingElement()
                {
                    Type = Stringdef
                };
                viewModel = CreateDrawingElementViewModel(element);
            }

            SetViewModel(viewModel);

            // Color and FillColor keep these defaults when the element holds no such entry.
            Properties.Add(new DrawingSymbolProperty("Color", new SKColor((byte)31, (byte)95, (byte)255, (byte)255)));
            Properties.Add(new DrawingSymbolProperty("BackgroundColor", new SKColor((byte)255, (byte)255, (byte)255, (byte)255)));
            Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor((byte)255, (byte)255, (byte)255, (byte)255))); 

            Position = GetViewModel().Position;
            Size = GetViewModel().Size;
            Layer = GetViewModel().Layer;

            // Color and FillColor are copied only if stored, because their setters persist to the
            // element. BackgroundColor is copied and persisted unconditionally.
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
            // Nulls are replaced by empty strings and written back, because drawing reads
            // PlayerNumber.Length and compares its text.
            PlayerNumber = GetViewModel().PlayerNumber == null ? string.Empty : GetViewModel().PlayerNumber;
            Text = GetViewModel().Text == null ? string.Empty : GetViewModel().Text;
            Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;
        }

        private PlayerWithNumberAndTextWithoutTextBackgroundSymbolViewModel GetViewModel()
        {
            return ViewModel as PlayerWithNumberAndTextWithoutTextBackgroundSymbolViewModel;
        }

        /// <summary>
        /// The value lives in the Properties list, and the setter mirrors it into the element.
        /// </summary>
        public SKColor Color
        {
            get => (SKColor)GetProperty("Color").Value;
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
            get => (SKColor)GetProperty("BackgroundColor").Value;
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

        /// <summary>
        /// Half of Size.X. Assigning it sets both Size components to twice the value.
        /// </summary>
        public double Radius
        {
            get { return Size.X / 2; }
            set { Size = new SKPoint((float)value * 2, (float)value * 2); }
        }

        public override float Width => (float)Radius * 2.0f;

        /// <summary>
        /// Width times the canvas aspect ratio, e.g. 0.09 × 1600/900 = 0.16 on a 1600 × 900 canvas.
        /// </summary>
        public override float Height => ((float)Radius * 2.0f) * (CanvasSize.X / CanvasSize.Y);

        /// <summary>
        /// Valid only once Draw has stored the inverse canvas matrix.
        /// </summary>
        public SKPoint TransformationPosition => TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));


        /// <summary>
        /// The view model's value takes precedence when present. CalculateTextSize uses it for line
        /// spacing.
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
                fontSize = value;
            }
        }

        /// <summary>
        /// Up to two characters draw at 1.34375 × the radius. Longer strings draw at the radius.
        /// </summary>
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
                playerNumber = value;
            }
        }

        /// <summary>
        /// Only emptiness matters. Any non-empty string shows the pulsing ring.
        /// </summary>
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
                pulsate = value;
            }
        }

        /// <summary>
        /// Drawn as a single black line under the circle. Empty text draws nothing.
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
                text = value;
            }
        }

        /// <summary>
        /// Grows with canvas width. Outlines use a eleventh of it.
        /// </summary>
        public float Thickness
        {
            get => CanvasSize.X / 150 * thickness;
            set => thickness = value;
        }

        /// <summary>
        /// Tests the drawn circle only, in the same space the outline was built in. Label clicks
        /// are not hits. It returns false before any Draw has filled OutlinePath.
        /// </summary>
        public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
        {
            var mousePoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(point));
            var path = OutlinePath;

            if (path == null)
                return false;

            int count = path.Count;
            SKPath first = count > 0 ? path[0] : null;
            if (first == null)
                return false;
            SKPath second = count == 2 ? path[1] : null;

            return second != null ? first.Contains(mousePoint.X, mousePoint.Y) || second.Contains(mousePoint.X, mousePoint.Y) : first.Contains(mousePoint.X, mousePoint.Y);
        }

        /// <summary>
        /// The parent is notified after all three stores are updated, so it reads the new position.
        /// </summary>
        public override void UpdatePosition(SKPoint position)
        {
            SetProperty("Position", position);
            GetViewModel().Position = position;
            Position = position;
            ParentSymbol?.OnChildUpdated(this);
        }

        /// <summary>
        /// Clears before adding, so each frame holds a single circle. It depends on
        /// TransformationMatrix from the current Draw.
        /// </summary>
        void CreateOutline()
        {
            OutlinePath.Clear();

            var circlePath = new SKPath();
            circlePath.AddCircle(TransformationPosition.X, TransformationPosition.Y, AbsoluteSize.X / 2, SKPathDirection.Clockwise);

            SKPath circlePoly = new SKPath();
            circlePoly.AddPath(circlePath, 0, 0);

            OutlinePath.Add(circlePoly);
        }

        /// <summary>
        /// The bottom gradient colour halves each channel with truncation, e.g. (31, 95, 255)
        /// becomes (15, 47, 127).
        /// </summary>
        private void DrawCircleWithNumber(SKCanvas canvas)
        {
            // Generate a 50% darker shade of the color
            var strokeColor = new Avalonia.Media.Color(255, (byte)(Color.Red * 0.5f), (byte)(Color.Green * 0.5f), (byte)(Color.Blue * 0.5f));

            CreateOutline();

            // The stroke paint that follows is black for a pure white Color and white for any
            // other, with width Thickness/11.
            halfWidth = AbsoluteSize.X / 2;

            // Setup paint objects
            var strokePaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 11
            };

            // The gradient runs from Color at the top of the circle to the darker shade at its
            // bottom.
            var fillPaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color,
                Style = SKPaintStyle.Fill,
                Shader = SKShader.CreateLinearGradient(
                    new SKPoint(TransformationPosition.X, TransformationPosition.Y - halfWidth),
                    new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth),
                    new[] { Color, new SKColor(strokeColor.R, strokeColor.G, strokeColor.B, strokeColor.A) },
                    null,
                    SKShaderTileMode.Clamp
                )
            };

            // For radius 40, one or two characters draw at 53.75 px and three or more at 40 px.
            var textPaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                TextAlign = SKTextAlign.Center,
                FilterQuality = SKFilterQuality.High,
                TextSize = PlayerNumber.Length > 2 ? halfWidth : halfWidth * 1.34375f
            };

            // Draw circle
            if (OutlinePath.Count > 0)
            {
                // The border is stroked after the fill so it is not covered.
                canvas.DrawPath(OutlinePath[0], fillPaint);
                canvas.DrawPath(OutlinePath[0], strokePaint);
            }

            // Draw text in the circle with the font symbolized by the number
            textPaint.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");
            // The baseline is half a radius below the centre.
            canvas.DrawText(PlayerNumber, TransformationPosition.X, TransformationPosition.Y + halfWidth / 2, textPaint);

            // Draw underline for 6 and 9
            if (PlayerNumber == "6" || PlayerNumber == "9")
            {
                // Only exactly "6" or "9" gets the underscore, placed at radius/1.9 below the
                // centre.
                canvas.DrawText("_", TransformationPosition.X, TransformationPosition.Y + halfWidth / 1.9f, textPaint);
            }
        }


        /// <summary>
        /// Places the label's top a tenth of the radius below the circle by subtracting the
        /// negative ascent from that line. It uses the same size and typeface as CalculateTextSize.
        /// </summary>
        private void DrawText(SKCanvas canvas)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return;
            }

            // Calculate text metrics
            var textPaint = new SKPaint
            {
                IsAntialias = true,
                TextAlign = SKTextAlign.Center,
                TextSize = AbsoluteSize.X / 2.6f,
                Color = SKColors.Black,
                Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Medium.ttf")
            };

            CalculateTextSize(20);
            var halfCircleWidth = AbsoluteSize.X / 2;
            float startYPosition = TransformationPosition.Y + halfCircleWidth;

            // Amount of space above the text
            float topMargin = halfCircleWidth * 0.1f;
            float rectStartY = startYPosition + topMargin;

            // E.g. centre y 100, radius 40, ascent −30 puts the baseline at 144 + 30 = 174.
            float rectBottomY = rectStartY - textPaint.FontMetrics.Ascent; // Ascent is negative, so this moves baseline below the top

            SKPoint textPos = new SKPoint(
                TransformationPosition.X,
                rectBottomY
            );
            // Draw the text inside the rectangle
            canvas.DrawText(Text, textPos.X, textPos.Y, textPaint);
        }

        /// <summary>
        /// Gives (0, 0) for empty Text. Otherwise it returns the widest line plus rightPadding, and
        /// a height of lines × (FontSize + spacing) + spacing, with spacing = 2 × (FontSpacing −
        /// FontSize).
        /// </summary>
        private SKPoint CalculateTextSize(double rightPadding = 0)
        {
            SKPoint textSize = new SKPoint();
            if (!string.IsNullOrEmpty(Text))
            {
                var textPaint = new SKPaint
                {
                    IsAntialias = true,
                    Color = FillColor == SKColors.Black ? SKColors.White : SKColors.Black,
                    TextAlign = SKTextAlign.Center,
                    FilterQuality = SKFilterQuality.High,
                    TextSize = AbsoluteSize.X / 2.6f, // Dynamic text size based on circle size
                    Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Medium.ttf")
                };

                // Split text by newline to calculate the number of lines
                var linesOfText = Text.Split(Environment.NewLine);
                // Lines are split only on Environment.NewLine.
                var linesOfTextLength = linesOfText.Length;

                // Font metrics and spacing
                var spacing = (textPaint.FontSpacing - (float)FontSize) * 2;
                // E.g. FontSpacing 36 and FontSize 30 give spacing 12 and a line height of 42, so
                // two lines are 96 tall.
                var lineHeight = (float)FontSize + spacing;

                // Measure max text width
                double maxTextWidth = 0;
                // Keeps the widest measured line. The paint colour plays no part in measuring.
                for (int i = 0; i < linesOfTextLength; i++)
                {
                    var textWidth = textPaint.MeasureText(linesOfText[i]);
                    if (textWidth > maxTextWidth)
                    {
                        maxTextWidth = textWidth;
                    }
                }

                // Add padding only after measuring the text
                maxTextWidth += rightPadding; // This stretches the background beyond the text edges

                // Height is based on how many lines there are
                var textHeight = linesOfTextLength * lineHeight + spacing;

                textSize = new SKPoint((float)maxTextWidth, textHeight);  
            }

            return textSize;
        }

        /// <summary>
        /// The ring is drawn before the circle, so its inner part is hidden while it lies within
        /// the circle.
        /// </summary>
        private void DrawPulsatingRing(SKCanvas canvas)
        {
            // Alpha is 255 at PulseRadius 0, 147 at 12.5 and 40 at 25. The two listed blues are
            // replaced by pure blue.
            var paint = new SKPaint
            {
                IsAntialias = true,
                Color = (Color == new SKColor((byte)31, (byte)95, (byte)255, (byte)255) || Color == new SKColor((byte)0, (byte)112, (byte)192, (byte)255)) ?
                    SKColors.Blue.WithAlpha((byte)(255 - 215 * (PulseRadius / maxPulseRadius))) : Color.WithAlpha((byte)(255 - 215 * (PulseRadius / maxPulseRadius))), // The alpha value decreases as the pulse expands
                Style = SKPaintStyle.Stroke,  // Only stroke for outer border
                StrokeWidth = 2
            };

            halfWidth = AbsoluteSize.X / 2;

            // The radius starts at 78% of the circle's and grows by PulseRadius.
            canvas.DrawCircle(TransformationPosition.X, TransformationPosition.Y, halfWidth * 0.78f + PulseRadius, paint);
        }

        /// <summary>
        /// Excludes both FillColor and BackgroundColor, since neither colour reaches any drawn
        /// pixel in this class.
        /// </summary>
        public override bool IsColorPropertyDrawn(string propertyName)
        {
            return propertyName != "FillColor" && propertyName != "BackgroundColor";
        }

        /// <summary>
        /// Stores the inverse matrix before rotating, so positions reflect the canvas transform on
        /// entry.
        /// </summary>
        public override void Draw(SKCanvas canvas)
        {
            TransformationMatrix = canvas.TotalMatrix.Invert();

            canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);

            // Ring first, then circle, then label, so later layers cover earlier ones.
            if (!string.IsNullOrEmpty(Pulsate))
            {
                DrawPulsatingRing(canvas);
            }

            DrawCircleWithNumber(canvas);
            DrawText(canvas);
        }
    }
}
