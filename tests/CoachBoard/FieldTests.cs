/*
 * Checks that a sport's field lines are drawn at the right places over the board's field image.
 * The test loads the image the canvas uses, picks its line colour, looks up the field definition,
 * then fits it to the bitmap with FieldLayout.DestRect and draws it with FieldRenderer.Draw. The
 * transform that Draw returns maps pitch coordinates to pixels, so points on known lines can be
 * checked in the bitmap.
 */
using Once.CoachBoard.Fields;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Helper;
using SkiaSharp;
using Xunit;

namespace Once.Tests.CoachBoard;

public class FieldTests
{
    [Fact]
    public void Football_full_pitch_lines_are_drawn_over_the_field_image()
    {
        // The board's field image and line colour, as the canvas control picks them.
        using var bitmap = BitmapExtensions.LoadBitmapResource(typeof(DBTraining), "Once.CoachBoard.UI.Resources.Views.Images", "00.png");
        Assert.NotNull(bitmap);
        var lineColor = FieldRenderer.PickLineColor(bitmap);
        Assert.Equal(SKColors.White, lineColor);

        Assert.True(FieldCatalog.TryGet("0", "00", out var definition));
        Assert.False(FieldCatalog.TryGet("1", "10", out _)); // no basketball definition

        // The canvas draws straight into the loaded bitmap, and Flush must run before its pixels
        // are read.
        using var canvas = new SKCanvas(bitmap);
        var rect = FieldLayout.DestRect(definition, bitmap.Width, bitmap.Height, 0.77f);
        var transform = FieldRenderer.Draw(canvas, definition, rect, lineColor);
        canvas.Flush();

        var grass = new SKColor(60, 140, 60);
        // The point is rounded to the nearest pixel, and only a near-white pixel (all channels
        // above 150) counts as a line against the green grass.
        bool IsLine(float xM, float yM)
        {
            var p = transform.ToScreen(xM, yM);
            var c = bitmap.GetPixel((int)MathF.Round(p.X), (int)MathF.Round(p.Y));
            return c.Red > 150 && c.Green > 150 && c.Blue > 150;
        }
        // The points are in pitch metres: 52.5 is half of a 105 m length, 34 is half of a 68 m
        // width, 9.15 is the centre-circle radius and 16.5 is the depth of the penalty box.
        Assert.True(IsLine(52.5f, 20f));                          // halfway line
        Assert.True(IsLine(30f, 0f));                             // touchline
        Assert.True(IsLine(52.5f, 34f + 9.15f));                  // centre circle
        Assert.True(IsLine(16.5f, 34f));                          // penalty box
        Assert.False(IsLine(30f, 20f));                           // open grass
        // Pixel (3,3) lies outside the rectangle the lines were fitted to, so it keeps the image's
        // own grass colour.
        Assert.Equal(grass, bitmap.GetPixel(3, 3));               // outside the board
    }
}
