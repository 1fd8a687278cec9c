/*
 * Stores a text symbol's colors, font, spacing, alignment, opacity and shine settings as named
 * values in a database drawing element. Getters supply defaults when values are missing: FontSize
 * 22 for missing or non-positive values, half-transparent white for the shine, and single line
 * spacing. Unlike the curve view model, none of these setters raises PropertyChanged, so the text
 * symbol keeps its own copies in step by writing both sides.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;
using System.Collections.Generic;

namespace Once.CoachBoard.Drawings.DrawingSymbols;
public class TextSymbolViewModel : DrawingSymbolViewModelBase
{
    public SKColor Color
    {
        get { return this.Element.GetColorOrDefault(nameof(this.Color)); }
        set { this.Element.SetColor(nameof(this.Color), value); }
    }
    public SKColor BackgroundColor
    {
        get { return this.Element.GetColorOrDefault(nameof(this.BackgroundColor)); }
        set { this.Element.SetColor(nameof(this.BackgroundColor), value); }
    }
    public SKColor ShineColor
    {
        get
        {
            // Checks the key first so a missing shine reads as white with alpha 128 rather than
            // the element's color default.
            if (this.Element.Properties.ContainsKey(nameof(this.ShineColor)))
                return this.Element.GetColorOrDefault(nameof(this.ShineColor));
            return new SKColor(255, 255, 255, 128);
        }

        set { this.Element.SetColor(nameof(this.ShineColor), value); }
    }

    public double FontSize
    {
        get
        {
            // A stored zero or negative size is treated as missing: -5 reads back as 22.
            var value = this.Element.GetValueOrDefault<double>(nameof(this.FontSize));
            if (value > 0)
                return value;
            return 22;
        }
        set { this.Element.SetValue<double>(nameof(this.FontSize), value); }
    }
    public string Text
    {
        get { return this.Element.GetValueOrDefault<string>(nameof(this.Text)); }
        set { this.Element.SetValue(nameof(this.Text), value); }
    }
    public string FontFamilyName
    {
        get { return this.Element.GetValueOrDefault<string>(nameof(this.FontFamilyName)); }
        // Null is stored as an empty string.
        set { this.Element.SetValue(nameof(this.FontFamilyName), value ?? ""); }
    }
    public bool IsBold
    {
        get { return this.Element.GetValueOrDefault<bool>(nameof(this.IsBold)); }
        set { this.Element.SetValue<bool>(nameof(this.IsBold), value); }
    }
    public bool IsItalic
    {
        get { return this.Element.GetValueOrDefault<bool>(nameof(this.IsItalic)); }
        set { this.Element.SetValue<bool>(nameof(this.IsItalic), value); }
    }
    public double LineSpacing
    {
        // A missing value falls back to single spacing (1.0).
        get
        {
            if (this.Element.Properties.ContainsKey(nameof(this.LineSpacing)))
                return this.Element.GetValueOrDefault<double>(nameof(this.LineSpacing));
            return 1.0;
        }
        set { this.Element.SetValue<double>(nameof(this.LineSpacing), value); }
    }
    public string TextAlignment
    {
        get { return this.Element.GetValueOrDefault<string>(nameof(this.TextAlignment)); }
        set { this.Element.SetValue(nameof(this.TextAlignment), value); }
    }
    public double Opacity
    {
        // Read by TextSymbol as a percentage from 0 to 100 for the background alpha.
        get { return this.Element.GetValueOrDefault<double>(nameof(this.Opacity)); }
        set { this.Element.SetValue<double>(nameof(this.Opacity), value); }
    }

    public TextSymbolViewModel(DBDrawingElement element)
    {
        this.Element = element;
    }
}
