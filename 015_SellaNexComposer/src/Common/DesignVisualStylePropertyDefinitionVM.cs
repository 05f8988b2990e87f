/*
 * Defines the Style property of an item: a non-bindable value of type
 * AbstractDesignVisualStyleDefinition that cannot be edited across a multiple selection. It
 * creates a DesignVisualStylePropertyVM from the model of the local composite definition. It also
 * overrides CreatePropertyEditor to supply a dedicated VisualStylePropertyEditor.
 */
using System;
using SellaNex.Collections;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    public class DesignVisualStylePropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        public override bool IsBindable
        {
            get
            {
                return false;
            }
        }

        public DesignVisualStylePropertyDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            Name = "Style";
            Description = "Change this item's style";
            ValueType = new DesignExplicitTypeVM(typeof(AbstractDesignVisualStyleDefinition));
        }

        /// <summary>
        /// Same cast requirements as the other definitions: the provider must be a
        /// DesignLocalCompositeVM with a DesignLocalCompositeDefinitionVM definition, or a null
        /// reference is dereferenced.
        /// </summary>
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            DesignLocalCompositeVM refLocalComposite = refProvider as DesignLocalCompositeVM;

            return new DesignVisualStylePropertyVM(refLocalComposite.ServicesLocator, (refLocalComposite.Definition as DesignLocalCompositeDefinitionVM).Model, this);
        }

        /// <summary>
        /// False for every provider; the argument is not inspected.
        /// </summary>
        public override bool AllowMultiselectionEdition(IPropertiesProvider refProvider)
        {
            return false;
        }

        /// <summary>
        /// Builds the editor from this definition's services locator and the property being edited.
        /// </summary>
        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            return new VisualStylePropertyEditor(ServicesLocator, refProperty);
        }

        public override void Dispose()
        {
            //Do not reset the base's properties because the reference info need to be hold for this class
            base.Dispose();
        }
    }
}
