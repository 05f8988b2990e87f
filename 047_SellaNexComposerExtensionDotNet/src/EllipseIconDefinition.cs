/*
 * Icon set whose constructor assigns the small, default and big ellipse icon names, each with its
 * Over variant, to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet
{
    public class EllipseIconDefinition : IconsSetDefinition
    {

        public EllipseIconDefinition()
        {
            SmallIcon = "SmallEllipseIcon";
            SmallIconOver = "SmallEllipseIconOver";
            Icon = "EllipseIcon";
            IconOver = "EllipseIconOver";
            BigIcon = "BigEllipseIcon";
            BigIconOver = "BigEllipseIconOver";
        }

    }
}
