/*
 * Draws a player marker: a round disc with a vertical colour gradient, an outline, a centred
 * number and a small triangle above it, plus an optional fading ring, and hit-tests against the
 * last drawn disc. Colours live in the inherited Properties list and everything else in the view
 * model's element, and the setters keep both in step. ContainsPoint only matches after Draw,
 * because the outline path it tests is built while drawing. Within a draw, DrawCircleWithNumber
 * sets the shared halfWidth that DrawArrow then reads.
 */
using Once.CoachBoard.UI.Helper;
using SkiaSharp;
using System;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class PlayerWithOnlyNumberAndArrowSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "PlayerWithOnlyNumberAndArrowSymbol";
    private double fontSize;
    private string pulsate;
    private float thickness = 2f;
    /// <summary>
    /// Pulse radius at which the ring's alpha reaches its floor of 40 (255 minus 215).
    /// </summary>
    private float maxPulseRadius = 25f;
    private string text = string.Empty;
    /// <summary>
    /// Half the absolute disc diameter, refreshed during each draw and shared by the draw helpers.
    /// </summary>
    private float halfWidth;
    /// <summary>
    /// Casts with as, so a view model of another type yields null, and the constructor and
    /// UpdatePosition would then dereference null; callers must pass this symbol's own view model
    /// type.
    /// </summary>
    private PlayerWithOnlyNumberAndArrowSymbolViewModel GetViewModel()
    {
        return ViewModel as PlayerWithOnlyNumberAndArrowSymbolViewModel;
    }

    /// <summary>
    /// Read from the Properties entry the constructor registers; the setter also writes the value
    /// into the view model so it is stored with the element.
    /// </summary>
    public SKColor Color
    {
        get { return (SKColor)GetProperty("Color").Value; }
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
        get { return (SKColor)GetProperty("BackgroundColor").Value; }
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
        get { return (SKColor)GetProperty("FillColor").Value; }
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
    /// An attached view model is the source of truth; the field is only a fallback, updated
    /// alongside.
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
    /// Setting it makes Size square, so Radius 0.05 gives Size (0.1, 0.1).
    /// </summary>
    public double Radius
    {
        get
        {
            return Size.X / 2;
        }
        set
        {
            Size = new SKPoint((float)(value * 2), (float)(value * 2));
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
    /// Width rescaled by canvas width over height, e.g. Radius 0.05 on a 1600 by 900 canvas gives
    /// Width 0.1 and Height about 0.178.
    /// </summary>
    public override float Height
    {
        get
        {
            return (float)Radius * 2 * CanvasSize.X / CanvasSize.Y;
        }
    }

    /// <summary>
    /// Absolute centre mapped through the inverted canvas matrix captured in Draw, which cancels
    /// that matrix when the canvas draws the shapes.
    /// </summary>
    public SKPoint TransformationPosition
    {
        get
        {
            return TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));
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
            pulsate = value;
        }
    }

    /// <summary>
    /// Stored factor scaled by canvas width, e.g. width 1500 and factor 2 give 20; the outline
    /// stroke uses an eleventh of that, about 1.8.
    /// </summary>
    public float Thickness
    {
        get
        {
            return CanvasSize.X / 150 * thickness;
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
            return ConvertToAbsolutePoint(new SKPoint((float)Radius, 0)).X * 1.1;
        }
    }

    /// <summary>
    /// Attaches the view model, registers default colours, then overwrites them from the element;
    /// the setters write each value back into the element.
    /// </summary>
    public PlayerWithOnlyNumberAndArrowSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        RequiresMatrixTransform = false;
        IsPlayerSymbol = true;
        if (viewModel == null)
        {
            viewModel = CreateDrawingElementViewModel(new Infrastructure.DatabaseModels.DBDrawingElement { Type = Stringdef });
        }
        SetViewModel(viewModel);
        Properties.Add(new DrawingSymbolProperty("Color", new SKColor(31, 95, 255)));
        Properties.Add(new DrawingSymbolProperty("BackgroundColor", new SKColor(255, 255, 255)));
        Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor(255, 255, 255)));
        Position = GetViewModel().Position;
        Size = GetViewModel().Size;
        Layer = GetViewModel().Layer;
        // Color and FillColor are copied only when the element already holds them, so a fresh
        // element keeps the defaults above.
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
        // Null text and pulse become empty strings, which Draw and the Text.Length check rely on.
        Text = GetViewModel().Text == null ? string.Empty : GetViewModel().Text;
        Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;
    }

    private SKPath OutlinePath { get; set; }

    /// <summary>
    /// Tests against the disc from the latest draw, mapping the point like the drawn centre; before
    /// any draw OutlinePath is null and the result is false.
    /// </summary>
    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        var transformedPoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(point));

        var result = false;
        if (OutlinePath != null && OutlinePath.Contains(transformedPoint.X, transformedPoint.Y))
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Writes the position to the property list, view model and Position, then notifies any parent
    /// symbol.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        SetProperty("Position", position);
        GetViewModel().Position = position;
        Position = position;

        ParentSymbol?.OnChildUpdated(this);
    }

    /// <summary>
    /// Rebuilt on every draw at the transformed centre with radius half the absolute width, and
    /// kept for ContainsPoint.
    /// </summary>
    private void CreateOutline()
    {
        var currentPath = new SKPath();
        currentPath.AddCircle(TransformationPosition.X, TransformationPosition.Y, AbsoluteSize.X / 2f);

        var newPath = new SKPath();
        newPath.AddPath(currentPath, 0, 0, SKPathAddMode.Extend);

        OutlinePath = newPath;
    }

    private void DrawCircleWithNumber(SKCanvas canvas)
    {
        const int Alpha = 255;

        // Half-brightness copy of Color for the gradient's bottom, e.g. (31, 95, 255) becomes (15,
        // 47, 127).
        var darkerColor = new Avalonia.Media.Color(Alpha, (byte)(Color.Red * 0.5f), (byte)(Color.Green * 0.5f), (byte)(Color.Blue * 0.5f));

        CreateOutline();
        halfWidth = AbsoluteSize.X / 2f;

        // Outline and number are black on a white disc and white on any other colour.
        var outlinePen = new SKPaint
        {
            IsAntialias = true,
            Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / 11
        };

        var gradientPen = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Fill,
            Shader = SKShader.CreateLinearGradient(
            new SKPoint(TransformationPosition.X, TransformationPosition.Y - halfWidth),
            new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth),
            new SKColor[] {
                                             Color,
                                             new SKColor(darkerColor.R, darkerColor.G, darkerColor.B, darkerColor.A)
            },
            null,
            SKShaderTileMode.Clamp)
        };

        // One or two characters get text size halfWidth times 1.34375, longer text halfWidth, e.g.
        // halfWidth 20 gives 26.875 or 20.
        var fontObject = new SKPaint
        {
            IsAntialias = true,
            Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
            TextAlign = SKTextAlign.Center,
            FilterQuality = SKFilterQuality.High,
            TextSize = Text.Length > 2 ? halfWidth : halfWidth * 1.34375f
        };

        canvas.DrawPath(OutlinePath, gradientPen);
        canvas.DrawPath(OutlinePath, outlinePen);
        fontObject.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");
        // Centre-aligned, with the baseline halfWidth/2 below the centre so the glyphs sit near
        // the middle.
        canvas.DrawText(Text, new SKPoint(TransformationPosition.X, TransformationPosition.Y + (halfWidth / 2)), fontObject);

        // A lone 6 or 9 gets an underscore drawn slightly lower, which tells the two digits apart
        // when the symbol is turned.
        if (Text == "6" || Text == "9")
        {
            canvas.DrawText("_", new SKPoint(TransformationPosition.X, TransformationPosition.Y + (halfWidth / 1.9f)), fontObject);
        }

        DrawArrow(canvas);
    }

    /// <summary>
    /// Filled FillColor triangle above the disc, turned with the symbol by the rotation set in
    /// Draw; it relies on halfWidth from DrawCircleWithNumber.
    /// </summary>
    private void DrawArrow(SKCanvas canvas)
    {
        float arrowWidth = halfWidth * 0.35f;
        float arrowSpike = halfWidth * 0.85f;
        float circleX = TransformationPosition.X;
        // E.g. halfWidth 20 gives arrowWidth 7 and spike 17, so the apex is 31 above the centre
        // and the 17-wide base 24 above it.
        float circleY = TransformationPosition.Y - (halfWidth * 1.2f) - arrowWidth;

        var arrowPath = new SKPath();
        arrowPath.MoveTo(circleX, circleY);
        arrowPath.LineTo(circleX - arrowSpike / 2f, circleY + arrowWidth);
        arrowPath.LineTo(circleX + arrowSpike / 2f, circleY + arrowWidth);
        arrowPath.Close();

        var arrowPaint = new SKPaint
        {
            IsAntialias = true,
            Color = FillColor,
            Style = SKPaintStyle.Fill
        };

        canvas.DrawPath(arrowPath, arrowPaint);
    }

    /// <summary>
    /// Ring radius is 0.78 halfWidth plus the inherited PulseRadius, so it starts partly under the
    /// disc; alpha falls from 255 at PulseRadius 0 to 40 at 25.
    /// </summary>
    private void DrawPulsatingRing(SKCanvas canvas)
    {
        // Two specific colours, one of them the default Color, are swapped for plain blue; others
        // are used as they are.
        var outlinePen = new SKPaint
        {
            IsAntialias = true,
            Color = Color == new SKColor(31, 95, 255) || Color == new SKColor(0, 112, 192) ? SKColors.Blue.WithAlpha((byte)(255f - (215f * (PulseRadius / maxPulseRadius)))) : Color.WithAlpha((byte)(255f - (215f * (PulseRadius / maxPulseRadius)))),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2f
        };
        halfWidth = AbsoluteSize.X / 2f;
        canvas.DrawCircle(TransformationPosition.X, TransformationPosition.Y, ((halfWidth) * 0.78f) + PulseRadius, outlinePen);
    }

    /// <summary>
    /// The drawing code here never reads BackgroundColor, so only it is reported as not drawn.
    /// </summary>
    public override bool IsColorPropertyDrawn(string propertyName)
    {
        return propertyName != "BackgroundColor";
    }

    /// <summary>
    /// Captures the inverted matrix used by TransformationPosition, rotates about the absolute
    /// position, and draws the ring first so the disc covers it; any non-empty Pulsate enables the
    /// ring.
    /// </summary>
    public override void Draw(SKCanvas canvas)
    {
        TransformationMatrix = canvas.TotalMatrix.Invert();
        canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);

        if (!string.IsNullOrEmpty(Pulsate))
        {
            DrawPulsatingRing(canvas);
        }
        DrawCircleWithNumber(canvas);
    }
}
