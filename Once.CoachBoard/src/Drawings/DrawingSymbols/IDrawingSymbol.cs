/*
 * Declares what a drawable symbol must offer: taking its view model, painting onto a SkiaSharp
 * canvas, hit-testing points, converting between relative and absolute coordinates, and tracking
 * animation frames.
 */
using Avalonia.Media;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public interface IDrawingSymbol
    {
        public void SetViewModel(DrawingSymbolViewModelBase viewModel);
        public void Draw(SKCanvas canvas);
        /// <summary>
        /// Callers that pass only a point get useBoundingBoxOnly as false.
        /// </summary>
        public bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false);
        public bool IsColorTransparent(SKColor color);

        public void SetDrawingCanvas(SKCanvas canvas);
        public void SetCanvasSize(SKPoint size);
        public void SetAbsoluteSize(SKPoint size);
        public void SetRelativeSize(SKPoint size);
        public SKPoint ConvertToAbsolutePoint(SKPoint relativePoint);
        public SKPoint ConvertToRelativePoint(SKPoint absolutePoint);
        public abstract void Reset();

        public bool DoesRequireMatrixTransform();
        public void SetAnimationFrame(int frameIndex);
        public int GetAnimationFrame();
        public void SetCurrentAnimationIndex(int index);
    }
}
