/*
 * Builds and drives the coach board's sidebar. ConstructSidebar picks a panel builder from the
 * view model's SidebarContext. The Select*Variant handlers record the last variant used per tool
 * in lastUsedVariantPerTool, push the choice to the view model, then refresh button state and
 * rebuild properties. Expansion is tracked in sidebarExpanded and changed only through
 * SetSidebarExpanded. The manualCloseSticky flag is set by the toggle button and read by
 * AutoOpenSidebar, so automatic opening respects a user's deliberate close. Builders that have a
 * properties area store it in sidebarPropertiesPanel, which ConstructSidebar resets to null before
 * each rebuild.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media;
using Once.CoachBoard.Drawings;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.VideoAnalyser.Localization;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia;
using Avalonia.Threading;
using AvaFile = Avalonia.Platform.Storage.IStorageFile;
using AvaFolder = Avalonia.Platform.Storage.IStorageFolder;
using AvaTopLevel = Avalonia.Controls.TopLevel;
using NameValueCollection = System.Collections.Specialized.NameValueCollection;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.Infrastructure;
using DrawingSymbol = Once.CoachBoard.Drawings.DrawingSymbols.DrawingSymbol;

namespace Once.CoachBoard.UI.Views.CoachBoard;

public partial class CoachBoardView : UserControl
{
    /// <summary>
    /// Maps an editing context to the tool context it belongs to, so both share one key, for
    /// example LineEditing becomes Lines. Only the line, area and formation editing contexts are
    /// mapped; PlayerEditing and TextEditing pass through unchanged, so they get keys separate from
    /// Players and Text.
    /// </summary>
    private static CoachBoardViewModel.SidebarContextType NormalizeToolContext(CoachBoardViewModel.SidebarContextType context)
    {
        return context switch
        {
            CoachBoardViewModel.SidebarContextType.LineEditing => CoachBoardViewModel.SidebarContextType.Lines,
            CoachBoardViewModel.SidebarContextType.AreaEditing => CoachBoardViewModel.SidebarContextType.Areas,
            CoachBoardViewModel.SidebarContextType.FormationEditing => CoachBoardViewModel.SidebarContextType.Formation,
            _ => context
        };
    }

    /// <summary>
    /// Makes the clicked symbol the active drawing tool. The choice is remembered under the
    /// normalized context, stored on the view model and sent to ToggleDrawingToolCommand as the
    /// bare symbol name. The sidebar is then refreshed with BuildSidebarProperties(null).
    /// </summary>
    private void SelectDrawingVariant(string symbolName)
    {
        var vm = CoachBoardViewModel;
        // Uses the context current at click time, so a click made while in LineEditing is stored
        // under Lines.
        lastUsedVariantPerTool[NormalizeToolContext(vm.SidebarContext)] = symbolName;
        vm.SelectedSidebarSymbol = symbolName;
        vm.ToggleDrawingToolCommand.Execute(symbolName);
        UpdateSidebarButtonState();
        BuildSidebarProperties(null);
    }

    // Same as SelectDrawingVariant but for the design-player sidebar: the
    // "selected tool" here is the placed player's design, applied via
    // SetDesignPlayerCommand.
    private void SelectPlayerDesignVariant(string symbolName)
    {
        var vm = CoachBoardViewModel;
        // When not in edit mode the method returns before anything is recorded, so the last-used
        // variant and SelectedSidebarSymbol stay unchanged.
        if (!vm.IsInEditMode) return;  // gate: only clickable in edit mode
        lastUsedVariantPerTool[NormalizeToolContext(vm.SidebarContext)] = symbolName;
        vm.SelectedSidebarSymbol = symbolName;
        vm.SetDesignPlayerCommand.Execute(symbolName);
        UpdateSidebarButtonState();
        BuildSidebarProperties(null);
    }

    /// <summary>
    /// Has two outcomes. With editSelected and a live equipment edit target, it renames that
    /// element and returns without touching the drawing tool. In every other case it falls through
    /// to tool selection, after first dropping any canvas selection when editSelected is set.
    /// </summary>
    private void SelectEquipmentVariant(string symbolName, bool editSelected = false)
    {
        var vm = CoachBoardViewModel;
        // Recorded before the branch, so the last-used variant is updated on both the in-place
        // rename path and the tool path.
        lastUsedVariantPerTool[NormalizeToolContext(vm.SidebarContext)] = symbolName;

        if (editSelected)
        {
            if (IsLiveEquipmentEditTarget())
            {
                // Replace the name on the selected element in place — position/size/rotation preserved.
                var existing = (EquipmentSymbol)currentEditedSymbols[0];
                // Only the first entry of currentEditedSymbols is changed, even if more are
                // present.
                existing.EquipmentName = symbolName;
                vm.SelectedSidebarSymbol = symbolName;
                UpdateSidebarButtonState();
                // Returning here skips ToggleDrawingToolCommand and BuildSidebarProperties, so the
                // current properties panel stays as built. Only the canvas is asked to redraw.
                vm.CanvasViewControl?.RequestRedraw();
                return;
            }
            else
            {
                // Not in the canvas edit container — treat as tool selection
                var canvasSymbols = vm.CanvasViewControl?.SelectedDrawingSymbols;
                // The selection is cleared only when the canvas has selected symbols; otherwise
                // nothing is cleared and tool selection goes ahead directly.
                if (canvasSymbols != null && canvasSymbols.Count > 0)
                {
                    vm.CanvasViewControl.ClearSelection();
                    ClearSidebarEditTarget();
                }
            }
        }

        vm.SelectedSidebarSymbol = symbolName;
        // The tool name is prefixed so the command can tell equipment apart from plain drawing
        // tools, for example "cone" is sent as "EquipmentSymbol>cone".
        vm.ToggleDrawingToolCommand.Execute("EquipmentSymbol>" + symbolName);
        UpdateSidebarButtonState();
        BuildSidebarProperties(null);
    }

    /// <summary>
    /// Rebuilds the whole sidebar from scratch for the current context: it sets the title, empties
    /// the previous buttons and children, and adds one new root panel.
    /// </summary>
    private void ConstructSidebar()
    {
        var vm = CoachBoardViewModel;

        UpdateSidebarTitle(vm.SidebarContext);

        sidebarButtons?.Clear();
        sidebarContainer?.Children?.Clear();
        // Reset so a stale panel from the previous context is never reused. The Equipment and
        // Export builders never assign it, so it stays null in those contexts.
        sidebarPropertiesPanel = null;

        var rootPanel = new StackPanel
        {
            Orientation = Orientation.Vertical,
            Margin = new Thickness(10),
            Spacing = 14
        };

        // Each editing context shares the builder of its base context. Any context without a case
        // adds nothing, and the empty root panel is still inserted.
        switch (vm.SidebarContext)
        {
            case CoachBoardViewModel.SidebarContextType.Selection:
                BuildDefaultSidebar(rootPanel);
                break;

            case CoachBoardViewModel.SidebarContextType.Lines:
            case CoachBoardViewModel.SidebarContextType.LineEditing:
                BuildLineElementsSidebar(rootPanel);
                break;

            case CoachBoardViewModel.SidebarContextType.Areas:
            case CoachBoardViewModel.SidebarContextType.AreaEditing:
                BuildAreaElementsSidebar(rootPanel);
                break;

            case CoachBoardViewModel.SidebarContextType.Formation:
            case CoachBoardViewModel.SidebarContextType.FormationEditing:
                BuildFormationElementsSidebar(rootPanel);
                break;

            case CoachBoardViewModel.SidebarContextType.PlayerEditing:
            case CoachBoardViewModel.SidebarContextType.Players:
                BuildPlayerElementsSidebar(rootPanel);
                break;

            case CoachBoardViewModel.SidebarContextType.Freehand:
                BuildFreehandElementsSidebar(rootPanel);
                break;

            case CoachBoardViewModel.SidebarContextType.Text:
            case CoachBoardViewModel.SidebarContextType.TextEditing:
                BuildTextElementsSidebar(rootPanel);
                break;

            case CoachBoardViewModel.SidebarContextType.Equipment:
                BuildEquipmentSidebar(rootPanel);
                break;

            case CoachBoardViewModel.SidebarContextType.PlayerDesign:
                BuildPlayerDesignElementsSidebar(rootPanel);
                break;

            case CoachBoardViewModel.SidebarContextType.Export:
                BuildExportSidebar(rootPanel);
                break;
        }

        // The root panel is attached only after the builder has filled it, and only when the
        // container and its children exist.
        sidebarContainer?.Children?.Add(rootPanel);
    }

    private void SidebarToggleButton_Click(object sender, RoutedEventArgs e)
    {
        // Explicit user action — becomes sticky; AutoOpenSidebar won't override
        // until the user manually reopens.
        manualCloseSticky = sidebarExpanded;
        // Worked through: while expanded, sticky becomes true and the sidebar collapses; while
        // collapsed, sticky becomes false and the sidebar opens.
        SetSidebarExpanded(!sidebarExpanded);
    }

    private void UpdateSidebarTitle(CoachBoardViewModel.SidebarContextType context)
    {
        if (sidebarTitle == null) return;

        // Each editing context shares its base context's header. Selection and any context not
        // listed fall back to the default selection title. Export reuses the toolbar's export
        // label key.
        string labelKey = context switch
        {
            CoachBoardViewModel.SidebarContextType.Lines or
            CoachBoardViewModel.SidebarContextType.LineEditing => "CoachBoardView_LinesSidebar_SectionHeader",

            CoachBoardViewModel.SidebarContextType.Areas or
            CoachBoardViewModel.SidebarContextType.AreaEditing => "CoachBoardView_AreasSidebar_SectionHeader",

            CoachBoardViewModel.SidebarContextType.Formation or
            CoachBoardViewModel.SidebarContextType.FormationEditing => "CoachBoardView_FormationSidebar_SectionHeader",

            CoachBoardViewModel.SidebarContextType.PlayerEditing or
            CoachBoardViewModel.SidebarContextType.Players => "CoachBoardView_PlayersSidebar_SectionHeader",

            CoachBoardViewModel.SidebarContextType.Freehand => "CoachBoardView_FreehandSidebar_SectionHeader",

            CoachBoardViewModel.SidebarContextType.Text or
            CoachBoardViewModel.SidebarContextType.TextEditing => "CoachBoardView_TextSidebar_SectionHeader",

            CoachBoardViewModel.SidebarContextType.Equipment => "CoachBoardView_EquipmentSidebar_SectionHeader",

            CoachBoardViewModel.SidebarContextType.PlayerDesign => "CoachBoardView_PlayerDesignSidebar_SectionHeader",

            CoachBoardViewModel.SidebarContextType.Export => "TacticalBoard_Toolbar_ExportToPng",

            _ => "CoachBoardView_DefaultSidebar_DefaultSelectionTitle"
        };

        sidebarTitle.Text = Labels.GetLabel(labelKey);
    }

    /// <summary>
    /// Public entry point for expanding or collapsing. It does not change manualCloseSticky; only
    /// the toggle button and AutoOpenSidebar do. Each named control is null-checked, so the method
    /// can run before they exist.
    /// </summary>
    public void SetSidebarExpanded(bool expanded)
    {
        sidebarExpanded = expanded;

        // Expanded: full 200 px sidebar visible.
        // Collapsed: sidebar element hidden and the compact collapsed
        // button is shown instead.
        double sidebarWidth = expanded ? SidebarWidth : 0;

        if (sidebar != null)
        {
            // Visibility and width are set together, so a collapsed sidebar takes up no layout
            // width.
            sidebar.IsVisible = expanded;
            sidebar.Width = sidebarWidth;
        }

        if (sidebarCollapsedButton != null)
        {
            sidebarCollapsedButton.IsVisible = !expanded;
        }

        // Called after sidebarExpanded is updated, because the tooltip text is chosen from that
        // field.
        UpdateSidebarToggleTooltip();

        // Tell the field it has more or less room now so it recomputes its
        // sizing right away instead of waiting for another re-measure.
        CoachBoardViewModel.CanvasViewControl?.InvalidateFieldLayout();
    }

    /// <summary>
    /// When true, both AutoOpenSidebar and AutoCloseSidebar return at once. The toggle button and
    /// SetSidebarExpanded still work.
    /// </summary>
    public bool SuppressSidebarAuto { get; set; }

    // Auto-open the sidebar on key user actions. When
    // `fromElementSelection` is true, a sidebar the user deliberately
    // closed with the toggle button stays closed; any other call clears
    // that sticky close flag and opens the sidebar.
    public void AutoOpenSidebar(bool fromElementSelection = false)
    {
        if (SuppressSidebarAuto) return;
        // The sticky check runs before the flag is cleared, so a selection-triggered call leaves a
        // manual close in force.
        if (fromElementSelection && manualCloseSticky) return;
        // The flag is cleared even when the sidebar is already expanded and nothing else changes.
        manualCloseSticky = false;
        if (sidebarExpanded) return;
        SetSidebarExpanded(true);
    }

    /// <summary>
    /// Collapses the sidebar without setting manualCloseSticky, so a later selection-triggered
    /// AutoOpenSidebar can still reopen it.
    /// </summary>
    public void AutoCloseSidebar()
    {
        if (SuppressSidebarAuto) return;
        if (!sidebarExpanded) return;
        SetSidebarExpanded(false);
    }

    private void UpdateSidebarToggleTooltip()
    {
        // The tip names the action a click would take, so "Hide" is shown while expanded and
        // "Show" while collapsed.
        string tip = Labels.GetLabel(sidebarExpanded
            ? "CoachBoardView_Sidebar_Hide"
            : "CoachBoardView_Sidebar_Show");
        // Both buttons get the same tip, because only one of them is visible at a time.
        if (sidebarToggleButton != null) ToolTip.SetTip(sidebarToggleButton, tip);
        if (sidebarCollapsedButton != null) ToolTip.SetTip(sidebarCollapsedButton, tip);
    }

    /// <summary>
    /// Adds buttons in the order given. The UniformGrid lays them out row by row according to its
    /// Columns value.
    /// </summary>
    private void AddButtonsToGrid(UniformGrid grid, IEnumerable<string> symbols, Func<string, Border> buttonFactory)
    {
        foreach (var symbolName in symbols)
        {
            grid.Children.Add(buttonFactory(symbolName));
        }
    }

    /// <summary>
    /// Adds one clickable row per export option available in this build. PDF is added first when
    /// allowed and video last when allowed. Each click goes through RunExportSafelyAsync, and its
    /// returned task is not awaited.
    /// </summary>
    private void BuildExportSidebar(StackPanel rootPanel)
    {
        var vm = CoachBoardViewModel;

        var panel = new StackPanel
        {
            Orientation = Orientation.Vertical,
            Spacing = 4,
            Margin = new Thickness(0, 10, 0, 0)
        };

        // Web builds replace the PNG and JPEG exports with saving the
        // project as XML; everything else keeps the native export set.
        if (vm.CanExportPdf)
        {
            // iconHeight and iconLeftTrim are tuned for each icon image, so each option passes its
            // own values.
            panel.Children.Add(CreateExportOptionButton(
                "avares://Once.CoachBoard/UI/Resources/Views/Icons/PDFWithText.png",
                iconHeight: 21, iconLeftTrim: 1,
                labelKey: "CoachBoard_ExportOptionsDialog_ExportToPDF_Tooltip",
                onClick: () => { vm.RunExportSafelyAsync(vm.ExportToPdfAsync); }));
        }

        if (vm.CommonViewModel.ApplicationTypeIsWeb)
        {
            panel.Children.Add(CreateExportOptionButton(
                "avares://Once.CoachBoard/UI/Resources/Views/Icons/XMLWithText.png",
                iconHeight: 21, iconLeftTrim: 1,
                labelKey: "CoachBoard_ExportOptionsDialog_SaveAsXmlProject",
                onClick: () => { vm.RunExportSafelyAsync(vm.SaveAsXmlProjectForWebAsync); }));
        }
        else
        {
            panel.Children.Add(CreateExportOptionButton(
                "avares://Once.CoachBoard/UI/Resources/Views/Icons/PNGWithText.png",
                iconHeight: 23, iconLeftTrim: 5,
                labelKey: "CoachBoard_ExportOptionsDialog_ExportToPNG_Tooltip",
                onClick: () => { vm.RunExportSafelyAsync(vm.ExportToPngAsync); }));

            panel.Children.Add(CreateExportOptionButton(
                "avares://Once.CoachBoard/UI/Resources/Views/Icons/JPEGWithText.png",
                iconHeight: 22, iconLeftTrim: 3.5,
                labelKey: "CoachBoard_ExportOptionsDialog_ExportToJPEG_Tooltip",
                onClick: () => { vm.RunExportSafelyAsync(vm.ExportToJpegAsync); }));
        }

        if (vm.CanExportVideo)
        {
            panel.Children.Add(CreateExportOptionButton(
                "avares://Once.CoachBoard/UI/Resources/Views/Icons/mp4video.png",
                iconHeight: 21, iconLeftTrim: 0.7,
                labelKey: "CoachBoard_ExportOptionsDialog_ExportToMP4_Tooltip",
                onClick: () => { vm.RunExportSafelyAsync(vm.ExportToVideoAsync); }));
        }

        rootPanel.Children.Add(panel);
    }

    /// <summary>
    /// Builds one full-width export row: a 30 px icon column, then a label that ends in an ellipsis
    /// when cut off. The full label is repeated as the tooltip so a trimmed row can still be read.
    /// </summary>
    private Border CreateExportOptionButton(string iconSource, double iconHeight, double iconLeftTrim, string labelKey, Action onClick)
    {
        string label = Labels.GetLabel(labelKey);

        // Icon column of fixed width on the left, label column filling the
        // rest of the row.
        var icon = new Border
        {
            Width = 30,
            Height = 24,
            VerticalAlignment = VerticalAlignment.Center,
            Child = new ImageControl
            {
                Source = iconSource,
                Height = iconHeight,
                Margin = new Thickness(-iconLeftTrim, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            }
        };

        var labelBlock = new TextBlock
        {
            Text = label,
            FontSize = 12,
            Foreground = Brushes.White,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            // 10px gap between the icon column and the label.
            Margin = new Thickness(10, 0, 0, 0)
        };

        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*")
        };
        Grid.SetColumn(icon, 0);
        Grid.SetColumn(labelBlock, 1);
        row.Children.Add(icon);
        row.Children.Add(labelBlock);

        var border = new Border
        {
            Background = Brushes.Transparent,
            Cursor = new Cursor(StandardCursorType.Hand),
            Padding = new Thickness(6),
            Margin = new Thickness(-6, 0, -6, 0),
            CornerRadius = new CornerRadius(8),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Child = row
        };

        ToolTip.SetTip(border, label);

        border.PointerEntered += (_, _) => border.Background = HoverBrush;
        border.PointerExited += (_, _) => border.Background = Brushes.Transparent;
        // The action runs on pointer press rather than release, and for any pointer button.
        border.PointerPressed += (_, _) => onClick();

        return border;
    }

    /// <summary>
    /// The freehand context has no tool grid, only an empty properties panel that is filled
    /// elsewhere.
    /// </summary>
    private void BuildFreehandElementsSidebar(StackPanel rootPanel)
    {
        sidebarPropertiesPanel = new StackPanel
        {
            Orientation = Orientation.Vertical,
            Spacing = 10,
            Margin = new Thickness(0, 10, 0, 0)
        };

        rootPanel.Children.Add(sidebarPropertiesPanel);
    }

    /// <summary>
    /// Like the freehand builder, this adds only an empty properties panel for the text context.
    /// </summary>
    private void BuildTextElementsSidebar(StackPanel rootPanel)
    {
        sidebarPropertiesPanel = new StackPanel
        {
            Orientation = Orientation.Vertical,
            Spacing = 10,
            Margin = new Thickness(0, 10, 0, 0)
        };

        rootPanel.Children.Add(sidebarPropertiesPanel);
    }

    /// <summary>
    /// Lists the player-design variants as a 4-column grid above an empty properties panel. The
    /// buttons come from CreatePlayerDesignSidebarButton, and their clicks pass through the
    /// edit-mode check in SelectPlayerDesignVariant.
    /// </summary>
    private void BuildPlayerDesignElementsSidebar(StackPanel rootPanel)
    {
        // Tools covering the supported player-design variants. Each one is
        // a clickable button that re-uses CreatePlayerDesignSidebarButton.
        rootPanel.Children.Add(new TextBlock
        {
            Text = Labels.GetLabel("CoachBoardView_Sidebar_SectionTools"),
            FontSize = 12,
            FontWeight = FontWeight.Medium,
            Foreground = new SolidColorBrush(Color.Parse("#7C8186"))
        });

        var grid = new UniformGrid
        {
            Columns = 4,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // Thirteen names in 4 columns give three full rows and a last row holding only the
        // triangle variant.
        string[] toolNames =
        {
            "PlayerWithJerseySymbol",
            "PlayerWithJerseyAndTextSymbol",
            "PlayerWithOnlyTextSymbol",
            "PlayerWithNumberAndTextSymbol",
            "PlayerWithNumberAndTextWithoutTextBackgroundSymbol",
            "PlayerWithOnlyNumberSymbol",
            "PlayerWithOnlyNumberAndCircleShineSymbol",
            "PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol",
            "PlayerCircleAnimationSymbol",
            "PlayerWithSleevesSymbol",
            "PlayerWithOnlyNumberAndArrowSymbol",
            "PlayerWithOnlyNumberWithinSquareSymbol",
            "PlayerWithOnlyNumberWithinTriangleSymbol",
        };
        AddButtonsToGrid(grid, toolNames, CreatePlayerDesignSidebarButton);
        rootPanel.Children.Add(grid);

        sidebarPropertiesPanel = new StackPanel
        {
            Orientation = Orientation.Vertical,
            Spacing = 10,
            Margin = new Thickness(0, 10, 0, 0)
        };
        rootPanel.Children.Add(sidebarPropertiesPanel);
    }

    /// <summary>
    /// The players context, including PlayerEditing, shows only an empty properties panel and no
    /// tool grid.
    /// </summary>
    private void BuildPlayerElementsSidebar(StackPanel rootPanel)
    {
        sidebarPropertiesPanel = new StackPanel
        {
            Orientation = Orientation.Vertical,
            Spacing = 10,
            Margin = new Thickness(0, 10, 0, 0)
        };

        rootPanel.Children.Add(sidebarPropertiesPanel);
    }

    /// <summary>
    /// Unlike the area builder, this one does not check for the editing context, so the formation
    /// grid is also shown in FormationEditing.
    /// </summary>
    private void BuildFormationElementsSidebar(StackPanel rootPanel)
    {
        // Formation section tools: all formation variants
        rootPanel.Children.Add(new TextBlock
        {
            Text = Labels.GetLabel("CoachBoardView_Sidebar_SectionTools"),
            FontSize = 12,
            FontWeight = FontWeight.Medium,
            Foreground = new SolidColorBrush(Color.Parse("#7C8186"))
        });

        var formationGrid = new UniformGrid
        {
            Columns = 5,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // The variants come from DrawingToolGroups and use the shared drawing button, so clicks go
        // through SelectDrawingVariant.
        AddButtonsToGrid(formationGrid, DrawingToolGroups.FormationVariants, CreateDrawingSidebarButton);
        rootPanel.Children.Add(formationGrid);

        // Properties panel for the selected formation box.
        sidebarPropertiesPanel = new StackPanel
        {
            Orientation = Orientation.Vertical,
            Spacing = 10,
            Margin = new Thickness(0, 10, 0, 0)
        };
        rootPanel.Children.Add(sidebarPropertiesPanel);
    }

    private void BuildAreaElementsSidebar(StackPanel rootPanel)
    {
        // In AreaEditing a selected element is being edited, so only the properties panel is built
        // and the tool grid is left out.
        bool editingSelected = CoachBoardViewModel.SidebarContext == CoachBoardViewModel.SidebarContextType.AreaEditing;

        // Tools section — hidden when editing a selected element
        if (!editingSelected)
        {
            rootPanel.Children.Add(new TextBlock
            {
                Text = Labels.GetLabel("CoachBoardView_Sidebar_SectionTools"),
                FontSize = 12,
                FontWeight = FontWeight.Medium,
                Foreground = new SolidColorBrush(Color.Parse("#7C8186"))
            });

            var grid = new UniformGrid
            {
                Columns = 5,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            AddButtonsToGrid(grid, DrawingToolGroups.AreaVariants, CreateDrawingSidebarButton);
            rootPanel.Children.Add(grid);
        }

        sidebarPropertiesPanel = new StackPanel
        {
            Orientation = Orientation.Vertical,
            Spacing = 10,
            Margin = new Thickness(0, 10, 0, 0)
        };
        rootPanel.Children.Add(sidebarPropertiesPanel);
    }

    /// <summary>
    /// Equipment gets only a button grid, with no section header and no properties panel, so
    /// sidebarPropertiesPanel stays null here.
    /// </summary>
    private void BuildEquipmentSidebar(StackPanel rootPanel)
    {
        // A 5-column grid of equipment symbol buttons.
        var grid = new UniformGrid
        {
            Columns = 5,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };

        // The array order is the grid order, filled five per row, so adding a name appends it
        // after the last button.
        string[] equipmentNames =
        {
            "soccerBall-black",
            "soccerBall-blue",
            "soccerBall-red",
            "cone",
            "football-cone-blue",
            "football-cone-red",
            "football-cone-yellow",
            "redObstacleComplete",
            "yellow-obstacle",
            "white-obstacle",
            "redFlag",
            "yellow-flag",
            "white-flag",
            "red-stick",
            "yellow-stick",
            "white-stick",
            "redObstacle",
            "blueObstacle",
            "yellowObstacle",
            "white-obstacle-small",
            "redEllipse",
            "blueEllipse",
            "yellowEllipse",
            "white-circle",
            "ljestve-crno-crvene",
            "ljestve-crno-zute",
            "ljestve-crvene",
            "ljestve-zute",
            "playerOnTheBoard",
            "yellowMan",
            "redGoal",
            "white-goal",
            "leftGoal",
            "rightGoal",
            "whiteGoalLeftToRightView",
            "whiteGoalRightToLeftView",
            "yellowGoal",
            "cIconBlack",
            "cIconBrown",
            "cIconYellow",
            "stairs-horizontal",
            "brownObstacleHorizontal",
            "brownObstacleVertical",
            "obstacleHorizontal",
            "brownObstacle",
            "whiteGoalTopView",
            "whiteGoalVerticalView",
            "hockeyGoal",
            "blackGrid",
            "weight",
            "trampolin",
            "mat",
            "tennisBall",
            "volleyballBall",
            "basketball_ball",
            "handball_ball",
            "handball_ball2",
            "hockey-pack2",
            "american_fotball_ball",
            "rugby-ball",
            "hockeyBall"
        };

        // Each button is made by CreateEquipmentSidebarButton, which is given the name string.
        AddButtonsToGrid(grid, equipmentNames, CreateEquipmentSidebarButton);

        // The grid is the only child this builder adds to the root panel.
        rootPanel.Children.Add(grid);
    }
}
