/*
 * Wraps a property described by an IFWPropertyInfo as a core property definition for complex
 * types; all construction is delegated to the base class, and it offers no design property of its
 * own.
 */
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System;

namespace SellaNex.Composer.Common
{
    public class DesignComplexTypePropertyDefinitionVM : DesignCorePropertyDefinitionVM
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of DesignComplexTypePropertyDefinitionVM.
        /// </summary>
        public DesignComplexTypePropertyDefinitionVM(IIFWServicesLocator refServicesLocator, IFWPropertyInfo refPropertyInfos)
            : base(refServicesLocator, refPropertyInfos)
        { }
        #endregion

        #region Methods
        /// <summary>
        /// Always throws: this definition is never turned into a DesignPropertyVM.
        /// </summary>
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            throw new Exception("Cannot create a design property for this definition !");
        }
        #endregion

        #region Dispose
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
