/*
 * Source property whose default value comes from the definition's DefaultUri when the definition
 * is a DesignSourcePropertyDefinitionVM. The URI is mapped to the matching value view model by its
 * kind. Local and data URIs go through Clone(null) rather than being handed over as-is, while
 * explicit URIs are wrapped by their Data. Any other case falls back to the base default.
 */
using System.Windows;
using System.Windows.Controls;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Media.Animation;

namespace SellaNex.Composer.Common
{
    public class DesignSourcePropertyVM : DesignModelPropertyVM
    {
        public DesignSourcePropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignModelPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
        }
        public override DesignValueVM GetDefaultValue()
        {
            DesignSourcePropertyDefinitionVM refSourceDefinition = this.Definition as DesignSourcePropertyDefinitionVM;
            if (refSourceDefinition != null)
            {
                if (refSourceDefinition.DefaultUri != null)
                {
                    // Checks run in order, and the first matching URI kind decides which value
                    // view model is returned.
                    if (refSourceDefinition.DefaultUri is LocalUriValueModel)
                    {
                        return new DesignLocalUriValueVM((refSourceDefinition.DefaultUri as LocalUriValueModel).Clone(null) as LocalUriValueModel);
                    }
                    if (refSourceDefinition.DefaultUri is DataUriValueModel)
                    {
                        return new DesignDataUriValueVM((refSourceDefinition.DefaultUri as DataUriValueModel).Clone(null) as DataUriValueModel);
                    }
                    if (refSourceDefinition.DefaultUri is ExplicitUriValueModel)
                    {
                        // Unlike the other kinds, an explicit URI is passed on as its raw Data,
                        // not as a model.
                        return new DesignExplicityValueVM((refSourceDefinition.DefaultUri as ExplicitUriValueModel).Data);
                    }
                }
            }
            // Reached for other definition types, a null DefaultUri, or a URI kind not handled
            // above.
            return base.GetDefaultValue();
        }
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
