/*
 * Trigger definition for a tapped event. After the base class builds the trigger's properties, the
 * first constructor keeps only those whose BindingName is listed in filteredProperties. A null
 * list keeps every property, while an empty list removes them all. The second constructor passes
 * the event name, type and texts straight to the base.
 */
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet.Triggers
{
    public class DesignTappedEventTriggerDefinition : DesignEventTriggerDefinitionVM
    {
        #region Constructor

        public DesignTappedEventTriggerDefinition(IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfos, PartEnumType ePartType, List<string> filteredProperties)
            : base(refServicesLocator, refEventInfos, ePartType, true)
        {
            if (filteredProperties != null)
            {
                // Removals are collected first and applied afterwards, so Properties is not
                // changed while it is being enumerated.
                List<DesignTriggerPropertyDefinitionVM> toBeRemoved = new List<DesignTriggerPropertyDefinitionVM>();
                foreach (var propDef in Properties)
                {
                    // List<string>.Contains uses ordinal, case-sensitive string equality, so names
                    // must match BindingName exactly.
                    if (!filteredProperties.Contains(propDef.BindingName))
                    {
                        toBeRemoved.Add(propDef);
                    }
                }
                foreach (var propDef in toBeRemoved)
                {
                    Properties.Remove(propDef);
                }
            }
        }

        public DesignTappedEventTriggerDefinition(IIFWServicesLocator refServicesLocator, string strEventName, PartEnumType refEventType, string strName, string strDescription, string strCategory, string strSubCategory)
            : base(refServicesLocator, strEventName, refEventType, strName, strDescription, strCategory, strSubCategory)
        {
        }

        #endregion
    }
}
