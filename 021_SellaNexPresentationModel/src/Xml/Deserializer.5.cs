using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Visuals;
using System.Globalization;
using System.Windows.Media;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Maths;
using System.Resources;
using System.Reflection;
using SellaNex.Graphics.Animation;
using SellaNex.Storyboards;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Graphics;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Helpers;
using System.IO;
using System.Xml;
using SellaNex.Base;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Graphics.Gradients;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Storyboards.IfwCoreApi.Directives;
using SellaNex.Presentation.Model.Language;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Actions.ResourceActions;
using SellaNex.Presentation.Model.Actions.ContentProviderActions;
using SellaNex.Presentation.Model.Actions.VisualActions;
using SellaNex.Presentation.Model.Actions.TransitionActions;
using SellaNex.Presentation.Model.Actions.SequenceManagers;
using SellaNex.Presentation.Model.Actions.ApplicationActions;
using SellaNex.Presentation.Model.Actions.IntuiWebActions;
using SellaNex.Presentation.Model.Assets.StaticAssets;
using SellaNex.Presentation.Model.Actions.CollectionItemActions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Templates;

namespace SellaNex.Presentation.Model.Xml
{
    public partial class Deserializer : IIFWServicesClient, IDisposable
    {
        #region Methods

        #region Resources

        /// <summary>
        /// Fullfil the given resource
        /// </summary>
        /// <param name="refResourceModel">Resource ModelRef</param>
        /// <param name="refElement">XML Element to deserialize</param>
        protected void FullfillResourceInfos(ResourceModel refResourceModel, XElement refElement)
        {
            //FirstLevel Elements --------------------------------------------------------------
            #region FirstLevel Elements
            XAttribute refKeyAttribute = refElement.Attribute("Key");
            if (refKeyAttribute != null)
            {
                refResourceModel.Key = refKeyAttribute.Value;
            }

            XAttribute refNameAttribute = refElement.Attribute("Name");
            if (refNameAttribute != null)
            {
                refResourceModel.Name = refNameAttribute.Value;
            }

            XAttribute refTypeAttribute = refElement.Attribute("Type");
            if (refTypeAttribute != null)
            {
                refResourceModel.Type = refTypeAttribute.Value;
            }

            XAttribute refLengthAttribute = refElement.Attribute("Length");
            if (refLengthAttribute != null)
            {
                // long.Parse is culture-sensitive and throws on a missing or non-numeric value,
                // which aborts the whole resource, unlike Width and Height which fail silently.
                refResourceModel.Length = long.Parse(refLengthAttribute.Value);
            }

            XAttribute refWidthAttribute = refElement.Attribute("Width");
            double dWidth;
            if (refWidthAttribute != null && refWidthAttribute.Value.TryConvertToDouble(out dWidth, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.NumberStyles.Any))
            {
                refResourceModel.Width = dWidth;
            }

            XAttribute refHeightAttribute = refElement.Attribute("Height");
            double dHeight;
            if (refHeightAttribute != null && refHeightAttribute.Value.TryConvertToDouble(out dHeight, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.NumberStyles.Any))
            {
                refResourceModel.Height = dHeight;
            }

            XAttribute refLastModificationDateAttribute = refElement.Attribute("LastModificationDate");
            if (refLastModificationDateAttribute != null)
            {
                // DateTime.Parse uses the current culture, so the same file can yield a different
                // date or throw on a machine with another regional setting.
                refResourceModel.LastModificationDate = DateTime.Parse(refLastModificationDateAttribute.Value);
            }

            XAttribute refArchiveAttribute = refElement.Attribute("Archive");
            if (refArchiveAttribute != null)
            {
                refResourceModel.Archive = refArchiveAttribute.Value;
            }

            XAttribute refDefaultValueAttribute = refElement.Attribute("DefaultValue");
            // template-dependent default value
            XElement refDefaultValueElement = refElement.Element("DefaultValue");
            if (refDefaultValueAttribute != null)
            {
                refResourceModel.DefaultValue = DeserializePropertyValue(refDefaultValueAttribute.Value, false);
            }
            else if (refDefaultValueElement != null)
            {
                refResourceModel.DefaultValue = DeserializeResourceDefaultValue(refDefaultValueElement);
            }
            // Captured after both default-value sources are read: when neither the attribute nor
            // the element produced a value, the first successfully parsed Language value below
            // becomes the default.
            bool bSetDefaultValue = (refResourceModel.DefaultValue == null);

            XElement refInfosElement = refElement.Element("Infos");
            if (refInfosElement != null)
            {
                Dictionary<string, string> dico = new Dictionary<string, string>();
                // Dictionary.Add throws on a repeated child name, so two Infos children with the
                // same local name abort the resource.
                foreach (XElement ele in refInfosElement.Elements()) {
                    dico.Add(ele.Name.LocalName, ele.Value);
                }
                refResourceModel.Infos = dico;
            }
            #endregion

            // Languages
            foreach (XElement refLanguageElement in refElement.Elements("Language"))
            {
                try
                {
                    ResourceLanguageValueModel refValue = DeserializeResourceLanguageValue(refLanguageElement);
                    refResourceModel.AddLanguageValue(refValue.Name, refValue);
                    // by default, if there isn't any default value for the resource -> used the first found language value
                    if (bSetDefaultValue)
                    {
                        // Only the first successful language fills the default; bSetDefaultValue
                        // is cleared so later languages never overwrite it.
                        refResourceModel.DefaultValue = refValue.Value;
                        bSetDefaultValue = false;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Dependencies
            {
                XElement refDepElement = refElement.Element("Dependencies");
                if (refDepElement != null)
                {
                    foreach (XElement refDependencyElement in refDepElement.Elements())
                    {
                        try
                        {
                            ResourceDependencyModel refDependencyModel = DeserializeResourceDependency(refDependencyElement);
                            refResourceModel.Dependencies.Add(refDependencyModel);

                            // Manage embedded fonts
                            if (refResourceModel.Type == "font")
                            {
                                Uri dependencyUri = (refDependencyModel.URI.Data as Uri);
                                if (dependencyUri != null)
                                {
                                    IFWFontHelper.ExtractEmbeddedFont(dependencyUri.LocalPath);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // Composer Extensions
            {
                if (refElement.Element("ComposerExtensions") != null)
                {
                    XElement refComposerExtensionsElement = refElement.Element("ComposerExtensions");
                    if (refComposerExtensionsElement != null)
                    {
                        foreach (XElement refComposerExtensionElement in refComposerExtensionsElement.Elements())
                        {
                            try
                            {
                                ComposerExtensionModel refComposerExtensionModel = DeserializeComposerExtension(refComposerExtensionElement);
                                refResourceModel.ComposerExtensions.Add(refComposerExtensionModel);
                            }
                            catch (Exception)
                            {
                            }
                        }

                    }
                }

            }

            // Alternate Values
            {
                IEnumerable<XElement> refAlternateValues = refElement.Elements("Alternate");
                // Elements() never returns null, so with no Alternate children the loop simply
                // runs zero times.
                if (refAlternateValues != null)
                {
                    foreach (XElement refAlternatevalue in refAlternateValues)
                    {
                        try
                        {

                            ResourceAlternateValueModel refResourceAlternateValue = DeserializeResourceAlternate(refAlternatevalue);
                            refResourceModel.AddAlternateValue(refResourceAlternateValue);
                        }
                        catch (Exception )
                        {

                        }
                    }
                }
                

                // Templates associated to the resource model
                if (refElement.Element("Templates") != null)
                {
                    XElement refResourceTemplateElement = refElement.Element("Templates");
                    refResourceModel.Templates = DeserializeAssetTemplates(refResourceTemplateElement);
                }
            }
            
        }

        /// <summary>
        /// Look for defaul values in the resource
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns></returns>
        protected PropertyValueModel DeserializeResourceDefaultValue(XElement refElement)
        {
            // The DefaultValue element either wraps a Templates child or carries the value as
            // plain text; the text form is passed through DeserializePropertyValue.
            XElement refValueElement = refElement.Element("Templates");
            if (refValueElement != null)
            {
                // Element("Templates") already guarantees this name, so the logging branch below
                // cannot be reached from here; a null template collection falls through and
                // returns null.
                if (refValueElement.Name == "Templates")
                {
                    // Templates
                    TemplatesCollectionModel refModel = DeserializeAssetTemplates(refValueElement);

                    if (refModel != null)
                    {
                        TemplatesCollectionPropertyValueModel refValue = new TemplatesCollectionPropertyValueModel();
                        refValue.TemplatesCollection = refModel;

                        // Base
                        XNamespace xn = X_NAMESPACE;
                        // An xml:base-style attribute in X_NAMESPACE marks the templates as coming
                        // from an external file; without it they are treated as inline.
                        XAttribute refBaseAttribute = refValueElement.Attribute(xn + "base");
                        if (refBaseAttribute != null)
                        {
                            refValue.Base = refBaseAttribute.Value;
                            refValue.IsExternal = true;
                        }
                        else
                        {
                            refValue.IsExternal = false;
                        }

                        return refValue;
                    }
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(
                            ServicesLocator,
                            "[Deserializer.DeserializeResourceDefaultValue] Error while trying to parse " + refElement.Name + " item !"
                            , IFWLogPriority.Critical);
                }
            }
            else
            {
                return DeserializePropertyValue(refElement.Value, false);
            }

            return null;
        }

        /// <summary>
        /// Deserialize the given resourceLanguageValue
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns>A ResourceLanguageValueModel object</returns>
        protected ResourceLanguageValueModel DeserializeResourceLanguageValue(XElement refElement)
        {
            // Only Language elements are accepted; any other name is logged as critical and
            // thrown, which FullfillResourceInfos swallows per element.
            if (refElement.Name == "Language")
            {
                ResourceLanguageValueModel refResourceLanguageValue = new ResourceLanguageValueModel()
                {
                    ServicesLocator = ServicesLocator
                };

                XElement refValueElement = refElement.Element("Templates");
                if (refValueElement != null)
                {
                    // Templates
                    TemplatesCollectionModel refModel = DeserializeAssetTemplates(refValueElement);

                    if (refModel != null)
                    {
                        TemplatesCollectionPropertyValueModel refValue = new TemplatesCollectionPropertyValueModel();
                        refValue.TemplatesCollection = refModel;

                        // Base
                        XNamespace xn = X_NAMESPACE;
                        XAttribute refBaseAttribute = refValueElement.Attribute(xn + "base");
                        if (refBaseAttribute != null)
                        {
                            refValue.Base = refBaseAttribute.Value;
                            refValue.IsExternal = true;
                        }
                        else
                        {
                            refValue.IsExternal = false;
                        }

                        refResourceLanguageValue.Value = refValue;
                    }
                }
                else
                {
                    // Without a Templates child the whole element text is the value, so nested
                    // text from any other child elements is concatenated into it.
                    refResourceLanguageValue.Value = DeserializePropertyValue(refElement.Value, false);
                }

                // Name
                XAttribute refNameAttribute = refElement.Attribute("Name");
                if (refNameAttribute != null)
                {
                    refResourceLanguageValue.Name = refNameAttribute.Value;

                    // Every language name met on any resource is recorded once in m_lstLanguages,
                    // which FinalizeResourceLanguageValue later turns into the available language
                    // list.
                    if (!m_lstLanguages.Contains(refResourceLanguageValue.Name))
                    {
                        m_lstLanguages.Add(refResourceLanguageValue.Name);
                    }
                }
                else
                {
                    string strError = "[Deserializer.DeserializeResourceLanguageValue] Missing 'Name' attribute !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                    // The value is built before the Name check, so a nameless element is discarded
                    // after the work of parsing it.
                    throw new Exception(strError);
                }

                return refResourceLanguageValue;
            }
            else
            {
                string strError = "[Deserializer.DeserializeResourceLanguageValue] Error while trying to parse " + refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                throw new Exception(strError);
            }
        }

        /// <summary>
        /// Must run after all resources are read: it rebuilds AvailableLanguages from scratch,
        /// first the presentation language, then languages seen on resources, then one per external
        /// language file, so a language found in several places is added once in that order.
        /// </summary>
        protected void FinalizeResourceLanguageValue(bool mergeLanguageResources)
        {
            //------------------------------------
            // Finalisation langues
            //------------------------------------
            this.Presentation.AvailableLanguages = new Dictionary<string, LanguageModel>();

            if (!string.IsNullOrEmpty(this.Presentation.Language))
            {
                AddAvailableLanguage(this.Presentation.Language);
            }

            foreach (string strLanguage in m_lstLanguages)
            {
                AddAvailableLanguage(strLanguage);
            }

            // Get type.res files
            FileInfo[] arrrefLangFiles = ResourceLanguageHelper.GetLanguageFiles(this.ServicesLocator);
            if (arrrefLangFiles != null)
            {
                // External resources
                foreach (FileInfo refLangFile in arrrefLangFiles)
                {
                    string strLang = ResourceLanguageHelper.GetAssociatedLanguage(refLangFile);
                    AddAvailableLanguage(strLang);
                    // The language is registered before its file is read, so even a missing or
                    // empty file still appears as an available language.
                    DeserializeExternalResources(refLangFile.FullName, strLang);
                }
            }

            // Merge language resfiles
            if (mergeLanguageResources && this.Presentation.AvailableLanguages != null && this.Presentation.AvailableLanguages.Count == 1)
            {
                ReplaceLanguageResources();
            }
        }

        /// <summary>
        /// Deserialize resources files
        /// </summary>
        /// <param name="strXmlFileName">the resources file's name</param>
        /// <param name="lang">the language</param>
        public void DeserializeExternalResources(string strXmlFileName, string lang)
        {
            // A nonexistent file is skipped silently rather than reported.
            if (File.Exists(strXmlFileName))
            {
                // A null settings object makes XmlReader.Create use its defaults.
                XmlReaderSettings refXmlReaderSettings = (XmlReaderSettings)null; // Have to set it to null for CAS 

                // Load the presentation
                XDocument refXDocument;
                using (XmlReader refXmlReader = XmlReader.Create(strXmlFileName, refXmlReaderSettings))
                {
                    refXDocument = XDocument.Load(refXmlReader);
                    refXmlReader.Close();
                }

                // Deserialize
                DeserializeExternalResourcesXML(refXDocument.Root, lang);
            }
        }

        /// <summary>
        /// Deserialize the given External Resource
        /// </summary>
        /// <param name="refElement">The XML element to deserialize</param>
        /// <param name="lang">the language</param>
        protected void DeserializeExternalResourcesXML(XElement refElement, string lang)
        {
            if (refElement != null)
            {
                if (refElement.Name == "Resources")
                {
                    // Resources
                    foreach (XElement refResourceElement in refElement.Elements("Resource"))
                    {
                        try
                        {
                            // Key and Type default to empty strings, so a Resource without a Key
                            // is looked up and, if not found, created under the empty key.
                            string key = "";
                            string type = "";
                            string value = "";

                            XAttribute refResourceKeyAttribute = refResourceElement.Attribute("Key");
                            if (refResourceKeyAttribute != null)
                            {
                                key = refResourceKeyAttribute.Value;
                            }

                            XAttribute refResourceTypeAttribute = refResourceElement.Attribute("Type");
                            if (refResourceTypeAttribute != null)
                            {
                                type = refResourceTypeAttribute.Value;
                            }

                            value = refResourceElement.Value;

                            // Search for the resource
                            ResourceModel refResource = this.Presentation.GetResourceByKey(key);
                            if (refResource != null)
                            {
                                // The value from the main presentation file wins: an external
                                // value for a language the resource already has is only logged as
                                // a warning and discarded.
                                if (refResource.LanguageValues.Where(res => res.Name == lang).Count() == 0)
                                {
                                    // Set type
                                    refResource.Type = type;

                                    // Add external value
                                    refResource.AddLanguageValue(lang, new ResourceLanguageValueModel()
                                    {
                                        Name = lang,
                                        Value = DeserializePropertyValue(value, false),
                                        IsExternal = true,
                                        ServicesLocator = this.ServicesLocator
                                    });
                                }
                                else
                                {
                                    IFWLoggerHelper.WriteWarningEntry(this.ServicesLocator, "The resource \"" + key + "\" already contains a value for the language \"" + lang + "\", the new value (" + value + ") will be ignored", IFWLogPriority.Normal);
                                }
                            }
                            else
                            {
                                // Create new resource
                                refResource = new ResourceModel();
                                refResource.Key = key;
                                refResource.Type = type;
                                refResource.IsExternal = true;

                                refResource.ServicesLocator = this.ServicesLocator;

                                // The text is deserialized twice so the default and the language
                                // value are separate objects and never share an instance.
                                refResource.DefaultValue = DeserializePropertyValue(value, false);

                                // Add new resource
                                refResource.AddLanguageValue(lang, new ResourceLanguageValueModel()
                                {
                                    Name = lang,
                                    Value = DeserializePropertyValue(value, false),
                                    IsExternal = true,
                                    ServicesLocator = this.ServicesLocator
                                });

                                this.Presentation.Resources.Add(refResource);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    string strError = "Error while trying to parse " + refElement.Name + " item !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                    throw new Exception(strError);
                }
            }
            else
            {
                string strError = "Error can not parse a null reference !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                throw new Exception(strError);
            }

        }


        /// <summary>
        /// Add language in the collection of available languages
        /// </summary>
        /// <param name="language"></param>
        protected void AddAvailableLanguage(string language)
        {
            // Repeated calls for the same language are no-ops, which keeps each language once
            // however many sources mention it.
            if (!Presentation.AvailableLanguages.ContainsKey(language))
            {
                IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "Supported language " + language, IFWLogPriority.Normal);

                // External res models
                ResourceModel refResourceModel = new ResourceModel();
                refResourceModel.IsExternal = true;
                refResourceModel.Key = language;
                refResourceModel.Type = "string";
                refResourceModel.ServicesLocator = this.ServicesLocator;
                refResourceModel.DefaultValue = new ValuePropertyValueModel()
                {
                    ExplicitValue = language
                };
                Presentation.Resources.Add(refResourceModel);

                // In memory language model
                LanguageModel refLanguageModel = new LanguageModel();
                refLanguageModel.Name = refResourceModel;
                // LanguageModel.Name holds the resource itself, not the string, so labels follow
                // the resource mechanism.
                refLanguageModel.Flag = ResourceLanguageHelper.GetLanguageFlagUri(this.ServicesLocator, language);

                Presentation.AvailableLanguages.Add(language, refLanguageModel);
            }
        }

        /// <summary>
        /// Replace language resources
        /// </summary>
        protected void ReplaceLanguageResources()
        {
            // Layers
            if (Presentation.Layers != null)
            {
                foreach (var refChildren in this.Presentation.Layers)
                {
                    ReplaceLanguageResources(refChildren);
                }
            }

            // Spaces
            if (Presentation.Spaces != null)
            {
                foreach (SpaceModel refSpaceModel in this.Presentation.Spaces)
                {
                    foreach (var refChildren in refSpaceModel.Layers)
                    {
                        ReplaceLanguageResources(refChildren);
                    }
                }
            }
        }

        /// <summary>
        /// Replace language resources
        /// </summary>
        /// <param name="layer">A <see cref="CollectionModel"/> collection model</param>
        protected void ReplaceLanguageResources(CollectionModel layer)
        {
            // Children is only checked for null; Providers is what is iterated, so a null
            // Providers with non-null Children would throw.
            if (layer.Children != null)
            {
                foreach (var provider in layer.Providers)
                {
                    var providerVisual = provider as VisualCollectionItemProviderModel;
                    if (providerVisual != null)
                    {
                        var visual = providerVisual.Visual as AssetModel;
                        if (visual != null && visual.Properties != null)
                        {
                            foreach (var prop in visual.Properties)
                            {
                                // Only properties named exactly "Text" that reference a resource
                                // are replaced; other properties keep their resource reference.
                                if ("Text".Equals(prop.Name) && prop.Value is ResourcePropertyValueModel)
                                {
                                    var propRes = prop.Value as ResourcePropertyValueModel;
                                    // Each Text reference is replaced by a clone of the resource's
                                    // default value so assets no longer share one value instance;
                                    // a key with no matching resource, or a resource with no
                                    // default, throws here.
                                    var mainRes = this.Presentation.GetResourceByKey(propRes.ResourceName);

                                    prop.Value = mainRes.DefaultValue.Clone(ServicesLocator) as PropertyValueModel;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Sequences
        /// <summary>
        /// Deserialize the given sequence model
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns></returns>
        public SequenceModel DeserializeSequence(XElement refElement)
        {
            if(refElement != null)
            {
                if (refElement.Name == "Sequence")
                {
                    SequenceModel refSequenceModel = new SequenceModel()
                    {
                        ServicesLocator = ServicesLocator
                    };

                    // NameAttribute (optional)
                    XAttribute refNameAttribute = refElement.Attribute("Name");
                    if (refNameAttribute != null)
                    {
                        refSequenceModel.Name = refNameAttribute.Value;
                    }

                    // ComposerExtensions 
                    {
                        if (refElement.Element("ComposerExtensions") != null)
                        {
                            XElement refComposerExtensionsElement = refElement.Element("ComposerExtensions");
                            if (refComposerExtensionsElement != null)
                            {
                                foreach (XElement refComposerExtensionElement in refComposerExtensionsElement.Elements())
                                {
                                    try
                                    {
                                        ComposerExtensionModel refComposerExtensionModel = DeserializeComposerExtension(refComposerExtensionElement);
                                        refSequenceModel.ComposerExtensions.Add(refComposerExtensionModel);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                            }
                        }

                    }

                    // Children
                    foreach (XElement refSequenceItemElement in refElement.Elements())
                    {
                        // ComposerExtensions was consumed above, so it is excluded here; any other
                        // child must be a Sequence or SpaceRef or loading fails.
                        if(refSequenceItemElement.Name != "ComposerExtensions")
                        {
                            // Unlike extensions, item errors are not caught, so one invalid child
                            // aborts the whole sequence and its callers.
                            SequenceItemModel refSequenceItemModel = DeserializeSequenceItem(refSequenceItemElement);
                            refSequenceModel.Items.Add(refSequenceItemModel);
                        }
                    }

                    return refSequenceModel;
                }
                else
                {
                    string strError = "[Deserializer.DeserializeSequence] Error while trying to parse " + refElement.Name + " item !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                    throw new Exception(strError);
                }
            }
            else
            {
                string strError = "[Deserializer.DeserializeSequence] can not deserialize a null reference!";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                throw new Exception(strError);
            }

            
         }

        /// <summary>
        /// Deserialize the given sequence item
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns></returns>
        private SequenceItemModel DeserializeSequenceItem(XElement refElement)
        {
            if (refElement.Name == "Sequence")
            {
                // Nested Sequence elements recurse, so sequences can nest to any depth the XML
                // gives.
                return DeserializeSequence(refElement);
            }
            else if (refElement.Name == "SpaceRef")
            {
                return DeserializeSpaceSequenceItem(refElement);
            }
            else
            {
                string strError = "[Deserializer.DeserializeSequenceItem] " + refElement.Name + " item is not a valid Sequence Item !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                throw new Exception(strError);
            }
            
        }

        #endregion

        #region Parameters
        /// <summary>
        /// Deserialize the given Argument Parameters
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns>A ArgumentParameterModel</returns>
        protected ArgumentParameterModel DeserializeArgumentParameter(XElement refElement)
        {
            XAttribute refAttribute = refElement.Attribute("ArgumentName");
            if (refAttribute != null)
            {
                return new ArgumentParameterModel()
                {
                    ArgumentName = refAttribute.Value
                };
            }
            else
            {
                string strError = "[Deserializer.DeserializeArgumentParameter] " + refElement.Name + " does not own the 'ArgumentName' attribute !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                throw new Exception(strError);
            }
        }

        /// <summary>
        /// Deserialize the given Service Parameters
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns>A ServiceParameterModel object</returns>
        protected ServiceParameterModel DeserializeServiceParameter(XElement refElement)
        {
            // "Parameter" is accepted as another name for ServiceValueParameter.
            if (refElement.Name == "ServiceValueParameter" || refElement.Name == "Parameter")
            {
                return DeserializeServiceValueParameter(refElement);
            }
            else if (refElement.Name == "ServiceArgumentParameter")
            {
                return DeserializeServiceArgumentParameter(refElement);
            }
            else if (refElement.Name == "ServiceSourceParameter")
            {
                return DeserializeServiceSourceParameter(refElement);
            }
            else
            {
                string strError = "[Deserializer.DeserializeServiceParameter] " + refElement.Name + " item is not a valid service parameter !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                throw new Exception(strError);
            }
        }

        /// <summary>
        /// Fullfil the given service parameter
        /// </summary>
        /// <param name="refServiceParameterModel">A ParameterServiceModelRef</param>
        /// <param name="refElement">An XML Element to deserialize</param>
        protected void FullfillServiceParameterInfos(ServiceParameterModel refServiceParameterModel, XElement refElement)
        {
            if (refElement != null)
            {
                XAttribute refAttribute = refElement.Attribute("ParamName");
                if (refAttribute != null)
                {
                    refServiceParameterModel.ParamName = refAttribute.Value;
                }
                else
                {
                    string strError = "[Deserializer.DeserializeServiceParameter] " + refElement.Name + " item has not ParamName attribute !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                    throw new Exception(strError);
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "[Deserializer.DeserializeServiceParameter] can not deserialize a null reference !", IFWLogPriority.Critical);
                throw new Exception("[Deserializer.DeserializeServiceParameter] can not deserialize a null reference !");
            }
        }

        /// <summary>
        /// Deserialize the given source parameter
        /// </summary>
        /// <param name="refElement">XML Element to derialize</param>
        /// <returns>A SourceParameterModel object</returns>
        protected SourceParameterModel DeserializeSourceParameter(XElement refElement)
        {
            // The element content is not read; every source parameter comes out empty.
            SourceParameterModel refSourceParameterModel = new SourceParameterModel();

            return refSourceParameterModel;
        }

        /// <summary>
        /// Deserialize the given Value Parameter
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns>A ValueParameterModel object</returns>
        protected ValueParameterModel DeserializeValueParameter(XElement refElement)
        {
            XAttribute refAttribut = refElement.Attribute("Value");
            // The Value attribute takes precedence over child elements; an element with neither is
            // an error, and text content without child elements is not used.
            if (refAttribut != null)
            {
                return new ValueParameterModel()
                {
                    Value = DeserializePropertyValue(refAttribut.Value, false)
                };
            }
            else if (refElement.HasElements)
            {
                return new ValueParameterModel()
                {
                    Value = DeserializePropertyValue(refElement, false)
                };
            }
            else
            {
                string strError = "[Deserializer.DeserializeValueParameter] " + refElement.Name + " does not own the 'Value' attribute !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                throw new Exception(strError);
            }
        }
        #endregion

        #region Layers Transitions

        /// <summary>
        /// Deserialize the given slide transition
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns>A SlideTransitionModel object</returns>
        protected SlideTransitionModel DeserializeSlideTransition(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "SlideTransition")
                {
                    SlideTransitionModel refSlideTransitionModel = new SlideTransitionModel()
                    {
                        ServicesLocator = ServicesLocator
                    };

                    // Shared transition attributes are filled first, then the slide-specific
                    // Direction.
                    FullfillTransitionInfos(refSlideTransitionModel, refElement);

                    // Direction (optional)
                    XAttribute refDirectionAttribute = refElement.Attribute("Direction");
                    if (refDirectionAttribute != null)
                    {
                        // Enum.Parse is case-sensitive here and throws on an unknown direction
                        // name instead of falling back to a default.
                        refSlideTransitionModel.Direction =
                            (DirectionEnumType)Enum.Parse(typeof(DirectionEnumType), refDirectionAttribute.Value)
                            ;
                    }

                    return refSlideTransitionModel;
                }
                else
                {
                    string strError = "[Deserializer.DeserializeSlideTransition] " + refElement.Name + " item is not a Slide transition!";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                    throw new Exception(strError);
                }
            }
            else
            {
                string strError = "[Deserializer.DeserializeSlideTransition] can not deserialize a null reference!";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                throw new Exception(strError);
            }

        }

        /// <summary>
        /// Deserialize the given change language action
        /// </summary>
        /// <param name="refElement">XML Element to deserialize</param>
        /// <returns>A ChangeLanguageModel object</returns>
        protected ChangeLanguageModel DeserializeChangeLanguageAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "ChangeLanguage")
                {
                    ChangeLanguageModel refChangeLanguageModel = new ChangeLanguageModel()
                    {
                        ServicesLocator = ServicesLocator
                    };

                    // LanguageAttribute (optional)
                    XAttribute refLanguageAttribute = refElement.Attribute("Language");
                    // Although labelled optional, a ChangeLanguage without a Language attribute is
                    // logged and thrown.
                    if (refLanguageAttribute != null)
                    {
                        // The language name is stored as written; it is not checked against
                        // AvailableLanguages here.
                        refChangeLanguageModel.Language = refLanguageAttribute.Value;
                    }
                    else
                    {
                        string strError = "[Deserializer.DeserializeChangeLanguageAction] No language attribute for <Language> element !";
                        IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                        throw new Exception(strError);
                    }

                    return refChangeLanguageModel;
                }
                else
                {
                    string strError = "[Deserializer.DeserializeChangeLanguageAction] " + refElement.Name + " item is not a ChangeLanguage action !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                    throw new Exception(strError);
                }
            }
            else
            {
                string strError = "[Deserializer.DeserializeChangeLanguageAction] can not deserialize a null reference!";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strError, IFWLogPriority.Critical);
                throw new Exception(strError);
            }

        }
        #endregion

        #endregion
    }
}
