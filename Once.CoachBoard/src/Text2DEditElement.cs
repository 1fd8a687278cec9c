/*
 * Provides the on-canvas editing overlay for one text symbol: a wrapping TextBox with a font
 * picker, a strip with confirm and delete buttons, and a copy/layer context menu, all built in
 * code on a Canvas. The symbol-aware constructor builds the controls, attaches the symbol and view
 * model, wires the menu handlers and then runs EditElementSetup. EditElementSetup loads the
 * symbol's typeface, size and spacing, and only then sets _propReady, so later property changes
 * start repositioning the overlay. Pointer press, move and release drag the symbol, and a double
 * click reopens the text box. Typing, cut and paste resize the symbol through ModifySizeToContent,
 * while SetEditAreaPosition and SetButtonPosition keep the text box and buttons beside the
 * symbol's outline and inside the canvas.
 */
#pragma warning disable
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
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
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Skia;
using Avalonia.Styling;
using Avalonia.Threading;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Helper;
using Once.CoachBoard.UI.Views.CoachBoard;
using Once.VideoAnalyser.Localization;
using static Once.CoachBoard.Drawings.DrawingSymbols.TextSymbol;
using Cursor = Avalonia.Input.Cursor;

namespace Once.CoachBoard
{
    /// <summary>
    ///  The editable text
    /// </summary>
    public class Text2DEditElement : DrawingSymbolEditElement
    {
        #region Avalonia Properites
        /// <summary>
        /// Opacity choice as a string taken from OpacityOptions, e.g. "50". ChangeOpacity and
        /// OpacityConfirm_PointerPressed set it together with the symbol's Opacity.
        /// </summary>
        public static readonly StyledProperty<string> SelectedOpacityProperty =
            AvaloniaProperty.Register<Text2DEditElement, string>(
                nameof(SelectedOpacity),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// EditElementSetup fills this with the strings "0" to "100" in steps of 25.
        /// </summary>
        public static readonly StyledProperty<List<string>> OpacityOptionsProperty =
            AvaloniaProperty.Register<Text2DEditElement, List<string>>(
                nameof(OpacityOptions),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Items source of the font size submenu. Each string becomes a menu entry whose indicator
        /// is compared with SelectedFontSize.
        /// </summary>
        public static readonly StyledProperty<List<string>> FontSizesProperty =
            AvaloniaProperty.Register<Text2DEditElement, List<string>>(
                nameof(FontSizes),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Set from the symbol's background colour when the control is initialized, and from the
        /// text box background in EnterEditMode.
        /// </summary>
        public static readonly StyledProperty<IBrush> SelectedBackgroundProperty =
            AvaloniaProperty.Register<Text2DEditElement, IBrush>(
                nameof(SelectedBackground),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The default of 8 matches the smallest entry EditElementSetup puts into FontSizes. The
        /// font picker binds to this two-way, and once _propReady is set a change repositions the
        /// edit area and the buttons.
        /// </summary>
        public static readonly StyledProperty<int> SelectedFontSizeProperty =
          AvaloniaProperty.Register<Text2DEditElement, int>(
              nameof(SelectedFontSize),
              defaultValue: 8,
              defaultBindingMode: BindingMode.TwoWay
          );

        /// <summary>
        /// Two-way bound to the font picker. Once _propReady is set, a change resizes the symbol to
        /// its content, shows the edit area and repositions it.
        /// </summary>
        public static readonly StyledProperty<double> SelectedLineSpacingProperty =
        AvaloniaProperty.Register<Text2DEditElement, double>(
            nameof(SelectedLineSpacing),
            defaultValue: 0,
            defaultBindingMode: BindingMode.TwoWay
        );

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Text2DEditElement"/> class.
        /// </summary>
        public Text2DEditElement()
        {
            // Builds only the controls. No symbol or view model is attached and EditElementSetup
            // does not run, so _propReady stays false and property changes are ignored.
            BuildUi();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Text2DEditElement"/> class.
        /// </summary>
        /// <param name="drawingSymbol">The drawing symbol.</param>
        /// <param name="boardViewModel">The tactical board view model.</param>
        public Text2DEditElement(DrawingSymbol drawingSymbol, CoachBoardViewModel boardViewModel)
        {
            // BuildUi must run first, because the menu item properties used below return fields it
            // fills, and EditElementSetup reads the text box, picker and button controls.
            BuildUi();

            tacticalBoardViewModel = boardViewModel;
            // The drawing symbol must be a TextSymbol. Otherwise the cast yields null, and
            // EditElementSetup dereferences the result when it loads the typeface.
            DrawingSymbol = drawingSymbol as TextSymbol;
            if (tacticalBoardViewModel?.CanvasViewControl != null)
            {
                // Marks this symbol as the selected one on the canvas control, when the view model
                // exposes a canvas control.
                tacticalBoardViewModel.CanvasViewControl.SelectedSymbol = DrawingSymbol;
            }

            copyMI.PointerPressed += CopyMI_PointerPressed;
            moveToFrontMI.PointerPressed += MoveToFrontMI_PointerPressed;
            moveBehindMI.PointerPressed += MoveBehindMI_PointerPressed;
            moveForwardMI.PointerPressed += MoveForwardMI_PointerPressed;
            moveBackwardMI.PointerPressed += MoveBackwardMI_PointerPressed;
            // Runs last, so the symbol, the view model and all controls already exist when it
            // runs.
            EditElementSetup();

        }

        

        #endregion

        #region Control Construction

        /// <summary>
        /// Builds the whole visual tree in code. A Canvas becomes Content and holds three children:
        /// the edit grid (text box in row 0, font picker in row 1), a hidden container with the
        /// confirm and delete buttons, and a hidden copy/layer menu. Resources are merged first, so
        /// the FindResource calls for the button icons further down look them up in this element's
        /// dictionary.
        /// </summary>
        private void BuildUi()
        {
            Resources = new ResourceDictionary
            {
                MergedDictionaries =
                {
                    new ResourceDictionary
                    {
                        MergedDictionaries =
                        {
                            new ResourceInclude(new Uri("avares://Once.CoachBoard/UI/Resources/Common/CommonResources.axaml"))
                            {
                                Source = new Uri("avares://Once.CoachBoard/UI/Resources/Common/CommonResources.axaml")
                            }
                        }
                    }
                }
            };

            Styles.Add(new StyleInclude(new Uri("avares://Once.CoachBoard"))
            {
                Source = new Uri("avares://Once.CoachBoard/UI/Resources/Views/TacticalBoardViewStyles.axaml")
            });

            //Styling TextBox focuse state
            this.Styles.Add(new Style(x => x.OfType<TextBox>()
                .Class(":focus")
                .Template()
                .OfType<Border>()
                .Name("PART_BorderElement"))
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

            // The edit area, the button container and the context menu are placed on this canvas
            // with Canvas.SetLeft and Canvas.SetTop. The positioning methods treat these
            // coordinates as the same space as the symbol's outline bounds.
            var EditCanvas = new Canvas();
            _gridCanvas = EditCanvas;

            Content = EditCanvas;

            // The two star rows give the text box row 0 and the font picker row 1.
            var Editgrid = new Grid
            {
                RowDefinitions = new RowDefinitions("*,*")
            };
            ScrollViewer.SetHorizontalScrollBarVisibility(Editgrid, ScrollBarVisibility.Disabled);
            ScrollViewer.SetVerticalScrollBarVisibility(Editgrid, ScrollBarVisibility.Disabled);

            _editArea = Editgrid;

            var Innergrid = new Grid
            {
                Background = Brushes.Transparent
            };
            ScrollViewer.SetHorizontalScrollBarVisibility(Innergrid, ScrollBarVisibility.Disabled);
            ScrollViewer.SetVerticalScrollBarVisibility(Innergrid, ScrollBarVisibility.Disabled);

            Grid.SetRow(Innergrid, 0);

            // The text box starts as white text on black at font size 12. AcceptsReturn lets Enter
            // insert line breaks, which TxtEditText_TextChanged counts to shift the buttons.
            var tbText = new TextBox
            {
                CornerRadius = new CornerRadius(5),
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12,
                Foreground = Brushes.White,
                Background = Brushes.Black,
                CaretBrush = Brushes.White
            };
            ScrollViewer.SetHorizontalScrollBarVisibility(tbText, ScrollBarVisibility.Disabled);
            ScrollViewer.SetVerticalScrollBarVisibility(tbText, ScrollBarVisibility.Auto);

            // Prefer context menu
            _menuFontSize = BuildFontSizeMenuItem("menu");

            // The text box's own context menu holds the font size submenu, a separator, and cut,
            // copy and paste. These route to Mi_PointerPressed, ChangeFontSize and the clipboard
            // handlers.
            var contextMenu = new ContextMenu();
            contextMenu.Items.Add(_menuFontSize);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(BuildCutMenuItem());
            contextMenu.Items.Add(BuildCopyMenuItem());
            contextMenu.Items.Add(BuildPasteMenuItem());

            tbText.ContextMenu = contextMenu;
            _txtEditText = tbText;

            Innergrid.Children.Add(tbText);
            Editgrid.Children.Add(Innergrid);

            // The picker shares font size and line spacing with this element through the two
            // two-way bindings below, so a change made in the picker arrives in OnPropertyChanged.
            var fontPicker = new FontPickerControl
            {
                Background = Application.Current?.FindResource("OnceColor-Grey") as IBrush,
                Margin = new Thickness(0, 5, 0, 0),
                Foreground = Brushes.White,
                Opacity = 0.9
            };

            fontPicker.Bind(
                    FontPickerControl.SelectedFontSizeProperty,
                    new Binding(nameof(SelectedFontSize))
                    {
                        Source = this,
                        Mode = BindingMode.TwoWay
                    });
            fontPicker.Bind(
                    FontPickerControl.SelectedLineSpacingProperty,
                    new Binding(nameof(SelectedLineSpacing))
                    {
                        Source = this,
                        Mode = BindingMode.TwoWay
                    });

            _fontPicker = fontPicker;
            Grid.SetRow(fontPicker, 1);
            Editgrid.Children.Add(fontPicker);
            EditCanvas.Children.Add(Editgrid);

            // Stays hidden until EditElementSetup shows it. SetButtonPosition moves it with
            // Canvas.SetLeft and Canvas.SetTop.
            var container = new Grid
            {
                IsVisible = false
            };

            _btnContainer = container;

            var buttonPanel = new StackPanel
            {
                Background = Application.Current?.FindResource("OnceColor-GreyLightOpacity") as IBrush,
                Orientation = Orientation.Horizontal
            };

            var btngrid = new Grid();
            _buttonGrid = btngrid;

            var border = new Border
            {
                CornerRadius = new CornerRadius(5),
                Background = Application.Current?.FindResource("OnceColor-GreyInputBackground") as IBrush,
                Width = 36,
                Height = 36,
                Margin = new Thickness(5, 5, 0, 5)
            };

            // Confirm button. EditElementSetup attaches B_PointerPressed to it.
            var confirmButton = new ImageButtonControl
            {
                Margin = new Thickness(0, 5, 0, 5),
                Padding = new Thickness(2.5)
            };

            confirmButton.SetValue(ImageButtonControl.ImageProperty,
                    this.FindResource("icon-check-green"));

            confirmButton.SetValue(ImageButtonControl.HoverImageProperty,
                this.FindResource("icon-check-white"));
            _btnConfirm = confirmButton;

            border.Child = confirmButton;

            btngrid.Children.Add(border);

            buttonPanel.Children.Add(btngrid);

            var deleteButtonGrid = new Grid();
            _deleteButtonGrid = deleteButtonGrid;

            var deleteButtonBorder = new Border
            {
                CornerRadius = new CornerRadius(5),
                Background = Application.Current?.FindResource("OnceColor-GreyInputBackground") as IBrush,
                Width = 36,
                Height = 36,
                Margin = new Thickness(5, 5, 5, 5)
            };

            // Delete button. EditElementSetup attaches DeleteButton_PointerPressed to it.
            var deleteButton = new ImageButtonControl
            {
                Margin = new Thickness(0, 5, 0, 5),
                Padding = new Thickness(2.5)
            };

            deleteButton.SetValue(ImageButtonControl.ImageProperty,
                    this.FindResource("icon-delete-green"));

            deleteButton.SetValue(ImageButtonControl.HoverImageProperty,
                this.FindResource("icon-delete-grey"));
            _btnDelete = deleteButton;

            deleteButtonBorder.Child = deleteButton;

            deleteButtonGrid.Children.Add(deleteButtonBorder);

            buttonPanel.Children.Add(deleteButtonGrid);


            container.Children.Add(buttonPanel);

            EditCanvas.Children.Add(container);

            // This menu is separate from the text box's menu. It is a plain child of the canvas
            // and is not assigned to any ContextMenu property. It stays hidden until
            // OpenSymbolContextMenu places it and makes it visible.
            var ContextMenu = new ContextMenu
            {
                IsVisible = false
            };

            _contextMenu = ContextMenu;

            var copyMI = new MenuItem
            {
                FontSize = 16
            };
            // These headers bind by path against the inherited DataContext. The cut, copy and
            // paste items instead read Labels once, when they are built.
            copyMI.Bind(MenuItem.HeaderProperty, new Binding("CoachBoard_MenuItem_Copy"));
            _copyMI = copyMI;

            var layerMenuItem = new MenuItem
            {
                FontSize = 16
            };
            layerMenuItem.Bind(MenuItem.HeaderProperty, new Binding("CoachBoard_MenuItem_Layer"));

            // The layer items call the canvas control's reorder methods from PointerPressed
            // handlers, which the symbol-aware constructor wires.
            var menuItemMoveToFront = new MenuItem
            {
                Name = "moveToFrontMI",
                FontSize = 12
            };
            menuItemMoveToFront.Bind(MenuItem.HeaderProperty, new Binding("CoachBoard_MenuItem_MoveToFront"));
            _moveToFrontMI = menuItemMoveToFront;

            var menuItemMoveForward = new MenuItem
            {
                Name = "moveForwardMI",
                FontSize = 12
            };
            menuItemMoveForward.Bind(MenuItem.HeaderProperty, new Binding("CoachBoard_MenuItem_MoveForward"));
            _moveForwardMI = menuItemMoveForward;

            var menuItemMoveBackward = new MenuItem
            {
                Name = "moveBackwardMI",
                FontSize = 12
            };
            menuItemMoveBackward.Bind(MenuItem.HeaderProperty, new Binding("CoachBoard_MenuItem_MoveBackward"));
            _moveBackwardMI = menuItemMoveBackward;

            var menuItemMoveBehind = new MenuItem
            {
                Name = "moveBehindMI",
                FontSize = 12
            };
            menuItemMoveBehind.Bind(MenuItem.HeaderProperty, new Binding("CoachBoard_MenuItem_MoveBehind"));
            _moveBehindMI = menuItemMoveBehind;

            // Not hit-testable, so this item only displays its header and cannot be clicked.
            var currentLayerMenuItem = new MenuItem
            {
                Name = "currentLayerMI",
                FontSize = 12,
                IsHitTestVisible = false,
                Foreground = Brushes.White
            };
            currentLayerMenuItem.Bind(MenuItem.HeaderProperty, new Binding("CoachBoard_MenuItem_CurrentLayer"));
            _currentLayerMI = currentLayerMenuItem;


            layerMenuItem.Items.Add(menuItemMoveToFront);
            layerMenuItem.Items.Add(menuItemMoveForward);
            layerMenuItem.Items.Add(menuItemMoveBackward);
            layerMenuItem.Items.Add(menuItemMoveBehind);
            layerMenuItem.Items.Add(currentLayerMenuItem);

            ContextMenu.Items.Add(copyMI);
            ContextMenu.Items.Add(layerMenuItem);
            
            EditCanvas.Children.Add(ContextMenu);
        }

        /// <summary>
        /// Buils the font item size menu.
        /// </summary>
        /// <param name="name">Name of the menu item.</param>
        /// <returns></returns>
        private MenuItem BuildFontSizeMenuItem(string name)
        {
            // Creates the font size submenu, whose entries come from FontSizes. Each generated
            // entry has a header grid that calls Mi_PointerPressed and a 20×20 indicator.
            // Recycling is turned off, so every entry keeps its own handler and binding.
            var mi = new MenuItem { Name = name, FontSize = 16 };
            mi.Bind(MenuItem.HeaderProperty, new Binding("TextEditElement_MenuItem_FontSize"));
            mi.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(FontSizes)) { Source = this });

            mi.ItemTemplate = new FuncDataTemplate<string>((fontSize, _) =>
            {
                var innerMenuItem = new MenuItem();
                // A transparent background makes the whole header area hit-testable, not only the
                // text glyphs.
                var grid = new Grid { Background = Brushes.Transparent };
                grid.PointerPressed += Mi_PointerPressed;

                var innerText = new TextBlock { Text = fontSize };

                grid.Children.Add(innerText);
                innerMenuItem.Header = grid;

                var indicator = new Grid();
                indicator.IsVisible = true;
                indicator.Width = 20;
                indicator.Height = 20;

                // The indicator turns green when SelectedFontSize matches this entry's string and
                // white otherwise. For example, with SelectedFontSize 14 only the "14" entry is
                // green.
                indicator.Bind(Panel.BackgroundProperty,
                    new Binding(nameof(SelectedFontSize))
                    {
                        Source = this,
                        Converter = SelectedFontSizeToBrushConverter,
                        ConverterParameter = fontSize
                    });

                innerMenuItem.Icon = indicator;

                return innerMenuItem;
            }, supportsRecycling: false);

            return mi;
        }

        /// <summary>
        /// The cut, copy and paste items read their headers from Labels once, at build time, and
        /// route Click to the clipboard handlers.
        /// </summary>
        private MenuItem BuildCutMenuItem()
        {
            var mi = new MenuItem
            {
                FontSize = 16,
                Header = Labels.GetLabel("TextEditElement_MenuItem_Cut")
            };
            mi.Click += CutText;
            return mi;
        }

        private MenuItem BuildCopyMenuItem()
        {
            var mi = new MenuItem
            {
                FontSize = 16,
                Header = Labels.GetLabel("TextEditElement_MenuItem_Copy")
            };
            mi.Click += CopyText;
            return mi;
        }

        private MenuItem BuildPasteMenuItem()
        {
            var mi = new MenuItem
            {
                FontSize = 16,
                Header = Labels.GetLabel("TextEditElement_MenuItem_Paste")
            };
            mi.Click += PasteText;
            return mi;
        }

        #endregion

        #region Avalonia Properties

        public List<string> OpacityOptions
        {
            get => GetValue(OpacityOptionsProperty);
            set => SetValue(OpacityOptionsProperty, value);
        }

        public string SelectedOpacity
        {
            get { return GetValue(SelectedOpacityProperty); }
            set { SetValue(SelectedOpacityProperty, value); }
        }

        public List<string> FontSizes
        {
            get => GetValue(FontSizesProperty);
            set => SetValue(FontSizesProperty, value);
        }

        public IBrush SelectedBackground
        {
            get => GetValue(SelectedBackgroundProperty);
            set => SetValue(SelectedBackgroundProperty, value);
        }

        public int SelectedFontSize
        {
            get { return GetValue(SelectedFontSizeProperty); }
            set { SetValue(SelectedFontSizeProperty, value); }
        }
        public double SelectedLineSpacing
        {
            get => GetValue(SelectedLineSpacingProperty);
            set => SetValue(SelectedLineSpacingProperty, value);
        }

        public string DefaultText
        {
            get { return ""; }
        }

        #endregion

        #region Private Methods

        #region Event Functions

        /// <summary>
        /// Event handler for moving the symbol to the back.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PointerPressedEventArgs"/> instance containing the event data.</param>
        private void MoveBackwardMI_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Reordering is done by the canvas control. Nothing happens when the drawing target is
            // any other kind of control.
            if (DrawingTarget is SKCanvasViewControl svc)
                svc.MoveBackward();
        }

        /// <summary>
        /// Event handler for moving the symbol forward.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PointerPressedEventArgs"/> instance containing the event data.</param>
        private void MoveForwardMI_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (DrawingTarget is SKCanvasViewControl svc)
                svc.MoveForward();
        }

        /// <summary>
        /// Event handler for moving the symbol behind.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PointerPressedEventArgs"/> instance containing the event data.</param>
        private void MoveBehindMI_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (DrawingTarget is SKCanvasViewControl svc)
                svc.MoveBehind();
        }

        /// <summary>
        /// Event handler for moving the symbol to the front.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PointerPressedEventArgs"/> instance containing the event data.</param>
        private void MoveToFrontMI_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (DrawingTarget is SKCanvasViewControl svc)
                svc.MoveToFront();
        }

