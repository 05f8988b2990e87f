/*
 * Icon set whose constructor assigns the six ScratchCardIcon names (small, default and big, each
 * with an Over variant) to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet
{
    public class ScratchCardIconDefinition : IconsSetDefinition
    {

        public ScratchCardIconDefinition()
        {
            SmallIcon = "SmallScratchCardIcon";
            SmallIconOver = "SmallScratchCardIconOver";
            Icon = "ScratchCardIcon";
            IconOver = "ScratchCardIconOver";
            BigIcon = "BigScratchCardIcon";
            BigIconOver = "BigScratchCardIconOver";
        }

    }
}
