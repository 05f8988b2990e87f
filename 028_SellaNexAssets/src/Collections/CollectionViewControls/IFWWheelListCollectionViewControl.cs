/*
 * Drives a wheel-style list for an IFWWheelListCollectionViewVM by finding the
 * IFWWheelListItemsHost inside the internal scroll viewer. Its FocusedItemIndex is kept two-way
 * bound to the view model's SelectedIndex through a converter given -1, the same SelectedIndex - 1
 * mapping used by the direct assignments here. When the panel's scroll animation ends on a new
 * index, the view model's navigation events are raised. While the view model is in the nominal
 * state with InitialScrollEffect on, and the viewer is loaded and visible, a storyboard plays a
 * short hint scroll. Hiding the control or finishing that scroll stops the storyboard and
 * refocuses the selection.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Common;
using SellaNex.Assets.States;
using SellaNex.Common;
using SellaNex.Controls.Common;
using SellaNex.Controls.Containers;
using SellaNex.Converters;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Styles.Strato.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    #region IFW Class

    /// <summary>
    /// A view control for item list.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWWheelListCollectionViewVM))]
    public class IFWWheelListCollectionViewControl : IFWAbstractFocusCollectionViewControl<IFWWheelListCollectionViewVM>
    {
        #region Constants

        /// <summary>
        /// Milliseconds per hint-scroll leg; the IsAnimating track is twice this long when the
        /// scroll reverses.
        /// </summary>
        public const double INITIAL_SCROLL_DURATION = 1000f;

        #endregion

        #region Members

        //Ref
        protected IFWWheelListItemsHost m_refInternalPanel;

        /// <summary>
        /// Held so a later call can stop, remove and drop the running hint scroll.
        /// </summary>
        protected Storyboard m_stbInitialScrollEffect;
        /// <summary>
        /// Non-null only while FocusedItemIndex is bound, which tells the remove helper there is
        /// something to clear.
        /// </summary>
        protected Binding m_selectedIndexBinding;

        #endregion

        #region Properties

        /// <summary>
        /// The wheel never wraps past its first or last item.
        /// </summary>
        public override bool IsLoop
        {
            get { return false; }
        }

        #endregion

        #region Events Management

        /// <summary>
        /// Hiding resets the panel to the selected item and cancels any hint scroll. Any other
        /// change tries to start the hint scroll, which exits at once without a view model.
        /// </summary>
        protected override void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            base.OnIsVisibleChanged(sender, e);

            if (IsVisible == false && TypedInterface != null)
            {
                SetInternalPanelFocusedItemIndex(TypedInterface.SelectedIndex - 1);
                CleanUpInitialScrollEffect();
            }
            else
                TryToStartScrollViewerAnimation();
        }

        #endregion

        #region View Management

        /// <summary>
        /// Event hooks come before the hint scroll so the panel's AnimationStarted and
        /// AnimationEnded reach this control. The binding is set last, once the panel is known.
        /// </summary>
        protected override void InitializeInternalPanel()
        {
            if (TypedInterface != null && m_refInternalScrollViewer != null)
            {
                m_refInternalPanel = this.m_refInternalScrollViewer.FindDescendants<IFWWheelListItemsHost>();
                if (m_refInternalPanel != null)
                {
                    m_refInternalPanel.AnimationStarted += OnInternalPanelAnimationStarted;
                    m_refInternalPanel.AnimationEnded += OnInternalPanelAnimationEnded;

                    TryToStartScrollViewerAnimation();

                    UpdateSelectedIndexBinding();
                }
            }
        }

        protected override void UpdateCaptureThiefProperties()
        {
            if (m_refInternalScrollViewer == null || TypedInterface == null)
                return;

            IFWCaptureThief.SetAllowsParentToStealCapture(m_refInternalScrollViewer, true);
            // Horizontal maps to horizontal stealing; every other axis value gets vertical.
            IFWCaptureThief.SetParentStealCaptureOrientation(m_refInternalScrollViewer, TypedInterface.Axis == IFWAxis.Horizontal ? IFWOrientation.Horizontal : IFWOrientation.Vertical);
        }

        protected override void ClearTemplateParts()
        {
            base.ClearTemplateParts();

            // Runs before the panel is nulled, because clearing the binding needs the panel
            // reference.
            RemoveSelectedIndexBinding();
            this.m_refInternalPanel = null;
        }

        protected override void InitializeCollectionVirtualizationProperties()
        {
            if (Collection != null)
            {
                // Realization starts at item 0, and the collection is marked as set up by this
                // view.
                Collection.FirstRealizedItemIndex = 0;
                Collection.MaxRealizedItemsCount = -1;

                Collection.HasBeenInitializedByView = true;
            }
        }

        protected override void OnTypedInterfaceChanged(IFWWheelListCollectionViewVM refOldValue, IFWWheelListCollectionViewVM refNewValue)
        {
            // StateChanged is moved from the old to the new view model, so only the current one
            // can trigger the hint scroll.
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
                refOldValue.StateChanged -= OnInterfaceStateChanged;

            if (refNewValue != null)
                refNewValue.StateChanged += OnInterfaceStateChanged;
        }

        protected override void UnbindFromTemplateParts()
        {
            base.UnbindFromTemplateParts();

            if (this.m_refInternalPanel != null)
            {
                this.m_refInternalPanel.AnimationStarted -= OnInternalPanelAnimationStarted;
                this.m_refInternalPanel.AnimationEnded -= OnInternalPanelAnimationEnded;
            }
        }

        protected override void OnCollectionIsReadyForRealizingItemsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // When items become ready and the list has no selection, the list is seeded with the
            // 0-based form of the view model's SelectedIndex.
            if (args.NewValue == true && this.m_refPARTList != null && this.m_refPARTList.SelectedIndex == -1)
                this.m_refPARTList.SelectedIndex = TypedInterface.SelectedIndex - 1;
        }

        #endregion

        #region Internal Logic

        protected void OnInternalPanelAnimationStarted(object sender, RoutedEventArgs e)
        {
            if (this.m_refInternalScrollViewer != null)
                this.m_refInternalScrollViewer.IsAnimating = true;
        }

        protected void OnInternalPanelAnimationEnded(object sender, RoutedEventArgs e)
        {
            // Marks the routed event handled so it goes no further up the tree.
            e.Handled = true;

            if (this.m_refInternalPanel == null)
                return;

            if (this.m_refInternalScrollViewer != null)
                this.m_refInternalScrollViewer.IsAnimating = false;

            // Events fire only when the focus actually moved to a valid index and the control is
            // loaded.
            if (TypedInterface != null && Collection != null && this.m_refInternalPanel != null && IsLoaded == true &&
                m_refInternalPanel.FocusedItemIndex >= 0 && m_refInternalPanel.OldFocusedItemIndex != m_refInternalPanel.FocusedItemIndex)
            {
                // OldFocusedItemIndex is negative before any earlier focus, so a first landing is
                // not reported as a scroll.
                if (m_refInternalPanel.OldFocusedItemIndex >= 0)
                    TypedInterface.RaiseScrolled();

                // raise the ReachedIndex event
                TypedInterface.RaiseReachedIndex(m_refInternalPanel.FocusedItemIndex + 1);

                if (m_refInternalPanel.FocusedItemIndex + 1 == Collection.ItemsCount)
                    TypedInterface.RaiseLastItemReached();

                if (Collection.ItemsCount > 0)
                {
                    // raise MovedToPrevious event
                    long kPreviousIndex = m_refInternalPanel.OldFocusedItemIndex - TypedInterface.ScrollBy;
                    // With ScrollBy 1, going from old 2 to focused 1 gives 2 - 1 = 1, which raises
                    // MovedToPrevious. From old -1 the result is -2, which cannot match a focus of
                    // 0 or more.
                    if (kPreviousIndex == m_refInternalPanel.FocusedItemIndex)
                        TypedInterface.RaiseMovedToPrevious();

                    // raise MovedToNext event
                    long kNextIndex = m_refInternalPanel.OldFocusedItemIndex + TypedInterface.ScrollBy;
                    // From old 2 to focused 3 gives 2 + 1 = 3, which raises MovedToNext. The old
                    // >= 0 check keeps the first landing out.
                    if (kNextIndex == m_refInternalPanel.FocusedItemIndex && m_refInternalPanel.OldFocusedItemIndex >= 0)
                        TypedInterface.RaiseMovedToNext();
                }
            }
        }

        protected void OnInterfaceStateChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractStateVM> args)
        {
            TryToStartScrollViewerAnimation();
        }

        protected void OnInterfaceInitialFocusItemChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            // Clamped so a SelectedIndex of 0 focuses item 0 rather than -1.
            SetInternalPanelFocusedItemIndex(Math.Max(0, TypedInterface.SelectedIndex - 1));
        }

        protected void OnInitialScrollEffectCompleted(object sender, EventArgs e)
        {
            // Stopping and removing the storyboard releases the offset it held. Setting the
            // focused index afterwards then places the panel on the selection.
            CleanUpInitialScrollEffect();
            SetInternalPanelFocusedItemIndex(TypedInterface.SelectedIndex - 1);
        }

        #endregion

        #region Helpers

        protected void SetInternalPanelFocusedItemIndex(int nIndex)
        {
            // Does nothing until the template's panel has been found.
            if (m_refInternalPanel != null)
                m_refInternalPanel.FocusedItemIndex = nIndex;
        }

        protected virtual void TryToStartScrollViewerAnimation()
        {
            if (m_refInternalScrollViewer == null || TypedInterface == null)
                return;

            // All four conditions must hold. It is called on visibility changes, on state changes
            // and after the panel is found.
            if (TypedInterface.State is IFWNominalStateVM && TypedInterface.InitialScrollEffect == true && m_refInternalScrollViewer.IsLoaded && IsVisible)
                StartIdleAnimation();
        }

        protected void StartIdleAnimation()
        {
            if (m_refInternalScrollViewer == null || TypedInterface == null)
                return;

            // Clears any earlier storyboard and its Completed handler, so only one hint scroll is
            // tracked.
            CleanUpInitialScrollEffect();

            TypedInterface.IsInitialScrollEffectRunning = true;

            // The scroll moves toward the selection. SelectedIndex 4 gives a hint of 3 items, so
            // at ItemWidth 100 it goes from offset 0 to 300 with no reverse. SelectedIndex 1 would
            // give a hint of 0, so it uses 1 instead and auto-reverses, going 0 to 100 and back.
            bool bMustGoBackAtTheEnd = TypedInterface.SelectedIndex == 1;
            int kHintScroll = bMustGoBackAtTheEnd == true ? TypedInterface.SelectedIndex : TypedInterface.SelectedIndex - 1;

            DoubleAnimation kOffsetAnimation = new DoubleAnimation()
            {
                Duration = TimeSpan.FromMilliseconds(INITIAL_SCROLL_DURATION),
                AutoReverse = bMustGoBackAtTheEnd
            };

            if (TypedInterface.Axis == IFWAxis.Horizontal)
            {
                kOffsetAnimation.From = m_refInternalScrollViewer.HorizontalScrollOffset;
                kOffsetAnimation.To = kOffsetAnimation.From + TypedInterface.ItemWidth * kHintScroll;

                Storyboard.SetTargetProperty(kOffsetAnimation, new PropertyPath(IFWScrollViewer.HorizontalScrollOffsetProperty));
            }
            else if (TypedInterface.Axis == IFWAxis.Vertical)
            {
                kOffsetAnimation.From = m_refInternalScrollViewer.VerticalScrollOffset;
                kOffsetAnimation.To = kOffsetAnimation.From + TypedInterface.ItemHeight * kHintScroll;

                Storyboard.SetTargetProperty(kOffsetAnimation, new PropertyPath(IFWScrollViewer.VerticalScrollOffsetProperty));
            }

            QuadraticEase ease = new QuadraticEase()
            {
                EasingMode = EasingMode.EaseInOut
            };

            kOffsetAnimation.EasingFunction = ease;

            // AutoReverse doubles the offset timeline, giving 2000 ms. The IsAnimating track must
            // span the same time.
            double fDuration = INITIAL_SCROLL_DURATION * (bMustGoBackAtTheEnd ? 2 : 1);

            BooleanAnimationUsingKeyFrames kIsAnimatingAnimation = new BooleanAnimationUsingKeyFrames()
            {
                Duration = TimeSpan.FromMilliseconds(fDuration)
            };
            // IsAnimating is held true from the start and set false only at the very end, covering
            // both legs.
            kIsAnimatingAnimation.KeyFrames.Add(new DiscreteBooleanKeyFrame(true, KeyTime.FromPercent(0)));
            kIsAnimatingAnimation.KeyFrames.Add(new DiscreteBooleanKeyFrame(false, KeyTime.FromPercent(1)));

            Storyboard.SetTargetProperty(kIsAnimatingAnimation, new PropertyPath(IFWStratoScrollViewer.IsAnimatingProperty));

            m_stbInitialScrollEffect = new Storyboard();
            m_stbInitialScrollEffect.Children.Add(kOffsetAnimation);
            m_stbInitialScrollEffect.Children.Add(kIsAnimatingAnimation);

            m_stbInitialScrollEffect.Completed += OnInitialScrollEffectCompleted;

            // Started as controllable on the scroll viewer, which the later Stop and Remove calls
            // on that same viewer need.
            m_stbInitialScrollEffect.Begin(m_refInternalScrollViewer, true);
        }

        protected void CleanUpInitialScrollEffect()
        {
            if (TypedInterface != null)
                TypedInterface.IsInitialScrollEffectRunning = false;

            if (m_stbInitialScrollEffect != null)
            {
                m_stbInitialScrollEffect.Completed -= OnInitialScrollEffectCompleted;

                if (m_refInternalScrollViewer != null)
                {
                    m_stbInitialScrollEffect.Stop(m_refInternalScrollViewer);
                    m_stbInitialScrollEffect.Remove(m_refInternalScrollViewer);
                }

                m_stbInitialScrollEffect = null;
            }
        }

        /// <summary>
        /// Any earlier binding is cleared first, so the panel never holds two. The path goes
        /// through this control's TypedInterface, so the binding follows a replaced view model.
        /// </summary>
        protected void UpdateSelectedIndexBinding()
        {
            if (m_selectedIndexBinding != null)
                RemoveSelectedIndexBinding();

            this.m_selectedIndexBinding = new Binding()
            {
                Converter = new IFWNumericAddConverter(),
                ConverterParameter = -1,
                Mode = System.Windows.Data.BindingMode.TwoWay,
                Path = new PropertyPath("TypedInterface.SelectedIndex"),
                Source = this
            };

            // Two-way, so focus changes made by the panel are written back to SelectedIndex.
            BindingOperations.SetBinding(m_refInternalPanel, IFWWheelListItemsHost.FocusedItemIndexProperty, m_selectedIndexBinding);
        }

        protected void RemoveSelectedIndexBinding()
        {
            // The field is reset even when the panel is already gone, so a later update starts
            // fresh.
            if (m_selectedIndexBinding != null)
            {
                if (m_refInternalPanel != null)
                    BindingOperations.ClearBinding(m_refInternalPanel, IFWWheelListItemsHost.FocusedItemIndexProperty);

                m_selectedIndexBinding = null;
            }
        }

        #endregion
    }

    #endregion
}
