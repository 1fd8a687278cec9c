/*
 * Camera settings kept with a keyframe: a type number, plus distance, field of view, height, tilt
 * and rotation as doubles, all zero unless set. Default2D and Default3D build a new instance on
 * each access, so callers may change the result freely.
 */
using System;

namespace Once.CoachBoard.Infrastructure.DatabaseModels
{
    public class DBCameraInfo
    {
        public int Type { get; set; } = 0;

        public double Distance { get; set; } = 0;
        public double FieldOfView { get; set; } = 0;
        public double Height { get; set; } = 0;
        public double TiltAngle { get; set; } = 0;
        public double Rotation {  get; set; } = 0;
        public static DBCameraInfo Default3D
        {
            get => new DBCameraInfo(1, 50, 20, 50, 0, 0);
        }

        public static DBCameraInfo Default2D
        {
            get => new DBCameraInfo(0, 25, 200, 50, 0, 0);
        }

        /// <summary>
        /// Parameter order is type, distance, height, fieldOfView, which differs from the property
        /// order; so Default3D is type 1, distance 50, height 20, field of view 50.
        /// </summary>
        public DBCameraInfo(int type, double distance, double height, double fieldOfView, double tiltAngle, double rotation)
        {
            Type = type;
            Distance = distance;
            Height = height;
            FieldOfView = fieldOfView;
            TiltAngle = tiltAngle;
            Rotation = rotation;
        }
    }
}
