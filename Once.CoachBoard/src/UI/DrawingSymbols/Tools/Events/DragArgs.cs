/*
 * Drag event data pairing a DragOrigin point with a CurrentPoint.
 */
using Avalonia;
using System;

namespace Once.CoachBoard.UI.DrawingSymbols.Tools.Events
{
    public class DragArgs : EventArgs
    {
        public Point DragOrigin;
        public Point CurrentPoint;
    }
}
