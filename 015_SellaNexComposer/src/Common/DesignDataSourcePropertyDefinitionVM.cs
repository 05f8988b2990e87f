/*
 * Describes the data source property of a collection item provider. The property is browsable, but
 * it can't be bound, can't be a binding target, can't be converted, and has an empty binding name.
 * It supplies a DataSourcePropertyEditor for editing. It builds a DesignDataSourcePropertyVM over
 * the provider's collection model.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignDataSourcePropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        public override bool IsBindable
        {
            get { return false; }
        }

        public override bool CanBeBindingTarget
        {
            get { return false; }
        }

        public override bool CanBeConvertedValue
        {
            get { return false; }
        }

        public override string BindingName
        {
            get { return ""; }
        }

        public override bool IsBrowsable
        {
            get { return true; }
        }

        public DesignDataSourcePropertyDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            Name = "Data source";
            ValueType = new DesignExplicitTypeVM(typeof(object));
            Description = "Data source being used";
        }

        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            return new DataSourcePropertyEditor(ServicesLocator, refProperty);
        }

        public override DesignPropertyVM CreateDesignProperty(Interfaces.Providers.IPropertiesProvider refProvider)
        {
            // The provider is expected to be a DesignCollectionDataSourceVM, and its Model becomes
            // the collection the new property tracks.
            return new DesignDataSourcePropertyVM(ServicesLocator, this, (refProvider as DesignCollectionDataSourceVM).Model);
        }
    }
}
