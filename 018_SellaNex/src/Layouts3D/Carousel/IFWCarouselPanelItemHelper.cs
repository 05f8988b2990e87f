/*
 * Places one carousel item in a WPF 3D scene as two representations that share most of one chain
 * of transforms. The first is a live Viewport2DVisual3D hosting the item's visual; the second is a
 * ModelUIElement3D painted with a VisualBrush copy of that visual, and it receives mouse and touch
 * input. The item is sized from the element's actual pixel size times the panel's 2D-to-3D
 * coefficient, pushed out to the panel's radius and turned by its base angle. Correction rotations
 * either face it toward the camera or flip it when it is seen from behind. IsOnFront picks which
 * representation shows, and pointer movement on the copy is summed to tell a tap from a scroll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace SellaNex.Layouts3D.Carousel
{
    /// <summary>
    /// Owns the 3D objects for a single item of the parent IFWCarouselPanel and keeps them in step
    /// with that panel's radius, rotation, orientation, reflection and shadow settings whenever one
    /// of the Update methods is called.
    /// </summary>
    public class IFWCarouselPanelItemHelper
    {
        /// <summary>
        /// Set only when the hosted visual is a FrameworkElement; every size computation reads its
        /// ActualWidth and ActualHeight, and it is cleared again by Dispose.
        /// </summary>
        private FrameworkElement              m_element;
        private IFWCarouselPanel              m_parentCarouselPanel;

        /// <summary>
        /// Angle in degrees of this item around the carousel axis; it is applied by the last
        /// rotation in both transform groups.
        /// </summary>
        private double m_baseAngle;

        /// <summary>
        /// True while a double-sided carousel shows this item from behind; it is flipped only in
        /// UpdateCorrectionTransforms and cleared whenever items look at the camera.
        /// </summary>
        private bool m_isOnBack;

        /// <summary>
        /// Particule element containing the 2D3DContainer
        /// </summary>
        private ModelVisual3D                 m_mainContainer;

        /// <summary>
        /// Fake 3D containing the brush version of the element
        /// </summary>
        private ContainerUIElement3D          m_fakeContainer;

        // Main container

        /// <summary>
        /// 2D3d VisualHost
        /// </summary>
        private Viewport2DVisual3D            m_container3D;

        // Fake container

        private ModelUIElement3D              m_fakeModel;
        /// <summary>
        /// Model drawn with a VisualBrush of the visual, so the copy shows the same pixels while
        /// staying a plain model that can raise input events.
        /// </summary>
        private GeometryModel3D                 m_fakeContainer3D;

        /// <summary>
        /// Reflection model if enabled
        /// </summary>
        private ModelVisual3D                 m_reflectionModel3D;


        /// <summary>
        /// Shadow model if enabled
        /// </summary>

        private ModelVisual3D                 m_shadow3D;
        /// <summary>
        /// Second shadow visual for the copy container; it shares its model and transform with
        /// m_shadow3D so both views cast the same shadow.
        /// </summary>
        private ModelVisual3D                 m_shadow3D_fake;
        /// <summary>
        /// Unit quad from -0.5 to 0.5 in X and -0.45 to 0.55 in Y; it is static, shared by every
        /// item and frozen, so no single item may change it.
        /// </summary>
        private static MeshGeometry3D          m_frontsideGeometry;
        /// <summary>
        /// Quad lying directly below the front quad, spanning Y from -1.45 to -0.45, with the
        /// texture flipped vertically so it mirrors the item.
        /// </summary>
        private static MeshGeometry3D          m_reflectionGeometry;
        /// <summary>
        /// Replaced by UpdateShadowGeometry on every shadow rebuild; models built earlier keep the
        /// mesh they were given.
        /// </summary>
        private static MeshGeometry3D          m_shadowGeometry;
        /// <summary>
        /// First brush of the reflection chain: element, then this brush, then the masked
        /// rectangle, then m_contentReflectionBrush, then the reflection quad.
        /// </summary>
        private VisualBrush                       m_contentBrush;
        private VisualBrush m_contentReflectionBrush;
        /// <summary>
        /// Rectangle filled with the element's image and given the panel's reflection opacity mask;
        /// its size follows the element in OnVisualSizeChanged.
        /// </summary>
        private Rectangle m_reflexionRectangle;
        private static BitmapCache             m_bitmapCache;


        /// <summary>
        /// Transform group for the copy; it differs from m_mainTransform only in its first child,
        /// the hide scale.
        /// </summary>
        private Transform3DGroup               m_fakeTransform;
        private Transform3DGroup               m_mainTransform;
        /// <summary>
        /// Scale in world units, equal to the pixel size times the panel coefficient; it is the
        /// same instance in both groups, so resizing one view resizes both.
        /// </summary>
        private ScaleTransform3D              m_scale;
        /// <summary>
        /// Mirror applied to back-facing items in a double-sided carousel; it is always 1 or -1 on
        /// one axis.
        /// </summary>
        private ScaleTransform3D m_reverseScale;
        private Transform3DGroup m_correctionTransformGroup;
        /// <summary>
        /// Tilt that cancels the panel's observation angle; it is set to the negated
        /// ObservationAngle while items look at the camera.
        /// </summary>
        private AxisAngleRotation3D m_correctionObservation;
        /// <summary>
        /// Holds the positive observation angle; it is used only as the shadow's rotation, with its
        /// axis fixed to X.
        /// </summary>
        private AxisAngleRotation3D m_invertedCorrectionObservation;
        /// <summary>
        /// Turn about the carousel axis; it cancels the item's angle relative to the panel or gives
        /// 180 degrees for a back side.
        /// </summary>
        private AxisAngleRotation3D m_correctionRotation;
        private TranslateTransform3D          m_translate;
        private AxisAngleRotation3D           m_rotation;
        /// <summary>
        /// Set to 0 or 1 on all three axes by UpdateVisibilities to collapse or show the live
        /// container.
        /// </summary>
        private ScaleTransform3D  m_mainHideScale;
        private ScaleTransform3D m_fakeHideScale;
        /// <summary>
        /// True when the live Viewport2DVisual3D should show instead of the brush copy.
        /// </summary>
        private bool                              m_isOnFront;

        /// <summary>
        /// The hosted element, or null if the visual was not a FrameworkElement or Dispose has run.
        /// </summary>
        public FrameworkElement Element
        {
            get { return m_element; }
        }

        /// <summary>
        /// Setting the angle also reruns UpdateCorrectionTransforms, because the camera-facing
        /// counter-rotation and the front/back test both depend on it.
        /// </summary>
        public double BaseAngle
        {
            get { return m_baseAngle; }
            set
            {
                m_baseAngle = value;
                m_rotation.Angle = value;

                UpdateCorrectionTransforms();
            }
        }

        /// <summary>
        /// Root of the live view, holding the Viewport2DVisual3D, the reflection and the shadow.
        /// </summary>
        public Visual3D MainContainer3D
        {
            get
            {
                return m_mainContainer;
            }
        }

        /// <summary>
        /// Root of the brush copy, the only view wired to the tap and scroll handlers.
        /// </summary>
        public Visual3D FakeContainer3D
        {
            get
            {
                return m_fakeContainer;
            }
        }

        /// <summary>
        /// Item width in world units, read from the shared scale and so valid even after Dispose.
        /// </summary>
        public double Width
        {
            get
            {
                return m_scale.ScaleX;
            }
        }

        public double Height
        {
            get
            {
                return m_scale.ScaleY;
            }
        }

        /// <summary>
        /// Visibility is recomputed only when the value actually changes.
        /// </summary>
        internal bool IsOnFront
        {
            get { return m_isOnFront; }
            set
            {
                if (m_isOnFront != value)
                {
                    m_isOnFront = value;
                    UpdateVisibilities();
                }
            }
        }

        /// <summary>
        /// SizeChanged event
        /// </summary>
        public event EventHandler SizeChanged;

        /// <summary>
        /// Tapped event
        /// </summary>
        public event EventHandler Tapped;

        /// <summary>
        /// Static constructor
        /// </summary>
        static IFWCarouselPanelItemHelper()
        {



            // Mesh geometry for the frontside
            m_frontsideGeometry = new MeshGeometry3D();

            // Vertices run bottom-left, bottom-right, top-right, top-left, with Y offset so the
            // quad's bottom edge sits at -0.45, the line used by the reflection and shadow.
            m_frontsideGeometry.Positions = new Point3DCollection(
                new Point3D[] {
                    new Point3D(-0.5, -0.45, 0),
                    new Point3D(0.5, -0.45, 0),
                    new Point3D(0.5, 0.55, 0),
                    new Point3D(-0.5, 0.55, 0) });
            // Every normal points along +Z, toward a camera placed in front.
            m_frontsideGeometry.Normals = new Vector3DCollection(
                new Vector3D[] {
                    new Vector3D(0,0,1),
                    new Vector3D(0,0,1),
                    new Vector3D(0,0,1),
                    new Vector3D(0,0,1) });

            // Texture V grows downward in WPF, so the bottom vertices take V = 1 and the top ones
            // V = 0, keeping the content upright.
            m_frontsideGeometry.TextureCoordinates = new PointCollection(new Point[]
            {
                new Point(0,1),
                new Point(1,1),
                new Point(1,0),
                new Point(0,0)
            });

            // Both triangles wind counterclockwise seen from +Z, so the visible face points the
            // same way as the normals.
            m_frontsideGeometry.TriangleIndices = new System.Windows.Media.Int32Collection(
                new int[]
                {
                    0,1,2,
                    0,2,3
                });

            // Mesh geometry for the reflection
            m_reflectionGeometry = new MeshGeometry3D();
            // Its top edge at -0.45 meets the front quad's bottom edge exactly, so the reflection
            // hangs under the item with no gap.
            m_reflectionGeometry.Positions = new Point3DCollection(
                new Point3D[] {
                    new Point3D(-0.5, -1.45, 0),
                    new Point3D(0.5, -1.45, 0),
                    new Point3D(0.5, -0.45, 0),
                    new Point3D(-0.5, -0.45, 0) });

            // Same vertex order and facing as the front quad, so the index and normal collections
            // are reused.
            m_reflectionGeometry.TriangleIndices = m_frontsideGeometry.TriangleIndices;
            m_reflectionGeometry.Normals = m_frontsideGeometry.Normals;
            // V is inverted against the front quad: the bottom vertices get V = 0, so the top of
            // the image lands at the far edge and the picture reads mirrored.
            m_reflectionGeometry.TextureCoordinates = new PointCollection(new Point[]
            {
                new Point(0,0),
                new Point(1,0),
                new Point(1,1),
                new Point(0,1)
            }); ;

            // Bitmap cache
            m_bitmapCache = new BitmapCache();
            // The cache is built once for all items at scale 1.
            m_bitmapCache.RenderAtScale = 1;

            // Frozen meshes can be shared by every item's models without being copied.
            m_frontsideGeometry.Freeze();
            m_reflectionGeometry.Freeze();


        }

        /// <summary>
        /// Last pointer position; mouse positions are taken against the copy container and touch
        /// positions against the panel.
        /// </summary>
        private Point m_previousPosition = new Point();
        /// <summary>
        /// Cleared while ProcessManipulationDelta releases touch capture, so the LostTouchCapture
        /// this raises does not count as a tap.
        /// </summary>
        private bool m_isProcessingTouchUp= true;

        /// <summary>
        /// Constructor
        /// </summary>
        public IFWCarouselPanelItemHelper(Visual visual,IFWCarouselPanel parentCarouselPanel ,bool bPreserveContentLayout)
        {
            // Read by the material choice below and by UpdateVisibilities, so it has to be set
            // before either runs.
            m_bPreserveContentLayout = bPreserveContentLayout;
            // Main element
            m_parentCarouselPanel = parentCarouselPanel;
            m_mainContainer = new ModelVisual3D();
            m_container3D = new Viewport2DVisual3D();
            m_container3D.Visual = visual;
            m_container3D.Geometry = m_frontsideGeometry;
            // With preserved layout the host material is emissive and fully transparent; otherwise
            // it is a white diffuse material that the scene's lights shade.
            Material material = null;
            
            if (m_bPreserveContentLayout)
            {
                material = new EmissiveMaterial();
                (material as EmissiveMaterial).Color = Color.FromArgb(0,0,0,0);
            }
            else
            {
                material = new DiffuseMaterial();
                (material as DiffuseMaterial).Brush = Brushes.White;
            }
            // Marks this material as the one that shows the hosted visual; without the flag the
            // quad would not show the element.
            Viewport2DVisual3D.SetIsVisualHostMaterial(material, true);
            m_container3D.Material = material;

            // Transforms
            m_mainTransform = new Transform3DGroup();
            m_scale = new ScaleTransform3D();

            m_reverseScale = new ScaleTransform3D();
            m_correctionTransformGroup = new Transform3DGroup();
            var ct1 = new RotateTransform3D();
            m_correctionObservation = new AxisAngleRotation3D();
            m_correctionObservation.Axis = new Vector3D(1, 0, 0);
            m_invertedCorrectionObservation = new AxisAngleRotation3D();
            m_invertedCorrectionObservation.Axis = new Vector3D(1, 0, 0);
            ct1.Rotation = m_correctionObservation;
            var ct2 = new RotateTransform3D();
            m_correctionRotation = new AxisAngleRotation3D();
            ct2.Rotation = m_correctionRotation;
            m_correctionTransformGroup.Children.Add(ct1);
            m_correctionTransformGroup.Children.Add(ct2);
            m_translate = new TranslateTransform3D();
            // Pushing the quad out along Z and then rotating it by the base angle places it on a
            // circle of this radius. For example, radius 5 and angle 90 leave its centre at X = 5.
            m_translate.OffsetZ = m_parentCarouselPanel.m_world3DRadius;
            var r = new RotateTransform3D();
            m_rotation = new AxisAngleRotation3D();
            r.Rotation = m_rotation;
            m_mainHideScale = new ScaleTransform3D();
            // Transforms apply in list order: hide, size, mirror, correction tilt and turn, push
            // out to the radius, and finally rotate to the base angle.
            m_mainTransform.Children.Add(m_mainHideScale); // hide scale must be the first for the directionnal light not to be taken into acount
            m_mainTransform.Children.Add(m_scale);
            m_mainTransform.Children.Add(m_reverseScale);
            m_mainTransform.Children.Add(m_correctionTransformGroup);
            m_mainTransform.Children.Add(m_translate);
            m_mainTransform.Children.Add(r);
            m_mainContainer.Transform = m_mainTransform;

            // Main element
            m_mainContainer.Children.Add(m_container3D);

            // Fake container
            m_fakeContainer = new ContainerUIElement3D();

            // Fake container
            m_fakeModel = new ModelUIElement3D();
            // The copy reuses the frozen front quad, so it matches the live view exactly and
            // hit-tests over the same area.
            m_fakeContainer3D = new GeometryModel3D();
            m_fakeContainer3D.Geometry = m_frontsideGeometry;
            DiffuseMaterial fakeMaterial = new DiffuseMaterial();

            // Set brush
            fakeMaterial.Brush = new VisualBrush(visual);
            m_fakeContainer3D.Material = fakeMaterial;

            // Transforms
            m_fakeTransform = new Transform3DGroup();

            // This group gets its own hide scale, while the other five transforms are the same
            // instances as in the main group, so only visibility can differ between views.
            m_fakeHideScale = new ScaleTransform3D();
            m_fakeTransform.Children.Add(m_fakeHideScale);
            m_fakeTransform.Children.Add(m_scale);
            m_fakeTransform.Children.Add(m_reverseScale);
            m_fakeTransform.Children.Add(m_correctionTransformGroup);
            m_fakeTransform.Children.Add(m_translate);
            m_fakeTransform.Children.Add(r);
            m_fakeContainer.Transform = m_fakeTransform;

            // Bounds
            m_fakeModel.Model = m_fakeContainer3D;
            // A ModelUIElement3D is needed here because, unlike a plain model, it raises the mouse
            // and touch events used for taps.
            m_fakeContainer.Children.Add(m_fakeModel);

            // Mouse events
            if (visual is FrameworkElement)
            {
                // Loaded sets the first real size; SizeChanged keeps the scale and the reflection
                // rectangle in step after that.
                m_element = visual as FrameworkElement;
                m_element.Loaded += OnVisualLoaded;
                m_element.SizeChanged += OnVisualSizeChanged;
            }

            // Axes must be chosen before the transforms and correction angles are applied, since
            // those angles rotate about them.
            UpdateOrientation();
            UpdateTransforms();
            UpdateReflection();
            UpdateShadow();

            UpdateCorrectionTransforms();

            // The first visibility pass runs with m_isOnFront false, so the copy shows until the
            // panel sets IsOnFront.
            UpdateVisibilities();
            UpdateFrontBackState();

            // Only the copy gets input handlers; the live host is left to route input into the 2D
            // element itself.
            AttachTapOnFake();
        }

        /// <summary>
        /// Update rendering (after layouts have changed)
        /// </summary>
        private void UpdateRendering()
        {
            // Ghost effect must be on top for the pick detection
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                // Invoke blocks the caller until the reorder has run at Background priority, that
                // is, after the layout and render work queued ahead of it.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Removing and re-adding a child moves it to the end of Children, and later
                    // children draw after earlier ones.
                    if (m_mainContainer != null && m_mainContainer.Children != null)
                    {
                        // Refresh element 2D container and reflection
                        if (m_container3D != null && m_mainContainer.Children.Contains(m_container3D))
                        {
                            // Remove the container3D for it to be rendered after all other 3d primitives
                            m_mainContainer.Children.Remove(m_container3D);
                            m_mainContainer.Children.Add(m_container3D);
                        }
                        if (m_reflectionModel3D != null)
                        {
                            // Reflection must be displayed after all other 3d primitives for semi transparency to work
                            m_mainContainer.Children.Remove(m_reflectionModel3D);
                            m_mainContainer.Children.Add(m_reflectionModel3D);
                        }
                    }
                    // The copy's model is moved last in the same way, so that its drawing comes
                    // after the shadow that UpdateShadow inserted at index 0.
                    if (m_fakeContainer != null && m_fakeContainer.Children != null && m_fakeModel != null && m_fakeContainer.Children.Contains(m_fakeModel))
                    {
                        // Remove the container3D for it to be rendered after all other 3d primitives
                        m_fakeContainer.Children.Remove(m_fakeModel);
                        m_fakeContainer.Children.Add(m_fakeModel);
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Only the SizeChanged handler is detached here; after this the size methods skip
            // their work because m_element is null.
            if (m_element != null)
            {
                m_element.SizeChanged -= OnVisualSizeChanged;
                m_element = null;
            }
        }

        /// <summary>
        /// Update transform
        /// </summary>
        public void UpdateTransforms()
        {
            // Translate
            m_translate.OffsetZ = m_parentCarouselPanel.m_world3DRadius;
            // Angle
            m_rotation.Angle = m_baseAngle;

            // Apply 2D size
            if (m_element != null)
            {
                // The unit quad becomes the element's size in world units. For example, 200 by 100
                // pixels with a coefficient of 0.01 gives scales of 2 and 1.
                m_scale.ScaleX = m_element.ActualWidth * m_parentCarouselPanel.m_transform2D3DCoeff;
                m_scale.ScaleY = m_element.ActualHeight * m_parentCarouselPanel.m_transform2D3DCoeff;
                // Listeners are told on each call, even if the size did not change.
                if (SizeChanged != null)
                {
                    SizeChanged(this, new System.EventArgs());
                }
            }
        }

        /// <summary>
        /// Keeps the item facing the camera, or decides whether a double-sided item is now seen
        /// from behind; call it after any change to the panel's rotation or to BaseAngle.
        /// </summary>
        public void UpdateCorrectionTransforms()
        {
            if (m_parentCarouselPanel.IsItemsLookingAtCamera)
            {
                // Counter-rotates by the item's angle relative to the panel's rotation. For
                // example, RotationAngle 30 and BaseAngle 90 give -60 here.
                m_correctionRotation.Angle = m_parentCarouselPanel.RotationAngle - BaseAngle;
                m_correctionObservation.Angle = -m_parentCarouselPanel.ObservationAngle;
                
                // Fed to the shadow transform, which has to turn the opposite way from the tilt
                // applied above.
                m_invertedCorrectionObservation.Angle = m_parentCarouselPanel.ObservationAngle;
            }
            else
            {
                if (m_parentCarouselPanel.IsDoubleSided)
                {
                    // Determine if the idem is on back
                    double fAngle = ((m_parentCarouselPanel.RotationAngle - BaseAngle) % 360.0 + 360.0) % 360.0;
                    // Both bounds are exclusive, so an angle exactly on m_frontVisibilityAngle1 or
                    // m_frontVisibilityAngle2 counts as front.
                    if (fAngle > m_parentCarouselPanel.m_frontVisibilityAngle1 && fAngle < m_parentCarouselPanel.m_frontVisibilityAngle2)
                    {
                        // UpdateFrontBackState runs only when the side flips, not on every
                        // rotation step.
                        if (!m_isOnBack)
                        {
                            m_isOnBack = true;
                            UpdateFrontBackState();
                        }
                    }
                    else
                    {
                        if (m_isOnBack)
                        {
                            m_isOnBack = false;
                            UpdateFrontBackState();
                        }
                    }
                }
                else
                {
                    // A single-sided carousel never shows a back side, so any leftover back state
                    // is cleared.
                    if (m_isOnBack)
                    {
                        m_isOnBack = false;
                        UpdateFrontBackState();
                    }
                }
            }
        }

        /// <summary>
        /// Applies m_isOnBack to the correction turn and the mirror scale. While items look at the
        /// camera it leaves the turn to UpdateCorrectionTransforms and only clears the back state
        /// and the mirror.
        /// </summary>
        private void UpdateFrontBackState()
        {
            if (!m_parentCarouselPanel.IsItemsLookingAtCamera)
            {
                if (m_isOnBack && m_parentCarouselPanel.IsDoubleSided)
                {
                    // The 180-degree turn and the -1 scale on the in-plane axis together leave
                    // every vertex where it was but reverse the triangle winding. The face
                    // therefore points the other way while its content still reads left to right.
                    m_correctionRotation.Angle = 180;
                    if (m_parentCarouselPanel.Orientation == Orientation.Horizontal)
                    {
                        m_reverseScale.ScaleX = -1.0;
                        m_reverseScale.ScaleY = 1.0;
                    }
                    else
                    {
                        // In a vertical carousel the turn is about X, so Y is mirrored instead,
                        // giving the same net result.
                        m_reverseScale.ScaleX = 1.0;
                        m_reverseScale.ScaleY = -1.0;
                    }
                }
                else
                {
                    m_correctionRotation.Angle = 0;
                    m_reverseScale.ScaleX = 1.0;
                    m_reverseScale.ScaleY = 1.0;
                }
            }
            else
            {
                m_isOnBack = false;
                m_reverseScale.ScaleX = 1.0;
                m_reverseScale.ScaleY = 1.0;
            }
        }

        /// <summary>
        /// Returns the item to a neutral pose with no turn, no tilt, no mirror and front side; the
        /// inverted observation used by the shadow is left as it was.
        /// </summary>
        public void ResetCorrectionTransforms()
        {
            m_correctionRotation.Angle = 0;
            m_correctionObservation.Angle = 0;
            m_isOnBack = false;
            m_reverseScale.ScaleX = 1.0;
            m_reverseScale.ScaleY = 1.0;
        }

        /// <summary>
        /// Update transform for orientation change
        /// </summary>
        public void UpdateOrientation()
        {
            // A vertical carousel spins items about X and tilts the observation about Y; a
            // horizontal one swaps the two axes.
            if (m_parentCarouselPanel.Orientation == Orientation.Vertical)
            {
                m_correctionObservation.Axis = new Vector3D(0, 1, 0);
                m_correctionRotation.Axis = new Vector3D(1, 0, 0);
                m_rotation.Axis = new Vector3D(1, 0, 0);
            }
            else
            {
                m_correctionObservation.Axis = new Vector3D(1, 0, 0);
                m_correctionRotation.Axis = new Vector3D(0, 1, 0);
                m_rotation.Axis = new Vector3D(0, 1, 0);
            }

            // A back-facing item needs its mirror moved to the axis that matches the new
            // orientation; a front item keeps its current scale.
            if (m_isOnBack)
            {
                m_correctionRotation.Angle = 180;
                if (m_parentCarouselPanel.Orientation == Orientation.Horizontal)
                {
                    m_reverseScale.ScaleX = -1.0;
                    m_reverseScale.ScaleY = 1.0;
                }
                else
                {
                    m_reverseScale.ScaleY = -1.0;
                    m_reverseScale.ScaleX = 1.0;
                }
            }
        }

        /// <summary>
        /// Reflections exist only for horizontal carousels; the model is built once and kept until
        /// the setting or the orientation turns it off.
        /// </summary>
        public void UpdateReflection()
        {
            // Create reflection model
            if (m_parentCarouselPanel.IsReflectionDisplayed && m_parentCarouselPanel.Orientation == Orientation.Horizontal)
            {
                if (m_reflectionModel3D == null)
                {
                    // Model
                    m_reflectionModel3D = new ModelVisual3D();
                    GeometryModel3D gmodel = new GeometryModel3D();
                    gmodel.Geometry = m_reflectionGeometry;

                    // Brushes
                    m_contentBrush = new VisualBrush();
                    // Relies on m_element being set, since the reflection rectangle also takes its
                    // width and height.
                    m_contentBrush.Visual = m_element;

                    // The caching hint lets WPF reuse the rendered brush content instead of
                    // redrawing the element for every frame.
                    RenderOptions.SetCachingHint(m_contentBrush, CachingHint.Cache);

                    m_reflexionRectangle = new Rectangle();
                    m_reflexionRectangle.Width = m_element.ActualWidth;
                    m_reflexionRectangle.Height = m_element.ActualHeight;
                    m_reflexionRectangle.Fill = m_contentBrush;
                    m_reflexionRectangle.OpacityMask = m_parentCarouselPanel.ReflectionMask;

                    m_contentReflectionBrush = new VisualBrush();
                    m_contentReflectionBrush.Visual = m_reflexionRectangle;

                    RenderOptions.SetCachingHint(m_contentReflectionBrush, CachingHint.Cache);

                    
                    // Because the model lives in the main container, it takes the main hide scale
                    // and so shows only while the live view does.
                    gmodel.Material = new DiffuseMaterial(m_contentReflectionBrush);
                    m_reflectionModel3D.Content = gmodel;

                    m_mainContainer.Children.Add(m_reflectionModel3D);
                }
            }
            else if (m_reflectionModel3D != null)
            {
                // Only the model and the content brush are dropped; the masked rectangle and its
                // brush stay referenced.
                m_mainContainer.Children.Remove(m_reflectionModel3D);
                m_reflectionModel3D = null;
                m_contentBrush.Visual = null;
                m_contentBrush = null;
            }
        }

        /// <summary>
        /// Rebuilds both shadow visuals from scratch on every call while shadows are on, so brush,
        /// geometry and tilt changes on the panel take effect.
        /// </summary>
        public void UpdateShadow() 
        {
            // Add shadow to items in the main ContainerModel since is is already transformed
            // Using the fake container will modify the shadow color due to material mixing
            if (m_parentCarouselPanel.IsItemsShadowVisible && m_parentCarouselPanel.Orientation == Orientation.Horizontal)
            {
                if (m_shadow3D != null)
                {
                    m_mainContainer.Children.Remove(m_shadow3D);
                    m_fakeContainer.Children.Remove(m_shadow3D_fake);
                    m_shadow3D = null;
                }

                m_shadow3D = new ModelVisual3D();
                m_shadow3D_fake = new ModelVisual3D();
                // The shadow is half as deep when items look at the camera; see
                // UpdateShadowGeometry.
                UpdateShadowGeometry(m_parentCarouselPanel.IsItemsLookingAtCamera);

                GeometryModel3D gmodel = new GeometryModel3D();
                gmodel.Geometry = m_shadowGeometry;
                gmodel.Material = new DiffuseMaterial(m_parentCarouselPanel.ItemsShadowBrush);
                m_shadow3D.Content = gmodel;
                // Both visuals share one model and, below, one transform, so each shadow change
                // applies to both views.
                m_shadow3D_fake.Content = gmodel;

                // Rotates by the positive observation angle about the item's bottom edge at Y =
                // -0.45, opposite to the tilt that the container's correction gives the item.
                RotateTransform3D shadowTransform = new RotateTransform3D(m_invertedCorrectionObservation, 0, -0.45, 0);
                m_shadow3D.Transform = shadowTransform;
                m_shadow3D_fake.Transform = shadowTransform;

                // Index 0 makes the shadow draw before the item and its reflection.
                m_mainContainer.Children.Insert(0, m_shadow3D);
                m_fakeContainer.Children.Insert(0, m_shadow3D_fake);
            }
            else
            {
                if (m_shadow3D != null)
                {
                    m_mainContainer.Children.Remove(m_shadow3D);
                    m_fakeContainer.Children.Remove(m_shadow3D_fake);
                    m_shadow3D = null;
                }
            }
        }

        /// <summary>
        /// Pushes a new panel mask onto the existing reflection; it does nothing until
        /// UpdateReflection has built the rectangle.
        /// </summary>
        public void UpdateReflectionMask()
        {
            if (m_reflexionRectangle != null)
            {
                m_reflexionRectangle.OpacityMask = m_parentCarouselPanel.ReflectionMask;
            }
        }

        /// <summary>
        /// Builds a flat quad on the plane Y = -0.45 under the item's bottom edge, spanning X from
        /// -0.5 to 0.5 and Z from -fHalfWidth to fHalfWidth. The item's own scale then sizes it.
        /// </summary>
        private static void UpdateShadowGeometry(bool bIsItemsLookingAtCamera)
        {
            // Depth is 0.5 unit when items face the camera and 1 unit otherwise, before scaling.
            double fHalfWidth = bIsItemsLookingAtCamera ? 0.25 : 0.5;

            m_shadowGeometry = new MeshGeometry3D();

            m_shadowGeometry.Positions = new Point3DCollection(
                new Point3D[] {
                    new Point3D(-0.5, -0.45, -fHalfWidth),
                    new Point3D(0.5, -0.45, -fHalfWidth),
                    new Point3D(0.5, -0.45, fHalfWidth),
                    new Point3D(-0.5, -0.45, fHalfWidth) });

            // Both triangles wind counterclockwise seen from +Y, so the upward face is the visible
            // one, matching the normals.
            m_shadowGeometry.TriangleIndices = new System.Windows.Media.Int32Collection(
                new int[] {
                    2,1,0,
                    3,2,0
                });
            

            m_shadowGeometry.Normals = new Vector3DCollection(
                new Vector3D[] {
                    new Vector3D(0,1,0),
                    new Vector3D(0,1,0),
                    new Vector3D(0,1,0),
                    new Vector3D(0,1,0) });

            m_shadowGeometry.TextureCoordinates = new PointCollection(new Point[]
            {
                new Point(0,0),
                new Point(1,0),
                new Point(1,1),
                new Point(0,1)
            }); ;

            m_shadowGeometry.Freeze();
        }

        /// <summary>
        /// A zero hide scale collapses a view to a point, and being first in its group keeps it at
        /// a point whatever follows.
        /// </summary>
        private void UpdateVisibilities()
        {
            // With preserved layout both views stay at full size at all times, and IsOnFront has
            // no effect.
            if (m_bPreserveContentLayout)
            {
                m_mainHideScale.ScaleX =
                m_mainHideScale.ScaleY =
                m_mainHideScale.ScaleZ = 1;

                m_fakeHideScale.ScaleX =
                    m_fakeHideScale.ScaleY =
                    m_fakeHideScale.ScaleZ = 1;
            }
            else
            {
                // Exactly one view is at full size at a time: the live one on the front side, the
                // brush copy otherwise.
                if (m_isOnFront)
                {
                    m_mainHideScale.ScaleX =
                    m_mainHideScale.ScaleY =
                    m_mainHideScale.ScaleZ = 1;

                    m_fakeHideScale.ScaleX =
                        m_fakeHideScale.ScaleY =
                        m_fakeHideScale.ScaleZ = 0;
                }
                else
                {
                    m_mainHideScale.ScaleX =
                    m_mainHideScale.ScaleY =
                    m_mainHideScale.ScaleZ = 0;

                    m_fakeHideScale.ScaleX =
                        m_fakeHideScale.ScaleY =
                        m_fakeHideScale.ScaleZ = 1;
                }
            }
        }

        #region Tap

        

        /// <summary>
        /// Attach tap event on fake
        /// </summary>
        private void AttachTapOnFake()
        {
            // The handlers run a small state machine: down records and captures, move sums deltas,
            // and release or lost capture decides tap or scroll.
            if (m_fakeContainer != null)
            {
                m_fakeContainer.MouseDown += FakeContainer_MouseDown;
                m_fakeContainer.MouseMove += FakeContainer_MouseMove;
                m_fakeContainer.MouseUp += FakeContainer_MouseUp;
                m_fakeContainer.MouseLeave += FakeContainer_MouseLeave;
                m_fakeContainer.GotMouseCapture += FakeContainer_GotMouseCapture;

                m_fakeContainer.TouchDown += FakeContainer_TouchDown;
                m_fakeContainer.TouchMove += FakeContainer_TouchMove;
                m_fakeContainer.LostTouchCapture += FakeContainer_LostTouchCapture;
                m_fakeContainer.GotTouchCapture += FakeContainer_GotTouchCapture;
                m_fakeContainer.TouchUp += FakeContainer_TouchUp;
            }
        }

        /// <summary>
        /// Dettach tap event on fake
        /// </summary>
        private void DettachTapOnFake()
        {
            // Removes exactly the set added by AttachTapOnFake.
            if (m_fakeContainer != null)
            {
                m_fakeContainer.MouseDown -= FakeContainer_MouseDown;
                m_fakeContainer.MouseMove -= FakeContainer_MouseMove;
                m_fakeContainer.MouseUp -= FakeContainer_MouseUp;
                m_fakeContainer.MouseLeave -= FakeContainer_MouseLeave;
                m_fakeContainer.GotMouseCapture -= FakeContainer_GotMouseCapture;

                m_fakeContainer.TouchDown -= FakeContainer_TouchDown;
                m_fakeContainer.TouchMove -= FakeContainer_TouchMove;
                m_fakeContainer.LostTouchCapture -= FakeContainer_LostTouchCapture;
                m_fakeContainer.GotTouchCapture -= FakeContainer_GotTouchCapture;
                m_fakeContainer.TouchUp -= FakeContainer_TouchUp;
            }
        }

        public void ReleaseAllCapturedDevices()
        {
        }

        #region Mouse support

        /// <summary>
        /// Tap mouse down
        /// </summary>
        private void FakeContainer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a gesture; capture keeps the moves coming while the
            // pointer leaves the quad.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                m_previousPosition = e.GetPosition(m_fakeContainer);
                m_fakeContainer.CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Tap mouse move
        /// </summary>
        private void FakeContainer_MouseMove(object sender, MouseEventArgs e)
        {
            // Deltas are measured in the copy container's coordinates, the same space the down
            // position was taken in.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point newPosition = e.GetPosition(m_fakeContainer);
                Vector d = newPosition - m_previousPosition;
                ProcessManipulationDelta(d);
                m_previousPosition = newPosition;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Tap mouse up
        /// </summary>
        private void FakeContainer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release after capture was handed to the ScrollOwner finds nothing captured here
            // and raises no tap.
            if (m_fakeContainer.IsMouseCaptured)
            {
                ProcessManipulationCompleted();
                m_fakeContainer.ReleaseMouseCapture();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Cancel tap
        /// </summary>
        private void FakeContainer_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Fix bug with AssociatedObject not being the right one
        /// </summary>
        private void FakeContainer_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // Marking the event handled keeps it from routing further.
            e.Handled = true;
        }

        #endregion

        #region Touch support

        /// <summary>
        /// Tap touch down
        /// </summary>
        private void FakeContainer_TouchDown(object sender, TouchEventArgs e)
        {
            // A touch already captured elsewhere, or one that lands while the panel is scrolling,
            // is left to the existing handling.
            if (e.TouchDevice.Captured == null && ! m_parentCarouselPanel.IsScrolling)
            {
                m_fakeContainer.CaptureTouch(e.TouchDevice);
                // Touch positions are taken against the panel rather than the quad, so the delta
                // is in panel space.
                m_previousPosition = e.GetTouchPoint(m_parentCarouselPanel).Position;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Fix bug with AssociatedObject not being the right one
        /// </summary>
        private void FakeContainer_GotTouchCapture(object sender, TouchEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Tap touch move
        /// </summary>
        private void FakeContainer_TouchMove(object sender, TouchEventArgs e)
        {
            // Only a device captured by this container feeds the gesture.
            if (e.TouchDevice.Captured == m_fakeContainer)
            {
                Point newPosition = e.GetTouchPoint(m_parentCarouselPanel).Position;
                Vector d = newPosition - m_previousPosition;
                ProcessManipulationDelta(d);
                m_previousPosition = newPosition;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Tap touch up
        /// </summary>
        private void FakeContainer_TouchUp(object sender, TouchEventArgs e)
        {
            if (m_fakeContainer.TouchesCaptured.Contains(e.TouchDevice))
            {
                // Releasing capture raises LostTouchCapture, and that handler decides whether a
                // tap happened.
                m_fakeContainer.ReleaseTouchCapture(e.TouchDevice);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lost capture
        /// </summary>
        private void FakeContainer_LostTouchCapture(object sender, TouchEventArgs e)
        {
            // Waits until the last captured touch is gone, and is skipped while
            // ProcessManipulationDelta is handing capture to the ScrollOwner.
            if (!m_fakeContainer.AreAnyTouchesCapturedWithin && m_isProcessingTouchUp)
            {
                if (!m_parentCarouselPanel.IsScrolling)
                {
                    ProcessManipulationCompleted();
                }
                else
                {
                    // A scroll already in progress discards the gesture without raising Tapped.
                    m_manipulationD = new Vector();
                }
            }
            e.Handled = true;
        }

        #endregion

        // Manipulation delta
        private Vector m_manipulationD;
        /// <summary>
        /// Compared against LengthSquared, so 64 means a total movement of 8 units.
        /// </summary>
        private static double c_tapThreshold = 8 * 8;

        /// <summary>
        /// Process manipulation completed
        /// </summary>
        private void ProcessManipulationCompleted()
        {
            // Uses the summed delta, not the end-to-end distance; it is reset after every gesture
            // either way.
            if (m_manipulationD.LengthSquared < c_tapThreshold)
            {
                if (Tapped != null)
                {
                    // Sends null rather than EventArgs.Empty as the event data.
                    Tapped(this, null);
                }
            }
            m_manipulationD = new Vector();
        }

        /// <summary>
        /// Process manipulation delta
        /// </summary>
        private void ProcessManipulationDelta(Vector d)
        {
            // Example: moves of (3,4) then (2,2) sum to (5,6), with a squared length of 61, which
            // is still a tap. One more move of (1,0) makes 72, which turns the gesture into a
            // scroll.
            m_manipulationD += d;
            // Once the gesture counts as a scroll, the remaining moves go to the ScrollOwner,
            // which then gets the pointer.
            if (m_manipulationD.LengthSquared >= c_tapThreshold || m_parentCarouselPanel.IsScrolling)
            {
                // Mouse move beyond tap threshold -> This is a scroll
                m_isProcessingTouchUp = false;
                // Clearing the sum stops a later release from mistaking the remaining movement for
                // a tap.
                m_manipulationD = new Vector();

                // Evenually redirect mouse capture to parent
                if (m_fakeContainer.IsMouseCaptured)
                {
                    m_fakeContainer.ReleaseMouseCapture();

                    if (m_parentCarouselPanel.ScrollOwner != null)
                    {
                        // The panel's ScrollOwner takes over mouse capture so the drag goes on as
                        // a scroll.
                        m_parentCarouselPanel.ScrollOwner.CaptureMouse();
                    }
                }

                // Evenually redirect touch
                if (m_fakeContainer.AreAnyTouchesCapturedWithin)
                {
                    foreach (TouchDevice dev in m_fakeContainer.TouchesCapturedWithin)
                    {
                        // Each device is released here and recaptured by the ScrollOwner if there
                        // is one; the release raises LostTouchCapture, which the flag cleared
                        // above keeps quiet.
                        m_fakeContainer.ReleaseTouchCapture(dev);

                        if (m_parentCarouselPanel.ScrollOwner != null)
                        {
                            m_parentCarouselPanel.ScrollOwner.CaptureTouch(dev);
                        }
                    }
                }

                // Re-enabled so the next gesture's lost capture can be handled again.
                m_isProcessingTouchUp = true;
            }
        }

        #endregion

        /// <summary>
        /// Element loaded
        /// </summary>
        private void OnVisualLoaded(object sender, RoutedEventArgs e)
        {
            if (m_element != null)
            {
                // The first load is the earliest point at which ActualWidth and ActualHeight hold
                // real sizes.
                m_scale.ScaleX = m_element.ActualWidth * m_parentCarouselPanel.m_transform2D3DCoeff;
                m_scale.ScaleY = m_element.ActualHeight * m_parentCarouselPanel.m_transform2D3DCoeff;
                // Unsubscribing makes this run once, even if the element is unloaded and loaded
                // again.
                m_element.Loaded -= OnVisualLoaded;

                if (SizeChanged != null)
                {
                    SizeChanged(this, new System.EventArgs());
                }
            }

            // Runs on every call, even without an element, so the children are reordered after the
            // first layout.
            UpdateRendering();
        }

        /// <summary>
        /// Element size changed
        /// </summary>
        private void OnVisualSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // m_element is always set here, because this handler is attached only when it is and
            // Dispose detaches it before clearing.
            m_scale.ScaleX = m_element.ActualWidth * m_parentCarouselPanel.m_transform2D3DCoeff;
            m_scale.ScaleY = m_element.ActualHeight * m_parentCarouselPanel.m_transform2D3DCoeff;

            if (m_reflexionRectangle != null)
            {
                // Keeps the reflection rectangle at the element's pixel size so the mirrored image
                // is not stretched.
                m_reflexionRectangle.Width = m_element.ActualWidth;
                m_reflexionRectangle.Height = m_element.ActualHeight;
            }

            if (SizeChanged != null)
            {
                SizeChanged(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// Chosen once in the constructor; when true the host material is transparent emissive and
        /// both views are always shown.
        /// </summary>
        protected bool m_bPreserveContentLayout = false;
    }
}
