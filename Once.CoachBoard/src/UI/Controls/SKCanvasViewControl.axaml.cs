using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Controls;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;

namespace Once.CoachBoard.UI.Controls
{
    public partial class SKCanvasViewControl : UserControl, IDrawingTarget
    {
        /// <summary>
        /// Symbols already holding this exact instance only gets resized and returned, so
        /// AddElement never runs twice for the same object and the view model is not refreshed.
        /// </summary>
        public DrawingSymbol AddDrawingSymbol(DrawingSymbol drawingSymbol, CoachBoardViewModel? coachBoardViewModel = null)
        {
            // DrawingSymbols is created on first use so the insert below always has a target.
            DrawingSymbols ??= [];

            if (Symbols.Count < 1)
            {
                DrawingSymbols?.Add(drawingSymbol);
            }
            else
            {
                // The new symbol goes into DrawingSymbols at the position equal to the current
                // Symbols count, which is taken before AddElement grows Symbols.
                DrawingSymbols?.Insert(Symbols.Count, drawingSymbol);
            }

            foreach (var symbol in Symbols.ToList())
            {
                if (object.ReferenceEquals(symbol, drawingSymbol))
                {
                    symbol.SetCanvasSize(new SKPoint((float)Bounds.Width, (float)Bounds.Height));
                    return symbol;
                }
            }

            BoardViewModel?.UpdateWindowPresentationContent();

            AddElement(drawingSymbol, false, true);

            // For an image, the caller receives the first entry of Symbols, not necessarily the
            // symbol passed in.
            if (drawingSymbol is ImageSymbol)
            {
                // The bitmap size is applied only when the image is the sole symbol and has no
                // canvas size yet. Otherwise the size copied from the first symbol in AddElement
                // stands.
                if (Symbols.Count == 1 && Symbols.FirstOrDefault() is ImageSymbol imageSymbol && imageSymbol.CanvasSize.IsEmpty)
                {
                    var bitmap = GetDrawingBitmap();
                    if (bitmap != null)
                    {
                        imageSymbol.SetCanvasSize(new SKPoint(bitmap.Width, bitmap.Height));
                    }
                }

                return Symbols.FirstOrDefault();
            }

            // This replaces any canvas size AddElement took from the first symbol with the current
            // view bounds.
            drawingSymbol.SetCanvasSize(new SKPoint((float)Bounds.Width, (float)Bounds.Height));
            return drawingSymbol;
        }

        /// <summary>
        /// When no category has this name, the current tool is left unchanged. When several share
        /// it, the first one wins.
        /// </summary>
        public void SetToolbarTool(string drawingToolName)
        {
            if ((DataContext as CoachBoardViewModel)?.DrawingToolCategories.Count(x => x.Name == drawingToolName) > 0)
            {
                CurrentDrawingTool = (DataContext as CoachBoardViewModel)!.DrawingToolCategories.FirstOrDefault(x => x.Name == drawingToolName)!.DrawingTool;
            }
        }

        public void SetSelectedDrawingSymbol(DrawingSymbol drawingSymbol)
        {
            SelectedDrawingSymbol = drawingSymbol;
        }

        /// <summary>
        /// Reconcile SidebarState with the post-drag selection. Called by the
        /// rubber-band release path right after SelectDrawingSymbolsFromDrawingSymbolRow.
        /// 0 / 1 / multi transitions.
        /// </summary>
        public void ReconcileSidebarAfterRubberBand()
        {
            // A null selection list counts as zero selected.
            var n = SelectedDrawingSymbols?.Count ?? 0;
            if (n > 1)
            {
                BoardViewModel?.CoachBoardView?.AutoCloseSidebar();
            }
            else if (n == 1)
            {
                // One selected symbol that is not sidebar-editable leaves the sidebar exactly as
                // it was.
                if (SelectedDrawingSymbols[0] is { } single && IsSidebarEditableSymbol(single))
                {
                    BoardViewModel?.CoachBoardView?.AutoOpenSidebar(true);
                    UpdateSidebarFromSelection(single);
                }
            }
            else
            {
                BoardViewModel?.CoachBoardView?.ResetSidebarToSelectionDefault();
                BoardViewModel?.CoachBoardView?.ClearSidebarEditTarget();
            }
        }

