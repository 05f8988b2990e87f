/*
 * Declares a design-time converter definition for an external asset whose evalFunction parameter
 * gets its own input definition and input view model. The definition creates
 * DesignEvalConverterScriptInputDefinitionVM for that parameter. That definition creates
 * DesignEvalConverterScriptInputVM for each binding and passes itself, so the input can read its
 * DefaultValue. Whether an instance is editable, and which values pass validation, depend on
 * whether IFWLicenseService reports the ENTERPRISE edition level.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extension.Common.Editors;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Licensing;

namespace SellaNex.Composer.Extension.Common
{
    /// <summary>
    /// The attribute ties this definition to the EvalBC external asset and its evalBC method.
    /// </summary>
    [DesignExternalAssetConverterDefinition(ExternalAssetName = "EvalBC",
        MethodName = "evalBC")]
    public class DesignEvalConverterDefinitionVM : DesignExternalAssetConverterDefinitionVM
    {
        #region Constructor

        public DesignEvalConverterDefinitionVM(
            IIFWServicesLocator refServicesLocator,
            ComposerExternalAssetDescriptor refExternalAssetDescriptor,
            string strName,
            IFWMethodInfo refMethodInfos)
            : base(refServicesLocator, refExternalAssetDescriptor, strName, refMethodInfos)
        {
            // This runs after the base constructor, so the definition ends up available whatever
            // the base set.
            IsAvailable = true;
        }

        #endregion

        #region Methods

        protected override DesignConverterInputDefinitionVM CreateConverterInputDefinition(IFWParameterInfo refParameterInfos)
        {
            // The name must match exactly and case-sensitively; every other parameter gets the
            // base input definition.
            if (refParameterInfos.Name == "evalFunction")
            {
                return new DesignEvalConverterScriptInputDefinitionVM(m_refServicesLocator, refParameterInfos);
            }
            return base.CreateConverterInputDefinition(refParameterInfos);
        }


        public override string GetDisplayedName(DesignNamedValueDefinitionVM refInputValue, DesignNamedValueDefinitionVM refOutputValue)
        {
            return base.GetDisplayedName(refInputValue, refOutputValue);
        }

        /// <summary>
        /// Subclasses can override this Method to declare when a bound instance is actually editable.
        /// </summary>
        public override bool IsInstanceEditable(DesignConverterBindingValueVM refDesignConverterBindingValue)
        {
            // The binding argument is not consulted: every instance is editable under the exact
            // level string ENTERPRISE, and no instance is editable under any other level.
            if(IFWLicenseService.Instance.EditionLevel == "ENTERPRISE")
            {
                return true;
            }
            return false;
        }

        public override IConverterEditor CreateEditor()
        {
            // Each call builds a new editor that uses this definition's services locator.
            return new EvalConverterEditorVM(m_refServicesLocator);
        }
        #endregion
    }

    public class DesignEvalConverterScriptInputDefinitionVM : DesignConverterInputDefinitionVM
    {
        public DesignEvalConverterScriptInputDefinitionVM(
            IIFWServicesLocator refServicesLocator,
            IFWParameterInfo refParameterInfos)
            : base(refServicesLocator, refParameterInfos)
        {
            // CheckValueValid requires this default outside the enterprise edition.
            DefaultValue = "INPUT";
        }

        public override DesignConverterInputVM CreateDesignConverterInput(DesignConverterBindingValueVM refConverterBindingValue)
        {
            // This definition is passed as the input's Definition, which CheckValueValid later
            // casts back to this type.
            return new DesignEvalConverterScriptInputVM(ServicesLocator, refConverterBindingValue, this);
        }


    }


    public class DesignEvalConverterScriptInputVM : DesignConverterInputVM
    {
        public DesignEvalConverterScriptInputVM(
            IIFWServicesLocator refServicesLocator,
            DesignConverterBindingValueVM refOwner,
            DesignConverterInputDefinitionVM refDefinition)
            : base(refServicesLocator, refOwner, refDefinition)
        {
        }

        public bool IsExpressionValid(string strExpression)
        {
            // The check is a case-sensitive substring match, so INPUT * 2 passes, while return
            // INPUT and functional both fail.
            if(strExpression.Contains("function") || strExpression.Contains("return"))
            {
                return false;
            }
            return true;
        }

        public override bool CheckValueValid(DesignValueVM refValue)
        {
            // Under ENTERPRISE, a null value and a default value pass, an explicit value passes
            // when it is null or its text passes IsExpressionValid, and any other value type
            // fails.
            if (IFWLicenseService.Instance.EditionLevel == "ENTERPRISE")
            {
                if (refValue == null)
                {
                    return true;
                }

                if (refValue is DesignExplicityValueVM)
                {
                    DesignExplicityValueVM oValue = refValue as DesignExplicityValueVM;

                    return oValue.ExplicitValue == null || IsExpressionValid(oValue.ExplicitValue.ToString());
                }
                else if (refValue is DesignDefaultValueVM)
                {
                    return true;
                }
                return false;
            }



            // Outside the enterprise edition, only an explicit value equal to the definition's
            // DefaultValue, such as INPUT, passes; a null value, a default value or any other text
            // fails.
            if (refValue is DesignExplicityValueVM)
            {
                DesignExplicityValueVM oValue = refValue as DesignExplicityValueVM;

                return Equals(oValue.ExplicitValue, ((DesignEvalConverterScriptInputDefinitionVM)Definition).DefaultValue);
            }
            return false;
        }
    }
}
