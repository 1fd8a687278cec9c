/*
 * Tests the homography-based mappers: fitting one homography from point pairs, RANSAC over
 * detected keypoints against a 12-point field template, checking a fit for plausibility, blending
 * calibrations over time, and the FieldMapper text form. LearnMapping returning null is treated as
 * success throughout.
 */
using Once.VideoAnalyser.AI;
using Xunit;

namespace Once.Tests.AI;

public class HomographyMapperTests
{
    [Fact]
    public void Simple_homography_learns_a_known_mapping_and_maps_there_and_back()
    {
        // x' = 2x + 10, y' = 3y - 5: an affine map is a homography.
        var src = new (double X, double Y)[] { (0, 0), (100, 0), (100, 50), (0, 50), (50, 25) };
        var dst = src.Select(p => (2 * p.X + 10, 3 * p.Y - 5)).ToArray();
        var mapper = new SimpleHomographyPointMapper();
        Assert.Null(mapper.LearnMapping(src, dst));
        Assert.True(mapper.IsLearned());

        var mapped = mapper.TransformPoint((30, 40));
        // (30,40) maps to 2*30+10 = 70 and 3*40-5 = 115; the third argument compares to 3 decimal
        // places.
        Assert.Equal(70, mapped.X, 3);
        Assert.Equal(115, mapped.Y, 3);
        var back = mapper.InverseTransformPoint(mapped);
        Assert.Equal(30, back.X, 3);
        Assert.Equal(40, back.Y, 3);
    }

    // A camera-like perspective from a 105 x 68 field (metres) to normalized frame coordinates.
    static (double X, double Y) FieldToFrame((double X, double Y) f)
    {
        // The divisor grows with y, so far points draw together: (0,0) gives (0.05,0.1) and
        // (105,68) gives about (0.86,0.80).
        double d = 0.004 * f.Y + 1;
        return ((0.008 * f.X + 0.003 * f.Y + 0.05) / d, (0.001 * f.X + 0.012 * f.Y + 0.1) / d);
    }

    /// <summary>
    /// Field points in metres. A keypoint's id picks its point here by index, which the swap below
    /// relies on.
    /// </summary>
    static readonly (double X, double Y)[] Template =
        [(0, 0), (52.5, 0), (105, 0), (0, 68), (52.5, 68), (105, 68), (16.5, 13.84), (16.5, 54.16), (88.5, 13.84), (88.5, 54.16), (52.5, 34), (11, 34)];

    [Fact]
    public void Ransac_recovers_the_homography_and_flags_swapped_keypoints()
    {
        // Frame pixels (1000 x 600) of each template point; keypoints 0 and 5 name each other's slot.
        var kps = Template.Select((t, i) =>
        {
            var p = FieldToFrame(t);
            return new DetectedKeypoint(i == 0 ? 5 : i == 5 ? 0 : i, (float)(p.X * 1000), (float)(p.Y * 600), 0.9f);
        }).ToArray();

        var (H, inliers) = HomographyRansac.Estimate(kps, Template);

        // Only the two swapped keypoints fall outside the fit, so the other ten are inliers.
        Assert.Equal(Enumerable.Range(0, 12).Select(i => i != 0 && i != 5), inliers);
        foreach (var i in new[] { 3, 10, 11 })
        {
            // H maps frame pixels to field metres, with its last row giving the perspective
            // divisor w. Points 3, 10 and 11 are among the unswapped keypoints.
            double x = kps[i].X, y = kps[i].Y, w = H[2, 0] * x + H[2, 1] * y + H[2, 2];
            Assert.Equal(Template[i].X, (H[0, 0] * x + H[0, 1] * y + H[0, 2]) / w, 1);
            Assert.Equal(Template[i].Y, (H[1, 0] * x + H[1, 1] * y + H[1, 2]) / w, 1);
        }
    }

