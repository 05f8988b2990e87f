/*
 * Plain mutable camera state: a host control, a position on three axes, and roll, pitch and yaw
 * angles. The copying constructor takes all seven values, so the copy's position and angles change
 * independently while both cameras refer to the same host.
 */
namespace SellaNex.Assets.Controller3D
{
    public class Camera3D
    {
        public Camera3D(IIFWFocusableViewControl3D refCameraHost, double dPositionX, double dPositionY, double dPositionZ, double dRoll, double dPitch, double dYaw)
        {
            CameraHost = refCameraHost;
            PositionX = dPositionX;
            PositionY = dPositionY;
            PositionZ = dPositionZ;
            Roll = dRoll;
            Pitch = dPitch;
            Yaw = dYaw;
        }

        public Camera3D(Camera3D refCamera)
        {
            CameraHost = refCamera.CameraHost;
            PositionX = refCamera.PositionX;
            PositionY = refCamera.PositionY;
            PositionZ = refCamera.PositionZ;
            Roll = refCamera.Roll;
            Pitch = refCamera.Pitch;
            Yaw = refCamera.Yaw;
        }

        /// <summary>
        /// The host is fixed once the camera is built, and only constructors and subclasses can
        /// replace it.
        /// </summary>
        public IIFWFocusableViewControl3D CameraHost { get; protected set; }
        public double PositionX { get; set; }

        public double PositionY { get; set; }

        public double PositionZ { get; set; }

        public double Roll { get; set; }

        public double Pitch { get; set; }

        public double Yaw { get; set; }
    }
}
