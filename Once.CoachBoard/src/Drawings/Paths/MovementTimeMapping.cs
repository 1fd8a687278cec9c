namespace Once.CoachBoard.Drawings.Paths;

/// <summary>
/// Time mapping between activation time and the route parameter used for entry-path playback.
/// </summary>
public static class MovementTimeMapping
{
    /// <summary>
    /// Identity: NaN/infinity pass through unchanged so the spline's own guards handle them.
    /// </summary>
    public static double Map(double t) => t;
}
