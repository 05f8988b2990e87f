using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Common.Enums;
using SellaNex.Presentation.Model.Component;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Conditions.CompositeProperty;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.Actions;
using SellaNex.Presentation.Model.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Model.Conditions.CompositeProperty;
using SellaNex.Presentation.Model.Model.Properties.Actions;
using SellaNex.Presentation.Model.Model.Conditions;
using SellaNex.Presentation.Model.Model.Model.Actions.CompositeProperty;
using SellaNex.Presentation.Model.Model.Model.Conditions.List;
using SellaNex.Presentation.Model.Model.Model.Templates.Asset.Actions;
using SellaNex.Presentation.Model.Model.Templates.Article.Actions;
using SellaNex.Presentation.Model.Model.Templates.Generic.Actions;
using SellaNex.Presentation.Model.Model.Templates.Group.Actions;
using SellaNex.Presentation.Model.Model.Templates.ID.Actions;
using SellaNex.Presentation.Model.Model.Templates.Intuitive_Model.Actions;
using SellaNex.Presentation.Model.Model.Templates.Profile.Actions;
using SellaNex.Presentation.Model.Model.Templates.Scenario.Actions;
using SellaNex.Presentation.Model.Model.Templates.User.Actions;
using SellaNex.Presentation.Model.Model.Visuals;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Parameters.Arguments;
using SellaNex.Presentation.Model.Parameters.Arguments.Internals;
using SellaNex.Presentation.Model.Parameters.Services;
using SellaNex.Presentation.Model.Parameters.Sources;
using SellaNex.Presentation.Model.Parameters.Values;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Properties.Internals;
using SellaNex.Presentation.Model.Properties.Providers;
using SellaNex.Presentation.Model.Properties.Widgets;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Templates.Asset;
using SellaNex.Presentation.Model.Templates.Article;
using SellaNex.Presentation.Model.Templates.Group;
using SellaNex.Presentation.Model.Templates.Intuitive_Model;
using SellaNex.Presentation.Model.Templates.Profile;
using SellaNex.Presentation.Model.Templates.Scenario;
using SellaNex.Presentation.Model.Templates.User;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Effects.Blur;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using SellaNex.Presentation.Model.Actions.CompositeProperty;
using SellaNex.Presentation.Model.Conditions.CompositeProperty.Exceptions;

namespace SellaNex.Presentation.Model.Xml
{
    public partial class Deserializer : SellaNex.ServicesLocator.Interfaces.IIFWServicesClient, IDisposable
    {

        #region Protected Methods

