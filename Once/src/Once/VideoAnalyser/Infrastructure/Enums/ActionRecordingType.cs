/*
 * Lists the two ways an action can be recorded, Continuous and Singleclick.
 */
namespace Once.VideoAnalyser.Infrastructure.Enums
{
    public enum ActionRecordingType
    {
        Continuous,
        Singleclick
    }
}
