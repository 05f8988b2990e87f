namespace SellaNex.Composer.Common
{
    using SellaNex.ServicesLocator.Interfaces;

    /// <summary>
    /// Multiline text custom property editor allowing to manipulate node text.
    /// </summary>
    public class MultilineTextPropertyEditor : DefaultPropertyEditor
    {
        #region 'Tors

        /// <summary>
        /// Initializes a new instance of the <see cref="MultilineTextPropertyEditor"/> class.
        /// </summary>
        public MultilineTextPropertyEditor()
        {
        }



        /// <summary>
        /// Initializes a new instance of the <see cref="MultilineTextPropertyEditor"/> class.
        /// </summary>
        /// <param name="refServicesLocator">Services Locator</param>
        /// <param name="refProperty">The associated composite property</param>
        public MultilineTextPropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        {
        }
        #endregion
    }
}
