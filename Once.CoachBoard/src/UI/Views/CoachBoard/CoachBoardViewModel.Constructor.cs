/*
 * Sets up the coach-board editor's view model from the shared training state. The constructor
 * keeps the common view model and reads the training's title and tactical boards from it. It
 * copies the board list, subscribes to later changes in that list and takes the first board as the
 * current frame. It then turns a table of names, tool factories and symbol factories into drawing
 * tool categories, loads the first board's drawing elements as symbols and selects the
 * selection-tool category. That selection has to come last, because it searches the categories the
 * loop has just built.
 */
using Avalonia.Threading;
using System.Collections.Concurrent;
using System.Diagnostics;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.Drawings.Symbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.DrawingSymbols;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.ViewModels;
using SkiaSharp;
using System.Text.Json;

namespace Once.CoachBoard.UI.Views.CoachBoard;

public partial class CoachBoardViewModel : ViewModelBase
{
    /// <summary>
    /// The 33 ms interval gives about 30 ticks per second (1000 / 33 ≈ 30.3). The timer is only
    /// created here and is not started.
    /// </summary>
    readonly DispatcherTimer dispatcherTimer = new() { Interval = TimeSpan.FromMilliseconds(33) };
    /// <summary>
    /// Starts as an empty list, so readers never see null before the list is filled.
    /// </summary>
    public List<DBCoachBoard> InitialBoardState { get; set; } = [];
    /// <summary>
    /// Starts at the origin (0, 0) until a pointer position is stored.
    /// </summary>
    public SKPoint lastPointerLocation = new(0, 0);
    /// <summary>
    /// Created but not started, so its elapsed time reads zero until it is started.
    /// </summary>
    readonly Stopwatch animationStopwatch = new();
    /// <summary>
    /// Starts empty, so an empty list means there is nothing to paste.
    /// </summary>
    public List<DrawingSymbol> ClipboardSymbols { get; set; } = [];
    /// <summary>
    /// Each entry is a set of strings, one set per group. The list starts empty, like the symbol
    /// clipboard above it.
    /// </summary>
    public List<HashSet<string>> ClipboardGroups { get; set; } = [];
    /// <summary>
    /// An empty string means no player design has been chosen yet.
    /// </summary>
    string selectedPlayerDesign = string.Empty;
    /// <summary>
    /// Starts with the default display defined by MovementPathFeature.
    /// </summary>
    MovementPathDisplay movementPathDisplay = MovementPathFeature.DefaultDisplay;
    /// <summary>
    /// A public field, separate from DrawingSymbols, that starts empty.
    /// </summary>
    public List<DrawingSymbol> Symbols = [];