        /// <summary>
        /// Builds an ExternalConvertersModel from an &lt;ExternalAsset&gt; element. It throws,
        /// after logging, when the element is null or has a different name. Dependencies that fail
        /// to parse are dropped one by one, so one bad &lt;Dependency&gt; does not reject the whole
        /// asset.
        /// </summary>
        protected ExternalConvertersModel DeserializeExternalConverters(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "ExternalAsset")
                {
                    ExternalConvertersModel refExternalConvertersModel = new ExternalConvertersModel() { ServicesLocator = ServicesLocator };

                    // The shared composite info, including Name, is read first. The fallback to
                    // ExternalAssetName below only applies when that left Name blank.
                    FullfillCompositeInfos(refExternalConvertersModel, refElement);

                    PropertyValueModel DescriptorPath = DeserializePropertyValueFromAttributeOrElement(refElement, "DescriptorPath");

                    if (DescriptorPath != null)
                    {
                        refExternalConvertersModel.DescriptorPath = DescriptorPath;
                    }

                    XAttribute ExternalAssetName = refElement.Attribute("ExternalAssetName");

                    if(ExternalAssetName != null)
                    {
                        refExternalConvertersModel.ExternalAssetName = ExternalAssetName.Value;
                    }

                    // When Name is blank, ExternalAssetName is used instead. If the
                    // ExternalAssetName attribute is also absent, Name stays blank.
                    if (String.IsNullOrWhiteSpace(refExternalConvertersModel.Name))
                    {
                        refExternalConvertersModel.Name = refExternalConvertersModel.ExternalAssetName;
                    }

                    XElement refDependencies = refElement.Element("Dependencies");
                    if (refDependencies != null)
                    {
                        // The collection is created only when a <Dependencies> element exists.
                        // Without one, the property keeps whatever value the model gave it.
                        refExternalConvertersModel.Dependencies =
                            new IFWObservableCollectionEx<ResourceDependencyModel>();
                        foreach (XElement refContentElement in refDependencies.Elements())
                        {
                            try
                            {
                                // A malformed Length or LastModificationDate, or a repeated Infos
                                // child name, makes this call throw. The catch below then skips
                                // only that dependency.
                                ResourceDependencyModel refResourceDependencyModel = DeserializeResourceDependency(refContentElement);
                                refExternalConvertersModel.Dependencies.Add(refResourceDependencyModel);
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                    }
                    return refExternalConvertersModel;

                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeExternalAsset] Error while trying to parse " + refElement.Name + " item !";
                    Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeExternalAsset] Can not deserialize a null reference !";
                Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// Builds a CollectionModel from a &lt;Collection&gt; element. Unlike most methods here it
        /// does not check for null, so a null element fails on the name check.
        /// </summary>
        public Visuals.CollectionModel DeserializeCollection(XElement refElement)
        {
            if (refElement.Name == "Collection")
            {
                Visuals.CollectionModel refCollection = new Visuals.CollectionModel() { ServicesLocator = ServicesLocator };

                FullfillContainableVisualInfos(refCollection, refElement);
                foreach (XElement refProviderElement in refElement.Elements())
                {
                    // Only these four child names are structural. Every other child is treated as
                    // an item provider, and a provider that fails to parse is skipped.
                    if (refProviderElement.Name != "Attachments" && refProviderElement.Name != "Properties" && refProviderElement.Name != "Templates" && refProviderElement.Name != "ComposerExtensions")
                    {
                        try
                        {
                            CollectionItemProviders.CollectionItemProviderModel refProvider = DeserializeCollectionItemProvider(refProviderElement);
                            refCollection.Providers.Add(refProvider);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }

                XElement refTemplates = refElement.Element("Templates");

                if (refTemplates != null)
                {
                    // Templates may already hold a value set by FullfillContainableVisualInfos.
                    // The <Templates> element then replaces it, and the warning records that.
                    if (refCollection.Templates != null)
                    {
                        Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "The templates are defined twice in the collection " + refCollection.Name + ", the resource templates will be ignored", IFWLogPriority.Warning);
                    }

                    refCollection.Templates = new TemplatesCollectionPropertyValueModel() { TemplatesCollection = DeserializeAssetTemplates(refElement.Element("Templates")) };
                }

                return refCollection;
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeCollection] Error while trying to parse " + refElement.Name + " item !";
                Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }
        }
        /// <summary>
        /// Dispatches on element name. Any name other than DataSourceProvider goes to the visual
        /// provider path, so unknown names fail there rather than here.
        /// </summary>
        protected CollectionItemProviders.CollectionItemProviderModel DeserializeCollectionItemProvider(XElement refElement)
        {
            if (refElement.Name == "DataSourceProvider")
            {
                return DeserializeDataSourceCollectionItemProvider(refElement);
            }
            else
            {
                // Else its visual provider, but we don't care which type it is
                return DeserializeVisualCollectionItemProvider(refElement);
            }
        }

        /// <summary>
        /// A data-source provider needs either a Uri attribute or a &lt;DataSource&gt; element
        /// holding exactly one &lt;Contract&gt;. If neither is present, it throws.
        /// </summary>
        protected CollectionItemProviders.DataSourceCollectionItemProviderModel DeserializeDataSourceCollectionItemProvider(XElement refElement)
        {
            if (refElement.Name == "DataSourceProvider")
            {
                CollectionItemProviders.DataSourceCollectionItemProviderModel refDataSourceCollectionItemProvider
                    = new CollectionItemProviders.DataSourceCollectionItemProviderModel() { ServicesLocator = ServicesLocator };

                XAttribute refDataSourceURIAttribute = refElement.Attribute("Uri");
                // The Uri attribute takes precedence. When it is present, any <DataSource> element
                // is not read.
                if (refDataSourceURIAttribute != null)
                {
                    // A bare Uri is wrapped in a ContractModel that carries only the Uri, so both
                    // forms give the provider the same DataSource type.
                    var uri = new ContractModel
                    {
                        ServicesLocator = ServicesLocator,
                        Uri = DeserializePropertyValue(refDataSourceURIAttribute.Value, false)
                    };

                    refDataSourceCollectionItemProvider.DataSource = uri;
                }
                else
                {
                    if (refElement.Element("DataSource") != null)
                    {
                        XElement refDataSourceElement = refElement.Element("DataSource");

                        // Exactly one child is required, and it must be named Contract. Zero
                        // children, several children or any other name all end in the error below.
                        if (refDataSourceElement.Elements().Count() == 1 &&
                            refDataSourceElement.Elements().FirstOrDefault().Name == "Contract")
                        {
                            refDataSourceCollectionItemProvider.DataSource = DeserializeContract(refDataSourceElement.Elements().FirstOrDefault());
                        }
                        else
                        {
                            string strErrorMsg = "[Deserializer.DeserializeDataSourceCollectionItemProvider] " + refElement.Name + " should define a Contract content!";
                            Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                            throw new Exception(strErrorMsg);
                        }
                    }
                    else
                    {
                        string strErrorMsg = "[Deserializer.DeserializeDataSourceCollectionItemProvider] " + refElement.Name +
                                             " should define either the Uri property, or a Contract content!";
                        Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                        throw new Exception(strErrorMsg);
                    }
                }

                // Identifier
                if (refElement.Element("Master") != null)
                {
                    XElement refIdentifierElement = refElement.Element("Master");
                    // Master is optional. When it is absent, the property keeps its default.
                    refDataSourceCollectionItemProvider.Master = DeserializePropertyValue(refIdentifierElement, false);
                }

                return refDataSourceCollectionItemProvider;
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeDataSourceCollectionItemProvider] Error while trying to parse " + refElement.Name + " item !";
                Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }
        }


