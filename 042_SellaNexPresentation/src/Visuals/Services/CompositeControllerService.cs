using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Presentation.Visuals.Services
{
    /// <summary>
    /// Implements the composite controller service by reading and writing properties on a named
    /// part of a composite.
    /// </summary>
    public class CompositeControllerService : SellaNex.Assets.Services.IIFWCompositeControllerService
    {
        #region IIFWService Members

        /// <summary>
        /// Services locator in which the service is registered
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;
        /// <summary>
        /// Gets or sets the services locator in which the service is registered.
        /// </summary>
        /// <value>The services locator.</value>
        public IIFWServicesLocator ServicesLocator { protected get { return this.m_refServicesLocator; } set { this.m_refServicesLocator = value; } }

        #endregion

        #region IIFWCompositeControllerService Members

        /// <summary>
        /// Gets the composite part property value.
        /// </summary>
        /// <param name="refComposite">The ref composite.</param>
        /// <param name="ePart">The e part.</param>
        /// <param name="strPropertyName">Name of the STR property.</param>
        /// <param name="refValue">The ref value.</param>
        /// <returns></returns>
        public bool GetCompositePartPropertyValue(IIFWComposite refComposite, IFWCompositePartTypes ePart, string strPropertyName, out object refValue)
        {
            // The part is looked up again on every call, and the part's own result is returned as
            // is.
            return refComposite.GetPart(ePart).GetProperty(strPropertyName, out refValue);
        }

        /// <summary>
        /// Sets the composite part property value.
        /// </summary>
        /// <param name="refComposite">The ref composite.</param>
        /// <param name="ePart">The e part.</param>
        /// <param name="strPropertyName">Name of the STR property.</param>
        /// <param name="refValue">The ref value.</param>
        /// <returns></returns>
        public bool SetCompositePartPropertyValue(IIFWComposite refComposite, IFWCompositePartTypes ePart, string strPropertyName, object refValue)
        {
            // Property value models go through the presentation helper, which also gets the
            // services locator and the composite. Any other value is set on the part directly.
            if (refValue is PropertyValueModel)
            {
                IFWAbstractLibraryItem refPart = refComposite.GetPart(ePart);
                // Returns false without calling the helper when the composite has no part of that
                // type.
                return refPart != null && PresentationHelper.SetPropertyFromPropertyValueModel(refValue as PropertyValueModel, refPart, strPropertyName, refComposite);
            }
            else
                return refComposite.GetPart(ePart).SetProperty(strPropertyName, refValue);
        }


        #endregion
    }
}
