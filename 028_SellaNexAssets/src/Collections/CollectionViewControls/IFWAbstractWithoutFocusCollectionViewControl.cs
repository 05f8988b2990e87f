/*
 * Turns both view-model navigation requests and the previous/next button clicks into calls to the
 * abstract Backward and Forward methods, which subclasses implement. When the typed view model is
 * replaced, the navigation handlers move from the old instance to the new one around the base
 * class's own swap. Button enablement is recomputed from the internal scroll viewer's offset,
 * viewport and extent along the owner's axis, after orientation changes and after the scroll
 * viewer is set up.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Collections.CollectionViews;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// Every navigation path in this class ends in Backward or Forward, so subclasses supply the
    /// actual paging in those two methods.
    /// </summary>
    public abstract class IFWAbstractWithoutFocusCollectionViewControl<T> : IFWAbstractIndexCollectionViewControl<T> where T : IFWAbstractWithoutFocusCollectionViewVM
    {
        //
        // Public functions
        //

        public abstract void Backward();
        public abstract void Forward();

        //
        // Protected functions
        //

        protected override void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            // Handlers leave the old view model before the base swap and join the new one after
            // it, so only the current view model can trigger navigation.
            if (refOldValue != null)
            {
                refOldValue.GoToBackwardRequested -= OnAssetViewVMGoToBackwardRequested;
                refOldValue.GoToForwardRequested -= OnAssetViewVMGoToForwardRequested;
            }

            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.GoToBackwardRequested += OnAssetViewVMGoToBackwardRequested;
                refNewValue.GoToForwardRequested += OnAssetViewVMGoToForwardRequested;
            }
        }
        protected virtual void OnAssetViewVMGoToBackwardRequested(object sender, EventArgs e)
        {
            Backward();
        }
        protected virtual void OnAssetViewVMGoToForwardRequested(object sender, EventArgs e)
        {
            Forward();
        }
        protected override void OnPARTPreviousBtnClick(object sender, RoutedEventArgs e)
        {
            Backward();
        }
        protected override void OnPARTNextBtnClick(object sender, RoutedEventArgs e)
        {
            Forward();
        }
        protected override void OnAssetViewVMOrientationChanged(object sender, IFWPropertyChangedEventArgs<IFWAxis> args)
        {
            base.OnAssetViewVMOrientationChanged(sender, args);

            UpdateNavigationButtonStates();
        }
        protected override void InitializeInternalScrollViewer()
        {
            base.InitializeInternalScrollViewer();

            UpdateNavigationButtonStates();
        }
        protected override void UpdateNavigationButtonStates()
        {
            // Returns without change until the view model, both template buttons and the internal
            // scroll viewer all exist, so calls made before template setup do nothing.
            if ((TypedInterface == null) || (m_refPARTNextBtn == null) || (m_refPARTPreviousBtn == null) || (m_refInternalScrollViewer == null))
            {
                return;
            }

            IIFWCollectionWithOrientation refOwnerOrientation = TypedInterface as IIFWCollectionWithOrientation;
            if (refOwnerOrientation == null)
            {
                return;
            }

            if (refOwnerOrientation.Axis == IFWAxis.Horizontal)
            {
                // Next stays enabled while the viewport's far edge is more than one unit short of
                // the extent: offset 880, viewport 100, extent 1000 give 980 < 999, enabled;
                // offset 900 gives 1000 < 999, disabled.
                m_refPARTNextBtn.IsEnabled = (m_refInternalScrollViewer.HorizontalOffset + m_refInternalScrollViewer.ViewportWidth < m_refInternalScrollViewer.ExtentWidth - 1);
                m_refPARTPreviousBtn.IsEnabled = (m_refInternalScrollViewer.HorizontalOffset > 1);
            }
            else
            {
                // Axes other than Horizontal and Vertical leave both buttons in their current
                // state.
                if (refOwnerOrientation.Axis == IFWAxis.Vertical)
                {
                    m_refPARTNextBtn.IsEnabled = (m_refInternalScrollViewer.VerticalOffset + m_refInternalScrollViewer.ViewportHeight < m_refInternalScrollViewer.ExtentHeight - 1);
                    m_refPARTPreviousBtn.IsEnabled = (m_refInternalScrollViewer.VerticalOffset > 1);
                }
            }
        }
    }
}
