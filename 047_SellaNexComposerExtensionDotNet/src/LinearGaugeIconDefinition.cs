/*
 * Icon set for a linear gauge: the constructor sets the display Name to "Linear Gauge" and fills
 * the small, default and big icon names and their Over names.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet
{
    public class LinearGaugeIconDefinition : IconsSetDefinition
    {
        
        public LinearGaugeIconDefinition()
        {
            Name = "Linear Gauge";
            SmallIcon = "SmallLinearGaugeIcon";
            SmallIconOver = "SmallLinearGaugeIconOver";
            BigIcon = "BigLinearGaugeIcon";
            BigIconOver = "BigLinearGaugeIcon";
            Icon = "LinearGaugeIcon";
            IconOver = "LinearGaugeIconOver";
        }

    }
}
