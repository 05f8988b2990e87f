/*
 * Shows a container's WPF visual in a 3D scene as a flat, two-sided panel textured with a bitmap
 * snapshot of that visual. ContainerInterface supplies the visual, which is hosted in an
 * IFWVisualHostControl. InitializeModelVisual3D builds that host, a GeometryModel3D over a reused
 * rectangle mesh, and a ModelVisual3D added to Model. Size changes run UpdateHostSizes, which
 * sizes the host in pixels, reshapes the mesh to the host's aspect ratio and re-renders the host
 * into the material. CleanModelVisual3D detaches the host and empties Model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using SellaNex.Assets.Common;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Containers;
using System.Windows.Media.Imaging;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Visuals;

namespace SellaNex.Assets.Controller3D
{
    public class IFWStaticProjectedViewControl3D : IFWViewControl3D<IFWAbstractViewVM>
    {
        #region ContainerInterface property

        protected IFWContainerVM m_refContainerInterface = null;

        public IFWContainerVM ContainerInterface
        {
            get { return m_refContainerInterface; }
            // Setting the same reference does nothing. The local handler runs before the event is
            // raised, so ContainerInterfaceChanged subscribers see the host already showing the
            // new visual.
            set
            {
                IFWContainerVM refOldValue = m_refContainerInterface;
                if (m_refContainerInterface != value)
                {
                    m_refContainerInterface = value;
                    HandleContainerInterfaceChanged(refOldValue, m_refContainerInterface);
                    RaiseContainerInterfaceChanged(refOldValue, m_refContainerInterface);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWContainerVM> ContainerInterfaceChanged;
        protected void RaiseContainerInterfaceChanged(IFWContainerVM refOldValue, IFWContainerVM refNewValue)
        {
            if (ContainerInterfaceChanged != null)
                ContainerInterfaceChanged(this, new IFWPropertyChangedEventArgs<IFWContainerVM>(refOldValue, refNewValue));
        }
        #endregion

        #region GeometryModel3D property
        /// <summary>
        /// Replaced by a new instance on each InitializeModelVisual3D call. While it is null,
        /// UpdateMaterial does nothing.
        /// </summary>
        public GeometryModel3D GeometryModel3D { get; set; }
        #endregion

        #region Members
        /// <summary>
        /// Created once in the constructor and shared by every GeometryModel3D built here, so
        /// UpdateMeshGeometry changes it in place by replacing its collections.
        /// </summary>
        protected MeshGeometry3D m_refMeshGeometry = null;
        /// <summary>
        /// Created lazily in InitializeModelVisual3D and set back to null in CleanModelVisual3D;
        /// the sizing, mesh and material methods skip their host work while it is null.
        /// </summary>
        protected IFWVisualHostControl m_refVisualHost = null;
        #endregion

        #region Constructors
        public IFWStaticProjectedViewControl3D()
            : base()
        {
            this.m_refMeshGeometry = new MeshGeometry3D();
        }
        #endregion

        #region Container management
        protected virtual void HandleContainerInterfaceChanged(IFWContainerVM refOldValue, IFWContainerVM refNewValue)
        {
            // If the new container or its Visual is null, or the host does not exist yet, the host
            // keeps its previous visual. The material is not re-rendered here, so the texture
            // changes only on the next UpdateHostSizes.
            if (refNewValue != null && refNewValue.Visual != null && m_refVisualHost != null)
                this.m_refVisualHost.Visual = ContainerInterface.Visual;
        }
        #endregion

        #region Interface management
        #endregion

        #region Changes handling
        protected override void HandleInterfaceChanged(IFWAbstractViewVM refOldValue, IFWAbstractViewVM refNewValue)
        {
            base.HandleInterfaceChanged(refOldValue, refNewValue);
        }

        protected override void HandleSizeXChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeXChanged(refOldValue, refNewValue);
            // While a batch of size changes is in progress, per-axis updates are skipped;
            // HandleSizesChanged then does a single update.
            if (!this.m_bBatchSizesChange)
                UpdateHostSizes();
        }

        protected override void HandleSizeYChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeYChanged(refOldValue, refNewValue);
            if (!this.m_bBatchSizesChange)
                UpdateHostSizes();
        }

        protected override void HandleSizeZChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeZChanged(refOldValue, refNewValue);
            if (!this.m_bBatchSizesChange)
                UpdateHostSizes();
        }

        protected override void HandleSizesChanged()
        {
            base.HandleSizesChanged();
            UpdateHostSizes();
        }
        #endregion

        /// <summary>
        /// Only SizeX and SizeY count, and SizeZ is ignored. For example, SizeX 2.5 and
        /// PixelsPer3dUnit 100 give a width of 250 pixels.
        /// </summary>
        protected void UpdateHostSizes()
        {
            double dWidth = this.SizeX * this.PixelsPer3dUnit;
            double dHeight = this.SizeY * this.PixelsPer3dUnit;

            if (m_refVisualHost != null)
            {
                // Setting a dimension with a null or a negative value leads to an exception
                double dVisualHostWidth = Math.Max(dWidth, 1d);
                double dVisualHostHeight = Math.Max(dHeight, 1d);
                // Width and Height are assigned only when they differ, which avoids a needless
                // layout change on the host.
                if (dVisualHostWidth != m_refVisualHost.Width || dVisualHostHeight != m_refVisualHost.Height)
                {
                    m_refVisualHost.Width = dVisualHostWidth;
                    m_refVisualHost.Height = dVisualHostHeight;
                }
            }

            // The mesh reads the host's Width and Height, so it must be rebuilt after the host is
            // sized and before its material is rendered.
            UpdateMeshGeometry();
            UpdateMaterial();
        }

        protected void UpdateMeshGeometry()
        {
            if (TypedInterface != null && m_refMeshGeometry != null)
            {
                double dWidth = 0d;
                double dHeight = 0d;

                if (m_refVisualHost != null)
                {
                    dWidth = m_refVisualHost.Width;
                    dHeight = m_refVisualHost.Height;
                }

                // Prevents division by zero. Without a host, the width and height stay 0 and the
                // mesh keeps its previous positions.
                if (dWidth != 0 && dHeight != 0 && SizeX != 0 && SizeY != 0)
                {
                    double dX = SizeX / 2d;
                    double dY = SizeY / 2d;
                    
                    double dRatioXY = dWidth / dX;
                    double dRatioYX = dHeight / dY;
                    // The half-extents shrink along one axis so that the quad's aspect ratio
                    // matches the host's pixel ratio. Example: with SizeX 4 and SizeY 0.001 at 100
                    // pixels per unit, the host is clamped to 400x1. dY stays 0.0005, while dX
                    // becomes 400/(1/0.0005) = 0.2, giving a ratio of 400:1.
                    if (dX >= dY)
                    {
                        if ((dHeight / dRatioXY) < dY)
                            dY = dHeight / dRatioXY;
                        else
                            dX = dWidth / dRatioYX;
                    }
                    else
                    {
                        if ((dWidth / dRatioYX) < dX)
                            dX = dWidth / dRatioYX;
                        else
dY = dHeight / dRatioXY;
                    }

                    // Vertices 0 to 3 form the face toward +Z. Vertices 4 to 7 are the same
                    // corners in mirrored order, so the back face winds the other way and its
                    // texture still reads left to right when seen from behind.
                    m_refMeshGeometry.Positions = new Point3DCollection(new Point3D[] {
                    new Point3D(-dX, -dY, 0),
                    new Point3D( dX, -dY, 0),
                    new Point3D( dX,  dY, 0),
                    new Point3D(-dX,  dY, 0),
                    new Point3D( dX, -dY, 0),
                    new Point3D(-dX, -dY, 0),
                    new Point3D(-dX,  dY, 0),
                    new Point3D( dX,  dY, 0)});

                    m_refMeshGeometry.Normals = new Vector3DCollection(new Vector3D[] {
                    new Vector3D(0, 0, 1),
                    new Vector3D(0, 0, 1),
                    new Vector3D(0, 0, 1),
                    new Vector3D(0, 0, 1),
                    new Vector3D(0, 0, -1),
                    new Vector3D(0, 0, -1),
                    new Vector3D(0, 0, -1),
                    new Vector3D(0, 0, -1)});

                    // v is 1 at -dY because bitmap rows run from top to bottom, so the image
                    // appears upright.
                    m_refMeshGeometry.TextureCoordinates = new PointCollection(new Point[] {
                    new Point(0, 1),
                    new Point(1, 1),
                    new Point(1, 0),
                    new Point(0, 0),
                    new Point(0, 1),
                    new Point(1, 1),
                    new Point(1, 0),
                    new Point(0, 0)});

                    // Two triangles make each face: 0-1-2 and 0-2-3 for the front, and 4-5-6 and
                    // 4-6-7 for the back.
                    m_refMeshGeometry.TriangleIndices = new System.Windows.Media.Int32Collection(new int[] {
                    0, 1, 2,
                    0, 2, 3,
                    4, 5, 6,
                    4, 6, 7});
                }
            }
        }

        protected void UpdateMaterial()
        {
            if (GeometryModel3D != null)
            {
                if (m_refVisualHost != null &&
                    m_refVisualHost.Width > 0 && m_refVisualHost.Height > 0)
                {
                    Size sUIElementSize = new Size(m_refVisualHost.Width, m_refVisualHost.Height);
                    // Layout is forced here so that ActualWidth and ActualHeight reflect the
                    // requested size before rendering.
                    m_refVisualHost.Measure(sUIElementSize);
                    m_refVisualHost.Arrange(new Rect(0, 0, sUIElementSize.Width, sUIElementSize.Height));
                    m_refVisualHost.UpdateLayout();

                    // The size is truncated, so 250.7 becomes 250 pixels. At 96 DPI, one bitmap
                    // pixel equals one device-independent unit.
                    RenderTargetBitmap refTargetBitmap = new RenderTargetBitmap(
                        (int)m_refVisualHost.ActualWidth,
                        (int)m_refVisualHost.ActualHeight,
                        96, 96, PixelFormats.Pbgra32);

                    refTargetBitmap.Render(m_refVisualHost);
                    // Freezing makes the bitmap immutable, so the brush can use it without
                    // tracking changes.
                    refTargetBitmap.Freeze();

                    ImageBrush refMaterialBrush = new ImageBrush(refTargetBitmap);
                    refMaterialBrush.ViewportUnits = BrushMappingMode.Absolute;
                    refMaterialBrush.TileMode = TileMode.Tile;
                    refMaterialBrush.Stretch = System.Windows.Media.Stretch.Fill;

                    DiffuseMaterial aMaterial = new DiffuseMaterial(refMaterialBrush);
                    GeometryModel3D.Material = aMaterial;
                }
                else
                {
                    // A host with zero size, or no host, clears the material, so the panel has
                    // nothing to draw.
                    GeometryModel3D.Material = null;
                }
            }
        }

        protected override void InitializeModelVisual3D()
        {
            // Does nothing until both Interface and Model exist.
            if (Interface != null && Model != null)
            {
                // The host survives repeated initialisation and is recreated only after
                // CleanModelVisual3D has discarded it.
                if (m_refVisualHost == null)
                {
                    m_refVisualHost = new IFWVisualHostControl();
                    m_refVisualHost.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    m_refVisualHost.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    if (ContainerInterface != null && ContainerInterface.Visual != null)
                        m_refVisualHost.Visual = ContainerInterface.Visual;
                    m_refVisualHost.ServicesLocator = ServicesLocator;
                }

                // This must be assigned before UpdateHostSizes runs so that UpdateMaterial has a
                // model to put the texture on.
                GeometryModel3D = new GeometryModel3D();
                GeometryModel3D.Geometry = m_refMeshGeometry;

                UpdateHostSizes();

                ModelVisual3D aModelVisual = new ModelVisual3D();
                aModelVisual.Content = GeometryModel3D;
                // Each call adds another child to Model; CleanModelVisual3D removes all of them.
                Model.Children.Add(aModelVisual);
            }
        }

        protected override void CleanModelVisual3D()
        {
            // Detaching the visual before dropping the host frees the container's visual for use
            // elsewhere. The next initialisation builds a fresh host.
            if (m_refVisualHost != null)
            {
                m_refVisualHost.Visual = null;
                m_refVisualHost = null;
            }
            // Clears every child of Model, not just the ones added here. GeometryModel3D is not
            // reset and keeps its last material.
            if (Model != null)
                Model.Children.Clear();
        }

        /// <summary>
        /// Adds nothing to the base class's disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