        public void ClearSelection()
        {
            // Open editors are committed before the selection is dropped. DropSelection alone
            // skips that commit.
            CommitOpenEditors();
            DropSelection();
        }

        /// <summary>
        /// Pure selection drop — no structural commit.
        /// </summary>
        private void DropSelection()
        {
            SelectedDrawingSymbols?.Clear();
            ClearEditElements();
            EditElementsList?.Clear();
            SetSelectedDrawingSymbol(null);
            if (BoardViewModel is not null)
            {
                // A new empty list is assigned rather than clearing the existing one, so holders
                // of the old list keep their contents.
                BoardViewModel.SelectedDrawingSymbols = [];
            }
            UpdateSelectionSnapshot();
        }

        public void SetConfirmButtonPosition(SKPoint position)
        {
            var confirmButton = this.FindControl<Control>("btnContainer"); 
            var deleteConfirmButton = this.FindControl<Control>("btnDeleteContainer"); 
            // If either container is missing, neither one is moved or resized.
            if (confirmButton is not null && deleteConfirmButton is not null)
            {
                Canvas.SetLeft(confirmButton, position.X);
                Canvas.SetTop(confirmButton, position.Y);
                // Both buttons are sized relative to the canvas: on an 800 x 600 canvas each
                // becomes 40 x 24.
                confirmButton.Width = Bounds.Width / 20d;
                confirmButton.Height = Bounds.Height / 25d;

                Canvas.SetLeft(deleteConfirmButton, position.X);
                Canvas.SetTop(deleteConfirmButton, position.Y);
                deleteConfirmButton.Width = Bounds.Width / 20d;
                deleteConfirmButton.Height = Bounds.Height / 25d;
            }
        }

        /// <summary>
        /// Applies the selected player design to a player symbol that has no design yet.
        /// </summary>
        private void UpdatePlayerDesignToPlayerSymbol(DrawingSymbol? symbol)
        {
            if (symbol == null)
            {
                return;
            }

            // Symbol types other than these three give a null design and are then filled from the
            // selected design only if they match a branch below, which none do.
            var currentDesign = symbol switch
            {
                PlayerSymbol player => player.PlayerDesign,
                PlayerAreaSymbol area => area.PlayerDesign,
                PlayerFormationSymbol formation => formation.PlayerDesign,
                _ => null
            };

            // Keep an existing design
            if (!string.IsNullOrEmpty(currentDesign))
            {
                return;
            }

            // With no design selected, an empty design stays empty.
            var selectedDesign = BoardViewModel?.SelectedPlayerDesign;
            if (selectedDesign == null)
            {
                return;
            }

            // ========== Update PlayerSymbol ==========
            if (symbol is PlayerSymbol playerSymbol)
            {
                playerSymbol.PlayerDesign = selectedDesign;
                return;
            }

            // ========== Update PlayerAreaSymbol and PlayerFormationSymbol ==========
            if (symbol is PlayerAreaSymbol playerAreaSymbol)
            {
                playerAreaSymbol.PlayerDesign = selectedDesign;
                return;
            }

            if (symbol is PlayerFormationSymbol playerFormationSymbol)
            {
                playerFormationSymbol.PlayerDesign = selectedDesign;
            }
        }

        public void SetToolbarTool(DrawingTool drawingTool)
        {
            CurrentDrawingTool = drawingTool == null
                ? null
                : drawingTool;
        }

        public void UpdateComplexElementsProps(DrawingSymbol drawingSymbol)
        {
            // Symbols without an element property dictionary keep their current centers, names and
            // numbers.
            if (drawingSymbol?.Element?.Properties is not IDictionary<string, object?> props)
            {
                return;
            }

            if (drawingSymbol is PlayerAreaSymbol playerAreaSymbol)
            {
                playerAreaSymbol.Centers = GetCenters(props);
                playerAreaSymbol.CenterSizes = GetCenterSizes(props);
                playerAreaSymbol.PlayerNames = GetPlayerData(props, "PlayerNames");
                playerAreaSymbol.PlayerNumbers = GetPlayerData(props, "PlayerNumbers");
                return;
            }

            if (drawingSymbol is PlayerFormationSymbol playerFormationSymbol)
            {
                playerFormationSymbol.Centers = GetCenters(props);
                playerFormationSymbol.CenterSizes = GetCenterSizes(props);
                playerFormationSymbol.PlayerNames = GetPlayerData(props, "PlayerNames");
                playerFormationSymbol.PlayerNumbers = GetPlayerData(props, "PlayerNumbers");
            }
        }

