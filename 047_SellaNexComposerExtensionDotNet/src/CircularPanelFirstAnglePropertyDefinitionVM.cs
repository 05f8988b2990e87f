/*
 * Describes a circular panel's starting-angle property for the designer. The constructor sets the
 * name and description the user sees. CreateDesignProperty builds a
 * CircularPanelFirstAnglePropertyVM tied to the owning local composite. CreatePropertyEditor
 * returns a range editor for it.
 */
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Extension.DotNet
{
    public class CircularPanelFirstAnglePropertyDefinitionVM : DesignDotNetModelPropertyDefinitionVM
    {
        public CircularPanelFirstAnglePropertyDefinitionVM(IIFWServicesLocator refServicesLocator, PartEnumType ePartEnumType, IFWPropertyInfo refPropertyInfos)
            : base(refServicesLocator, ePartEnumType, refPropertyInfos)
        {
            Name = "Starting point";
            Description = "Distance, in degrees, separating the beginning of the circular collection from vertical";
        }


        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            // refProvider must be a DesignLocalCompositeVM whose Definition is a
            // DesignLocalCompositeDefinitionVM. That definition's runtime instance and Model
            // become the new property's owner and owner model.
            DesignLocalCompositeVM refOwner = refProvider as DesignLocalCompositeVM;

            return new CircularPanelFirstAnglePropertyVM(refOwner.ServicesLocator, (refOwner.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWCompositeVM, 
                (refOwner.Definition as DesignLocalCompositeDefinitionVM).Model, this);
        }


        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            // Values are edited from 0 to 360 with a precision of 1; the property passed in is
            // expected to be a CircularPanelFirstAnglePropertyVM.
            return new RangePropertyEditor(ServicesLocator, refProperty as CircularPanelFirstAnglePropertyVM) { Max = 360, Min = 0, Precision = 1 };
        }


        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
