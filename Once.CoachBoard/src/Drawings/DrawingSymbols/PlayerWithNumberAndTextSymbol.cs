/*
 * Draws a player marker: a circle with a vertical gradient and the player number inside, an
 * optional pulsing ring behind it, and an optional label on a rounded card under the circle.
 * Values live in a PlayerWithNumberAndTextSymbolViewModel over a DBDrawingElement, and the three
 * colours are also kept in the base Properties list. The constructor loads everything from that
 * view model, and each setter writes back to it. Draw must run before hit testing. It captures the
 * inverse canvas matrix that TransformationPosition uses and rebuilds the OutlinePath that
 * ContainsPoint tests, so hits follow the last drawn frame.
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
    /// GetViewModel returns null for any view model that is not a
    /// PlayerWithNumberAndTextSymbolViewModel. The constructor and UpdatePosition dereference it
    /// without a check, so they need that exact type.
    /// </summary>
    public class PlayerWithNumberAndTextSymbol : DrawingSymbol, IDrawingSymbol
    {
        /// <summary>
        /// Set as the Type of the DBDrawingElement that the constructor creates when no view model
        /// is passed in.
        /// </summary>
        public const string Stringdef = "PlayerWithNumberAndTextSymbol";

        /// <summary>
        /// This is the pulse radius at which the ring's alpha falls to 40, since 255 − 215 × 25/25
        /// = 40.
        /// </summary>
        private float maxPulseRadius = 25;
        /// <summary>
        /// These backing fields are read only while ViewModel is null. Otherwise the matching
        /// properties read and write the view model, and the fields just mirror what was set.
        /// </summary>
        private string playerNumber = string.Empty;
        private string text = string.Empty;
        private double fontSize;
        private string pulsate;
        /// <summary>
        /// Multiplier inside Thickness. With the default 2 and a canvas 1500 wide, Thickness is
        /// 1500/150 × 2 = 20.
        /// </summary>
        private float thickness = 2;

        /// <summary>
        /// Radius in pixels, shared as scratch by the draw helpers. Each helper resets it from
        /// AbsoluteSize before use.
        /// </summary>
        private float halfWidth;

        /// <summary>
        /// CreateOutline clears and refills this on every Draw, and ContainsPoint reads it. It
        /// stays empty until the first Draw.
        /// </summary>
        List<SKPath> OutlinePath = new();

        public PlayerWithNumberAndTextSymbol(DrawingSymbolViewModelBase viewModel = null)
        {
            // Radius 0.045 sets Size to (0.09, 0.09), but Size is replaced further down by the
            // view model's value.
            RequiresMatrixTransform = false;
            IsPlayerSymbol = true;
            Radius = 0.045;

            // With no view model given, a fresh element typed with Stringdef is wrapped by
            // CreateDrawingElementViewModel.
            if (viewModel == null)
            {
                var element = new DBDrawingElement()
                {
                    Type = Stringdef
                };
                viewModel = CreateDrawingElementViewModel(element);
            }

            SetViewModel(viewModel);

            // Defaults go into the Properties list before anything is read. Color and FillColor
            // keep them when the stored element has no entry of that name.
            Properties.Add(new DrawingSymbolProperty("Color", new SKColor((byte)31, (byte)95, (byte)255, (byte)255)));
            Properties.Add(new DrawingSymbolProperty("BackgroundColor", new SKColor((byte)255, (byte)255, (byte)255, (byte)255)));
            Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor((byte)255, (byte)255, (byte)255, (byte)255))); 

            Position = GetViewModel().Position;
            Size = GetViewModel().Size;
            Layer = GetViewModel().Layer;

            // Color is copied only when the element stores it. Its setter writes the value back to
            // the view model, so the default is not persisted when the key is missing.
            if (GetViewModel().Element.Properties.ContainsKey("Color"))
            {
                Color = GetViewModel().Color;
            }

            // BackgroundColor is copied with no key check, so whatever GetColorOrDefault yields
            // replaces the white default and is written back to the element.
            BackgroundColor = GetViewModel().BackgroundColor;

            if (GetViewModel().Element.Properties.ContainsKey("FillColor"))
            {
                FillColor = GetViewModel().FillColor;
            }

            FontSize = GetViewModel().FontSize;
            // Null strings become empty ones and are stored through the setters. Drawing then
            // reads PlayerNumber.Length and compares the string directly.
            PlayerNumber = GetViewModel().PlayerNumber == null ? string.Empty : GetViewModel().PlayerNumber;
            Text = GetViewModel().Text == null ? string.Empty : GetViewModel().Text;
            Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;
        }

        /// <summary>
        /// Uses as, so a view model of another type yields null instead of throwing.
        /// </summary>
        private PlayerWithNumberAndTextSymbolViewModel GetViewModel()
        {
            return ViewModel as PlayerWithNumberAndTextSymbolViewModel;
        }

        /// <summary>
        /// The getter casts the stored property value. The setter updates both the Properties list
        /// and the element, so the two stay equal.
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
        /// Radius is derived from Size, not stored. Setting 0.045 makes Size (0.09, 0.09), and
        /// reading it back gives 0.045. The view model's Radius entry is not consulted here.
        /// </summary>
        public double Radius
        {
            get { return Size.X / 2; }
            set { Size = new SKPoint((float)value * 2, (float)value * 2); }
        }

        public override float Width => (float)Radius * 2.0f;

        /// <summary>
        /// Scales the width by the canvas aspect ratio. On a 1600 × 900 canvas, a Width of 0.09
        /// gives a Height of 0.09 × 1600/900 = 0.16.
        /// </summary>
        public override float Height => ((float)Radius * 2.0f) * (CanvasSize.X / CanvasSize.Y);

        /// <summary>
        /// Only meaningful after Draw has set TransformationMatrix for the current canvas. Every
        /// draw helper and CreateOutline rely on it.
        /// </summary>
        public SKPoint TransformationPosition => TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));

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

        /// <summary>
        /// When a view model exists, its stored value wins. CalculateTextSize uses this to derive
        /// line spacing.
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
        /// Drawn inside the circle. Its character count picks the number's font size.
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
        /// Draw only checks whether this is empty. Any non-empty value turns on the pulsing ring.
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
        /// An empty Text skips both the card and the label.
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
        /// Grows with canvas width. Strokes use a eleventh of it, e.g. 20/11 ≈ 1.82 px on a canvas
        /// 1500 wide.
        /// </summary>
        public float Thickness
        {
            get => CanvasSize.X / 150 * thickness;
            set => thickness = value;
        }

        /// <summary>
        /// Converts the point with the same absolute conversion and matrix as the outline, so both
        /// are in drawing space. Only the circle outline is tested, not the text card. It checks a
        /// second path only when exactly two are present.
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
        /// Updates the Properties list, the view model and Position, then notifies any parent last,
        /// so the parent sees the new position.
        /// </summary>
        public override void UpdatePosition(SKPoint position)
        {
            SetProperty("Position", position);
            GetViewModel().Position = position;
            Position = position;
            ParentSymbol?.OnChildUpdated(this);
        }

        /// <summary>
        /// Clearing first keeps one circle per frame instead of piling up paths. The circle sits at
        /// TransformationPosition with the pixel radius, so this must run inside Draw.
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
        /// The darker colour halves each channel and truncates, so (31, 95, 255) becomes (15, 47,
        /// 127). That colour is the bottom stop of the fill gradient.
        /// </summary>
        private void DrawCircleWithNumber(SKCanvas canvas)
        {
            // Generate a 50% darker shade of the color
            var strokeColor = new Avalonia.Media.Color(255, (byte)(Color.Red * 0.5f), (byte)(Color.Green * 0.5f), (byte)(Color.Blue * 0.5f));

            // Rebuilds the outline that is filled here and that ContainsPoint tests.
            CreateOutline();

            // The outline stroke set up next is black when Color is exactly white and white
            // otherwise, with width Thickness/11.
            halfWidth = AbsoluteSize.X / 2;

            // Setup paint objects
            var strokePaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 11
            };

            // The shader supplies the fill. It runs from Color at the circle's top edge to the
            // darker shade at its bottom edge.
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

            // Numbers of up to two characters get 1.34375 × the radius, e.g. 53.75 px for radius
            // 40. Longer ones get just the radius, 40 px. The text colour follows the same
            // contrast rule as the outline.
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
                // Fill comes before the stroke so the border stays visible on top.
                canvas.DrawPath(OutlinePath[0], fillPaint);
                canvas.DrawPath(OutlinePath[0], strokePaint);
            }

            // Draw text in the circle with the font symbolized by the number
            textPaint.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");
            // The baseline sits half a radius below the centre. Centre alignment handles the
            // horizontal placement.
            canvas.DrawText(PlayerNumber, TransformationPosition.X, TransformationPosition.Y + halfWidth / 2, textPaint);

            // Draw underline for 6 and 9
            if (PlayerNumber == "6" || PlayerNumber == "9")
            {
                // Only the exact strings "6" and "9" get the underscore. It is drawn a little
                // lower than the digit: radius/1.9 below the centre instead of radius/2.
                canvas.DrawText("_", TransformationPosition.X, TransformationPosition.Y + halfWidth / 1.9f, textPaint);
            }
        }

        private void DrawPulsatingRing(SKCanvas canvas)
        {
            // Alpha fades linearly with PulseRadius: 0 gives 255, 12.5 gives 147, 25 gives 40. The
            // default blue and (0, 112, 192) are both drawn as pure blue; any other Color keeps
            // its own hue.
            var paint = new SKPaint
            {
                IsAntialias = true,
                Color = (Color == new SKColor((byte)31, (byte)95, (byte)255, (byte)255) || Color == new SKColor((byte)0, (byte)112, (byte)192, (byte)255)) ?
                    SKColors.Blue.WithAlpha((byte)(255 - 215 * (PulseRadius / maxPulseRadius))) : Color.WithAlpha((byte)(255 - 215 * (PulseRadius / maxPulseRadius))), // The alpha value decreases as the pulse expands
                Style = SKPaintStyle.Stroke,  // Only stroke for outer border
                StrokeWidth = 2
            };

            halfWidth = AbsoluteSize.X / 2;

            // The ring starts inside the circle edge, at 78% of the radius, and grows outward by
            // PulseRadius pixels.
            canvas.DrawCircle(TransformationPosition.X, TransformationPosition.Y, halfWidth * 0.78f + PulseRadius, paint);
        }

        /// <summary>
        /// Reports every colour property except BackgroundColor as drawn. BackgroundColor only
        /// shows through as the card fill when FillColor is Transparent.
        /// </summary>
        public override bool IsColorPropertyDrawn(string propertyName)
        {
            return propertyName != "BackgroundColor";
        }

        public override void Draw(SKCanvas canvas)
        {
            // Captured before the rotation below, so TransformationPosition reflects only the
            // transform the canvas had on entry.
            TransformationMatrix = canvas.TotalMatrix.Invert();

            canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);

            // The ring is drawn first so the circle paints over its inner part. The card is drawn
            // before the label so the label lands on top.
            if (!string.IsNullOrEmpty(Pulsate))
            {
                DrawPulsatingRing(canvas);
            }

            DrawCircleWithNumber(canvas);
            DrawTextBackground(canvas);
            DrawText(canvas);
        }

        /// <summary>
        /// Draws the rounded card under the circle. It uses the measured text width plus padding,
        /// but its height comes from the symbol size, not from the number of lines.
        /// </summary>
        private void DrawTextBackground(SKCanvas canvas)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return;
            }

            // Calculate text metrics
            SKPoint textSize = CalculateTextSize(16); // Make sure the background extends a bit more on the right
            // The card's top edge sits on the circle's bottom edge.
            var halfCircleWidth = AbsoluteSize.X / 2;
            float startYPosition = TransformationPosition.Y + halfCircleWidth;

            // Set up rectangle dimensions
            var textWidth = textSize.X;
            // Centred on the symbol's x. The width is the widest line plus 16 px. The height that
            // follows is AbsoluteSize.Y/2.6 × 1.25, e.g. about 38.5 px for an 80 px symbol.
            float rectStartX = TransformationPosition.X - (textWidth / 2);
            float rectStartY = startYPosition;
            var rectangleHeight = AbsoluteSize.Y / 2.6f * 1.25f; // Dynamic height based on font size

            // Set up rectangle paint properties
            var rectanglePaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,  // Fill the rectangle
                Color = FillColor != SKColors.Transparent ? FillColor : BackgroundColor // this is the text background color
            };

            // The border uses the same contrast rule and width as the circle's outline.
            var cardBorderPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 11,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White
            };

            var rect = new SKRect(rectStartX, rectStartY, rectStartX + textWidth, rectStartY + rectangleHeight);
            // The corner radii are a fixed 10 px and do not scale with the symbol.
            canvas.DrawRoundRect(rect, 10, 10, rectanglePaint); // Draw the filled rectangle
            // Draw border around the rectangle
            canvas.DrawRoundRect(rect, 10, 10, cardBorderPaint);
        }

        /// <summary>
        /// Draws all of Text in one DrawText call, in black, with the same size and typeface that
        /// CalculateTextSize measures with.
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
            // Baseline = circle bottom + 10% of the radius − ascent. With centre y 100, radius 40
            // and ascent −30, the baseline is 100 + 40 + 4 + 30 = 174.
            var halfCircleWidth = AbsoluteSize.X / 2;
            float startYPosition = TransformationPosition.Y + halfCircleWidth;

            // Amount of space above the text
            float topMargin = halfCircleWidth * 0.1f;
            float rectStartY = startYPosition + topMargin;

            float rectBottomY = rectStartY - textPaint.FontMetrics.Ascent; // Ascent is negative, so this moves baseline below the top

            SKPoint textPos = new SKPoint(
                TransformationPosition.X,
                rectBottomY
            );
            // Draw the text inside the rectangle
            canvas.DrawText(Text, textPos.X, textPos.Y, textPaint);
        }

        private SKPoint CalculateTextSize(double rightPadding = 0)
        {
            SKPoint textSize = new SKPoint();
            if (!string.IsNullOrEmpty(Text))
            {
                // Colour does not affect measuring. Only the size and typeface matter, and both
                // match the label paint.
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
                // Only Environment.NewLine splits lines. Where that is \r\n, a bare \n stays
                // inside one line.
                var linesOfTextLength = linesOfText.Length;

                // Font metrics and spacing
                var spacing = (textPaint.FontSpacing - (float)FontSize) * 2;
                var lineHeight = (float)FontSize + spacing;

                // Measure max text width
                double maxTextWidth = 0;
                // Widest line wins. Equal widths keep the first value found.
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

                // The width is narrowed to float for SKPoint.
                textSize = new SKPoint((float)maxTextWidth, textHeight);  
            }

            return textSize;
        }

    }
}
