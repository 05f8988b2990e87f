/*
 * Defines the non-bindable "Background" entry that picks the kind of space background, creating a
 * DesignBackgroundTypePropertyVM from a DesignLocalCompositeVM provider and editing it with a
 * BackgroundTypePropertyEditor.
 */
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Composer.Common
{
    public class DesignBackgroundTypePropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        #region Properties
        public override bool IsBindable
        {
            get { return false; }
        }
        #endregion

        #region Constructors
        public DesignBackgroundTypePropertyDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            this.Name = "Background";
            this.Description = "Space background type: Color/Image/Video";
            // The choice is stored as a plain string, so the Color/Image/Video options named in
            // the description are not limited by the value type itself.
            this.ValueType = new DesignExplicitTypeVM(typeof(string));
        }
        #endregion

        #region Methods
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            var refComposite = refProvider as DesignLocalCompositeVM;

            return new DesignBackgroundTypePropertyVM(refComposite.ServicesLocator, refComposite.Model, this);
        }

        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            // The owner model is forwarded only for a DesignCompositePropertyVM; any other
            // property gets null.
            return new BackgroundTypePropertyEditor(this.ServicesLocator, refProperty, refProperty is DesignCompositePropertyVM ? (refProperty as DesignCompositePropertyVM).OwnerModel : null);
        }
        #endregion
    }
}
