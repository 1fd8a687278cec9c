/*
 * Exposes the drawing surface's tool, symbol collections, edit mode and selection as Avalonia
 * direct properties whose accessors go straight to the control's own CLR properties, so bindings
 * read and write that state directly. It also holds a latch that decides whether a second-button
 * context request is let through around a drag, and a record of symbol ids placed on one board
 * frame that lapses at a tick deadline. Both helpers keep their state privately and answer yes/no
 * questions from their callers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.Views.CoachBoard;

namespace Once.CoachBoard.UI.Controls
{
    /// <summary>
    /// The coach whiteboard's drawing surface.
    /// </summary>
    public partial class SKCanvasViewControl : UserControl, IDrawingTarget
    {
        /// <summary>
        /// A direct property keeps no value in the property system; the lambdas delegate to the CLR
        /// property, so bound changes are only announced if that property's setter raises them.
        /// </summary>
        public static readonly DirectProperty<SKCanvasViewControl, DrawingToolCategory> DrawingToolCategoryProperty =
           AvaloniaProperty.RegisterDirect<SKCanvasViewControl, DrawingToolCategory>
             (nameof(DrawingToolCategory), o => o.DrawingToolCategory, (o, v) => o.DrawingToolCategory = v);

        public static readonly DirectProperty<SKCanvasViewControl, DrawingTool> CurrentDrawingToolProperty =
           AvaloniaProperty.RegisterDirect<SKCanvasViewControl, DrawingTool>
             (nameof(CurrentDrawingTool), o => o.CurrentDrawingTool, (o, v) => o.CurrentDrawingTool = v);

        public static readonly DirectProperty<SKCanvasViewControl, ObservableCollection<DrawingSymbol>> DrawingSymbolsProperty =
           AvaloniaProperty.RegisterDirect<SKCanvasViewControl, ObservableCollection<DrawingSymbol>>
             (nameof(DrawingSymbols), o => o.DrawingSymbols, (o, v) => o.DrawingSymbols = v);

        public static readonly DirectProperty<SKCanvasViewControl, ObservableCollection<DrawingSymbol>> VisibleDrawingSymbolsProperty =
           AvaloniaProperty.RegisterDirect<SKCanvasViewControl, ObservableCollection<DrawingSymbol>>
             (nameof(VisibleDrawingSymbols), o => o.VisibleDrawingSymbols, (o, v) => o.VisibleDrawingSymbols = v);

        public static readonly DirectProperty<SKCanvasViewControl, bool> IsInEditModeProperty =
           AvaloniaProperty.RegisterDirect<SKCanvasViewControl, bool>
             (nameof(IsInEditMode), o => o.IsInEditMode, (o, v) => o.IsInEditMode = v);

        public static readonly DirectProperty<SKCanvasViewControl, DrawingSymbol> SelectedDrawingSymbolProperty =
           AvaloniaProperty.RegisterDirect<SKCanvasViewControl, DrawingSymbol>
             (nameof(SelectedDrawingSymbol), o => o.SelectedDrawingSymbol, (o, v) => o.SelectedDrawingSymbol = v);

        private static readonly Size DefaultDoubleTapSize = new Size(50d, 50d);

        /// <summary>
        /// Latch for second-button context requests: armed by a press that does not abort the drag in
        /// progress, disarmed when the drag ends without committing, and consumed by the next request.
        /// </summary>
        public struct SecondaryButtonContextGate
        {
            private bool _armed;

            public bool IsArmed => _armed;

            public void OnPress(bool dragActive, bool pressAbortsDrag)
            {
                // A press with no drag running, or one that aborts the drag, leaves the gate
                // disarmed; only dragActive=true with pressAbortsDrag=false arms it.
                _armed = dragActive && !pressAbortsDrag;
            }

            public void OnDragEnded(bool commit)
            {
                // A committed drag leaves the latch as it was, so a request following the commit
                // is still admitted.
                if (!commit)
                {
                    _armed = false;
                }
            }

            public bool ConsumeContextRequest(bool dragActive, bool pointerSourced)
            {
                // Requests not sourced from a pointer are refused without touching the latch, so
                // an armed state survives them.
                if (!pointerSourced)
                {
                    return false;
                }

                // Admitted if armed or a drag is still running; the latch is cleared either way,
                // so one arming admits at most one request.
                var admitted = _armed | dragActive;
                _armed = false;
                return admitted;
            }
        }

        /// <summary>
        /// Symbol ids recently placed on one board frame, valid until a tick count deadline.
        /// </summary>
        private sealed class FreshTrace
        {
            private readonly HashSet<string> _ids;
            private readonly DBCoachBoard _frame;
            private readonly long _untilTicks;

            public FreshTrace(IEnumerable<string> ids, DBCoachBoard frame, long untilTicks)
            {
                // Copying into a set means later changes to the source sequence do not affect
                // lookups, and duplicate ids collapse.
                _ids = new HashSet<string>(ids);
                _frame = frame;
                _untilTicks = untilTicks;
            }

            /// <summary>
            /// Environment.TickCount64 counts milliseconds; the trace is still valid at exactly the
            /// deadline and expires only after it.
            /// </summary>
            public bool IsExpired => Environment.TickCount64 > _untilTicks;

            /// <summary>
            /// Frames match by reference, not contents; a trace built with a null frame matches
            /// nothing, not even null.
            /// </summary>
            public bool Matches(DBCoachBoard frame)
                => _frame != null && ReferenceEquals(_frame, frame);

            /// <summary>
            /// Null or empty ids never match, whatever the set holds.
            /// </summary>
            public bool Contains(string id)
                => !string.IsNullOrEmpty(id) && _ids.Contains(id);
        }
    }
}
