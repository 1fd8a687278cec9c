/*
 * Draws a player marker as a gradient disc with an outline and a centred number, surrounded by a
 * soft white halo and optionally a fading pulse ring. Colours are kept in the inherited Properties
 * list and the other settings in the view model's element, with setters writing to both. The
 * outline path used by ContainsPoint is only built during Draw, so hit-testing matches nothing
 * before the first draw. The draw helpers share halfWidth, recomputed in each.
 */
using Once.CoachBoard.UI.Helper;
using SkiaSharp;
using System;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class PlayerWithOnlyNumberAndCircleShineSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "PlayerWithOnlyNumberAndCircleShineSymbol";
    private double fontSize;
    private string pulsate;
    private float thickness = 2f;
    private float maxPulseRadius = 25f;
    private string text = string.Empty;
    /// <summary>
    /// Half the absolute disc diameter, recomputed by each draw helper before use.
    /// </summary>
    private float halfWidth;
    /// <summary>
    /// Casts with as, so a view model of another type gives null, which the constructor would
    /// dereference; pass this symbol's own view model type.
    /// </summary>
    public PlayerWithOnlyNumberAndCircleShineSymbolViewModel GetViewModel()
    {
        return ViewModel as PlayerWithOnlyNumberAndCircleShineSymbolViewModel;
    }

    /// <summary>
    /// Backed by the Properties entry registered in the constructor; the setter also stores the
    /// value in the element.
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

    /// <summary>
    /// Setting it makes Size square, e.g. Radius 0.04 gives Size (0.08, 0.08).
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
    /// Width times canvas width over height, e.g. Radius 0.04 on 1600 by 900 gives about 0.142.
    /// </summary>
    public override float Height
    {
        get
        {
            return (float)Radius * 2 * CanvasSize.X / CanvasSize.Y;
        }
    }

    /// <summary>
    /// Absolute centre mapped through the inverted canvas matrix from Draw, cancelling that matrix
    /// when shapes are drawn.
    /// </summary>
    public SKPoint TransformationPosition
    {
        get
        {
            return TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));
        }
    }
        
    /// <summary>
    /// An attached view model wins; the field is a fallback kept in step.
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
    /// Scaled by canvas width, e.g. 1200 wide and factor 2 give 16, so the outline stroke is about
    /// 1.45.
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

    /// <summary>
    /// Registers default colours, here the same for Color and BackgroundColor, then overwrites them
    /// from the element; setters write values back.
    /// </summary>
    public PlayerWithOnlyNumberAndCircleShineSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        RequiresMatrixTransform = false;
        IsPlayerSymbol = true;
        if (viewModel == null)
        {
            viewModel = CreateDrawingElementViewModel(new Infrastructure.DatabaseModels.DBDrawingElement { Type = Stringdef });
        }
        SetViewModel(viewModel);
        Properties.Add(new DrawingSymbolProperty("Color", new SKColor(31, 95, 255)));
        Properties.Add(new DrawingSymbolProperty("BackgroundColor", new SKColor(31, 95, 255)));
        Position = GetViewModel().Position;
        Size = GetViewModel().Size;
        Layer = GetViewModel().Layer;
        // Color is copied only if the element holds it, so a new element keeps the default.
        if (GetViewModel().Element.Properties.ContainsKey("Color"))
        {
            Color = GetViewModel().Color;
        }
        BackgroundColor = GetViewModel().BackgroundColor;
        FontSize = GetViewModel().FontSize;
        // Nulls become empty strings so Draw and Text.Length never see null.
        Text = GetViewModel().Text == null ? string.Empty : GetViewModel().Text;
        Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;

    }

    private SKPath OutlinePath { get; set; }

    /// <summary>
    /// Matches only inside the disc from the latest draw; before that OutlinePath is null and this
    /// returns false.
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
    /// Updates the property list, view model and Position, then notifies any parent symbol.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        SetProperty("Position", position);
        GetViewModel().Position = position;
        Position = position;

        ParentSymbol?.OnChildUpdated(this);
    }

    /// <summary>
    /// Disc path at the transformed centre, replaced each draw and reused for hit-testing.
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

        // Gradient's bottom colour at half brightness, e.g. (31, 95, 255) becomes (15, 47, 127).
        var darkerColor = new Avalonia.Media.Color(Alpha, (byte)(Color.Red * 0.5f), (byte)(Color.Green * 0.5f), (byte)(Color.Blue * 0.5f));

        CreateOutline();
        halfWidth = AbsoluteSize.X / 2f;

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

        // Short labels of up to two characters get a text size 1.34375 times halfWidth, e.g. 20
        // becomes 26.875.
        var fontObject = new SKPaint
        {
            IsAntialias = true,
            Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
            TextAlign = SKTextAlign.Center,
            FilterQuality = SKFilterQuality.High,
            TextSize = Text.Length > 2 ? halfWidth : halfWidth * 1.34375f
        };
        fontObject.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");

        // Halo stroke of width 0.4 halfWidth on a circle of radius 1.5 halfWidth spans 1.3 to 1.7
        // halfWidth; the gradient is transparent from 1.5 halfWidth outward, so only the inner
        // band shows, fading outward.
        var ringPaint = new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = halfWidth * 0.4f,
            Shader = SKShader.CreateRadialGradient(
                new SKPoint(TransformationPosition.X, TransformationPosition.Y),
                    halfWidth * 1.5f,  // Outer radius beyond the circle
                    new SKColor[] { SKColors.White.WithAlpha(150), SKColors.Transparent },
                    new float[] { 0.7f, 1 },  // Gradient stops
                    SKShaderTileMode.Clamp
            )
        };
        // Drawn before the disc so the fill and outline paint over it.
        canvas.DrawCircle(TransformationPosition, halfWidth*1.5f, ringPaint);
        canvas.DrawPath(OutlinePath, gradientPen);
        canvas.DrawPath(OutlinePath, outlinePen);


        // Centre-aligned, baseline halfWidth/2 below the centre.
        canvas.DrawText(Text, new SKPoint(TransformationPosition.X, TransformationPosition.Y + (halfWidth / 2)), fontObject);

        // A lone 6 or 9 gets a slightly lower underscore to tell the digits apart when turned.
        if (Text == "6" || Text == "9")
        {
            canvas.DrawText("_", new SKPoint(TransformationPosition.X, TransformationPosition.Y + (halfWidth / 1.9f)), fontObject);
        }
    }

    /// <summary>
    /// Ring grows with the inherited PulseRadius from 0.78 halfWidth; alpha drops from 255 to 40 as
    /// PulseRadius reaches 25, and two specific colours become plain blue.
    /// </summary>
    private void DrawPulsatingRing(SKCanvas canvas)
    {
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
    /// BackgroundColor is stored but never used by this drawing code.
    /// </summary>
    public override bool IsColorPropertyDrawn(string propertyName)
    {
        return propertyName != "BackgroundColor";
    }

    /// <summary>
    /// Captures the inverted matrix, rotates about the absolute position, draws any pulse ring
    /// first, then the halo and disc over it.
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
