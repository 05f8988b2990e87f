/*
 * Keeps a WPF 3D view of a collection view model's realized items, with one container control per
 * item that passes the filter. Setting Collection builds a synchronized collection over the items'
 * "RealizedItems". That collection creates and releases containers through the three delegates
 * given to it, and its added and removed events insert and remove each container's Visual3D under
 * a host child of Model. Scale, viewport description and animation are passed down to every
 * container. Point hit tests map hit visuals back to containers, and name lookups search nested
 * controls depth first. RegisterContainer needs m_refContainersHost, so InitializeModelVisual3D
 * must run before containers are registered.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.ContainerControls;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.Assets.Visuals;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Controller3D
{
    public class IFWCollectionViewControl3D<T> : IFWViewControl3D<T>, IIFWEntity3DProvider
        where T : IFWCollectionViewVM
    {
        #region Fields

        /// <summary>
        /// Source collection view model; handlers on its RealizedItems and on each item's
        /// VisualChanged keep CollectionContainers in step.
        /// </summary>
        protected IFWCollectionVM m_refCollection;
        /// <summary>
        /// Maps realized items to container controls; it is rebuilt each time Collection changes,
        /// and replacing it registers or unregisters the containers in the 3D host.
        /// </summary>
        protected IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IIFWContainerControl> m_refCollectionContainers;
        /// <summary>
        /// Single child of Model that holds one Visual3D per container; it is created in
        /// InitializeModelVisual3D, and child indices here follow realized item positions.
        /// </summary>
        protected ModelVisual3D m_refContainersHost;
        /// <summary>
        /// Filled again on each hit test so that every current container's Visual3D leads back to
        /// its control.
        /// </summary>
        protected Dictionary<Visual3D, IIFWContainerControl> m_mapModelToContainersControls = new Dictionary<Visual3D, IIFWContainerControl>();
        /// <summary>
        /// Records the visual each registered container subscribed to, so unregistering can detach
        /// the handler even if the container's ContainerInterface has since changed or been
        /// cleared.
        /// </summary>
        protected Dictionary<IIFWContainerControl, IFWContainableVisualVM> m_mapContainersControlsToVisual = new Dictionary<IIFWContainerControl, IFWContainableVisualVM>();
        /// <summary>
        /// Collects matches from ResultCallback during a single GetContainersAtPosition call.
        /// </summary>
        protected List<IIFWContainerControl> m_lstHitTestRequestResult;
        #endregion

        #region Properties

        public IFWCollectionVM Collection
        {
            get
            {
                return m_refCollection;
            }
            set
            {
                // The old value is kept so the handler and the event can both see it;
                // HandleCollectionChanged runs first, so listeners see the new containers already
                // built.
                IFWCollectionVM refOldValue = m_refCollection;
                if (m_refCollection != value)
                {
                    m_refCollection = value;
                    HandleCollectionChanged(refOldValue, m_refCollection);
                    RaiseCollectionChanged(refOldValue, m_refCollection);
                }
            }
        }

        [IFWRegisterChildrenCollection]
        public IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IIFWContainerControl> CollectionContainers
        {
            get
            {
                return m_refCollectionContainers;
            }
            set
            {
                // As with Collection, registration in the 3D host finishes before
                // CollectionContainersChanged is raised.
                IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IIFWContainerControl> refOldValue = m_refCollectionContainers;
                if (m_refCollectionContainers != value)
                {
                    m_refCollectionContainers = value;
                    HandleCollectionContainersChanged(refOldValue, m_refCollectionContainers);
                    RaiseCollectionContainersChanged(refOldValue, m_refCollectionContainers);
                }
            }
        }
        #endregion

        #region  Events

        public event IFWPropertyChangedEventHandler<IFWCollectionVM> CollectionChanged;
        protected void RaiseCollectionChanged(IFWCollectionVM refOldValue, IFWCollectionVM refNewValue)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new IFWPropertyChangedEventArgs<IFWCollectionVM>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IIFWContainerControl>> CollectionContainersChanged;
        protected void RaiseCollectionContainersChanged(IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IIFWContainerControl> refOldValue, IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IIFWContainerControl> refNewValue)
        {
            if (CollectionContainersChanged != null)
            {
                CollectionContainersChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IIFWContainerControl>>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region  Constructors

        public IFWCollectionViewControl3D()
        {
        }
        #endregion

        #region  Handlers

        /// <summary>
        /// One-shot handler attached by CreateContainerForCollectionItem when an item had no visual
        /// yet; it detaches itself and asks for the item to be evaluated again now that a visual
        /// exists.
        /// </summary>
        protected virtual void OnSourceRealizedItemVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWContainableVisualVM> args)
        {
            (sender as IFWCollectionRealizedItemVM).VisualChanged -= OnSourceRealizedItemVisualChanged;
            CollectionContainers.UpdateItemSynchronisation(sender as IFWCollectionRealizedItemVM);
        }

        /// <summary>
        /// A new realized item is synchronized at once and watched for later visual swaps, which
        /// trigger a new synchronization through OnRealizedItemVisualChanged.
        /// </summary>
        protected void OnCollectionRealizedItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            if (CollectionContainers != null)
            {
                CollectionContainers.UpdateItemSynchronisation(e.Param as IFWCollectionRealizedItemVM);
            }
            (e.Param as IFWCollectionRealizedItemVM).VisualChanged += OnRealizedItemVisualChanged;
        }

        /// <summary>
        /// Mirrors the add handler: resynchronize the removed item and stop listening to its
        /// visual.
        /// </summary>
        protected void OnCollectionRealizedItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            if (CollectionContainers != null)
            {
                CollectionContainers.UpdateItemSynchronisation(e.Param as IFWCollectionRealizedItemVM);
            }
            (e.Param as IFWCollectionRealizedItemVM).VisualChanged -= OnRealizedItemVisualChanged;
        }

        protected void OnRealizedItemVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWContainableVisualVM> args)
        {
            if (CollectionContainers != null)
            {
                CollectionContainers.UpdateItemSynchronisation(sender as IFWCollectionRealizedItemVM);
            }
        }

        /// <summary>
        /// Containers appearing in the synchronized collection are attached to the 3D host with
        /// full display updates (default flag true).
        /// </summary>
        protected virtual void OnContainerAdded(object sender, IFWGenericEventArgs<object> e)
        {
            RegisterContainer(e.Param as IIFWContainerControl);
        }

        /// <summary>
        /// Containers leaving the synchronized collection are detached from the host and from their
        /// visual's event.
        /// </summary>
        protected virtual void OnContainerRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            UnregisterContainer(e.Param as IIFWContainerControl);
        }

        /// <summary>
        /// Raised by a registered container's visual when its container interface changes; the item
        /// is resynchronized only while the visual still belongs to Collection.
        /// </summary>
        protected void OnContainerContainerInterfaceChanged(object sender, IFWPropertyChangedEventArgs<IFWContainerVM> args)
        {
            IFWCollectionRealizedItemVM refItem = Collection.GetRealizedItemFromVisual(sender as IFWContainableVisualVM);
            if (refItem != null)
            {
                CollectionContainers.UpdateItemSynchronisation(refItem);
            }
        }
        #endregion

        #region  Methods

        /// <summary>
        /// Detaches every handler from the old collection before attaching to the new one, so no
        /// item stays subscribed to two controls.
        /// </summary>
        protected virtual void HandleCollectionChanged(IFWCollectionVM refOldValue, IFWCollectionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RealizedItems.ItemAdded -= OnCollectionRealizedItemAdded;
                refOldValue.RealizedItems.ItemRemoved -= OnCollectionRealizedItemRemoved;
                foreach (var item in refOldValue.RealizedItems)
                {
                    item.VisualChanged -= OnRealizedItemVisualChanged;
                }
                // Setting CollectionContainers to null runs HandleCollectionContainersChanged,
                // which unregisters every old container from the host; the collection is disposed
                // first.
                if (CollectionContainers != null)
                {
                    CollectionContainers.Dispose();
                    CollectionContainers = null;
                }
            }
            if (refNewValue != null)
            {
                refNewValue.RealizedItems.ItemAdded += OnCollectionRealizedItemAdded;
                refNewValue.RealizedItems.ItemRemoved += OnCollectionRealizedItemRemoved;
                foreach (var item in refNewValue.RealizedItems)
                {
                    item.VisualChanged += OnRealizedItemVisualChanged;
                }
                // The new synchronized collection uses ContainerCreationEvaluationDelegate as its
                // filter, CreateContainerForCollectionItem as its factory and
                // FinalizeRemoveContainer for release; assigning it registers its initial
                // containers.
                CollectionContainers = new IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IIFWContainerControl>(refNewValue, "RealizedItems", ContainerCreationEvaluationDelegate, CreateContainerForCollectionItem, FinalizeRemoveContainer);
            }
        }

        protected virtual void HandleCollectionContainersChanged(IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IIFWContainerControl> refOldValue, IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IIFWContainerControl> refNewValue)
        {
            if (refOldValue != null)
            {
                // Bulk unregister with bUpdateDisplayedVisuals false, since the whole set is being
                // replaced.
                foreach (var container in refOldValue)
                {
                    UnregisterContainer(container, false);
                }
                refOldValue.ItemAdded -= OnContainerAdded;
                refOldValue.ItemRemoved -= OnContainerRemoved;
            }
            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnContainerAdded;
                refNewValue.ItemRemoved += OnContainerRemoved;
                // Initial containers are registered in bulk without display updates; later
                // additions come through OnContainerAdded.
                foreach (var container in refNewValue)
                {
                    RegisterContainer(container, false);
                }
            }
        }

        /// <summary>
        /// This applies the new scale to every container. Like the viewport handler, it skips
        /// the loop when CollectionContainers is null.
        /// </summary>
        protected override void HandlePixelsPer3dUnitChanged(double refOldValue, double refNewValue)
        {
            if (CollectionContainers == null)
            {
                return;
            }
            // Each container takes the same pixels per 3D unit as this control, so nested views
            // share one scale.
            foreach (IIFWContainerControl container in CollectionContainers)
            {
                (container as IFWControl3D).PixelsPer3dUnit = refNewValue;
            }
        }

        /// <summary>
        /// Accepts an item only when its visual has a container interface whose Infos renderer
        /// string contains "WPF 3D"; a missing visual or interface gives false.
        /// </summary>
        protected virtual bool ContainerCreationEvaluationDelegate(IFWCollectionRealizedItemVM refSource)
        {
            if (refSource.Visual != null && refSource.Visual.ContainerInterface != null && ((refSource.Visual.ContainerInterface.Infos as IFWContainerInterfaceInfos).Renderer.Contains("WPF 3D")))
            {
                return true;
            }
            return false;
        }

        protected virtual IIFWContainerControl CreateContainerForCollectionItem(IFWCollectionRealizedItemVM refSource)
        {
            IIFWContainerControl refNestedView = null;
            // An item without a visual still gets a placeholder container, and the one-shot
            // VisualChanged handler requests re-evaluation once the visual arrives.
            if (refSource.Visual == null)
            {
                refSource.VisualChanged += OnSourceRealizedItemVisualChanged;
                return new IFWSimpleContainerControl3D();
            }
            else
            {
                if (refSource.Visual.ContainerInterface != null)
                {
                    // The view control comes from the service-located library for the "WPF 3D"
                    // renderer and is bound to the item's container interface; with no container
                    // interface, null is returned.
                    refNestedView = ServicesLocator.Resolve<IIFWViewControlsLibrary>().CreateViewControl(refSource.Visual.ContainerInterface, "WPF 3D") as IIFWContainerControl;
                    refNestedView.ContainerInterface = refSource.Visual.ContainerInterface;
                }
            }
            return refNestedView;
        }

        /// <summary>
        /// The container interface is cleared before the control goes back to the library, so the
        /// released control no longer refers to the item.
        /// </summary>
        protected virtual void FinalizeRemoveContainer(IIFWContainerControl refElement)
        {
            (refElement).ContainerInterface = null;
            ServicesLocator.Resolve<IIFWViewControlsLibrary>().ReleaseViewControl(refElement);
        }

        protected virtual void RegisterContainer(IIFWContainerControl refContainer, bool bUpdateDisplayedVisuals = true)
        {
            // Registration order: mark the visual for the WPF 3D context, remember it, subscribe,
            // copy the scale, insert into the host, then run the model hook.
            IFWContainableVisualVM refContainableVisual = refContainer.ContainerInterface.Visual;
            refContainableVisual.CurrentRendererContext = "WPF 3D";
            m_mapContainersControlsToVisual[refContainer] = refContainableVisual;
            refContainableVisual.ContainerInterfaceChanged += OnContainerContainerInterfaceChanged;
            (refContainer as IFWControl3D).PixelsPer3dUnit = PixelsPer3dUnit;
            IFWControl3D refContainer3D = refContainer as IFWControl3D;
            // The realized item supplies the Position used as the child index; with Position 2 and
            // five children, the container goes to index 2 and later children shift up.
            IFWCollectionRealizedItemVM refItemForVisual = Collection.GetRealizedItemFromVisual(refContainer.ContainerInterface.Visual);
            // Children are inserted at the realized item's Position, so the 3D child order follows
            // the collection order. A position beyond the current child count appends the child
            // at the end of the host.
            m_refContainersHost.Children.Insert(Math.Min((int)refItemForVisual.Position, m_refContainersHost.Children.Count), refContainer3D);
            // Model-level hook; the base version only passes on the viewport description, and
            // overrides receive the bUpdateDisplayedVisuals flag.
            RegisterContainerModel(refContainer, refContainer3D, bUpdateDisplayedVisuals);
        }

        /// <summary>
        /// A container that was never registered skips the unsubscribe step but is still unhooked
        /// and removed from the host.
        /// </summary>
        protected virtual void UnregisterContainer(IIFWContainerControl refContainer, bool bUpdateDisplayedVisuals = true)
        {
            if (m_mapContainersControlsToVisual.ContainsKey(refContainer))
            {
                IFWContainableVisualVM refContainableVisual = m_mapContainersControlsToVisual[refContainer];
                refContainableVisual.ContainerInterfaceChanged -= OnContainerContainerInterfaceChanged;
                m_mapContainersControlsToVisual.Remove(refContainer);
            }
            IFWControl3D refContainer3D = refContainer as IFWControl3D;
            // The model hook runs while the Visual3D is still a child of the host, before it is
            // removed.
            UnregisterContainerModel(refContainer, refContainer3D, bUpdateDisplayedVisuals);
            m_refContainersHost.Children.Remove(refContainer3D);
        }

        /// <summary>
        /// Base hook gives the container this control's current viewport description.
        /// </summary>
        protected virtual void RegisterContainerModel(IIFWContainerControl refContainer, Visual3D refContainerModel, bool bUpdateDisplayedVisuals)
        {
            (refContainer as IFWControl3D).ViewportDescription = ViewportDescription;
        }

        /// <summary>
        /// Clears the container's viewport description as the counterpart of
        /// RegisterContainerModel.
        /// </summary>
        protected virtual void UnregisterContainerModel(IIFWContainerControl refContainer, Visual3D refContainerModel, bool bUpdateDisplayedVisuals)
        {
            (refContainer as IFWControl3D).ViewportDescription = null;
        }

        /// <summary>
        /// The new description is pushed to every existing container; containers registered later
        /// get it from RegisterContainerModel.
        /// </summary>
        protected override void HandleViewportDescriptionChanged(ViewportDescription refOldValue, ViewportDescription refNewValue)
        {
            base.HandleViewportDescriptionChanged(refOldValue, refNewValue);
            if (CollectionContainers != null)
            {
                foreach (IIFWContainerControl container in CollectionContainers)
                {
                    (container as IFWControl3D).ViewportDescription = refNewValue;
                }
            }

        }

        /// <summary>
        /// Rebuilds Model with a fresh host and re-adds existing containers in collection order by
        /// appending, not by Position.
        /// </summary>
        protected override void InitializeModelVisual3D()
        {
            if (Model != null)
            {
                Model.Children.Clear();
                m_refContainersHost = new ModelVisual3D();
                Model.Children.Add(m_refContainersHost);

                if (CollectionContainers != null)
                {
                    foreach (IIFWContainerControl container in CollectionContainers)
                    {
                        IFWControl3D container3D = container as IFWControl3D;
                        m_refContainersHost.Children.Add(container3D);
                    }
                }
            }
        }

        /// <summary>
        /// Empties Model, which removes the host and all container visuals from it;
        /// m_refContainersHost still points to the detached host until the next initialize.
        /// </summary>
        protected override void CleanModelVisual3D()
        {
            if (Model != null)
            {
                Model.Children.Clear();
            }
        }

        /// <summary>
        /// The model map is rebuilt on every call so that containers added since the last test are
        /// found; the returned list is a copy of the shared result field.
        /// </summary>
        protected List<IIFWContainerControl> GetContainersAtPosition(Viewport3D refViewport3D, Point ptPosition)
        {
            m_lstHitTestRequestResult = new List<IIFWContainerControl>();
            m_mapModelToContainersControls.Clear();
            foreach (IIFWContainerControl container in CollectionContainers)
            {
                m_mapModelToContainersControls[container as IFWControl3D] = container;
            }
            PointHitTestParameters refParams = new PointHitTestParameters(ptPosition);
            VisualTreeHelper.HitTest(refViewport3D, null, ResultCallback, refParams);
            return m_lstHitTestRequestResult.ToList();
        }

        /// <summary>
        /// Each hit visual is checked against every container's Visual3D or its descendants; a
        /// container is added once for each hit visual inside it, so it can appear more than once.
        /// </summary>
        protected virtual HitTestResultBehavior ResultCallback(HitTestResult result)
        {
            if (result.VisualHit != null && result.VisualHit != null)
            {
                DependencyObject vsHit = result.VisualHit;
                foreach (var container3D in m_mapModelToContainersControls.Keys)
                {
                    if (container3D == vsHit || container3D.IsAncestorOf(vsHit))
                    {
                        m_lstHitTestRequestResult.Add(m_mapModelToContainersControls[container3D]);
                    }
                }
            }
            // Continue makes the hit test report every intersected visual at the point, not just
            // the first one.
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Base animation runs first, then every container is animated with the same time values.
        /// </summary>
        public override void Animate(DateTime timAnimationTime, TimeSpan timTimeSpan)
        {
            base.Animate(timAnimationTime, timTimeSpan);
            if (CollectionContainers != null)
            {
                foreach (IIFWContainerControl container in CollectionContainers)
                {
                    (container as IFWControl3D).Animate(timAnimationTime, timTimeSpan);
                }
            }
        }
        #endregion

        #region IIFWEntity3DProvider implementation
        /// <summary>
        /// Depth-first search by visual Name over containers that host a nested view control; a
        /// match returns the nested control, not the container, and null means no match at any
        /// depth.
        /// </summary>
        public IFWControl3D FindControlFromName(string strName)
        {
            foreach (IIFWContainerControl container in CollectionContainers)
            {
                if (container.ContainerInterface != null && container is IIFWViewControlHost)
                {
                    var curNestedCtrl = (container as IIFWViewControlHost).NestedViewControl as IFWControl3D;

                    if (container.ContainerInterface.Visual != null && container.ContainerInterface.Visual.Name == strName)
                    {
                        return curNestedCtrl;
                    }

                    if (curNestedCtrl is IIFWEntity3DProvider)
                    {
                        // Recursion follows nested controls that are themselves entity providers,
                        // so names in nested collections can be found.
                        var nestedRes = (curNestedCtrl as IIFWEntity3DProvider).FindControlFromName(strName);
                        if (nestedRes != null)
                            return nestedRes;
                    }

                }
            }
            return null;
        }
        #endregion


        #region  Dispose

        public override void Dispose()
        {
            // Clearing Collection detaches handlers, disposes the synchronized collection and
            // unregisters its containers before the base control is disposed.
            Collection = null;
            base.Dispose();
        }
        #endregion

    }
}
