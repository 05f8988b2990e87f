/*
 * Adds no behaviour of its own: it reuses the default Flash document view control and ties it, by
 * attribute, to IFWCefSharpFlashViewVM.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Web.AssetViews;

namespace SellaNex.Assets.Web.AssetViewControls
{
	[IFWViewControlDefinition(InterfaceType = typeof(IFWCefSharpFlashViewVM))]
	public class IFWCefSharpFlashViewControl : IFWDefaultFlashDocumentViewControl
	{
		/// <summary>
		/// Only calls the base constructor; all setup comes from the base class.
		/// </summary>
		public IFWCefSharpFlashViewControl() : base()
		{
		}
	}
}