        /// <summary>
        /// Copies through the view model's command and hides the menu. It then tears down the
        /// overlay in a block posted to the UI thread that waits 50 ms: edit elements are cleared,
        /// both button grids are hidden and the selection is dropped. The view model must have been
        /// supplied to the constructor.
        /// </summary>
        private void CopyMI_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Marked handled so routed handlers that skip handled events do not also process this
            // press.
            e.Handled = true;
            tacticalBoardViewModel!.CopySelectedSymbolsCommand.Execute(null);

            contextMenu!.IsVisible = false;

            Dispatcher.UIThread.Post(async () =>
            {
                await Task.Delay(50);    
                (DrawingTarget as SKCanvasViewControl)?.ClearEditElements();
                buttonGrid.IsVisible = false;
                deleteButtonGrid.IsVisible = false;

                DrawingTarget.SetSelectedDrawingSymbol(null);
            });
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            // Changes made before EditElementSetup sets the flag, including the initial values it
            // copies from the symbol, are ignored here. This keeps them from triggering any
            // repositioning.
            if (!_propReady) return;

            if (change.Property == SelectedFontSizeProperty)
            {
                OnSelectedFontSizePropertyChanged(change);
            }
            else if (change.Property == SelectedLineSpacingProperty)
            {
                OnSelectedLineSpacingPropertyChanged(change);
            }
        }


