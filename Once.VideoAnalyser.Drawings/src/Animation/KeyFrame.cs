using SkiaSharp;

namespace Once.VideoAnalyser.Drawings.DrawingSymbols.Animation;

/// <summary>
/// One point of a movement in time: where a symbol stands at a given time.
/// </summary>
public class KeyFrame
{
    public double Time { get; set; }
    public SKPoint Position { get; set; }
}
