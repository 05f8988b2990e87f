/*
 * Shows an items panel's generated containers as textures on flat 3D planes inside one Viewport3D,
 * which sits in a Grid that becomes the panel's only directly added visual child. MeasureOverride
 * realizes containers through the ItemContainerGenerator, either for every item or for a range a
 * subclass sets, and keeps them in InternalChildren in item order. OnLogicalChildrenChanged,
 * reporting each child added or removed, creates or deletes that child's plane and records it in a
 * map and a collection. Subclasses can replace the viewport, camera, light and plane factories,
 * and can limit realization with IsVirtualisationManaged and SetVisibleItemsRange.
 */
#region

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

#endregion

namespace SellaNex.Layouts3D.Base
{
    internal class IFWVirtualizingPanel3DBase : IFWVirtualizingLogicalPanel
    {
        /// <summary>
        /// Holds the viewport; it is attached on the first measure and arranged over the whole
        /// final size.
        /// </summary>
        private Grid m_mainGrid;
        private Viewport3D m_viewport;
        private Camera m_camera;
        private ModelVisual3D m_light;
        /// <summary>
        /// Holds the same planes as the map's values, in the order they were added.
        /// </summary>
        private Collection<System.Windows.Media.Media3D.Visual3D> m_containers3D;
        private Dictionary<UIElement, System.Windows.Media.Media3D.Visual3D> m_itemToContainer3DMap;

        /// <summary>
        /// Makes sure AddVisualChild runs for the grid only once, on the first measure.
        /// </summary>
        private bool m_hasAddedMainContainer;

        /// <summary>
        /// When false, measure realizes every item; when true, it realizes only the stored range
        /// and removes realized children outside it.
        /// </summary>
        private bool m_isVirtualisationManaged;
        /// <summary>
        /// Measure regenerates containers only while this is set; the IsVirtualisationManaged
        /// setter, the Loaded handler and SetVisibleItemsRange set it.
        /// </summary>
        private bool m_visibilityRangeChanged;

        /// <summary>
        /// Inclusive item-index bounds; both start at 0.
        /// </summary>
        private int m_firstVisibleItemIndex;
        private int m_lastVisibleItemIndex;

        protected Viewport3D Viewport
        {
            get { return m_viewport; }
            private set { m_viewport = value; }
        }

        protected Camera Camera
        {
            get { return m_camera; }
            private set { m_camera = value; }
        }

        protected ModelVisual3D Light
        {
            get { return m_light; }
            private set { m_light = value; }
        }

        protected Collection<System.Windows.Media.Media3D.Visual3D> Containers3D
        {
            get { return m_containers3D; }
            private set { m_containers3D = value; }
        }

        protected Dictionary<UIElement, System.Windows.Media.Media3D.Visual3D> ItemToContainer3DMap
        {
            get { return m_itemToContainer3DMap; }
            private set { m_itemToContainer3DMap = value; }
        }

        protected bool IsVirtualisationManaged
        {
            get { return m_isVirtualisationManaged; }
            // Switching mode marks the range dirty and invalidates measure, so the next pass
            // realizes items under the new mode.
            set
            {
                m_isVirtualisationManaged = value;
                m_visibilityRangeChanged = true;
                InvalidateMeasure();
            }
        }

        /// <summary>
        /// The factories are virtual and run here, so a subclass override executes before the
        /// subclass constructor body and cannot rely on its own fields.
        /// </summary>
        public IFWVirtualizingPanel3DBase()
        {
            Containers3D = new Collection<System.Windows.Media.Media3D.Visual3D>();
            ItemToContainer3DMap = new Dictionary<UIElement, System.Windows.Media.Media3D.Visual3D>();

            Viewport = CreateViewport3D();
            Camera = CreateCamera();
            Light = CreateLight();

            m_viewport.Camera = m_camera;

            m_viewport.Children.Add(m_light);

            m_mainGrid = new Grid();
            m_mainGrid.Children.Add(m_viewport);

            Loaded += OnIFWVirtualizingPanel3DBaseLoaded;
        }

        /// <summary>
        /// Marks the range dirty and requests layout so the first measure after load realizes
        /// items; Background is copied to the grid only here, so later changes are not forwarded.
        /// </summary>
        private void OnIFWVirtualizingPanel3DBaseLoaded(object sender, RoutedEventArgs e)
        {
            InvalidateMeasure();
            InvalidateArrange();
            InvalidateVisual();

            m_visibilityRangeChanged = true;

            m_mainGrid.Background = Background;
        }

