/*
 * Draws a player marker on a SkiaSharp canvas and hit-tests it, keeping its settings in step with
 * a PlayerSymbolViewModel. Draw first stores the inverse of the canvas matrix in
 * TransformationMatrix, so TransformationPosition maps the symbol's position into the canvas's
 * local coordinates. It then chooses a shape routine by the PlayerDesign string: circle, square,
 * triangle, rounded rectangle, jersey, sleeves or a spinning animation. When Pulsate is not empty,
 * a fading halo is drawn first, underneath the shape. Each shape routine rebuilds OutlinePath and
 * sets the shared halfWidth field, and ContainsPoint relies on that path, so hit-testing only
 * works after at least one Draw. The constructor attaches the view model before it touches any
 * property, so every setter after that point forwards its value to the view model.
 */
using SkiaSharp;
using Once.CoachBoard.UI.Helper;
using System;
using System.Collections.Generic;
using System.Buffers;
using System.Linq;
using Avalonia.Controls.Shapes;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    /// <summary>
    /// Colors live in the base property table and the other settings live in private fields. When a
    /// view model is attached, each setter also pushes the value into it, and the getters read from
    /// the view model in preference to the field.
    /// </summary>
    public class PlayerSymbol : DrawingSymbol, IDrawingSymbol
    {
        /// <summary>
        /// Used as the Type of the DBDrawingElement when the constructor has to build its own view
        /// model.
        /// </summary>
        public const string Stringdef = "PlayerSymbol";

        /// <summary>
        /// The `as` cast yields null when ViewModel is some other type, and callers dereference the
        /// result directly, so they assume a PlayerSymbolViewModel is attached.
        /// </summary>
        private PlayerSymbolViewModel GetViewModel()
        {
            return ViewModel as PlayerSymbolViewModel;
        }

        /// <summary>
        /// Hides the base Color. The getter unboxes the "Color" entry, which the constructor adds
        /// before any read, and the setter updates both the table and the view model.
        /// </summary>
        public new SKColor Color
        {
            get => (SKColor)GetProperty("Color").Value;
            set
            {
                SetProperty("Color", value);
                // Skips forwarding while no view model is attached. The table entry is still
                // written, so the getter keeps working.
                if (ViewModel != null)
                {
                    GetViewModel().Color = value;
                }
            }
        }

        /// <summary>
        /// The constructor adds no "BackgroundColor" entry, no drawing routine reads it, and
        /// IsColorPropertyDrawn reports it as not drawn.
        /// </summary>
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
        /// Read by the arrow, the text background and the animation rings. DesignDrawsFillColor
        /// lists the designs that actually show it.
        /// </summary>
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
        /// With a view model attached the getter returns the view model's value, so the private
        /// field is only a fallback. The setter writes both.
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

        /// <summary>
        /// Hides the base Text. It is the label drawn below the player for the text designs and the
        /// whole content of the "PlayerWithOnlyText" design.
        /// </summary>
        new public string Text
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
        /// Picks the drawing routine in Draw. An empty string or any unrecognised value falls back
        /// to the plain numbered circle.
        /// </summary>
        new public string PlayerDesign
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().PlayerDesign;
                }
                else
                {
                    return playerDesign;
                }
            }
            set
            {
                if (ViewModel != null)
                {
                    GetViewModel().PlayerDesign = value;
                }

                playerDesign = value;
            }
        }


        /// <summary>
        /// Derived from Size, so setting it writes a square Size: Radius 15 gives Size (30, 30),
        /// and the getter reads back Size.X / 2.
        /// </summary>
        public double Radius
        {
            get => Size.X / 2;
            set => Size = new SKPoint((float)value * 2, (float)value * 2);
        }

        public override float Width => (float)Radius * 2;

        /// <summary>
        /// Scales the diameter by the canvas aspect ratio. For example, radius 10 on a 1600x900
        /// canvas gives 20 × 1600 / 900 ≈ 35.56.
        /// </summary>
        public override float Height => (float)Radius * 2 * (float)CanvasSize.X / (float)CanvasSize.Y;

        /// <summary>
        /// Gives a correct result only after Draw has stored this frame's inverse canvas matrix.
        /// Every shape routine centres on it.
        /// </summary>
        public SKPoint TransformationPosition => TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));

        /// <summary>
        /// Numeric player number. The constructor uses its string form as PlayerNumber when the
        /// view model has none.
        /// </summary>
        public double Number
        {
            get
            {
                if (ViewModel != null)
                {
                    return GetViewModel().Number;
                }

                return number;
            }

            set
            {
                if (ViewModel != null)
                {
                    GetViewModel().Number = value;
                }
                number = value;
            }
        }

        /// <summary>
        /// The string actually painted by the number designs. Every routine that draws it compares
        /// it with "6" and "9" to add an underscore.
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
        /// Any non-empty value switches on the halo in Draw, except in the default case, which
        /// never draws one.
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
        /// The getter scales the stored factor by canvas width / 150, so reading does not return
        /// what was set. With width 1500 and the default 2 it yields 20, and routines that stroke
        /// with Thickness / 11 get about 1.82.
        /// </summary>
        public float Thickness
        {
            get => CanvasSize.X / 150 * thickness;
            set => thickness = value;
        }

        /// <summary>
        /// Takes the X of Radius after absolute conversion and enlarges it by 20%. Only
        /// DrawAnimation sizes its rings from it.
        /// </summary>
        public double TransformedRadius => ConvertToAbsolutePoint(new SKPoint((float)Radius, 0)).X * 1.2;

        private double fontSize;
        private double number;
        private string playerNumber;
        private string pulsate;
        /// <summary>
        /// Shared half-size of the current shape. Most routines set it from AbsoluteSize.X / 2
        /// before use, but DrawArrow reads it as left by DrawCircleWithNumber.
        /// </summary>
        private float halfWidth;
        /// <summary>
        /// Divisor for the halo fade: alpha = 255 − 215 × PulseRadius / 25, so PulseRadius 0 is
        /// opaque (255) and 25 gives 40.
        /// </summary>
        private float maxPulseRadius = 25;
        private int lastAnimationFrame;
        private string text = string.Empty;
        private string playerDesign = string.Empty;

        /// <summary>
        /// Raw width factor. The Thickness getter multiplies it by canvas width / 150.
        /// </summary>
        private float thickness = 2.0f;

        private SKPath outlinePath;
        /// <summary>
        /// Only the first element is ever drawn or hit-tested. It is empty until the first Draw,
        /// and every shape routine replaces the whole list.
        /// </summary>
        private List<SKPath> OutlinePath = new List<SKPath>();

        /// <summary>
        /// Order matters here: the view model must be attached before PlayerDesign is read and
        /// before any setter runs, so that values are read from and forwarded to it.
        /// </summary>
        public PlayerSymbol(DrawingSymbolViewModelBase viewModel = null)
        {
            RequiresMatrixTransform = false;
            IsPlayerSymbol = true;

            // number is still 0 at this point, so the field starts as "0" until the assignment
            // from the view model below.
            playerNumber = number.ToString();

            if (viewModel == null)
            {
                // Without a supplied view model, one is built from a fresh element typed with
                // Stringdef.
                viewModel = CreateDrawingElementViewModel(new Infrastructure.DatabaseModels.DBDrawingElement() { Type = Stringdef });
            }
            SetViewModel(viewModel);

            // PlayerDesign already reads from the attached view model, so the default border color
            // depends on the stored design.
            if (PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground")
            {
                //if player drawing mode is applied - to make color transparent for border
                this.Properties.Add(new DrawingSymbolProperty("Color", new SKColor(0, 0, 0, 100)));
            }
            else
            {
                // Default opaque border color. DrawPulsatingRing, DrawPulsatingSquare and
                // DrawPulsatingRectangle recognise it and draw their halos in SKColors.Blue
                // instead.
                this.Properties.Add(new DrawingSymbolProperty("Color", new SKColor(31, 95, 255, 255)));
            }

            // Default opaque white fill, kept unless the stored element has its own FillColor.
            this.Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor(255, 255, 255, 255)));

            // Copies the geometry from the view model into the base symbol.
            Position = GetViewModel().Position;
            Size = GetViewModel().Size;
            Layer = GetViewModel().Layer;

            // Stored colors override the defaults only when the element's property map has the
            // key. Otherwise the defaults stay and are not pushed into the view model.
            if (GetViewModel().Element.Properties.ContainsKey("Color"))
            {
                Color = GetViewModel().Color;
            }

            if (GetViewModel().Element.Properties.ContainsKey("FillColor"))
            {
                FillColor = GetViewModel().FillColor;
            }

            // A stored font size of 0 counts as unset and becomes 18.
            FontSize = GetViewModel().FontSize == 0 ? 18.0 : GetViewModel().FontSize;
            Text = GetViewModel().Text == null ? string.Empty : GetViewModel().Text;
            Number = GetViewModel().Number;
            // Falls back to the numeric Number, so Number 7 with no stored string gives "7".
            PlayerNumber = (GetViewModel().PlayerNumber != null ? GetViewModel().PlayerNumber : GetViewModel().Number.ToString());
            // Nulls are turned into empty strings so that later string comparisons and
            // IsNullOrEmpty checks behave. An empty design then takes the circle branch in Draw.
            PlayerDesign = GetViewModel().PlayerDesign == null ? string.Empty : GetViewModel().PlayerDesign;
            Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;
        }

        /// <summary>
        /// Tests against the bounding rectangle of the first outline path, not the exact shape. The
        /// path sits in canvas-local space, and inverting TransformationMatrix (itself the inverse
        /// canvas matrix) maps its bounds back to absolute coordinates, where the converted point
        /// is tested. It returns false before the first Draw or when the matrix cannot be inverted.
        /// </summary>
        public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
        {
            var absolutePoint = ConvertToAbsolutePoint(point);

            var basePath = OutlinePath?.FirstOrDefault();
            if (basePath == null)
            {
                return false;
            }

            var transformedBounds = basePath.Bounds;

            if (TransformationMatrix.TryInvert(out var invTransform))
            {
                var canvasRect = invTransform.MapRect(transformedBounds);

                return canvasRect.Contains(absolutePoint);
            }

            return false;
        }

        /// <summary>
        /// Builds a triangle with rounded corners: each edge is shortened by spread at both ends,
        /// and ArcTo joins neighbouring edges with a tangent arc of the given radius.
        /// </summary>
        SKPath CreateRoundedTrianglePath(SKPoint p1, SKPoint p2, SKPoint p3, float radius)
        {
            // Helper to offset a vertex inward along the line between two points
            SKPoint Offset(SKPoint from, SKPoint to, float dist)
            {
                // Moves dist along the unit direction from from to to. If the two points coincide,
                // len is 0 and the float division yields non-finite coordinates instead of
                // throwing.
                var dir = new SKPoint(to.X - from.X, to.Y - from.Y);
                float len = (float)Math.Sqrt(dir.X * dir.X + dir.Y * dir.Y);
                return new SKPoint(from.X + dir.X / len * dist, from.Y + dir.Y / len * dist);
            }

            // Desired corner spread: Bigger value = softer corners
            float spread = radius / 0.57735026f;

            // Each vertex gets one offset point on each adjoining edge. With radius 3.6 the spread
            // is 3.6 / 0.57735026 ≈ 6.24 from every vertex.
            var A0 = Offset(p1, p2, spread);
            var A1 = Offset(p2, p1, spread);
            var B0 = Offset(p2, p3, spread);
            var B1 = Offset(p3, p2, spread);
            var C0 = Offset(p3, p1, spread);
            var C1 = Offset(p1, p3, spread);

            var path = new SKPath();

            // Start at A0
            path.MoveTo(A0);
            // ArcTo(corner, target, r) fits an arc of radius r into the angle at the corner point,
            // so each straight edge stops short of its vertex and the arc rounds it off.
            path.LineTo(A1);

            // Corner A (p1): arc from A1 to B0 around p1
            path.ArcTo(p2, B0, radius);

            path.LineTo(B1);

            // Corner B (p2): arc from B1 to C0 around p2
            path.ArcTo(p3, C0, radius);

            path.LineTo(C1);

            // Corner C (p3): arc from C1 back to A0 around p3
            path.ArcTo(p1, A0, radius);

            // Closing joins the last arc back to A0, where the path began.
            path.Close();

            return path;
        }

        /// <summary>
        /// Circle of radius AbsoluteSize.X / 2 around TransformationPosition, used for hit-testing
        /// by the circle and jersey designs.
        /// </summary>
        private void CreateOutline()
        {
            var boundaryPath = new SKPath();
            // Needs this frame's TransformationMatrix, which is why callers run it inside Draw.
            boundaryPath.AddCircle(this.TransformationPosition.X, this.TransformationPosition.Y, AbsoluteSize.X / 2, SKPathDirection.Clockwise);

            var p = new SKPath();
            p.AddPath(boundaryPath, 0, 0, SKPathAddMode.Append);
            this.OutlinePath = new List<SKPath> { p };
        }
        private void CreateOutlineForTriangle()
        {
            // Stored in the field because the gradient and the text placement in
            // DrawTriangleWithNumber read it afterwards.
            halfWidth = AbsoluteSize.X / 2;

            float centerX = TransformationPosition.X;
            float centerY = TransformationPosition.Y;

            // Triangle height from the half-width. With halfWidth 20 the height is 34.64, so the
            // apex is 17.32 above the centre and the 40-wide base is 17.32 below it.
            float height = halfWidth * 1.732f;
            float sideHalf = halfWidth;

            var p1 = new SKPoint(centerX, centerY - height / 2);
            var p2 = new SKPoint(centerX - sideHalf, centerY + height / 2);
            var p3 = new SKPoint(centerX + sideHalf, centerY + height / 2);

            // Corner rounding is 18% of the half-width: 20 gives 3.6.
            float roundness = halfWidth * 0.18f;

            var roundedPath = CreateRoundedTrianglePath(p1, p2, p3, roundness);

            OutlinePath = new List<SKPath> { roundedPath };
        }

        /// <summary>
        /// Rounded square whose corner radius is a quarter of its side. With halfWidth 20 the
        /// square is 40 wide with radius-10 corners.
        /// </summary>
        private void CreateOutlineForSquare()
        {
            this.halfWidth = AbsoluteSize.X / 2;
            float size = halfWidth * 2;

            // Despite the names, these are the left and top edges, found by stepping half the size
            // back from the centre.
            float centerX = TransformationPosition.X - size / 2;
            float centerY = TransformationPosition.Y - size / 2;

            SKRect rect = new SKRect(centerX, centerY, centerX + size, centerY + size);

            float cornerRadius = size * 0.25f;   // tweak smoothness (0.1–0.4)

            var roundedRectPath = new SKPath();
            roundedRectPath.AddRoundRect(rect, cornerRadius, cornerRadius, SKPathDirection.Clockwise);

            OutlinePath = new List<SKPath> { roundedRectPath };
        }

        /// <summary>
        /// Rounded rectangle over the full AbsoluteSize. The local halfWidth shadows the field, so
        /// the field is left unchanged.
        /// </summary>
        private void CreateOutlineForRectangle()
        {
            float halfWidth = AbsoluteSize.X / 2;
            float halfHeight = AbsoluteSize.Y / 2;

            float centerX = TransformationPosition.X - halfWidth;
            float centerY = TransformationPosition.Y - halfHeight;

            var rect = new SKRect(centerX, centerY, centerX + halfWidth * 2, centerY + halfHeight * 2);

            // Increase cornerRadius for more rounded corners
            float cornerRadius = Math.Min(halfWidth, halfHeight) * 0.35f; // 0.3–0.5 is a nice range

            var roundedRectPath = new SKPath();
            roundedRectPath.AddRoundRect(rect, cornerRadius, cornerRadius, SKPathDirection.Clockwise);

            OutlinePath = new List<SKPath> { roundedRectPath };
        }

        /// <summary>
        /// Writes the position to the property table, the view model and the base Position, and
        /// only then notifies the parent, so the parent sees a fully updated child.
        /// </summary>
        public override void UpdatePosition(SKPoint position)
        {
            SetProperty("Position", position);
            GetViewModel().Position = position;
            Position = position;

            if (ParentSymbol != null)
            {
                ParentSymbol.OnChildUpdated(this);
            }
        }

        /// <summary>
        /// Static so callers can ask without an instance. These designs paint FillColor through the
        /// arrow, the text background or the animation rings.
        /// </summary>
        public static bool DesignDrawsFillColor(string playerDesign)
        {
            return playerDesign == "PlayerWithOnlyNumberAndArrow" ||
                playerDesign == "PlayerWithNumberAndText" ||
                playerDesign == "PlayerWithJerseyAndText" ||
                playerDesign == "PlayerCircleAnimation";
        }

        /// <summary>
        /// Switch arms are tested in order, so the discard arm with its guard makes every property
        /// report false for the transparent shine design before the name is even looked at. For
        /// other designs "Color" and any other name fall through to true.
        /// </summary>
        public override bool IsColorPropertyDrawn(string propertyName)
        {
            return propertyName switch
            {
                _ when PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" => false,
                "FillColor" => DesignDrawsFillColor(PlayerDesign),
                "BackgroundColor" => false,
                _ => true,
            };
        }

        /// <summary>
        /// Storing the inverse canvas matrix first makes every TransformationPosition read in the
        /// routines below use this canvas's mapping.
        /// </summary>
        public override void Draw(SKCanvas canvas)
        {
            TransformationMatrix = canvas.TotalMatrix.Invert();
            // Only positive Rotation values rotate the canvas, about the symbol's absolute
            // position.
            if (this.Rotation > 0)
            {
                canvas.Restore();
                canvas.RotateDegrees((float)this.Rotation, this.AbsolutePosition.X, this.AbsolutePosition.Y);
            }
            // In every branch that has one, the halo is drawn before the shape so that the shape
            // covers its centre.
            switch (PlayerDesign)
            {
                case "PlayerWithOnlyNumber":
                case "PlayerWithOnlyNumberAndCircleShine":
                case "PlayerWithOnlyNumberAndCircleShineTransparentBackground":
                case "PlayerWithOnlyNumberAndArrow":
                // The empty design shares the plain circle branch, so a symbol without a stored
                // design still gets the numbered circle.
                case "":
                    if (!string.IsNullOrEmpty(this.Pulsate))
                    {
                        DrawPulsatingRing(canvas);
                    }
                    DrawCircleWithNumber(canvas);
                    break;
                case "PlayerWithOnlyNumberWithinSquare":
                    if (!string.IsNullOrEmpty(this.Pulsate))
                    {
                        DrawPulsatingSquare(canvas);
                    }
                    DrawSquareWithNumber(canvas);
                    break;
                case "PlayerWithOnlyNumberWithinTriangle":
                    if (!string.IsNullOrEmpty(this.Pulsate))
                    {
                        DrawPulsatingTriangle(canvas);
                    }
                    DrawTriangleWithNumber(canvas);
                    break;
                // Same circle as the number designs, with the label below it and no background
                // box.
                case "PlayerWithNumberAndTextWithoutTextBackground":
                    if (!string.IsNullOrEmpty(this.Pulsate))
                    {
                        DrawPulsatingRing(canvas);
                    }
                    DrawCircleWithNumber(canvas);
                    DrawText(canvas);
                    break;
                // The background box is drawn before the label so that the label is painted on top
                // of it.
                case "PlayerWithNumberAndText":
                    if (!string.IsNullOrEmpty(this.Pulsate))
                    {
                        DrawPulsatingRing(canvas);
                    }
                    DrawCircleWithNumber(canvas);
                    DrawTextBackground(canvas);
                    DrawText(canvas);
                    break;
                // Draws Text, not PlayerNumber, auto-fitted inside a rounded rectangle.
                case "PlayerWithOnlyText":
                    if (!string.IsNullOrEmpty(this.Pulsate))
                    {
                        DrawPulsatingRectangle(canvas);
                    }
                    DrawRectangleWithNumber(canvas);

                    break;
                case "PlayerWithJersey":
                    if (!string.IsNullOrEmpty(this.Pulsate))
                    {
                        DrawPulsatingRing(canvas);
                    }
                    // The jersey routine paints the number itself, so there is no separate number
                    // call here.
                    DrawJersey(canvas);
                    break;
                case "PlayerWithJerseyAndText":
                    if (!string.IsNullOrEmpty(this.Pulsate))
                    {
                        DrawPulsatingRing(canvas);
                    }
                    DrawJersey(canvas);
                    DrawTextBackground(canvas);
                    DrawText(canvas);
                    break;
                case "PlayerCircleAnimation":
                    if (!string.IsNullOrEmpty(this.Pulsate))
                    {
                        DrawPulsatingRing(canvas);
                    }
                    // The animation paints no body, so the number is drawn on top afterwards.
                    DrawAnimation(canvas);
                    DrawNumber(canvas);
                    break;
                case "PlayerWithSleeves":
                    if (!string.IsNullOrEmpty(this.Pulsate))
                    {
                        DrawPulsatingRing(canvas);
                    }
                    // The sleeves are drawn first so that the circle covers their inner ends.
                    DrawSleeves(canvas);
                    DrawCircleWithNumber(canvas);
                    break;
                // Unknown designs get the circle but never a halo, even when Pulsate is set.
                default:
                    DrawCircleWithNumber(canvas);
                    break;
            }
        }

        private void DrawTriangleWithNumber(SKCanvas canvas)
        {
            // The gradient's darker stop halves each channel. For example, (31, 95, 255) becomes
            // (15, 47, 127).
            var darkerColorAvalonia = new Avalonia.Media.Color(255,
                (byte)(Color.Red * 0.5f),
                (byte)(Color.Green * 0.5f),
                (byte)(Color.Blue * 0.5f));

            // Runs before the paints are built because it sets halfWidth, which the gradient and
            // the text size depend on.
            CreateOutlineForTriangle();

            // The contrast stroke is black on a white body and white on any other color.
            var outerPaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 11
            };

            var paint = new SKPaint
            {
                IsAntialias = true,
                Color = Color,
                Style = SKPaintStyle.Fill,
                Shader = SKShader.CreateLinearGradient(
                    new SKPoint(TransformationPosition.X, TransformationPosition.Y - halfWidth),
                    new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth),
                    new[]
                    {
                        Color,
                        new SKColor(darkerColorAvalonia.R, darkerColorAvalonia.G, darkerColorAvalonia.B, darkerColorAvalonia.A)
                    },
                    null, SKShaderTileMode.Clamp)
            };


            // The size follows the length of Text, while the drawn string is PlayerNumber. With
            // halfWidth 20 it is 16 when Text has more than one character, and 22.875 otherwise.
            var textPaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                TextAlign = SKTextAlign.Center,
                FilterQuality = SKFilterQuality.High, // Ensures sharp text rendering
                TextSize = Text.Length > 1
              ? halfWidth * 0.8f : halfWidth * 1.14375f
            };

            textPaint.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");

            if (OutlinePath.Count > 0)
            {
                canvas.DrawPath(OutlinePath[0], paint);
                canvas.DrawPath(OutlinePath[0], outerPaint);
            }

            SKRect textRect = default;
            textPaint.MeasureText(Text, ref textRect);

            // Text is placed by its baseline, so halfWidth / 2 below the centre puts the glyphs
            // roughly in the middle.
            canvas.DrawText(PlayerNumber, new SKPoint(TransformationPosition.X , TransformationPosition.Y + halfWidth / 2f), textPaint);

            // The underscore goes under 6 and 9 only, slightly below the digit baseline (halfWidth
            // / 1.9 rather than / 2).
            if (PlayerNumber == "6" || PlayerNumber == "9")
            {
                canvas.DrawText("_", new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth / 1.9f), textPaint);
            }
        }
        private void DrawSquareWithNumber(SKCanvas canvas)
        {
            // Set here as well as in CreateOutlineForSquare. The value is identical, so either
            // order works.
            halfWidth = AbsoluteSize.X / 2;

            Avalonia.Media.Color darkerColorAvalonia = new Avalonia.Media.Color(
               255,
               (byte)(Color.Red * 0.5f),
               (byte)(Color.Green * 0.5f),
               (byte)(Color.Blue * 0.5f));

            CreateOutlineForSquare();

            var outerPaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 11
            };

            // StrokeAndFill also paints the path's stroke with the gradient, before the contrast
            // outline is drawn over it.
            var paint = new SKPaint
            {
                IsAntialias = true,
                Color = Color,
                Style = SKPaintStyle.StrokeAndFill,
                Shader = SKShader.CreateLinearGradient(
                    new SKPoint(TransformationPosition.X, TransformationPosition.Y - halfWidth),
                    new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth),
                    new[]
                    {
                        Color,
                        new SKColor(darkerColorAvalonia.R, darkerColorAvalonia.G, darkerColorAvalonia.B, darkerColorAvalonia.A)
                    },
                    null, SKShaderTileMode.Clamp)
            };


            // Numbers longer than two characters shrink. With halfWidth 20, "10" gets 26.875 and
            // "100" gets 20.
            var textPaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                TextAlign = SKTextAlign.Center,
                FilterQuality = SKFilterQuality.High, // Ensures sharp text rendering
                TextSize = PlayerNumber.Length > 2
              ? halfWidth : halfWidth * 1.34375f
            };
            textPaint.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");

            if (OutlinePath.Count > 0)
            {
                canvas.DrawPath(OutlinePath[0], paint);
                canvas.DrawPath(OutlinePath[0], outerPaint);
            }

            canvas.DrawText(PlayerNumber, new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth / 2f), textPaint);

            if (PlayerNumber == "6" || PlayerNumber == "9")
            {
                canvas.DrawText("_", new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth / 1.9f), textPaint);
            }
        }

        /// <summary>
        /// Measures the text at maxFontSize, then scales by the tighter of the width and height
        /// ratios and keeps 85% of that. For 90x13 bounds in a 60x30 box, the scales are 0.667 and
        /// 2.31, so the result is 18 × 0.667 × 0.85 ≈ 10.2. The result can exceed maxFontSize when
        /// the box is roomier than the text, and zero-sized bounds make the float division give
        /// infinity.
        /// </summary>
        private float CalculateAutoFitFontSize(string text, float maxWidth, float maxHeight, float maxFontSize)
        {
            using (var textPaint = new SKPaint { IsAntialias = true, Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf") })
            {
                textPaint.TextSize = maxFontSize;

                SKRect textRect = default;
                textPaint.MeasureText(text, ref textRect);

                float scaleX = maxWidth / textRect.Width;
                float scaleY = maxHeight / textRect.Height;
                float scale = Math.Min(scaleX, scaleY);

                // Add a small margin
                return maxFontSize * scale * 0.85f;
            }
        }

        /// <summary>
        /// The text fills the symbol's whole AbsoluteSize box, with FontSize as the starting size
        /// for fitting.
        /// </summary>
        private void DrawRectangleWithNumber(SKCanvas canvas)
        {

            var halfWidth = AbsoluteSize.X / 2;
            var halfHeight = AbsoluteSize.Y / 2;

            float fontSize = CalculateAutoFitFontSize(Text, halfWidth * 2, halfHeight * 2, (float)FontSize);

            Avalonia.Media.Color darkerColorAvalonia = new Avalonia.Media.Color(
               255,
               (byte)(Color.Red * 0.5f),
               (byte)(Color.Green * 0.5f),
               (byte)(Color.Blue * 0.5f));

            // Built after the font size is computed and before painting. It replaces OutlinePath
            // with this rectangle for hit-testing.
            CreateOutlineForRectangle();

            var outerPaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 11
            };

            // No Color is set because the shader supplies every pixel.
            var paint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Shader = SKShader.CreateLinearGradient(
                    new SKPoint(TransformationPosition.X, TransformationPosition.Y - halfHeight),
                    new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfHeight),
                    new[]
                    {
                        Color,
                        new SKColor(darkerColorAvalonia.R, darkerColorAvalonia.G, darkerColorAvalonia.B, darkerColorAvalonia.A)
                    },
                    null, SKShaderTileMode.Clamp)
            };


            var textPaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                TextAlign = SKTextAlign.Center,
                FilterQuality = SKFilterQuality.High, // Ensures sharp text rendering
                TextSize = fontSize
            };
            textPaint.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");

            if (OutlinePath.Count > 0)
            {
                canvas.DrawPath(OutlinePath[0], paint);
                canvas.DrawPath(OutlinePath[0], outerPaint);
            }

            SKRect textRect = default;
            // The measured bounds are relative to the baseline, so they are what centre the glyphs
            // vertically below.
            textPaint.MeasureText(Text, ref textRect);

            CalculateTextSize(16);
            
            // Subtracting the bounds' vertical middle centres the ink. If MidY is −6, the baseline
            // lands 6 below the centre.
            float yPos = TransformationPosition.Y - textRect.MidY;

            canvas.DrawText(Text, new SKPoint(TransformationPosition.X, yPos), textPaint);

            if (Text == "6" || Text == "9")
            {
                canvas.DrawText("_", new SKPoint(TransformationPosition.X, yPos + halfHeight * 0.25f), textPaint);
            }
        }

        /// <summary>
        /// The halo fades as it grows: at PulseRadius 12.5 the alpha is 255 − 107.5, which becomes
        /// 147 as a byte. The default border color and one other blue are replaced by
        /// SKColors.Blue.
        /// </summary>
        private void DrawPulsatingSquare(SKCanvas canvas)
        {
            var pulsePaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == new SKColor(31, 95, 255, 255) ||
                Color == new SKColor(0, 112, 192, 255) ? SKColors.Blue.WithAlpha((byte)(255 - ((215) * (PulseRadius / maxPulseRadius)))) :
                Color.WithAlpha((byte)(255 - ((215) * (PulseRadius / maxPulseRadius)))),
                Style = SKPaintStyle.StrokeAndFill,
                StrokeWidth = 2
            };

            this.halfWidth = AbsoluteSize.X / 2;

            // The square grows by PulseRadius on every side. The corner radius stays at 0.4 ×
            // halfWidth and does not grow with it.
            float size = (halfWidth * 2) + PulseRadius * 2;
            float left = TransformationPosition.X - size / 2;
            float top = TransformationPosition.Y - size / 2;

            SKRect rect = new SKRect(left, top, left + size, top + size);

            float cornerRadius = halfWidth * 1.6f * 0.25f;

            canvas.DrawRoundRect(rect, cornerRadius, cornerRadius, pulsePaint);
        }

        /// <summary>
        /// Same fade and blue substitution as the square halo, stretched over the full width and
        /// height of the symbol.
        /// </summary>
        private void DrawPulsatingRectangle(SKCanvas canvas)
        {
            var pulsePaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == new SKColor(31, 95, 255, 255) ||
                Color == new SKColor(0, 112, 192, 255) ? SKColors.Blue.WithAlpha((byte)(255 - ((215) * (PulseRadius / maxPulseRadius)))) :
                Color.WithAlpha((byte)(255 - ((215) * (PulseRadius / maxPulseRadius)))),
                Style = SKPaintStyle.StrokeAndFill,
                StrokeWidth = 2
            };

            var halfWidth = AbsoluteSize.X / 2;
            var halfHeight = AbsoluteSize.Y / 2;

            float width = (halfWidth * 2) + PulseRadius * 2;
            float height = (halfHeight * 2) + PulseRadius * 2;
            float left = TransformationPosition.X - width / 2;
            float top = TransformationPosition.Y - height / 2;

            SKRect rect = new SKRect(left, top, left + width, top + height);

            // Unlike the square halo, the corners soften as the halo grows: PulseRadius 10 adds 5
            // to the base corner radius.
            float cornerRadius = Math.Min(halfWidth, halfHeight) * 0.35f + PulseRadius * 0.5f;
            canvas.DrawRoundRect(rect, cornerRadius, cornerRadius, pulsePaint);
        }

        /// <summary>
        /// Scales the existing outline rather than rebuilding it. Draw calls this before
        /// DrawTriangleWithNumber, so the path used is the triangle left by the previous draw, and
        /// a new one is built only when none exists. There is no blue substitution in this halo.
        /// </summary>
        private void DrawPulsatingTriangle(SKCanvas canvas)
        {
            this.halfWidth = AbsoluteSize.X / 2;

            var pulsePaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color.WithAlpha((byte)(255 - ((215) * (PulseRadius / maxPulseRadius)))),
                Style = SKPaintStyle.StrokeAndFill,
                StrokeWidth = 2
            };

            if (OutlinePath == null || OutlinePath.Count == 0)
            {
                CreateOutlineForTriangle();
            }

            float centerX = TransformationPosition.X;
            float centerY = TransformationPosition.Y;

            // Growth is proportional to the half-width. With halfWidth 20 and PulseRadius 5 the
            // scale is 1.25, applied about the centre.
            float scale = 1f + (PulseRadius / halfWidth);

            var scaledPath = new SKPath();
            foreach (var path in OutlinePath)
            {
                scaledPath.AddPath(path, SKPathAddMode.Append);
            }

            var matrix = SKMatrix.CreateScale(scale, scale, centerX, centerY);
            scaledPath.Transform(matrix);

            canvas.DrawPath(scaledPath, pulsePaint);
        }

        /// <summary>
        /// Two closed curved sleeve shapes run from the circle's left and right edges down to its
        /// bottom point. This routine leaves OutlinePath alone, because DrawCircleWithNumber
        /// rebuilds it right after.
        /// </summary>
        private void DrawSleeves(SKCanvas canvas)
        {

            // The sleeves use a much darker top stop (20% of each channel): (31, 95, 255) becomes
            // (6, 19, 51).
            Avalonia.Media.Color darkerColorAvalonia = new Avalonia.Media.Color(
               255,
               (byte)(Color.Red * 0.2f),
               (byte)(Color.Green * 0.2f),
               (byte)(Color.Blue * 0.2f));

            this.halfWidth = AbsoluteSize.X / 2;

            float centerX = TransformationPosition.X;
            float centerY = TransformationPosition.Y;

            float radius = halfWidth;

            var path = new SKPath();
            float armLength = radius * 0.6f;
            float armWidth = radius * 0.6f;
            float armTopWidth = radius * 0.4f;

            // Left arm
            float startX = centerX - radius;
            float startY = centerY;
            path.MoveTo(startX, startY);
            path.CubicTo(startX - armLength * 0.6f, startY - armWidth * 0.35f,
             startX - armLength * 0.75f, startY + armWidth * 0.5f,
             startX - armLength * 0.6f, startY + armWidth * 0.35f);
            path.CubicTo(
                startX - armTopWidth * 0.75f, startY + armWidth,
                centerX - radius * 0.5f, centerY + radius,
                centerX, centerY + radius
            );

            path.Close();

            // Mirror of the left sleeve, with the X offsets negated.
            float startXU = centerX + radius;
            float startYU = centerY;
            path.MoveTo(startXU, startYU);
            path.CubicTo(startXU + armLength * 0.6f, startYU - armWidth * 0.35f,
             startXU + armLength * 0.75f, startYU + armWidth * 0.5f,
             startXU + armLength * 0.6f, startYU + armWidth * 0.35f);
            path.CubicTo(
                startXU + armTopWidth * 0.75f, startYU + armWidth,
                centerX + radius * 0.5f, centerY + radius,
                centerX, centerY + radius
            );

            path.Close();

            // The gradient runs dark at half a radius above the centre to Color at the bottom.
            var bodyPaint = new SKPaint
            {
                IsAntialias = true,
                Shader = SKShader.CreateLinearGradient(
                new SKPoint(centerX, centerY - radius * 0.5f),
                new SKPoint(centerX, centerY + radius),
                new[] { new SKColor(darkerColorAvalonia.R, darkerColorAvalonia.G, darkerColorAvalonia.B, darkerColorAvalonia.A), Color },
                new[] { 0f, 1f },
                SKShaderTileMode.Clamp
            ),
                Style = SKPaintStyle.Fill
            };

            var outlinePaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 11
            };

            canvas.DrawPath(path, bodyPaint);
            canvas.DrawPath(path, outlinePaint);
        }

        /// <summary>
        /// Hit-testing uses the circle from CreateOutline, even though the visible shape is the
        /// jersey. The jersey spans 1.05 half-widths above the centre to 0.9 below, and 0.82 to
        /// each side.
        /// </summary>
        private void DrawJersey(SKCanvas canvas)
        {
            var halfWidth = AbsoluteSize.X / 2;
            CreateOutline();

            var centerX = TransformationPosition.X;
            var centerY = TransformationPosition.Y;

            var jerseyPath = new SKPath();

            float collarSpacing = halfWidth * 0.195f;
            // The path starts at the left end of the flat collar and runs clockwise around the
            // right side before returning along the left.
            jerseyPath.MoveTo(centerX - collarSpacing, centerY - halfWidth * 1.05f);

            jerseyPath.LineTo(centerX + collarSpacing, centerY - halfWidth * 1.05f);

            // Top-right shoulder curve
            jerseyPath.CubicTo(centerX + halfWidth * 0.28f, centerY - halfWidth * 1.02f,
                               centerX + halfWidth * 0.29f, centerY - halfWidth * 1.0f,
                               centerX + halfWidth * 0.3f, centerY - halfWidth * 0.95f);

            // Right side collar + sleeve
            jerseyPath.CubicTo(centerX + halfWidth * 0.33f, centerY - halfWidth * 0.9f,
                               centerX + halfWidth * 0.77f, centerY - halfWidth * 0.75f,
                               centerX + halfWidth * 0.79f, centerY - halfWidth * 0.5f);

            jerseyPath.CubicTo(centerX + halfWidth * 0.82f, centerY - halfWidth * 0.1f,
                               centerX + halfWidth * 0.82f, centerY - halfWidth * 0.08f,
                               centerX + halfWidth * 0.82f, centerY - halfWidth * 0.06f);

            // Right inner shoulder
            jerseyPath.LineTo(centerX + halfWidth * 0.535f, centerY - halfWidth * 0.06f);

            // Jersey body (armhole curve)
            jerseyPath.LineTo(centerX + halfWidth * 0.52f, centerY + halfWidth * 0.4f);

            // Jersey lower part
            jerseyPath.LineTo(centerX + halfWidth * 0.55f, centerY + halfWidth * 0.9f);

            jerseyPath.LineTo(centerX - halfWidth * 0.55f, centerY + halfWidth * 0.9f);

            jerseyPath.LineTo(centerX - halfWidth * 0.52f, centerY + halfWidth * 0.4f);

            // Left inner shoulder
            jerseyPath.LineTo(centerX - halfWidth * 0.535f, centerY - halfWidth * 0.06f);
            jerseyPath.LineTo(centerX - halfWidth * 0.82f, centerY - halfWidth * 0.06f);
            jerseyPath.CubicTo(centerX - halfWidth * 0.82f, centerY - halfWidth * 0.08f,
                               centerX - halfWidth * 0.82f, centerY - halfWidth * 0.1f,
                               centerX - halfWidth * 0.79f, centerY - halfWidth * 0.5f);
            jerseyPath.CubicTo(centerX - halfWidth * 0.77f, centerY - halfWidth * 0.75f,
                               centerX - halfWidth * 0.33f, centerY - halfWidth * 0.9f,
                               centerX - halfWidth * 0.3f, centerY - halfWidth * 0.95f);
            jerseyPath.CubicTo(centerX - halfWidth * 0.29f, centerY - halfWidth * 1.0f,
                               centerX - halfWidth * 0.28f, centerY - halfWidth * 1.02f,
                               centerX - collarSpacing, centerY - halfWidth * 1.05f);
            jerseyPath.Close();

            Avalonia.Media.Color darkerColorAvalonia = new Avalonia.Media.Color(
               255,
               (byte)(Color.Red * 0.5f),
               (byte)(Color.Green * 0.5f),
               (byte)(Color.Blue * 0.5f));

            // Paints
            var paint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Shader = SKShader.CreateLinearGradient(
                    new SKPoint(centerX, centerY - halfWidth * 1.05f),
                    new SKPoint(centerX, centerY + halfWidth * 0.9f),
                    new[]
                    {
                        Color,
                        new SKColor(darkerColorAvalonia.R, darkerColorAvalonia.G, darkerColorAvalonia.B, darkerColorAvalonia.A)
                    },
                    null, SKShaderTileMode.Clamp)
            };

            // Unlike the other designs, the outline and the number are always white, whatever
            // Color is.
            var outlinePaint = new SKPaint
            {
                IsAntialias = true,
                Color = SKColors.White,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = halfWidth * 0.06f
            };

            // Draw path
            canvas.DrawPath(jerseyPath, paint);
            canvas.DrawPath(jerseyPath, outlinePaint);

            var textPaint = new SKPaint
            {
                IsAntialias = true,
                Color = SKColors.White,
                TextAlign = SKTextAlign.Center,       // Middle of the jersey
                TextSize = halfWidth * 0.85f
            };

            textPaint.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");

            // The number's baseline sits at the jersey's centre, so the digits occupy the chest
            // area above it.
            float yPos = centerY;

            canvas.DrawText(PlayerNumber, centerX, yPos, textPaint);

            if (PlayerNumber == "6" || PlayerNumber == "9")
            {
                canvas.DrawText("_", centerX, centerY + halfWidth * 0.035f, textPaint);
            }
        }


        /// <summary>
        /// With halfWidth 20 and PulseRadius 0 the ring has radius 15.6. The animation design
        /// scales this by 1.35, to 21.06, to clear its larger rings.
        /// </summary>
        private void DrawPulsatingRing(SKCanvas canvas)
        {
            var frameTimePaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == new SKColor(31, 95, 255, 255) ||
                Color == new SKColor(0, 112, 192, 255) ? SKColors.Blue.WithAlpha((byte)(255 - ((215) * (PulseRadius / maxPulseRadius)))) :
                Color.WithAlpha((byte)(255 - ((215) * (PulseRadius / maxPulseRadius)))),
                Style = PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" ? SKPaintStyle.Stroke : SKPaintStyle.StrokeAndFill,
                StrokeWidth = 2.0f // Set the border width
            };

            // The transparent shine design gets only a stroked ring, while the other designs get a
            // filled disk behind the body.
            float scale = 1;
            if (PlayerDesign == "PlayerCircleAnimation")
            {
                scale = 1.35f;
            }

            this.halfWidth = AbsoluteSize.X / 2;
            canvas.DrawCircle(TransformationPosition.X, TransformationPosition.Y, halfWidth * 0.78f * scale + PulseRadius, frameTimePaint);
        }

        /// <summary>
        /// Paints rings in layers, each later one on top: FillColor, then a darker shade of the
        /// same hue, a blurred darker disk, two thin Color rings, and four knobs orbiting at 90% of
        /// the radius. It also replaces OutlinePath with a circle for hit-testing.
        /// </summary>
        private void DrawAnimation(SKCanvas canvas)
        {
            var animationFrame = AnimationFrame;
            var darkerColorAvalonia = new Avalonia.Media.Color(255, (byte)(Color.Red * 0.5f), (byte)(Color.Green * 0.5f), (byte)(Color.Blue * 0.5f));
            var mat = canvas.TotalMatrix;
            mat = mat.Invert();
            // The centre is mapped from AbsolutePosition through the inverted current canvas
            // matrix, the same mapping Draw stores in TransformationMatrix.
            var transformedCenter = mat.MapPoint(this.AbsolutePosition);
            double transformedRadius = TransformedRadius;
            var fillPaint = new SKPaint
            {
                IsAntialias = true,
                Color = FillColor,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = (float)transformedRadius * 0.1f,
                StrokeMiter = 5,
            };

            canvas.DrawCircle(transformedCenter.X, transformedCenter.Y, (float)transformedRadius, fillPaint);
            var path = new SKPath();
            path.AddCircle(transformedCenter.X, transformedCenter.Y, (float)transformedRadius, SKPathDirection.Clockwise);
            outlinePath = path;
            OutlinePath = new List<SKPath> { path };

            // Dividing the luminosity by 1.3 keeps the hue and saturation but darkens the shade.
            FillColor.ToHsl(out var hue, out var saturation, out var luminosity);
            var sameHueColor = SKColor.FromHsl(hue, saturation, luminosity / 1.3f);

            var paint = new SKPaint
            {
                IsAntialias = true,
                Color = sameHueColor.WithAlpha(FillColor.Alpha),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = (float)transformedRadius * 0.05f
            };

            canvas.DrawCircle(transformedCenter.X, transformedCenter.Y, (float)transformedRadius, paint);
            var strokePaint = new SKPaint()
            {
                IsAntialias = true,
                Color = new SKColor(darkerColorAvalonia.R, darkerColorAvalonia.G, darkerColorAvalonia.B, darkerColorAvalonia.A),
                Style = SKPaintStyle.Fill,
                MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 1.0f),
            };
            canvas.DrawCircle(transformedCenter.X, transformedCenter.Y, (float)transformedRadius * 0.8f, strokePaint);

            var strokePaint2 = new SKPaint()
            {
                IsAntialias = true,
                Color = Color,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = (float)transformedRadius * 0.05f,
            };
            canvas.DrawCircle(transformedCenter.X, transformedCenter.Y, (float)transformedRadius * 0.7f, strokePaint2);
            canvas.DrawCircle(transformedCenter.X, transformedCenter.Y, (float)transformedRadius * 0.8f, strokePaint2);

            var flashPaint = new SKPaint()
            {
                IsAntialias = true,
                Color = FillColor,
                Style = SKPaintStyle.Fill,
                MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, 1.0f)
            };
            // borderSize is never below 1, so each knob's radius is at least 10% of the ring
            // radius.
            var t = InOutSine((1.0f / 30.0f * animationFrame) % 30);
            var borderSize = Math.Max(1.0f, 2.0f * t);
            var knobRadius = borderSize / 10.0f;
            var rad = (float)transformedRadius * 0.9f;

            var knobPositions = new[]{
                new SKPoint(rad, 0),
                new SKPoint(0, rad),
                new SKPoint(-rad, 0),
                new SKPoint(0, -rad)
            };

            // Rotation advances 6 degrees per frame, so frame 15 turns the knobs 90 degrees.
            var rotationSpeed = 3.0f * animationFrame * 2.0f;

            // Save and Restore confine the rotation to the knobs, so later drawing is not rotated.
            canvas.Save();
            canvas.RotateDegrees(rotationSpeed, transformedCenter.X, transformedCenter.Y);

            foreach (var knobPosition in knobPositions)
            {
                canvas.DrawOval(transformedCenter.X + knobPosition.X, transformedCenter.Y + knobPosition.Y, (float)transformedRadius * knobRadius, (float)transformedRadius * knobRadius, flashPaint);
            }

            canvas.Restore();
        }

        /// <summary>
        /// The number for the animation design. Its baseline sits FontSize / 2 below the centre, 9
        /// for the default 18, while the underscore uses halfWidth / 1.9.
        /// </summary>
        private void DrawNumber(SKCanvas canvas)
        {
            this.halfWidth = AbsoluteSize.X / 2;
            var textPaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                TextSize = PlayerNumber.Length > 2
              ? halfWidth : halfWidth * 1.3f,
                TextAlign = SKTextAlign.Center,
                FilterQuality = SKFilterQuality.High // Ensures sharp text rendering
            };
            textPaint.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");

            canvas.DrawText(PlayerNumber, new SKPoint(TransformationPosition.X, TransformationPosition.Y + (float)FontSize / 2.0f), textPaint);

            if (PlayerNumber == "6" || PlayerNumber == "9")
            {
                canvas.DrawText("_", new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth / 1.9f), textPaint);
            }

        }

        private void DrawCircleWithNumber(SKCanvas canvas)
        {

            Avalonia.Media.Color darkerColorAvalonia = new Avalonia.Media.Color(
               255,
               (byte)(Color.Red * 0.5f),
               (byte)(Color.Green * 0.5f),
               (byte)(Color.Blue * 0.5f));

            // The outline is rebuilt first, but halfWidth is set only afterwards. The circle
            // itself uses AbsoluteSize directly, so it does not depend on that order.
            CreateOutline();

            this.halfWidth = AbsoluteSize.X / 2;

            var outerPaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 11
            };

            var paint = new SKPaint
            {
                IsAntialias = true,
                Color = Color,
                Style = SKPaintStyle.StrokeAndFill,
                Shader = SKShader.CreateLinearGradient(new SKPoint(TransformationPosition.X, TransformationPosition.Y - halfWidth), new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth),
                new[] { Color, new SKColor(darkerColorAvalonia.R, darkerColorAvalonia.G, darkerColorAvalonia.B, darkerColorAvalonia.A) },
                null, SKShaderTileMode.Clamp)
            };

            var textPaint = new SKPaint
            {
                IsAntialias = true,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
                TextAlign = SKTextAlign.Center,
                FilterQuality = SKFilterQuality.High, // Ensures sharp text rendering
                TextSize = PlayerNumber.Length > 2
              ? halfWidth : halfWidth * 1.34375f
            };
            textPaint.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");

            if (!string.IsNullOrEmpty(PlayerDesign))
            {
                // The shine is a radial gradient from half-transparent white at 70% of its radius
                // to transparent at the edge, drawn around the body at 1.5 half-widths.
                if ((PlayerDesign == "PlayerWithOnlyNumberAndCircleShine" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground"))
                {
                    var circleShinePaint = new SKPaint
                    {
                        IsAntialias = true,
                        Style = SKPaintStyle.StrokeAndFill,
                        StrokeWidth = halfWidth * 0.4f,
                        Shader = SKShader.CreateRadialGradient(
                            new SKPoint(TransformationPosition.X, TransformationPosition.Y),
                            halfWidth * 1.5f,
                            new[] { SKColors.White.WithAlpha(150), SKColors.Transparent },
                            new[] { 0.7f, 1.0f },
                            SKShaderTileMode.Clamp)
                    };
                    // Drawing into a separate layer lets the clear step below act only on the
                    // shine and not on what is already on the canvas.
                    if (PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground")
                    {
                        //save layer when transparent player with shine to avoid outer circle border drawing on top of player
                        canvas.SaveLayer(new SKPaint { IsAntialias = true });
                    }
                    canvas.DrawCircle(TransformationPosition, halfWidth * 1.5f, circleShinePaint);

                }
            }
            if (!string.IsNullOrEmpty(PlayerDesign) && PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground")
            {
                //if player drawing mode is applied - player is transparent with shine Effect
                this.Color = new SKColor(0, 0, 0, 100);
                // Together with the Color assignment, this goes through the setters, so the
                // translucent colors are stored in the property table and the view model, not just
                // used for this frame.
                FillColor = new SKColor(0, 0, 0, 100);
                //Restore the shape to make the tranparent player
                var clearPaint = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.Transparent,
                    BlendMode = SKBlendMode.SrcOut
                };
                // SrcOut with a transparent source leaves nothing where the circle is drawn,
                // punching a hole the size of the body into the shine layer.
                canvas.DrawCircle(TransformationPosition, halfWidth, clearPaint);

                // Pairs with the SaveLayer above, under the same condition, so the layer is
                // composited before the body is painted.
                if (PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground")
                {
                    canvas.Restore();
                }
            }

            // The body is painted after any shine so that it sits on top of it.
            if (OutlinePath.Count > 0)
            {
                canvas.DrawPath(OutlinePath[0], paint);
                canvas.DrawPath(OutlinePath[0], outerPaint);
            }

            canvas.DrawText(PlayerNumber, new SKPoint(TransformationPosition.X, TransformationPosition.Y + (halfWidth / 2)), textPaint);

            if (PlayerNumber == "6" || PlayerNumber == "9")
            {
                canvas.DrawText("_", new SKPoint(TransformationPosition.X, TransformationPosition.Y + (halfWidth / 1.9f)), textPaint);
            }

            // Drawn last so that it is not covered. It relies on the halfWidth just set by this
            // method.
            if (PlayerDesign == "PlayerWithOnlyNumberAndArrow")
            {
                DrawArrow(canvas);
            }
        }

        /// <summary>
        /// A filled triangle pointing up above the circle. With halfWidth 20 its tip is 31 above
        /// the centre, its base is 24 above, and it is 17 wide.
        /// </summary>
        private void DrawArrow(SKCanvas canvas)
        {
            float arrowHeight = halfWidth * 0.35f;
            float arrowWidth = halfWidth * 0.85f;

            float centerX = TransformationPosition.X;
            float tipY = TransformationPosition.Y - (halfWidth * 1.2f) - arrowHeight;

            var path = new SKPath();
            path.MoveTo(centerX, tipY);
            path.LineTo(centerX - arrowWidth / 2, tipY + arrowHeight);
            path.LineTo(centerX + arrowWidth / 2, tipY + arrowHeight);
            path.Close();

            var arrowPaint = new SKPaint
            {
                IsAntialias = true,
                Color = FillColor,
                Style = SKPaintStyle.Fill
            };

            canvas.DrawPath(path, arrowPaint);
        }

        /// <summary>
        /// The box is as wide as the widest label line plus 16 and starts at the circle's bottom
        /// edge. Its height is AbsoluteSize.Y / 2.6 × 1.25, so 40 gives about 19.2. It draws
        /// nothing for an empty label.
        /// </summary>
        private void DrawTextBackground(SKCanvas canvas)
        {
            if (string.IsNullOrEmpty(Text))
                return;

            SKPoint textSize = CalculateTextSize(16);
            var halfWidth = AbsoluteSize.X / 2;
            // The corner radius is a fixed 10 and does not scale with the symbol.
            float radius = 10;

            // Position logic: below player circle
            float backgroundTop = TransformationPosition.Y + halfWidth;

            var backgroundRect = new SKRect(
                TransformationPosition.X - (textSize.X / 2),
                backgroundTop,
                TransformationPosition.X + (textSize.X / 2),
                backgroundTop + (AbsoluteSize.Y / 2.6f * 1.25f)
            );

            var backgroundPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = FillColor
            };

            var outlinePaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 11,
                Color = Color == SKColors.White ? SKColors.Black : SKColors.White
            };

            canvas.DrawRoundRect(backgroundRect, radius, radius, backgroundPaint);
            canvas.DrawRoundRect(backgroundRect, radius, radius, outlinePaint);
        }

        private void DrawText(SKCanvas canvas)
        {
            if (string.IsNullOrEmpty(Text))
                return;

            // The text size matches the paint in CalculateTextSize, so the label fits the box that
            // DrawTextBackground measured.
            var textPaint = new SKPaint
            {
                IsAntialias = true,
                Color = SKColors.Black, // Black text
                TextSize = (float)AbsoluteSize.X / 2.6f,
                TextAlign = SKTextAlign.Center,
                Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Medium.ttf")
            };

            CalculateTextSize(20);
            var halfWidth = AbsoluteSize.X / 2;
            float circleBottom = TransformationPosition.Y + halfWidth;

            float verticalPadding = halfWidth * 0.1f;
            float textTop = circleBottom + verticalPadding;


            // Skia ascent is negative, so subtracting it moves the baseline down by the font's
            // ascent and puts the glyph tops at textTop.
            float textY = textTop - textPaint.FontMetrics.Ascent;

            canvas.DrawText(Text, TransformationPosition.X, textY, textPaint);
        }
        /// <summary>
        /// Measures a multi-line label: the width is the widest line plus rightPadding, and the
        /// height is lines × lineHeight plus one extra gap. An empty label returns (0, 0).
        /// </summary>
        private SKPoint CalculateTextSize(double rightPadding = 0)
        {
            var textSize = new SKPoint();
            if (!string.IsNullOrEmpty(Text))
            {
                var textPaint = new SKPaint
                {
                    IsAntialias = true,
                    Color = FillColor == SKColors.Black ? SKColors.White : SKColors.Black,
                    TextAlign = SKTextAlign.Center,
                    FilterQuality = SKFilterQuality.High, // Ensures sharp text rendering
                    TextSize = (float)AbsoluteSize.X / 2.6f,
                    Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Medium.ttf")
                };

                // Lines are split on Environment.NewLine only, so the separator must match the
                // platform's newline to count as a break.
                var lines = Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

                var lineCount = lines.Length;
                // The gap is twice the difference between the paint's line spacing and FontSize.
                // With spacing 16 and FontSize 18 the gap is −4 and the lineHeight is 14, so two
                // lines measure 2 × 14 − 4 = 24.
                float spaceBetweenLines = (textPaint.FontSpacing - ((float)FontSize)) * 2;
                float lineHeight = (float)FontSize + spaceBetweenLines;

                float width = 0;
                foreach (var line in lines)
                {
                    float lineWidth = textPaint.MeasureText(line);
                    if (lineWidth > width)
                    {
                        width = lineWidth;
                    }
                }
                width += (float)rightPadding;

                float height = lineCount * lineHeight + spaceBetweenLines;

                textSize = new SKPoint(width, height);
            }
            return textSize;
        }
    }
}
