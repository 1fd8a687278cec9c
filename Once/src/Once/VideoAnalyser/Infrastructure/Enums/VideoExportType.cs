/*
 * Three export layouts: one video file, one folder, or several folders.
 */
namespace Once.VideoAnalyser.Infrastructure.Enums
{
    public enum VideoExportType
    {
        SingleVideoFile,
        SingleVideoFolder,
        MultipleVideoFolders
    }
}
