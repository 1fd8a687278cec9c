/*
 * Draws and drives the selection overlay for drawing symbols on the coach board canvas. It builds
 * groups of edit elements (one group per selected symbol) and hit-tests the pointer against them.
 * It moves one element or a whole multi-selection while the pointer is dragged, paints outlines
 * and handle circles through a Skia custom draw op, and places a floating button panel and a
 * context menu. For player symbols it also shows an inline editor whose values are read from and
 * written to the symbol by property name through reflection, keyed on the PlayerDesign string. A
 * press builds boxes if needed, hit-tests and sets CurrentSymbol and the drag flags; moves feed
 * the PointerPosition setter, which moves symbols and rebuilds the boxes; a release clears the
 * drag state. EditElementsList, EditElements, CurrentSymbol and the drag flags are shared by all
 * of these paths.
 */
using Avalonia;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System.Collections.Generic;
using SkiaSharp;
using System.Collections.ObjectModel;
using Avalonia.Media;
using System.Linq;
using Avalonia.Skia;
using Once.CoachBoard.UI.Views.CoachBoard;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.Controls;
using System;
using System.Threading.Tasks;

namespace Once.CoachBoard.UI.DrawingSymbols.EditElements
{
    public partial class BoundingBoxEditElement : DrawingSymbolEditElement
    {
        // Store initial positions of all symbols when drag starts
        private Dictionary<DrawingSymbol, SKPoint> initialSymbolPositions = new Dictionary<DrawingSymbol, SKPoint>();
        /// <summary>
        /// Set on a press that hits an element while more than one symbol is selected. Cleared on
        /// release and by CancelPointerDrag. While true, the PointerPosition setter takes the group
        /// path instead of moving CurrentSymbol alone.
        /// </summary>
        private bool isGroupDragging = false;
        /// <summary>
        /// Pointer position at the press that started a group drag. Group deltas are measured from
        /// this fixed point, not from the previous move. For example, a press at (100,50) with the
        /// pointer now at (130,40) gives a delta of (30,-10) for every symbol.
        /// </summary>
        private SKPoint dragStartPoint;
        /// <summary>
        /// Latest pointer position, stored through HoverPointPosition. RenderToCanvas uses it to
        /// decide which handle circle gets the hover highlight.
        /// </summary>
        private SKPoint hoverPointPosition;
        /// <summary>
        /// Recorded when the pointer enters the control, and again whenever the hover hit test in
        /// OnPointerMoved finds a symbol.
        /// </summary>
        private SKPoint pointerEnteredPosition;
        /// <summary>
        /// Position of the latest press, after NaN and infinite coordinates have been replaced by
        /// 0.
        /// </summary>
        private SKPoint pointerPressedPosition;

        #region fields

        /// <summary>
        /// Edit elements of the single-symbol case. CreateBoundingBox assigns this only when it was
        /// given exactly one symbol; with several symbols it keeps whatever it held before. Several
        /// paths treat null as "never built" and call CreateBoundingBox lazily.
        /// </summary>
        List<DrawingSymbolEditElement> EditElements;

        /// <summary>
        /// The edit element being moved. A press clears it and then sets it only when the hit test
        /// succeeds, and CancelPointerDrag clears it. RenderToCanvas defaults it to the last
        /// element of EditElements while it is null.
        /// </summary>
        DrawingSymbolEditElement CurrentSymbol;

        /// <summary>
        /// Assigned only by the two-argument constructor. Its lastPointerLocation is the reference
        /// point used to turn pointer moves into drag distances.
        /// </summary>
        CoachBoardViewModel _coachBoardViewModel;
        /// <summary>
        /// One inner list per symbol, in the order the symbols were supplied. CreateBoundingBox and
        /// CreateBoundingBoxesForSelection both clear it before rebuilding, so it always reflects
        /// the latest build only.
        /// </summary>
        private readonly List<List<DrawingSymbolEditElement>> EditElementsList = new();


        #endregion

        #region properties

        /// <summary>
        /// Write-only entry point for drag moves. A group drag shifts every stored symbol by the
        /// same delta from the drag start. Otherwise the value is clamped to the board and applied
        /// to CurrentSymbol. Both paths end by rebuilding boxes and requesting a redraw.
        /// </summary>
        private SKPoint PointerPosition
        {
            set
            {
                // Requires both the group flag and at least one stored start position; with an
                // empty dictionary the value falls through to the single-element path.
                if (isGroupDragging && initialSymbolPositions.Count > 0)
                {
                    // Calculate delta from drag start
                    SKPoint delta = new SKPoint(
                        value.X - dragStartPoint.X,
                        value.Y - dragStartPoint.Y
                    );

                    // Pairs the nth stored symbol with the nth group in EditElementsList. This
                    // relies on both following the same order and on there being at least as many
                    // groups as stored symbols, otherwise the indexer throws.
                    int index = 0;
                    // Update all symbols relative to their initial positions
                    foreach (var kvp in initialSymbolPositions)
                    {
                        // Each entry maps a selected symbol to its absolute position captured when
                        // the drag began.
                        DrawingSymbol symbol = kvp.Key;
                        // Start positions never change during a drag, so the relative spacing
                        // between symbols comes only from adding the same delta to each one.
                        SKPoint initialPos = kvp.Value;

                        // Calculate new position (maintains relative positions)
                        SKPoint newSymbolPos = new SKPoint(
                            initialPos.X + delta.X,
                            initialPos.Y + delta.Y
                        );

                        // Lets a grouping parent react to the child change; a top-level symbol has
                        // no parent and the call is skipped.
                        symbol.ParentSymbol?.OnChildUpdated(symbol);
                        // FirstOrDefault takes the first element of the matching group.
                        // UpdatePosition rebuilds every group from the current selection, so the
                        // list this index reads from is replaced on each pass of the loop.
                        UpdatePosition(((DrawingSymbolEditElement)(EditElementsList[index]).FirstOrDefault()));

                        // Requests a redraw per symbol. Avalonia coalesces these invalidations
                        // into one render pass.
                        InvalidateVisual();
                        index++;

                    }

                    // Final invalidate so that bounding boxes for all moved symbols are repainted
                    // together.
                    InvalidateVisual(); // Redraw all bounding boxes
                    // Returning here keeps a group drag from also running the single-element clamp
                    // below.
                    return;
                }

                // Single-element path. It only runs when a press hit an edit element, because that
                // is where CurrentSymbol is set.
                if (CurrentSymbol is not null)
                {
                    // The symbol behind the element, passed to the board-clamping helpers.
                    var newSymbol = CurrentSymbol.DrawingSymbol;

                    // EditIndex 0 is the element that covers the whole symbol, so the whole symbol
                    // is kept on the board. Every other index (a child or a corner handle) is
                    // clamped as a single point.
                    value = CurrentSymbol.EditIndex == 0 ? SKCanvasViewControl.KeepOnBoard(newSymbol, value) : SKCanvasViewControl.KeepPointOnBoard(newSymbol, value);
                    // The position is set before UpdatePosition, so the boxes rebuilt next are
                    // measured from the new location.
                    CurrentSymbol.SetAbsolutePosition(value);
                    // Lets a grouping parent recompute itself after one of its children moved.
                    CurrentSymbol.DrawingSymbol.ParentSymbol?.OnChildUpdated(CurrentSymbol.DrawingSymbol);
                    // Rebuilds all boxes from the selection and notifies the parent once more.
                    UpdatePosition(CurrentSymbol);
                    // Repaints the overlay at the new position.
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Reads the selection straight from the canvas control. This requires DrawingTarget to be
        /// an SKCanvasViewControl, because the `as` cast yields null for any other type and the
        /// property access then throws.
        /// </summary>
        public ObservableCollection<DrawingSymbol> SelectedDrawingSymbols
        {
            get { return (DrawingTarget as SKCanvasViewControl).SelectedDrawingSymbols; }
        }

        /// <summary>
        /// Read access to the view model passed to the constructor. It stays null when the
        /// parameterless constructor was used.
        /// </summary>
        private CoachBoardViewModel CoachBoardViewModel
        {
            get { return _coachBoardViewModel; }
        }

        /// <summary>
        /// Reads a property named PlayerDesign by reflection and returns its string form. The
        /// result is null when the symbol type has no such property. Callers compare it against
        /// fixed design names, and several branches use IsNullOrEmpty so that a null design is
        /// handled like an empty one.
        /// </summary>
        private string PlayerDesign
        {
            get { return SelectedDrawingSymbol.GetType().GetProperty("PlayerDesign")?.GetValue(SelectedDrawingSymbol).ToString(); }
        }

        /// <summary>
        /// Target of all editor reads and writes. It is the symbol under CurrentSymbol when that is
        /// a player symbol, for example a single player inside a player group being edited, and
        /// falls back to this element's own DrawingSymbol in every other case.
        /// </summary>
        private DrawingSymbol SelectedDrawingSymbol
        {
            get
            {
                if (CurrentSymbol is null || CurrentSymbol.DrawingSymbol is null || !CurrentSymbol.DrawingSymbol.IsPlayerSymbol)
                    return DrawingSymbol;
                return CurrentSymbol.DrawingSymbol;
            }
        }

        /// <summary>
        /// Storing the hover point also invalidates the control, so the hover highlight follows
        /// every pointer move.
        /// </summary>
        private SKPoint HoverPointPosition
        {
            set
            {
                hoverPointPosition = value;
                InvalidateVisual();
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Loads the XAML only. No handlers or view model are attached, so members that dereference
        /// the view model need the two-argument constructor.
        /// </summary>
        public BoundingBoxEditElement()
        {
            InitializeComponent();


        }

        /// <summary>
        /// Attaches keyboard, pointer and layout handlers, stores the symbol and view model,
        /// resolves the context menu items and wires each item to its handler.
        /// </summary>
        public BoundingBoxEditElement(DrawingSymbol drawingSymbol, CoachBoardViewModel boardViewModel)
        {
            InitializeComponent();
            // Registers this instance as DSEditElement before any handler is attached.
            CoachBoardViewModel.DSEditElement = this;
            // Layout passes build the boxes lazily once the control has a non-zero size.
            this.LayoutUpdated += OnLayoutUpdated;

            // Key releases drive the inline player editor and close the context menu on Escape.
            this.KeyUp += BoundingBoxEditElement_KeyUp;
            this.PointerEntered += OnPointerEntered;
            // The delete, confirm and rotate button grids share their handlers with the matching
            // context menu items wired below.
            deleteButtonGrid.PointerPressed += DeleteButtonGrid_PointerPressed;
            buttonGrid.PointerPressed += ButtonGrid_PointerPressed;
            rotateButtonGrid.PointerPressed += RotateButtonGrid_PointerPressed;

            // DrawingSymbol is this element's own symbol. SelectedDrawingSymbol falls back to it
            // and the context menu reads it.
            DrawingSymbol = drawingSymbol;
            _coachBoardViewModel = boardViewModel;

            {
                // The null-forgiving operator only silences compiler warnings; a name missing from
                // the XAML still leaves the field null.
                contextMenu = this.FindControl<ContextMenu>("contextMenu")!;
                copyMI = this.FindControl<MenuItem>("copyMI")!;
                deleteMI = this.FindControl<MenuItem>("deleteMI")!;
                editMI = this.FindControl<MenuItem>("editMI")!;
                rotateMI = this.FindControl<MenuItem>("rotateMI")!;
                moveBehindMI = this.FindControl<MenuItem>("moveBehindMI")!;
                moveToFrontMI = this.FindControl<MenuItem>("moveToFrontMI")!;
                moveForwardMI = this.FindControl<MenuItem>("moveForwardMI")!;
                moveBackwardMI = this.FindControl<MenuItem>("moveBackwardMI")!;
                currentLayerMI = this.FindControl<MenuItem>("currentLayerMI")!;
            }

            // For a player symbol created with an empty Text, the Initialized handler seeds a
            // default text and opens the editor.
            this.Initialized += BoundingBoxEditElement_Initialized;

            // Menu items react to PointerPressed instead of Click, reusing the same handlers as
            // the floating buttons.
            deleteMI.PointerPressed += DeleteButtonGrid_PointerPressed;
            rotateMI.PointerPressed += RotateButtonGrid_PointerPressed;
            editMI.PointerPressed += EditMI_PointerPressed;
            copyMI.PointerPressed += CopyMI_PointerPressed;

            moveToFrontMI.PointerPressed += MoveToFrontMI_PointerPressed;
            moveBehindMI.PointerPressed += MoveBehindMI_PointerPressed;
            moveBackwardMI.PointerPressed += MoveBackwardMI_PointerPressed;
            moveForwardMI.PointerPressed += MoveForwardMI_PointerPressed;

            // Gives XAML bindings the view model as their source when no DataContext was
            // inherited.
            if (DataContext == null)
                DataContext = _coachBoardViewModel;





        }

        /// <summary>
        /// The four layer-ordering handlers forward to the canvas control. The null-conditional
        /// call makes each one do nothing when DrawingTarget is not an SKCanvasViewControl.
        /// </summary>
        private void MoveForwardMI_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            SKCanvasViewControl? skCanvasViewControl = this.DrawingTarget as SKCanvasViewControl;
            skCanvasViewControl?.MoveForward();

        }

        private void MoveBackwardMI_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            SKCanvasViewControl skCanvasViewControl = this.DrawingTarget as SKCanvasViewControl;
            skCanvasViewControl?.MoveBackward();
        }

        private void MoveBehindMI_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            SKCanvasViewControl skCanvasViewControl = this.DrawingTarget as SKCanvasViewControl;
            skCanvasViewControl?.MoveBehind();
        }

        private void MoveToFrontMI_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            SKCanvasViewControl skCanvasViewControl = this.DrawingTarget as SKCanvasViewControl;
            skCanvasViewControl?.MoveToFront();
        }

        /// <summary>
        /// The press is marked handled first so it does not reach parent controls. The copy command
        /// then acts on the current selection, and the menu is hidden.
        /// </summary>
        private void CopyMI_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            e.Handled = true;
            CoachBoardViewModel.CopySelectedSymbolsCommand.Execute(null);
            contextMenu.IsVisible = false;
        }

