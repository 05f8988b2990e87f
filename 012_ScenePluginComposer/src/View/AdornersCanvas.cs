/*
 * Draws the adorners of a collection of VisualAdornerController objects over a host element and
 * keeps them positioned. Several triggers only set m_bUpdatePending: collection changes, component
 * updates, host layout passes and ForceRefresh. The real work happens at most once per rendered
 * frame, in OnCompositionTargetRendering. UpdateItems looks up each adorned control's visual
 * ancestry and passes the controller a 2D provider, if the canvas parent is met first, or a 3D
 * provider, if a Viewport3D is met first. When no provider applies, it removes that controller's
 * components. The Rendering hook and the static registry entry exist only between Loaded and
 * Unloaded.
 */
using SellaNex.Helpers;
using SellaNex.SystemCore;
using SellaNex.Composer.Common;
using Scene.Plugin.Composer.Controls;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;
using System.Linq;
using SellaNex.Events;
using SellaNex.Assets.Controls;
using System.Windows.Input;
using System.Windows.Controls;

namespace Scene.Plugin.Composer.View
{
    public class AdornersCanvas : Canvas
    {
        /// <summary>
        /// Each instance is added here while loaded and removed when unloaded, so ForceRefresh
        /// reaches each canvas currently in use.
        /// </summary>
        protected static List<AdornersCanvas> s_lstRegisteredAdornersCanvas = new List<AdornersCanvas>();

        public static readonly DependencyProperty AdornerControllersProperty =
            DependencyProperty.Register("AdornerControllers", typeof(IFWObservableCollectionEx<VisualAdornerController>), typeof(AdornersCanvas),
            new FrameworkPropertyMetadata(null, OnAdornerControllersChanged));
        public IFWObservableCollectionEx<VisualAdornerController> AdornerControllers
        {
            get { return (IFWObservableCollectionEx<VisualAdornerController>)GetValue(AdornerControllersProperty); }
            set { SetValue(AdornerControllersProperty, value); }
        }
        /// <summary>
        /// Static callbacks forward to virtual instance methods, so subclasses can react by
        /// overriding OnAdornerControllersChanged and its siblings.
        /// </summary>
        private static void OnAdornerControllersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdornersCanvas rCanvas = (AdornersCanvas)d;
            IFWObservableCollectionEx<VisualAdornerController> refOldValue = (IFWObservableCollectionEx<VisualAdornerController>)e.OldValue;
            IFWObservableCollectionEx<VisualAdornerController> refNewValue = rCanvas.AdornerControllers;
            rCanvas.OnAdornerControllersChanged(refOldValue, refNewValue);
        }

