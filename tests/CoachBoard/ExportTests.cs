using Avalonia.Headless.XUnit;
using SkiaSharp;
using Xunit;

namespace Once.Tests.CoachBoard;

[Collection("DataDirectory")]
public class ExportTests
{
    [AvaloniaFact]
    public void Png_export_writes_the_board_with_its_training_details()
    {
        using var board = new ExportBoard();
        string path = Path.Combine(board.Folder, "drill.png");

        board.PressExportOption("CoachBoard_ExportOptionsDialog_ExportToPNG_Tooltip");
        board.AnswerSavePicker(path);
        ExportBoard.RunUntil(() => board.Vm.ProgressDialogViewModel?.ExportFinished == true);

        using var png = SKBitmap.Decode(path);
        Assert.NotNull(png);
        Assert.Equal(1554, png.Width);
    }
}
