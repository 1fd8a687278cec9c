using SkiaSharp;

namespace Once.VideoAnalyser.Database.db;

/// <summary>
/// A drawing shown over the video from DrawingTimeStart to DrawingTimeEnd (seconds). Its data
/// lives in Properties as serializable values: points as double[], colours as byte[] ARGB.
/// </summary>
public class DBDrawingElement
{
    public string? Id { get; set; }
    public string? Type { get; set; }
    public double DrawingTimeStart { get; set; }
    public double DrawingTimeEnd { get; set; }
    public bool IsChromaKeyOn { get; set; }

    /// <summary>
    /// Always written to the analysis file, so it is never null.
    /// </summary>
    public DBCameraInfo CameraInfo { get; set; } = DBCameraInfo.Default3D;

    public IDictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();

    public DBDrawingElement()
    {
        Id = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// A copy with a new Id and its own Properties dictionary and camera; property values are shared.
    /// </summary>
    public static DBDrawingElement CreateCopy(DBDrawingElement original)
    {
        return new DBDrawingElement
        {
            Type = original.Type,
            DrawingTimeStart = original.DrawingTimeStart,
            DrawingTimeEnd = original.DrawingTimeEnd,
            IsChromaKeyOn = original.IsChromaKeyOn,
            CameraInfo = new DBCameraInfo(original.CameraInfo.Type, original.CameraInfo.Distance, original.CameraInfo.Height,
                original.CameraInfo.FieldOfView, original.CameraInfo.TiltAngle),
            Properties = new Dictionary<string, object>(original.Properties),
        };
    }

    public T GetValueOrDefault<T>(string name)
    {
        if (Properties == null || !Properties.TryGetValue(name, out var ret))
        {
            return default(T);
        }

        return (T)ret;
    }

    public SKPoint GetPointOrDefault(string name)
    {
        if (Properties == null || !Properties.TryGetValue(name, out var ret))
        {
            return default(SKPoint);
        }

        var kts = (double[])ret;
        return new SKPoint((float)kts[0], (float)kts[1]);
    }

    public void SetValue<T>(string name, T value)
    {
        if (Properties == null)
        {
            throw new ArgumentException("Element properties cannot be null.");
        }

        Properties[name] = value;
    }

    public void SetPoint(string name, SKPoint value)
    {
        SetValue(name, new double[2] { value.X, value.Y });
    }
}
