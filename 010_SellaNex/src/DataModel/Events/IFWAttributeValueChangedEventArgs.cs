/*
 * Event payload carrying the attribute value model that was stored or changed, so a handler can
 * read it without looking it up again.
 */
using SellaNex.DataModel.Attributes;
using System;


namespace SellaNex.DataModel.Events 
{
    public class IFWAttributeValueChangedEventArgs : EventArgs 
    {
        #region Properties

        public IFWAbstractAttributeValueModel AttributeValueModel { get; set; }
        
        #endregion

        
        #region Constructors

        public IFWAttributeValueChangedEventArgs(IFWAbstractAttributeValueModel refAttributeValueModel)
        {
            AttributeValueModel = refAttributeValueModel;
        }
        
        #endregion
    }
}
