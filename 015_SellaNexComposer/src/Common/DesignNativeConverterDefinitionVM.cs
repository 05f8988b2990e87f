/*
 * Describes a converter backed by a method known to the application, always marked available. It
 * builds a ConvertedPropertyValueModel that names that method and holds one parameter per declared
 * input, each prefilled with a default value.
 */
using System;
using System.Globalization;

using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Contracts;

namespace SellaNex.Composer.Common
{
    public class DesignNativeConverterDefinitionVM : DesignConverterDefinitionVM
    {
        #region Constructor
        
        public DesignNativeConverterDefinitionVM(IIFWServicesLocator refServicesLocator, string strName, IFWMethodInfo refMethodInfos)
            : base(refServicesLocator, strName, refMethodInfos)
        {
            IsAvailable = true;
        }

        #endregion

        #region Methods

        public override ConvertedPropertyValueModel CreatedConvertedProperty()
        {
            ConvertedPropertyValueModel convertedPropertyValueModel = new ConvertedPropertyValueModel();
            convertedPropertyValueModel.ConverterName = new ValuePropertyValueModel() { ExplicitValue = this.MethodInfo.Name };

            // Each input's ParameterInfo.Type must be an IFWExplicitTypeDescriptor; otherwise the
            // as-cast yields null and reading Type throws.
            foreach (DesignConverterInputDefinitionVM designInputDefinition in Inputs)
            {
                ServiceParameterModel paramModel = new ServiceParameterModel();
                paramModel.ParamName = designInputDefinition.ParameterInfo.Name;
                Type inputType = (designInputDefinition.ParameterInfo.Type as IFWExplicitTypeDescriptor).Type;
                // Value types get their default instance as an invariant-culture string, e.g. int
                // gives "0" and bool gives "False". Reference types such as string get a null
                // value.
                ValuePropertyValueModel inputValue = new ValuePropertyValueModel()
                {
                    ExplicitValue = inputType.IsValueType ? Convert.ToString(Activator.CreateInstance(inputType), CultureInfo.InvariantCulture) : null
                };
                paramModel.Parameter = new ValueParameterModel() { Value = inputValue };
                convertedPropertyValueModel.Parameters.Add(paramModel);
            }
            return convertedPropertyValueModel;
        }

        #endregion
    }
}
