/*
 * Reads an XML descriptor file into three lists (properties, triggers and actions) and a DebugMode
 * flag. Each entry of a list is a plain description object. Everything is parsed once, in the
 * descriptor's constructor, and no later call changes the result. The constructor reads only
 * direct children of the root element, and within a Trigger or Action it reads only that element's
 * own Argument or Parameter children. Any entry without a Name attribute is dropped. For example,
 * <X DebugMode="True"><Property Name="Speed" DefaultValue="1"/><Trigger Name="Hit"><Argument
 * Name="Target"/></Trigger></X> yields DebugMode true, one property in category "Unity
 * properties", and one trigger with one argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace SellaNex.Assets.Applications.DomainComponents
{
    public class IFWUnityApplicationPropertyDescription
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Holds the raw DefaultValue attribute text, unparsed, or null when the attribute is
        /// absent.
        /// </summary>
        public string Default { get; set; }
    }

    public class IFWUnityApplicationTriggerDescription
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The constructor creates this list, so the descriptor parser can add to it directly
        /// without checking for null.
        /// </summary>
        public List<IFWUnityApplicationTriggerArgumentDescription> TriggerArguments { get; set; }

        public IFWUnityApplicationTriggerDescription()
        {
            // Starts empty; a trigger with no Argument elements keeps an empty list rather than
            // null.
            TriggerArguments = new List<IFWUnityApplicationTriggerArgumentDescription>();
        }
    }

    public class IFWUnityApplicationTriggerArgumentDescription
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class IFWUnityApplicationActionDescription
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The constructor creates this list, so the descriptor parser can add to it directly
        /// without checking for null.
        /// </summary>
        public List<IFWUnityApplicationActionParameterDescription> ActionParameters { get; set; }

        public IFWUnityApplicationActionDescription()
        {
            ActionParameters = new List<IFWUnityApplicationActionParameterDescription>();
        }
    }

    public class IFWUnityApplicationActionParameterDescription
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Loads the descriptor in its constructor and never throws from it: a missing or unreadable
    /// file leaves all three lists empty.
    /// </summary>
    public class IFWUnityApplicationDescriptor
    {
        #region Read access descriptor

        /// <summary>
        /// Read from the root element only; the element names below are matched against direct
        /// children of the root.
        /// </summary>
        public const string c_strDebugModeAttribute = "DebugMode";

        public const string c_strPropertyElement = "Property";
        public const string c_strTriggerElement = "Trigger";
        public const string c_strActionElement = "Action";

        /// <summary>
        /// Matched only under a Trigger element, just as the Parameter name is matched only under
        /// an Action element.
        /// </summary>
        public const string c_strTriggerArgumentElement = "Argument";
        public const string c_strActionParameterElement = "Parameter";

        public const string c_strNameAttribute = "Name";
        public const string c_strCategoryAttribute = "Category";
        public const string c_strSubCategoryAttribute = "SubCategory";
        public const string c_strDescriptionAttribute = "Description";
        /// <summary>
        /// Its text is copied into the Default member of a property description.
        /// </summary>
        public const string c_strDefaultValueAttribute = "DefaultValue";

        #endregion

        /// <summary>
        /// Stays false unless the root carries a DebugMode attribute that Boolean.TryParse accepts.
        /// "True" and "false" parse in any letter case, but "1" does not and leaves it false.
        /// </summary>
        public bool DebugMode { get; protected set; }

        /// <summary>
        /// The lists are created before parsing starts, so they are never null after construction,
        /// even when the file is missing or parsing fails.
        /// </summary>
        public List<IFWUnityApplicationPropertyDescription> Properties { get; protected set; }
        public List<IFWUnityApplicationTriggerDescription> Triggers { get; protected set; }
        public List<IFWUnityApplicationActionDescription> Actions { get; protected set; }

        public IFWUnityApplicationDescriptor(string strFileName)
        {
            try
            {
                Properties = new List<IFWUnityApplicationPropertyDescription>();
                Triggers = new List<IFWUnityApplicationTriggerDescription>();
                Actions = new List<IFWUnityApplicationActionDescription>();
                // A missing file is not an error: the lists stay empty and DebugMode stays false.
                if (File.Exists(strFileName))
                {
                    XDocument refDoc;
                    // DTDs are ignored and no resolver is set, so external entities in the file
                    // are not fetched while loading.
                    using (XmlReader refReader = XmlReader.Create(strFileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                    {
                        refDoc = XDocument.Load(refReader);
                    }

                    // DebugMode is set before any list is filled, so if a later step throws, the
                    // catch empties the lists but keeps this flag.
                    XAttribute refDebugModeAttribute = refDoc.Root.Attribute(c_strDebugModeAttribute);
                    if (refDebugModeAttribute != null)
                    {
                        bool bDebugMode = false;
                        if (Boolean.TryParse(refDebugModeAttribute.Value, out bDebugMode))
                        {
                            DebugMode = bDebugMode;
                        }
                    }

                    // Elements() returns only direct children with this exact, case-sensitive
                    // name; Property elements nested deeper are not read.
                    IEnumerable<XElement> refPropertiesList = refDoc.Root.Elements(c_strPropertyElement);
                    foreach (var refElement in refPropertiesList)
                    {
                        IFWUnityApplicationPropertyDescription refProp = new IFWUnityApplicationPropertyDescription();
                        refProp.Name = refElement.Attribute(c_strNameAttribute) != null ? refElement.Attribute(c_strNameAttribute).Value : null;
                        // A missing Category falls back to a fixed label per kind. An attribute
                        // that is present but empty stays an empty string.
                        refProp.Category = refElement.Attribute(c_strCategoryAttribute) != null ? refElement.Attribute(c_strCategoryAttribute).Value : "Unity properties";
                        refProp.SubCategory = refElement.Attribute(c_strSubCategoryAttribute) != null ? refElement.Attribute(c_strSubCategoryAttribute).Value : null;
                        refProp.Description = refElement.Attribute(c_strDescriptionAttribute) != null ? refElement.Attribute(c_strDescriptionAttribute).Value : null;
                        refProp.Default = refElement.Attribute(c_strDefaultValueAttribute) != null ? refElement.Attribute(c_strDefaultValueAttribute).Value : null;
                        // Entries without a Name are built and then discarded, so every stored
                        // property has a non-null name.
                        if (refProp.Name != null)
                        {
                            Properties.Add(refProp);
                        }
                    }

                    IEnumerable<XElement> refTriggersList = refDoc.Root.Elements(c_strTriggerElement);
                    foreach (var refElement in refTriggersList)
                    {
                        IFWUnityApplicationTriggerDescription refTrigger = new IFWUnityApplicationTriggerDescription();
                        refTrigger.Name = refElement.Attribute(c_strNameAttribute) != null ? refElement.Attribute(c_strNameAttribute).Value : null;
                        refTrigger.Category = refElement.Attribute(c_strCategoryAttribute) != null ? refElement.Attribute(c_strCategoryAttribute).Value : "Unity triggers";
                        refTrigger.SubCategory = refElement.Attribute(c_strSubCategoryAttribute) != null ? refElement.Attribute(c_strSubCategoryAttribute).Value : null;
                        refTrigger.Description = refElement.Attribute(c_strDescriptionAttribute) != null ? refElement.Attribute(c_strDescriptionAttribute).Value : null;
                        // Arguments are read only for a named trigger; a nameless trigger is
                        // skipped together with its children.
                        if (refTrigger.Name != null)
                        {
                            IEnumerable<XElement> refArgumentsList = refElement.Elements(c_strTriggerArgumentElement);
                            foreach (var refArgument in refArgumentsList)
                            {
                                IFWUnityApplicationTriggerArgumentDescription refTriggerArgument = new IFWUnityApplicationTriggerArgumentDescription();
                                refTriggerArgument.Name = refArgument.Attribute(c_strNameAttribute) != null ? refArgument.Attribute(c_strNameAttribute).Value : null;
                                refTriggerArgument.Description = refArgument.Attribute(c_strDescriptionAttribute) != null ? refArgument.Attribute(c_strDescriptionAttribute).Value : null;
                                // Arguments without a Name are dropped, but the trigger that holds
                                // them is still kept.
                                if (refTriggerArgument.Name != null)
                                {
                                    refTrigger.TriggerArguments.Add(refTriggerArgument);
                                }
                            }

                            // The trigger is added after its arguments are collected, so it enters
                            // the list already complete.
                            Triggers.Add(refTrigger);
                        }
                    }

                    IEnumerable<XElement> refActionsList = refDoc.Root.Elements(c_strActionElement);
                    foreach (var refElement in refActionsList)
                    {
                        IFWUnityApplicationActionDescription refAction = new IFWUnityApplicationActionDescription();
                        refAction.Name = refElement.Attribute(c_strNameAttribute) != null ? refElement.Attribute(c_strNameAttribute).Value : null;
                        // Same fallback rule as for properties, using the action label.
                        refAction.Category = refElement.Attribute(c_strCategoryAttribute) != null ? refElement.Attribute(c_strCategoryAttribute).Value : "Unity actions";
                        refAction.SubCategory = refElement.Attribute(c_strSubCategoryAttribute) != null ? refElement.Attribute(c_strSubCategoryAttribute).Value : null;
                        refAction.Description = refElement.Attribute(c_strDescriptionAttribute) != null ? refElement.Attribute(c_strDescriptionAttribute).Value : null;
                        // A nameless action is skipped with all of its Parameter children, just
                        // like a nameless trigger.
                        if (refAction.Name != null)
                        {
                            IEnumerable<XElement> refParametersList = refElement.Elements(c_strActionParameterElement);
                            foreach (var refParameter in refParametersList)
                            {
                                IFWUnityApplicationActionParameterDescription refActionParameter = new IFWUnityApplicationActionParameterDescription();
                                refActionParameter.Name = refParameter.Attribute(c_strNameAttribute) != null ? refParameter.Attribute(c_strNameAttribute).Value : null;
                                refActionParameter.Description = refParameter.Attribute(c_strDescriptionAttribute) != null ? refParameter.Attribute(c_strDescriptionAttribute).Value : null;
                                // Parameters without a Name are dropped; the action itself is
                                // still added below.
                                if (refActionParameter.Name != null)
                                {
                                    refAction.ActionParameters.Add(refActionParameter);
                                }
                            }

                            Actions.Add(refAction);
                        }
                    }
                }
            }
            catch (Exception) // ignore all exceptions
            {
                // Any exception during load or parsing replaces all three lists with new empty
                // ones, so callers never see a half-filled descriptor.
                Properties = new List<IFWUnityApplicationPropertyDescription>();
                Triggers = new List<IFWUnityApplicationTriggerDescription>();
                Actions = new List<IFWUnityApplicationActionDescription>();
            }
        }
    }
}