        /// <summary>
        /// Edit element reseter.
        /// </summary>
        protected virtual void EditElementSetup()
        {
            // Copies the symbol's font settings into the element, then sets _propReady, wires the
            // buttons and menus, and fills the size and opacity lists. Finally it hides the edit
            // area, shows the button strip and positions both. The order matters:
            // SelectedLineSpacing and SelectedFontSize are assigned while _propReady is still
            // false, so they do not run the repositioning handlers.
            LayoutUpdated += OnLayoutUpdated;
            typeface = FontHelper.LoadSKTypeface(((TextSymbol)DrawingSymbol).FontFamilyName, ((TextSymbol)DrawingSymbol).IsBold, ((TextSymbol)DrawingSymbol).IsItalic);

            SelectedLineSpacing = ((TextSymbol)DrawingSymbol).LineSpacing;
            // The symbol's FontSize is formatted and parsed back, so it must print as a whole
            // number. For example, 12 becomes "12" and then 12.
            SelectedFontSize = int.Parse(((TextSymbol)DrawingSymbol).FontSize.ToString());
            // For a symbol with empty text this resets the picker's line spacing to 1, still
            // before _propReady is set.
            SetTextSize();
            _propReady = true;

            if (btnConfirm != null) btnConfirm.PointerPressed += B_PointerPressed;
            if (btnDelete != null) btnDelete.PointerPressed += DeleteButton_PointerPressed;

            // Sizes offered by the text box's font size submenu. Its indicators highlight the
            // entry equal to SelectedFontSize.
            List<string> sizes = new List<string>
            {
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
            };
            FontSizes = sizes;

            OpacityOptions = new List<string>
            {
                "0",
                "25",
                "50",
                "75",
                "100"
            };

            // ChangeFontSize receives the submenu as sender and reads its SelectedItem.
            _menuFontSize.Click +=
                ChangeFontSize;

            // The initialized handler copies the symbol's values again and opens editing at once
            // when the symbol has no text.
            Initialized += TextEditElement_Initialized;

            if (txtEditText != null)
            {
                // Text direction follows the current culture, for example right-to-left when its
                // TextInfo reports IsRightToLeft.
                txtEditText.FlowDirection = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                txtEditText.TextChanged += TxtEditText_TextChanged;
            }

            if (_fontPicker != null)
            {
                _fontPicker.DrawingSymbol = (TextSymbol)DrawingSymbol;
            }

            // The overlay starts with only the button strip visible. The text box appears on a
            // double click, when its text changes, or at once for empty text through the
            // initialized handler.
            if (EditArea != null && buttonGrid != null && deleteButtonGrid != null)
            {
                EditArea.IsVisible = false;
                btnContainer!.IsVisible = true;
            }

            // The edit area is positioned first because SetButtonPosition uses the edit area's
            // bounds while it is visible, and the symbol's outline otherwise.
            SetEditAreaPosition();
            SetButtonPosition();
        }

        /// <summary>
        /// Changes opacity.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        protected virtual void ChangeOpacity(object sender, RoutedEventArgs e)
        {
            // Takes the chosen string from the sender's SelectedItem. The symbol receives that
            // number as it stands, so "75" sets Opacity to 75. For a non-text symbol only
            // SelectedOpacity is updated.
            SelectedOpacity = ((SelectingItemsControl)sender).SelectedItem.ToString();
            if (DrawingSymbol is not TextSymbol ts) return;
            ts.Opacity = Convert.ToDouble(((SelectingItemsControl)sender).SelectedItem);
        }

