/*
 * Holds camera parameters and offers two preset factories.
 */
namespace Once.VideoAnalyser.Database.db;

public class DBCameraInfo
{
    public int Type { get; set; }
    public double Distance { get; set; }
    public double FieldOfView { get; set; }
    public double Height { get; set; }
    public double TiltAngle { get; set; }

    /// <summary>
    /// The constructor takes distance, height, then field of view, so Default3D has Height 20 and
    /// FieldOfView 50; each access returns a new instance.
    /// </summary>
    public static DBCameraInfo Default3D => new DBCameraInfo(0, 50.0, 20.0, 50.0, 0.0);
    public static DBCameraInfo Default2D => new DBCameraInfo(1, 25.0, 200.0, 50.0, 0.0);

    public DBCameraInfo(int type, double distance, double height, double fieldOfView, double tiltAngle)
    {
        Type = type;
        Distance = distance;
        Height = height;
        FieldOfView = fieldOfView;
        TiltAngle = tiltAngle;
    }
}