        /// <summary>
        /// Only ValueParameter, ArgumentParameter and SourceParameter are accepted. Any other name
        /// is logged and thrown.
        /// </summary>
        protected AbstractParameterModel DeserializeParameter(XElement refElement)
        {
            if (refElement.Name == "ValueParameter")
            {
                return DeserializeValueParameter(refElement);
            }
            else if (refElement.Name == "ArgumentParameter")
            {
                return DeserializeArgumentParameter(refElement);
            }
            else if (refElement.Name == "SourceParameter")
            {
                return DeserializeSourceParameter(refElement);
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeParameter] " + refElement.Name + " item is not a valid parameter !";
                Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// Builds a ComparisonConditionModel. Operator and composer extensions are optional, and
        /// operands are read only when their wrapper elements exist.
        /// </summary>
        protected ComparisonConditionModel DeserializeComparisonCondition(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "ComparisonCondition")
                {
                    ComparisonConditionModel refComparisonConditionModel = new ComparisonConditionModel() { ServicesLocator = ServicesLocator };

                    // Optional parsing
                    XAttribute eltOperator = refElement.Attribute("Operator");
                    ComparisonConditionOperator refOperator;

                    // An Operator value that does not parse is ignored silently, and the model
                    // keeps its default operator. Enum.TryParse is case-sensitive here and also
                    // accepts numeric strings.
                    if (eltOperator != null && Enum.TryParse(eltOperator.Value, out refOperator))
                    {
                        refComparisonConditionModel.Operator = refOperator;
                    }

                    // Composer Extensions

                    if (refElement.Element("ComposerExtensions") != null)
                    {
                        XElement refContentsElement = refElement.Element("ComposerExtensions");

                        if (refContentsElement != null)
                        {
                            // A composer extension that fails to parse is skipped. The remaining
                            // ones are still added.
                            foreach (XElement refElt in refContentsElement.Elements())
                            {
                                try
                                {
                                    ComposerExtensions.ComposerExtensionModel refComposerExtensionModel = DeserializeComposerExtension(refElt);
                                    refComparisonConditionModel.ComposerExtensions.Add(refComposerExtensionModel);
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }
                        }
                    }


                    XElement refLeftOperandElement = refElement.Element("LeftOperand");
                    if (refLeftOperandElement != null)
                    {
                        foreach (XElement refContentElement in refLeftOperandElement.Elements())
                        {
                            // Each child overwrites the previous one, so with several children the
                            // last one becomes the operand. An invalid child throws out of the
                            // whole condition.
                            refComparisonConditionModel.LeftOperand = DeserializeParameter(refContentElement);
                        }
                    }

                    XElement refRightOperandElement = refElement.Element("RightOperand");
                    if (refRightOperandElement != null)
                    {
                        foreach (XElement refContentElement in refRightOperandElement.Elements())
                        {
                            // The same last-child-wins rule applies to the right operand.
                            refComparisonConditionModel.RightOperand = DeserializeParameter(refContentElement);
                        }
                    }

                    return refComparisonConditionModel;
                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeComparisonCondition] " + refElement.Name + " item is not a Comparison condition !";
                    Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeComparisonCondition] can not deserialize a null reference !";
                Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// Builds a list of conditions, recursing into nested &lt;Conditions&gt; elements, so
        /// groups can nest to any depth. A child that fails, including a nested group, is left out,
        /// and the list is returned even when it ends up empty.
        /// </summary>
        protected ConditionsListModel DeserializeConditions(XElement refElement)
        {
            ConditionsListModel refConditionsListModel = new ConditionsListModel();

            // Optional parsing
            XAttribute eltOperator = refElement.Attribute("Operator");
            ConditionsListOperator refOperator;

            // As with comparisons, an unparsable Operator leaves the default in place.
            if (eltOperator != null && Enum.TryParse(eltOperator.Value, out refOperator))
            {
                refConditionsListModel.Operator = refOperator;
            }

            // Mandatory parsing
            foreach (XElement eltEntry in refElement.Elements())
            {
                try
                {
                    if (eltEntry.Name == "ComparisonCondition")
                    {
                        ComparisonConditionModel refComparisonConditionModel = DeserializeComparisonCondition(eltEntry);
                        refConditionsListModel.Conditions.Add(refComparisonConditionModel);
                    }
                    else if (eltEntry.Name == "Conditions")
                    {
                        ConditionsListModel refInnerConditionsListModel = DeserializeConditions(eltEntry);
                        refConditionsListModel.Conditions.Add(refInnerConditionsListModel);
                    }
                    else
                    {
                        // This is thrown only to reach the catch below. The unknown child is
                        // logged and skipped, not returned to the caller.
                        string strErrorMsg = "[Deserializer.DeserializeConditions] Presentation item is not a valid condition !";
                        Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                        throw new Exception(strErrorMsg);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return refConditionsListModel;
        }
        
        /// <summary>
        /// A &lt;CallUrl&gt; element must yield a Url, read either from an attribute or from a
        /// child element. Without one, the action is rejected.
        /// </summary>
        protected CallUrlActionModel DeserializeCallUrlAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "CallUrl")
                {
                    CallUrlActionModel refCallUrlActionModel = new CallUrlActionModel() { ServicesLocator = ServicesLocator };

                    PropertyValueModel refUrlProp = DeserializePropertyValueFromAttributeOrElement(refElement, "Url");
                    if (refUrlProp != null)
                        refCallUrlActionModel.Url = refUrlProp;

                    if (refCallUrlActionModel.Url == null)
                    {
                        string strErrorMsg = "[Deserializer.DeserializeCallUrlAction] No language attribute for <ApplicationUri> element !";
                        Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                        throw new Exception(strErrorMsg);
                    }

                    return refCallUrlActionModel;
                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeCallUrlAction] " + refElement.Name + " item is not a LaunchApplication action !";
                    Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeCallUrlAction] can not deserialize a null reference !";
                Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// The target path is stored in m_mapRemoteActionToTarget and not resolved here. Target
        /// stays unset until FinalizeRemoteActions runs against Presentation, so that call must
        /// come after all remote actions are read and Presentation is set.
        /// </summary>
        protected RemoteActionModel DeserializeRemoteAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "RemoteAction")
                {
                    RemoteActionModel refRemoteActionModel = new RemoteActionModel() { ServicesLocator = ServicesLocator };

                    // Target is mandatory
                    XAttribute eltTarget = refElement.Attribute("Target");
                    if (eltTarget != null)
                    {
                        // The model instance is the dictionary key. Each RemoteAction gets a new
                        // model, so entries never overwrite each other.
                        m_mapRemoteActionToTarget[refRemoteActionModel] = eltTarget.Value;
                    }
                    else
                    {
                        string strErrorMsg = "[Deserializer.DeserializeRemoteAction] " + refElement.Name + " item doesn't have a Target !";
                        Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                        throw new Exception(strErrorMsg);
                    }

                    // Only one action per RemoteAction
                    XElement eltChildAction = refElement.Descendants().FirstOrDefault();
                    if (eltChildAction != null)
                    {
                        var refChildAction = DeserializeAction(eltChildAction);
                        refRemoteActionModel.Action = refChildAction;
                    }

                    return refRemoteActionModel;
                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeRemoteAction] " + refElement.Name + " item is not a remote action !";
                    Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeRemoteAction] can not deserialize a null reference !";
                Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// Resolves every stored target path against Presentation. A path that resolves to null is
        /// logged as a warning. A path whose lookup throws is skipped, and that action's Target
        /// stays unset.
        /// </summary>
        protected void FinalizeRemoteActions()
        {
            foreach (KeyValuePair<RemoteActionModel, string> eltPair in m_mapRemoteActionToTarget)
            {
                RemoteActionModel refRemoteActionModel = eltPair.Key;
                string strPath = eltPair.Value;

                try
                {
                    refRemoteActionModel.Target = ParseRemotePresentationName(ServicesLocator, Presentation, strPath);

                    if (refRemoteActionModel.Target == null)
                    {
                        Helpers.IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "[Deserialiazer.FinalizeRemoteActions] Unknown target '" + strPath + "' for RemoteAction.", IFWLogPriority.Error);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Reads a &lt;Dependency&gt;. All attributes are optional, but a value that is present and
        /// malformed throws.
        /// </summary>
        protected ResourceDependencyModel DeserializeResourceDependency(XElement refElement)
        {
            if (refElement.Name == "Dependency")
            {
                ResourceDependencyModel refResourceDependencyModel = new ResourceDependencyModel() { ServicesLocator = ServicesLocator };

                //get the URI
                XAttribute refURIAttribute = refElement.Attribute("URI");
                if (refURIAttribute != null)
                {
                    // Spaces are escaped before parsing. For example, "img/my pic.png" becomes
                    // "img/my%20pic.png".
                    refResourceDependencyModel.URI = DeserializePropertyValue(refURIAttribute.Value.Replace(" ", "%20"), false);
                }
                XAttribute refLengthAttribute = refElement.Attribute("Length");
                if (refLengthAttribute != null)
                {
                    // long.Parse throws on empty, non-numeric or out-of-range text.
                    refResourceDependencyModel.Length = long.Parse(refLengthAttribute.Value);
                }
                XAttribute refLastModificationDateAttribute = refElement.Attribute("LastModificationDate");
                if (refLastModificationDateAttribute != null)
                {
                    // DateTime.Parse reads the text using the current thread culture, so the same
                    // text can be read as a different date on a machine with a different culture.
                    refResourceDependencyModel.LastModificationDate= DateTime.Parse(refLastModificationDateAttribute.Value);
                }

                XAttribute refArchiveAttribute = refElement.Attribute("Archive");
                if (refArchiveAttribute != null)
                {
                    refResourceDependencyModel.Archive = refArchiveAttribute.Value;
                }

                XElement eltInfos = refElement.Element("Infos");
                if (eltInfos != null)
                {
                    Dictionary<string, string> refInfos = new Dictionary<string, string>();
                    foreach (var infoElement in eltInfos.Elements())
                    {
                        // Keys are local names. Two Infos children with the same name make Add
                        // throw, and that rejects the whole dependency.
                        refInfos.Add(infoElement.Name.LocalName, infoElement.Value);
                    }
                    refResourceDependencyModel.Infos = refInfos;
                }
                return refResourceDependencyModel;
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeResourceDependency] Error while trying to parse " + refElement.Name + " item !";
                Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }
        }
        /// <summary>
        /// The ArgumentName attribute is required. The same element is then read again as an
        /// argument parameter.
        /// </summary>
        protected ServiceParameterModel DeserializeServiceArgumentParameter(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "ServiceArgumentParameter")
                {
                    ServiceParameterModel refServiceArgumentParameter = new ServiceParameterModel() { ServicesLocator = ServicesLocator };

                    // Common service-parameter info is filled in before the inner parameter is
                    // built from the same element.
                    FullfillServiceParameterInfos(refServiceArgumentParameter, refElement);

                    XAttribute refArgumentName = refElement.Attribute("ArgumentName");
                    if (refArgumentName != null)
                    {
                        refServiceArgumentParameter.Parameter = DeserializeArgumentParameter(refElement);
                    }
                    else
                    {
                        string strErrorMsg = "[Deserializer.DeserializeServiceArgumentParameter] " + refElement.Name + " does not own the 'ArgumentName' attribute !";
                        Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                        throw new Exception(strErrorMsg);
                    }

                    return refServiceArgumentParameter;
                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeServiceArgumentParameter] " + refElement.Name + " item is not an argument parameter !";
                    Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeServiceArgumentParameter] can not deserialize a null reference !";
                Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// No null check is made here. A null element fails on the name check.
        /// </summary>
        protected ServiceParameterModel DeserializeServiceSourceParameter(XElement refElement)
        {
            if (refElement.Name == "ServiceSourceParameter")
            {
                ServiceParameterModel refServiceSourceParameter = new ServiceParameterModel() { ServicesLocator = ServicesLocator };

                FullfillServiceParameterInfos(refServiceSourceParameter, refElement);
                refServiceSourceParameter.Parameter = DeserializeSourceParameter(refElement);

                return refServiceSourceParameter;
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeServiceSourceParameter] " + refElement.Name + " item is not an source parameter !";
                Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }
        }