        /// <summary>
        /// Reads the "Centers" entry of the element properties.
        /// Expected shape: List&lt;double[]&gt; with pairs of two values.
        /// </summary>
        private static ObservableCollection<SKPoint> GetCenters(IDictionary<string, object?> properties)
        {
            var centers = new ObservableCollection<SKPoint>();
            if (!properties.TryGetValue("Centers", out var centersObj))
                return centers;

            // Any other stored type yields an empty collection, not an error. An entry of
            // [[10,20],[5]] gives the single point (10,20) because the one-value pair is skipped.
            if (centersObj is List<double[]> centerList)
            {
                foreach (var pair in centerList.ToList())
                {
                    if (pair.Length == 2)
                        centers.Add(new SKPoint((float)pair[0], (float)pair[1]));
                }
            }

            return centers;
        }

        /// <summary>
        /// Reads the "CenterSizes" entry of the element properties.
        /// Expected shape: List&lt;double[]&gt; with pairs of two values.
        /// </summary>
        private static ObservableCollection<SKPoint> GetCenterSizes(IDictionary<string, object?> properties)
        {
            var sizes = new ObservableCollection<SKPoint>();
            if (!properties.TryGetValue("CenterSizes", out var sizesObj))
                return sizes;

            // Same rules as GetCenters: non-pairs are dropped and a different stored type gives an
            // empty result.
            if (sizesObj is List<double[]> sizeList)
            {
                foreach (var pair in sizeList.ToList())
                {
                    if (pair.Length == 2)
                        sizes.Add(new SKPoint((float)pair[0], (float)pair[1]));
                }
            }

            return sizes;
        }

        /// <summary>Reads player names or numbers from the element properties.</summary>
        private static ObservableCollection<string> GetPlayerData(IDictionary<string, object?> properties, string key)
        {
            var namesOrNumbers = new ObservableCollection<string>();
            if (!properties.TryGetValue(key, out var valueObj))
                return namesOrNumbers;

            // Values are copied into a new collection, so later edits to the symbol's list do not
            // touch the stored properties.
            if (valueObj is ObservableCollection<string> valueList)
            {
                foreach (var name in valueList.ToList())
                    namesOrNumbers.Add(name);
            }

            return namesOrNumbers;
        }

