/*
 * Describes a trigger fired by a named event of a part, identified by EventName together with
 * EventType. One constructor reads event metadata: "Composer" metadata supplies the display name,
 * description and categories, with a fallback to the raw event name and description. Each event
 * argument that has such metadata, and is browsable unless that check is bypassed, becomes a
 * property definition. The other constructor takes these values directly. CreateTrigger yields a
 * bare EventTriggerModel. IsMatchingTrigger accepts only models for the same event that have no
 * auto-trigger tagged conditions, leaving those to DesignConditionalEventTriggerDefinitionVM.
 */
#region Using Directives

using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Composer.Common;
using SellaNex.Common;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Triggers;
using ModelParameters = SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Presentation.Model.Conditions.Comparison;

#endregion

namespace SellaNex.Composer.Common
{
    public partial class DesignEventTriggerDefinitionVM : DesignTriggerDefinitionVM
    {
        #region Properties

        /// <summary>
        /// Defaults to an empty string. The setter only sends a property notification, with no
        /// typed changed event.
        /// </summary>
        protected string m_refEventName = "";
        public string EventName
        {
            get
            {
                return m_refEventName;
            }
            set
            {
                 string refOldValue = m_refEventName;
                if (m_refEventName != value)
                {
                    m_refEventName = value;
                    NotifyPropertyChanged("EventName");
                }
            }
        }
        
        /// <summary>
        /// Defaults to Framework until a constructor sets the actual part type.
        /// </summary>
        protected PartEnumType m_refEventType = PartEnumType.Framework;
        public PartEnumType EventType
        {
            get
            {
                return m_refEventType;
            }
            set
            {
                 PartEnumType refOldValue = m_refEventType;
                if (m_refEventType != value)
                {
                    m_refEventType = value;
                    NotifyPropertyChanged("EventType");
                }
            }
        }
        #endregion

        #region Constructors

        public DesignEventTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfos, PartEnumType ePartType, bool ignoreIsBrowsableForProperties = false)
            : base(refServicesLocator)
        {
            #region Code

            // The metadata may be absent; every display field below then falls back separately.
            IFWComposerInfo composerInfos = refEventInfos.GetMetadata("Composer") as IFWComposerInfo;
            EventName = refEventInfos.Name;
            EventType = ePartType;
            Name = composerInfos != null ? composerInfos.DisplayedName : refEventInfos.Name;
            Description = composerInfos != null ? composerInfos.Description : refEventInfos.Description;
            // Without metadata, category and subcategory are empty strings rather than the event's
            // own values.
            Category = composerInfos != null ? composerInfos.Category : "";
            SubCategory = composerInfos != null ? composerInfos.SubCategory: "";

            foreach(IFWPropertyInfo eventArgInfo in refEventInfos.Arguments)
            {
                IFWComposerInfo eventArgComposerInfo = eventArgInfo.GetMetadata("Composer") as IFWComposerInfo;
                // Arguments without Composer metadata are skipped entirely, even when
                // ignoreIsBrowsableForProperties is true; that flag only bypasses IsBrowsable.
                if(eventArgComposerInfo != null)
                {
                    if(ignoreIsBrowsableForProperties || eventArgComposerInfo.IsBrowsable)
                    {
                        Properties.Add(new DesignTriggerPropertyDefinitionVM(ServicesLocator, eventArgInfo));
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Display values go to the base constructor; EventName and EventType are assigned after it
        /// returns.
        /// </summary>
        public DesignEventTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, string strEventName, PartEnumType refEventType, string strName, string strDescription = "", string strCategory = "", string strSubCategory = "")
            : base(refServicesLocator, strName, strDescription, strCategory, strSubCategory)
        {
            #region Code

            EventName = strEventName;
            EventType = refEventType;

            #endregion
        }

        #endregion

        #region Methods

        public override bool AreTheSame(DesignTriggerDefinitionVM refTrigger)
        {
            #region Code

            // The type test comes first, so the as-casts that follow never yield null. Both event
            // name and type must match, and then the base comparison must also hold.
            return
                refTrigger is DesignEventTriggerDefinitionVM &&
                (refTrigger as DesignEventTriggerDefinitionVM).EventName == EventName &&
                (refTrigger as DesignEventTriggerDefinitionVM).EventType == EventType &&
                base.AreTheSame(refTrigger);

            #endregion
        }

        public override bool IsMatchingTrigger(TriggerModel refTriggerModel)
        {
            #region Code

            if (refTriggerModel is EventTriggerModel)
            {
                EventTriggerModel eventModel = refTriggerModel as EventTriggerModel;
                if (eventModel.EventName == EventName && eventModel.EventType == EventType)
                {
                    // Only the top-level conditions are inspected. For example, a model built by
                    // DesignConditionalEventTriggerDefinitionVM.CreateTrigger has one tagged
                    // condition, so the count is 1 and this returns false.
                    int automatedCount = eventModel.ConditionsList.Conditions.Where(item => item.GetExtensionValue(DesignConditionalEventTriggerDefinitionVM.c_strAutoTriggerConditionToken) != null).Count();
                    return automatedCount == 0;
                }
            }
            return false;

            #endregion
        }

    
        public override TriggerModel CreateTrigger()
        {
            #region Code

            // No conditions are added, so a freshly created model has nothing tagged and is
            // accepted by IsMatchingTrigger above.
            return new EventTriggerModel() { EventName = EventName, EventType = EventType };

            #endregion
        }

        public override ITriggerEditor CreateTriggerEditor()
        {
            #region Code

            return null;

            #endregion
        }

        /// <summary>
        /// Looks up the "icons" entry, which must be a Dictionary&lt;string, object&gt;, and
        /// prefers a non-null "x16" entry over "x32". For example, with x16 null and x32 "a.png",
        /// the x32 branch is used. Its text and the descriptor Source go to GetPath. Any missing
        /// piece leaves the result as an empty string, never null.
        /// </summary>
        public string GetIconForIAEvent(IIFWExternalAssetDescriptor refDescriptor)
        {
            string strFullPath = "";
            if(refDescriptor != null && refDescriptor.PropertyValuesDictionnary != null && refDescriptor.PropertyValuesDictionnary.ContainsKey("icons"))
            {
                var refDicoIcones = refDescriptor.PropertyValuesDictionnary["icons"] as Dictionary<string, object>;
                if(refDicoIcones != null)
                {
                    if(refDicoIcones.ContainsKey("x16") && refDicoIcones["x16"] != null)
                    {
                        strFullPath = GetPath(refDescriptor.Source, refDicoIcones["x16"].ToString());
                    }
                    else if(refDicoIcones.ContainsKey("x32") && refDicoIcones["x32"] != null)
                    {
                        strFullPath = GetPath(refDescriptor.Source, refDicoIcones["x32"].ToString());
                    }
                }
            }

            return strFullPath;
        }

        public override string GetInfos(DesignTriggerVM refAssociatedTriggerVM)
        {
            #region Code

            // Only the first argument is considered. Its explicit value's text is returned, and
            // null is returned when there are no arguments or the first value is not a non-null
            // explicit value.
            if (refAssociatedTriggerVM.Arguments != null && refAssociatedTriggerVM.Arguments.Count() > 0)
            {
                DesignTriggerArgumentVM firstArg = refAssociatedTriggerVM.Arguments.First();
                if (firstArg != null && firstArg.Value is DesignExplicityValueVM && (firstArg.Value as DesignExplicityValueVM).ExplicitValue != null)
                {
                    return (firstArg.Value as DesignExplicityValueVM).ExplicitValue.ToString();
                }
            }
            return null;

            #endregion
        }
        
        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }

}
