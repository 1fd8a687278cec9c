/*
 * Keeps the movement-path entries of a drawing symbol's context menu in step with what the canvas
 * control allows. Update first strips every entry it added before, recognised by a shared Tag. It
 * then adds a straighten entry only when the path can be straightened, and always adds a
 * reset-position entry, which is disabled when a reset is not possible. Each entry runs its action
 * on pointer press and then hides the menu.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;

using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.VideoAnalyser.Localization;

namespace Once.CoachBoard.UI.Controls
{
    /// <summary>
    /// Helper for the movement paths bits
    /// </summary>
    internal static class MovementPathContextActions
    {
        private const string EntryTag = "curvedMovementAction";

        /// <summary>
        /// Update the element context menu for the movement paths
        /// </summary>
        public static void Update(DrawingSymbolEditElement? editElement, SKCanvasViewControl? control)
        {
            if (editElement == null || control == null)
            {
                return;
            }

            var menu = editElement.SymbolContextMenu;
            if (menu == null)
            {
                return;
            }

            // Removal happens before the symbol check, so repeated calls never stack duplicates,
            // and a symbol without an element ends up with none of these entries.
            RemoveOwnEntries(menu);

            var symbol = editElement.DrawingSymbol;
            if (symbol?.Element == null)
            {
                return;
            }

            if (control.CanStraightenMovementPath(symbol))
            {
                menu.Items.Add(BuildEntry(menu, Labels.GetLabel("CoachBoard_MenuItem_StraightPath"), () => control.StraightenMovementPath(symbol), true));
            }

            menu.Items.Add(BuildEntry(
                menu,
                Labels.GetLabel("CoachBoard_MenuItem_ResetPosition"),
                () => control.ResetSymbolPosition(symbol),
                control.CanResetSymbolPosition(symbol)));
        }

        private static void RemoveOwnEntries(ContextMenu menu)
        {
            // Walking backwards means RemoveAt shifts only indices that were already visited.
            for (var i = menu.Items.Count - 1; i >= 0; i--)
            {
                if (menu.Items[i] is MenuItem mi && Equals(mi.Tag, EntryTag))
                {
                    menu.Items.RemoveAt(i);
                }
            }
        }

        private static MenuItem BuildEntry(ContextMenu menu, string header, Action action, bool enabled)
        {
            var item = new MenuItem
            {
                Header = enabled ? header : new TextBlock
                {
                    Text = header,
                    Foreground = Brushes.Gray,
                    Opacity = 0.5
                },
                FontSize = 16,
                Tag = EntryTag,
                IsEnabled = enabled,
                IsVisible = true
            };

            // The action runs on the press itself rather than on a click, and the menu is then
            // hidden by setting IsVisible to false.
            item.PointerPressed += (_, e) =>
            {
                e.Handled = true;
                action();
                menu.IsVisible = false;
            };

            return item;
        }
    }
}