        /// <summary>
        /// Adds a symbol to the symbol list and invalidates the view on the UI thread.
        /// </summary>
        public void AddElement(DrawingSymbol drawingSymbol, bool playerControlModeIsInUse = false, bool addNewSymbolModeIsOn = false)
        {
            void InvalidateVisual()
            {
                this.InvalidateMeasure();
                this.InvalidateArrange();
                RequestRedraw();
            }

            DrawingSymbol? add = null;

            // Store viewmodel reference for later use
            BoardViewModel = DataContext as CoachBoardViewModel;

            // ========== Set Colors ==========
            if (playerControlModeIsInUse == false)
            {
                // A Transparent selected color leaves the symbol's own color, and a Turquoise
                // selected fill leaves its own fill. Both are skipped in player control mode.
                if ((DataContext as CoachBoardViewModel)?.SelectedColor != SKColors.Transparent)
                {
                    drawingSymbol.SymbolColor = (DataContext as CoachBoardViewModel)!.SelectedColor;
                }

                if ((DataContext as CoachBoardViewModel)?.SelectedFillColor != SKColors.Turquoise)
                {
                    drawingSymbol.SymbolFillColor = (DataContext as CoachBoardViewModel)!.SelectedFillColor;
                }
            }

            // ========== Map symbol to local variable for further processing ==========
            add = drawingSymbol;

            // ========== Update PlayerDesign for player symbols ==========
            if (add is PlayerSymbol)
            {
                UpdatePlayerDesignToPlayerSymbol(add);
            }

            if (add is PlayerAreaSymbol)
            {
                // First update complex props (Centers, Names, Numbers from properties)
                UpdateComplexElementsProps(add);
                UpdatePlayerDesignToPlayerSymbol(add);
            }

            if (add is PlayerFormationSymbol)
            {
                // First update complex props (Centers, Names, Numbers from properties)
                UpdateComplexElementsProps(add);
                UpdatePlayerDesignToPlayerSymbol(add);
            }

            // ========== Set Element Properties ==========
            add.Id = drawingSymbol.Element.Id;
            add.Duration = drawingSymbol.Duration;
            add.Index = drawingSymbol.Index;

            // ========== Set DrawingCanvas from first symbol if exists ==========
            if (Symbols.Count != 0)
            {
                // Every added symbol shares the canvas, canvas size and background of the first
                // existing symbol.
                add.DrawingCanvas = Symbols.FirstOrDefault()!.DrawingCanvas;
                add.CanvasSize = Symbols.FirstOrDefault()!.CanvasSize;
                add.BackgroundImage = Symbols.FirstOrDefault()!.BackgroundImage;
            }

            // ========== Set CanvasSize from current view bounds if not set ==========
            if (add.CanvasSize.X == 0 || add.CanvasSize.Y == 0)
            {
                // Bounds are used only when finite and positive, so a control that has not been
                // laid out leaves the size at zero.
                if (double.IsFinite(Bounds.Width) && double.IsFinite(Bounds.Height) && Bounds.Width > 0 && Bounds.Height > 0)
                {
                    add.SetCanvasSize(new SKPoint((float)Bounds.Width, (float)Bounds.Height));
                }
            }

            // ========== Add symbol to Symbols ==========
            if (addNewSymbolModeIsOn == true)
            {
                // בהוספת סמל חדש — סדר מבוסס עדיפות Z
                InsertByPriority(add);
            }
            else
            {
                // Symbols without a persisted layer (-1) get their Z priority
                if (add is { } symbolRef && symbolRef.Layer == -1.0)
                {
                    symbolRef.Layer = GetZPriority(symbolRef);
                }
                Symbols.Insert(0, add);
            }

            // ========== Invalidate visual: main thread ==========
            if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess()) InvalidateVisual();
            else Avalonia.Threading.Dispatcher.UIThread.Post(InvalidateVisual);
        }

        // ========== Z priority ==========
        //
        // Priority order (lower = behind, drawn first):
        // 0 → ImageSymbol (background images)
        // 1 → Other shapes
        // 2 → EquipmentSymbol (cones, barrier, ladder - any piece of equipment)
        // 3 → PlayerSymbol (individual players)
        // 4 → TextSymbol (text drawings)
        // 5 → Ball (always on top)

        internal static int GetZPriority(DrawingSymbol symbol)
        {
            // Ball is always on top (highest priority)
            if (symbol.IsBallSymbol)
                return 5;

            // Text drawings are second to top
            if (symbol is TextSymbol)
                return 4;

            // Individual players are below ball and text
            if (symbol.IsPlayerSymbol)
            {
                // PlayerFormationSymbol is excluded
                if (symbol is not PlayerFormationSymbol)
                    return 3;
            }

            // Equipment (cones, barriers, ladders) is below players
            if (symbol.IsEquipmentSymbol)
                return 2;

            // Background images are at the bottom (lowest priority = 0)
            if (symbol is ImageSymbol)
                return 0;

            // Default: treat as shape (priority 1)
            return 1;
        }

        /// <summary>Inserts the symbol into Symbols before the first symbol with a higher Z priority.</summary>
        private void InsertByPriority(DrawingSymbol symbol)
        {
            // insertIndex is a field, so its value remains after this call. With an empty Symbols
            // it stays 0.
            int newPriority = GetZPriority(symbol);

            // Find the first position whose item has a higher priority
            insertIndex = 0;

            for (int i = 0; i < Symbols.Count; i++)
            {
                var currentSymbol = Symbols[i];
                // Null entries are skipped without changing the chosen index.
                if (currentSymbol == null) continue;

                int currentPriority = GetZPriority(currentSymbol);

                // If the new symbol should come before the current one, we found our position
                if (newPriority < currentPriority)
                {
                    insertIndex = i;
                    break;
                }

                // Otherwise insert after this one
                insertIndex = Symbols.Count; // Set to end, will be updated if we find a better position
            }

            // The stored layer becomes the type priority, replacing any earlier value.
            symbol.Layer = newPriority;
            Symbols.Insert(insertIndex, symbol);
        }

