using System;
using System.Windows;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Infos;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Declares a new compositional model property.
    /// </summary>
    public class DesignDotNetModelPropertyDefinitionVM : DesignModelPropertyDefinitionVM
    {
        #region Members
        /// <summary>
        /// Represents the name of the binding represented by the property.
        /// </summary>
        protected string m_strBindingName = "";
        #endregion //Members

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignDotNetModelPropertyDefinitionVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        /// <param name="ePartEnumType">Specifies the target part in a model composite.</param>
        /// <param name="refPropertyInfos">The target property informations.</param>
        public DesignDotNetModelPropertyDefinitionVM(IIFWServicesLocator refServicesLocator, PartEnumType ePartEnumType, IFWPropertyInfo refPropertyInfos)
            : base(refServicesLocator, ePartEnumType, refPropertyInfos)
        {
        }
        #endregion //Constructors

        #region Methods
        /// <summary>
        /// Creates a new design-time property.
        /// </summary>
        /// <param name="refProvider">The target properties provider.</param>
        /// <returns>
        /// The newly build design-time property.
        /// </returns>
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            // The provider is expected to be a DesignLocalCompositeVM whose Definition is a
            // DesignLocalCompositeDefinitionVM; the casts below dereference both without a check.
            DesignLocalCompositeVM refVM = refProvider as DesignLocalCompositeVM;
            // An explicit property type is built by reflection, so it needs a public constructor
            // taking the services locator, the runtime composite, the model and this definition,
            // in that order.
            if (this.ExplicitDesignPropertyType != null)
                return Activator.CreateInstance(this.ExplicitDesignPropertyType, refVM.ServicesLocator, (refVM.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWCompositeVM, (refVM.Definition as DesignLocalCompositeDefinitionVM).Model, this) as DesignPropertyVM;
            else
                return new DesignDotNetModelPropertyVM(refVM.ServicesLocator, (refVM.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWCompositeVM, (refVM.Definition as DesignLocalCompositeDefinitionVM).Model, this);
        }

        /// <summary>
        /// Adds nothing to the base disposal; it is kept as an override point for subclasses.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion //Methods
    }
}
