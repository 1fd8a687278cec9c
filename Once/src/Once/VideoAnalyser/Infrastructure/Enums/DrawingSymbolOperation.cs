/*
 * Edit kinds for drawing symbols; ADD is first, so the zero default is ADD, not NONE.
 */
namespace Once.VideoAnalyser.Infrastructure.Enums
{
    public enum DrawingSymbolOperation
    {
        ADD,
        REMOVE,
        POSITION,
        RESIZE_SINGLE,
        RESIZE_ALL,
        NONE
    }
}
