/*
 * This asset-template view action handles two kinds of visual. It looks up the awaited view name
 * in the asset views library and, when that service is registered, in the collection views library
 * too, keeping one result for each. The base class calls GetViewInfos whenever the name or the
 * services locator changes. Apply then builds a view from whichever cached infos fit the visual's
 * type.
 */
using SellaNex.Assets.Assets;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.Assets.Templates.Generic.Actions;
using SellaNex.Assets.Visuals;


namespace SellaNex.Assets.Templates.Asset.Actions
{
	public class IFWAssetTemplateSetViewAction : IFWTemplateSetViewAction<IFWVisualVM>
	{
		protected IFWViewInfos m_refCollectionViewInfos;//This memorizes the viewinfos once the awaitedviewname is found in any library. If not it's null.

		protected override IFWViewInfos GetViewInfos()
		{
			if (ServicesLocator != null && AwaitedViewName != null)
			{
				if (ServicesLocator.HasService<IIFWCollectionViewsLibrary>())
				{
					//this is made for configuration but could make the same for other kind
					m_refCollectionViewInfos = ServicesLocator.Resolve<IIFWCollectionViewsLibrary>().GetInfos(AwaitedViewName);
				}
				return ServicesLocator.Resolve<IIFWAssetViewsLibrary>().GetInfos(AwaitedViewName);
			}
			return null;
		}

		public override IFWTemplatesApplyResult Apply(IFWVisualVM refVisual, IFWTemplateContext refContext)
		{
			// A visual whose view was already set by its model is left alone, and the empty result
			// is returned.
			if (refVisual == null || refVisual.HasVisualBeenSetByModel) return IFWTemplatesApplyResult.EmptyResult;

			// An asset VM gets a view built from the asset library infos, and the result reports
			// AffectsStyle.
			if (refVisual is IFWAssetVM && m_refViewInfos != null)
			{
				var refViewsLibrary = ServicesLocator.Resolve<IIFWAssetViewsLibrary>();

				((IFWAssetVM)refVisual).AssetView = refViewsLibrary.Create(m_refViewInfos as IFWAssetViewInfos);
				return new IFWTemplatesApplyResult { AffectsStyle = true };

			}
			// This is reached only when the asset branch did not return, so a visual that is both
			// kinds, with asset infos found, gets the asset view.
			if (refVisual is IFWCollectionVM && m_refCollectionViewInfos != null)
			{
				var refViewsLibrary = ServicesLocator.Resolve<IIFWCollectionViewsLibrary>();

				((IFWCollectionVM)refVisual).CollectionView = refViewsLibrary.Create(m_refCollectionViewInfos as IFWCollectionViewInfos);
				return new IFWTemplatesApplyResult { AffectsStyle = true };

			}
			return IFWTemplatesApplyResult.EmptyResult;
		}

		public override void Dispose()
		{
			// Only the collection infos are cleared here; the base Dispose clears the name and the
			// asset infos.
			m_refCollectionViewInfos = null;
			base.Dispose();
		}
	}
}
