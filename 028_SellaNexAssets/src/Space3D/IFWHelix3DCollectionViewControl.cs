/*
 * Lays out a collection's 3D containers along a helix, scrolled by the current progress, with an
 * optional fog or background plane and a camera. HandleTypedInterfaceChanged moves event
 * subscriptions from the old view model to the new one. Geometry and orientation events rerun
 * UpdateContainersPositions, and background or focus events rerun UpdateFogMeshProperties.
 * UpdateContainersPositions gives every container a virtual index, puts it on an ellipse around
 * the Y axis (vertical helix) or the X axis (any other orientation), turns it along the ellipse
 * tangent and scales the fog plane to match. InitializeModelVisual3D builds the fog mesh after the
 * base setup, and UpdateFogMeshProperties adds or removes it from Model.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.ComponentModel;
using System.IO;

using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.ViewControls;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Controls; 
using SellaNex.Assets.Controller3D;
using SellaNex.Assets.Containers.ContainerControls;
#endregion

namespace SellaNex.Assets.Space3D
{
	[SellaNex.Assets.Attributes.IFWViewControlDefinition (InterfaceType = typeof(IFWHelix3DCollectionViewVM), Renderer="WPF 3D")]

    public class IFWHelix3DCollectionViewControl : IFWScrollable3DCollectionViewControl<IFWHelix3DCollectionViewVM>
    {
        /// <summary>
        /// Divisor that turns item pixel sizes into 3D units relative to the scene size. For
        /// example, SizeX 10 and ItemWidth 200 give 10*200/2000 = 1 unit, so PixelsPer3dUnit
        /// becomes 200.
        /// </summary>
        public const double m_dPixelsForHelixRadius = 2000.0;  // helix radius relative to container size

        /// <summary>
        /// Built once in PrepareFogMeshVisual. Only the model's material changes later.
        /// </summary>
        protected MeshGeometry3D m_refFogMeshGeometry;
        public GeometryModel3D FogGeometryModel3D
        {
            get;
            set;
        }

        public ModelVisual3D FogGeometryVisual
        {
            get;
            set;
        }

        /// <summary>
        /// Receives the fog transform in UpdateContainersPositions and is the element added to or
        /// removed from Model. It is set in PrepareFogMeshVisual, and its Transform is written
        /// without a null check, so InitializeModelVisual3D must run before positions are updated.
        /// </summary>
        public ContainerUIElement3D FogGeometryContainer
        {
            get;
            set;
        }

        #region IFWDependencyObject Methods
        public IFWHelix3DCollectionViewControl()
            : base()
        {
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Shared by all six geometry events, since any of them moves every container. The new
        /// value in args is not read.
        /// </summary>
        protected void OnPositionPropertyChanged (object sender, IFWPropertyChangedEventArgs<double> args)
        {
            this.UpdateContainersPositions();
        }

        protected void OnHelixOrientationChanged(object sender, IFWPropertyChangedEventArgs<IFWAxis> args)
        {
            this.UpdateContainersPositions();
        }

        /// <summary>
        /// Generic so that one method can subscribe to both the Uri and the bool events.
        /// </summary>
        protected void OnBackgroundImagePropertyChanged<T>(object sender, IFWPropertyChangedEventArgs<T> args)
        {
            this.UpdateFogMeshProperties();
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Base handling runs first. Then the old model's handlers and tap listener are detached,
        /// the new model's are attached, and positions are recomputed.
        /// </summary>
        protected override void HandleTypedInterfaceChanged(IFWHelix3DCollectionViewVM refOldValue, IFWHelix3DCollectionViewVM refNewValue)
        {
            base.HandleTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.HelixOrientationChanged -= OnHelixOrientationChanged;
                refOldValue.DiameterChanged -= OnPositionPropertyChanged;
                refOldValue.DepthChanged -= OnPositionPropertyChanged;
                refOldValue.ItemWidthChanged -= OnPositionPropertyChanged;
                refOldValue.ItemHeightChanged -= OnPositionPropertyChanged;
                refOldValue.AngularPaceChanged -= OnPositionPropertyChanged;
                refOldValue.VerticalOffsetChanged -= OnPositionPropertyChanged;
                refOldValue.ViewAngleChanged -= OnCameraPropertyChanged;

                // Unsubscribing needs the same closed generic method (Uri or bool) used when
                // subscribing; otherwise the delegates do not match and the handler stays
                // attached.
                refOldValue.BackgroundImageChanged -= OnBackgroundImagePropertyChanged<Uri>;
                refOldValue.ShowBackgroundImageChanged -= OnBackgroundImagePropertyChanged<bool>;
                refOldValue.IsCameraFocusedChanged -= OnBackgroundImagePropertyChanged<bool>;

                refOldValue.RemoveTapListener();
            }
            if (refNewValue != null)
            {
                refNewValue.HelixOrientationChanged += OnHelixOrientationChanged;
                refNewValue.DiameterChanged += OnPositionPropertyChanged;
                refNewValue.DepthChanged += OnPositionPropertyChanged;
                refNewValue.ItemWidthChanged += OnPositionPropertyChanged;
                refNewValue.ItemHeightChanged += OnPositionPropertyChanged;
                refNewValue.AngularPaceChanged += OnPositionPropertyChanged;
                refNewValue.VerticalOffsetChanged += OnPositionPropertyChanged;
                refNewValue.ViewAngleChanged += OnCameraPropertyChanged;

                refNewValue.BackgroundImageChanged += OnBackgroundImagePropertyChanged<Uri>;
                refNewValue.ShowBackgroundImageChanged += OnBackgroundImagePropertyChanged<bool>;
                refNewValue.IsCameraFocusedChanged += OnBackgroundImagePropertyChanged<bool>;

                refNewValue.AddTapListener();
            }

            // When the new value is null, UpdateContainersPositions returns without doing
            // anything.
            this.UpdateContainersPositions();
        }

        protected override void InitializeModelVisual3D()
        {
            base.InitializeModelVisual3D();

            // PrepareFogMeshVisual ends by calling UpdateFogMeshProperties, which reads
            // TypedInterface and Model, so it runs only after the base initialization.
            PrepareFogMeshVisual();
        }

        protected override void UpdateContainersPositions()
        {
			// The map is cleared and rebuilt on every pass, so it holds only the containers
			// present now.
			if (TypedInterface != null && CollectionContainers != null)
			{
                double dDentaAngle = 360.0 / CollectionContainers.Count;
                m_mapContainerToVirtualIndex.Clear();

                if (TypedInterface.HelixOrientation == IFWAxis.Vertical)
                {
                    // The radius comes from the smaller of SizeX and SizeZ, and item sizes scale
                    // with SizeX.
                    double dRadius = Math.Min(SizeX, SizeZ);

                    double dItemWidth3d = SizeX * TypedInterface.ItemWidth / m_dPixelsForHelixRadius;  //item width on 3d space
                    double dItemHeight3d = SizeX * TypedInterface.ItemHeight / m_dPixelsForHelixRadius;  //item height on 3d space
                    double dItemDiagonal3d = Math.Max(dItemWidth3d, dItemHeight3d);  //item diagonal on 3d space

                    //relations
                    if (dItemWidth3d != 0)
                    {
                        PixelsPer3dUnit = TypedInterface.ItemWidth / dItemWidth3d;
                    }

                    // Both starting values are shifted back by the progress, so the container
                    // whose virtual index equals the progress lands at angle 0 and height 0. For
                    // example, progress 2 and pace 30 give a start of -60, and index 2 then gets
                    // angle 0.
                    double dStartingAngle = -m_dCurrentProgress * TypedInterface.AngularPace;
                    double dStartingHeight = -m_dCurrentProgress * (TypedInterface.VerticalOffset * SizeY);

                    //Fix the radius only for containers position
                    double dRadiusMaxX = dRadius * 0.5 * TypedInterface.Diameter;  //vertical axis radius(x) -> side on YZ plane  (helix axis Y)
                    // Diameter scales the X semi-axis and Depth scales the Z semi-axis, so unequal
                    // values give an ellipse. With dRadius 4, Diameter 1 and Depth 0.5, the
                    // semi-axes are 2 and 1.
                    double dRadiusMaxZ = dRadius * 0.5 * TypedInterface.Depth;  //Horizontal axis radius (z) -> face on XY plane (helix axis Y)
                    // The flat fog quad is scaled by the X diameter in both X and Y, and Z stays
                    // at 1.
                    FogGeometryContainer.Transform = new ScaleTransform3D(dRadiusMaxX * 2, dRadiusMaxX * 2 , 1);

                    int nNumberOfElements = 0;
                    foreach (IIFWContainerControl refContainer in CollectionContainers)
                    {
                        // The virtual index comes from the container and its order of enumeration.
                        // It sets the angle and the height.
                        int nContainerIndex = GetNearestContainerPosition(refContainer, nNumberOfElements++);

                        m_mapContainerToVirtualIndex[refContainer] = nContainerIndex;

                        // Each step up in index adds AngularPace degrees and VerticalOffset*SizeY
                        // of height, so the containers climb a spiral.
                        double dCurrentAngle = dStartingAngle + TypedInterface.AngularPace * nContainerIndex;
                        double dCurrentHeight = dStartingHeight + TypedInterface.VerticalOffset * SizeY * nContainerIndex;

                        // Degrees are converted to radians. Angle 0 puts a container at (0, h,
                        // RadiusMaxZ), in front. Angle 90 puts it at (RadiusMaxX, h, 0).
                        double dX = dRadiusMaxX * Math.Sin(dCurrentAngle * Math.PI / 180.0);
                        double dY = dCurrentHeight;
                        double dZ = dRadiusMaxZ * Math.Cos(dCurrentAngle * Math.PI / 180.0);

                        //Tangent based on derivative of elipse parametric function and vector starting on (0,0) 
                        Vector vTangent = new Vector(-dZ / (dRadiusMaxZ * dRadiusMaxZ), dX / (dRadiusMaxX * dRadiusMaxX));

                        //Obtain Angle between that tangent and X axis vector (any X coordinate fixing the X) -> in fact, addition of angles angle between image (X) and tangent
                        double dRotateAngleZ = Vector.AngleBetween(new Vector(1, 0), vTangent);

                        // The Y rotation is 180 minus the tangent angle. At angle 0 the tangent is
                        // (-1/Rz, 0), which is 180 degrees from the X axis, so the rotation is 0.
                        // At angle 90 the tangent is (0, 1/Rx), so the rotation is 90.
                        IFWContainerControl3DPosition refPosition = new IFWContainerControl3DPosition(dX, dY, dZ, 0, -dRotateAngleZ + 180, 0, dItemWidth3d, dItemHeight3d, dItemDiagonal3d, 1);
 
                        // Only IFWSimpleContainerControl3D containers receive a position. Other
                        // containers still get an entry in the index map.
                        if (refContainer is IFWSimpleContainerControl3D)
                        {
                            (refContainer as IFWSimpleContainerControl3D).Position = refPosition;
                        }  
                    }

                   
                }
                else 
                {
                    // Here the helix axis is X: the radius comes from SizeX and SizeY, item sizes
                    // scale with SizeY, and PixelsPer3dUnit is based on item height.
                    double dRadius = Math.Min(SizeX, SizeY);

                    double dItemWidth3d = SizeY * TypedInterface.ItemWidth / m_dPixelsForHelixRadius;  //item width on 3d space
                    double dItemHeight3d = SizeY * TypedInterface.ItemHeight / m_dPixelsForHelixRadius;  //item height on 3d space
                    double dItemDiagonal3d = Math.Max(dItemWidth3d, dItemHeight3d);  //item diagonal on 3d space

                    //relations
                    if (dItemHeight3d != 0)
                    {
                        PixelsPer3dUnit = TypedInterface.ItemHeight / dItemHeight3d;
                    }

                    double dStartingAngle = -m_dCurrentProgress * TypedInterface.AngularPace;
                    // The offset along the axis uses SizeX, because containers advance along X in
                    // this branch.
                    double dStartingHeight = -m_dCurrentProgress * (TypedInterface.VerticalOffset * SizeX);

                    //Fix the radius only for containers position
                    double dRadiusMaxY = dRadius * 0.5 * TypedInterface.Diameter;  //vertical axis radius (y) -> side on YZ plane (helix axis X)
                    double dRadiusMaxZ = dRadius * 0.5 * TypedInterface.Depth;  //Horizontal axis radius (z) -> face on XY plane (helix axis X)

                    //Transformation within 90 degree rotation - image (helix) axis lies on X axis -> fog radius must be rotated to lie on XZ plane (face)
                    var scaleTransform = new Transform3DGroup();
                    
                    // A Transform3DGroup applies its children in order. The quad is therefore
                    // scaled in its own frame first, then turned 90 degrees about Z.
                    scaleTransform.Children.Add(new ScaleTransform3D(dRadiusMaxY * 2, dRadiusMaxY * 2 , 1));
                    scaleTransform.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0.0f, 0.0f , 1.0f), 90)));

                    FogGeometryContainer.Transform = scaleTransform;

                    int nNumberOfElements = 0;
                    foreach (IIFWContainerControl refContainer in CollectionContainers)
                    {
                        int nContainerIndex = GetNearestContainerPosition(refContainer, nNumberOfElements++);
                        m_mapContainerToVirtualIndex[refContainer] = nContainerIndex;

                        double dCurrentAngle = dStartingAngle + TypedInterface.AngularPace * nContainerIndex;
                        double dCurrentWidth = dStartingHeight + TypedInterface.VerticalOffset * SizeX * nContainerIndex;

                        double dX = dCurrentWidth;
                        // Y takes a negated sine. Angle 0 gives (x, 0, RadiusMaxZ), and angle 90
                        // gives (x, -RadiusMaxY, 0).
                        double dY = -dRadiusMaxY * Math.Sin(dCurrentAngle * Math.PI / 180.0); ;
                        double dZ = dRadiusMaxZ * Math.Cos(dCurrentAngle * Math.PI / 180.0);

                        //Tangent based on derivative of elipse parametric function and vector starting on (0,0) 
                        Vector vTangent = new Vector(-dZ / (dRadiusMaxZ * dRadiusMaxZ), dY / (dRadiusMaxY * dRadiusMaxY));

                        //Obtain Angle between that tangent and X axis vector (any X coordinate fixing the X) -> in fact, addition of angles angle between image (X) and tangent
                        double dRotateAngleX = Vector.AngleBetween(new Vector(1, 0), vTangent);

                        // In this branch the tangent angle plus 180 goes into the X-rotation slot
                        // instead of the Y slot.
                        IFWContainerControl3DPosition refPosition = new IFWContainerControl3DPosition(dX, dY, dZ, dRotateAngleX + 180, 0, 0, dItemWidth3d, dItemHeight3d, dItemDiagonal3d, 1);

                        if (refContainer is IFWSimpleContainerControl3D)
                        {
                            (refContainer as IFWSimpleContainerControl3D).Position = refPosition;
                        }
                    }
                }                
			}

        }

        /// <summary>
        /// The camera starts at (0, 0, dRadius*0.5*dCoeff) and is rotated by ViewAngle about X for
        /// a vertical helix, or about Y otherwise. With SizeX 10, SizeZ 8 and ViewAngle 0, it sits
        /// at (0, 0, 8) with Yaw 180.
        /// </summary>
        protected override void UpdateCamera()
        {
            if (TypedInterface != null)
            {
                double dRadius = Math.Min(SizeX, SizeZ);
                double dHorizontalViewAngle = 0.0;
                double dVerticalViewAngle = 0.0;
                // With 2 the camera distance equals dRadius, twice the container radius when
                // Diameter is 1.
                double dCoeff = 2;  // position camera on borders of containers circle !coefficient (1 for lower position)!

                if (TypedInterface.HelixOrientation == IFWAxis.Vertical)
                {
                    dHorizontalViewAngle = TypedInterface.ViewAngle;
                }
                else 
                {
                    dVerticalViewAngle = TypedInterface.ViewAngle;
                }

                Transform3DGroup refTransformsGroup = new Transform3DGroup();
                
                // The X rotation is applied before the Y rotation, but only one of the two angles
                // is non-zero for a given orientation.
                refTransformsGroup.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1.0f, 0.0f, 0.0f), dHorizontalViewAngle)));
                refTransformsGroup.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0.0f, 1.0f, 0.0f), dVerticalViewAngle)));
                
                Point3D refPosition = refTransformsGroup.Transform(new Point3D(0.0f, 0.0f, dRadius * 0.5 * dCoeff));
                
                m_refCamera3D.PositionX = refPosition.X;
                m_refCamera3D.PositionY = refPosition.Y;
                m_refCamera3D.PositionZ = refPosition.Z;
                m_refCamera3D.Roll = 0;
                m_refCamera3D.Pitch = -dHorizontalViewAngle;
                m_refCamera3D.Yaw = dVerticalViewAngle + 180;
            }
        }

        #endregion

        #region Manipulation progress delta computation for all carousel types

        /// <summary>
        /// Only the horizontal drag step is used, at 100 pixels per progress unit, with the sign
        /// set by the direction of AngularPace. For example, dStepX 50 with pace 30 gives -0.5. An
        /// orientation that is neither Vertical nor Horizontal yields 0.
        /// </summary>
        protected override double GetManipulationProgressDelta(double dStepX, double dStepY)
        {
            //recuperer le sens de l'helix (vertical-horizontal)
            //utiliser la bonne coordonnée 

            if (TypedInterface.HelixOrientation == IFWAxis.Vertical || TypedInterface.HelixOrientation == IFWAxis.Horizontal)
            {
                if (TypedInterface.AngularPace > 0)
                    return -(dStepX / 100.0);
                else
                    return (dStepX / 100.0);
            }
            else
                return 0;
        }

        #endregion
   
        #region helper

        protected void PrepareFogMeshVisual()
        {
            // The quad is five half-heights of SizeY tall, and its V texture coordinates run from
            // 0 to 5. With tiling, the image therefore repeats five times vertically.
            double dTextureRepeats = 5;

            var dWidth = SizeX / 2.0f;
            var dHeight = dTextureRepeats * SizeY / 2.0f;

            m_refFogMeshGeometry = new MeshGeometry3D();
            // The same rectangle appears twice in the z=0 plane. The second copy has reversed
            // winding and -Z normals, so the plane shows its material from both sides without a
            // BackMaterial.
            m_refFogMeshGeometry.Positions = new Point3DCollection(new Point3D[] {
				//front
				new Point3D(-dWidth, -dHeight, 0),
				new Point3D(dWidth, -dHeight, 0),
				new Point3D(dWidth, dHeight, 0),
				new Point3D(-dWidth, dHeight, 0),
				// back
				new Point3D(dWidth, -dHeight, 0),
				new Point3D(-dWidth, -dHeight, 0),
				new Point3D(-dWidth, dHeight, 0),
				new Point3D(dWidth, dHeight, 0),
			});

            m_refFogMeshGeometry.Normals = new Vector3DCollection(new Vector3D[] {
				// front
				new Vector3D(0, 0, 1),
				new Vector3D(0, 0, 1),
				new Vector3D(0, 0, 1),
				new Vector3D(0, 0, 1),
				// back
				new Vector3D(0, 0, -1),
				new Vector3D(0, 0, -1),
				new Vector3D(0, 0, -1),
				new Vector3D(0, 0, -1),
			});

            m_refFogMeshGeometry.TextureCoordinates = new PointCollection(new Point[] {
				// front
				new Point(0, dTextureRepeats),
				new Point(1, dTextureRepeats),  // texture scale
				new Point(1, 0),              // texture scale
				new Point(0, 0),
				// back
				new Point(0, dTextureRepeats),
				new Point(1, dTextureRepeats),
				new Point(1, 0),
				new Point(0, 0),
			});

            // The first two triangles wind counter-clockwise as seen from +Z, and the last two
            // wind the other way for the back face.
            m_refFogMeshGeometry.TriangleIndices = new Int32Collection(new int[] {
				// front
				0, 1, 2,
				0, 2, 3,

				// back
				4, 5, 6,
				4, 6, 7
			});

            FogGeometryContainer = new ContainerUIElement3D();

            FogGeometryModel3D = new GeometryModel3D();
            FogGeometryVisual = new ModelVisual3D();
            FogGeometryContainer = new ContainerUIElement3D();

            FogGeometryModel3D.Geometry = m_refFogMeshGeometry;
            FogGeometryVisual.Content = FogGeometryModel3D;
            FogGeometryContainer.Children.Add(FogGeometryVisual);
            // With hit testing off, the fog plane never takes pointer hits meant for containers.
            FogGeometryContainer.IsHitTestVisible = false;

            this.UpdateFogMeshProperties();
        }

        protected void UpdateFogMeshProperties()
        {
            // The plane is shown only when the background is enabled and the camera is focused.
            // The Contains checks keep it from being added twice or removed when it is absent.
            if (TypedInterface.ShowBackgroundImage && TypedInterface.IsCameraFocused && FogGeometryContainer != null)
            {
                if (!this.Model.Children.Contains(FogGeometryContainer))
                    this.Model.Children.Add(FogGeometryContainer);

                BitmapImage refBitmapImage = null;
                // A custom image is used only when its URI is set and its local file exists.
                // Otherwise the built-in fog texture from the application resources is loaded.
                if (TypedInterface.BackgroundImage != null && File.Exists(TypedInterface.BackgroundImage.LocalPath))
                {
                    refBitmapImage = new BitmapImage(TypedInterface.BackgroundImage);
                }else{
                    refBitmapImage = new BitmapImage(new Uri("pack://application:,,,/SellaNexAssets028;Component/Resources/Brushes/Fog_Texture.png"));
                }

                double dWidth = refBitmapImage.PixelWidth;
                double dHeight = refBitmapImage.PixelHeight;
                // The brush is scaled vertically by the image's height-to-width ratio. For
                // example, 512x256 gives 0.5, and a zero width falls back to 1.
                double dViewportHeightUnitsPerVisibleHeight = 1.0;

                if (dWidth != 0)
                {
                    dViewportHeightUnitsPerVisibleHeight = dHeight / dWidth;
                }

                ImageBrush refImageBrush = new ImageBrush(refBitmapImage);

                refImageBrush.ViewportUnits = BrushMappingMode.Absolute;

                refImageBrush.TileMode = TileMode.Tile;
                refImageBrush.Stretch = Stretch.Fill;
                
                refImageBrush.Transform = new ScaleTransform(1, dViewportHeightUnitsPerVisibleHeight);

                DiffuseMaterial refMaterial = new DiffuseMaterial(refImageBrush);

                // Every call creates a new material that replaces the previous one.
                FogGeometryModel3D.Material = refMaterial;
            }
            else
            {
                if (this.Model.Children.Contains(FogGeometryContainer))
                    this.Model.Children.Remove(FogGeometryContainer);
            }
        }

        #endregion
    }
}