        /// <summary>
        /// Opens the inline editor for the selected player symbol and hides the menu behind it.
        /// </summary>
        private void EditMI_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            EnterEditMode();
            contextMenu.IsVisible = false;
            e.Handled = true;
        }

        /// <summary>
        /// Runs once the control is initialized. Every condition must hold: a player symbol, a
        /// non-empty design, a Text property whose value is empty, and a resolved EditArea.
        /// </summary>
        private void BoundingBoxEditElement_Initialized(object sender, EventArgs e)
        {
            if (SelectedDrawingSymbol.IsPlayerSymbol == true
                && !string.IsNullOrEmpty(PlayerDesign)
                && SelectedDrawingSymbol.GetType().GetProperty("Text") != null
                && string.IsNullOrEmpty(SelectedDrawingSymbol.GetType().GetProperty("Text").GetValue(SelectedDrawingSymbol) as string)
                && EditArea != null)
            {
                // Only the four designs that show a name get the default text and a resized box;
                // every design that passes the outer check still opens the editor.
                if (PlayerDesign == "PlayerWithNumberAndText" ||
                    PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" ||
                    PlayerDesign == "PlayerWithOnlyText" ||
                    PlayerDesign == "PlayerWithJerseyAndText")
                {
                    // Seeds a default name so a freshly placed text player is not drawn empty.
                    SelectedDrawingSymbol.GetType().GetProperty("Text").SetValue(SelectedDrawingSymbol, "Player");
                    // Sizes the symbol from its FontSize: width 8 times and height 2.7 times. For
                    // example, FontSize 10 gives (80, 27). The (double) casts unbox, so FontSize
                    // must hold a double.
                    SelectedDrawingSymbol.AbsoluteSize = new SKPoint((float)(8 * (double)SelectedDrawingSymbol.GetType().GetProperty("FontSize").GetValue(SelectedDrawingSymbol)), (float)(2.7f * (double)SelectedDrawingSymbol.GetType().GetProperty("FontSize").GetValue(SelectedDrawingSymbol)));
                }
                // Opens the editor with its text selected so the default name can be typed over at
                // once.
                EnterEditMode();
            }
        }

