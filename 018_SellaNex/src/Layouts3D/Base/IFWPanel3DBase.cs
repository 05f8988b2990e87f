#region Using directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Collections.ObjectModel;
using System.Collections.Generic;

#endregion

namespace SellaNex.Layouts3D.Base
{
    /// <summary>
    /// Panel which uses a Viewport3D to convert an IFWPanel3D in its 3D counterpart
    /// </summary>
    public class IFWPanel3DBase : IFWLogicalPanel
    {
        #region Members

        private Viewport3D m_viewport = null;
        private Camera m_camera = null;
        private ModelVisual3D m_light = null;
        private Collection<Visual3D> m_containers3D = null;
        private Dictionary<UIElement, Visual3D> m_itemToContainer3DMap = null;
        private bool m_hasAddedMainContainer = false;
        private bool m_isVirtualisationManaged = false;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the viewport
        /// </summary>
        protected Viewport3D Viewport
        {
            get { return m_viewport; }
            private set { m_viewport = value; }
        }

        /// <summary>
        /// Gets the camera
        /// </summary>
        protected Camera Camera
        {
            get { return m_camera; }
            private set { m_camera = value; }
        }

        /// <summary>
        /// Gets the light
        /// </summary>
        protected ModelVisual3D Light
        {
            get { return m_light; }
            private set { m_light = value; }
        }

        /// <summary>
        /// Gets the containers 3D
        /// </summary>
        protected Collection<Visual3D> Containers3D
        {
            get { return m_containers3D; }
            private set { m_containers3D = value; }
        }

        /// <summary>
        /// Gets the itemToContainer3D Map
        /// </summary>
        protected Dictionary<UIElement, Visual3D> ItemToContainer3DMap
        {
            get { return m_itemToContainer3DMap; }
            private set { m_itemToContainer3DMap = value; }
        }

        /// <summary>
        /// Whether the control is contained in an ItemsControl and will managed the virtualisation itself.
        /// </summary>
        protected bool IsVirtualisationManaged
        {
            get { return m_isVirtualisationManaged; }
            // Changing the flag requests a new measure so the layout takes the new mode into
            // account.
            set { m_isVirtualisationManaged = value; InvalidateMeasure(); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of IFWPanel3DBase class.
        /// </summary>
        public IFWPanel3DBase() :
            base()
        {
            // Initialisation des objets 3D
            //
            Containers3D = new Collection<Visual3D>();
            ItemToContainer3DMap = new Dictionary<UIElement, Visual3D>();
            // Created in the constructor, but the viewport only becomes a visual child during the
            // first MeasureOverride.
            Viewport = CreateViewport3D();

            // Assure une meilleure rendu 2D en désactivant l'anticrénelage
            //
            if (RenderCapability.Tier >> 16 < 2)
                RenderOptions.SetEdgeMode(Viewport, EdgeMode.Aliased);

            // Création d'une camera orthographique et d'une lumière
            //
            Camera = CreateCamera();
            Light = CreateLight();

            //
            // Association caméra et lumière
            //
            m_viewport.Camera = m_camera;
            // The light is the viewport's first child; item containers are added after it.
            m_viewport.Children.Add(m_light);

            //
            // Utilisation de Loaded pour faire la première passe de layout
            //
            this.Loaded += OnIFWPanel3DBaseLoaded;
        }

        /// <summary>
        /// Forces layout refresh when parent window is set
        /// </summary>
        private void OnIFWPanel3DBaseLoaded(object sender, RoutedEventArgs e)
        {
            // Refresh layout
            //
            InvalidateMeasure();
            InvalidateArrange();
            InvalidateVisual();

            // One-shot: the forced refresh runs only on the first Loaded.
            Loaded -= OnIFWPanel3DBaseLoaded;
        }

        #endregion

        #region Fabriques

        protected virtual Viewport3D CreateViewport3D()
        {
            return new Viewport3D();
        }

        protected virtual Camera CreateCamera()
        {
            // Orthographic camera at z = 5 looking down -Z with width 5, so the view is not
            // distorted by perspective.
            return new OrthographicCamera(new Point3D(0, 0, 5), new Vector3D(0, 0, -1), new Vector3D(0, 1, 0), 5);
        }

        protected virtual ModelVisual3D CreateLight()
        {
            ModelVisual3D modelVisual = new ModelVisual3D();
            AmbientLight ambientLight = new AmbientLight();
            ambientLight.Color = Colors.White;
            modelVisual.Content = ambientLight;

            return modelVisual;
        }

        /// <summary>
        /// Generates a quad to host the element in a Viewport2DVisual3D static material
        /// </summary>
        /// <param name="visual">Element to host</param>
        public virtual Visual3D Generate3DItemContainer(UIElement visual)
        {
            //
            // Création d'un conteneur 3D
            //
            Viewport2DVisual3D container3D = new Viewport2DVisual3D();

            // Setting Visual makes the UIElement the 2D content hosted on the quad.
            container3D.Visual = visual;

            { // Création des attributs géométriques de l'élément (coins, normales, coordonnées de textureet indices)
                MeshGeometry3D geometry = new MeshGeometry3D();
                {
                    #region Points

                    // Unit quad from (-1,-1) to (1,1) in the z = 0 plane, facing the camera.
                    geometry.Positions = new Point3DCollection(new Point3D[] 
						{
							new Point3D(-1, -1, 0), 
							new Point3D(1, -1, 0),
							new Point3D(1, 1, 0),
							new Point3D(-1, 1, 0)
						});

                    #endregion

                    #region Normales

                    geometry.Normals = new Vector3DCollection(new Vector3D[] 
						{
							new Vector3D(0, 0, 1),
							new Vector3D(0, 0, 1),
							new Vector3D(0, 0, 1),
							new Vector3D(0, 0, 1)
						});

                    #endregion

                    #region Coordonnées de textures

                    // Texture V runs top-down while Y runs up, so the bottom corners take V = 1 to
                    // keep the content upright.
                    geometry.TextureCoordinates = new PointCollection(new Point[] 
						{
							// On effectue une inversion en Y a cause du fonctionnement de 2DV3D
							new Point(0, 1),
							new Point(1, 1),
							new Point(1, 0),
							new Point(0, 0)
						});

                    #endregion

                    #region Indices des triangles

                    // Two counter-clockwise triangles, 0-1-2 and 0-2-3, seen from +Z, cover the
                    // quad.
                    geometry.TriangleIndices = new Int32Collection(new int[] { 0, 1, 2, 0, 2, 3 });

                    #endregion
                }

                // Assignation de la géométrie
                //
                container3D.Geometry = geometry;
            }

            { // Création du matériau qui permettra l'affichage du contenu du UIElement
                DiffuseMaterial material = new DiffuseMaterial();
                {
                    // Couleur de base nécessaire au fonctionnement du système de matériaux de WPF 3D
                    //
                    material.Brush = Brushes.White;

                    // On spécifie que ce matériau est utilisé pour l'affichage d'UIElement
                    //
                    Viewport2DVisual3D.SetIsVisualHostMaterial(material, true);
                }

                // Assignation du matériau
                //
                container3D.Material = material;
            }

            // Application du matériau par défaut
            //
            Viewport2DVisual3D.SetIsVisualHostMaterial(container3D.Material, true);

            return container3D;
        }

        protected virtual void OnContainerAdded(UIElement visual)
        {

        }

        protected virtual void OnContainerRemoved(UIElement visual)
        {

        }

        protected virtual void AddModelForElement(Visual3D container3D)
        {
            m_viewport.Children.Add(container3D);
        }

        protected virtual void RemoveModelForElement(UIElement element)
        {
            // Throws KeyNotFoundException when the element has no container; callers check the map
            // first.
            m_viewport.Children.Remove(m_itemToContainer3DMap[element]);
        }

        #endregion

        #region ArrangeOverride & MeasureOverride

        protected sealed override Size ArrangeOverride(Size finalSize)
        {
            // Sealed: only the viewport is arranged, over the whole area; children are rendered
            // through their 3D containers.
            m_viewport.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));

            return finalSize;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The viewport is added once, on the first measure; adding it again would throw
            // because it already has a parent.
            if (m_hasAddedMainContainer == false)
            {
                m_hasAddedMainContainer = true;
                AddVisualChild(m_viewport);
            }

            m_viewport.Measure(availableSize);
            // The panel takes the viewport's desired size, not its children's.
            return m_viewport.DesiredSize;
        }

