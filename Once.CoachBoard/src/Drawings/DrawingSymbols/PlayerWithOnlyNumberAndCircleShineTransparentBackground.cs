/*
 * Draws a player marker as a semi-transparent disk with a thin contrasting outline, a centered
 * number, an optional pulsating ring, and a soft white glow that starts just outside the disk
 * edge. The symbol class keeps its two colors in the base property store and mirrors them into a
 * view model. Text, font size and the pulse flag are read through that view model, which stores
 * every value as a named entry on a DBDrawingElement. Draw must run before hit testing: it
 * captures the inverse canvas matrix and rebuilds OutlinePath, and ContainsPoint depends on both.
 * All geometry comes from AbsoluteSize, so the disk radius is half its X.
 */
using Avalonia;
using Avalonia.Media;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Helper;
using SkiaSharp;
using System;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol : DrawingSymbol, IDrawingSymbol
{
    public PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbolViewModel GetViewModel()
    {
        return ViewModel as PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbolViewModel;
    }
    /// <summary>
    /// The getter reads the "Color" entry of the base property store. The setter writes both there
    /// and to the view model, so the persisted element matches what is drawn.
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
    /// Radius is half of Size.X, and setting it makes Size square: Radius 0.045 gives Size (0.09,
    /// 0.09).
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
        // 0.09 * 1600 / 900 = 0.16.
        get { return ((float)this.Radius * 2) * CanvasSize.X / CanvasSize.Y; }
    }
    public SKPoint TransformationPosition
    {
        // Maps the absolute position through the inverse matrix that Draw captured, giving the
        // disk center in the canvas's current drawing coordinates.
        get { return TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position)); }
    }
    /// <summary>
    /// FontSize, Text and Pulsate read from the view model when one is attached and from a private
    /// field otherwise. Their setters write both, so the field stays in step.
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
    /// Grows with canvas width: a 1500-wide canvas with the default thickness 2 gives 1500 / 150 *
    /// 2 = 20, and the outline stroke uses 20 / 11, about 1.82.
    /// </summary>
    public float Thickness
    {
        get { return CanvasSize.X / 150 * thickness; }
        set { this.thickness = value; }
    }
    /// <summary>
    /// Rebuilt by CreateOutline on every draw and read by ContainsPoint; it stays null until the
    /// first draw.
    /// </summary>
    private SKPath OutlinePath { get; set; }
    /// <summary>
    /// Pulse radius at which the ring alpha reaches its lowest value, 40.
    /// </summary>
    private float maxPulseRadius = 25f;
    /// <summary>
    /// Type key written into a new DBDrawingElement when the constructor receives no view model.
    /// </summary>
    public const string Stringdef = "PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol";
    private string text = string.Empty;
    private float thickness = 2;
    private double fontSize { get; set; }
    private string pulsate { get; set; }
    /// <summary>
    /// Order matters here. The view model is attached first because the Text, FontSize and Pulsate
    /// setters write through to it. Both color properties are added to the store before the Color
    /// and BackgroundColor getters can reach GetProperty.
    /// </summary>
    public PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        RequiresMatrixTransform = false;
        IsPlayerSymbol = true;
        if (viewModel == null)
            viewModel = CreateDrawingElementViewModel(new DBDrawingElement { Type = Stringdef });

        SetViewModel(viewModel);

        // Default Color is black at alpha 100, so the disk is semi-transparent unless the element
        // stores its own Color.
        this.Properties.Add(new DrawingSymbolProperty("Color", new SKColor(0, 0, 0,100)));
        this.Properties.Add(new DrawingSymbolProperty("BackgroundColor", new SKColor(0, 0, 0, 100)));
        this.Position = this.GetViewModel().Position;
        this.Size = this.GetViewModel().Size;
        this.Layer = this.GetViewModel().Layer;
        // Color is copied from the element only when it has a "Color" key; otherwise the default
        // above stays. BackgroundColor is copied unconditionally from whatever GetColorOrDefault
        // returns.
        if (GetViewModel().Element.Properties.ContainsKey("Color"))
        {
            this.Color = this.GetViewModel().Color;
        }
        this.BackgroundColor = this.GetViewModel().BackgroundColor;
        this.FontSize = this.GetViewModel().FontSize;
        // Null text and pulse values become empty strings, so Text.Length in the drawing code and
        // the IsNullOrEmpty check in Draw never see null.
        this.Text = this.GetViewModel().Text == null ? string.Empty : this.GetViewModel().Text;
        this.Pulsate = this.GetViewModel().Pulsate == null ? string.Empty : this.GetViewModel().Pulsate;
    }

    /// <summary>
    /// Maps the query point exactly as TransformationPosition maps the center, so it lands in the
    /// space OutlinePath was built in. Returns false if nothing has been drawn yet.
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
    /// Updates the property store, the persisted view model and Position, then lets any parent
    /// symbol react to the move.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        SetProperty("Position", position);
        GetViewModel().Position = position;
        this.Position = position;

        ParentSymbol?.OnChildUpdated(this);
    }

    /// <summary>
    /// Builds the hit-test circle centered at TransformationPosition with radius AbsoluteSize.X /
    /// 2, the same circle the body is painted with.
    /// </summary>
    private void CreateOutline()
    {
        var path = new SKPath();
        path.AddCircle(TransformationPosition.X, TransformationPosition.Y, AbsoluteSize.X / 2f, SKPathDirection.Clockwise);
        var outline = new SKPath();
        outline.AddPath(path);
        this.OutlinePath = outline;
    }
    /// <summary>
    /// Paints in this order: the glow on its own layer, then the filled disk, the outline, and the
    /// number. The outline and text are black when Color is exactly white and white otherwise.
    /// </summary>
    private void DrawCircleWithNumber(SKCanvas canvas)
    {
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
            Style = SKPaintStyle.StrokeAndFill
        };

        // Textfarbe anpassen
        var textPaint = new SKPaint
        {
            IsAntialias = true,
            Color =Color == SKColors.White? SKColors.Black : SKColors.White,
            TextAlign = SKTextAlign.Center,
            FilterQuality = SKFilterQuality.High,
            TextSize = Text.Length > 2 ? halfWidth: (halfWidth * 1.34375f)
        };

        // Text of one or two characters is sized at 1.34375 times halfWidth, so halfWidth 20 gives
        // 26.875. Longer text is sized at exactly halfWidth.
        textPaint.Typeface = BitmapExtensions.GetTypeface(this.GetType(), "DINNextLTPro-Heavy.ttf");

        // The radial gradient has radius 1.5 * halfWidth and holds white at alpha 150 up to 70% of
        // that radius, then fades to transparent. With halfWidth 20 the glow is full strength out
        // to 21 and gone by 30, so it begins just past the disk edge at 20.
        var glowPaint = new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.StrokeAndFill,
            StrokeWidth = halfWidth * 0.4f,
            Shader = SKShader.CreateRadialGradient(
            new SKPoint(TransformationPosition.X, TransformationPosition.Y),
            halfWidth * 1.5f,
            new[] { SKColors.White.WithAlpha(150), SKColors.Transparent },
            new[] { 0.7f, 1f },
            SKShaderTileMode.Clamp
      )  };
        // A transparent source with SrcOut blending leaves nothing where it draws, so it erases
        // what is already in the layer under its shape.
        var clearPaint = new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
            Color = SKColors.Transparent,
            BlendMode = SKBlendMode.SrcOut
        };

        // The glow and the erase share a separate layer, so the erase removes only the inner part
        // of the glow and not what is already on the canvas. Restore then composites the
        // ring-shaped glow back.
        canvas.SaveLayer(new SKPaint { IsAntialias = true });
        canvas.DrawCircle(TransformationPosition, halfWidth * 1.5f, glowPaint);
        canvas.DrawCircle(TransformationPosition, halfWidth, clearPaint);
        canvas.Restore();
        // Zeichnen
        canvas.DrawPath(OutlinePath, borderPaint);
        // The fill uses Color first, and the thin contrasting outline is drawn on top of it.
        canvas.DrawPath(OutlinePath, backgroundPaint);
        // The baseline sits half a radius below the center, so the centered text lands roughly in
        // the middle of the disk.
        canvas.DrawText(Text, new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth/ 2.0f), textPaint);

        // Wenn Text 6 oder 9, zusätzliche Paddings hinzufügen
        if (Text == "6" || Text == "9")
        {
            // The underscore baseline is halfWidth / 1.9 below the center, slightly lower than the
            // halfWidth / 2 used for the digit.
            canvas.DrawText("_", new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth/ 1.9f), textPaint);
        }
    }

    /// <summary>
    /// Ring radius is 0.78 * halfWidth plus PulseRadius. Alpha falls linearly from 255 at
    /// PulseRadius 0 to 40 at 25; at 12.5 it is 147. When Color equals either of two specific
    /// opaque colors, the ring uses blue instead.
    /// </summary>
    private void DrawPulsatingRing(SKCanvas canvas)
    {
        var pulsatingRingPaint = new SKPaint
        {
            IsAntialias = true,
            Color = (Color == new SKColor(0x1f, 0x5f, 0xff, 0xff) || Color == new SKColor(0x00, 0x70, 0xc0, 0xff))? SKColors.Blue.WithAlpha((byte)(255 - 215 * (this.PulseRadius / maxPulseRadius))): Color.WithAlpha((byte)(255 - 215 * (this.PulseRadius / maxPulseRadius))),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2
        };

        float halfWidth = AbsoluteSize.X / 2f;
        float ringRadius =  (halfWidth * 0.78f)+ PulseRadius; // Adjust size to be visible

        // Draw the pulsating ring
        canvas.DrawCircle(this.TransformationPosition.X, this.TransformationPosition.Y, ringRadius, pulsatingRingPaint);
    }

    /// <summary>
    /// Returns false only for BackgroundColor, which none of the drawing methods here read.
    /// </summary>
    public override bool IsColorPropertyDrawn(string propertyName)
    {
        return (propertyName != nameof(BackgroundColor));
    }
    /// <summary>
    /// The inverse matrix is captured before the rotation is applied, so the center and the
    /// hit-test path are computed without it.
    /// </summary>
    public override void Draw(SKCanvas canvas)
    {
        TransformationMatrix = canvas.TotalMatrix.Invert();

        canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);

        // The ring is drawn before the disk, so the disk covers the ring's inner part.
        if (!string.IsNullOrEmpty(this.Pulsate))
            DrawPulsatingRing(canvas);

        DrawCircleWithNumber(canvas);
    }
}

/// <summary>
/// Persists each setting as a named entry on the DBDrawingElement. When a key is missing, reads
/// return the fallback of GetColorOrDefault or GetValueOrDefault.
/// </summary>
public class PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbolViewModel : DrawingSymbolViewModelBase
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
    public PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbolViewModel(DBDrawingElement element)
    {
        this.Element = element;
    }
}
