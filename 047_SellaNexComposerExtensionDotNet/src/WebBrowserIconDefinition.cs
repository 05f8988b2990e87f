/*
 * Icon set whose constructor assigns the six IFWWebIcon names (small, default and big, each with
 * an Over variant) to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet
{
    public class WebBrowserIconDefinition : IconsSetDefinition
    {

        public WebBrowserIconDefinition()
        {
            SmallIcon = "SmallIFWWebIcon";
            SmallIconOver = "SmallIFWWebIconOver";
            Icon = "IFWWebIcon";
            IconOver = "IFWWebIconOver";
            BigIcon = "BigIFWWebIcon";
            BigIconOver = "BigIFWWebIconOver";
        }

    }
}
