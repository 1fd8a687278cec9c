/*
 * Abstract contract for a mapping between two 2D coordinate spaces. LearnMapping fits it from
 * paired point arrays, TransformPoint and InverseTransformPoint map in either direction, and
 * Serialize turns it into text.
 */
namespace Once.VideoAnalyser.AI;

public abstract class PointMapper
{
    public abstract string Serialize();
    public abstract string LearnMapping((double X, double Y)[] sourcePoints, (double X, double Y)[] destinationPoints);
    public abstract (double X, double Y) TransformPoint((double X, double Y) sourcePoint);
    public abstract (double X, double Y) InverseTransformPoint((double X, double Y) sourcePoint);
    public abstract bool IsLearned();
    public abstract IEnumerable<(double X, double Y, double NX, double NY)> GetPairedPoints();
}
