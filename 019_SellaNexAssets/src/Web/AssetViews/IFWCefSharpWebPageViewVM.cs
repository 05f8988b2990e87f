using SellaNex.Assets.Attributes;
using SellaNex.Assets.Web.Contracts;
using SellaNex.Attributes;

namespace SellaNex.Assets.Web.AssetViews
{
    /// <summary>
    /// Web page view that renders its content with the CefSharp engine
    /// </summary>
    [IFWAssetViewDefinition(Name = "CefSharp", ContractType = typeof(IIFWWebPageContract))]
    [IFWComposerAttribute(DisplayedName = "Default", IsBrowsable = true)]
    public class IFWCefSharpWebPageViewVM : IFWDefaultWebPageViewVM
    {
        public IFWCefSharpWebPageViewVM()
            : base()
        {
            // Sets the engine name after the base constructor runs, so it overrides any default
            // the base view assigns; it matches the "CefSharp" name in the view definition
            // attribute.
            WebEngine = "CefSharp";
        }
    }
}
