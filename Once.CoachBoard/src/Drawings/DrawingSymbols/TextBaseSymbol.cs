/*
 * Shared text layout and drawing helpers for text symbols. Text is split into paragraphs on
 * Environment.NewLine, then wrapped by measured width against a limit taken from the canvas width
 * minus the symbol's x position, and CalculateTextSize turns the wrapped lines into a box size.
 * Subclasses build OutlinePath from that box, draw the background, then place each line with
 * DrawTextOnCanvas; the alignment math and the shine gradient both read OutlinePath bounds, so the
 * outline must be set before those calls each frame.
 */
using Once.CoachBoard.UI.Helper;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Once.CoachBoard.Drawings.DrawingSymbols;
public class TextBaseSymbol : DrawingSymbol, IDrawingSymbol
{
    /// <summary>
    /// Total horizontal padding; left and right alignment each apply half of it.
    /// </summary>
    public const int HorizontalPadding = 6;

    private SKTypeface typeface;
    public virtual string Text { get; set; }
    public virtual double FontSize { get; set; }
    public virtual string FontFamilyName { get; set; }
    public virtual bool IsBold { get; set; }
    public virtual bool IsItalic { get; set; }
    public virtual double LineSpacing { get; set; } = 1;
    public virtual string TextAlignment { get; set; } = "Left";
    public virtual double Opacity { get; set; }

    /// <summary>
    /// Loops from 0 up to just under 1: frame 90 with a 60-frame duration gives 30 / 60 = 0.5.
    /// </summary>
    public virtual float AnimationProgress => (AnimationFrame % ShineAnimationDurationInFrames) / ShineAnimationDurationInFrames;
    public virtual bool IsCreatedFromStaticSymbol { get; set; }
    /// <summary>
    /// Loaded lazily and cached; ResetTypeFace clears the cache so the next read loads a font for
    /// the current family, bold and italic values.
    /// </summary>
    public virtual SKTypeface Typeface
    {
        get
        {
            if (typeface == null)
                typeface = FontHelper.LoadSKTypeface(FontFamilyName, IsBold, IsItalic);
            return typeface;
        }
    }
    public float ShineAnimationDurationInFrames { get => shineAnimationDurationInFrames; set => shineAnimationDurationInFrames = value; }
    public SKPath OutlinePath { get; set; } = new SKPath();
    private float shineAnimationDurationInFrames = 60;
    public virtual SKColor ShineColor { get; set; }

    public void ResetTypeFace()
    {
        typeface = null;
    }

    protected virtual void DrawText(SKCanvas canvas)
    {
    }

    protected virtual void DrawShine(ref SKCanvas canvas, SKColor shineColor, SKPoint position, float scaleFactor = 1)
    {
        // Skips drawing for a transparent shine color or any scale at or below 0.99.
        if (IsColorTransparent(shineColor) || scaleFactor <= 0.99)
            return;

        float t = AnimationProgress;
        var w = this.OutlinePath.Bounds.Width * 1.5f;
        var h = this.OutlinePath.Bounds.Height * 1.5f;

        // The gradient's start slides diagonally with t, from (X − w, Y + h) at t = 0 to (X +
        // 0.5w, Y − 0.5h) at t = 1, moving up and to the right.
        var px = -w + (w * 1.5f) * t;
        var py = +h - (h * 1.5f) * t;

        var start = new SKPoint(position.X + px, position.Y + py);
        var end = new SKPoint(start.X + w, start.Y - h);

        using (var shinePaint = new SKPaint())
        {
            shinePaint.Style = SKPaintStyle.Fill;

            // The bright band sits at 45–55% of the span from start to end with clear color on
            // both sides, so only a thin stripe shows.
            shinePaint.Shader = SKShader.CreateLinearGradient(start,
                                                            end,
                                                            new SKColor[] { SKColors.Empty,
                                                                            shineColor.WithAlpha(51),
                                                                            shineColor.WithAlpha(63),
                                                                            shineColor.WithAlpha(51),
                                                                            SKColors.Empty },
                                                            new[] { (float)0, (float)0.45, (float)0.5, (float)0.55, (float)1 },
                                                            SKShaderTileMode.Clamp);

            // The paint fills the outline shape, so the stripe stays inside the text box.
            if (this.OutlinePath != null)
                canvas.DrawPath(this.OutlinePath, shinePaint);
        }
    }
    protected virtual void DrawTextOnCanvas(ref SKCanvas canvas, String line, float yPosition, SKPaint p, SKPoint topLeftPosition, float horizontalPadding = 0)
    {
        var pos = new SKPoint(topLeftPosition.X, yPosition);
        var textWidth = p.MeasureText(line);
        // Any alignment other than left, center or right, in any letter case, leaves the text at
        // the box's left edge with no padding.
        switch (this.TextAlignment.ToLower())
        {
            case "left":

                pos = new SKPoint(topLeftPosition.X + horizontalPadding / 2, yPosition);
                break;

            case "center":
                // Centers within the outline width: an outline 200 wide with 120 of text gives an
                // offset of 40.
                var cHorizontalSpace = OutlinePath.Bounds.Width - textWidth;
                pos = new SKPoint(topLeftPosition.X + cHorizontalSpace / 2, yPosition);
                break;

            case "right":
                // Measured from the outline's right edge, so it needs OutlinePath built for the
                // current frame.
                var x = OutlinePath.Bounds.Right - horizontalPadding / 2 - textWidth;

                pos = new SKPoint(x, yPosition);
                break;
        }
        canvas.DrawText(line, pos, p);
    }