        // ========== Z-index ==========

        /// <summary>Moves the selected symbols to the front and saves the new order.</summary>
        public void MoveToFront()
        {
            if (BoardViewModel == null)
                return;

            // Selected symbols are processed in their current Symbols order, and each one is
            // re-inserted before the next is moved.
            var selected = Symbols.OfType<DrawingSymbol>().Where(s => SelectedDrawingSymbols.Contains(s)).ToList();
            foreach (var sym in selected)
            {
                Symbols.Remove(sym);
                // Set to highest priority
                sym.Layer = 5; // Max priority - always at front

                // Find the position after all other top-priority items
                int insertIdx = Symbols.Select((s, i) => new { s, i })
                    .Where(x => x.s?.Layer <= 5)
                    .Select(x => x.i)
                    .DefaultIfEmpty(-1)
                    .Max() + 1;

                Symbols.Insert(insertIdx, sym);
            }

            SyncDrawingElementsWithSymbols();
            BoardViewModel.SaveChanges();
        }

        /// <summary>Moves the selected symbols to the back and saves the new order.</summary>
        public void MoveBehind()
        {
            if (BoardViewModel == null)
                return;

            var selected = Symbols.OfType<DrawingSymbol>().Where(s => SelectedDrawingSymbols.Contains(s)).ToList();
            foreach (var sym in selected)
            {
                Symbols.Remove(sym);
                // Set to lowest priority
                sym.Layer = 0; // Min priority - always at back

                // Find the position after all items below priority 0
                int insertIdx = Symbols.Select((s, i) => new { s, i })
                    .Where(x => x.s?.Layer < 0)
                    .Select(x => x.i)
                    .DefaultIfEmpty(-1)
                    .Max() + 1;

                Symbols.Insert(insertIdx, sym);
            }

            SyncDrawingElementsWithSymbols();
            BoardViewModel.SaveChanges();
        }

        /// <summary>Syncs the current Symbols order with ViewModel.SelectedFrame.DrawingElements for persistence.</summary>
        private void SyncDrawingElementsWithSymbols()
        {
            // Notification happens before the element list is rebuilt.
            NotifyCommittedMutation();

            var frame = BoardViewModel!.SelectedFrame;
            var list = frame.DrawingElements;

            // Clear and re-add in current Symbols order
            list.Clear();
            // Each element is inserted at index 0, so the list ends up in reverse Symbols order
            foreach (var sym in Symbols.OfType<DrawingSymbol>())
            {
                // Example: Symbols [A,B,C] gives DrawingElements [C,B,A].
                list.Insert(0, sym.ViewModel.Element);
            }

        }

        public void MoveBackward()
        {
            if (BoardViewModel == null)
                return;

            // Sorting by index processes the symbols from front of the list to back, so earlier
            // moves cannot reorder symbols still waiting.
            var selected = Symbols.OfType<DrawingSymbol>()
                                  .Where(SelectedDrawingSymbols.Contains)
                                  .OrderBy(Symbols.IndexOf)
                                  .ToList();

            foreach (var sym in selected)
            {
                // Symbols already at layer 0 or below are not moved.
                if (sym.Layer <= 0) continue;

                var newLayer = sym.Layer - 1;
                Symbols.Remove(sym);
                sym.Layer = newLayer;

                // The symbol is placed after the last item whose layer is lower than its new one,
                // or at index 0 if there is none. Example: layers [0,1,2] and moving a 2 to 1
                // gives index 1.
                int insertIdx = Symbols.Select((s, i) => new { s, i })
                    .Where(x => x.s?.Layer < newLayer)
                    .Select(x => x.i)
                    .DefaultIfEmpty(-1)
                    .Max() + 1;

                Symbols.Insert(insertIdx, sym);
            }

            SyncDrawingElementsWithSymbols();
            BoardViewModel?.SaveChanges();
        }
    }
}
