using System.Windows;

namespace SellaNex.Assets.Controls.Particle
{
    /// <summary>
    /// Represents a UI particle.
    /// </summary>
    public class IFWParticle
    {
        /// <summary>
        /// Gets or sets position.
        /// </summary>
        public Point Position;

        /// <summary>
        /// Gets or sets velocity.
        /// </summary>
        public Vector Velocity;

        /// <summary>
        /// Gets or sets angle.
        /// </summary>
        public double Angle;

        /// <summary>
        /// Gets or sets angular speed.
        /// </summary>
        public double AngularSpeed;

        /// <summary>
        /// Gets or sets gravity.
        /// </summary>
        public double Gravity;

        /// <summary>
        /// Gets or sets life time.
        /// </summary>
        public double StartLife;

        /// <summary>
        /// Gets or sets life.
        /// </summary>
        public double Life;

        /// <summary>
        /// Gets or sets decay.
        /// </summary>
        public double Decay;

        /// <summary>
        /// Gets or sets start size.
        /// </summary>
        public double StartSize;

        /// <summary>
        /// Gets or sets size.
        /// </summary>
        public double Size;
    }
}
