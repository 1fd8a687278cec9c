using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.Helper;
using Once.CoachBoard.UI.Views.CoachBoard;
using Once.VideoAnalyser.Localization;
using SkiaSharp;
using TextAlignment = Once.CoachBoard.UI.Views.CoachBoard.TextAlignment;

namespace Once.CoachBoard;

/// <summary>
/// Font picker control for the coach board.
/// This control allows users to select font properties like family, size, italic, bold, alignment, and color.
/// </summary>
public partial class FontPickerControl : UserControl
{
    private bool _propReady;

    /// <summary>
    /// Gets or sets the drawing symbol that contains the font properties to be edited.
    /// </summary>
    public TextBaseSymbol? DrawingSymbol
    {
        get => GetValue(DrawingSymbolProperty);
        set => SetValue(DrawingSymbolProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="DrawingSymbol"/> property.
    /// </summary>
    public static readonly StyledProperty<TextBaseSymbol?> DrawingSymbolProperty =
        AvaloniaProperty.Register<FontPickerControl, TextBaseSymbol?>(nameof(DrawingSymbol));

    /// <summary>
    /// Gets or sets the collection of available fonts.
    /// </summary>
    public List<FontFamily> AvailableFonts
    {
        get => GetValue(AvailableFontsProperty);
        set => SetValue(AvailableFontsProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="AvailableFonts"/> property.
    /// </summary>
    public static readonly StyledProperty<List<FontFamily>> AvailableFontsProperty =
        AvaloniaProperty.Register<FontPickerControl, List<FontFamily>>(nameof(AvailableFonts));

    /// <summary>
    /// Gets or sets the currently selected font family.
    /// </summary>
    public FontFamily SelectedFont
    {
        get => GetValue(SelectedFontProperty);
        set => SetValue(SelectedFontProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="SelectedFont"/> property.
    /// </summary>
    public static readonly StyledProperty<FontFamily> SelectedFontProperty =
        AvaloniaProperty.Register<FontPickerControl, FontFamily>(nameof(SelectedFont),
            defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Gets or sets the collection of available font sizes.
    /// </summary>
    public List<int> AvailableFontSizes
    {
        get => GetValue(AvailableFontSizesProperty);
        set => SetValue(AvailableFontSizesProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="AvailableFontSizes"/> property.
    /// </summary>
    public static readonly StyledProperty<List<int>> AvailableFontSizesProperty =
        AvaloniaProperty.Register<FontPickerControl, List<int>>(nameof(AvailableFontSizes));

    /// <summary>
    /// Gets or sets the currently selected font size.
    /// </summary>
    public int SelectedFontSize
    {
        get => GetValue(SelectedFontSizeProperty);
        set => SetValue(SelectedFontSizeProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="SelectedFontSize"/> property.
    /// </summary>
    public static readonly StyledProperty<int> SelectedFontSizeProperty =
        AvaloniaProperty.Register<FontPickerControl, int>(nameof(SelectedFontSize), defaultValue: 12,
            defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Gets or sets whether the text is italic.
    /// </summary>
    public bool IsItalic
    {
        get => GetValue(IsItalicProperty);
        set => SetValue(IsItalicProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="IsItalic"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> IsItalicProperty =
        AvaloniaProperty.RegisterAttached<FontPickerControl, bool>(nameof(IsItalic),
            typeof(Avalonia.Controls.Primitives.ToggleButton), defaultValue: false);

    /// <summary>
    /// Gets or sets whether the text is bold.
    /// </summary>
    public bool IsBold
    {
        get => GetValue(IsBoldProperty);
        set => SetValue(IsBoldProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="IsBold"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> IsBoldProperty =
        AvaloniaProperty.RegisterAttached<FontPickerControl, bool>(nameof(IsBold),
            typeof(Avalonia.Controls.Primitives.ToggleButton), defaultValue: false);

    /// <summary>
    /// Gets or sets the collection of available line spacing options.
    /// </summary>
    public List<double> AvailableLineSpacing
    {
        get => GetValue(AvailableLineSpacingProperty);
        set => SetValue(AvailableLineSpacingProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="AvailableLineSpacing"/> property.
    /// </summary>
    public static readonly StyledProperty<List<double>?> AvailableLineSpacingProperty =
        AvaloniaProperty.Register<FontPickerControl, List<double>?>(nameof(AvailableLineSpacing));

    /// <summary>
    /// Gets or sets the currently selected line spacing.
    /// </summary>
    public double SelectedLineSpacing
    {
        get => (double)GetValue(SelectedLineSpacingProperty)!;
        set => SetValue(SelectedLineSpacingProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="SelectedLineSpacing"/> property.
    /// </summary>
    public static readonly StyledProperty<double> SelectedLineSpacingProperty =
        AvaloniaProperty.Register<FontPickerControl, double>(nameof(SelectedLineSpacing),
            defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Gets or sets the collection of available colors.
    /// </summary>
    public List<SolidColorBrush> AvailableColors
    {
        get => GetValue(AvailableColorsProperty);
        set => SetValue(AvailableColorsProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="AvailableColors"/> property.
    /// </summary>
    public static readonly StyledProperty<List<SolidColorBrush>?> AvailableColorsProperty =
        AvaloniaProperty.Register<FontPickerControl, List<SolidColorBrush>?>(nameof(AvailableColors),
            defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Gets or sets the currently selected text color.
    /// </summary>
    public SolidColorBrush SelectedTextColor
    {
        get => GetValue(SelectedTextColorProperty);
        set => SetValue(SelectedTextColorProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="SelectedTextColor"/> property.
    /// </summary>
    public static readonly StyledProperty<SolidColorBrush> SelectedTextColorProperty =
        AvaloniaProperty.Register<FontPickerControl, SolidColorBrush>(nameof(SelectedTextColor),
            defaultValue: new SolidColorBrush(new Color(255, 0, 0, 0)),
            defaultBindingMode: BindingMode.TwoWay);


    /// <summary>
    /// Gets or sets the text background color.
    /// </summary>
    private SolidColorBrush SelectedTextBackgroundColor
    {
        get => GetValue(SelectedTextBackgroundColorProperty);
        set => SetValue(SelectedTextBackgroundColorProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="SelectedTextBackgroundColor"/> property.
    /// </summary>
    public static readonly StyledProperty<SolidColorBrush> SelectedTextBackgroundColorProperty =
        AvaloniaProperty.Register<FontPickerControl, SolidColorBrush>(nameof(SelectedTextBackgroundColor),
            defaultValue: new SolidColorBrush(new Color(255, 0, 0, 0)),
            defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Gets or sets the currently selected number color.
    /// </summary>
    public SolidColorBrush SelectedNumberColor
    {
        get => GetValue(SelectedNumberColorProperty);
        set => SetValue(SelectedNumberColorProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="SelectedNumberColor"/> property.
    /// </summary>
    public static readonly StyledProperty<SolidColorBrush> SelectedNumberColorProperty =
        AvaloniaProperty.Register<FontPickerControl, SolidColorBrush>(nameof(SelectedNumberColor),
            defaultValue: new SolidColorBrush(new Color(255, 0, 0, 0)),
            defaultBindingMode: BindingMode.TwoWay);


    /// <summary>
    /// Gets or sets the number background color.
    /// </summary>
    private SolidColorBrush SelectedNumberBackgroundColor
    {
        get => GetValue(SelectedNumberBackgroundColorProperty);
        set => SetValue(SelectedNumberBackgroundColorProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="SelectedNumberBackgroundColor"/> property.
    /// </summary>
    public static readonly StyledProperty<SolidColorBrush> SelectedNumberBackgroundColorProperty =
        AvaloniaProperty.Register<FontPickerControl, SolidColorBrush>(nameof(SelectedNumberBackgroundColor),
            defaultValue: new SolidColorBrush(new Color(255, 0, 0, 0)),
            defaultBindingMode: BindingMode.TwoWay);

    private SolidColorBrush SelectedShineColor
    {
        get => GetValue(SelectedShineColorProperty);
        set => SetValue(SelectedShineColorProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="SelectedShineColor"/> property.
    /// </summary>
    public static readonly StyledProperty<SolidColorBrush> SelectedShineColorProperty =
        AvaloniaProperty.Register<FontPickerControl, SolidColorBrush>(nameof(SelectedShineColor),
            defaultValue: new SolidColorBrush(new Color(255, 255, 255, 255)),
            defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Gets or sets the collection of available text alignments.
    /// </summary>
    public List<TextAlignment>? AvailableTextAlignments
    {
        get => GetValue(AvailableTextAlignmentsProperty);
        set => SetValue(AvailableTextAlignmentsProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="AvailableTextAlignments"/> property.
    /// </summary>
    public static readonly StyledProperty<List<TextAlignment>?> AvailableTextAlignmentsProperty =
        AvaloniaProperty.Register<FontPickerControl, List<TextAlignment>?>(nameof(AvailableTextAlignments),
            defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Gets or sets the currently selected text alignment.
    /// </summary>
    public TextAlignment SelectedTextAlignment
    {
        get => GetValue(SelectedTextAlignmentProperty);
        set => SetValue(SelectedTextAlignmentProperty, value);
    }

    /// <summary>
    /// Defines the <see cref="SelectedTextAlignment"/> property.
    /// </summary>
    public static readonly StyledProperty<TextAlignment> SelectedTextAlignmentProperty =
        AvaloniaProperty.Register<FontPickerControl, TextAlignment>(
            nameof(SelectedTextAlignment), defaultValue: new TextAlignment("Left",
                Labels.GetLabel("TextEdit_TextAlignmentLeft"),
                "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-left-text-white.png",
                "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-left-text-white.png"),
            defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Gets or sets the collection of available opacity levels for the background color.
    /// </summary>
    public List<double> AvailableBackgroundOpacity
    {
        get => GetValue(AvailableBackgroundOpacityProperty);
        set => SetValue(AvailableBackgroundOpacityProperty, value);
    }
    
    /// <summary>
    /// Defines the <see cref="AvailableBackgroundOpacity"/> property.
    /// </summary>
    public static readonly StyledProperty<List<double>?> AvailableBackgroundOpacityProperty =
        AvaloniaProperty.Register<FontPickerControl, List<double>?>(nameof(AvailableBackgroundOpacity),
            defaultBindingMode: BindingMode.TwoWay);
    
    /// <summary>
    /// Gets or sets the currently selected opacity level for the background color.
    /// </summary>
    public double SelectedBackgroundOpacity
    {
        get => (double)GetValue(SelectedBackgroundOpacityProperty);
        set => SetValue(SelectedBackgroundOpacityProperty, value);
    }
    
    /// <summary>
    /// Defines the <see cref="SelectedBackgroundOpacity"/> property.
    /// </summary>
    public static readonly StyledProperty<double> SelectedBackgroundOpacityProperty =
        AvaloniaProperty.Register<FontPickerControl, double>(nameof(SelectedBackgroundOpacity), defaultValue: 10,
            defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Initializes a new instance of the <see cref="FontPickerControl"/> class.
    /// </summary>
    public FontPickerControl()
    {
        InitializeComponent();

        // This runs after InitializeComponent so that the named pickers used by configureComboBoxes
        // exist.
        setupControl();
    }

    /// <summary>
    /// Called when a property value changes.
    /// </summary>
    /// <param name="change">Property change event arguments.</param>
    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Changes raised before setupControl runs, including those from bindings attached during
        // InitializeComponent, are not forwarded, so they never reach a symbol.
        if (!_propReady)
        {
            return;
        }

        // Each property goes to its own handler. Every handler also checks that the sender is this
        // control before touching the symbol.
        if (change.Property == DrawingSymbolProperty)
        {
            OnDrawingSymbolPropertyChanged(change);
        }
        else if (change.Property == SelectedFontProperty)
        {
            OnSelectedFontPropertyChanged(change);
        }
        else if (change.Property == SelectedFontSizeProperty)
        {
            OnSelectedFontSizePropertyChanged(change);
        }
        else if (change.Property == IsItalicProperty)
        {
            OnIsItalicPropertyChanged(change);
        }
        else if (change.Property == IsBoldProperty)
        {
            OnIsBoldPropertyChanged(change);
        }
        else if (change.Property == SelectedLineSpacingProperty)
        {
            OnSelectedLineSpacingPropertyChanged(change);
        }
        else if (change.Property == SelectedTextColorProperty)
        {
            OnSelectedTextColorPropertyChanged(change);
        }
        else if (change.Property == SelectedTextBackgroundColorProperty)
        {
            OnSelectedBackgroundColorPropertyChanged(change);
        }
        else if (change.Property == SelectedBackgroundOpacityProperty)
        {
            OnSelectedBackgroundOpacityPropertyChanged(change);
        }
        else if (change.Property == SelectedShineColorProperty)
        {
            OnSelectedShineColorPropertyChanged(change);
        }
        else if (change.Property == SelectedTextAlignmentProperty)
        {
            OnSelectedTextAlignmentPropertyChanged(change);
        }
    }

    /// <summary>
    /// Called when the DrawingSymbol property changes.
    /// </summary>
    /// <param name="args">Property change event arguments.</param>
    private void OnDrawingSymbolPropertyChanged(AvaloniaPropertyChangedEventArgs args)
    {
        // Clearing the symbol leaves the last selections in place, and nothing further is written
        // until a new symbol arrives.
        if (args.Sender == this && args.NewValue != null)
        {
            setupTextParametersFromDrawingSymbol();
        }
    }

    /// <summary>
    /// Gets the font family from the drawing symbol.
    /// </summary>
    /// <returns>The font family from the drawing symbol, or a default font family if not available.</returns>
    private FontFamily getFontFamilyFromDrawingSymbol()
    {
        var result = FontFamily.Default;
        // A null or empty stored name also falls back to the default family.
        if (DrawingSymbol != null && !string.IsNullOrEmpty(DrawingSymbol.FontFamilyName))
        {
            // FontFamily.Parse can throw on a malformed name. The default family is used instead,
            // so a bad stored name never stops the panel from loading.
            try
            {
                result = FontFamily.Parse(DrawingSymbol.FontFamilyName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Error parsing font family: {ex.Message}");
                result = FontFamily.Default;
            }
        }

        return result;
    }

    /// <summary>
    /// Gets the font size from the drawing symbol.
    /// </summary>
    /// <returns>The font size from the drawing symbol, or a default size if not available.</returns>
    private int getFontSizeFromDrawingSymbol()
    {
        // The default of 22 is used when the symbol's size is zero or negative. The cast truncates
        // fractional sizes, so 14.7 becomes 14.
        var result = 22;
        if (DrawingSymbol is { FontSize: > 0, })
        {
            result = (int)DrawingSymbol.FontSize;
        }

        return result;
    }

    /// <summary>
    /// Gets the italic property from the drawing symbol.
    /// </summary>
    /// <returns>True if the text is italic, false otherwise.</returns>
    private bool getIsItalicFromDrawingSymbol()
    {
        var result = false;
        if (DrawingSymbol != null)
        {
            result = DrawingSymbol.IsItalic;
        }

        return result;
    }

    /// <summary>
    /// Gets the bold property from the drawing symbol.
    /// </summary>
    /// <returns>True if the text is bold, false otherwise.</returns>
    private bool getIsBoldFromDrawingSymbol()
    {
        var result = false;
        if (DrawingSymbol != null)
        {
            result = DrawingSymbol.IsBold;
        }

        return result;
    }

    /// <summary>
    /// Gets the line spacing from the drawing symbol.
    /// </summary>
    /// <returns>The line spacing from the drawing symbol, or a default spacing if not available.</returns>
    private double getLineSpacingFromDrawingSymbol()
    {
        // With no symbol the spacing is 1, the first entry in AvailableLineSpacing.
        var result = 1d;
        if (DrawingSymbol != null)
        {
            result = DrawingSymbol.LineSpacing;
        }

        return result;
    }

    /// <summary>
    /// Gets the background opacity from the drawing symbol.
    /// </summary>
    /// <returns>The background opacity percentage from the drawing symbol, or a default opacity if not available.</returns>
    private double getBackgroundOpacityFromDrawingSymbol()
    {
        // The opacity is a percentage, matching the 0 to 100 steps in AvailableBackgroundOpacity.
        // 75 is used only when there is no symbol.
        var result = 75d;
        if (DrawingSymbol != null)
        {
            result = DrawingSymbol.Opacity;
        }

        return result;
    }

    /// <summary>
    /// Gets the shine color from the drawing symbol.
    /// </summary>
    /// <returns>The shine color as a SolidColorBrush from the drawing symbol, or white if not available.</returns>
    private SolidColorBrush getShineColorFromSymbol()
    {
        SolidColorBrush result = new();
        // SKColor's three-argument constructor makes the colour fully opaque, so the fallback is
        // opaque white.
        SKColor color = new(255, 255, 255);
        if (DrawingSymbol != null)
        {
            color = DrawingSymbol.ShineColor;
        }

        // Color.FromArgb takes alpha first, so the SKColor channels are passed in that order.
        result = new SolidColorBrush(Color.FromArgb(
            color.Alpha,
            color.Red,
            color.Green,
            color.Blue));

        return result;
    }

    /// <summary>
    /// Gets the background color from the drawing symbol.
    /// </summary>
    /// <returns>The background color as a SolidColorBrush from the drawing symbol, or black if not available.</returns>
    private SolidColorBrush getBackgroundColorFromSymbol()
    {
        SolidColorBrush result = new();
        SKColor color = new(0, 0, 0);
        // Only a TextSymbol carries a background colour. Every other symbol kind yields opaque
        // black.
        if (DrawingSymbol != null && DrawingSymbol is TextSymbol symbol)
        {
            color = symbol.BackgroundColor;
        }

        result = new SolidColorBrush(Color.FromArgb(
            color.Alpha,
            color.Red,
            color.Green,
            color.Blue));

        return result;
    }

    /// <summary>
    /// Gets the text color from the drawing symbol.
    /// </summary>
    /// <returns>The text color as a SolidColorBrush from the drawing symbol, or black if not available.</returns>
    private SolidColorBrush getTextColorFromSymbol()
    {
        SolidColorBrush result = new();
        SKColor color = new(0, 0, 0);
        // Only a TextSymbol carries a text colour. Every other symbol kind yields opaque black.
        if (DrawingSymbol != null && DrawingSymbol is TextSymbol symbol)
        {
            color = symbol.Color;
        }

        result = new SolidColorBrush(Color.FromArgb(
            color.Alpha,
            color.Red,
            color.Green,
            color.Blue));

        return result;
    }

    /// <summary>
    /// Sets up all text parameters from the current drawing symbol.
    /// </summary>
    private void setupTextParametersFromDrawingSymbol()
    {
        if (DrawingSymbol != null)
        {
            SelectedFont = getFontFamilyFromDrawingSymbol();
            // Each assignment in this block fires its change handler, which writes the value back
            // to the symbol. The handlers' inequality checks make that a no-op for most values,
            // but not all. A stored size of 14.7 becomes 14 here and is then written back as 14. A
            // size of 0 becomes 22 and is written back too.
            SelectedFontSize = getFontSizeFromDrawingSymbol();
            IsItalic = getIsItalicFromDrawingSymbol();
            IsBold = getIsBoldFromDrawingSymbol();
            SelectedLineSpacing = getLineSpacingFromDrawingSymbol();
            SelectedBackgroundOpacity = getBackgroundOpacityFromDrawingSymbol();

            var textColor = getTextColorFromSymbol();
            if (textColor != null && !textColor.Equals(SelectedTextColor))
            {
                // The match is made by colour value so that the selection is the brush instance
                // held in AvailableColors, which is one of the items the ComboBox shows. If the
                // symbol's colour is not in the palette, the result is null, and the change
                // handler then leaves the symbol's colour untouched. AvailableColors must already
                // be filled when this runs.
                SelectedTextColor = AvailableColors.FirstOrDefault(c => c.Color.Equals(textColor.Color));
            }

            var backgroundColor = getBackgroundColorFromSymbol();
            if (backgroundColor != null && !backgroundColor.Equals(SelectedTextBackgroundColor))
            {
                // Same palette lookup as for the text colour. A colour outside the palette gives
                // null, and the symbol keeps its own background colour.
                SelectedTextBackgroundColor = AvailableColors.FirstOrDefault(c => c.Color.Equals(backgroundColor.Color));
            }

            var shineColor = getShineColorFromSymbol();
            if (shineColor != null && !shineColor.Equals(SelectedShineColor))
            {
                // Same palette lookup for the glow colour. A colour outside the palette leaves
                // SelectedShineColor null, and the handler skips the write-back.
                SelectedShineColor = AvailableColors.FirstOrDefault(c => c.Color.Equals(shineColor.Color));
            }

            // The comparison ignores case. An alignment name that matches none of the three
            // entries gives null, which clears every IsSelected flag and writes nothing back.
            // AvailableTextAlignments must be non-null here.
            SelectedTextAlignment = AvailableTextAlignments.FirstOrDefault(a =>
                a.Alignment.ToLower() == DrawingSymbol.TextAlignment.ToLower());
        }
    }

    /// <summary>
    /// Initializes the control with available options and default values.
    /// </summary>
    private void setupControl()
    {
        // This is set before the assignments below so that they reach the change handlers. Those
        // handlers write nothing while DrawingSymbol is null.
        _propReady = true;

        // Enumerable.Range takes a start and a count, not an end, so this yields 72 sizes from 8
        // to 79. A symbol whose size is outside that range has no matching item in the size list.
        AvailableFontSizes = Enumerable.Range(8, 72).ToList();

        List<FontFamily> fonts = FontHelper.GetAllInstalledFonts();

        // Inter is added at the front when it is not installed, so the default-font lookup below
        // always has an entry to find.
        if (!fonts.Any(f => string.Equals(f.Name, "Inter", StringComparison.OrdinalIgnoreCase)))
        {
            fonts.Insert(0, new FontFamily("Inter"));
        }

        AvailableFonts = fonts;

        AvailableLineSpacing = new List<double>
        {
            1,
            1.5,
            2,
        };

        AvailableColors = getAvailableColors();

        AvailableBackgroundOpacity = new List<double>
        {
            0,
            25,
            50,
            75,
            100,
        };

        AvailableTextAlignments = new List<TextAlignment>
        {
            new("Left", Labels.GetLabel("TextEdit_TextAlignmentLeft"),
                "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-left-text-white.png",
                "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-left-text-white.png"),
            new("Center", Labels.GetLabel("TextEdit_TextAlignmentCenter"),
                "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-middle-text-white.png",
                "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-middle-text-white.png"),
            new("Right", Labels.GetLabel("TextEdit_TextAlignmentRight"),
                "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-right-text-white.png",
                "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-right-text-white.png"),
        };

        // SelectedFontProperty is registered without a default, so it is null on a fresh control
        // unless a binding has already set it.
        if (SelectedFont == null)
        {
            var defaultFont =
                AvailableFonts.FirstOrDefault(f => string.Equals(f.Name, "Inter", StringComparison.OrdinalIgnoreCase));
            if (defaultFont != null)
            {
                SelectedFont = defaultFont;
            }
            else
            {
                SelectedFont = AvailableFonts[0];
            }
        }

        // Index 0 of each list is the starting value. A symbol assigned later overrides these
        // through setupTextParametersFromDrawingSymbol.
        SelectedLineSpacing = AvailableLineSpacing[0];
        SelectedTextColor = AvailableColors[0];
        SelectedTextBackgroundColor = AvailableColors[0];

        // Values from a symbol that is already present take precedence over the defaults set
        // above.
        if (DrawingSymbol != null)
        {
            setupTextParametersFromDrawingSymbol();
        }

        configureComboBoxes();
    }

    /// <summary>
    /// Configures the comboboxes in the control.
    /// </summary>
    private void configureComboBoxes()
    {
        // Each picker is checked for null so that a template missing one of the named controls
        // still loads.
        if (fontFamilyPicker != null)
        {
            // Marking the press as handled stops it from bubbling up as unhandled to ancestor
            // controls.
            fontFamilyPicker.PointerPressed += (s, e) => e.Handled = true;
        }

        if (fontSize != null)
        {
            fontSize.PointerPressed += (s, e) => e.Handled = true;
        }

        if (lineSpacingPicker != null)
        {
            lineSpacingPicker.PointerPressed += (s, e) => e.Handled = true;
        }

        if (textColorPicker != null)
        {
            textColorPicker.PointerPressed += (s, e) => e.Handled = true;
        }

        if (backgroundColorPicker != null)
        {
            backgroundColorPicker.PointerPressed += (s, e) => e.Handled = true;
        }

        if (backgroundOpacityPicker != null)
        {
            backgroundOpacityPicker.PointerPressed += (s, e) => e.Handled = true;
        }

        if (textAlignmentPicker != null)
        {
            textAlignmentPicker.PointerPressed += (s, e) => e.Handled = true;
        }

        if (shineColorPicker != null)
        {
            shineColorPicker.PointerPressed += (s, e) => e.Handled = true;
        }
    }

    /// <summary>
    /// Called when the SelectedLineSpacing property changes.
    /// </summary>
    /// <param name="args">Property change event arguments.</param>
    private void OnSelectedLineSpacingPropertyChanged(AvaloniaPropertyChangedEventArgs args)
    {
        if (DrawingSymbol != null && args.Sender == this)
        {
            var selectedLineSpacing = args.GetNewValue<double>();

            // Skipping equal values avoids resizing the editor when setup re-applies the line
            // spacing the symbol already has.
            if (DrawingSymbol.LineSpacing != selectedLineSpacing)
            {
                DrawingSymbol.LineSpacing = selectedLineSpacing;
                // The resize only happens when this control sits exactly three parents below a
                // Text2DEditElement. In any other position the symbol is still updated, but the
                // editor is not resized. Only line spacing and font size trigger this; the other
                // settings don't change the editor's size here.
                if ((args.Sender as FontPickerControl)?.Parent?.Parent?.Parent is Text2DEditElement)
                {
                    ((args.Sender as FontPickerControl)?.Parent?.Parent?.Parent as Text2DEditElement)!
                        .GetModifySizeToContent(16);
                    // The size is recalculated first, then the edit area is made visible, and only
                    // then are the edit area and button positions recomputed, so that those
                    // positions reflect the new size.
                    if (!((args.Sender as FontPickerControl)?.Parent?.Parent?.Parent as Text2DEditElement)!.EditArea
                            .IsVisible)
                    {
                        ((args.Sender as FontPickerControl)?.Parent?.Parent?.Parent as Text2DEditElement)!.EditArea
                            .IsVisible = true;
                    }

                    ((args.Sender as FontPickerControl)?.Parent?.Parent?.Parent as Text2DEditElement)!
                        .GetEditAreaPosition();
                    ((args.Sender as FontPickerControl)?.Parent?.Parent?.Parent as Text2DEditElement)!
                        .GetButtonPosition();
                }
            }
        }
    }

    /// <summary>
    /// Called when the IsBold property changes.
    /// </summary>
    /// <param name="args">Property change event arguments.</param>
    private void OnIsBoldPropertyChanged(AvaloniaPropertyChangedEventArgs args)
    {
        if (args.Sender == this)
        {
            // The symbol is written only when the flag actually differs, so re-applying the
            // symbol's own value changes nothing.
            if (DrawingSymbol != null && DrawingSymbol.IsBold != args.GetNewValue<bool>())
            {
                DrawingSymbol.IsBold = args.GetNewValue<bool>();
            }
        }
    }

    /// <summary>
    /// Called when the IsItalic property changes.
    /// </summary>
    /// <param name="args">Property change event arguments.</param>
    private void OnIsItalicPropertyChanged(AvaloniaPropertyChangedEventArgs args)
    {
        if (DrawingSymbol != null && args.Sender == this)
        {
            var isItalic = args.GetNewValue<bool>();

            // The symbol is written only when the flag actually differs from the value it already
            // holds.
            if (DrawingSymbol.IsItalic != isItalic)
            {
                DrawingSymbol.IsItalic = isItalic;
            }
        }
    }

    /// <summary>
    /// Called when the SelectedFontSize property changes.
    /// </summary>
    /// <param name="e">Property change event arguments.</param>
    private void OnSelectedFontSizePropertyChanged(AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Sender == this && DrawingSymbol != null)
        {
            var fontSize = e.GetNewValue<int>();

            // Skipping equal values avoids resizing the editor when setup re-applies the symbol's
            // own size.
            if (DrawingSymbol.FontSize != fontSize)
            {
                DrawingSymbol.FontSize = fontSize;
                // This uses the same three-parent lookup and the same order as for line spacing:
                // resize, show the edit area, then reposition the edit area and buttons.
                if ((e.Sender as FontPickerControl)?.Parent?.Parent?.Parent is Text2DEditElement)
                {
                    ((e.Sender as FontPickerControl)?.Parent?.Parent?.Parent as Text2DEditElement)!
                        .GetModifySizeToContent(16);
                    if (!((e.Sender as FontPickerControl)?.Parent?.Parent?.Parent as Text2DEditElement)!.EditArea
                            .IsVisible)
                    {
                        ((e.Sender as FontPickerControl)?.Parent?.Parent?.Parent as Text2DEditElement)!.EditArea
                            .IsVisible = true;
                    }

                    ((e.Sender as FontPickerControl)?.Parent?.Parent?.Parent as Text2DEditElement)!
                        .GetEditAreaPosition();
                    ((e.Sender as FontPickerControl)?.Parent?.Parent?.Parent as Text2DEditElement)!
                        .GetButtonPosition();
                }
            }
        }
    }

    /// <summary>
    /// Called when the SelectedFont property changes.
    /// </summary>
    /// <param name="e">Property change event arguments.</param>
    private void OnSelectedFontPropertyChanged(AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Sender == this)
        {
            var selectedFont = e.GetNewValue<FontFamily>();

            // An empty or null font name is never written to the symbol, and an unchanged name is
            // not rewritten.
            if (DrawingSymbol != null && selectedFont != null && !string.IsNullOrEmpty(selectedFont.Name) &&
                DrawingSymbol.FontFamilyName != selectedFont.Name)
            {
                DrawingSymbol.FontFamilyName = selectedFont.Name;
            }
        }
    }

    /// <summary>
    /// Called when the SelectedTextColor property changes.
    /// </summary>
    /// <param name="e">Property change event arguments.</param>
    private void OnSelectedTextColorPropertyChanged(AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Sender == this)
        {
            var selectedTextColor = e.GetNewValue<SolidColorBrush>();

            // A null brush, for example from a failed palette lookup, leaves the symbol's text
            // colour unchanged.
            if (DrawingSymbol != null && selectedTextColor != null)
            {
                setSelectedTextColorToSymbol(selectedTextColor);
            }
        }
    }

    /// <summary>
    /// Called when the SelectedTextAlignment property changes.
    /// </summary>
    /// <param name="e">Property change event arguments.</param>
    private void OnSelectedTextAlignmentPropertyChanged(AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Sender == this)
        {
            var selectedTextAlignment = e.GetNewValue<TextAlignment>();

            // All flags are cleared first, so at most one alignment is marked as selected, and
            // none when the new value is null. AvailableTextAlignments must be non-null.
            foreach (var textAlignment in AvailableTextAlignments)
            {
                textAlignment.IsSelected = false;
            }

            if (selectedTextAlignment != null)
            {
                selectedTextAlignment.IsSelected = true;
            }

            // A null alignment leaves the symbol's stored alignment as it was.
            if (DrawingSymbol != null && selectedTextAlignment != null)
            {
                DrawingSymbol.TextAlignment = selectedTextAlignment.Alignment;
            }
        }
    }

    /// <summary>
    /// Called when the SelectedTextBackgroundColor property changes.
    /// </summary>
    /// <param name="e">Property change event arguments.</param>
    private void OnSelectedBackgroundColorPropertyChanged(AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Sender == this)
        {
            var selectedTextBackgroundColor = e.GetNewValue<SolidColorBrush>();

            // A null brush leaves the symbol's background colour unchanged.
            if (DrawingSymbol != null && selectedTextBackgroundColor != null)
            {
                setSelectedBackgroundColorToSymbol(selectedTextBackgroundColor);
            }
        }
    }

    /// <summary>
    /// Called when the SelectedBackgroundOpacity property changes.
    /// </summary>
    /// <param name="args">Property change event arguments.</param>
    private void OnSelectedBackgroundOpacityPropertyChanged(AvaloniaPropertyChangedEventArgs args)
    {
        if (DrawingSymbol != null && args.Sender == this)
        {
            var backgroundOpacity = args.GetNewValue<double>();

            // The opacity is stored on the symbol as the same percentage shown in the picker.
            if (DrawingSymbol.Opacity != backgroundOpacity)
            {
                DrawingSymbol.Opacity = backgroundOpacity;
            }
        }
    }

    /// <summary>
    /// Called when the SelectedShineColor property changes.
    /// </summary>
    /// <param name="e">Property change event arguments.</param>
    private void OnSelectedShineColorPropertyChanged(AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Sender == this)
        {
            var selectedShineColor = e.GetNewValue<SolidColorBrush>();

            // A null brush leaves the symbol's glow colour unchanged.
            if (DrawingSymbol != null && selectedShineColor != null)
            {
                // SKColor takes alpha last, while Avalonia's Color.FromArgb takes it first, so the
                // channels are reordered here rather than copied positionally.
                DrawingSymbol.ShineColor = new SKColor(
                    SelectedShineColor.Color.R,
                    SelectedShineColor.Color.G,
                    SelectedShineColor.Color.B,
                    SelectedShineColor.Color.A);
            }
        }
    }

    /// <summary>
    /// Sets the selected text color to the drawing symbol.
    /// </summary>
    /// <param name="selectedTextColor">The selected text color.</param>
    private void setSelectedTextColorToSymbol(SolidColorBrush? selectedTextColor)
    {
        if (DrawingSymbol != null && selectedTextColor != null)
        {
            // The channels are reordered for SKColor, whose constructor takes red, green, blue and
            // then alpha.
            SKColor color = new(
                selectedTextColor.Color.R,
                selectedTextColor.Color.G,
                selectedTextColor.Color.B,
                selectedTextColor.Color.A);

            // Only a TextSymbol stores a text colour. For any other TextBaseSymbol the chosen
            // colour is dropped.
            if (DrawingSymbol != null && DrawingSymbol is TextSymbol symbol)
            {
                symbol.Color = color;
            }
        }
    }

    /// <summary>
    /// Sets the selected background color to the drawing symbol.
    /// </summary>
    /// <param name="selectedBackgroundColor">The selected background color.</param>
    private void setSelectedBackgroundColorToSymbol(SolidColorBrush? selectedBackgroundColor)
    {
        if (DrawingSymbol != null && selectedBackgroundColor != null)
        {
            SKColor backgroundColor = new(
                selectedBackgroundColor.Color.R,
                selectedBackgroundColor.Color.G,
                selectedBackgroundColor.Color.B,
                selectedBackgroundColor.Color.A);

            // Only a TextSymbol stores a background colour. For any other TextBaseSymbol the
            // choice is dropped.
            if (DrawingSymbol != null && DrawingSymbol is TextSymbol symbol)
            {
                symbol.BackgroundColor = backgroundColor;
            }
        }
    }

    /// <summary>
    /// Gets the list of available colors for the text.
    /// </summary>
    /// <returns>A list of SolidColorBrush objects representing the available colors.</returns>
    private List<SolidColorBrush> getAvailableColors()
    {
        // Index 0, opaque white, is the default for both the text and background pickers in
        // setupControl, so the order of this list matters. The last entry has alpha 0, so
        // selecting it draws nothing.
        return new List<SolidColorBrush>
        {
            new(Color.FromArgb(255, 255, 255, 255), 1),
            new(Color.FromArgb(255, 0, 0, 0), 1),
            new(Color.FromArgb(255, 192, 0, 0), 1),
            new(Color.FromArgb(255, 255, 0, 0), 1),
            new(Color.FromArgb(255, 255, 192, 0), 1),
            new(Color.FromArgb(255, 255, 255, 0), 1),
            new(Color.FromArgb(255, 146, 208, 80), 1),
            new(Color.FromArgb(255, 0, 176, 80), 1),
            new(Color.FromArgb(255, 0, 176, 240), 1),
            new(Color.FromArgb(255, 0, 112, 192), 1),
            new(Color.FromArgb(255, 0, 32, 96), 1),
            new(Color.FromArgb(255, 112, 48, 160), 1),
            new(Color.FromArgb(0, 128, 128, 128), 1),
        };
    }
}
