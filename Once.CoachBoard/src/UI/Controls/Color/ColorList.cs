/*
 * Draws a selectable palette of rounded-square colour swatches with Skia, laid out in at most two
 * rows, together with a title row whose side markers and text colour show whether the list is
 * selected. When control colours are enabled, two extra swatches follow the palette: a
 * checkerboard "transparent" swatch and a "custom colour" swatch with a plus sign. SetColorPalette
 * builds one path per swatch into colorShape and the matching colours into skcolorList. Pointer
 * events hit-test those paths to update highlightIndex and selectedColorIndex and then repaint.
 * The Color property converts between selectedColorIndex and a colour in both directions.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Skia;
using SkiaSharp;

namespace Once.CoachBoard.UI.Controls.Color;

public class ColorList : UserControl
{
    /// <summary>
    /// SVG path geometry that is parsed for both selection marker images; the marker brush colour,
    /// not this shape, decides whether a marker shows.
    /// </summary>
    private string selectedGlyphicon =
        "M12.978,1.594C15.288,1.594 17.437,2.289 19.227,3.48C22.271,5.506 24.278,8.967 24.278,12.894C24.278,19.131 19.215,24.194 12.978,24.194C6.742,24.194 1.678,19.131 1.678,12.894C1.678,6.657 6.742,1.594 12.978,1.594Z";
    /// <summary>
    /// Applied as the palette Viewbox MaxHeight, both when the Viewbox is created and on each later
    /// set.
    /// </summary>
    private double maximumColorPalettePanelSize = 200;
    private Grid mainPanel;

    private StackPanel horizontalTitlePanel;
    private Image selectedLeft;
    private Image selectedRight;

    private TextBlock titleTextBlock;

    /// <summary>
    /// Gap around each swatch; a grid cell is (baseShapeRadius + margine) * 2, which is 76 px with
    /// the defaults.
    /// </summary>
    private int margine = 8;
    private Viewbox colorPaletteViewbox;
    private SkiaCanvas colorDraw;

    /// <summary>
    /// Ring colours are chosen per swatch by GetRingColor and read in PaintColor; a change shows on
    /// the next repaint, because setting one does not request a repaint.
    /// </summary>
    public SKColor SelectedHighlightColorRing = SKColors.Cyan;
    public SKColor SelectedColorRing = SKColors.Blue;
    public SKColor HighlightColor = SKColors.White;
    public SKColor ColorRing = SKColors.Gray;
    public int ColorRingSize = 10;

    public double MaximumColorPalettePanelSize
    {
        get { return maximumColorPalettePanelSize; }
        set
        {
            maximumColorPalettePanelSize = value;
            colorPaletteViewbox.MaxHeight = maximumColorPalettePanelSize;
        }
    }

    /// <summary>
    /// Measures the title panel on every read, against a fixed 300 by 300 constraint.
    /// </summary>
    public double TitleWidth
    {
        get
        {
            horizontalTitlePanel.Measure(new Size(300, 300));
            return horizontalTitlePanel.DesiredSize.Width;
        }
    }

    /// <summary>
    /// Half the side of a swatch square, so swatches are 60 px wide; -1 in the two index fields
    /// means no swatch.
    /// </summary>
    int baseShapeRadius = 30;
    int highlightIndex = -1;
    int selectedColorIndex = -1;

    bool circleSelectedHighlight = true;

    public bool ContainsPoint { get; private set; }

    public string keyName;

    bool isSelected = false;

    public bool IsSelected
    {
        get { return isSelected; }
        // The DrawingImage below is shared by both markers and is filled with selectedColor only
        // while selected, otherwise Transparent. The property setters below reassign IsSelected to
        // reapply these brushes.
        set
        {
            isSelected = value;
            var svgColor = new DrawingImage
            {
                Drawing = new GeometryDrawing
                {
                    Brush = new SolidColorBrush(isSelected ? selectedColor : Colors.Transparent),
                    Geometry = StreamGeometry.Parse(selectedGlyphicon)
                }
            };
            selectedLeft.Source = svgColor;
            // The title uses selectedColor only when text highlighting is on and the list is
            // selected; otherwise it uses defaultLabelColor.
            titleTextBlock.Foreground =
                new SolidColorBrush(TextColorSelectedHighlight && isSelected ? selectedColor : defaultLabelColor);
            selectedRight.Source = svgColor;
        }
    }

    bool textColorSelectedHighlight = true;

    public bool CircleSelectedHighlight
    {
        get { return circleSelectedHighlight; }
        set
        {
            circleSelectedHighlight = value;
            selectedLeft.IsVisible = circleSelectedHighlight;
            selectedRight.IsVisible = circleSelectedHighlight;
            // With the markers hidden, the title gets its own margin in place of the spacing the
            // markers provided.
            titleTextBlock.Margin = circleSelectedHighlight ? new Thickness(0) : new Thickness(5, 0, 8, 0);
        }
    }

    public bool TextColorSelectedHighlight
    {
        get { return textColorSelectedHighlight; }
        set
        {
            textColorSelectedHighlight = value;
            IsSelected = isSelected;
        }
    }

    Avalonia.Media.Color selectedColor = Avalonia.Media.Colors.Red;

    public Avalonia.Media.Color SelectedColor
    {
        get { return selectedColor; }
        set
        {
            selectedColor = value;
            IsSelected = isSelected;
        }
    }

    Avalonia.Media.Color defaultLabelColor = Avalonia.Media.Colors.Black;

    public Avalonia.Media.Color DefaultLabelColor
    {
        get { return defaultLabelColor; }
        set
        {
            defaultLabelColor = value;
            IsSelected = isSelected;
        }
    }

    SKPath[] colorShape;
    SKColor[] skcolorList;

    SKPath transparentLine;
    SKPath transparentDecoration;
    SKPath customColorDecoration;

    private bool hasControlColors = false;

    private const byte shadeOfGray = 229;

    /// <summary>
    /// Maps the index back to a colour: -1 gives Black, palette indices give their colour, and with
    /// control colours index n gives Transparent and n + 1 gives CustomColor. For example, with 3
    /// palette colours, index 3 is Transparent and 4 is the custom colour.
    /// </summary>
    public Avalonia.Media.Color Color
    {
        get
        {
            if (selectedColorIndex <= -1)
                return Avalonia.Media.Colors.Black;
            // Rebuilds the colour with alpha forced to 255, so a translucent palette entry is
            // reported as opaque.
            if (selectedColorIndex < skcolorList.Length)
                return new Avalonia.Media.Color(255, skcolorList[selectedColorIndex].Red, skcolorList[selectedColorIndex].Green,
                    skcolorList[selectedColorIndex].Blue);
            if (hasControlColors)
            {
                if (selectedColorIndex == skcolorList.Length)
                    return Avalonia.Media.Colors.Transparent;
                if (selectedColorIndex == skcolorList.Length + 1)
                    return CustomColor;
            }

            // Reached when the index lies past the palette and there is no matching control slot.
            return Avalonia.Media.Colors.Blue;
        }
        set
        {
            // Compares full ARGB values against the stored palette, and the first match wins when
            // the palette has duplicates. If nothing matches and control colours are off, the
            // selection stays unchanged and nothing is repainted.
            SKColor getColor = new SKColor(value.ToUInt32());
            for (int x = 0; x < skcolorList.Length; x++)
            {
                if (getColor == skcolorList[x])
                {
                    selectedColorIndex = x;
                    colorDraw.InvalidateVisual();
                    return;
                }
            }

            if (hasControlColors)
            {
                if (value == Avalonia.Media.Colors.Transparent)
                {
                    selectedColorIndex = skcolorList.Length;
                    colorDraw.InvalidateVisual();
                    return;
                }

                // Any colour that is neither in the palette nor exactly Transparent becomes the
                // custom swatch's fill and is selected there.
                selectedColorIndex = skcolorList.Length + 1;
                CustomColor = value;
                colorDraw.InvalidateVisual();
            }
        }
    }

    Avalonia.Media.Color CustomColor = Avalonia.Media.Colors.Transparent;

    /// <summary>
    /// After this, Color returns Black until a new selection is made.
    /// </summary>
    public void DeselectColor()
    {
        selectedColorIndex = -1;
        colorDraw.InvalidateVisual();
    }

    /// <summary>
    /// Red diagonal stroke across the transparent swatch, drawn above its checkerboard.
    /// </summary>
    SKPaint transparentStrikeLine = new SKPaint()
    {
        StrokeWidth = 10f, Style = SKPaintStyle.Stroke, Color = SKColors.Red
    };

    /// <summary>
    /// Light grey fill for alternate checkerboard tiles; the white swatch fill shows through the
    /// tiles in between.
    /// </summary>
    SKPaint transparentSecondColorTileSquare = new SKPaint() { Style = SKPaintStyle.Fill, Color = new SKColor(shadeOfGray, shadeOfGray, shadeOfGray) };

    /// <summary>
    /// Checkerboard tile side; 60 / 10 gives 6 tiles per row and per column.
    /// </summary>
    int tileSquareSize = 10;

    /// <summary>
    /// AddList creates colorDraw through SetColorPalette, so the pointer handlers can only be
    /// attached after it runs.
    /// </summary>
    public ColorList(string titleName, Avalonia.Media.Color[] colorList, bool controlColors)
    {
        hasControlColors = controlColors;
        AddList(titleName, colorList);
        Content = mainPanel;
        Focusable = true;

        // One handler serves move, exit and press, so pressing and dragging with the left button
        // both select.
        colorDraw.PointerMoved += ColorDraw_PointerMoved;
        colorDraw.PointerExited += ColorDraw_PointerMoved;
        colorDraw.PointerPressed += ColorDraw_PointerMoved;
    }

    /// <summary>
    /// Clears the highlight when the pointer has left the canvas. Otherwise it hit-tests the
    /// position, updates the highlight, selects on a left-button hit and repaints only when
    /// something changed.
    /// </summary>
    private void ColorDraw_PointerMoved(object? sender, PointerEventArgs e)
    {
        int colorIndex;
        if (!colorDraw.IsPointerOver)
        {
            colorIndex = -1;
            ContainsPoint = false;
            // When the highlight is already -1, execution falls through to the hit test below.
            if (colorIndex != highlightIndex)
            {
                highlightIndex = colorIndex;
                colorDraw.InvalidateVisual();
                return;
            }
        }

        var position = e.GetPosition(colorDraw);

        var currentPoint = e.GetCurrentPoint(colorDraw);
        var cx = currentPoint.Position.X;
        var cy = currentPoint.Position.Y;

        // Positions are taken relative to colorDraw, the same space the swatch paths are built in.
        colorIndex = GetColorIndexFromPosition(currentPoint.Position);
        if (highlightIndex != -1)
        {
            ContainsPoint = true;
        }
        else
        {
            ContainsPoint = false;
        }


        bool paint = false;
        if (colorIndex != highlightIndex)
        {
            highlightIndex = colorIndex;
            paint = true;
        }

        // Selection changes only when the left button is down over a swatch other than the current
        // one.
        if (currentPoint.Properties.IsLeftButtonPressed && selectedColorIndex != colorIndex && colorIndex != -1)
        {
            selectedColorIndex = colorIndex;
            paint = true;
        }

        // Fires on every press and every left-button move over the custom swatch, even when it is
        // already selected.
        if (currentPoint.Properties.IsLeftButtonPressed && hasControlColors && colorIndex == skcolorList.Length + 1)
        {
            CustomColorSelected?.Invoke(this, EventArgs.Empty);
        }

        if (paint)
        {
            colorDraw.InvalidateVisual();
        }
    }

    public event EventHandler? CustomColorSelected;

    /// <summary>
    /// Tests palette paths first, where the first hit wins, then the transparent swatch and then
    /// the custom swatch. Returns -1 when no path contains the point.
    /// </summary>
    private int GetColorIndexFromPosition(Avalonia.Point cursorLocation)
    {
        int colorIndex = -1;
        for (int x = 0; x < skcolorList.Length; x++)
        {
            if (colorShape[x].Contains((float)cursorLocation.X, (float)cursorLocation.Y))
            {
                colorIndex = x;
                break;
            }
        }

        if (hasControlColors)
        {
            if (colorIndex == -1)
            {
                // Relies on colorShape holding n + 2 paths, which SetColorPalette guarantees
                // whenever hasControlColors is set.
                if (colorShape[skcolorList.Length].Contains((float)cursorLocation.X, (float)cursorLocation.Y))
                {
                    colorIndex = skcolorList.Length;
                }
                else if (colorShape[skcolorList.Length + 1].Contains((float)cursorLocation.X, (float)cursorLocation.Y))
                {
                    colorIndex = skcolorList.Length + 1;
                }
            }
        }

        return colorIndex;
    }

    /// <summary>
    /// Reuses the existing canvas and rebuilds the paths, colours and canvas size.
    /// selectedColorIndex and highlightIndex keep their values.
    /// </summary>
    public void SetColorPalette(Avalonia.Media.Color[] colorList)
    {
        if (colorDraw == null)
            colorDraw = new SkiaCanvas();

        colorShape = new SKPath[colorList.Length + (hasControlColors ? 2 : 0)];
        SKPath baseShape = new SKPath();
        // Side of one grid cell: (30 + 8) * 2 = 76.
        float shapeSize = (baseShapeRadius + margine) * 2;

        // Determine how many columns are needed to fit all elements into two rows.
        int totalItems = colorShape.Length;
        // Example: 7 colours plus 2 control swatches make 9 items, giving ceil(4.5) = 5 columns
        // and (9 + 4) / 5 = 2 rows. With no items, columns is forced to 1 and rows is 0.
        int columns = (int)Math.Ceiling(totalItems / 2f);

        // Ensure at least one column.
        if (columns < 1) columns = 1;

        // Calculate number of rows based on the number of columns.
        int rows = (totalItems + columns - 1) / columns;

        // A 60 by 60 rounded square centred on the origin with corner radius 10, which is copied
        // into every cell.
        baseShape.AddRoundRect(new SKRoundRect(new SKRect( -baseShapeRadius,-baseShapeRadius, baseShapeRadius, baseShapeRadius), 10), SKPathDirection.Clockwise);

        // Build each element’s shape and position it in the grid.
        for (int i = 0; i < colorShape.Length; i++)
        {
            // Determine column and row indices for this element
            int col = i % columns;
            int row = i / columns;

            // Compute the offset of this shape's cell
            float posX = shapeSize * col;
            float posY = shapeSize * row;

            // Add the primary shape at the computed position
            colorShape[i] = new SKPath();
            // Centres the copy in its cell; for i = 6 with 5 columns (column 1, row 1), the centre
            // is (38 + 76, 38 + 76) = (114, 114).
            colorShape[i].AddPath(baseShape, margine + baseShapeRadius + posX, baseShapeRadius + margine + posY, SKPathAddMode.Append);

            // If 'controlColors' is true, the last two elements are special.
            // They get a transparency decoration and a plus respectively, at the same computed position.
            if (hasControlColors)
            {
                // For the second-to-last index, build a strike line and the inner tiles
                if (i == colorShape.Length - 2)
                {
                    // A diagonal from the swatch's bottom-left corner to its top-right corner,
                    // built at the origin and then offset to the swatch's top-left corner.
                    SKPath ln = new SKPath();
                    ln.MoveTo(0, baseShapeRadius*2);
                    ln.LineTo(baseShapeRadius*2, 0);

                    transparentLine = new SKPath();
                    transparentLine.AddPath(ln, margine + posX, margine + posY, SKPathAddMode.Append);
                    
                    ln = new SKPath();
                    for (int x = 0; x < baseShapeRadius*2/tileSquareSize; x++)
                    {
                        for(int y = 0; y < baseShapeRadius*2/tileSquareSize ; y++){
                            // With 6 tiles per side, x + y * 5 has the same parity as x + y, so
                            // the filled tiles alternate in a checkerboard; for example (0,0) and
                            // (1,1) are filled and (1,0) is not.
                            if((x+y*(baseShapeRadius*2/tileSquareSize-1))%2 == 0){
                                int xOffset = tileSquareSize * x;
                                int yOffset = tileSquareSize* y;
                                var rect = new SKRect(xOffset, yOffset, xOffset + tileSquareSize, yOffset + tileSquareSize);
                                ln.AddRect(rect);
                            }
                        }
                    }
                    
                    transparentDecoration = new SKPath();
                    transparentDecoration.AddPath(ln, margine + posX, margine + posY, SKPathAddMode.Append);
                }

                // For the last index, draw a plus sign
                if (i == colorShape.Length - 1)
                {
                    SKPath ln = new SKPath();
                   
                    int length = 10;

                    // Two 20 px strokes crossing at the swatch centre (30, 30), measured from the
                    // swatch corner.
                    ln.MoveTo(baseShapeRadius+length, baseShapeRadius);
                    ln.LineTo(baseShapeRadius-length, baseShapeRadius);

                    ln.MoveTo(baseShapeRadius, baseShapeRadius+length);
                    ln.LineTo(baseShapeRadius, baseShapeRadius-length);

                    customColorDecoration = new SKPath();
                    customColorDecoration.AddPath(ln, margine + posX, margine + posY, SKPathAddMode.Append);
                }
            }
        }

        // Store the colors
        skcolorList = new SKColor[colorList.Length];
        for (int j = 0; j < colorList.Length; j++)
        {
            skcolorList[j] = new SKColor(colorList[j].ToUInt32());
        }

        // Set the size of the canvas to fit the grid exactly
        colorDraw.Width = shapeSize * columns;
        colorDraw.Height = shapeSize * rows;

        // Assign the drawing action
        colorDraw.RenderToCanvas = PaintColor;
    }


    /// <summary>
    /// Builds the title row and palette; SetColorPalette must run before colorDraw is put in the
    /// viewbox.
    /// </summary>
    private void AddList(string titleName, Avalonia.Media.Color[] colorList)
    {
        horizontalTitlePanel = new StackPanel();
        horizontalTitlePanel.Background = Brushes.Transparent;
        horizontalTitlePanel.Orientation = Orientation.Horizontal;
        Grid.SetRow(horizontalTitlePanel, 0);
        Grid.SetColumn(horizontalTitlePanel, 0);

        titleTextBlock = new TextBlock();
        titleTextBlock.Text = titleName;
        titleTextBlock.VerticalAlignment = VerticalAlignment.Center;

        // Pressing the title also counts as a hit for ContainsPoint.
        horizontalTitlePanel.PointerPressed += (s,e) =>
        {
            ContainsPoint = true;
        };

        // Both markers start transparent and stay that way until IsSelected is set to true.
        var svgColor = new DrawingImage
        {
            Drawing = new GeometryDrawing
            {
                Brush = new SolidColorBrush(Colors.Transparent),
                Geometry = StreamGeometry.Parse(selectedGlyphicon)
            }
        };
        float iconScale = 10;
        selectedLeft = new Image();
        selectedLeft.Source = svgColor;
        selectedLeft.Width = iconScale;
        selectedLeft.Height = iconScale;
        selectedLeft.VerticalAlignment = VerticalAlignment.Center;
        selectedLeft.IsVisible = true;
        selectedLeft.Margin = new Thickness(0, 0, 5, 0);

        selectedRight = new Image();
        selectedRight.Source = svgColor;
        selectedRight.Width = iconScale;
        selectedRight.Height = iconScale;
        selectedRight.VerticalAlignment = VerticalAlignment.Center;
        selectedRight.IsVisible = true;
        selectedRight.Margin = new Thickness(5, 0);

        horizontalTitlePanel.Children.Add(selectedLeft);
        horizontalTitlePanel.Children.Add(titleTextBlock);
        horizontalTitlePanel.Children.Add(selectedRight);

        mainPanel = new Grid();
        // Row 0 is sized to its content and row 1 takes the remaining height for the palette.
        mainPanel.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
        mainPanel.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
        mainPanel.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
        mainPanel.Background = Brushes.Transparent;

        colorPaletteViewbox = new Viewbox()
        {
            MaxHeight = MaximumColorPalettePanelSize, HorizontalAlignment = HorizontalAlignment.Left
        };
        mainPanel.Children.Add(colorPaletteViewbox);

        SetColorPalette(colorList);

        colorPaletteViewbox.Child = colorDraw;
        Grid.SetRow(colorPaletteViewbox, 1);
    }

    /// <summary>
    /// Vertical mode places the palette in row 1 across a single column, aligned left. Horizontal
    /// mode adds a fixed column `width` px wide and places the palette right-aligned in row 0,
    /// column 1.
    /// </summary>
    public void AlignTitle(bool isTitleHorizontal, double width)
    {
        if (!isTitleHorizontal)
        {
            mainPanel.ColumnDefinitions.Clear();
            mainPanel.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            colorPaletteViewbox.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetRow(colorPaletteViewbox, 1);
            Grid.SetColumn(colorPaletteViewbox, 0);
        }
        else
        {
            mainPanel.ColumnDefinitions.Clear();
            mainPanel.ColumnDefinitions.Add(new ColumnDefinition(width, GridUnitType.Pixel));
            mainPanel.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            colorPaletteViewbox.HorizontalAlignment = HorizontalAlignment.Right;
            Grid.SetRow(colorPaletteViewbox, 0);
            Grid.SetColumn(colorPaletteViewbox, 1);
        }
    }

    /// <summary>
    /// Each swatch is stroked first and filled second on the same path. The fill covers the inner
    /// half of the centred stroke, so with ColorRingSize 10 a 5 px ring stays visible outside the
    /// square.
    /// </summary>
    private void PaintColor(SKCanvas canvas)
    {
        SKPaint ringPaintStrokePaint = new SKPaint()
        {
            StrokeWidth = ColorRingSize, Style = SKPaintStyle.Stroke, Color = ColorRing, IsAntialias = true
        };


        SKPaint paint = new SKPaint() { Style = SKPaintStyle.Fill, IsAntialias = true };
        for (int x = 0; x < skcolorList.Length; x++)
        {
            paint.Color = skcolorList[x];
            ringPaintStrokePaint.Color = GetRingColor(x);
            canvas.DrawPath(colorShape[x], ringPaintStrokePaint);
            canvas.DrawPath(colorShape[x], paint);
        }

        if (hasControlColors)
        {
            // The transparent swatch is filled white beneath its grey tiles.
            paint.Color = SKColors.White;

            // The clip keeps the checkerboard and strike line inside the rounded swatch; Restore
            // removes the clip before the custom swatch is drawn.
            canvas.Save();
            ringPaintStrokePaint.Color = GetRingColor(skcolorList.Length);
            canvas.DrawPath(colorShape[skcolorList.Length], ringPaintStrokePaint);
            canvas.DrawPath(colorShape[skcolorList.Length], paint);
            canvas.ClipPath(colorShape[skcolorList.Length], SKClipOperation.Intersect);
            canvas.DrawPath(transparentDecoration, transparentSecondColorTileSquare);
            canvas.DrawPath(transparentLine, transparentStrikeLine);
            canvas.Restore();

            SKPaint plusDecorationPaint = new SKPaint()
                { StrokeWidth = 3f,
                    Style = SKPaintStyle.Stroke, Color = SKColors.Gray };



            // Filled with CustomColor, which starts as Transparent, so until then only the ring
            // and the plus sign show.
            paint.Color = new SKColor(CustomColor.ToUInt32());
            ringPaintStrokePaint.Color = GetRingColor(skcolorList.Length + 1);
            canvas.DrawPath(colorShape[skcolorList.Length + 1], ringPaintStrokePaint);
            canvas.DrawPath(colorShape[skcolorList.Length + 1], paint);
            canvas.DrawPath(customColorDecoration, plusDecorationPaint);
        }
    }

    /// <summary>
    /// Priority order: selected and highlighted, then selected, then highlighted, then the default
    /// ring colour.
    /// </summary>
    private SKColor GetRingColor(int index)
    {
        if (index == selectedColorIndex && index == highlightIndex)
        {
            return SelectedHighlightColorRing;
        }

        if (index == selectedColorIndex)
        {
            return SelectedColorRing;
        }

        if (index == highlightIndex)
        {
            return HighlightColor;
        }

        return ColorRing;
    }
}