    protected virtual void DrawTextBackground(SKCanvas canvas, SKColor backgroundColor)
    {
        var backgroundPaint = new SKPaint
        {
            IsAntialias = true,
            Color = backgroundColor.WithAlpha(188),
            Style = SKPaintStyle.Fill,
            TextSize = (float)FontSize,
            TextAlign = SKTextAlign.Left,
            FilterQuality = SKFilterQuality.High,
        };
        // AbsolutePosition is treated as the center here: half the size is subtracted to find the
        // top-left corner.
        SKPoint topLeft = new SKPoint(this.AbsolutePosition.X - this.AbsoluteSize.X / 2, this.AbsolutePosition.Y - this.AbsoluteSize.Y / 2);

        var bubbleHorizontalPadding = HorizontalPadding;
        float lineHeight;
        var textSize = CalculateTextSize(out lineHeight, backgroundPaint, bubbleHorizontalPadding);
        // The box is drawn 10 units shorter than the computed text height.
        canvas.DrawRoundRect(topLeft.X, topLeft.Y, (float)textSize.X, (float)textSize.Y - 10, 10, 10, backgroundPaint);

        var outline = new SKPath();
        var rect = new SKRect(topLeft.X, topLeft.Y, topLeft.X + (float)textSize.X, topLeft.Y + (float)textSize.Y - 10);
        // The hit outline uses square corners while the drawn box has radius 10.
        outline.AddRoundRect(new SKRoundRect(rect, 0, 0), SKPathDirection.Clockwise);

        this.OutlinePath = outline;
        outline.Close();
    }
    protected virtual SKPoint CalculateTextSize(out float lineHeight, SKPaint paint, double rightPadding = 0)
    {
        var size = new SKPoint();
        // Minimum box width is one font size plus padding, so even empty text gets a box.
        var width = paint.TextSize + (float)rightPadding;
        // FontSize 22 with LineSpacing 1 gives 24.2.
        lineHeight = (float)FontSize * 1.1f * (float)LineSpacing;

        // Empty or null text is sized as two line heights.
        if (!string.IsNullOrEmpty(Text))
        {
            var lines = BreakLines(Text, paint, rightPadding).ToArray();
            int linesCount = lines.Count();
            var maxWidth = Math.Max(width, textWidth(lines, paint) + rightPadding);
            // One extra line of height is reserved: two lines at 24.2 give 72.6.
            var height = (linesCount + 1) * lineHeight;
            size = new SKPoint((float)maxWidth, (float)height);
        }
        else
            size = new SKPoint(width, 2 * lineHeight);

        return size;
    }

    protected virtual float textWidth(String[] lines, SKPaint p)
    {
        float maxWidth = 0;
        // Returns 0 for null or empty input.
        if ((lines != null) && (lines.Count() > 0))
        {
            foreach (String line in lines)
            {
                maxWidth = Math.Max(maxWidth, p.MeasureText((String)line));
            }
        }
        return maxWidth;
    }

