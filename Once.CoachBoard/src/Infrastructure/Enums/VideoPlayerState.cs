/*
 * Names four video player states: stopped, playing, paused and ended.
 */
namespace Once.CoachBoard.Infrastructure.Enums;

public enum VideoPlayerState
{
    STOPPED,
    PLAYING,
    PAUSED,
    ENDED,
}