        /// <summary>
        /// Rotation works on equipment symbols through the view model command. The press is handled
        /// and the menu closed.
        /// </summary>
        private void RotateButtonGrid_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            e.Handled = true;
            CoachBoardViewModel.RotateEquipmentSymbolCommand.Execute(null);
            contextMenu.IsVisible = false;


        }

        /// <summary>
        /// True only between a left press that hit an edit element and the next release or cancel.
        /// A right press never sets it, so opening the context menu does not start a drag.
        /// </summary>
        private bool isPointerDragActive = false;
        /// <summary>
        /// True while the inline editor is open. It lets both SetButtonPosition overloads place the
        /// panel even in television mode.
        /// </summary>
        private bool isEditModeIsOn = false;
        /// <summary>
        /// Escape closes the context menu and stops there. For player symbols with the menu hidden,
        /// the handler sets the editor's length limit per design (25 characters for name designs, 3
        /// for number-only designs), handles Tab focus, reopens a hidden editor, and resizes the
        /// editor to the typed text.
        /// </summary>
        private void BoundingBoxEditElement_KeyUp(object sender, Avalonia.Input.KeyEventArgs e)
        {
            // The design is read once here, so the many comparisons below share one reflection
            // lookup.
            string playerDesign = PlayerDesign;
            // Escape is handled before the player checks, so it closes the menu for every kind of
            // symbol.
            if ((e.Key == Key.Escape))
            {
                CoachBoardViewModel.CloseContextMenu.Execute(null);
                e.Handled = true;
                return;

            }

            // Nothing is done while the context menu is open, so key releases there do not reach
            // the editor.
            if (SelectedDrawingSymbol.IsPlayerSymbol == true && contextMenu.IsVisible == false)
            {
                {
                    // A null or empty design skips the length rules but still reaches the Tab,
                    // reopen and resize steps.
                    if (!string.IsNullOrEmpty(playerDesign))
                    {
                        // Name designs allow multi-line text up to 25 characters. The box is
                        // refilled from the symbol's Text only when it is empty.
                        if (playerDesign == "PlayerWithNumberAndText" ||
                       playerDesign == "PlayerWithNumberAndTextWithoutTextBackground" ||
                       playerDesign == "PlayerWithOnlyText" ||
                       playerDesign == "PlayerWithJerseyAndText")
                        {
                            // These property changes set up the editor before the resize step
                            // below measures it.
                            EditArea.FindControl<TextBox>("txtEditText").AcceptsReturn = true;
                            EditArea.FindControl<TextBox>("txtEditText").MaxLength = 25;
                            if (EditArea.FindControl<TextBox>("txtEditText").Text.Count() < 1)
                                EditArea.FindControl<TextBox>("txtEditText").Text = SelectedDrawingSymbol.GetType().GetProperty("Text").GetValue(SelectedDrawingSymbol)?.ToString();
                            // Marks the key as consumed once the editor has been configured.
                            e.Handled = true;
                        }
                        else if (playerDesign == "PlayerWithOnlyNumber"
                              || playerDesign == "PlayerWithOnlyNumberWithinSquare"
                              || playerDesign == "PlayerWithOnlyNumberWithinTriangle"
                              || playerDesign == "PlayerWithOnlyNumberAndCircleShine"
                              || playerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground"
                              || playerDesign == "PlayerWithJersey"
                              || playerDesign == "PlayerCircleAnimation"
                              || playerDesign == "PlayerWithOnlyNumberAndArrow"
                       )
                        {
                            // Number-only designs keep the number in txtEditText and limit it to 3
                            // characters.
                            EditArea.FindControl<TextBox>("txtEditText").AcceptsReturn = true;
                            EditArea.FindControl<TextBox>("txtEditText").MaxLength = 3;
                            e.Handled = true;
                        }
                    }

                    // Tab keeps the selection in txtEditText when that box already has focus. In
                    // every other case focus and selection move to txtEditNumber.
                    if (e.Key == Key.Tab && EditArea is not null)
                    {
                        if (EditArea.FindControl<TextBox>("txtEditText").IsFocused)
                        {
                            EditArea.FindControl<TextBox>("txtEditText").Focus();
                            EditArea.FindControl<TextBox>("txtEditText").SelectAll();
                        }
                        else
                        {
                            EditArea.FindControl<TextBox>("txtEditNumber").Focus();
                            EditArea.FindControl<TextBox>("txtEditNumber").SelectAll();
                        }


                    }

                    // Typing while the editor is hidden reopens it without selecting its contents.
                    if (EditArea is not null && EditArea.IsVisible == false)
                    {
                        EnterEditModeNoSelect();
                    }
                    // Width that drives the measuring font size. Name-only designs and symbols
                    // without a size use the fixed relative size 0.036, whose Y is scaled by the
                    // canvas aspect ratio. That branch reads CurrentSymbol.DrawingSymbol, so it
                    // needs CurrentSymbol to be set.
                    float EditAreaWidth;
                    if (playerDesign != "PlayerWithOnlyText" && !SelectedDrawingSymbol.AbsoluteSize.IsEmpty)
                        EditAreaWidth = SelectedDrawingSymbol.AbsoluteSize.X;
                    else
                        EditAreaWidth = SelectedDrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.036f,0.036f * CurrentSymbol.DrawingSymbol.GetCanvasAspectRatio())).X;
                    // Measures the current text at a font size of width/2 × 1.4, using 18 when
                    // that is below 8 or above 80. For example, a width of 40 gives 28, while a
                    // width of 200 gives 140, which is out of range, so 18 is used.
                    var txt = new FormattedText(EditArea.FindControl<TextBox>("txtEditText").Text, // The text you want to measure
                            System.Globalization.CultureInfo.CurrentCulture, // Culture info
                            System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight, // Flow direction
                            new Typeface(EditArea.FindControl<TextBox>("txtEditText").FontFamily, EditArea.FindControl<TextBox>("txtEditText").FontStyle, EditArea.FindControl<TextBox>("txtEditText").FontWeight), // Font
                            (double)((EditAreaWidth / 2f * 1.4f) < 8f || (EditAreaWidth / 2f * 1.4f) > 80f ? 18f : (EditAreaWidth / 2f * 1.4f)), //Font size changes with area width, too narrow or too wide would fallback to default font size
                            null); // Brush
                    // Short text keeps a 100-wide editor. From 110 upward the editor grows to half
                    // the measured width plus 30; for example, a measured width of 200 gives 130.
                    if (txt.Width < 110)
                        EditArea.Width = 100;
                    else
                        EditArea.Width = txt.Width / 2 + 30;
                }
            }
        }


        #endregion

        /// <summary>
        /// Handles the confirm button. The synchronous part hides the buttons, resets the sidebar,
        /// clears the selection and turns edit mode off. A posted callback runs 100 ms later and
        /// copies the editor values back into the symbol and its parent's lists, hides the editor,
        /// reports the change, and switches the tool back to Selection.
        /// </summary>
        private void ButtonGrid_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            Dispatcher.UIThread.Post(async () =>
            {
                // The delay makes the commit run after this handler has already returned and done
                // its synchronous cleanup.
                await Task.Delay(100);
                string playerDesign = PlayerDesign;
                // The commit runs only while the editor is visible. The tool reset at the end of
                // the callback runs in every case.
                if (EditArea is not null && SelectedDrawingSymbol.IsPlayerSymbol == true && EditArea.IsVisible == true)
                {
                    // Values are written back only for a child of a parent symbol; a top-level
                    // player symbol skips straight to hiding the editor.
                    if (SelectedDrawingSymbol.ParentSymbol != null)
                    {
                        // Both editor boxes are resolved here, because every design branch below
                        // writes from one or both of them.
                        TextBox editNumber = EditArea.FindControl<TextBox>("txtEditNumber");
                        TextBox editText = EditArea.FindControl<TextBox>("txtEditText");
                        // The parent's number list is read by reflection; the result is null when
                        // the parent has no such property or it is not an
                        // ObservableCollection<string>.
                        ObservableCollection<string>? playerNumbers =
                SelectedDrawingSymbol.ParentSymbol.GetType().GetProperty("PlayerNumbers")?.GetValue(SelectedDrawingSymbol.ParentSymbol) as ObservableCollection<string>;

                        // Names are looked up the same way and are only written for designs that
                        // show a name.
                        ObservableCollection<string>? playerNames = SelectedDrawingSymbol.ParentSymbol.GetType().GetProperty("PlayerNames")?
                            .GetValue(SelectedDrawingSymbol.ParentSymbol) as ObservableCollection<string>;

                        // Position of the child among its parent's children: -1 when it is not
                        // found, 0 when Children is null. The range check below rejects -1 and any
                        // index past the end of the list.
                        int symbolIndex = SelectedDrawingSymbol.ParentSymbol.Children?.IndexOf(SelectedDrawingSymbol) ?? 0;


                        // The list writes below are skipped when there is no number list or the
                        // index falls outside it.
                        if (playerNumbers != null && symbolIndex >= 0 && symbolIndex < playerNumbers.Count)
                        {
                            // Number-plus-name designs take the number from txtEditNumber, both
                            // into the parent list and into the symbol's PlayerNumber, and take
                            // the name from txtEditText.
                            if (!string.IsNullOrEmpty(playerDesign) &&
                                (playerDesign == "PlayerWithNumberAndText" ||
                                playerDesign == "PlayerWithNumberAndTextWithoutTextBackground" ||
                                playerDesign == "PlayerWithJerseyAndText") &&
                                editNumber.Text != null)
                            {
                                // Index assignment on the ObservableCollection raises a replace
                                // notification to its listeners.
                                playerNumbers[symbolIndex] = editNumber.Text; // This will trigger UI update
                                SelectedDrawingSymbol.GetType().GetProperty("PlayerNumber")?.SetValue(SelectedDrawingSymbol, editNumber.Text);
                                if (playerNames != null && symbolIndex >= 0 && symbolIndex < playerNames.Count && editText.Text != null)
                                {
                                    playerNames[symbolIndex] = editText.Text; // This will trigger UI update
                                }
                            }
                            else if (!string.IsNullOrEmpty(playerDesign) && playerDesign == "PlayerWithOnlyText")
                            {
                                // Name-only designs update the parent's name list only.
                                if (playerNames != null && symbolIndex >= 0 && symbolIndex < playerNames.Count && editText.Text != null)
                                    playerNames[symbolIndex] = editText.Text;
                            }
                            else if (editText.Text != null)
                                playerNumbers[symbolIndex] = editText.Text; // This will trigger UI update
                        }
                        // These writes apply whether or not the parent had lists, as long as the
                        // text box holds text.
                        if (editText.Text != null)
                        {
                            // Number-only designs, and symbols without a design, also store the
                            // text box content as PlayerNumber.
                            if (string.IsNullOrEmpty(playerDesign) || new string[] {
                            "PlayerWithOnlyNumber" ,
                            "PlayerWithOnlyNumberWithinSquare" ,
                            "PlayerWithOnlyNumberWithinTriangle" ,
                            "PlayerWithOnlyNumberAndCircleShine" ,
                            "PlayerWithOnlyNumberAndCircleShineTransparentBackground" ,
                            "PlayerWithJersey",
                            "PlayerCircleAnimation",
                            "PlayerWithOnlyNumberAndArrow",
                            "PlayerWithSleeves"}.Contains(playerDesign))
                                SelectedDrawingSymbol.GetType().GetProperty("PlayerNumber")?.SetValue(SelectedDrawingSymbol, editText.Text);
                            // Text is copied for every design, so number-only symbols end up with
                            // the same value in Text and PlayerNumber.
                            SelectedDrawingSymbol.GetType().GetProperty("Text")?.SetValue(SelectedDrawingSymbol, editText.Text);
                            // The editor's font size was taken from the symbol when the editor
                            // opened, so this writes back the same value unless it was changed
                            // while editing.
                            SelectedDrawingSymbol.GetType().GetProperty("FontSize")?.SetValue(SelectedDrawingSymbol, editText.FontSize);

                        }
                    }
                    // Hiding the editor and reporting the mutation happen only on the path where
                    // the editor was visible.
                    EditArea.IsVisible = false;
                    // Reports the edit as committed to the view model.
                    CoachBoardViewModel?.NotifyCommittedMutation();
                }
                // Switches the canvas and the view model back to the Selection tool and clears the
                // canvas selection.
                DrawingTarget.SetToolbarTool("Selection");
                DrawingTarget.SetSelectedDrawingSymbol(null);
                CoachBoardViewModel?.ToggleDrawingToolCommand.Execute("Selection");
            });
            // These steps run immediately, before the delayed commit above.
            buttonGrid.IsVisible = false;
            deleteButtonGrid.IsVisible = false;
            // The sidebar switches to its selection context, after which the view model closes it
            // automatically.
            CoachBoardViewModel?.CoachBoardView?.SetSidebarContext(CoachBoardViewModel.SidebarContextType.Selection, false, false);
            CoachBoardViewModel?.CoachBoardView?.AutoCloseSidebar();
            DrawingTarget.SetSelectedDrawingSymbol(null);
            // Clearing the flag lets television mode hide the button panel again.
            isEditModeIsOn = false;
            e.Handled = true;

        }
        /// <summary>
        /// Copies the number box into PlayerNumber when the two differ, hides the editor, and
        /// resizes the symbol to fit the text. Width is the text width plus padding: doubled
        /// rightPadding for one line, rightPadding for several lines, or 3 × fontSize when no
        /// padding is given. Height is (lines + 1) × 1.3 × LineHeight. Neither may drop below 3 ×
        /// fontSize or 2.6 × fontSize. For example, with AbsoluteSize.X 20, fontSize is 14; a text
        /// width of 30 gives 72 and a LineHeight of 16 gives 41.6, both above the minimums.
        /// </summary>
        private void ModifySizeToContent(double? rightPadding = null)
        {
            TextBox editNumber = EditArea.FindControl<TextBox>("txtEditNumber");

            if (editNumber is not null && editNumber.Text is not null)
            {

                // The symbol type must have a PlayerNumber property, because GetProperty is
                // dereferenced without a null check.
                if (DrawingSymbol.GetType().GetProperty("PlayerNumber").GetValue(DrawingSymbol)?.ToString() != editNumber.Text)
                {
                    DrawingSymbol.GetType().GetProperty("PlayerNumber").SetValue(DrawingSymbol, editNumber.Text);
                }
            }

            // Close edit area
            if (EditArea is not null)
            {
                // The editor is hidden before the measuring step.
                EditArea.IsVisible = false;
            }



            //calculate if size needs to be changed
            float fontSize = ((DrawingSymbol.AbsoluteSize.X / 2) * 1.4f);
            var txt = new FormattedText(editNumber.Text, // The text you want to measure
                System.Globalization.CultureInfo.CurrentCulture, // Culture info
                System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight, // Flow direction
                new Typeface(editNumber.FontFamily, editNumber.FontStyle, editNumber.FontWeight), // Font
                (fontSize < 8f || fontSize > 80 ? 18f : fontSize), //Font size changes with area width, too narrow or too wide would fallback to default font size
                null); // Brush
                       //calculate if a row change is needed
            var numberOfLines = !string.IsNullOrEmpty(editNumber.Text) ? editNumber.Text.Split(Environment.NewLine).Count() : 1;

            // One line of the measured text, scaled by 1.3 for spacing.
            var lineHeight = (float)(txt.LineHeight * 1.3);
            //if width needs to be changed
            double newWidth = txt.Width + ((rightPadding is not null ? (double)rightPadding * (numberOfLines == 1 ? 2 : 1) : fontSize * 3));
            // One extra line of height is added on top of the text lines.
            float newHeight = (numberOfLines + 1) * lineHeight;
            //adjust bounding box size
            double widthDif = newWidth - (3 * fontSize);
            // The minimums use the unclamped fontSize even when measuring fell back to 18.
            double heightDif = newHeight - (2.6f * fontSize);
            // A positive difference means the content needs more than the minimum width; otherwise
            // the minimum of 3 × fontSize is applied.
            var newSize = widthDif;
            var newSize2 = heightDif;

            // The symbol is resized only when the single-symbol edit elements exist.
            if (this.EditElements != null && this.EditElements.Count > 0)
            {
                // Starts from the current size, so an axis whose computed value already matches is
                // left untouched.
                var newBounds = DrawingSymbol.AbsoluteSize;
                if (newWidth != DrawingSymbol.AbsoluteSize.X)
                {
                    if (newSize > 0)
                    {
                        newBounds.X = (float)newWidth;
                    }
                    else
                    {
                        newBounds.X = (float)(3 * fontSize);
                    }

                }
                if (newHeight != DrawingSymbol.AbsoluteSize.Y)
                {
                    if (newSize2 > 0)
                    {
                        newBounds.Y = newHeight;
                    }
                    else
                    {
                        newBounds.Y = (float)(2.6f * fontSize);
                    }
                }
                // The new size is applied to the symbol in one assignment.
                DrawingSymbol.AbsoluteSize = newBounds;
            }
        }

        /// <summary>
        /// Waits 1 ms and then shows the button panel, so the panel appears on a later dispatcher
        /// turn.
        /// </summary>
        private async void waitThenMakeVisible()
        {
            await Task.Delay(1);
            spGrids.IsVisible = true;

        }

        /// <summary>
        /// Loads the XAML and resolves the named parts. It hides the panel, the editor and every
        /// button at start, but only when both button grids were found.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            spGrids = this.FindControl<StackPanel>("spGrids");
            buttonGrid = this.FindControl<Grid>("buttonGrid");
            deleteButtonGrid = this.FindControl<Grid>("deleteButtonGrid");
            rotateButtonGrid = this.FindControl<Grid>("rotateButtonGrid");
            EditArea = this.FindControl<Grid>("EditArea");
            if (buttonGrid != null && deleteButtonGrid != null)
            {
                spGrids.IsVisible = false;
                EditArea.IsVisible = false;
                buttonGrid.IsVisible = false;
                deleteButtonGrid.IsVisible = false;
                rotateButtonGrid.IsVisible = false;

            }



        }
        /// <summary>
        /// Runs the delete command, finishes the canvas's active drawing tool when there is one,
        /// turns edit mode off and closes the menu.
        /// </summary>
        private void DeleteButtonGrid_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            e.Handled = true;
            CoachBoardViewModel.DeleteSymbolCommand.Execute(null);
            DrawingTool? drawingTool = (this.DrawingTarget as SKCanvasViewControl)?.CurrentDrawingTool;
            drawingTool?.Finish();
            isEditModeIsOn = false;
            contextMenu.IsVisible = false;


        }

        /// <summary>
        /// Replaces NaN or infinite coordinates with 0. During a drag it feeds PointerPosition. It
        /// then updates the hover point and the stored last location, and picks the cursor from a
        /// resize-handle test followed by a hit test against the edit elements.
        /// </summary>
        public override void OnPointerMoved(double x, double y)
        {
            if (Double.IsNaN(x) || Double.IsInfinity(x))
            {
                x = 0;
            }
            if (Double.IsNaN(y) || Double.IsInfinity(y))
            {
                y = 0;
            }
            var newPos = new SKPoint((float)x, (float)y);
            // Offset from the new point back to the last recorded one. It must be computed before
            // lastPointerLocation is overwritten below.
            var distance = new SKPoint(_coachBoardViewModel.lastPointerLocation.X - newPos.X, _coachBoardViewModel.lastPointerLocation.Y - newPos.Y);
            // Movement applies only while the canvas reports a pressed pointer and the press began
            // a drag.
            if ((DrawingTarget as SKCanvasViewControl).IsPointerPressed && isPointerDragActive)
            {
                if (isGroupDragging)
                {
                    // Group drags pass the raw pointer, because the setter measures from
                    // dragStartPoint.
                    PointerPosition = newPos;
                }
                else if (CurrentSymbol is not null)
                {
                    // A single element moves by the pointer's step. For example, last (100,100)
                    // and new (105,98) give a distance of (-5,2), so an element at (50,50) moves
                    // to (55,48).
                    var currentPosition = CurrentSymbol.GetAbsolutePosition();
                    PointerPosition = new SKPoint(currentPosition.X - distance.X, currentPosition.Y - distance.Y);
                }
            }

            // Updated on every move, whether or not a drag is in progress.
            HoverPointPosition = newPos;
            _coachBoardViewModel.lastPointerLocation = newPos;

            // Over a resize handle the cursor becomes SizeAll and the symbol hit test is skipped.
            var foundElement = (DrawingTarget as SKCanvasViewControl).HitTestResizeHandle(newPos);
            if (foundElement.HasValue)
            {
                this.Cursor = new Cursor(StandardCursorType.SizeAll);
                return;
            }

            // Builds the boxes lazily the first time the pointer moves over the control.
            if (this.EditElements == null)
            {
                CreateBoundingBox();
            }

            // try see if the pointer hits the hitbox
            bool foundSymbol = false;
            if (this.EditElements != null)
            {
                // The point is converted to relative coordinates through the first element's
                // symbol, so EditElements must not be empty here.
                var tempPoint = this.EditElements[0].DrawingSymbol.ConvertToRelativePoint(newPos);
                // Player symbols are tested in relative coordinates against each element's own
                // symbol. All other symbols are tested in absolute coordinates, from the last
                // element down.
                if (DrawingSymbol.IsPlayerSymbol)
                {
                    foreach (var editElement in EditElements)
                    {
                        if (editElement.DrawingSymbol.ContainsPoint(tempPoint, false))
                        {
                            foundSymbol = true;
                            break;
                        }
                    }
                }
                else
                {
                    // Reverse order checks the elements drawn last first.
                    for (var i = this.EditElements.Count - 1; i >= 0; i--)
                    {
                        DrawingSymbolEditElement editElement = this.EditElements[i];
                        if (ContainsPoint(newPos, editElement))
                        {
                            foundSymbol = true;
                            break;

                        }

                    }
                }
                (DrawingTarget as SKCanvasViewControl).symbolFound = foundSymbol;
                // The result is shared with the canvas through symbolFound and also sets the
                // cursor.
                if ((DrawingTarget as SKCanvasViewControl).symbolFound)
                {
                    pointerEnteredPosition = newPos;
                    this.Cursor = new Cursor(StandardCursorType.SizeAll);
                }
                else
                    this.Cursor = new Cursor(StandardCursorType.Arrow);







            }
        }

        /// <summary>
        /// Lets the canvas ask whether the last press started a drag of this overlay.
        /// </summary>
        public override bool IsPointerDragActive
        {
            get { return isPointerDragActive; }

        }

        /// <summary>
        /// Abandons any drag: both flags are cleared, the stored start positions are dropped and no
        /// element is current.
        /// </summary>
        public override void CancelPointerDrag()
        {
            isPointerDragActive = false;
            isGroupDragging = false;
            initialSymbolPositions.Clear();
            CurrentSymbol = null;
        }

        /// <summary>
        /// Rebuilds the overlay from the model. Several selected symbols get boxes with corner
        /// handles and one gets plain boxes. With none selected, only the element's own symbol is
        /// rebuilt, and only if something was built before.
        /// </summary>
        public override void SyncOverlayFromModel(bool rebuildOutlines)
        {
            int selectedCount = SelectedDrawingSymbols?.Count ?? 0;
            if (selectedCount > 1)
            {
                CreateBoundingBoxesForSelection();
            }
            else if (selectedCount == 1)
            {
                CreateBoundingBox();
            }
            else
            {
                DrawingSymbol symbol = DrawingSymbol;
                // With no selection, a missing symbol or an overlay that was never built leaves
                // everything as it is.
                if (symbol == null || !HasCachedBoxToRefresh(EditElementsList.Count, this.EditElements?.Count ?? 0))
                    return;
                CreateBoundingBox(new List<DrawingSymbol> { symbol });
            }
            InvalidateVisual();
        }

        /// <summary>
        /// True when either cached count is positive. For example, (0,0) gives false, while (1,0)
        /// or (0,3) gives true.
        /// </summary>
        public static bool HasCachedBoxToRefresh(int cachedGroups, int cachedEditElements)
        {
            return cachedGroups > 0 || cachedEditElements > 0;
        }

        /// <summary>
        /// Replaces NaN or infinite coordinates with 0. It opens the editor on a repeated left
        /// click over a player symbol, restores focus in an open editor, and clears all drag state.
        /// </summary>
        public override void OnPointerReleased(double x, double y)
        {
            if (Double.IsNaN(x) || Double.IsInfinity(x))
            {
                x = 0;
            }
            if (Double.IsNaN(y) || Double.IsInfinity(y))
            {
                y = 0;
            }
            // clickNo greater than 1 means a repeated click. The editor opens only when it is
            // hidden, the symbol is a player, and the left button is reported pressed.
            if (EditArea is not null && EditArea.IsVisible == false && (DrawingTarget as SKCanvasViewControl).clickNo > 1 && SelectedDrawingSymbol.IsPlayerSymbol == true)
            {
                if ((DrawingTarget as SKCanvasViewControl)?.properties.IsLeftButtonPressed == true)
                    EnterEditMode();
            }
            if (EditArea is not null)
            {
                //text Box focus
                if (SelectedDrawingSymbol.IsPlayerSymbol == true)
                {
                    // Keeps the selection in txtEditText when it already has focus; otherwise
                    // focus and selection go to txtEditNumber.
                    if (EditArea.FindControl<TextBox>("txtEditText").IsFocused)
                    {
                        EditArea.FindControl<TextBox>("txtEditText").Focus();
                        EditArea.FindControl<TextBox>("txtEditText").SelectAll();
                    }
                    else
                    {
                        EditArea.FindControl<TextBox>("txtEditNumber").Focus();
                        EditArea.FindControl<TextBox>("txtEditNumber").SelectAll();
                    }
                }
            }
            // Clear group dragging state
            if (isGroupDragging)
            {
                // The group drag ends here, so the next press records fresh start positions.
                isGroupDragging = false;
                initialSymbolPositions.Clear();
            }
            // Every release ends the drag and resets the canvas click counter.
            isPointerDragActive = false;
            (DrawingTarget as SKCanvasViewControl).clickNo = 0;


        }

        /// <summary>
        /// Stores the entry point in this control's own coordinates.
        /// </summary>
        private void OnPointerEntered(object sender, PointerEventArgs e)
        {
            pointerEnteredPosition = e.GetPosition(this).ToSKPoint();
        }
        /// <summary>
        /// Replaces NaN or infinite coordinates with 0, records the press, and builds boxes if
        /// needed. It hit-tests every group in order and takes the first element that contains the
        /// point. A left-button hit starts a single or group drag, every press hides the editor,
        /// and a right press opens the context menu.
        /// </summary>
        public override void OnPointerPressed(double x, double y)
        {
            if (Double.IsNaN(x) || Double.IsInfinity(x))
            {
                x = 0;
            }
            if (Double.IsNaN(y) || Double.IsInfinity(y))
            {
                y = 0;
            }
            var newPos = new SKPoint((float)x, (float)y);
            // Moves start from this point, so the first move step is measured from the press.
            _coachBoardViewModel.lastPointerLocation = newPos;
            pointerPressedPosition = newPos;


            // Selection boxes are built only when no groups exist yet. When EditElements is still
            // null, the CreateBoundingBox call that follows clears these groups and builds plain
            // ones instead.
            if (SelectedDrawingSymbols.Count > 0 && !EditElementsList.Any())
            {
                CreateBoundingBoxesForSelection();
            }
            if (this.EditElements == null)
            {
                CreateBoundingBox();
            }

            // Cleared before the hit test, so a press on empty space leaves no element to move.
            CurrentSymbol = null;
            isPointerDragActive = false;



            // First, we need to see if we hit any bounding box
            DrawingSymbolEditElement? hitEditElement = null;
            // Groups and elements are searched in drawing order and the first hit wins.
            foreach (List<DrawingSymbolEditElement> editElements in EditElementsList)
            {
                foreach (DrawingSymbolEditElement editElement in editElements)
                {
                    if (editElement.ContainsPoint(newPos))
                    {
                        hitEditElement = editElement;
                        break;
                    }
                }

                if (hitEditElement != null) break;
            }

            if (hitEditElement != null)
            {
                // We found the symbol that's going to be updated
                this.CurrentSymbol = hitEditElement;
                // Only a press with the right button pressed fails to start a drag.
                isPointerDragActive = (DrawingTarget as SKCanvasViewControl)?.properties.IsRightButtonPressed != true;

                // Check if multiple symbols are selected
                if (SelectedDrawingSymbols.Count > 1)
                {
                    isGroupDragging = true;
                    dragStartPoint = newPos;

                    // Store initial positions of all selected symbols
                    initialSymbolPositions.Clear();
                    foreach (var symbol in SelectedDrawingSymbols)
                    {
                        // Store the absolute position (center point)
                        initialSymbolPositions[symbol] = symbol.AbsolutePosition;
                    }
                }
            }

            // Any press closes the inline editor.
            if (EditArea is not null)
            {
                EditArea.IsVisible = false;
            }
            // context menu for symbol
            if ((DrawingTarget as SKCanvasViewControl)?.properties.IsRightButtonPressed == true)
            {
                OpenSymbolContextMenu(x, y);

            }
        }

        /// <summary>
        /// Builds five elements for each selected symbol: index 0 is the box centred on the symbol,
        /// and indices 1 to 4 are the top-left, top-right, bottom-left and bottom-right corner
        /// handles. The group is then passed to SetBoundingBoxOutlinePath.
        /// </summary>
        private void CreateBoundingBoxesForSelection()
        {
            EditElementsList.Clear();

            foreach (var symbol in SelectedDrawingSymbols)
            {
                // The symbol's Width and Height converted to absolute units.
                var originalSize = symbol.ConvertToAbsolutePoint(
                    new SKPoint(symbol.Width, symbol.Height));

                // Values above 1 are used as they are; values of 1 or less are replaced by their
                // converted size.
                float width = symbol.Width > 1 ? symbol.Width : originalSize.X;
                float height = symbol.Height > 1 ? symbol.Height : originalSize.Y;

                // The box and its handles are placed around the symbol's absolute centre.
                var center = symbol.AbsolutePosition;

                // Create bounding box for this symbol
                var boundingBoxEditElement = new DrawingSymbolEditElement
                {
                    DrawingSymbol = symbol,
                    EditIndex = 0,
                    Position = center,
                    Width = width,
                    Height = height
                };

                // Create corner handles
                var cornerEditElement1 = new DrawingSymbolEditElement
                {
                    DrawingSymbol = symbol,
                    EditIndex = 1,
                    Position = new SKPoint(center.X - width / 2, center.Y - height / 2),
                    Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                    Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X
                };

                // Each handle is a square whose side is the relative size 0.009 converted through
                // this element's own DrawingSymbol, so every handle in the selection has the same
                // size.
                var cornerEditElement2 = new DrawingSymbolEditElement
                {
                    DrawingSymbol = symbol,
                    EditIndex = 2,
                    Position = new SKPoint(center.X + width / 2, center.Y - height / 2),
                    Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                    Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X
                };

                var cornerEditElement3 = new DrawingSymbolEditElement
                {
                    DrawingSymbol = symbol,
                    EditIndex = 3,
                    Position = new SKPoint(center.X - width / 2, center.Y + height / 2),
                    Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                    Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X
                };

                var cornerEditElement4 = new DrawingSymbolEditElement
                {
                    DrawingSymbol = symbol,
                    EditIndex = 4,
                    Position = new SKPoint(center.X + width / 2, center.Y + height / 2),
                    Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                    Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X
                };

                // Order matters: SetBoundingBoxOutlinePath reads the handles by index 1 to 4.
                var group = new List<DrawingSymbolEditElement>
                {
                    boundingBoxEditElement,
                    cornerEditElement1,
                    cornerEditElement2,
                    cornerEditElement3,
                    cornerEditElement4
                };

                // The group is added before its outline is built.
                EditElementsList.Add(group);
                SetBoundingBoxOutlinePath(ref boundingBoxEditElement, group);
            }
        }
        /// <summary>
        /// Needs at least the box and four handles. It gives the box a rectangle outline path
        /// around its centre and then passes each handle to SubtractCorner.
        /// </summary>
        void SetBoundingBoxOutlinePath(ref DrawingSymbolEditElement boundingBox, List<DrawingSymbolEditElement> editElements)
        {
            if (editElements == null || editElements.Count < 5)
                return;

            // Start with the base box
            boundingBox.OutlinePath = new SKPath();
            boundingBox.OutlinePath.AddRect(new SKRect(
                boundingBox.Position.X - boundingBox.Width / 2,
                boundingBox.Position.Y - boundingBox.Height / 2,
                boundingBox.Position.X + boundingBox.Width / 2,
                boundingBox.Position.Y + boundingBox.Height / 2
            ));

            // Get all corners
            var topLeft = editElements[1];
            var topRight = editElements[2];
            var bottomLeft = editElements[3];
            var bottomRight = editElements[4];

            // Each call also gives that handle its own square OutlinePath, which the hit test
            // uses.
            SubtractCorner(boundingBox.OutlinePath, topLeft, CornerType.TopLeft);
            SubtractCorner(boundingBox.OutlinePath, topRight, CornerType.TopRight);
            SubtractCorner(boundingBox.OutlinePath, bottomLeft, CornerType.BottomLeft);
            SubtractCorner(boundingBox.OutlinePath, bottomRight, CornerType.BottomRight);

            // Closes the box outline contour.
            boundingBox.OutlinePath.Close();
        }
        /// <summary>
        /// Builds a square of twice the handle size around the handle's position and stores it as
        /// the handle's OutlinePath. For example, a handle of width and height 4 at (10,10) gets
        /// (6,6)-(14,14).
        /// </summary>
        private void SubtractCorner(SKPath boundingPath, DrawingSymbolEditElement cornerElement, CornerType type)
        {
            // Create a small rectangle for the corner
            using SKPath cornerPath = new();
            // The square spans one handle width and height on each side of the handle's position.
            SKRect cornerRect = new();
            var pos = cornerElement.Position;
            var width = cornerElement.Width;
            var height = cornerElement.Height;

            cornerRect = new SKRect(
                pos.X - width,
                pos.Y - height,
                pos.X + width,
                pos.Y + height
            );
            // The handle's own hit-test path.
            cornerElement.OutlinePath = new SKPath();
            cornerElement.OutlinePath.AddRect(cornerRect);
            cornerElement.OutlinePath.Close();


            // Copy of the same square in a local path, which the using declaration disposes.
            cornerPath.AddRect(cornerRect);

            boundingPath = boundingPath.Op(cornerPath, SKPathOp.Difference);
        }

        /// <summary>
        /// Reports whether any edit element contains the point. It builds plain boxes first when no
        /// groups and no single-symbol elements exist. Groups are scanned from last to first and
        /// elements within a group likewise, so where boxes overlap, the one drawn later is found
        /// first.
        /// </summary>
        public override bool ContainsPoint(SKPoint point)
        {
            var found = false;
            if (EditElementsList == null || EditElementsList.Count == 0)
            {
                if (this.EditElements == null || this.EditElements.Count == 0)
                {
                    CreateBoundingBox();
                }
            }



            // hit test order: select the later drawn item when multiple item overlapped 
            var editElementsToCheck = (EditElementsList != null && EditElementsList.Count > 0)
                    ? EditElementsList
                    : (this.EditElements == null ? new List<List<DrawingSymbolEditElement>>() : new List<List<DrawingSymbolEditElement>> { this.EditElements });
            // An empty list stands in for the case where nothing could be built, so the method
            // returns false.
            for (var i = editElementsToCheck.Count - 1; i >= 0; i--)
            {
                var editElement = editElementsToCheck[i];


                for (var j = editElement.Count - 1; j >= 0; j--)
                {
                    DrawingSymbolEditElement editElem = editElement[j];

                    if (ContainsPoint(point, editElem))
                    {
                        found = true;
                        break;
                    }

                }
                if (found)
                    break;
            }
            return found;
        }

        /// <summary>
        /// Uses the element's OutlinePath when one exists (the selection box and its handles, in
        /// absolute coordinates); otherwise it asks the element itself.
        /// </summary>
        private bool ContainsPoint(SKPoint p, DrawingSymbolEditElement editElement)
        {
            var found = false;
            if (editElement.OutlinePath is not null)
            {
                found = editElement.OutlinePath.Contains(p.X, p.Y);
            }
            else
            {
                found = editElement.ContainsPoint(p);

            }
            return found;
        }

        /// <summary>
        /// Shows the inline editor and fills it from the selected symbol. It positions the button
        /// panel and the editor, sizes the editor per design, colours both boxes from the symbol,
        /// chooses which box is visible and selected, and sets focus on a later dispatcher turn.
        /// </summary>
        private void EnterEditMode()
        {
            // The editor is made visible and the flag is set before the null check, so both apply
            // even when there is no symbol.
            EditArea.IsVisible = true;
            isEditModeIsOn = true;
            if (SelectedDrawingSymbol is null)
                return;

            //get selected symbol's text
            if (!string.IsNullOrEmpty((string)SelectedDrawingSymbol.GetType().GetProperty("Text")?.GetValue(SelectedDrawingSymbol)))
                EditArea.FindControl<TextBox>("txtEditText").Text = (string)SelectedDrawingSymbol.GetType().GetProperty("Text").GetValue(SelectedDrawingSymbol);

            //position edit area above symbol

            SetButtonPosition();
            // The symbol's absolute centre, used as the anchor for the editor.
            var top = SelectedDrawingSymbol.AbsolutePosition;
            // Width of the editor. Name-only designs and symbols without a size fall back to the
            // relative size 0.036, with Y scaled by the canvas aspect ratio.
            float EditAreaWidth;
            if (PlayerDesign != "PlayerWithOnlyText" && !SelectedDrawingSymbol.AbsoluteSize.IsEmpty)
                EditAreaWidth = SelectedDrawingSymbol.AbsoluteSize.X;
            else
                EditAreaWidth = SelectedDrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.036f,0.036f * SelectedDrawingSymbol.GetCanvasAspectRatio())).X;
            // Shifts the editor left by 1.3 times its width. For example, a centre X of 200 with a
            // width of 40 gives a left of 148.
            Canvas.SetLeft(EditArea, top.X - (1.3f * EditAreaWidth));
            // Height follows the symbol's size or, when the size is empty, the same 0.036
            // fallback.
            var sizeHeight = SelectedDrawingSymbol.AbsoluteSize.IsEmpty ? SelectedDrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.036f, 0.036f * SelectedDrawingSymbol.GetCanvasAspectRatio())).Y : SelectedDrawingSymbol.AbsoluteSize.Y;
            // Raises the editor by two thirds of the height. For example, a centre Y of 300 with a
            // height of 30 gives a top of 280.
            Canvas.SetTop(EditArea, top.Y - (sizeHeight / 1.5f));

            // Name designs are sized from the measured text at width/2 × 1.4, falling back to 18
            // outside 8 to 80; other designs use the symbol width.
            if (EditAreaWidth > 0 &&
                (PlayerDesign == "PlayerWithNumberAndText" ||
                PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" ||
                PlayerDesign == "PlayerWithOnlyText" ||
                PlayerDesign == "PlayerWithJerseyAndText"))
            {
                var txt = new FormattedText(EditArea.FindControl<TextBox>("txtEditText").Text, // The text you want to measure
                System.Globalization.CultureInfo.CurrentCulture, // Culture info
                System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight, // Flow direction
                new Typeface(EditArea.FindControl<TextBox>("txtEditText").FontFamily, EditArea.FindControl<TextBox>("txtEditText").FontStyle, EditArea.FindControl<TextBox>("txtEditText").FontWeight), // Font
                (double)((EditAreaWidth / 2f * 1.4f) < 8f || (EditAreaWidth / 2f * 1.4f) > 80f ? 18f : (EditAreaWidth / 2f * 1.4f)), //Font size changes with area width, too narrow or too wide would fallback to default font size
                null); // Brush
                // Half the measured width plus 30, with no 100-wide minimum. For example, a
                // measured width of 140 gives 100.
                EditArea.Width = txt.Width / 2 + 30;
            }
            else
                EditArea.Width = EditAreaWidth;
            // The editor is as tall as the symbol.
            EditArea.Height = sizeHeight;

            // Overwrites the text box with the symbol's Text whatever it held before. The casts
            // require Text to be a string and FontSize a double.
            EditArea.FindControl<TextBox>("txtEditText").Text = (string)SelectedDrawingSymbol.GetType().GetProperty("Text").GetValue(SelectedDrawingSymbol);
            EditArea.FindControl<TextBox>("txtEditText").FontSize = (double)SelectedDrawingSymbol.GetType().GetProperty("FontSize").GetValue(SelectedDrawingSymbol);

            // The text is black on a pure white symbol and white on any other colour.
            var symbolFontColor = (SKColor)SelectedDrawingSymbol.GetType().GetProperty("Color").GetValue(SelectedDrawingSymbol) == new SKColor(255, 255, 255) ? SKColors.Black : SKColors.White;
            // The view model's SymbolColor wins when it differs from the symbol's Color property;
            // the same rule picks the fill colour. Symbols without a FillColor property use the
            // line colour as fill.
            var symbolColor = SelectedDrawingSymbol.ViewModel is not null && SelectedDrawingSymbol.ViewModel.SymbolColor != (SKColor)SelectedDrawingSymbol.GetType().GetProperty("Color").GetValue(SelectedDrawingSymbol) ? SelectedDrawingSymbol.ViewModel.SymbolColor : (SKColor)SelectedDrawingSymbol.GetType().GetProperty("Color").GetValue(SelectedDrawingSymbol);
            var symbolFillColor = SelectedDrawingSymbol.GetType().GetProperty("FillColor") is not null
                ? (SelectedDrawingSymbol.ViewModel is not null && SelectedDrawingSymbol.ViewModel.SymbolFillColor != (SKColor)SelectedDrawingSymbol.GetType().GetProperty("FillColor").GetValue(SelectedDrawingSymbol)
                            ? SelectedDrawingSymbol.ViewModel.SymbolFillColor
                            : (SKColor)SelectedDrawingSymbol.GetType().GetProperty("FillColor").GetValue(SelectedDrawingSymbol))
                : symbolColor;
            // The text box and caret share the font colour, and the background is the fill colour
            // at alpha 120.
            EditArea.FindControl<TextBox>("txtEditText").Foreground = new SolidColorBrush(Avalonia.Media.Color.FromArgb(symbolFontColor.Alpha, symbolFontColor.Red, symbolFontColor.Green, symbolFontColor.Blue));
            EditArea.FindControl<TextBox>("txtEditText").Background = new SolidColorBrush(Avalonia.Media.Color.FromArgb(120, symbolFillColor.Red, symbolFillColor.Green, symbolFillColor.Blue));
            EditArea.FindControl<TextBox>("txtEditText").CaretBrush = new SolidColorBrush(
                Avalonia.Media.Color.FromArgb(
          symbolFontColor.Alpha,
            symbolFontColor.Red,
            symbolFontColor.Green,
            symbolFontColor.Blue));
            // The layout and visual are invalidated before the new wrapping and minimum size are
            // applied.
            EditArea.FindControl<TextBox>("txtEditText").InvalidateArrange();
            EditArea.FindControl<TextBox>("txtEditText").InvalidateMeasure();
            EditArea.FindControl<TextBox>("txtEditText").InvalidateVisual();
            EditArea.FindControl<TextBox>("txtEditText").TextWrapping = TextWrapping.NoWrap;
            // The text box keeps a minimum size of EditArea width / 1.3 and height × 1.2, or 0
            // when that dimension is NaN or infinite. For example, a width of 130 gives 100.
            EditArea.FindControl<TextBox>("txtEditText").MinWidth = double.IsInfinity(EditArea.Width) || double.IsNaN(EditArea.Width) ? 0 : (EditArea.Width / 1.3f); //to prevent invisible textbox, set a min width for TextBox
            EditArea.FindControl<TextBox>("txtEditText").MinHeight = double.IsInfinity(EditArea.Height) || double.IsNaN(EditArea.Height) ? 0 : (EditArea.Height * 1.2f); //to prevent invisible textbox, set a min height for TextBox
            // Single-box designs, and symbols with no design, show the number in txtEditText in
            // place of Text.
            if (
                 PlayerDesign == ("PlayerWithOnlyNumber") ||
                 PlayerDesign == ("PlayerWithOnlyNumberWithinSquare") ||
                 PlayerDesign == ("PlayerWithOnlyNumberWithinTriangle") ||
                 PlayerDesign == ("PlayerWithOnlyNumberAndCircleShineTransparentBackground") ||
                 PlayerDesign == ("PlayerWithOnlyNumberAndCircleShine") ||
                 string.IsNullOrEmpty(PlayerDesign) ||
                 PlayerDesign == "PlayerWithJersey" ||
                 PlayerDesign == "PlayerWithSleeves" ||
                 PlayerDesign == "PlayerCircleAnimation" ||
                 PlayerDesign == "PlayerWithOnlyNumberAndArrow"
                )
            {
                // PlayerNumber must exist on the symbol type, because GetProperty is dereferenced
                // without a check.
                EditArea.FindControl<TextBox>("txtEditText").Text = (string)SelectedDrawingSymbol.GetType().GetProperty("PlayerNumber").GetValue(SelectedDrawingSymbol);
            }
            // Number-plus-name designs also fill txtEditNumber from PlayerNumber when it is empty,
            // and style it like the name box but use the line colour as its background.
            if (PlayerDesign == "PlayerWithNumberAndText" ||
                PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" ||
                PlayerDesign == "PlayerWithJerseyAndText")
            {
                if (string.IsNullOrEmpty(EditArea.FindControl<TextBox>("txtEditNumber").Text))
                {
                    EditArea.FindControl<TextBox>("txtEditNumber").Text = (string)SelectedDrawingSymbol.GetType().GetProperty("PlayerNumber").GetValue(SelectedDrawingSymbol);
                }

                EditArea.FindControl<TextBox>("txtEditNumber").FontSize = (double)SelectedDrawingSymbol.GetType().GetProperty("FontSize").GetValue(SelectedDrawingSymbol);


                EditArea.FindControl<TextBox>("txtEditNumber").Foreground = new SolidColorBrush(Avalonia.Media.Color.FromArgb(symbolFontColor.Alpha, symbolFontColor.Red, symbolFontColor.Green, symbolFontColor.Blue));

                EditArea.FindControl<TextBox>("txtEditNumber").Background = new SolidColorBrush(Avalonia.Media.Color.FromArgb(120, symbolColor.Red, symbolColor.Green, symbolColor.Blue));

                EditArea.FindControl<TextBox>("txtEditNumber").CaretBrush = new SolidColorBrush(
                    Avalonia.Media.Color.FromArgb(
              symbolFontColor.Alpha,
                symbolFontColor.Red,
                symbolFontColor.Green,
                symbolFontColor.Blue));
                EditArea.FindControl<TextBox>("txtEditNumber").TextWrapping = TextWrapping.NoWrap;
                // The name box gets rounded corners whenever the number box is shown beside it.
                EditArea.FindControl<TextBox>("txtEditText").CornerRadius = new CornerRadius(5);
                EditArea.FindControl<TextBox>("txtEditNumber").SelectAll();
                EditArea.FindControl<TextBox>("txtEditNumber").InvalidateArrange();
                EditArea.FindControl<TextBox>("txtEditNumber").InvalidateMeasure();
                EditArea.FindControl<TextBox>("txtEditNumber").InvalidateVisual();


            }
            // The number box text is selected first for number-plus-name designs.
            if (PlayerDesign == "PlayerWithNumberAndText" ||
                PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" ||
                PlayerDesign == "PlayerWithJerseyAndText")
            {

                EditArea.FindControl<TextBox>("txtEditNumber").SelectAll();
            }
            // The text box text is selected for single-box designs. A null design does not match
            // the "" comparison here.
            if (PlayerDesign == "PlayerWithOnlyText" ||
                PlayerDesign == "PlayerWithOnlyNumber" ||
                PlayerDesign == "PlayerWithOnlyNumberWithinTriangle" ||
                PlayerDesign == "PlayerWithOnlyNumberWithinSquare" ||
                PlayerDesign == "PlayerWithOnlyNumberAndCircleShine" ||
                PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" ||
                PlayerDesign == "PlayerWithJersey" ||
                PlayerDesign == "" ||
                PlayerDesign == "PlayerWithSleeves" ||
                PlayerDesign == "PlayerCircleAnimation" ||
                PlayerDesign == "PlayerWithOnlyNumberAndArrow")
            {

                EditArea.FindControl<TextBox>("txtEditText").SelectAll();
            }
            // The number box is visible only for the three number-plus-name designs and hidden in
            // every other case, including a null design.
            if (!string.IsNullOrEmpty(PlayerDesign))
            {
                if (PlayerDesign == "PlayerWithNumberAndText" ||
                PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" ||
                PlayerDesign == "PlayerWithJerseyAndText")
                {
                    EditArea.FindControl<TextBox>("txtEditNumber").IsVisible = true;
                }
                else
                {
                    EditArea.FindControl<TextBox>("txtEditNumber").IsVisible = false;
                }
            }
            else
            {
                EditArea.FindControl<TextBox>("txtEditNumber").IsVisible = false;
            }

            // Focus is set on a later dispatcher turn, after 10 ms. txtEditText gets it for
            // single-box designs or when it already has focus; otherwise txtEditNumber gets it.
            Dispatcher.UIThread.Post(async () =>
            {
                await Task.Delay(10);

                //text Box focus
                if (PlayerDesign == ("PlayerWithOnlyText") ||
                     PlayerDesign == ("PlayerWithOnlyNumber") ||
                     PlayerDesign == ("PlayerWithOnlyNumberWithinTriangle") ||
                     PlayerDesign == ("PlayerWithOnlyNumberWithinSquare") ||
                     PlayerDesign == ("PlayerWithOnlyNumberAndCircleShineTransparentBackground") ||
                     PlayerDesign == ("PlayerWithOnlyNumberAndCircleShine") ||
                     PlayerDesign == ("PlayerWithJersey") ||
                     PlayerDesign == "" ||
                     PlayerDesign == "PlayerWithSleeves" ||
                     PlayerDesign == "PlayerCircleAnimation" ||
                     PlayerDesign == "PlayerWithOnlyNumberAndArrow" ||
                     EditArea.FindControl<TextBox>("txtEditText").IsFocused)
                {
                    EditArea.FindControl<TextBox>("txtEditText").Focus();
                }
                else
                {
                    EditArea.FindControl<TextBox>("txtEditNumber").Focus();
                }
            });
        }
        /// <summary>
        /// Same filling as EnterEditMode, without placing the button panel. The editor is centred
        /// horizontally over the symbol and always uses the symbol width. It is reached from key
        /// releases while the editor is hidden.
        /// </summary>
        private void EnterEditModeNoSelect()
        {
            EditArea.IsVisible = true;
            isEditModeIsOn = true;
            if (SelectedDrawingSymbol is null)
                return;
            //get selected symbol's text
            if (!string.IsNullOrEmpty((string)SelectedDrawingSymbol.GetType().GetProperty("Text")?.GetValue(SelectedDrawingSymbol)))
                EditArea.FindControl<TextBox>("txtEditText").Text = (string)SelectedDrawingSymbol.GetType().GetProperty("Text").GetValue(SelectedDrawingSymbol);

            //position edit area above symbol
            var top = SelectedDrawingSymbol.AbsolutePosition;
            // Width selection follows the same rule as EnterEditMode.
            float EditAreaWidth;
            if (PlayerDesign != "PlayerWithOnlyText" && !SelectedDrawingSymbol.AbsoluteSize.IsEmpty)
                EditAreaWidth = SelectedDrawingSymbol.AbsoluteSize.X;
            else
                EditAreaWidth = SelectedDrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.036f, 0.036f * SelectedDrawingSymbol.GetCanvasAspectRatio())).X;
            // This position is replaced by the centred position set just below.
            Canvas.SetLeft(EditArea, top.X - (1.3f * EditAreaWidth));
            // When the symbol has no size, the fallback reads CurrentSymbol.DrawingSymbol, so
            // CurrentSymbol must be set on that path.
            var sizeHeight = SelectedDrawingSymbol.AbsoluteSize.IsEmpty ? SelectedDrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.036f, 0.036f * CurrentSymbol.DrawingSymbol.GetCanvasAspectRatio())).Y : SelectedDrawingSymbol.AbsoluteSize.Y;

            // Centres the editor on the symbol. For example, a centre X of 200 with a width of 40
            // gives a left of 180.
            Canvas.SetLeft(EditArea, top.X - (EditAreaWidth / 2f));
            Canvas.SetTop(EditArea, top.Y - (sizeHeight / 1.5f));
            // No measuring here: the editor is exactly as wide and tall as the symbol.
            EditArea.Width = EditAreaWidth;
            EditArea.Height = sizeHeight;

            // Text and font size come straight from the symbol, replacing any earlier content.
            EditArea.FindControl<TextBox>("txtEditText").Text = (string)SelectedDrawingSymbol.GetType().GetProperty("Text").GetValue(SelectedDrawingSymbol);
            EditArea.FindControl<TextBox>("txtEditText").FontSize = (double)SelectedDrawingSymbol.GetType().GetProperty("FontSize").GetValue(SelectedDrawingSymbol);
            // The colours follow the same rules as in EnterEditMode.
            var symbolFontColor = (SKColor)SelectedDrawingSymbol.GetType().GetProperty("Color").GetValue(SelectedDrawingSymbol) == new SKColor(255, 255, 255) ? SKColors.Black : SKColors.White;
            var symbolColor = SelectedDrawingSymbol.ViewModel is not null && SelectedDrawingSymbol.ViewModel.SymbolColor != (SKColor)SelectedDrawingSymbol.GetType().GetProperty("Color").GetValue(SelectedDrawingSymbol) ? SelectedDrawingSymbol.ViewModel.SymbolColor : (SKColor)SelectedDrawingSymbol.GetType().GetProperty("Color").GetValue(SelectedDrawingSymbol);
            var symbolFillColor = SelectedDrawingSymbol.GetType().GetProperty("FillColor") is not null
                ? (SelectedDrawingSymbol.ViewModel is not null && SelectedDrawingSymbol.ViewModel.SymbolFillColor != (SKColor)SelectedDrawingSymbol.GetType().GetProperty("FillColor").GetValue(SelectedDrawingSymbol)
                            ? SelectedDrawingSymbol.ViewModel.SymbolFillColor
                            : (SKColor)SelectedDrawingSymbol.GetType().GetProperty("FillColor").GetValue(SelectedDrawingSymbol))
                : symbolColor;
            EditArea.FindControl<TextBox>("txtEditText").Foreground = new SolidColorBrush(Avalonia.Media.Color.FromArgb(symbolFontColor.Alpha, symbolFontColor.Red, symbolFontColor.Green, symbolFontColor.Blue));
            EditArea.FindControl<TextBox>("txtEditText").Background = new SolidColorBrush(Avalonia.Media.Color.FromArgb(120, symbolFillColor.Red, symbolFillColor.Green, symbolFillColor.Blue));
            EditArea.FindControl<TextBox>("txtEditText").CaretBrush = new SolidColorBrush(
                Avalonia.Media.Color.FromArgb(
          symbolFontColor.Alpha,
            symbolFontColor.Red,
            symbolFontColor.Green,
            symbolFontColor.Blue));
            EditArea.FindControl<TextBox>("txtEditText").InvalidateArrange();
            EditArea.FindControl<TextBox>("txtEditText").InvalidateMeasure();
            EditArea.FindControl<TextBox>("txtEditText").InvalidateVisual();
            // Same minimum-size guard as in EnterEditMode.
            EditArea.FindControl<TextBox>("txtEditText").MinWidth = double.IsInfinity(EditArea.Width) || double.IsNaN(EditArea.Width) ? 0 : (EditArea.Width / 1.3f); //to prevent invisible textbox, set a min width for TextBox
            EditArea.FindControl<TextBox>("txtEditText").MinHeight = double.IsInfinity(EditArea.Height) || double.IsNaN(EditArea.Height) ? 0 : (EditArea.Height * 1.2f); //to prevent invisible textbox, set a min height for TextBox
            // Single-box designs show PlayerNumber in txtEditText.
            if (PlayerDesign == ("PlayerWithOnlyNumber") ||
                 PlayerDesign == ("PlayerWithOnlyNumberWithinSquare") ||
                 PlayerDesign == ("PlayerWithOnlyNumberWithinTriangle") ||
                 PlayerDesign == ("PlayerWithJersey") ||
                 PlayerDesign == ("PlayerWithOnlyNumberAndCircleShineTransparentBackground") ||
                 PlayerDesign == ("PlayerWithOnlyNumberAndCircleShine") ||
                 PlayerDesign == ("PlayerWithSleeves") ||
                 PlayerDesign == ("PlayerCircleAnimation") ||
                 PlayerDesign == ("PlayerWithOnlyNumberAndArrow") ||
                 string.IsNullOrEmpty(PlayerDesign))
            {
                EditArea.FindControl<TextBox>("txtEditText").Text = (string)SelectedDrawingSymbol.GetType().GetProperty("PlayerNumber").GetValue(SelectedDrawingSymbol);
            }
            // Number-plus-name designs get the number box filled when empty and styled.
            if (PlayerDesign == "PlayerWithNumberAndText" ||
                PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" ||
                PlayerDesign == "PlayerWithJerseyAndText")
            {
                if (string.IsNullOrEmpty(EditArea.FindControl<TextBox>("txtEditNumber").Text))
                {
                    EditArea.FindControl<TextBox>("txtEditNumber").Text = (string)SelectedDrawingSymbol.GetType().GetProperty("PlayerNumber").GetValue(SelectedDrawingSymbol);
                }
                EditArea.FindControl<TextBox>("txtEditNumber").FontSize = (double)SelectedDrawingSymbol.GetType().GetProperty("FontSize").GetValue(SelectedDrawingSymbol);

                EditArea.FindControl<TextBox>("txtEditNumber").Foreground = new SolidColorBrush(Avalonia.Media.Color.FromArgb(symbolFontColor.Alpha, symbolFontColor.Red, symbolFontColor.Green, symbolFontColor.Blue));

                EditArea.FindControl<TextBox>("txtEditNumber").Background = new SolidColorBrush(Avalonia.Media.Color.FromArgb(120, symbolColor.Red, symbolColor.Green, symbolColor.Blue));

                EditArea.FindControl<TextBox>("txtEditNumber").CaretBrush = new SolidColorBrush(
                    Avalonia.Media.Color.FromArgb(
              symbolFontColor.Alpha,
                symbolFontColor.Red,
                symbolFontColor.Green,
                symbolFontColor.Blue));
                EditArea.FindControl<TextBox>("txtEditNumber").TextWrapping = TextWrapping.NoWrap;
                EditArea.FindControl<TextBox>("txtEditText").CornerRadius = new CornerRadius(5);
                EditArea.FindControl<TextBox>("txtEditNumber").InvalidateArrange();
                EditArea.FindControl<TextBox>("txtEditNumber").InvalidateMeasure();
                EditArea.FindControl<TextBox>("txtEditNumber").InvalidateVisual();
            }
            // This list also selects the number box for the sleeves, circle-animation and arrow
            // designs, although the number box is hidden for those below.
            if (PlayerDesign == "PlayerWithNumberAndText" ||
                PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" ||
                PlayerDesign == "PlayerWithJerseyAndText" ||
                PlayerDesign == "PlayerWithSleeves" ||
                PlayerDesign == "PlayerCircleAnimation" ||
                PlayerDesign == "PlayerWithOnlyNumberAndArrow")
            {
                EditArea.FindControl<TextBox>("txtEditNumber").SelectAll();
            }
            // A null design does not match the "" comparison, so its text is not selected here.
            if (PlayerDesign == "PlayerWithOnlyText" ||
                PlayerDesign == "PlayerWithOnlyNumber" ||
                PlayerDesign == "PlayerWithOnlyNumberWithinTriangle" ||
                PlayerDesign == "PlayerWithOnlyNumberWithinSquare" ||
                PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" ||
                PlayerDesign == "PlayerWithOnlyNumberAndCircleShine" ||
                PlayerDesign == "PlayerWithJersey" ||
                PlayerDesign == "")
            {
                EditArea.FindControl<TextBox>("txtEditText").SelectAll();
            }
            // Only the number-plus-name designs leave the number box visible.
            if (!string.IsNullOrEmpty(PlayerDesign))
            {
                if (PlayerDesign == "PlayerWithNumberAndText" ||
                PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" ||
                PlayerDesign == "PlayerWithJerseyAndText")
                {
                    EditArea.FindControl<TextBox>("txtEditNumber").IsVisible = true;
                }
                else
                {
                    EditArea.FindControl<TextBox>("txtEditNumber").IsVisible = false;
                }
            }
            else
            {
                EditArea.FindControl<TextBox>("txtEditNumber").IsVisible = false;
            }
            // Focus is set after a 10 ms wait, with the same choice as in EnterEditMode.
            Dispatcher.UIThread.Post(async () =>
            {
                await Task.Delay(10);

                //text Box focus
                if (PlayerDesign == ("PlayerWithOnlyText") ||
                     PlayerDesign == ("PlayerWithOnlyNumber") ||
                     PlayerDesign == ("PlayerWithOnlyNumberWithinTriangle") ||
                     PlayerDesign == ("PlayerWithOnlyNumberWithinSquare") ||
                     PlayerDesign == ("PlayerWithOnlyNumberAndCircleShineTransparentBackground") ||
                     PlayerDesign == ("PlayerWithOnlyNumberAndCircleShine") ||
                     PlayerDesign == ("PlayerWithJersey") ||
                     PlayerDesign == "" ||
                     PlayerDesign == "PlayerWithSleeves" ||
                     PlayerDesign == "PlayerCircleAnimation" ||
                     PlayerDesign == "PlayerWithOnlyNumberAndArrow" ||
                     EditArea.FindControl<TextBox>("txtEditText").IsFocused)
                {
                    EditArea.FindControl<TextBox>("txtEditText").Focus();
                }
                else
                {
                    EditArea.FindControl<TextBox>("txtEditNumber").Focus();
                }
            });
        }

        /// <summary>
        /// Places the button panel beside the selected symbol on a later dispatcher turn. In
        /// television mode this happens only while editing.
        /// </summary>
        private void SetButtonPosition()
        {
            if (!CoachBoardViewModel.TelevisionMode || isEditModeIsOn)
            {
                Dispatcher.UIThread.Post(() =>
                {
                    // Works in relative board coordinates, where a value above 0.90 means near the
                    // right or bottom edge.
                    var relativePosition = SelectedDrawingSymbol.ConvertToRelativePoint(SelectedDrawingSymbol.AbsolutePosition);
                    // By default the panel sits 0.03 to the right of and below the symbol. Near an
                    // edge the offset on that axis becomes -0.08 to keep the panel on the board.
                    // For example, (0.95, 0.5) places the panel at (0.87, 0.53).
                    var widthRightMargin = 0.03f;
                    var heightBottomMargin = 0.03f;
                    if (relativePosition.X > 0.90)
                    {
                        if (relativePosition.Y > 0.90)
                        {
                            heightBottomMargin = -0.08f;
                        }
                        widthRightMargin = -0.08f;
                    }
                    if (relativePosition.Y > 0.90)
                    {
                        if (relativePosition.X > 0.90)
                        {
                            widthRightMargin = -0.08f;
                        }
                        heightBottomMargin = -0.08f;
                    }
                    // A relative position of exactly (0,0) falls back, in order, to CenterPoint,
                    // EndPoint or the last of Centers, read by reflection. The margins were
                    // already chosen from (0,0), so they stay at 0.03.
                    if (relativePosition == default(SKPoint))
                    {
                        if (SelectedDrawingSymbol.GetType().GetProperty("CenterPoint") != null)
                        {
                            relativePosition = (SKPoint)SelectedDrawingSymbol.GetType().GetProperty("CenterPoint").GetValue(SelectedDrawingSymbol);
                        }
                        else if (SelectedDrawingSymbol.GetType().GetProperty("EndPoint") != null)
                        {
                            relativePosition = (SKPoint)SelectedDrawingSymbol.GetType().GetProperty("EndPoint").GetValue(SelectedDrawingSymbol);
                        }
                        else if (SelectedDrawingSymbol.GetType().GetProperty("Centers") != null)
                        {
                            relativePosition = ((ObservableCollection<SKPoint>)SelectedDrawingSymbol.GetType().GetProperty("Centers").GetValue(SelectedDrawingSymbol)).LastOrDefault();
                        }
                    }
                    // Converts the offset position back to absolute coordinates for the canvas
                    // placement.
                    var point = SelectedDrawingSymbol.ConvertToAbsolutePoint(new SKPoint(relativePosition.X + widthRightMargin, relativePosition.Y + heightBottomMargin));
                    Canvas.SetLeft(spGrids, point.X);
                    Canvas.SetTop(spGrids, point.Y);
                    // The panel becomes visible only once its position is set.
                    spGrids.IsVisible = true;
                });
            }
        }

        /// <summary>
        /// Builds the boxes once, after the first layout that gives the control a non-zero size;
        /// later layouts return early while EditElements is set.
        /// </summary>
        public void OnLayoutUpdated(object sender, EventArgs e)
        {
            if (Bounds.Width == 0 || Bounds.Height == 0)
                return;
            if (this.EditElements != null)
                return;
            CreateBoundingBox();
        }

        /// <summary>
        /// Builds boxes for the canvas's current selection.
        /// </summary>
        private void CreateBoundingBox()
        {
            CreateBoundingBox(SelectedDrawingSymbols);
        }

        /// <summary>
        /// Clears all groups and builds one group per non-null symbol. An empty or null list
        /// returns with EditElements left as it was.
        /// </summary>
        private void CreateBoundingBox(IList<DrawingSymbol> symbols)
        {
            EditElementsList.Clear();
            if (symbols == null || symbols.Count == 0)
                return;

            foreach (var symbol in symbols)
            {
                if (symbol == null)
                    continue;

                var editElements = new List<DrawingSymbolEditElement>();
                var size = symbol.AbsoluteSize;
                // NaN or infinite sizes become 0.
                float width = float.IsInfinity(size.X) || float.IsNaN(size.X) ? 0f : size.X;
                float height = float.IsInfinity(size.Y) || float.IsNaN(size.Y) ? 0f : size.Y;

                // Symbols with children get one element per child. Symbols without children get
                // one element, index 0, that covers the whole symbol.
                if (symbol.Children.Count > 0)
                {
                    // For player and player-area groups, the position of each child is converted
                    // from the child's own Position, and each child gets an outline rectangle
                    // centred on the origin.
                    if (symbol.IsPlayerSymbol || symbol.IsPlayerAreaSymbol)
                    {
                        foreach (var child in symbol.Children)
                        {
                            if (child == null)
                                continue;

                            var outline = new SKPath();
                            var childElement = new DrawingSymbolEditElement
                            {
                                DrawingSymbol = child,
                                EditIndex = symbol.Children.IndexOf(child) + 1,
                                Position = child.ConvertToAbsolutePoint(child.Position)
                            };
                            var childSize = child.AbsoluteSize;
                            childElement.Width = childSize.X;
                            childElement.Height = childSize.Y;
                            // Centred on (0,0) rather than on the child; RenderToCanvas later
                            // replaces it with a rotated rectangle in absolute coordinates.
                            outline.AddRect(SKRect.Create(-childElement.Width / 2, -childElement.Height / 2, childElement.Width, childElement.Height));
                            childElement.EditElementOutline = outline;
                            editElements.Add(childElement);
                        }
                    }
                    else
                    {
                        foreach (var child in symbol.Children)
                        {
                            if (child == null)
                                continue;

                            // Other grouped symbols use each child's absolute position and size
                            // with no outline.
                            editElements.Add(new DrawingSymbolEditElement
                            {
                                DrawingSymbol = child,
                                EditIndex = symbol.Children.IndexOf(child) + 1,
                                Position = child.AbsolutePosition,
                                Width = child.AbsoluteSize.X,
                                Height = child.AbsoluteSize.Y
                            });
                        }
                    }
                }
                else
                {
                    // A childless symbol gets a single outline rectangle centred on the origin.
                    var outline = new SKPath();
                    outline.AddRect(SKRect.Create(-width / 2, -height / 2, width, height));
                    editElements.Add(new DrawingSymbolEditElement
                    {
                        DrawingSymbol = symbol,
                        EditIndex = 0,
                        Position = symbol.AbsolutePosition,
                        EditElementOutline = outline,
                        Width = width,
                        Height = height
                    });
                }

                // Added even when it is empty, for example when every child was null.
                EditElementsList.Add(editElements);
            }

            // EditElements is set only for a single symbol, so the single-symbol paths keep
            // working.
            if (symbols.Count == 1)
                this.EditElements = EditElementsList.First();
        }

        /// <summary>
        /// Rebuilds every box from the current selection, then notifies the element's parent so it
        /// can react to the moved child.
        /// </summary>
        public void UpdatePosition(DrawingSymbolEditElement editelement)
        {
            CreateBoundingBox();
            editelement.DrawingSymbol.ParentSymbol?.OnChildUpdated(editelement.DrawingSymbol);
        }


        /// <summary>
        /// Places the menu through the canvas helper and shows the common items. Rotate appears
        /// only for equipment symbols and Edit only for player symbols, judged by this element's
        /// own symbol. Focus moves to the menu.
        /// </summary>
        public override void OpenSymbolContextMenu(double x, double y)
        {
            var adjustedRelativePoint = (DrawingTarget as SKCanvasViewControl).SetContextMenuPosition(contextMenu, (float)x, (float)y, 1.5, 7);
            Canvas.SetLeft(contextMenu, adjustedRelativePoint.X);
            Canvas.SetTop(contextMenu, adjustedRelativePoint.Y);
            contextMenu.IsVisible = true;
            copyMI.IsVisible = true;
            moveToFrontMI.IsVisible = true;
            moveBehindMI.IsVisible = true;
            moveForwardMI.IsVisible = true;
            moveBackwardMI.IsVisible = true;
            currentLayerMI.IsVisible = true;
            if ((this.DrawingSymbol is not null) && DrawingSymbol.IsEquipmentSymbol)
            {
                rotateMI.IsEnabled = true;
                rotateMI.IsVisible = true;
            }
            else
            {
                rotateMI.IsEnabled = false;
                rotateMI.IsVisible = false;
            }

            if ((DrawingSymbol is not null) && DrawingSymbol.IsPlayerSymbol)
            {
                editMI.IsEnabled = true;
                editMI.IsVisible = true;
            }
            else
            {
                editMI.IsEnabled = false;
                editMI.IsVisible = false;
            }
            deleteMI.IsVisible = true;
            contextMenu.Focus();

        }
        /// <summary>
        /// Gives the canvas access to this element's menu.
        /// </summary>
        public override Avalonia.Controls.ContextMenu SymbolContextMenu
        {
            get
            {
                return contextMenu;
            }
        }
        /// <summary>
        /// Names the four corners passed to SubtractCorner.
        /// </summary>
        private enum CornerType { TopLeft, TopRight, BottomLeft, BottomRight }
        /// <summary>
        /// Paints the overlay on a snapshot of the groups, so a rebuild during painting cannot
        /// disturb the loop. Sized symbols and player or player-area elements get a rotated
        /// rectangle that is drawn when ShowSelectionBox is set and stored as the hit-test outline.
        /// Elements of zero width get handle circles. After each element the button panel is
        /// repositioned at CurrentSymbol.
        /// </summary>
        private void RenderToCanvas(SKCanvas canvas)
        {
            // A stroke width of 0 draws a Skia hairline, one device pixel wide at any scale.
            var strokePaint = new SKPaint
            {
                IsAntialias = true,
                Color = new SKColor(255, 255, 255).WithAlpha(220),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 0,
            };

            var EditElementsListCopy = EditElementsList.ToList();
            foreach (var editElements in EditElementsListCopy)
            {
                foreach (var editElement in editElements)
                {
                    var pos = editElement.Position;
                    // The hover test uses the outline from the previous pass, because the new one
                    // is assigned further down.
                    var containsPoint = editElement.ContainsPoint(hoverPointPosition);
                    {
                        // Note that this checks the element's own width but this overlay's symbol
                        // for player and player-area status.
                        if (editElement.DrawingSymbol.Width != 0 || DrawingSymbol.IsPlayerSymbol || DrawingSymbol.IsPlayerAreaSymbol)
                        {
                            var matrix = editElement.DrawingSymbol.TransformationMatrix;

                            // Scale factors with rotation removed: the length of each column of
                            // the matrix. For example, a 90° turn at scale 2 has ScaleX 0 and
                            // SkewY 2, giving 2.
                            float scaleX = MathF.Sqrt(matrix.ScaleX * matrix.ScaleX + matrix.SkewY * matrix.SkewY);
                            float scaleY = MathF.Sqrt(matrix.ScaleY * matrix.ScaleY + matrix.SkewX * matrix.SkewX);

                            // The absolute size is divided by the transform's scale, so the
                            // outline matches the untransformed size.
                            var scaledSize = new SKPoint(
                                editElement.DrawingSymbol.AbsoluteSize.X / scaleX,
                                editElement.DrawingSymbol.AbsoluteSize.Y / scaleY
                            );
                            // pad 2 puts the centre in the middle, and the size multipliers of 1
                            // keep the full width and height.
                            var pad = 2f;
                            var widthDelta = 1f;
                            var heightDelta = 1f;
                            SKPoint center = editElement.Position;
                            var left = center.X - (scaledSize.X / pad);
                            var top = center.Y - (scaledSize.Y / pad);
                            var width = (scaledSize.X * widthDelta);
                            var height = (scaledSize.Y * heightDelta);

                            var outlineRect = new SKRect(left, top, left + width, top + height);

                            var newOutline = new SKPath();
                            newOutline.AddRect(outlineRect);

                            // Every element is rotated by the rotation of this overlay's symbol
                            // around its own centre.
                            var rotationMatrix = SKMatrix.CreateRotationDegrees(
                                (float)DrawingSymbol.ViewModel.Rotation,
                                center.X,
                                center.Y
                            );

                            newOutline.Transform(ref rotationMatrix);
                            if (editElement.DrawingSymbol.ShowSelectionBox)
                                canvas.DrawPath(newOutline, strokePaint);
                            // The rotated rectangle becomes the element's outline for hover tests.
                            editElement.EditElementOutline = newOutline;
                            // default CurrentSymbol to the last (top) edit element of the bounding box
                            if (this.CurrentSymbol == null)
                                this.CurrentSymbol = this.EditElements?.LastOrDefault();



                        }
                        else
                        {
                            // Handle styling: a near-white fill with a dark green rim, plus a
                            // translucent green disc with a white rim on hover.
                            var solidFillPaint = new SKPaint
                            {
                                IsAntialias = true,
                                Color = new SKColor(255, 255, 255, 240), // White with high alpha
                                Style = SKPaintStyle.Fill,
                                StrokeWidth = 0,
                                StrokeMiter = 5,
                                FilterQuality = SKFilterQuality.High
                            };
                            var solidStrokePaint2 = new SKPaint
                            {
                                IsAntialias = true,
                                Color = new SKColor(0, 40, 0),
                                Style = SKPaintStyle.Stroke,
                                StrokeWidth = 1,
                                StrokeMiter = 5,
                                StrokeJoin = SKStrokeJoin.Round,
                                FilterQuality = SKFilterQuality.High
                            };
                            var pointerHoverPaint = new SKPaint
                            {
                                IsAntialias = true,
                                Color = new SKColor(0, 150, 0, 50),
                                Style = SKPaintStyle.Fill,
                                StrokeWidth = 0,
                                StrokeMiter = 5,
                                FilterQuality = SKFilterQuality.High
                            };
                            var hoverStrokePaint = new SKPaint
                            {
                                IsAntialias = true,
                                Color = new SKColor(255, 255, 255),
                                Style = SKPaintStyle.Stroke,
                                StrokeWidth = 1,
                                StrokeMiter = 5,
                                StrokeJoin = SKStrokeJoin.Round,
                                FilterQuality = SKFilterQuality.High
                            };

                            // render if symbol contains point (found/not found)
                            pos = editElement.Position;
                            // The circle radius is the relative size 0.003 converted to absolute
                            // units; only X is used.
                            var circleRadius = getCircleRadius();
                            // On hover the ring is drawn at three times the radius. In television
                            // mode the plain circle is drawn only on hover.
                            if (editElement.DrawingSymbol.ShowSelectionBox & containsPoint)
                            {
                                var sizeDelta = 3f;
                                if (this.CoachBoardViewModel.TelevisionMode)
                                {
                                    canvas.DrawCircle(new SKPoint(pos.X, pos.Y), circleRadius.X, solidFillPaint);
                                    canvas.DrawCircle(new SKPoint(pos.X, pos.Y), circleRadius.X, solidStrokePaint2);
                                }
                                canvas.DrawCircle(new SKPoint(pos.X, pos.Y), circleRadius.X * sizeDelta, pointerHoverPaint);
                                canvas.DrawCircle(new SKPoint(pos.X, pos.Y), circleRadius.X * sizeDelta, hoverStrokePaint);
                            }

                            // Outside television mode every handle with ShowSelectionBox gets its
                            // plain circle.
                            if (editElement.DrawingSymbol.ShowSelectionBox && !this.CoachBoardViewModel.TelevisionMode)
                            {
                                canvas.DrawCircle(new SKPoint(pos.X, pos.Y), circleRadius.X, solidFillPaint);
                                canvas.DrawCircle(new SKPoint(pos.X, pos.Y), circleRadius.X, solidStrokePaint2);
                            }

                            // default CurrentSymbol to the last (top) edit element of the bounding box
                            if (this.CurrentSymbol == null)
                                this.CurrentSymbol = this.EditElements?.LastOrDefault();

                        }
                    }
                    // Runs for every element on every render, posting a panel placement each time.
                    if (CurrentSymbol != null)
                        SetButtonPosition(CurrentSymbol.Position);

                    // Shows the panel 1 ms later on the UI thread, once per element.
                    Dispatcher.UIThread.Post(async () =>
                    {
                        await Task.Delay(1);
                        spGrids.IsVisible = true;
                    });

                }
            }

        }



        /// <summary>
        /// Radius of the handle circles: the relative size 0.003 converted through this element's
        /// symbol.
        /// </summary>
        private SKPoint getCircleRadius()
        {

            return this.DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.003f, 0.003f));
        }
        /// <summary>
        /// Hands painting to a custom draw op over this control's bounds; RenderToCanvas receives
        /// that op's Skia canvas.
        /// </summary>
        public override void Render(DrawingContext context)
        {

            context.Custom(new CustomDrawOp(
            this.Bounds,
            (canvas) =>
            {

                RenderToCanvas(canvas);
            }));
        }

        /// <summary>
        /// Places and shows the button panel next to an absolute point, converting through this
        /// element's symbol and using the same edge margins as the other overload, without the
        /// (0,0) fallback. The rotate button appears only for equipment symbols. In television mode
        /// this happens only while editing.
        /// </summary>
        private void SetButtonPosition(SKPoint absolutePosition)
        {

            void ApplyPosition()
            {
                // Relative board coordinates decide the margins, with the same 0.90 thresholds as
                // the other overload.
                var relativePosition = DrawingSymbol.ConvertToRelativePoint(absolutePosition);
                var widthRightMargin = 0.03f;
                var heightBottomMargin = 0.03f;
                if (relativePosition.X > 0.90)
                {
                    if (relativePosition.Y > 0.90)
                    {
                        heightBottomMargin = -0.08f;
                    }
                    widthRightMargin = -0.08f;
                }
                if (relativePosition.Y > 0.90)
                {
                    if (relativePosition.X > 0.90)
                    {
                        widthRightMargin = -0.08f;
                    }
                    heightBottomMargin = -0.08f;
                }
                // The absolute point where the panel's top-left corner goes.
                var newRelativePoint = new SKPoint(relativePosition.X + widthRightMargin, relativePosition.Y + heightBottomMargin); var point = DrawingSymbol.ConvertToAbsolutePoint(newRelativePoint);

                // Sets the panel's position, then makes it and the confirm and delete buttons
                // visible.
                void ShowButtons()
                {
                    Canvas.SetLeft(spGrids, point.X);
                    Canvas.SetTop(spGrids, point.Y);
                    spGrids.IsVisible = true; // Make visible after positioning
                    buttonGrid.IsVisible = true;
                    deleteButtonGrid.IsVisible = true;
                    if (DrawingSymbol.IsEquipmentSymbol)
                    {
                        rotateButtonGrid.IsVisible = true;
                    }
                    else
                    {
                        rotateButtonGrid.IsVisible = false;
                    }
                }

                // VerifyAccess throws off the UI thread. ApplyPosition runs from a UI-thread post,
                // so the check passes there, and the catch branch posts ShowButtons if the method
                // is ever called from another thread.
                try
                {
                    Dispatcher.UIThread.VerifyAccess();
                    ShowButtons();
                }
                catch
                {
                    Dispatcher.UIThread.Post(ShowButtons);
                }
            }

            // Outside television mode, or while the editor is open, the placement is posted to the
            // UI thread.
            if (!CoachBoardViewModel.TelevisionMode || isEditModeIsOn)
            {
                Dispatcher.UIThread.Post(ApplyPosition);
            }
        }
    }
}
