/*
 * Defines a design-time action that calls a domain component's ChangeContent method, with a
 * display name, description, category and a single content argument labelled from the content
 * name. ConfigureForType locates the method and builds the definition. CreateAction then adds an
 * empty "refContent" service parameter to the invocation built by the base class.
 */
using System;
using System.Linq;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.SystemCore;
using System.Windows;
using SellaNex.Assets.Infos;

namespace SellaNex.Composer.Common
{
    public class DesignDotNetChangeContentActionDefinition : DesignMethodActionDefinitionVM
    {

        #region Constructor
        public DesignDotNetChangeContentActionDefinition(IIFWServicesLocator refServicesLocator, IFWMethodInfo refMethodInfo, PartEnumType refMethodType, string strResourceFamilyName, string strDescription, string strCategory, string strSubCategory, string strContentName)
            : base(refServicesLocator, refMethodInfo, refMethodType)
        {
            // A content name of several words keeps its casing, so "Background Image" gives
            // "Change Background Image", while a single word is lowercased, so "Video" gives
            // "Change video".
            if (strContentName.Split(new Char[] { ' ' }).Length > 1)
                Name = "Change " + strContentName;
            else
                Name = "Change " + strContentName.ToLowerInvariant();

            Description = strDescription != null ? strDescription : "Replace current content with new content located at a specified URI.";
            Category = strCategory;
            SubCategory = strSubCategory;

            // Only the first character is upper-cased for the argument label, so "video" becomes
            // "Video"; this needs a non-empty content name.
            string strNameArg = strContentName.Substring(0, 1).ToUpperInvariant() + strContentName.Substring(1);
            // The argument is tied to the method parameter named "refContent"; if no parameter has
            // that name, FirstOrDefault passes null.
            Arguments.Add(new DesignMethodActionContentArgumentDefinitionVM(m_refServicesLocator, refMethodInfo.Parameters.Where(i => i.Name == "refContent").FirstOrDefault(), strResourceFamilyName) { Name = strNameArg });
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Sets the arguments and identifies the ChangeContent method of the given domain component type.
        /// </summary>        
        public static DesignDotNetChangeContentActionDefinition ConfigureForType(IIFWServicesLocator refServicesLocator, Type typDomainComponentType, string strResourceFamilyName, string strDescription, String strCategory, string strSubCategory = "Content", string strContentName = null)
        {
            var infos = IFWDomainComponentInfos.GetInfosForType(typDomainComponentType);
            var definition = infos.GetTypeMethodByName("ChangeContent");
            if (definition != null)
            {
                // A missing or blank content name falls back to the resource family name, so the
                // constructor builds its name and label from that instead.
                if (string.IsNullOrWhiteSpace(strContentName))
                {
                    strContentName = strResourceFamilyName;
                }

                return new DesignDotNetChangeContentActionDefinition(refServicesLocator, definition, PartEnumType.Domain, strResourceFamilyName, strDescription, strCategory, strSubCategory, strContentName);
            }

            throw new Exception("Cannot find 'ChangeContent' method in domain component '" + infos.Name + "'");
        }

        #endregion

        public override ActionModel CreateAction(object objActionTarget)
        {
            var action = base.CreateAction(objActionTarget) as InvokeServiceModel;
            // The parameter name matches the "refContent" argument bound in the constructor, and
            // its explicit value starts as an empty string.
            action.Parameters.Add(new ServiceParameterModel()
            {
                ParamName = "refContent",
                Parameter = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ServicesLocator = m_refServicesLocator, ExplicitValue = "" }, ServicesLocator = m_refServicesLocator },
                ServicesLocator = m_refServicesLocator
            });
            return action;
        }
    }
}
