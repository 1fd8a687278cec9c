/*
 * Pointer-move event data; TextDrawingTool.OnMouseMove converts PointerPosition to an SKPoint for
 * hit testing.
 */
using Avalonia;
using System;

namespace Once.CoachBoard.UI.DrawingSymbols.Tools.Events
{
    public class MouseMoveArgs : EventArgs
    {
        public Point PointerPosition;
    }
}
