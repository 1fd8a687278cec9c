using Nornevia;
using Xunit;

namespace Once.Tests.Video;

public class ImageConverterTests
{
    [Fact]
    public void Convert_ScalesRgb24ToBgra()
    {
        // 4x2 solid red, scaled to 2x1 BGRA
        var src = new byte[4 * 2 * 3];
        for (int i = 0; i < src.Length; i += 3)
            src[i] = 255;
        var dst = new byte[ImageConverter.CalculateBufferSize(2, 1, "bgra")];

        using (var converter = new ImageConverter(4, 2, "rgb24", 2, 1, "bgra", ImageConverter.ALGORITHM_POINT))
            converter.Convert(new[] { src }, new[] { 12, 0, 0, 0 }, new[] { dst }, new[] { 8, 0, 0, 0 });

        // Red in BGRA is 0, 0, 255 with alpha 255, repeated for both output pixels.
        Assert.Equal(new byte[] { 0, 0, 255, 255, 0, 0, 255, 255 }, dst);
    }

    [Fact]
    public void CalculateBufferSize_PlanarFormat_AndUnknownFormatThrows()
    {
        // yuv420p holds a full-size luma plane plus two quarter-size chroma planes: 64 × 48 × 1.5
        // = 4608 bytes.
        Assert.Equal(64 * 48 * 3 / 2, ImageConverter.CalculateBufferSize(64, 48, "yuv420p"));
        Assert.Throws<Exception>(() => ImageConverter.CalculateBufferSize(64, 48, "no-such-format"));
        Assert.Throws<Exception>(() => new ImageConverter(4, 2, "no-such-format", 2, 1, "bgra"));
    }
}
