/*
 * Icon set whose constructor assigns the six IFWObject3DIcon names (small, default and big, each
 * with an Over variant) to the IconsSetDefinition properties.
 */
using SellaNex.Composer.Common.Infos;
using System.Windows;
namespace SellaNex.Composer.Assets.AssetView
{
    public class Object3DIconDefinition : IconsSetDefinition
    {
        public Object3DIconDefinition()
        {
            base.SmallIcon = "SmallIFWObject3DIcon";
            base.SmallIconOver = "SmallIFWObject3DIconOver";
            base.Icon = "IFWObject3DIcon";
            base.IconOver = "IFWObject3DIconOver";
            base.BigIcon = "BigIFWObject3DIcon";
            base.BigIconOver = "BigIFWObject3DIconOver";
        }
    }
}
