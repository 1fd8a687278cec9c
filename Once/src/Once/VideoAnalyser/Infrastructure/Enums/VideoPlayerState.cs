/*
 * Player playback states; STOPPED is the first member and so the zero default.
 */
namespace Once.VideoAnalyser.Infrastructure.Enums
{
    public enum VideoPlayerState
    {
        STOPPED,
        PLAYING,
        PAUSED,
        ENDED
    }
}
