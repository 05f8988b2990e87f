/*
 * Property definition that is always bindable and allows editing across a multiple selection only
 * when every selected composite is a visual in the "WPF 3D" renderer context.
 */
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System.Linq;

namespace SellaNex.Composer.Common
{
    public class Design3DOnlyPropertyDefinitionVM : DesignModelPropertyDefinitionVM
    {
        #region Properties

        public override bool IsBindable
        {
            get { return true; }
        }
        #endregion

        #region Constructors

        public Design3DOnlyPropertyDefinitionVM(IIFWServicesLocator refServicesLocator, PartEnumType ePartType, IFWPropertyInfo refPropertyInfos)
            : base(refServicesLocator, ePartType, refPropertyInfos)
        {
        }
        #endregion

        #region Methods

        public override bool AllowMultiselectionEdition(IPropertiesProvider refProvider)
        {
            // The query counts composites whose runtime instance is not an IFWVisualVM or has a
            // CurrentRendererContext other than "WPF 3D". A count of zero allows editing, so an
            // empty selection returns true, and any other provider type returns false.
            if(refProvider is CompositesSelectionAgregateVM)
            {

                return (((refProvider as CompositesSelectionAgregateVM).Composites.Where(item => !(item.Definition.RuntimeInstanceId is SellaNex.Assets.Visuals.IFWVisualVM) || 
                    (item.Definition.RuntimeInstanceId as SellaNex.Assets.Visuals.IFWVisualVM).CurrentRendererContext != "WPF 3D").Count()) == 0 ? true : false);
            }

            return false;

        }
        #endregion
    }
}
