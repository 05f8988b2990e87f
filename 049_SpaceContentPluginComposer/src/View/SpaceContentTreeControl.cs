/*
 * Shows a model hierarchy in an items control whose DataContext is a SpaceContentPanel view model.
 * Clicks, arrow keys and drag events become selection, popup and drop calls on that view model and
 * on a drag and drop manager. The manager comes from the ServicesLocator property. Its DragEntered
 * event adds the other drag handlers, and CleanUpDragFeedback removes them again. While dragging,
 * one ReorderAdorner marks the hovered node and position, and a one-second timer expands a node
 * hovered "Inside". The nearest ScrollViewer scrolls near its edges. OnDrop turns the adorner's
 * node and position into a parent model and index for SetDropTarget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Runtime.Serialization;

using SellaNex.Helpers;
using SellaNex.Events;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.SystemCore;
using SellaNex.Composer.Controls.Controls.Adorners;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Services;

using SpaceContent.Plugin.Composer.ViewModel;

namespace SpaceContent.Plugin.Composer.View
{
    /// <summary>
    /// Use the Tree control to display the selcted model hierarchy
    /// </summary>
    public class SpaceContentTreeControl : ItemsControl
    {
        #region Private members

        /// <summary>
        /// Used to perform drag and drop operation
        /// </summary>
        private AdornerLayer m_refAdornerLayer;

        /// <summary>
        /// Timer used to expand a node when drag a node over it
        /// </summary>
        private DispatcherTimer m_refOpenNodeTimer;
        

        /// <summary>
        /// Indicates the position when the node is dragged over
        /// </summary>
        private SellaNex.Composer.Controls.Controls.Adorners.ReorderAdorner m_refReorderAdorner;

        /// <summary>
        /// The drag and drop manager
        /// </summary>
        private IDragAndDropManager m_refDragAndDropManager;

        #endregion

        #region Dependency properties

        /// <summary>
        /// Represents the Dependency Property which identifies the <see cref="SpaceContentTreeControl.ServicesLocator"/> property
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(SpaceContentTreeControl),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnServicesLocatorChanged)));

        /// <summary>
        /// Gets or sets the service locator
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// Called when the <see cref="SpaceContentTreeControl.ServicesLocator"/> property changed
        /// </summary>
        /// <param name="d">The instance on which the property changed</param>
        /// <param name="e">The event raised when a dependency property is changed</param>
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpaceContentTreeControl oSpaceContentTreeControl = (SpaceContentTreeControl)d;
// The old value comes from the event args, but the new value is read back through the property.
// Both are handed to the virtual instance hook so derived classes can take part.
IIFWServicesLocator oldServicesLocator = (IIFWServicesLocator)e.OldValue;
IIFWServicesLocator newServicesLocator = oSpaceContentTreeControl.ServicesLocator;
            oSpaceContentTreeControl.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
        }

        /// <summary>
        /// Called when the <see cref="SpaceContentTreeControl.ServicesLocator"/> property changed
        /// </summary>
        /// <param name="oldServicesLocator">The old value of the property</param>
        /// <param name="newServicesLocator">The new value of the property</param>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            // Detaches DragEntered from the previous manager and forgets that manager, so a
            // replaced locator no longer drives this control.
            if ((oldServicesLocator != null) && (m_refDragAndDropManager != null))
            {
            	m_refDragAndDropManager.DragEntered -= new EventHandler<IFWGenericEventArgs<object>>(OnDragEntered);
                m_refDragAndDropManager = null;
            }

            // A manager is only resolved when the locator has one registered. Otherwise
            // m_refDragAndDropManager stays null, and every drag handler below checks for that.
            if ((newServicesLocator != null) && newServicesLocator.HasService<IDragAndDropManager>())
            {
                m_refDragAndDropManager = newServicesLocator.Resolve<IDragAndDropManager>();
                // DragEntered is the only event subscribed for the control's whole lifetime. The
                // other drag events are subscribed per drag in OnDragEntered.
                m_refDragAndDropManager.DragEntered += new EventHandler<IFWGenericEventArgs<object>>(OnDragEntered);
            }
        }
        
        /// <summary>
        /// Represents the Dependency Property which identifies the <see cref="SpaceContentTreeControl.CanDragData"/> property
        /// </summary>
        public static readonly DependencyProperty CanDragDataProperty =
            DependencyProperty.Register("CanDragData", typeof(bool), typeof(SpaceContentTreeControl),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnCanDragDataChanged)));

        /// <summary>
        /// Gets or sets whether the control can drag data
        /// </summary>
        public bool CanDragData
        {
            get { return (bool)GetValue(CanDragDataProperty); }
            set { SetValue(CanDragDataProperty, value); }
        }

        /// <summary>
        /// Called when the <see cref="SpaceContentTreeControl.CanDragData"/> property changed
        /// </summary>
        /// <param name="d">The instance on which the property changed</param>
        /// <param name="e">The event raised when a dependency property is changed</param>
        private static void OnCanDragDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpaceContentTreeControl oSpaceContentTreeControl = (SpaceContentTreeControl)d;
bool oldCanDragData = (bool)e.OldValue;
bool newCanDragData = oSpaceContentTreeControl.CanDragData;
            // Forwards to the virtual hook. CanDragData defaults to true, as registered above.
            oSpaceContentTreeControl.OnCanDragDataChanged(oldCanDragData, newCanDragData);
        }

        /// <summary>
        /// Called when the <see cref="SpaceContentTreeControl.CanDragData"/> property changed
        /// </summary>
        /// <param name="oldCanDragData">The old value of the property</param>
        /// <param name="newCanDragData">The new value of the property</param>
        protected virtual void OnCanDragDataChanged(bool oldCanDragData, bool newCanDragData)
        {
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="SpaceContentTreeControl"/> class. 
        /// </summary>
        static SpaceContentTreeControl()
        {
            // Makes WPF look up the default template and style under this control's own type
            // instead of ItemsControl's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SpaceContentTreeControl), new FrameworkPropertyMetadata(typeof(SpaceContentTreeControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpaceContentTreeControl"/> class. 
        /// </summary>
        public SpaceContentTreeControl()
        {
            // All three mouse handlers are attached to instance events, so they run after any
            // handlers set in the template.
            MouseRightButtonDown += new MouseButtonEventHandler(OnMouseRightButtonDown);
            MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown_SpaceContentTreeControl);
            MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp_SpaceContentTreeControl);
            // Starts as a drop target. OnDragEntered later switches AllowDrop on or off depending
            // on whether the manager accepts SpaceContent drops.
            AllowDrop = true;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Moves selection on the arrow keys. 
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // With the WPF Key enum, the only keys strictly between Home and Select are Left, Up,
            // Right and Down. Every other key is left to the base handling.
            if ((e.Key <= Key.Home) || (e.Key >= Key.Select))
            {
                return;
            }
            // The key is marked handled only when the DataContext is a SpaceContentPanel. The view
            // model then decides how the selection moves for that arrow key.
            SpaceContentPanel viewModel = DataContext as SpaceContentPanel;
            if (viewModel != null)
            {
                e.Handled = true;
                viewModel.MoveSelection(e.Key);
            }
        }
        #endregion

        #region Drag and Drop

        /// <summary>
        /// Hide the drag feedback on the view
        /// </summary>
        private void CleanUpDragFeedback()
        {
            // Removing the adorner and nulling the field makes the next drag-over build a fresh
            // adorner.
            if ((m_refAdornerLayer != null) && (m_refReorderAdorner != null))
            {
                m_refAdornerLayer.Remove(m_refReorderAdorner);
                m_refReorderAdorner = null;
            }

            // Removing works with new delegate instances because delegates compare equal when
            // target and method match. This undoes exactly the five subscriptions made in
            // OnDragEntered.
            if (m_refDragAndDropManager != null)
            {               
                m_refDragAndDropManager.DragMovedOver -= new DragEventHandler(OnDragMovedOver);
                m_refDragAndDropManager.DragLeft -= new EventHandler<IFWGenericEventArgs<object>>(OnDragLeft);
                m_refDragAndDropManager.ItemDropped -= new EventHandler<IFWGenericEventArgs<object>>(OnDrop);
                m_refDragAndDropManager.DragCanceled -= new EventHandler(OnDragCanceled);
                m_refDragAndDropManager.DragCompleted -= new EventHandler(OnDragCompleted);
            }
        }

        #endregion

        /// <summary>
        /// Right click selects the node under the pointer if needed and opens either the node popup
        /// or the background popup.
        /// </summary>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            SpaceContentPanel refViewModel = DataContext as SpaceContentPanel;

            AbstractModel objModel = null;

            //search the clicked element
            FrameworkElement element;
            // Text parts such as runs are content elements, not FrameworkElements. Their logical
            // Parent is used as the clicked element instead.
            if (e.OriginalSource is FrameworkContentElement)
            {
                element = ((FrameworkContentElement)e.OriginalSource).Parent as FrameworkElement;
            }
            else
            {
                element = e.OriginalSource as FrameworkElement;
            }

            System.Object objData = element.DataContext;

            // A CollectionDataProviderNodeVM supplies its Model. Space, asset and collection nodes
            // supply their CompositeModel. Any other node leaves objModel null, and that null is
            // what reaches ElementShowPopUp.
            if (element.DataContext is CollectionDataProviderNodeVM)
            {
                objModel = (element.DataContext as CollectionDataProviderNodeVM).Model;
            }

            if (objData is SpaceNodeVM)
            {
                objModel = (objData as SpaceNodeVM).CompositeModel;
            }
            else if (objData is AssetNodeVM)
            {
                objModel = (objData as AssetNodeVM).CompositeModel;
            }
            else if (objData is CollectionNodeVM)
            {
                objModel = (objData as CollectionNodeVM).CompositeModel;
            }

            // Layer nodes and non-node targets open the background popup rather than a node popup.
            if (element != null && objData is BaseNodeVM && !(objData is LayerNodeVM))
            {
                // An unselected node is force-selected first so the popup acts on it. An already
                // selected node keeps the current multi-selection.
                if (!((BaseNodeVM)objData).IsSelected)
                    refViewModel.SelectNode((BaseNodeVM)objData, SpaceContentPanel.SelectionMode.eForceSelection);

                refViewModel.ElementShowPopUp(objModel);
            }
            else
            {
                refViewModel.BackgroundShowPopUp();
            }

            // Marking the event handled stops the right click from routing to ancestors.
            e.Handled = true;
        }

        private void OnMouseLeftButtonDown_SpaceContentTreeControl(object sender, MouseButtonEventArgs e)
        {
            // Takes keyboard focus on click so OnKeyDown receives the arrow keys afterwards.
            Keyboard.Focus(this);
        }
        private void OnMouseLeftButtonUp_SpaceContentTreeControl(object sender, MouseButtonEventArgs e)
        {
            // Releases any capture left over from the press before resolving the clicked element.
            if (Mouse.Captured != null)
                Mouse.Capture(null);

            //search the clicked element
            FrameworkElement element;
            if (e.OriginalSource is FrameworkContentElement)
            {
                element = ((FrameworkContentElement)e.OriginalSource).Parent as FrameworkElement;
            }
            else
            {
                element = e.OriginalSource as FrameworkElement;
            }

            // Layer nodes are never selected by clicking.
            if (element != null && element.DataContext is BaseNodeVM && !(element.DataContext is LayerNodeVM))
            {
                SpaceContentPanel viewModel = DataContext as SpaceContentPanel;
                if (viewModel != null)
                {
                    SpaceContentPanel.SelectionMode selectionMode = SpaceContentPanel.SelectionMode.eSimple;
                    // Ctrl is checked before Shift, so holding both gives toggle selection.
                    // Without modifiers the click is a simple selection.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        selectionMode = SpaceContentPanel.SelectionMode.eToggleSelection;
                    }
                    else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        selectionMode = SpaceContentPanel.SelectionMode.eRangeSelection;
                    }

                    viewModel.SelectNode(element.DataContext as BaseNodeVM, selectionMode);
                }
            }
        }


        /// <summary>
        /// The preview (tunneling) event runs before the bubbling MouseLeftButtonDown and
        /// MouseLeftButtonUp handlers.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            SpaceContentPanel refViewModel = DataContext as SpaceContentPanel;

            // The lookup order here is the reverse of the other handlers: a FrameworkElement
            // source is used directly, and a content element's parent is used only when the source
            // is not a FrameworkElement.
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            if (element == null && e.OriginalSource is FrameworkContentElement)
            {
                element = ((FrameworkContentElement)e.OriginalSource).Parent as FrameworkElement;
            }

            // Only containable nodes qualify. refNode may still be null if the IContainableNode is
            // not a BaseNodeVM.
            if (element != null && element.DataContext is IContainableNode)
            {
                BaseNodeVM refNode = element.DataContext as BaseNodeVM;
                List<BaseNodeVM> refSelectedNodes = refViewModel.GetSelectedNodes();
                // Pressing on a node outside the current selection, with no modifier held, selects
                // it at once. Pressing on a selected node leaves the whole selection in place
                // until button-up decides.
                if (refSelectedNodes.Count == 0 || !refSelectedNodes.Contains(refNode))
                {
                    if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) &&
                        !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                    {
                        refViewModel.SelectNode(refNode, SpaceContentPanel.SelectionMode.eSimple);
                    }
                }
            }
        }

        #region Drag and Drop

        /// <summary>
        /// Runs when the manager reports a drag entering some element. e.Param is that element.
        /// </summary>
        private void OnDragEntered(object sender, IFWGenericEventArgs<object> e)
        {
            if (e.Param is FrameworkElement)
            {
                // The element may be this control itself or anything inside it. Either way, a
                // SpaceContentTreeControl must be found before the drop target is decided.
                SpaceContentTreeControl element = e.Param as SpaceContentTreeControl;
                if (element == null) // Find the parent element
                {
                    element = IFWVisualHelper.FindAncestor<SpaceContentTreeControl>(e.Param as FrameworkElement);
                }

                if (element != null)
                {
                    // When the manager allows SpaceContent drops, the per-drag handlers are
                    // subscribed. They stay until CleanUpDragFeedback runs on leave, drop
                    // completion or cancel.
                    if ((m_refDragAndDropManager != null) && m_refDragAndDropManager.IsAllowedDrop(DropTargetType.SpaceContent))
                    {
                        AllowDrop = true;
                        
                        m_refDragAndDropManager.DragMovedOver += new DragEventHandler(OnDragMovedOver);
                        m_refDragAndDropManager.DragLeft += new EventHandler<IFWGenericEventArgs<object>>(OnDragLeft);
                        m_refDragAndDropManager.ItemDropped += new EventHandler<IFWGenericEventArgs<object>>(OnDrop);
                        m_refDragAndDropManager.DragCanceled += new EventHandler(OnDragCanceled);
                        m_refDragAndDropManager.DragCompleted += new EventHandler(OnDragCompleted);
                    }
                    else
                    {
                        // Refusing the drop here leaves the per-drag handlers unsubscribed, so no
                        // adorner, auto-expand or scrolling happens for this drag.
                        AllowDrop = false;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the drop marker to the hovered node, arms the auto-expand timer and scrolls near
        /// the viewport edges.
        /// </summary>
        private void OnDragMovedOver(object sender, DragEventArgs args)
        {
            FrameworkElement objElement = args.OriginalSource as FrameworkElement;

            if (objElement != null)
            {
                BaseNodeVM nodeHit = objElement.DataContext as BaseNodeVM;
                if (nodeHit != null)
                {
                    try
                    {
                        // Hovering a SpaceNodeVM shows no marker, and the previous adorner is left
                        // untouched.
                        if (!(nodeHit is SpaceNodeVM))                            
                        {
                            if (m_refAdornerLayer == null)
                            {
                                // The adorner layer is looked up once and then reused for the life
                                // of the control.
                                m_refAdornerLayer = AdornerLayer.GetAdornerLayer(this);
                            }

                            // Climbs templated parents from the hit element up to the item's
                            // ContentPresenter, so the marker always adorns the whole row rather
                            // than a text block or border inside it.
                            while((!(objElement is ContentPresenter)) && (objElement != null))
                            {
                                objElement = objElement.TemplatedParent as FrameworkElement;
                            }

                            if (objElement != null)
                            {
                                // A new adorner is only built when the hovered row changes. Moving
                                // within the same row just updates the position below.
                                if ((m_refReorderAdorner == null) || (m_refReorderAdorner.AdornedElement != objElement))
                                {
                                    // Changing rows cancels any pending auto-expand of the
                                    // previous row.
                                    StopTimer();

                                    if ((m_refAdornerLayer != null) && m_refReorderAdorner != null)
                                    {
                                        m_refAdornerLayer.Remove(m_refReorderAdorner);
                                        m_refReorderAdorner = null;
                                    }

                                    // These flags are worked out from the node type and handed to
                                    // the adorner. For example, a CollectionDataProviderNodeVM
                                    // only gets bAllowOnAfter when IsMasterAvailable is true, and
                                    // any child of such a node gets
                                    // bNeedUserPagePositionModification false.
                                    bool bAllowOnAfter = nodeHit is LayerNodeVM || nodeHit is CollectionNodeVM || (nodeHit is CollectionDataProviderNodeVM && (nodeHit as CollectionDataProviderNodeVM).IsMasterAvailable);
                                    bool bNeedUserPagePositionModification = !(nodeHit is LayerNodeVM) && !(nodeHit.ParentNode is CollectionDataProviderNodeVM);
                                    ISelectableObject refCanBeSelectedObject = null;
                                    // Finds the object this node represents: a composite node's
                                    // Composite or a data provider node's DataSource. It is
                                    // compared with the dragged data below.
                                    if (nodeHit is CompositeNodeVM)
                                    {
                                        refCanBeSelectedObject = (nodeHit as CompositeNodeVM).Composite;
                                    }
                                    else if(nodeHit is CollectionDataProviderNodeVM)
                                    {
                                        refCanBeSelectedObject = (nodeHit as CollectionDataProviderNodeVM).DataSource;
                                    }
                                    
                                    bool bIsSourceContainerDragged = false;
                                    if (refCanBeSelectedObject != null)
                                    {
                                        // Only the first item of a dragged selectable collection
                                        // is compared, by reference.
                                        if (m_refDragAndDropManager != null && m_refDragAndDropManager.DraggedData is IFWObservableCollection<ISelectableObject>)
                                        {
                                            ISelectableObject refCompare = (m_refDragAndDropManager.DraggedData as IFWObservableCollection<ISelectableObject>).FirstOrDefault();
                                            if (refCompare == refCanBeSelectedObject)
                                            {
                                                bIsSourceContainerDragged = true;
                                            }
                                        }
                                    }

                                    // When a node is dragged over its own row, no adorner is
                                    // created. The old one has already been removed, so
                                    // m_refReorderAdorner stays null and OnDrop sets no target.
                                    if (!bIsSourceContainerDragged)
                                    {
                                        m_refReorderAdorner = new ReorderAdorner(objElement, nodeHit.Level, bAllowOnAfter, bNeedUserPagePositionModification, bNeedUserPagePositionModification);
                                        if (m_refAdornerLayer != null)
                                        {
                                            m_refAdornerLayer.Add(m_refReorderAdorner);
                                        }
                                    }
                                }

                                if (m_refReorderAdorner != null)
                                {
                                    // The pointer position is given relative to the adorned row,
                                    // so the adorner can work out ReorderPosition from it.
                                    m_refReorderAdorner.UpdateMousePosition(args.GetPosition(m_refReorderAdorner.AdornedElement));

                                    // Only one timer exists at a time. It is created when the
                                    // pointer first reaches the Inside position, and StopTimer
                                    // nulls it so a later hover can arm it again.
                                    if (m_refReorderAdorner.ReorderPosition == ReorderPositionType.Inside
                                        && m_refOpenNodeTimer == null)
                                    {
                                    	m_refOpenNodeTimer = new DispatcherTimer();
                                    	m_refOpenNodeTimer.Interval = TimeSpan.FromSeconds(1);
                                    	// If the same row is still adorned after one second, the
                                    	// tick expands it.
                                    	m_refOpenNodeTimer.Tick += new EventHandler(m_refOpenNodeTimer_Tick);
                                    	m_refOpenNodeTimer.Start();
                                    }
                                }
                            }
                        }
                    }
                    catch (SerializationException)
                    {
                    }
                    
                }
             }

            // scroll 
            ScrollViewer refScrollViewer = IFWVisualHelper.FindAncestor<ScrollViewer>(this);
            if (refScrollViewer == null)
                return;

            double dVerticalScrollWarningOffset = 60;
            double dVerticalOffset = args.GetPosition(refScrollViewer).Y;
            double dScrollingSpeed = 20;

            // Inside 60 units of the top or bottom edge, each drag-over event scrolls by 20. For a
            // 400-high viewer, a pointer at Y=30 scrolls up, one at Y=350 (above 340) scrolls
            // down, and one at Y=200 does nothing.
            if (dVerticalOffset < dVerticalScrollWarningOffset)
            {
                refScrollViewer.ScrollToVerticalOffset(refScrollViewer.VerticalOffset - dScrollingSpeed);
            }
            else if (dVerticalOffset > refScrollViewer.ActualHeight - dVerticalScrollWarningOffset)
            {
                refScrollViewer.ScrollToVerticalOffset(refScrollViewer.VerticalOffset + dScrollingSpeed);
            }
        }

        private void OnDragLeft(object sender, IFWGenericEventArgs<object> e)
        {
            CleanUpDragFeedback();
        }

        /// <summary>
        /// Turns the current adorner's row and position into a parent model and child index for the
        /// manager. With no adorner, nothing is set.
        /// </summary>
        protected void OnDrop(object sender, IFWGenericEventArgs<object> e)
        {
            Keyboard.Focus(this);

            if (m_refReorderAdorner != null)
            {
                try
                {
                    FrameworkElement refElement = (FrameworkElement)m_refReorderAdorner.AdornedElement;
                    BaseNodeVM refSelectedNode = refElement.DataContext as BaseNodeVM;
                    // A position of None sets no drop target.
                    if (refSelectedNode != null && (m_refReorderAdorner.ReorderPosition != ReorderPositionType.None))
                    {
                        IItemsNode refItemsNode = null;
                        // Int32.MaxValue is only a starting value. Both branches below replace it
                        // before use.
                        int iNodeIndex = Int32.MaxValue;

                        // Inside means append to the hovered node's own children, so the index is
                        // its current child count: 3 children give index 3.
                        if (m_refReorderAdorner.ReorderPosition == ReorderPositionType.Inside)
                        {
                            // The double cast through object is needed because BaseNodeVM is not
                            // statically an IItemsNode. This assumes the hovered node, or its
                            // parent in the else branch, implements it.
                            refItemsNode = (IItemsNode)(object)refSelectedNode;
                            iNodeIndex = refItemsNode.Items.Count;
                        }
                        else
                        {
                            refItemsNode = (IItemsNode)(object)refSelectedNode.ParentNode;
                            // Before and After insert among the hovered node's siblings. A node at
                            // index 2 gives 2 for Before and 3 for After.
                            iNodeIndex = refItemsNode.Items.IndexOf((IContainableNode)(object)refSelectedNode);

                            if (m_refReorderAdorner.ReorderPosition == ReorderPositionType.After)
                                iNodeIndex++;
                        }

                        // The hovered node is expanded so the dropped item can be seen when it
                        // lands inside it.
                        refSelectedNode.IsExpanded = true;

                        if (m_refDragAndDropManager != null)
                        {
                            // The target model depends on the parent's type: a composite's
                            // CompositeModel or a data provider's Model. Any other parent type
                            // gets no SetDropTarget call.
                            if (refItemsNode is CompositeNodeVM)
                                m_refDragAndDropManager.SetDropTarget((refItemsNode as CompositeNodeVM).CompositeModel, null, iNodeIndex);
                            else if (refItemsNode is CollectionDataProviderNodeVM)
                                m_refDragAndDropManager.SetDropTarget((refItemsNode as CollectionDataProviderNodeVM).Model, null, iNodeIndex);
                        }
                    }
                }
                catch (SerializationException)
                {
                }
            }
        }

        /// <summary>
        /// Completion and cancel both only clear the feedback. The drop itself was handed to the
        /// manager in OnDrop.
        /// </summary>
        private void OnDragCompleted(object sender, System.EventArgs e)
        {
            CleanUpDragFeedback();
        }

        private void OnDragCanceled(object sender, System.EventArgs e)
        {
            CleanUpDragFeedback();
        }

        /// <summary>
        /// Expands the node of the row still under the adorner, then stops the timer so it fires
        /// once per arming.
        /// </summary>
        private void m_refOpenNodeTimer_Tick(object sender, EventArgs e)
        {
            if (m_refReorderAdorner != null)
            {
                FrameworkElement objElement = m_refReorderAdorner.AdornedElement as FrameworkElement;
                if (objElement != null)
                {
                    BaseNodeVM nodeHit = objElement.DataContext as BaseNodeVM;
                    if (nodeHit != null)
                    {
                        nodeHit.IsExpanded = true;
                        StopTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Stopping, detaching the handler and nulling the field together let the next Inside hover
        /// start a clean timer.
        /// </summary>
        private void StopTimer()
        {
            if (m_refOpenNodeTimer != null)
            {
            	m_refOpenNodeTimer.Stop();
            	m_refOpenNodeTimer.Tick -= new EventHandler(m_refOpenNodeTimer_Tick);
            	m_refOpenNodeTimer = null;
            }
        }

        #endregion
    }
}
