/*
 * Draws an editable text box: a rounded background at a chosen opacity, a moving shine, and the
 * wrapped text, optionally rotated about its position. Each text setting reads from the view model
 * when one is set and from a local field otherwise, and setters write both; font-related setters
 * also clear the cached typeface. Draw stores the inverse canvas matrix and DrawText rebuilds
 * OutlinePath every frame, which ContainsPoint then uses for hit-testing. Position and size
 * changes go to the property bag, the view model and the local value, then notify any parent
 * symbol.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;
using System;
using System.Linq;

namespace Once.CoachBoard.Drawings.DrawingSymbols;
public class TextSymbol : TextBaseSymbol
{
    public const string Stringdef = "TextSymbol";
    private double fontSize;
    private string text;
    private string fontFamilyName;
    private bool isBold;
    private bool isItalic;
    private double opacity;
    private double lineSpacing = 1;
    private string textAlignment = "Left";
    private double rotation;

    private TextSymbolViewModel GetViewModel()
    {
        return this.ViewModel as TextSymbolViewModel;
    }

    /// <summary>
    /// Stored in the property bag, which the constructor fills before any of these colors are read.
    /// </summary>
    public SKColor Color
    {
        get { return (SKColor)this.GetProperty(nameof(Color)).Value; }
        set
        {
            this.SetProperty(nameof(Color), value);
            if (this.ViewModel != null)
                GetViewModel().Color = value;
        }
    }
    public SKColor BackgroundColor
    {
        get { return (SKColor)this.GetProperty(nameof(BackgroundColor)).Value; }
        set
        {
            this.SetProperty(nameof(BackgroundColor), value);
            if (this.ViewModel != null)
                GetViewModel().BackgroundColor = value;
        }
    }
    public override SKColor ShineColor
    {
        get { return (SKColor)this.GetProperty(nameof(ShineColor)).Value; }
        set
        {
            this.SetProperty(nameof(ShineColor), value);
            if (this.ViewModel != null)
                GetViewModel().ShineColor = value;
        }
    }

    /// <summary>
    /// Animation is requested whenever the shine color is not transparent; the view model's default
    /// shine is half-transparent white.
    /// </summary>
    public override bool Animates => !IsColorTransparent(ShineColor);

    public override double FontSize
    {
        get
        {
            if (this.ViewModel != null)
                return GetViewModel().FontSize;
            return this.fontSize;
        }
        set
        {
            if (this.ViewModel != null)
                GetViewModel().FontSize = value;
            this.fontSize = value;
        }
    }
    public override string Text
    {
        get
        {
            if (this.ViewModel != null)
                return GetViewModel().Text;
            return this.text;
        }
        set
        {
            if (this.ViewModel != null)
                GetViewModel().Text = value;
            this.text = value;
        }
    }
    public override string FontFamilyName
    {
        get
        {
            if (this.ViewModel != null)
                return GetViewModel().FontFamilyName;
            return this.fontFamilyName;
        }
        set
        {
            if (this.ViewModel != null)
                GetViewModel().FontFamilyName = value;
            this.fontFamilyName = value;

            // The font family, bold, italic and line spacing setters clear the typeface cache so
            // the next draw reloads the font.
            this.ResetTypeFace();
        }
    }
    public override bool IsBold
    {
        get
        {
            if (this.ViewModel != null)
                return GetViewModel().IsBold;
            return this.isBold;
        }
        set
        {
            if (this.ViewModel != null)
                GetViewModel().IsBold = value;
            this.isBold = value;

            this.ResetTypeFace();
        }
    }
    public override bool IsItalic
    {
        get
        {
            if (this.ViewModel != null)
                return GetViewModel().IsItalic;
            return this.isItalic;
        }
        set
        {
            if (this.ViewModel != null)
                GetViewModel().IsItalic = value;
            this.isItalic = value;

            this.ResetTypeFace();
        }
    }
    public override double LineSpacing
    {
        get
        {
            if (this.ViewModel != null)
                return GetViewModel().LineSpacing;
            return this.lineSpacing;
        }
        set
        {
            if (this.ViewModel != null)
                GetViewModel().LineSpacing = value;
            this.lineSpacing = value;

            this.ResetTypeFace();
        }
    }
    public override string TextAlignment
    {
        get
        {
            if (this.ViewModel != null)
                return GetViewModel().TextAlignment;
            return this.textAlignment;
        }
        set
        {
            if (this.ViewModel != null)
                GetViewModel().TextAlignment = value;
            this.textAlignment = value;
        }
    }

    public override double Opacity
    {
        get
        {
            if (this.ViewModel != null)
                return GetViewModel().Opacity;
            return this.opacity;
        }
        set
        {
            if (this.ViewModel != null)
                GetViewModel().Opacity = value;
            this.opacity = value;
        }
    }

    public double Rotation
    {
        get
        {
            if (this.ViewModel != null)
                return GetViewModel().Rotation;
            return this.rotation;
        }
        set
        {
            if (this.ViewModel != null)
                GetViewModel().Rotation = value;
            this.rotation = value;
        }
    }

    public TextSymbol(DrawingSymbolViewModelBase? viewModel = null)
    {

        // Defaults go into the property bag before the view model is read, so Color and
        // BackgroundColor stay white and black when the element stores none.
        this.RequiresMatrixTransform = false;
        this.Properties.Add(new DrawingSymbolProperty(nameof(Color), new SKColor(255, 255, 255, 255)));
        this.Properties.Add(new DrawingSymbolProperty(nameof(BackgroundColor), new SKColor(0, 0, 0, 255)));
        this.Properties.Add(new DrawingSymbolProperty(nameof(ShineColor), new SKColor(255, 255, 255, 255)));
        // With no view model passed, one is created over a new element tagged with this type's
        // Stringdef.
        if (viewModel == null)
            viewModel = CreateDrawingElementViewModel(new Infrastructure.DatabaseModels.DBDrawingElement { Type = Stringdef });

        this.SetViewModel(viewModel);

        // Set local properties
        this.Position = GetViewModel().Position;
        this.Size = GetViewModel().Size;
        this.Layer = GetViewModel().Layer;

        if (GetViewModel().Element.Properties.ContainsKey("Color"))
            Color = GetViewModel().Color;

        if (GetViewModel().Element.Properties.ContainsKey("BackgroundColor"))
            BackgroundColor = GetViewModel().BackgroundColor;

        // These assignments run through the setters, which write each value back into the view
        // model; ShineColor thereby stores its default in the element when it was missing.
        FontSize = GetViewModel().FontSize;
        Text = GetViewModel().Text;
        FontFamilyName = GetViewModel().FontFamilyName;
        IsItalic = GetViewModel().IsItalic;
        IsBold = GetViewModel().IsBold;
        Opacity = GetViewModel().Opacity;
        ShineColor = GetViewModel().ShineColor;
        LineSpacing = GetViewModel().LineSpacing;
        TextAlignment = GetViewModel().TextAlignment;
    }

    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        // Maps through the inverse matrix saved by Draw, so a rotated box is tested in its own
        // unrotated frame; before the first draw the outline is empty and nothing is hit.
        var localPoint = this.TransformationMatrix.MapPoint(this.ConvertToAbsolutePoint(point));

        bool contains = false;

        if (this.OutlinePath != null && this.OutlinePath.Contains(localPoint.X, localPoint.Y))
            contains = true;

        return contains;
    }

    public override void Draw(SKCanvas canvas)
    {
        // Only positive angles rotate; save and restore run under the same condition so the
        // rotation does not carry over to later drawing.
        if (Rotation > 0)
        {
            canvas.Save();
            canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);
        }

        // Captured after rotating, so it includes the rotation.
        this.TransformationMatrix = canvas.TotalMatrix.Invert();
        DrawText(canvas);
        if (Rotation > 0)
        {
            canvas.Restore();
        }
    }

    protected override void DrawText(SKCanvas canvas)
    {
        SKPaint textPaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            TextAlign = SKTextAlign.Left,
            FilterQuality = SKFilterQuality.High,
            TextSize = (float)FontSize
        };

        textPaint.Typeface = this.Typeface;

        int bubbleHorizontalPadding = TextBaseSymbol.HorizontalPadding;
        // Lines are wrapped here for drawing, while CalculateTextSize wraps again, untrimmed, to
        // size the box.
        var lines = WrapTextWithNewLines(Text, textPaint, bubbleHorizontalPadding);

        SKPoint topLeft = this.AbsolutePosition;
        float lineHeight;
        var textSize = CalculateTextSize(out lineHeight, textPaint, bubbleHorizontalPadding);
        if (lineHeight <= 0)
            lineHeight = textPaint.TextSize * 1.1f * (float)LineSpacing;

        // Create outline of drawing
        var outline = new SKPath();
        // Box height drops half a line from the computed size: two lines at 24.2 give 72.6 − 12.1
        // = 60.5.
        var rect = new SKRect(topLeft.X, topLeft.Y, topLeft.X + (float)textSize.X, topLeft.Y + (float)(textSize.Y - lineHeight / 2));
        outline.AddRoundRect(new SKRoundRect(rect, 10, 10), SKPathDirection.Clockwise);
        this.OutlinePath = outline;
        outline.Close();

        // Draw text background
        var opacity = (byte)(255.0 * Opacity / 100d);
        // Opacity is a percentage mapped to alpha: 50 gives 127.
        textPaint.Color = BackgroundColor.WithAlpha(opacity);
        textPaint.IsAntialias = true;
        canvas.DrawRoundRect(topLeft.X, topLeft.Y, textSize.X, (float)(textSize.Y - lineHeight / 2), 10, 10, textPaint);

        // Drawn after the background and before the text, so the shine lies between them.
        DrawShine(ref canvas, this.ShineColor, topLeft, 1.0f);

        // Draw text
        textPaint.Color = Color;
        // For multi-line text, line n's baseline sits at top + n × line height.
        if (lines.Count > 1)
        {
            var lineCounter = 1;
            foreach (String line in lines)
            {
                var y = topLeft.Y + lineHeight * lineCounter;
                DrawTextOnCanvas(ref canvas, line, y, textPaint, topLeft, bubbleHorizontalPadding);
                lineCounter++;
            }
        }
        else
        {
            // A single line without a view model uses a slightly higher baseline and 4 units of
            // padding (2 × 6 / 3).
            if (ViewModel == null)
            {
                var y = topLeft.Y + lineHeight / 1.1f;
                DrawTextOnCanvas(ref canvas, lines[0], y, textPaint, topLeft, ((2f * bubbleHorizontalPadding) / 3f));
            }
            else
                DrawTextOnCanvas(ref canvas, lines[0], topLeft.Y + lineHeight, textPaint, topLeft, bubbleHorizontalPadding);
        }
    }

    /// <summary>
    /// Writes the property bag, the view model and the local value before notifying the parent, so
    /// the parent reads the new position.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        SetProperty(nameof(Position), position);
        this.GetViewModel().Position = position;
        this.Position = position;
        ParentSymbol?.OnChildUpdated(this);
    }

    /// <summary>
    /// Same order as UpdatePosition, for size.
    /// </summary>
    public override void UpdateSize(SKPoint size)
    {
        SetProperty(nameof(Size), size);
        this.GetViewModel().Size = size;
        this.Size = size;
        ParentSymbol?.OnChildUpdated(this);
    }
}