        /// <summary>
        /// Event handler recives the clicked button, and sets the opacity to the 
        /// approriate value.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PointerPressedEventArgs"/> instance containing the event data.</param>
        protected virtual void OpacityConfirm_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // The pressed control's DataContext must be one of the opacity strings. It is parsed
            // as an integer, for example "25" gives 25.
            SelectedOpacity = (sender as Control).DataContext as String;
            if (DrawingSymbol is not TextSymbol ts) return;
            ts.Opacity = Int32.Parse((sender as Control).DataContext as String);
        }

        /// <summary>
        /// Event handler for the delete button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PointerPressedEventArgs"/> instance containing the event data.</param>
        private void DeleteButton_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Deletes through the view model's command, then finishes the canvas control's current
            // drawing tool if there is one. DrawingTarget must be an SKCanvasViewControl, because
            // the cast is not checked.
            e.Handled = true;
            TacticalBoardViewModel!.DeleteSymbolCommand.Execute(null);

            var currentDT = ((SKCanvasViewControl)DrawingTarget!).CurrentDrawingTool;
            currentDT?.Finish();
        }

        /// <summary>
        /// Sets the edit area position.
        /// </summary>
        protected virtual void SetEditAreaPosition()
        {
            // Places the text box and font picker 15 units below the left edge of the symbol's
            // outline. It moves them when the outline leaves the canvas, or when the edit area
            // plus the buttons would pass the bottom edge, and then clamps them inside the canvas.
            // Nothing happens without an outline path. Sizes come from Bounds of the last layout
            // pass, so an edit area that has not been measured yet counts as 0 by 0.
            SKPoint absolutePosition = SKPoint.Empty;

            if (DrawingSymbol != null && ((TextSymbol)DrawingSymbol).OutlinePath != null)
            {
                double padding = 15;

                SKPoint symbolCanvasSize = DrawingSymbol.CanvasSize;
                if (symbolCanvasSize.X > 0 && symbolCanvasSize.Y > 0)
                {
                    // Caps the edit area at the canvas width. The text box is capped at the canvas
                    // height left over after the font picker and its top margin, but never below
                    // its MinHeight. Example: canvas height 600, picker 40 high with a top margin
                    // of 5, gives a MaxHeight of 555.
                    EditArea.MaxWidth = symbolCanvasSize.X;
                    txtEditText.MaxHeight = Math.Max(txtEditText.MinHeight, symbolCanvasSize.Y - fontPicker.Bounds.Height - fontPicker.Margin.Top);
                }

                var outlineRect = ((TextSymbol)DrawingSymbol).OutlinePath.Bounds;

                absolutePosition = new SKPoint(outlineRect.Left, outlineRect.Bottom + (float)padding);

                // Each branch below overrides earlier ones on the same axis, so a bottom overflow
                // wins over the Top<0 case and moves the area above the outline. Example on an
                // 800×600 canvas: outline 100,500 to 300,540, edit area 250×120, buttons 46 high.
                // Since 540+46+120 = 706 > 600, Y becomes 500−46−120 = 334 and X stays 100.
                if (outlineRect.Top < 0 ||
                    outlineRect.Right > DrawingSymbol.CanvasSize.X ||
                    outlineRect.Left < 0 ||
                    outlineRect.Bottom + btnContainer.Bounds.Height + EditArea.Bounds.Height > DrawingSymbol.CanvasSize.Y)
                {
                    if (outlineRect.Top < 0)
                    {
                        absolutePosition.Y = outlineRect.Bottom + (float)padding;
                    }
                    if (outlineRect.Left < 0)
                    {
                        // Aligns the edit area's right edge with the outline's right edge.
                        absolutePosition.X = outlineRect.Right - (float)EditArea.Bounds.Width;
                    }
                    if (outlineRect.Right > DrawingSymbol.CanvasSize.X)
                    {
                        // Leaves a 10 unit gap from the canvas's right edge.
                        absolutePosition.X = DrawingSymbol.CanvasSize.X - (float)EditArea.Bounds.Width - 10f;
                    }
                    if (outlineRect.Bottom + EditArea.Bounds.Height + btnContainer.Bounds.Height > DrawingSymbol.CanvasSize.Y)
                    {
                        absolutePosition.Y = outlineRect.Top - (float)btnContainer.Bounds.Height - (float)EditArea.Bounds.Height;
                    }
                }

                // The upper bounds fall back to 0 when the area is wider or taller than the
                // canvas, which pins it to the top or left. In the example above, Y = 334 lies
                // within 0..480 and is kept.
                float clampedX = Math.Clamp(Math.Max(0f, absolutePosition.X), 0f, Math.Max(0f, DrawingSymbol.CanvasSize.X - (float)EditArea.Bounds.Width));
                float clampedY = Math.Clamp(Math.Max(0f, absolutePosition.Y), 0f, Math.Max(0f, DrawingSymbol.CanvasSize.Y - (float)EditArea.Bounds.Height));
                Canvas.SetLeft(EditArea, clampedX);
                Canvas.SetTop(EditArea, clampedY);
            }
        }

        /// <summary>
        /// Sets the button position.
        /// </summary>
        /// <param name="bottomOffset">The bottom offset.</param>
        protected virtual void SetButtonPosition(double? bottomOffset = null)
        {
            // Anchors the button strip under a reference rectangle: the edit area's bounds while
            // it is visible, otherwise the symbol's outline. bottomOffset moves the strip further
            // down, or up when negative, as TxtEditText_TextChanged does when a line is added or
            // removed. An all-zero rectangle is taken as not yet laid out and leaves the strip
            // where it is.
            bottomOffset ??= 0;

            // Requires a TextSymbol with an outline path, since both are dereferenced before any
            // check.
            SKRect outlineRect = ((TextSymbol)DrawingSymbol!).OutlinePath.Bounds;

            if (EditArea != null && EditArea.IsVisible)
            {
                outlineRect = EditArea.Bounds.ToSKRect();
            }

            if (outlineRect.Right == 0 && outlineRect.Left == 0 && outlineRect.Top == 0 && outlineRect.Bottom == 0)
            {
                return;
            }

            SKPoint absolutePosition = new SKPoint(outlineRect.Left, outlineRect.Bottom + (float)bottomOffset.Value);

            if (btnContainer != null)
            {
                // Follows the same idea as SetEditAreaPosition but counts only the strip's own
                // height. The clamp below runs only when one of these conditions holds; otherwise
                // the default position is used unchanged.
                if (outlineRect.Top < 0 ||
                            outlineRect.Right > DrawingSymbol.CanvasSize.X ||
                            outlineRect.Left < 0 ||
                            outlineRect.Bottom + btnContainer.Bounds.Height > DrawingSymbol.CanvasSize.Y)
                {
                    if (outlineRect.Top < 0)
                    {
                        absolutePosition.Y = outlineRect.Bottom + 10;
                    }
                    if (outlineRect.Left < 0)
                    {
                        absolutePosition.X = outlineRect.Right - (float)btnContainer.Bounds.Width;
                    }
                    if (outlineRect.Right > DrawingSymbol.CanvasSize.X)
                    {
                        absolutePosition.X = outlineRect.Left + (float)btnContainer.Bounds.Width;
                    }
                    if (outlineRect.Bottom + btnContainer.Bounds.Height > DrawingSymbol.CanvasSize.Y)
                    {
                        // When the strip would pass the canvas bottom it sits directly above the
                        // reference rectangle. For example, a top of 500 with a strip 46 high
                        // gives Y 454.
                        absolutePosition.Y = outlineRect.Top - (float)btnContainer.Bounds.Height;
                    }

                    // Clamp X and Y to canvas bounds to prevent off-screen positioning
                    // Ensures the button is always visible even with extreme values (e.g. Left orientation edge case)
                    float clampedX = Math.Clamp(absolutePosition.X, 0f, Math.Max(0, DrawingSymbol.CanvasSize.X - (float)btnContainer.Bounds.Width));
                    float clampedY = Math.Clamp(absolutePosition.Y, 0f, Math.Max(0, DrawingSymbol.CanvasSize.Y - (float)btnContainer.Bounds.Height));
                    Canvas.SetLeft(btnContainer, clampedX);
                    Canvas.SetTop(btnContainer, clampedY);
                }
                else
                {
                    Canvas.SetLeft(btnContainer, absolutePosition.X);
                    Canvas.SetTop(btnContainer, absolutePosition.Y);
                }
            }
        }


        /// <summary>
        /// Event handler for the menu item font size menu item.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PointerPressedEventArgs"/> instance containing the event data.</param>
        protected void Mi_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // The sender is the header grid of a generated submenu entry, and its DataContext is
            // that entry's size string, for example "24" gives 24. The value goes to
            // SelectedFontSize, the symbol and the text box, and then the canvas is asked to
            // redraw.
            SelectedFontSize = int.Parse((sender as Control).DataContext as String);

            if (DrawingSymbol is TextSymbol ts)
                ts.FontSize = int.Parse((sender as Control).DataContext as String);

            if (EditArea != null && txtEditText != null)
                txtEditText.FontSize = ((TextSymbol)DrawingSymbol).FontSize;

            tacticalBoardViewModel?.CanvasViewControl?.RequestRedraw();
        }

        /// <summary>
        /// Event handler for the initialization of the text edit element.
        /// Sets the selected font size, background, opacity and line spacing based on the drawing symbol's properties.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        protected virtual void TextEditElement_Initialized(Object? sender, EventArgs e)
        {
            // Refreshes font size, background, opacity and line spacing from the symbol. When the
            // symbol's text is null or empty, editing opens right away with selectText set to
            // true.
            SelectedFontSize = int.Parse(((TextSymbol)DrawingSymbol!).FontSize.ToString());

            SelectedBackground = GetBackgroundColor();

            SelectedOpacity = ((TextSymbol)DrawingSymbol!).Opacity.ToString();

            SelectedLineSpacing = ((TextSymbol)DrawingSymbol).LineSpacing;

            if (String.IsNullOrEmpty(((TextSymbol)DrawingSymbol).Text))
            {
                if (EditArea != null)
                {
                    EnterEditMode(selectText: true);
                }
            }
        }

        /// <summary>
        /// Sets the text size.
        /// </summary>
        protected virtual void SetTextSize()
        {
            // Acts only for a symbol with empty text. It resets the picker's line spacing to 1,
            // and the two-way binding carries that back to SelectedLineSpacing.
            if (DrawingSymbol != null && EditArea != null && String.IsNullOrEmpty(((TextSymbol)DrawingSymbol).Text))
            {
                _fontPicker.SelectedLineSpacing = 1;
                System.Diagnostics.Trace.WriteLine("Text size set");
            }
        }

        /// <summary>
        /// Changes the font size.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        protected virtual void ChangeFontSize(object sender, RoutedEventArgs e)
        {
            // Handles Click on the font size submenu and takes the size from its SelectedItem
            // string. SelectedFontSize, the symbol and the picker are updated before the symbol is
            // resized with a right padding of 16 and the canvas is redrawn.
            SelectedFontSize = int.Parse(((SelectingItemsControl)sender).SelectedItem.ToString());
            ((TextSymbol)DrawingSymbol).FontSize = Convert.ToDouble(((SelectingItemsControl)sender).SelectedItem);
            _fontPicker.SelectedFontSize = (int)((TextSymbol)DrawingSymbol).FontSize;
            ModifySizeToContent(16);

            TacticalBoardViewModel?.CanvasViewControl?.RequestRedraw();
        }

        /// <summary>
        /// Copies the text.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        protected virtual void CopyText(object sender, RoutedEventArgs e)
        {
            // Copies only a non-empty selection. The clipboard write is started without being
            // awaited, so the handler returns at once.
            if (EditArea != null && DrawingSymbol is TextBaseSymbol && txtEditText != null && !String.IsNullOrEmpty(txtEditText.SelectedText))
            {
                IClipboard? clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
                if (clipboard == null) return;

                _ = clipboard.SetTextAsync(txtEditText.SelectedText).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Pastes the text.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        protected virtual async void PasteText(object sender, RoutedEventArgs e)
        {
            // Replaces the selection with the clipboard text, or inserts it at the caret when
            // nothing is selected, and then resizes the symbol. Any exception, including one from
            // the clipboard, is logged rather than rethrown, since an async void handler has no
            // caller to pass it to.
            try
            {
                var top = TopLevel.GetTopLevel(this);
                if (top?.Clipboard == null) return;

                string? text = await top.Clipboard.TryGetTextAsync();
                if (string.IsNullOrEmpty(text) || EditArea == null ||
                    DrawingSymbol is not TextBaseSymbol || txtEditText == null)
                    return;

                var tb = txtEditText;
                // SelectionStart can come after SelectionEnd for a backward selection, so the
                // range is normalised. Example: text "Hello world" with selection 11 to 6 gives
                // start 6 and length 5; pasting "team" yields "Hello team" with the caret at 10.
                int start = Math.Min(tb.SelectionStart, tb.SelectionEnd);
                int length = Math.Max(tb.SelectionStart, tb.SelectionEnd) - start;

                string currentText = tb.Text ?? string.Empty;
                tb.Text = currentText.Remove(start, length).Insert(start, text);
                tb.CaretIndex = start + text.Length;

                // With no padding argument, the width gains four times the font size.
                ModifySizeToContent();
            }
            catch (Exception ex)
            {
                // Handle unexpected errors gracefully
                CoachBoardLog.TryLogToRemote("CoachBoard.PasteText.Error", ex.ToString());
            }
        }


        /// <summary>
        /// Cuts the text.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        protected virtual async void CutText(object? sender, RoutedEventArgs e)
        {
            // The selection is written to the clipboard first and removed from the text box only
            // after that write completes. A failed write therefore leaves the text in place, and
            // the error is logged.
            try
            {
                if (EditArea != null && DrawingSymbol is TextBaseSymbol && txtEditText is TextBox tb && !string.IsNullOrEmpty(tb.SelectedText))
                {
                    IClipboard? clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
                    if (clipboard == null) return;

                    await clipboard.SetTextAsync(tb.SelectedText);
                    tb.SelectedText = "";
                    ModifySizeToContent();
                }
            }
            catch (Exception ex)
            {
                // Handle unexpected errors gracefully
                CoachBoardLog.TryLogToRemote("CoachBoard.CutText.Error", ex.ToString());
            }
        }

        #endregion
        #region Propert changed Event Handling
        /// <summary>
        /// Called when the selected font size property has changed.
        /// </summary>
        /// <param name="e">The event arguments containing information about the property change.</param>
        protected void OnSelectedFontSizePropertyChanged(AvaloniaPropertyChangedEventArgs e)
        {
            // Reacts only to changes raised on this instance. The new size itself is applied by
            // ChangeFontSize or Mi_PointerPressed; this handler only moves the edit area and
            // buttons to fit.
            var sender = e.Sender as Text2DEditElement;
            if (sender == this)
            {
                SetEditAreaPosition();
                SetButtonPosition();
            }
        }

        private void OnSelectedLineSpacingPropertyChanged(AvaloniaPropertyChangedEventArgs e)
        {
            var sender = e.Sender as Text2DEditElement;
            if (sender == this)
            {
                // A spacing change from the picker resizes the symbol with a right padding of 16
                // and also reveals the edit area if it was hidden.
                ModifySizeToContent(16);
                if (!EditArea.IsVisible) EditArea.IsVisible = true;

                SetEditAreaPosition();
                SetButtonPosition();
            }
        }

        /// <summary>
        /// Public wrappers that let other classes run the protected resize and positioning methods.
        /// </summary>
        public void GetModifySizeToContent(double? rightPadding= null)
        {
            ModifySizeToContent(rightPadding);
        }

        public void GetEditAreaPosition()
        {
            SetEditAreaPosition();
        }

        public void GetButtonPosition()
        {
            SetButtonPosition();
        }

        #endregion
        protected virtual void B_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Confirm button. The sidebar calls and Handled below run at once, while the commit is
            // posted to the UI thread and runs after 100 ms. If the edit area is visible, the
            // box's text is written to the symbol, the symbol is resized, the area hidden and the
            // view model notified of a committed change. In either case edit mode ends, the
            // toolbar returns to Selection and the symbol is deselected.
            Dispatcher.UIThread.Post(async () =>
            {
                await Task.Delay(100);
                if (EditArea != null && DrawingSymbol is TextSymbol && txtEditText is TextBox tb)
                {
                    if (EditArea.IsVisible)
                    {
                        ((TextSymbol)DrawingSymbol!).Text = tb.Text;
                        ModifySizeToContent(16);
                        EditArea.IsVisible = false;
                        TacticalBoardViewModel?.NotifyCommittedMutation();
                    }
                    // Leaving edit mode while the button strip is still visible raises
                    // OnExitEditModeEventHandler through the IsInEditMode setter.
                    IsInEditMode = false;
                    DrawingTarget!.SetToolbarTool("Selection");
                    DrawingTarget!.SetSelectedDrawingSymbol(null);
                    TacticalBoardViewModel?.ToggleDrawingToolCommand.Execute("Selection");
                }
            });
            TacticalBoardViewModel?.CoachBoardView?.SetSidebarContext(CoachBoardViewModel.SidebarContextType.Selection, clearSelection: false, revealSidebar: false);
            TacticalBoardViewModel?.CoachBoardView?.AutoCloseSidebar();
            e.Handled = true;
        }

        #endregion

        #region API
        protected virtual SKPoint PointerPosition
        {
            // Moves the symbol to a new absolute top-left during a drag, and only when a current
            // edit element was chosen on press. X is kept at 0 or more. Y is kept between 0 and
            // the canvas height minus the text's drawn height at that X; with no known canvas
            // height, only the 0 floor applies. Example: canvas height 600, drawn height 80,
            // requested Y 550 gives Y 520.
            set
            {
                if (CurrentSymbol != null)
                {
                    //Constrain both the left and the top edge inside the canvas — clamping only the right/bottom still let the title drag off above/left.
                    float minX = Math.Max(0f, value.X);
                    float canvasH = DrawingSymbol.CanvasSize.Y;
                    float maxTop = canvasH > 0 ? Math.Min(value.Y, canvasH - DrawnHeightAt(minX)) : value.Y;
                    value = new SKPoint(minX, Math.Max(0f, maxTop));
                    // deltaPosition is measured from the pointer location stored on press, and
                    // UpdatePosition adds it to the edit element.
                    deltaPosition = value - pointerPosition;
                    CurrentSymbol.SetAbsolutePosition(value);

                    // The symbol's size and its stored relative position are updated here only
                    // while the text box is hidden or the text is empty.
                    if (!EditArea.IsVisible || String.IsNullOrEmpty(((TextSymbol)DrawingSymbol).Text))
                    {
                        UpdateRectBounds();

                        // The relative position is compared first, so an unchanged position does
                        // not call UpdatePosition on the symbol.
                        if (DrawingSymbol.Position != DrawingSymbol.ConvertToRelativePoint(value))
                        {
                            DrawingSymbol.UpdatePosition(DrawingSymbol.ConvertToRelativePoint(value));
                        }

                        SetEditAreaPosition();
                        SetButtonPosition();
                    }

                    CurrentSymbol.DrawingSymbol.ParentSymbol?.OnChildUpdated(CurrentSymbol.DrawingSymbol);
                    UpdatePosition(CurrentSymbol);
                    InvalidateVisual();
                }
            }
        }

        //Real drawn height of the centered + wrapped title at left-edge x (BreakLines matches RenderUtils' DrawText).
        private float DrawnHeightAt(float left)
        {
            // Example: font size 20 and line spacing 1 give h = 22. If BreakLines returns 3 lines,
            // the result is 3.5 × 22 = 77.
            var sym = (TextSymbol)DrawingSymbol;
            float h = (float)sym.FontSize * 1.1f * (float)sym.LineSpacing; //matches TextSymbol.Height
            double width = 6 + left - sym.AbsolutePosition.X;             //viewport width if the title starts at x=left
            using var p = new SKPaint { TextSize = (float)sym.FontSize, Typeface = sym.Typeface };
            return (sym.BreakLines(sym.Text, p, width).Count + 0.5f) * h;
        }

#pragma warning disable

        /// <summary>
        /// Determines whether the specified point is contained within this editable element.
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <returns>
        /// <c>true</c> if the specified point is contained within the bounds of this editable element; otherwise, <c>false</c>.
        /// </returns>
        public override bool ContainsPoint(SKPoint point)
        {
            // Hit-tests by converting the absolute canvas point into the symbol's relative
            // coordinates and asking the symbol. Returns false when there is no symbol.
            if ((DrawingSymbol != null && DrawingSymbol.ContainsPoint(DrawingSymbol.ConvertToRelativePoint(point))))
            { 
                return true; 
            }
            else
            {
                return false; 
            }
           
        }

        /// <summary>
        /// Gets whether pointer is dragged.
        /// </summary>
        public override bool IsPointerDragActive => IsPointerPressed;

        /// <summary>
        /// Gets the symbol context menu.
        /// </summary>
        public override ContextMenu? SymbolContextMenu => contextMenu;

        /// <summary>
        /// Opens the symbol context menu.
        /// </summary>
        public override void OpenSymbolContextMenu(double x, double y)
        {
            //Drop near the click point, but pull it back inside whenever it would extend past the canvas edge.
            SKPoint pos = (DrawingTarget as SKCanvasViewControl).SetContextMenuPosition(contextMenu, (float)x, (float)y, 1.5, 6);
            // The canvas control computes the position from the click point. Because the menu is
            // an ordinary canvas child, Canvas.SetLeft and Canvas.SetTop place it, and then the
            // menu and each of its items are made visible.
            Canvas.SetLeft(contextMenu, pos.X);
            Canvas.SetTop(contextMenu, pos.Y);
            contextMenu.IsVisible = true;
            copyMI.IsVisible = true;
            moveBehindMI.IsVisible = true;
            moveToFrontMI.IsVisible = true;
            moveBackwardMI.IsVisible = true;
            moveForwardMI.IsVisible = true;
            currentLayerMI.IsVisible = true;
        }

        /// <summary>
        /// Cancels an active title drag so it cannot finish in another symbol's coords (external move/conversion).
        /// </summary>
        public override void CancelPointerDrag()
        {
            // Performs the same reset as OnPointerReleased but skips the double-click check, so
            // edit mode is not entered.
            IsPointerPressed = false; //no movement continues once the mouse goes up
            IsDragging = false;
            pointerPosition = SKPoint.Empty;
        }

        /// <summary>
        /// Refreshes the edit overlay after the bound model geometry changed out-of-band (e.g. a
        /// symbol converted via context menu), when the previously captured overlay is stale.
        /// </summary>
        public override void SyncOverlayFromModel(bool rebuildOutlines)
        {
            // Rebuilds the first edit element's outline, position and size from the symbol's
            // current geometry, then repaints.
            if (DrawingSymbol == null) return;

            //Must be the centered-title overlay: CreateBoundingBox valid for the existing geometry without changing the layout.
            CreateBoundingBox();
            InvalidateVisual();
        }

        /// <summary>
        /// Occurs when the pointer is released.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public override void OnPointerReleased(double x, double y)
        {
            // Ends any drag. clickNo was copied from the canvas control on press; a value above 1
            // with the edit area hidden opens editing without selecting, which is how a double
            // click reveals the text box. clickNo is then reset, so the next single press does not
            // reopen it.
            IsPointerPressed = false;
            IsDragging = false;
            pointerPosition = SKPoint.Empty;

            if (EditArea != null && !EditArea.IsVisible && clickNo > 1)
            {
                EnterEditMode(false);
            }
            clickNo = 0;
        }
        protected int GetClickCount()
        {
            // Reads the click count kept by the canvas control. DrawingTarget must be an
            // SKCanvasViewControl.
            return (DrawingTarget as SKCanvasViewControl).clickNo;
        }

        /// <summary>
        /// Occurs when the pointer is moved.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public override void OnPointerMoved(double x, double y)
        {
            // Every move marks the element as dragging, even without a press, and OnLayoutUpdated
            // uses that flag to resync the symbol size. When both the canvas and this element
            // register a press, the symbol follows the pointer. Afterwards a hover test sets the
            // cursor and the overlay is repositioned.
            IsDragging = true;
            SKPoint pp = new SKPoint((float)x, (float)y);

            if ((DrawingTarget as SKCanvasViewControl).IsPointerPressed && IsPointerPressed)
            {
                if (CurrentSymbol == null)
                {
                    CurrentSymbol = EditElements?[0];
                }

                if (CurrentSymbol != null)
                {
                    SKPoint absolutePosition = CurrentSymbol.GetAbsolutePosition();

                    // delta = last − current, so the new position is the old one shifted by the
                    // pointer's movement. Example: last (100,100) and now (110,95) give delta
                    // (−10,5), so the symbol moves by (+10,−5).
                    SKPoint deltaPosition = new SKPoint(tacticalBoardViewModel.lastPointerLocation.X - pp.X,
                                                        tacticalBoardViewModel.lastPointerLocation.Y - pp.Y);

                    // Call the PointerPosition method with the adjusted position
                    PointerPosition = new SKPoint(absolutePosition.X - deltaPosition.X, absolutePosition.Y - deltaPosition.Y);
                }
            }

            // Stored for the next move and shared through the view model with OnPointerPressed.
            tacticalBoardViewModel.lastPointerLocation = pp;

            if (EditElements != null)
            {
                SKPoint p = EditElements[0].DrawingSymbol.ConvertToRelativePoint(pp);

                // Player symbols are tested in relative coordinates against each element's symbol.
                // All other symbols are tested from the last element to the first, using the
                // absolute pointer point.
                if (DrawingSymbol.IsPlayerSymbol)
                {
                    foreach (DrawingSymbolEditElement el in EditElements)
                    {
                        if (el.DrawingSymbol.ContainsPoint(p))
                        {
                            (DrawingTarget as SKCanvasViewControl).symbolFound = true;
                            break;
                        }
                    }
                }
                else
                {

                    for (int i = EditElements.Count - 1; i >= 0; i--)
                    {
                        DrawingSymbolEditElement el = EditElements[i];

                        if (ContainsPoint(pp, el))
                        {
                            (DrawingTarget as SKCanvasViewControl).symbolFound = true;
                            break;
                        }
                    }
                }
            }


            // symbolFound is only set to true in this method, never cleared here. When nothing
            // matched, the cursor follows whatever value the canvas control already holds.
            if ((DrawingTarget as SKCanvasViewControl).symbolFound)
            {
                this.Cursor = new Cursor(StandardCursorType.SizeAll);
            }
            else
            {
                this.Cursor = new Cursor(StandardCursorType.Arrow);
            }
            SetEditAreaPosition();
            SetButtonPosition();
        }

        /// <summary>
        /// Determines whether the given point is contained within the specified edit element's outline.
        /// </summary>
        /// <param name="p">The point to check.</param>
        /// <param name="editElement">The edit element to check against.</param>
        /// <returns>True if the point is contained within the edit element's outline; otherwise, false.</returns>
        private bool ContainsPoint(SKPoint p, DrawingSymbolEditElement editElement)
        {
            // Uses the element's outline path when it has one. Otherwise it falls back to this
            // element's own symbol hit test, not that of editElement.
            bool contains = false;

            if (editElement.OutlinePath != null)
            {
                contains = editElement.OutlinePath.Contains(p.X, p.Y);
            }
            else
            {
                contains = ContainsPoint(p);
            }

            return contains;
        }

        /// <summary>
        /// Handles the pointer pressed event.
        /// </summary>
        /// <param name="x">The X coordinate of the pointer position.</param>
        /// <param name="y">The Y coordinate of the pointer position.</param>
        public override void OnPointerPressed(double x, double y)
        {
            // Resets drag state, records the press point and the click count, and makes sure an
            // edit element exists. A right-button press opens the symbol context menu; a press
            // inside the symbol selects it as the drag target.
            System.Diagnostics.Trace.WriteLine("Text2D - pointer pressed");
            IsPointerPressed = false;
            IsDragging = false;
            CurrentSymbol = null;
            clickNo = GetClickCount();
            
            pointerPosition = new SKPoint((float)x, (float)y);

            SKPoint pp = pointerPosition;

            tacticalBoardViewModel.lastPointerLocation = pp;

            // Text typed in the box is pushed into the symbol before hit testing and resizing, so
            // both use the current wording.
            if (txtEditText.Text != null && ((TextSymbol)DrawingSymbol).Text != txtEditText.Text)
            {
                ((TextSymbol)DrawingSymbol).Text = txtEditText.Text;
            }


            if (EditElements == null || EditElements.Count == 0)
                CreateBoundingBox();


            if ((DrawingTarget as SKCanvasViewControl)?.properties.IsRightButtonPressed == true)
            {
                OpenSymbolContextMenu(x, y);
            }

            if (EditElements != null)
            {
                foreach (DrawingSymbolEditElement el in EditElements)
                {
                    // Only the first edit element can become the drag target, and only when the
                    // press falls inside the symbol.
                    if ((el == EditElements[0]) && ContainsPoint(pp))
                    {
                        CurrentSymbol = el;
                        // Right-button presses select without arming a drag, so the moves that
                        // follow do not shift the symbol.
                        IsPointerPressed = (DrawingTarget as SKCanvasViewControl)?.properties.IsRightButtonPressed != true;
                    }
                }
            }

            if (EditArea != null)
            {
                if (txtEditText != null && !String.IsNullOrEmpty(txtEditText.Text))
                {
                    ModifySizeToContent(16);
                }
                // Any press hides the edit area. A double click reopens it through
                // OnPointerReleased.
                EditArea.IsVisible = false;
            }

            // On a second click the release logic runs at once. It enters edit mode and resets
            // clickNo and the drag flags before the real release arrives.
            if (clickNo == 2)
            {
                OnPointerReleased(x, y);
            }
        }

        /// <summary>
        /// Event handler for key up events.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        protected virtual async void Tb_KeyUp(object? sender, KeyEventArgs e)
        {
            // Marks the key event handled and resizes the symbol with a right padding of 16 after
            // each key release.
            e.Handled = true;

            ModifySizeToContent(16);

            if (e.Key == Key.Enter)
            {
                await Task.Delay(10);
            }
        }


        private void TxtEditText_TextChanged(object? sender, TextChangedEventArgs e)
        {
            ((RoutedEventArgs)e).Handled = true;
            // Resizes the symbol for every text change. If the edit area is hidden, the button
            // strip is hidden first, so the IsInEditMode setter inside EnterEditMode sees a
            // visibility change and raises OnEnterEditModeEventHandler. EnterEditMode then shows
            // both again.
            ModifySizeToContent(16);
            if (EditArea != null && !EditArea.IsVisible)
            {
                btnContainer!.IsVisible = false;
                EnterEditMode(selectText: false);
            }

            Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
            {
                // After 100 ms the edit area is repositioned. The line count, taken from '\n'
                // characters in the symbol's text (1 for empty text), is compared with the
                // previous count to nudge the buttons.
                await Task.Delay(100);
                SetEditAreaPosition();

                int currentLineCount = String.IsNullOrEmpty(((TextSymbol)DrawingSymbol).Text) ? 1 : ((TextSymbol)DrawingSymbol).Text.Split('\n').Length;


                double BeyondOnceArrowsEditConstants = 23;
                // Determine if a line was added or removed
                if (currentLineCount > _previousLineCount)
                {
                    // The shift is 23 units, plus the line spacing when it is not 1. Example:
                    // spacing 1.5 with one more line gives SetButtonPosition(24.5), and one line
                    // fewer gives −24.5. An unchanged count leaves the buttons untouched here.
                    SetButtonPosition(((TextSymbol)DrawingSymbol).LineSpacing == 1 ? BeyondOnceArrowsEditConstants : BeyondOnceArrowsEditConstants + ((TextSymbol)DrawingSymbol).LineSpacing);
                }
                else if (currentLineCount < _previousLineCount)
                {
                    SetButtonPosition(((TextSymbol)DrawingSymbol).LineSpacing == 1 ? -BeyondOnceArrowsEditConstants : -BeyondOnceArrowsEditConstants - ((TextSymbol)DrawingSymbol).LineSpacing);
                }

                // Update the previous line count
                _previousLineCount = currentLineCount;

            });
        }



        /// <summary>
        /// Modifieses the size to content.
        /// </summary>
        protected virtual void ModifySizeToContent(double? rightPadding = null)
        {
            var tb = txtEditText;
            if (tb != null && tb.Text is not null && ((TextSymbol)DrawingSymbol).Text != tb.Text)
                ((TextSymbol)DrawingSymbol).Text = txtEditText.Text;

            double fontSize = ((TextSymbol)DrawingSymbol).FontSize;

            //Actual wrapped width - same BreakLines as RenderUtils/hit-test, tolerant of embedded \n (unlike measuring the whole string).
            string[] lines;
            using (SKPaint paint = new SKPaint() { TextSize = (float)fontSize, Typeface = ((TextSymbol)DrawingSymbol).Typeface })
                lines = ((TextSymbol)DrawingSymbol).BreakLines(tb.Text, paint, 6d).ToArray();
            // The text box must exist, because its text is passed to BreakLines above. A single
            // 150-wide line at font 20 with padding 16 gives 182 by 52.
            int lineCount = lines.Length;
            // Uses 1.3 times the font size per line here, while DrawnHeightAt uses 1.1.
            float lineHeight = (float)(fontSize * 1.3f * ((TextSymbol)DrawingSymbol).LineSpacing);

            double newWidth = textWidth(lines) + (rightPadding.HasValue ? rightPadding.Value * ((lineCount == 1) ? 2 : 1) : fontSize * 4);

            float newheight = (lineCount + 1) * lineHeight;

            // Lower limits are twice the font size in width and two line heights in height, for
            // example 40 by 52 for font 20 at spacing 1.
            double min_width = 2 * fontSize;
            double min_height = 2f * lineHeight;

            // Nothing is applied until an edit element exists. Update then rebuilds that element
            // from the new size.
            if (EditElements != null && EditElements.Count > 0)
            {
                SKPoint absoluteSize = DrawingSymbol.AbsoluteSize;

                if (newWidth != DrawingSymbol.AbsoluteSize.X)
                {
                    absoluteSize.X = (float)Math.Max(min_width, newWidth);
                }

                if (newheight != DrawingSymbol.AbsoluteSize.Y)
                {
                    absoluteSize.Y = (float)Math.Max(min_height, newheight);
                }

                UpdateDrawingSymbolSize(absoluteSize);
                Update();
            }
        }

        /// <summary>
        /// Returns the widest of the given text lines in pixels.
        /// </summary>
        /// <param name="lines">Zero or more strings to measure.</param>
        protected virtual float textWidth(string[] lines)
        {
            // Measures with the typeface loaded in EditElementSetup at the symbol's current font
            // size. Null or empty input gives 0.
            float maxWidth = 0;
            using (SKPaint paint = new SKPaint() { TextSize = (float)((TextSymbol)DrawingSymbol).FontSize, Typeface = typeface })
            {
                if (lines != null && lines.Count() > 0)
                {
                    foreach (string line in lines)
                    {
                        maxWidth = Math.Max(maxWidth, paint.MeasureText(line));
                    }
                }
                return maxWidth;
            }
        }

        protected void CreateBoundingBox()
        {
            // Builds or refreshes the single edit element. Its outline is a rectangle of the
            // symbol's absolute size centred on the origin, and the element sits at the symbol's
            // absolute position. Example: a 200×60 symbol gives the rectangle from (−100,−30) to
            // (100,30). An existing element's path is reset and reused rather than replaced.
            SKPoint absoluteSize = DrawingSymbol!.ConvertToAbsolutePoint(new SKPoint(DrawingSymbol.Width, DrawingSymbol.Height));

            float width = absoluteSize.X;
            float height = absoluteSize.Y;

            SKPoint absolutePosition = DrawingSymbol.AbsolutePosition;

            if (EditElements == null || EditElements.Count == 0)
            {
                SKPath outline = new SKPath();

                outline.AddRect(SKRect.Create(x: -width / 2, y: -height / 2, width: width, height: height), SKPathDirection.Clockwise);
                DrawingSymbolEditElement el = new DrawingSymbolEditElement()
                {
                    DrawingSymbol = DrawingSymbol,
                    EditIndex = 0,
                    Position = absolutePosition,
                    EditElementOutline = outline,
                    Width = width,
                    Height = height
                };
                EditElements = new List<DrawingSymbolEditElement>() { el };
            }
            else
            {
                EditElements[0].EditElementOutline.Reset();
                EditElements[0].EditElementOutline.AddRect(SKRect.Create(x: -width / 2, y: -height / 2, width: width, height: height), SKPathDirection.Clockwise);
                EditElements[0].Position = absolutePosition;
                EditElements[0].Width = width;
                EditElements[0].Height = height;

            }

            // Repositions the overlay only while the text box is shown.
            if (EditArea != null && EditArea.IsVisible)
            {
                SetEditAreaPosition();
                SetButtonPosition();
            }

        }

        protected void OnLayoutUpdated(object sender, EventArgs e)
        {
            // During a drag outside edit mode, with the text box hidden, each layout pass copies
            // the outline path's size back into the symbol.
            if (!IsInEditMode && EditArea != null && !EditArea.IsVisible)
            {
                if (IsDragging) UpdateRectBounds();
            }
        }

        private void UpdateRectBounds()
        {
            // Takes width and height from the outline path bounds and stores them as the symbol's
            // relative size, but only when they differ from its absolute size.
            SKRect outlineRect = ((TextSymbol)DrawingSymbol).OutlinePath.Bounds;
            SKPoint absoluteSize = new SKPoint(outlineRect.Width, outlineRect.Height);
            if (DrawingSymbol.AbsoluteSize != absoluteSize)
                UpdateDrawingSymbolSize(absoluteSize);
        }

        /// <summary>
        /// Sets the colors.
        /// </summary>
        protected virtual void SetEditAreaColors()
        {
            // Gives the text box the symbol's text and background colours, with the caret matching
            // the text colour.
            if (txtEditText != null)
            {
                SolidColorBrush foreground = GetForeground();
                SolidColorBrush background = GetBackgroundColor();

                txtEditText.Foreground = foreground;
                txtEditText.Background = background;
                txtEditText.CaretBrush = foreground;
            }
        }

        /// <summary>
        /// Gets the line color.
        /// </summary>
        /// <returns></returns>
        private SolidColorBrush GetForeground()
        {
            // White when there is no text symbol. The Skia channels are copied one to one into an
            // Avalonia colour.
            var skColor = new SKColor(255, 255, 255, 255);

            if (DrawingSymbol != null)
            {
                if (DrawingSymbol is TextSymbol)
                {
                    skColor = ((TextSymbol)DrawingSymbol).Color;
                }
            }

            return new SolidColorBrush(Color.FromArgb(skColor.Alpha, skColor.Red, skColor.Green, skColor.Blue));
        }

        /// <summary>
        /// Gets the background color.
        /// </summary>
        protected SolidColorBrush GetBackgroundColor()
        {
            // Opaque black when there is no text symbol.
            var skColor = new SKColor(0, 0, 0, 255);

            if (DrawingSymbol != null)
            {
                if (DrawingSymbol is TextSymbol)
                {
                    skColor = ((TextSymbol)DrawingSymbol).BackgroundColor;
                }
            }

            return new SolidColorBrush(Color.FromArgb(skColor.Alpha, skColor.Red, skColor.Green, skColor.Blue));
        }

        public virtual void EnterEditMode(bool selectText = true)
        {
            // Shows the element, switches to edit mode, loads the symbol's text into the box and
            // resizes the symbol. It shows the edit area and buttons before positioning them, then
            // focuses the box on a later UI-thread pass with the caret at the end of the text.
            // With selectText true, an extra posted pass also shows, positions and focuses.
            if (!IsVisible) base.IsVisible = true;

            // Raises OnEnterEditModeEventHandler only if the button strip is hidden at this point.
            IsInEditMode = true;

            if(DrawingSymbol != null && txtEditText != null)
            {
                txtEditText.Text = ((TextSymbol)DrawingSymbol).Text;
            }
            
            ModifySizeToContent(16);

            if (txtEditText != null)
            {
                txtEditText.Text = ((TextSymbol)DrawingSymbol).Text;
                txtEditText.InvalidateArrange();
                txtEditText.InvalidateMeasure();
                txtEditText.InvalidateVisual();
                SelectedBackground = txtEditText.Background;

                if (selectText)
                {
                    Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
                    {
                        if (!EditArea!.IsVisible)
                        {
                            EditArea!.IsVisible = true;
                            await Task.Delay(10); // wait for UI tree to measure/layout textbox
                        }
                        if (!btnContainer!.IsVisible) btnContainer!.IsVisible = true;
                        SetEditAreaPosition();
                        SetButtonPosition();
                        txtEditText.Focus();
                    });
                }

                // Shown before positioning, because the positioning methods read
                // EditArea.IsVisible and its bounds.
                EditArea!.IsVisible = true;
                SetEditAreaPosition();
                btnContainer!.IsVisible = true;
                SetButtonPosition();
                Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
                {
                    // Posted so focus is requested after the current work. It is skipped when the
                    // box already has focus, which keeps the caret where it is.
                    if (!txtEditText.IsFocused)
                    {
                        txtEditText.Focus();
                        txtEditText.CaretIndex = txtEditText.Text.Length;
                    }
                });
            }
        }

        /// <summary>
        /// Renders the text symbol.
        /// </summary>
        /// <param name="context"> The context of the render.</param>
        public override void Render(DrawingContext context)
        {
            // Draws only when a Skia surface exists, copying RenderTarget at its pixel size to the
            // top-left corner.
            if (CurrentSurface == null) return;

            context.DrawImage(RenderTarget, new Rect(0, 0, RenderTarget.PixelSize.Width, RenderTarget.PixelSize.Height));
        }

        /// <summary>
        /// Update the drawing symbols position
        /// </summary>
        /// <param name="absolutePosition"></param>
        protected void UpdateDrawingSymbolPosition(SKPoint absolutePosition)
        {
            // Converts an absolute canvas point into the symbol's relative coordinates.
            // UpdateDrawingSymbolSize does the same for a size.
            DrawingSymbol!.Position = DrawingSymbol.ConvertToRelativePoint(absolutePosition);
        }

        /// <summary>
        /// update the drawing symbols  size
        /// </summary>
        /// <param name="absoluteSize"></param>
        protected void UpdateDrawingSymbolSize(SKPoint absoluteSize)
        {
            DrawingSymbol!.Size = DrawingSymbol.ConvertToRelativePoint(absoluteSize);
        }



        /// <summary>
        /// Updates the position.
        /// </summary>
        /// <param name="editelement">The editelement.</param>
        public void UpdatePosition(DrawingSymbolEditElement editelement)
        {

            // Shifts the first edit element by deltaPosition and notifies the parent symbol. It
            // then rebuilds the bounding box from the symbol's own absolute position and
            // repositions the overlay.
            if (editelement == null || EditElements == null || EditElements.Count == 0)
                return;

            EditElements[0].Position = editelement.Position + deltaPosition;
            DrawingSymbol?.ParentSymbol?.OnChildUpdated(DrawingSymbol);
            CreateBoundingBox();
            SetEditAreaPosition();
            SetButtonPosition();


        }

        public override void Update()
        {
            // Clearing makes CreateBoundingBox allocate a fresh element and list instead of
            // resetting the old outline.
            if (EditElements != null)
            {
                EditElements.Clear();
            }
            CreateBoundingBox();
        }

        #endregion

        #region Innervariablen

        /// <summary>
        /// Controls created by BuildUi. The properties below return them, and the menu properties
        /// also have setters.
        /// </summary>
        private Canvas _gridCanvas;
        private Grid _editArea;
        private TextBox _txtEditText;
        private FontPickerControl _fontPicker;
        private Grid _btnContainer;
        private Grid _buttonGrid; 
        private ImageButtonControl _btnConfirm;   
        private Grid _deleteButtonGrid;       
        private ImageButtonControl _btnDelete;    
        private ContextMenu _contextMenu; 
        private MenuItem _copyMI;      
        private MenuItem _moveToFrontMI;
        private MenuItem _moveForwardMI;
        private MenuItem _moveBackwardMI;
        private MenuItem _moveBehindMI;
        private MenuItem _currentLayerMI;
        private MenuItem _menuFontSize;
        
        internal Grid EditArea { get {
                return _editArea;
            }
        } 
        private TextBox txtEditText {
            get{
                return _txtEditText;
            }
        } 
        private FontPickerControl fontPicker
        {
            get
            {
                return _fontPicker;
            }
        }
        private Grid btnContainer {
            get{
                return _btnContainer;
            }
        }
        private Grid buttonGrid {
            get{
                return _buttonGrid;
            }
        }
        private ImageButtonControl btnConfirm {
            get{
                return _btnConfirm;
            }
        }
        private Grid deleteButtonGrid {
            get{
                return _deleteButtonGrid;
            }
        }
        private ImageButtonControl btnDelete {
            get{
                return _btnDelete;
            }
        }
        internal ContextMenu contextMenu {
            get{
                return _contextMenu;
            }
            set {
                _contextMenu = value;
            }
        }
        internal MenuItem copyMI {
            get{
                return _copyMI;
            }
            set {
                _copyMI = value;
            }
        }
        internal MenuItem moveBehindMI {
            get{
                return _moveBehindMI;
            }
            set {
                _moveBehindMI = value;
            }
        }
        internal MenuItem moveToFrontMI {
            get{
                return _moveToFrontMI;
            }
            set {
                _moveToFrontMI = value;
            }
        }
        internal MenuItem moveForwardMI {
            get{
                return _moveForwardMI;
            }
            set {
                _moveForwardMI = value;
            }
        }
        internal MenuItem moveBackwardMI {
            get{
                return _moveBackwardMI;
            }
            set {
                _moveBackwardMI = value;
            }
        }
        internal MenuItem currentLayerMI {
            get{
                return _currentLayerMI;
            }
            set {
                _currentLayerMI = value;
            }
        }




        /// <summary>
        /// Compares the bound SelectedFontSize with the entry's size string by their string forms,
        /// so 14 and "14" match and give green. Converting back leaves the source unchanged.
        /// </summary>
        private static readonly FuncValueConverter<object?, object?, IBrush?> SelectedFontSizeToBrushConverter =
            new FuncValueConverter<object?, object?, IBrush?>(
                (value, parameter) =>
                {
                    bool isEqual = string.Equals(
                        value?.ToString(),
                        parameter?.ToString());

                    return isEqual ? Brushes.Green : Brushes.White;
                },
                (_, _) => BindingOperations.DoNothing
            );
        #endregion

        #region Edit Mode visibility property and event

        /// <summary>
        /// Used only by Render, which draws RenderTarget when CurrentSurface is set.
        /// </summary>
        protected Avalonia.Media.Imaging.WriteableBitmap RenderTarget;
        protected SKSurface CurrentSurface;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in edit mode.
        /// </summary>
        /// <value><c>true</c> if this instance is in edit mode; otherwise, <c>false</c>.</value>
        public bool IsInEditMode {
            // The flag is stored first. The events fire only when the button container exists and
            // its visibility differs from the new value. Entering raises
            // OnEnterEditModeEventHandler; leaving first tells the parent symbol its child changed
            // and then raises OnExitEditModeEventHandler. Example: confirming while the strip is
            // visible sets false against a visible strip, so the exit event fires.
            get {
                return isInEditMode;
            }
            set {
                isInEditMode = value;
                if (btnContainer != null && btnContainer.IsVisible != value)
                    {
                        if (value)
                        {
                            OnEnterEditModeEventHandler?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            DrawingSymbol.ParentSymbol?.OnChildUpdated(DrawingSymbol);
                            OnExitEditModeEventHandler?.Invoke(this, EventArgs.Empty);
                        }
                    }
            }
        }

        /// <summary>
        /// Register an event handler that triggers, when edit mode should be entered.
        /// </summary>
        public EventHandler OnEnterEditModeEventHandler;
        /// <summary>
        /// Register an event handler that triggers, when edit mode should be exited.
        /// </summary>
        public EventHandler OnExitEditModeEventHandler;

        #endregion

        #region Innervariable

        private CoachBoardViewModel tacticalBoardViewModel;

        private bool isInEditMode = false;

        /// <summary>
        /// CreateBoundingBox creates this list with a single element and rebuilds it.
        /// </summary>
        protected List<DrawingSymbolEditElement> EditElements = null;
        protected bool IsPointerPressed = false;
        protected DrawingSymbolEditElement CurrentSymbol = null;
        protected bool IsDragging = false;
        /// <summary>
        /// Click count copied from the canvas control on press and reset to 0 on release.
        /// </summary>
        protected int clickNo = 0;

        /// <summary>
        /// Loaded in EditElementSetup and used by textWidth.
        /// </summary>
        private SKTypeface typeface;

        /// <summary>
        /// Offset between the dragged symbol position and the press point. PointerPosition sets it
        /// and UpdatePosition adds it.
        /// </summary>
        SKPoint deltaPosition = SKPoint.Empty;

        /// <summary>
        /// Press location. It becomes SKPoint.Empty after a release or a cancelled drag.
        /// </summary>
        private SKPoint pointerPosition = SKPoint.Empty;

        /// <summary>
        /// Starts at 1, the count TxtEditText_TextChanged gives for empty text.
        /// </summary>
        private int _previousLineCount = 1; // To track changes in the number of lines
        protected Avalonia.Point _btnGridStartPoint;


        private CoachBoardViewModel TacticalBoardViewModel => this.tacticalBoardViewModel;
        #endregion

		#region Use properties only after init complete

        /// <summary>
        /// Set in EditElementSetup after the symbol's font values are copied. Until then,
        /// OnPropertyChanged ignores changes.
        /// </summary>
        private bool _propReady;

		#endregion
    }
}
