namespace Once.VideoAnalyser.AI;

/// <summary>
/// Base for mappings between source points and destination points.
/// </summary>
public abstract class PointMapper
{
    public abstract string Serialize();
    public abstract string LearnMapping((double x, double y)[] sourcePoints, (double x, double y)[] destinationPoints);
    public abstract (double x, double y) TransformPoint((double x, double y) sourcePoint);
    /// <summary>
    /// Takes a destination-space point. Validation passes its destination points here despite the
    /// parameter name.
    /// </summary>
    public abstract (double x, double y) InverseTransformPoint((double x, double y) sourcePoint);
    public abstract bool IsLearned();
    public abstract IEnumerable<(double xSrc, double ySrc, double xDst, double yDst)> GetPairedPoints();
}
