/*
 * Builds a colour picker out of a saturation/value spectrum, a hue slider, a transparency slider,
 * an eye dropper, hex and RGB text boxes, and one swatch palette (ColorList) per editable part,
 * each part identified by a string key. Every edit path ends in UpdateAllColors: GUI controls,
 * typed text and swatch clicks all lead there. That method raises valueLock, pushes the HSV value
 * into every control, rewrites the four boxes, stores the colour on the selected palette,
 * recolours that part's chip and reports the key and SKColor through the setColor callback.
 * UpdateControlData installs the callback and rebuilds palettes and chips from two dictionaries
 * that share keys. ShowColor and WithoutReport bring colours in without reporting them. LoadUI
 * must run before anything else, because the property setters, SetupData and UpdateList all touch
 * the borders, panels and boxes it creates.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Interactivity;
using Avalonia.Styling;
using Once.VideoAnalyser.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace Once.CoachBoard.UI.Controls.Color;

using Color = Avalonia.Media.Color;
using Shapes = Avalonia.Controls.Shapes;

/// <summary>
/// The layout is a vertical stack of three parts. The first bordered panel holds the part chips,
/// palettes and opacity row. A caret toggle sits below it. The second bordered panel holds the
/// spectrum, hue slider and input grid, and IsAdvancedExpanded shows or hides it.
/// </summary>
public class ColorControl : UserControl
{
    // Gathers the ColorSpectrum, HueColorSlider, and Transparency Slider to make a full color picker
    // While also having an editable box the displays as both RGB and Hex Color
    //This is an edits of the default controls.
    //ColorPalette - Can contain multiple
    
    bool isTitleHorizontal;
    /// <summary>
    /// When true, the setter finds the widest TitleWidth among the part palettes and hands that
    /// width to every AlignTitle call, so titles measuring 40, 55 and 32 all align at 55. When
    /// false, each palette gets 0. Assigning the current value again re-runs the alignment, which
    /// UpdateList and CircleSelectedHighlight rely on after palettes change.
    /// </summary>
    public bool IsTitleHorizontal
    {
        get { return isTitleHorizontal; }
        set
        {
            isTitleHorizontal = value;

            if (isTitleHorizontal)
            {
                //Figure out Heigest Title
                double width = 0;
                foreach (var item in colorPaletteList)
                {
                    if (width < item.TitleWidth)
                    {
                        width = item.TitleWidth;
                    }
                }
                foreach (var item in colorPaletteList)
                {
                    item.AlignTitle(isTitleHorizontal, width);
                }
            }
            else
            {
                foreach (var item in colorPaletteList)
                {
                    item.AlignTitle(isTitleHorizontal, 0);
                }
            }

        }
    }

    /// <summary>
    /// Remembered radius that PanelDistanceOffset restores after it has squared off the inner
    /// corners for an overlap.
    /// </summary>
    double panelCornerRadius = 30;
    double panelDistanceOffset;
    public double PanelDistanceOffset
    {
        get { return panelDistanceOffset; }
        set
        {
            // The stored value is the input minus 10. Across all branches, the second panel's top
            // margin ends up equal to the input clamped at 0. For example, input 25 stores 15 and
            // gives a top margin of 25.
            panelDistanceOffset = value - 10;
            if (panelDistanceOffset < 0)
            {
                // For inputs between 0 and 10 this is the input itself. For example, input 5
                // stores -5, gives a margin of 5 and an overlap of -5, so the corners stay
                // rounded.
                var offset = 10 + panelDistanceOffset;
                if (offset < 0)
                    offset = 0;
                panelBorder2.Margin = new Thickness(10, offset, 10, 10);
                // The overlap is whatever lies below zero. Input -5 stores -15, clamps the margin
                // to 0 and leaves an overlap of 5.
                var overlap = -panelDistanceOffset - 10;
                if (overlap > 0)
                {
                    // The two-value CornerRadius sets top then bottom. The first panel keeps
                    // rounded top corners and the second keeps rounded bottom corners, so the pair
                    // reads as one shape. Negative top padding then pulls the second panel's
                    // content up by the overlap.
                    panelBorder1.CornerRadius = new CornerRadius(panelCornerRadius, 0);
                    panelBorder2.CornerRadius = new CornerRadius(0, panelCornerRadius);
                    panelBorder2.Padding = new Thickness(0, -overlap, 0, 0);
                }
                else
                {
                    // Goes through the PanelCornerRadius setter to put uniform corners back on
                    // both borders.
                    PanelCornerRadius = panelCornerRadius;
                    panelBorder2.Padding = new Thickness(0);
                }
            }
            else
            {
                PanelCornerRadius = panelCornerRadius;
                panelBorder2.Padding = new Thickness(0);
                // Any stored offset of 0 or more is added to the base gap of 10.
                panelBorder2.Margin = new Thickness(10, 10 + panelDistanceOffset, 10, 10);
            }
        }
    }
    /// <summary>
    /// The first border wraps panel1Stack. The second wraps ColorPickerPanel and is the panel the
    /// advanced toggle hides.
    /// </summary>
    Border panelBorder1;
    Border panelBorder2;
    /// <summary>
    /// Applies one uniform radius to both borders, so it can only run after LoadUI has created
    /// them.
    /// </summary>
    public double PanelCornerRadius
    {
        get { return panelCornerRadius; }
        set
        {
            panelCornerRadius = value;
            panelBorder1.CornerRadius = new CornerRadius(panelCornerRadius);
            panelBorder2.CornerRadius = new CornerRadius(panelCornerRadius);
        }
    }
    Color selectionIndicatorColor = Colors.Red;
    /// <summary>
    /// Pushed to every current palette. UpdateList also copies it into newly built palettes, so the
    /// value survives a rebuild.
    /// </summary>
    public Color SelectionIndicatorColor
    {
        get { return selectionIndicatorColor; }
        set
        {
            selectionIndicatorColor = value;
            foreach (var item in colorPaletteList)
            {
                item.SelectedColor = selectionIndicatorColor;
            }
        }
    }

    /// <summary>
    /// These four ring colours are read only in UpdateList. Changing them later affects only
    /// palettes built by the next rebuild.
    /// </summary>
    public SKColor SelectedHighlightColorRing = SKColors.Cyan;
    public SKColor SelectedColorRing = SKColors.Blue;
    public SKColor HighlightColor = SKColors.White;
    public SKColor ColorRing = SKColors.Gray;
    Color defaultLabelColor = Colors.Black;
    /// <summary>
    /// Also recolours everything in labelList: the hex '#' prefix, the R, G and B letters, and the
    /// part title once BuildPartChips has created it.
    /// </summary>
    public Color DefaultLabelColor
    {
        get { return defaultLabelColor; }
        set
        {
            defaultLabelColor = value;
            foreach (var item in colorPaletteList)
            {
                item.DefaultLabelColor = defaultLabelColor;
            }
            foreach (var item in labelList)
            {
                item.Foreground = new SolidColorBrush(defaultLabelColor, 1);
            }
        }
    }

    bool circleSelectedHighlight = true;
    /// <summary>
    /// After updating the palettes, reassigns IsTitleHorizontal to itself so title alignment is
    /// recomputed from their current TitleWidth values.
    /// </summary>
    public bool CircleSelectedHighlight
    {
        get { return circleSelectedHighlight; }
        set
        {
            circleSelectedHighlight = value;
            foreach (var item in colorPaletteList)
            {
                item.CircleSelectedHighlight = circleSelectedHighlight;
            }
            IsTitleHorizontal = isTitleHorizontal;
        }
    }
    bool textColorSelectedHighlight = true;
    public bool TextColorSelectedHighlight
    {
        get { return textColorSelectedHighlight; }
        set
        {
            textColorSelectedHighlight = value;
            foreach (var item in colorPaletteList)
            {
                item.TextColorSelectedHighlight = textColorSelectedHighlight;
            }
        }
    }
    /// <summary>
    /// Straight pass-through to the spectrum, whose height LoadPanel2UI starts at 200.
    /// </summary>
    public double ColorSpectrumHeight
    {
        get
        {
            return colorSpectrum.Height;
        }
        set
        {
            colorSpectrum.Height = value;
        }
    }
    Avalonia.Media.IBrush panelBackgroundColor;
    /// <summary>
    /// One brush is shared by both borders. SetupData starts it as Transparent.
    /// </summary>
    public IBrush PanelBackgroundColor
    {
        get { return panelBackgroundColor; }
        set
        {
            panelBackgroundColor = value;
            panelBorder1.Background = panelBackgroundColor;
            panelBorder2.Background = panelBackgroundColor;
        }
    }
    /// <summary>
    /// This property and the next two forward directly to the sliders and keep no state of their
    /// own.
    /// </summary>
    public bool IsTransparencySliderVisible
    {
        get { return transparencySlider.IsVisible; }
        set { transparencySlider.IsVisible = value; }
    }
    public bool TransparencySliderPopupPreview
    {
        get { return transparencySlider.DrawPreview; }
        set { transparencySlider.DrawPreview = value; }
    }
    public bool HueColorSliderPopupPreview
    {
        get { return hueColorSlider.DrawPreview; }
        set { hueColorSlider.DrawPreview = value; }
    }
    /// <summary>
    /// Reaches only the part palettes. The recent and pinned lists keep the 50 set in LoadPanel2UI.
    /// </summary>
    public double MaximumColorPaletteHeight
    {
        get { return maximumColorPaletteHeight; }
        set
        {
            maximumColorPaletteHeight = value;
            foreach (var item in colorPaletteList)
            {
                item.MaximumColorPalettePanelSize = maximumColorPaletteHeight;
            }
        }
    }
    /// <summary>
	/// Panel that contains all the color info and select "Part" chips
	/// </summary>
	StackPanel colorPalettePanel;
    /// <summary>
    /// Starting value that UpdateList copies into each part palette.
    /// </summary>
    private double maximumColorPaletteHeight = 80;

    /// <summary>
    /// Slot 0 is the hex box and slots 1 to 3 are R, G and B, filled by AddColorInputText. Every
    /// handler relies on these fixed positions.
    /// </summary>
    private TextBox[] RGBBox = new TextBox[4];
    StackPanel mainPanel;
    StackPanel panel1Stack;
    StackPanel ColorPickerPanel;
    TransparencySlider transparencySlider;

    /// <summary>
    /// One palette per part, in the order the display-name dictionary yields its keys. Each
    /// palette's Tag holds its position here, and partChips and partTitles use the same positions.
    /// </summary>
    List<ColorList> colorPaletteList;
    public List<ColorList> ColorPaletteList
    {
        get { return colorPaletteList; }
    }
    //Helpfull Colors
    ColorList recentColors;
    /// <summary>
    /// These two lists keep a null Tag, which is how ColorPaletteList_PointerPressed tells them
    /// apart from part palettes.
    /// </summary>
    ColorList pinnedColors;

    /// <summary>
    /// Stays -1 until UpdateList first sets it to 0. It indexes colorPaletteList, partChips and
    /// partTitles together.
    /// </summary>
    int selectedColorPaletteIndex = -1;
    public int SelectedColorPaletteIndex
    {
        get { return selectedColorPaletteIndex; }
    }
    // Editable colour swatches, one chip per part.
    private readonly List<Border> partChips = new();
    /// <summary>
    /// Runs parallel to partChips and supplies the caption shown above the active palette.
    /// </summary>
    private readonly List<string> partTitles = new();
    private StackPanel chipStrip;
    private TextBlock partTitleText;
    EyeDropColorPicker eyeDropColorPicker;

    ColorPickerSpectrum colorSpectrum;
    /// <summary>
    /// Color Wheel
    /// </summary>
    HueSlider hueColorSlider;
    /// <summary>
    /// Side inset for every input box. The hex box gets a top margin of 2 and the RGB boxes get 6.
    /// </summary>
    const int ContentInset = 3;

    /// <summary>
    /// Text labels that DefaultLabelColor recolours.
    /// </summary>
    List<TextBlock> labelList = new List<TextBlock>();

    /// <summary>
    /// Receives the part key and its new colour. WithoutReport swaps it for a no-op for the length
    /// of one call.
    /// </summary>
    Action<string, SKColor> setColor;

    //Build UI

    public EyeDropColorPicker EyeDropColorPicker => eyeDropColorPicker;

    /// <summary>
    /// Holds the eye dropper and transparency slider together so IsPickerOnly can move both as a
    /// unit.
    /// </summary>
    Grid opacityRow;
    bool isPickerOnly;
    /// <summary>
    /// Picker-only mode: used for a single-target picker where there is no part to choose, so the part palettes
    /// and the advanced toggle are hidden.
    /// </summary>
    public bool IsPickerOnly
    {
        get { return isPickerOnly; }
        set
        {
            // Returning early on an unchanged value keeps the row from being pulled out and put
            // back in the same place.
            if (isPickerOnly == value)
            {
                return;
            }

            isPickerOnly = value;

            colorPalettePanel.IsVisible = !value;
            advancedToggle.IsVisible = !value;

            // Picker-only puts the opacity row under the hue slider; otherwise it goes back into the first panel.
            (opacityRow.Parent as Panel).Children.Remove(opacityRow);
            if (value)
            {
                // Inserted right after the hue slider, above the input grid.
                ColorPickerPanel.Children.Insert(ColorPickerPanel.Children.IndexOf(hueColorSlider) + 1, opacityRow);
            }
            else
            {
                // Add appends below colorPalettePanel, which is where LoadPanel1UI first placed
                // the row.
                panel1Stack.Children.Add(opacityRow);
            }

            // Turning picker-only off does not collapse the advanced section; it stays as it was.
            if (value)
            {
                // Picker-only has no part swatches, so the picker panel opens straight away.
                IsAdvancedExpanded = true;
            }
        }
    }
    // Input box look.
    private IBrush inputBoxBackground = new SolidColorBrush(Color.Parse("#484A4C"));
    /// <summary>
    /// The hover values are read only by AddInputBoxStyles. The resting background and border are
    /// also set directly on each box.
    /// </summary>
    private IBrush inputBoxHoverBackground = new SolidColorBrush(Color.Parse("#525456"));
    private IBrush inputBoxBorder = new SolidColorBrush(Color.Parse("#5E6063"));
    private IBrush inputBoxHoverBorder = new SolidColorBrush(Color.Parse("#7A7D80"));
    private CornerRadius inputBoxCorner = new CornerRadius(5);

    /// <summary>
    /// Changes the look of the hex/RGB boxes and rebuilds their hover and focus styles.
    /// </summary>
    public void SetInputBoxLook(IBrush background, IBrush hoverBackground, IBrush border, IBrush hoverBorder, CornerRadius corner)
    {
        // The fields are stored first because AddInputBoxStyles reads them when it builds its
        // setters.
        inputBoxBackground = background;
        inputBoxHoverBackground = hoverBackground;
        inputBoxBorder = border;
        inputBoxHoverBorder = hoverBorder;
        inputBoxCorner = corner;

        // The resting look goes straight onto each box, since the styles cover only the hover,
        // focus and invalid states.
        foreach (var box in RGBBox)
        {
            box.Background = background;
            box.BorderBrush = border;
            box.CornerRadius = corner;
        }

        // Clearing before re-adding avoids stacking two sets of styles. The invalid style is
        // dropped too, and AddInputBoxStyles adds it back.
        inputBoxGrid.Styles.Clear();
        AddInputBoxStyles(inputBoxGrid);
    }

    Grid inputBoxGrid;

    Border advancedToggle;
    Shapes.Path advancedChevron;
    bool isAdvancedExpanded;
    /// <summary>
    /// The null checks let the setter skip any of the three controls that have not been created
    /// yet.
    /// </summary>
    public bool IsAdvancedExpanded
    {
        get { return isAdvancedExpanded; }
        set
        {
            isAdvancedExpanded = value;
            if (panelBorder2 != null)
            {
                panelBorder2.IsVisible = value;
            }
            if (advancedChevron != null)
            {
                // The chevron geometry points down, and RenderTransformOrigin is its centre. A
                // 180-degree turn flips it in place to point up while the section is open.
                advancedChevron.RenderTransform = new RotateTransform(value ? 180 : 0);
            }
            if (advancedToggle != null)
            {
                // The tooltip text comes from Labels.GetLabel and names the action the next click
                // will perform.
                ToolTip.SetTip(advancedToggle, Labels.GetLabel(value ? "CoachBoardView_Sidebar_AdvancedHide" : "CoachBoardView_Sidebar_AdvancedShow"));
            }
        }
    }

    /// <summary>
    /// A thin caret button that expands or collapses the advanced section (the spectrum, hue slider and hex/RGB grid).
    /// </summary>
    private void LoadAdvancedToggleUI()
    {
        // Stretch None draws the 10 by 6 geometry at its own size inside the 10 by 6 box.
        advancedChevron = new Shapes.Path
        {
            Data = Geometry.Parse("M 0,0 L 5,5 L 10,0"),
            Stroke = new SolidColorBrush(Color.FromRgb(124, 129, 134)),
            StrokeThickness = 1.6,
            Width = 10,
            Height = 6,
            Stretch = Stretch.None,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            RenderTransformOrigin = RelativePoint.Center,
        };

        // A transparent background makes the whole 18-pixel strip respond to the pointer, not just
        // the thin stroke.
        advancedToggle = new Border
        {
            Background = Brushes.Transparent,
            Cursor = new Cursor(StandardCursorType.Hand),
            Height = 18,
            Margin = new Thickness(0, 2, 0, 0),
            Child = advancedChevron,
        };

        advancedToggle.PointerPressed += (_, _) => IsAdvancedExpanded = !IsAdvancedExpanded;
        // Because LoadUI calls this between the two panel builders, the toggle sits between the
        // two borders.
        mainPanel.Children.Add(advancedToggle);
    }

    /// <summary>
    /// The order of these calls matters. The UI is built first, then SetupData makes placeholder
    /// palettes, and UpdateAllColors fills the boxes while setColor is still a no-op. The handlers
    /// are attached only after that, so none of the setup runs through ColorChanged or
    /// RGB_TextChanged.
    /// </summary>
    public ColorControl()
    {

        LoadUI();
        Content = mainPanel;
        Focusable = true;
        SetupData();
        UpdateAllColors(Colors.Red);
        ConnectEventHandlers();
        IsAdvancedExpanded = false;
    }
    //Load UI

    bool valueLock;
    /// <summary>
    /// Each builder appends to mainPanel, so the call order fixes the vertical order on screen.
    /// </summary>
    private void LoadUI()
    {
        mainPanel = new StackPanel { Background = Brushes.Transparent };
        LoadPanel1UI();
        LoadAdvancedToggleUI();
        LoadPanel2UI();
    }

    void LoadPanel1UI()
    {
        panel1Stack = new StackPanel { Background = Brushes.Transparent };
        panelBorder1 = new Border
        {
            CornerRadius = new CornerRadius(panelCornerRadius),
            Background = Brushes.Transparent,
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            Child = panel1Stack
        };

        mainPanel.Children.Add(panelBorder1);

        // Stays empty here. UpdateList clears and fills it, and BuildPartChips inserts the chip
        // strip and title at its top.
        colorPalettePanel = new StackPanel { Background = Brushes.Transparent };
        panel1Stack.Children.Add(colorPalettePanel);
        //other stuff is filled in when the colour data is set: Setup Data Method

        ////Slider
        transparencySlider = new TransparencySlider
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 4, 0, 2)
        };
        transparencySlider.MargineHorizontal = 3;
        transparencySlider.MargineVertical = 6;
        transparencySlider.Height = 22;
        transparencySlider.CursorRadius = 8;

        eyeDropColorPicker = new EyeDropColorPicker
        {
            Width = 22,
            Height = 22,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 0, 0)
        };

        opacityRow = new Grid();

        // The auto column fits the 22-pixel eye dropper, and the star column gives the slider the
        // rest of the width.
        opacityRow.ColumnDefinitions = new ColumnDefinitions("auto,*");
        Grid.SetColumn(eyeDropColorPicker, 0);
        Grid.SetColumn(transparencySlider, 1);
        opacityRow.Children.Add(eyeDropColorPicker);
        opacityRow.Children.Add(transparencySlider);

        panel1Stack.Children.Add(opacityRow);
    }


    void LoadPanel2UI()
    {
        ColorPickerPanel = new StackPanel { Background = Brushes.Transparent, Margin = new Thickness(0) };
        panelBorder2 = new Border { Child = ColorPickerPanel, CornerRadius = new CornerRadius(panelCornerRadius), Background = Brushes.Transparent, Margin = new Thickness(0), Padding = new Thickness(0) };
        mainPanel.Children.Add(panelBorder2);

        ////Filled in when the colour data is set: Setup Data Method

        ////Spectrum Slider
        colorSpectrum = new ColorPickerSpectrum();
        // Starting height, which ColorSpectrumHeight can change later.
        colorSpectrum.Height = 200;
        colorSpectrum.Margine = 3;
        ColorPickerPanel.Children.Add(colorSpectrum);
        ////

        ////Hue Slider
        hueColorSlider = new HueSlider
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 3, 0, 5)
        };
        hueColorSlider.MargineHorizontal = 3;
        hueColorSlider.MargineVertical = 6;
        hueColorSlider.Height = 22;
        hueColorSlider.CursorRadius = 8;
        ColorPickerPanel.Children.Add(hueColorSlider);
        ////
        var containerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*"),
            RowDefinitions = new RowDefinitions("auto,auto,auto")
        };

        ColorPickerPanel.Children.Add(containerGrid);

        // Grid layout: row 0 holds the hex box across all three columns, row 1 holds the R, G and
        // B boxes, and row 2 holds their letter labels.
        inputBoxGrid = containerGrid;
        //Input TextBoxes: hover and focus coloured from the app's own accent green, never Avalonia's royal-blue template accent.
        AddInputBoxStyles(containerGrid);
        for (int i = 0; i < 4; i++)
        {
            AddColorInputText(i, containerGrid);
        }

        //Discribe lower palette area
        //Recent and Pinned Colors
        Color[] noColor = new Color[] { Colors.Transparent };

        // Both lists start with a single transparent entry and use a ring size of 5, against 13
        // for part palettes.
        recentColors = new ColorList("Recent colors", noColor, false);
        recentColors.ColorRingSize = 5;
        recentColors.PointerPressed += ColorPaletteList_PointerPressed;
        recentColors.MaximumColorPalettePanelSize = 50;

        pinnedColors = new ColorList("Pinned colors", noColor, false);
        pinnedColors.ColorRingSize = 5;
        pinnedColors.SetColorPalette(new Color[] { Colors.Transparent });
        pinnedColors.PointerPressed += ColorPaletteList_PointerPressed;
        pinnedColors.MaximumColorPalettePanelSize = 50;

    }
    /// <summary>
    /// Hover + focus styles for the hex/RGB boxes. Derived from the resting box colour
    /// (#484A4C) and the app accent green, not Avalonia's default royal-blue template border.
    /// </summary>
    private void AddInputBoxStyles(Grid grid)
    {
        // Setters capture these brushes when the style is built. That is why SetInputBoxLook has
        // to clear and rebuild the styles after changing the fields.
        var hoverColor = inputBoxHoverBackground;
        var hoverBorder = inputBoxHoverBorder;
        // This fixed brush is not affected by SetInputBoxLook. UpdatePartChipRings builds the same
        // colour for the selected chip's ring.
        var focusBorder = new SolidColorBrush(Color.FromRgb(0, 107, 60)); //accent green
        var corner = inputBoxCorner;

        // The selector reaches the border named PART_BorderElement inside the TextBox template,
        // because it is that border, not the TextBox itself, that the template draws.
        grid.Styles.Add(new Style(x => x.OfType<TextBox>().Class(":pointerover").Template().OfType<Border>().Name("PART_BorderElement"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, hoverColor),
                new Setter(Border.BorderBrushProperty, hoverBorder),
                new Setter(Border.CornerRadiusProperty, corner),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
            }
        });
        // The focus style goes in after the hover style, so a focused box under the pointer shows
        // the focus border and the resting background.
        grid.Styles.Add(new Style(x => x.OfType<TextBox>().Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, inputBoxBackground),
                new Setter(Border.BorderBrushProperty, focusBorder),
                new Setter(Border.CornerRadiusProperty, corner),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
            }
        });
        //Validation state keeps red.
        grid.Styles.Add(new Style(x => x.OfType<TextBox>().Class("invalid").Template().OfType<Border>().Name("PART_BorderElement"))
        {
            Setters = { new Setter(Border.BorderBrushProperty, Brushes.Red) }
        });
    }

    /// <summary>
    /// Index 0 becomes the hex box, with a dimmed '#' shown inside its left edge. Indexes 1 to 3
    /// become centred numeric boxes, each with its letter in row 2 of the same column.
    /// </summary>
    void AddColorInputText(int index, Grid grid)
    {
        //Color Input


        string[] charLabel = new string[] { "", "R", "G", "B" };


        var colorBox = new TextBox()
        {
            // Text and caret pinned light so they read on the dark input boxes.
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Foreground = new SolidColorBrush(Color.Parse("#ECECEC")),
            CaretBrush = new SolidColorBrush(Color.Parse("#ECECEC")),
            Background = inputBoxBackground,
            BorderBrush = inputBoxBorder,
            BorderThickness = new Thickness(1),
            CornerRadius = inputBoxCorner,
            Padding = new Thickness(5, 2),
            VerticalContentAlignment = VerticalAlignment.Center,
            FontSize = 12,
            MinWidth = 10,
            MinHeight = 24,
        };
        if (index == 0)
        {
            var hashText = new TextBlock()
            {
                Text = "#",
                Opacity = 0.5,
                FontSize = 12,
                Margin = new Thickness(5, 0, -3, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)), //White
            };
            // Adding the label to labelList lets DefaultLabelColor recolour it later.
            labelList.Add(hashText);
            colorBox.InnerLeftContent = hashText;
        }
        else
        {
            colorBox.TextAlignment = TextAlignment.Center;
            var rgbText = new TextBlock()
            {
                Text = charLabel[index],
                Opacity = 0.5,
                FontSize = 12,
                Margin = new Thickness(0, 2, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)), //White
            };
            labelList.Add(rgbText);
            // Letters shift one column left of their index: R goes to column 0, G to 1 and B to 2.
            Grid.SetColumn(rgbText, index - 1);
            Grid.SetRow(rgbText, 2);
            grid.Children.Add(rgbText);
        }
        // Worked example: index 2 gives column 1, row 1, span 1 and a top margin of 6. Index 0
        // gives column 0, row 0, span 3 and a top margin of 2.
        int column = (index == 0) ? 0 : index - 1;
        int row = (index != 0) ? 1 : 0;
        int columnSpan = (index == 0) ? 3 : 1;
        double top = index == 0 ? ContentInset - 1 : ContentInset + 3;
        colorBox.Margin = new Thickness(ContentInset, top, ContentInset, 0);

        Grid.SetColumn(colorBox, column);
        Grid.SetColumnSpan(colorBox, columnSpan);
        Grid.SetRow(colorBox, row);
        // The box is stored at its index so the handlers can find a box by position and tell the
        // hex box apart from the others.
        RGBBox[index] = colorBox;
        grid.Children.Add(colorBox);
    }

    /// <summary>
    /// When false, SelectPaletteIndex loads the part's colour through WithoutReport, so choosing a
    /// part never calls setColor.
    /// </summary>
    public bool SelectingPartReportsColor { get; set; } = true;

    /// <summary>
    /// Gives all three controls a starting red and a no-op callback. It then builds six placeholder
    /// parts so colorPaletteList is filled and selectedColorPaletteIndex is 0 before the
    /// constructor calls UpdateAllColors.
    /// </summary>
    private void SetupData()
    {
        PanelBackgroundColor = Brushes.Transparent;
        colorSpectrum.HsvColor = new HsvColor(Colors.Red);
        hueColorSlider.HsvColor = new HsvColor(Colors.Red);


        transparencySlider.HsvColor = new HsvColor(Colors.Red);


        //Test Data
        colorPaletteList = new List<ColorList>();
        // Nothing is reported until UpdateControlData supplies a callback.
        setColor = (key, c) => { };
        var DispalyName = new Dictionary<string, string>() { { "k1", "Color1" }, { "k2", "Color2" }, { "k3", "Color3" }, { "k4", "Background1" }, { "k5", "Background2" }, { "k6", "Highlight" } };
        var ColorKey = new Dictionary<string, SKColor>() { { "k1", SKColors.Red }, { "k2", SKColors.Blue }, { "k3", SKColors.Transparent }, { "k4", SKColors.Orange }, { "k5", SKColors.Red }, { "k6", SKColors.Blue } };
        // None of these keys matches a PartGlyph case, so every placeholder chip gets the
        // diagonal-stroke glyph. Six parts is more than one, so the chip strip is built.
        UpdateList(DispalyName, ColorKey);
        //Everything should start fine now...
    }

    /// <summary>
    /// All four picker sources share ColorChanged, and all four boxes share the same text and key
    /// handlers.
    /// </summary>
    private void ConnectEventHandlers()
    {
        colorSpectrum.ColorChange += ColorChanged;
        hueColorSlider.ColorChange += ColorChanged;
        transparencySlider.ColorChange += ColorChanged;
        eyeDropColorPicker.ColorChange += ColorChanged;
        for (int a = 0; a < RGBBox.Length; a++)
        {
            RGBBox[a].TextChanged += RGB_TextChanged;
            RGBBox[a].KeyDown += RGB_KeyPress;
        }
    }


    /// <summary>
    /// The valueLock check drops events raised while UpdateAllColors is writing to these same
    /// controls, which would otherwise re-enter it. The eye dropper supplies a whole colour; the
    /// other sources are read back together.
    /// </summary>
    private void ColorChanged(object? sender, EventArgs e)
    {
        if (valueLock)
            return;
        if (sender == eyeDropColorPicker)
        {
            UpdateAllColors(eyeDropColorPicker.PickedColor);
        }
        else
        {
            Color_ValueChangedFromGui();
        }
    }

    /// <summary>
    /// The method marks a key handled in three cases: the key has no symbol; it is Enter or Escape,
    /// which also move focus; or it is typed into an R, G or B box and its first character is not a
    /// digit, '.' or ','. The hex box accepts any key that has a symbol.
    /// </summary>
    private void RGB_KeyPress(object? sender, KeyEventArgs e)
    {
        string key = e.KeySymbol;
        bool ignore = false;
        if (String.IsNullOrEmpty(key))
        {
            ignore = true;
        }
        else if (e.Key == Key.Enter || e.Key == Key.Enter || e.Key == Key.Escape)
        {
            // Moves keyboard focus onto this control, which is Focusable. Once the box loses
            // focus, RGB_TextChanged stops reacting to its text.
            Focus();
            ignore = true;
        }
        else if (sender != RGBBox[0])//if not hex block
        {
            //Check
            bool isnumber = char.IsNumber(key[0]);
            // A '.' or ',' gets past this filter, but byte.Parse in RGB_TextChanged then fails and
            // the box is marked invalid.
            bool iscomma = key[0] == '.' || key[0] == ',';
            ignore = !(isnumber || iscomma);
        }
        e.Handled = ignore;
    }

    /// <summary>
    /// "REPORT" THAT SOMETHING HAS CHANGED
    /// </summary>
    private void RGB_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Writes made by UpdateAllColors arrive here while valueLock is set and are ignored.
        if (valueLock)
            return;
        var textB = sender as TextBox;
        if (textB == null)
            return;
        // Only the box being typed in reacts. The other three receive text from UpdateAllColors
        // while unfocused and stop here.
        if (textB.IsFocused == false)
            return;//prevent reverse loop

        try
        {
            // A null text is routed to the catch, so the box is marked invalid.
            if (textB.Text == null)
                throw new Exception();
            if (textB == RGBBox[0])//if Hex input box
            {
                bool result = false;
                // The first attempt takes the text as written. If that fails, 6 or 8 characters
                // are retried with a '#' prefix: "FF8800" becomes #FF8800, and 8 digits are read
                // with the alpha first.
                result = Color.TryParse(textB.Text, out Color tempColor);
                if (!result)
                {
                    if (textB.Text.Length == 8 || textB.Text.Length == 6)
                    {

                        result = Color.TryParse("#" + textB.Text, out tempColor);
                    }
                }
                if (!result)
                    throw new Exception();
                // A hex colour keeps its parsed alpha all the way into the controls.
                UpdateAllColors(tempColor);
            }
            else
            {
                // This parse only checks the edited box; "300" or "" throws and marks it invalid.
                // Color_ValueChangedFromRGB then parses all three boxes itself.
                var testTry1 = byte.Parse(textB.Text);//Test if value is valid
                Color_ValueChangedFromRGB();
            }

            // Only the edited box has its mark cleared here. UpdateAllColors has already cleared
            // the marks on all four boxes.
            textB.Classes.Set("invalid", false);
        }
        catch
        {
            // The invalid class turns on the red-border style from AddInputBoxStyles. The colour
            // stays as it was.
            textB.Classes.Set("invalid", true);
            return;//bad values are ignored
        }
    }

    /// <summary>
    /// "REPORT" THAT SOMETHING HAS CHANGED
    /// </summary>
    private void Color_ValueChangedFromGui()
    {
        // Hue comes from the hue slider and alpha from the transparency slider as a 0 to 1
        // fraction. Saturation and value are taken from the spectrum's current HSV.
        double hue = hueColorSlider.Value;
        double alpha = transparencySlider.Value;
        var temp = colorSpectrum.HsvColor;
        HsvColor color = new HsvColor(alpha, hue, temp.S, temp.V);
        UpdateAllColors(color);
    }

    /// <summary>
    /// "REPORT" THAT SOMETHING HAS CHANGED
    /// </summary>
    private void Color_ValueChangedFromRGB()
    {
        Color tempColor;
        try
        {
            byte r = byte.Parse(RGBBox[1].Text);
            byte g = byte.Parse(RGBBox[2].Text);
            byte b = byte.Parse(RGBBox[3].Text);
            // The alpha is fixed at 255, so a valid R, G or B edit brings the colour back to full
            // opacity.
            tempColor = new Color(255, r, g, b);
        }

        catch
        {
            // If any of the three boxes does not parse, nothing changes.
            return;
        }
        UpdateAllColors(tempColor);
    }

    private void UpdateAllColors(Color color)
    {
        // Every RGB caller converts here, so all updates go through the HSV overload below.
        HsvColor hsvColor = new HsvColor(color);
        UpdateAllColors(hsvColor);
    }

    /// <summary>
    /// Needs HSV color convert to RGB
    /// </summary>
    private void UpdateAllColors(HsvColor color)
    {
        // While valueLock is set, ColorChanged and RGB_TextChanged ignore the events that the
        // writes below trigger. It is cleared at the end.
        valueLock = true;
        colorSpectrum.HsvColor = color;
        hueColorSlider.HsvColor = color;
        transparencySlider.HsvColor = color;

        Color rgbColor = color.ToRgb();
        bool keepAlpha = false;
        // The alpha is kept only when the hex box already shows 8 digits, not counting a '#', and
        // the slider has just been given the new colour at an opacity below 0.995. Otherwise the
        // hex falls back to 6 digits.
        if (RGBBox[0].Text != null && RGBBox[0].Text.TrimStart('#').Length == 8 && transparencySlider.Value < 0.995)
        {
            keepAlpha = true;
        }
        // Worked example: (A128, R255, G136, B0) gives "80FF8800" when the alpha is kept and
        // "FF8800" when it is not.
        string hexText = keepAlpha ? String.Format("{0:X2}{1:X2}{2:X2}{3:X2}", rgbColor.A, rgbColor.R, rgbColor.G, rgbColor.B) : String.Format("{0:X2}{1:X2}{2:X2}", rgbColor.R, rgbColor.G, rgbColor.B);
        RGBBox[0].Text = hexText; //Hex

        RGBBox[1].Text = rgbColor.R.ToString();
        RGBBox[2].Text = rgbColor.G.ToString();
        RGBBox[3].Text = rgbColor.B.ToString();

        // The values just written are valid, so any red marks left from earlier typing are
        // cleared.
        for (int a = 0; a < RGBBox.Length; a++)
        {
            RGBBox[a].Classes.Set("invalid", false);
        }

        // The selected index must be valid here. UpdateList sets it to 0 each time it fills the
        // list.
        if (colorPaletteList.Count > 0)//if its not the initalization step
        {
            colorPaletteList[selectedColorPaletteIndex].Color = rgbColor;
            string name = colorPaletteList[selectedColorPaletteIndex].keyName;
            // Color.ToUInt32 packs ARGB, the same layout the SKColor constructor takes.
            setColor(name, new SKColor(rgbColor.ToUInt32()));

            // Keep the matching part chip showing the picked colour as well, without going through ShowColor().
            if (selectedColorPaletteIndex < partChips.Count)
            {
                // Chips exist only when there are two or more parts, so the bound check above
                // skips single-part setups.
                var chip = partChips[selectedColorPaletteIndex];
                chip.Background = new SolidColorBrush(rgbColor, 1);
                if (chip.Child is Shapes.Path g)
                {
                    ApplyGlyphContrast(g, rgbColor);
                }
            }
        }
        valueLock = false;
    }

    /// <summary>
    /// The handler returns unless the palette reports ContainsPoint. A non-null Tag means a part
    /// palette, whose Tag is its index, and that palette replaces the current selection. Clicking
    /// recent or pinned only clears the other list's selection.
    /// </summary>
    private void ColorPaletteList_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var cp = sender as ColorList;
        if (cp == null)
            return;
        if (!cp.ContainsPoint)
            return;

        if (cp.Tag != null)//if is color palette
        {
            int index = (int)cp.Tag;
            colorPaletteList[selectedColorPaletteIndex].IsSelected = false;
            selectedColorPaletteIndex = index;
            colorPaletteList[selectedColorPaletteIndex].IsSelected = true;
            recentColors.DeselectColor();
            pinnedColors.DeselectColor();
        }
        else if (sender == recentColors)
        {
            pinnedColors.DeselectColor();
        }
        else
        {
            recentColors.DeselectColor();
        }
        var colorToSet = cp.Color;
        // Converts the slider fraction to a byte. For example, 0.5 gives 127.5, which Math.Round
        // takes to 128.
        var swatchAlpha = (byte)Math.Round(transparencySlider.Value * 255);
        // When SwatchKeepsOpacity is on, an opaque part swatch takes the current opacity. With the
        // slider at 0.5, an opaque blue becomes blue at alpha 128. A slider at 0 leaves the swatch
        // opaque.
        if (SwatchKeepsOpacity && cp.Tag != null && colorToSet.A == 255 && swatchAlpha > 0)
        {
            colorToSet = new Color(swatchAlpha, colorToSet.R, colorToSet.G, colorToSet.B);
        }
        UpdateAllColors(colorToSet);
    }

    //Settings and Function

    /// <summary>
    /// Takes in a Ref to the UI value that need changes, a Dictionary that links a color to a display name
    /// Note: Dictionary and ColorArray must be the same length
    /// </summary>
    public void UpdateControlData(Action<string, SKColor> Setcolor, Dictionary<string, string> DispalyName, Dictionary<string, SKColor> ColorKey)
    {
        // Validation runs before any state changes, so a bad call throws and leaves the previous
        // palettes and callback in place.
        UpdateControlDataErrorChecks(DispalyName, ColorKey);
        // The callback is installed before the rebuild, so the first part's colour is reported
        // through it once at the end.
        setColor = Setcolor;
        UpdateList(DispalyName, ColorKey);
        // Loads and reports the first part, which UpdateList has just selected.
        UpdateAllColors(colorPaletteList[0].Color);
        // A picker-only panel opens expanded; otherwise the advanced section starts collapsed.
        IsAdvancedExpanded = isPickerOnly;
    }

    /// <summary>
    /// It requires both dictionaries to be non-empty, the same size, and every display key to
    /// appear in ColorKey. Together these mean the two key sets are the same.
    /// </summary>
    private void UpdateControlDataErrorChecks(Dictionary<string, string> DispalyName, Dictionary<string, SKColor> ColorKey)
    {
        if (DispalyName.Count == 0)
            throw new Exception("DispalyName is empty");
        if (ColorKey.Count == 0)
            throw new Exception("ColorKey is empty");
        if (DispalyName.Count != ColorKey.Count)
            throw new Exception("DispalyName size does not match ColorKey size");
        foreach (string key in DispalyName.Keys)
        {
            if (!ColorKey.ContainsKey(key))
                throw new Exception("DispalyName and ColorKey don't have matching keys");
        }
    }
    /// <summary>
    /// Throws away the old palettes and builds new ones. Part order follows the enumeration order
    /// of DispalyName, and each colour is looked up in ColorKey by the same key.
    /// </summary>
    private void UpdateList(Dictionary<string, string> DispalyName, Dictionary<string, SKColor> ColorKey)
    {
        selectedColorPaletteIndex = 0;//because it resets to 0 at end
        colorPaletteList.Clear();
        colorPalettePanel.Children.Clear();
        foreach (string key in DispalyName.Keys)
        {
            // Every part palette is offered the same shared static Palette of swatches.
            var paletteList = new ColorList(DispalyName[key], Palette, true);
            colorPalettePanel.Children.Add(paletteList);
            var col = ColorKey[key];
            paletteList.Color = new Color(col.Alpha, col.Red, col.Green, col.Blue);
            // The count before Add equals this palette's own index, and the click handler reads it
            // back as the selection.
            paletteList.Tag = colorPaletteList.Count;
            paletteList.PointerPressed += ColorPaletteList_PointerPressed;
            // Choosing a custom colour opens the advanced section.
            paletteList.CustomColorSelected += (_, _) => IsAdvancedExpanded = true;
            // keyName is the key passed to setColor and matched by ShowColor and PartGlyph.
            paletteList.keyName = key;

            // Appearance settings are copied from the control's current values, so properties
            // changed earlier carry over into the rebuild.
            paletteList.SelectedHighlightColorRing = SelectedHighlightColorRing;
            paletteList.SelectedColorRing = SelectedColorRing;
            paletteList.HighlightColor = HighlightColor;
            paletteList.ColorRing = ColorRing;
            paletteList.ColorRingSize = 13;
            paletteList.SelectedColor = selectionIndicatorColor;
            paletteList.DefaultLabelColor = defaultLabelColor;
            paletteList.CircleSelectedHighlight = circleSelectedHighlight;
            paletteList.TextColorSelectedHighlight = textColorSelectedHighlight;
            paletteList.MaximumColorPalettePanelSize = maximumColorPaletteHeight;
            colorPaletteList.Add(paletteList);
        }
        // An empty dictionary would make this index throw. UpdateControlDataErrorChecks rejects
        // that case first.
        colorPaletteList[0].IsSelected = true;

        BuildPartChips(DispalyName);
        // Re-runs title alignment over the new palettes.
        IsTitleHorizontal = isTitleHorizontal;
    }

    /// <summary>
    /// One small swatch per editable part. Clicking a chip brings that part's palette row into view.
    /// </summary>
    private void BuildPartChips(Dictionary<string, string> displayName)
    {
        // The old strip and title are already gone from the panel, because UpdateList cleared its
        // children. partTitleText is reused and inserted again further down.
        partChips.Clear();
        partTitles.Clear();
        chipStrip = null;
        // With a single part, that palette is shown on its own, with no chip strip or title. With
        // none, nothing is built.
        if (colorPaletteList.Count == 1)//if only the one color is available, display it anyway
        {
            colorPaletteList[0].IsVisible = true;
        }
        if (colorPaletteList.Count <= 1)
            return;

        chipStrip = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Margin = new Thickness(0, 0, 0, 6) };

        for (int i = 0; i < colorPaletteList.Count; i++)
        {
            // The copy gives each lambda its own index. Capturing the shared loop variable would
            // leave every chip selecting the last index.
            int idx = i;
            string key = colorPaletteList[i].keyName;
            // If the key has no display name, the title falls back to the key itself.
            string title = displayName.TryGetValue(key, out var name) ? name : key;
            var chip = CreatePartChip(key, title, colorPaletteList[i].Color);
            chip.PointerPressed += (_, _) => SelectPaletteIndex(idx);
            partChips.Add(chip);
            partTitles.Add(title);
            chipStrip.Children.Add(chip);
            // Only the first part's swatch grid is visible; a chip click shows its own.
            colorPaletteList[i].IsVisible = i == 0;

        }

        // The active part's name, shown above its swatch grid.
        if (partTitleText == null)
        {
            partTitleText = new TextBlock
            {
                FontSize = 12,
                Margin = new Thickness(0, 0, 0, 4),
                Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
            };
            labelList.Add(partTitleText);
        }
        // Always the first title at this point, matching the palette shown and the index selected
        // by UpdateList.
        partTitleText.Text = partTitles.Count > 0 ? partTitles[0] : string.Empty;

        // The strip goes above the palettes at position 0 and the title at position 1.
        colorPalettePanel.Children.Insert(0, chipStrip);
        colorPalettePanel.Children.Insert(1, partTitleText);

        // Puts the ring on chip 0, which UpdateList selected.
        UpdatePartChipRings();
    }

    private Border CreatePartChip(string key, string tooltip, Color color)
    {
        var glyph = PartGlyph(key);
        ApplyGlyphContrast(glyph, color);
        // The 2-pixel border is always present and only its brush changes, so adding the selection
        // ring never shifts the layout.
        var chip = new Border
        {
            Width = 26,
            Height = 26,
            CornerRadius = new CornerRadius(6),
            Background = new SolidColorBrush(color, 1),
            BorderBrush = Brushes.Transparent,
            BorderThickness = new Thickness(2),
            Cursor = new Cursor(StandardCursorType.Hand),
            Child = glyph,
        };
        ToolTip.SetTip(chip, tooltip);
        return chip;
    }

    /// <summary>
    /// Stroke (and Fill where set) black or white, whichever reads on the current chip colour. Uses the luminance
    /// (Rec. 601) of the colour flattened over a #121212 background, so translucent colours count as dark.
    /// </summary>
    private static void ApplyGlyphContrast(Shapes.Path glyph, Color bg)
    {
        // Each channel is blended over 18 by alpha, then weighted by luminance. Opaque yellow
        // scores about 226 and gets black. Half-transparent red scores about 47 and gets white.
        // Fully transparent reaches 18 and gets white.
        var a = bg.A / 255.0;
        var r = bg.R * a + 18 * (1 - a);
        var g = bg.G * a + 18 * (1 - a);
        var b = bg.B * a + 18 * (1 - a);
        IBrush contrast = 0.299 * r + 0.587 * g + 0.114 * b > 150 ? Brushes.Black : Brushes.White;

        glyph.Stroke = contrast;
        // Fill changes only on glyphs created filled, so stroke-only glyphs stay hollow.
        if (glyph.Fill != null)
        {
            glyph.Fill = contrast;
        }
    }

    /// <summary>
    /// A small drawn hint for what the channel recolours: a square for fill and background (filled only for fill),
    /// a filled star for shine, a diagonal stroke for everything else.
    /// </summary>
    private Shapes.Path PartGlyph(string key)
    {
        // Keys match exactly, so any other key, including the placeholders from SetupData, gets
        // the diagonal stroke.
        var data = key switch
        {
            "FillColor" => "M1,1 H11 V11 H1 Z", // square
            "BackgroundColor" => "M1,1 H11 V11 H1 Z", // square
            "ShineColor" => "M6,0 L7.2,4.8 L12,6 L7.2,7.2 L6,12 L4.8,7.2 L0,6 L4.8,4.8 Z", // star burst
            _ => "M1,11 L11,1", //diagonal stroke
        };

        // Uniform stretch scales the 12-unit geometry to fit the 13 by 13 box.
        var glyph = new Shapes.Path
        {
            Data = Geometry.Parse(data),
            Width = 13,
            Height = 13,
            Stretch = Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Stroke = Brushes.White,
            StrokeThickness = 1.4,
            Fill = (key == "FillColor" || key == "ShineColor") ? Brushes.White : null,
        };
        return glyph;
    }

    /// <summary>
    /// Makes the part at idx the one being edited: shows its swatch grid and title, rings its chip
    /// and loads its colour into the picker.
    /// </summary>
    private void SelectPaletteIndex(int idx)
    {
        // An out-of-range index is ignored.
        if (idx < 0 || idx >= colorPaletteList.Count)
            return;
        // The previous part's palette is hidden, so only one part's swatch grid is visible at a
        // time, as BuildPartChips set up.
        colorPaletteList[selectedColorPaletteIndex].IsSelected = false;
        colorPaletteList[selectedColorPaletteIndex].IsVisible = false;
        selectedColorPaletteIndex = idx;
        colorPaletteList[idx].IsSelected = true;
        colorPaletteList[idx].IsVisible = true;
        recentColors?.DeselectColor();
        pinnedColors?.DeselectColor();
        // With a single part, partTitles is empty and the title is left untouched.
        if (partTitleText != null && idx < partTitles.Count)
        {
            partTitleText.Text = partTitles[idx];
        }
        UpdatePartChipRings();
        // Both branches load the same colour. The only difference is whether setColor hears about
        // it.
        if (SelectingPartReportsColor)
        {
            UpdateAllColors(colorPaletteList[idx].Color);
        }
        else
        {
            WithoutReport(() => UpdateAllColors(colorPaletteList[idx].Color));
        }
    }

    /// <summary>
    /// Off by default. It is read only when a part swatch is clicked.
    /// </summary>
    public bool SwatchKeepsOpacity { get; set; }

    /// <summary>
    /// Brings one part's colour into the picker and onto its chip without reporting it back through setColor.
    /// </summary>
    public void ShowColor(string key, SKColor color)
    {
        // An unknown key is ignored.
        var index = colorPaletteList.FindIndex(list => list.keyName == key);
        if (index < 0)
        {
            return;
        }

        var shown = new Color(color.Alpha, color.Red, color.Green, color.Blue);
        if (index == selectedColorPaletteIndex)
        {
            // The selected part needs the full update, which moves the controls, boxes, stored
            // colour and chip, but setColor is silenced.
            WithoutReport(() => UpdateAllColors(shown));
        }
        else
        {
            // A non-selected part only stores its colour and recolours its own chip: UpdateAllColors() would
            // recolour the selected chip instead.
            colorPaletteList[index].Color = shown;
            // Without chips, as with a single part, only the stored colour changes.
            if (index < partChips.Count)
            {
                partChips[index].Background = new SolidColorBrush(shown);
                if (partChips[index].Child is Shapes.Path glyph)
                {
                    ApplyGlyphContrast(glyph, shown);
                }
            }
        }
    }

    /// <summary>
    /// Runs show with setColor silenced, so a programmatic colour change is not reported.
    /// </summary>
    private void WithoutReport(Action show)
    {
        // The finally block puts the callback back even when show throws. Nested calls each save
        // and restore their own previous callback.
        var prev = setColor;
        setColor = (s, c) => { };
        try
        {
            show();
        }
        finally
        {
            setColor = prev;
        }
    }

    /// <summary>
    /// The chip being recoloured carries the selection ring.
    /// </summary>
    private void UpdatePartChipRings()
    {
        // Only the chip at selectedColorPaletteIndex gets the green ring, and every other chip is
        // reset to transparent.
        for (int i = 0; i < partChips.Count; i++)
        {
            partChips[i].BorderBrush = i == selectedColorPaletteIndex ? new SolidColorBrush(Color.FromRgb(0, 107, 60), 1) : Brushes.Transparent;
        }
    }

    /// <summary>
    /// Twelve colours, shared by every part palette that UpdateList builds.
    /// </summary>
    public static readonly Color[] Palette = new Color[] { Colors.White, Colors.Black, Color.FromRgb(192, 0, 0), Colors.Red, Colors.Orange, Colors.Yellow, Color.FromRgb(146, 208, 80), Color.FromRgb(0, 176, 80), Colors.SkyBlue, Colors.Blue, Color.FromRgb(0, 32, 96), Colors.Purple };

};
