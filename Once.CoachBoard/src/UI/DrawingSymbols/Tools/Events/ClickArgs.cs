/*
 * Click event data holding two points: ClickPoint and ClickPointPositionRelative.
 */
using Avalonia;
using System;

namespace Once.CoachBoard.UI.DrawingSymbols.Tools.Events
{
    public class ClickArgs : EventArgs
    {
        public Point ClickPoint;
        public Point ClickPointPositionRelative;
    }
}
