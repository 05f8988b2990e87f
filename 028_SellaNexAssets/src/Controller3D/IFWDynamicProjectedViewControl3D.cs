using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Controls;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SellaNex.Assets.Visuals;


namespace SellaNex.Assets.Controller3D
{
    #region IFWDynamicProjectedViewControl3D
    /// <summary>
    /// Defines the 3D control which allows embedding a dynamic element as a projected plane deformed with an image as its own texture.
    /// </summary>
    /// The plane is typically mainly used inside a 3D universe and moves as well all others elements.
    public class IFWDynamicProjectedViewControl3D : IFWViewControl3D<IFWAbstractViewVM>
    {
        #region Fields
        /// <summary>
        /// The container reference being typically the one wrapping the wanted image.
        /// </summary>
        /// Used mainly to instanciate the element used inside the static plane.
        protected IFWContainerVM m_refContainerInterface;
        /// <summary>
        /// The domain component reference being typically the one of the wanted image.
        /// </summary>
        /// Used in order to set the texture of the static plane.
        protected IFWDomainComponentVM m_refDomainComponent;

        /// <summary>
        /// The mesh geometry used to customize the plane deformation.
        /// </summary>
        protected MeshGeometry3D m_refMeshGeometry;

        /// <summary>
        /// Root element describing the appeareance and layout of the projection visual.
        /// </summary>
        /// Used to project the dynamic element into the plane.
        protected Grid m_refHostingGrid;

        /// <summary>
        /// Reference of the created projection of dynamic element into a plane.
        /// </summary>
        protected Viewport2DVisual3D m_refElementProjection;
        /// <summary>
        /// Reference of the object in charge of visual embedding (from ContainerInterface.Visual).
        /// </summary>
        protected IFWVisualHostControl m_refVisualHost;
        /// <summary>
        /// This is true while a redraw callback is queued on the dispatcher and has not yet run.
        /// </summary>
        protected bool m_bDynamicRefreshPending;
        #endregion

        #region Properties
        /// <summary>
        /// The container object composed by RenderObject, AssetView and DomainComponent.
        /// </summary>
        public IFWContainerVM ContainerInterface
        {
            get { return m_refContainerInterface; }
            set
            {
                IFWContainerVM refOldValue = m_refContainerInterface;
                if (m_refContainerInterface != value)
                {
                    m_refContainerInterface = value;
                    this.HandleContainerInterfaceChanged(
                        refOldValue,
                        m_refContainerInterface);
                    this.RaiseContainerInterfaceChanged(
                        refOldValue,
                        m_refContainerInterface);
                }
            }
        }
        /// <summary>
        /// Raised when the <see cref="ContainerInterface"/> is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWContainerVM> ContainerInterfaceChanged;
        /// <summary>
        /// Raised when the <see cref="ContainerInterface"/> property is changed.
        /// </summary>
        protected void RaiseContainerInterfaceChanged(
            IFWContainerVM refOldValue,
            IFWContainerVM refNewValue)
        {
            if (this.ContainerInterfaceChanged != null)
            {
                this.ContainerInterfaceChanged(
                    this,
                    new IFWPropertyChangedEventArgs<IFWContainerVM>(
                        refOldValue,
                        refNewValue));
            }
        }

        /// <summary>
        /// Provides domain data being represented by this instance
        /// </summary>
        public IFWDomainComponentVM DomainComponent
        {
            get { return m_refDomainComponent; }
            set
            {
                IFWDomainComponentVM refOldValue = m_refDomainComponent;
                if (m_refDomainComponent != value)
                {
                    m_refDomainComponent = value;
                    this.HandleDomainComponentChanged(
                        refOldValue,
                        m_refDomainComponent);
                    this.RaiseDomainComponentChanged(
                        refOldValue,
                        m_refDomainComponent);
                }
            }
        }
        /// <summary>
        /// Raised when the <see cref="DomainComponent"/> is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDomainComponentVM> DomainComponentChanged;
        /// <summary>
        /// Raised when the <see cref="DomainComponent"/> property is changed.
        /// </summary>
        protected void RaiseDomainComponentChanged(
            IFWDomainComponentVM refOldValue,
            IFWDomainComponentVM refNewValue)
        {
            if (this.DomainComponentChanged != null)
            {
                this.DomainComponentChanged(
                    this,
                    new IFWPropertyChangedEventArgs<IFWDomainComponentVM>(
                        refOldValue,
                        refNewValue));
            }
        }
        #endregion

