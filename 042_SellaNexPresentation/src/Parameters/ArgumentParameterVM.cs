/*
 * Resolves a parameter's runtime value by looking up a named entry in the action's
 * attribute-name-to-value map. The value is converted to the parameter's declared type when type
 * information is supplied. The name comes from an ArgumentParameterModel: it is copied whenever a
 * non-null model is assigned or the "ArgumentName" property is synchronized. Lookup throws when
 * the action arguments do not expose that map or do not contain the name.
 */
using System;

using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Assets.Composites;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Presentation.Parameters
{
    public class ArgumentParameterVM : AbstractParameterVM
    {
        #region Fields

        private string m_ArgumentName;

        #endregion

        #region Properties

        public string ArgumentName
        {
            get { return m_ArgumentName; }
            set
            {
                // The equality check stops a notification from firing when synchronization writes
                // back the name already held.
                if (value != m_ArgumentName)
                {
                    m_ArgumentName = value;
                    NotifyPropertyChanged("ArgumentName");
                }   
            }
        }

        #endregion

        #region Constructors

        public ArgumentParameterVM()
        {
        }

        /// <summary>
        /// Example: with ArgumentName "Speed" and a map holding "Speed" -&gt; "3", a non-null
        /// parameter info passes "3" to IFWReflection.ConvertToType with the parameter's type. A
        /// null parameter info returns the raw "3" unchanged.
        /// </summary>
        public override object GetRuntimeArgumentValue(IFWParameterInfo refParameterInfo, IIFWComposite refCompositeContext, IActionArguments refActionArguments)
        {
            IAttributesMapArguments actionArgs = refActionArguments as IAttributesMapArguments;

            if (actionArgs != null)
            {
                if (actionArgs.MapAttributeNamesToValues.ContainsKey(ArgumentName))
                {
                    object refRawValue = actionArgs.MapAttributeNamesToValues[ArgumentName];

                    return refParameterInfo != null ? IFWReflection.ConvertToType(refParameterInfo.Type, refRawValue) : refRawValue;
                }
                else
                {
                    //The argument is unknown
                    throw new Exception("Unknown argument named '" + ArgumentName + "' in action's arguments !");
                }
            }
            else
            {
                //The action doesn't define attributes map arguments
                throw new Exception("Action Argument parameter doesn't implement IAttributesMapArguments!");
            }
        }

        protected override void HandleModelChanged(AbstractParameterModel refOldValue, AbstractParameterModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);

            // Only a non-null new model is read, so clearing the model keeps the last
            // ArgumentName.
            if (refNewValue != null)
            {
                SynchronizeVMFromModel("ArgumentName");
            }
        }

        public ArgumentParameterVM(IIFWServicesLocator refServicesLocator, AbstractParameterModel refModel)
            : base(refServicesLocator, refModel)
        {
        }


        public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            // A model that is not an ArgumentParameterModel, or a null model, leaves the view
            // model untouched.
            ArgumentParameterModel refModel = this.Model as ArgumentParameterModel;

            if (refModel == null)
            {
                return;
            }

            // Only "ArgumentName" is mapped, and other property names are ignored.
            switch (strModelPropertyNameToSynchronize)
            {
                case "ArgumentName":
                    ArgumentName = refModel.ArgumentName;
                    break;
            }
        }

        #endregion
    }
}
