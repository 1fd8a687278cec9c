/*
 * Draws a player marker as a disk shaded from Color at the top to a half-brightness shade at the
 * bottom, with a thin contrasting outline, a centered number and an optional pulsating ring. The
 * symbol class keeps its two colors in the base property store and mirrors them into a view model.
 * Text, font size and the pulse flag are read through that view model, which stores each value as
 * a named entry on a DBDrawingElement. Draw captures the inverse canvas matrix and rebuilds
 * OutlinePath, so ContainsPoint only finds the symbol after a draw. All sizes come from
 * AbsoluteSize.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Helper;
using SkiaSharp;
using System;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class PlayerWithOnlyNumberSymbol : DrawingSymbol, IDrawingSymbol
{
    private PlayerWithOnlyNumberSymbolViewModel GetViewModel()
    {
        return ViewModel as PlayerWithOnlyNumberSymbolViewModel;
    }
    /// <summary>
    /// The getter reads the "Color" entry of the base property store. The setter writes to both the
    /// store and the view model, keeping the persisted element in step.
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
    /// Radius is half of Size.X, and setting it makes Size square: Radius 0.05 gives Size (0.1,
    /// 0.1).
    /// </summary>
    public double Radius
    {
        get { return Size.X / 2f; }
        set { Size = new SKPoint((float)value * 2, (float)value * 2); }
    }
    public override float Width
    {
        get { return ((float)this.Radius * 2); }
    }
    public override float Height
    {
        // Scales the width by the canvas aspect ratio: Width 0.1 on a 1600 by 800 canvas gives
        // 0.2.
        get { return ((float)this.Radius * 2) * CanvasSize.X / CanvasSize.Y; }
    }
    public SKPoint TransformationPosition
    {
        // The disk center, mapped through the inverse matrix that Draw captured into the canvas's
        // current drawing coordinates.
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
    /// Scales with canvas width: a 1200-wide canvas with the default thickness 2 gives 1200 / 150 *
    /// 2 = 16, and the outline stroke uses 16 / 11, about 1.45.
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
    /// Rebuilt on every draw and used for hit testing; it is null before the first draw.
    /// </summary>
    private SKPath OutlinePath { get; set; }
    /// <summary>
    /// Pulse radius at which the ring alpha drops to its lowest value, 40.
    /// </summary>
    private float maxPulseRadius = 25f;
    /// <summary>
    /// Type key given to a new DBDrawingElement when no view model is supplied.
    /// </summary>
    public const string Stringdef = "PlayerWithOnlyNumberSymbol";
    private string text = string.Empty;
    private float thickness = 2;
    private double fontSize { get; set; }
    private string pulsate { get; set; }
    /// <summary>
    /// The view model is attached before any property is set, because several setters write through
    /// to it. Both colors are added to the store before the getters that call GetProperty are used.
    /// </summary>
    public PlayerWithOnlyNumberSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        RequiresMatrixTransform = false;
        IsPlayerSymbol = true;
        if (viewModel == null)
            viewModel = CreateDrawingElementViewModel(new DBDrawingElement { Type = Stringdef });

        SetViewModel(viewModel);

        // Both defaults are the opaque color (31, 95, 255), which is also one of the two colors
        // that switch the pulsating ring to blue.
        this.Properties.Add(new DrawingSymbolProperty("Color", new SKColor(31, 95, 255, 255)));
        this.Properties.Add(new DrawingSymbolProperty("BackgroundColor", new SKColor(31, 95, 255, 255)));
        this.Position = this.GetViewModel().Position;
        this.Size = this.GetViewModel().Size;
        this.Layer = this.GetViewModel().Layer;
        // Color is taken from the element only when it holds a "Color" key. BackgroundColor is
        // always copied from the element.
        if (GetViewModel().Element.Properties.ContainsKey("Color")) 
            this.Color = this.GetViewModel().Color;

        this.BackgroundColor = this.GetViewModel().BackgroundColor;
        this.FontSize = this.GetViewModel().FontSize;
        // Null values become empty strings, so Text.Length and the IsNullOrEmpty check on Pulsate
        // are safe to evaluate.
        this.Text = this.GetViewModel().Text == null? string.Empty : this.GetViewModel().Text;
        this.Pulsate = this.GetViewModel().Pulsate == null ? string.Empty : this.GetViewModel().Pulsate;
    }

    /// <summary>
    /// Maps the query point the same way the center is mapped, then tests it against the disk path
    /// from the last draw. Returns false before any draw.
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
    /// Writes the new position to the property store, the view model and Position, then notifies
    /// any parent symbol.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        SetProperty("Position", position);
        GetViewModel().Position = position;
        this.Position = position;

        ParentSymbol?.OnChildUpdated(this);
    }

    /// <summary>
    /// The hit-test path is the body circle itself: center TransformationPosition, radius
    /// AbsoluteSize.X / 2.
    /// </summary>
    private void CreateOutline()
    {
        var path = new SKPath();
        path.AddCircle(TransformationPosition.X, TransformationPosition.Y, AbsoluteSize.X / 2f, SKPathDirection.Clockwise);
        var outline = new SKPath();
        outline.AddPath(path);
        this.OutlinePath = outline;
    }
    private void DrawCircleWithNumber(SKCanvas canvas)
    {
        // Opaque half-brightness shade for the bottom of the gradient: (31, 95, 255) becomes (15,
        // 47, 127), because the byte casts truncate.
        var bodyColor = new Avalonia.Media.Color(255, (byte)(Color.Red * 0.5), (byte)(Color.Green * 0.5), (byte)(Color.Blue * 0.5));
        CreateOutline();
        // The gradient runs vertically from the top of the disk (center Y - halfWidth) to its
        // bottom (center Y + halfWidth).
        float halfWidth = AbsoluteSize.X / 2f;

        // Hintergrund
        var backgroundPaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / 11
        };

        // Rahmenfarbe anpassen
        var borderPaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Fill,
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
            TextSize =Text.Length > 2? halfWidth :(halfWidth * 1.0f + (1.0f / 4.0f))
        };

        // Zeichnen
        canvas.DrawPath(OutlinePath, borderPaint);
        // Fill first, then the thin outline, which is black when Color is exactly white and white
        // otherwise; the text uses the same contrast rule.
        canvas.DrawPath(OutlinePath, backgroundPaint);
        // Text of one or two characters gets halfWidth + 0.25, so halfWidth 20 gives 20.25. Longer
        // text gets exactly halfWidth.
        textPaint.Typeface = BitmapExtensions.GetTypeface(this.GetType(), "DINNextLTPro-Heavy.ttf");
        // The baseline sits halfWidth / 2 below the center, so the centered number sits roughly in
        // the middle of the disk.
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
    /// Ring radius is 0.78 * halfWidth plus PulseRadius, and alpha falls from 255 at PulseRadius 0
    /// to 40 at 25; at 10 it is 169. The ring is filled, but the disk drawn afterwards covers
    /// everything except the part beyond its edge. Either of two specific opaque colors makes the
    /// ring blue.
    /// </summary>
    private void DrawPulsatingRing(SKCanvas canvas)
    {
        var pulsatingRingPaint = new SKPaint
        {
            IsAntialias = true,
            Color = (Color == new SKColor(0x1f, 0x5f, 0xff, 0xff) || Color == new SKColor(0x00, 0x70, 0xc0, 0xff)) ? SKColors.Blue.WithAlpha((byte)(255 - 215 * (this.PulseRadius / maxPulseRadius))) : Color.WithAlpha((byte)(255 - 215 * (this.PulseRadius / maxPulseRadius))),
            Style = SKPaintStyle.StrokeAndFill,
            StrokeWidth = 2
        };

        float halfWidth = AbsoluteSize.X / 2f;
        float ringRadius = (halfWidth * 0.78f) + PulseRadius; // Adjust size to be visible

        // Draw the pulsating ring
        canvas.DrawCircle(this.TransformationPosition.X, this.TransformationPosition.Y, ringRadius, pulsatingRingPaint);
    }

    /// <summary>
    /// Returns false only for BackgroundColor, which no drawing method here reads.
    /// </summary>
    public override bool IsColorPropertyDrawn(string propertyName)
    {
        return (propertyName != nameof(BackgroundColor));
    }
    /// <summary>
    /// The inverse matrix is captured first, so the center and the hit-test path do not include the
    /// rotation applied below.
    /// </summary>
    public override void Draw(SKCanvas canvas)
    {
        TransformationMatrix = canvas.TotalMatrix.Invert();
        // Only a positive Rotation restores the canvas to its last saved state and then rotates it
        // about AbsolutePosition. A rotation of zero or below leaves the canvas as it is.
        if (this.Rotation > 0)
        {
            canvas.Restore();
            canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);
        }

        // The ring is drawn before the disk, so the disk hides its inner part.
        if (!string.IsNullOrEmpty(this.Pulsate))
            DrawPulsatingRing(canvas);

        DrawCircleWithNumber(canvas);
    }
}

/// <summary>
/// Stores each setting as a named entry on the DBDrawingElement. Missing keys read back as the
/// fallback of GetColorOrDefault or GetValueOrDefault.
/// </summary>
public class PlayerWithOnlyNumberSymbolViewModel : DrawingSymbolViewModelBase
{
    public SKColor Color
    {
        get { return this.Element.GetColorOrDefault("Color"); }
        set { this.Element.SetColor("Color", value); }
    }
    public SKColor BackgroundColor
    {
        get { return this.Element.GetColorOrDefault("BackgroundColor"); }
        set { this.Element.SetColor("BackgroundColor", value); }
    }
    public double FontSize
    {
        get { return this.Element.GetValueOrDefault<double>("FontSize"); }
        set { this.Element.SetValue<double>("FontSize", value); }
    }
    public double Radius
    {
        get { return this.Element.GetValueOrDefault<double>("Radius"); }
        set { this.Element.SetValue<double>("Radius", value); }
    }
    public string Text
    {
        get { return this.Element.GetValueOrDefault<string>("Text"); }
        set { this.Element.SetValue<string>("Text", value); }
    }
    public string Pulsate
    {
        get { return this.Element.GetValueOrDefault<string>("Pulsate"); }
        set { this.Element.SetValue<string>("Pulsate", value); }
    }
    public PlayerWithOnlyNumberSymbolViewModel(DBDrawingElement element)
    {
        this.Element = element;
    }
}
