/*
 * Defines the non-bindable "Color" entry of a space background, whose value type is IFWColor, and
 * produces the matching DesignBackgroundColorPropertyVM from a local composite's services locator
 * and model; disposal only defers to the base class.
 */
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System;

namespace SellaNex.Composer.Common
{
    public class DesignBackgroundColorPropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        #region Properties
        public override bool IsBindable
        {
            get { return false; }
        }
        #endregion

        #region Constructors
        public DesignBackgroundColorPropertyDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            this.Name = "Color";
            this.Description = "Space background color";
            this.ValueType = new DesignExplicitTypeVM(typeof(SellaNex.Common.IFWColor));
        }
        #endregion

        #region Methods
        /// <summary>
        /// The provider has to be a DesignLocalCompositeVM: for any other provider the as-cast
        /// gives null and reading ServicesLocator throws a NullReferenceException.
        /// </summary>
        public override DesignPropertyVM CreateDesignProperty(IPropertiesProvider refProvider)
        {
            var refComposite = refProvider as DesignLocalCompositeVM;

            return new DesignBackgroundColorPropertyVM(refComposite.ServicesLocator, refComposite.Model, this);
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
