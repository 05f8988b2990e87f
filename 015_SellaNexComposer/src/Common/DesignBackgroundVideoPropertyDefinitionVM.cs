/*
 * Defines the non-bindable "Video" entry of a space background, typed as a Uri; it mirrors the
 * Image definition, creating a DesignBackgroundVideoPropertyVM from a DesignLocalCompositeVM
 * provider and editing it through SpaceBackgroundAssetPropertyEditor.
 */
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignBackgroundVideoPropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        #region Properties
        public override bool IsBindable
        {
            get { return false; }
        }
        #endregion

        #region Constructors
        public DesignBackgroundVideoPropertyDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            this.Name = "Video";
            this.Description = "Video";
            this.ValueType = new DesignExplicitTypeVM(typeof(System.Uri));
        }
        #endregion

        #region Methods
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            // A provider other than DesignLocalCompositeVM makes this cast null and the next line
            // throw.
            var refComposite = refProvider as DesignLocalCompositeVM;

            return new DesignBackgroundVideoPropertyVM(refComposite.ServicesLocator, refComposite.Model, this);
        }

        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            // Passing "Video" rather than "Image" is the only difference from the Image
            // definition's editor call.
            return new SpaceBackgroundAssetPropertyEditor(this.ServicesLocator, refProperty, refProperty is DesignCompositePropertyVM ? (refProperty as DesignCompositePropertyVM).OwnerModel : null, "Video");
        }
        #endregion
    }
}
