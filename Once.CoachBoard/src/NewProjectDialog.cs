/*
 * Builds the controls of a new-project dialog as static factory methods. Each method returns a
 * grid, panel or button that the caller places in its own layout. Nearly every control is wired by
 * binding path to properties of the inherited DataContext. The click handlers and the colour popup
 * act only when that DataContext is a NewProjectDialogViewModel. Selection state lives in the view
 * model: tiles and radio buttons show it through converters that compare a bound value with their
 * own key, and on a click they write the key back or set a view-model property. Field thumbnails
 * are decoded once per key and kept in a static cache shared by every tile.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Once.VideoAnalyser.Localization;

namespace Once.CoachBoard;

public class NewProjectDialog : UserControl
{
	/// <summary>
	/// Same value as the literal 36 that BuildBackgroundSwatchRow uses for compact swatches.
	/// </summary>
	public const double CompactSwatchSize = 36;
	/// <summary>
	/// Opacity that LockWhenFieldMapped applies while IsFieldEditable is false.
	/// </summary>
	private const double LockedOpacity = 0.4;

	/// <summary>
	/// Creates one grid per sport and stacks all of them in the single cell of one container. Each
	/// grid is visible only while its own IsXxxSelected flag is true, so switching sports flips
	/// visibility instead of rebuilding tiles. The container as a whole follows
	/// VisibilityFieldButtons. The out array keeps the table order below, football first and flag
	/// football last.
	/// </summary>
	public static Grid BuildSportFieldsContainer(out Grid[] sportGrids, bool compact = false)
	{
		var container = new Grid();
		container.Bind(IsVisibleProperty, new Binding("VisibilityFieldButtons"));

		var btnWidth = 184;
		var specialButtonWidth = 128;

		// For sport index n, the six tile keys are n0..n5, passed as top row n0, n1, n4 and bottom
		// row n5, n2, n3. For example, index 3 gives "30","31","34" over "35","32","33". These
		// strings serve both as SelectedField values and as resource keys for the thumbnail paths.
		var sportPlacements = new (string bindingName, System.Func<Grid> buildContent)[]
		{
			("IsFootballSelected",
			 () => BuildGenericSportGrid("00","01","04","05","02","03",btnWidth,specialButtonWidth,164,164,164,172,compact)),
			("IsBasketSelected",
			 () => BuildGenericSportGrid("10","11","14","15","12","13",btnWidth,specialButtonWidth,164,164,164,172,compact)),
			("IsAmericanFootballSelected",
			 () => BuildGenericSportGrid("20","21","24","25","22","23",btnWidth,specialButtonWidth,164,164,164,172,compact)),
			("IsHandballSelected",
			 () => BuildGenericSportGrid("30","31","34","35","32","33",btnWidth,specialButtonWidth,164,164,164,172,compact)),
			("IsIceHockeySelected",
			 () => BuildGenericSportGrid("40","41","44","45","42","43",btnWidth,specialButtonWidth,164,164,164,172,compact)),
			("IsFieldHockeySelected",
			 () => BuildGenericSportGrid("50","51","54","55","52","53",btnWidth,specialButtonWidth,164,164,164,172,compact)),
			("IsFutsalSelected",
			 () => BuildGenericSportGrid("60","61","64","65","62","63",btnWidth,specialButtonWidth,164,164,164,172,compact)),
			("IsRugbySelected",
			 () => BuildGenericSportGrid("70","71","74","75","72","73",btnWidth,specialButtonWidth,164,164,164,172,compact)),
			("IsRollerHockeySelected",
			 () => BuildGenericSportGrid("80","81","84","85","82","83",btnWidth,specialButtonWidth,152,152,184,184,compact)),
			("IsPoloSelected",
			 () => BuildGenericSportGrid("90","91","94","95","92","93",btnWidth,specialButtonWidth,152,152,184,184,compact)),
			("IsAustralianFootballSelected",
			 () => BuildGenericSportGrid("100","101","104","105","102","103",btnWidth,specialButtonWidth,164,164,164,172,compact)),
			("IsGaelicFootballSelected",
			 () => BuildGenericSportGrid("110","111","114","115","112","113",btnWidth,specialButtonWidth,164,164,164,172,compact)),
			("IsFloorballSelected",
			 () => BuildGenericSportGrid("120","121","124","125","122","123",btnWidth,specialButtonWidth,164,164,164,172,compact)),
			("IsFlagFootballSelected",
			 () => BuildGenericSportGrid("130","131","134","135","132","133",btnWidth,specialButtonWidth,148,148,184,192,compact)),
		};

		var grids = new Grid[sportPlacements.Length];
		// The container has no row or column definitions, so every sport grid lands in the same
		// cell and only the visible one shows.
		for (int i = 0; i < sportPlacements.Length; i++)
		{
			grids[i] = BuildSportGrid(sportPlacements[i].bindingName, sportPlacements[i].buildContent);
			container.Children.Add(grids[i]);
		}

		sportGrids = grids;
		return container;
	}

	/// <summary>
	/// Wraps the sport's tiles in row 0 of a star-plus-auto grid. The builder runs here, once per
	/// sport, when the container is built.
	/// </summary>
	internal static Grid BuildSportGrid(string bindingName, System.Func<Grid> buildContent)
	{
		var grid = new Grid();
		// Starts hidden. The binding on the next line then drives visibility from the named
		// view-model flag.
		grid.IsVisible = false;
		grid.Bind(IsVisibleProperty, new Binding(bindingName));
		grid.RowDefinitions.Add(new RowDefinition(new GridLength(1, GridUnitType.Star)));
		grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
		var inner = buildContent();
		Grid.SetRow(inner, 0);
		grid.Children.Add(inner);
		return grid;
	}

	/// <summary>
	/// Parameter names encode row and column: cRC is the key and wRC the width of the tile in row
	/// R, column C. Every tile gets height 192.
	/// </summary>
	internal static Grid BuildGenericSportGrid(string c00, string c01, string c02,
		string c10, string c11, string c12,
		int w00 = 184, int w01 = 128, int w02 = 164,
		int w10 = 164, int w11 = 164, int w12 = 172,
		bool compact = false)
	{
		var grid = new Grid();
		grid.RowDefinitions.Add(new RowDefinition(new GridLength(1, GridUnitType.Star)));
		grid.RowDefinitions.Add(new RowDefinition(new GridLength(1, GridUnitType.Star)));

		AddSportButtonRowTo(grid, 0, (c00, w00, 192), (c01, w01, 192), (c02, w02, 192), compact);
		AddSportButtonRowTo(grid, 1, (c10, w10, 192), (c11, w11, 192), (c12, w12, 192), compact);

		return grid;
	}

	/// <summary>
	/// In compact mode the 8-pixel spacer columns push the three tiles to columns 0, 2 and 4. Only
	/// the top row gets an 8-pixel bottom margin, which forms the gap between the two rows.
	/// </summary>
	private static void AddSportButtonRowTo(Grid parent, int row,
		(string value, int width, int height) col0,
		(string value, int width, int height) col1,
		(string value, int width, int height) col2,
		bool compact)
	{
		// colStep: 1 in normal mode (equal *,*,*), 2 in compact (spacing columns interleaved)
		var rowGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitions(compact ? "*,8,*,8,*" : "*,*,*"),
			Margin = compact && row == 0 ? new Thickness(0, 0, 0, 8) : new Thickness(0),
		};
		// The row index picks one of the two star rows created in BuildGenericSportGrid.
		Grid.SetRow(rowGrid, row);

		int colStep = compact ? 2 : 1;

		AddSportButton(rowGrid, 0 * colStep, col0);
		AddSportButton(rowGrid, 1 * colStep, col1);
		AddSportButton(rowGrid, 2 * colStep, col2);

		parent.Children.Add(rowGrid);
	}

	/// <summary>
	/// Only the key from config reaches the tile. The two-way binding makes the tiles act like a
	/// radio group: a tile is checked when SelectedField equals its key, and checking it writes
	/// that key back. Unchecking returns DoNothing, so the tile that loses selection never clears
	/// SelectedField.
	/// </summary>
	private static void AddSportButton(Grid parent, int column, (string value, int width, int height) config)
	{
		var btn = new FieldTile(config.value);
		btn.Bind(FieldTile.IsCheckedProperty, new Binding("SelectedField")
		{
			Mode = BindingMode.TwoWay,
			Converter = new OptionToBooleanConverter(config.value)
		});
		Grid.SetColumn(btn, column);
		parent.Children.Add(btn);
	}

	/// <summary>
	/// The field-pattern row shows a label followed by two radio buttons that write "mown" or
	/// "flat" into FieldPattern. It is shown only while IsFieldPatternRowVisible is true. The
	/// second option sits 16 pixels (compact) or 24 pixels to the right of the first.
	/// </summary>
	public static Grid BuildFieldPatternRow(int row, bool compact = false)
	{
		var fieldPatternRow = new Grid { Margin = compact ? new Thickness(0) : new Thickness(15, 5, 15, 5) };
		fieldPatternRow.ColumnDefinitions = new ColumnDefinitions("Auto,Auto");
		Grid.SetRow(fieldPatternRow, row);
		fieldPatternRow.Bind(IsVisibleProperty, new Binding("IsFieldPatternRowVisible"));

		var fieldPatternLabel = new TextBlock
		{
			Text = Labels.GetLabel("EditTrainingDialog_FieldPattern_Title"),
			Foreground = compact ? ThemeBrush("OnceColor-GreyLight") : Brushes.LightGray,
			TextWrapping = TextWrapping.NoWrap,
			FontSize = compact ? 12 : 16,
			VerticalAlignment = VerticalAlignment.Center,
			Margin = new Thickness(0, 0, 16, 0)
		};
		fieldPatternRow.Children.Add(fieldPatternLabel);

		var optionsPanel = new Grid();
		Grid.SetColumn(optionsPanel, 1);
		optionsPanel.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
		optionsPanel.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

		AddFieldPatternOption(optionsPanel, 0, "EditTrainingDialog_FieldPattern_Mown", "mown", 0, compact);
		AddFieldPatternOption(optionsPanel, 1, "EditTrainingDialog_FieldPattern_Flat", "flat", compact ? 16 : 24, compact);

		fieldPatternRow.Children.Add(optionsPanel);
		return fieldPatternRow;
	}

	private static void AddFieldPatternOption(Grid parent, int column, string labelKey, string optionKey, int leftMargin, bool compact)
	{
		var option = new RadioButton
		{
			Margin = new Thickness(leftMargin, 0, 0, 0),
			VerticalAlignment = VerticalAlignment.Center,
			Content = new TextBlock
			{
				Text = Labels.GetLabel(labelKey),
				Foreground = Brushes.White,
				FontSize = compact ? 12 : 16
			}
		};
		// Same key-matching converter as the field tiles: FieldPattern "mown" checks the first
		// button, and checking "flat" writes "flat". A button being unchecked leaves FieldPattern
		// as it is.
		option.Bind(RadioButton.IsCheckedProperty, new Binding("FieldPattern")
		{
			Mode = BindingMode.TwoWay,
			Converter = new OptionToBooleanConverter(optionKey)
		});
		Grid.SetColumn(option, column);
		parent.Children.Add(option);
	}

	/// <summary>
	/// Both radios bind to the same boolean. "Shown" is checked while IsNoLinesFieldIsSelected is
	/// false and "Hidden" while it is true. The "Shown" radio is handed back through the out
	/// parameter.
	/// </summary>
	public static Grid BuildLinesOptions(out RadioButton shownRadio)
	{
		var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto") };

		shownRadio = AddLinesOption(grid, 0, "EditTrainingDialog_Lines_Shown", noLines: false, 0);
		AddLinesOption(grid, 1, "EditTrainingDialog_Lines_Hidden", noLines: true, 16);

		return grid;
	}

	private static RadioButton AddLinesOption(Grid parent, int column, string labelKey, bool noLines, int leftMargin)
	{
		var option = new RadioButton
		{
			Margin = new Thickness(leftMargin, 0, 0, 0),
			VerticalAlignment = VerticalAlignment.Center,
			Content = new TextBlock
			{
				Text = Labels.GetLabel(labelKey),
				Foreground = Brushes.White,
				FontSize = 12
			}
		};
		// Example: IsNoLinesFieldIsSelected = true makes Convert return true for the Hidden option
		// (true == true) and false for Shown (true == false). Checking Shown writes false back.
		option.Bind(RadioButton.IsCheckedProperty, new Binding("IsNoLinesFieldIsSelected")
		{
			Mode = BindingMode.TwoWay,
			Converter = new BooleanOptionConverter(noLines)
		});
		Grid.SetColumn(option, column);
		parent.Children.Add(option);
		return option;
	}

	/// <summary>
	/// Row 0 is a horizontal strip: one toggle per preset key, then the custom-colour swatch, then
	/// the image swatch. Row 1 holds a warning that shows while IsBackgroundContrastLow is true.
	/// Swatches are 36 pixels square in compact mode and 48 otherwise.
	/// </summary>
	public static Grid BuildBackgroundSwatchRow(bool compact = false)
	{
		var rowGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto") };

		var folderPanel = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			Spacing = compact ? 6 : 5,
			Margin = compact ? new Thickness(0) : new Thickness(15, 5, 0, 5)
		};

		var swatchSize = compact ? 36 : 48;

		// Preset buttons appear in the order of the view model's BackgroundPresetKeys.
		foreach (var key in NewProjectDialogViewModel.BackgroundPresetKeys)
			AddBackgroundTextureButton(folderPanel, key, swatchSize, swatchSize);

		folderPanel.Children.Add(BuildCustomColorSwatch(swatchSize));

		folderPanel.Children.Add(BuildBackgroundImageSwatch(swatchSize));

		rowGrid.Children.Add(folderPanel);

		var warning = new TextBlock
		{
			Text = Labels.GetLabel("EditTrainingDialog_Background_LowContrast"),
			Foreground = Application.Current?.FindResource("OnceColor-Orange") as IBrush,
			FontSize = compact ? 12 : 14,
			TextWrapping = TextWrapping.Wrap,
			Margin = compact ? new Thickness(0, 6, 0, 0) : new Thickness(15, 0, 0, 5)
		};
		Grid.SetRow(warning, 1);
		warning.Bind(IsVisibleProperty, new Binding("IsBackgroundContrastLow"));
		rowGrid.Children.Add(warning);

		return rowGrid;
	}

	/// <summary>
	/// Binds four properties to IsFieldEditable. While it is false, the control ignores the
	/// pointer, is skipped as a tab stop, keeps tab focus out of its children (mode None), and is
	/// dimmed to LockedOpacity. While it is true, it is fully opaque and tab navigation is
	/// Continue.
	/// </summary>
	public static void LockWhenFieldMapped(Control control)
	{
		var path = nameof(NewProjectDialogViewModel.IsFieldEditable);
		control.Bind(IsHitTestVisibleProperty, new Binding(path));
		control.Bind(KeyboardNavigation.IsTabStopProperty, new Binding(path));
		control.Bind(KeyboardNavigation.TabNavigationProperty,
			new Binding(path) { Converter = new FuncValueConverter<bool, KeyboardNavigationMode>(e => e ? KeyboardNavigationMode.Continue : KeyboardNavigationMode.None) });
		control.Bind(OpacityProperty,
			new Binding(path) { Converter = new FuncValueConverter<bool, double>(e => e ? 1 : LockedOpacity) });
	}

	public static Button BuildImportCustomFieldButton()
	{
		var btn = new Button
		{
			HorizontalAlignment = HorizontalAlignment.Right,
			VerticalAlignment = VerticalAlignment.Center,
			Content = "+ " + Labels.GetLabel("EditTrainingDialog_Import_Custom_Field"),
			FontSize = 12,
			Padding = new Thickness(6, 3),
			Background = Brushes.Transparent,
			BorderThickness = new Thickness(0),
			Foreground = ThemeBrush("OnceColor-Green"),
			Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand),
		};
		btn.Bind(Button.CommandProperty, new Binding("ImportCustomSportFieldCommand"));
		// A Binding with no path passes the DataContext itself as the command parameter.
		btn.Bind(Button.CommandParameterProperty, new Binding());
		ToolTip.SetTip(btn, Labels.GetLabel("EditTrainingDialog_ImageSizeHint"));
		return btn;
	}

	/// <summary>
	/// The checked look is one-way from BackgroundSelectionKey, so the button shows as selected
	/// only once that key equals its own. A press only sets BackgroundTexture on the view model; it
	/// does nothing when the DataContext is not a NewProjectDialogViewModel.
	/// </summary>
	internal static void AddBackgroundTextureButton(Panel parent, string key, int width, int height)
	{
		var btn = new TextureToggleButton(key, width, height);
		btn.Bind(TextureToggleButton.IsCheckedProperty, new Binding("BackgroundSelectionKey")
		{
			Mode = BindingMode.OneWay,
			Converter = new OptionToBooleanConverter(key)
		});
		btn.Pressed += (_, _) =>
		{
			if (btn.DataContext is NewProjectDialogViewModel vm)
				vm.BackgroundTexture = key;
		};
		parent.Children.Add(btn);
	}

	/// <summary>
	/// Tile that shows a field thumbnail. A click sets IsChecked, which the two-way binding turns
	/// into a SelectedField write. Hover and checked state are both redrawn by UpdateLook, and the
	/// thumbnail is loaded on first measure.
	/// </summary>
	internal sealed class FieldTile : Border
	{
		private const double TileHeight = 110;
		public static readonly StyledProperty<bool> IsCheckedProperty =
			AvaloniaProperty.Register<FieldTile, bool>(nameof(IsChecked));
		/// <summary>
		/// Semi-transparent green fill for the selected tile, with alpha 28 of 255.
		/// </summary>
		private static readonly IBrush SelectedBackground =
			new SolidColorBrush(Avalonia.Media.Color.FromArgb(28, 35, 209, 134));
		/// <summary>
		/// Static cache shared by all tiles and keyed by field key. It also stores null for keys
		/// whose load failed or had no resource, so those keys are not retried.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<string, IImage?> Thumbnails = new();

		public bool IsChecked
		{
			get => GetValue(IsCheckedProperty);
			set => SetValue(IsCheckedProperty, value);
		}

		private bool isPointerOver;
		private readonly string key;
		private readonly Image image;
		private bool thumbnailRequested;

		public FieldTile(string key)
		{
			this.key = key;
			Height = TileHeight;
			CornerRadius = new CornerRadius(6);
			Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand);
			image = new Image { Stretch = Stretch.Uniform };
			Child = image;
			// A click only ever sets true and marks the event handled. The tile becomes unchecked
			// only when the binding reports that SelectedField changed to another key.
			PointerPressed += (_, e) => { IsChecked = true; e.Handled = true; };
			PointerEntered += (_, _) => { isPointerOver = true; UpdateLook(); };
			PointerExited += (_, _) => { isPointerOver = false; UpdateLook(); };
			UpdateLook();
		}

		protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
		{
			base.OnPropertyChanged(change);
			if (change.Property == IsCheckedProperty)
				UpdateLook();
		}

		/// <summary>
		/// Defers decoding to the first measure. Tiles inside hidden sport grids are not measured,
		/// so they load nothing until their sport is shown. The flag makes the load happen once per
		/// tile.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			if (!this.thumbnailRequested)
			{
				this.thumbnailRequested = true;
				this.image.Source = LoadThumbnail(this.key);
			}
			return base.MeasureOverride(availableSize);
		}

		/// <summary>
		/// The checked border grows from 1 to 2 pixels while the padding shrinks by 1, so the image
		/// does not move: 1 + 10 = 2 + 9 horizontally and 1 + 8 = 2 + 7 vertically.
		/// </summary>
		private void UpdateLook()
		{
			BorderThickness = new Thickness(IsChecked ? 2 : 1);
			Padding = IsChecked ? new Thickness(9, 7) : new Thickness(10, 8);
			BorderBrush = IsChecked
				? TextureToggleButton.CheckedBorder
				: ThemeBrush(isPointerOver ? "OnceColor-GreyMediumLight" : "OnceColor-GreyInputBackground");
			Background = IsChecked
				? SelectedBackground
				: ThemeBrush(isPointerOver ? "OnceColor-GreyMedium" : "OnceColor-GreyDark");
		}

		/// <summary>
		/// Looks up the key as an application resource that must be a string asset URI. It decodes
		/// the asset with SkiaSharp, wraps the pixels in an Avalonia Bitmap, and crops it to the
		/// non-transparent area. Any exception during loading gives null, and the result is cached
		/// either way.
		/// </summary>
		private static IImage? LoadThumbnail(string key)
		{
			if (Thumbnails.TryGetValue(key, out var image)) return image;
			IImage? result = null;
			if (Application.Current?.FindResource(key) is string path)
			{
				try
				{
					using var stream = Avalonia.Platform.AssetLoader.Open(new System.Uri(path));
					using var codec = SkiaSharp.SKCodec.Create(stream);
					// Forces 32-bit BGRA premultiplied pixels, so the alpha byte sits at offset 3
					// of every pixel as VisibleBounds expects, matching the PixelFormat given to
					// Bitmap.
					var info = new SkiaSharp.SKImageInfo(codec.Info.Width, codec.Info.Height, SkiaSharp.SKColorType.Bgra8888, SkiaSharp.SKAlphaType.Premul);
					using var src = SkiaSharp.SKBitmap.Decode(codec, info);
					result = new CroppedBitmap(new Bitmap(Avalonia.Platform.PixelFormat.Bgra8888, Avalonia.Platform.AlphaFormat.Premul, src.GetPixels(), new PixelSize(src.Width, src.Height), new Vector(96, 96), src.RowBytes), VisibleBounds(src));
				}
				catch (System.Exception)
				{
					result = null;
				}
			}
			Thumbnails[key] = result;
			return result;
		}

		/// <summary>
		/// Scans every pixel and keeps the smallest and largest x and y whose alpha is non-zero.
		/// Since y only grows, bottom is simply the last row with such a pixel. If no pixel
		/// qualifies, right stays -1 and the whole image is returned. Example: in a 10x10 image
		/// with visible pixels only at x 2..5 in rows 3..4, the result is (2, 3, 4, 2).
		/// </summary>
		private static PixelRect VisibleBounds(SkiaSharp.SKBitmap bitmap)
		{
			var pixels = bitmap.GetPixelSpan();
			int left = bitmap.Width, right = -1, top = bitmap.Height, bottom = -1;
			for (var y = 0; y < bitmap.Height; y++)
			{
				// Uses RowBytes rather than Width * 4 because rows can be padded.
				var row = y * bitmap.RowBytes;
				for (var x = 0; x < bitmap.Width; x++)
				{
					if (pixels[row + x * 4 + 3] == 0) continue;
					left = System.Math.Min(left, x);
					right = System.Math.Max(right, x);
					top = System.Math.Min(top, y);
					bottom = y;
				}
			}
			return right < 0 ? new PixelRect(0, 0, bitmap.Width, bitmap.Height) : new PixelRect(left, top, right - left + 1, bottom - top + 1);
		}
	}

	/// <summary>
	/// Preset background button whose face is drawn by a SkiaCanvas according to its texture key. A
	/// click only raises Pressed and leaves IsChecked untouched, because the checked state comes
	/// from the outside binding. The border is transparent at rest, grey on hover and green when
	/// checked.
	/// </summary>
	internal sealed class TextureToggleButton : Border
	{
		public static readonly StyledProperty<bool> IsCheckedProperty =
			AvaloniaProperty.Register<TextureToggleButton, bool>(nameof(IsChecked));

		/// <summary>
		/// Shared with FieldTile and the custom-colour and image swatches, so all selections use
		/// the same green.
		/// </summary>
		internal static readonly IBrush CheckedBorder =
			new SolidColorBrush(Avalonia.Media.Color.Parse("#23D186"));
		private static readonly IBrush HoverBorder =
			new SolidColorBrush(Avalonia.Media.Color.Parse("#A6ABAE"));

		public bool IsChecked
		{
			get => GetValue(IsCheckedProperty);
			set => SetValue(IsCheckedProperty, value);
		}

		public event System.EventHandler? Pressed;

		private readonly Once.CoachBoard.UI.Controls.Color.SkiaCanvas _preview = new()
		{
			HorizontalAlignment = HorizontalAlignment.Stretch,
			VerticalAlignment = VerticalAlignment.Stretch,
		};

		public TextureToggleButton(string textureKey, double width, double height)
		{
			Width = width;
			Height = height;
			CornerRadius = new CornerRadius(5);
			BorderThickness = new Thickness(2);
			BorderBrush = Avalonia.Media.Brushes.Transparent;
			Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand);
			ClipToBounds = true;

			// Keys starting with '#' draw a solid colour from the hex string. "grass",
			// "grass-legacy" and "wood" each call their own generator, and any other key draws
			// black.
			_preview.RenderToCanvas = canvas =>
			{
				if (textureKey.StartsWith('#'))
					UI.Helper.TextureGenerators.UniformColorField(canvas, textureKey);
				else if (textureKey == "grass")
					UI.Helper.TextureGenerators.DrawGrassField(canvas, "grass", 1337);
				else if (textureKey == "grass-legacy")
					UI.Helper.TextureGenerators.DrawGrassField(canvas, "grass-legacy", 1337);
				else if (textureKey == "wood")
					UI.Helper.TextureGenerators.GenerateWoodTexture(canvas, 32);
				else
					UI.Helper.TextureGenerators.UniformColorField(canvas, "#000000");
			};

			Child = _preview;

			PointerPressed += OnPointerPressed;
			PointerEntered += OnPointerEntered;
			PointerExited += OnPointerExited;
			UpdateBorder();
		}

		private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
		{
			Pressed?.Invoke(this, System.EventArgs.Empty);
			e.Handled = true;
		}

		private void OnPointerEntered(object? sender, PointerEventArgs e)
		{
			// The hover grey is skipped on a checked button, so the green border stays.
			if (!IsChecked)
				BorderBrush = HoverBorder;
		}

		private void OnPointerExited(object? sender, PointerEventArgs e)
		{
			// Restores the border for the current checked state instead of forcing it to
			// transparent.
			UpdateBorder();
		}

		protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
		{
			base.OnPropertyChanged(change);
			if (change.Property == IsCheckedProperty)
				UpdateBorder();
		}

		private void UpdateBorder()
		{
			BorderBrush = IsChecked ? CheckedBorder : Avalonia.Media.Brushes.Transparent;
		}
	}

	/// <summary>
	/// Builds a swatch that opens a popup with a color picker for a custom background color.
	/// </summary>
	private static Panel BuildCustomColorSwatch(double size)
	{
		// The icon shows only while CustomBackgroundColor is null. Once a colour is saved, the
		// colour fill takes its place visually.
		var wrench = new Avalonia.Controls.Shapes.Path
		{
			Data = Geometry.Parse("M6,0 C6,0 0,6.5 0,10 A6,6 0 0 0 12,10 C12,6.5 6,0 6,0 Z"),
			Fill = ThemeBrush("OnceColor-GreyInputForeground"),
			Width = 10,
			Height = 14,
			Stretch = Stretch.Uniform,
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center,
		};
		wrench.Bind(IsVisibleProperty, new Binding("CustomBackgroundColor")
		{
			Converter = global::Avalonia.Data.Converters.ObjectConverters.IsNull
		});

		// Inner color rect: fills tile when a custom color has been saved.
		var colorFill = new Border
		{
			Margin = new Thickness(5),
			CornerRadius = new CornerRadius(3),
		};
		// A null or unparsable hex string gives a transparent fill, so the tile looks empty.
		colorFill.Bind(Border.BackgroundProperty, new Binding("CustomBackgroundColor")
		{
			Converter = new global::Avalonia.Data.Converters.FuncValueConverter<string?, IBrush?>(hex =>
				hex != null && Avalonia.Media.Color.TryParse(hex, out var c)
					? (IBrush?)new SolidColorBrush(c)
					: Brushes.Transparent)
		});

		var tile = new Border
		{
			Width = size,
			Height = size,
			CornerRadius = new CornerRadius(5),
			BorderThickness = new Thickness(2),
			ClipToBounds = true,
			Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand),
			Child = new Panel { Children = { colorFill, wrench } },
		};
		AddSwatchHover(tile);
		// The border turns green only when BackgroundSelectionKey is exactly "custom-color".
		tile.Bind(Border.BorderBrushProperty, new Binding("BackgroundSelectionKey")
		{
			Converter = new Avalonia.Data.Converters.FuncValueConverter<string?, IBrush?>(key =>
				key == "custom-color"
					? TextureToggleButton.CheckedBorder
					: Brushes.Transparent)
		});

		ToolTip.SetTip(tile, Labels.GetLabel("EditTrainingDialog_Background_CustomColor"));

		// The popup anchors below the tile and closes when the user clicks outside it. It is
		// returned in the same Panel as the tile so that it joins the tree with it.
		var popup = new Popup
		{
			PlacementTarget = tile,
			Placement = PlacementMode.Bottom,
			IsLightDismissEnabled = true,
		};

		// Every press reopens the popup and seeds the picker again. The event is marked handled so
		// it goes no further.
		tile.PointerPressed += (_, e) =>
		{
			OpenCustomColorPopup(tile, popup);
			e.Handled = true;
		};

		return new Panel { Children = { tile, popup } };
	}

	private static Control BuildBackgroundImageSwatch(double size)
	{
		// The mountain icon sits under the preview canvas, which is the later child. It therefore
		// shows through only when the canvas draws nothing.
		var mountainPath = new Avalonia.Controls.Shapes.Path
		{
			Data = Geometry.Parse("M0,12 L5,5 L8,9 L11,6 L16,12 Z M12,0 A2,2 0 1 1 12,4 A2,2 0 1 1 12,0 Z"),
			Fill = ThemeBrush("OnceColor-GreyInputForeground"),
			Width = 16,
			Height = 12,
			Stretch = Stretch.Uniform,
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center,
		};

		// Preview fills the tile when an image is selected.
		string? previewSource = null;
		var preview = new Once.CoachBoard.UI.Controls.Color.SkiaCanvas();
		preview.RenderToCanvas = canvas =>
		{
			if (previewSource != null)
				UI.Helper.TextureGenerators.DrawImageBackground(canvas, previewSource,
					new SkiaSharp.SKRect(0, 0, (float)preview.Bounds.Width, (float)preview.Bounds.Height));
		};
		// Tag is used only as a bindable holder for BackgroundImageSource. Its changes are
		// observed below.
		preview.Bind(Control.TagProperty, new Binding("BackgroundImageSource"));
		// On each change, a non-string value becomes null, so the canvas draws nothing.
		// InvalidateVisual then forces a redraw with the new source.
		System.ObservableExtensions.Subscribe(preview.GetObservable(Control.TagProperty), tag =>
		{
			previewSource = tag as string;
			preview.InvalidateVisual();
		});

		var tile = new Border
		{
			Width = size,
			Height = size,
			CornerRadius = new CornerRadius(5),
			BorderThickness = new Thickness(2),
			ClipToBounds = true,
			Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand),
			Child = new Panel { Children = { mountainPath, preview } },
		};
		AddSwatchHover(tile);
		// The border turns green only when BackgroundSelectionKey is "image".
		tile.Bind(Border.BorderBrushProperty, new Binding("BackgroundSelectionKey")
		{
			Converter = new Avalonia.Data.Converters.FuncValueConverter<string?, IBrush?>(key =>
				key == "image"
					? TextureToggleButton.CheckedBorder
					: Brushes.Transparent)
		});

		ToolTip.SetTip(tile, Labels.GetLabel("EditTrainingDialog_Background_Image") + System.Environment.NewLine + Labels.GetLabel("EditTrainingDialog_ImageSizeHint"));

		// Runs ImportBackgroundImageCommand with a null parameter, but only when the tile's
		// DataContext is the view model. The event is handled either way.
		tile.PointerPressed += (_, e) =>
		{
			if (tile.DataContext is NewProjectDialogViewModel vm)
				vm.ImportBackgroundImageCommand.Execute(null);
			e.Handled = true;
		};

		return tile;
	}

	/// <summary>
	/// Does nothing unless the tile's DataContext is the view model. The picker is built once and
	/// then reused from the popup's Border child on later opens. It is 220 pixels wide, with the
	/// transparency slider and eye dropper hidden.
	/// </summary>
	private static void OpenCustomColorPopup(Control tile, Popup popup)
	{
		if (tile.DataContext is not NewProjectDialogViewModel vm) return;

		Once.CoachBoard.UI.Controls.Color.ColorControl picker;
		if (popup.Child is Border b && b.Child is Once.CoachBoard.UI.Controls.Color.ColorControl existing)
			picker = existing;
		else
		{
			picker = new Once.CoachBoard.UI.Controls.Color.ColorControl
			{
				Width = 220,
				ColorSpectrumHeight = 140,
				IsTransparencySliderVisible = false,
			};
			picker.EyeDropColorPicker.IsVisible = false;
			popup.Child = new Border
			{
				Background = Application.Current?.FindResource("OnceColor-GreyDark") as IBrush,
				CornerRadius = new CornerRadius(8),
				Padding = new Thickness(10),
				Child = picker,
			};
		}

		// seeding suppresses the colour callback while UpdateControlData pushes the start colour.
		// accepted holds the last opaque colour. Both are fresh for each opening of the popup.
		var seeding = false;
		var accepted = SkiaSharp.SKColors.White;
		// The start colour is the saved custom colour if there is one, otherwise the current
		// selection when it is a hex key, otherwise white, which is also the fallback when parsing
		// fails.
		var currentHex = vm.CustomBackgroundColor
			?? (vm.BackgroundSelectionKey.StartsWith('#') ? vm.BackgroundSelectionKey : null);
		// The popup is opened before the picker is seeded.
		popup.IsOpen = true;
		SeedPicker(currentHex != null && SkiaSharp.SKColor.TryParse(currentHex, out var c) ? c : SkiaSharp.SKColors.White);

		void SeedPicker(SkiaSharp.SKColor color)
		{
			picker.Focus();
			seeding = true;
			// Alpha is forced to 255, so the stored fallback is always opaque.
			accepted = color.WithAlpha(255);
			picker.UpdateControlData(OnPickerColorChanged, new Dictionary<string, string>
			{
				["background"] = Labels.GetLabel("EditTrainingDialog_Background_Title"),
			}, new Dictionary<string, SkiaSharp.SKColor>
			{
				["background"] = accepted,
			});
			picker.IsAdvancedExpanded = true;
			seeding = false;
		}

		// Changes that arrive while seeding are ignored. A colour with alpha below 255 is
		// rejected: the picker is reseeded with the last accepted colour, posted to the UI thread
		// so that it runs after the current change finishes. An opaque colour is stored and
		// written to BackgroundTexture as lowercase "#rrggbb". For example, RGB (35, 209, 134)
		// becomes "#23d186".
		void OnPickerColorChanged(string entryKey, SkiaSharp.SKColor color)
		{
			if (seeding) return;
			if (color.Alpha < 255)
				Avalonia.Threading.Dispatcher.UIThread.Post(() => SeedPicker(accepted));
			else
			{
				accepted = color;
				if (tile.DataContext is NewProjectDialogViewModel model)
					model.BackgroundTexture = $"#{color.Red:x2}{color.Green:x2}{color.Blue:x2}";
			}
		}
	}

	/// <summary>
	/// Returns null when there is no application, the key is missing, or the resource is not a
	/// brush.
	/// </summary>
	private static IBrush? ThemeBrush(string key) =>
		Application.Current?.FindResource(key) as IBrush;

	/// <summary>Hover feedback: lightens the tile background while the pointer is over it.</summary>
	private static void AddSwatchHover(Border tile)
	{
		// Hover only swaps the background. The selection border is bound separately by each
		// caller.
		tile.Background = ThemeBrush("OnceColor-GreyInputBackground");
		tile.PointerEntered += (_, _) =>
			tile.Background = ThemeBrush("OnceColor-GreyMediumLight");
		tile.PointerExited += (_, _) =>
			tile.Background = ThemeBrush("OnceColor-GreyInputBackground");
	}

	/// <summary>
	/// Builds a labeled multi-line text box bound to the given path.
	/// </summary>
	public static Grid BuildLabeledTextBoxRow(int row, string labelKey, string bindingPath, string name, bool compact = false)
	{
		// The text box is multi-line and wraps, because AcceptsReturn is true. Its text is bound
		// two-way to bindingPath, and compact mode switches it to a darker input background.
		var grid = new Grid
		{
			Margin = compact ? new Thickness(0, 0, 0, 10) : new Thickness(15, 5, 15, 5),
		};
		Grid.SetRow(grid, row);
		grid.RowDefinitions.Add(new RowDefinition(new GridLength(1, GridUnitType.Star)));
		grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

		// Label row
		var labelRow = new Grid();
		Grid.SetRow(labelRow, 0);

		var label = new TextBlock
		{
			Text = Labels.GetLabel(labelKey),
			Foreground = compact
				? (Application.Current?.FindResource("OnceColor-GreyLight") as IBrush ?? Brushes.LightGray)
				: Brushes.LightGray,
			FontSize = compact ? 12 : 16,
			FontWeight = FontWeight.SemiBold,
			TextWrapping = TextWrapping.NoWrap,
			Margin = compact ? new Thickness(0, 0, 0, 7) : new Thickness(0),
		};
		labelRow.Children.Add(label);
		grid.Children.Add(labelRow);

		// Input row
		var inputRow = new Grid();
		Grid.SetRow(inputRow, 1);

		var textBox = new TextBox
		{
			Classes = { "Once-TextboxDark" },
			VerticalContentAlignment = VerticalAlignment.Center,
			TextWrapping = TextWrapping.Wrap,
			AcceptsReturn = true,
			HorizontalContentAlignment = HorizontalAlignment.Stretch,
			Foreground = Brushes.White,
			CaretBrush = Brushes.White,
			Focusable = true,
		};
		if (compact)
			textBox.Background =
				Application.Current?.FindResource("OnceColor-GreyDarkInputBackground") as IBrush;
		textBox.Bind(TextBox.TextProperty, new Binding(bindingPath) { Mode = BindingMode.TwoWay });
		inputRow.Children.Add(textBox);
		grid.Children.Add(inputRow);
		return grid;
	}

	/// <summary>
	/// Four equal star columns at indexes 0, 2, 4 and 6 are separated by fixed spacers at 1, 3 and
	/// 5, each 10 pixels in compact mode and 25 otherwise. Every field is limited to 15 characters.
	/// </summary>
	public static Grid BuildFourFieldRow(int row, bool compact = false)
	{
		var fourFieldRow = new Grid
		{
			Margin = compact ? new Thickness(0, 0, 0, 10) : new Thickness(15, 5, 15, 5),
		};
		Grid.SetRow(fourFieldRow, row);

		var fieldColumnSpacing = compact ? 10.0 : 25.0;
		fourFieldRow.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));
		fourFieldRow.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(fieldColumnSpacing)));
		fourFieldRow.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));
		fourFieldRow.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(fieldColumnSpacing)));
		fourFieldRow.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));
		fourFieldRow.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(fieldColumnSpacing)));
		fourFieldRow.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));
		AddNumberField(fourFieldRow, 0, "NewTrainingDialog_Players", "Players", 15, compact);
		AddNumberField(fourFieldRow, 2, "NewTrainingDialog_Space", "Space", 15, compact);
		AddNumberField(fourFieldRow, 4, "NewTrainingDialog_Duration", "Duration", 15, compact);
		AddNumberField(fourFieldRow, 6, "NewTrainingDialog_Intensity", "Intensity", 15, compact);

		return fourFieldRow;
	}

	/// <summary>
	/// Same label-over-input layout as BuildLabeledTextBoxRow, but the text box is single-line and
	/// capped by maxLength. The text is bound two-way as typed.
	/// </summary>
	private static void AddNumberField(Grid parent, int column, string labelKey, string bindingPath, int maxLength, bool compact = false)
	{
		var fieldGrid = new Grid();
		Grid.SetColumn(fieldGrid, column);
		fieldGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1, GridUnitType.Star)));
		fieldGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

		var labelRow = new Grid();
		Grid.SetRow(labelRow, 0);

		var label = new TextBlock
		{
			Text = Labels.GetLabel(labelKey),
			Foreground = compact
				? (Application.Current?.FindResource("OnceColor-GreyLight") as IBrush ?? Brushes.LightGray)
				: Brushes.LightGray,
			FontSize = compact ? 12 : 16,
			FontWeight = FontWeight.SemiBold,
			TextWrapping = TextWrapping.NoWrap,
			Margin = compact ? new Thickness(0, 0, 0, 7) : new Thickness(0),
		};
		labelRow.Children.Add(label);
		fieldGrid.Children.Add(labelRow);

		var inputRow = new Grid();
		Grid.SetRow(inputRow, 1);

		var textBox = new TextBox
		{
			Classes = { "Once-TextboxDark" },
			VerticalContentAlignment = VerticalAlignment.Center,
			TextWrapping = TextWrapping.NoWrap,
			AcceptsReturn = false,
			HorizontalContentAlignment = HorizontalAlignment.Stretch,
			Foreground = Brushes.White,
			CaretBrush = Brushes.White,
			Focusable = true,
			MaxLength = maxLength,
		};
		if (compact)
			textBox.Background =
				Application.Current?.FindResource("OnceColor-GreyDarkInputBackground") as IBrush;
		textBox.Bind(TextBox.TextProperty, new Binding(bindingPath) { Mode = BindingMode.TwoWay });
		inputRow.Children.Add(textBox);
		fieldGrid.Children.Add(inputRow);
		parent.Children.Add(fieldGrid);
	}

	/// <summary>
	/// Maps a string property to "is this my key". Convert is true only for a string equal to the
	/// key (ordinal comparison), so null gives false. ConvertBack writes the key only for true;
	/// false or a non-bool returns DoNothing, so a control being unchecked never overwrites the
	/// selection. Example: with key "flat" and FieldPattern "mown", Convert returns false; checking
	/// the control writes "flat".
	/// </summary>
	internal sealed class OptionToBooleanConverter : Avalonia.Data.Converters.IValueConverter
	{
		private readonly string _key;

		public OptionToBooleanConverter(string key)
		{
			_key = key;
		}

		public object? Convert(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
		{
			return value is string s && s == _key;
		}

		public object? ConvertBack(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
		{
			if (value is not bool b || !b)
				return BindingOperations.DoNothing;
			return _key;
		}
	}

	/// <summary>
	/// Boolean form of the same pattern. Convert is true when the bound bool equals the option, and
	/// ConvertBack writes the option only when the control becomes checked. Unchecking returns
	/// DoNothing.
	/// </summary>
	internal sealed class BooleanOptionConverter : Avalonia.Data.Converters.IValueConverter
	{
		private readonly bool _option;

		public BooleanOptionConverter(bool option)
		{
			_option = option;
		}

		public object? Convert(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
		{
			return value is bool b && b == _option;
		}

		public object? ConvertBack(object? value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
		{
			if (value is not bool b || !b)
				return BindingOperations.DoNothing;
			return _option;
		}
	}
}
