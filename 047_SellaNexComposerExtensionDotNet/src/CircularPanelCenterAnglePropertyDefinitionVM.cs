using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Class CircularPanelCenterAnglePropertyDefinitionVM.
    /// </summary>
    public class CircularPanelCenterAnglePropertyDefinitionVM : DesignDotNetModelPropertyDefinitionVM
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CircularPanelCenterAnglePropertyDefinitionVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The ref services locator.</param>
        public CircularPanelCenterAnglePropertyDefinitionVM(IIFWServicesLocator refServicesLocator, PartEnumType ePartEnumType, IFWPropertyInfo refPropertyInfos)
            : base(refServicesLocator, ePartEnumType, refPropertyInfos)
        {
            // The panel label is "Midpoint", and its description says it is derived from the
            // starting point and collection size.
            this.Name = "Midpoint";
            this.Description = "Distance, in degrees, from the Starting Point to a point halfway through the collection. This property is automatically calculated using the \"Starting point\" and \"Collection size\" values.  Useful, for example, as an input value when spawning a new Circular Panel collection around an existing collection";
        }

        /// <summary>
        /// Creates the design property.
        /// </summary>
        /// <param name="refProvider">The ref provider.</param>
        /// <returns>Property instance design</returns>
        public override SellaNex.Composer.Common.DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            // The provider must be a local composite with a DesignLocalCompositeDefinitionVM
            // definition, otherwise refView is null and this line throws.
            DesignLocalCompositeVM refView = refProvider as DesignLocalCompositeVM;
            return new CircularPanelCenterAnglePropertyVM(refView.ServicesLocator,
                (refView.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWCompositeVM,
                ((DesignLocalCompositeDefinitionVM)refView.Definition).Model, this);
        }

        /// <summary>
        /// Creates the property editor.
        /// </summary>
        /// <param name="refProperty">The ref property.</param>
        /// <returns>Value display editor</returns>
        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            // This uses the same 0 to 360 degree range and precision of 1 as the collection size
            // editor.
            PropertyEditor refResult = new RangePropertyEditor(this.ServicesLocator, refProperty as CircularPanelCenterAnglePropertyVM)
            {
                Max = 360,
                Min = 0,
                Precision = 1,
            };
            return refResult;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
