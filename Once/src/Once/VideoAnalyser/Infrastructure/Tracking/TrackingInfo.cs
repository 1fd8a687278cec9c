using SkiaSharp;

namespace Once.VideoAnalyser.Infrastructure.Tracking;

/// <summary>
/// The bounding box of a tracked object, relative to the drawing it belongs to.
/// </summary>
public class TrackingInfo
{
    public SKPoint BoundingBoxOffset { get; set; }
    public SKSize BoundingBoxSize { get; set; }
}
