/*
 * Part of the board view that wires up keyboard shortcuts, toolbar and sidebar button visuals,
 * sidebar button creation and the animation tick. Buttons never paint their own background: hover,
 * press and checked looks are set on the Border that holds each button. Key presses reach
 * OnKeyDownEvent, which matches them against the keyBindings list that EnableHotkeys fills and
 * DisableHotkeys empties. Tool hotkeys find a toolbar button by the Tag of its holder Border and
 * press it as a click would. The paste shortcut checks the system clipboard first, so an image
 * there is imported instead of board symbols being pasted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.Helper;
using Once.CoachBoard.UI.Views.CoachBoard;

namespace Once.CoachBoard.UI.Views.CoachBoard
{
    public partial class CoachBoardView : UserControl
    {
        #region UI: Theme
        /// <summary>
        /// Static brushes shared by every instance of the view.
        /// </summary>
        private static readonly IBrush OverlayBrush = new SolidColorBrush(Color.Parse("#E6121212"));
        private static readonly IBrush HoverBrush = new SolidColorBrush(Color.Parse("#006B3C"));
        private static readonly IBrush GreyTextBrush = new SolidColorBrush(Color.Parse("#7C8186"));
        private static readonly IBrush SeparatorBrush = new SolidColorBrush(Color.Parse("#343638"));
        private static readonly IBrush BlackBrush = new SolidColorBrush(Color.Parse("#000000"));
        private static readonly IBrush GreyIconBrush = new SolidColorBrush(Color.Parse("#B9BEC3"));
        #endregion

        #region UI: Sidebar buttons
        /// <summary>
        /// Returns true when the bound value equals the converter parameter, so a radio-style
        /// button is checked only for its own option.
        /// </summary>
        private static readonly FuncValueConverter<object?, object?, bool> OptionToBooleanConverter =
            new((value, parameter) => Equals(value, parameter));
        /// <summary>
        /// Passes the parameter as the first argument and the bound value as the second to
        /// DrawingToolGroups.Contains; a value that is not a string arrives as null.
        /// </summary>
        private static readonly FuncValueConverter<object?, object?, bool> GroupMembershipConverter =
            new((value, parameter) => DrawingToolGroups.Contains(parameter as string, value as string));
        #endregion

        #region Frame buttons
        /// <summary>
        /// Built once when the type is initialised and shared by all frame buttons.
        /// </summary>
        private static readonly ControlTheme FrameButtonTheme = BuildFrameButtonTheme();

        /// <summary>
        /// Builds a bare repeat button whose template is a transparent Border, so it has no default
        /// chrome and any look must come from outside.
        /// </summary>
        private static RepeatButton CreateFrameButton(string name, INameScope scope)
        {
            RepeatButton repeatBtn = new RepeatButton();
            repeatBtn.Name = name;
            // Not focusable, so clicking it leaves keyboard focus, and with it the hotkeys, where
            // they were.
            repeatBtn.Focusable = false;
            repeatBtn.Background = Brushes.Transparent;
            repeatBtn.Template = new FuncControlTemplate<RepeatButton>((_, _) => new Border { Background = Brushes.Transparent });
            // Registered in the given name scope so the button can be found by its name later.
            repeatBtn.RegisterInNameScope(scope);
            return repeatBtn;
        }
        #endregion

        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
            // Handlers are attached first, then the initial state is painted.
            RegisterToolbarButtons();
            // Queued on the UI thread, so the first repaint of persistent buttons runs after
            // OnLoaded has returned rather than inside it.
            Dispatcher.UIThread.Post(UpdateToolbarButtonState);
        }

        #region Toolbar button behaviour

        private void RegisterToolbarButtons()
        {
            IEnumerable<ToggleButtonControl> all = GetAllToolbarButtons();

            foreach (ToggleButtonControl btn in all)
            {
                RegisterToolbarButton(btn);
            }
        }

        private void UpdateToolbarButtonState()
        {
            // Persistent buttons show their checked state on the parent border.
            foreach (ToggleButtonControl btn in GetAllToolbarButtons())
            {
                if (btn.Parent is Border b && btn.Tag?.ToString() == "Persistent")
                {
                    b.Background = btn.IsChecked ? new SolidColorBrush(Color.Parse("#006B3C")) : Brushes.Transparent;
                }
            }
        }

        private void RegisterToolbarButton(ToggleButtonControl button)
        {
            // The button's own Tag picks its behaviour: "Persistent", "Momentary" or anything
            // else, which gets hover and the shared press handler only.
            string? mode = button.Tag?.ToString();

            // A persistent button repaints its border whenever its own checked state changes.
            if (mode == "Persistent")
            {
                // Listens by property name, so only IsChecked changes trigger a repaint of every
                // toolbar button.
                button.PropertyChanged += (_, e) =>
                {
                    if (e.Property.Name == nameof(ToggleButtonControl.IsChecked)) UpdateToolbarButtonState();
                };
            }

            // Hover highlight on the parent border, except for a checked persistent button.
            button.PointerEntered += (_, _) =>
            {
                if (button.Parent is Border b && (mode != "Persistent" || !button.IsChecked))
                {
                    b.Background = new SolidColorBrush(Color.Parse("#006B3C"));
                }
            };
            button.PointerExited += (_, _) =>
            {
                if (button.Parent is Border b && (mode != "Persistent" || !button.IsChecked))
                {
                    b.Background = Brushes.Transparent;
                }
            };

            // Momentary buttons flash on press through their parent border.
            if (mode == "Momentary")
            {
                // Momentary press flash: the holder turns to the highlight, then back to
                // transparent 150 ms later, whatever the hover state is at that point.
                button.PointerPressed += async (_, _) =>
                {
                    if (button.Parent is Border border)
                    {
                        border.Background = new SolidColorBrush(Color.Parse("#006B3C"));
                        await Task.Delay(150);
                        border.Background = Brushes.Transparent;
                    }
                };
                // Momentary buttons stop here, so they never get ToolbarButton_PointerPressed or
                // the persistent command handling below.
                return;
            }

            button.PointerPressed += ToolbarButton_PointerPressed;

            if (mode == "Persistent")
            {
                // Persistent buttons run their command immediately, and each execution queues a
                // rebuild of the sidebar properties to run after the current handler.
                button.IsImmediateCommand = true;
                button.CommandExecuted += (_, _) =>
                {
                    Dispatcher.UIThread.Post(() => BuildSidebarProperties(null));
                };
            }
        }

        /// <summary>
        /// The sequence is lazy, so each call walks the three panels again and includes buttons
        /// added since the last call.
        /// </summary>
        private IEnumerable<ToggleButtonControl> GetAllToolbarButtons()
        {
            IEnumerable<ToggleButtonControl> functionality = functionalityButtons.GetVisualDescendants().OfType<ToggleButtonControl>();
            IEnumerable<ToggleButtonControl> players = leftSidePlayers.GetVisualDescendants().OfType<ToggleButtonControl>();
            IEnumerable<ToggleButtonControl> grid = playerGrid.GetVisualDescendants().OfType<ToggleButtonControl>();
            return functionality.Concat(players).Concat(grid);
        }

        /// <summary>
        /// Only ToggleButtonControl and ToolbarToggleButton get the state listener; any other
        /// UserControl only gets the hover handlers.
        /// </summary>
        private void RegisterSidebarButton(UserControl button)
        {
            // A sidebar button repaints its group slot whenever its own state changes
            if (button is ToggleButtonControl tcsb)
            {
                tcsb.PropertyChanged += (_, e) =>
                {
                    if (e.Property.Name == nameof(ToggleButtonControl.IsChecked)) UpdateSidebarButtonState();
                };
            }
            else if (button is ToolbarToggleButton ttsb)
            {
                ttsb.PropertyChanged += (_, e) =>
                {
                    if (e.Property.Name == nameof(ToolbarToggleButton.IsChecked)) UpdateSidebarButtonState();
                };
            }

            // A hovered button takes the pressed look like the rest of the UI, unless its function is active.
            button.PointerEntered += (_, _) =>
            {
                if (button.Parent is Border b && !GetIsChecked(button))
                {
                    b.Background = new SolidColorBrush(Color.Parse("#006B3C"));
                }
            };
            button.PointerExited += (_, _) =>
            {
                if (button.Parent is Border b && !GetIsChecked(button))
                {
                    b.Background = Brushes.Transparent;
                }
            };
        }

        /// <summary>
        /// Recomputes every sidebar button from the view model: a button is active only when its
        /// symbol name equals SelectedSidebarSymbol. If two entries share a name, both light up.
        /// </summary>
        private void UpdateSidebarButtonState()
        {
            CoachBoardViewModel viewModel = CoachBoardViewModel;

            foreach (SidebarButtonInfo info in sidebarButtons)
            {
                bool active = viewModel.SelectedSidebarSymbol == info.SymbolName;

                SetIsChecked(info.Button, active);

                if (info.Button?.Parent is Border b)
                {
                    b.Background = active ? new SolidColorBrush(Color.Parse("#006B3C")) : Brushes.Transparent;
                }
            }
        }
        /// <summary>
        /// Ties together the press action, the entry in sidebarButtons that
        /// UpdateSidebarButtonState walks, and the hover handlers, then wraps the button in its
        /// slot.
        /// </summary>
        private Border CreateSidebarButton(UserControl button, string symbolName, Action onPressed)
        {
            // Background (hover + pressed) lives on the parent slot border, not on the button itself.
            button.PointerPressed += (_, _) => onPressed();
            sidebarButtons.Add(new SidebarButtonInfo { Button = button, SymbolName = symbolName });
            RegisterSidebarButton(button);

            // With a 30 by 30 slot and 3 padding on each side, the child gets 30 − 2 × 3 = 24,
            // which matches the standard 24 by 24 sidebar buttons.
            Border slot = new Border
            {
                Width = 30,
                Height = 30,
                Padding = new Thickness(3),
                CornerRadius = new CornerRadius(8),
                Child = button,
                Margin = new Thickness(0, 4, 4, 4)
            };

            return slot;
        }

        /// <summary>
        /// Creates a sidebar button for a drawing style.
        /// </summary>
        private Border CreateDrawingSidebarButton(string symbolName)
        {
            ToggleButtonControl button = new ToggleButtonControl
            {
                Width = 24,
                Height = 24,
                UncheckedImage = symbolName + "|OnceColor-GreyLight",
                Tag = "Persistent",
            };

            return CreateSidebarButton(button, symbolName, () => SelectDrawingVariant(symbolName));
        }

        /// <summary>
        /// Three named player designs are drawn at 36 by 36 and all others at 24; pressing runs
        /// SetDesignPlayerCommand with the symbol name and also selects the variant.
        /// </summary>
        private Border CreatePlayerDesignSidebarButton(string symbolName)
        {
            CoachBoardViewModel viewModel = CoachBoardViewModel;
            ToolbarToggleButton button = new ToolbarToggleButton
            {
                Width = symbolName == "PlayerWithOnlyNumberAndCircleShineSymbol"
                     || symbolName == "PlayerWithSleevesSymbol"
                     || symbolName == "PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol" ? 36 : 24,
                Height = symbolName == "PlayerWithOnlyNumberAndCircleShineSymbol"
                      || symbolName == "PlayerWithSleevesSymbol"
                      || symbolName == "PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol" ? 36 : 24,
                Tag = "Persistent",
                UncheckedImage = IconExtension.PlayerDesignIcons[symbolName],
                Command = viewModel.SetDesignPlayerCommand,
                CommandParameter = symbolName,
                Margin = new Thickness(12),
            };

            return CreateSidebarButton(button, symbolName, () => SelectPlayerDesignVariant(symbolName));
        }

        /// <summary>
        /// Same as the drawing button, except that the icon is looked up in the equipment icon
        /// table and selection passes true to SelectEquipmentVariant.
        /// </summary>
        private Border CreateEquipmentSidebarButton(string symbolName)
        {
            ToolbarToggleButton button = new ToolbarToggleButton
            {
                Width = 24,
                Height = 24,
                Tag = "Persistent",
                UncheckedImage = IconExtension.EquipmentIcons[symbolName],
            };

            return CreateSidebarButton(button, symbolName, () => SelectEquipmentVariant(symbolName, true));
        }
        #endregion

        #region Animation
        /// <summary>
        /// Runs only while at least one symbol on the canvas animates; otherwise nothing changes,
        /// not even the frame counter.
        /// </summary>
        private void AnimationTimer_Tick(object? sender, EventArgs e)
        {
            SKCanvasViewControl? canvasView = CoachBoardViewModel.CanvasViewControl;
            if (canvasView is null || !canvasView.GetSymbols.Any(symbol => symbol.Animates))
                return;

            canvasView.RequestAnimationRedraw();
            // Wraps once it passes 1048576: after 1048576 the next tick gives 1048577, which is
            // reset to 0, so the counter stays within 0..1048576.
            animationFrame++;
            if (animationFrame > 1048576)
                animationFrame = 0;

            // Every non-null symbol advances its pulse radius by one, wrapping to 0 once past
            // maxPulseRadius. The view model's PulseRadius ends with the value of the last symbol
            // visited.
            foreach (var symbol in CoachBoardViewModel.CanvasViewControl.GetSymbols)
            {
                if (symbol is null) continue;
                DrawingSymbol s = symbol;
                s.PulseRadius++;
                if (s.PulseRadius > maxPulseRadius)
                    s.PulseRadius = 0;

                CoachBoardViewModel.PulseRadius = s.PulseRadius;
                s.AnimationFrame = animationFrame;
            }
        }


        #endregion

        #region Hotkeys
        /// <summary>
        /// Bound to KeyDownEvent by EnableHotkeys and checks the event source first, then the
        /// bindings.
        /// </summary>
        private void OnKeyDownEvent(object? sender, KeyEventArgs e)
        {
            // Text input outranks canvas shortcuts.
            if (e.Source is TextBox)
                return;

            // Keystrokes inside the open modal dialog must not fire hotkeys.
            if (e.Source is ILogical source && modalContainer.IsLogicalAncestorOf(source))
                return;

            // Evaluate key bindings
            foreach (var binding in keyBindings)
            {
                // Modifiers must match exactly, so F alone and Ctrl+Meta+F are different gestures,
                // and Ctrl+Shift+C does not match Ctrl+C.
                if (binding.Gesture.Key == e.Key && binding.Gesture.KeyModifiers == e.KeyModifiers)
                {
                    // Once one binding has set Handled, later matches in the list are skipped, so
                    // only the first executable match runs. A binding whose CanExecute is false
                    // leaves the event unhandled and lets it propagate.
                    if (binding.Command.CanExecute(binding.CommandParameter) && !e.Handled)
                    {
                        // Switching to selection closes the sidebar
                        if (binding.CommandParameter is string tool && tool == "Selection")
                            AutoCloseSidebar();

                        e.Handled = true;
                        binding.Command.Execute(binding.CommandParameter);
                    }
                }
            }
        }

        /// <summary>
        /// Removing before adding keeps repeated calls from attaching the key handler twice.
        /// Bindings are appended each time, though, and only DisableHotkeys clears them.
        /// </summary>
        private void EnableHotkeys()
        {
            CoachBoardViewModel viewModel = CoachBoardViewModel;
            RemoveHandler(KeyDownEvent, OnKeyDownEvent);
            // With handledEventsToo false, the handler does not run for key events that an earlier
            // handler already marked handled.
            AddHandler(KeyDownEvent, OnKeyDownEvent, RoutingStrategies.Bubble, handledEventsToo: false);

            var deleteBinding = new KeyBinding
            {
                Command = viewModel.DeleteSymbolCommand,
                Gesture = new KeyGesture(Key.Delete, KeyModifiers.None)
            };
            keyBindings.Add(deleteBinding);

            var copyBinding = new KeyBinding
            {
                Command = viewModel.CopySelectedSymbolsCommand,
                Gesture = new KeyGesture(Key.C, KeyModifiers.Control)
            };
            keyBindings.Add(copyBinding);

            var metaCopyBinding = new KeyBinding
            {
                Command = viewModel.CopySelectedSymbolsCommand,
                Gesture = new KeyGesture(Key.C, KeyModifiers.Meta)
            };
            keyBindings.Add(metaCopyBinding);

            // Ctrl+V / Cmd+V paste only while the board is editable; otherwise let it propagate.
            var pasteCommand = new RelayCommand(() => PasteFromKeyboardAsync(viewModel), () => viewModel.IsInEditMode);

            var pasteBinding = new KeyBinding
            {
                Command = pasteCommand,
                Gesture = new KeyGesture(Key.V, KeyModifiers.Control)
            };
            keyBindings.Add(pasteBinding);

            var metaPasteBinding = new KeyBinding
            {
                Command = pasteCommand,
                Gesture = new KeyGesture(Key.V, KeyModifiers.Meta)
            };
            keyBindings.Add(metaPasteBinding);

            var rotateBinding = new KeyBinding
            {
                Command = viewModel.RotateEquipmentSymbolCommand,
                Gesture = new KeyGesture(Key.R, KeyModifiers.None)
            };
            keyBindings.Add(rotateBinding);

            // Selection (S)
            var selectBinding = new KeyBinding
            {
                Command = viewModel.ToggleDrawingToolCommand,
                CommandParameter = "Selection",
                Gesture = new KeyGesture(Key.S, KeyModifiers.None)
            };
            keyBindings.Add(selectBinding);

            var closeContextBinding = new KeyBinding
            {
                Command = viewModel.CloseContextMenu,
                Gesture = new KeyGesture(Key.Escape, KeyModifiers.None)
            };
            keyBindings.Add(closeContextBinding);

            var toggleFullScreenBinding = new KeyBinding
            {
                Command = viewModel.ToggleFullScren,
                Gesture = new KeyGesture(Key.F11, KeyModifiers.None)
            };
            keyBindings.Add(toggleFullScreenBinding);

            // Ctrl+Cmd+F
            var toggleFullScreenBinding2 = new KeyBinding
            {
                Command = viewModel.ToggleFullScren,
                Gesture = new KeyGesture(Key.F, KeyModifiers.Control | KeyModifiers.Meta)
            };
            keyBindings.Add(toggleFullScreenBinding2);

            // Tool sidebar: each tool hotkey presses its toolbar button.
            foreach (var (key, sidebarTag) in ToolHotkeys)
            {
                Key hotkey = key;
                string tag = sidebarTag;

                var toolCommand = new RelayCommand(() => PressToolbarToolFromKeyboard(tag), () => CanPressToolbarToolFromKeyboard(tag));
                keyBindings.Add(new KeyBinding { Command = toolCommand, Gesture = new KeyGesture(hotkey, KeyModifiers.None) });
            }
        }

        /// <summary>
        /// For example, "Lines" with Key.L gives "Lines (L)".
        /// </summary>
        private static string WithHotkey(string name, Key key) => $"{name} ({key})";

        /// <summary>
        /// Appends the tool's hotkey when the tag is listed in ToolHotkeys; for an unknown tag it
        /// returns the name unchanged.
        /// </summary>
        private static string ToolTooltip(string sidebarTag, string name)
        {
            foreach (var (key, tag) in ToolHotkeys)
            {
                if (tag == sidebarTag)
                    return WithHotkey(name, key);
            }
            return name;
        }

        /// <summary>
        /// "PlayerDesign" is searched in leftSidePlayers and any other tag in functionalityButtons.
        /// The match uses the Tag of the holder Border, not the button's own Tag, and the first
        /// match wins.
        /// </summary>
        private ToggleButtonControl? FindToolbarToolButton(string sidebarTag)
        {
            Grid? panel = sidebarTag == "PlayerDesign" ? leftSidePlayers : functionalityButtons;
            if (panel is null)
                return null;

            return panel.GetVisualDescendants().OfType<ToggleButtonControl>()
                .FirstOrDefault(b => b.Parent is Border holder && holder.Tag?.ToString() == sidebarTag);
        }

        /// <summary>
        /// Blocked while SuppressSidebarAuto is set, in television mode or while any modal is open,
        /// and when the button is missing, disabled or hidden.
        /// </summary>
        private bool CanPressToolbarToolFromKeyboard(string sidebarTag)
        {
            if (SuppressSidebarAuto || CoachBoardViewModel.TelevisionMode || modalContainer.Children.Count > 0)
                return false;

            ToggleButtonControl? btn = FindToolbarToolButton(sidebarTag);
            return btn is not null && btn.IsEffectivelyEnabled && btn.IsEffectivelyVisible;
        }

        /// <summary>
        /// Flips IsChecked first and then runs the command by hand, because setting IsChecked in
        /// code does not run it the way a click does.
        /// </summary>
        private void PressToolbarToolFromKeyboard(string sidebarTag)
        {
            ToggleButtonControl? btn = FindToolbarToolButton(sidebarTag);
            if (btn is null)
                return;

            btn.IsChecked = !btn.IsChecked;
            if (btn.Command is { } command && command.CanExecute(btn.CommandParameter))
            {
                command.Execute(btn.CommandParameter);
                // Rebuild the sidebar properties once the command has run.
                Dispatcher.UIThread.Post(() => BuildSidebarProperties(null));
            }

            ActivateToolbarTool(btn);
        }

        /// <summary>Cmd/Ctrl+V: if the system clipboard holds an image, import it; otherwise paste board symbols.</summary>
        private async Task PasteFromKeyboardAsync(CoachBoardViewModel viewModel)
        {
            // Web builds skip the clipboard query entirely, so there Ctrl+V always pastes board
            // symbols.
            bool systemClipboardHoldsImage = !viewModel.CommonViewModel.ApplicationTypeIsWeb && await SystemClipboardHoldsImageAsync();

            if (systemClipboardHoldsImage)
            {
                // The view itself is passed as the command parameter for the import.
                if (viewModel.ImportImageCommand.CanExecute(this))
                    viewModel.ImportImageCommand.Execute(this);
            }
            else if (viewModel.PasteSelectedSymbolsCommand.CanExecute(null))
            {
                viewModel.PasteSelectedSymbolsCommand.Execute(null);
            }
        }

        /// <summary>
        /// A bitmap format answers true at once. Otherwise only a file list is inspected, and it
        /// counts when any file's local path is a supported image type.
        /// </summary>
        private async Task<bool> SystemClipboardHoldsImageAsync()
        {
            try
            {
                IClipboard? clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
                if (clipboard is null) return false;

                IReadOnlyList<DataFormat> formats = await clipboard.GetDataFormatsAsync();
                if (formats.Contains(DataFormat.Bitmap)) return true;

                if (!formats.Contains(DataFormat.File)) return false;

                IStorageItem[]? files = await clipboard.TryGetFilesAsync();
                return files is not null && files.Any(f => CoachBoardViewModel.IsSupportedImageFile(f.TryGetLocalPath()));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Clipboard check failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Only empties the bindings; the key handler stays attached and simply finds nothing to
        /// match.
        /// </summary>
        private void DisableHotkeys()
        {
            keyBindings.Clear();
            keyBindings.Clear();
        }
        #endregion

        #region Tools groups
        /// <summary>
        /// Each tag must equal the Tag of a toolbar holder Border for FindToolbarToolButton to find
        /// it. These keys are matched with no modifiers, so they do not clash with Ctrl+C, Ctrl+V
        /// or Ctrl+Meta+F.
        /// </summary>
        private static readonly (Key Key, string Tag)[] ToolHotkeys =
        {
            (Key.L, "Lines"), (Key.T, "Text"), (Key.A, "Areas"),
            (Key.E, "Equipment"), (Key.F, "Formation"),
            (Key.P, "PlayerDesign"), (Key.D, "Freehand")
        };
        #endregion
    }
}