        protected ServiceParameterModel DeserializeServiceValueParameter(XElement refElement)
        {
            if (refElement != null)
            {
                // "Parameter" is accepted as an alternative name for ServiceValueParameter.
                if ((refElement.Name == "ServiceValueParameter") || (refElement.Name == "Parameter"))
                {
                    ServiceParameterModel refServiceValueParameter = new ServiceParameterModel() { ServicesLocator = ServicesLocator };

                    FullfillServiceParameterInfos(refServiceValueParameter, refElement);

                    XAttribute refValueAttribute = refElement.Attribute("Value");
                    // The value may come from a Value attribute or from child content. An element
                    // with neither is rejected.
                    if ((refValueAttribute != null) || refElement.HasElements)
                    {
                        refServiceValueParameter.Parameter = DeserializeValueParameter(refElement);
                    }
                    else
                    {
                        string strErrorMsg = "[Deserializer.DeserializeServiceValueParameter] " + refElement.Name + " does not own the 'Value' attribute nor content !";
                        Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                        throw new Exception(strErrorMsg);
                    }

                    return refServiceValueParameter;
                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeServiceValueParameter] " + refElement.Name + " item is not a value parameter !";
                    Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeServiceValueParameter] can not deserialize a null reference !";
                Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }
        }

        /// <summary>
        /// Only the name is checked here. Everything else is read by
        /// FullfillContainableVisualTemplateInfos.
        /// </summary>
        protected AssetTemplateModel DeserializeAssetTemplate(XElement eltElement)
        {
            if (eltElement != null)
            {
                if (eltElement.Name == "AssetTemplate")
                {
                    AssetTemplateModel refAssetTemplateModel = new AssetTemplateModel() { ServicesLocator = ServicesLocator };

                    FullfillContainableVisualTemplateInfos(refAssetTemplateModel, eltElement);
                    return refAssetTemplateModel;
                }
                else
                {
                    string strErrorMsg = "[Deserializer.DeserializeAssetTemplate] " + eltElement.Name + " item is not an Item !";
                    Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                    throw new Exception(strErrorMsg);
                }
            }
            else
            {
                string strErrorMsg = "[Deserializer.DeserializeAssetTemplate] Error: can not parse a null Element!";
                Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }
        }
        
