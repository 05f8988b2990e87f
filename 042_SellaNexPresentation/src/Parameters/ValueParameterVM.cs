/*
 * Produces a parameter's runtime value from the fixed value stored in a ValueParameterModel.
 * PresentationHelper resolves it against the composite context and action arguments, and it is
 * then converted to the parameter's declared type. The resolved value is cached in the notifying
 * Value property. Synchronization from the model does nothing, so the model's value is read only
 * when a runtime value is requested.
 */
using System;

using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Assets.Composites;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Common;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.ExternalAssets.Protocols;

namespace SellaNex.Presentation.Parameters
{
    public class ValueParameterVM : AbstractParameterVM
    {
        #region Fields

        private object m_Value;

        #endregion

        #region Properties

        public ValueParameterVM(IIFWServicesLocator refServicesLocator, AbstractParameterModel refModel)
            : base(refServicesLocator, refModel)
        {
        }
        public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
        }

        public object Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                // Operator != on object compares references, so two boxed numbers with equal
                // content still count as a change and notify.
                if (value != m_Value)
                {
                    m_Value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        #endregion

        #region Constructors

        public ValueParameterVM()
        {
        }
        public override object GetRuntimeArgumentValue(IFWParameterInfo refParameterInfo, IIFWComposite refCompositeContext, IActionArguments refActionArguments)
        {
            ValueParameterModel refModel = this.Model as ValueParameterModel;
            // Without a ValueParameterModel, the previously cached Value is used as is.
            if (refModel != null)
            {
                Value = PresentationHelper.GetRuntimeValue(refModel.Value, refCompositeContext, ServicesLocator, refActionArguments);
            }
            // Asynchronous external results and requests without type information skip conversion
            // and are returned unchanged.
            if (refParameterInfo == null || 
                Value is IFWAbstractExternalAsyncResultWrapper)
                return Value;

            #region Special case for timespan string
            // The match is by type name only. Example: "1.5" has no colon and parses, so it
            // returns 1.5 seconds. "00:01:30" contains a colon and goes to the general conversion.
            // Parsing follows current culture settings.
            if (refParameterInfo.Type.Name == "TimeSpan" && Value is string)
            {
                var val = (string)Value;
                double d;
                            
                if (!val.Contains(":") && double.TryParse(val, out d))
                {
                    return TimeSpan.FromSeconds(d);
                }
            }
            #endregion

            return IFWReflection.ConvertToType(refParameterInfo.Type, Value);
        }

        #endregion
    }
}
