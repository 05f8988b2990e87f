/*
 * Drives a looping flip slideshow that shows one item at a time. A 3D transition presenter from
 * the template displays the items that a collection view model realizes, while the view model
 * holds a 1-based selected index. With more than four items, only a window of three realized items
 * is kept (previous, current, next); the presenter rests on its middle slot, and each step shifts
 * FirstRealizedItemIndex by one with wrap-around. With four or fewer items, every item is realized
 * and the presenter index follows the selection. Next and Previous add to a pending step counter
 * that the presenter's transition-ended events drain, so steps requested during an animation run
 * one after another; a user-action flag keeps the control's own selection writes from scrolling
 * again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using SellaNex.Helpers;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerControls;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Controls.ItemsCollections;
using SellaNex.MVVM.ViewModel;
using SellaNex.Styles.Strato.Controls;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Controls;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// Represents a Flip SlideShow style Collection View Control.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWFlipSlideShowCollectionViewVM))]
    [TemplatePart(Name = "PART_ScrollIndicatorContainer", Type = typeof(Panel))]
    [TemplatePart(Name = "PART_List", Type = typeof(IFWTransition3DPresenter))]
    [TemplatePart(Name = "PART_Background", Type = typeof(IFWStratoFrame))]
    public class IFWFlipSlideShowCollectionViewControl : IFWAbstractFocusCollectionViewControl<IFWFlipSlideShowCollectionViewVM>
    {
        #region Data Members

        /// <summary>
        /// True while this control itself moves the selection (GoNext, GoPrevious, ScrollTo). While
        /// it is true, view-model SelectedIndexChanged does not call ScrollTo, and the next
        /// presenter selection change may raise the scrolled and moved events.
        /// OnPARTListSelectionChanged resets it to false.
        /// </summary>
        protected bool m_bUserActionEnabled;

        /// <summary>
        /// Last presenter SelectedIndex that was not -1. It stays -1 until the presenter first
        /// reports a selection, which blocks the scroll events, and it is written back whenever the
        /// presenter reports no selection.
        /// </summary>
        protected int m_refOldSelectedIndex = -1;

        #endregion
        #region Private Data Members

        /// <summary>
        /// Signed count of queued steps: positive means forward, negative means backward, zero
        /// means idle. Next and Previous add or subtract ScrollBy, and each transition end moves it
        /// one step toward zero.
        /// </summary>
        private int m_refPendingScroll = 0;

        /// <summary>
        /// Nested collection of the slide being left. Its CanUpdateRealizedItems is switched off
        /// during a transition and restored by ResetCollectionVMItems.
        /// </summary>
        protected IFWCollectionVM m_refCurrentCollectionVMItem;

        /// <summary>
        /// Nested collection of the incoming slide, which is forced to realize its items while the
        /// transition runs.
        /// </summary>
        protected IFWCollectionVM m_refFutureCollectionVMItem;

        #endregion
        #region Class Services

        /// <summary>
        /// Resolved only when the locator offers the service, and read only for its design-mode
        /// flag.
        /// </summary>
        protected IIFWRuntimeService m_runtimeService;

        #endregion
        #region Template Parts

        /// <summary>
        /// PART_List seen as the 3D transition presenter. It is null when the part is missing or of
        /// another type, and every use checks for that.
        /// </summary>
        protected IFWTransition3DPresenter m_refPARTTransition3DPresenter;

        protected IFWStratoFrame m_refPARTBackground;

        protected Panel m_refPARTScrollIndicatorContainer;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value telling wether this collection is supposed to allow looping
        /// when scrolling.
        /// </summary>
        public override bool IsLoop
        {
            get
            {
                // Always true: moving past the last item wraps to the first and back, which
                // GoNext, GoPrevious and UpdateCollectionVMItems rely on.
                return true;
            }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of IFWFlipSlideShowCollectionViewControl.
        /// </summary>
        public IFWFlipSlideShowCollectionViewControl()
            :
            base()
        {
        }
        
        static IFWFlipSlideShowCollectionViewControl()
        {
            // Makes the control use the default style keyed by its own type instead of the base
            // class's; the PART_ template parts come from that style's template.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWFlipSlideShowCollectionViewControl),
                new System.Windows.FrameworkPropertyMetadata(typeof(IFWFlipSlideShowCollectionViewControl)));
        }
        #endregion

        #region Visual Inheritance and Misc Processing

        protected override void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            base.OnIsVisibleChanged(sender, e);

            // Scrolls only once the control is visible, loaded, bound and has a collection.
            // OnLoaded and InitializeTemplatePartsFromAssetViewVM repeat the same test, so
            // whichever condition is met last performs the sync.
            if (IsVisible && IsLoaded && TypedInterface != null && Collection != null)
            {
                this.ScrollTo(TypedInterface.SelectedIndex);
            }
        }

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);

            if (IsVisible && IsLoaded && TypedInterface != null && Collection != null)
            {
                this.ScrollTo(TypedInterface.SelectedIndex);
            }
        }

        protected override void InitializeCollectionVirtualizationProperties()
        {
            if (Collection != null)
            {
                // The selection is 1-based, so selected-1 is the 0-based current item and the
                // window starts one before it. Example: selected 5 gives current 4 and first
                // realized 3, with three items realized. For selected 1 the start is -1, the same
                // value GoNext produces when it wraps from the last item to the first.
                int nSelectedRealizedIndex = TypedInterface.SelectedIndex - 1;
                Collection.FirstRealizedItemIndex = nSelectedRealizedIndex - 1;
                Collection.MaxRealizedItemsCount = 3;
                Collection.HasBeenInitializedByView = true;
            }
        }

        protected override void InitializeInternalPanel()
        {
            // We don't need that here !
            // (There is no internal panel as we don't use an ItemsControl)
        }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWFlipSlideShowCollectionViewVM refAssetViewVM)
        {
            base.InitializeTemplatePartsFromAssetViewVM(refAssetViewVM);

            if (IsVisible && IsLoaded && TypedInterface != null && Collection != null)
            {
                this.ScrollTo(TypedInterface.SelectedIndex);
            }
        }

        /// <summary>
        /// Overridden with an empty body, so the base behaviour does not run for this control.
        /// </summary>
        protected override void UpdateCaptureThiefProperties()
        {
        }

        protected override void OnCollectionChanged(IFWCollectionVM refOldValue, IFWCollectionVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Moving the ItemsChanged handler from the old collection to the new one means
                // only the current collection can rebuild the window through
                // OnCollectionItemsChanged.
                refOldValue.ItemsChanged -= OnCollectionItemsChanged;
            }

            base.OnCollectionChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.ItemsChanged += OnCollectionItemsChanged;
            }
        }

        protected override void UnbindFromCollectionViewEvents(IFWCollectionViewVM refCollectionViewVM)
        {
            base.UnbindFromCollectionViewEvents(refCollectionViewVM);

            // Only focus view models expose SelectedIndexChanged; other view model types get only
            // the base bindings.
            IFWAbstractFocusCollectionViewVM refFocusCollectionViewVM = refCollectionViewVM as IFWAbstractFocusCollectionViewVM;

            if (refFocusCollectionViewVM == null)
            {
                return;
            }

            refFocusCollectionViewVM.SelectedIndexChanged -= OnCollectionSelectedIndexChanged;
        }

        protected override void BindToCollectionViewEvents(IFWCollectionViewVM refCollectionViewVM)
        {
            base.BindToCollectionViewEvents(refCollectionViewVM);

            IFWAbstractFocusCollectionViewVM refFocusCollectionViewVM = refCollectionViewVM as IFWAbstractFocusCollectionViewVM;

            if (refFocusCollectionViewVM == null)
            {
                return;
            }

            refFocusCollectionViewVM.SelectedIndexChanged += new IFWPropertyChangedEventHandler<int>(OnCollectionSelectedIndexChanged);
        }

        protected virtual void OnCollectionSelectedIndexChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            // Selection changes made by this control's own navigation are already on screen, so
            // only changes coming from elsewhere scroll the presenter.
            if (!m_bUserActionEnabled)
            {
                this.ScrollTo(args.NewValue);
            }
        }

        protected override void UnbindFromTemplateParts()
        {
            base.UnbindFromTemplateParts();

            // Call UnbindFromTemplateParts on all your template parts references
            // here...

            if (m_refPARTTransition3DPresenter != null)
            {
                // Loaded is removed here as well, because it stays attached when the presenter
                // never loaded after BindToTemplateParts.
                m_refPARTTransition3DPresenter.Loaded -= OnPARTTransition3DPresenterLoaded;
                m_refPARTTransition3DPresenter.NextTransitionEnded -=
                    OnPARTTransition3DPresenterNextTransitionEnded;
                m_refPARTTransition3DPresenter.PreviousTransitionEnded -=
                    OnPARTTransition3DPresenterPreviousTransitionEnded;
            }
        }

        protected override void GetTemplateParts()
        {
            base.GetTemplateParts();

            // Reuses the PART_List reference the base already fetched; the as-cast gives null if
            // that part is not a transition presenter.
            m_refPARTTransition3DPresenter = m_refPARTList as IFWTransition3DPresenter;

            // Direct casts: a missing part yields null, but a part of another type throws
            // InvalidCastException.
            m_refPARTScrollIndicatorContainer =
                (Panel)this.GetTemplateChild("PART_ScrollIndicatorContainer");

            m_refPARTBackground = (IFWStratoFrame)this.GetTemplateChild("PART_Background");
        }

        protected override void ClearTemplateParts()
        {
            if (m_refPARTTransition3DPresenter != null)
            {
                // Style and items source are detached before the reference is dropped, so the old
                // presenter no longer shows this control's items.
                m_refPARTTransition3DPresenter.ItemContainerStyle = null;
                m_refPARTTransition3DPresenter.ItemsSource = null;
                m_refPARTTransition3DPresenter = null;
            }

            // Call ClearTemplateParts on all your template parts references
            // here...
            m_refPARTBackground = null;
            m_refPARTScrollIndicatorContainer = null;

            base.ClearTemplateParts();
        }

        protected override void BindToTemplateParts()
        {
            base.BindToTemplateParts();

            // Call BindToTemplateParts on all your template parts references
            // here...
            Background = Brushes.Transparent;
            
            if (m_refPARTTransition3DPresenter != null)
            {
                m_refPARTTransition3DPresenter.NextTransitionEnded +=
                    OnPARTTransition3DPresenterNextTransitionEnded;
                m_refPARTTransition3DPresenter.PreviousTransitionEnded +=
                    OnPARTTransition3DPresenterPreviousTransitionEnded;

                m_refPARTTransition3DPresenter.ItemContainerStyle = null;
                // Turned off because this control sets the presenter's SelectedIndex itself in
                // ScrollTo, GoNext and GoPrevious.
                m_refPARTTransition3DPresenter.UpdateSelectedIndexWhenItemsChange = false;

                if (m_refPARTTransition3DPresenter.IsLoaded)
                {
                    // Slot 1 is the middle of the three-item window. InvalidateMeasure asks for a
                    // new layout pass with that slot.
                    m_refPARTTransition3DPresenter.SelectedIndex = 1;
                    this.InvalidateMeasure();
                }
                else
                {
                    // Until the presenter loads, the setup is deferred to
                    // OnPARTTransition3DPresenterLoaded, which then unsubscribes itself.
                    m_refPARTTransition3DPresenter.Loaded += OnPARTTransition3DPresenterLoaded;
                }
            }
        }

        public override System.Windows.Controls.Control CreateControlForLoadingItem()
        {
            IFWFlipChartContainerControl refFlipChartContainerControl = new IFWFlipChartContainerControl();

            // The placeholder for loading items is a flip chart container kept collapsed, so it
            // takes no layout space.
            refFlipChartContainerControl.Visibility = Visibility.Collapsed;            

            return refFlipChartContainerControl;
        }

        #endregion

        #region UI Update

        protected override void UpdateNavigationButtonStates()
        {
            if (m_refPARTControlsBar != null)
            {
                // Navigation needs at least two items: with no collection, zero items or one item,
                // the whole controls bar is disabled. Without a controls bar nothing changes.
                if (Collection == null || Collection.ItemsCount < 2)
                {
                    m_refPARTControlsBar.IsEnabled = false;
                }
                else
                {
                    m_refPARTControlsBar.IsEnabled = true;
                }
            }
        }
        #endregion

        #region Navigation

        /// <summary>
        /// User calls first pass through the pending counter: a transition starts only when the
        /// counter lands in the range 1 to ScrollBy. Later calls during the animation only add to
        /// the counter, and the transition-ended handler calls back with userTriggered false, which
        /// skips the counter. Example with ScrollBy 1: the first Next makes the counter 1 and runs;
        /// a second Next makes it 2 and returns.
        /// </summary>
        private void GoNext(bool userTriggered)
        {
             if (m_refPARTTransition3DPresenter != null)
             {
                 // Set before the counter test, so a Next that is only queued still leaves the
                 // flag true until the next presenter selection change.
                 m_bUserActionEnabled = true;

                 if (userTriggered && IsVisible)
                 {
                     m_refPendingScroll += TypedInterface.ScrollBy;
                     if (m_refPendingScroll <= 0 || m_refPendingScroll > TypedInterface.ScrollBy)
                     {
                         return;
                     }
                 }

                 // Freezes the current nested slide and forces the incoming one to realize before
                 // the window moves.
                 UpdateCollectionVMItems(true);

                 long nNewRealizedIndex = Collection.FirstRealizedItemIndex + 1;

                 // The window start moves one forward and wraps to a negative value past
                 // ItemsCount-3. Example with 10 items: selected 9 has start 7; the next start, 8,
                 // exceeds 7 and becomes -2, which gives selected 10 below. The step after that
                 // gives start -1 and selected 1.
                 if (nNewRealizedIndex > Collection.ItemsCount - 3)
                 {
                     nNewRealizedIndex -= Collection.ItemsCount;
                 }

                 // The presenter goes back to the middle slot before SelectNext animates. With
                 // four or fewer items, all items are realized from index 0.
                 if (Collection.ItemsCount > 4)
                 {
                     m_refPARTTransition3DPresenter.SelectedIndex = 1;
                     Collection.MaxRealizedItemsCount = 3;
                 }
                 else
                 {
                     Collection.FirstRealizedItemIndex = 0;
                     Collection.MaxRealizedItemsCount = -1;
                 }

                 if (IsVisible)
                 {
                     // Animates only while visible. When hidden, no transition starts and no
                     // transition-ended event follows, so only the indices are updated.
                     m_refPARTTransition3DPresenter.SelectNext(true);
                 }

                 if (Collection.ItemsCount > 4)
                 {
                     // Window start and selection are committed after the animation starts. The
                     // 1-based selection is (start + 2) mod count, with 0 mapped to count. Example
                     // with 10 items: start 3 gives 5, and start -2 gives 0, shown as 10.
                     Collection.FirstRealizedItemIndex = nNewRealizedIndex;
                     int nNextIndex = (int)((nNewRealizedIndex + 2) % Collection.ItemsCount);
                     if (nNextIndex == 0)
                     {
                         nNextIndex = (int)Collection.ItemsCount;
                     }
                     TypedInterface.SelectedIndex = nNextIndex;
                 }
                 else
                 {
                     // Without a window, the 1-based selection steps by one and wraps from
                     // ItemsCount back to 1.
                     int nNewSelectedIndex = TypedInterface.SelectedIndex + 1;
                     if (nNewSelectedIndex > Collection.ItemsCount)
                     {
                         nNewSelectedIndex = 1;
                     }
                     TypedInterface.SelectedIndex = nNewSelectedIndex;
                 }
            }
        }

        /// <summary>
        /// Mirrors GoNext: a user call subtracts ScrollBy and proceeds only when the counter lands
        /// between -ScrollBy and -1. Example: while a Next runs (counter 1), Previous makes it 0
        /// and returns. When the Next ends, the counter drops to -1 and a previous step runs.
        /// </summary>
        private void GoPrevious(bool userTriggered)
        {
            if (m_refPARTTransition3DPresenter != null)
            {
                if (userTriggered && IsVisible)
                {
                    m_refPendingScroll -= TypedInterface.ScrollBy;
                    if (m_refPendingScroll >= 0 || m_refPendingScroll < -TypedInterface.ScrollBy)
                    {
                        return;
                    }
                }

                UpdateCollectionVMItems(false);
                
                // Here the flag is set after the counter test, so a Previous that is only queued
                // leaves the flag unchanged.
                m_bUserActionEnabled = true;

                long nNewRealizedIndex = Collection.FirstRealizedItemIndex - 1;
                
                // The window start may go down to -2; below that it wraps. Example with 10 items:
                // start -2 (selected 10) becomes -3, then 7, which gives selected 9.
                if (nNewRealizedIndex < -2)
                {
                    nNewRealizedIndex = Collection.ItemsCount + nNewRealizedIndex;
                }

                if (Collection.ItemsCount > 4)
                {
                    m_refPARTTransition3DPresenter.SelectedIndex = 1;
                    Collection.MaxRealizedItemsCount = 3;
                }
                else
                {
                    Collection.FirstRealizedItemIndex = 0;
                    Collection.MaxRealizedItemsCount = -1;
                }

                if (IsVisible)
                {
                    m_refPARTTransition3DPresenter.SelectPrevious(true);
                }

                if (Collection.ItemsCount > 4)
                {
                    Collection.FirstRealizedItemIndex = nNewRealizedIndex;
                    int nNextIndex = (int)((nNewRealizedIndex + 2) % Collection.ItemsCount);
                    if (nNextIndex == 0)
                    {
                        nNextIndex = (int)Collection.ItemsCount;
                    }
                    TypedInterface.SelectedIndex = nNextIndex;
                }
                else
                {
                    // The 1-based selection wraps from 1 to ItemsCount.
                    int nNewSelectedIndex = TypedInterface.SelectedIndex -1;
                    if (nNewSelectedIndex == 0)
                    {
                        nNewSelectedIndex = (int)Collection.ItemsCount;
                    }
                    TypedInterface.SelectedIndex = nNewSelectedIndex;
                }
            }
        }

        /// <summary>
        /// Chooses slots in RealizedItems. With a three-item window they are always 0, 1 and 2;
        /// with all items realized they follow the 1-based selection with wrap. Example with 4
        /// items and selected 1: previous -1 becomes 3, current is 0, and next is 1 % 4 = 1. Slots
        /// out of range, and visuals that are not nested collections, are skipped.
        /// </summary>
        protected void UpdateCollectionVMItems(bool bIsNext)
        {
            if (Collection == null || TypedInterface == null)
            {
                return;
            }

            long nDGRealizedItemsCount = Collection.MaxRealizedItemsCount;
            int nPreviousIndex;
            int nCurrentIndex;
            int nNextIndex;

            if (nDGRealizedItemsCount != -1)
            {
                nPreviousIndex = 0;
                nCurrentIndex = 1;
                nNextIndex = 2;
            }
            else
            {
                nPreviousIndex = TypedInterface.SelectedIndex - 2;
                if (nPreviousIndex < 0)
                {
                    nPreviousIndex = (int)(Collection.ItemsCount) - 1;
                }

                nCurrentIndex = TypedInterface.SelectedIndex - 1;

                // When the last item is selected (selected equals count), the modulo wraps the
                // next slot to 0.
                nNextIndex = (int)(TypedInterface.SelectedIndex % Collection.ItemsCount);
            }

            if (nCurrentIndex >= 0 && nCurrentIndex < Collection.RealizedItems.Count)
            {
                IFWCollectionRealizedItemVM refRealizedCollectionItem = Collection.RealizedItems[nCurrentIndex];

                if (refRealizedCollectionItem != null)
                {
                    m_refCurrentCollectionVMItem = refRealizedCollectionItem.Visual as IFWCollectionVM;
                    if (m_refCurrentCollectionVMItem != null)
                    {
                        // Keeps the outgoing nested collection from updating its realized items
                        // during the transition; ResetCollectionVMItems undoes this.
                        m_refCurrentCollectionVMItem.CanUpdateRealizedItems = false;
                    }
                }
            }

            int nNewIndex = bIsNext ? nNextIndex : nPreviousIndex;

            if (nNewIndex >= 0 && nNewIndex < Collection.RealizedItems.Count)
            {
                IFWCollectionRealizedItemVM refRealizedCollectionItem = Collection.RealizedItems[nNewIndex];

                if (refRealizedCollectionItem != null) 
                {
                    m_refFutureCollectionVMItem = refRealizedCollectionItem.Visual as IFWCollectionVM;
                    if (m_refFutureCollectionVMItem != null)
                    {
                        m_refFutureCollectionVMItem.ForceRealizingItems = true;
                    }
                }
            }
        }

        /// <summary>
        /// Undoes both flags set by UpdateCollectionVMItems and forgets the references. It runs at
        /// each transition end, before a queued step sets them again.
        /// </summary>
        protected void ResetCollectionVMItems()
        {
            if (m_refCurrentCollectionVMItem != null)
            {
                m_refCurrentCollectionVMItem.CanUpdateRealizedItems = true;
                m_refCurrentCollectionVMItem = null;
            }

            if (m_refFutureCollectionVMItem != null)
            {
                m_refFutureCollectionVMItem.ForceRealizingItems = false;
                m_refFutureCollectionVMItem = null;
            }
        }

        protected override void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            base.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);

            // Cleared first, so a locator without the service leaves no runtime service behind.
            m_runtimeService = null;

            if (newServicesLocator != null && newServicesLocator.HasService<IIFWRuntimeService>())
            {
                m_runtimeService = ServicesLocator.Resolve<IIFWRuntimeService>();
            }
        }

        protected override void BeforeUpdateItemSynchronisation()
        {
            // Only in design mode and only when PART_List has no selection: points it at the
            // 0-based form of the view-model selection before base synchronization. Example:
            // selected 3 becomes 2.
            if (m_runtimeService != null && m_runtimeService.IsInDesignMode &&
                    TypedInterface != null && m_refPARTList != null &&
                    m_refPARTList.SelectedIndex == -1)
            {
                m_refPARTList.SelectedIndex = TypedInterface.SelectedIndex - 1;
            }
            
            base.BeforeUpdateItemSynchronisation();
        }

        #endregion
        #region Event Binding

        /// <summary>
        /// Rebuilds the realization settings after the items change. More than four items get a
        /// window of three starting at -1; four or fewer are all realized from 0.
        /// HasBeenInitializedByView is false while the values are set and true afterwards. ScrollTo
        /// then moves the window around the current selection.
        /// </summary>
        protected virtual void OnCollectionItemsChanged(
            object sender, EventArgs e)
        {
            if (Collection == null)
            {
                return;
            }

            if (Collection.ItemsCount > 4)
            {
                Collection.HasBeenInitializedByView = false;
                Collection.FirstRealizedItemIndex = -1;
                Collection.MaxRealizedItemsCount = 3;
                Collection.HasBeenInitializedByView = true;
            }
            else
            {
                Collection.HasBeenInitializedByView = false;
                Collection.FirstRealizedItemIndex = 0;
                Collection.MaxRealizedItemsCount = -1;
                Collection.HasBeenInitializedByView = true;
            }
            
            ScrollTo(TypedInterface.SelectedIndex);
        }

        /// <summary>
        /// Each finished forward animation removes one queued forward step. A positive remainder
        /// runs another GoNext, a negative one (a reverse requested meanwhile) runs GoPrevious, and
        /// zero stops.
        /// </summary>
        protected virtual void OnPARTTransition3DPresenterNextTransitionEnded(object sender, RoutedEventArgs e)
        {
            ResetCollectionVMItems();

            --m_refPendingScroll;

            if (m_refPendingScroll > 0)
            {
                GoNext(false);
            }
            else if (m_refPendingScroll < 0)
            {
                GoPrevious(false);
            }
        }

        /// <summary>
        /// Each finished backward animation adds one back toward zero, then continues in whichever
        /// direction is still pending.
        /// </summary>
        protected virtual void OnPARTTransition3DPresenterPreviousTransitionEnded(object sender, RoutedEventArgs e)
        {
            ResetCollectionVMItems();

            ++m_refPendingScroll;

            if (m_refPendingScroll > 0)
            {
                GoNext(false);
            }
            else if (m_refPendingScroll < 0)
            {
                GoPrevious(false);
            }
        }

        protected void OnPARTTransition3DPresenterLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_refPARTTransition3DPresenter == null)
            {
                return;
            }

            // One-shot handler: it detaches itself so a later Loaded does not rerun the setup.
            m_refPARTTransition3DPresenter.Loaded -= OnPARTTransition3DPresenterLoaded;

            if (Collection != null)
            {
                // A small collection is realized entirely; larger ones keep the window set by
                // ScrollTo.
                if (Collection.ItemsCount <= 4)
                {
                    Collection.FirstRealizedItemIndex = 0;
                    Collection.MaxRealizedItemsCount = -1;
                }

                if (IsVisible && TypedInterface != null)
                {
                    ScrollTo(TypedInterface.SelectedIndex);
                }
            }

            this.InvalidateMeasure();
        }

        /// <summary>
        /// Marks the event handled. Scroll events are raised only when the change comes from this
        /// control's own navigation, after the presenter had a selection before, and when the
        /// previous 1-based selection is positive.
        /// </summary>
        protected override void OnPARTListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;

            if (m_refPARTTransition3DPresenter == null)
            {
                return;
            }

            if (TypedInterface != null &&
                IsLoaded &&
                m_refOldSelectedIndex != -1 &&
                m_bUserActionEnabled &&
                TypedInterface.OldSelectedIndex > 0)
            {
                TypedInterface.RaiseScrolled();
                TypedInterface.RaiseReachedIndex(TypedInterface.SelectedIndex);
                if (Collection != null && TypedInterface.SelectedIndex == Collection.ItemsCount)
                {
                    TypedInterface.RaiseLastItemReached();
                }
                if (Collection != null && Collection.ItemsCount > 0)
                {
                    // The moved events compare the new selection with the wrapped neighbours of
                    // the old one. Example with 5 items, old 1 and new 5: old-1 is 0, mapped to 5,
                    // which matches, so MovedToPrevious fires; old+1 is 2, which does not match.
                    // With two items both neighbours are the other item, so both events fire.
                    int nNewSelectedIndex = TypedInterface.OldSelectedIndex - 1;
                    if (nNewSelectedIndex <= 0)
                    {
                        nNewSelectedIndex = (int)Collection.ItemsCount;
                    }
                    if (nNewSelectedIndex == TypedInterface.SelectedIndex)
                    {
                        TypedInterface.RaiseMovedToPrevious();
                    }

                    nNewSelectedIndex = TypedInterface.OldSelectedIndex + 1;
                    if (nNewSelectedIndex > Collection.ItemsCount)
                    {
                        nNewSelectedIndex = 1;
                    }
                    if (nNewSelectedIndex == TypedInterface.SelectedIndex)
                    {
                        TypedInterface.RaiseMovedToNext();
                    }
                }
            }

            // Reset here, so a flag set by navigation lasts until the presenter reports a
            // selection change.
            m_bUserActionEnabled = false;

            if (m_refPARTTransition3DPresenter.SelectedIndex != -1)
            {
                m_refOldSelectedIndex = m_refPARTTransition3DPresenter.SelectedIndex;
            }
            else
            {
                // A presenter reporting no selection is put back on the last known slot; it stays
                // -1 if none is known yet.
                m_refPARTTransition3DPresenter.SelectedIndex = m_refOldSelectedIndex;
            }
            
            base.OnPARTListSelectionChanged(sender, e);
        }

        #endregion

        #region IFWAbstractCollectionViewControl Implementation

        #region GoTo

        /// <summary>
        /// Move this control view to the previous index.
        /// </summary>
        public override void Previous()
        {
            this.GoPrevious(true);
        }

        /// <summary>
        /// Move this control view to the next index.
        /// </summary>
        public override void Next()
        {
            this.GoNext(true);
        }

        /// <summary>
        /// Scroll the current view to the specified index.
        /// </summary>
        /// <param name="nIndex">The specified index.</param>
        public override void ScrollTo(int nIndex)
        {
            // Does nothing until the presenter has loaded; the presenter's Loaded handler and
            // OnLoaded call ScrollTo again later.
            if (m_refPARTTransition3DPresenter == null || !m_refPARTTransition3DPresenter.IsLoaded)
            {
                return;
            }
            
            // Valid targets are 1 to ItemsCount (1-based). Zero, negative numbers or anything
            // beyond the count is logged at high priority and ignored.
            if (nIndex > 0 && nIndex <= Collection.ItemsCount)
            {
                if (Collection.ItemsCount > 4)
                {
                    // The window starts one before the 0-based target. Example: nIndex 5 gives
                    // start 3, and nIndex 1 gives -1.
                    int nPreviousIndex = nIndex - 2;
                    Collection.FirstRealizedItemIndex = nPreviousIndex;
                    Collection.MaxRealizedItemsCount = 3;
                    Collection.HasBeenInitializedByView = true;
                    // The flag is true around the view-model write, so
                    // OnCollectionSelectedIndexChanged does not call ScrollTo again; it is reset
                    // afterwards.
                    m_bUserActionEnabled = true;
                    TypedInterface.SelectedIndex = nIndex;
                    m_refPARTTransition3DPresenter.SelectedIndex = 1;
                    m_bUserActionEnabled = false;
                }
                else
                {
                    m_bUserActionEnabled = true;
                    TypedInterface.SelectedIndex = nIndex;
                    // With all items realized, the presenter takes the 0-based index: nIndex 3
                    // gives 2.
                    m_refPARTTransition3DPresenter.SelectedIndex = nIndex - 1;
                    m_bUserActionEnabled = false;
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "ScrollTo (Flip Slideshow): the index '" + nIndex + "' is invalid !", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }
        }
        #endregion

        #endregion
    }
}
