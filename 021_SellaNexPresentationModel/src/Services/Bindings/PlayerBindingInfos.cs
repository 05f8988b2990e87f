/*
 * Extends the binding infos type with a PropertyValueModel reference and passes every source,
 * target and relative-source argument unchanged to the base constructor; Dispose runs the base
 * disposal first, then drops that reference.
 */
using SellaNex.Assets.Bindings.Services;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Presentation.Model.Services.Bindings
{
    public class PlayerBindingInfos : SellaNex.Assets.Bindings.Services.IFWBindingInfos
    {
        public PropertyValueModel PropertyValueModel { get; set; }

        /// <summary>
        /// By default this is an absolute-source binding with no relative source, unless the caller
        /// passes other values.
        /// </summary>
        public PlayerBindingInfos(
            PropertyValueModel refPropertyValueModel,
            object refSourceObject,
            string strSourcePropertyName,
            object refTargetObject,
            string strTargetPropertyName,
            IFWBindingSourceType refSourceType = IFWBindingSourceType.AbsoluteSource,
            object refRelativeSourceObject = null) :
            base(
                refSourceObject,
                strSourcePropertyName,
                refTargetObject,
                strTargetPropertyName,
                refSourceType,
                refRelativeSourceObject)
        {
            PropertyValueModel = refPropertyValueModel;            
        }

        public override void Dispose()
        {
            base.Dispose();
            // Cleared after base disposal, so a disposed binding no longer holds the property
            // value model.
            PropertyValueModel = null;
        }
    }
}
