using Once.VideoAnalyser.Database.db;

namespace Once.VideoAnalyser.VideoManager;

/// <summary>
/// Placeholder so that the program builds: the export to one video file (JustExport) is written by
/// the headless-export issue (13), which replaces this file.
/// </summary>
public class VideoExportManager
{
    public Task ExportToSingleFile(List<DBVideoAction> actions, double fps, string bitrate, bool b, string outputPath, int i, bool start, bool reEncode)
    {
        throw new NotSupportedException("The export to one video file is not written yet (issue 13).");
    }
}
