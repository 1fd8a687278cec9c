/*
 * View kinds; DrawView is the only member and therefore also the default.
 */
namespace Once.VideoAnalyser.Infrastructure.Enums
{
    public enum ViewType
    {
        DrawView
    }
}