        protected virtual Viewport3D CreateViewport3D()
        {
            return new Viewport3D();
        }

        protected virtual Camera CreateCamera()
        {
            // Looks from z=5 down the -Z axis with Y up and a width of 5 units, so a plane
            // spanning -1..+1 at z=0 covers 2/5 of the viewport width.
            return new OrthographicCamera(new Point3D(0, 0, 5), new Vector3D(0, 0, -1), new Vector3D(0, 1, 0), 5);
        }

        protected virtual ModelVisual3D CreateLight()
        {
            ModelVisual3D lightVisual = new ModelVisual3D();

            AmbientLight light = new AmbientLight();

            light.Color = Colors.White;
            lightVisual.Content = light;
            
            return lightVisual;
        }

        /// <summary>
        /// Builds a 2x2 square at z=0 facing +Z; the triangles 0-1-2 and 0-2-3 wind
        /// counter-clockwise seen from the camera, and texture (0,0), the visual's top-left, lands
        /// on corner (-1,+1) because texture Y runs down while 3D Y runs up.
        /// </summary>
        public virtual Visual3D Generate3DItemContainer(Visual visual)
        {
            Viewport2DVisual3D vp3DVisual = new Viewport2DVisual3D();
            vp3DVisual.Visual = visual;

            // Define that it's a plane
            vp3DVisual.Geometry = new MeshGeometry3D
            {
                Positions = new Point3DCollection(new[]
                {
                    new Point3D(-1, -1, 0),
                    new Point3D(+1, -1, 0),
                    new Point3D(+1, +1, 0),
                    new Point3D(-1, +1, 0)
                }),
                Normals = new Vector3DCollection(new[]
                {
                    new Vector3D(0, 0, +1),
                    new Vector3D(0, 0, +1),
                    new Vector3D(0, 0, +1),
                    new Vector3D(0, 0, +1)
                }),
                TextureCoordinates = new PointCollection(new[]
                {
                    new Point(0, 1),
                    new Point(1, 1),
                    new Point(1, 0),
                    new Point(0, 0)
                }),
                TriangleIndices = new Int32Collection(new[]
                {
                    0, 1, 2,
                    0, 2, 3
                })
            };
            
            // Material
            vp3DVisual.Material = new DiffuseMaterial
            {
                Brush = Brushes.White
            };

            // Marks this material as the surface the 2D visual is rendered onto; without it the
            // plane would show only the white brush.
            Viewport2DVisual3D.SetIsVisualHostMaterial(vp3DVisual.Material, true);

            return vp3DVisual;
        }

        /// <summary>
        /// Only adds the plane to the viewport; OnLogicalChildrenChanged stores it in the map.
        /// </summary>
        protected virtual Visual3D AddModelForElement(UIElement element)
        {
            Visual3D container = Generate3DItemContainer(element);
            Viewport.Children.Add(container);
            return container;
        }

        /// <summary>
        /// Indexing the map throws if the element has no plane, so callers must check the map
        /// first, as OnLogicalChildrenChanged does.
        /// </summary>
        protected virtual void RemoveModelForElement(UIElement element)
        {
            m_viewport.Children.Remove(m_itemToContainer3DMap[element]);
        }

        /// <summary>
        /// Flags a change only when a bound differs, e.g. (0,9) then (0,9) again leaves the flag
        /// alone; it does not invalidate measure itself.
        /// </summary>
        protected void SetVisibleItemsRange(int firstVisibleItemIndex, int lastVisibleItemIndex)
        {
            if (m_firstVisibleItemIndex != firstVisibleItemIndex)
            {
                m_firstVisibleItemIndex = firstVisibleItemIndex;
                m_visibilityRangeChanged = true;
            }

            if (m_lastVisibleItemIndex != lastVisibleItemIndex)
            {
                m_lastVisibleItemIndex = lastVisibleItemIndex;
                m_visibilityRangeChanged = true;
            }
        }

        /// <summary>
        /// Walks children from the end so removing child i never shifts the indices still to visit;
        /// GeneratorPosition(i, 0) is the i-th realized container, and with range 3..5 a child
        /// holding item 7 is removed from both the generator and InternalChildren.
        /// </summary>
        private void CleanUpItems(int firstVisibleItemIndex, int lastVisibleItemIndex)
        {
            var count = InternalChildren.Count;
            var generator = ItemContainerGenerator;
            for (var i = count - 1; i >= 0; i--)
            {
                var childGeneratorPosition = new GeneratorPosition(i, 0);
                var itemIndex = generator.IndexFromGeneratorPosition(childGeneratorPosition);
                if (itemIndex >= firstVisibleItemIndex)
                {
                    if (itemIndex <= lastVisibleItemIndex)
                    {
                        continue;
                    }
                }
                generator.Remove(childGeneratorPosition, 1);
                RemoveInternalChildRange(i, 1);
            }
        }

