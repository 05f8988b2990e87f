/*
 * Lets the user drag items in a design surface through thumb controls placed over them. Each thumb
 * takes a services locator, a runtime instance, the visual model and its design composite from
 * dependency properties. From the runtime instance it finds the associated visual control and the
 * adorned container above it. Mouse down, move and up turn pointer motion into deltas for the
 * ManageDrag and DragEnded hooks, with one undo recording around each drag. A static registry,
 * shared by all thumbs, tracks which thumbs adorn selected composites and keeps only those whose
 * composite has no selected ancestor.
 */
#region Using directives

using System.Collections;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using System.Windows.Threading;
using Scene.Plugin.Composer.Manipulation;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Assets.Visuals;
using SellaNex.Helpers;
using SellaNex.Assets.Controls;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.XmlModel.Interfaces;
using Scene.Plugin.Composer.Controls;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;
#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    #region ManipulationThumb

    /// <summary>
    /// Abstract base for drag thumbs. Derived classes supply UpdateParentAdornerElement and
    /// override the drag and key hooks.
    /// </summary>
    public abstract class ManipulationThumb : Control, IKeyShortcutClient, IDisposable
    {
        #region Abstract methods
        /// <summary>
        /// Called when AdornedItem is set while visible, or later becomes visible. The mouse
        /// handlers do nothing until m_refParentAdornedElement is non-null, and no code in this
        /// class assigns that field.
        /// </summary>
        public abstract void UpdateParentAdornerElement();
        #endregion

        #region Dependency properties

        #region IsPressed property

        /// <summary>
        /// True from a mouse down accepted by OnMouseDownEvent or SimulateMouseDownAndMoveItem
        /// until mouse up or the thumb's visibility changes; OnMouseMoveEvent returns at once while
        /// it is false.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty =
                                                DependencyProperty.Register("IsPressed",
                                                typeof(bool),
                                                typeof(ManipulationThumb),
                                                new FrameworkPropertyMetadata(false, OnIsPressedChanged));

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        static void OnIsPressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ManipulationThumb)d).OnIsPressedChanged(e);
        }

        /// <summary>
        /// Derived thumbs that override this must call the base to keep IsPressedChanged firing.
        /// </summary>
        protected virtual void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            RaiseIsPressedChanged();
        }

        public event EventHandler IsPressedChanged;

        /// <summary>
        /// Sends plain EventArgs; listeners read IsPressed to learn the new state.
        /// </summary>
        protected void RaiseIsPressedChanged()
        {
            if (IsPressedChanged != null)
            {
                IsPressedChanged(this, new EventArgs());
            }
        }
        #endregion

        #region ServicesLocator property

        /// <summary>
        /// Setting this resolves the presentation service and the selection service, and clearing
        /// it detaches from the old selection service; see OnServicesLocatorChanged.
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty =
                                                DependencyProperty.Register("ServicesLocator",
                                                typeof(IIFWServicesLocator),
                                                typeof(ManipulationThumb),
                                                new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ManipulationThumb)d).OnServicesLocatorChanged(e);
        }

        #endregion

        #region AdornedItem property

        /// <summary>
        /// The nearest ancestor of the associated visual control that implements
        /// IIFWContainerControl; drag positions are measured in its coordinate space.
        /// </summary>
        public static readonly DependencyProperty AdornedItemProperty =
                                        DependencyProperty.Register("AdornedItem",
                                        typeof(UIElement),
                                        typeof(ManipulationThumb),
                                        new FrameworkPropertyMetadata(null, OnAdornedItemChanged));

        public UIElement AdornedItem
        {
            get { return (UIElement)GetValue(AdornedItemProperty); }
            set { SetValue(AdornedItemProperty, value); }
        }

        static void OnAdornedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ManipulationThumb)d).OnAdornedItemChanged(e);
        }

        /// <summary>
        /// The old item is unhooked first, so a pending one-shot visibility handler never fires for
        /// an item that is no longer adorned.
        /// </summary>
        protected virtual void OnAdornedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
                (e.OldValue as UIElement).IsVisibleChanged -= OnAdornedItemIsVisibleChanged;
            if (e.NewValue != null)
            {
                // A hidden item defers the adorner update until its first IsVisibleChanged.
                if ((e.NewValue as UIElement).IsVisible)
                {
                    UpdateParentAdornerElement();
                }
                else
                    (e.NewValue as UIElement).IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnAdornedItemIsVisibleChanged);
            }
        }

        /// <summary>
        /// Detaches itself after the first change in either direction; if that change hides the
        /// item, no update happens and nothing waits for a later show.
        /// </summary>
        protected void OnAdornedItemIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (AdornedItem.IsVisible)
                UpdateParentAdornerElement();
            AdornedItem.IsVisibleChanged -= OnAdornedItemIsVisibleChanged;
        }
        #endregion

        #region AssociatedVisualControl property

        /// <summary>
        /// The runtime visual control taken from RuntimeInstanceID; AdornedItem is derived from it.
        /// </summary>
        public static readonly DependencyProperty AssociatedVisualControlProperty =
                                        DependencyProperty.Register("AssociatedVisualControl",
                                        typeof(FrameworkElement),
                                        typeof(ManipulationThumb),
                                        new FrameworkPropertyMetadata(null, OnAssociatedVisualControlChanged));

        public FrameworkElement AssociatedVisualControl
        {
            get { return (FrameworkElement)GetValue(AssociatedVisualControlProperty); }
            set { SetValue(AssociatedVisualControlProperty, value); }
        }

        static void OnAssociatedVisualControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ManipulationThumb)d).OnAssociatedVisualControlChanged(e);
        }

        protected virtual void OnAssociatedVisualControlChanged(DependencyPropertyChangedEventArgs e)
        {
            // Dropping the old control also clears AdornedItem, which unhooks that item's
            // visibility handler.
            if (e.OldValue != null)
            {
                FrameworkElement refFrameworkElement = e.OldValue as FrameworkElement;
                refFrameworkElement.Loaded -= new RoutedEventHandler(OnAssociatedVisualControlLoaded);

                AdornedItem = null;
            }

            if (e.NewValue != null)
            {
                FrameworkElement refFrameworkElement = e.NewValue as FrameworkElement;
                // FindAncestor needs the control in the visual tree, so an unloaded control defers
                // the lookup to its Loaded event.
                if (refFrameworkElement.IsLoaded)
                {
                    AdornedItem = IFWVisualHelper.FindAncestor<IIFWContainerControl>(refFrameworkElement) as UIElement;
                }
                else
                    refFrameworkElement.Loaded += new RoutedEventHandler(OnAssociatedVisualControlLoaded);
            }
        }

        protected void OnAssociatedVisualControlIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (AssociatedVisualControl.IsVisible)
            {
                UpdateParentAdornerElement();
            }

            AssociatedVisualControl.IsVisibleChanged -= OnAssociatedVisualControlIsVisibleChanged;
        }

        #endregion

        #region AdornedItemModel property

        /// <summary>
        /// Registered under the name "VisualModel", so bindings and styles must use that name, not
        /// the field name.
        /// </summary>
        public static readonly DependencyProperty AdornedItemModelProperty =
                                            DependencyProperty.Register("VisualModel",
                                            typeof(CompositeModel),
                                            typeof(ManipulationThumb),
                                            new FrameworkPropertyMetadata(null, OnAdornedItemModelChanged));

        public CompositeModel VisualModel
        {
            get { return (CompositeModel)GetValue(AdornedItemModelProperty); }
            set { SetValue(AdornedItemModelProperty, value); }
        }

        /// <summary>
        /// The new value is read back from the property, so overrides see what GetValue returns.
        /// </summary>
        static void OnAdornedItemModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ManipulationThumb refManipulationThumb = (ManipulationThumb)d;
	        CompositeModel refOldAdornedItemModel = (CompositeModel)(e.OldValue);
            CompositeModel refNewAdornedItemModel = refManipulationThumb.VisualModel;
	        refManipulationThumb.OnVisualModelChanged(refOldAdornedItemModel, refNewAdornedItemModel);
        }
        #endregion

        #region AdornedItemComposite property

        /// <summary>
        /// Registered under the name "DesignComposite"; changes drive selection registration and
        /// lock tracking through OnDesignCompositeChanged.
        /// </summary>
        public static readonly DependencyProperty AdornedItemCompositeProperty =
                                DependencyProperty.Register("DesignComposite",
                                typeof(DesignLocalCompositeVM),
                                typeof(ManipulationThumb),
                                new FrameworkPropertyMetadata(null, OnAdornedItemCompositeChanged));

        /// <summary>
        /// Gets or sets the DesignComposite property. This dependency property 
        /// indicates the design composite being adorned.
        /// </summary>
        [Category("NewManipulationThumb Properties"),
        Description("Gets or sets the DesignComposite property. This dependency property indicates the design composite being adorned.")]
        public DesignLocalCompositeVM DesignComposite
        {
            get { return (DesignLocalCompositeVM)GetValue(AdornedItemCompositeProperty); }
            set { SetValue(AdornedItemCompositeProperty, value); }
        }

        static void OnAdornedItemCompositeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ManipulationThumb refManipulationThumb = (ManipulationThumb)d;
            DesignLocalCompositeVM refOldAdornedItemComposite = (DesignLocalCompositeVM)(e.OldValue);
            DesignLocalCompositeVM refNewAdornedItemComposite = refManipulationThumb.DesignComposite;
	        refManipulationThumb.OnDesignCompositeChanged(refOldAdornedItemComposite, refNewAdornedItemComposite);
        }
        #endregion

        #region RuntimeInstanceID property

        /// <summary>
        /// Typed as object, but the change handler casts non-null values to IFWVisualVM.
        /// </summary>
        public static readonly DependencyProperty RuntimeInstanceIDProperty =
                                                DependencyProperty.Register("RuntimeInstanceID",
                                                typeof(object),
                                                typeof(ManipulationThumb),
                                                new FrameworkPropertyMetadata(null, OnRuntimeInstanceIDChanged));

        public object RuntimeInstanceID
		{
			get { return GetValue(RuntimeInstanceIDProperty); }
			set { SetValue(RuntimeInstanceIDProperty, value); }
		}

		/// <summary>
		/// Forwards to the virtual HandleRuntimeInstanceIDChanged with the old and new ids.
		/// </summary>
		static void OnRuntimeInstanceIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            ManipulationThumb refManipulationThumb = (ManipulationThumb)d;
			object refOldRuntimeInstanceID = e.OldValue;
            object refNewRuntimeInstanceID = refManipulationThumb.RuntimeInstanceID;
			refManipulationThumb.HandleRuntimeInstanceIDChanged(refOldRuntimeInstanceID, refNewRuntimeInstanceID);
		}
        #endregion 

        #endregion 

        #region Public attributes
        /// <summary>
        /// Mirrors the design composite's lock state. OnDesignCompositeChanged copies it, and
        /// OnAdornedItemCompositeIsLockedChanged keeps it current.
        /// </summary>
        public bool IsLocked 
		{
			get { return m_refIsLocked; }
	        set 
			{
				if (m_refIsLocked != value)
				{	
					m_refIsLocked = value;
				}
			}
		}
        #endregion

        #region Private attributes
        /// <summary>
        /// True from the first drag move, or a simulated move, until mouse up or visibility change;
        /// it brackets exactly one undo recording.
        /// </summary>
        private bool m_bIsMoving = false;

        #endregion

        #region Protected attributes
        /// <summary>
        /// Resolved whenever ServicesLocator becomes non-null; UpdateProperty uses it to write
        /// container and visual properties.
        /// </summary>
        protected IPresentationService m_refPresentationService;
        protected UIElement m_refParentAdornedElement;
        protected Hashtable m_refPropertyCache = new Hashtable();
		
        /// <summary>
		/// The thumb keeps track of the previous point. This is
		/// necessary for calculating the delta changes in mouse position.
		/// </summary>
		protected Point m_ptPreviousContactPosition;
		
        /// <summary>
        /// Press position in m_refParentAdornedElement coordinates. It stays fixed during the drag
        /// and is translated into AdornedItem coordinates on each move.
        /// </summary>
        protected Point m_ptFirstContactPosition;

		/// <summary>
		/// The thumb keeps track of the previous point. This is
		/// necessary for calculating the delta changes in mouse position.
		/// </summary>
		protected Point m_ptPreviousContactLocalPosition;

        /// <summary>
        /// The thumb keeps track of the cumulated changes relatively to the size.
        /// </summary>
        protected Point m_ptCumulatedLocalDelta;

        /// <summary>
        /// The thumb keeps track of the cumulated changes while the item is blocked relatively to the screen.
        /// </summary>
        protected Point m_ptCumulatedWhileBlockedDelta;

        #endregion

        #region Protected Attributes
        /// <summary>
        /// Reset on each press; mouse up passes the elapsed time to DragEnded.
        /// </summary>
        protected DateTime m_timDragStart = DateTime.Now;
		protected bool m_bIsInitiallyMoving = false;

        /// <summary>
        /// Indicate if this thumb is Locked
        /// </summary>
        protected bool m_refIsLocked;
        #endregion
        
        #region Internal attributes

        /// <summary>
        /// Thumbs whose design composite is selected, each listed once. It is kept by
        /// RegisterSelectedThumb and UnregisterSelectedThumb.
        /// </summary>
        internal static List<ManipulationThumb> s_lstSelectedNewManipulationThumbs = new List<ManipulationThumb>();
        /// <summary>
        /// Subset of selected thumbs whose VisualModel is in
        /// m_mapConsolidatedSelectedAdornedComposites.
        /// BuildConsolidateSelectedNewManipulationThumbsList replaces it with a new list on each
        /// rebuild.
        /// </summary>
        internal static List<ManipulationThumb> s_lstConsolidatedSelectedNewManipulationThumbs = new List<ManipulationThumb>();
        /// <summary>
        /// Counts how many selected thumbs adorn each composite; a key is removed when its count
        /// falls from 1.
        /// </summary>
        internal static Dictionary<CompositeModel, int> m_mapSelectedAdornedCompositeToThumbs = new Dictionary<CompositeModel, int>();
        /// <summary>
        /// Selected composites that are not tree descendants of another selected composite; only
        /// the keys matter, the values are always true.
        /// </summary>
        internal static Dictionary<CompositeModel, bool> m_mapConsolidatedSelectedAdornedComposites = new Dictionary<CompositeModel, bool>();
        /// <summary>
        /// Filters the consolidated list by runtime type into a new list, so callers can iterate it
        /// while the registry is rebuilt.
        /// </summary>
        internal static List<T> GetSelectedNewManipulationThumbs<T>() where T : ManipulationThumb
        {
            List<T> lstSelectedNewManipulationThumbs
                        = s_lstConsolidatedSelectedNewManipulationThumbs
                                .Where(item => item is T)
                                .Select(item => item as T)
                                .ToList();

            return lstSelectedNewManipulationThumbs;
        }
        #endregion

        #region Events Handling
        /// <summary>
        /// Wires the pointer and lifecycle handlers. Left-button handlers are used for the drag,
        /// and the preview handler runs first to request selection.
        /// </summary>
        protected ManipulationThumb()
        {
            Loaded += new RoutedEventHandler(OnLoaded);
            PreviewMouseDown += new MouseButtonEventHandler(OnPreviewMouseDown);
            MouseDoubleClick += new MouseButtonEventHandler(OnMouseDoubleClick);
            MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseDownEvent);
            MouseMove += new MouseEventHandler(OnMouseMoveEvent);
            MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseUpEvent);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnThumbIsVisibleChanged);
        }

        /// <summary>
        /// When the thumb is hidden mid-press, clearing IsPressed makes later mouse moves return
        /// early, and an undo recording started by the move is stopped here. The matching mouse
        /// up no longer calls DragEnded.
        /// </summary>
        protected virtual void OnThumbIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IsPressed = false;

            // m_bIsMoving is only set once a move occurs, so a press without motion has no
            // recording to stop.
            if (m_bIsMoving == true)
            {
                UndoHelper.TryStopActionRecording(ServicesLocator);
                m_bIsMoving = false;
            }
        }
        /// <summary>
        /// Keeps IsLocked in step with the composite after the initial copy in
        /// OnDesignCompositeChanged.
        /// </summary>
        protected void OnAdornedItemCompositeIsLockedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            IsLocked = args.NewValue;
        }
        protected void OnAdornedItemCompositeIsSelectedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Unregistering uses the current VisualModel as the counter key, so it should match
            // the model the thumb was registered under.
            if (args.OldValue)
                UnregisterSelectedThumb(this, VisualModel);
            if (args.NewValue)
                RegisterSelectedThumb(this);
            // Rebuilt after every change so the consolidated thumb list reflects both the new
            // selection and any change to the consolidated composites.
            BuildConsolidateSelectedNewManipulationThumbsList();
        }
        protected void OnSelectedSequenceOrSpaceChanged(object sender, SelectionEventArgs e)
        {
            // Losing the selected sequence or space clears ServicesLocator, which detaches this
            // handler from that locator's selection service.
            if (e.NewValue == null)
            {
                ServicesLocator = null;
            }
        }
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Preview events fire before MouseLeftButtonDown, so selection is requested before the
        /// drag starts; nothing is requested while the manipulator is editing content.
        /// </summary>
        protected void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            VisualManipulator refVisualManipulator = DataContext as VisualManipulator;

            if (refVisualManipulator != null && !refVisualManipulator.IsEditingContent)
            {
                refVisualManipulator.RaiseSelectionRequested();
            }
        }

        /// <summary>
        /// Assumes any non-null DesignComposite is a DesignLocalVisualVM; the event is marked
        /// handled only when that call returns true.
        /// </summary>
        protected void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DesignComposite != null)
            {
                e.Handled = (this.DesignComposite as DesignLocalVisualVM).HandleDoubleClickedOnScene();
            }
        }
        /// <summary>
        /// The event is marked handled even when no drag can start, for example when
        /// m_refParentAdornedElement is still null.
        /// </summary>
        protected virtual void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            if (AdornedItem != null && m_refParentAdornedElement != null)
            {
                // Resets the running total, so DragEnded reports only this drag's motion.
                m_ptCumulatedLocalDelta = new Point(0, 0);
                m_ptPreviousContactPosition = e.GetPosition(m_refParentAdornedElement);
                m_ptPreviousContactLocalPosition = m_refParentAdornedElement.TranslatePoint(m_ptPreviousContactPosition, AdornedItem);
                m_ptFirstContactPosition = m_ptPreviousContactPosition;

                // Capture keeps mouse moves and the button release coming to this thumb after the
                // pointer leaves it.
                Mouse.Capture(this);
                IsPressed = true;

                m_timDragStart = DateTime.Now;
            }
        }
        protected virtual void OnMouseMoveEvent(object sender, MouseEventArgs e)
        {
            // Moves without a press, or after the thumb was hidden mid-press, are ignored.
            if (!IsPressed)
                return;

            // Cleared on every move and set to the No cursor again only while the pointer is
            // outside the viewport.
            Mouse.OverrideCursor = null;
            e.Handled = true;

            if (AdornedItem != null && m_refParentAdornedElement != null)
            {
                // Converts to screen coordinates, so the viewport corners are compared as screen
                // points.
                Point refPosition = this.PointToScreen(Mouse.GetPosition(this));
                bool bXOutOfRange = false, bYOutOfRange = false;
                VisualManipulator refVisualManipulator = DataContext as VisualManipulator;
                if (refVisualManipulator != null && refVisualManipulator.Viewport != null)
                {
                    Point upperLeftCorner = refVisualManipulator.Viewport.UpperLeftCorner;
                    Point rebottomRightCorner = refVisualManipulator.Viewport.BottomRightCorner;

                    // When both corners share the same X, the viewport has no width and the
                    // horizontal check is skipped; the same applies to Y below.
                    if (upperLeftCorner.X != rebottomRightCorner.X)
                    {
                        if (refPosition.X < upperLeftCorner.X || refPosition.X > rebottomRightCorner.X)
                        {
                            bXOutOfRange = true;
                            Mouse.OverrideCursor = Cursors.No;
                        }
                    }
                    if (upperLeftCorner.Y != rebottomRightCorner.Y)
                    {
                        if (refPosition.Y < upperLeftCorner.Y || refPosition.Y > rebottomRightCorner.Y)
                        {
                            bYOutOfRange = true;
                            Mouse.OverrideCursor = Cursors.No;
                        }
                    }
                }

                //Trick to handle palette drop
                if (m_bIsMoving == false)
                {
                    // Starts a single undo recording on the first real move, so a simple click
                    // records nothing.
                    m_bIsMoving = true;
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Moving element");
                }

                var ptCurrentPosition = e.GetPosition(m_refParentAdornedElement);
                // Delta since the last handled move, in parent coordinates. For example, previous
                // (10,10) and current (15,12) give (5,2).
                Point ptDelta = new Point(ptCurrentPosition.X - m_ptPreviousContactPosition.X, e.GetPosition(m_refParentAdornedElement).Y - m_ptPreviousContactPosition.Y);

                // The fixed press point is re-expressed in AdornedItem space. Once the item has
                // moved, this point shifts, and the mouse position in that space minus it gives a
                // local delta from the start.
                var ptCurrentLocalPosition = m_refParentAdornedElement.TranslatePoint(m_ptFirstContactPosition, AdornedItem);

                // Both axes out of range: returns before the previous position is updated, so the
                // next handled move's delta covers the whole stretch spent outside.
                if (bXOutOfRange && bYOutOfRange)
                    return;
                else if (bXOutOfRange && (bYOutOfRange == false))
                {
                    // X blocked: the local X is the running total X, and only Y is measured.
                    var ptLocalDeltaPoint = new Point(m_ptCumulatedLocalDelta.X, e.GetPosition(AdornedItem).Y - ptCurrentLocalPosition.Y);

                    m_ptCumulatedLocalDelta.X += 0;
                    // Movement stored while Y was blocked is applied here, then cleared.
                    m_ptCumulatedLocalDelta.Y += ptDelta.Y + m_ptCumulatedWhileBlockedDelta.Y;

                    m_ptCumulatedWhileBlockedDelta.Y = 0;
                    // The horizontal motion is kept in the blocked total so it can be added back
                    // once X is in range again.
                    m_ptCumulatedWhileBlockedDelta.X += ptDelta.X;

                    // With the earlier numbers (5,2), ManageDrag receives (0,2) and 5 is held in
                    // the blocked X total.
                    ManageDrag(new Point(0, ptDelta.Y), ptLocalDeltaPoint);
                }
                else if ((bXOutOfRange == false) && bYOutOfRange)
                {
                    var ptLocalPosition = e.GetPosition(AdornedItem);
                    // Y blocked: mirror of the X case, with Y taken from the running total.
                    var ptLocalDeltaPoint = new Point(ptLocalPosition.X - ptCurrentLocalPosition.X, m_ptCumulatedLocalDelta.Y);

                    m_ptCumulatedLocalDelta.X += ptDelta.X + m_ptCumulatedWhileBlockedDelta.X;
                    m_ptCumulatedLocalDelta.Y += 0;

                    m_ptCumulatedWhileBlockedDelta.X = 0;
                    m_ptCumulatedWhileBlockedDelta.Y += ptDelta.Y;

                    ManageDrag(new Point(ptDelta.X, 0), ptLocalDeltaPoint);
                }
                else
                {
                    var ptLocalPosition = e.GetPosition(AdornedItem);
                    var ptLocalDeltaPoint = new Point(ptLocalPosition.X - ptCurrentLocalPosition.X, e.GetPosition(AdornedItem).Y - ptCurrentLocalPosition.Y);

                    // Both axes in range: blocked motion from earlier moves is added to the total,
                    // then cleared. With a held X of 5 and a delta of (3,1), the total X grows by
                    // 8.
                    m_ptCumulatedLocalDelta.X += ptDelta.X + m_ptCumulatedWhileBlockedDelta.X;
                    m_ptCumulatedLocalDelta.Y += ptDelta.Y + m_ptCumulatedWhileBlockedDelta.Y;

                    m_ptCumulatedWhileBlockedDelta.X = 0;
                    m_ptCumulatedWhileBlockedDelta.Y = 0;

                    ManageDrag(ptDelta, ptLocalDeltaPoint);
                }

                // Becomes the base for the next delta; this is skipped when both axes were out of
                // range.
                m_ptPreviousContactPosition = e.GetPosition(m_refParentAdornedElement);
                m_ptPreviousContactLocalPosition = e.GetPosition(this);

                // Capture is taken again on every move, in case another element took it.
                e.MouseDevice.Capture(this);
            }
        }
        protected virtual void OnMouseUpEvent(object sender, MouseButtonEventArgs e)
        {
            //Deal with blocked mouse delta 
            Mouse.OverrideCursor = null;
            // Blocked motion must not carry over into the next drag.
            m_ptCumulatedWhileBlockedDelta.X = 0;
            m_ptCumulatedWhileBlockedDelta.Y = 0;

            // Feedback and guidance are hidden on any left button up, even one that did not end a
            // drag.
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IVisualConfigurationService>())
            {
                this.ServicesLocator.Resolve<IVisualConfigurationService>().MaskAllItemsFeedback();
                this.ServicesLocator.Resolve<IVisualConfigurationService>().MaskEditedManagerGuidance();
            }


            e.Handled = true;
            // Only a press accepted by this thumb ends a drag; releasing capture lets other
            // elements get mouse input again.
            if (IsPressed)
            {
                IsPressed = false;
                Mouse.Capture(null);

                // Stops the undo recording before DragEnded, so work done in DragEnded is outside
                // that recording.
                if (m_bIsMoving == true)
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                    m_bIsMoving = false;
                }

                // The total delta comes from parent-space deltas plus released blocked motion, not
                // from local positions.
                DragEnded(DateTime.Now - m_timDragStart, m_ptCumulatedLocalDelta);
            }
        }
        /// <summary>
        /// Called once per handled move. deltaPoint is the step since the last move in parent
        /// coordinates, with a blocked axis set to 0; localDeltaPoint is measured in AdornedItem
        /// coordinates.
        /// </summary>
        protected virtual void ManageDrag(Point deltaPoint, Point localDeltaPoint)
        {

        }
        /// <summary>
        /// Called on mouse up after a press, with the press duration and the cumulated delta; it is
        /// not called if visibility changes first.
        /// </summary>
        protected virtual void DragEnded(System.TimeSpan timDragTime, Point ptTotalDelta)
        {


        }
        protected virtual void ManageKeyDown(System.Windows.Input.KeyEventArgs refEvent)
        {

        }
        protected virtual void OnServicesLocatorChanged(DependencyPropertyChangedEventArgs e)
        {
            // The old locator's selection service is unhooked before the new one is used, so only
            // one locator can clear this thumb.
            if (e.OldValue != null)
                (e.OldValue as IIFWServicesLocator).Resolve<ISelectionService>().SelectedSequenceOrSpaceChanged -= OnSelectedSequenceOrSpaceChanged;
            if (e.NewValue != null)
            {
                // Read through the property, which already holds the new value when this callback
                // runs.
                m_refPresentationService = ServicesLocator.Resolve<IPresentationService>();
                (e.NewValue as IIFWServicesLocator).Resolve<ISelectionService>().SelectedSequenceOrSpaceChanged += OnSelectedSequenceOrSpaceChanged;
            }
        }
        /// <summary>
        /// Empty hook run after VisualModel changes; derived thumbs override it.
        /// </summary>
        protected virtual void OnVisualModelChanged(CompositeModel refOldAdornedItemModel, CompositeModel refNewAdornedItemModel)
        {

        }
        protected virtual void OnDesignCompositeChanged(DesignLocalCompositeVM refOldAdornedItemComposite, DesignLocalCompositeVM refNewAdornedItemComposite)
        {
            if (refOldAdornedItemComposite != null)
            {
                // Removes the thumb from the selection registry under the old composite's model
                // before the composite is unhooked.
                if (s_lstSelectedNewManipulationThumbs.Contains(this))
                {
                    UnregisterSelectedThumb(this, refOldAdornedItemComposite.Model);
                    BuildConsolidateSelectedNewManipulationThumbsList();
                }

                refOldAdornedItemComposite.IsSelectedChanged -= OnAdornedItemCompositeIsSelectedChanged;
                refOldAdornedItemComposite.IsLockedChanged -= OnAdornedItemCompositeIsLockedChanged;

                // Releases the reference this thumb took on the composite under the tag "MaT_AIC";
                // it pairs with AddReference below.
                refOldAdornedItemComposite.RemoveReference("MaT_AIC");
            }

            if (refNewAdornedItemComposite != null)
            {
                refNewAdornedItemComposite.AddReference("MaT_AIC");

                refNewAdornedItemComposite.IsSelectedChanged += OnAdornedItemCompositeIsSelectedChanged;
                refNewAdornedItemComposite.IsLockedChanged += OnAdornedItemCompositeIsLockedChanged;

                // Copies the lock state once, because IsLockedChanged only reports later changes.
                IsLocked = refNewAdornedItemComposite.IsLocked;

                // An already selected composite raises no IsSelectedChanged, so it is registered
                // here directly.
                if (refNewAdornedItemComposite.IsSelected)
                {
                    RegisterSelectedThumb(this);
                    BuildConsolidateSelectedNewManipulationThumbsList();
                }
            }
        }
        protected virtual void HandleRuntimeInstanceIDChanged(object refOldRuntimeInstanceID, object refNewRuntimeInstanceID)
        {
            // Clearing AssociatedVisualControl and AdornedItem first unhooks their Loaded and
            // visibility handlers from the old control.
            if (refOldRuntimeInstanceID != null)
            {
                AssociatedVisualControl = null;
                AdornedItem = null;
                (refOldRuntimeInstanceID as IFWVisualVM).VisualControlChanged -= OnVisualControlChanged;
            }

            if (refNewRuntimeInstanceID != null)
            {
                // Setting the control starts the AdornedItem lookup. VisualControlChanged then
                // keeps the control current when the runtime instance swaps it.
                AssociatedVisualControl = (refNewRuntimeInstanceID as IFWVisualVM).VisualControl as FrameworkElement;
                (refNewRuntimeInstanceID as IFWVisualVM).VisualControlChanged += OnVisualControlChanged;
            }
        }
        /// <summary>
        /// One-shot handler: it detaches itself, then finds the container ancestor now that the
        /// control is in the visual tree.
        /// </summary>
        protected void OnAssociatedVisualControlLoaded(object sender, RoutedEventArgs e)
        {
            AssociatedVisualControl.Loaded -= OnAssociatedVisualControlLoaded;

            AdornedItem = IFWVisualHelper.FindAncestor<IIFWContainerControl>(AssociatedVisualControl) as UIElement;
        }
        protected void OnVisualControlChanged(object sender, IFWPropertyChangedEventArgs<IIFWVisualControl> args)
        {
            // The new control goes through the property so the old one is unhooked and AdornedItem
            // is found again.
            AssociatedVisualControl = args.NewValue as FrameworkElement;
        }
        /// <summary>
        /// Empty hook called by NotifyShortcut when the manipulator is selected.
        /// </summary>
        protected virtual void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {

        }
        #endregion

        #region Protected helper methods
        /// <summary>
        /// Handle logic to check if property updatable, update it if possible 
        /// 
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <param name="value">Property value</param>
		/// <param name="bUndoable">Does we want to support undo/redo ?</param>
		/// <param name="bCheckIfWeCanUpdateProperty">Do we want to check with databinding if we can directly operate a modification on this property</param>
		protected void UpdateProperty(string propertyName, string value, bool bUndoable, bool bCheckIfWeCanUpdateProperty = false)
        {
            // When the check is requested, a property whose design value is a binding is left
            // unchanged.
            if (bCheckIfWeCanUpdateProperty == true && IsBoundProperty(propertyName))
                return;

            // Does nothing unless VisualModel is a VisualModel; m_refPresentationService must
            // already be resolved.
            VisualModel refModel = VisualModel as VisualModel;
            if (refModel != null)
            {
                // Initial size goes to the visual; every other name goes to the container.
                if (propertyName == "InitialWidth"
                    || propertyName == "InitialHeight")
                {
                    m_refPresentationService.SetVisualProperty(refModel, propertyName, value, bUndoable);
                }
                else
                    m_refPresentationService.SetContainerProperty(refModel, propertyName, value, bUndoable);
            }
        }
        /// <summary>
        /// Check if propertyName is bound in Design Composite Properties
        /// </summary>
        /// <param name="propertyName"></param>
        protected bool IsBoundProperty(string propertyName)
        {
            // Returns false when there is no design composite or it has no property of that name.
            if (DesignComposite != null)
            {
                var refDesignPropertyVM = DesignComposite.GetProperty(propertyName);
                if (refDesignPropertyVM != null)
                {
                    // Holds a "MaT_Pr" reference only for the duration of the check.
                    refDesignPropertyVM.AddReference("MaT_Pr");
                    bool bRetVal = IsBoundProperty(refDesignPropertyVM);
                    refDesignPropertyVM.RemoveReference("MaT_Pr");
                    return bRetVal;
                }
            }
            return false;
        }
        /// <summary>
        /// Check if the property is bound in Design Composite Properties
        /// </summary>
        /// <param name="refDesignPropertyVM"></param>
        protected bool IsBoundProperty(DesignPropertyVM refDesignPropertyVM)
        {
            if (refDesignPropertyVM == null)
                return false;

            // Only a DesignBindingValueVM counts as bound; null values and other kinds do not.
            return refDesignPropertyVM.Value is DesignBindingValueVM;
        }

        /// <summary>
        /// Determine if this is has for Horizontal and Vertical Alignment Left Top or Right Bottom
        /// </summary>
        /// <returns></returns>
        protected bool IsAngleThumb()
        {
            // True only for corners: Left or Right together with Top or Bottom. Stretch or Center
            // on either axis returns false.
            return (HorizontalAlignment == HorizontalAlignment.Left || HorizontalAlignment == HorizontalAlignment.Right) &&
                        (VerticalAlignment == VerticalAlignment.Top || VerticalAlignment == VerticalAlignment.Bottom);
        }

        /// <summary>
        /// Starts a drag from the current mouse position without a real button press, for selected
        /// move thumbs only.
        /// </summary>
        protected void SimulateMouseDownAndMoveItem()
        {
            List<MoveManipulationThumb> lstLocalSelectedNewManipulationThumbs = GetSelectedNewManipulationThumbs<MoveManipulationThumb>();

            // Uses the consolidated list, so a thumb whose composite has a selected ancestor is
            // not started.
            if (lstLocalSelectedNewManipulationThumbs.Contains(this))
            {
                // Starts the undo recording at once, because no mouse move is needed to reach this
                // point.
                if (m_bIsMoving == false)
                {
                    m_bIsMoving = true;
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Moving element");
                }

                if (AdornedItem != null && m_refParentAdornedElement != null)
                {
                    // Same setup as OnMouseDownEvent, but it reads the position from Mouse because
                    // there is no event.
                    m_ptCumulatedLocalDelta = new Point(0, 0);
                    m_ptPreviousContactPosition = Mouse.GetPosition(m_refParentAdornedElement);
                    m_ptPreviousContactLocalPosition = m_refParentAdornedElement.TranslatePoint(m_ptPreviousContactPosition, AdornedItem);
                    m_ptFirstContactPosition = m_ptPreviousContactPosition;

                    Mouse.Capture(this);
                    IsPressed = true;

                    m_timDragStart = DateTime.Now;
                }

                // Every consolidated selected move thumb, this one included, prepares to move.
                foreach (var refMoveManipulationThumb in lstLocalSelectedNewManipulationThumbs)
                {
                    refMoveManipulationThumb.InitializeMove();
                }

                // Focus is taken after setup, presumably so key input reaches this thumb.
                this.Focus();
            }
        }

        /// <summary>
        /// A new list replaces the old one, so lists already returned to callers are not changed.
        /// </summary>
        protected static void BuildConsolidateSelectedNewManipulationThumbsList()
        {
            s_lstConsolidatedSelectedNewManipulationThumbs = new List<ManipulationThumb>();
            foreach (var refManipulationThumb in s_lstSelectedNewManipulationThumbs)
            {
                // Keeps a thumb only when its model is a consolidated composite.
                if (m_mapConsolidatedSelectedAdornedComposites.ContainsKey(refManipulationThumb.VisualModel))
                    s_lstConsolidatedSelectedNewManipulationThumbs.Add(refManipulationThumb);
            }
        }
        protected static void BuildConsolidateSelectedCompositesList()
        {
            // Rebuilt from scratch on each change. This is quadratic in the number of selected
            // composites.
            m_mapConsolidatedSelectedAdornedComposites = new Dictionary<CompositeModel, bool>();
            List<CompositeModel> lstSelectedAdornedComposites = m_mapSelectedAdornedCompositeToThumbs.Keys.ToList();
            bool bItemFound;
            foreach (CompositeModel refComposite in lstSelectedAdornedComposites)
            {
                bItemFound = false;
                foreach (CompositeModel refComposite2 in lstSelectedAdornedComposites)
                {
                    // Drops a composite when it descends from another selected one. If A and its
                    // child B are selected, only A remains; if A and C are unrelated, both remain.
                    if (refComposite != refComposite2 && refComposite.IsTreeDescendantOf(refComposite2))
                    {
                        bItemFound = true;
                        break;
                    }
                }
                if (bItemFound == false)
                    m_mapConsolidatedSelectedAdornedComposites[refComposite] = true;
            }
        }

        private static void RegisterSelectedThumb(ManipulationThumb refThumb)
        {
            // A thumb already registered is ignored, so its counter is never raised twice.
            if (!s_lstSelectedNewManipulationThumbs.Contains(refThumb))
            {
                s_lstSelectedNewManipulationThumbs.Add(refThumb);
                // The consolidation is rebuilt only when a composite enters the map; extra thumbs
                // on the same composite only raise its count.
                if (m_mapSelectedAdornedCompositeToThumbs.ContainsKey(refThumb.VisualModel) == false)
                {
                    m_mapSelectedAdornedCompositeToThumbs[refThumb.VisualModel] = 0;
                    BuildConsolidateSelectedCompositesList();
                }
                // After this, the count equals the number of registered thumbs for that composite;
                // the first thumb gives 1.
                int iNumAssociatedManipulationThumbs = m_mapSelectedAdornedCompositeToThumbs[refThumb.VisualModel];
                m_mapSelectedAdornedCompositeToThumbs[refThumb.VisualModel] = iNumAssociatedManipulationThumbs + 1;
            }
        }


        /// <summary>
        /// The composite is passed in, so callers can unregister under a model that VisualModel no
        /// longer holds.
        /// </summary>
        private static void UnregisterSelectedThumb(ManipulationThumb refThumb, CompositeModel refAdornedComposite)
        {
            if (s_lstSelectedNewManipulationThumbs.Contains(refThumb))
            {
                s_lstSelectedNewManipulationThumbs.Remove(refThumb);

                // The last thumb for a composite removes its key and rebuilds the consolidation;
                // otherwise only the count drops.
                int iNumAssociatedManipulationThumbs = m_mapSelectedAdornedCompositeToThumbs[refAdornedComposite];
                if (iNumAssociatedManipulationThumbs == 1)
                {
                    m_mapSelectedAdornedCompositeToThumbs.Remove(refAdornedComposite);
                    BuildConsolidateSelectedCompositesList();
                }
                else
                {
                    m_mapSelectedAdornedCompositeToThumbs[refAdornedComposite] = iNumAssociatedManipulationThumbs - 1;
                }
            }
        }
        #endregion
        #region IKeyShortcutClient Members

        /// <summary>
        /// Always returns true. The key goes to HandleKeyPressed only when the DataContext
        /// manipulator is selected.
        /// </summary>
        public bool NotifyShortcut(Key refKey, ModifierKeys refModifier)
        {
            var refVisualManipulator = DataContext as VisualManipulator;
            if (refVisualManipulator.IsSelected)
                HandleKeyPressed(refKey, refModifier);

            return true;
        }

        #endregion

		#region IDisposable Members

        /// <summary>
        /// Detaches handlers and clears every property, which in turn unhooks the services,
        /// composite, runtime instance and visual control.
        /// </summary>
        public virtual void Dispose()
        {
            Loaded -= new RoutedEventHandler(OnLoaded);
            PreviewMouseDown -= new MouseButtonEventHandler(OnPreviewMouseDown);
            MouseDown -= new MouseButtonEventHandler(OnMouseDownEvent);
            MouseMove -= new MouseEventHandler(OnMouseMoveEvent);
            MouseUp -= new MouseButtonEventHandler(OnMouseUpEvent);
            IsVisibleChanged -= new DependencyPropertyChangedEventHandler(OnThumbIsVisibleChanged);
            
			m_refPropertyCache.Clear();
            m_refPropertyCache = null;
            // Clearing DesignComposite unregisters a selected thumb and releases its "MaT_AIC"
            // reference.
            DesignComposite = null;
            RuntimeInstanceID = null;
            // Cleared after DesignComposite and RuntimeInstanceID, whose handlers do not need the
            // locator.
            ServicesLocator = null;

            AssociatedVisualControl = null;
            AdornedItem = null;
            VisualModel = null;
        }

        #endregion
		
	}
    #endregion
}
