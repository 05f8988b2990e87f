/*
 * Declares a Flash document asset view named CefSharpFlash and shown as Default, which only adds a
 * constructor setting WebEngine to CefSharp.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Web.Contracts;
using SellaNex.Attributes;

namespace SellaNex.Assets.Web.AssetViews
{
	[IFWAssetViewDefinition(Name = "CefSharpFlash", ContractType = typeof(IIFWFlashDocumentContract))]
	[IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    public class IFWCefSharpFlashViewVM : IFWDefaultFlashDocumentViewVM
	{
		public IFWCefSharpFlashViewVM()
		{
			WebEngine = "CefSharp";
		}
	}
}
