/*
 * Design-time enum description that EnumType ties to ScatterViewInitialViewStates. It attaches an
 * icon name to each of the Maximized, Minimized and Normal values through SetIconifiedEnumValue.
 */
using System;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Assets.Containers;

namespace SellaNex.Composer.Extension.DotNet.Enums
{
    [EnumsDefinition]
    public class InitialViewStateDesignInfos : EnumDesignInfos
    {
        public override Type EnumType
        {
            get
            {
                return typeof(ScatterViewInitialViewStates);
            }
        }

        public InitialViewStateDesignInfos()
        {
            // All three values receive the same icon name, and the third argument is null in every
            // call.
            SetIconifiedEnumValue(ScatterViewInitialViewStates.Maximized, "IFWScatterViewMaximizeIcon", null);
            SetIconifiedEnumValue(ScatterViewInitialViewStates.Minimized, "IFWScatterViewMaximizeIcon", null);
            SetIconifiedEnumValue(ScatterViewInitialViewStates.Normal, "IFWScatterViewMaximizeIcon", null);
        }
    }
}
