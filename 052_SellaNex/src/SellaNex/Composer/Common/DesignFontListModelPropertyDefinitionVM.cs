using System.Linq;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Declares a new compositional model property.
    /// </summary>
    public class DesignFontListModelPropertyDefinitionVM : DesignDotNetCustomModelPropertyDefinitionVM
    {
        #region Properties
        /// <summary>
        /// Gets a value indicating whether this property can be bound from the editor ("bind to..." display).
        /// </summary>
        /// <value>
        ///   <c>true</c> if this property is bindable; otherwise, <c>false</c>.
        /// </value>
        public override bool IsBindable
        {
            // Font lists are not offered for "bind to..." in the editor.
            get { return false; }
        }

        /// <summary>
        /// Also kept out of the browsable property list, so the font list is only reached through
        /// code that asks for it by name.
        /// </summary>
        public override bool IsBrowsable
        {
            get { return false; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignFontListModelPropertyDefinitionVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        /// <param name="ePartEnumType">Specifies the target part in a model composite.</param>
        /// <param name="refPropertyInfo">The target property informations.</param>
        public DesignFontListModelPropertyDefinitionVM(IIFWServicesLocator refServicesLocator, PartEnumType ePartEnumType, IFWPropertyInfo refPropertyInfo)
            : base(refServicesLocator, ePartEnumType, refPropertyInfo) { }
        #endregion
    }
}
