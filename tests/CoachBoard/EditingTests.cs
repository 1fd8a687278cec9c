/*
 * Drives the started App's coach board in a headless window as a user would: tests pick tools
 * through the view model's toggle command, then click, drag and type through the Board helper, and
 * check the canvas's symbols and the elements stored on the selected frame. Board points are
 * fractions of the canvas bounds, turned into window points before each pointer event. Every
 * pointer or key step pumps the UI dispatcher afterwards, and clicks and drags wait 300 ms so that
 * consecutive presses are not merged into a double click. Each test owns one Board and disposes
 * it, which closes the window and disposes the started App.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Once.CoachBoard.DAL.Repositories;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.ViewModels;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;
using Xunit;

namespace Once.Tests.CoachBoard;

/// <summary>
/// Board editing driven the way a user does it: the board's tools, keys, pointer and menus, in
/// the started App. Points are given as fractions of the board.
/// </summary>
[Collection("DataDirectory")]
public class EditingTests
{
    /// <summary>
    /// Nine tools are used once each in this order, so the symbol list is expected in exactly that
    /// order; tool names with a suffix after a dash or '&gt;' are passed to the toggle command as
    /// they stand, and the '&gt;cone' one must give an equipment symbol named cone.
    /// </summary>
    [AvaloniaFact]
    public void Every_kind_of_tool_draws_its_symbol_with_the_pointer()
    {
        using var board = new Board();
        var vm = board.Vm;

        board.Tool("LineArrowSymbol");
        board.Drag(0.10, 0.10, 0.25, 0.20);
        board.Tool("FreehandSymbol");
        board.Drag(0.30, 0.10, 0.40, 0.25);
        board.Tool("PolygonSymbol");
        // A polygon takes one click per corner and ends on a double click, so these three points
        // give the three centers checked below; the formation is drawn the same way.
        board.Click(0.50, 0.10); board.Click(0.60, 0.10); board.Click(0.55, 0.25, doubleClick: true);
        board.Tool("PlayerFormationSymbol");
        board.Click(0.70, 0.10); board.Click(0.80, 0.10); board.Click(0.80, 0.25, doubleClick: true);
        board.Tool("EllipseSymbol");
        board.Drag(0.10, 0.40, 0.20, 0.50);
        board.Tool("PlayerSymbol-7T2");
        board.Click(0.30, 0.45);
        board.Tool("EquipmentSymbol>cone");
        board.Click(0.40, 0.45);
        board.Tool("TextSymbol");
        board.Click(0.50, 0.45);
        // The designed player is chosen through its own command rather than Tool, and the pump
        // runs the resulting UI work before the click places it.
        vm.SetDesignPlayerCommand.Execute("PlayerWithJerseySymbol");
        board.Pump();
        board.Click(0.60, 0.45);
        var kinds = vm.DrawingSymbols.Select(s => s.GetType()).ToList();
        Assert.Equal(new[]
        {
            typeof(LineArrowSymbol), typeof(FreehandSymbol), typeof(PolygonSymbol), typeof(PlayerFormationSymbol),
            typeof(EllipseSymbol), typeof(PlayerSymbol), typeof(EquipmentSymbol), typeof(TextSymbol),
            typeof(PlayerWithJerseySymbol),
        }, kinds);
        // Each symbol is where the pointer put it and is kept in the frame.
        var arrow = (LineArrowSymbol)vm.DrawingSymbols[0];
        // Positions are board fractions, so the arrow dragged from x 0.10 to x 0.25 must start and
        // end there within 0.01.
        Assert.Equal(0.10f, arrow.StartPoint.X, 0.01f);
        Assert.Equal(0.25f, arrow.EndPoint.X, 0.01f);
        Assert.Equal(3, ((PolygonSymbol)vm.DrawingSymbols[2]).Centers.Count);
        Assert.Equal(0.30f, vm.DrawingSymbols[5].Position.X, 0.01f);
        Assert.Equal("cone", ((EquipmentSymbol)vm.DrawingSymbols[6]).EquipmentName);
        // Nine symbols drawn must give nine stored elements on the frame.
        Assert.Equal(9, vm.SelectedFrame.DrawingElements.Count);
    }

    /// <summary>
    /// The desktop board is built without the web view, so the import command gets a file path; a
    /// 40×30 orange PNG is written for it and deleted in finally even if the import throws.
    /// </summary>
    [AvaloniaFact]
    public void An_image_file_is_imported_onto_the_board_of_the_desktop_program()
    {
        // The web App picks the image through the browser; the desktop program passes a path.
        using var board = new Board(web: false);
        var vm = board.Vm;
        // A GUID in the file name keeps repeated or parallel runs from sharing the same temp file.
        string image = Path.Combine(Path.GetTempPath(), $"board-image-{Guid.NewGuid():N}.png");
        using (var bitmap = new SKBitmap(40, 30))
        {
            bitmap.Erase(SKColors.Orange);
            using var file = File.OpenWrite(image);
            bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        }
        try
        {
            vm.ImportImageCommand.Execute(image);
            // Twenty pump rounds, about 400 ms of sleeps between job runs, give the import time to
            // finish its dispatched work before the file is deleted.
            board.Pump(20);
        }
        finally
        {
            File.Delete(image);
        }


        // The imported image must be the only symbol, placed at the board's center (0.5, 0.5) and
        // left as the canvas's only selected symbol.
        var symbol = Assert.IsType<ImageSymbol>(Assert.Single(vm.DrawingSymbols));
        Assert.Equal(new SKPoint(0.5f, 0.5f), symbol.Position);
        Assert.Same(symbol, Assert.Single(board.Canvas.SelectedDrawingSymbols));
    }

    /// <summary>
    /// PlaceThree puts the player at (0.40, 0.40), the cone at (0.60, 0.40) and the rectangle over
    /// 0.30–0.40 by 0.60–0.70, so the points below land on or off them.
    /// </summary>
    [AvaloniaFact]
    public void A_click_selects_one_symbol_and_a_rubber_band_several()
    {
        using var board = new Board();
        var (player, cone, rectangle) = board.PlaceThree();

        // S switches the canvas to the selection tool, which the next assertion checks.
        board.Key(Key.S);
        Assert.IsType<Once.CoachBoard.UI.DrawingSymbols.Tools.SelectionTool>(board.Canvas.CurrentDrawingTool);
        // A click on the empty corner clears any selection before each scenario.
        board.Click(0.05, 0.05);
        Assert.Empty(board.Canvas.SelectedDrawingSymbols);
        board.Click(0.40, 0.40);
        Assert.Same(player, Assert.Single(board.Canvas.SelectedDrawingSymbols));

        board.Click(0.05, 0.05);
        // The band from (0.30, 0.30) to (0.70, 0.50) holds the player and the cone but stops above
        // the rectangle, which starts at y 0.60; ordering by x gives player then cone.
        board.Drag(0.30, 0.30, 0.70, 0.50);
        Assert.Equal(new DrawingSymbol[] { player, cone }, board.Canvas.SelectedDrawingSymbols.OrderBy(s => s.Position.X));
    }

    [AvaloniaFact]
    public void Dragging_moves_the_selected_symbol_or_the_whole_selection()
    {
        using var board = new Board();
        var (player, cone, rectangle) = board.PlaceThree();
        board.Key(Key.S);

        // The player is selected, then pressed and dragged by (0.05, 0.05), so its position goes
        // from 0.40 to 0.45 on both axes.
        board.Click(0.40, 0.40);
        board.Drag(0.40, 0.40, 0.45, 0.45);
        Assert.Equal(0.45f, player.Position.X, 0.005f);
        Assert.Equal(0.45f, player.Position.Y, 0.005f);

        board.Click(0.05, 0.05);
        // The band selects the player and the cone; a drag that starts on the cone at (0.60, 0.40)
        // by (+0.05, −0.10) moves both, the player from (0.45, 0.45) to (0.50, 0.35) and the cone
        // to (0.65, 0.30).
        board.Drag(0.30, 0.30, 0.70, 0.55);
        board.Drag(0.60, 0.40, 0.65, 0.30);
        Assert.Equal(0.50f, player.Position.X, 0.005f);
        Assert.Equal(0.35f, player.Position.Y, 0.005f);
        Assert.Equal(0.65f, cone.Position.X, 0.005f);
        Assert.Equal(0.30f, cone.Position.Y, 0.005f);

        // A shape moves with its own overlay; every move is kept in the frame.
        board.Click(0.05, 0.05);
        board.Click(0.35, 0.65);
        board.Drag(0.35, 0.65, 0.25, 0.75);
        Assert.Equal(0.25f, rectangle.Position.X, 0.005f);
        Assert.Equal(0.75f, rectangle.Position.Y, 0.005f);
        // Elements are read in placement order (player, cone, rectangle), x then y, and rounded to
        // two decimals, so each stored position must equal the moved one.
        Assert.Equal(new[] { 0.50f, 0.35f, 0.65f, 0.30f, 0.25f, 0.75f },
            board.Vm.SelectedFrame.DrawingElements.SelectMany(e => new[] { e.GetPointOrDefault("Position").X, e.GetPointOrDefault("Position").Y })
                .Select(v => MathF.Round(v, 2)).ToArray());
    }

    [AvaloniaFact]
    public void A_corner_handle_resizes_and_the_knob_rotates_the_selected_symbol()
    {
        using var board = new Board();
        var (player, _, _) = board.PlaceThree();
        board.Key(Key.S);
        board.Click(0.40, 0.40);
        // AbsolutePosition is the symbol's center in board pixels, so adding half of AbsoluteSize
        // gives the lower right corner handle.
        var size = player.AbsoluteSize;

        var corner = player.AbsolutePosition + new SKPoint(size.X / 2, size.Y / 2);
        // Dragging that corner outward by another half size must grow the width; the assertion
        // only asks for more than 1.3 times the start.
        board.DragAt(board.AtPixel(corner), board.AtPixel(corner + new SKPoint(size.X / 2, size.Y / 2)));
        Assert.True(player.AbsoluteSize.X > size.X * 1.3f, $"{player.AbsoluteSize} from {size}");

        var center = player.AbsolutePosition;
        // The rotate knob sits one radius above the center; dragging it to the point one radius
        // right of the center is a quarter turn, expected as 90 degrees.
        float radius = board.Canvas.GetRotateHandleRadius(player);
        board.DragAt(board.AtPixel(new SKPoint(center.X, center.Y - radius)), board.AtPixel(new SKPoint(center.X + radius, center.Y)));
        Assert.Equal(90, player.ViewModel.Rotation, 5);
    }

    [AvaloniaFact]
    public void Delete_removes_and_copy_paste_duplicates_the_selection_from_the_keyboard()
    {
        using var board = new Board();
        var (player, cone, rectangle) = board.PlaceThree();
        board.Key(Key.S);
        board.Drag(0.30, 0.30, 0.70, 0.55);

        // Ctrl+C copies the band-selected player and cone; the pointer is then moved to (0.50,
        // 0.20), and the pasted copies are expected near it, above y 0.3.
        board.Key(Key.C, RawInputModifiers.Control);
        board.Window.MouseMove(board.At(0.50, 0.20));
        board.Key(Key.V, RawInputModifiers.Control);
        Assert.Equal(5, board.Vm.DrawingSymbols.Count);
        Assert.Equal(5, board.Vm.SelectedFrame.DrawingElements.Count);
        // Copies are appended after the three originals; sorting their type names and reversing
        // gives PlayerSymbol before EquipmentSymbol whatever order the paste used.
        var pasted = board.Vm.DrawingSymbols.Skip(3).ToList();
        Assert.Equal(new[] { typeof(PlayerSymbol), typeof(EquipmentSymbol) }, pasted.Select(s => s.GetType()).OrderBy(t => t.Name).Reverse());
        Assert.All(pasted, s => Assert.True(s.Position.Y < 0.3f, s.Position.ToString()));

        board.Click(0.05, 0.05);
        board.Click(0.35, 0.65);
        // Delete on the single selected rectangle removes it from both the canvas and the frame,
        // so five elements become four.
        board.Key(Key.Delete);
        Assert.DoesNotContain(rectangle, board.Vm.DrawingSymbols);
        Assert.Equal(4, board.Vm.SelectedFrame.DrawingElements.Count);
    }

    [AvaloniaFact]
    public void The_symbol_menu_groups_and_ungroups_the_selection()
    {
        using var board = new Board();
        var (player, cone, _) = board.PlaceThree();
        board.Key(Key.S);
        board.Drag(0.30, 0.30, 0.70, 0.55);

        // The right click on the player falls inside the band selection, so the group command
        // takes both; the stored group holds their ids, compared sorted.
        board.MenuItem(0.40, 0.40, "groupMI");
        var group = Assert.Single(board.Vm.SelectedFrame.Groups);
        Assert.Equal(new[] { player.Id, cone.Id }.Order(), group.Order());

        // A click on one member selects the group, which moves as one.
        board.Click(0.05, 0.05);
        board.Click(0.40, 0.40);
        Assert.Equal(2, board.Canvas.SelectedDrawingSymbols.Count);

        // Ungroup from the same menu leaves the frame with no groups.
        board.MenuItem(0.40, 0.40, "ungroupMI");
        Assert.Empty(board.Vm.SelectedFrame.Groups);
    }

    [AvaloniaFact]
    public void A_double_click_opens_the_text_editor_where_text_and_font_are_edited()
    {
        using var board = new Board();
        board.Tool("TextSymbol");
        // A click with the text tool creates the text at once, so it is the single symbol.
        board.Click(0.40, 0.40);
        var text = Assert.IsType<TextSymbol>(Assert.Single(board.Vm.DrawingSymbols));
        // The toolbar's selection button (a new text's editor has the keyboard).
        board.Tool("Selection");

        board.Click(0.05, 0.05);
        // A text is placed by its top left corner.
        board.Click(0.41, 0.42, doubleClick: true);
        // The double click must have opened exactly one Text2DEditElement overlay; Single fails on
        // none or several.
        var overlay = board.Window.GetVisualDescendants().OfType<Once.CoachBoard.Text2DEditElement>().Single();
        // The editor makes its text the canvas's selected symbol.
        Assert.Same(text, board.Canvas.SelectedSymbol);
        var editor = overlay.GetVisualDescendants().OfType<TextBox>().Single(t => t.IsEffectivelyVisible);
        Assert.True(editor.IsFocused);
        // Pumping before typing lets focus and layout settle so the text input reaches the focused
        // box.
        board.Pump(10);
        board.Window.KeyTextInput("Press high");
        board.Pump();
        Assert.Equal("Press high", editor.Text);
        // The typed text must reach both the box and the symbol before the editor closes.
        Assert.Equal("Press high", text.Text);
        var picker = overlay.GetVisualDescendants().OfType<Once.CoachBoard.FontPickerControl>().Single(t => t.IsEffectivelyVisible);
        var bold = picker.GetVisualDescendants().OfType<Avalonia.Controls.Primitives.ToggleButton>().Single(b => b.Name == "boldToggleButton");
        // Bold is toggled by a real click at the button's center, translated into window
        // coordinates; the font size is set directly on the combo box's selected item.
        board.ClickAt(bold.TranslatePoint(new Point(bold.Bounds.Width / 2, bold.Bounds.Height / 2), board.Window)!.Value);
        picker.GetVisualDescendants().OfType<ComboBox>().Single(b => b.Name == "fontSize").SelectedItem = 36;
        board.Pump();
        // Clicking outside closes the editor; afterwards the symbol must carry the text, size 36
        // and bold, and the stored element's Text property the same text.
        board.Click(0.05, 0.05);

        Assert.Equal("Press high", text.Text);
        Assert.Equal(36, text.FontSize);
        Assert.True(text.IsBold);
        var element = Assert.Single(board.Vm.SelectedFrame.DrawingElements);
        Assert.Equal("Press high", element.Properties["Text"]);
    }

    [AvaloniaFact]
    public void A_colour_picked_in_the_sidebar_recolours_the_selected_symbol()
    {
        using var board = new Board();
        var (_, _, rectangle) = board.PlaceThree();
        board.Key(Key.S);
        board.Click(0.05, 0.05);
        board.Click(0.35, 0.65);
        // The colour is read before the click so the change can be shown by comparing both values.
        var before = (SKColor)rectangle.GetProperty("Color").Value;

        // A swatch of the first colour palette, hovered and then clicked.
        var palette = board.Window.GetVisualDescendants().OfType<Once.CoachBoard.UI.Controls.Color.ColorList>().First(c => c.IsEffectivelyVisible && c.Tag is int);
        var swatches = palette.GetVisualDescendants().OfType<Once.CoachBoard.UI.Controls.Color.SkiaCanvas>().First();
        // The swatch shapes come from the palette's private colorShape field by reflection; the
        // fourth shape's bounds, in the SkiaCanvas's coordinates, give a center that is translated
        // into the window.
        var shapes = (SKPath[])typeof(Once.CoachBoard.UI.Controls.Color.ColorList)
            .GetField("colorShape", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(palette)!;
        var red = shapes[3].Bounds;
        var swatch = swatches.TranslatePoint(new Point(red.MidX, red.MidY), board.Window)!.Value;
        board.Window.MouseMove(swatch);
        board.ClickAt(swatch);

        var after = (SKColor)rectangle.GetProperty("Color").Value;
        Assert.NotEqual(before, after);
        // Forty pump rounds give the frame time to update before its stored Color is compared; the
        // rectangle is the frame's last element.
        board.Pump(40);
        Assert.Equal(after, board.Vm.SelectedFrame.DrawingElements.Last().GetColorOrDefault("Color"));
    }

    [AvaloniaFact]
    public void Dragging_a_point_of_a_line_or_an_area_reshapes_it()
    {
        using var board = new Board();
        board.Tool("LineSymbol");
        board.Drag(0.20, 0.20, 0.40, 0.20);
        board.Tool("PolygonSymbol");
        board.Click(0.20, 0.50); board.Click(0.40, 0.50); board.Click(0.30, 0.70, doubleClick: true);
        var line = (LineSymbol)board.Vm.DrawingSymbols[0];
        var polygon = (PolygonSymbol)board.Vm.DrawingSymbols[1];
        board.Tool("Selection");
        board.Click(0.05, 0.05);

        // A line's end point is dragged on its own.
        board.Click(0.30, 0.20);
        board.Drag(0.20, 0.20, 0.20, 0.30);
        Assert.Equal(new SKPoint(0.20f, 0.30f), Round(line.StartPoint));
        Assert.Equal(new SKPoint(0.40f, 0.20f), Round(line.EndPoint));

        // So is a corner of an area, which is kept in the frame.
        board.Click(0.05, 0.05);
        // The polygon's second corner at (0.40, 0.50) is selected and dragged to (0.45, 0.45); the
        // first corner must stay put.
        board.Click(0.40, 0.50);
        board.Drag(0.40, 0.50, 0.45, 0.45);
        Assert.Equal(new SKPoint(0.45f, 0.45f), Round(polygon.Centers[1]));
        Assert.Equal(new SKPoint(0.20f, 0.50f), Round(polygon.Centers[0]));
        // The line's stored element must still be in the frame and hold the new start point.
        Assert.Contains(line.Element, board.Vm.SelectedFrame.DrawingElements);
        Assert.Equal(new SKPoint(0.20f, 0.30f), Round(line.Element.GetPointOrDefault("StartPoint")));
    }

    /// <summary>
    /// Rounds to two decimals so exact SKPoint equality holds on fractions that pick up float noise
    /// from pixel conversion.
    /// </summary>
    private static SKPoint Round(SKPoint p) => new(MathF.Round(p.X, 2), MathF.Round(p.Y, 2));

    [AvaloniaFact]
    public void A_double_click_edits_the_number_of_a_player_and_the_name_of_a_designed_player()
    {
        using var board = new Board();
        board.Tool("PlayerSymbol-5T1");
        board.Click(0.30, 0.40);
        board.Vm.SetDesignPlayerCommand.Execute("PlayerWithNumberAndTextSymbol");
        board.Pump();
        board.Click(0.60, 0.40);
        var player = (PlayerSymbol)board.Vm.DrawingSymbols[0];
        var designed = (PlayerWithNumberAndTextSymbol)board.Vm.DrawingSymbols[1];
        board.Tool("Selection");
        board.Click(0.05, 0.05);

        // A single click selects the player; DoubleClickUntil then repeats the double click until
        // a visible, focused TextBox appears.
        board.Click(0.30, 0.40);
        var box = board.DoubleClickUntil(0.30, 0.40, () => board.Window.GetVisualDescendants().OfType<TextBox>().SingleOrDefault(t => t.IsEffectivelyVisible && t.IsFocused));
        // SelectAll makes the typed 9 replace the old number, and Enter commits it.
        box.SelectAll();
        board.Window.KeyTextInput("9");
        board.Key(Key.Enter);
        board.Click(0.05, 0.05);
        Assert.Equal("9", player.PlayerNumber);

        // The designed player's editor opens on its number; its name is the second box.
        board.Click(0.60, 0.40);
        // The name box is found by its text Player; it is clicked to take focus before its text is
        // selected and replaced.
        var name = board.DoubleClickUntil(0.60, 0.40, () => board.Window.GetVisualDescendants().OfType<TextBox>().SingleOrDefault(t => t.IsEffectivelyVisible && t.Text == "Player"));
        board.ClickAt(name.TranslatePoint(new Point(name.Bounds.Width / 2, name.Bounds.Height / 2), board.Window)!.Value);
        name.SelectAll();
        board.Window.KeyTextInput("Keeper");
        // A name may have several lines, so Return stays in the box; a click outside commits.
        board.Click(0.05, 0.05);
        Assert.Equal("Keeper", designed.Text);
    }
}

/// <summary>The started App's board in a window, with pointer and key helpers.</summary>
internal sealed class Board : IDisposable
{
    private readonly CoachBoardAppTests.StartedApp? started;
    public Window Window { get; }
    public CoachBoardViewModel Vm { get; }
    /// <summary>
    /// The canvas is the view model's control, and its bounds are what board fractions refer to.
    /// </summary>
    public SKCanvasViewControl Canvas => Vm.CanvasViewControl;

    /// <summary>
    /// With web true the started App's own view and training are used; with web false a new
    /// football training with the default background is built and wrapped in a new CoachBoardView,
    /// whose repository gets null.
    /// </summary>
    public Board(bool web = true)
    {
        // The App is started in both cases: it lends the board its styles and resources.
        started = new CoachBoardAppTests.StartedApp();
        var view = started.View;
        if (!web)
        {
            var training = DBTraining.CreateNew();
            training.Title = "Desktop training";
            training.Sport = "Football";
            training.SportIndex = "0";
            training.FieldLines = "00";
            training.SetBackground("design", "default");
            view = new CoachBoardView(new CommonViewModel(training, false, new TrainingRepository(null)));
        }
        Vm = (CoachBoardViewModel)view.DataContext!;
        // A 960×600 window gives the canvas real bounds; Show and Pump lay it out before any At
        // call.
        Window = new Window { Width = 960, Height = 600, Content = view };
        Window.Show();
        Pump();
    }

    /// <summary>
    /// Maps board fractions to window coordinates: with a canvas 800 pixels wide, fx 0.25 is x 200
    /// in the canvas, then offset by where the canvas sits in the window.
    /// </summary>
    public Point At(double fx, double fy) =>
        Canvas.TranslatePoint(new Point(Canvas.Bounds.Width * fx, Canvas.Bounds.Height * fy), Window)!.Value;

    /// <summary>A point given in the board's pixels.</summary>
    public Point AtPixel(SKPoint p) => Canvas.TranslatePoint(new Point(p.X, p.Y), Window)!.Value;

    /// <summary>
    /// Each round runs the queued dispatcher jobs and then sleeps 20 ms, so the default five rounds
    /// take at least 100 ms and delayed work has time to come due between them.
    /// </summary>
    public void Pump(int rounds = 5)
    {
        for (int i = 0; i < rounds; i++)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }
    }

    /// <summary>Runs the UI until the probe finds something (an editor opens after a short delay).</summary>
    public T Until<T>(Func<T?> probe) where T : class
    {
        // Up to 100 probes, each followed by one pump round, about two seconds of sleep in all,
        // before giving up.
        for (int i = 0; i < 100; i++)
        {
            if (probe() is { } found)
                return found;
            Pump(1);
        }
        throw new Xunit.Sdk.XunitException("not found in time");
    }

    /// <summary>
    /// Double-clicks until the probe finds what the double click opens. The canvas takes two presses
    /// within 250 ms as a double click, and a headless re-render between them can take longer.
    /// </summary>
    public T DoubleClickUntil<T>(double fx, double fy, Func<T?> probe) where T : class
    {
        // At most three attempts: the first two swallow Until's timeout and retry, the third lets
        // it propagate.
        for (int attempt = 1; ; attempt++)
        {
            Click(fx, fy, doubleClick: true);
            try
            {
                return Until(probe);
            }
            catch (Xunit.Sdk.XunitException) when (attempt < 3)
            {
            }
        }
    }

    public void Tool(string name)
    {
        // The name goes to the toggle command as it stands; the pump lets the tool switch settle.
        Vm.ToggleDrawingToolCommand.Execute(name);
        Pump();
    }

    /// <summary>A click; presses further apart than the double-click time stay single clicks.</summary>
    public void Click(double fx, double fy, bool doubleClick = false, MouseButton button = MouseButton.Left) =>
        ClickAt(At(fx, fy), doubleClick, button);

    /// <summary>
    /// A second press pair is sent only for a double click; afterwards the pump and a 300 ms wait
    /// exceed the 250 ms double-click window, so the next press starts a new click.
    /// </summary>
    public void ClickAt(Point p, bool doubleClick = false, MouseButton button = MouseButton.Left)
    {
        Window.MouseDown(p, button);
        Window.MouseUp(p, button);
        if (doubleClick)
        {
            Window.MouseDown(p, button);
            Window.MouseUp(p, button);
        }
        Pump();
        Thread.Sleep(300);
        Pump(1);
    }

    public void Drag(double fx0, double fy0, double fx1, double fy1) => DragAt(At(fx0, fy0), At(fx1, fy1));

    public void DragAt(Point from, Point to, RawInputModifiers modifiers = RawInputModifiers.None)
    {
        Window.MouseDown(from, MouseButton.Left, modifiers);
        // Four evenly spaced moves with the left button held, each followed by running jobs, so
        // the canvas sees a drag rather than a jump; from x 100 to 200 it passes 125, 150, 175 and
        // 200.
        for (int i = 1; i <= 4; i++)
        {
            Window.MouseMove(from + (to - from) * (i / 4.0), modifiers | RawInputModifiers.LeftMouseButton);
            Dispatcher.UIThread.RunJobs();
        }
        Window.MouseUp(to, MouseButton.Left, modifiers);
        Pump();
        Thread.Sleep(300);
        Pump(1);
    }

    public void Key(Key key, RawInputModifiers modifiers = RawInputModifiers.None)
    {
        // Press and release, then ten pump rounds so the key's command and any redraw can finish.
        Window.KeyPress(key, modifiers, PhysicalKey.None, null);
        Window.KeyRelease(key, modifiers, PhysicalKey.None, null);
        Pump(10);
    }

    /// <summary>A player, a cone and a rectangle, drawn with their tools.</summary>
    public (DrawingSymbol Player, DrawingSymbol Cone, DrawingSymbol Rectangle) PlaceThree()
    {
        Tool("PlayerSymbol-5T1");
        Click(0.40, 0.40);
        Tool("EquipmentSymbol>cone");
        Click(0.60, 0.40);
        Tool("RectangleSymbol");
        Drag(0.30, 0.60, 0.40, 0.70);
        // The three placements are checked before they are returned in drawing order.
        Assert.Equal(3, Vm.DrawingSymbols.Count);
        return (Vm.DrawingSymbols[0], Vm.DrawingSymbols[1], Vm.DrawingSymbols[2]);
    }

    /// <summary>Opens the symbol menu with a right click and clicks the named item.</summary>
    public void MenuItem(double fx, double fy, string name)
    {
        // The right click opens the symbol menu; the named item is taken from the visible menu
        // items and clicked at its center.
        Click(fx, fy, button: MouseButton.Right);
        var item = Window.GetVisualDescendants().OfType<MenuItem>()
            .First(m => m.Name == name && m.IsEffectivelyVisible);
        var center = item.TranslatePoint(new Point(item.Bounds.Width / 2, item.Bounds.Height / 2), Window)!.Value;
        ClickAt(center);
    }

    public void Dispose()
    {
        // The window is closed before the started App is disposed.
        Window.Close();
        started?.Dispose();
    }
}
