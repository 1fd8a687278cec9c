/*
 * Builds the coach board's top toolbar and left player toolbar in code instead of markup, placing
 * the finished panels into contentGrid: the top one at row 0 and column 0, the left one at row 1.
 * Each button is made by CreateToggleButton and then wrapped by CreateToolbarButtonBorder, which
 * moves the button's fixed size onto its icon so the button fills a 33x33 border. The buttons are
 * then grouped on rounded 47-high panels with the shared OverlayBrush. Checked, enabled and
 * visible states come from bindings to CoachBoardViewModel, so the view model drives the toolbar
 * state after the build. The builders expect functionalityButtons, leftSidePlayers, drawings,
 * contentGrid and CoachBoardViewModel to exist already.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Once.CoachBoard.UI.Controls;
using Avalonia.Data.Converters;
using Once.VideoAnalyser.Localization;

namespace Once.CoachBoard.UI.Views.CoachBoard;

public partial class CoachBoardView : UserControl
{
    /// <summary>
    /// Lays out four groups in columns 0 to 3 of one grid: back, drawing tools, delete, and
    /// training actions. Each group is 47 high, and the whole grid sits in a Viewbox capped at 47
    /// high, so a narrow window scales the toolbar down uniformly rather than clipping it.
    /// </summary>
    private void BuildTopToolbar()
    {
        Grid functionButtonsContainer = new()
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,Auto")
        };

        // Stays 0 and is used only as the back group's column; the other groups pass the literal
        // columns 1, 2 and 3.
        int globalIndex = 0;

        ToggleButtonControl backButton = CreateToggleButton(
            "IconBack|OnceColor-GreyLight",
            "Momentary",
            CoachBoardViewModel.GoBackCommand,
            CoachBoardViewModel);

        // The group is 47 wide with padding 7 on each side, so 7 + 33 + 7 = 47 and the 33x33 back
        // button sits square in a 47x47 panel.
        Border leftgroup = CreateToolbarGroup(
            globalIndex,
            CreateToolbarButtonBorder(backButton, margin: new Thickness(0), width: 33, height: 33),
            width: 47,
            padding: new Thickness(7),
            margin: new Thickness(0));

        // A control that is not visible takes no space, so in the web application the Auto column
        // collapses and the tool group starts at the left edge, after its own 10 left margin.
        if (CoachBoardViewModel.CommonViewModel.ApplicationTypeIsWeb)
        {
            leftgroup.IsVisible = false;
        }

        functionButtonsContainer.Children.Add(leftgroup);

        Grid toolButtonsGrid = new()
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto")
        };

        // Takes no group token and uses the default armViaCommand, so a click runs
        // ToggleDrawingToolCommand with "Selection". Its checked state comes from
        // OptionToBooleanConverter with "Selection". The tooltip is set afterwards because it
        // carries the S hotkey.
        Border selectionButton = CreateToolButton(
            0,
            "Selection",
            "SelectionTool|OnceColor-GreyLight",
            "Selection",
            "Selection");

        ToolTip.SetTip(selectionButton, WithHotkey(CoachBoardViewModel.ToolbarSelectValue, Key.S));

        toolButtonsGrid.Children.Add(selectionButton);
        // With a group token and armViaCommand false, the button gets no command, and its checked
        // state comes only from GroupMembershipConverter and the token. The converter and command
        // parameters passed here are then unused by CreateToolButton.
        toolButtonsGrid.Children.Add(CreateToolButton(
            1,
            "Lines",
            "LineDrawingTool|OnceColor-GreyLight",
            "LineSymbol",
            "LineSymbol",
            "Lines",
            armViaCommand: false,
            tooltip: ToolTooltip("Lines", Labels.GetLabel("Toolbar_ToolLine_Tooltip"))));
        toolButtonsGrid.Children.Add(CreateToolButton(
            2,
            "Areas",
            "AreaDrawingTool|OnceColor-GreyLight",
            "PolygonSymbol",
            "PolygonSymbol",
            "Areas",
            armViaCommand: false,
            tooltip: ToolTooltip("Areas", Labels.GetLabel("Toolbar_ToolArea_Tooltip"))));
        toolButtonsGrid.Children.Add(CreateToolButton(
            3,
            "Formation",
            "FormationAreaTool|OnceColor-GreyLight",
            "PlayerAreaSymbol",
            "PlayerAreaSymbol",
            "Formation",
            armViaCommand: false,
            tooltip: ToolTooltip("Formation", Labels.GetLabel("Toolbar_ToolFormationArea_Tooltip"))));
        // Grid placement follows the column index, not the order of adding. Text (column 5) is
        // added before Freehand (column 4) but appears after it.
        Border textToolButton = CreateToolButton(
            5,
            "Text",
            "TextDrawingTool|OnceColor-GreyLight",
            "TextSymbol",
            "TextSymbol");

        ToolTip.SetTip(textToolButton, ToolTooltip("Text", CoachBoardViewModel.ToolbarTextSymbol));

        toolButtonsGrid.Children.Add(textToolButton);

        toolButtonsGrid.Children.Add(CreateToolButton(
            4,
            "Freehand",
            "FreehandDrawingTool|OnceColor-GreyLight",
            "FreehandSymbol",
            "FreehandSymbol",
            tooltip: ToolTooltip("Freehand", Labels.GetLabel("ToolbarFreehand"))));

        // Takes a group token with no command, like Lines, but sets its tooltip afterwards from
        // the view model's equipment text.
        Border equipmentToolButton = CreateToolButton(
            6,
            "Equipment",
            "Equipment|OnceColor-GreyLight",
            "Equipment",
            "Equipment",
            "Equipment",
            armViaCommand: false);

        ToolTip.SetTip(equipmentToolButton, ToolTooltip("Equipment", CoachBoardViewModel.ToolbarEquipmentSymbols));

        toolButtonsGrid.Children.Add(equipmentToolButton);

        // A momentary button that runs ImportImageCommand without a parameter. The IsEnabled
        // binding greys it out whenever IsInEditMode is false.
        ToggleButtonControl imageButtonControl = CreateToggleButton(
            "ImageDrawingTool|OnceColor-GreyLight",
            "Momentary",
            CoachBoardViewModel.ImportImageCommand,
            null);

        imageButtonControl.Bind(InputElement.IsEnabledProperty, new Avalonia.Data.Binding("IsInEditMode") { Source = CoachBoardViewModel });

        // The margin is 8 on both sides, unlike the default left-only 8, so it keeps a gap at the
        // right end of the tool grid.
        Border imageToolButton = CreateToolbarButtonBorder(
            imageButtonControl,
            7,
            margin: new Thickness(8, 0, 8, 0),
            tag: "Images");

        ToolTip.SetTip(imageToolButton, CoachBoardViewModel.Toolbar_ToolImportImage_Tooltip);

        toolButtonsGrid.Children.Add(imageToolButton);

        functionButtonsContainer.Children.Add(CreateToolbarGroup(
            1,
            toolButtonsGrid,
            margin: new Thickness(10, 0, 0, 0)));

        // Delete sits alone in its own group, enabled only in edit mode. A 7 padding around a 33
        // button again gives the 47 group height.
        ToggleButtonControl deleteButtonControl = CreateToggleButton(
            "Delete|OnceColor-GreyLight",
            "Momentary",
            CoachBoardViewModel.DeleteSymbolCommand,
            null);

        deleteButtonControl.Bind(InputElement.IsEnabledProperty, new Avalonia.Data.Binding("IsInEditMode") { Source = CoachBoardViewModel });

        Border deleteToolButton = CreateToolbarButtonBorder(
            deleteButtonControl,
            margin: new Thickness(0),
            padding: 5.5);

        ToolTip.SetTip(deleteToolButton, WithHotkey(CoachBoardViewModel.ToolbarDelete, Key.Delete));

        functionButtonsContainer.Children.Add(CreateToolbarGroup(
            2,
            deleteToolButton,
            padding: new Thickness(7),
            margin: new Thickness(10, 0, 0, 0)));

        Grid trainingActionsGrid = new()
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto")
        };

        ToggleButtonControl editTrainingButtonControl = CreateToggleButton(
            "EditTraining|OnceColor-GreyLight",
            "Momentary",
            CoachBoardViewModel.ShowEditTrainingCommand,
            null);

        Border editTrainingToolButton = CreateToolbarButtonBorder(
            editTrainingButtonControl,
            0,
            padding: 5.5);

        ToolTip.SetTip(editTrainingToolButton, CoachBoardViewModel.ToolbarEditTraining);

        trainingActionsGrid.Children.Add(editTrainingToolButton);

        // This button has no command. Its checked state is bound two-way to
        // IsToggleExportOptionsButtonSelected, so clicking sets that flag and the view model can
        // uncheck the button by clearing it.
        ToggleButtonControl saveWindowButtonControl = CreateToggleButton(
            "SaveToolbar|OnceColor-GreyLight",
            "Persistent",
            null,
            null);

        saveWindowButtonControl.Bind(
            ToggleButtonControl.IsCheckedProperty,
            new Avalonia.Data.Binding("IsToggleExportOptionsButtonSelected") { Source = CoachBoardViewModel, Mode = Avalonia.Data.BindingMode.TwoWay });

        saveWindowButtonControl.Bind(InputElement.IsEnabledProperty, new Avalonia.Data.Binding("IsInEditMode") { Source = CoachBoardViewModel });

        // In the web application it also gets a right margin of 8. Otherwise a null margin lets
        // CreateToolbarButtonBorder apply its default left-only margin of 8.
        Border saveWindowToolButton = CreateToolbarButtonBorder(
            saveWindowButtonControl,
            1,
            margin: CoachBoardViewModel.CommonViewModel.ApplicationTypeIsWeb ? new Thickness(8, 0, 8, 0) : (Thickness?)null,
            tag: "Export");

        ToolTip.SetTip(saveWindowToolButton, CoachBoardViewModel.ToolbarExportOptions);

        trainingActionsGrid.Children.Add(saveWindowToolButton);

        ToggleButtonControl presentationWindowButtonControl = CreateToggleButton(
            "PresentationWindow|OnceColor-GreyLight",
            "Momentary",
            CoachBoardViewModel.PresentationWindowCommand,
            CoachBoardViewModel);

        Border presentationWindowToolButton = CreateToolbarButtonBorder(
            presentationWindowButtonControl,
            2,
            margin: new Thickness(8, 0, 8, 0));

        // The visibility is bound on the border rather than the button, so a hidden presentation
        // button frees its whole 33-wide cell and margins.
        presentationWindowToolButton.Bind(Avalonia.Visual.IsVisibleProperty, new Avalonia.Data.Binding("IsPresentationWindowVisible") { Source = CoachBoardViewModel });

        ToolTip.SetTip(presentationWindowToolButton, CoachBoardViewModel.ToolbarPresentationMode);

        trainingActionsGrid.Children.Add(presentationWindowToolButton);

        functionButtonsContainer.Children.Add(CreateToolbarGroup(
            3,
            trainingActionsGrid,
            margin: new Thickness(10, 0, 0, 0)));

        // StretchDirection.Both lets the Viewbox enlarge as well as shrink the toolbar, but
        // MaxHeight 47 caps it at the natural group height.
        functionalityButtons.Children.Add(new Viewbox
        {
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.Both,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            MaxHeight = 47,
            Child = functionButtonsContainer,
        });

        Grid.SetRow(functionalityButtons, 0);
        Grid.SetColumn(functionalityButtons, 0);
        contentGrid.Children.Add(functionalityButtons);
    }

    /// <summary>
    /// Always makes a Persistent toggle. With armViaCommand, clicking runs ToggleDrawingToolCommand
    /// with commandParameter; without it, the button has no command. A non-null groupToken checks
    /// the button for any category in that group, otherwise only for a category matching
    /// converterParameter. A tooltip is set only when one is given, so callers can set their own on
    /// the returned border.
    /// </summary>
    private Border CreateToolButton(
        int column,
        string sidebarTag,
        string icon,
        string converterParameter,
        string commandParameter,
        string? groupToken = null,
        bool armViaCommand = true,
        string? tooltip = null)
    {
        ToggleButtonControl button = CreateToggleButton(
            icon,
            "Persistent",
            armViaCommand ? CoachBoardViewModel.ToggleDrawingToolCommand : null,
            armViaCommand ? commandParameter : null);

        if (groupToken is not null)
        {
            BindToolSelectionToGroup(button, groupToken);
        }
        else
        {
            BindToolSelection(button, converterParameter);
        }

        Border border = CreateToolbarButtonBorder(button, column, tag: sidebarTag);

        if (tooltip is not null)
        {
            ToolTip.SetTip(border, tooltip);
        }

        return border;
    }

    /// <summary>
    /// Gives every group the same rounded 47-high panel and default zero margin and padding. Width
    /// is set only when passed, so otherwise the panel sizes to its child. The column is applied to
    /// the returned border because that border is what goes into the parent grid.
    /// </summary>
    private Border CreateToolbarGroup(
        int column,
        Control child,
        double? width = null,
        Thickness? padding = null,
        Thickness? margin = null)
    {
        Border border = new()
        {
            Background = OverlayBrush,
            CornerRadius = new CornerRadius(11),
            Margin = margin ?? new Thickness(0),
            Height = 47,
            Padding = padding ?? new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = child,
        };

        if (width is not null)
        {
            border.Width = width.Value;
        }

        Grid.SetColumn(border, column);
        return border;
    }

    public void ShowTrainingNotesDialog() => CoachBoardViewModel.ShowStandaloneTrainingDialog();

    /// <summary>
    /// The default left margin of 8 spaces adjacent buttons in a row. For a ToggleButtonControl,
    /// its explicit size, 18x18 from CreateToggleButton by default, is copied to IconWidth and
    /// IconHeight. The button's own size is then cleared so it fills the whole 33x33 border around
    /// an 18x18 icon, and the padding parameter is replaced by zero.
    /// </summary>
    private Border CreateToolbarButtonBorder(
        Control button,
        int? column = null,
        int? row = null,
        object? tag = null,
        Thickness? margin = null,
        double width = 33,
        double height = 33,
        double padding = 5.5)
    {
        Border border = new()
        {
            Margin = margin ?? new Thickness(8, 0, 0, 0),
            Width = width,
            Height = height,
            Padding = new Thickness(padding),
            CornerRadius = new CornerRadius(8),
            Tag = tag,
            Child = button,
        };

        if (button is ToggleButtonControl icon)
        {
            // The size is copied only when no icon size is set yet, so an iconWidth or iconHeight
            // passed to CreateToggleButton takes precedence over Width and Height.
            if (double.IsNaN(icon.IconWidth) && !double.IsNaN(icon.Width))
            {
                icon.IconWidth = icon.Width;
            }

            if (double.IsNaN(icon.IconHeight) && !double.IsNaN(icon.Height))
            {
                icon.IconHeight = icon.Height;
            }

            // NaN means auto size in Avalonia. Together with the unbounded MaxWidth and zero
            // padding, it lets the button stretch to the border's full 33x33 area.
            icon.Width = double.NaN;
            icon.Height = double.NaN;
            icon.MaxWidth = double.PositiveInfinity;
            border.Padding = new Thickness(0);
        }

        // A null column or row leaves the attached property unset, which grids treat as 0.
        if (column is not null)
        {
            Grid.SetColumn(border, column.Value);
        }

        if (row is not null)
        {
            Grid.SetRow(border, row.Value);
        }

        return border;
    }

    /// <summary>
    /// Uses the same image when checked and unchecked, so any checked look has to come from the
    /// control itself. Command and CommandParameter are assigned only when non-null, and icon sizes
    /// only when not NaN, so omitted arguments leave the control's defaults in place.
    /// </summary>
    private ToggleButtonControl CreateToggleButton(
        string uncheckedImage,
        string tag,
        System.Windows.Input.ICommand? command,
        object? commandParameter,
        double width = 18,
        double height = 18,
        double iconWidth = double.NaN,
        double iconHeight = double.NaN)
    {
        ToggleButtonControl button = new()
        {
            ClipToBounds = false,
            Tag = tag,
            Focusable = true,
            UncheckedImage = uncheckedImage,
            CheckedImage = uncheckedImage,
            IsChecked = false,
            Width = width,
            Height = height,
        };

        if (!double.IsNaN(iconWidth))
        {
            button.IconWidth = iconWidth;
        }

        if (!double.IsNaN(iconHeight))
        {
            button.IconHeight = iconHeight;
        }

        if (command is not null)
        {
            button.Command = command;
        }

        if (commandParameter is not null)
        {
            button.CommandParameter = commandParameter;
        }

        return button;
    }

    /// <summary>
    /// The OneWay binding turns the selected category's name into the button's IsChecked through
    /// OptionToBooleanConverter, compared against converterParameter. It never writes a click back
    /// to SelectedDrawingToolCategory.
    /// </summary>
    private void BindToolSelection(ToggleButtonControl button, string converterParameter)
    {
        button.Bind(
            ToggleButtonControl.IsCheckedProperty,
            new Avalonia.Data.Binding("SelectedDrawingToolCategory.Name")
            {
                Source = CoachBoardViewModel,
                Mode = Avalonia.Data.BindingMode.OneWay,
                Converter = OptionToBooleanConverter,
                ConverterParameter = converterParameter,
            });
    }

    /// <summary>
    /// Follows the same path as BindToolSelection, but passes a group token to
    /// GroupMembershipConverter so one button can show as checked for several categories.
    /// </summary>
    private void BindToolSelectionToGroup(ToggleButtonControl button, string groupToken)
    {
        button.Bind(
            ToggleButtonControl.IsCheckedProperty,
            new Avalonia.Data.Binding("SelectedDrawingToolCategory.Name")
            {
                Source = CoachBoardViewModel,
                Mode = Avalonia.Data.BindingMode.OneWay,
                Converter = GroupMembershipConverter,
                ConverterParameter = groupToken,
            });
    }

    /// <summary>
    /// Fills 13 equal rows: the design button in row 0, the empty player in row 1, and players 1 to
    /// 11 in rows 2 to 12. For example, i = 1 goes to row 2 with "Player1|OnceColor-GreyLight" and
    /// "PlayerSymbol-1T1". The last argument is true only for i = 11, in row 12.
    /// </summary>
    private void BuildLeftDrawingToolbar()
    {
        leftSidePlayers.RowDefinitions = new RowDefinitions("*,*,*,*,*,*,*,*,*,*,*,*,*");

        leftSidePlayers.Children.Add(CreatePlayerDesignToolbarButton());
        AddPlayerButton(1, "PlayerEmpty|OnceColor-GreyLight", "PlayerSymbol-0T1", false);

        for (int i = 1; i <= 11; i++)
        {
            AddPlayerButton(i + 1, $"Player{i}|OnceColor-GreyLight", $"PlayerSymbol-{i}T1", i == 11);
        }

        drawings.Children.Add(new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            ClipToBounds = true,
            Width = 47,
            Children =
            {
                new Border
                {
                    // The panel shares the 47 width and 11 corner radius of the top groups, so
                    // both toolbars look alike.
                    Background = OverlayBrush,
                    CornerRadius = new CornerRadius(11),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Width = 47,
                    Child = leftSidePlayers,
                },
            },
        });

        Grid tmpGrid = new()
        {
            Margin = new Thickness(10, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            Children =
            {
                new Viewbox
                {
                    // Uniform stretch with MaxWidth 47 scales the whole column of player buttons
                    // to fit the available height while keeping it no wider than 47.
                    Stretch = Stretch.Uniform,
                    StretchDirection = StretchDirection.Both,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    MaxWidth = 47,
                    Child = drawings,
                },
            },
        };

        // The column span of 1 is the default, so the left toolbar occupies only row 1 and column
        // 0 of contentGrid, below the top toolbar.
        Grid.SetRow(tmpGrid, 1);
        Grid.SetColumnSpan(tmpGrid, 1);
        contentGrid.Children.Add(tmpGrid);
    }

    /// <summary>
    /// A Persistent toggle without a command. IsPlayerDesignSymbolSelected drives its checked
    /// state, and IsInEditMode enables it.
    /// </summary>
    private Border CreatePlayerDesignToolbarButton()
    {
        ToggleButtonControl button = CreateToggleButton(
            "DesignPlayer|OnceColor-GreyLight",
            "Persistent",
            null,
            null);

        button.ClipToBounds = true;

        button.Bind(
            ToggleButtonControl.IsCheckedProperty,
            new Avalonia.Data.Binding("IsPlayerDesignSymbolSelected") { Source = CoachBoardViewModel });

        button.Bind(InputElement.IsEnabledProperty, new Avalonia.Data.Binding("IsInEditMode") { Source = CoachBoardViewModel });

        // The margin of 3 at the sides and 10 at the top offsets it from the panel edge, unlike
        // the default left-only 8, since it stands in a column rather than a row.
        Border border = CreateToolbarButtonBorder(
            button,
            row: 0,
            margin: new Thickness(3, 10, 3, 3),
            tag: "PlayerDesign");

        ToolTip.SetTip(border, ToolTooltip("PlayerDesign", CoachBoardViewModel.ToolbarDesignPlayer));
        return border;
    }
}
