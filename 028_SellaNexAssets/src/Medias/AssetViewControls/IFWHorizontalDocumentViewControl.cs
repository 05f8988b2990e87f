/*
 * Displays a document's pages side by side in a scrolling view, and ties the scroll viewer's
 * indicator to the view model's ShowCurtainShadows flag. When the typed interface is swapped, the
 * flag-change handler moves from the old view model to the new one, so only the current view model
 * drives the indicator. The indicator combines the flag with IsScrollingEnabled when the scroll
 * viewer is initialized or scrolling is toggled. It follows the flag alone when the flag changes
 * or template parts are initialized. The current page index comes from dividing the horizontal
 * offset by the page width.
 */
using System.Windows.Controls;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Medias.AssetViewControls
{
  [IFWViewControlDefinition(InterfaceType=typeof(SellaNex.Assets.Medias.AssetViews.IFWHorizontalDocumentViewVM))]
  public class IFWHorizontalDocumentViewControl : IFWAbstractDocumentViewControl
  {
		protected override void UpdatePagesListSize(IIFWDocumentContract refDomainComponent)
		{
		}

		#region Initialization
		protected override void InitializeTemplatePartsFromAssetViewVM(IFWAbstractDocumentViewVM refAssetViewVM)
		{
			base.InitializeTemplatePartsFromAssetViewVM(refAssetViewVM);

			// The view model arrives typed as the abstract document view model, so the flag is
			// read only for the horizontal kind. Any other kind leaves the indicator as the base
			// call set it.
			if (refAssetViewVM != null && refAssetViewVM is IFWHorizontalDocumentViewVM)
				UpdateShowCurtainShadow((refAssetViewVM as IFWHorizontalDocumentViewVM).ShowCurtainShadows);
		}

		protected override void OnTypedInterfaceChanged(IFWAbstractDocumentViewVM refOldValue, IFWAbstractDocumentViewVM refNewValue)
		{
			base.OnTypedInterfaceChanged(refOldValue, refNewValue);

			// Unsubscribing from the old view model before subscribing to the new one stops a
			// replaced view model from still changing this control's indicator.
			if (refOldValue != null && refOldValue is IFWHorizontalDocumentViewVM)
			{
				IFWHorizontalDocumentViewVM refOldTypedInterface = refOldValue as IFWHorizontalDocumentViewVM;
				refOldTypedInterface.ShowCurtainShadowsChanged -= OnInterfaceShowCurtainShadowsChanged;
			}

			if (refNewValue != null && refNewValue is IFWHorizontalDocumentViewVM)
			{
				IFWHorizontalDocumentViewVM refNewTypedInterface = refNewValue as IFWHorizontalDocumentViewVM;
				refNewTypedInterface.ShowCurtainShadowsChanged += OnInterfaceShowCurtainShadowsChanged;
			}
		}

		protected override void InitScrollViewer()
		{
			base.InitScrollViewer();

			// The scroll viewer is null until the template supplies it, so there is nothing to set
			// before then.
			if (m_refScrollViewer != null)
			{
				// Initialize scroll indicator
				if (TypedInterface != null && TypedInterface is IFWHorizontalDocumentViewVM)
					m_refScrollViewer.IsScrollIndicatorDisplayed = IsScrollingEnabled && (TypedInterface as IFWHorizontalDocumentViewVM).ShowCurtainShadows;
				else
					m_refScrollViewer.IsScrollIndicatorDisplayed = IsScrollingEnabled;
			}
		}
		#endregion Initialization

		#region Method

		/// <summary>
		/// Truncates the offset to a whole page count. For example, an offset of 250 with a page
		/// width of 100 gives 2.5, which becomes index 2.
		/// </summary>
		protected override int GetCurrentIndexFromScrollOffset(ScrollChangedEventArgs args)
		{
			// A zero or negative width would make the division meaningless, so index 0 is returned
			// instead.
			if (PageSize.Width > 0)
				return (int)(args.HorizontalOffset / PageSize.Width);

			return 0;
		}

		#endregion Method

		#region Dependency properties

		/// <summary>
		/// This mirrors InitScrollViewer but uses the new value, because the property may not be
		/// read back yet inside the change notification.
		/// </summary>
		protected override void OnIsScrollingEnabledChanged(bool oldIsScrollingEnabled, bool newIsScrollingEnabled)
		{
			base.OnIsScrollingEnabledChanged(oldIsScrollingEnabled, newIsScrollingEnabled);

			if (m_refScrollViewer != null)
			{
				// Initialize scroll indicator
				if (TypedInterface != null && TypedInterface is IFWHorizontalDocumentViewVM)
					m_refScrollViewer.IsScrollIndicatorDisplayed = newIsScrollingEnabled && (TypedInterface  as IFWHorizontalDocumentViewVM).ShowCurtainShadows;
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
