/*
 * Icon set whose constructor assigns the six ToggleButtonIcon names (small, default and big, each
 * with an Over variant) to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet
{
    public class ToggleTriggerIconDefinition : IconsSetDefinition
    {
        public ToggleTriggerIconDefinition()
        {
            SmallIcon = "SmallToggleButtonIcon";
            SmallIconOver = "SmallToggleButtonIconOver";
            Icon = "ToggleButtonIcon";
            IconOver = "ToggleButtonIconOver";
            BigIcon = "BigToggleButtonIcon";
            BigIconOver = "BigToggleButtonIconOver";
        }
    }
}