        public static readonly DependencyProperty AdorneredItemsHostProperty =
            DependencyProperty.Register("AdorneredItemsHost", typeof(FrameworkElement), typeof(AdornersCanvas),
            new FrameworkPropertyMetadata(null, OnAdorneredItemsHostChanged));
        public FrameworkElement AdorneredItemsHost
        {
            get { return (FrameworkElement)GetValue(AdorneredItemsHostProperty); }
            set { SetValue(AdorneredItemsHostProperty, value); }
        }
        private static void OnAdorneredItemsHostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdornersCanvas rCanvas = (AdornersCanvas)d;
            FrameworkElement refOldValue = (FrameworkElement)e.OldValue;
            FrameworkElement refNewValue = rCanvas.AdorneredItemsHost;
            rCanvas.OnAdorneredItemsHostChanged(refOldValue, refNewValue);
        }

        public static readonly DependencyProperty ZoomControlProperty =
            DependencyProperty.Register("ZoomControl", typeof(ZoomControl), typeof(AdornersCanvas),
            new FrameworkPropertyMetadata(null, OnZoomControlChanged));
        public ZoomControl ZoomControl
        {
            get { return (ZoomControl)GetValue(ZoomControlProperty); }
            set { SetValue(ZoomControlProperty, value); }
        }
        private static void OnZoomControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdornersCanvas rCanvas = (AdornersCanvas)d;
            ZoomControl refOldValue = (ZoomControl)e.OldValue;
            ZoomControl refNewValue = rCanvas.ZoomControl;
            rCanvas.OnZoomControlChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// A single instance of each provider serves every controller. Each lookup re-initializes
        /// it for one element, so a returned provider describes that element only until the next
        /// lookup.
        /// </summary>
        protected Transform2DProvider m_refTransform2DProvider;
        protected Transform3DProvider m_refTransform3DProvider;
        /// <summary>
        /// Set by every change source and cleared after UpdateItems, so several requests within one
        /// frame lead to a single update.
        /// </summary>
        protected bool m_bUpdatePending;

        public AdornersCanvas()
        {
            // Assigning the collection here fires OnAdornerControllersChanged, which subscribes to
            // the collection's ItemAdded and ItemRemoved events.
            AdornerControllers = new IFWObservableCollectionEx<VisualAdornerController>();
            m_refTransform2DProvider = new Transform2DProvider(this);
            m_refTransform3DProvider = new Transform3DProvider(this);
            MouseWheel += OnMouseWheel;
            // Rendering is a static event that holds a reference to this canvas, so it is only
            // hooked while the canvas is loaded.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps repeated Loaded events from attaching it
            // twice.
            CompositionTarget.Rendering -= OnCompositionTargetRendering;
            CompositionTarget.Rendering += OnCompositionTargetRendering;
            if (!s_lstRegisteredAdornersCanvas.Contains(this))
            {
                s_lstRegisteredAdornersCanvas.Add(this);
            }
            // Requests a full update on the first frame after loading.
            m_bUpdatePending = true;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            CompositionTarget.Rendering -= OnCompositionTargetRendering;
            s_lstRegisteredAdornersCanvas.Remove(this);
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel input on the canvas is handed to the zoom control so zooming works over the
            // adorners.
            ZoomControl.OnMouseWheel(sender, e);
        }

        #region Adorner Controllers changes handling
        protected void OnAdornerControllersItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            VisualAdornerController refController = e.Param as VisualAdornerController;
            // Lets changes inside the controller's components schedule a redraw.
            refController.ComponentUpdated += OnComponentUpdated;
            m_bUpdatePending = true;
        }
        protected void OnAdornerControllerItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            VisualAdornerController refController = e.Param as VisualAdornerController;
            refController.ComponentUpdated -= OnComponentUpdated;
            // The removed controller's visuals are cleared from this canvas immediately, because
            // UpdateItems no longer visits it.
            refController.RemoveComponents(this);
            m_bUpdatePending = true;
        }
        protected void OnComponentUpdated(object sender, EventArgs e)
        {
            m_bUpdatePending = true;
        }
        #endregion

        #region Position update regulation
        /// <summary>
        /// Runs once per WPF render frame while the canvas is loaded.
        /// </summary>
        protected void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            if (m_bUpdatePending)
            {
                UpdateItems();
                m_bUpdatePending = false;
            }
        }
        protected void OnAdorneredItemsHostLayoutUpdated(object sender, EventArgs e)
        {
            // A layout pass of the host can move adorned elements, so the positions must be
            // recomputed.
            m_bUpdatePending = true;
        }
        #endregion

        #region Properties value change handling
        protected virtual void OnAdornerControllersChanged(IFWObservableCollectionEx<VisualAdornerController> refOldValue, IFWObservableCollectionEx<VisualAdornerController> refNewValue)
        {
            // The old collection is detached first, so a replaced collection no longer triggers
            // updates on this canvas.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnAdornerControllersItemAdded;
                refOldValue.ItemRemoved -= OnAdornerControllerItemRemoved;
            }
            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnAdornerControllersItemAdded;
                refNewValue.ItemRemoved += OnAdornerControllerItemRemoved;
            }
        }
        /// <summary>
        /// Subscribes to LayoutUpdated on the new host so its layout changes mark an update as
        /// pending.
        /// </summary>
        protected virtual void OnAdorneredItemsHostChanged(FrameworkElement refOldValue, FrameworkElement refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.LayoutUpdated -= OnAdorneredItemsHostLayoutUpdated;
            }
            if (refNewValue != null)
            {
                refNewValue.LayoutUpdated += OnAdorneredItemsHostLayoutUpdated;
            }
        }
        protected virtual void OnZoomControlChanged(ZoomControl refOldValue, ZoomControl refNewValue) { }
        #endregion

        protected void UpdateItems()
        {
            int nCount = 0;
            // Iterating a copy keeps the loop valid if the collection changes while controllers
            // update.
            List<VisualAdornerController> refListItems = AdornerControllers.ToList();
            foreach (VisualAdornerController refItem in refListItems)
            {
                if (refItem.IsEnabled)
                {
                    ITransformProvider refTransformProvider = GetTransformProviderForAdornerController(refItem);
                    if (refTransformProvider != null)
                    {
                        // The depth is the index times 50. For example, the third controller
                        // (nCount 2) gets 100. Disabled controllers still advance the index, so
                        // the depth follows the position in the collection, not among enabled
                        // controllers.
                        refItem.UpdateComponents(this, nCount * 50, refTransformProvider);
                    } else
                    {
                        // With no provider, the adorned control is not under this canvas's parent
                        // or any Viewport3D, so the stale visuals are removed.
                        refItem.RemoveComponents(this);
                    }
                } else
                {
                    refItem.RemoveComponents(this);
                }
                nCount++;
            }
        }

        /// <summary>
        /// Chooses a provider by walking up the visual tree from the adorned control. Whichever
        /// comes first decides: reaching this canvas's Parent selects 2D, and reaching a Viewport3D
        /// selects 3D. Before returning, the chosen provider is initialized for the element.
        /// </summary>
        private ITransformProvider GetTransformProviderForAdornerController(VisualAdornerController refItem)
        {
            FrameworkElement refItemAdorned = refItem.GetAdornedControl();
            if (refItemAdorned != null)
            {
                // A hidden control falls back to its nearest container ancestor, but only when
                // that container's interface refers to the same visual runtime instance as the
                // controller. The adorner is then placed on the container instead.
                if (!refItemAdorned.IsVisible)
                {
                    IIFWContainerControl refCurContainer = IFWVisualHelper.FindAncestor<IIFWContainerControl>(refItemAdorned);
                    if (refCurContainer != null && refCurContainer.ContainerInterface != null && refCurContainer.ContainerInterface.Visual == refItem.Visual.Definition.RuntimeInstanceId)
                    {
                        refItemAdorned = refCurContainer as FrameworkElement;
                    }
                }

                DependencyObject refAdornerBound = this.Parent;
                DependencyObject refParent = refItemAdorned;

                while (refParent != null)
                {
                    refParent = VisualTreeHelper.GetParent(refParent);
                    // The parent is checked before the Viewport3D test, so an element under both
                    // is treated as 2D when the canvas parent is the nearer one.
                    if (refParent == refAdornerBound)
                    {
                        m_refTransform2DProvider.InitializeForElement(refItemAdorned);
                        return m_refTransform2DProvider;
                    } else if (refParent is Viewport3D)
                    {
                        m_refTransform3DProvider.InitializeForElement(refItemAdorned);
                        return m_refTransform3DProvider;
                    }
                }
            }



            // Reached when the controller has no adorned control or the walk runs out of parents
            // without meeting either case.
            return null;
        }

        /// <summary>
        /// Only marks each loaded canvas. The positions change on that canvas's next render frame,
        /// not during this call.
        /// </summary>
        public static void ForceRefresh()
        {
            foreach (AdornersCanvas refRegistered in s_lstRegisteredAdornersCanvas)
            {
                refRegistered.m_bUpdatePending = true;
            }
        }
    }
}
