/*
 * Shows a view model's items in a flow panel found inside the template's scroll viewer, and keeps
 * the panel's focused index two-way bound to the view model's SelectedIndex. Next, Previous and
 * ScrollTo move the panel's focused index, and the panel's animation start and end events toggle
 * the scroll viewer's animating flag. When an animation ends, the control raises scrolled,
 * reached-index, last-item, moved-to-previous and moved-to-next notifications on the view model
 * and refreshes the navigation buttons. An optional initial scroll effect starts once the view
 * model is in the nominal state and the panel is loaded; if the control is not synchronized at
 * that moment, a flag defers it until it becomes synchronized. View model subscriptions move with
 * each TypedInterface change, and the panel's handlers and binding are removed together with the
 * template parts.
 */
namespace SellaNex.Assets.Collections.CollectionViewControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using SellaNex.Common;
    using SellaNex.Events;
    using SellaNex.Styles.Strato.Controls;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.States;
    using SellaNex.Assets.Collections.CollectionViews;
    using SellaNex.Converters;
    using SellaNex.Helpers;
    using SellaNex.Controls.Common;
    using System.Windows.Media;
    using SellaNex.MVVM.ViewModel;

    /// <summary>
    /// Represents the _AssetsView.CollectionViewControls.IFWAssetFlowCollectionViewControl type
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWAssetFlowCollectionViewVM))]
    [TemplatePart(Name = "PART_Background",Type=typeof(IFWStratoFrame))]
    public class IFWAssetFlowCollectionViewControl : IFWAbstractFocusCollectionViewControl<IFWAssetFlowCollectionViewVM>
    {
        #region Variables

        /// <summary>
        /// Represents the current _AssetsView.CollectionViewControls.IFWAssetFlowCollectionItemsHost type
        /// </summary>
        protected IFWAssetFlowCollectionItemsHost m_refInternalPanel;

        /// <summary>
        /// Represents the current _AssetsView.CollectionViewControls.IFWAssetFlowCollectionViewControl.SelectedIndex <see cref="Binding"/>
        /// </summary>
        protected Binding m_selectedIndexBinding;
     
        /// <summary>
        /// Represents a flag that indicates that the asset has reached the nominal state
        /// and that it have to start the initial scroll effect
        /// </summary>
        protected bool m_bHasToStartInitialScrollEffect;

        /// <summary>
        /// Represents the current PART_Background type
        /// </summary>
        protected IFWStratoFrame m_refPARTBackground;
        #endregion

        #region Properties

        /// <summary>
        /// Returns if the control must be looped or not (true or false)
        /// </summary>
        public override bool IsLoop
        {
            get
            {
                // Always false, so the flow never wraps; Next and Previous below clamp at the
                // first and last item instead.
                return false;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Static constructor of _AssetsView.CollectionViewControls.IFWAssetFlowCollectionViewControl type
        /// </summary>
        static IFWAssetFlowCollectionViewControl()
        {
            // Makes WPF look up the default style keyed on this exact type, so the control gets
            // its own template, which may contain PART_Background.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWAssetFlowCollectionViewControl), new FrameworkPropertyMetadata(typeof(IFWAssetFlowCollectionViewControl)));
        }

        /// <summary>
        /// Initializes a new instance of the _AssetsView.CollectionViewControls.IFWAssetFlowCollectionViewControl type
        /// </summary>
        public IFWAssetFlowCollectionViewControl()
        {
            ItemLoadingStretch = Stretch.None;
        }
        #endregion

        #region Methods

        #region Overrides
        /// <summary>
        /// Called when control's TypedInterface changed 
        /// </summary>
        /// <param name="refOldValue">The old value of _AssetsView.CollectionViewControls.IFWAssetFlowCollectionViewControl.TypedInterface property</param>
        /// <param name="refNewValue">The new value of _AssetsView.CollectionViewControls.IFWAssetFlowCollectionViewControl.TypedInterface property</param>
        protected override void OnTypedInterfaceChanged(IFWAssetFlowCollectionViewVM refOldValue, IFWAssetFlowCollectionViewVM refNewValue)
        {
            // Handlers are taken off the old view model before the base call and added to the new
            // one after it, so a replaced view model no longer reaches this control and a
            // reassignment never doubles the handlers.
            if (refOldValue != null)
            {
                refOldValue.StateChanged -= OnAssetViewVMStateChanged;
                refOldValue.ScrollOnScreenRequested -= OnAssetViewVMScrollOnScreenRequested;
            }
            
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.StateChanged += OnAssetViewVMStateChanged;
                refNewValue.ScrollOnScreenRequested += OnAssetViewVMScrollOnScreenRequested;
            }
        }

        /// <summary>
        /// Called when the TypedInterface state changed
        /// </summary>
        /// <param name="sender">The TypedInterface</param>
        /// <param name="args">The state property changed event arguments</param>
        protected void OnAssetViewVMStateChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractStateVM> args)
        {
            // Any state change retries the initial scroll effect, because
            // TryToStartFlowPanelAnimation only starts it once the state is nominal.
            TryToStartFlowPanelAnimation();
        }

        /// <summary>
        /// Called when TypedInterface requests a scroll
        /// </summary>
        /// <param name="sender">The TypedInterface</param>
        /// <param name="e">Generic raised event arguments</param>
        protected virtual void OnAssetViewVMScrollOnScreenRequested(object sender, IFWGenericEventArgs<int> e)
        {
            // Nothing happens before the panel is found, which InitializeInternalPanel does once
            // the template is applied.
            if (m_refInternalPanel != null)
            {
                int nIndex = e.Param;
                // Integer half of the visible window: for MaxVisibleItems 5 or 4, nDelta is 2.
                int nDelta = (this.TypedInterface.MaxVisibleItems / 2);
                // With nDelta 2 and focus 3, a request for 8 moves focus to 6 so that 8 sits at
                // the far edge of the window 4..8, and a request for 0 moves focus to 2. Requests
                // inside 1..5 leave the focus alone.
                if (m_refInternalPanel.FocusedCollectionItemIndex + nDelta < nIndex)
                {
                    m_refInternalPanel.FocusedCollectionItemIndex = (nIndex - nDelta);
                }
                else if (m_refInternalPanel.FocusedCollectionItemIndex - nDelta > nIndex)
                {
                    m_refInternalPanel.FocusedCollectionItemIndex = (nIndex + nDelta);
                }
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Called when the internal _AssetsView.CollectionViewControls.IFWAssetFlowCollectionItemsHost is animating
        /// </summary>
        /// <param name="sender">The _AssetsView.CollectionViewControls.IFWAssetFlowCollectionItemsHost</param>
        /// <param name="e">The Routed event arguments</param>
        protected void OnInternalFlowPanelAnimationStarted(object sender, RoutedEventArgs e)
        {
            // Marks the scroll viewer as animating while the panel runs an animation;
            // OnInternalFlowPanelAnimationEnded clears the mark.
            if (m_refInternalScrollViewer != null)
            {
                m_refInternalScrollViewer.IsAnimating = true;
            }
        }

        /// <summary>
        /// Called when the animation is completed
        /// </summary>
        /// <param name="sender">The _AssetsView.CollectionViewControls.IFWAssetFlowCollectionItemsHost</param>
        /// <param name="e">Routed event arguments</param>
        protected void OnInternalFlowPanelAnimationEnded(object sender, RoutedEventArgs e)
        {
            // Marking the routed event handled stops it from travelling further up the tree, even
            // when the panel is already gone.
            e.Handled = true;
            if (m_refInternalPanel == null)
            {
                return;
            }

            if (m_refInternalScrollViewer != null)
            {
                m_refInternalScrollViewer.IsAnimating = false;
            }

            // Notifications fire only when the focus has really changed, points at an item, and
            // the move does not come from the initial scroll effect.
            if (TypedInterface != null && Collection != null 
                && m_refInternalPanel != null && IsLoaded
                && m_refInternalPanel.IsInitialScrollEffectRunning == false
                && m_refInternalPanel.FocusedCollectionItemIndex != -1
                && m_refInternalPanel.OldFocusedCollectionItemIndex != m_refInternalPanel.FocusedCollectionItemIndex)
            {
                TypedInterface.RaiseScrolled();
                // The panel index is zero-based and the reported index one-based: focus 4 is
                // reported as index 5.
                TypedInterface.RaiseReachedIndex((int)m_refInternalPanel.FocusedCollectionItemIndex + 1);

                // SelectedIndex is compared one-based here, so with 10 items it equals ItemsCount
                // when the panel focuses index 9, the last item.
                if (TypedInterface.SelectedIndex == Collection.ItemsCount)
                {
                    TypedInterface.RaiseLastItemReached();
                }

                if (Collection.ItemsCount > 0)
                {
                    // Rebuilds the target of a Previous step from the old focus: old focus 5 with
                    // ScrollBy 3 gives 2, and old focus 1 gives -2, clamped to 0 as Previous does.
                    long nPreviousNewCollectionIndex = m_refInternalPanel.OldFocusedCollectionItemIndex - TypedInterface.ScrollBy;
                    if (nPreviousNewCollectionIndex < 0)
                    {
                        nPreviousNewCollectionIndex = 0;
                    }
                    
                    // Raised only when the new focus matches that target exactly; a jump from
                    // ScrollTo to some other index raises neither move event.
                    if (nPreviousNewCollectionIndex == m_refInternalPanel.FocusedCollectionItemIndex)
                    {
                        TypedInterface.RaiseMovedToPrevious();
                    }

                    // Rebuilds the target of a Next step: old focus 5 with ScrollBy 3 and 7 items
                    // gives 8, clamped to 6, matching the clamp in Next.
                    long nNewCollectionIndex = m_refInternalPanel.OldFocusedCollectionItemIndex + TypedInterface.ScrollBy;
                    if (nNewCollectionIndex > Collection.ItemsCount - 1)
                    {
                        nNewCollectionIndex = Collection.ItemsCount - 1;
                    }

                    if (nNewCollectionIndex == m_refInternalPanel.FocusedCollectionItemIndex)
                    {
                        TypedInterface.RaiseMovedToNext();
                    }
                }
            }

            // The buttons are refreshed after every animation end while the panel exists, even
            // when no notification was raised.
            UpdateNavigationButtonStates();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Scrolls the collection to the index nIndex
        /// </summary>
        /// <param name="nIndex">The index to scroll</param>
        public override void ScrollTo(int nIndex)
        {
            // nIndex is one-based and valid from 1 to ItemsCount, so ScrollTo(1) focuses panel
            // index 0; zero, negative or too large values only log a high-priority error.
            if (CollectionControls != null && m_refInternalPanel != null && nIndex > 0 && nIndex <= Collection.ItemsCount)
            {
                m_refInternalPanel.FocusedCollectionItemIndex = nIndex - 1;
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "ScrollTo: the index '" + nIndex + "' is invalid !", IFWLogPriority.High);
            }
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Initializes collection virtualization properties
        /// </summary>
        protected override void InitializeCollectionVirtualizationProperties()
        {
            //nop
        }

        /// <summary>
        /// Updates _AssetsView.CollectionViewControls.IFWAssetFlowCollectionViewControl.PreviousButton and _AssetsView.CollectionViewControls.IFWAssetFlowCollectionViewControl.NextButton states
        /// </summary>
        protected override void UpdateNavigationButtonStates()
        {
            // Without the panel the focus is unknown, so the buttons keep their last state.
            if (m_refInternalPanel == null)
            {
                return;
            }
            
            if (m_refPARTPreviousBtn != null)
            {
                // Previous is enabled only with at least two items and a focus past the first;
                // with one item both buttons are disabled.
                m_refPARTPreviousBtn.IsEnabled = (Collection != null && Collection.ItemsCount > 1 && m_refInternalPanel.FocusedCollectionItemIndex > 0);
            }

            if (m_refPARTNextBtn != null)
            {
                // Next is enabled only while the focus is before the last item: with 10 items, up
                // to focus 8.
                m_refPARTNextBtn.IsEnabled = (Collection != null && Collection.ItemsCount > 1 && m_refInternalPanel.FocusedCollectionItemIndex < (Collection.ItemsCount - 1));
            }
        }

        /// <summary>
        /// Goes to the previous item
        /// </summary>
        public override void Previous()
        {
            if (TypedInterface != null && m_refInternalPanel != null && Collection != null)
            {
                // Running panel animations are broken off before the focus moves, so the new step
                // starts from the current position.
                m_refInternalPanel.BreakAnimations();
                // Clamped at the first item: focus 2 with ScrollBy 3 gives max(-1, 0) = 0.
                m_refInternalPanel.FocusedCollectionItemIndex = Math.Max(m_refInternalPanel.FocusedCollectionItemIndex - TypedInterface.ScrollBy, 0);
            }
        }

        /// <summary>
        /// Goes to the next item
        /// </summary>
        public override void Next()
        {
            if (TypedInterface != null && m_refInternalPanel != null && Collection != null)
            {
                m_refInternalPanel.BreakAnimations();
                // Clamped at the last item: focus 8 with ScrollBy 3 and 10 items gives min(11, 9)
                // = 9. With an empty collection the result is -1, the value the animation-end
                // handler treats as no focus.
                m_refInternalPanel.FocusedCollectionItemIndex = Math.Min(m_refInternalPanel.FocusedCollectionItemIndex + TypedInterface.ScrollBy, Collection.ItemsCount - 1);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Updates _AssetsView.CollectionViewControls.IFWAssetFlowCollectionViewControl.IFWCaptureThief properties
        /// </summary>
        protected override void UpdateCaptureThiefProperties()
        {
            if (m_refInternalScrollViewer != null && TypedInterface != null)
            {
                // Lets an ancestor take mouse capture from the scroll viewer; the orientation
                // follows the view model's axis, Left for horizontal and Top otherwise.
                IFWCaptureThief.SetAllowsParentToStealCapture(m_refInternalScrollViewer, true);
                IFWCaptureThief.SetParentStealCaptureOrientation(m_refInternalScrollViewer,
                    TypedInterface.Axis == IFWAxis.Horizontal ? IFWOrientation.Left : IFWOrientation.Top);
            }
        }

        /// <summary>
        /// Gets template parts
        /// </summary>
        protected override void GetTemplateParts()
        {
            base.GetTemplateParts();
            // The cast yields null when the template has no PART_Background or it has another
            // type.
            m_refPARTBackground = GetTemplateChild("PART_Background") as IFWStratoFrame;
        }

        /// <summary>
        /// Clears template parts
        /// </summary>
        protected override void ClearTemplateParts()
        {
            base.ClearTemplateParts();
            m_refPARTBackground = null;
            // The binding has to be removed while m_refInternalPanel is still set, because
            // RemoveSelectedIndexBinding needs the panel to clear it; the other order would leave
            // the binding on the old panel.
            RemoveSelectedIndexBinding();
            m_refInternalPanel = null;
        }

        /// <summary>
        /// Unbinds from template parts
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            base.UnbindFromTemplateParts();
            // Detaching the animation handlers stops a panel from a discarded template from
            // calling back into this control.
            if (m_refInternalPanel != null)
            {
                m_refInternalPanel.AnimationStarted -= OnInternalFlowPanelAnimationStarted;
                m_refInternalPanel.AnimationEnded -= OnInternalFlowPanelAnimationEnded;
            }
        }

        /// <summary>
        /// Initializes template parts according to asset view view model
        /// </summary>
        /// <param name="refAssetViewVM">The asset view view model</param>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWAssetFlowCollectionViewVM refAssetViewVM)
        {
            // Navigation buttons and loading state are refreshed before the base initialization
            // runs.
            UpdateNavigationButtonStates();
            UpdateLoadingState();
            base.InitializeTemplatePartsFromAssetViewVM(refAssetViewVM);
        }

        /// <summary>
        /// Initializes internal panel
        /// </summary>
        protected override void InitializeInternalPanel()
        {
            if (TypedInterface != null && m_refInternalScrollViewer != null)
            {
                // The panel is searched for in the scroll viewer's visual tree, so it can only be
                // found after the template is applied and both TypedInterface and the scroll
                // viewer exist.
                m_refInternalPanel = IFWVisualHelper.FindDescendants<IFWAssetFlowCollectionItemsHost>(m_refInternalScrollViewer);
                if (m_refInternalPanel != null)
                {
                    m_refInternalPanel.AnimationStarted += OnInternalFlowPanelAnimationStarted;
                    m_refInternalPanel.AnimationEnded += OnInternalFlowPanelAnimationEnded;
                    // The binding is set before the animation attempt so the panel's focus already
                    // follows SelectedIndex when the initial effect may start.
                    UpdateSelectedIndexBinding();
                    TryToStartFlowPanelAnimation();
                }
            }
        }

        /// <summary>
        /// Called when is synchronized changed
        /// </summary>
        /// <param name="oldIsSynchronized">The old value of is synchronized</param>
        /// <param name="newIsSynchronized">The new value of is synchronized</param>
        protected override void OnIsSynchronizedChanged(bool oldIsSynchronized, bool newIsSynchronized)
        {
            base.OnIsSynchronizedChanged(oldIsSynchronized, newIsSynchronized);

            // On becoming synchronized, either the deferred initial effect runs once, with the
            // flag cleared first, or the focus is realigned to the view model: SelectedIndex 3
            // gives panel focus 2.
            if (newIsSynchronized)
            {
                if (m_bHasToStartInitialScrollEffect)
                {
                    m_bHasToStartInitialScrollEffect = false;
                    if (m_refInternalPanel != null)
                    {
                        m_refInternalPanel.StartInitialScrollEffect();
                    }
                }
                else if(TypedInterface != null && m_refInternalPanel != null)
                {
                    m_refInternalPanel.FocusedCollectionItemIndex = TypedInterface.SelectedIndex - 1;
                    m_refInternalPanel.UpdateFocusedItems();
                }
            }
        }

        /// <summary>
        /// Starts the flow panel animation if it's possible
        /// </summary>
        protected void TryToStartFlowPanelAnimation()
        {
            // Does nothing without the panel or the view model, or when the view model has the
            // initial scroll effect turned off.
            if (m_refInternalPanel == null || TypedInterface == null || TypedInterface.InitialScrollEffect == false)
            {
                return;
            }

            // Outside the nominal state or before the panel is loaded nothing is recorded; a later
            // state change or panel initialization calls this method again.
            if (TypedInterface.State is IFWNominalStateVM && m_refInternalPanel.IsLoaded)
            {
                if (IsSynchronized)
                {
                    m_refInternalPanel.StartInitialScrollEffect();
                }
                else
                {
                    // Deferred: OnIsSynchronizedChanged starts the effect when synchronization
                    // becomes true.
                    m_bHasToStartInitialScrollEffect = true;
                }
            }
        }

        /// <summary>
        /// Updates the _AssetsView.CollectionViewControls.IFWAssetFlowCollectionViewControl.SelectedIndex <see cref="Binding"/>
        /// </summary>
        protected void UpdateSelectedIndexBinding()
        {
            // Any earlier binding is cleared first, so only one binding targets the panel's
            // focused index.
            if (m_selectedIndexBinding != null)
            {
                RemoveSelectedIndexBinding();
            }

            // The path goes through this control's TypedInterface, so the binding follows a
            // swapped view model without being rebuilt. Two-way mode writes focus changes from
            // Next, Previous, ScrollTo or the panel back to SelectedIndex through
            // IFWNumericAddConverter with parameter -1.
            m_selectedIndexBinding = new Binding()
            {
                Converter = new IFWNumericAddConverter(),
                ConverterParameter = -1,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("TypedInterface.SelectedIndex"),
                Source = this
            };
            BindingOperations.SetBinding(m_refInternalPanel, IFWAssetFlowCollectionItemsHost.FocusedCollectionItemIndexProperty, m_selectedIndexBinding);
        }

        /// <summary>
        /// Removes the _AssetsView.CollectionViewControls.IFWAssetFlowCollectionViewControl.SelectedIndex <see cref="Binding"/>
        /// </summary>
        protected void RemoveSelectedIndexBinding()
        {
            if (m_selectedIndexBinding != null)
            {
                // The binding can only be cleared on a panel that is still referenced; the field
                // is reset either way, so a later UpdateSelectedIndexBinding starts fresh.
                if (m_refInternalPanel != null)
                {
                    BindingOperations.ClearBinding(m_refInternalPanel, IFWAssetFlowCollectionItemsHost.FocusedCollectionItemIndexProperty);
                }

                m_selectedIndexBinding = null;
            }
        }
        #endregion
        #endregion
    }
}
