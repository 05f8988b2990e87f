/*
 * Defines the browsable, non-bindable property that holds a color used to simulate the background
 * behind a style. Its value type is IFWColor. It creates a
 * DesignStyleSimulatedBackgroundPropertyVM over the local composite's model and uses the default
 * property editor.
 */
using SellaNex.Common;
using SellaNex.Presentation.Model.Style;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Services;

namespace SellaNex.Composer.Common
{
    public class DesignStyleSimulatedBackgroundPropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        public override bool IsBindable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Forced false as well, so the base CanBeConvertedValue is false too.
        /// </summary>
        public override bool CanBeBindingTarget
        {
            get
            {
                return false;
            }
        }

        public override bool IsBrowsable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Overridden so that AreTheSame and path comparisons never reach the throwing base getter.
        /// </summary>
        public override string BindingName
        {
            get
            {
                return "SimulatedBackgroundColor";
            }
        }

        public DesignStyleSimulatedBackgroundPropertyDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            Name = "Simulate background color";
            Description = "Color to simulate the background";
            ValueType = new DesignExplicitTypeVM(typeof(IFWColor));
        }

        /// <summary>
        /// The provider must be a DesignLocalCompositeVM whose Definition is a
        /// DesignLocalCompositeDefinitionVM, or an as-cast yields null and the access throws.
        /// </summary>
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            DesignLocalCompositeVM objLocalComposite = refProvider as DesignLocalCompositeVM;
            return new DesignStyleSimulatedBackgroundPropertyVM(objLocalComposite.ServicesLocator, (objLocalComposite.Definition as DesignLocalCompositeDefinitionVM).Model, this);
        }

        /// <summary>
        /// Excluded from multi-selection editing.
        /// </summary>
        public override bool AllowMultiselectionEdition(IPropertiesProvider refProvider)
        {
            return false;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
