using SellaNex.Assets.Collections;
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Class CircularPanelAnglePropertyDefinitionVM.
    /// </summary>
    public class CircularPanelAnglePropertyDefinitionVM : DesignDotNetModelPropertyDefinitionVM
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CircularPanelAnglePropertyDefinitionVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The ref services locator.</param>
        public CircularPanelAnglePropertyDefinitionVM(IIFWServicesLocator refServicesLocator, PartEnumType ePartEnumType, IFWPropertyInfo refPropertyInfos)
            : base(refServicesLocator, ePartEnumType, refPropertyInfos)
        {
            // The panel label is "Collection size", while the runtime property behind it is the
            // one stored as "CircularPanelAngle".
            this.Name = "Collection size";
            this.Description = "Distance, in degrees, covered by the circular collection";
        }

        /// <summary>
        /// Creates the design property.
        /// </summary>
        /// <param name="refProvider">The ref provider.</param>
        /// <returns>Property instance design</returns>
        public override SellaNex.Composer.Common.DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            // The provider is expected to be a local composite whose definition is a
            // DesignLocalCompositeDefinitionVM. Any other provider makes refView null and throws
            // here.
            DesignLocalCompositeVM refView = refProvider as DesignLocalCompositeVM;
            return new CircularPanelAnglePropertyVM(refView.ServicesLocator,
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
            // The editor limits input to 0 to 360 degrees with a precision of 1.
            PropertyEditor refResult = new RangePropertyEditor(this.ServicesLocator, refProperty as CircularPanelAnglePropertyVM)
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
