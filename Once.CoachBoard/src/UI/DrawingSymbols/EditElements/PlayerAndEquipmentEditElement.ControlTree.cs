/*
 * Builds the player and equipment edit element's control tree in code. A canvas holds a two-row
 * edit area with a number box and a text box, a strip of confirm, delete and rotate buttons, and a
 * hidden context menu with a layer submenu. Each named control gets its Name, is registered in one
 * shared name scope and is kept in a field. The scope is attached to the element and completed
 * only after the whole tree exists.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using System.Linq;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Once.CoachBoard.UI.Controls;

namespace Once.CoachBoard.UI.DrawingSymbols.EditElements;

public partial class PlayerAndEquipmentEditElement : DrawingSymbolEditElement
{
    internal Avalonia.Controls.Canvas grid;
    internal Grid EditArea;
    internal TextBox txtEditNumber;
    internal TextBox txtEditText;
    internal StackPanel spGrids;
    internal Grid buttonGrid;
    internal ImageButtonControl btnConfirm;
    internal Grid deleteButtonGrid;
    internal ImageButtonControl btnDelete;
    internal Grid rotateButtonGrid;
    internal ImageButtonControl btnRotate;
    /// <summary>
    /// Starts hidden and sits on the canvas as a child.
    /// </summary>
    internal ContextMenu contextMenu;
    internal MenuItem copyMI;
    internal MenuItem groupMI;
    internal MenuItem ungroupMI;
    internal MenuItem pulsateMI;
    internal MenuItem deleteMI;
    internal MenuItem rotateMI;
    internal MenuItem editMI;
    internal MenuItem moveToFrontMI;
    internal MenuItem moveForwardMI;
    internal MenuItem moveBackwardMI;
    internal MenuItem moveBehindMI;
    /// <summary>
    /// Not hit-testable and drawn white, so it acts as a label for the current layer rather than a
    /// command.
    /// </summary>
    internal MenuItem currentLayerMI;

    /// <summary>
    /// Must run before any of the fields above are read, since they stay null until it assigns
    /// them.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Styles.Add(new Style(x => x.OfType<TextBox>().Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new Binding("Background")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(TextBox) }
                })
            }
        });

        grid = Register(nameScope, "grid", new Avalonia.Controls.Canvas());
        Content = grid;

        EditArea = Register(nameScope, "EditArea", new Grid
        {
            Background = new ImmutableSolidColorBrush(0xFF000000),
            MinWidth = 135,
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
        });
        DisableScrollBars(EditArea);
        grid.Children.Add(EditArea);

        var numberGrid = new Grid
        {
            Background = new ImmutableSolidColorBrush(0xFF000000),
            MaxWidth = 70
        };
        Grid.SetRow(numberGrid, 0);
        DisableScrollBars(numberGrid);
        EditArea.Children.Add(numberGrid);

        txtEditNumber = Register(nameScope, "txtEditNumber", new TextBox
        {
            CornerRadius = new CornerRadius(50),
            MaxLength = 3,
            TextAlignment = TextAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        });
        DisableScrollBars(txtEditNumber);
        txtEditNumber.ContextMenu = CreateClipboardMenu();
        numberGrid.Children.Add(txtEditNumber);

        var textGrid = new Grid
        {
            Background = new ImmutableSolidColorBrush(0xFF000000)
        };
        Grid.SetRow(textGrid, 1);
        DisableScrollBars(textGrid);
        EditArea.Children.Add(textGrid);

        txtEditText = Register(nameScope, "txtEditText", new TextBox
        {
            CornerRadius = new CornerRadius(5),
            TextAlignment = TextAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        });
        DisableScrollBars(txtEditText);
        txtEditText.ContextMenu = CreateClipboardMenu();
        textGrid.Children.Add(txtEditText);

        spGrids = Register(nameScope, "spGrids", new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0)
        });
        spGrids.SetValue(Panel.BackgroundProperty, FindStaticResource("OnceColor-GreyLightOpacity"));
        grid.Children.Add(spGrids);

        buttonGrid = CreateButtonGrid(nameScope, "buttonGrid", new Thickness(5, 5, 0, 5),
            "btnConfirm", "icon-check-green", "icon-check-white", out btnConfirm);
        spGrids.Children.Add(buttonGrid);

        deleteButtonGrid = CreateButtonGrid(nameScope, "deleteButtonGrid", new Thickness(5, 5, 5, 5),
            "btnDelete", "icon-delete-green", "icon-delete-grey", out btnDelete);
        spGrids.Children.Add(deleteButtonGrid);

        rotateButtonGrid = CreateButtonGrid(nameScope, "rotateButtonGrid", new Thickness(0, 5, 5, 5),
            "btnRotate", "icon-rotation-green", "icon-rotation-white", out btnRotate);
        spGrids.Children.Add(rotateButtonGrid);

        contextMenu = Register(nameScope, "contextMenu", new ContextMenu { IsVisible = false });
        grid.Children.Add(contextMenu);

        copyMI = Register(nameScope, "copyMI", CreateMenuItem("CoachBoard_MenuItem_Copy", 16));
        contextMenu.Items.Add(copyMI);
        groupMI = Register(nameScope, "groupMI", CreateMenuItem("CoachBoard_MenuItem_Group", 16));
        contextMenu.Items.Add(groupMI);
        ungroupMI = Register(nameScope, "ungroupMI", CreateMenuItem("CoachBoard_MenuItem_Ungroup", 16));
        contextMenu.Items.Add(ungroupMI);
        pulsateMI = Register(nameScope, "pulsateMI", CreateMenuItem("CoachBoard_MenuItem_StartPulsate", 16));
        contextMenu.Items.Add(pulsateMI);
        deleteMI = Register(nameScope, "deleteMI", CreateMenuItem("CoachBoard_MenuItem_Delete", 16));
        contextMenu.Items.Add(deleteMI);
        rotateMI = Register(nameScope, "rotateMI", CreateMenuItem("CoachBoard_MenuItem_Rotate", 16));
        contextMenu.Items.Add(rotateMI);
        editMI = Register(nameScope, "editMI", CreateMenuItem("CoachBoard_MenuItem_Edit", 16));
        contextMenu.Items.Add(editMI);

        var layerMI = CreateMenuItem("CoachBoard_MenuItem_Layer", 16);
        contextMenu.Items.Add(layerMI);

        moveToFrontMI = Register(nameScope, "moveToFrontMI", CreateMenuItem("CoachBoard_MenuItem_MoveToFront", 12));
        layerMI.Items.Add(moveToFrontMI);
        moveForwardMI = Register(nameScope, "moveForwardMI", CreateMenuItem("CoachBoard_MenuItem_MoveForward", 12));
        layerMI.Items.Add(moveForwardMI);
        moveBackwardMI = Register(nameScope, "moveBackwardMI", CreateMenuItem("CoachBoard_MenuItem_MoveBackward", 12));
        layerMI.Items.Add(moveBackwardMI);
        moveBehindMI = Register(nameScope, "moveBehindMI", CreateMenuItem("CoachBoard_MenuItem_MoveBehind", 12));
        layerMI.Items.Add(moveBehindMI);
        currentLayerMI = Register(nameScope, "currentLayerMI", CreateMenuItem("CoachBoard_MenuItem_CurrentLayer", 12));
        currentLayerMI.IsHitTestVisible = false;
        currentLayerMI.Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF);
        layerMI.Items.Add(currentLayerMI);

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Builds a new menu on each call, so the two text boxes never share menu items.
    /// </summary>
    private ContextMenu CreateClipboardMenu()
    {
        var menu = new ContextMenu();

        var cutItem = CreateMenuItem("TextEditElement_MenuItem_Cut", 16);
        cutItem.Click += CutText;
        menu.Items.Add(cutItem);

        var copyItem = CreateMenuItem("TextEditElement_MenuItem_Copy", 16);
        copyItem.Click += CopyText;
        menu.Items.Add(copyItem);

        var pasteItem = CreateMenuItem("TextEditElement_MenuItem_Paste", 16);
        pasteItem.Click += PasteText;
        menu.Items.Add(pasteItem);

        return menu;
    }

    /// <summary>
    /// Wraps the button in a 36 by 36 rounded border. The button is returned through the out
    /// parameter so the caller can store it in its field.
    /// </summary>
    private Grid CreateButtonGrid(NameScope nameScope, string gridName, Thickness margin,
        string buttonName, string imageKey, string hoverImageKey, out ImageButtonControl button)
    {
        var buttonHost = Register(nameScope, gridName, new Grid { Margin = margin });

        var border = new Border
        {
            CornerRadius = new CornerRadius(5),
            Width = 36,
            Height = 36
        };
        border.SetValue(Border.BackgroundProperty, FindStaticResource("OnceColor-GreyInputBackground"));
        buttonHost.Children.Add(border);

        button = Register(nameScope, buttonName, new ImageButtonControl());
        button.SetValue(ImageButtonControl.ImageProperty, FindStaticResource(imageKey));
        button.SetValue(ImageButtonControl.HoverImageProperty, FindStaticResource(hoverImageKey));
        button.Margin = new Thickness(0, 5, 0, 5);
        button.Padding = new Thickness(2.5);
        border.Child = button;

        return buttonHost;
    }

    private static MenuItem CreateMenuItem(string headerKey, double fontSize)
    {
        // The indexer with the ! operator binds Header to the given key as a path on the data
        // context instead of setting it to the literal text.
        return new MenuItem
        {
            [!MenuItem.HeaderProperty] = new Binding(headerKey),
            FontSize = fontSize
        };
    }

    private static void DisableScrollBars(Control control)
    {
        ScrollViewer.SetHorizontalScrollBarVisibility(control, ScrollBarVisibility.Disabled);
        ScrollViewer.SetVerticalScrollBarVisibility(control, ScrollBarVisibility.Disabled);
    }

    /// <summary>
    /// Setting Name and registering together lets lookups by name find the element.
    /// </summary>
    private static T Register<T>(NameScope nameScope, string name, T element) where T : StyledElement
    {
        element.Name = name;
        nameScope.Register(name, element);
        return element;
    }

    private object? FindStaticResource(string key)
    {
        // Checks this element's resources first and then the application's; returns null when
        // neither has the key.
        if (this.TryFindResource(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.TryFindResource(key, out value))
            return value;
        return null;
    }
}
