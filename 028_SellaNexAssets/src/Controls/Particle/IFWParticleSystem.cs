/*
 * Simulates a 2D particle effect drawn as one WPF 3D model. SpawnParticle adds particles to a
 * list, and each Update call moves, rotates, ages and shrinks them, drops the dead ones and
 * rebuilds a single mesh with one textured quad per particle in the z = 0 plane. Every quad shares
 * one material, which UpdateParticleMaterial rebuilds from the current colour, type, effect and
 * image whenever one of those setters runs. Only the mesh contents are replaced while the
 * GeometryModel3D stays the same, so ParticleModel needs adding to a scene only once.
 */
using SellaNex.Assets.Medias;
using SellaNex.Assets.Medias.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace SellaNex.Assets.Controls.Particle
{
    public class IFWParticleSystem
    {
        #region Fields

        /// <summary>
        /// Live particles; their order fixes which four mesh vertices each one owns in
        /// UpdateGeometry.
        /// </summary>
        private List<IFWParticle> particleList;
        /// <summary>
        /// The single model exposed through ParticleModel; its Geometry is always the
        /// MeshGeometry3D created in the constructor.
        /// </summary>
        private GeometryModel3D particleModel;
        private Color particleColor;
        private IFWParticleType particleType;
        private IFWParticleEffect particleEffect;
        private ImageSource particleImage;
        /// <summary>
        /// Offset direction per unit of gravity. It stays (0, 0) until UpdateGravityMode is called,
        /// so gravity has no effect before then.
        /// </summary>
        private Vector gravityDirection;
        private bool GravityEnable;
        /// <summary>
        /// Spawn limit checked in SpawnParticle; lowering it does not trim particles already alive.
        /// </summary>
        private int maxParticleCount;
        private Random rand;

        #endregion

        public IFWParticleSystem(int maxCount, Color color)
        {
            maxParticleCount = maxCount;
            particleList = new List<IFWParticle>();
            particleModel = new GeometryModel3D();
            particleModel.Geometry = new MeshGeometry3D();
            particleColor = color;
            particleType = IFWParticleType.Simple;
            particleEffect = IFWParticleEffect.Diffuse;
            particleImage = null;
            GravityEnable = true;

            // Builds the initial material so the model is drawable right away with the default
            // Simple type and Diffuse effect.
            UpdateParticleMaterial();
        }

        protected ImageBrush GetParticleImageBrush(RadialGradientBrush radialGradientBrush)
        {
            Ellipse ellipse = new Ellipse
            {
                Width = 32,
                Height = 32,
                Fill = radialGradientBrush
            };

            // The ellipse is not in a visual tree, so it needs an explicit measure and arrange
            // pass to get a 32 x 32 layout before it can be rendered.
            ellipse.Measure(new System.Windows.Size(32, 32));
            ellipse.Arrange(new System.Windows.Rect(0, 0, 32, 32));

            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(32, 32, 96, 96, PixelFormats.Pbgra32);

            renderTargetBitmap.Render(ellipse);
            // At 96 dpi one pixel equals one device-independent unit, so the bitmap is exactly 32
            // x 32; freezing makes it immutable so the brush can be shared.
            renderTargetBitmap.Freeze();

            return new ImageBrush(renderTargetBitmap);
        }

        public void UpdateParticleMaterial()
        {
            Color color = this.particleColor;

            Brush brush = null;

            // Each type is a radial gradient over the 32-pixel disc. Sphere is opaque throughout,
            // and Simple is opaque to a quarter of the radius, then fades out. Vortex fades in
            // from a transparent centre to full at three quarters, and Donut is opaque only around
            // half the radius, giving a ring.
            switch (this.particleType)
            {
                case IFWParticleType.Sphere:
                    RadialGradientBrush starParticleImageBrush = new RadialGradientBrush();
                    starParticleImageBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, color.R, color.G, color.B), 0));
                    starParticleImageBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, color.R, color.G, color.B), 1));

                    brush = GetParticleImageBrush(starParticleImageBrush);

                    break;

                case IFWParticleType.Simple:
                    RadialGradientBrush fogParticleImageBrush = new RadialGradientBrush();
                    fogParticleImageBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, color.R, color.G, color.B), 0.25));
                    fogParticleImageBrush.GradientStops.Add(new GradientStop(Color.FromArgb(0, color.R, color.G, color.B), 1.0));

                    brush = GetParticleImageBrush(fogParticleImageBrush);

                    break;

                case IFWParticleType.Vortex:
                    RadialGradientBrush colorfulParticleImageBrush = new RadialGradientBrush();
                    colorfulParticleImageBrush.GradientStops.Add(new GradientStop(Color.FromArgb(0, color.R, color.G, color.B), 0));
                    colorfulParticleImageBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, color.R, color.G, color.B), 0.75));

                    brush = GetParticleImageBrush(colorfulParticleImageBrush);

                    break;

                case IFWParticleType.Donut:
                    RadialGradientBrush ringParticleImageBrush = new RadialGradientBrush();

                    ringParticleImageBrush.GradientStops.Add(new GradientStop(Color.FromArgb(0, color.R, color.G, color.B), 0));
                    ringParticleImageBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, color.R, color.G, color.B), 0.5));
                    ringParticleImageBrush.GradientStops.Add(new GradientStop(Color.FromArgb(0, color.R, color.G, color.B), 1));

                    brush = GetParticleImageBrush(ringParticleImageBrush);

                    break;

                case IFWParticleType.Image:

                    // With no image set, brush stays null for the Image type, as it does for any
                    // type not listed.
                    if (this.particleImage != null)
                    {
                        // Scales the image to fill a 128 x 128 bitmap whatever its size; a 64 x 32
                        // image gives scales 2 and 4.
                        double scaleX = 128.0 / this.particleImage.Width;
                        double scaleY = 128.0 / this.particleImage.Height;

                        RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(128, 128, 96, 96, PixelFormats.Pbgra32);
                        DrawingVisual drawingVisual = new DrawingVisual();
                        DrawingContext drawingContext = drawingVisual.RenderOpen();
                        drawingContext.PushTransform(new ScaleTransform(scaleX, scaleY));
                        drawingContext.DrawImage(this.particleImage, new Rect(new Point(0, 0), new Point(this.particleImage.Width, this.particleImage.Height)));
                        drawingContext.Close();

                        renderTargetBitmap.Render(drawingVisual);
                        renderTargetBitmap.Freeze();

                        brush = new ImageBrush(renderTargetBitmap);
                    }

                    break;
            }

            // Diffuse shading depends on the scene's lights, while Emissive adds the brush colour
            // regardless of lighting; unknown effects fall back to Diffuse.
            switch (this.particleEffect)
            {
                case IFWParticleEffect.Diffuse:
                    DiffuseMaterial diffuse = new DiffuseMaterial(brush);

                    this.particleModel.Material = diffuse;

                    break;

                case IFWParticleEffect.Emissive:
                    EmissiveMaterial emissive = new EmissiveMaterial(brush);

                    this.particleModel.Material = emissive;

                    break;

                default:
                    DiffuseMaterial defaultMaterial = new DiffuseMaterial(brush);

                    this.particleModel.Material = defaultMaterial;

                    break;
            }

            if (brush != null)
            {
                // The random generator is reseeded from the new brush's hash code each time a
                // brush is built.
                this.rand = new Random(brush.GetHashCode());
            }
        }

        public void UpdateGravityMode(IFWGravityMode gravityMode)
        {
            // Up is negative Y and Down is positive Y; None and unknown modes zero the direction,
            // so gravity no longer moves particles.
            switch (gravityMode)
            {
                case IFWGravityMode.None:
                    this.gravityDirection = new Vector(0, 0);
                    this.GravityEnable = false;
                    break;

                case IFWGravityMode.Up:
                    this.gravityDirection = new Vector(0, -1);
                    this.GravityEnable = true;
                    break;

                case IFWGravityMode.Down:
                    this.gravityDirection = new Vector(0, 1);
                    this.GravityEnable = true;
                    break;

                case IFWGravityMode.Left:
                    this.gravityDirection = new Vector(-1, 0);
                    this.GravityEnable = true;
                    break;

                case IFWGravityMode.Right:
                    this.gravityDirection = new Vector(1, 0);
                    this.GravityEnable = true;
                    break;

                default:
                    this.gravityDirection = new Vector(0, 0);
                    this.GravityEnable = false;
                    break;
            }
        }

        public void UpdateParticleType(IFWParticleType ParticleType)
        {
            this.particleType = ParticleType;
            this.UpdateParticleMaterial();
        }

        public void UpdateParticleEffect(IFWParticleEffect ParticleEffect)
        {
            this.particleEffect = ParticleEffect;
            this.UpdateParticleMaterial();
        }

        public void UpdateParticleImage(ImageSource ParticleImage)
        {
            this.particleImage = ParticleImage;
            this.UpdateParticleMaterial();
        }

        public void Update(double elapsed)
        {
            List<IFWParticle> deadParticle = new List<IFWParticle>();

            foreach (IFWParticle p in this.particleList)
            {
                // Gravity is added as a constant drift, not an acceleration: with gravity 2,
                // elapsed 0.5 and Down mode, Y grows by 1 each such step on top of the velocity
                // term.
                p.Position += p.Velocity * elapsed;
                p.Position += this.gravityDirection * (p.Gravity * elapsed);
                p.Angle += p.AngularSpeed * elapsed;
                // Decay is 1.0 for every spawned particle, so Life counts down in the same units
                // as elapsed, and Size shrinks linearly with it: StartSize 10, StartLife 4 and
                // Life 1 give Size 2.5.
                p.Life -= p.Decay * elapsed;
                p.Size = p.StartSize * (p.Life / p.StartLife);

                if (p.Life <= 0)
                {
                    deadParticle.Add(p);
                }
            }

            // Dead particles are removed after the loop because changing a List while enumerating
            // it makes foreach throw InvalidOperationException.
            foreach (IFWParticle p in deadParticle)
            {
                this.particleList.Remove(p);
            }

            this.UpdateGeometry();
        }

        private Point3D ConvertPoint3D(IFWParticle p, int AxisSignX, int AxisSignY)
        {
            // Angle is in radians, as Math.Cos and Math.Sin expect. The corner offset (sign X,
            // sign Y) times half the size is rotated by it around the particle's position, so size
            // 2 at angle 0 with signs (1, 1) gives position + (1, 1).
            double angle = p.Angle;

            double distance = p.Size / 2;

            return new System.Windows.Media.Media3D.Point3D(p.Position.X + (AxisSignX * distance * Math.Cos(angle) - AxisSignY * distance * Math.Sin(angle)),
                                                         p.Position.Y + (AxisSignX * distance * Math.Sin(angle) + AxisSignY * distance * Math.Cos(angle)),
                                                         0);
        }

        private void UpdateGeometry()
        {
            Point3DCollection points = new Point3DCollection();
            Int32Collection triangleIndexes = new Int32Collection();
            PointCollection textureCoordinates = new PointCollection();

            for (int i = 0; i < particleList.Count; i++)
            {
                // Each particle owns four consecutive vertices starting at i * 4; the third
                // particle (i = 2) uses 8 to 11 and emits triangles (8, 10, 9) and (8, 11, 10).
                int idx = i * 4;
                IFWParticle particle = particleList[i];

                Point3D botLeft = this.ConvertPoint3D(particle, -1, -1);
                Point3D topLeft = this.ConvertPoint3D(particle, -1, 1);
                Point3D topRight = this.ConvertPoint3D(particle, 1, 1);
                Point3D botRight = this.ConvertPoint3D(particle, 1, -1);

                points.Add(botLeft);
                points.Add(topLeft);
                points.Add(topRight);
                points.Add(botRight);

                Point texBotLeft = new Point(0, 0);
                Point texTopLeft = new Point(0, 1);
                Point texTopRight = new Point(1, 1);
                Point texBotRight = new Point(1, 0);

                textureCoordinates.Add(texBotLeft);
                textureCoordinates.Add(texTopLeft);
                textureCoordinates.Add(texTopRight);
                textureCoordinates.Add(texBotRight);

                //            2  3
                //            
                //            1  4
                //
                triangleIndexes.Add(idx);
                // Both triangles run counterclockwise when seen from +Z, which WPF treats as the
                // front face, so the Material is drawn on that side; no BackMaterial is set.
                triangleIndexes.Add(idx + 2);
                triangleIndexes.Add(idx + 1);

                triangleIndexes.Add(idx);
                triangleIndexes.Add(idx + 3);
                triangleIndexes.Add(idx + 2);
            }

            (particleModel.Geometry as MeshGeometry3D).Positions = points;
            (particleModel.Geometry as MeshGeometry3D).TriangleIndices = triangleIndexes;
            (particleModel.Geometry as MeshGeometry3D).TextureCoordinates = textureCoordinates;
        }

        public void SpawnParticle(System.Windows.Point position, double speed, double size, double life, double directionAngle, double rotationVelocity, double gravity)
        {
            // Spawning is refused once the list holds more than maxParticleCount particles, and
            // the request is dropped without error.
            if (this.particleList.Count > this.maxParticleCount)
            {
                return;
            }

            IFWParticle particle = new IFWParticle();

            particle.Position = position;

            particle.StartLife = life;
            particle.Life = life;

            particle.Gravity = gravity;

            particle.StartSize = size;
            particle.Size = size;

            // Converts degrees to radians, so 0 moves along +X and 90 along +Y. Cos and sin
            // already give unit length, so Normalize only absorbs float rounding before scaling by
            // speed.
            double direction = Math.PI / 180 * directionAngle;

            Vector v = new Vector((float)Math.Cos(direction), (float)Math.Sin(direction));
            v.Normalize();

            v *= (float)speed;

            particle.Velocity = new Vector(v.X, v.Y);
            particle.Decay = 1.0;
            particle.Angle = 0;
            particle.AngularSpeed = rotationVelocity;

            this.particleList.Add(particle);
        }

        public int MaxParticleCount
        {
            get
            {
                return maxParticleCount;
            }
            set
            {
                maxParticleCount = value;
            }
        }

        public int Count
        {
            get
            {
                return this.particleList.Count;
            }
        }

        public Model3D ParticleModel
        {
            get
            {
                return this.particleModel;
            }
        }
    }
}
