/*
 * Binds the CefSharp web page view model to a control that adds nothing to the default web page
 * view control.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Web.AssetViews;

namespace SellaNex.Assets.Web.AssetViewControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWCefSharpWebPageViewVM))]
    public class IFWCefSharpWebPageViewControl : SellaNex.Assets.Web.AssetViewControls.IFWDefaultWebPageViewControl
    {
        public IFWCefSharpWebPageViewControl()
            : base()
        {
        }
    }
}