        #endregion

        #region IFWLogicalPanel

        /// <summary>
        /// Occurs when the logical tree changes. Used to generate 3D containers.
        /// </summary>
        protected override void OnLogicalChildrenChanged(UIElement childAdded, UIElement childRemoved)
        {
            // If childadded is the container, no 3DContainer must be made. 
            // This ensures we only handle visual children.
            //
            if (childAdded == m_viewport)
                return;

            // At this point, objects can be not initialised.
            //
            if (m_itemToContainer3DMap == null || m_containers3D == null)
                return;

            // Ajout d'un 3dContainer si un visuel est ajouté
            //         
            if (childAdded != null && !m_itemToContainer3DMap.ContainsKey(childAdded))
            {
                // The ContainsKey check ensures each element gets exactly one container.
                Visual3D container3D = Generate3DItemContainer(childAdded);
                m_itemToContainer3DMap.Add(childAdded, container3D);
                m_containers3D.Add(m_itemToContainer3DMap[childAdded]);
                AddModelForElement(container3D);
                OnContainerAdded(childAdded);
            }

            // Suppression du conteneur 3D si le visuel est retiré
            //
            if (childRemoved != null && m_itemToContainer3DMap.ContainsKey(childRemoved))
            {
                // The model must be removed while the map still holds the element, since
                // RemoveModelForElement looks it up.
                RemoveModelForElement(childRemoved);
                m_containers3D.Remove(m_itemToContainer3DMap[childRemoved]);
                m_itemToContainer3DMap.Remove(childRemoved);
                OnContainerRemoved(childRemoved);
            }
        }

        #endregion

        #region IIFWDisposable Methods

        public override void Dispose()
        {
            // Base disposal runs first and raises Disposed while the map and viewport still exist.
            base.Dispose();

            if (m_itemToContainer3DMap != null)
            {
                this.m_itemToContainer3DMap.Clear();
                this.m_itemToContainer3DMap = null;
            }

            if (m_containers3D != null)
            {
                this.m_containers3D.Clear();
                this.m_containers3D = null;
            }

            // The viewport is released only when its Children is non-null; otherwise the reference
            // is kept.
            if (m_viewport != null && m_viewport.Children != null)
            {
                m_viewport.Children.Clear();
                m_viewport.Camera = null;
                this.m_viewport = null;
            }

            m_light = null;
            m_camera = null;
        }

        #endregion
    }
}
