/*
 * Icon set whose constructor assigns the six ActionButtonIcon names (small, default and big, each
 * with an Over variant) to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet
{
    public class TriggerIconDefinition : IconsSetDefinition
    {
        public TriggerIconDefinition()
        {
            SmallIcon = "SmallActionButtonIcon";
            SmallIconOver = "SmallActionButtonIconOver";
            Icon = "ActionButtonIcon";
            IconOver = "ActionButtonIconOver";
            BigIcon = "BigActionButtonIcon";
            BigIconOver = "BigActionButtonIconOver";
        }
    }
}
