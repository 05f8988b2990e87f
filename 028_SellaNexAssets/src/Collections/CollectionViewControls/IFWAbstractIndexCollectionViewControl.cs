/*
 * Keeps a templated list's selection in step with an index-based collection view model and lets
 * the user step through items with previous and next buttons. Template parts are fetched, then
 * bound: the list's ItemsSource is set to CollectionControls, and the internal scroll viewer and
 * panel are set up at once if the list is loaded, or later from its Loaded event. View model
 * events, attached in OnTypedInterfaceChanged, drive arrow visibility, scroll requests, elasticity
 * and panning deceleration. Selection, item-count and visual-children changes all re-run
 * UpdateNavigationButtonStates. Derived classes supply IsLoop, the panel setup and the button
 * click behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Controls.Common;
using SellaNex.Controls.ItemsCollections;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Styles.Strato.Controls;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// Abstract class for all collection views, that can move from an item to an other with a scrollbar.
    /// It requested a listbox named 'PART_List', that contains graphical elements which represent the collection items.
    /// The scroll is defined by the ScrollBy property of the collection views.
    /// 
    /// If you use the .NET 4.0 engine, a style setter has to be added in the listbox style:
    ///<Setter Property="Controls:DecelerationPanel.PanningDecelerationAlignment" Value="Near"/>
    /// If you use the .NET 4.5 engine, just do this instead:
    ///<Setter Property="ScrollViewer.PanningDecelerationAlignment" Value="Near"/>
    /// </summary>
    /// <typeparam name="T">The type of the collection views, expected to inherit from IFWAbstractIndexCollectionViewVM.</typeparam>
    [TemplatePart(Name = "PART_ControlsBar", Type = typeof(IFWStratoButtonsBar))]
    [TemplatePart(Name = "PART_List", Type = typeof(IFWListBox))]
    [TemplateVisualState(GroupName = "ManipulationStates", Name = "Manipulable")]
    [TemplatePart(Name = "PART_NextBtn", Type = typeof(IFWImageButton))]
    [TemplateVisualState(GroupName = "NavigationBarStates", Name = "NavigationBarVisible")]
    [TemplateVisualState(GroupName = "NavigationBarStates", Name = "NavigationBarHidden")]
    [TemplateVisualState(GroupName = "ManipulationStates", Name = "NotManipulable")]
    [TemplatePart(Name = "PART_PreviousBtn", Type = typeof(IFWImageButton))]
    public abstract class IFWAbstractIndexCollectionViewControl<T> : IFWAbstractScrollCollectionViewControl<T> where T : IFWAbstractIndexCollectionViewVM
    {
        #region MemberData

        /// <summary>
        /// Set by BindToTemplateParts when the list is not yet loaded; OnPARTListLoaded clears it
        /// before running the setup, so the scroll viewer and panel are set up once per binding.
        /// </summary>
        protected bool m_bHasToInitializeInternalPanelAndScrollViewerOnLoad;

        #region Controls.xaml referenced parts

        /// <summary>
        /// Selection captured by BeforeUpdateItemSynchronisation and written back by
        /// AfterUpdateItemSynchronisation; -1 means no selection.
        /// </summary>
        protected int m_nOldSelectedIndex = -1;
        /// <summary>
        /// Stays null when the template has no IFWListBox named PART_List, and again after
        /// ClearTemplateParts, so every user of it checks for null first.
        /// </summary>
        protected IFWListBox m_refPARTList;
        protected IFWImageButton m_refPARTPreviousBtn;
        protected IFWImageButton m_refPARTNextBtn;
        protected IFWStratoButtonsBar m_refPARTControlsBar;

        #endregion
        #endregion

        #region Constructor

        protected IFWAbstractIndexCollectionViewControl()
        {
        }

        #endregion

        #region Properties

        #region ShowScrollArrows

        /// <summary>
        /// Read-only registration: only code holding the key, through SetShowScrollArrows, can
        /// write the value. Its default of false keeps the arrows hidden until a view model's
        /// ShowControls is applied.
        /// </summary>
        private static readonly DependencyPropertyKey ShowScrollArrowsPropertyKey = DependencyProperty.RegisterReadOnly(
            "ShowScrollArrows", typeof(bool), typeof(IFWAbstractIndexCollectionViewControl<T>),
            new FrameworkPropertyMetadata(false, OnShowScrollArrowsChanged));

        public static readonly DependencyProperty ShowScrollArrowsProperty = ShowScrollArrowsPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets a value indicating whether the arrows are visible or not.
        /// </summary>
        [System.ComponentModel.Category("IFWAbstractIndexCollectionViewControl<T> Properties")]
        [System.ComponentModel.Description("Gets the ShowScrollArrows property. This dependency property indicates whether the navigation bar is visible or not.")]
        public bool ShowScrollArrows
        {
            get
            {
                return (bool)GetValue(ShowScrollArrowsProperty);
            }
        }

        /// <summary>
        /// Protected writer for the read-only property; it goes through the private key because a
        /// plain SetValue on the public property would throw.
        /// </summary>
        protected void SetShowScrollArrows(bool value)
        {
            SetValue(ShowScrollArrowsPropertyKey, value);
        }

        /// <summary>
        /// The static callback casts the sender back to this control and passes the old and new
        /// values on to the virtual instance overload, so derived classes can react.
        /// </summary>
        private static void OnShowScrollArrowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractIndexCollectionViewControl<T> refObj = (IFWAbstractIndexCollectionViewControl<T>)d;
            bool bOldShowScrollArrows = ((bool)e.OldValue);
            bool bNewShowScrollArrows = refObj.ShowScrollArrows;

            refObj.OnShowScrollArrowsChanged(bOldShowScrollArrows, bNewShowScrollArrows);
        }
        /// <summary>
        /// Re-applies the visual states with transitions, so the NavigationBarVisible or
        /// NavigationBarHidden state follows the new value.
        /// </summary>
        protected virtual void OnShowScrollArrowsChanged(bool oldShowScrollArrows, bool newShowScrollArrows)
        {
            UpdateVisualStates(true);
        }

        #endregion

        #endregion

        #region Instance methods

        #region Override

        /// <summary>
        /// Handlers are detached from the old view model before the base call and attached to the
        /// new one after it. A replaced view model therefore stops driving this control, and the
        /// same handler is never attached twice.
        /// </summary>
        protected override void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ShowControlsChanged -= OnAssetViewVMShowControlsChanged;
                refOldValue.ScrollToRequested -= OnAssetViewVMScrollToRequested;
                refOldValue.ElasticityChanged -= OnAssetViewVMElasticityChanged;
                refOldValue.SoftMoveSpeedChanged -= OnAssetViewVMSoftMoveSpeedChanged;
                refOldValue.SelectedIndexChanged -= OnAssetViewSelectedIndexChanged;
            }

            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.ShowControlsChanged += OnAssetViewVMShowControlsChanged;
                refNewValue.ScrollToRequested += OnAssetViewVMScrollToRequested;
                refNewValue.ElasticityChanged += OnAssetViewVMElasticityChanged;
                refNewValue.SoftMoveSpeedChanged += OnAssetViewVMSoftMoveSpeedChanged;
                refNewValue.SelectedIndexChanged += OnAssetViewSelectedIndexChanged;
                
                // re-calculate visibility
                UpdateNavigationBarVisibility(refNewValue);
            }
        }

        /// <summary>
        /// A change in the container-content relation can come with a different ShowControls value,
        /// so the arrow visibility is taken from the view model again.
        /// </summary>
        protected override void OnAssetViewVMContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<SellaNex.Assets.Containers.ContainerContentRelations> args)
        {
            base.OnAssetViewVMContainerContentRelationChanged(sender, args);
            // Update visual states
            UpdateNavigationBarVisibility(TypedInterface);
        }

        /// <summary>
        /// Adding or removing visual children can change which items exist, so the enabled state of
        /// the buttons is worked out again.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            UpdateNavigationButtonStates();
        }

        /// <summary>
        /// A change in item count moves the last index, and that decides whether Next is enabled.
        /// </summary>
        protected virtual void OnCollectionItemsCountChanged(object sender, IFWPropertyChangedEventArgs<long> args)
        {
            UpdateNavigationButtonStates();
        }

        /// <summary>
        /// Runs only when the collection becomes ready and nothing is selected; in that case the
        /// first item is selected, and any existing selection is left alone.
        /// </summary>
        protected virtual void OnCollectionIsReadyForRealizingItemsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Select item if it wasn't done before because content became realized at a later time
            if (args.NewValue && m_refPARTList != null && m_refPARTList.SelectedIndex == -1)
            {
                // Selecting index 0 also raises SelectionChanged, which refreshes the button
                // states.
                m_refPARTList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Re-reads ShowControls from the current view model.
        /// </summary>
        protected virtual void OnAssetViewVMShowControlsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Update visual states
            UpdateNavigationBarVisibility(TypedInterface);
            // A dependency property's changed callback fires only when its value actually changes,
            // so this call refreshes the visual states even when ShowScrollArrows kept its value.
            UpdateVisualStates(true);
        }

        /// <summary>
        /// The scroll arrows follow the view model's ShowControls.
        /// </summary>
        protected void UpdateNavigationBarVisibility(T refAssetViewVM)
        {
            // A null view model leaves ShowScrollArrows unchanged.
            if (refAssetViewVM != null)
                SetShowScrollArrows(refAssetViewVM.ShowControls);
        }

        /// <summary>
        /// Triggered when a collection views wants to change the active scroll item. The view can respond to this request like it wants.
        /// </summary>
        protected virtual void OnAssetViewVMScrollToRequested(object sender, IFWGenericEventArgs<int> e)
        {
            // The requested index is 1-based and is passed on unchanged; ScrollTo checks its range
            // and logs it if it is out of range.
            ScrollTo(e.Param);
        }

        protected virtual void OnAssetViewVMElasticityChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateElasticity(TypedInterface);
        }

        protected virtual void OnAssetViewVMSoftMoveSpeedChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateSoftMoveSpeed(TypedInterface);
        }

        /// <summary>
        /// Empty hook; derived classes can override it to react to the view model's selected index.
        /// </summary>
        protected virtual void OnAssetViewSelectedIndexChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {

        }

        protected virtual void OnPARTListLoaded(object sender, RoutedEventArgs e)
        {
            // Nothing to set up when the template gave no list.
            if (m_refPARTList == null)
                return;

            // Only a binding that found the list not yet loaded leaves work here; the scroll
            // viewer must exist before deceleration and elasticity can be applied to it.
            if (m_bHasToInitializeInternalPanelAndScrollViewerOnLoad)
            {
                m_bHasToInitializeInternalPanelAndScrollViewerOnLoad = false;
                InitializeInternalScrollViewer();
                InitializeInternalPanel();
                UpdateSoftMoveSpeed(TypedInterface);
                UpdateElasticity(TypedInterface);
            }
        }

        /// <summary>
        /// Any selection move, whether from the user, a button or ScrollTo, re-evaluates which
        /// buttons are enabled.
        /// </summary>
        protected virtual void OnPARTListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateNavigationButtonStates();
        }

        /// <summary>
        /// Derived classes decide how far and in which direction a click moves the selection.
        /// </summary>
        protected abstract void OnPARTPreviousBtnClick(object sender, RoutedEventArgs e);
        protected abstract void OnPARTNextBtnClick(object sender, RoutedEventArgs e);

        protected override void OnCollectionControlsChanged(IFWObservableCollection<Control> refOldValue, IFWObservableCollection<Control> refNewValue)
        {
            // This also bind List to new collection controls
            base.OnCollectionControlsChanged(refOldValue, refNewValue);

            // The list shows the control collection directly, so it is pointed at the new
            // collection; otherwise it would go on showing the old one.
            if (m_refPARTList != null)
            {
                m_refPARTList.ItemsSource = refNewValue;
            }
        }

        /// <summary>
        /// Together with AfterUpdateItemSynchronisation, this keeps the selected position across
        /// item synchronisation. For example, if index 3 is selected before, SelectedIndex is set
        /// back to 3 afterwards.
        /// </summary>
        protected override void BeforeUpdateItemSynchronisation()
        {
            base.BeforeUpdateItemSynchronisation();

            if (m_refPARTList != null)
            {
                m_nOldSelectedIndex = m_refPARTList.SelectedIndex;
            }
        }
        protected override void AfterUpdateItemSynchronisation()
        {
            base.AfterUpdateItemSynchronisation();

            if (m_refPARTList != null)
            {
                m_refPARTList.SelectedIndex = m_nOldSelectedIndex;
            }
        }

        /// <summary>
        /// The count and ready events of the old collection are detached and those of the new one
        /// attached, then the buttons are updated for the new item set.
        /// </summary>
        protected override void OnCollectionChanged(IFWCollectionVM refOldValue, IFWCollectionVM refNewValue)
        {
            // Bind/Unbind collection items event to row
            base.OnCollectionChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.ItemsCountChanged -= OnCollectionItemsCountChanged;
                refOldValue.IsReadyForRealizingItemsChanged -= OnCollectionIsReadyForRealizingItemsChanged;
            }
            
            if (refNewValue != null)
            {
                refNewValue.ItemsCountChanged += OnCollectionItemsCountChanged;
                refNewValue.IsReadyForRealizingItemsChanged += OnCollectionIsReadyForRealizingItemsChanged;
            }

            // Update navigation buttons
            UpdateNavigationButtonStates();
        }

        /// <summary>
        /// Previous is enabled only when an item after the first is selected. Next is enabled only
        /// when a selection exists and is not the last item. With no selection (-1) or an empty
        /// list, both are disabled. When IsLoop is true, both are instead enabled whenever a selection exists.
        /// </summary>
        protected virtual void UpdateNavigationButtonStates()
        {
            // Without a list there is no selection to judge by, so the buttons are left as they
            // are.
            if (m_refPARTList == null)
            {
                return;
            }

            // Update navigation buttons
            if (m_refPARTPreviousBtn != null)
            {
                // Hide previous button if it's the first slide
                m_refPARTPreviousBtn.IsEnabled = m_refPARTList.SelectedIndex > 0 || (IsLoop && m_refPARTList.SelectedIndex >= 0);
            }

            if (m_refPARTNextBtn != null)
            {
                bool bEnabled = false;

                // Hide next button if it's the last slide
                if (m_refPARTList.SelectedIndex >= 0 && (IsLoop || m_refPARTList.SelectedIndex < (m_refPARTList.Items.Count - 1)))
                {
                    bEnabled = true;
                }
                
                m_refPARTNextBtn.IsEnabled = bEnabled;
            }
        }

        /// <summary>
        /// The base states are applied first, then the navigation bar state that matches
        /// ShowScrollArrows.
        /// </summary>
        protected override void UpdateVisualStates(bool bUseTransition)
        {
            base.UpdateVisualStates(bUseTransition);

            // Arrows
            VisualStateManager.GoToState(this, ShowScrollArrows ? "NavigationBarVisible" : "NavigationBarHidden", bUseTransition);
        }

        #endregion

        #region Template

        /// <summary>
        /// Only PART_List is required: its absence is logged with high priority. The button and bar
        /// parts are optional and stay null when absent.
        /// </summary>
        protected override void GetTemplateParts()
        {
            base.GetTemplateParts();

            // Controls.xaml parts
            m_refPARTList = GetTemplateChild("PART_List") as IFWListBox;
            if (m_refPARTList == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "A collection must have a PART called 'PART_List' with IFWListBox type", IFWLogPriority.High);
            }

            m_refPARTPreviousBtn = GetTemplateChild("PART_PreviousBtn") as IFWImageButton;
            m_refPARTNextBtn = GetTemplateChild("PART_NextBtn") as IFWImageButton;

            // The Controls Bar is constructed from the view model
            m_refPARTControlsBar = GetTemplateChild("PART_ControlsBar") as IFWStratoButtonsBar;
        }
		
		/// <summary>
		/// ItemsSource is cleared before the reference is dropped, so the old list no longer holds
		/// the control collection.
		/// </summary>
		protected override void ClearTemplateParts()
        {
            base.ClearTemplateParts();

            if (m_refPARTList != null)
            {
                m_refPARTList.ItemsSource = null;
                m_refPARTList = null;
            }

            m_refPARTPreviousBtn = null;
            m_refPARTNextBtn = null;

            m_refPARTControlsBar = null;
        }

        /// <summary>
        /// Event subscriptions made here are removed in UnbindFromTemplateParts; ItemsSource is
        /// reset in ClearTemplateParts instead.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            base.BindToTemplateParts();


            if (m_refPARTList != null)
            {
                m_refPARTList.ItemsSource = CollectionControls;
                m_refPARTList.SelectionChanged += OnPARTListSelectionChanged;

                m_refPARTList.Loaded += OnPARTListLoaded;
                // A list that is already loaded will not raise Loaded again, so its setup has to
                // run now; otherwise the setup is deferred through the flag.
                if (m_refPARTList.IsLoaded)
                {
                    InitializeInternalScrollViewer();
                    InitializeInternalPanel();
                    UpdateSoftMoveSpeed(TypedInterface);
                    UpdateElasticity(TypedInterface);
                }
                else
                {
                    m_bHasToInitializeInternalPanelAndScrollViewerOnLoad = true;
                }

            }
            if (m_refPARTPreviousBtn != null)
            {
                m_refPARTPreviousBtn.Click += OnPARTPreviousBtnClick;
            }
            if (m_refPARTNextBtn != null)
            {
                m_refPARTNextBtn.Click += OnPARTNextBtnClick;
            }
        }
		
		/// <summary>
		/// Reverses the subscriptions made in BindToTemplateParts, so a later re-template does not
		/// leave old parts calling into this control.
		/// </summary>
		protected override void UnbindFromTemplateParts()
        {
            base.UnbindFromTemplateParts();

            if (m_refPARTList != null)
            {
                m_refPARTList.SelectionChanged -= OnPARTListSelectionChanged;

                m_refPARTList.Loaded -= OnPARTListLoaded;
            }

            if (m_refPARTPreviousBtn != null)
            {
                m_refPARTPreviousBtn.Click -= OnPARTPreviousBtnClick;
            }
            if (m_refPARTNextBtn != null)
            {
                m_refPARTNextBtn.Click -= OnPARTNextBtnClick;
            }
        }

        /// <summary>
        /// Called right after InitializeInternalScrollViewer, both here and in the deferred Loaded
        /// path.
        /// </summary>
        protected abstract void InitializeInternalPanel();

        /// <summary>
        /// Applies the view model's settings to the parts. The visual states are set without
        /// transitions because this is the initial state, not a change.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(T refAssetViewVM)
        {
            base.InitializeTemplatePartsFromAssetViewVM(refAssetViewVM);

            UpdateNavigationButtonStates();
            UpdateManipulation(refAssetViewVM);
            UpdateNavigationBarVisibility(refAssetViewVM);

            UpdateVisualStates(false);

            // Should be moved to the layer abstract class
            UpdateSoftMoveSpeed(refAssetViewVM);
            // Both calls do nothing until the internal scroll viewer exists, which is why they are
            // repeated after the scroll viewer is set up.
            UpdateElasticity(refAssetViewVM);
        }

        /// <summary>
        /// Converts SoftMoveSpeed into a panning deceleration through IFWVisualHelper and sets it
        /// as the attached ScrollViewer value.
        /// </summary>
        protected virtual void UpdateSoftMoveSpeed(T refAssetViewVM)
        {
            if (m_refInternalScrollViewer != null && refAssetViewVM != null)
            {
                ScrollViewer.SetPanningDeceleration(m_refInternalScrollViewer, IFWVisualHelper.GetPanningDeceleration(refAssetViewVM.SoftMoveSpeed));
            }
        }
        /// <summary>
        /// The same elasticity value is used for both the horizontal and the vertical axis.
        /// </summary>
        protected virtual void UpdateElasticity(T refAssetViewVM)
        {
            if (m_refInternalScrollViewer != null && refAssetViewVM != null)
            {
                m_refInternalScrollViewer.Elasticity = new Vector(refAssetViewVM.Elasticity, refAssetViewVM.Elasticity);
            }
        }

        /// <summary>
        /// GetVisualIndexByName returns -1 for an unknown name, which is logged. Otherwise ScrollTo
        /// subtracts the added 1 again: a visual at index 2 calls ScrollTo(3), which selects list
        /// index 2.
        /// </summary>
        public override void ScrollToVisual(string strAssetName)
        {
            if (Collection == null) return;

            // +1 because we generate an invisible visual to be able to scroll on the first element
            int nItemIndex = Collection.GetVisualIndexByName(strAssetName);
            if (nItemIndex == -1)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "ScrollToAsset: can't perform this action because there is no visual called '" + strAssetName + "' in the collection '" + Collection.Name + "' !", IFWLogPriority.High);
            }
            else
            {
                ScrollTo(nItemIndex + 1);
            }
        }

        /// <summary>
        /// Same path as the name overload, but the lookup is by visual instance through
        /// GetVisualIndex.
        /// </summary>
        public override void ScrollToVisual(SellaNex.Assets.Visuals.IFWVisualVM refVisual)
        {
            if (Collection == null) return;

            // +1 because we generate an invisible visual to be able to scroll on the first element
            int nItemIndex = Collection.GetVisualIndex(refVisual);
            if (nItemIndex == -1)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "ScrollToAsset: can't perform this action because the visual isn't in the collection '" + Collection.Name + "' !", IFWLogPriority.High);
            }
            else
            {
                ScrollTo(nItemIndex + 1);
            }
        }

        /// <summary>
        /// Will set the currently selected index to the given collection index.
        /// </summary>
        /// <param name="nIndex"></param>
        public virtual void ScrollTo(int nIndex)
        {
            // The index is used by the user, so we make it start at 1
            if (CollectionControls != null && m_refPARTList != null && nIndex > 0 && nIndex <= CollectionControls.Count)
            {
                // The valid range is 1 to CollectionControls.Count. For example, nIndex 1 selects
                // list index 0 and nIndex equal to Count selects the last item.
                m_refPARTList.SelectedIndex = (nIndex - 1);
            }
            else
            {
                // Zero, a negative value, a value above Count, or a missing list or collection is
                // logged, and the selection is left unchanged.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "ScrollTo: the index '" + nIndex + "' is invalid !", IFWLogPriority.High);
            }
        }

        #endregion

        #endregion


        #region Abstract

        /// <summary>
        /// Decides whether the navigation buttons stay enabled at the ends of the list.
        /// </summary>
        public abstract bool IsLoop { get; }
        #endregion
    }
}
