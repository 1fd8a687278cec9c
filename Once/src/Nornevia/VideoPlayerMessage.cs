/*
 * Commands that other threads queue for VideoPlayer's loop; the loop reports each handled message
 * through OnProcessed or OnRejected, while messages still queued when the loop ends get neither.
 */
using System;

namespace Nornevia;

public abstract class VideoPlayerMessage
{
    public DateTime Timestamp { get; } = DateTime.UtcNow;
    public Action? OnProcessed { get; set; } = null;
    public Action<string>? OnRejected { get; set; } = null;
}

public class VideoPlayerMessage_Seek : VideoPlayerMessage
{
    public double Time { get; set; }
}

public class VideoPlayerMessage_SetEndTime : VideoPlayerMessage
{
    public double Time { get; set; }
}

public class VideoPlayerMessage_Play : VideoPlayerMessage
{

} 

public class VideoPlayerMessage_Pause : VideoPlayerMessage
{

} 

public class VideoPlayerMessage_TogglePlayPause : VideoPlayerMessage
{

}

/// <summary>
/// Ends message handling for the current callback; right after a seek it makes that seek render
/// immediately.
/// </summary>
public class VideoPlayerMessage_Continue : VideoPlayerMessage
{

} 

public class VideoPlayerMessage_SetSpeed : VideoPlayerMessage
{
    public double Speed { get; set; }
}

public class VideoPlayerMessage_ExitLoop : VideoPlayerMessage
{

}
