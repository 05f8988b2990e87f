namespace SellaNex.Composer.Common
{
    using SellaNex.Common;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.ServicesLocator.Interfaces;

    /// <summary>
    /// Retained custom property editor allowing to define real properties from virtual properties.
    /// </summary>
    public class RetainedPropertyEditor : DefaultPropertyEditor
    {
        #region 'Tors

        /// <summary>
        /// Initializes a new instance of the <see cref="RetainedPropertyEditor"/> class.
        /// </summary>
        public RetainedPropertyEditor()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="RetainedPropertyEditor"/> class.
        /// </summary>
        /// <param name="refServicesLocator">Services Locator</param>
        /// <param name="refProperty">The associated composite property</param>
        public RetainedPropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        {
        }
        #endregion
    }
}
