using System.ComponentModel.Composition;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Properties;
using SellaNex.Composer.Common.Editors;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Property editor for XML values; it relies wholly on the default property editor and only
    /// provides the same two constructors.
    /// </summary>
    public class XMLPropertyEditor : DefaultPropertyEditor
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the 'XMLPropertyEditor' class
        /// </summary>
        public XMLPropertyEditor()
        {
        }

        /// <summary>
        /// Initializes a new instance of the 'XMLPropertyEditor' class
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        /// <param name="refProperty">The property to edit</param>
        public XMLPropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        { }
        #endregion
    }
}
