/*
 * Builds the coach board sidebar's tool grid and colour section, and applies colour edits to
 * either the selected symbols or the armed toolbar tool's symbol. The colour list comes from the
 * SKColor properties of the last selected symbol, or of the tool symbol when nothing is selected.
 * Each entry is labelled for the current sidebar context and handed to the shared colour control,
 * with SetColor as its callback. Edits to symbols on the board start a debounced save: a timer
 * waits out video playback, and each flush chains onto the previous save task so saves run one
 * after another. A generation counter lets newer edits supersede older pending saves. The
 * remaining members pick the background texture drawer, track the board frame in canvas
 * coordinates, filter duration key input and decide when pointer input forces a redraw.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.Infrastructure.Enums;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Once.CoachBoard.UI.Controls.Color;
using Once.CoachBoard.UI.Helper;

namespace Once.CoachBoard.UI.Views.CoachBoard;

public partial class CoachBoardView : UserControl
{
    /// <summary>
    /// In line editing the tool grid is skipped, but in every context sidebarPropertiesPanel is
    /// replaced by a fresh empty panel that BuildSidebarProperties fills later.
    /// </summary>
    private void BuildLineElementsSidebar(StackPanel rootPanel)
    {
        if (CoachBoardViewModel.SidebarContext != CoachBoardViewModel.SidebarContextType.LineEditing)
        {
            var linesTitle = new TextBlock
            {
                Text = VideoAnalyser.Localization.Labels.GetLabel("CoachBoardView_Sidebar_SectionTools"),
                FontSize = 12,
                FontWeight = FontWeight.Medium,
                Foreground = new SolidColorBrush(Color.Parse("#7C8186"))
            };

            rootPanel.Children.Add(linesTitle);

            // Five columns wrap the line variants into rows of five buttons, each created by
            // CreateDrawingSidebarButton.
            var grid = new UniformGrid { Columns = 5, HorizontalAlignment = HorizontalAlignment.Left };
            AddButtonsToGrid(grid, DrawingToolGroups.LineVariants, CreateDrawingSidebarButton);

            rootPanel.Children.Add(grid);
        }

        sidebarPropertiesPanel = new StackPanel { Orientation = Orientation.Vertical, Spacing = 10, Margin = new Thickness(0, 10, 0, 0) };
        rootPanel.Children.Add(sidebarPropertiesPanel);
    }

    /// <summary>
    /// Shows only a centred, wrapping hint text; no properties panel is created here, so
    /// sidebarPropertiesPanel keeps whatever it held before.
    /// </summary>
    private void BuildDefaultSidebar(StackPanel rootPanel)
    {
        var defaultTextBlock = new TextBlock
        {
            Text = VideoAnalyser.Localization.Labels.GetLabel("CoachBoardView_DefaultSidebar_DefaultSelectionContent"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13,
            FontWeight = FontWeight.Normal,
            Foreground = new SolidColorBrush(Color.Parse("#7C8186"))
        };

        rootPanel.Children.Add(defaultTextBlock);
    }


    public void BuildSidebarProperties(ObservableCollection<DrawingSymbol> selectedDrawingSymbols = null)
    {
        // The selection is stored as the colour edit target before any early return, so SetColor
        // uses it even when no colour section is shown.
        currentEditedSymbols = selectedDrawingSymbols;

        // The equipment name is pushed to the sidebar highlight only when the single selected
        // symbol is the very instance the canvas has selected, not merely an equal one.
        if (selectedDrawingSymbols != null && selectedDrawingSymbols.Count == 1
            && selectedDrawingSymbols[0] is EquipmentSymbol selectedEquipment
            && CoachBoardViewModel.CanvasViewControl?.SelectedDrawingSymbols is { } liveSelection
                && liveSelection.Count == 1 && ReferenceEquals(liveSelection[0], selectedEquipment))
        {
            CoachBoardViewModel.SelectedSidebarSymbol = selectedEquipment.EquipmentName;
            UpdateSidebarButtonState();
        }

        // Without a properties panel there is nothing to fill, but the edit target stored above
        // stays in place.
        if (sidebarPropertiesPanel == null)
        {
            return;
        }
        sidebarPropertiesPanel.Children.Clear();

        bool hasArmedDrawingTool = CoachBoardViewModel.CurrentToolbarTool?.DrawingSymbol != null;
        bool hasSelection = selectedDrawingSymbols != null && selectedDrawingSymbols.Any();

        if (!hasArmedDrawingTool && !hasSelection)
        {
            return;
        }

        if (!TryCollectColorProperties(selectedDrawingSymbols, out var displayTitle, out var propColor))
        {
            return;
        }

        var colorLabel = new TextBlock
        {
            Text = VideoAnalyser.Localization.Labels.GetLabel("CoachBoardView_Sidebar_Colors"),
            FontSize = 12,
            FontWeight = FontWeight.Medium,
            Foreground = new SolidColorBrush(Color.Parse("#7C8186"))
        };
        sidebarPropertiesPanel.Children.Add(colorLabel);

        // The colour control is a single shared instance, and an Avalonia control can have only
        // one parent, so it is detached from its previous panel before being added here.
        if (colorControl.Parent is Panel oldParent)
        {
            oldParent.Children.Remove(colorControl);
        }

        sidebarPropertiesPanel.Children.Add(colorControl);

        // SetColor is passed as the callback, so colour picks in the control come back through
        // SetColor and use currentEditedSymbols.
        ColorControl.UpdateControlData(SetColor, displayTitle, propColor);
    }

    /// <summary>
    /// Maps a colour property name to a localization key for each sidebar context and returns null
    /// for unmapped pairs, so callers fall back to the property's NameProperty. Example:
    /// "ShineColor" gets the shine label in the Text contexts but null in Players.
    /// </summary>
    private static string GetPartLabel(CoachBoardViewModel.SidebarContextType context, string propName)
    {
        string? key = context switch
        {
            CoachBoardViewModel.SidebarContextType.Areas or CoachBoardViewModel.SidebarContextType.AreaEditing => propName switch
            {
                "Color" => "CoachBoardView_Part_Line",
                "FillColor" => "ColorsDialog_FillColor_Title",
                _ => null
            },
            CoachBoardViewModel.SidebarContextType.Lines or CoachBoardViewModel.SidebarContextType.LineEditing => propName switch
            {
                "Color" => "CoachBoardView_Part_Line",
                _ => null
            },
            CoachBoardViewModel.SidebarContextType.PlayerEditing or CoachBoardViewModel.SidebarContextType.Players => propName switch
            {
                "Color" => "ColorsDialog_MainColor_Title",
                "FillColor" => "ColorsDialog_FillColor_Title",
                "BackgroundColor" => "CoachBoardView_Part_Background",
                _ => null
            },
            CoachBoardViewModel.SidebarContextType.PlayerDesign => propName switch
            {
                "Color" => "ColorsDialog_MainColor_Title",
                "BackgroundColor" => "CoachBoardView_Part_Background",
                "FillColor" => "ColorsDialog_FillColor_Title",
                _ => null
            },
            CoachBoardViewModel.SidebarContextType.Formation or CoachBoardViewModel.SidebarContextType.FormationEditing => propName switch
            {
                "Color" => "ColorsDialog_MainColor_Title",
                "BackgroundColor" => "CoachBoardView_Part_Background",
                "FillColor" => "ColorsDialog_FillColor_Title",
                _ => null
            },
            CoachBoardViewModel.SidebarContextType.Text or CoachBoardViewModel.SidebarContextType.TextEditing => propName switch
            {
                "Color" => "CoachBoardView_Part_Letters",
                "BackgroundColor" => "CoachBoardView_Part_Background",
                "ShineColor" => "CoachBoardView_Part_Shine",
                _ => null
            },
            _ => null
        };
        return key != null ? VideoAnalyser.Localization.Labels.GetLabel(key) : null;
    }

    /// <summary>
    /// Refreshes the control's data without rebuilding the panel; when collection fails, the
    /// control keeps its previous data.
    /// </summary>
    public void UpdateColorList(ObservableCollection<DrawingSymbol> selectedDrawingSymbols = null)
    {
        if (TryCollectColorProperties(selectedDrawingSymbols, out var displayTitle, out var propColor))
        {
            ColorControl.UpdateControlData(SetColor, displayTitle, propColor);
        }
    }

    /// <summary>
    /// Fills both dictionaries keyed by property name, taking only SKColor-valued properties that
    /// the symbol reports as drawn.
    /// </summary>
    private bool TryCollectColorProperties(
        ObservableCollection<DrawingSymbol> selectedDrawingSymbols,
        out Dictionary<string, string> displayTitle,
        out Dictionary<string, SKColor> propColor)
    {
        var vm = CoachBoardViewModel;
        displayTitle = new Dictionary<string, string>();
        propColor = new Dictionary<string, SKColor>();

        if (selectedDrawingSymbols != null && selectedDrawingSymbols.Any())
        {
            // With several symbols selected, only the last one's colours are listed, while
            // SetColor writes to every stored symbol. Example: selecting a line and then a player
            // lists the player's colours.
            var selection = selectedDrawingSymbols.LastOrDefault();
            if (selection == null)
            {
                return false;
            }

            foreach (var prop in selection.Properties)
            {
                if (prop.Value is SKColor color && selection.IsColorPropertyDrawn(prop.Name))
                {
                    displayTitle[prop.Name] = GetPartLabel(vm.SidebarContext, prop.Name) ?? prop.NameProperty;
                    propColor[prop.Name] = color;
                }
            }
        }
        else
        {
            if (vm.CurrentToolbarTool?.DrawingSymbol == null)
            {
                return false;
            }

            foreach (var prop in vm.CurrentToolbarTool.DrawingSymbol.Properties)
            {
                if (prop.Value is SKColor color
                    && vm.CurrentToolbarTool.DrawingSymbol.IsColorPropertyDrawn(prop.Name))
                {
                    displayTitle[prop.Name] = GetPartLabel(vm.SidebarContext, prop.Name) ?? prop.NameProperty;
                    propColor[prop.Name] = color;
                }
            }
        }

        // The Equipment context always returns false, so no colour section is shown for it, even
        // though the out dictionaries may already hold entries.
        if (vm.SidebarContext == CoachBoardViewModel.SidebarContextType.Equipment)
        {
            return false;
        }

        // A symbol with no drawn colour properties leaves the dictionaries empty and returns
        // false.
        return displayTitle.Count > 0;
    }

    /// <summary>
    /// True only when the edit target is one equipment symbol that is the same instance as the
    /// canvas's sole selected symbol.
    /// </summary>
    private bool IsLiveEquipmentEditTarget()
    {
        var liveSelection = CoachBoardViewModel.CanvasViewControl?.SelectedDrawingSymbols;
        return currentEditedSymbols is { Count: 1 } && currentEditedSymbols[0] is EquipmentSymbol editTarget
            && liveSelection is { Count: 1 } && ReferenceEquals(liveSelection[0], editTarget);
    }

    /// <summary>
    /// Looser than the live check above: the target need only be somewhere in the live selection,
    /// which may hold other symbols too.
    /// </summary>
    private bool IsSelectionDrivenEquipmentContext()
    {
        var liveSelection = CoachBoardViewModel.CanvasViewControl?.SelectedDrawingSymbols;
        return currentEditedSymbols is { Count: 1 } && currentEditedSymbols[0] is EquipmentSymbol editTarget
            && liveSelection != null && liveSelection.Contains(editTarget);
    }

    /// <summary>
    /// With no stored target, SetColor falls through to the armed toolbar tool's symbol.
    /// </summary>
    public void ClearSidebarEditTarget()
    {
        currentEditedSymbols = null;
    }

    public void ResetSidebarToSelectionDefault()
    {
        currentEditedSymbols = null;
        SetSidebarContext(CoachBoardViewModel.SidebarContextType.Selection, false, false);
    }

    /// <summary>
    /// Two paths: write to the stored selection while it is still fully selected on the canvas,
    /// otherwise write to the armed tool's symbol.
    /// </summary>
    public void SetColor(string key, SKColor color)
    {
        var vm = CoachBoardViewModel;
        var liveSelection = vm.CanvasViewControl?.SelectedDrawingSymbols;

        // If any stored symbol has left the canvas selection since the sidebar was built, this
        // branch is skipped and the tool path is taken instead.
        if (currentEditedSymbols != null && currentEditedSymbols.Any()
            && liveSelection != null && currentEditedSymbols.All(liveSelection.Contains))
        {
            bool changed = false;
            foreach (var symbol in currentEditedSymbols)
            {
                if (WriteSymbolColor(symbol, key, color))
                {
                    changed = true;
                }
            }

            // The view model is notified and a save is scheduled only when at least one symbol's
            // value actually differed.
            if (changed)
            {
                vm.NotifyCommittedMutation();
                ScheduleColourSave();
            }

            // Returning here even when nothing changed keeps the tool symbol untouched while a
            // selection is being edited.
            return;
        }

        if (vm.CurrentToolbarTool?.DrawingSymbol == null)
        {
            return;
        }

        var toolSymbol = vm.CurrentToolbarTool.DrawingSymbol;
        bool onBoard = IsOnBoard(toolSymbol);
        // A tool symbol that is not on the canvas is normally recoloured as a template for future
        // drawings. This is skipped for the selection tool, or when its element already belongs to
        // a stored board.
        if (!onBoard
            && (vm.CurrentToolbarTool is Once.CoachBoard.UI.DrawingSymbols.Tools.SelectionTool
                || IsStaleBoardSymbol(toolSymbol)))
        {
            return;
        }

        // Recolouring an off-board template changes the tool only; nothing is saved.
        if (WriteSymbolColor(toolSymbol, key, color) && onBoard)
        {
            vm.NotifyCommittedMutation();
            ScheduleColourSave();
        }
    }

    /// <summary>
    /// Walks every board of the training and compares drawing elements by reference; a missing
    /// element or board list counts as not stale.
    /// </summary>
    private bool IsStaleBoardSymbol(DrawingSymbol symbol)
    {
        var element = symbol?.ViewModel?.Element;
        var boards = CoachBoardViewModel.CommonViewModel?.Training?.TacticalBoards;
        if (element == null || boards == null)
        {
            return false;
        }

        foreach (var board in boards)
        {
            if (board?.DrawingElements == null)
            {
                continue;
            }

            foreach (var drawn in board.DrawingElements)
            {
                if (ReferenceEquals(drawn, element))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool IsOnBoard(DrawingSymbol symbol)
    {
        var symbols = CoachBoardViewModel.CanvasViewControl?.GetSymbols;
        return symbols != null && symbols.Any(s => ReferenceEquals(s, symbol));
    }

    /// <summary>
    /// Returns true only when a value was written; re-applying an equal colour returns false, so no
    /// save is scheduled. A writable SKColor CLR property of the same name is preferred, so any
    /// logic in its setter runs; otherwise the property entry is written directly.
    /// </summary>
    private static bool WriteSymbolColor(DrawingSymbol symbol, string key, SKColor color)
    {
        var property = symbol.GetProperty(key);
        if (property == null)
        {
            return false;
        }

        if (property.Value is SKColor existing && existing == color)
        {
            return false;
        }

        var clrProperty = symbol.GetType().GetProperty(key);
        if (clrProperty != null && clrProperty.PropertyType == typeof(SKColor) && clrProperty.CanWrite)
        {
            clrProperty.SetValue(symbol, color);
        }
        else
        {
            property.Value = color;
        }

        return true;
    }

    /// <summary>
    /// Each call bumps the generation and restarts the timer, so a burst of colour picks keeps
    /// pushing the save back. While detached, the timer is not started and the dirty flag waits for
    /// RestoreColourSaveOnAttach.
    /// </summary>
    private void ScheduleColourSave()
    {
        colourSaveDirty = true;
        CoachBoardViewModel.CommonViewModel?.MarkPendingChange();
        colourSaveGeneration++;
        colourSaveTimer.Stop();
        if (colourSaveAttached)
        {
            colourSaveTimer.Start();
        }
    }

    private void ColourSaveTimer_Tick(object sender, System.EventArgs e)
    {
        if (!colourSaveDirty)
        {
            colourSaveTimer.Stop();
            return;
        }
        // While the video plays or a save is still running, the timer keeps ticking and the check
        // repeats on the next tick.
        if (CoachBoardViewModel.VideoPlayerState == VideoPlayerState.PLAYING || !colourSaveTask.IsCompleted)
        {
            return;
        }
        colourSaveTimer.Stop();
        FlushColourSave();
    }

    //A flush must never interleave two saves
    private void FlushColourSave()
    {
        // A running save that already carries the current generation makes this flush redundant; a
        // running save for an older generation instead gets a new save chained behind it.
        if (!colourSaveTask.IsCompleted && colourSaveTaskGeneration == colourSaveGeneration)
        {
            return;
        }
        colourSaveTaskGeneration = colourSaveGeneration;
        // Chaining onto the previous task makes the new save start only after the old one ends,
        // and registering it lets PendingBoardSaves track it.
        colourSaveTask = SaveColourAfter(colourSaveTask, colourSaveGeneration);
        DAL.Repositories.PendingBoardSaves.Register(colourSaveTask);
    }

    private async Task SaveColourAfter(Task previous, int generation)
    {
        try
        {
            // A failure of the previous save is swallowed here so that it does not stop this save.
            await previous;
        }
        catch
        {
            //previous flush already reported its own failure
        }

        int attempts = 0;
        while (true)
        {
            // Example: a generation-5 save is waiting when a new pick raises the generation to 6;
            // this task exits, and the generation-6 flush saves the newer state.
            if (generation != colourSaveGeneration)
            {
                return;
            }
            // Waiting out playback does not count as an attempt.
            if (CoachBoardViewModel.VideoPlayerState == VideoPlayerState.PLAYING)
            {
                await Task.Delay(ColourSaveRetryDelayMs);
                continue;
            }
            attempts++;
            DAL.Repositories.BoardSaveOutcome outcome;
            try
            {
                outcome = await CoachBoardViewModel.SaveChanges();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Coach board colour save failed: " + ex.Message);
                outcome = DAL.Repositories.BoardSaveOutcome.Failed;
            }
            // Clearing the dirty flag and bumping the generation also makes any chained save for
            // the old generation exit without saving.
            if (outcome == DAL.Repositories.BoardSaveOutcome.NotCurrent)
            {
                //the project left the repository
                System.Console.WriteLine("Coach board colour save skipped: the project is no longer in the repository");
                colourSaveDirty = false;
                colourSaveGeneration++;
                return;
            }
            if (outcome == DAL.Repositories.BoardSaveOutcome.Saved)
            {
                // If an edit arrived during the save, the dirty flag stays set so the timer-driven
                // flush saves the newer state.
                if (generation == colourSaveGeneration)
                {
                    colourSaveDirty = false;
                }
                return;
            }
            // After the third Failed outcome the loop stops and leaves the dirty flag set, so a
            // later edit or reattach starts saving again.
            if (attempts >= 3)
            {
                System.Console.WriteLine("Coach board colour save gave up after " + attempts + " attempts");
                return;
            }
            await Task.Delay(ColourSaveRetryDelayMs);
        }
    }

    /// <summary>
    /// On attach, a pending save is flushed at once when no save is running; otherwise the timer
    /// waits for the running save to finish.
    /// </summary>
    private void RestoreColourSaveOnAttach()
    {
        colourSaveAttached = true;
        if (!colourSaveDirty)
        {
            return;
        }
        if (colourSaveTask.IsCompleted)
        {
            FlushColourSave();
        }
        else
        {
            colourSaveTimer.Start();
        }
    }

    public int AnimationFrame => animationFrame;

    public Grid PlayerGrid => playerGrid;

    private void TxtDuration_KeyDown(object sender, KeyEventArgs e)
    {
        // Control keys pass through; any printable key whose text fails IsTextAllowed is marked
        // handled. KeyUp applies the same test.
        e.Handled = e.KeySymbol is { Length: > 0 } symbol && !char.IsControl(symbol[0]) && !IsTextAllowed(symbol);
    }

    private void TxtDuration_KeyUp(object sender, KeyEventArgs e)
    {
        e.Handled = e.KeySymbol is { Length: > 0 } symbol && !char.IsControl(symbol[0]) && !IsTextAllowed(symbol);
    }

    /// <summary>
    /// Checks the text a key types. Only digits with an optional decimal point match.
    /// </summary>
    private static bool IsTextAllowed(string text)
    {
        // Example: "5", "." and "12.5" match, while "a" and "1.2.3" do not; the empty string would
        // match, but empty key symbols are filtered out first.
        Regex re = new Regex("^[0-9]*(?:\\.[0-9]*)?$");
        return re.IsMatch(text);
    }

    public void RefreshField()
    {
        skCanvasViewControl.RefreshField();
        backgroundCanvas.InvalidateVisual();
    }

    public Action<SKCanvas> GetBackgroundTextureGenerator()
    {
        // Without a frame, image backgrounds are drawn into the canvas's clip bounds at draw time.
        return GetBackgroundTextureGenerator(null);
    }

    public Action<SKCanvas> GetBackgroundTextureGenerator(SKRect? boardFrame)
    {
        var training = CoachBoardViewModel.CommonViewModel?.Training;
        // Non-image kinds go straight to a generator; only image backgrounds need the fallback
        // below.
        var (kind, value) = DBTraining.EffectiveBackground(training?.BackgroundKind, training?.BackgroundValue, training?.SportIndex);
        if (kind != "image")
        {
            return BackgroundGenerator(kind, value);
        }

        // Null kind and value resolve to the sport's default background, which is drawn whenever
        // the image cannot be drawn.
        var (fallbackKind, fallbackValue) = DBTraining.EffectiveBackground(null, null, training?.SportIndex);
        var fallback = BackgroundGenerator(fallbackKind, fallbackValue);
        return canvas =>
        {
            if (!TextureGenerators.DrawImageBackground(canvas, value, boardFrame ?? canvas.LocalClipBounds))
            {
                fallback(canvas);
            }
        };
    }

    /// <summary>
    /// The "color" kind paints its value as a uniform colour; for other kinds the value selects a
    /// texture, and unknown values fall back to "grass".
    /// </summary>
    private static Action<SKCanvas> BackgroundGenerator(string kind, string value)
    {
        if (kind == "color")
        {
            return canvas => TextureGenerators.UniformColorField(canvas, value);
        }
        return value switch
        {
            "grass-legacy" => canvas => TextureGenerators.DrawGrassField(canvas, "grass-legacy", 1337),
            "wood" => canvas => TextureGenerators.GenerateWoodTexture(canvas, 32),
            "ice" => canvas => TextureGenerators.UniformColorField(canvas, "#e6e6e6"),
            _ => canvas => TextureGenerators.DrawGrassField(canvas, "grass", 1337),
        };
    }

    private void UpdateBoardFrameInView()
    {
        var boardBounds = boardCaptureGrid.Bounds;
        var boardSize = boardBounds.Size;
        // TranslatePoint yields null when the two controls cannot be related, in which case the
        // stored frame is left unchanged.
        if (boardCaptureGrid.TranslatePoint(new Point(0, 0), backgroundCanvas) is not { } topLeft
            || boardCaptureGrid.TranslatePoint(new Point(boardSize.Width, boardSize.Height), backgroundCanvas) is not { } bottomRight)
        {
            return;
        }

        var frame = new SKRect((float)topLeft.X, (float)topLeft.Y, (float)bottomRight.X, (float)bottomRight.Y);
        // Invalidating only when the frame moved avoids repainting the background on every layout
        // pass with the same geometry.
        if (boardFrameInView is SKRect current && current == frame)
        {
            return;
        }

        boardFrameInView = frame;
        backgroundCanvas.InvalidateVisual();
    }

    private void TacticalBoardView_Initialized(object sender, EventArgs e)
    {
        CoachBoardViewModel viewModel = CoachBoardViewModel;

        // Each call adds new handlers, so the hotkey events stay subscribed for the lifetime of
        // the view model.
        viewModel.EnableHotkeysEvent += (_, _) => EnableHotkeys();
        viewModel.DisableHotkeysEvent += (_, _) => DisableHotkeys();
    }

    private void RedrawOnInput(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var canvas = CoachBoardViewModel.CanvasViewControl;
        if (canvas == null)
        {
            return;
        }

        // Hover means a pointer move with no button pressed while no tool or the selection tool is
        // active. Such moves redraw only when all movement paths are shown; any other input always
        // redraws.
        bool hoverOnly = e.RoutedEvent == InputElement.PointerMovedEvent && e is PointerEventArgs inputEvent
            && !inputEvent.GetCurrentPoint(this).Properties.IsLeftButtonPressed
            && !inputEvent.GetCurrentPoint(this).Properties.IsRightButtonPressed
            && !inputEvent.GetCurrentPoint(this).Properties.IsMiddleButtonPressed
            && (canvas.CurrentDrawingTool == null || canvas.CurrentDrawingTool is SelectionTool);

        if (hoverOnly && CoachBoardViewModel.MovementPathDisplay != MovementPathDisplay.All)
        {
            return;
        }

        canvas.RequestRedraw();
    }
}
