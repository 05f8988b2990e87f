/*
 * Defines the ExperienceStyle property of a local composite. It is browsable but neither bindable
 * nor a binding target, and carries an ExperienceStyleModel value. It creates a
 * DesignExperienceStylePropertyVM over the composite's model and is edited through
 * ExperienceStylePropertyEditor.
 */
using System;

using SellaNex.Common;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Style;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Services;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Presentation.Model.Services;

namespace SellaNex.Composer.Common
{
    public class DesignExperienceStylePropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        public override bool IsBindable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Forced false here even though the base derives it from IsBindable. The base
        /// CanBeConvertedValue reads this property, so it is false as well.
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
        /// Overridden so that AreTheSame and binding-path comparisons never reach the base getter,
        /// which throws.
        /// </summary>
        public override string BindingName
        {
            get
            {
                return "ExperienceStyle";
            }
        }

        #region Constructor

        public DesignExperienceStylePropertyDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            Name = "ExperienceStyle";
            Description = "ExperienceStyle";
            ValueType = new DesignExplicitTypeVM(typeof(ExperienceStyleModel));
        }
        #endregion

        #region Methods

        /// <summary>
        /// The provider must be a DesignLocalCompositeVM whose Definition is a
        /// DesignLocalCompositeDefinitionVM. Otherwise an as-cast yields null and the member access
        /// throws NullReferenceException.
        /// </summary>
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            DesignLocalCompositeVM objLocalComposite = refProvider as DesignLocalCompositeVM;
            return new DesignExperienceStylePropertyVM(objLocalComposite.ServicesLocator, (objLocalComposite.Definition as DesignLocalCompositeDefinitionVM).Model, this);
        }

        /// <summary>
        /// Returning false keeps this property out of multi-selection editing.
        /// </summary>
        public override bool AllowMultiselectionEdition(IPropertiesProvider refProvider)
        {
            return false;
        }

        public override PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            return new ExperienceStylePropertyEditor(this.ServicesLocator, refProperty);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
