/*
 * Provides the on-canvas editing overlay for one text-bearing drawing symbol. It has an edit area
 * with a number box and a text box, a floating confirm/delete strip, an in-canvas context menu,
 * and five-handle bounding boxes (one frame plus four corner squares) that move or resize one or
 * several selected symbols. The canvas control feeds pointer input through OnPointerPressed,
 * OnPointerMoved and OnPointerReleased: a press commits any open editor, builds the handle lists
 * if missing and picks the hit handle; a move runs the PointerPosition setter, which clamps and
 * applies the change; a release clears the drag state. Symbol values such as Text, PlayerNumber,
 * FontSize and Color are read and written by reflection. Text commits are bracketed by
 * SnapshotEditedValues and PushEditedValues. Rendering draws the rotate handle and the handles
 * through a Skia custom draw op, then re-places the button strip.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Styling;
using Once.CoachBoard.Drawings;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Views.CoachBoard;
using Once.VideoAnalyser.Localization;
using SkiaSharp;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Once.CoachBoard.UI.DrawingSymbols.EditElements;

public class TextEditElement : DrawingSymbolEditElement
{
    #region Property
    /// <summary>
    /// The editor counts as open only while the edit area grid is shown. The constructor builds it
    /// hidden, EnterEditMode and EnterEditModeNoSelect show it, and B_PointerPressed hides it after
    /// a confirm.
    /// </summary>
    public override bool IsEditorOpen => _editArea != null && _editArea.IsVisible;

    private Grid? EditArea => _editArea;

    private StackPanel? spGrids => _spGrids;

    private Grid? buttonGrid => _buttonGrid;

    private Grid? deleteButtonGrid => _deleteButtonGrid;

    /// <summary>
    /// Canvas used as this control's Content. It hosts the edit area, the button strip and the
    /// custom context menu, so each of them is placed with Canvas.SetLeft/SetTop in the same
    /// absolute coordinates as the symbol's AbsolutePosition.
    /// </summary>
    private Canvas? _gridCanvas;

    private Grid? _editArea;
    private TextBox? _txtEditNumber;
    private TextBox? _txtEditText;
    private StackPanel? _spGrids;
    private Grid? _buttonGrid;
    private ImageButtonControl? _btnConfirm;
    private Grid? _deleteButtonGrid;
    private ImageButtonControl? _btnDelete;
    private ContextMenu? _contextMenu;
    private MenuItem? _copyMI;
    private MenuItem? _groupMI;
    private MenuItem? _ungroupMI;
    private MenuItem? _pulsateMI;
    private MenuItem? _deleteMI;
    private MenuItem? _editMI;
    private MenuItem? _moveToFrontMI;
    private MenuItem? _moveForwardMI;
    private MenuItem? _moveBackwardMI;
    private MenuItem? _moveBehindMI;
    private MenuItem? _currentLayerMI;
    private MenuItem? _menuFontSize;
    private MenuItem? _menuTextNumberFontSize;
    /// <summary>
    /// These internal accessors expose the custom context menu and its items to other code in the
    /// assembly. The event handlers are attached to the instances built in the constructor, so an
    /// item assigned through a setter carries none of them.
    /// </summary>
    internal ContextMenu? contextMenu
    {
        get => _contextMenu;
        set => _contextMenu = value;
    }

    internal MenuItem? copyMI
    {
        get => _copyMI;
        set => _copyMI = value;
    }

    internal MenuItem? deleteMI
    {
        get => _deleteMI;
        set => _deleteMI = value;
    }

    internal MenuItem? editMI
    {
        get => _editMI;
        set => _editMI = value;
    }
    internal MenuItem? pulsateMI
    {
        get => _pulsateMI;
        set => _pulsateMI = value;
    }
    internal MenuItem? groupMI
    {
        get => _groupMI;
        set => _groupMI = value;
    }

    internal MenuItem? ungroupMI
    {
        get => _ungroupMI;
        set => _ungroupMI = value;
    }

    internal MenuItem? moveBehindMI
    {
        get => _moveBehindMI;
        set => _moveBehindMI = value;
    }

    internal MenuItem? moveToFrontMI
    {
        get => _moveToFrontMI;
        set => _moveToFrontMI = value;
    }

    internal MenuItem? moveForwardMI
    {
        get => _moveForwardMI;
        set => _moveForwardMI = value;
    }

    internal MenuItem? moveBackwardMI
    {
        get => _moveBackwardMI;
        set => _moveBackwardMI = value;
    }

    internal MenuItem? currentLayerMI
    {
        get => _currentLayerMI;
        set => _currentLayerMI = value;
    }
    /// <summary>
    /// Font size entries, kept as strings so they compare directly with SelectedFontSize. Both font
    /// size submenus bind their ItemsSource to this list through BuildFontSizeMenuItem.
    /// </summary>
    public List<string> FontSizes
    {
        get => GetValue(FontSizesProperty);
        set => SetValue(FontSizesProperty, value);
    }

    /// <summary>
    /// Translucent brush derived from the symbol colour. TextEditElement_Initialized sets it with
    /// alpha 140, and the edit-mode methods set it to the text box background.
    /// </summary>
    public IBrush SelectedBackground
    {
        get => GetValue(SelectedBackgroundProperty);
        set => SetValue(SelectedBackgroundProperty, value);
    }

    /// <summary>
    /// Current font size as text. Every generated size entry binds its icon square to it through
    /// SelectedFontSizeToBrushConverter, so only the entry whose text equals this value is painted
    /// green.
    /// </summary>
    public string SelectedFontSize
    {
        get => GetValue(SelectedFontSizeProperty);
        set => SetValue(SelectedFontSizeProperty, value);
    }

    public string DefaultText
    {
        get => "";
    }

    /// <summary>
    /// All three styled properties default to two-way binding, so a binding target can push values
    /// back into this control.
    /// </summary>
    public static readonly StyledProperty<List<string>> FontSizesProperty =
           AvaloniaProperty.Register<TextEditElement, List<string>>("FontSizes", defaultBindingMode: BindingMode.TwoWay);

    public static readonly StyledProperty<IBrush> SelectedBackgroundProperty =
        AvaloniaProperty.Register<TextEditElement, IBrush>("SelectedBackground", defaultBindingMode: BindingMode.TwoWay);

    public static readonly StyledProperty<string> SelectedFontSizeProperty =
        AvaloniaProperty.Register<TextEditElement, string>("SelectedFontSize", defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// One-way converter for the icon square of each font size entry. ConvertBack returns
    /// BindingOperations.DoNothing, so the binding never writes back to SelectedFontSize.
    /// </summary>
    private static readonly FuncValueConverter<object?, object?, IBrush> SelectedFontSizeToBrushConverter = new(
        (value, parameter) =>
        {
            // Both sides are compared as strings. For example, a SelectedFontSize of "16" and the
            // parameter "16" give green, while "16.5" matches no entry of FontSizes, so every
            // square stays white.
            if (Equals(value?.ToString(), parameter?.ToString()))
                return Brushes.Green;
            else
                return Brushes.White;
        }, (_, _) => BindingOperations.DoNothing);

    #endregion
    /// <summary>
    /// Builds the whole visual tree in code, hides every overlay part, wires the pointer, key and
    /// menu handlers, marks the symbol as selected on the canvas control and falls back to the
    /// board view model as DataContext.
    /// </summary>
    public TextEditElement(DrawingSymbol drawingSymbol, CoachBoardViewModel boardViewModel)
    {
        // Merges the common resource dictionary into this control's own Resources. Because it is
        // assigned before the buttons are built, this.FindResource can already look up the icon
        // keys while the control is not yet attached to a tree.
        var resources = new ResourceDictionary
        {
            MergedDictionaries =
            {
                new ResourceDictionary
                {
                    MergedDictionaries =
                    {
                        new ResourceInclude(new Uri("avares://Once.CoachBoard/UI/Resources/Common/CommonResources.axaml")){
                            Source = new Uri("avares://Once.CoachBoard/UI/Resources/Common/CommonResources.axaml"),
                        },
                    }
                }
            }
        };
        Resources = resources;
        // Adds the shared board view styles to this control, so the text boxes and menu items
        // built below are styled the same way as the rest of the board view.
        Styles.Add(new StyleInclude(new Uri("avares://Once.CoachBoard"))
        {
            Source = new Uri(
                "avares://Once.CoachBoard/UI/Resources/Views/TacticalBoardViewStyles.axaml")
        });
        // While a TextBox has focus, its template border PART_BorderElement takes its background
        // from the TextBox's own Background. The translucent symbol-coloured background set in the
        // edit-mode methods therefore stays visible while typing instead of being replaced by the
        // theme's focus background.
        Styles.Add(new Style(x => x.OfType<TextBox>().Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"))
        {
            Setters =
        {
            new Setter(Border.BackgroundProperty, new Binding("Background")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(TextBox)
                }
            })
        }
        });

        // A Canvas is the content, so every child is positioned absolutely rather than by layout
        // panels.
        Content = _gridCanvas = new Canvas();
        // Edit area with two auto-sized rows. Row 0 holds the round number box (at most 3
        // characters, inside a grid at most 70 wide). Row 1 holds the wrapping multi-line text
        // box. Each box has its own context menu with a font size submenu plus cut, copy and
        // paste.
        _gridCanvas.Children.Add(_editArea = new Grid()
        {
            Background = Brushes.Black,
            MinWidth = 135,
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            [ScrollViewer.HorizontalScrollBarVisibilityProperty] = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
            [ScrollViewer.VerticalScrollBarVisibilityProperty] = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
            Children =
            {
                //Number
                new Grid()
                {
                    Background = Brushes.Black,
                    MaxWidth=70,
                    [Grid.RowProperty] = 0,
                    [ScrollViewer.HorizontalScrollBarVisibilityProperty] = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
                    [ScrollViewer.VerticalScrollBarVisibilityProperty] = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
                    Children =
                    {
                        (_txtEditNumber = new TextBox()
                        {
                            CornerRadius = new CornerRadius(50),
                            MaxLength=3,
                            TextAlignment= Avalonia.Media.TextAlignment.Center,
                            VerticalContentAlignment=VerticalAlignment.Center,
                            [ScrollViewer.HorizontalScrollBarVisibilityProperty] = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
                            [ScrollViewer.VerticalScrollBarVisibilityProperty] = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
                            ContextMenu = new ContextMenu()
                            {
                                Items = { (_menuTextNumberFontSize = BuildFontSizeMenuItem("menuTextNumber")), new Separator(), BuildCutMenuItem(), BuildCopyMenuItem(), BuildPasteMenuItem()},
                            }
                        }),
                    }
                },
                new Grid()
                {
                    Background = Brushes.Black,
                    MinHeight = 50,
                    [Grid.RowProperty] = 1,
                    [ScrollViewer.HorizontalScrollBarVisibilityProperty] = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
                    [ScrollViewer.VerticalScrollBarVisibilityProperty] = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
                    Children =
                    {
                        (_txtEditText = new TextBox()
                        {
                            CornerRadius = new CornerRadius(5),
                            AcceptsReturn = true,
                            TextWrapping = TextWrapping.Wrap,
                            TextAlignment= Avalonia.Media.TextAlignment.Center,
                            VerticalContentAlignment=VerticalAlignment.Center,
                            [ScrollViewer.HorizontalScrollBarVisibilityProperty] = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
                            [ScrollViewer.VerticalScrollBarVisibilityProperty] = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
                            ContextMenu = new ContextMenu()
                            {
                                Items = { (_menuFontSize = BuildFontSizeMenuItem("menu")), new Separator(), BuildCutMenuItem(), BuildCopyMenuItem(), BuildPasteMenuItem()},
                            }
                        })
                    }
                },
            }
        });

        // Horizontal button strip with a confirm button followed by a delete button, each 36 by 36
        // inside a rounded border. The "as IBrush" casts give a null background when a resource
        // key is not found.
        _gridCanvas.Children.Add(_spGrids = new StackPanel()
        {
            Orientation = Avalonia.Layout.Orientation.Horizontal,
            Background = Application.Current?.FindResource("OnceColor-GreyLightOpacity") as IBrush,
            Margin = new Thickness(0),
            Children =
            {
                (_buttonGrid = new Grid()
                {
                    Margin = new Thickness(5,5,0,5),
                    Children =
                    {
                      new Border()
                      {
                         // Application-level resource lookup. Application.Current being null or
                         // the key being absent leaves the border without a background instead of
                         // throwing.
                         Background=Application.Current?.FindResource("OnceColor-GreyInputBackground") as IBrush,
                         CornerRadius=new CornerRadius(5),
                         Width=36,
                         Height=36,
                         Child=  (_btnConfirm = new ImageButtonControl()
                          {
                            Image = this.FindResource("icon-check-green") as string,
                            HoverImage = this.FindResource("icon-check-white") as string,
                            Margin = new Thickness(0,5,0,5),
                            Padding = new Thickness(2.5),
                        })
                      }
                    }
                }),
                (_deleteButtonGrid = new Grid()
                {
                    Margin = new Thickness(5),
                    Children =
                    {
                      new Border()
                      {
                         Background=Application.Current?.FindResource("OnceColor-GreyInputBackground") as IBrush,
                         CornerRadius=new CornerRadius(5),
                         Width=36,
                         Height=36,
                         Child=  (_btnDelete = new ImageButtonControl()
                          {
                            Image = this.FindResource("icon-delete-green") as string,
                            HoverImage = this.FindResource("icon-delete-grey") as string,
                            Margin = new Thickness(0,5,0,5),
                            Padding = new Thickness(2.5),
                        })
                      }
                    }
                })
            }
        });
        // The symbol context menu is a hidden child of the canvas, not a popup.
        // OpenSymbolContextMenu places it and toggles its items. The headers bind to localisation
        // keys that resolve against the DataContext, and the pulsate header stays empty until the
        // menu is opened.
        _gridCanvas.Children.Add(_contextMenu = new ContextMenu()
        {
            IsVisible = false,
            Items =
            {
                (_copyMI = new MenuItem
                {
                   FontSize=16,
                   [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("CoachBoard_MenuItem_Copy")
                }),(_groupMI = new MenuItem
                {
                   FontSize=16,
                   [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("CoachBoard_MenuItem_Group")
                }),(_ungroupMI = new MenuItem
                {
                   FontSize=16,
                   [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("CoachBoard_MenuItem_Ungroup")
                }),(_pulsateMI = new MenuItem
                {
                   FontSize=16,
                   Header= ""
                }),(_deleteMI = new MenuItem
                {
                    FontSize=16,
                    [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("CoachBoard_MenuItem_Delete")
                }),(_editMI = new MenuItem
                {
                    FontSize=16,
                    [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("CoachBoard_MenuItem_Edit")
                }),(new MenuItem
                {
                    FontSize=16,
                    [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("CoachBoard_MenuItem_Layer"),
                    Items = {
                        (_moveToFrontMI = new MenuItem
                        {
                            Name="moveToFrontMI",
                            FontSize = 12,
                           [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("CoachBoard_MenuItem_MoveToFront")
                        }),(_moveForwardMI = new MenuItem
                        {
                            Name="moveForwardMI",
                            FontSize = 12,
                          [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("CoachBoard_MenuItem_MoveForward")
                        }), (_moveBackwardMI = new MenuItem
                        {
                            Name="moveBackwardMI",
                            FontSize = 12,
                            [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("CoachBoard_MenuItem_MoveBackward")
                        }), (_moveBehindMI = new MenuItem
                        {
                            Name="moveBehindMI",
                            FontSize = 12,
                           [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("CoachBoard_MenuItem_MoveBehind")
                        }),
                        (_currentLayerMI = new MenuItem
                        {
                            Name="currentLayerMI",
                            FontSize = 12,
                             IsHitTestVisible=false,
                            Foreground = Brushes.White,
                           [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("CoachBoard_MenuItem_CurrentLayer")
                        })
                    }
                })
            },
        });

        // Every overlay part starts hidden. OnPointerPressed, SetButtonPosition, RenderToCanvas
        // and the edit-mode methods reveal them later.
        this._spGrids.IsVisible = false;
        this._editArea.IsVisible = false;
        this._buttonGrid.IsVisible = false;
        this._deleteButtonGrid.IsVisible = false;
        // LayoutUpdated builds the selection handles once the control has a size. KeyUp drives all
        // keyboard text editing.
        this.LayoutUpdated += OnLayoutUpdated;
        this.KeyUp += Tb_KeyUp;
        // Both the symbol and the board view model are stored before the selection and DataContext
        // steps at the end of the constructor, which read them.
        DrawingSymbol = drawingSymbol;
        _coachBoardViewModel = boardViewModel;
        // The strip buttons and custom menu items react to PointerPressed rather than Click. The
        // handlers that set e.Handled keep the press from bubbling further up the tree.
        this._btnConfirm.PointerPressed += B_PointerPressed;
        this._btnDelete.PointerPressed += DeleteButton_PointerPressed;
        // Both font size submenus share ChangeFontSize. It reads the submenu's SelectedItem as the
        // size.
        this._menuFontSize.Click += ChangeFontSize;
        this._menuTextNumberFontSize.Click += ChangeFontSize;
        // Eighteen sizes from 8 to 80. Every entry is a whole number, so the text of a
        // whole-number FontSize written back as a double (for example 24.0 shows as "24") matches
        // an entry.
        FontSizes =
        [
            "8",
            "10",
            "12",
            "14",
            "16",
            "18",
            "20",
            "22",
            "24",
            "26",
            "28",
            "36",
            "44",
            "48",
            "56",
            "64",
            "72",
            "80"
        ];
        // Runs once the control is initialised. It seeds the selected size, the background and any
        // default text, and may open the editor immediately.
        this.Initialized += TextEditElement_Initialized;
        // The Delete menu item and the strip's delete button share one handler.
        this._deleteMI.PointerPressed += DeleteButton_PointerPressed;
        this._editMI.PointerPressed += EditMI_PointerPressed;
        this._pulsateMI.PointerPressed += PulsateMI_PointerPressed;
        this._groupMI.PointerPressed += GroupMI_PointerPressed;
        this._ungroupMI.PointerPressed += UngroupMI_PointerPressed;
        this._copyMI.PointerPressed += CopyMI_PointerPressed;
        this._moveToFrontMI.PointerPressed += MoveToFrontMI_PointerPressed;
        this._moveBehindMI.PointerPressed += MoveBehindMI_PointerPressed;
        this._moveBackwardMI.PointerPressed += MoveBackwardMI_PointerPressed;
        this._moveForwardMI.PointerPressed += MoveForwardMI_PointerPressed;
        // Both boxes follow the current culture's reading direction, so right-to-left cultures
        // edit right to left.
        this._txtEditText.FlowDirection = System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? Avalonia.Media.FlowDirection.RightToLeft : Avalonia.Media.FlowDirection.LeftToRight;
        this._txtEditNumber.FlowDirection = System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? Avalonia.Media.FlowDirection.RightToLeft : Avalonia.Media.FlowDirection.LeftToRight;
        // Marks this control's symbol as the canvas control's selected symbol as soon as the
        // editor exists.
        if (_coachBoardViewModel != null && _coachBoardViewModel.CanvasViewControl != null)
        {
            _coachBoardViewModel.CanvasViewControl.SelectedSymbol = DrawingSymbol;
        }
        // If nothing has set a DataContext yet, the board view model becomes it. That is the
        // source the localised header bindings and the CoachBoard_MenuItem_* keys read from.
        if (this.DataContext == null)
        {
            this.DataContext = _coachBoardViewModel;
        }
    }

    /// <summary>
    /// Builds a font size submenu. The root header is localised and its ItemsSource is bound to
    /// this control's FontSizes. Each generated entry shows the size as text and a small square
    /// that turns green for the selected size.
    /// </summary>
    MenuItem BuildFontSizeMenuItem(string name)
    {
        var root = new MenuItem()
        {
            Name = name,
            FontSize = 16,
            [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("TextEditElement_MenuItem_FontSize"),
            [!ItemsControl.ItemsSourceProperty] = new Binding(nameof(FontSizes))
            {
                Source = this,
            }
        };

        // The template receives one FontSizes string per entry. That same string becomes the
        // entry's DataContext, which Mi_PointerPressed reads back from the sender.
        root.ItemTemplate = new FuncDataTemplate<string>((fontSize, _) =>
        {
            var menuItem = new MenuItem();
            var grid = new Grid()
            {
                Background = Avalonia.Media.Brushes.Transparent,
                Children =
                {
                    new TextBlock()
                    {
                        Text = fontSize
                    }
                }
            };
            // The press handler sits on the transparent header grid, not on the MenuItem. The
            // transparent background makes the whole grid, not just the text, hit-testable.
            grid.PointerPressed += Mi_PointerPressed;
            menuItem.Header = grid;

            // The grid variable is reused for the 20 by 20 icon square. Its background binding
            // passes this entry's size as ConverterParameter, so the converter compares it with
            // SelectedFontSize.
            grid = new Grid
            {
                IsVisible = true,
                Width = 20,
                Height = 20,
                [!Panel.BackgroundProperty] =
                    new Binding(nameof(SelectedFontSize))
                    {
                        Source = this,
                        Converter = SelectedFontSizeToBrushConverter,
                        ConverterParameter = fontSize
                    }
            };

            menuItem.Icon = grid;
            return menuItem;
        });

        return root;
    }

    /// <summary>
    /// Cut menu entry for the text boxes' own context menus, with a localised header. CutText
    /// decides at click time which box it acts on.
    /// </summary>
    MenuItem BuildCutMenuItem()
    {
        var result = new MenuItem()
        {

            FontSize = 16,
            [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("TextEditElement_MenuItem_Cut")
        };
        result.Click += CutText;

        return result;
    }

    /// <summary>
    /// Copy menu entry for the text boxes' context menus. CopyText copies from the focused box.
    /// </summary>
    MenuItem BuildCopyMenuItem()
    {
        var result = new MenuItem()
        {

            FontSize = 16,
            [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("TextEditElement_MenuItem_Copy")
        };
        result.Click += CopyText;
        return result;
    }

    /// <summary>
    /// Paste menu entry for the text boxes' context menus. PasteText inserts at the focused box's
    /// selection.
    /// </summary>
    MenuItem BuildPasteMenuItem()
    {
        var result = new MenuItem()
        {
            FontSize = 16,
            [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("TextEditElement_MenuItem_Paste")
        };
        result.Click += PasteText;
        return result;
    }

    /// <summary>
    /// Layer moves are delegated to the canvas control. Nothing happens when DrawingTarget is not
    /// an SKCanvasViewControl, and the menu is not hidden here.
    /// </summary>
    private void MoveForwardMI_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        (DrawingTarget as SKCanvasViewControl)?.MoveForward();
    }

    private void MoveBackwardMI_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        (DrawingTarget as SKCanvasViewControl)?.MoveBackward();
    }

    /// <summary>
    /// Marks the press handled first, copies the current selection through the view model command,
    /// then hides the custom menu.
    /// </summary>
    private void CopyMI_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        e.Handled = true;
        CoachBoardViewModel.CopySelectedSymbolsCommand.Execute(null);
        _contextMenu.IsVisible = false;
    }

    /// <summary>
    /// Opens the editor for this symbol and hides the menu before marking the press handled.
    /// </summary>
    private void EditMI_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        EnterEditMode();
        _contextMenu.IsVisible = false;
        e.Handled = true;
    }
    /// <summary>
    /// Runs the ungroup command at once. The menu is hidden in a callback posted to the UI thread
    /// 10 ms later, after this handler has returned.
    /// </summary>
    private void UngroupMI_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        CoachBoardViewModel.UngroupSelectedElementsCommand.Execute(null);
        Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
        {
            await Task.Delay(10);
            _contextMenu.IsVisible = false;
            e.Handled = true;
        });
    }

    private void MoveBehindMI_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        (DrawingTarget as SKCanvasViewControl)?.MoveBehind();
    }

    private void MoveToFrontMI_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        (DrawingTarget as SKCanvasViewControl)?.MoveToFront();
    }

    /// <summary>
    /// Hides the menu, groups the selection, and re-places the button strip. That placement runs on
    /// the UI dispatcher and uses the last selected symbol.
    /// </summary>
    private void GroupMI_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        _contextMenu.IsVisible = false;
        CoachBoardViewModel.GroupSelectedElementsCommand.Execute(null);
        e.Handled = true;
        UpdateButtonsPosition(DrawingSymbol.AbsolutePosition);
    }

    /// <summary>
    /// Passes the symbol's current Pulsate value as the command parameter. OpenSymbolContextMenu
    /// uses the same value to label this item Start or Stop.
    /// </summary>
    private void PulsateMI_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        _contextMenu.IsVisible = false;
        CoachBoardViewModel.PulsatePlayerCommand.Execute(Pulsate);
        e.Handled = true;
    }

    /// <summary>
    /// Read by reflection, so it is null when the symbol type has no Pulsate property or its value
    /// is null.
    /// </summary>
    private string Pulsate => DrawingSymbol.GetType().GetProperty("Pulsate")?.GetValue(DrawingSymbol)?.ToString();

    private CoachBoardViewModel CoachBoardViewModel => _coachBoardViewModel;

    /// <summary>
    /// Requires DrawingTarget to be an SKCanvasViewControl. The collection belongs to the canvas
    /// control, so clearing or changing it affects the canvas selection.
    /// </summary>
    public ObservableCollection<DrawingSymbol> SelectedDrawingSymbols => (DrawingTarget as SKCanvasViewControl).SelectedDrawingSymbols;

    /// <summary>
    /// Five handles for this control's own symbol, in a fixed order: 0 is the frame around the
    /// centre, 1 top-left, 2 top-right, 3 bottom-left, 4 bottom-right.
    /// getClampedValueForEditElement, SetBoundingBoxOutlinePath, UpdatePosition and
    /// ModifySizeToContent all index into this order.
    /// </summary>
    private List<DrawingSymbolEditElement>? EditElements;
    /// <summary>
    /// One five-handle list per selected symbol, in the same index order as EditElements.
    /// CreateBoundingBoxesForSelection fills it, and RenderToCanvas draws it in preference to
    /// EditElements.
    /// </summary>
    private readonly List<List<DrawingSymbolEditElement>> EditElementsList = [];
    /// <summary>
    /// Absolute position of each selected symbol at the moment of the press. A group drag offsets
    /// every symbol from these values by (pointer - dragStartPoint), so each move is measured from
    /// the press rather than accumulated.
    /// </summary>
    private readonly Dictionary<DrawingSymbol, SKPoint> initialSymbolPositions = new();
    /// <summary>
    /// Set on each press and cleared by CancelPointerDrag. The drag logic itself reads the canvas
    /// control's own IsPointerPressed.
    /// </summary>
    private bool IsPointerPressed = false;
    /// <summary>
    /// Handle hit at the press, or null when the press hit none. Null makes the PointerPosition
    /// setter ignore moves and makes IsPointerDragActive false.
    /// </summary>
    private DrawingSymbolEditElement? SelectedEditElement = null;
    /// <summary>
    /// Offset from the hit handle's position to the press point. OnPointerMoved subtracts it when
    /// isDragging is off, so the handle keeps its distance from the pointer instead of jumping
    /// under it.
    /// </summary>
    private SKPoint pointPositionDifference = new SKPoint(0, 0);

    /// <summary>
    /// Last centre position seen by UpdatePosition's centre case. The corners are shifted by the
    /// difference between the new centre and this value.
    /// </summary>
    private SKPoint previousEditElementPosition = SKPoint.Empty;
    private bool IsDragging = false;

    /// <summary>
    /// Set in the constructor from the constructor argument and exposed through the
    /// CoachBoardViewModel property.
    /// </summary>
    private CoachBoardViewModel? _coachBoardViewModel;
    private bool isDragging;
    /// <summary>
    /// Pointer position at the press. Group drags subtract it from the current pointer to get the
    /// move offset.
    /// </summary>
    private SKPoint dragStartPoint;
    /// <summary>
    /// Start angle passed to the canvas control each time the rotate handle is drawn.
    /// </summary>
    private float rotationStartAngle = 0f;
    /// <summary>
    /// True while the pointer is over a rotate handle. RenderToCanvas passes it on so the handle
    /// can be drawn highlighted.
    /// </summary>
    private bool isHovered;
    private SKPoint hoverPointPosition;
    private SKPoint pointerEnteredPosition;
    /// <summary>
    /// True between entering edit mode and confirming or deleting. While set, the rotate handle is
    /// not drawn, and SetButtonPosition places the strip even in television mode.
    /// </summary>
    private bool isEditModeIsOn;
    /// <summary>
    /// Every assignment invalidates the visual, so the overlay repaints on each pointer move.
    /// </summary>
    private SKPoint HoverPointPosition
    {
        set
        {
            hoverPointPosition = value;
            InvalidateVisual();
        }
    }

    /// <summary>
    /// Marks the press handled, deletes through the view model command, and finishes the current
    /// drawing tool if it is a DrawingTool. It then leaves edit mode and hides the menu.
    /// DrawingTarget is cast directly here, so it must be an SKCanvasViewControl.
    /// </summary>
    private void DeleteButton_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        e.Handled = true;
        CoachBoardViewModel.DeleteSymbolCommand.Execute(null);
        if (((SKCanvasViewControl)DrawingTarget).CurrentDrawingTool is DrawingTool tool)
        {
            tool.Finish();
        }

        this.isEditModeIsOn = false;
        _contextMenu.IsVisible = false;
    }

    /// <summary>
    /// Places the button strip under the symbol. This happens outside television mode, or in
    /// television mode while editing, while the board view has focus, while the edit area is shown,
    /// or after more than one click. Otherwise the strip is parked off-screen.
    /// </summary>
    private void SetButtonPosition()
    {
        // Any one of these conditions is enough to place the strip; only television mode with none
        // of them parks it.
        if (!CoachBoardViewModel.TelevisionMode
            || isEditModeIsOn
            || CoachBoardViewModel.CoachBoardView.IsFocused
            || _editArea.IsVisible
            || (DrawingTarget as SKCanvasViewControl).clickNo > 1)
        {
            if (!_spGrids.IsVisible)
                _spGrids.IsVisible = true;
            if (!_buttonGrid.IsVisible)
                _buttonGrid.IsVisible = true;
            if (!_deleteButtonGrid.IsVisible)
                _deleteButtonGrid.IsVisible = true;
            // The child grids are made visible, but the strip itself is hidden until a position
            // has been computed below. If there is no symbol to place it by, it stays hidden.
            _spGrids.IsVisible = false;

            // Places the strip by the most recently selected symbol, or by this control's own
            // symbol when nothing is selected.
            var symbol = SelectedDrawingSymbols == null || SelectedDrawingSymbols.Count == 0
                             ? DrawingSymbol
                             : SelectedDrawingSymbols.LastOrDefault();

            if (symbol is not null)
            {
                // Multiplying by the inverse transform's scale brings the size into overlay
                // coordinates, as RenderToCanvas does for the frame. For example, an AbsoluteSize
                // of 100 by 60 under a scale of 2 becomes 50 by 30.
                var matrixInverted = symbol.TransformationMatrix.Invert();
                var absoluteSize = new SKPoint(symbol.AbsoluteSize.X * matrixInverted.ScaleX, symbol.AbsoluteSize.Y * matrixInverted.ScaleY);

                // Box centred on the symbol's absolute position, used only to test whether the
                // symbol crosses a canvas edge.
                var boundingBox = new SKRect
                {
                    Left = symbol.AbsolutePosition.X - absoluteSize.X / 2,
                    Top = symbol.AbsolutePosition.Y - absoluteSize.Y / 2,
                    Right = symbol.AbsolutePosition.X + absoluteSize.X / 2,
                    Bottom = symbol.AbsolutePosition.Y + absoluteSize.Y / 2
                };

                // Default placement is left-aligned with the box and 25 below it. For example,
                // position (200,150) with size 50 by 30 gives left 175 and top 150+15+25 = 190.
                var left = symbol.AbsolutePosition.X - absoluteSize.X / 2;
                var top = symbol.AbsolutePosition.Y + absoluteSize.Y / 2 + 25;

                // When the box crosses any edge, or the button grid would not fit below it, each
                // offending side moves the strip to the opposite side of the box with a 20 gap.
                // For example, on a 600-high canvas with box bottom 590 and button grid height 40,
                // the strip goes to boxTop - 40 - 20.
                if (boundingBox.Top < 0 || boundingBox.Right > symbol.CanvasSize.X || boundingBox.Left < 0 || boundingBox.Bottom + _buttonGrid.Bounds.Height > symbol.CanvasSize.Y)
                {
                    float margin = 20;
                    if (boundingBox.Top < 0)
                        top = boundingBox.Bottom + margin;

                    if (boundingBox.Left < 0)
                        left = boundingBox.Right + margin;

                    if (boundingBox.Right > symbol.CanvasSize.X)
                        left = boundingBox.Left - (float)_buttonGrid.Bounds.Width - margin;

                    if (boundingBox.Bottom + _buttonGrid.Bounds.Height > symbol.CanvasSize.Y)
                        top = boundingBox.Top - (float)_buttonGrid.Bounds.Height - margin;

                    // Clamps the strip inside the canvas. Math.Max(0, ...) keeps the upper bound
                    // non-negative, because Math.Clamp throws when its minimum exceeds its
                    // maximum, for example when the strip is wider than the canvas.
                    left = (float)Math.Clamp(left, 0, Math.Max(0, symbol.CanvasSize.X - _spGrids.Bounds.Width));
                    top = (float)Math.Clamp(top, 0, Math.Max(0, symbol.CanvasSize.Y - _spGrids.Bounds.Height)); ;
                }
                Canvas.SetLeft(_spGrids, left);
                Canvas.SetTop(_spGrids, top);

                // Symbols that belong to a group (ParentSymbol set) get no strip.
                if (symbol.ParentSymbol != null)
                {
                    _spGrids.IsVisible = false;
                }
                else
                {
                    _spGrids.IsVisible = true;
                }
            }
        }
        else
        {
            // Parks the strip at (-200,-200) instead of hiding it, so its visibility flags stay as
            // they were.
            Canvas.SetLeft(_spGrids, -200);
            Canvas.SetTop(_spGrids, -200);
        }
    }

    /// <summary>
    /// Applies a size picked from a font size submenu. The sender is the entry's header grid, whose
    /// DataContext is the size string, so "24" parses to 24 and is written to the symbol's FontSize
    /// by reflection.
    /// </summary>
    private void Mi_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        this.SelectedFontSize = (sender as Control).DataContext as string;
        this.DrawingSymbol.GetType().GetProperty("FontSize").SetValue(DrawingSymbol, int.Parse((sender as Control).DataContext as string));
        // Both boxes read the size back from the symbol, so they show whatever the FontSize
        // property holds after the write.
        if (_editArea != null)
        {
            _txtEditText.FontSize = (double)this.DrawingSymbol.GetType().GetProperty("FontSize").GetValue(DrawingSymbol);
            _txtEditNumber.FontSize = (double)this.DrawingSymbol.GetType().GetProperty("FontSize").GetValue(DrawingSymbol);
        }

        // Ensure the canvas redraws immediately so the size of the TB is also updated by the time the user clicks the confirm button
        CoachBoardViewModel?.CanvasViewControl?.RequestRedraw();
    }

    /// <summary>
    /// Seeds the menu state from the symbol and, for a symbol without text, fills in defaults and
    /// opens the editor at once. A freshly placed empty symbol therefore starts in edit mode.
    /// </summary>
    private void TextEditElement_Initialized(object? sender, EventArgs e)
    {
        // The double FontSize is turned into text, for example 16.0 becomes "16", so the matching
        // FontSizes entry shows green.
        this.SelectedFontSize = ((double)this.DrawingSymbol.GetType().GetProperty("FontSize").GetValue(DrawingSymbol)).ToString();
        var color = (SKColor)(DrawingSymbol.GetType().GetProperty("Color").GetValue(DrawingSymbol));
        // Keeps the symbol's red, green and blue channels but replaces the alpha with 140, making
        // the background translucent.
        var edtColor = new Avalonia.Media.Color(140, color.Red, color.Green, color.Blue);
        SelectedBackground = new SolidColorBrush(edtColor);
        // Defaults are applied only when the symbol's Text is null or empty.
        if (String.IsNullOrEmpty((string)this.DrawingSymbol.GetType().GetProperty("Text").GetValue(DrawingSymbol)) && _editArea != null)
        {
            // Types that show both a number and text get "Player" as text and "9" as PlayerNumber.
            // Number-only types get "9" in Text. A TextSymbol or any other type gets no default
            // but still enters edit mode.
            if (DrawingSymbol is PlayerWithNumberAndTextSymbol || DrawingSymbol is PlayerWithNumberAndTextWithoutTextBackgroundSymbol)
            {
                this.DrawingSymbol.GetType().GetProperty("Text").SetValue(DrawingSymbol, "Player");
                this.DrawingSymbol.GetType().GetProperty("PlayerNumber").SetValue(DrawingSymbol, "9");
            }
            else if (DrawingSymbol is PlayerWithOnlyTextSymbol)
            {
                this.DrawingSymbol.GetType().GetProperty("Text").SetValue(DrawingSymbol, "Player");

            }
            else if (DrawingSymbol is PlayerWithOnlyNumberSymbol ||
                    DrawingSymbol is PlayerWithOnlyNumberWithinTriangleSymbol ||
                    DrawingSymbol is PlayerWithOnlyNumberWithinSquareSymbol ||
                    DrawingSymbol is PlayerWithOnlyNumberAndCircleShineSymbol ||
                    DrawingSymbol is PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol ||
                    DrawingSymbol is PlayerCircleAnimationSymbol ||
                    DrawingSymbol is PlayerWithSleevesSymbol)
            {
                this.DrawingSymbol.GetType().GetProperty("Text").SetValue(DrawingSymbol, "9");
            }
            else if (DrawingSymbol is PlayerWithOnlyNumberAndArrowSymbol)
            {
                this.DrawingSymbol.GetType().GetProperty("Text").SetValue(DrawingSymbol, "9");
            }
            else if (DrawingSymbol is PlayerWithJerseySymbol)
            {
                this.DrawingSymbol.GetType().GetProperty("Text").SetValue(DrawingSymbol, "9");
            }
            else if (DrawingSymbol is PlayerWithJerseyAndTextSymbol)
            {
                this.DrawingSymbol.GetType().GetProperty("Text").SetValue(DrawingSymbol, "Player");
                this.DrawingSymbol.GetType().GetProperty("PlayerNumber").SetValue(DrawingSymbol, "9");
            }

            // Copies the web flag from the shared view model onto the symbol before the editor
            // opens.
            this.DrawingSymbol.ApplicationTypeIsWeb = CoachBoardViewModel.CommonViewModel.ApplicationTypeIsWeb;

            EnterEditMode();
        }
    }

    /// <summary>
    /// Applies a size chosen through a submenu's Click. The submenu's SelectedItem is the size. The
    /// symbol's FontSize is set before ModifySizeToContent runs. Clearing IsAutoFontSize keeps the
    /// chosen size fixed, and the final redraw shows it at once.
    /// </summary>
    private void ChangeFontSize(object? sender, RoutedEventArgs e)
    {
        this.SelectedFontSize = (sender as MenuItem).SelectedItem.ToString();
        if (_editArea != null)
        {
            _txtEditText.FontSize = Convert.ToDouble((sender as MenuItem).SelectedItem);
            _txtEditNumber.FontSize = Convert.ToDouble((sender as MenuItem).SelectedItem);
        }
        this.DrawingSymbol.GetType().GetProperty("FontSize").SetValue(DrawingSymbol, Convert.ToDouble((sender as MenuItem).SelectedItem));
        this.ModifySizeToContent();

        DrawingSymbol.IsAutoFontSize = false;
        CoachBoardViewModel?.CanvasViewControl?.RequestRedraw();

    }

    /// <summary>
    /// Copies the selection of the focused box: the number box when it has focus, otherwise the
    /// text box. An empty selection or a missing clipboard copies nothing. The clipboard write is
    /// started but not awaited.
    /// </summary>
    private void CopyText(object? sender, RoutedEventArgs e)
    {
        if (_editArea != null)
        {
            TextBox? txtBox;

            if (_txtEditNumber.IsFocused)
                txtBox = _txtEditNumber;
            else
                txtBox = _txtEditText;

            if (txtBox == null)
                return;
            if (!string.IsNullOrEmpty(txtBox.SelectedText))
            {
                var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
                if (clipboard == null)
                    return;
                clipboard.SetTextAsync(txtBox.SelectedText).ConfigureAwait(false);
            }
        }
    }
    /// <summary>
    /// async void handler, so every failure is caught here and logged remotely instead of escaping.
    /// Nothing happens without a clipboard or with empty clipboard text.
    /// </summary>
    private async void PasteText(object? sender, RoutedEventArgs e)
    {
        try
        {
            var topLevel = TopLevel.GetTopLevel(this);
            if (topLevel?.Clipboard == null)
                return;

            var text = await topLevel.Clipboard.TryGetTextAsync();
            if (!string.IsNullOrEmpty(text) && _editArea != null)
            {
                TextBox? txtBox;

                if (_txtEditNumber.IsFocused)
                    txtBox = _txtEditNumber;
                else
                    txtBox = _txtEditText;

                if (txtBox == null)
                    return;

                // Insert text at the caret position in TextBox
                int start = Math.Min(txtBox.SelectionStart, txtBox.SelectionEnd);
                // Min and Abs make a backwards selection work too, where SelectionEnd is smaller
                // than SelectionStart.
                int length = Math.Abs(txtBox.SelectionEnd - txtBox.SelectionStart);
                string existingText = txtBox.Text ?? string.Empty;
                // Replaces the selection with the pasted text and puts the caret after it. For
                // example, "abcdef" with "cd" selected (start 2, length 2) and clipboard "XY"
                // becomes "abXYef" with the caret at 4.
                txtBox.Text = existingText.Remove(start, length).Insert(start, text);
                txtBox.CaretIndex = start + text.Length;

                // Only a paste into the text box resizes the symbol. The number box keeps its
                // size.
                if (_txtEditText.IsFocused)
                    this.ModifySizeToContent();
            }
        }
        catch (Exception ex)
        {
            CoachBoardLog.TryLogToRemote("CoachBoard.PasteText.Error", ex.ToString());
        }
    }

    /// <summary>
    /// async void handler with its own catch and remote log. Same box choice as CopyText.
    /// </summary>
    private async void CutText(object? sender, RoutedEventArgs e)
    {
        try
        {
            if (_editArea != null)
            {
                TextBox? textBox;

                if (_txtEditNumber.IsFocused)
                    textBox = _txtEditNumber;
                else
                    textBox = _txtEditText;

                if (textBox == null)
                    return;

                if (!string.IsNullOrEmpty(textBox.SelectedText))
                {
                    // The clipboard write is awaited before the selection is cleared. If the write
                    // throws, the catch runs and the selected text stays in the box.
                    var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
                    if (clipboard == null)
                        return;

                    // Copy the selected text to clipboard.
                    await clipboard.SetTextAsync(textBox.SelectedText);

                    // Remove the selected text from the TextBox.
                    textBox.SelectedText = "";

                    if (_txtEditText.IsFocused)
                        this.ModifySizeToContent();
                }
            }
        }
        catch (Exception ex)
        {
            CoachBoardLog.TryLogToRemote("CoachBoard.CutText.Error", ex.ToString());
        }
    }

    /// <summary>
    /// Same placement rules as SetButtonPosition, but without the television-mode gate. The work is
    /// posted to the UI dispatcher, so it runs after the current handler or render pass has
    /// returned, and the strip is hidden until a position is set.
    /// </summary>
    private void UpdateButtonsPosition(SKPoint point)
    {
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
       {
           _spGrids.IsVisible = false;
           var symbol = SelectedDrawingSymbols == null || SelectedDrawingSymbols.Count == 0
                        ? DrawingSymbol
                        : SelectedDrawingSymbols.LastOrDefault();

           if (symbol is not null)
           {
               var matrixInverted = symbol.TransformationMatrix.Invert();
               var absoluteSize = new SKPoint(symbol.AbsoluteSize.X * matrixInverted.ScaleX, symbol.AbsoluteSize.Y * matrixInverted.ScaleY);

               var boundingBox = new SKRect
               {
                   Left = symbol.AbsolutePosition.X - absoluteSize.X / 2,
                   Top = symbol.AbsolutePosition.Y - absoluteSize.Y / 2,
                   Right = symbol.AbsolutePosition.X + absoluteSize.X / 2,
                   Bottom = symbol.AbsolutePosition.Y + absoluteSize.Y / 2
               };

               var left = symbol.AbsolutePosition.X - absoluteSize.X / 2;
               var top = symbol.AbsolutePosition.Y + absoluteSize.Y / 2 + 25;

               if (boundingBox.Top < 0 || boundingBox.Right > symbol.CanvasSize.X || boundingBox.Left < 0 || boundingBox.Bottom + _buttonGrid.Bounds.Height > symbol.CanvasSize.Y)
               {
                   float margin = 20;
                   if (boundingBox.Top < 0)
                       top = boundingBox.Bottom + margin;

                   if (boundingBox.Left < 0)
                       left = boundingBox.Right + margin;

                   if (boundingBox.Right > symbol.CanvasSize.X)
                       left = boundingBox.Left - (float)_buttonGrid.Bounds.Width - margin;

                   if (boundingBox.Bottom + _buttonGrid.Bounds.Height > symbol.CanvasSize.Y)
                       top = boundingBox.Top - (float)_buttonGrid.Bounds.Height - margin;

                   left = (float)Math.Clamp(left, 0, Math.Max(0, symbol.CanvasSize.X - _spGrids.Bounds.Width));
                   top = (float)Math.Clamp(top, 0, Math.Max(0, symbol.CanvasSize.Y - _spGrids.Bounds.Height)); ;
               }
               Canvas.SetLeft(_spGrids, left);
               Canvas.SetTop(_spGrids, top);

               if (symbol.ParentSymbol != null)
               {
                   _spGrids.IsVisible = false;
               }
               else
               {
                   _spGrids.IsVisible = true;
               }
           }
       });
    }

    /// <summary>
    /// Confirm button. While the editor is open it commits the boxes into the symbol as one undo
    /// step and hides the editor. In every case it then returns to the Selection tool, clears the
    /// selection, resets the sidebar and hides the strip.
    /// </summary>
    private void B_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (_editArea != null)
        {
            if (_editArea.IsVisible)
            {
                // Snapshot the pre-edit values so the edit is pushed as a single undo entry.
                Dictionary<string, object>? preEditValues = SnapshotEditedValues();

                TextBox textBox = _txtEditText;
                TextBox textBoxNumber = _txtEditNumber;

                // Text and FontSize are copied from the text box by reflection. The
                // null-conditional chain skips types that lack a property.
                this.DrawingSymbol?.GetType()?.GetProperty("Text")?.SetValue(DrawingSymbol, textBox.Text);
                this.DrawingSymbol?.GetType()?.GetProperty("FontSize")?.SetValue(DrawingSymbol, textBox.FontSize);

                // PlayerNumber is written only for the three types that show a separate number
                // box, and only when the box text is not null.
                if (DrawingSymbol is PlayerWithNumberAndTextSymbol || DrawingSymbol is PlayerWithNumberAndTextWithoutTextBackgroundSymbol || DrawingSymbol is PlayerWithJerseyAndTextSymbol)
                {
                    if (textBoxNumber.Text != null)
                    {
                        this.DrawingSymbol?.GetType()?.GetProperty("PlayerNumber")?.SetValue(DrawingSymbol, textBoxNumber.Text);
                    }
                }

                if (DrawingSymbol is TextSymbol)
                {
                    // A right padding of 16, doubled to 32 for one line, replaces the default
                    // padding of three times the measured font size when the text symbol is sized.
                    ModifySizeToContent(16);
                }

                // A null box text becomes empty and is written again, so the symbol's Text is
                // never left null after a confirm.
                textBox.Text ??= string.Empty;
                if (this.DrawingSymbol.GetType().GetProperty("Text") != null)
                    this.DrawingSymbol?.GetType()?.GetProperty("Text")?.SetValue(DrawingSymbol, textBox.Text);

                // The editor is hidden before PushEditedValues, so the undo entry is recorded
                // after the values are committed.
                _editArea.IsVisible = false;

                PushEditedValues(CoachBoardViewModel, preEditValues);

                CoachBoardViewModel?.ClearFreshMovementTrace();

            }
            // This part runs whenever the edit area exists, even if it was already hidden. It
            // switches the toolbar and the tool command to Selection and clears the canvas's
            // selected symbol.
            DrawingTarget.SetToolbarTool("Selection");
            DrawingTarget.SetSelectedDrawingSymbol(null);
            CoachBoardViewModel?.ToggleDrawingToolCommand.Execute("Selection");
            this.isEditModeIsOn = false;
        }
        // Runs even without an edit area. It clears the shared selection collection, so the next
        // press builds handles from this control's own symbol.
        SelectedDrawingSymbols?.Clear();
        CoachBoardViewModel?.CoachBoardView?.SetSidebarContext(CoachBoardViewModel.SidebarContextType.Selection, animateOpen: false);
        CoachBoardViewModel?.CoachBoardView?.AutoCloseSidebar();
        _spGrids.IsVisible = false;
        _buttonGrid.IsVisible = false;
        _deleteButtonGrid.IsVisible = false;

        // For these text-bearing player types the selected symbol is cleared once more. Without an
        // edit area, this is the only place it is cleared.
        if (DrawingSymbol is PlayerWithNumberAndTextSymbol ||
            DrawingSymbol is PlayerWithNumberAndTextWithoutTextBackgroundSymbol ||
            DrawingSymbol is PlayerWithOnlyTextSymbol ||
            DrawingSymbol is PlayerWithJerseyAndTextSymbol
            )
            DrawingTarget.SetSelectedDrawingSymbol(null);

        e.Handled = true;
    }

    /// <summary>
    /// Core of dragging. It clamps the pointer for the selected handle, then either moves every
    /// selected symbol together, moves this symbol by its frame, or resizes through a corner.
    /// Nothing happens without a selected handle.
    /// </summary>
    private SKPoint PointerPosition
    {
        set
        {
            if (this.SelectedEditElement is null)
            {
                return;
            }

            // Clamping also covers group moves. A move that is invalid for the hit handle is
            // rejected here, before any symbol is touched.
            var cValue = getClampedValueForEditElement(this.SelectedEditElement, value);

            // The clamp returns a NaN point when no valid range exists, so the move is dropped
            // rather than collapsing the box.
            if (float.IsNaN(cValue.X) || float.IsNaN(cValue.Y))
            {
                return;
            }

            // Dragging a frame while symbols are selected moves all of them. KeepMoveOnBoard may
            // shrink the raw offset (pointer - dragStartPoint) so the whole group stays on the
            // board.
            if (SelectedEditElement.EditIndex == 0 && SelectedDrawingSymbols.Count > 0)
            {
                var keepOnBoardMove = SKCanvasViewControl.KeepMoveOnBoard(initialSymbolPositions, value - dragStartPoint);

                // Two passes: every target position is computed first, and the whole move is
                // abandoned if any absolute or relative value is not finite, so the group never
                // ends up partly moved.
                var updates = new List<(DrawingSymbol Symbol, SKPoint NewAbsolutePosition, SKPoint RelativePos)>(initialSymbolPositions.Count);

                foreach (var kvp in initialSymbolPositions)
                {
                    var symbol = kvp.Key;
                    var initial = kvp.Value;
                    // Positions come from the press snapshot, not from the current positions. For
                    // example, symbols at (100,100) and (300,120) dragged by an offset of (20,20)
                    // land at (120,120) and (320,140).
                    var newAbs = new SKPoint(initial.X + keepOnBoardMove.X, initial.Y + keepOnBoardMove.Y);
                    var rel = symbol.ConvertToRelativePoint(newAbs);
                    if (!float.IsFinite(newAbs.X) || !float.IsFinite(newAbs.Y) ||
                        !float.IsFinite(rel.X) || !float.IsFinite(rel.Y))
                    {
                        return;
                    }

                    updates.Add((symbol, newAbs, rel));
                }

                foreach (var (symbol, newAbsPos, relPos) in updates)
                {
                    // The position is written only when it actually changed.
                    if (symbol.Position != relPos)
                    {
                        symbol.UpdatePosition(relPos);
                    }

                    // A grouped symbol tells its parent after each move so the parent can update.
                    symbol.ParentSymbol?.OnChildUpdated(symbol);

                    // Moves the moved symbol's handle list so it follows. Every list created by
                    // CreateBoundingBoxesForSelection has five elements, so First() has an element
                    // to read.
                    var editList = EditElementsList.FirstOrDefault(l => l.First().DrawingSymbol == symbol);
                    if (editList != null)
                    {
                        UpdateEditElementsPositions(editList, newAbsPos);
                    }

                    InvalidateVisual();
                }

                InvalidateVisual();

                return;
            }

            // Single-handle path: the clamped point becomes the handle's absolute position.
            SelectedEditElement.SetAbsolutePosition(cValue);

            // Frame handle: the parent is notified, the symbol's position is updated, and the
            // handles are rebuilt around the new centre. CreateBoundingBox rebuilds here because
            // the selected handle has index 0.
            if (SelectedEditElement.EditIndex == 0)
            {
                SelectedEditElement.DrawingSymbol.ParentSymbol?.OnChildUpdated(SelectedEditElement.DrawingSymbol);
                UpdateDrawingSymbolPosition(SelectedEditElement.DrawingSymbol, cValue);
                // The clamped point is converted back to a relative point because
                // CreateBoundingBox converts its argument to absolute again.
                CreateBoundingBox(SelectedEditElement.DrawingSymbol.ConvertToRelativePoint(cValue));
            }
            else
            {
                // Corner handle: the old position is kept for UpdatePosition's centre case, then
                // UpdatePosition resizes the symbol with its aspect ratio locked.
                this.previousEditElementPosition = new SKPoint(SelectedEditElement.Position.X, SelectedEditElement.Position.Y);
                SelectedEditElement.Position = cValue;
                UpdatePosition(SelectedEditElement);
            }
            InvalidateVisual();
        }
    }

    /// <summary>
    /// Limits a handle's target position. With fewer than five handles it returns the value
    /// unchanged. The frame handle is kept on the board by the canvas control. Each corner must
    /// stay two handle sizes away from one neighbour on each axis and within a 60-unit margin of
    /// the canvas's far edges.
    /// </summary>
    private SKPoint getClampedValueForEditElement(DrawingSymbolEditElement editElement, SKPoint value)
    {
        {
            if (this.EditElements == null || this.EditElements.Count < 5)
                return value;

            // A grouped symbol is clamped against its parent's canvas size rather than its own.
            SKPoint size = SelectedEditElement.DrawingSymbol.ParentSymbol != null ? SelectedEditElement.DrawingSymbol.ParentSymbol.CanvasSize : SelectedEditElement.DrawingSymbol.CanvasSize;

            var editElementUp = EditElements[1];
            var editElementDown = EditElements[2];
            var editElementLeft = EditElements[3];
            var editElementRight = EditElements[4];

            float minX = 0;
            float maxX = 0;
            float minY = 0;
            float maxY = 0;
            // Minimum distance, in canvas units, that a corner must keep from the far canvas edge
            // on each limited axis.
            int margin = 60;

            switch (editElement.EditIndex)
            {
                // Index 1: x stays left of handle 2 by two handle widths and y stays above handle
                // 3 by two handle heights, both capped at the size minus 60. For example, handle 2
                // at x=300 with width 8 gives maxX 284, and on a 320-wide canvas the cap lowers it
                // to 260.
                case 1:
                    {
                        minX = 0;
                        maxX = editElementDown.Position.X - 2 * editElementDown.Width;

                        if (maxX > size.X - margin)
                            maxX = size.X - margin;

                        minY = 0;
                        maxY = editElementLeft.Position.Y - 2 * editElementLeft.Height;

                        if (maxY > size.Y - margin)
                            maxY = size.Y - margin;
                    }

                    break;
                // Index 2: x must stay right of handle 1 by two widths and at least 60. y stays
                // above handle 4 and is capped at the height minus 60.
                case 2:
                    {
                        minX = editElementUp.Position.X + 2 * editElementUp.Width;

                        if (minX < margin)
                            minX = margin;

                        maxX = size.X;
                        minY = 0;
                        maxY = editElementRight.Position.Y - 2 * editElementRight.Height;

                        if (maxY > size.Y - margin)
                            maxY = size.Y - margin;
                    }
                    break;
                case 3:
                    {
                        minX = 0;
                        maxX = editElementRight.Position.X - 2 * editElementRight.Width;

                        if (maxX > size.X - margin)
                            maxX = size.X - margin;

                        minY = editElementUp.Position.Y + 2 * editElementUp.Height;

                        if (minY < margin)
                            minY = margin;

                        maxY = size.Y;
                    }
                    break;
                case 4:
                    {
                        minX = editElementLeft.Position.X + 2 * editElementLeft.Width;

                        if (minX < margin)
                            minX = margin;

                        maxX = size.X;
                        minY = editElementDown.Position.Y + 2 * editElementDown.Height;

                        if (minY < margin)
                            minY = margin;

                        maxY = size.Y;
                    }
                    break;
                // The frame handle is not clamped against the corners. It is only kept on the
                // board.
                case 0:
                    {
                        return SKCanvasViewControl.KeepOnBoard(editElement.DrawingSymbol, value);
                    }
                // Any other index leaves all four bounds at 0, so the result below is clamped to
                // (0,0).
                default:
                    break;
            }

            // An empty range means the handles are already too close for a valid position.
            // A NaN point is returned as a "skip this move" sentinel, which the PointerPosition
            // setter checks for.
            if (minX > maxX)
            {
                Trace.WriteLine($"minX > maxX: {editElement.EditIndex.ToString()} min {minX} max {maxX}");
                return new SKPoint(float.NaN, float.NaN);
            }

            if (minY > maxY)
            {
                Trace.WriteLine($"minY > maxY: {editElement.EditIndex.ToString()} min {minY} max {maxY}");
                return new SKPoint(float.NaN, float.NaN);
            }

            // For example, value (500,40) with x in [60,320] and y in [0,260] becomes (320,40).
            return new SKPoint(Math.Clamp(value.X, minX, maxX), Math.Clamp(value.Y, minY, maxY));
        }
    }

    /// <summary>
    /// Ends a pointer gesture. It may open the editor on a double click, refocuses a box for player
    /// symbols, and resets the click count and all drag state. NaN or infinite coordinates are
    /// replaced by 0.
    /// </summary>
    public override void OnPointerReleased(double x, double y)
    {
        if (double.IsNaN(x) || double.IsInfinity(x))
            x = 0;
        if (double.IsNaN(y) || double.IsInfinity(y))
            y = 0;

        // A second click (clickNo above 1) on a player symbol whose editor is closed opens the
        // editor. This needs the left button, a selected symbol and fewer than two selected
        // symbols. A null selection collection compares false against 2, so it does not open.
        if (_editArea != null && !_editArea.IsVisible && (DrawingTarget as SKCanvasViewControl).clickNo > 1 && DrawingSymbol.IsPlayerSymbol)
        {
            if ((DrawingTarget as SKCanvasViewControl)?.properties.IsLeftButtonPressed == true && (DrawingTarget as SKCanvasViewControl).SelectedDrawingSymbol != null
                && SelectedDrawingSymbols?.Count < 2)
            {
                EnterEditMode();
            }
        }

        // Any player symbol gets a box focused with its text selected: the text box if it already
        // had focus, otherwise the number box.
        if (_editArea != null && DrawingSymbol.IsPlayerSymbol)
        {
            if (_txtEditText.IsFocused)
            {
                _txtEditText.Focus();
                _txtEditText.SelectAll();
            }
            else
            {
                _txtEditNumber.Focus();
                _txtEditNumber.SelectAll();
            }
        }

        (DrawingTarget as SKCanvasViewControl).clickNo = 0;

        // The handle and the press snapshot are dropped, so later moves do nothing until the next
        // press.
        this.isDragging = false;
        this.initialSymbolPositions.Clear();
        SelectedEditElement = null;
    }

    /// <summary>
    /// Tracks the pointer. While the canvas reports a press it feeds the PointerPosition setter. It
    /// always updates the hover point, then sets the cursor: hand over a rotate handle, size-all
    /// over a resize handle or the symbol, otherwise an arrow.
    /// </summary>
    public override void OnPointerMoved(double x, double y)
    {

        if (double.IsNaN(x) || double.IsInfinity(x))
            x = 0;
        if (double.IsNaN(y) || double.IsInfinity(y))
            y = 0;

        var p = new SKPoint((float)x, (float)y);

        // While isDragging is set the raw point is used. Otherwise the press offset is subtracted
        // so the handle keeps its distance from the pointer.
        if ((DrawingTarget as SKCanvasViewControl).IsPointerPressed)
        {
            if (this.isDragging)
            {
                this.PointerPosition = p;
            }
            else
            {
                this.PointerPosition = new SKPoint(p.X - pointPositionDifference.X, p.Y - pointPositionDifference.Y);
            }
        }

        // Все еще обновляем позицию курсора для отрисовки
        HoverPointPosition = p;

        var control = DrawingTarget as SKCanvasViewControl;
        DrawingSymbol handleOwner = null;

        // With one symbol in the selection snapshot only its rotate handle is tested. With
        // several, the canvas returns whichever symbol's rotate handle is hit. The found symbol
        // becomes the rotation anchor.
        if (control._selectionSnapshot?.Count == 1)
        {
            if (control.IsOnRotateHandle(p))
                handleOwner = control._selectionSnapshot[0];
        }
        else if (control._selectionSnapshot?.Count > 1)
        {
            handleOwner = control.HitTestRotateHandle(p);
        }

        if (handleOwner != null)
        {
            control.RotationAnchorSymbol = handleOwner;
            Cursor = new Cursor(StandardCursorType.Hand);
            this.isHovered = true;
        }
        else
        {
            this.isHovered = false;

            // A hit on a resize handle returns early with the size-all cursor, leaving the
            // canvas's symbolFound flag as it was.
            var resize = control.HitTestResizeHandle(p);

            if (resize != null)
            {
                Cursor = new Cursor(StandardCursorType.SizeAll); // resize cursor
                return;
            }

            // Hit-tests the most recently selected symbol, or this control's own symbol, in
            // relative coordinates and reports the result to the canvas.
            var symbolFound = false;
            var symbol = SelectedDrawingSymbols == null || SelectedDrawingSymbols.Count == 0
                                 ? DrawingSymbol
                                 : SelectedDrawingSymbols.LastOrDefault();
            if (symbol is not null)
            {
                var pointerPosition = symbol.ConvertToRelativePoint(p);
                if (symbol.ContainsPoint(pointerPosition))
                {
                    symbolFound = true;
                }
            }
            (DrawingTarget as SKCanvasViewControl).symbolFound = symbolFound;
            if ((DrawingTarget as SKCanvasViewControl).symbolFound)
            {
                this.pointerEnteredPosition = p;
                Cursor = new Cursor(StandardCursorType.SizeAll);
            }
            else
            {
                (DrawingTarget as SKCanvasViewControl).symbolFound = false;
                Cursor = new Cursor(StandardCursorType.Arrow);
            }
        }
    }

    /// <summary>
    /// Writes only the box values that differ from the symbol and records an undo entry only when
    /// something changed, so a press that edits nothing adds no undo step. The editor stays open.
    /// </summary>
    public override void CommitOpenEditor()
    {
        var changed = false;
        var preEditValues = SnapshotEditedValues();

        // Text is compared and written by reflection. A null box text is never written.
        if (_txtEditText.Text != null && ((string)this.DrawingSymbol.GetType().GetProperty("Text").GetValue(DrawingSymbol) != _txtEditText.Text))
        {
            this.DrawingSymbol.GetType().GetProperty("Text").SetValue(DrawingSymbol, _txtEditText.Text);
            changed = true;
        }

        if (DrawingSymbol is PlayerWithNumberAndTextSymbol || DrawingSymbol is PlayerWithNumberAndTextWithoutTextBackgroundSymbol || DrawingSymbol is PlayerWithJerseyAndTextSymbol)
        {
            if (_txtEditNumber.Text != null && (string)this.DrawingSymbol.GetType().GetProperty("PlayerNumber").GetValue(DrawingSymbol) != _txtEditNumber.Text)
            {
                this.DrawingSymbol.GetType().GetProperty("PlayerNumber").SetValue(DrawingSymbol, _txtEditNumber.Text);
                changed = true;
            }
        }

        if (changed)
        {
            PushEditedValues(CoachBoardViewModel, preEditValues);
        }
    }

    /// <summary>
    /// Starts a gesture. It commits any open edit first, records the press point, builds handle
    /// lists if none exist, finds the handle under the pointer, snapshots the selection's
    /// positions, then opens the context menu on a right press or shows the button strip otherwise.
    /// </summary>
    public override void OnPointerPressed(double x, double y)
    {
        if (double.IsNaN(x) || double.IsInfinity(x))
            x = 0;
        if (double.IsNaN(y) || double.IsInfinity(y))
            y = 0;

        IsPointerPressed = true;

        var p = new SKPoint((float)x, (float)y);
        // Committing before anything else keeps pending box text from being lost when the press
        // moves or deselects the symbol.
        CommitOpenEditor();

        isDragging = true;
        dragStartPoint = p;

        initialSymbolPositions.Clear();
        SelectedEditElement = null;

        // Handle lists are built lazily. Existing selection lists are reused until
        // CreateBoundingBoxesForSelection rebuilds them. Without a selection, this control's own
        // box is built from the symbol's stored position.
        if (SelectedDrawingSymbols.Count > 0)
        {
            if (!this.EditElementsList.Any())
            {
                CreateBoundingBoxesForSelection();
            }
        }
        else
        {
            if (this.EditElements is null || !this.EditElements.Any())
            {
                CreateBoundingBox(default);
            }
        }

        if (SelectedDrawingSymbols.Count > 0)
        {
            // break leaves only the inner loop. Within a list the first hit wins, and a list
            // checked later replaces a hit from an earlier one. Because the frame's outline has
            // the corner squares cut out, a press on a corner square selects that corner rather
            // than the frame.
            foreach (var editList in EditElementsList)
            {
                foreach (var el in editList)
                {
                    if (ContainsPoint(p, el))
                    {
                        SelectedEditElement = el;
                        this.pointPositionDifference = new SKPoint(p.X - el.Position.X, p.Y - el.Position.Y);
                        break;
                    }
                }
            }
        }

        // The press snapshot is taken only when a handle was hit. ToList copies the selection
        // before it is enumerated.
        if (SelectedEditElement != null)
        {
            isDragging = true;
            dragStartPoint = p;
            initialSymbolPositions.Clear();
            foreach (var symbol in SelectedDrawingSymbols.ToList()) // snapshot to avoid mid-enumeration mutation
            {
                initialSymbolPositions[symbol] = symbol.AbsolutePosition;
            }
        }

        // Non-empty text in symbols other than the listed player types is re-fitted with a padding
        // of 16 on each press.
        if (_editArea != null)
        {
            TextBox textBox = _txtEditText;
            if (textBox != null && !string.IsNullOrEmpty(textBox.Text) && !(DrawingSymbol is PlayerWithNumberAndTextSymbol)
                && !(DrawingSymbol is PlayerWithNumberAndTextWithoutTextBackgroundSymbol) && !(DrawingSymbol is PlayerWithOnlyTextSymbol)
                 && !(DrawingSymbol is PlayerWithJerseyAndTextSymbol)
                && !(DrawingSymbol is PlayerCircleAnimationSymbol))
            {
                this.ModifySizeToContent(16);
            }
        }

        // The right button opens the in-canvas context menu at the press point. Any other button
        // shows the strip and places it outside television mode.
        if ((DrawingTarget as SKCanvasViewControl)?.properties.IsRightButtonPressed == true)
        {
            this.OpenSymbolContextMenu(x, y);
        }
        else
        {
            _spGrids.IsVisible = true;
            _buttonGrid.IsVisible = true;
            _deleteButtonGrid.IsVisible = true;
            if (!CoachBoardViewModel.TelevisionMode)
                SetButtonPosition();
        }
    }

    /// <summary>
    /// Rebuilds one five-handle list per selected symbol. Width and Height above 1 are taken as
    /// absolute values; otherwise the relative size is converted to absolute.
    /// </summary>
    private void CreateBoundingBoxesForSelection()
    {
        EditElementsList.Clear();

        foreach (var selSymbol in SelectedDrawingSymbols)
        {
            // Converts the relative size; its result is only used for axes whose stored Width or
            // Height is 1 or less.
            var absoluteSize = selSymbol.ConvertToAbsolutePoint(new SKPoint(selSymbol.Width, selSymbol.Height));
            var initWidth = selSymbol.Width > 1 ? selSymbol.Width : absoluteSize.X;
            var initHeight = selSymbol.Height > 1 ? selSymbol.Height : absoluteSize.Y;
            // Every selected symbol is switched to automatic font sizing when its handles are
            // built.
            selSymbol.IsAutoFontSize = true;
            var initPos = selSymbol.AbsolutePosition;

            {
                //Create middle point
                DrawingSymbolEditElement pointMiddle = new DrawingSymbolEditElement
                {
                    DrawingSymbol = selSymbol,
                    EditIndex = 0,
                    Position = initPos,
                    Width = initWidth,
                    Height = initHeight,
                };

                //Create left top point
                DrawingSymbolEditElement pointLeftTop = new DrawingSymbolEditElement
                {
                    DrawingSymbol = selSymbol,
                    EditIndex = 1,
                    Position = new SKPoint(initPos.X - initWidth / 2, initPos.Y - initHeight / 2),
                    Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                    Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                };

                //Create right top point
                DrawingSymbolEditElement pointRightTop = new DrawingSymbolEditElement
                {
                    DrawingSymbol = selSymbol,
                    EditIndex = 2,
                    Position = new SKPoint(initPos.X + initWidth / 2, initPos.Y - initHeight / 2),
                    Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                    Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                };

                //Create left bottom point
                DrawingSymbolEditElement pointLeftBottom = new DrawingSymbolEditElement
                {
                    DrawingSymbol = selSymbol,
                    EditIndex = 3,
                    Position = new SKPoint(initPos.X - initWidth / 2, initPos.Y + initHeight / 2),
                    Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                    Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                };

                //Create right down point
                DrawingSymbolEditElement pointRightBottom = new DrawingSymbolEditElement
                {
                    DrawingSymbol = selSymbol,
                    EditIndex = 4,
                    Position = new SKPoint(initPos.X + initWidth / 2, initPos.Y + initHeight / 2),
                    Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                    Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X,
                };

                // The list order matches EditElements (frame, top-left, top-right, bottom-left,
                // bottom-right), which the clamp and resize code index into. Corner size is 0.009
                // converted with this control's own symbol, with X used for both sides.
                List<DrawingSymbolEditElement> elementList = new List<DrawingSymbolEditElement>
                {
                    pointMiddle,
                    pointLeftTop,
                    pointRightTop,
                    pointLeftBottom,
                    pointRightBottom,
                };
                EditElementsList.Add(elementList);
                // Builds the frame outline with corner squares cut out and gives each corner its
                // own square, which makes the handles hit-testable.
                SetBoundingBoxOutlinePath(ref pointMiddle, elementList);
            }
        }
    }
    /// <summary>
    /// Hit-tests one handle by its outline path. A handle without a path, for example one whose
    /// list had fewer than five elements, never contains a point.
    /// </summary>
    private bool ContainsPoint(SKPoint point, DrawingSymbolEditElement editElement)
    {
        var contains = false;
        if (editElement.OutlinePath != null)
        {
            contains = editElement.OutlinePath.Contains(point.X, point.Y);
        }

        return contains;
    }
    /// <summary>
    /// True when any of this control's own handles contains the point. EditElements must have been
    /// built before this is called.
    /// </summary>
    public override bool ContainsPoint(SKPoint point)
    {
        var contains = false;

        // ToList iterates a copy, so the list can be replaced during the loop without breaking
        // enumeration.
        if (this.EditElements.Any())
        {
            foreach (var editElement in EditElements.ToList())
            {
                if (ContainsPoint(point, editElement))
                {
                    contains = true;
                    break;
                }
            }
        }

        return contains;
    }

    /// <summary>
    /// Keyboard editing. Escape closes the context menu through the view model. Any other key,
    /// while the custom menu is hidden, sets box limits for the symbol type, handles Tab and
    /// Return, and opens the editor without selecting its text if it is closed.
    /// </summary>
    private void Tb_KeyUp(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            CoachBoardViewModel.CloseContextMenu.Execute(null);
            e.Handled = true;
        }
        else
        {
            if (!_contextMenu.IsVisible)
            {
                // Types showing a number and text allow up to 25 characters of text.
                if (DrawingSymbol is PlayerWithNumberAndTextSymbol || DrawingSymbol is PlayerWithNumberAndTextWithoutTextBackgroundSymbol || DrawingSymbol is PlayerWithOnlyTextSymbol || DrawingSymbol is PlayerWithJerseyAndTextSymbol)
                {
                    this._txtEditText.AcceptsReturn = true;
                    this._txtEditText.MaxLength = 25;
                    e.Handled = true;
                }
                else if (DrawingSymbol is PlayerWithOnlyNumberSymbol
                        || DrawingSymbol is PlayerWithOnlyNumberWithinSquareSymbol
                        || DrawingSymbol is PlayerWithOnlyNumberWithinTriangleSymbol
                        || DrawingSymbol is PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol
                        || DrawingSymbol is PlayerWithOnlyNumberAndCircleShineSymbol
                        || DrawingSymbol is PlayerWithJerseySymbol
                        || DrawingSymbol is PlayerCircleAnimationSymbol
                        || DrawingSymbol is PlayerWithOnlyNumberAndArrowSymbol
                        || DrawingSymbol is PlayerWithSleevesSymbol
                    )
                {
                    // Number-only types limit the text box to 3 characters, the same limit as the
                    // number box.
                    this._txtEditText.AcceptsReturn = true;
                    this._txtEditText.MaxLength = 3;
                    e.Handled = true;
                }
                else
                {
                    // Other symbols, such as plain text, get their handles built if needed and are
                    // re-fitted to the text after each key.
                    this._txtEditText.AcceptsReturn = true;

                    if (this.EditElements == null)
                    {
                        CreateBoundingBox();
                    }
                    this.ModifySizeToContent();
                }

                // Tab keeps focus in the text box when it already has it, with its text selected.
                // Otherwise focus goes to the number box with its text selected.
                if (e.Key == Key.Tab && _editArea != null)
                {
                    if (_txtEditText.IsFocused)
                    {
                        _txtEditText.Focus();
                        _txtEditText.SelectAll();
                    }
                    else
                    {
                        _txtEditNumber.Focus();
                        _txtEditNumber.SelectAll();
                    }
                }


                // Return commits the text box for every type except a TextSymbol. With
                // AcceptsReturn on, the newline is already in the box by key-up, and Trim removes
                // it and any other surrounding whitespace before the value is stored.
                if (e.Key == Key.Return && !(DrawingSymbol is TextSymbol))
                {
                    if (_txtEditText.IsFocused)
                    {
                        // Snapshot the pre-edit values before Text/FontSize/PlayerNumber are changed below.
                        Dictionary<string, object>? preEditValues = SnapshotEditedValues();

                        TextBox textBox = _txtEditText;
                        TextBox textBoxNumber = _txtEditNumber;

                        // Snapshot first, then Text, FontSize and, for types with a number box,
                        // PlayerNumber are written. PushEditedValues then records them together.
                        this.DrawingSymbol?.GetType()?.GetProperty("Text")?.SetValue(DrawingSymbol, textBox?.Text?.Trim());
                        this.DrawingSymbol?.GetType()?.GetProperty("FontSize")?.SetValue(DrawingSymbol, textBox?.FontSize);

                        if (DrawingSymbol is PlayerWithNumberAndTextSymbol || DrawingSymbol is PlayerWithNumberAndTextWithoutTextBackgroundSymbol || DrawingSymbol is PlayerWithJerseyAndTextSymbol)
                        {
                            this.DrawingSymbol?.GetType().GetProperty("PlayerNumber").SetValue(DrawingSymbol, textBoxNumber.Text);
                        }

                        if (DrawingSymbol is PlayerWithNumberAndTextSymbol || DrawingSymbol is PlayerWithNumberAndTextWithoutTextBackgroundSymbol
                           || DrawingSymbol is PlayerWithOnlyTextSymbol || DrawingSymbol is PlayerWithOnlyNumberSymbol
                           || DrawingSymbol is PlayerWithOnlyNumberWithinTriangleSymbol || DrawingSymbol is PlayerWithOnlyNumberWithinSquareSymbol
                           || DrawingSymbol is PlayerWithOnlyNumberAndCircleShineSymbol || DrawingSymbol is PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol
                           || DrawingSymbol is PlayerWithJerseySymbol || DrawingSymbol is PlayerWithJerseyAndTextSymbol
                           || DrawingSymbol is PlayerCircleAnimationSymbol || DrawingSymbol is PlayerWithOnlyNumberAndArrowSymbol
                           || DrawingSymbol is PlayerWithSleevesSymbol
                           )
                        {
                            // After a Return commit, every player type is deselected on the canvas
                            // and the strip is hidden.
                            DrawingTarget.SetSelectedDrawingSymbol(null);
                        }
                        _spGrids.IsVisible = false;
                        _buttonGrid.IsVisible = false;
                        _deleteButtonGrid.IsVisible = false;

                        // Push the edit as one undo entry.
                        PushEditedValues(CoachBoardViewModel, preEditValues);

                        CoachBoardViewModel?.ClearFreshMovementTrace();
                        CoachBoardViewModel?.CoachBoardView?.AutoCloseSidebar();
                    }
                    else
                    {
                        // Return in the number box commits PlayerNumber only when it changed, then
                        // moves focus to the text box with its text selected, so Return steps from
                        // number to text.
                        var playerNumberProperty = this.DrawingSymbol?.GetType()?.GetProperty("PlayerNumber");
                        if (_txtEditNumber.IsFocused && playerNumberProperty != null && _txtEditNumber.Text != null &&
                            (((string)playerNumberProperty?.GetValue(DrawingSymbol)) != _txtEditNumber.Text))
                        {
                            // Capture pre-edit values before changing PlayerNumber.
                            Dictionary<string, object>? preEditValues = SnapshotEditedValues();
                            playerNumberProperty.SetValue(DrawingSymbol, _txtEditNumber?.Text);
                            PushEditedValues(CoachBoardViewModel, preEditValues);
                        }

                        _txtEditText.Focus();
                        _txtEditText.SelectAll();
                    }
                }

                // Any handled key opens a closed editor without selecting its text, so the
                // character just typed is not replaced.
                if (_editArea != null && !_editArea.IsVisible)
                {
                    EnterEditModeNoSelect();
                }
            }
        }
    }

    /// <summary>
    /// Fits the symbol's absolute size to the text of the focused box. Width is the measured text
    /// width plus padding, and height is the line count plus one times 1.3 line heights. The result
    /// cannot fall below 3 by 2.6 font sizes, and the symbol is resized only when handles exist.
    /// </summary>
    private void ModifySizeToContent(double? rightPadding = null)
    {
        // The number box is measured when it has focus; otherwise the text box is.
        var textBox = _txtEditNumber.IsFocused ? _txtEditNumber : _txtEditText;

        if (textBox != null)
        {
            // Whenever the measured box differs from the symbol's Text, the symbol receives the
            // text box's content, whichever box was measured.
            if (textBox.Text != null && ((string)this.DrawingSymbol.GetType().GetProperty("Text").GetValue(DrawingSymbol) != textBox.Text))
            {
                this.DrawingSymbol?.GetType()?.GetProperty("Text")?.SetValue(DrawingSymbol, _txtEditText.Text);
            }

            if (textBox?.Text != null)
            {
                /// The size of the textBox should be bigger than the "symbol"
                /// The size of the "symbol" is AbsoluteSize
                var factor = 1.4f;
                // The font size is derived from the symbol width, not from its FontSize. For
                // example, a width of 40 gives 56. Measuring falls back to 18 when the value is
                // below 8 or above 80, but padding and minimums still use the derived value.
                var fontSize = (float)(DrawingSymbol?.AbsoluteSize.X * factor);
                var formattedText = new FormattedText(
                    textBox.Text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? Avalonia.Media.FlowDirection.RightToLeft : Avalonia.Media.FlowDirection.LeftToRight,
                    new Typeface(textBox.FontFamily, textBox.FontStyle, textBox.FontWeight, FontStretch.Normal),
                    (fontSize < 8 || fontSize > 80) ? 18 : fontSize,
                    null);

                // Lines are counted by splitting on Environment.NewLine. Empty text counts as one
                // line.
                var lines = !string.IsNullOrEmpty(textBox.Text) ? textBox.Text.Split(Environment.NewLine, StringSplitOptions.None).Count() : 1;

                // A non-positive measured line height falls back to 1.3 times the derived font
                // size.
                var lineHeight = (float)(formattedText.LineHeight * 1.3);

                if (lineHeight <= 0)
                    lineHeight = (float)(fontSize * 1.3);

                // A given padding is doubled for a single line and used once for several. Without
                // one, the padding is three times the derived font size. For example, a text width
                // of 20 with padding 16 on one line gives 52.
                double width = (formattedText.Width + (rightPadding.HasValue ? (double)(rightPadding * (lines == 1 ? 2 : 1)) : fontSize * 3));

                // One extra line of height is always reserved. For example, one line with a line
                // height of 18 gives 2 × 23.4 = 46.8.
                var height = (lines + 1) * lineHeight;

                // Количество уменьшения по ширине
                double shirtAsNumberX = 3 * fontSize;
                // Количество уменьшения по высоте
                double shirtAsNumberY = 2.6 * fontSize;

                // Отнимем номер, что бы результат был без номера
                double resultX = width - shirtAsNumberX; // Для проверки только ширина
                double resultY = height - shirtAsNumberY;  // Проверка если перейти за лимит в высоте

                // Minimum sizes: with a derived font size of 14, the width cannot drop below 42
                // and the height below 36.4, so the 52 by 46.8 example above is kept as computed.
                if (this.EditElements != null && this.EditElements.Count > 0)
                {
                    var newSize = DrawingSymbol.AbsoluteSize;
                    if (width != DrawingSymbol.AbsoluteSize.X)
                    {
                        if (resultX > 0)
                            newSize.X = (float)width;
                        else
                            newSize.X = (float)shirtAsNumberX;
                    }

                    if (height != DrawingSymbol.AbsoluteSize.Y)
                    {
                        if (resultY > 0)
                            newSize.Y = (float)height;
                        else
                            newSize.Y = (float)shirtAsNumberY;

                    }

                    DrawingSymbol.AbsoluteSize = newSize;

                    // Ends with the bottom-right handle (index 4) as the selected handle. Index 2
                    // is assigned first and then replaced. With fewer than five handles these
                    // lookups throw.
                    if (this.EditElements != null)
                    {
                        if (this.EditElements.Contains(this.EditElements[2]))
                            SelectedEditElement = this.EditElements[2];

                        if (this.EditElements.Contains(this.EditElements[4]))
                            SelectedEditElement = this.EditElements[4];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Once layout gives the control a non-zero size, and no drag is in progress, builds the
    /// selection handle lists if there are none.
    /// </summary>
    public void OnLayoutUpdated(object? sender, EventArgs e)
    {
        if (base.Bounds.Width != 0 && base.Bounds.Height != 0)
        {
            if (this.isDragging)
                return;

            if (SelectedDrawingSymbols != null && SelectedDrawingSymbols.Count > 0)
            {
                if (!this.EditElementsList.Any())
                {
                    CreateBoundingBoxesForSelection();
                }
            }
        }
    }

    /// <summary>
    /// Clearing first makes CreateBoundingBox rebuild unconditionally from the symbol's stored
    /// position and size. EditElements must already exist.
    /// </summary>
    public override void Update()
    {
        this.EditElements.Clear();
        CreateBoundingBox();
    }

    #region Private

    /// <summary>
    /// Builds this control's own five handles from the symbol's relative Width and Height converted
    /// to absolute. It also switches the symbol to automatic font sizing.
    /// </summary>
    private void CreateBoundingBox(SKPoint currentPosition = default)
    {
        DrawingSymbol.IsAutoFontSize = true;
        var symbolAbsoluteSize = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(DrawingSymbol.Width, DrawingSymbol.Height));
        var width = symbolAbsoluteSize.X;
        var height = symbolAbsoluteSize.Y;
        var _size = new SKPoint(width, height);
        float initWidth = _size.X;
        float initHeight = _size.Y;
        // The default point (0,0) means "use the symbol's stored position", so a real position of
        // exactly (0,0) also falls back to it.
        var pos = currentPosition != default ? currentPosition : DrawingSymbol.Position;
        var initPos = DrawingSymbol.ConvertToAbsolutePoint(pos);

        // Rebuilds only when no handles exist yet or when the frame handle is the selected one. A
        // corner drag keeps its existing handles.
        if (this.EditElements == null || EditElements.Any() == false || SelectedEditElement?.EditIndex.Equals(0) == true)
        {

            //Create middle point
            var pointMiddle1 = new DrawingSymbolEditElement();
            pointMiddle1.DrawingSymbol = DrawingSymbol;
            pointMiddle1.EditIndex = 0;
            pointMiddle1.Position = initPos;
            pointMiddle1.Width = initWidth;
            pointMiddle1.Height = initHeight;

            //Create left top point
            var pointLeftTop2 = new DrawingSymbolEditElement();
            pointLeftTop2.DrawingSymbol = DrawingSymbol;
            pointLeftTop2.EditIndex = 1;
            pointLeftTop2.Position = new SKPoint((float)(initPos.X - pointMiddle1.Width / 2), (float)(initPos.Y - pointMiddle1.Height / 2));
            // Corner size is 0.009 of the canvas, converted to absolute, with the X result used
            // for both width and height.
            pointLeftTop2.Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X;
            pointLeftTop2.Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X;

            //Create right top point
            var pointRightTop3 = new DrawingSymbolEditElement();
            pointRightTop3.DrawingSymbol = DrawingSymbol;
            pointRightTop3.EditIndex = 2;
            pointRightTop3.Position = new SKPoint((float)(initPos.X + pointMiddle1.Width / 2), (float)(initPos.Y - pointMiddle1.Height / 2));
            pointRightTop3.Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X;
            pointRightTop3.Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X;

            //Create left bottom point
            var pointLeftBottom4 = new DrawingSymbolEditElement();
            pointLeftBottom4.DrawingSymbol = DrawingSymbol;
            pointLeftBottom4.EditIndex = 3;
            pointLeftBottom4.Position = new SKPoint((float)(initPos.X - pointMiddle1.Width / 2), (float)(initPos.Y + pointMiddle1.Height / 2));
            pointLeftBottom4.Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X;
            pointLeftBottom4.Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X;

            //Create right down point
            var pointRightBottom5 = new DrawingSymbolEditElement();
            pointRightBottom5.DrawingSymbol = DrawingSymbol;
            pointRightBottom5.EditIndex = 4;
            pointRightBottom5.Position = new SKPoint((float)(initPos.X + pointMiddle1.Width / 2), (float)(initPos.Y + pointMiddle1.Height / 2));
            pointRightBottom5.Height = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X;
            pointRightBottom5.Width = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(0.009f, 0.009f)).X;


            EditElements = new List<DrawingSymbolEditElement>
            {
                pointMiddle1,
                pointLeftTop2,
                pointRightTop3,
                pointLeftBottom4,
                pointRightBottom5,
            };
            SetBoundingBoxOutlinePath(ref pointMiddle1, EditElements);
        }
    }

    /// <summary>
    /// Sets the outline path for the bounding box based on its corner points.
    /// </summary>
    /// <param name="boundingBox">The bounding box to set the outline path for.</param>
    /// <param name="editElements">The list of edit elements.</param>
    private void SetBoundingBoxOutlinePath(ref DrawingSymbolEditElement boundingBox, List<DrawingSymbolEditElement> editElements)
    {
        if (editElements == null || editElements.Count < 5)
            return;

        // A new path replaces the old one on every call, so the outline always follows the current
        // frame size and corners.
        boundingBox.OutlinePath = new();
        boundingBox.OutlinePath.AddRect(new SKRect(boundingBox.Position.X - boundingBox.Width / 2, boundingBox.Position.Y - boundingBox.Height / 2, boundingBox.Position.X + boundingBox.Width / 2, boundingBox.Position.Y + boundingBox.Height / 2));

        var editElementLeftTop = editElements[1];
        var editElementRightTop = editElements[2];
        var editElementLeftBottom = editElements[3];
        var editElementRightBottom = editElements[4];

        // Each corner square is cut out of the frame, leaving the centre region as the frame's own
        // hit area.
        SubtractCorner(boundingBox.OutlinePath, editElementLeftTop, CornerType.TopLeft);
        SubtractCorner(boundingBox.OutlinePath, editElementRightTop, CornerType.TopRight);
        SubtractCorner(boundingBox.OutlinePath, editElementLeftBottom, CornerType.BottomLeft);
        SubtractCorner(boundingBox.OutlinePath, editElementRightBottom, CornerType.BottomRight);
        boundingBox.OutlinePath.Close();
    }

    /// <summary>
    /// Subtracts a corner element from the bounding box path.
    /// </summary>
    /// <param name="boundingPath">The bounding box path to subtract from.</param>
    /// <param name="cornerElement">The corner element to subtract.</param>
    /// <param name="type">The type of corner to subtract.</param>
    private void SubtractCorner(SKPath boundingPath, DrawingSymbolEditElement cornerElement, CornerType type)
    {
        // Gives the corner handle its own square outline and removes that square from the frame
        // path.
        using var cornerPathToSubtract = new SKPath();
        var rect = new SKRect();

        var center = cornerElement.Position;
        // The variables named halfWidth and halfHeight hold the full handle Width and Height, so
        // the square spans twice the handle size. For example, an 8-wide handle gets a 16 by 16
        // hit square while RenderToCanvas draws it 8 by 8.
        var halfWidth = cornerElement.Width;
        var halfHeight = cornerElement.Height;

        var left = center.X - halfWidth;
        var top = center.Y - halfHeight;
        var right = center.X + halfWidth;
        var bottom = center.Y + halfHeight;

        rect = new SKRect(left, top, right, bottom);

        // The corner's outline is created here, so a corner becomes hit-testable only after its
        // frame outline has been built.
        cornerElement.OutlinePath = new SKPath();
        cornerElement.OutlinePath.AddRect(rect);
        cornerElement.OutlinePath.Close();

        cornerPathToSubtract.AddRect(rect);

        // The difference is written into boundingPath itself, so the frame outline loses the
        // corner squares.
        boundingPath.Op(cornerPathToSubtract, SKPathOp.Difference, boundingPath);
    }

    private enum CornerType
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    /// <summary>
    /// Opens the editor over the symbol. It copies non-empty Text into the box, places the strip,
    /// sizes and centres the edit area on the symbol, colours both boxes from the symbol, shows the
    /// number box only for types with a separate number, and selects the text for most types.
    /// </summary>
    private void EnterEditMode()
    {
        this._editArea.IsVisible = true;
        isEditModeIsOn = true;

        // Only a non-empty symbol text replaces the box's content. With an empty symbol text the
        // box keeps what it had.
        if (DrawingSymbol != null && !String.IsNullOrEmpty((string)this.DrawingSymbol.GetType().GetProperty("Text").GetValue(DrawingSymbol)))
        {
            _txtEditText.Text = (string)this.DrawingSymbol.GetType().GetProperty("Text").GetValue(DrawingSymbol);
        }

        // Called after isEditModeIsOn is set, so the strip is placed even in television mode.
        SetButtonPosition();

        if (DrawingSymbol is TextSymbol)
        {
            this.ModifySizeToContent();
        }

        // Dividing the size by 2 centres the area on the symbol. A smaller divisor shifts it up
        // and left. For example, position (300,200) with size 100 by 60 gives (250,170) with
        // divisor 2, and about (241.2,164.7) with the jersey divisor.
        var pos = this.DrawingSymbol.AbsolutePosition;
        double widthRatio, heightRatio;

        if (this.DrawingSymbol is PlayerWithJerseySymbol)
        {
            // This literal equals the single-precision value 1.7 widened to double.
            widthRatio = 1.7000000476837158d;
            heightRatio = 1.7000000476837158d;
        }
        else if (this.DrawingSymbol is PlayerWithNumberAndTextSymbol)
        {
            widthRatio = 1.85000002384186d;
            heightRatio = 1.7000000476837158d;
        }
        else
        {
            widthRatio = 2;
            heightRatio = 2;
        }
        Canvas.SetLeft(this._editArea, pos.X - this.DrawingSymbol.AbsoluteSize.X / widthRatio);
        Canvas.SetTop(this._editArea, pos.Y - this.DrawingSymbol.AbsoluteSize.Y / heightRatio);


        // An infinite symbol width becomes 0. The height is taken as it is.
        this._editArea.Width = double.IsInfinity(this.DrawingSymbol.AbsoluteSize.X) ? 0 : this.DrawingSymbol.AbsoluteSize.X;
        this._editArea.Height = this.DrawingSymbol.AbsoluteSize.Y;

        this._txtEditText.FontSize = (double)this.DrawingSymbol.GetType().GetProperty("FontSize").GetValue(DrawingSymbol);
        // Text and caret are black on a pure white symbol and white on any other colour.
        var color = (SKColor)(DrawingSymbol.GetType().GetProperty("Color").GetValue(DrawingSymbol)) == new SKColor(255, 255, 255) ? SKColors.Black : SKColors.White;
        // Both branches give the view model's SymbolColor: it is taken when it differs, and when
        // it does not differ the symbol's colour is the same value.
        var symbolColor = DrawingSymbol.ViewModel.SymbolColor != (SKColor)(DrawingSymbol.GetType().GetProperty("Color").GetValue(DrawingSymbol))
                     ? DrawingSymbol.ViewModel.SymbolColor
                     : (SKColor)(DrawingSymbol.GetType().GetProperty("Color").GetValue(DrawingSymbol));
        SKColor symbolFillColor;

        // Symbol types without a FillColor property use the symbol colour as the fill. Where it
        // exists, the same rule as above makes the result equal the view model's SymbolFillColor.
        if (DrawingSymbol.GetType().GetProperty("FillColor") != null)
        {
            symbolFillColor = DrawingSymbol.ViewModel.SymbolFillColor != (SKColor)(DrawingSymbol.GetType().GetProperty("FillColor").GetValue(DrawingSymbol))
                                                ? DrawingSymbol.ViewModel.SymbolFillColor
                                                : (SKColor)(DrawingSymbol.GetType().GetProperty("FillColor").GetValue(DrawingSymbol));
        }
        else
        {
            symbolFillColor = symbolColor;
        }

        this._txtEditText.Foreground = new SolidColorBrush(Avalonia.Media.Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue));
        // The text box background is the fill colour at alpha 120. The focus style in the
        // constructor keeps it visible while typing.
        this._txtEditText.Background = new SolidColorBrush(Avalonia.Media.Color.FromArgb(120, symbolFillColor.Red, symbolFillColor.Green, symbolFillColor.Blue));
        this._txtEditText.CaretBrush = new SolidColorBrush(Avalonia.Media.Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue)); ;
        this._txtEditText.InvalidateArrange();
        this._txtEditText.InvalidateMeasure();
        this._txtEditText.InvalidateVisual();

        SelectedBackground = _txtEditText.Background;

        this._txtEditText.TextWrapping = TextWrapping.Wrap;
        // Minimum box size is the area width divided by 1.3 and the area height times 1.1. For
        // example, a 100 by 60 area gives at least 76.9 by 66. Infinite or NaN area sizes give 0.
        this._txtEditText.MinWidth = double.IsInfinity(this._editArea.Width) || double.IsNaN(this._editArea.Width) ? 0 : (this._editArea.Width / 1.3);
        this._txtEditText.MinHeight = double.IsInfinity(this._editArea.Height) || double.IsNaN(this._editArea.Height) ? 0 : (this._editArea.Height * 1.1);


        // Types with a separate number box get it filled from PlayerNumber only when empty, plus
        // matching font and colours. Its background uses the symbol colour rather than the fill
        // colour.
        if (DrawingSymbol is PlayerWithNumberAndTextSymbol || DrawingSymbol is PlayerWithNumberAndTextWithoutTextBackgroundSymbol || DrawingSymbol is PlayerWithJerseyAndTextSymbol)
        {
            if (String.IsNullOrEmpty(_txtEditNumber.Text))
            {
                _txtEditNumber.Text = (string)this.DrawingSymbol.GetType().GetProperty("PlayerNumber").GetValue(DrawingSymbol);
            }

            this._txtEditNumber.FontSize = (double)this.DrawingSymbol.GetType().GetProperty("FontSize").GetValue(DrawingSymbol);
            this._txtEditNumber.Foreground = new SolidColorBrush(Avalonia.Media.Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue));
            this._txtEditNumber.Background = new SolidColorBrush(Avalonia.Media.Color.FromArgb(120, symbolColor.Red, symbolColor.Green, symbolColor.Blue));
            this._txtEditNumber.CaretBrush = new SolidColorBrush(Avalonia.Media.Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue));
            this._txtEditNumber.TextWrapping = TextWrapping.Wrap;
            this._txtEditText.CornerRadius = new CornerRadius(5);
            _txtEditNumber.SelectAll();

            this._txtEditNumber.InvalidateArrange();
            this._txtEditNumber.InvalidateMeasure();
            this._txtEditNumber.InvalidateVisual();
        }

        if (DrawingSymbol is PlayerWithOnlyTextSymbol || DrawingSymbol is PlayerWithOnlyNumberSymbol ||
            DrawingSymbol is PlayerWithOnlyNumberWithinTriangleSymbol || DrawingSymbol is PlayerWithOnlyNumberWithinSquareSymbol ||
            DrawingSymbol is PlayerWithOnlyNumberAndCircleShineSymbol || DrawingSymbol is PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol ||
            DrawingSymbol is PlayerWithJerseySymbol || DrawingSymbol is PlayerCircleAnimationSymbol ||
            DrawingSymbol is PlayerWithOnlyNumberAndArrowSymbol || DrawingSymbol is PlayerWithSleevesSymbol)
        {
            this._txtEditText.CornerRadius = new CornerRadius(5);
        }

        if (DrawingSymbol is TextSymbol || DrawingSymbol is PlayerWithOnlyTextSymbol || DrawingSymbol is PlayerWithOnlyNumberSymbol || DrawingSymbol is PlayerWithOnlyNumberWithinSquareSymbol || DrawingSymbol is PlayerWithOnlyNumberWithinTriangleSymbol || DrawingSymbol is PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol || DrawingSymbol is PlayerWithOnlyNumberAndCircleShineSymbol || DrawingSymbol is PlayerWithJerseySymbol || DrawingSymbol is PlayerCircleAnimationSymbol
            || DrawingSymbol is PlayerWithOnlyNumberAndArrowSymbol || DrawingSymbol is PlayerWithSleevesSymbol)
        {
            _txtEditText.SelectAll();
        }

        // The area was already shown at the top of the method; it is set visible again before the
        // number box visibility is decided.
        this._editArea.IsVisible = true;

        if (DrawingSymbol is PlayerWithNumberAndTextSymbol || DrawingSymbol is PlayerWithNumberAndTextWithoutTextBackgroundSymbol || DrawingSymbol is PlayerWithJerseyAndTextSymbol)
        {
            this._txtEditNumber.IsVisible = true;
        }
        else
        {
            this._txtEditNumber.IsVisible = false;
        }

        // Focus is given in a callback posted 10 ms later, after the area has been shown. The text
        // box gets it for text and number-only types or when it already has focus; otherwise the
        // number box does.
        Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
        {
            await Task.Delay(10);
            if (DrawingSymbol is TextSymbol || DrawingSymbol is PlayerWithOnlyTextSymbol ||
                DrawingSymbol is PlayerWithOnlyNumberSymbol || DrawingSymbol is PlayerWithOnlyNumberWithinSquareSymbol || DrawingSymbol is PlayerWithOnlyNumberWithinTriangleSymbol || DrawingSymbol is PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol || DrawingSymbol is PlayerWithOnlyNumberAndCircleShineSymbol || DrawingSymbol is PlayerWithJerseySymbol || DrawingSymbol is PlayerCircleAnimationSymbol ||
                DrawingSymbol is PlayerWithOnlyNumberAndArrowSymbol || DrawingSymbol is PlayerWithSleevesSymbol || _txtEditText.IsFocused)
            {
                _txtEditText.Focus();
            }
            else
            {
                _txtEditNumber.Focus();
            }
        });
    }

    /// <summary>
    /// Same placement and colouring as EnterEditMode, but it keeps the box contents and selection
    /// as they are. It turns wrapping off and puts the caret at the end, so typed text appends.
    /// Tb_KeyUp calls it when a key arrives while the editor is closed.
    /// </summary>
    private void EnterEditModeNoSelect()
    {
        var pos = this.DrawingSymbol.AbsolutePosition;
        this._editArea.IsVisible = true;
        isEditModeIsOn = true;

        double widthRatio, heightRatio;

        // Same divisors as EnterEditMode: 2 centres the area on the symbol, and the two player
        // types shift it up and left.
        if (this.DrawingSymbol is PlayerWithJerseySymbol)
        {
            widthRatio = 1.7000000476837158d;
            heightRatio = 1.7000000476837158d;
        }
        else if (this.DrawingSymbol is PlayerWithNumberAndTextSymbol)
        {
            widthRatio = 1.85000002384186d;
            heightRatio = 1.7000000476837158d;
        }
        else
        {
            widthRatio = 2;
            heightRatio = 2;
        }
        Canvas.SetLeft(this._editArea, pos.X - this.DrawingSymbol.AbsoluteSize.X / widthRatio);
        Canvas.SetTop(this._editArea, pos.Y - this.DrawingSymbol.AbsoluteSize.Y / heightRatio);

        this._editArea.Width = double.IsInfinity(this.DrawingSymbol.AbsoluteSize.X) ? 0 : this.DrawingSymbol.AbsoluteSize.X;
        this._editArea.Height = this.DrawingSymbol.AbsoluteSize.Y;

        // The box font size follows the symbol's FontSize, which must be a double for this cast.
        this._txtEditText.FontSize = (double)this.DrawingSymbol.GetType().GetProperty("FontSize").GetValue(DrawingSymbol);

        var color = (SKColor)(DrawingSymbol.GetType().GetProperty("Color").GetValue(DrawingSymbol)) == new SKColor(255, 255, 255) ? SKColors.Black : SKColors.White;
        // As in EnterEditMode, this always yields the view model's SymbolColor, and the fill
        // colour below follows the same rule.
        var symbolColor = DrawingSymbol.ViewModel.SymbolColor != (SKColor)(DrawingSymbol.GetType().GetProperty("Color").GetValue(DrawingSymbol))
                     ? DrawingSymbol.ViewModel.SymbolColor
                     : (SKColor)(DrawingSymbol.GetType().GetProperty("Color").GetValue(DrawingSymbol));

        SKColor symbolFillColor;

        if (DrawingSymbol.GetType().GetProperty("FillColor") != null)
        {
            symbolFillColor = DrawingSymbol.ViewModel.SymbolFillColor != (SKColor)(DrawingSymbol.GetType().GetProperty("FillColor").GetValue(DrawingSymbol))
                                                ? DrawingSymbol.ViewModel.SymbolFillColor
                                                : (SKColor)(DrawingSymbol.GetType().GetProperty("FillColor").GetValue(DrawingSymbol));
        }
        else
        {
            symbolFillColor = symbolColor;
        }

        this._txtEditText.Foreground = new SolidColorBrush(Avalonia.Media.Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue));
        this._txtEditText.Background = new SolidColorBrush(Avalonia.Media.Color.FromArgb(120, symbolFillColor.Red, symbolFillColor.Green, symbolFillColor.Blue));

        this._txtEditText.CaretBrush = new SolidColorBrush(Avalonia.Media.Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue)); ;
        this._txtEditText.InvalidateArrange();
        this._txtEditText.InvalidateMeasure();
        this._txtEditText.InvalidateVisual();

        SelectedBackground = _txtEditText.Background;

        this._txtEditText.MinWidth = double.IsInfinity(this._editArea.Width) || double.IsNaN(this._editArea.Width) ? 0 : (this._editArea.Width / 1.3);
        this._txtEditText.MinHeight = double.IsInfinity(this._editArea.Height) || double.IsNaN(this._editArea.Height) ? 0 : (this._editArea.Height * 1.1);


        if (DrawingSymbol is PlayerWithNumberAndTextSymbol || DrawingSymbol is PlayerWithNumberAndTextWithoutTextBackgroundSymbol || DrawingSymbol is PlayerWithJerseyAndTextSymbol)
        {
            if (String.IsNullOrEmpty(_txtEditNumber.Text))
            {
                _txtEditNumber.Text = (string)this.DrawingSymbol.GetType().GetProperty("PlayerNumber").GetValue(DrawingSymbol);
            }

            this._txtEditNumber.FontSize = (double)this.DrawingSymbol.GetType().GetProperty("FontSize").GetValue(DrawingSymbol);
            this._txtEditNumber.Foreground = new SolidColorBrush(Avalonia.Media.Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue));
            this._txtEditNumber.Background = new SolidColorBrush(Avalonia.Media.Color.FromArgb(120, symbolColor.Red, symbolColor.Green, symbolColor.Blue));
            this._txtEditNumber.CaretBrush = new SolidColorBrush(Avalonia.Media.Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue));
            this._txtEditNumber.TextWrapping = TextWrapping.Wrap;

            this._txtEditText.CornerRadius = new CornerRadius(5);

            this._txtEditNumber.InvalidateArrange();
            this._txtEditNumber.InvalidateMeasure();
            this._txtEditNumber.InvalidateVisual();
        }

        if (DrawingSymbol is PlayerWithOnlyTextSymbol || DrawingSymbol is PlayerWithOnlyNumberSymbol ||
            DrawingSymbol is PlayerWithOnlyNumberWithinTriangleSymbol || DrawingSymbol is PlayerWithOnlyNumberWithinSquareSymbol ||
            DrawingSymbol is PlayerWithOnlyNumberAndCircleShineSymbol || DrawingSymbol is PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol ||
            DrawingSymbol is PlayerWithJerseySymbol || DrawingSymbol is PlayerCircleAnimationSymbol ||
            DrawingSymbol is PlayerWithOnlyNumberAndArrowSymbol || DrawingSymbol is PlayerWithSleevesSymbol)
        {
            this._txtEditText.CornerRadius = new CornerRadius(5);
        }

        // Unlike EnterEditMode, wrapping is turned off here, so the text stays on the lines the
        // user typed.
        _txtEditText.TextWrapping = TextWrapping.NoWrap;

        if (DrawingSymbol is PlayerWithNumberAndTextSymbol || DrawingSymbol is PlayerWithNumberAndTextWithoutTextBackgroundSymbol || DrawingSymbol is PlayerWithJerseyAndTextSymbol)
        {
            this._txtEditNumber.IsVisible = true;
        }
        else
        {
            this._txtEditNumber.IsVisible = false;
        }

        // After 10 ms the caret moves to the end of the focused box. The text box is chosen for
        // text symbols and text-only players or when it already has focus; otherwise the number
        // box is.
        Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
        {
            await Task.Delay(10);
            if (DrawingSymbol is TextSymbol || DrawingSymbol is PlayerWithOnlyTextSymbol || _txtEditText.IsFocused)
            {
                _txtEditText.Focus();
                _txtEditText.CaretIndex = _txtEditText.Text?.Length ?? 0;
            }
            else
            {
                _txtEditNumber.Focus();
                _txtEditNumber.CaretIndex = _txtEditNumber.Text?.Length ?? 0;
            }
        });
    }

    /// <summary>
    /// Hands drawing to Skia through a custom draw op covering this control's bounds.
    /// </summary>
    public override void Render(DrawingContext context)
    {
        context.Custom(new CustomDrawOp(Bounds, RenderToCanvas));
    }

    /// <summary>
    /// Draws the rotate handle (outside edit mode) and the handles for the selection lists, or for
    /// this control's own list when there is no selection. Outside television mode it also makes
    /// the strip visible and re-places it after each frame.
    /// </summary>
    private void RenderToCanvas(SKCanvas canvas)
    {
        if (DrawingSymbol is null)
            return;

        // The frame is painted in white at alpha 220.
        var fillColor = new SKColor(255, 255, 255);

        var fill = new SKPaint
        {
            IsAntialias = true,
            Color = fillColor.WithAlpha(220),
            Style = SKPaintStyle.Fill,
            StrokeWidth = 0
        };

        // The rotate handle is drawn only outside edit mode, rotated around the symbol centre by
        // the symbol's rotation.
        if (!isEditModeIsOn)
        {
            var center = DrawingSymbol.AbsolutePosition;
            var radius = (DrawingTarget as SKCanvasViewControl).GetRotateHandleRadius(DrawingSymbol);

            float angleDegrees = (float)DrawingSymbol.ViewModel.Rotation;

            canvas.Save();
            canvas.RotateDegrees(angleDegrees, center.X, center.Y);

            (DrawingTarget as SKCanvasViewControl).DrawRotateHandle(canvas, center, radius, rotationStartAngle, isHovered);

            canvas.Restore();
        }

        // Selection lists take priority. Without them, the symbol's own list is wrapped as a
        // single list. With neither, nothing is drawn.
        var editElementsList = EditElementsList != null && EditElementsList.Count > 0 ? EditElementsList :
                (this.EditElements == null ? new List<List<DrawingSymbolEditElement>>() :
                    new List<List<DrawingSymbolEditElement>> { this.EditElements });

        foreach (var editElement in editElementsList)
        {
            foreach (var point in editElement.ToList())
            {

                var _ = point.Position;

                // Apply rotation if needed
                bool needRotation = point.DrawingSymbol?.ViewModel.Rotation > 0;

                // Only positive rotation angles are applied. Each handle is rotated around its own
                // symbol's centre and restored after drawing.
                if (needRotation)
                {
                    canvas.Save();
                    canvas.RotateDegrees((float)point.DrawingSymbol.ViewModel.Rotation,
                        point.DrawingSymbol.AbsolutePosition.X,
                        point.DrawingSymbol.AbsolutePosition.Y);
                }

                // Shapes are computed from the symbol's current absolute position and size, scaled
                // by the inverse transform, not from the stored handle positions. Drawn handles
                // therefore follow the symbol even when the handle list has not been updated.
                var inverted = point.DrawingSymbol.TransformationMatrix.Invert();
                var scaledSize = new SKPoint(
                    point.DrawingSymbol.AbsoluteSize.X * inverted.ScaleX,
                    point.DrawingSymbol.AbsoluteSize.Y * inverted.ScaleY);

                // Dividing by 2 centres the frame on the symbol; the scale factors of 1 leave the
                // size as it is.
                float widthRatio = 2;
                float heightRatio = 2;

                float scaleX = 1f;
                float scaleY = 1f;

                // Draw the bounding box or corner handle
                if (point.EditIndex == 0)
                {
                    // Television mode draws neither the frame nor the corner squares.
                    if (point.DrawingSymbol != null && !CoachBoardViewModel.TelevisionMode)
                    {
                        // Draw symbol bounding box
                        canvas.DrawRect(
                            point.DrawingSymbol.AbsolutePosition.X - scaledSize.X / widthRatio,
                            point.DrawingSymbol.AbsolutePosition.Y - scaledSize.Y / heightRatio,
                            scaledSize.X * scaleX,
                            scaledSize.Y * scaleY,
                            fill
                        );
                    }
                }
                else
                {
                    // Create stroke and fill paints for corner handles
                    var strokePaint = new SKPaint
                    {
                        IsAntialias = true,
                        Color = new SKColor(255, 255, 255, 50),
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = 2
                    };

                    var fillPaint = new SKPaint
                    {
                        IsAntialias = true,
                        Color = new SKColor(255, 255, 255),
                        Style = SKPaintStyle.Fill,
                        StrokeWidth = 0
                    };

                    // Frame edges derived again for the corners. For example, centre (200,100)
                    // with scaled size 80 by 40 gives left 160, top 80, right 240 and bottom 120.
                    float left = point.DrawingSymbol.AbsolutePosition.X - scaledSize.X / widthRatio;
                    float top = point.DrawingSymbol.AbsolutePosition.Y - scaledSize.Y / heightRatio;
                    float width = scaledSize.X * scaleX;
                    float height = scaledSize.Y * scaleY;

                    float right = left + width;
                    float bottom = top + height;

                    // Indices 1 to 4 map to top-left, top-right, bottom-left and bottom-right. Any
                    // other index falls back to top-left.
                    SKPoint cornerCenter;
                    switch (point.EditIndex)
                    {
                        case 1:
                            cornerCenter = new SKPoint(left, top);
                            break;
                        case 2:
                            cornerCenter = new SKPoint(right, top);
                            break;
                        case 3:
                            cornerCenter = new SKPoint(left, bottom);
                            break;
                        case 4:
                            cornerCenter = new SKPoint(right, bottom);
                            break;
                        default:
                            cornerCenter = new SKPoint(left, top);
                            break;
                    }
                    float handleScale = 1f; // Change this to scale corner handles

                    // The drawn square has the handle's own Width and Height, centred on the
                    // corner.
                    float scaledWidth = point.Width * handleScale;
                    float scaledHeight = point.Height * handleScale;

                    var handleRect = new SKRect(
                        cornerCenter.X - scaledWidth / 2,
                        cornerCenter.Y - scaledHeight / 2,
                        cornerCenter.X + scaledWidth / 2,
                        cornerCenter.Y + scaledHeight / 2
                    );

                    // Draw corner handle
                    if (point.DrawingSymbol != null && !CoachBoardViewModel.TelevisionMode)
                    {
                        canvas.DrawRect(handleRect, strokePaint);
                        canvas.DrawRect(handleRect, fillPaint);
                    }
                }

                // Outside television mode, a short-delay callback is posted for every handle
                // drawn, each showing the strip again.
                if (!CoachBoardViewModel.TelevisionMode)
                {
                    Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
                    {
                        await Task.Delay(1);
                        _spGrids.IsVisible = true;
                    });
                }

                if (needRotation)
                    canvas.Restore();
            }
        }

        // Outside television mode the strip is re-placed after each frame, on the dispatcher.
        if (!CoachBoardViewModel.TelevisionMode)
        {
            UpdateButtonsPosition(DrawingSymbol.AbsolutePosition);
        }
    }

    /// <summary>
    /// Values at or below 1 on both axes are treated as already relative and stored as-is. A larger
    /// value on either axis is converted from absolute canvas coordinates.
    /// </summary>
    private void UpdateDrawingSymbolPosition(DrawingSymbol drawingSymbol, SKPoint absolutePosition)
    {
        // For example, (0.5,0.4) is stored as it is, while (250,100) is converted from canvas
        // coordinates.
        drawingSymbol.Position = (absolutePosition.X > 1 || absolutePosition.Y > 1)
                                    ? drawingSymbol.ConvertToRelativePoint(absolutePosition)
                                    : new SKPoint(absolutePosition.X, absolutePosition.Y);
    }


    /// <summary>
    /// Stores the size as relative, converting from absolute only when both axes exceed 1. For
    /// example, (300,0.8) is stored unchanged. This differs from position, where one axis above 1
    /// is enough.
    /// </summary>
    private void UpdateDrawingSymbolSize(DrawingSymbol drawingSymbol, SKPoint absoluteSize)
    {
        drawingSymbol.Size = (absoluteSize.X > 1 && absoluteSize.Y > 1)
                                ? drawingSymbol.ConvertToRelativePoint(new SKPoint(absoluteSize.X, absoluteSize.Y))
                                : new SKPoint(absoluteSize.X, absoluteSize.Y);
    }

    /// <summary>
    /// A drag counts as active only while a handle was hit at the press.
    /// </summary>
    public override bool IsPointerDragActive => SelectedEditElement is not null;

    public override ContextMenu SymbolContextMenu => contextMenu;
    /// <summary>
    /// Shows the in-canvas menu at a spot computed by the canvas control and sets which items are
    /// visible. Several selected symbols hide Edit and Pulsate. A single player symbol gets a Start
    /// or Stop Pulsate label. Group and Ungroup follow whether a group is active.
    /// </summary>
    public override void OpenSymbolContextMenu(double x, double y)
    {
        // The canvas control decides the final menu position from the press point and the two
        // spacing arguments.
        var position = (DrawingTarget as SKCanvasViewControl).SetContextMenuPosition(_contextMenu, (float)x, (float)y, 1.5, 12);

        Canvas.SetLeft(_contextMenu, position.X);
        Canvas.SetTop(_contextMenu, position.Y);
        _contextMenu.IsVisible = true;
        _copyMI.IsVisible = true;

        // With more than one symbol selected, the copy, delete and layer items stay but editing
        // and pulsating are hidden.
        if (SelectedDrawingSymbols.Count > 1)
        {
            _deleteMI.IsVisible = true;
            _pulsateMI.IsVisible = false;
            _editMI.IsVisible = false;
            _moveBehindMI.IsVisible = true;
            _moveToFrontMI.IsVisible = true;
            _moveForwardMI.IsVisible = true;
            _moveBackwardMI.IsVisible = true;
            _currentLayerMI.IsVisible = true;
        }
        else
        {
            // Pulsate is offered only when the last selected symbol is one of the player types.
            // With no selected symbol it is hidden.
            if (SelectedDrawingSymbols.LastOrDefault() is not null)
            {
                if (SelectedDrawingSymbols.LastOrDefault() is PlayerWithNumberAndTextSymbol ||
                SelectedDrawingSymbols.LastOrDefault() is PlayerWithNumberAndTextWithoutTextBackgroundSymbol ||
                SelectedDrawingSymbols.LastOrDefault() is PlayerWithOnlyNumberSymbol ||
                SelectedDrawingSymbols.LastOrDefault() is PlayerWithOnlyNumberWithinSquareSymbol ||
                SelectedDrawingSymbols.LastOrDefault() is PlayerWithOnlyNumberWithinTriangleSymbol ||
                SelectedDrawingSymbols.LastOrDefault() is PlayerWithJerseySymbol ||
                SelectedDrawingSymbols.LastOrDefault() is PlayerWithJerseyAndTextSymbol ||
                SelectedDrawingSymbols.LastOrDefault() is PlayerWithOnlyNumberAndCircleShineSymbol ||
                SelectedDrawingSymbols.LastOrDefault() is PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol ||
                SelectedDrawingSymbols.LastOrDefault() is PlayerCircleAnimationSymbol ||
                SelectedDrawingSymbols.LastOrDefault() is PlayerWithOnlyNumberAndArrowSymbol ||
                SelectedDrawingSymbols.LastOrDefault() is PlayerWithSleevesSymbol || SelectedDrawingSymbols.LastOrDefault() is PlayerWithOnlyTextSymbol)
                {
                    // An empty Pulsate value gives the Start label, anything else the Stop label.
                    // The web build uses fixed English text instead of a Labels lookup.
                    if (String.IsNullOrEmpty(Pulsate))
                    {
                        if (!_coachBoardViewModel.CommonViewModel.ApplicationTypeIsWeb)
                            _pulsateMI.Header = Labels.GetLabel("CoachBoard_MenuItem_StartPulsate");
                        else
                            _pulsateMI.Header = "Start Pulsate";
                    }
                    else
                    {
                        if (!_coachBoardViewModel.CommonViewModel.ApplicationTypeIsWeb)
                            _pulsateMI.Header = Labels.GetLabel("CoachBoard_MenuItem_StopPulsate");
                        else
                            _pulsateMI.Header = "Stop Pulsate";
                    }
                    _pulsateMI.IsVisible = true;
                }
                else
                {
                    _pulsateMI.IsVisible = false;
                }
            }
            else
            {
                _pulsateMI.IsVisible = false;
            }
            _editMI.IsVisible = true;
            _deleteMI.IsVisible = true;
            _moveBehindMI.IsVisible = true;
            _moveToFrontMI.IsVisible = true;
            _moveBackwardMI.IsVisible = true;
            _currentLayerMI.IsVisible = true;
            _moveForwardMI.IsVisible = true;
        }

        // Exactly one of Group and Ungroup is shown: Group when no group is active, Ungroup
        // otherwise.
        if (_coachBoardViewModel.CanvasViewControl.IsGroupActive == false)
        {
            _groupMI.IsVisible = true;
            _ungroupMI.IsVisible = false;
        }
        else
        {
            _ungroupMI.IsVisible = true;
            _groupMI.IsVisible = false;
        }
        // Focusing the menu lets keyboard input reach this control's KeyUp handler, where Escape
        // closes the menu.
        _contextMenu.Focus();
    }

    /// <summary>
    /// Drops every drag flag, the selected handle and the press snapshot, so later moves are
    /// ignored until the next press.
    /// </summary>
    public override void CancelPointerDrag()
    {
        isDragging = false;
        IsDragging = false;
        IsPointerPressed = false;
        SelectedEditElement = null;
        initialSymbolPositions.Clear();
    }

    /// <summary>
    /// Re-syncs every group's element list heads (center + 4 corners) to its
    /// symbol's current position. When rebuildOutlines is true,
    /// outline paths are also rebuilt.
    /// </summary>
    public override void SyncOverlayFromModel(bool rebuildOutlines)
    {
        foreach (var list in EditElementsList)
        {
            // Lists with fewer than five handles or no symbol are skipped because the update below
            // indexes handles 0 to 4.
            if (list.Count < 5) continue;
            var head = list[0];
            if (head.DrawingSymbol == null) continue;
            UpdateEditElementsPositions(list, head.DrawingSymbol.AbsolutePosition);
            if (rebuildOutlines)
            {
                // The handle list holds class references, so the outline set through the local
                // head is the one stored in the list.
                SetBoundingBoxOutlinePath(ref head, list);
            }
        }
        InvalidateVisual();
    }

    /// <summary>
    /// Moves all five handles to centre on the given point, keeping the frame's width and height.
    /// For example, centre (200,100) with 80 by 40 puts the corners at (160,80), (240,80),
    /// (160,120) and (240,120). Only an empty list is guarded; the list must have five elements.
    /// </summary>
    private void UpdateEditElementsPositions(List<DrawingSymbolEditElement> editElements, SKPoint center)
    {
        if (editElements is null || editElements.Count == 0)
            return;

        // The size comes from the frame handle, so corner positions follow the frame's last stored
        // width and height.
        var (width, height) = (editElements[0].Width, editElements[0].Height);

        editElements[0].Position = center;
        editElements[1].Position = new SKPoint(center.X - width / 2, center.Y - height / 2);
        editElements[2].Position = new SKPoint(center.X + width / 2, center.Y - height / 2);
        editElements[3].Position = new SKPoint(center.X - width / 2, center.Y + height / 2);
        editElements[4].Position = new SKPoint(center.X + width / 2, center.Y + height / 2);
    }
    /// <summary>
    /// Moves a dragged corner while keeping the aspect ratio, with the opposite corner
    /// (staticPoint) fixed. The two neighbouring corners are moved to keep the rectangle's sides
    /// aligned with that fixed corner.
    /// </summary>
    private void AspectRatioLockedMove(DrawingSymbolEditElement selectedPoint, DrawingSymbolEditElement neighbourUpDown, DrawingSymbolEditElement neighbourLeftRight, DrawingSymbolEditElement staticPoint, float aspectRatio)
    {
        var diffX = selectedPoint.Position.X - staticPoint.Position.X;
        var resAspectRatioY = Math.Abs(diffX / aspectRatio);

        var diffY = selectedPoint.Position.Y - staticPoint.Position.Y;
        var resAspectRatioX = Math.Abs(diffY * aspectRatio);

        // Each derived length takes the sign of the pointer's own offset on that axis, so the box
        // can also flip across the fixed corner.
        resAspectRatioY = diffY > 0 ? resAspectRatioY : -resAspectRatioY;
        resAspectRatioX = diffX > 0 ? resAspectRatioX : -resAspectRatioX;

        float resolvedX;
        float resolvedY;

        // The axis with the larger ratio-adjusted offset drives the size. For example, static
        // (100,100), ratio 2 and a drag to (180,120) give diffX 80 and diffY 20; 80×40 beats
        // 20×40, so the result is (80,40) and the corner lands at (180,140).
        if (Math.Abs(diffX * resAspectRatioY) > Math.Abs(diffY * resAspectRatioX))
        {
            resolvedX = diffX;
            resolvedY = resAspectRatioY;
        }
        else
        {
            resolvedX = resAspectRatioX;
            resolvedY = diffY;
        }

        // The neighbour sharing the fixed corner's X gets the new Y, and the neighbour sharing its
        // Y gets the new X, completing an 80 by 40 box in the example above.
        selectedPoint.Position = new SKPoint(staticPoint.Position.X + resolvedX, staticPoint.Position.Y + resolvedY);
        neighbourUpDown.Position = new SKPoint(staticPoint.Position.X, staticPoint.Position.Y + resolvedY);
        neighbourLeftRight.Position = new SKPoint(staticPoint.Position.X + resolvedX, staticPoint.Position.Y);
    }
    /// <summary>
    /// Applies a handle change to its symbol. A corner resizes with the aspect ratio locked, and
    /// the frame moves the corners by the centre's delta. The new centre and size are then computed
    /// from the corners and written to the symbol, the outline is rebuilt, and the parent is
    /// notified.
    /// </summary>
    public virtual void UpdatePosition(DrawingSymbolEditElement editelement)
    {
        var symbol = editelement.DrawingSymbol ?? DrawingSymbol;
        var aspectRatio = symbol.AspectRatio;

        // Uses the selection list whose frame belongs to the handle's symbol, falling back to this
        // control's own handles. The list needs five elements.
        var editElementList = EditElementsList.FirstOrDefault(list => list[0].DrawingSymbol == editelement.DrawingSymbol) ?? this.EditElements;
        var newUpLeftPoint = editElementList[1];
        var newUpRightPoint = editElementList[2];
        var newDownLeftPoint = editElementList[3];
        var newDownRightPoint = editElementList[4];

        // Corner 1 is fixed against 4, 2 against 3, 3 against 2, and 4 against 1: each drag keeps
        // the diagonally opposite corner fixed.
        switch (editelement.EditIndex)
        {
            case 1:
                {
                    AspectRatioLockedMove(newUpLeftPoint, newUpRightPoint, newDownLeftPoint, newDownRightPoint, aspectRatio);
                    break;
                }
            case 2:
                {
                    AspectRatioLockedMove(newUpRightPoint, newUpLeftPoint, newDownRightPoint, newDownLeftPoint, aspectRatio);
                    break;
                }
            case 3:
                {
                    AspectRatioLockedMove(newDownLeftPoint, newDownRightPoint, newUpLeftPoint, newUpRightPoint, aspectRatio);
                    break;
                }
            case 4:
                {
                    AspectRatioLockedMove(newDownRightPoint, newDownLeftPoint, newUpRightPoint, newUpLeftPoint, aspectRatio);
                    break;
                }
            case 0:
                {
                    // The centre case moves all four corners by the same delta from the previously
                    // recorded centre, and only when this control's own symbol has a positive
                    // size.
                    if (DrawingSymbol.Width > 0 && DrawingSymbol.Height > 0)
                    {
                        var diffPointPositions = new SKPoint(editelement.Position.X - previousEditElementPosition.X, editelement.Position.Y - previousEditElementPosition.Y);
                        newUpLeftPoint.Position = new SKPoint(newUpLeftPoint.Position.X + diffPointPositions.X, newUpLeftPoint.Position.Y + diffPointPositions.Y);
                        newUpRightPoint.Position = new SKPoint(newUpRightPoint.Position.X + diffPointPositions.X, newUpRightPoint.Position.Y + diffPointPositions.Y);
                        newDownLeftPoint.Position = new SKPoint(newDownLeftPoint.Position.X + diffPointPositions.X, newDownLeftPoint.Position.Y + diffPointPositions.Y);
                        newDownRightPoint.Position = new SKPoint(newDownRightPoint.Position.X + diffPointPositions.X, newDownRightPoint.Position.Y + diffPointPositions.Y);
                        previousEditElementPosition = editelement.Position;
                    }
                    break;
                }

        }
        // Centre and size are derived from the corners. For example, top-left (160,80), top-right
        // (240,80) and bottom-left (160,120) give centre (200,100) and size 80 by 40.
        var newPosition = new SKPoint((newUpLeftPoint.Position.X + newUpRightPoint.Position.X) / 2, (newUpLeftPoint.Position.Y + newDownLeftPoint.Position.Y) / 2);
        var newAbsoluteSize = new SKPoint(Math.Abs(newUpRightPoint.Position.X - newUpLeftPoint.Position.X), Math.Abs(newDownLeftPoint.Position.Y - newUpLeftPoint.Position.Y));
        // Size is written before position, each through the relative-versus-absolute rules above,
        // before the symbol is refreshed.
        UpdateDrawingSymbolSize(symbol, newAbsoluteSize);
        UpdateDrawingSymbolPosition(symbol, newPosition);
        symbol?.Refresh();
        var outlinePath = editElementList[0];
        if (outlinePath != null)
        {
            SetBoundingBoxOutlinePath(ref outlinePath, editElementList);
        }
        // A grouped symbol notifies its parent after its size or position changes.
        editelement.DrawingSymbol.ParentSymbol?.OnChildUpdated(editelement.DrawingSymbol);

        editElementList[0].Position = newPosition;

        // The frame handle takes the new size only for a symbol with positive relative width and
        // height. Otherwise it keeps its previous size but still moves to the new centre.
        if (symbol.Width > 0 && symbol.Height > 0)
        {
            editElementList[0].Width = newAbsoluteSize.X;
            editElementList[0].Height = newAbsoluteSize.Y;
        }
    }

    #endregion
}
