/*
 * Two value formats, plain and XML, fixed at 0 and 1.
 */
namespace SellaNex.Presentation.Model.Properties
{
    public enum ValuePropertyValueFormats
    {
        ePlain = 0,
        eXml = 1
    }

}
