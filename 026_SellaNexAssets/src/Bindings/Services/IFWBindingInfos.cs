using SellaNex.SystemCore;

namespace SellaNex.Assets.Bindings.Services
{
    /******************************************IFWBindingInfos*********************************************************/
    public class IFWBindingInfos : IFWDisposableObject
    {
        // Properties
        public object SourceObject { get; set; }
        public string SourcePropertyName { get; set; } // You may indicate here a path using/or as separator. [indexer] value is also allowed like /Child[children.count].Name
        public object TargetObject { get; set; }
        public string TargetPropertyName { get; set; } // You may indicate here a path using/or as separator. [indexer] value is also allowed
        /// <summary>
        /// Fallback source for AbsoluteSource and starting point for BindingContext.
        /// </summary>
        public object RelativeSourceObject { get; set; }
        public IFWBindingSourceType SourceType { get; set; }

        // Constructor
        public IFWBindingInfos(object refSourceObject, string strSourcePropertyName, object refTargetObject, string strTargetPropertyName, IFWBindingSourceType refSourceType = IFWBindingSourceType.AbsoluteSource, object refRelativeSourceObject = null)
        {
            // SourceType defaults to AbsoluteSource.
            SourceObject = refSourceObject;
            SourcePropertyName = strSourcePropertyName;
            TargetObject = refTargetObject;
            TargetPropertyName = strTargetPropertyName;
            SourceType = refSourceType;
            RelativeSourceObject = refRelativeSourceObject;
        }

        /// <summary>
        /// Clears every reference so a disposed infos no longer holds its source or target.
        /// IFWBinding.Dispose calls this.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            SourceObject = null;
            SourcePropertyName = null;
            TargetObject = null;
            TargetPropertyName = null;
            RelativeSourceObject = null;
        }
    }
    /*******************************************************************************************************************/
}