        protected sealed override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            // Only the grid is arranged, and the panel always reports the whole final size as
            // used.
            m_mainGrid.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return finalSize;
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            if (!m_hasAddedMainContainer)
            {
                m_hasAddedMainContainer = true;
                AddVisualChild(m_mainGrid);
            }

            if (m_visibilityRangeChanged)
            {
                var internalChildren = InternalChildren;
                var generator = ItemContainerGenerator;
                if (generator != null)
                {
                    int firstVisibleItemIndex, lastVisibleItemIndex;

                    if (m_isVirtualisationManaged)
                    {
                        firstVisibleItemIndex = m_firstVisibleItemIndex;
                        lastVisibleItemIndex = m_lastVisibleItemIndex;
                    }
                    else
                    {
                        firstVisibleItemIndex = 0;
                        // With an empty item list this gives 0..-1, so the generation loop runs
                        // zero times.
                        lastVisibleItemIndex = ItemsControl.GetItemsOwner(this).Items.Count - 1;
                    }

                    GeneratorPosition startPosition = generator.GeneratorPositionFromIndex(firstVisibleItemIndex);
                    // Offset 0 means the start item is already realized at child Index; otherwise
                    // new containers go after that child, e.g. realized items 0,1,2 and start 5
                    // give position (2,3) and insert index 3, and Index -1 gives 0.
                    var itemIndex = (startPosition.Index < 0) ? 0 : ((startPosition.Offset == 0) ? startPosition.Index : startPosition.Index + 1);

                    // Passing true lets the generator return already realized items with
                    // newlyRealized false; they are skipped but still advance itemIndex because
                    // they occupy a child slot.
                    using (generator.StartAt(startPosition, GeneratorDirection.Forward, true))
                    {
                        for (var itemOffset = 0; itemOffset <= lastVisibleItemIndex - firstVisibleItemIndex; itemOffset++, itemIndex++)
                        {
                            bool newlyRealized;

                            var child = generator.GenerateNext(out newlyRealized) as UIElement;

                            if(child != null)
                            {
                                if (newlyRealized)
                                {
                                    // Appending past the end or inserting at itemIndex keeps
                                    // InternalChildren in item order, which CleanUpItems relies on
                                    // when mapping child positions back to items.
                                    if (itemIndex >= internalChildren.Count)
                                    {
                                        AddInternalChild(child);
                                    }
                                    else
                                    {
                                        InsertInternalChild(itemIndex, child);
                                    }
                                    // The container is prepared only after it is in
                                    // InternalChildren.
                                    generator.PrepareItemContainer(child);
                                }
                            }
                        }
                    }

                    // In unmanaged mode every item stays realized, so nothing is discarded.
                    if (m_isVirtualisationManaged)
                    {
                        CleanUpItems(firstVisibleItemIndex, lastVisibleItemIndex);
                    }
                }
            }

            // The panel's desired size is the viewport's; item children are not measured here.
            m_viewport.Measure(availableSize);
            return m_viewport.DesiredSize;
        }

        protected override void OnLogicalChildrenChanged(
            UIElement childAdded,
            UIElement childRemoved)
        {
            // The viewport is not an item and must not get a plane of its own.
            if (childAdded == m_viewport)
            {
                return;
            }

            // The map check prevents a second plane when the same element is reported as added
            // twice.
            if (childAdded != null
                && !m_itemToContainer3DMap.ContainsKey(childAdded))
            {
                var container = AddModelForElement(childAdded);
                m_itemToContainer3DMap.Add(childAdded, container);
                m_containers3D.Add(m_itemToContainer3DMap[childAdded]);
            }

            if (childRemoved != null
                && m_itemToContainer3DMap.ContainsKey(childRemoved))
            {
                // RemoveModelForElement and the collection removal both read the map, so the map
                // entry must be removed last.
                RemoveModelForElement(childRemoved);
                m_containers3D.Remove(m_itemToContainer3DMap[childRemoved]);
                m_itemToContainer3DMap.Remove(childRemoved);
            }
        }
    }
}