        #region Standard
        /// <summary>
        /// Creates an instance of <see cref="IFWDynamicProjectedViewControl3D"/>.
        /// </summary>
        public IFWDynamicProjectedViewControl3D()
            : base()
        {
            m_refMeshGeometry = new MeshGeometry3D();
        }
        #endregion

        #region Management Methods
        /// <summary>
        /// Event handler raised when the <see cref="ContainerInterface"/> is changed.
        /// </summary>
        protected virtual void HandleContainerInterfaceChanged(
            IFWContainerVM refOldValue,
            IFWContainerVM refNewValue)
        {
            // The handler is removed from the old container before it is added to the new one, so
            // an instance never listens to two containers.
            if (refOldValue != null)
            {
                refOldValue.ContainerContentRelationChanged -= OnContainerContentRelationChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.ContainerContentRelationChanged += OnContainerContentRelationChanged;
            }
            UpdateHostSizes(true);
            // The host's Visual is replaced only when the new container has one. Clearing the
            // container leaves the previous visual on the host.
            if (refNewValue != null && refNewValue.Visual != null && m_refVisualHost != null)
            {
                m_refVisualHost.Visual = ContainerInterface.Visual;
            }
            UpdateInteractivityStatus();
        }
        /// <summary>
        /// Event handler raised when the <see cref="IFWContainerVM"/> <see cref="IFWContainerVM.ContainerContentRelation"/> is changed.
        /// </summary>
        protected void OnContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            UpdateInteractivityStatus();
        }

