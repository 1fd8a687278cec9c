/*
 * Builds a video-export progress overlay in code: a dimmed full-size grid holds a centred card
 * whose four rows are a title, a progress card, a result card and a close button. Nearly all
 * changing content is bound to the DataContext (Title, Progress, ProgressText, ShowExportResult,
 * ExportedFilePath, ExportFinished), so the view model decides what shows and when. The
 * constructor resolves the theme brushes before it builds the rows, because the row builders read
 * those fields. The folder icon reads the exported path from the view model and asks the operating
 * system to open its directory, and the close button asks the dialog service to close the dialog
 * for this view model.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Styling;
using Once.VideoAnalyser.Localization;
using System;
using System.Diagnostics;
using Once.CoachBoard.UI.Dialogs.VideoExportProgressDialog;
using Once.CoachBoard.UI.Core;

namespace Once.CoachBoard;

public class VideoExportProgressDialog : UserControl
{
	/// <summary>
	/// Path markup parsed by StreamGeometry.Parse in ExportResult to draw the folder icon, so any
	/// edit must stay valid path syntax for that parse.
	/// </summary>
	private const string OpenFolderIconGeometry = "M3.25737 13.5C2.7506316 13.5 2.272063 13.379332 1.8487948 13.165146C0.7537756 12.628225 0 11.502194 0 10.2L0 5.5500002C0 5.4489179 0.0045419056 5.3488975 0.013432648 5.2501316L0.013432648 3.0001316C0.16484468 1.3181187 1.5775552 0 3.2979362 0L4.1224203 0C5.7243419 0 7.1128564 0.91427696 7.7952337 2.2497928L9.4440899 2.25C11.205542 2.25 12.644458 3.6318049 12.737268 5.3712053C14.043733 5.745254 15 6.9496236 15 8.3774805C15 8.8306217 14.901591 9.2783508 14.711586 9.6896772L13.956922 11.323387C13.343925 12.650411 12.016101 13.5 10.555089 13.5L3.25737 13.5ZM11.874475 6.75L4.576756 6.75C3.7001488 6.75 2.9034543 7.2597532 2.5356565 8.0559683L1.7809919 9.6896772C1.6821167 9.9037237 1.6309527 10.136713 1.6309527 10.372519C1.6309527 11.271352 2.3590991 12 3.25737 12L10.555089 12C11.431696 12 12.228391 11.490247 12.596189 10.694032L13.350853 9.0603228C13.449728 8.8462763 13.500938 8.613287 13.500938 8.3774805C13.500938 7.4786482 12.772746 6.75 11.874475 6.75ZM4.1224203 1.5L3.2979362 1.5L3.1140118 1.5092932C2.306406 1.5913613 1.6567303 2.2079854 1.5238482 2.9999897L1.5238482 6.824779C2.2185924 5.8482227 3.3507833 5.25 4.576756 5.25L11.218079 5.249917C11.075311 4.398644 10.335402 3.75 9.4440899 3.75L7.4953098 3.75C7.0014205 3.75 6.6674218 3.5 6.4933133 2.999975C6.0722723 2.1131332 5.1689043 1.5 4.1224203 1.5Z";
	/// <summary>
	/// May be null, so the click and press handlers check it before use.
	/// </summary>
	private readonly VideoExportProgressDialogViewModel? vm;
	private readonly DialogService? dialogService;
	private readonly SolidColorBrush cardBorderBrush;
	private readonly SolidColorBrush textGrey;
	private readonly SolidColorBrush greenBrush;
	
	public VideoExportProgressDialog(VideoExportProgressDialogViewModel? viewModel = null, DialogService? dialogService = null)
	{
		DataContext = viewModel;
		vm = viewModel;
		this.dialogService = dialogService;

		// These three fields must be set before the row builders below run, because
		// ProgressContent and ExportResult read them. Each falls back to a fixed colour when the
		// resource is missing, is not a SolidColorBrush, or its lookup throws.
		cardBorderBrush = TryGetResourceBrush("OnceColor-GreyMedium") ?? new SolidColorBrush(Color.Parse("#333537"));
		textGrey = TryGetResourceBrush("OnceColor-GreyLight") ?? new SolidColorBrush(Color.Parse("#A6ABAE"));
		greenBrush = TryGetResourceBrush("OnceColor-Green") ?? new SolidColorBrush(Color.Parse("#23D186"));

		// ARGB with alpha 0x33 (51 of 255, about 20%) gives a light black veil over whatever lies
		// behind the dialog.
		Grid grid = new Grid
		{
			Background = new SolidColorBrush(Color.Parse("#33000000"))
		};
		Border border = new Border
		{
			Width = 538.0,
			VerticalAlignment = VerticalAlignment.Center,
			HorizontalAlignment = HorizontalAlignment.Center,
			CornerRadius = new CornerRadius(7.0),
			Background = TryGetResourceBrush("OnceColor-ButtonBackgroundDark") ?? new SolidColorBrush(Color.Parse("#222324"))
		};
		// Each child sets its own Grid.Row from 0 to 3, so the order of the rows comes from those
		// values and not from the order of the Add calls.
		Grid grid2 = new Grid
		{
			RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto"),
			Margin = new Thickness(12.0, 13.0, 18.0, 21.0)
		};
		grid.Children.Add(border);
		border.Child = grid2;
		grid2.Children.Add(TitleText());
		grid2.Children.Add(ProgressContent());
		grid2.Children.Add(ExportResult());
		grid2.Children.Add(Buttons());
		
		// Runs after the children are built; the brush lookups above query Application.Current and
		// do not depend on these local resources.
		SetupStyles();
		
		base.Content = grid;
	}

	private TextBlock TitleText()
	{
		return new TextBlock
		{
			[!TextBlock.TextProperty] = new Binding("Title"),
			Foreground = Brushes.White,
			FontSize = 14.0,
			FontWeight = FontWeight.SemiBold,
			Margin = new Thickness(0.0, 4.0, 0.0, 13.0),
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center,
			[Grid.RowProperty] = 0
		};
	}

	private Border ProgressContent()
	{
		Border result = new Border
		{
			[Grid.RowProperty] = 1,
			CornerRadius = new CornerRadius(11.0),
			Background = Brushes.Transparent,
			BorderBrush = cardBorderBrush,
			BorderThickness = new Thickness(1.0)
		};
		Grid grid = new Grid
		{
			Margin = new Thickness(20.0),
			RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
		};
		result.Child = grid;
		
		TextBlock textBlock = new TextBlock
		{
			Text = Labels.GetLabel("VideoExportProgressDialog_ProgressTitle"),
			FontSize = 12.0,
			FontWeight = FontWeight.SemiBold,
			Foreground = textGrey,
			HorizontalAlignment = HorizontalAlignment.Left,
			[Grid.RowProperty] = 0,
			Margin = new Thickness(0.0, 0.0, 0.0, 13.0)
		};
		grid.Children.Add(textBlock);
		
		// The 0–100 range means Progress is read as a percentage, so a bound value of 42.5 fills
		// 42.5% of the bar.
		ProgressBar progressBar = new ProgressBar
		{
			Height = 12.0,
			Minimum = 0.0,
			Maximum = 100.0,
			Foreground = greenBrush,
			Background = Brushes.White,
			CornerRadius = new CornerRadius(11.0),
			[Grid.RowProperty] = 1,
			[!RangeBase.ValueProperty] = new Binding("Progress")
		};
		progressBar.VerticalAlignment = VerticalAlignment.Center;
		progressBar.Margin = new Thickness(0.0, 0.0, 0.0, 11.0);
		grid.Children.Add(progressBar);
		
		TextBlock textBlock2 = new TextBlock
		{
			FontSize = 12.0,
			FontWeight = FontWeight.SemiBold,
			Foreground = Brushes.White,
			HorizontalAlignment = HorizontalAlignment.Center,
			[Grid.RowProperty] = 2,
			[!TextBlock.TextProperty] = new Binding("ProgressText")
		};
		grid.Children.Add(textBlock2);
		
		return result;
	}

	private Border ExportResult()
	{
		// The whole result card stays hidden until ShowExportResult is true.
		Border result = new Border
		{
			[Grid.RowProperty] = 2,
			CornerRadius = new CornerRadius(11.0),
			Background = Brushes.Transparent,
			BorderBrush = cardBorderBrush,
			BorderThickness = new Thickness(1.0),
			Margin = new Thickness(0.0, 12.0, 0.0, 0.0),
			[!Visual.IsVisibleProperty] = new Binding("ShowExportResult")
		};
		Grid grid = new Grid
		{
			Margin = new Thickness(20.0),
			RowDefinitions = new RowDefinitions("Auto,Auto")
		};
		result.Child = grid;
		
		TextBlock textBlock = new TextBlock
		{
			Text = Labels.GetLabel("VideoExportProgressDialog_ResultsTitle"),
			FontSize = 12.0,
			FontWeight = FontWeight.SemiBold,
			Foreground = textGrey,
			HorizontalAlignment = HorizontalAlignment.Left,
			[Grid.RowProperty] = 0,
			Margin = new Thickness(0.0, 0.0, 0.0, 16.0)
		};
		grid.Children.Add(textBlock);
		
		// The path column takes the remaining width and wraps long paths, while the Auto column
		// keeps the 30-pixel icon at its full size.
		Grid grid2 = new Grid
		{
			[Grid.RowProperty] = 1,
			ColumnDefinitions = new ColumnDefinitions("*,Auto")
		};
		grid.Children.Add(grid2);
		
		TextBlock textBlock2 = new TextBlock
		{
			[!TextBlock.TextProperty] = new Binding("ExportedFilePath"),
			FontSize = 12.0,
			FontWeight = FontWeight.SemiBold,
			Foreground = Brushes.White,
			TextWrapping = TextWrapping.Wrap,
			VerticalAlignment = VerticalAlignment.Center,
			HorizontalAlignment = HorizontalAlignment.Left,
			[Grid.ColumnProperty] = 0
		};
		grid2.Children.Add(textBlock2);

		Avalonia.Controls.Shapes.Path openFolderIcon = new Avalonia.Controls.Shapes.Path
		{
			Data = StreamGeometry.Parse(OpenFolderIconGeometry),
			Fill = textGrey,
			Width = 16.0,
			Height = 16.0,
			Stretch = Stretch.Uniform,
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center
		};
		
		// A Border serves as the button here; its transparent background lets the whole 30×30 area
		// take pointer events, not only the glyph's filled pixels.
		var iconButton = new Border
		{
			[Grid.ColumnProperty] = 1,
			VerticalAlignment = VerticalAlignment.Center,
			Background = Brushes.Transparent,
			Cursor = new Cursor(StandardCursorType.Hand),
			Width = 30,
			Height = 30,
			Child = openFolderIcon
		};
		
		ToolTip.SetTip(iconButton, Labels.GetLabel("VideoExportProgressDialog_CopyToClipboard_OpenFilepath"));
		
		// Hover swaps the icon fill to white, and leaving restores the grey brush.
		iconButton.PointerEntered += (s, e) => openFolderIcon.Fill = Brushes.White;
		iconButton.PointerExited += (s, e) => openFolderIcon.Fill = textGrey;
		iconButton.PointerPressed += (s, e) =>
		{
			// Marking the press handled keeps it from bubbling to parent controls. The path is
			// read from the view model at press time, so the value used is the latest bound one.
			e.Handled = true;
			string? path = vm?.ExportedFilePath;
			if (!string.IsNullOrEmpty(path))
				OpenOutputFolder(path);
		};

		grid2.Children.Add(iconButton);
		
		return result;
	}

	private Grid Buttons()
	{
		Grid grid = new Grid
		{
			[Grid.RowProperty] = 3,
			Margin = new Thickness(0.0, 16.0, 0.0, 0.0),
			ColumnDefinitions = new ColumnDefinitions("*,Auto")
		};
		// Bound to ExportFinished, so the button, and with it this way of closing, is hidden while
		// the export is still running.
		Button btnClose = new Button
		{
			[Grid.ColumnProperty] = 1,
			Content = Labels.GetLabel("CoachBoard_ExportProgressDialog_Button_Close"),
			Height = 32.0,
			MinWidth = 80.0,
			FontSize = 12.0,
			FontWeight = FontWeight.SemiBold,
			CornerRadius = new CornerRadius(4),
			Padding = new Thickness(20.0, 8.0),
			Background = new SolidColorBrush(Color.Parse("#e9eaea")),
			Foreground = Brushes.Black,
			HorizontalAlignment = HorizontalAlignment.Right,
			VerticalAlignment = VerticalAlignment.Center,
			HorizontalContentAlignment = HorizontalAlignment.Center,
			VerticalContentAlignment = VerticalAlignment.Center,
			Cursor = new Cursor(StandardCursorType.Hand),
			[!Visual.IsVisibleProperty] = new Binding("ExportFinished")
		};
		
		// These styles target the ContentPresenter inside the button template, where the theme's
		// hover and pressed visuals are applied, so that hovering or pressing shows a white
		// background with black text.
		btnClose.Styles.Add(new Style((Selector x) => x.OfType<Button>().Class(":pointerover").Template()
			.OfType<ContentPresenter>())
		{
			Setters =
			{
				new Setter(ContentPresenter.BackgroundProperty, Brushes.White),
				new Setter(ContentPresenter.ForegroundProperty, Brushes.Black)
			}
		});

		btnClose.Styles.Add(new Style((Selector x) => x.OfType<Button>().Class(":pressed").Template()
			.OfType<ContentPresenter>())
		{
			Setters =
			{
				new Setter(ContentPresenter.BackgroundProperty, Brushes.White),
				new Setter(ContentPresenter.ForegroundProperty, Brushes.Black)
			}
		});
		
		btnClose.Click += (s, e) =>
		{
			// Closing needs both the view model and the dialog service; if either is null the
			// click does nothing.
			if (vm != null)
				dialogService?.CloseDialogIf(vm);
		};
		
		grid.Children.Add(btnClose);

		return grid;
	}

	/// <summary>
	/// Opens the folder that contains the file, not the file itself: "exports/clip.mp4" opens
	/// "exports". Operating systems other than Windows, macOS and Linux fall through with no
	/// action.
	/// </summary>
	private static void OpenOutputFolder(string path)
	{
		if (OperatingSystem.IsBrowser()) // no local files on web
			return;

		if (string.IsNullOrEmpty(path))
			return;
		
		try
		{
			// A bare file name such as "clip.mp4" yields an empty directory and a root path yields
			// null, and both cases return without launching anything.
			var dir = System.IO.Path.GetDirectoryName(path);
			if (string.IsNullOrEmpty(dir))
				return;

			if (OperatingSystem.IsWindows())
			{
				// The directory is quoted by hand inside the Arguments string so that paths with
				// spaces reach explorer as one argument; /n asks for a new window.
				Process.Start(new ProcessStartInfo
				{
					FileName = "explorer.exe",
					Arguments =  $"/n,\"{dir}\"",
					UseShellExecute = false
				});
			}
			else if (OperatingSystem.IsMacOS())
			{
				// ArgumentList passes the directory as a single argument, so no manual quoting is
				// needed here or in the Linux branch.
				Process.Start(new ProcessStartInfo
				{
					FileName = "open",
					UseShellExecute = false,
					ArgumentList = { dir }
				});
			}
			else if (OperatingSystem.IsLinux())
			{
				Process.Start(new ProcessStartInfo
				{
					FileName = "xdg-open",
					UseShellExecute = false,
					ArgumentList = { dir }
				});
			}
		}
		catch (Exception ex)
		{
			// A failed launch is only written to the console; the dialog stays open and nothing is
			// rethrown.
			Console.WriteLine($"Failed to open output folder: {ex.Message}");
		}
	}

	private void SetupStyles()
	{
		// Replaces the control's whole Resources dictionary with one that merges the shared common
		// resources.
		Resources = new ResourceDictionary
		{
			MergedDictionaries =
			{
				new ResourceInclude(new Uri("avares://Once.CoachBoard"))
				{
					Source = new Uri("avares://Once.CoachBoard/UI/Resources/Common/CommonResources.axaml")
				}
			}
		};
		
		// Adds the board view styles on top of the per-button styles that were already attached to
		// the close button.
		Styles.Add(new StyleInclude(new Uri("avares://Once.CoachBoard"))
		{
			Source = new Uri("avares://Once.CoachBoard/UI/Resources/Views/TacticalBoardViewStyles.axaml")
		});
	}
	
	/// <summary>
	/// Returns null when there is no current application, the key is missing, the resource is not a
	/// SolidColorBrush, or the lookup throws; callers supply their own fallback colour.
	/// </summary>
	private static SolidColorBrush? TryGetResourceBrush(string resourceKey)
	{
		try
		{
			var resource = Application.Current?.FindResource(resourceKey);
			if (resource is SolidColorBrush brush)
				return brush;
		}
		catch
		{
			// Ignore resource lookup errors and use fallback color.
		}

		return null;
	}
}