    [Fact]
    public void Validation_accepts_a_fitting_mapping_and_rejects_one_with_a_misplaced_point()
    {
        // Seven pairs: the six points on the two long edges plus the centre spot, with sources in
        // normalized frame units.
        var dst = Template[..6].Append(Template[10]).ToArray();
        var src = dst.Select(FieldToFrame).ToArray();
        var good = new SimpleHomographyPointMapper();
        Assert.Null(good.LearnMapping(src, dst));
        Assert.Equal("", HomographyValidation.Validate(good, src, dst, 105, 68));

        // The centre spot claimed 20 m off: the least-squares fit can no longer match every pair.
        var wrong = dst.ToArray();
        wrong[6] = (72.5, 34);
        var bad = new SimpleHomographyPointMapper();
        Assert.Null(bad.LearnMapping(src, wrong));
        Assert.Equal("invalid field mapping: reprojection error is too high", HomographyValidation.Validate(bad, src, wrong, 105, 68));
        // Three pairs give the count message even though good holds a valid mapping, and the field
        // size may be left out.
        Assert.Equal("invalid field mapping: need at least 4 correspondences", HomographyValidation.Validate(good, src[..3], dst[..3]));
    }

    static SimpleHomographyPointMapper Shifted(double dx)
    {
        // The unit square is mapped to a 100 x 50 rectangle shifted by dx, so (0.5,0.5) goes to
        // (50 + dx, 25).
        var src = new (double X, double Y)[] { (0, 0), (1, 0), (1, 1), (0, 1) };
        var m = new SimpleHomographyPointMapper();
        m.LearnMapping(src, src.Select(p => (p.X * 100 + dx, p.Y * 50)).ToArray());
        return m;
    }

    [Fact]
    public void Temporal_mapper_blends_neighbours_falls_back_to_the_nearest_and_expires()
    {
        var tm = new TemporalPointMapper();
        tm.Add(Shifted(0), 10);
        tm.Add(Shifted(8), 12);

        // t = 10.5: three quarters of the mapping at 10, one quarter of the one at 12.
        var ((x, y), ok) = tm.GetTransformMapPoint((0.5, 0.5), 10.5, false);
        Assert.True(ok);
        // Shifted gives 50 at 10 s and 58 at 12 s, so the blend is 0.75*50 + 0.25*58 = 52.
        Assert.Equal(52, x, 6);
        Assert.Equal(25, y, 6);
        var ((bx, _), bok) = tm.GetTransformMapPoint((52, 25), 10.5, true);
        Assert.True(bok);
        Assert.Equal(0.5, bx, 2);

        // Past the last mapping at 12 s, the nearest one is used. At 1.4 s later it still gives
        // 58; at 1.6 s later there is none.
        Assert.Equal(58, tm.TransformPoint((0.5, 0.5), 13.4).Item1.Item1, 6);
        Assert.False(tm.TransformPoint((0.5, 0.5), 13.6).Item2);
        // No mapping is stored at 11 s, so it exists there only when interpolation counts.
        Assert.True(tm.ExistsAtTime(11, considerInterpolated: true));
        Assert.False(tm.ExistsAtTime(11));
    }

    [Fact]
    public void Field_mapper_round_trips_through_its_text_form()
    {
        var fm = new FieldMapper("Futsal", 40, 20);
        fm.TemporalPointMapper.Add(Shifted(0), 1.25);
        fm.TemporalPointMapper.Add(Shifted(3), 2.5);
        var text = fm.Serialize();

        var back = FieldMapper.Deserialize(text);
        Assert.NotNull(back);
        Assert.Equal(("Futsal", 40.0, 20.0), (back.Type, back.Width, back.Height));
        Assert.Equal([1.25, 2.5], back.TemporalPointMapper.MappedTimeValues);
        Assert.Equal(text, back.Serialize());
        Assert.Equal(fm.GetPairedPoints(2.5), back.GetPairedPoints(2.5));

        // A new size drops the calibration; text that is not a field mapper gives null.
        back.Width = 42;
        Assert.Empty(back.TemporalPointMapper.MappedTimeValues);
        Assert.Null(FieldMapper.Deserialize("Futsal"));
    }
}
