using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Model.Presentations;
using SellaNex.Presentation.Model.Model.Resources;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Model.Visuals;
using SellaNex.Presentation.Model.Model.Widgets;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Model.Transitions.DynamicTransitions;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.Model.Xml
{
    public partial class Deserializer : IIFWServicesClient, IDisposable
    {
        #region Protected methods

        protected RemoteCompositeModel FindRemoteTargetForInvokeServiceActionTargetName(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel, List<string> lstPath, bool bIsAmbiguous)
        {
            // A strict path begins with "device/presentation", which takes two segments. An
            // ambiguous path begins with a single device-or-presentation segment.
            if ((!bIsAmbiguous && lstPath.Count() >= 2) || (bIsAmbiguous && lstPath.Count() >= 1))
            {
                string strTargetName;
                Dictionary<string, string> mapParameterValues;
                // The target description is parsed before the leading segments are removed. After
                // the removal, the last element is still the target segment, so the counts below
                // include it.
                RetrieveTargetDefinition(refServicesLocator, refPresentationModel, lstPath.Last(), out strTargetName, out mapParameterValues);

                string strRemoteActionTarget;
                if (bIsAmbiguous)
                {
                    strRemoteActionTarget = lstPath[0];
                    lstPath.RemoveRange(0, 1);
                }
                else
                {
                    // Rejoined with "/" so that ParseRemotePresentationName takes its strict
                    // two-part branch. The ambiguous form has no slash and therefore takes the
                    // single-name branch.
                    strRemoteActionTarget = lstPath[0] + "/" + lstPath[1];
                    lstPath.RemoveRange(0, 2);
                }

                RemotePresentationModel refTargetedPresentation = ParseRemotePresentationName(refServicesLocator, refPresentationModel, strRemoteActionTarget);

                string strExceptionDescription;
                // RetrieveTargetDefinition lower-cases every key, so only the lower-case lookup
                // can match. The value is lower-cased here too, so "Asset", "asset" and "ASSET"
                // all select the same branch.
                if (mapParameterValues.ContainsKey("Type".ToLower()))
                {
                    string strTargetType = mapParameterValues["type"].ToLower();
                    if (strTargetType == "Asset".ToLower())
                    {
                        string strAssetSpaceName = null;
                        string strAssetLayerName;
                        // The remaining path includes the target segment. Three elements are
                        // space/layer/target, for example "Main/Top/Button?type=asset". Two
                        // elements are layer/target, and the space is then left null.
                        if (lstPath.Count() == 3)
                        {
                            strAssetSpaceName = lstPath[0];
                            strAssetLayerName = lstPath[1];
                        }
                        else if (lstPath.Count() == 2)
                        {
                            strAssetLayerName = lstPath[0];
                        }
                        else
                        {
                            strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Invalid asset path !";
                            IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                            throw new Exception(strExceptionDescription);
                        }

                        // An absent expectation is stored as null. Null only equals null, so an
                        // action that omits a key conflicts with an earlier action that set it.
                        string strExpectedDomain = mapParameterValues.ContainsKey("domain") ? mapParameterValues["domain"] : null;
                        string strExpectedVisual = mapParameterValues.ContainsKey("visual") ? mapParameterValues["visual"] : null;
                        string strExpectedParentCollection = mapParameterValues.ContainsKey("parentcollection") ? mapParameterValues["parentcollection"] : null;
                        string strExpectedContainer = mapParameterValues.ContainsKey("container") ? mapParameterValues["container"] : null;

                        // The lookup key is name, space and layer. The expectations are not part
                        // of the key, so they are checked against the existing entry below.
                        RemoteAssetModel refRemoteAsset = refTargetedPresentation.GetRemoteAsset(strTargetName, strAssetSpaceName, strAssetLayerName);
                        if (refRemoteAsset == null)
                        {
                            refRemoteAsset = new RemoteAssetModel
                            {
                                Name = strTargetName,
                                Space = strAssetSpaceName,
                                Layer = strAssetLayerName,
                                ExpectedDomain = strExpectedDomain,
                                ExpectedVisual = strExpectedVisual,
                                ExpectedParentCollection = strExpectedParentCollection,
                                ExpectedContainer = strExpectedContainer
                            };
                            refTargetedPresentation.RemoteReferences.Add(refRemoteAsset);
                        }
                        else
                        {
                            // Two actions naming the same asset must agree on every expectation.
                            // Otherwise loading stops, because one shared reference cannot carry
                            // two different expectations.
                            if (strExpectedDomain != refRemoteAsset.ExpectedDomain ||
                                strExpectedVisual != refRemoteAsset.ExpectedVisual ||
                                strExpectedParentCollection != refRemoteAsset.ExpectedParentCollection ||
                                strExpectedContainer != refRemoteAsset.ExpectedContainer)
                            {
                                strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Inconsistancy in expectations !";
                                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                                throw new Exception(strExceptionDescription);
                            }
                        }

                        return refRemoteAsset;
                    }

                    if (strTargetType == "Group".ToLower())
                    {
                        string strCollectionSpaceName = null;
                        string strCollectionLayerName;
                        // Same path shape as for assets: space/layer/target or layer/target.
                        if (lstPath.Count() == 3)
                        {
                            strCollectionSpaceName = lstPath[0];
                            strCollectionLayerName = lstPath[1];
                        }
                        else if (lstPath.Count() == 2)
                        {
                            strCollectionLayerName = lstPath[0];
                        }
                        else
                        {
                            strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Invalid group path !";
                            IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                            throw new Exception(strExceptionDescription);
                        }

                        string strExpectedVisual = mapParameterValues.ContainsKey("visual") ? mapParameterValues["visual"] : null;
                        string strExpectedParentCollection = mapParameterValues.ContainsKey("parentcollection") ? mapParameterValues["parentcollection"] : null;
                        string strExpectedContainer = mapParameterValues.ContainsKey("container") ? mapParameterValues["container"] : null;

                        RemoteCollectionModel refRemoteCollection = refTargetedPresentation.GetRemoteCollection(strTargetName, strCollectionSpaceName, strCollectionLayerName);
                        if (refRemoteCollection == null)
                        {
                            refRemoteCollection = new RemoteCollectionModel
                            {
                                Name = strTargetName,
                                Space = strCollectionSpaceName,
                                Layer = strCollectionLayerName,
                                ExpectedVisual = strExpectedVisual,
                                ExpectedParentCollection = strExpectedParentCollection,
                                ExpectedContainer = strExpectedContainer
                            };
                            refTargetedPresentation.RemoteReferences.Add(refRemoteCollection);
                        }
                        else
                        {
                            // For an existing group, only the visual and container expectations
                            // are compared here.
                            if (strExpectedVisual != refRemoteCollection.ExpectedVisual ||
                                strExpectedContainer != refRemoteCollection.ExpectedContainer)
                            {
                                strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Inconsistancy in expectations !";
                                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                                throw new Exception(strExceptionDescription);
                            }
                        }

                        return refRemoteCollection;
                    }

                    if (strTargetType == "Layer".ToLower())
                    {
                        string strSpaceName = null;
                        // Two elements are space/target. One element is the target alone, and the
                        // space stays null.
                        if (lstPath.Count() == 2)
                            strSpaceName = lstPath[0];
                        else if (lstPath.Count() != 1)
                        {
                            strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Invalid layer path !";
                            IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                            throw new Exception(strExceptionDescription);
                        }

                        string strExpectedVisual = mapParameterValues.ContainsKey("visual") ? mapParameterValues["visual"] : null;

                        RemoteLayerModel refRemoteLayer = refTargetedPresentation.GetRemoteLayer(strTargetName, strSpaceName);
                        if (refRemoteLayer == null)
                        {
                            refRemoteLayer = new RemoteLayerModel
                            {
                                Name = strTargetName,
                                Space = strSpaceName,
                                ExpectedVisual = strExpectedVisual
                            };
                            refTargetedPresentation.RemoteReferences.Add(refRemoteLayer);
                        }
                        else
                        {
                            if (strExpectedVisual != refRemoteLayer.ExpectedVisual)
                            {
                                strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Inconsistancy in expectations !";
                                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                                throw new Exception(strExceptionDescription);
                            }
                        }

                        return refRemoteLayer;
                    }

                    if (strTargetType == "Space".ToLower())
                    {
                        // A space is addressed by its own segment only, so exactly one element
                        // must remain.
                        if (lstPath.Count() != 1)
                        {
                            strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Invalid space path !";
                            IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                            throw new Exception(strExceptionDescription);
                        }

                        string strExpectedVisual = mapParameterValues.ContainsKey("visual") ? mapParameterValues["visual"] : null;

                        RemoteSpaceModel refRemoteSpace = refTargetedPresentation.GetRemoteSpace(strTargetName);
                        if (refRemoteSpace == null)
                        {
                            refRemoteSpace = new RemoteSpaceModel
                            {
                                Name = strTargetName,
                                ExpectedVisual = strExpectedVisual
                            };
                            refTargetedPresentation.RemoteReferences.Add(refRemoteSpace);
                        }
                        else
                        {
                            if (strExpectedVisual != refRemoteSpace.ExpectedVisual)
                            {
                                strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Inconsistancy in expectations !";
                                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                                throw new Exception(strExceptionDescription);
                            }
                        }

                        return refRemoteSpace;
                    }

                    strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Invalid target type !";
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                    throw new Exception(strExceptionDescription);
                }

                // The description had parameters but no "type" key, so the kind of remote target
                // cannot be chosen.
                strExceptionDescription = "[Deserializer.FindStrictRemoteTargetForInvokeServiceActionTargetName] Target type not set !";
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, strExceptionDescription, IFWLogPriority.High);
                throw new Exception(strExceptionDescription);
            }

            return null;
        }

        /// <summary>
        /// Splits a target description such as "Button1?type=Asset&amp;visual=Round" into the name
        /// "Button1" and the map {type: Asset, visual: Round}. Keys are stored in lower case and
        /// values keep their case. A repeated key keeps its last value.
        /// </summary>
        protected void RetrieveTargetDefinition(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel, string strFullTarget,
            out string strTargetName, out Dictionary<string, string> mapParameterValues)
        {
            string[] arrFullTargetSeparated = strFullTarget.Split('?');
            // Exactly one '?' is required. "Button1" (no query) and "a?b?c" are both rejected.
            if (arrFullTargetSeparated.Count() != 2)
            {
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "[Deserializer.RetrieveTargetDefinition] Invalid target description", IFWLogPriority.High);
                throw new Exception("[Deserializer.RetrieveTargetDefinition] Invalid target description");
            }
            strTargetName = arrFullTargetSeparated[0];

            mapParameterValues = new Dictionary<string, string>();
            // An empty query such as "Button1?" yields a single empty pair. That pair fails the
            // check below, so at least one parameter is always required.
            string[] arrParameterValues = arrFullTargetSeparated[1].Split('&');
            foreach (string strParameterValue in arrParameterValues)
            {
                string[] arrParameterValueSeparated = strParameterValue.Split('=');
                // Each pair needs exactly one '=' and a non-blank key. An empty value, as in
                // "visual=", is accepted and stored as an empty string.
                if (arrParameterValueSeparated.Count() != 2 || string.IsNullOrWhiteSpace(arrParameterValueSeparated[0]))
                {
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "[Deserializer.RetrieveTargetDefinition] Invalid target description", IFWLogPriority.High);
                    throw new Exception("[Deserializer.RetrieveTargetDefinition] Invalid target description");
                }
                string strParameter = arrParameterValueSeparated[0];
                string strValue = arrParameterValueSeparated[1];

                mapParameterValues[strParameter.ToLower()] = strValue;
            }
        }

        /// <summary>
        /// Backslashes become slashes first, so both separators are accepted in remote paths. The
        /// prefix test that follows is case-sensitive. Anything without a remote prefix is treated
        /// as a local property value reference.
        /// </summary>
        protected TargetReferenceModel ParseInvokeServiceActionTargetName(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel, string strCompositeName)
        {
            strCompositeName = strCompositeName.Replace('\\', '/');
            if (strCompositeName.StartsWith("remote://"))
            {
                string strRemoteActionTarget = strCompositeName.Substring("remote://".Length);
                List<string> lstPath = strRemoteActionTarget.Split('/').ToList();
                RemoteCompositeModel refRemoteTarget = FindRemoteTargetForInvokeServiceActionTargetName(refServicesLocator, refPresentationModel, lstPath, false);
                return new RemoteTargetReferenceModel { Target = refRemoteTarget };
            }
            if (strCompositeName.StartsWith("remote_ambiguous://"))
            {
                string strRemoteActionTarget = strCompositeName.Substring("remote_ambiguous://".Length);
                List<string> lstPath = strRemoteActionTarget.Split('/').ToList();
                RemoteCompositeModel refRemoteTarget = FindRemoteTargetForInvokeServiceActionTargetName(refServicesLocator, refPresentationModel, lstPath, true);
                return new RemoteTargetReferenceModel { Target = refRemoteTarget };
            }
            else
            {
                PropertyValueModel refPropertyValueModel = DeserializePropertyValue(strCompositeName);
                return new LocalTargetReferenceModel { Target = refPropertyValueModel, ServicesLocator = refServicesLocator };
            }
        }

        /// <summary>
        /// Maps the presentation part of a remote path to a registered RemotePresentationModel and
        /// creates one when needed. A blank name or "[All]" (in any case) becomes null, meaning no
        /// restriction on that part. For example, "[All]/Menu" targets the presentation Menu on any
        /// device.
        /// </summary>
        protected RemotePresentationModel ParseRemotePresentationName(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel, string strRemoteActionTarget)
        {
            RemotePresentationModel refRemotePresentationModel;

            if (strRemoteActionTarget.Contains('/'))
            {
                string[] arrTargetName = strRemoteActionTarget.Split('/');
                // Exactly two parts are accepted. A name with more slashes, such as "a/b/c", fails
                // with the error below.
                if (arrTargetName.Count() == 2)
                {
                    string strDeviceName = null;
                    string strPresentationName = null;

                    if (!string.IsNullOrWhiteSpace(arrTargetName[0]))
                        strDeviceName = arrTargetName[0].ToLower() == "[All]".ToLower() ? null : arrTargetName[0];

                    if (!string.IsNullOrWhiteSpace(arrTargetName[1]))
                        strPresentationName = arrTargetName[1].ToLower() == "[All]".ToLower() ? null : arrTargetName[1];

                    // Lookup is by the (device, presentation) pair after the "[All]" mapping. Two
                    // paths that differ only by blank versus "[All]" therefore share one entry.
                    refRemotePresentationModel = refPresentationModel.GetRemoteStrictPresentation(strDeviceName, strPresentationName);
                    if (refRemotePresentationModel == null)
                    {
                        refRemotePresentationModel = new RemotePresentationModel
                        {
                            RemotePresentationTargeting = new RemotePresentationStrictTargetingModel
                            {
                                PresentationName = strPresentationName,
                                DeviceName = strDeviceName
                            }
                        };
                        refPresentationModel.RemotePresentations.Add(refRemotePresentationModel);
                    }

                    return refRemotePresentationModel;
                }

                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "[Deserializer.CreateOrGetRemotePresentationModel] Invalid remote naming !", IFWLogPriority.High);
                throw new Exception("[Deserializer.CreateOrGetRemotePresentationModel] Invalid remote naming !");
            }

            {
                // The single-name form cannot tell a device from a presentation, so it is stored
                // as an ambiguous targeting keyed by that one name.
                string strPresentationOrDeviceName = null;
                if (!string.IsNullOrWhiteSpace(strRemoteActionTarget))
                    strPresentationOrDeviceName = strRemoteActionTarget.ToLower() == "[All]".ToLower() ? null : strRemoteActionTarget;

                refRemotePresentationModel = refPresentationModel.GetRemoteAmbiguousPresentation(strPresentationOrDeviceName);
                if (refRemotePresentationModel == null)
                {
                    refRemotePresentationModel = new RemotePresentationModel
                    {
                        RemotePresentationTargeting = new RemotePresentationAmbiguousTargetingModel
                        {
                            PresentationOrDeviceName = strPresentationOrDeviceName
                        }
                    };
                    refPresentationModel.RemotePresentations.Add(refRemotePresentationModel);
                }

                return refRemotePresentationModel;
            }
        }

        /// <summary>
        /// Builds a PropertyModel from a "Property" element. The element must have non-blank text
        /// or child elements. A null element, a wrong element name and an empty value each log and
        /// throw.
        /// </summary>
        protected PropertyModel DeserializeProperty(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "Property")
                {
                    if (!string.IsNullOrWhiteSpace(refElement.Value) || refElement.HasElements)
                    {
                        PropertyModel refPropertyModel = new PropertyModel() {ServicesLocator = ServicesLocator};

                        XAttribute refAttribute;

                        refAttribute = refElement.Attribute("Type");
                        if (refAttribute != null)
                        {
                            // Enum.Parse here is case-sensitive and throws on any name not in
                            // PartEnumType.
                            refPropertyModel.Type = (PartEnumType) Enum.Parse(typeof (PartEnumType), refAttribute.Value);
                        }

                        refAttribute = refElement.Attribute("Name");
                        if (refAttribute != null)
                        {
                            refPropertyModel.Name = refAttribute.Value;
                        }

                        refPropertyModel.Value = DeserializePropertyValue(refElement);

                        return refPropertyModel;
                    }

                    string strExceptionDescription = "[Deserializer.DeserializeProperty] Property item doesn't have a value !";
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescription, IFWLogPriority.High);
                    throw new Exception(strExceptionDescription);
                }

                {
                    string strExceptionDescription = "[Deserializer.DeserializeProperty] Presentation item is not an Property !";
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescription, IFWLogPriority.High);
                    throw new Exception(strExceptionDescription);
                }
            }

            {
                string strExceptionDescription = "[Deserializer.DeserializeProperty] can not deserialize a null reference!";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescription, IFWLogPriority.High);
                throw new Exception(strExceptionDescription);
            }
        }
        
        /// <summary>
        /// An element with no children is parsed from its text. An element with exactly one child
        /// is dispatched on that child's name. Two or more children are rejected as invalid
        /// content.
        /// </summary>
        public PropertyValueModel DeserializePropertyValue(XElement refElement, bool bResolveCompositeReferences = false)
        {
            if (!refElement.HasElements)
            {
                return DeserializePropertyValue(refElement.Value, bResolveCompositeReferences);
            }
            else
            {
                if (refElement.Elements().Count() == 1)
                {
                    XElement refElementChild = refElement.Elements().First();
                    if (refElementChild.Name == ("ConvertedValue"))
                    {
                        #region ConvertedValueModel

                        ConvertedPropertyValueModel refConvertedPropertyValueModel = new ConvertedPropertyValueModel();

                        // Each of these may be given as an attribute or as a child element. The
                        // attribute wins when both exist.
                        refConvertedPropertyValueModel.ConverterName = DeserializePropertyValueFromAttributeOrElement(refElementChild, "ConverterName");
                        refConvertedPropertyValueModel.ConverterInstance = DeserializePropertyValueFromAttributeOrElement(refElementChild, "ConverterInstance");

                        IEnumerable<XElement> refParameters = refElementChild.Elements();
                        ServiceParameterModel refServiceParameterModel;
                        // Every child element is offered as a parameter. Children that
                        // DeserializeServiceParameter returns null for are left out.
                        foreach (XElement refParameter in refParameters)
                        {
                            refServiceParameterModel = DeserializeServiceParameter(refParameter);
                            if (refServiceParameterModel != null)
                            {
                                refConvertedPropertyValueModel.Parameters.Add(refServiceParameterModel);
                            }
                        }

                        return refConvertedPropertyValueModel;

                        #endregion ConvertedValueModel
                    }
                    else if (refElementChild.Name == "ReferenceResourceValue")
                    {
                        #region ResourceReferencedValueModel

                        ResourceReferencePropertyValueModel refResourceReferencePropertyValueModel = new ResourceReferencePropertyValueModel
                        {
                            Resource = DeserializeResourceReference(refElementChild.Elements().First())
                        };

                        return refResourceReferencePropertyValueModel;

                        #endregion ResourceReferencedValueModel
                    }
                    else if (refElementChild.Name == "ReferenceBindingValue")
                    {
                        #region BindingValueModel

                        XElement refBindingElement = refElementChild;

                        XAttribute refAttributeExternalPathReference = refBindingElement.Attribute("PropertyPath");
                        // A missing PropertyPath becomes the empty string, not null.
                        string strExternalPathReference = "";
                        if (refAttributeExternalPathReference != null)
                        {
                            strExternalPathReference = refAttributeExternalPathReference.Value;
                        }

                        PropertyValueModel refFallbackPropertyValueModel = DeserializePropertyValueFromAttributeOrElement(refBindingElement, "FallbackValue");

                        // First() throws unless a "Reference" child exists and that child has its
                        // own child element.
                        XElement refReferenceElement = refBindingElement.Elements("Reference").First();

                        CompositeReferenceBindingPropertyValueModel refCompositeReferenceBindingPropertyValueModel = new CompositeReferenceBindingPropertyValueModel
                        {
                            PropertyPath = strExternalPathReference,
                            FallbackValue = refFallbackPropertyValueModel as ValuePropertyValueModel,
                            Composite = DeserializeCompositeReference(refReferenceElement.Elements().First())
                        };

                        return refCompositeReferenceBindingPropertyValueModel;

                        #endregion BindingValueModel
                    }
                    else if (refElementChild.Name == "Contract")
                    {
                        #region SharedContractValueModel

                        ContractPropertyValueModel refContractPropertyValueModel = new ContractPropertyValueModel
                        {
                            ServicesLocator = ServicesLocator,
                            Composite = DeserializeContract(refElementChild),
                            IsBinding = false
                        };

                        return refContractPropertyValueModel;

                        #endregion SharedContractValueModel
                    }
                    else if (refElementChild.Name == "Asset" || refElementChild.Name == "Collection")
                    {
                        #region ContainableVisualValueModel

                        VisualPropertyValueModel refVisualPropertyValueModel = new VisualPropertyValueModel
                        {
                            ServicesLocator = ServicesLocator,
                            Composite = DeserializeContainableVisual(refElementChild),
                            IsBinding = false
                        };

                        return refVisualPropertyValueModel;

                        #endregion ContainableVisualValueModel
                    }
                    else if (refElementChild.Name == "List")
                    {
                        #region ListValueModel

                        return DeserializeList(refElementChild);

                        #endregion ListValueModel
                    }
                    else if (refElementChild.Name == "Templates")
                    {
                        #region TemplatesValueModel

                        TemplatesCollectionModel refTemplatesCollectionModel = DeserializeAssetTemplates(refElementChild);

                        if (refTemplatesCollectionModel != null)
                        {
                            TemplatesCollectionPropertyValueModel refTemplatesValueModel =
                                new TemplatesCollectionPropertyValueModel
                                {
                                    TemplatesCollection = refTemplatesCollectionModel
                                };

                            return refTemplatesValueModel;
                        }

                        string strExceptionDescription =
                            "[Deserializer.DeserializePropertyValue] Error while deserializing asset template's value !!";
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescription, IFWLogPriority.High);
                        throw new Exception(strExceptionDescription);

                        #endregion TemplatesValueModel
                    }

                    // Any other single child name is handed to the factory, which decides its
                    // kind.
                    return PropertyValueModelFactory.CreateProperty(refElementChild, ServicesLocator);
                }
            }

            string strExceptionDescriptionEnd = "[Deserializer.DeserializePropertyValue] Invalid property content !!";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescriptionEnd, IFWLogPriority.High);
            throw new Exception(strExceptionDescriptionEnd);
        }

        /// <summary>
        /// Parses a value from text. Factory results whose target is not yet resolved are recorded
        /// in the member maps, keyed by the model instance, so those targets can be looked up
        /// later.
        /// </summary>
        public PropertyValueModel DeserializePropertyValue(string strPropertyValue, bool bResolveCompositeReferences = false)
        {
            #region Repair binding prefixs

            string propertyCurrentContract;
            if ((strPropertyValue.StartsWith("current://")))
            {
                //view
                propertyCurrentContract = "current://".ToLowerInvariant() + "View".ToLowerInvariant();
                if (strPropertyValue.ToLowerInvariant().StartsWith(propertyCurrentContract))
                {
                    strPropertyValue = strPropertyValue.Remove(0, propertyCurrentContract.Length);
                    strPropertyValue = "current://View" + strPropertyValue;
                }
                //BC
                propertyCurrentContract = "current://".ToLowerInvariant() + "DomainComponent".ToLowerInvariant();
                if (strPropertyValue.ToLowerInvariant().StartsWith(propertyCurrentContract))
                {
                    strPropertyValue = strPropertyValue.Remove(0, propertyCurrentContract.Length);
                    strPropertyValue = "current://DomainComponent" + strPropertyValue;
                }
            }

            #endregion Repair binding prefixs

            PropertyValueModel refPropertyValueModel = PropertyValueModelFactory.CreateProperty(strPropertyValue, ServicesLocator, bResolveCompositeReferences);

            if (refPropertyValueModel is ResourcePropertyValueModel)
            {
                ResourcePropertyValueModel refResourcePropertyValueModel = refPropertyValueModel as ResourcePropertyValueModel;
                if (refResourcePropertyValueModel.Resource == null)
                {
                    // Only resources the factory left unresolved are recorded, keyed by name.
                    // Already resolved ones need no later step.
                    m_mapResourcePropertyValueToResourceKey[refResourcePropertyValueModel] = refResourcePropertyValueModel.ResourceName;
                }
            }
            else if (refPropertyValueModel is SharedContractPropertyValueModel)
            {
                SharedContractPropertyValueModel refSharedContractPropertyModel = refPropertyValueModel as SharedContractPropertyValueModel;
                if (refSharedContractPropertyModel.Composite == null)
                {
                    // The full (repaired) text is stored, not only the contract name.
                    m_mapSharedContractPropertyToContractName[refSharedContractPropertyModel] = strPropertyValue;
                }
            }
            else if (refPropertyValueModel is ExternalAssetPropertyValueModel)
            {
                ExternalAssetPropertyValueModel refExternalAssetPropertyValueModel = refPropertyValueModel as ExternalAssetPropertyValueModel;
                if (refExternalAssetPropertyValueModel.Composite == null)
                {
                    m_mapExternalPropertyToExternalAssetName[refExternalAssetPropertyValueModel] = strPropertyValue;
                }
            }
            else if (refPropertyValueModel is VisualPropertyValueModel)
            {
                VisualPropertyValueModel refVisualPropertyValueModel = refPropertyValueModel as VisualPropertyValueModel;
                if (refVisualPropertyValueModel.Composite == null)
                {
                    m_mapVisualPropertyToVisualPath[refVisualPropertyValueModel] = strPropertyValue;
                }
            }

            return refPropertyValueModel;
        }

        /// <summary>
        /// Reads a value given either as an attribute (parsed as text) or as a child element
        /// (parsed as element content). The attribute takes precedence. Returns null when neither
        /// exists, so callers must accept an absent value.
        /// </summary>
        public PropertyValueModel DeserializePropertyValueFromAttributeOrElement(XElement refElement, string strPropertyToken)
        {
            XAttribute refAttributeValue = refElement.Attribute(strPropertyToken);
            if (refAttributeValue != null)
            {
                return DeserializePropertyValue(refAttributeValue.Value);
            }

            XElement refElementValue = refElement.Element(strPropertyToken);
            if (refElementValue != null)
            {
                return DeserializePropertyValue(refElementValue);
            }

            return null;
        }

        /// <summary>
        /// Only a "Resource" element is accepted. Its fields are filled by FullfillResourceInfos. A
        /// null element or any other element name logs and throws.
        /// </summary>
        protected ResourceModel DeserializeResource(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "Resource")
                {
                    ResourceModel refResourceModel = new ResourceModel() {ServicesLocator = ServicesLocator};

                    FullfillResourceInfos(refResourceModel, refElement);

                    return refResourceModel;
                }
                else
                {
                    string strExceptionDescription = "[Deserializer.DeserializeResource] Error while trying to parse " + refElement.Name + " item !";
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescription, IFWLogPriority.High);
                    throw new Exception(strExceptionDescription);
                }
            }

            {
                string strExceptionDescription = "[Deserializer.DeserializeResource] can not deserialize a null reference!";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strExceptionDescription, IFWLogPriority.High);
                throw new Exception(strExceptionDescription);
            }
        }
        #endregion Protected methods
    }
}