    /// <summary>
    /// Maximal allowed line width for BreakLines / WrapTextWithNewLines.
    /// Uses ParentSymbol.CanvasSize.X as the available width if present,
    /// else own CanvasSize.X. Returns Infinity if width is not known yet
    /// (e.g. before the first Draw sets CanvasSize).
    /// </summary>
    public float GetLineWidthLimit(double rightPadding)
    {
        // Canvas width 1000, x position 700 and padding 6 give a limit of 294; a symbol past the
        // right edge gets a negative limit.
        var single = ParentSymbol != null ? ParentSymbol.CanvasSize.X : this.CanvasSize.X;
        if (single <= 0)
            return float.PositiveInfinity;
        return (single - this.AbsolutePosition.X - (float)rightPadding);
    }

    /// <summary>
    /// Breaks paragraphs into display lines limited by GetLineWidthLimit.
    /// Whitespace breaks at the last space before
    /// the limit; if no space, hard cut. Always returns at least one line per
    /// source paragraph (never merges paragraphs).
    /// </summary>
    public List<string> BreakLines(string text, SKPaint paint, double rightPadding)
    {
        var result = new List<string>();
        var limit = GetLineWidthLimit(rightPadding);

        // Text without Environment.NewLine is one paragraph.
        foreach (var paragraph in (text ?? String.Empty).Split(new[] { Environment.NewLine }, StringSplitOptions.None))
        {
            var remainder = paragraph;
            int paragraphStart = result.Count;

            // A single character is never split, even when it is wider than the limit.
            while (remainder.Length > 1 && paint.MeasureText(remainder) > limit)
            {
                // At least 1, so each pass shortens remainder and the loop ends even when nothing
                // fits, as with a negative limit.
                int fit = FittingLength(remainder, paint, limit);
                // Searching back from index fit rather than fit − 1 lets a space just past the
                // fitting part be the break: "aa bb cc" with 5 fitting characters breaks at the
                // space at index 5, giving "aa bb" and remainder "cc".
                int space = remainder.LastIndexOf(' ', Math.Min(fit, remainder.Length - 1));
                // A space at index 0 would give an empty line, so it falls to the hard cut; the
                // break space itself is dropped.
                if (space > 0)
                {
                    result.Add(remainder.Substring(0, space));
                    remainder = remainder.Substring(space + 1);
                }
                else
                {
                    // Kein Whitespace im gültigen Bereich: hartes Umbrechen.
                    result.Add(remainder.Substring(0, fit));
                    remainder = remainder.Substring(fit);
                }
            }
            // Adds the tail, or one empty line for an empty paragraph so blank lines survive.
            if (remainder.Length > 0 || result.Count == paragraphStart)
                result.Add(remainder);
        }
        return result;
    }

    // Longest initial length of line whose width fits into limit (binary search, 1..Length).
    private static int FittingLength(string line, SKPaint paint, float limit)
    {
        // The result is at least 1 even when the first character alone exceeds the limit.
        int lo = 1, hi = line.Length;
        while (lo < hi)
        {
            // Rounding mid up keeps lo = mid from looping forever when hi = lo + 1.
            int mid = (lo + hi + 1) / 2;
            if (paint.MeasureText(line.Substring(0, mid)) <= limit)
                lo = mid;
            else
                hi = mid - 1;
        }
        // Nicht zwischen Surrogat-Paar (Emoji) trennen.
        if (lo < line.Length && char.IsHighSurrogate(line[lo - 1]))
            lo = lo > 1 ? lo - 1 : lo + 1;
        // A cut right after a high surrogate moves back one character, or forward to 2 when only
        // that surrogate fit, keeping the pair together.
        return lo;
    }

    protected virtual List<string> WrapTextWithNewLines(string text, SKPaint paint, double rightPadding = 0)
    {
        var lines = new List<string>();
        if (!string.IsNullOrEmpty(text))
        {
            var wordBreaksList = BreakLines(text, paint, rightPadding);

            foreach (var line in wordBreaksList)
            {
                // Trailing spaces are removed only here; BreakLines keeps them.
                lines.Add(line.TrimEnd());
            }
        }
        // Guarantees at least one entry, so callers can read lines[0] for empty or null text.
        if (lines.Count == 0) lines.Add("");

        return lines;
    }
}
