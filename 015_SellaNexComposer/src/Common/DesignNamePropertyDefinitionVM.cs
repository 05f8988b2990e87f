/*
 * Defines the built-in Name property of an asset: a string value that is bindable and shown in the
 * property browser, but cannot be a binding target or be edited across a multiple selection. Its
 * property view model is created from the model of the provider's local composite definition.
 */
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignNamePropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        public override bool IsBindable
        {
            get
            {
                return true;
            }
        }

        public override bool CanBeBindingTarget
        {
            get { return false; }
        }

        public override bool IsBrowsable
        {
            get { return true; }
        }

        /// <summary>
        /// Fixed binding path, returned regardless of what the Name property holds.
        /// </summary>
        public override string BindingName
        {
            get
            {
                return "Name";
            }
        }

        #region constructors for composer

        public DesignNamePropertyDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            Name = "Name";
            Description = "Asset name";
            ValueType = new DesignExplicitTypeVM(typeof(string));
        }

        /// <summary>
        /// Requires the provider to be a DesignLocalCompositeVM with a
        /// DesignLocalCompositeDefinitionVM definition; with any other provider, a cast yields null
        /// and the call throws.
        /// </summary>
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            DesignLocalCompositeVM refLocalComposite = refProvider as DesignLocalCompositeVM;

            return new DesignNamePropertyVM(refLocalComposite.ServicesLocator, (refLocalComposite.Definition as DesignLocalCompositeDefinitionVM).Model, this);
        }

        /// <summary>
        /// Returns false for every provider, so the argument is ignored.
        /// </summary>
        public override bool AllowMultiselectionEdition(IPropertiesProvider refProvider)
        {
            return false;
        }

        #endregion


        public override void Dispose()
        {
            //Do not reset the base's properties because the reference info need to be hold for this class
            base.Dispose();
        }
    }
}
