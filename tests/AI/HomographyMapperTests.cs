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
        Assert.Equal(70, mapped.X, 3);
        Assert.Equal(115, mapped.Y, 3);
        var back = mapper.InverseTransformPoint(mapped);
        Assert.Equal(30, back.X, 3);
        Assert.Equal(40, back.Y, 3);
    }
}
