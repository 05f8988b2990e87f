/*
 * Defines the non-bindable "Image" entry of a space background, typed as a Uri, and supplies both
 * its design property, built from a DesignLocalCompositeVM provider's services locator and model,
 * and its editor, a SpaceBackgroundAssetPropertyEditor.
 */
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignBackgroundImagePropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        #region Properties
        public override bool IsBindable
        {
            get { return false; }
        }
        #endregion

        #region Constructors
        public DesignBackgroundImagePropertyDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            this.Name = "Image";
            this.Description = "Image";
            this.ValueType = new DesignExplicitTypeVM(typeof(System.Uri));
        }
        #endregion

        #region Methods
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            var refComposite = refProvider as DesignLocalCompositeVM;

            return new DesignBackgroundImagePropertyVM(refComposite.ServicesLocator, refComposite.Model, this);
        }

        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            // An owner model is passed only when the property is a DesignCompositePropertyVM,
            // otherwise null; the trailing "Image" matches this definition's Name, and the Video
            // definition passes "Video" to the same editor.
            return new SpaceBackgroundAssetPropertyEditor(this.ServicesLocator, refProperty, refProperty is DesignCompositePropertyVM ? (refProperty as DesignCompositePropertyVM).OwnerModel : null, "Image");
        }
        #endregion
    }
}
