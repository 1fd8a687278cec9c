/*
 * Draws a player marker as a rounded square shaded from Color at the top to a half-brightness
 * shade at the bottom, with a thin contrasting outline, a centered number, and an optional
 * pulsating rounded square behind it. The symbol class keeps its two colors in the base property
 * store and mirrors them into a view model. Text, font size and the pulse flag are read through
 * that view model, which stores each value on a DBDrawingElement. Draw captures the inverse canvas
 * matrix and rebuilds OutlinePath, which ContainsPoint then tests against.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Helper;
using SkiaSharp;
using System;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class PlayerWithOnlyNumberWithinSquareSymbol : DrawingSymbol, IDrawingSymbol
{
    private PlayerWithOnlyNumberWithinSquareSymbolViewModel GetViewModel()
    {
        return ViewModel as PlayerWithOnlyNumberWithinSquareSymbolViewModel;
    }
    /// <summary>
    /// The getter reads the "Color" entry of the base property store. The setter updates both the
    /// store and the view model.
    /// </summary>
    public SKColor Color
    {
        get { return (SKColor)GetProperty("Color").Value; }
        set
        {
            SetProperty("Color", value);
            if (ViewModel != null)
                GetViewModel().Color = value;
        }
    }
    public SKColor BackgroundColor
    {
        get { return (SKColor)GetProperty("BackgroundColor").Value; }
        set
        {
            SetProperty("BackgroundColor", value);
            if (ViewModel != null)
                GetViewModel().BackgroundColor = value;
        }
    }
    /// <summary>
    /// Radius is half of Size.X, and setting it makes Size square.
    /// </summary>
    public double Radius
    {
        get { return Size.X / 2; }
        set { Size = new SKPoint((float)value * 2, (float)value * 2); }
    }
    public override float Width
    {
        get { return (float)this.Radius * 2; }
    }
    public override float Height
    {
        // Scales the width by the canvas aspect ratio: Width 0.09 on a 1600 by 900 canvas gives
        // 0.16.
        get { return ((float)this.Radius * 2) * CanvasSize.X / CanvasSize.Y; }
    }
    public SKPoint TransformationPosition
    {
        // The square's center, mapped into the canvas's current drawing coordinates through the
        // inverse matrix that Draw captured.
        get { return TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position)); }
    }
    /// <summary>
    /// FontSize, Text and Pulsate read from the view model when one is attached and from a private
    /// field otherwise. Their setters write both.
    /// </summary>
    public double FontSize
    {
        get
        {
            if (ViewModel != null)
                return GetViewModel().FontSize;
            else
                return fontSize;
        }
        set
        {
            if (ViewModel != null)
                GetViewModel().FontSize = value;

            fontSize = value;
        }
    }
    public string Text
    {
        get
        {
            if (ViewModel != null)
                return GetViewModel().Text;
            else
                return text;
        }
        set
        {
            if (ViewModel != null)
                GetViewModel().Text = value;

            text = value;
        }
    }
    /// <summary>
    /// A 1500-wide canvas with the default thickness 2 gives 20, and the outline stroke uses 20 /
    /// 11, about 1.82.
    /// </summary>
    public float Thickness
    {
        get { return CanvasSize.X / 150 * thickness; }
        set { this.thickness = value; }
    }
    public string Pulsate
    {
        get
        {
            if (ViewModel != null)
                return GetViewModel().Pulsate;
            else
                return pulsate;
        }
        set
        {
            if (ViewModel != null)
                GetViewModel().Pulsate = value;

            pulsate = value;
        }
    }
    /// <summary>
    /// Set on every draw and used for hit testing; it is null until the first draw.
    /// </summary>
    private SKPath OutlinePath { get; set; }
    private float maxPulseRadius = 25f;
    public const string Stringdef = "PlayerWithOnlyNumberWithinSquareSymbol";
    private string text = string.Empty;
    private float thickness = 2;
    private double fontSize { get; set; }
    private string pulsate { get; set; }

    /// <summary>
    /// The view model is attached before any property is set, because several setters write through
    /// to it. Both colors are added to the store before their getters are used.
    /// </summary>
    public PlayerWithOnlyNumberWithinSquareSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        RequiresMatrixTransform = false;
        IsPlayerSymbol = true;
        // Sets Size to (0.09, 0.09) before the view model values are applied.
        this.Radius = .045;
        if (viewModel == null)
            viewModel = CreateDrawingElementViewModel(new DBDrawingElement { Type = Stringdef });

        SetViewModel(viewModel);

        // Both colors default to the opaque color (31, 95, 255).
        this.Properties.Add(new DrawingSymbolProperty("Color", new SKColor(31, 95, 255, 255)));

        this.Properties.Add(new DrawingSymbolProperty("BackgroundColor", new SKColor(31, 95, 255, 255)));
        this.Position = this.GetViewModel().Position;
        this.Size = this.GetViewModel().Size;
        // Color comes from the element only when it has a "Color" key. BackgroundColor is always
        // copied from the element.
        if (GetViewModel().Element.Properties.ContainsKey("Color"))
        {
            this.Color = this.GetViewModel().Color;
        }
        this.BackgroundColor = this.GetViewModel().BackgroundColor;
        this.Layer = this.GetViewModel().Layer;
        this.FontSize = this.GetViewModel().FontSize;
        // Null values become empty strings, so Text.Length and the IsNullOrEmpty check on Pulsate
        // are safe to evaluate.
        this.Text = this.GetViewModel().Text == null ? string.Empty : this.GetViewModel().Text;
        this.Pulsate = this.GetViewModel().Pulsate == null? string.Empty : this.GetViewModel().Pulsate;
    }

    /// <summary>
    /// Maps the query point like the center and tests it against the rounded square from the last
    /// draw. Returns false before any draw.
    /// </summary>
    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        var absolutePoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(point));

        var isContained = false;
        if (OutlinePath != null && OutlinePath.Contains(absolutePoint.X, absolutePoint.Y))
        {
            isContained = true;
        }

        return isContained;
    }

    /// <summary>
    /// Writes the position to the property store, the view model and Position, then notifies any
    /// parent symbol.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        SetProperty("Position", position);
        GetViewModel().Position = position;
        this.Position = position;

        ParentSymbol?.OnChildUpdated(this);
    }
    /// <summary>
    /// The square's side is AbsoluteSize.X and its corner radius is a quarter of the side:
    /// halfWidth 20 gives a 40-wide square with corners of radius 10, centered on
    /// TransformationPosition.
    /// </summary>
    private void CreateOutline()
    {
        float halfWidth = AbsoluteSize.X / 2f;

        float squareSize = halfWidth * 2;
        float squareX = TransformationPosition.X - squareSize / 2;
        float squareY = TransformationPosition.Y - squareSize / 2;

        var rect = new SKRect(squareX, squareY, squareX + squareSize, squareY + squareSize);

        float cornerStrategy = squareSize * 0.25f;

        var path = new SKPath();
        path.AddRoundRect(rect, cornerStrategy, cornerStrategy, SKPathDirection.Clockwise);
        var outline = new SKPath();
        outline.AddPath(path);
        this.OutlinePath = outline;

    }
    private void DrawSquareWithNumber(SKCanvas canvas)
    {
        // Opaque half-brightness shade for the bottom of the gradient: (31, 95, 255) becomes (15,
        // 47, 127).
        var bodyColor = new Avalonia.Media.Color(255, (byte)(Color.Red * 0.5), (byte)(Color.Green * 0.5), (byte)(Color.Blue * 0.5));

        CreateOutline();
        float halfWidth = AbsoluteSize.X / 2f;

        // Hintergrund
        var backgroundPaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color == SKColors.White? SKColors.Black : SKColors.White,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / 11
        };

        // Rahmenfarbe anpassen
        var borderPaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.StrokeAndFill,
            Shader = SKShader.CreateLinearGradient(new SKPoint(TransformationPosition.X, TransformationPosition.Y - halfWidth),
               new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth),
               new[] { Color, new SKColor(bodyColor.R, bodyColor.G, bodyColor.B, bodyColor.A) }, null, SKShaderTileMode.Clamp)
        };

        // Textfarbe anpassen
        var textPaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
            TextAlign = SKTextAlign.Center,
            FilterQuality = SKFilterQuality.High,
            TextSize = Text.Length > 2 ? halfWidth : (halfWidth * 1.34375f)
        };

       
        // Zeichnen
        canvas.DrawPath(OutlinePath, borderPaint);
        // Fill first, then the thin outline, which is black when Color is exactly white and white
        // otherwise, the same rule the text uses.
        canvas.DrawPath(OutlinePath, backgroundPaint);
        // Text of one or two characters is sized at 1.34375 times halfWidth, so halfWidth 20 gives
        // 26.875. Longer text is sized at exactly halfWidth.
        textPaint.Typeface = BitmapExtensions.GetTypeface(this.GetType(), "DINNextLTPro-Heavy.ttf");
        // The baseline sits halfWidth / 2 below the center, so the centered number lands roughly
        // in the middle of the square.
        canvas.DrawText(Text, new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth/ 2.0f), textPaint);

        // Wenn Text 6 oder 9, zusätzliche Paddings hinzufügen
        if (Text == "6" || Text == "9")
        {
            // The underscore baseline is halfWidth / 1.9 below the center, just under the digit's
            // baseline.
            canvas.DrawText("_", new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth/ 1.9f), textPaint);
        }
    }

    /// <summary>
    /// The side grows by twice PulseRadius while the corner radius stays 0.4 * halfWidth: halfWidth
    /// 20 and PulseRadius 5 give a 50-wide square with corners of radius 8. Alpha falls from 255 at
    /// PulseRadius 0 to 40 at 25. Either of two specific opaque colors makes it blue.
    /// </summary>
    private void DrawPulsatingSquare(SKCanvas canvas)
    {
        var pulsatingRingPaint = new SKPaint
        {
            IsAntialias = true,
            Color = (Color == new SKColor(0x1f, 0x5f, 0xff, 0xff) || Color == new SKColor(0x00, 0x70, 0xc0, 0xff))? SKColors.Blue.WithAlpha((byte)(255 - 215 * (this.PulseRadius / maxPulseRadius))) : Color.WithAlpha((byte)(255 - 215 * (this.PulseRadius / maxPulseRadius))),
            Style = SKPaintStyle.StrokeAndFill,
            StrokeWidth = 2
        };

        float halfWidth = AbsoluteSize.X / 2f;
        float squareSize = halfWidth * 2f + PulseRadius * 2;
        float squareX = TransformationPosition.X - squareSize / 2;
        float squareY = TransformationPosition.Y - squareSize / 2;

        var rect = new SKRect(squareX, squareY, squareX + squareSize, squareY + squareSize);
        float cornerRadius = halfWidth * 1.6f * 0.25f;

        canvas.DrawRoundRect(rect, cornerRadius, cornerRadius, pulsatingRingPaint);
    }

    /// <summary>
    /// Returns false only for BackgroundColor, which none of the drawing methods here read.
    /// </summary>
    public override bool IsColorPropertyDrawn(string propertyName)
    {
        return (propertyName != nameof(BackgroundColor));
    }

    /// <summary>
    /// The inverse matrix is captured before rotating about AbsolutePosition, so the center and the
    /// hit-test path are computed without the rotation.
    /// </summary>
    public override void Draw(SKCanvas canvas)
    {
        TransformationMatrix = canvas.TotalMatrix.Invert();
        canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);

        // The pulsating square is filled and drawn first, so the body square covers it except for
        // the band beyond the body's edge.
        if (!string.IsNullOrEmpty(this.Pulsate))
            DrawPulsatingSquare(canvas);

        DrawSquareWithNumber(canvas);
    }
}
