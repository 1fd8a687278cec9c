/*
 * Helpers for the coach board view: a thin scrollbar style factory, a canvas redraw hook, desktop
 * clipboard clearing, and small classes that hold the state their event handlers share.
 * MovementPathMenu links a button, its context menu, a chevron and a hover inset. Its
 * consumeNextClick flag stops the press that dismissed the menu from reopening it.
 * MovementPathMenuItem writes the chosen display into the view model and refreshes the check marks
 * through its owner.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.UI.Controls;
using Once.VideoAnalyser.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace Once.CoachBoard.UI.Views.CoachBoard;

public partial class CoachBoardView : UserControl
{
    /// <summary>
    /// The caller supplies both the selector and the template. The style fixes height and minimum
    /// height at 5, with a transparent background and zero margin.
    /// </summary>
    private static Style CreateThinScrollBarStyle(Func<Selector, Selector> selector, FuncControlTemplate<ScrollBar> template)
    {
        var style = new Style(selector);
        style.Setters.Add(new Setter(Layoutable.HeightProperty, 5.0));
        style.Setters.Add(new Setter(Layoutable.MinHeightProperty, 5.0));
        style.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent));
        style.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0)));
        style.Setters.Add(new Setter(TemplatedControl.TemplateProperty, template));
        return style;
    }

    /// <summary>
    /// Every property change redraws the canvas except PulseRadius. A null PropertyName also
    /// triggers a redraw.
    /// </summary>
    private void OnViewModelPropertyChanged(object a, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(CoachBoardViewModel.PulseRadius))
        {
            CoachBoardViewModel.CanvasViewControl?.RequestRedraw();
        }
    }

    /// <summary>
    /// Despite the name, this only clears the system clipboard. It writes nothing to it.
    /// </summary>
    public async void ReplaceSystemClipboardWithBoardCopy()
    {
        // `is not false` returns when the flag is true, or when it is null because the view model
        // or CommonViewModel is missing. The method continues only when the flag is explicitly
        // false.
        if (CoachBoardViewModel?.CommonViewModel?.ApplicationTypeIsWeb is not false)
        {
            return;
        }

        try
        {
            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;

            if (clipboard != null)
            {
                await clipboard.ClearAsync();
            }
        }
        catch (Exception exc)
        {
            // The exception is logged and swallowed. In an async void method it would otherwise
            // escape to the UI synchronization context.
            Console.WriteLine($"Clipboard clear failed: {exc.Message}");
        }
    }

    /// <summary>
    /// Invokes the background drawing delegate once against a throwaway 1x1 bitmap. `background`
    /// must be assigned before Run, or the call throws.
    /// </summary>
    private sealed class CanvasBackgroundWarmup
    {
        public Action<SKCanvas> background;

        public CanvasBackgroundWarmup()
        {
        }

        internal void Run()
        {
            using (var bitmap = new SKBitmap(1, 1))
            using (var texCanvas = new SKCanvas(bitmap))
            {
                background(texCanvas);
            }
        }
    }

    private sealed class MovementToggleTooltip
    {
        public Border border;
        public ToggleButtonControl toggle;

        public MovementToggleTooltip()
        {
        }

        internal void UpdateTooltip()
        {
            // A checked toggle shows the curved-movement label; an unchecked one shows the
            // straight-movement label.
            ApplyBottomBarTooltip(border, Labels.GetLabel(toggle.IsChecked ? "CoachBoardView_CurvedMovement" : "CoachBoardView_StraightMovement"));
        }

        internal void OnTogglePropertyChanged(object a, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property == ToggleButtonControl.IsCheckedProperty)
            {
                UpdateTooltip();
            }
        }
    }

    private sealed class MovementPathMenu
    {
        /// <summary>
        /// Each entry holds a menu item, its check-mark visual, and the display value that item
        /// selects.
        /// </summary>
        public List<(MenuItem, Avalonia.Controls.Shapes.Path, MovementPathDisplay)> items;
        public CoachBoardViewModel vm;
        public bool consumeNextClick;
        public ContextMenu menu;
        public Button button;
        public Border hoverInset;
        public global::Avalonia.Controls.Shapes.Path chevron;

        public MovementPathMenu()
        {
        }

        internal void UpdateSelection()
        {
            // An item is checked and its mark made opaque only if its value equals the view
            // model's. If no value matches, every item stays unchecked.
            foreach (var (item, visual, display) in items)
            {
                var selected = vm.MovementPathDisplay == display;
                item.IsChecked = selected;
                visual.Opacity = selected ? 1 : 0;
            }
        }

        internal void OnViewModelPropertyChanged(object a, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CoachBoardViewModel.MovementPathDisplay))
            {
                UpdateSelection();
            }
        }

        internal void OnButtonClick(object a, Avalonia.Interactivity.RoutedEventArgs b)
        {
            // The press that closed the menu was captured in CaptureButtonPressed. Its Click is
            // swallowed here so the menu does not reopen immediately.
            if (consumeNextClick)
            {
                consumeNextClick = false;
                return;
            }

            if (menu.IsOpen) return;
            UpdateSelection();
            menu.Open(button);
        }

        internal void OnButtonPropertyChanged(object a, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property == Button.IsPressedProperty && (e.NewValue is bool pressed && pressed == false))
            {
                // Button clears IsPressed before raising Click. Posting the reset at Input
                // priority lets that Click see the flag first.
                Dispatcher.UIThread.Post(ResetConsumeNextClick, DispatcherPriority.Input);
            }
        }

        internal void ResetConsumeNextClick()
        {
            consumeNextClick = false;
        }

        internal void OnPointerEntered(object a, PointerEventArgs b)
        {
            hoverInset.Background = HoverBrush;
        }

        internal void OnPointerExited(object a, PointerEventArgs b)
        {
            // While the menu is open, the highlight stays even after the pointer leaves.
            if (!menu.IsOpen) hoverInset.Background = Brushes.Transparent;
        }

        internal void OnMenuOpened(object a, Avalonia.Interactivity.RoutedEventArgs b)
        {
            hoverInset.Background = HoverBrush;
            // While open, the chevron points up; it returns to pointing down on close.
            chevron.Data = global::Avalonia.Media.Geometry.Parse("M 1,5 L 5,1 L 9,5");
        }

        internal void OnMenuClosed(object a, Avalonia.Interactivity.RoutedEventArgs b)
        {
            // Posting lets IsPressed show whether the click that closed the menu landed on this
            // button.
            Dispatcher.UIThread.Post(CaptureButtonPressed, DispatcherPriority.Input);
            chevron.Data = global::Avalonia.Media.Geometry.Parse("M 1,1 L 5,5 L 9,1");
            if (!button.IsPointerOver) hoverInset.Background = Brushes.Transparent;
        }

        internal void CaptureButtonPressed()
        {
            consumeNextClick = button.IsPressed;
        }
    }

    private sealed class MovementPathMenuItem
    {
        public MenuItem item;
        public MovementPathDisplay chosen;
        public MovementPathMenu owner;

        public MovementPathMenuItem()
        {
        }

        internal void OnItemPropertyChanged(object a, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property == SelectingItemsControl.IsSelectedProperty)
            {
                // The selected item, for example one reached by keyboard, gets the hover brush.
                item.Background = item.IsSelected ? HoverBrush : Brushes.Transparent;
            }
        }

        internal void OnItemClick(object a, Avalonia.Interactivity.RoutedEventArgs b)
        {
            // UpdateSelection is called directly, so the check marks refresh even if nothing
            // listens for the property change.
            owner.vm.MovementPathDisplay = chosen;
            owner.UpdateSelection();
        }
    }
}

/// <summary>
/// Pairs a sidebar control with a symbol name. Both are init-only and are expected to be set at
/// construction.
/// </summary>
public class SidebarButtonInfo
{
    public UserControl Button { get; init; } = null!;
    public string SymbolName { get; init; } = null!;
}
