/*
 * Declares a service that reads and writes a named property on one part of a composite, the part
 * being chosen by an IFWCompositePartTypes value.
 */
using SellaNex.Assets.Composites;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Services
{
    public interface IIFWCompositeControllerService : IIFWService
    {
        /// <summary>
        /// The bool result reports success, so callers should check it before using refValue.
        /// </summary>
        bool GetCompositePartPropertyValue(
            IIFWComposite refComposite
            , IFWCompositePartTypes ePart
            , string strPropertyName
            , out object refValue
            );

        bool SetCompositePartPropertyValue(
             IIFWComposite refComposite
            , IFWCompositePartTypes ePart
            , string strPropertyName
            , object refValue
            );
    }
}