        /// <summary>
        /// Allows the deserialization of a base template into a refined one, with the parser handling the named properties
        /// </summary>
        protected void FullfillContainableVisualTemplateInfos<T>(Templates.Generic.ContainableVisualTemplateModel<T> refVisualTemplateModel, XElement eltElement)  where T : ContainableVisualModel
        {
            if (eltElement != null)
            {
                // The base visual template info is read first. Container and ContainerStyle are
                // optional, and when they are absent they keep their defaults.
                FullfillVisualTemplateInfos(refVisualTemplateModel, eltElement);

                // Container
                XAttribute refContainerAttribute = eltElement.Attribute("Container");
                if (refContainerAttribute != null)
                {
                    refVisualTemplateModel.Container = refContainerAttribute.Value;
                }
                // CSS container
                XAttribute refContainerStyleAttribute = eltElement.Attribute("ContainerStyle");
                if (refContainerStyleAttribute != null)
                {
                    refVisualTemplateModel. ContainerStyle = refContainerStyleAttribute.Value;
                }
            }
        }

        /// <summary>
        /// Only AssetModel templates are supported. For any other T this returns null instead of
        /// throwing.
        /// </summary>
        protected Templates.Generic.Actions.TemplateActionModel<T> DeserializeTemplateAction<T>(XElement eltElement) where T : VisualModel
        {
            if (typeof (T) == typeof (AssetModel))
            {
                // The cast through "as" succeeds because T is AssetModel on this branch.
                return DeserializeAssetTemplateAction(eltElement) as Templates.Generic.Actions.TemplateActionModel<T>;
            }
            return null;
        }

        protected Templates.Generic.Actions.TemplateActionModel<AssetModel> DeserializeAssetTemplateAction(XElement eltElement)
        {
            // Only <Property> children are valid asset template actions. Anything else is logged
            // and thrown.
            if (eltElement.Name == "Property")
            {
                return new AssetTemplateSetPropertyActionModel
                {
                    NestedProperty = DeserializeProperty(eltElement)
                };
            }

            string strErrorMsg = "[Deserializer.DeserializeAssetTemplateAction] " + eltElement.Name + " item is not an AssetTemplate's action !";
            Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
            throw new Exception(strErrorMsg);
        }

        /// <summary>
        /// As with actions, only AssetModel is handled, and any other T yields null.
        /// </summary>
        protected Templates.Generic.Conditions.TemplateConditionModel<T> DeserializeTemplateCondition<T>(XElement eltElement) where T : VisualModel
        {
            if (typeof (T) == typeof (AssetModel))
            {
                return DeserializeAssetTemplateCondition(eltElement) as Templates.Generic.Conditions.TemplateConditionModel<T>;
            }
            return null;
        }

        #endregion Protected Methods
        
    }
}
