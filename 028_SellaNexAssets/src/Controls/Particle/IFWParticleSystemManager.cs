/*
 * Keeps one particle system per colour, keyed by Color, and forwards frame updates and appearance
 * settings to every system it holds. CreateParticleSystem returns the new system's model for the
 * caller to add to a scene, and SpawnParticle routes each particle to the system registered for
 * its colour. Settings reach only the systems that exist at the time of the call, so a system
 * created later starts with the defaults: Simple type, Diffuse effect and no gravity.
 */
using SellaNex.Assets.Medias;
using SellaNex.Assets.Medias.Common;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SellaNex.Assets.Controls.Particle
{
    public class IFWParticleSystemManager
    {
        #region Fields

        private System.Collections.Generic.Dictionary<Color, IFWParticleSystem> particleSystems;

        #endregion Fields

        #region Constructors

        public IFWParticleSystemManager()
        {
            this.particleSystems = new System.Collections.Generic.Dictionary<Color, IFWParticleSystem>();
        }

        #endregion Constructors

        public void Update(float elapsed)
        {
            foreach (IFWParticleSystem particleSystem in particleSystems.Values)
            {
                particleSystem.Update(elapsed);
            }
        }

        public void UpdateGravityMode(IFWGravityMode gravityMode)
        {
            foreach (IFWParticleSystem particleSystem in particleSystems.Values)
            {
                particleSystem.UpdateGravityMode(gravityMode);
            }
        }

        public void UpdateParticleType(IFWParticleType ParticleType)
        {
            foreach (IFWParticleSystem particleSystem in particleSystems.Values)
            {
                particleSystem.UpdateParticleType(ParticleType);
            }
        }

        public void UpdateParticleEffect(IFWParticleEffect ParticleEffect)
        {
            foreach (IFWParticleSystem particleSystem in particleSystems.Values)
            {
                particleSystem.UpdateParticleEffect(ParticleEffect);
            }
        }

        public void UpdateParticleImage(ImageSource particleImage)
        {
            foreach (IFWParticleSystem particleSystem in particleSystems.Values)
            {
                particleSystem.UpdateParticleImage(particleImage);
            }
        }

        public void SpawnParticle(Point position, Color color, double speed, double size, double life, double directionAngle, double rotationVelocity, double gravity)
        {
            try
            {
                // The lookup needs a Color equal to one passed to CreateParticleSystem. An unknown
                // colour throws KeyNotFoundException, which the empty catch swallows along with
                // any other exception, so the particle is silently dropped.
                IFWParticleSystem particleSystem = this.particleSystems[color];
                particleSystem.SpawnParticle(position, speed, size, life, directionAngle, rotationVelocity, gravity);
            }
            catch
            {
            }
        }

        public Model3D CreateParticleSystem(int maxCount, Color color)
        {
            // A duplicate colour returns null and leaves the existing system and its maximum count
            // unchanged.
            if (particleSystems.ContainsKey(color))
            {
                return null;
            }
            else
            {
                IFWParticleSystem particleSystem = new IFWParticleSystem(maxCount, color);
                particleSystems.Add(color, particleSystem);
                return particleSystem.ParticleModel;
            }
        }

        public void ClearAllParticleSystem()
        {
            // Models already placed in a scene stay there with their last geometry, since Update
            // no longer reaches their systems.
            particleSystems.Clear();
        }

        public int ActiveParticleCount
        {
            get
            {
                // Sums the live particles across all systems.
                int activeParticleCount = 0;

                foreach (IFWParticleSystem particleSystem in particleSystems.Values)
                {
                    activeParticleCount += particleSystem.Count;
                }

                return activeParticleCount;
            }
        }
    }
}
