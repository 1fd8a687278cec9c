namespace Once.CoachBoard.Infrastructure.Events
{
    /// <summary>Raised by a drawing tool to ask the canvas for another cursor (see <see cref="AppCursors"/>).</summary>
    public class ChangeCursorEventArgs : EventArgs
    {
        public int CursorId { get; set; }
    }

    /// <summary>Cursor ids carried by <see cref="ChangeCursorEventArgs"/>; the canvas shows the arrow for 0.</summary>
    public enum AppCursors
    {
        ARROW = 0,
        HAND = 1
    }
}
