/*
 * Displays a document's pages stacked vertically in a scrolling view, and ties the scroll viewer's
 * indicator to the view model's ShowCurtainShadows flag. When the typed interface is swapped, the
 * flag-change handler moves from the old view model to the new one, so only the current one drives
 * the indicator. The indicator combines the flag with IsScrollingEnabled when the scroll viewer is
 * initialized or scrolling is toggled, and follows the flag alone when it changes or template
 * parts are initialized. The current page index comes from dividing the vertical offset by the
 * page height.
 */
using System.Windows;
using System.Windows.Controls;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Medias.AssetViewControls
{
  [IFWViewControlDefinition(InterfaceType=typeof(SellaNex.Assets.Medias.AssetViews.IFWVerticalDocumentViewVM))]
  public class IFWVerticalDocumentViewControl : IFWAbstractDocumentViewControl
  {
		protected override void UpdatePagesListSize(IIFWDocumentContract refDomainComponent)
		{
		}

		#region Initialization
		protected override void InitializeTemplatePartsFromAssetViewVM(IFWAbstractDocumentViewVM refAssetViewVM)
		{
			base.InitializeTemplatePartsFromAssetViewVM(refAssetViewVM);

			// Only the vertical kind of view model carries the curtain-shadow flag read here. Any
			// other kind leaves the indicator as the base call set it.
			if (refAssetViewVM != null && refAssetViewVM is IFWVerticalDocumentViewVM)
				UpdateShowCurtainShadow((refAssetViewVM as IFWVerticalDocumentViewVM).ShowCurtainShadows);
		}

		protected override void OnTypedInterfaceChanged(IFWAbstractDocumentViewVM refOldValue, IFWAbstractDocumentViewVM refNewValue)
		{
			base.OnTypedInterfaceChanged(refOldValue, refNewValue);

			// Unsubscribing before subscribing stops a replaced view model from still changing
			// this control's indicator.
			if (refOldValue != null && refOldValue is IFWVerticalDocumentViewVM)
			{
				IFWVerticalDocumentViewVM refOldTypedInterface = refOldValue as IFWVerticalDocumentViewVM;
				refOldTypedInterface.ShowCurtainShadowsChanged -= OnInterfaceShowCurtainShadowsChanged;
			}

			if (refNewValue != null && refNewValue is IFWVerticalDocumentViewVM)
			{
				IFWVerticalDocumentViewVM refNewTypedInterface = refNewValue as IFWVerticalDocumentViewVM;
				refNewTypedInterface.ShowCurtainShadowsChanged += OnInterfaceShowCurtainShadowsChanged;
			}
		}

		protected override void InitScrollViewer()
		{
            base.InitScrollViewer();

			// The scroll viewer is null until the template supplies it.
			if (m_refScrollViewer != null)
			{
				// Initialize scroll indicator
				if (TypedInterface != null && TypedInterface is IFWVerticalDocumentViewVM)
					m_refScrollViewer.IsScrollIndicatorDisplayed = IsScrollingEnabled && (TypedInterface as IFWVerticalDocumentViewVM).ShowCurtainShadows;
				else
					m_refScrollViewer.IsScrollIndicatorDisplayed = IsScrollingEnabled;
			}

            // Runs after the indicator is set, as the last step of scroll viewer initialization.
            // Its body only checks that a scroll viewer exists.
            UpdateCaptureThiefAttachedProperties();
		}
		#endregion Initialization

		#region Method

		/// <summary>
		/// Truncates the offset to a whole page count. For example, an offset of 1450 with a page
		/// height of 600 gives 2.41, which becomes index 2.
		/// </summary>
		protected override int GetCurrentIndexFromScrollOffset(ScrollChangedEventArgs args)
		{
			// A zero or negative height would make the division meaningless, so index 0 is
			// returned instead.
			if (PageSize.Height > 0)
				return (int)(args.VerticalOffset / PageSize.Height);

			return 0;
		}

        protected void UpdateCaptureThiefAttachedProperties()
        {
            if (m_refScrollViewer != null)
            {
            }
        }
		#endregion Method

		#region Dependency properties

		/// <summary>
		/// Uses the new value passed in rather than reading IsScrollingEnabled back during the
		/// change notification.
		/// </summary>
		protected override void OnIsScrollingEnabledChanged(bool oldIsScrollingEnabled, bool newIsScrollingEnabled)
		{
			base.OnIsScrollingEnabledChanged(oldIsScrollingEnabled, newIsScrollingEnabled);

			if (m_refScrollViewer != null)
			{
				// Initialize scroll indicator
				if (TypedInterface != null && TypedInterface is IFWVerticalDocumentViewVM)
					m_refScrollViewer.IsScrollIndicatorDisplayed = newIsScrollingEnabled && (TypedInterface as IFWVerticalDocumentViewVM).ShowCurtainShadows;
				else
					m_refScrollViewer.IsScrollIndicatorDisplayed = newIsScrollingEnabled;
			}
		}
		#endregion Dependency properties

		#region Event handler

		private void OnInterfaceShowCurtainShadowsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			UpdateShowCurtainShadow(args.NewValue);
		}

		/// <summary>
		/// Sets the indicator straight from the flag, without checking IsScrollingEnabled.
		/// </summary>
		private void UpdateShowCurtainShadow(bool showCurtainShadow)
		{
			if (m_refScrollViewer != null)
				m_refScrollViewer.IsScrollIndicatorDisplayed = showCurtainShadow;
		}
		#endregion Event handler

	}
}
