/*
 * Draws one element of each board symbol type on its own bitmap and checks that the symbol appears
 * where the element places it. Non-black pixels are counted inside and outside a box around the
 * element's position.
 */
using SkiaSharp;
using Xunit;

namespace Once.Tests.CoachBoard;

public class SymbolDrawingTests
{
    /// <summary>
    /// One theory case is made for each type name that BoardElements knows.
    /// </summary>
    public static TheoryData<string> Types => new(BoardElements.Types);

    [Theory]
    [MemberData(nameof(Types))]
    public void Each_symbol_type_is_built_from_its_element_and_drawn_where_it_is(string type)
    {
        // The symbol built from the element must be of the class named by its type string.
        using var bitmap = BoardElements.Draw(BoardElements.Create(type), out var symbol);
        Assert.Equal(type, symbol.GetType().Name);

        int inside = 0, outside = 0;
        for (int y = 0; y < bitmap.Height; y++)
            for (int x = 0; x < bitmap.Width; x++)
                if (bitmap.GetPixel(x, y) != SKColors.Black)
                {
                    // Everything is laid between 0.3 and 0.7 of the board (with room for line ends and rings).
                    if (x >= 80 && x < 320 && y >= 60 && y < 240) inside++; else outside++;
                }
        // More than 50 drawn pixels must fall inside the box and none outside it, so a symbol
        // drawn in the wrong place or too large fails.
        Assert.True(inside > 50, $"{type} drew {inside} pixels where it is");
        Assert.Equal(0, outside);
    }
}