        /// <summary>
        /// Event handler raised when the <see cref="IFWAbstractViewVM"/> <see cref="Interface"/> is changed.
        /// </summary>
        protected override void HandleInterfaceChanged(IFWAbstractViewVM refOldValue, IFWAbstractViewVM refNewValue)
        {
            base.HandleInterfaceChanged(refOldValue, refNewValue);
            // Resetting to null first releases the previous component's reference even when the
            // new interface is neither an image view nor a video view.
            DomainComponent = null;
            if (refNewValue is IFWDefaultImageViewVM)
            {
                DomainComponent = (refNewValue as IFWDefaultImageViewVM).DomainComponent as IFWDomainComponentVM;
            }
            else if (refNewValue is IFWDefaultVideoViewVM)
            {
                DomainComponent = (refNewValue as IFWDefaultVideoViewVM).DomainComponent as IFWDomainComponentVM;
            }
        }
        /// <summary>
        /// Event handler raised when the <see cref="IFWDomainComponentVM"/> <see cref="DomainComponent"/> is changed.
        /// </summary>
        protected virtual void HandleDomainComponentChanged(IFWDomainComponentVM refOldValue, IFWDomainComponentVM refNewValue)
        {
            if (refOldValue != null)
            {
                if (refOldValue is IFWMediaVM)
                {
                    (refOldValue as IFWMediaVM).SourceChanged -= OnDomainComponentImageSourceChanged;
                }
                // RemoveReference and AddReference are paired across changes, so every component
                // this control held gets exactly one release.
                refOldValue.RemoveReference();
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference();
                if (refNewValue is IFWMediaVM)
                {
                    (refNewValue as IFWMediaVM).SourceChanged += OnDomainComponentImageSourceChanged;
                }
            }
            // The mesh depends on the image size, so it is rebuilt whenever the component changes,
            // including when it is cleared.
            UpdateMeshGeometry();
        }
        /// <summary>
        /// Event handler raised when the <see cref="IFWDomainComponentVM"/> <see cref="IFWImageDCVM.Source"/> is changed.
        /// </summary>
        protected void OnDomainComponentImageSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateMeshGeometry();
        }

        /// <summary>
        /// Event handler raised when the <see cref="SizeX"/> is changed.
        /// </summary>
        protected override void HandleSizeXChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeXChanged(refOldValue, refNewValue);
            // Update the dynamic plane only when the batch change is over
            if (!m_bBatchSizesChange)
            {
                UpdateHostSizes();
            }
        }
        /// <summary>
        /// Event handler raised when the <see cref="SizeY"/> is changed.
        /// </summary>
        protected override void HandleSizeYChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeYChanged(refOldValue, refNewValue);
            // Update the dynamic plane only when the batch change is over
            if (!m_bBatchSizesChange)
            {
                UpdateHostSizes();
            }
        }
        /// <summary>
        /// Event handler raised when the <see cref="SizeZ"/> is changed.
        /// </summary>
        protected override void HandleSizeZChanged(double refOldValue, double refNewValue)
        {
            base.HandleSizeZChanged(refOldValue, refNewValue);
            // Update the dynamic plane only when the batch change is over
            if (!m_bBatchSizesChange)
            {
                UpdateHostSizes();
            }
        }
        /// <summary>
        /// Event handler raised when the <see cref="IFWDynamicProjectedViewControl3D"/> sizes are set using batch operation.
        /// </summary>
        protected override void HandleSizesChanged()
        {
            base.HandleSizesChanged();
            // This is the single update made after a batch of size changes.
            UpdateHostSizes();
        }
        /// <summary>
        /// Event handler raised when the <see cref="PixelsPer3dUnit"/> is changed.
        /// </summary>
        protected override void HandlePixelsPer3dUnitChanged(double refOldValue, double refNewValue)
        {
            base.HandlePixelsPer3dUnitChanged(refOldValue, refNewValue);
            // The pixel size of the grid depends on this scale, so the grid and the mesh are
            // recomputed.
            UpdateHostSizes();
        }

        /// <summary>
        /// Initializes the current visual of the 2D control in wrapping it into a 3D visual.
        /// </summary>
        protected override void InitializeModelVisual3D()
        {
            // The null check on m_refVisualHost makes a second call a no-op until
            // CleanModelVisual3D resets it.
            if (Interface != null && Model != null && m_refVisualHost == null)
            {
                // Create IFWVisualHostControl
                Viewport2DVisual3D lRefElementProjection = new Viewport2DVisual3D();
                m_refHostingGrid = new Grid();
                m_refHostingGrid.Background = Brushes.Transparent;
                m_refVisualHost = new IFWVisualHostControl();
                m_refVisualHost.HorizontalAlignment = HorizontalAlignment.Stretch;
                m_refVisualHost.VerticalAlignment = VerticalAlignment.Stretch;
                if (ContainerInterface != null && ContainerInterface.Visual != null)
                {
                    m_refVisualHost.Visual = ContainerInterface.Visual;
                }
                m_refVisualHost.ServicesLocator = ServicesLocator;
                // Create plane
                m_refHostingGrid.Children.Add(m_refVisualHost);
                lRefElementProjection.Visual = m_refHostingGrid;
                m_refElementProjection = lRefElementProjection;
                // The projection shares m_refMeshGeometry, so later UpdateMeshGeometry calls
                // reshape it in place.
                lRefElementProjection.Geometry = m_refMeshGeometry;
                DiffuseMaterial lMaterial = new DiffuseMaterial(Brushes.White);
                // This flag makes WPF render the 2D grid as this material's brush. Without it the
                // plane would appear as plain white.
                Viewport2DVisual3D.SetIsVisualHostMaterial(lMaterial, true);
                lRefElementProjection.Material = lMaterial;
                // false here because the refresh is queued explicitly once the projection has been
                // added to Model.
                UpdateHostSizes(false);
                Model.Children.Add(lRefElementProjection);
                UpdateInteractivityStatus();
                DeferVisualRefresh();
            }
        }
        /// <summary>
        /// Cleans the current visual of the 2D control in wrapping it into a 3D visual.
        /// </summary>
        protected override void CleanModelVisual3D()
        {
            if (Model != null)
            {
                if (m_refVisualHost != null)
                {
                    // The visual is detached before the host is disposed, so the visual is no
                    // longer parented to a disposed host.
                    m_refVisualHost.Visual = null;
                    m_refVisualHost.Dispose();
                    m_refVisualHost = null;
                }
                Model.Children.Clear();
            }
        }

        /// <summary>
        /// Update the children collection of the current <see cref="IFWDynamicProjectedViewControl3D"/> to apply new size values.
        /// </summary>
        protected void UpdateHostSizes(bool bRefreshChildrenCollection = true)
        {
            double lMaxWidth = SizeX * PixelsPer3dUnit;
            double lMaxHeight = SizeY * PixelsPer3dUnit;
            if (m_refHostingGrid != null)
            {
                // The grid size is clamped to at least 1 px, so a zero or negative size still
                // yields a valid, non-NaN grid.
                double lValidWidth = Math.Max(lMaxWidth, 1);
                double lValidHeight = Math.Max(lMaxHeight, 1);
                // The grid is only written, and a refresh only queued, when the size actually
                // changes. The mesh is still recomputed every time, because the image or
                // PixelsPer3dUnit may have changed.
                if (lValidWidth != m_refHostingGrid.Width ||
                    lValidHeight != m_refHostingGrid.Height)
                {
                    m_refHostingGrid.Width = lValidWidth;
                    m_refHostingGrid.Height = lValidHeight;
                    if (bRefreshChildrenCollection)
                    {
                        DeferVisualRefresh();
                    }
                }
            }
            UpdateMeshGeometry();
        }
        /// <summary>
        /// Refresh the children collection of the current <see cref="IFWDynamicProjectedViewControl3D"/> to force the drawing update.
        /// </summary>
        protected void DeferVisualRefresh()
        {
            // The flag merges many refresh requests into a single dispatcher callback. If Model or
            // the projection is null when the callback runs, the flag stays set and later calls do
            // not queue another one.
            if (m_bDynamicRefreshPending == false)
            {
                m_bDynamicRefreshPending = true;
                Dispatcher.BeginInvoke(new Action(
                    delegate()
                    {
                        // Removing the projection from Model.Children and adding it back forces
                        // WPF to redraw the projected 2D content after a size change.
                        if (Model != null && m_refElementProjection != null && m_bDynamicRefreshPending)
                        {
                            // Update children elements to force the visual drawing
                            Model.Children.Remove(m_refElementProjection);
                            Model.Children.Add(m_refElementProjection);
                            m_bDynamicRefreshPending = false;
                        }
                    }));
            }
        }
        /// <summary>
        /// Update <see cref="IFWVisualHostControl"/> specific interactivity behavior.
        /// </summary>
        protected void UpdateInteractivityStatus()
        {
            if (m_refVisualHost != null && ContainerInterface != null)
            {
                // Only these two relations let the hosted visual receive input. In every other
                // relation the host is not hit-testable.
                if (ContainerInterface.ContainerContentRelation == ContainerContentRelations.VisualContent ||
                    ContainerInterface.ContainerContentRelation == ContainerContentRelations.ProximityContent)
                {
                    m_refVisualHost.IsHitTestVisible = true;
                    // A null background is not hit-testable, so input reaches only the hosted
                    // content. A Transparent brush is hit-testable, so in the non-interactive case
                    // the grid itself catches hits over its whole area. This line relies on
                    // m_refHostingGrid being created alongside m_refVisualHost.
                    m_refHostingGrid.Background = null;
                }
                else
                {
                    m_refVisualHost.IsHitTestVisible = false;
                    m_refHostingGrid.Background = Brushes.Transparent;
                }
            }
        }
        /// <summary>
        /// Update default geometry or custom one, if any specific asset is taken into account.
        /// <remarks> For now geometry is updated only with <see cref="IFWImageDCVM"/> informations </remarks>
        /// </summary>
        protected void UpdateMeshGeometry()
        {
            // Builds the plane as two quads: a front face facing +Z and a back face facing -Z.
            // Both are sized to fit the host grid while keeping the image's aspect ratio. Nothing
            // happens until the grid has a real Width and Height. UpdateHostSizes sets them, so
            // before InitializeModelVisual3D runs the mesh stays empty.
            if (m_refMeshGeometry != null && m_refHostingGrid != null && !double.IsNaN(m_refHostingGrid.Width) && !double.IsNaN(m_refHostingGrid.Height))
            {
                // lRatio stays 1 unless a non-zero image size is known. With a ratio of 1 the
                // texture coordinates keep their 0..1 defaults and the whole visual is mapped with
                // no crop.
                double lRatio = 1;
                double? lAssetWidth = null;
                double? lAssetHeight = null;

                double lTextureCoor_U = 0.0;
                double lTextureCoor_V = 0.0;
                double lTextureCoor_U_Inverted = 1.0;
                double lTextureCoor_V_Inverted = 1.0;
                if (DomainComponent != null
                    && DomainComponent is IFWImageDCVM)
                {
                    double ldAssetWidth = (DomainComponent as IFWImageDCVM).ImageWidth;
                    double ldAssetHeight = (DomainComponent as IFWImageDCVM).ImageHeight;
                    // A zero width or height would give a ratio of 0 or infinity. In that case the
                    // image is ignored and the plane simply fills the grid.
                    if (ldAssetWidth != 0 && ldAssetHeight != 0)
                    {
                        lRatio = ldAssetWidth / ldAssetHeight;
                        lAssetWidth = ldAssetWidth;
                        lAssetHeight = ldAssetHeight;
                    }
                }

                // Get UI size (normal: no scal applied)
                double ldTargetWidth = m_refHostingGrid.Width / PixelsPer3dUnit;
                double ldTargetHeight = m_refHostingGrid.Height / PixelsPer3dUnit;

                double ldRatioedSourceWidth, ldRatioedSourceHeight;
                if (lAssetWidth.HasValue && lAssetHeight.HasValue)
                {
                    // These are the pixels of image per 3D unit along each axis. Example: an
                    // 800x600 image on a 4x2 target gives 200 and 300.
                    ldRatioedSourceWidth = lAssetWidth.Value / ldTargetWidth;
                    ldRatioedSourceHeight = lAssetHeight.Value / ldTargetHeight;
                    // Force plane’s ratio to ensure proper display to prevent scaling effect
                    if (ldTargetWidth >= ldTargetHeight)
                    {
                        double ldTmpHeight = lAssetHeight.Value / ldRatioedSourceWidth;
                        if (ldTmpHeight < ldTargetHeight)
                        {
                            ldTargetHeight = ldTmpHeight;
                        }
                        else
                        {
                            double ldTmpWidth = lAssetWidth.Value / ldRatioedSourceHeight;
                            ldTargetWidth = ldTmpWidth;
                        }
                    }
                    else
                    {
                        double ldTmpWidth = lAssetWidth.Value / ldRatioedSourceHeight;
                        if (ldTmpWidth < ldTargetWidth)
                        {
                            ldTargetWidth = ldTmpWidth;
                        }
                        else
                        {
                            double ldTmpHeight = lAssetHeight.Value / ldRatioedSourceWidth;
                            ldTargetHeight = ldTmpHeight;
                        }
                    }

                    // Cut according to the principal axis
                    // Horizontal (texture is deformed)
                    if (lRatio > 1)
                    {
                        lTextureCoor_V = 0.5 - (1 / lRatio) / 2;
                        lTextureCoor_V_Inverted = 0.5 + (1 / lRatio) / 2;
                    }
                    // Vertical (texture remain unchanged)
                    else if (lRatio < 1)
                    {
                        // For a portrait image the window is centred on 0.5 and is ratio wide.
                        // Example: ratio 0.5 keeps U from 0.25 to 0.75.
                        lTextureCoor_U = 0.5 - lRatio / 2;
                        lTextureCoor_U_Inverted = 0.5 + lRatio / 2;
                    }
                }

                // Apply size changes
                // Make origin in the plane 0;0
                double lXCenter = ldTargetWidth / 2;
                double lYCenter = ldTargetHeight / 2;
                // Vertices 0-3 are the front face. Vertices 4-7 repeat the same corners in reverse
                // winding, so the plane is also visible from behind. The order must match the
                // normals, texture coordinates and indices below.
                m_refMeshGeometry.Positions = new Point3DCollection(new Point3D[] {  new Point3D(-lXCenter, -lYCenter, 0.0),
                                                                                new Point3D(lXCenter, -lYCenter, 0.0),
                                                                                new Point3D(lXCenter,  lYCenter, 0.0),
                                                                                new Point3D(-lXCenter, lYCenter, 0.0),
                                                                                new Point3D( lXCenter, -lYCenter, 0.0),
                                                                                new Point3D(-lXCenter, -lYCenter, 0.0),
                                                                                new Point3D(-lXCenter,  lYCenter, 0.0),
                                                                                new Point3D(lXCenter,  lYCenter, 0.0) });
                m_refMeshGeometry.Normals = new Vector3DCollection(new Vector3D[] {   new Vector3D(0.0, 0.0, 1.0),
                                                                                new Vector3D(0.0, 0.0, 1.0),
                                                                                new Vector3D(0.0, 0.0, 1.0),
                                                                                new Vector3D(0.0, 0.0, 1.0),
                                                                                new Vector3D(0.0, 0.0, -1.0),
                                                                                new Vector3D(0.0, 0.0, -1.0),
                                                                                new Vector3D(0.0, 0.0, -1.0),
                                                                                new Vector3D(0.0, 0.0, -1.0) });
                // Each back vertex carries the same texture coordinate as the front vertex at the
                // same position. V_Inverted is paired with -Y because texture V grows downward
                // while 3D Y grows upward.
                m_refMeshGeometry.TextureCoordinates = new PointCollection(     new Point[] { new Point(lTextureCoor_U, lTextureCoor_V_Inverted),
                                                                                        new Point(lTextureCoor_U_Inverted, lTextureCoor_V_Inverted),
                                                                                        new Point(lTextureCoor_U_Inverted, lTextureCoor_V),
                                                                                        new Point(lTextureCoor_U, lTextureCoor_V),
                                                                                        new Point(lTextureCoor_U_Inverted, lTextureCoor_V_Inverted),
                                                                                        new Point(lTextureCoor_U, lTextureCoor_V_Inverted),
                                                                                        new Point(lTextureCoor_U, lTextureCoor_V),
                                                                                        new Point(lTextureCoor_U_Inverted, lTextureCoor_V)});
                // Both faces are counter-clockwise when seen along their own normal. Changing this
                // order would hide one face.
                m_refMeshGeometry.TriangleIndices = new Int32Collection(new int[] {   0, 1, 2, 0, 2, 3,
                                                                                    4, 5, 6, 4, 6, 7});
            }
        }
        #endregion

        #region IIFWFocusable Members
        /// <summary>
        /// <see cref="IIFWFocusable.StartFocus"/>
        /// </summary>
        public void StartFocus(IIFWFocusContext3D refContext)
        {
        }
        /// <summary>
        /// <see cref="IIFWFocusable.StopFocus"/>
        /// </summary>
        public void StopFocus()
        {
        }
        #endregion

        #region IFWDisposableObject Members
        /// <summary>
        /// Performs object specified task such as freeing, releasing or resetting unmanaged resources.
        /// <seealso cref="IFWNestedDisposableObject{TChildrenDispoableCollection}"/>
        /// <seealso cref="IFWNestedDisposableObject"/>
        /// </summary>
        public override void Dispose()
        {
            // Setting the property, rather than the field, also unsubscribes from the container's
            // relation events.
            ContainerInterface = null;
            if (m_refMeshGeometry != null)
            {
                m_refMeshGeometry.Positions = null;
                m_refMeshGeometry.TriangleIndices = null;
                m_refMeshGeometry.TextureCoordinates = null;
                m_refMeshGeometry.Normals = null;
                m_refMeshGeometry = null;
            }
            base.Dispose();
        }
        #endregion
    }
    #endregion
}
