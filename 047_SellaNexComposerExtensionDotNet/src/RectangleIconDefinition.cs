/*
 * Icon set whose constructor assigns the small, default and big rectangle icon names, each with
 * its Over variant, to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet
{
    public class RectangleIconDefinition : IconsSetDefinition
    {

        public RectangleIconDefinition()
        {
            SmallIcon = "SmallRectangleIcon";
            SmallIconOver = "SmallRectangleIconOver";
            Icon = "RectangleIcon";
            IconOver = "RectangleIconOver";
            BigIcon = "BigRectangleIcon";
            BigIconOver = "BigRectangleIconOver";
        }

    }
}
