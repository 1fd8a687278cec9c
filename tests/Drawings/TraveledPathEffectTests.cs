using Once.VideoAnalyser.AI;
using Once.VideoAnalyser.Drawings.DrawingSymbols;
using Once.VideoAnalyser.Drawings.DrawingSymbols.Animation;
using SkiaSharp;
using Xunit;

namespace Once.Tests.Drawings;

public class TraveledPathEffectTests
{
    [Fact]
    public void Path_is_drawn_through_the_field_mapping_only_inside_its_time_window()
    {
        // One calibration (normalized frame -> 105 x 68 field) stamped every 2 s over 0..10 s.
        var tm = new TemporalPointMapper();
        var src = new (double X, double Y)[] { (0, 0), (1, 0), (1, 1), (0, 1) };
        for (int t = 0; t <= 10; t += 2)
        {
            var m = new SimpleHomographyPointMapper();
            m.LearnMapping(src, src.Select(p => (p.X * 105, p.Y * 68)).ToArray());
            tm.Add(m, t);
        }
        // A player running right along the middle line: x = 0.1 + 0.08 t (normalized frame).
        var keyFrames = Enumerable.Range(0, 101).Select(i => new KeyFrame { Time = i / 10.0, Position = new SKPoint(0.1f + 0.008f * i, 0.5f) }).ToList();

        var effect = new TraveledPathEffect(tm.GetTransformMapPoint);
        effect.LoadKeyFrameData(keyFrames);
        using var bitmap = new SKBitmap(200, 100);
        bitmap.Erase(SKColors.Transparent);
        using (var canvas = new SKCanvas(bitmap))
            effect.DrawPath(canvas, new SKPoint(200, 100), 5.05);

        // At 5.05 s the trail covers about 2..5 s, i.e. x = 20 + 16 t from 52 to 100 on a 200-wide canvas.
        Assert.Equal(SKColors.Orange.WithAlpha(255), bitmap.GetPixel(80, 50));
        Assert.Equal(0, bitmap.GetPixel(80, 40).Alpha);
        Assert.Equal(0, bitmap.GetPixel(30, 50).Alpha);   // 0.6 s: older than the history
        Assert.Equal(0, bitmap.GetPixel(140, 50).Alpha);  // 7.5 s: still to come
    }
}