    /// <summary>
    /// Requires a non-null commonViewModel, because the first lines read Training.Title and
    /// Training.TacticalBoards from it without any null check.
    /// </summary>
    public CoachBoardViewModel(CommonViewModel commonViewModel)
    {
        // Stored first because the next lines read the training title and boards through it.
        this.commonViewModel = commonViewModel;
        // A new board view always opens in edit mode.
        isInEditMode = true;
        // Copies the title once; later changes to the training's title do not update this field
        // through this code.
        trainingTitle = this.commonViewModel.Training.Title;

        // Commands are created before any boards or tool categories exist, so they cannot capture
        // those values at construction.
        InitCommands();
        // Picks the button padding by platform. Thickness takes left, top, right and bottom in
        // that order, so only the top value differs between the two branches.
        if (CommonViewModel.ApplicationTypeIsWeb)
        {
            // On web the top padding is -15, which moves the buttons up by 15 units.
            ButtonPadding = new Avalonia.Thickness(0, -15, 0, 0);
        }
        else
        {
            // On other platforms the top padding is 5, which moves the buttons down by 5 units.
            ButtonPadding = new Avalonia.Thickness(0, 5, 0, 0);
        }

        // The empty collection assigned here is replaced on the next line.
        tacticalBoards = [];
        // Spreads the training's boards into a new collection, which snapshots their current
        // order. Boards added or removed later do not appear in this copy unless the change
        // handler updates it.
        tacticalBoards = [.. CommonViewModel.Training.TacticalBoards];
        // Takes the first board as the current frame. With no boards, FirstOrDefault gives null
        // and no frame is selected.
        selectedFrame = CommonViewModel.Training.TacticalBoards.FirstOrDefault();
        // Subscribes to list changes so the view model hears about boards added or removed later.
        // The training's collection now keeps a reference to this view model through the handler.
        CommonViewModel.Training.TacticalBoards.CollectionChanged += TacticalBoards_CollectionChanged;

        // Starts from an empty category list. The loop below adds entries to
        // drawingToolCategories.
        DrawingToolCategories = [];
        // Starts with the default 2D camera settings.
        CameraInfo = DBCameraInfo.Default2D;

        // If drawingToolCategories is still null at this point, the constructor returns early. In
        // that case no categories are built, no drawing symbols are loaded and no tool is
        // selected.
        if (drawingToolCategories == null)
        {
            return;
        }

        // Each local factory creates a new tool instance per call, with Category set to the name
        // it receives. Categories therefore never share a tool object. Line tools, freehand, area,
        // shape, player and text tools each have their own factory.
        DrawingTool lineTool(string n) => new LineDrawingTool() { Category = n };
        DrawingTool freehandTool(string n) => new FreehandDrawingTool() { Category = n };
        DrawingTool areaTool(string n) => new AreaDrawingTool() { Category = n };
        DrawingTool geomTool(string n) => new GeometricShapeDrawingTool() { Category = n };
        // Player and equipment entries, and some others, share this one factory, so only the
        // category name passed in tells their tools apart.
        DrawingTool playerTool(string n) => new PlayerCircleDrawingTool() { Category = n };
        // Text tools are used for text and for the player variants that carry numbers, text or
        // jerseys.
        DrawingTool textTool(string n) => new TextDrawingTool() { Category = n };
        // Every player entry uses this factory, so all of them produce the same PlayerSymbol type
        // built with a null argument. Their differences can only come from the entry name.
        DrawingSymbol? playerSym() => new PlayerSymbol(null);
        // Every equipment entry, including BallSymbol and the small goal entries, builds an
        // EquipmentSymbol with a null argument. The entry name is what separates the variants.
        DrawingSymbol? equipSym() => new EquipmentSymbol(null);

        // Each tuple holds a category name, a factory that builds the tool from that name, and a
        // factory that builds a new symbol. The array order sets the order in which categories are
        // added. Entries with a fixed variant set a property while building the symbol, such as
        // PolygonSymbol's IsDashed (0.0 or 1) or PolylineSymbol's PolylineType (0 or 1). The final
        // Selection entry has no symbol factory; null! only silences the nullable warning and does
        // not create a value.
        var tabs = new[] {
            ("LineSymbol", (Func<string, DrawingTool>) lineTool, (Func<DrawingSymbol?>) (() => new LineSymbol(null))),
            ("DashedLineSymbol", (Func<string, DrawingTool>) lineTool, (Func<DrawingSymbol?>) (() => new DashedLineSymbol(null))),
            ("LineArrowSymbol", (Func<string, DrawingTool>) lineTool, (Func<DrawingSymbol?>) (() => new LineArrowSymbol(null))),
            ("DashedLineArrowSymbol", (Func<string, DrawingTool>) lineTool, (Func<DrawingSymbol?>) (() => new DashedLineArrowSymbol(null))),
            ("PickAndRollSymbol", (Func<string, DrawingTool>) lineTool, (Func<DrawingSymbol?>) (() => new PickAndRollSymbol(null))),
            ("DashedPickAndRollSymbol", (Func<string, DrawingTool>) lineTool, (Func<DrawingSymbol?>) (() => new DashedPickAndRollSymbol(null))),
            ("CurvedLineArrowSymbol", (Func<string, DrawingTool>) lineTool, (Func<DrawingSymbol?>) (() => new CurvedLineArrowSymbol(null))),
            ("FreehandSymbol", (Func<string, DrawingTool>) freehandTool, (Func<DrawingSymbol?>) (() => new FreehandSymbol(null))),
            ("DoubleLineArrowSymbol", (Func<string, DrawingTool>) lineTool, (Func<DrawingSymbol?>) (() => new DoubleLineArrowSymbol(null))),
            ("DoubleDashedLineArrowSymbol", (Func<string, DrawingTool>) lineTool, (Func<DrawingSymbol?>) (() => new DoubleDashedLineArrowSymbol(null))),
            ("SemicircleLineSymbol", (Func<string, DrawingTool>) lineTool, (Func<DrawingSymbol?>) (() => new SemicircleLineSymbol(null))),
            ("RoundedLineArrowSymbol", (Func<string, DrawingTool>) lineTool, (Func<DrawingSymbol?>) (() => new RoundedLineArrowSymbol(null))),
            ("DashedRoundedLineArrowSymbol", (Func<string, DrawingTool>) lineTool, (Func<DrawingSymbol?>) (() => new DashedRoundedLineArrowSymbol(null))),
            ("PolygonSymbol", (Func<string, DrawingTool>) areaTool, (Func<DrawingSymbol?>) (() => new PolygonSymbol(null) { IsDashed = 0.0 })),
            ("CircleSymbol", (Func<string, DrawingTool>) geomTool, (Func<DrawingSymbol?>) (() => new CircleSymbol(null))),
            ("DashedCircleSymbol", (Func<string, DrawingTool>) geomTool, (Func<DrawingSymbol?>) (() => new DashedCircleSymbol(null))),
            ("EllipseSymbol", (Func<string, DrawingTool>) geomTool, (Func<DrawingSymbol?>) (() => new EllipseSymbol(null))),
            ("DashedEllipseSymbol", (Func<string, DrawingTool>) geomTool, (Func<DrawingSymbol?>) (() => new DashedEllipseSymbol(null))),
            ("RectangleSymbol", (Func<string, DrawingTool>) geomTool, (Func<DrawingSymbol?>) (() => new RectangleSymbol(null))),
            ("DashedRectangleSymbol", (Func<string, DrawingTool>) geomTool, (Func<DrawingSymbol?>) (() => new DashedRectangleSymbol(null))),
            ("PlayerSymbol-1T1", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-2T1", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-3T1", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-4T1", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-5T1", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-6T1", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-7T1", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-8T1", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-9T1", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-10T1", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-11T1", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-1T2", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-2T2", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-3T2", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-4T2", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-5T2", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-6T2", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-7T2", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-8T2", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-9T2", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-10T2", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-11T2", (Func<string, DrawingTool>) playerTool, playerSym),
            ("EquipmentSymbol>soccerBall-black", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>soccerBall-blue", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>soccerBall-red", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>cone", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>redObstacleComplete", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>redFlag", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>blueObstacle", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>redObstacle", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>yellowObstacle", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>blueEllipse", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>redEllipse", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>yellowEllipse", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>redGoal", (Func<string, DrawingTool>) playerTool, equipSym),
            ("SmallGoalSymbol", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>yellowMan", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>whiteGoalTopView", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>whiteGoalLeftToRightView", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>whiteGoalRightToLeftView", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>cIconBlack", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>cIconBrown", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>cIconYellow", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>stairs-horizontal", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>mat", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>brownObstacleHorizontal", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>brownObstacleVertical", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>yellowGoal", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>obstacleHorizontal", (Func<string, DrawingTool>) playerTool, equipSym),
            ("ObstacleVerticalSymbol", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>trampolin", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>blackGrid", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>weight", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>brownObstacle", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>tennisBall", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>volleyballBall", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>playerOnTheBoard", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>football-cone-blue", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>football-cone-red", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>football-cone-yellow", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>yellow-obstacle", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>yellow-flag", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>yellow-stick", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>red-stick", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>ljestve-crno-crvene", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>ljestve-crno-zute", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>ljestve-crvene", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>ljestve-zute", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>white-obstacle-small", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>white-circle", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>white-obstacle", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>white-flag", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>white-goal", (Func<string, DrawingTool>) playerTool, equipSym),
            ("WhiteSmallGoalSymbol", (Func<string, DrawingTool>) playerTool, equipSym),
            ("PlayerSymbol-0T1", (Func<string, DrawingTool>) playerTool, playerSym),
            ("PlayerSymbol-0T2", (Func<string, DrawingTool>) playerTool, playerSym),
            ("EquipmentSymbol>white-stick", (Func<string, DrawingTool>) playerTool, equipSym),
            ("TextSymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new TextSymbol(null))),
            ("EquipmentSymbol>basketball_ball", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>handball_ball", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>handball_ball2", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>hockey-pack2", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>american_fotball_ball", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>rugby-ball", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>hockeyBall", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>hockeyGoal", (Func<string, DrawingTool>) playerTool, equipSym),
            ("PlayerWithNumberAndTextSymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new PlayerWithNumberAndTextSymbol(null))),
            ("PlayerWithNumberAndTextWithoutTextBackgroundSymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new PlayerWithNumberAndTextWithoutTextBackgroundSymbol(null))),
            ("PlayerWithOnlyTextSymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new PlayerWithOnlyTextSymbol(null))),
            ("PlayerWithOnlyNumberSymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new PlayerWithOnlyNumberSymbol(null))),
            ("EquipmentSymbol>whiteGoalVerticalView", (Func<string, DrawingTool>) playerTool, equipSym),
            ("PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol(null))),
            ("PlayerWithOnlyNumberAndCircleShineSymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new PlayerWithOnlyNumberAndCircleShineSymbol(null))),
            ("PlayerWithJerseySymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new PlayerWithJerseySymbol(null))),
            ("PlayerWithJerseyAndTextSymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new PlayerWithJerseyAndTextSymbol(null))),
            ("EquipmentSymbol>leftGoal", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>rightGoal", (Func<string, DrawingTool>) playerTool, equipSym),
            ("PlayerCrossSymbol", (Func<string, DrawingTool>) playerTool, (Func<DrawingSymbol?>) (() => new PlayerCrossSymbol(null))),
            ("PlayerCircleAnimationSymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new PlayerCircleAnimationSymbol(null))),
            ("PlayerWithOnlyNumberAndArrowSymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new PlayerWithOnlyNumberAndArrowSymbol(null))),
            ("PlayerWithSleevesSymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new PlayerWithSleevesSymbol(null))),
            ("PlayerAreaSymbol", (Func<string, DrawingTool>) areaTool, (Func<DrawingSymbol?>) (() => new PlayerAreaSymbol(null))),
            ("PlayerFormationSymbol", (Func<string, DrawingTool>) areaTool, (Func<DrawingSymbol?>) (() => new PlayerFormationSymbol(null))),
            ("EquipmentSymbol>black-goal", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>blackleftGoal", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>blackRightGoal", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>blackGoalLeftToRightView", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>blackGoalRightToLeftView", (Func<string, DrawingTool>) playerTool, equipSym),
            ("EquipmentSymbol>BlackGoalVerticalView", (Func<string, DrawingTool>) playerTool, equipSym),
            ("PlayerWithOnlyNumberWithinSquareSymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new PlayerWithOnlyNumberWithinSquareSymbol(null))),
            ("PlayerWithOnlyNumberWithinTriangleSymbol", (Func<string, DrawingTool>) textTool, (Func<DrawingSymbol?>) (() => new PlayerWithOnlyNumberWithinTriangleSymbol(null))),
            ("PolylineSymbol-0", (Func<string, DrawingTool>) areaTool, (Func<DrawingSymbol?>) (() => new PolylineSymbol(null) { PolylineType = 0 })),
            ("PolylineSymbol-1", (Func<string, DrawingTool>) areaTool, (Func<DrawingSymbol?>) (() => new PolylineSymbol(null) { PolylineType = 1 })),
            ("DashedPlayerCrossSymbol", (Func<string, DrawingTool>) playerTool, (Func<DrawingSymbol?>) (() => new DashedPlayerCrossSymbol(null))),
            ("DashedRoundedLineSymbol", (Func<string, DrawingTool>) lineTool, (Func<DrawingSymbol?>) (() => new DashedRoundedLineSymbol(null))),
            ("PolygonSymbol-dashed", (Func<string, DrawingTool>) areaTool, (Func<DrawingSymbol?>) (() => new PolygonSymbol(null) { IsDashed = 1 })),
            ("BallSymbol", (Func<string, DrawingTool>) playerTool, equipSym),
            ("Selection", (Func<string, DrawingTool>) ((string n) => new SelectionTool() { Category = n }), (Func<DrawingSymbol?>) null!),
        };

        // Deconstructs each tuple into c (the name), e (the tool factory) and f (the symbol
        // factory).
        foreach (var (c, e, f) in tabs)
        {
            // Adds one category per tuple, in table order, by passing the name and both factories
            // to GenericSelectionToolCategoryFactory. The table has no repeated names.
            drawingToolCategories?.Add(GenericSelectionToolCategoryFactory(c, e, f));
        }

        if (CommonViewModel.Training.TacticalBoards.Count > 0)
        {
            // Converts each stored drawing element with
            // DrawingSymbol.DBDrawingElement2DrawingSymbol, keeping the element order, then
            // spreads the result into a new collection. For example, a first board with three
            // elements produces three symbols in the same order. With no boards, DrawingSymbols is
            // not assigned here.
            this.DrawingSymbols = [.. SelectedFrame.DrawingElements.Select(DrawingSymbol.DBDrawingElement2DrawingSymbol).ToList()];
        }

        // Searches by tool type rather than by position, so reordering the table does not change
        // which category is selected first. If no category holds a SelectionTool, FirstOrDefault
        // leaves the selection null.
        SelectedDrawingToolCategory = DrawingToolCategories.FirstOrDefault(x => x.DrawingTool is SelectionTool);
    }
}
