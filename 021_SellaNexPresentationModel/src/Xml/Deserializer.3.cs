using SellaNex.Helpers;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Conditions.Existance;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Presentation.Model.Constants;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Events;
using SellaNex.Presentation.Model.Map;
using SellaNex.Presentation.Model.Migration;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Parameters.Relative;
using SellaNex.Presentation.Model.Parameters.Relative.Application;
using SellaNex.Presentation.Model.Parameters.Relative.Item;
using SellaNex.Presentation.Model.Parameters.Relative.PresentationArgument;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Styles;
using SellaNex.Presentation.Model.Templates.Conditions;
using SellaNex.Presentation.Model.Templates.Generic;
using SellaNex.Presentation.Model.Templates.Generic.Actions;
using SellaNex.Presentation.Model.Templates.Generic.Conditions;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Variables;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Templates.Asset;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Presentation.Model.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace SellaNex.Presentation.Model.Xml
{
    public partial class Deserializer : IIFWServicesClient, IDisposable
    {
        #region Template deserialization methods

        protected TemplateConditionModel<AssetModel> DeserializeAssetTemplateCondition(XElement eltElement)
        {
            // Conditions
            if (eltElement.Name == "ConditionOnContractType")
            {
                // A missing Contract attribute leaves the awaited type at its default rather than
                // failing.
                AssetTemplateContractTypeConditionModel c = new AssetTemplateContractTypeConditionModel();

                var att = eltElement.Attribute("Contract");
                if (att != null)
                {
                    c.AwaitedContractType = att.Value;
                }

                return c;
            }
            else if (eltElement.Name == "ConditionOnPropertyValue")
            {
                // Either attribute may be missing; the condition is still returned with that field
                // unset.
                AssetTemplatePropertyValueConditionModel c = new AssetTemplatePropertyValueConditionModel();

                var att = eltElement.Attribute("PropertyPath");
                if (att != null)
                {
                    c.PropertyPath = att.Value;
                }

                att = eltElement.Attribute("Value");
                if (att != null)
                {
                    c.AwaitedValue = att.Value;
                }

                return c;
            }

            // Any other element name is logged and thrown; callers that loop over conditions catch
            // this and drop the element.
            string strErrorMsg = "[Deserializer.DeserializeAssetTemplateCondition] " + eltElement.Name
                                + " item is not an AssetTemplate's condition !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
            throw new Exception(strErrorMsg);
        }

        public TemplatesCollectionModel DeserializeAssetTemplates(XElement refElement)
        {
            if (refElement.Name == "Templates")
            {
                TemplatesCollectionModel model = new TemplatesCollectionModel
                {
                    ServicesLocator = ServicesLocator
                };

                // An empty Templates element yields an empty collection rather than an error.
                if (refElement.HasElements)
                {
                    // A template that fails to parse is dropped silently and the rest are still
                    // read; elements other than AssetTemplate are skipped.
                    foreach (XElement eltElement in refElement.Elements())
                    {
                        try
                        {
                            // Assets
                            if (eltElement.Name == "AssetTemplate")
                            {
                                AssetTemplateModel assetModel = this.DeserializeAssetTemplate(eltElement);

                                model.Templates.Add(assetModel);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeAssetTemplates] Error while trying to parse " + refElement.Name
                                        + " item !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
            throw new Exception(strErrorMsg);
        }

        protected ExitModel DeserializeExitAction(XElement refElement)
        {
            // Exit carries no attributes; only the name is checked.
            if (refElement.Name == "Exit")
            {
                ExitModel c = new ExitModel
                {
                    ServicesLocator = ServicesLocator
                };

                return c;
            }

            string strErrorMsg = "[Deserializer.DeserializeExitAction] " + refElement.Name + " item is not an Exit action !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
            throw new Exception(strErrorMsg);
        }

        protected FlipPresentationModel DeserializeFlipPresentationAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "FlipPresentation")
                {
                    FlipPresentationModel model = new FlipPresentationModel
                    {
                        ServicesLocator = ServicesLocator
                    };

                    XAttribute attribute = refElement.Attribute("Duration");
                    if (attribute != null)
                    {
                        // Parsed with the invariant culture, so "00:00:01.5" gives 1.5 seconds on
                        // any machine; a bad format throws.
                        model.Duration = TimeSpan.Parse(attribute.Value, CultureInfo.InvariantCulture);
                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeFlipPresentationAction] " + refElement.Name
                    + " item is not a FlipPresentation action !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }

            string errorMsg = "[Deserializer.DeserializeFlipPresentationAction] can not deserialize a null reference!";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, errorMsg, IFWLogPriority.Error);
            throw new Exception(errorMsg);
        }

        protected ListPropertyValueModel DeserializeList(XElement refElement)
        {
            if (refElement.Name == "List")
            {
                ListPropertyValueModel model = new ListPropertyValueModel
                {
                    ServicesLocator = ServicesLocator
                };

                if (refElement.HasElements)
                {
                    // An item that fails to parse is dropped without a log here, so the list can
                    // be shorter than the XML.
                    foreach (XElement eltElement in refElement.Elements())
                    {
                        try
                        {
                            // DeserializeItem throws for any child that is not a ListItem, so such
                            // children are skipped by the catch below.
                            var feature = DeserializeItem(eltElement);
                            model.Items.Add(feature);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeList] Error while trying to parse " + refElement.Name + " item !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
            throw new Exception(strErrorMsg);
        }

        protected ListPropertyValueItemModel DeserializeItem(XElement refElement)
        {
            if (refElement.Name == "ListItem")
            {
                ListPropertyValueItemModel model = new ListPropertyValueItemModel
                {
                    ServicesLocator = ServicesLocator
                };

                // The ListItem element itself is read as the value.
                model.Value = DeserializePropertyValue(refElement, false);

                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeItem] Presentation item is not an Item !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
            throw new Exception(strErrorMsg);
        }

        /// <summary>
        /// Does nothing for a null element.
        /// </summary>
        protected void FullfillVisualTemplateInfos<T>(VisualTemplateModel<T> refVisualTemplateModel, XElement eltElement)
            where T : VisualModel
        {
            if (eltElement != null)
            {
                var att = eltElement.Attribute("Visual");
                if (att != null)
                {
                    refVisualTemplateModel.Visual = att.Value;
                }

                att = eltElement.Attribute("Style");
                if (att != null)
                {
                    refVisualTemplateModel.Style = att.Value;
                }

                att = eltElement.Attribute("Propagate");
                if (att != null)
                {
                    // Boolean.Parse accepts only "True" or "False" in any case; other text throws
                    // from this method, since it sits outside the try.
                    refVisualTemplateModel.PropagateTemplate = Boolean.Parse(att.Value);
                }

                // Each child is either a Conditions group or an action; one bad child is dropped
                // without stopping the others.
                if (eltElement.HasElements)
                {
                    // Templates
                    foreach (XElement eltTemplatesElement in eltElement.Elements())
                    {
                        try
                        {
                            if (eltTemplatesElement.Name == "Conditions")
                            {
                                // Conditions
                                foreach (XElement eltConditionElement in eltTemplatesElement.Elements())
                                {
                                    // Inside a Conditions group, a failed condition ends that
                                    // group: later conditions in it are lost through the outer
                                    // catch.
                                    var condition = DeserializeTemplateCondition<T>(eltConditionElement);
                                    if (condition != null)
                                        refVisualTemplateModel.Conditions.Add(condition);
                                }
                            }
                            else
                            {
                                // Actions
                                var action = DeserializeTemplateAction<T>(eltTemplatesElement);
                                if (action != null)
                                    refVisualTemplateModel.Actions.Add(action);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        #endregion // Template deserialization methods

        protected VisualCollectionItemProviderModel DeserializeVisualCollectionItemProvider(XElement refElement)
        {
            // DeserializeContainableVisual throws for unknown names, so in practice the error
            // below is reached only if it returns null.
            var visual = this.DeserializeContainableVisual(refElement);

            if (visual != null)
            {
                VisualCollectionItemProviderModel model = new VisualCollectionItemProviderModel
                {
                    ServicesLocator = ServicesLocator
                };
                model.Visual = visual;

                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeCollectionItemProvider] " + refElement.Name
                                 + " item is not a valid containable visual or datasource !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
            throw new Exception(strErrorMsg);
        }

        protected WipeTransitionModel DeserializeWipeTransition(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "WipeTransition")
                {
                    WipeTransitionModel model = new WipeTransitionModel
                    {
                        ServicesLocator = ServicesLocator
                    };

                    // Shared transition settings are read before the direction.
                    this.FullfillTransitionInfos(model, refElement);

                    XAttribute attribute = refElement.Attribute("Direction");
                    if (attribute != null)
                    {
                        // Enum.Parse is case sensitive here, and an unknown name throws to the
                        // caller rather than being logged.
                        model.Direction = (DirectionEnumType)Enum.Parse(typeof(DirectionEnumType), attribute.Value);
                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeWipeTransition] " + refElement.Name + " item is not a Wipe transition!";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }

            string errorMsg = "[Deserializer.DeserializeWipeTransition] can not deserialize a null reference!";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, errorMsg, IFWLogPriority.Error);
            throw new Exception(errorMsg);
        }

        protected CircularTransitionModel DeserializeCircularTransition(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "CircularTransition")
                {
                    CircularTransitionModel model = new CircularTransitionModel
                    {
                        ServicesLocator = ServicesLocator
                    };

                    FullfillTransitionInfos(model, refElement);

                    XAttribute attribute = refElement.Attribute("Direction");
                    if (attribute != null)
                    {
                        // Same rule as the wipe direction: the value must match an enum name
                        // exactly.
                        model.Direction = (CircularDirectionEnumType)Enum.Parse(typeof(CircularDirectionEnumType), attribute.Value);
                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeCircularTransition] " + refElement.Name
                    + " item is not a Circular transition!";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }

            string errorMsg = "[Deserializer.DeserializeCircularTransition] can not deserialize a null reference!";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, errorMsg, IFWLogPriority.Error);
            throw new Exception(errorMsg);
        }

        protected BlackFadeTransitionModel DeserializeBlackFadeTransition(XElement refElement)
        {
            // No null check here, unlike the wipe and circular readers: a null element throws a
            // NullReferenceException before logging.
            if (refElement.Name == "BlackFadeTransition")
            {
                BlackFadeTransitionModel model = new BlackFadeTransitionModel
                {
                    ServicesLocator = ServicesLocator
                };

                FullfillTransitionInfos(model, refElement);

                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeBlackFadeTransition] " + refElement.Name
                    + " item is not a Black fade transition!";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
            throw new Exception(strErrorMsg);
        }

        protected ZoomOutTransitionModel DeserializeZoomOutTransition(XElement refElement)
        {
            if (refElement.Name == "ZoomOutTransition")
            {
                ZoomOutTransitionModel model = new ZoomOutTransitionModel
                {
                    ServicesLocator = ServicesLocator
                };

                FullfillTransitionInfos(model, refElement);

                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeZoomOutTransition] " + refElement.Name
                    + " item is not a Zoom out transition!";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
            throw new Exception(strErrorMsg);
        }


        protected EventTriggerModel DeserializeGestureTrigger(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "GestureTrigger")
                {
                    // Unlike the other readers, this model gets no ServicesLocator here.
                    EventTriggerModel model = new EventTriggerModel();
                    model.EventType = PartEnumType.Visual;
                    FullfillTriggerInfos(model, refElement);

                    // FullfillTriggerInfos may have set a conditions list; it is kept here and
                    // nested as the last entry of a new And list, so any gesture checks added
                    // below must hold as well as the authored conditions.
                    var originalConditions = model.ConditionsList;
                    // The replacement list always uses And, whatever operator the authored list
                    // had; that operator still applies inside the nested list.
                    var newConditions = new ConditionsListModel();
                    newConditions.Operator = ConditionsListOperator.And;
                    model.ConditionsList = newConditions;

                    var gestureName = refElement.Attribute("GestureName");
                    if (gestureName != null)
                    {
                        string eventName;
                        // The gesture name is lowered before lookup, so c_GestureToEvent keys must
                        // be lower case for a match.
                        if (!c_GestureToEvent.TryGetValue(gestureName.Value.ToLower(), out eventName))
                        {
                            // An unmapped gesture falls back to the generic event and adds a check
                            // on the GestureName argument, which compares against the name exactly
                            // as written, not lowered.
                            eventName = "GestureDetected";
                            var comparison = new ComparisonConditionModel();
                            // Each generated comparison is flagged with the AutoTriggerCondition
                            // extension value, which sets it apart from conditions written in the
                            // XML.
                            comparison.SetExtensionValue("AutoTriggerCondition", "true");
                            comparison.Operator = ComparisonConditionOperator.Equal;
                            comparison.LeftOperand =
                                new ArgumentParameterModel() { ArgumentName = "GestureName" };
                            comparison.RightOperand =
                                new ValueParameterModel()
                                {
                                    Value = new ValuePropertyValueModel() { ExplicitValue = gestureName.Value }
                                };
                            model.ConditionsList.Conditions.Add(comparison);
                        }
                        // When GestureName is absent, EventName is left as set by
                        // FullfillTriggerInfos.
                        model.EventName = eventName;
                    }

                    var gestureSpec = refElement.Attribute("GestureSpec");
                    // GestureSpec adds a check on the TagId argument; it applies whether or not
                    // GestureName was given or mapped.
                    if (gestureSpec != null)
                    {
                        var comparison = new ComparisonConditionModel();
                        comparison.SetExtensionValue("AutoTriggerCondition", "true");
                        comparison.Operator = ComparisonConditionOperator.Equal;
                        comparison.LeftOperand =
                            new ArgumentParameterModel() { ArgumentName = "TagId" };
                        comparison.RightOperand =
                            new ValueParameterModel()
                            {
                                Value = new ValuePropertyValueModel() { ExplicitValue = gestureSpec.Value }
                            };
                        model.ConditionsList.Conditions.Add(comparison);
                    }

                    // The authored list is added last, after the generated checks; with no
                    // authored conditions the new list may end up empty.
                    if (originalConditions != null)
                    {
                        model.ConditionsList.Conditions.Add(originalConditions);
                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeGestureTrigger] Presentation item is not an GestureTrigger !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }

            string errorMsg = "[Deserializer.DeserializeGestureTrigger] can not deserialize a null reference !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, errorMsg, IFWLogPriority.Error);
            throw new Exception(errorMsg);
        }

        public AssetModel DeserializeAsset(XElement refElement)
        {
            if (refElement != null)
            {
                // BackgroundAsset is read like Asset, but DeserializeContainableVisual only
                // forwards Asset.
                if (refElement.Name == "Asset" || refElement.Name == "BackgroundAsset")
                {
                    AssetModel model = new AssetModel
                    {
                        ServicesLocator = ServicesLocator
                    };

                    this.FullfillContainableVisualInfos(model, refElement);

                    XAttribute attribute = refElement.Attribute("Type");
                    if (attribute != null)
                    {
                        model.Type = attribute.Value;
                    }

                    // The domain may come from an attribute or a child element.
                    var domain = DeserializePropertyValueFromAttributeOrElement(refElement, "Domain");
                    if (domain != null)
                    {
                        model.Domain = domain;
                    }

                    var uri = DeserializePropertyValueFromAttributeOrElement(refElement, "Uri");
                    if (uri != null)
                    {
                        model.Uri = uri;
                    }

                    // A Templates attribute is read as a property value, such as a reference to
                    // shared templates.
                    attribute = refElement.Attribute("Templates");
                    if (attribute != null)
                    {
                        model.Templates = DeserializePropertyValue(attribute.Value, false);
                    }

                    // Inline templates take precedence: when both forms are present, a warning is
                    // logged and the attribute's value is replaced.
                    var elementTemplates = refElement.Element("Templates");
                    if (elementTemplates != null)
                    {
                        if (model.Templates != null)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
                                                            "The templates are defined twice in the asset " + model.Name + ", the resource templates will be ignored",
                                                            IFWLogPriority.Warn);
                        }
                        model.Templates = new TemplatesCollectionPropertyValueModel()
                        {
                            TemplatesCollection = DeserializeAssetTemplates(refElement.Element("Templates"))
                        };

                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeAsset] Error while trying to parse " + refElement.Name + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }

            IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
                                            "[Deserializer.DeserializeAsset] Error: can not parse a null element!",
                                            IFWLogPriority.Error);
            throw new Exception("[Deserializer.DeserializeAsset] Error: can not parse a null element!");
        }

        protected ContainableVisualModel DeserializeContainableVisual(XElement refElement)
        {
            // Only Asset and Collection can be containable; BackgroundAsset is not accepted here.
            if (refElement.Name == "Asset")
            {
                return DeserializeAsset(refElement);
            }
            else if (refElement.Name == "Collection")
            {
                return DeserializeCollection(refElement);
            }

            string strErrorMsg = "[Deserializer.DeserializeContainableVisual] " + refElement.Name
                                    + " item is not a valid containable visual !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
            throw new Exception(strErrorMsg);
        }

        /// <summary>
        /// Does nothing for a null element.
        /// </summary>
        protected void FullfillContainableVisualInfos(ContainableVisualModel refContainableVisualModel, XElement refElement)
        {
            if (refElement != null)
            {
                // Common visual settings are filled first, then the container ones on top.
                this.FullfillVisualInfos(refContainableVisualModel, refElement);

                XAttribute attribute = refElement.Attribute("Container");
                if (attribute != null)
                {
                    refContainableVisualModel.Container = attribute.Value;
                }

                attribute = refElement.Attribute("ContainerStyle");
                if (attribute != null)
                {
                    refContainableVisualModel.ContainerStyle = attribute.Value;
                }
            }
        }

        protected ContractModel DeserializeContract(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "Contract")
                {
                    ContractModel model = new ContractModel
                    {
                        ServicesLocator = ServicesLocator
                    };

                    // Composite settings are filled before the contract's own attributes.
                    FullfillCompositeInfos(model, refElement);

                    XAttribute attribute = refElement.Attribute("Type");
                    if (attribute != null)
                    {
                        model.Type = attribute.Value;
                    }

                    // Unlike the asset, a contract's domain is read only from the attribute, as
                    // plain text.
                    attribute = refElement.Attribute("Domain");
                    if (attribute != null)
                    {
                        model.Domain = attribute.Value;
                    }

                    var uri = DeserializePropertyValueFromAttributeOrElement(refElement, "Uri");
                    if (uri != null)
                    {
                        model.Uri = uri;
                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeContract] Error while trying to parse " + refElement.Name
                                                    + " item !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }

            string strError = "[Deserializer.DeserializeContract] Can not deserialize a null reference !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError, IFWLogPriority.Error);
            throw new Exception(strError);
        }

        protected LaunchApplicationModel DeserializeLaunchApplicationAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "LaunchApplication")
                {
                    LaunchApplicationModel model = new LaunchApplicationModel
                    {
                        ServicesLocator = ServicesLocator
                    };

                    PropertyValueModel appUri = DeserializePropertyValueFromAttributeOrElement(refElement, "ApplicationUri");

                    // ApplicationUri is required; without it the action is rejected, though
                    // Parameters is optional.
                    if (appUri != null)
                    {
                        model.ApplicationUri = appUri;
                    }
                    else
                    {
                        string strErrorMsg2 = "[Deserializer.DeserializeChangeLaunchApplicationAction] No Uri for <ApplicationUri> element !";
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg2, IFWLogPriority.Error);
                        throw new Exception(strErrorMsg2);
                    }

                    XAttribute attribute = refElement.Attribute("Parameters");
                    if (attribute != null)
                    {
                        model.Parameters = attribute.Value;
                    }

                    return model;
                }

                string strErrorMsg = "[Deserializer.DeserializeLaunchApplicationAction] " + refElement.Name
                                                                        + " item is not a LaunchApplication action !";
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
                throw new Exception(strErrorMsg);
            }

            string errorMsg = "[Deserializer.DeserializeLaunchApplicationAction] can not deserialize a null reference !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, errorMsg, IFWLogPriority.Error);
            throw new Exception(errorMsg);
        }

        protected LayerModel DeserializeLayer(XElement refElement)
        {
            // No null check: a null element throws a NullReferenceException before logging.
            if (refElement.Name == "Layer")
            {
                LayerModel model = new LayerModel
                {
                    ServicesLocator = ServicesLocator
                };

                FullfillVisualInfos(model, refElement);

                // Children
                foreach (XElement eltElement in refElement.Elements())
                {
                    // These children are settings of the layer and are not providers; every other
                    // child is tried as a provider.
                    if (eltElement.Name != "Attachments" && eltElement.Name != "Properties"
                        && eltElement.Name != "Templates" && eltElement.Name != "ComposerExtensions")
                    {
                        // A child that cannot become a provider is dropped silently, so unknown
                        // elements do not fail the layer.
                        try
                        {
                            var provider = DeserializeCollectionItemProvider(eltElement);
                            model.Providers.Add(provider);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Same precedence as in the asset: an inline Templates element overrides the
                // attribute, with a warning.
                var attribute = refElement.Attribute("Templates");
                if (attribute != null)
                {
                    model.Templates = DeserializePropertyValue(attribute.Value, false);
                }

                var elementTemplates = refElement.Element("Templates");
                if (elementTemplates != null)
                {
                    if (model.Templates != null)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
                                                        "The templates are defined twice in the layer " + model.Name + ", the resource templates will be ignored",
                                                        IFWLogPriority.Warn);
                    }
                    model.Templates = new TemplatesCollectionPropertyValueModel()
                    {
                        TemplatesCollection = DeserializeAssetTemplates(refElement.Element("Templates"))
                    };

                }

                // Missing visual type is considered as Pinboard
                if (String.IsNullOrEmpty(model.Visual))
                {
                    model.Visual = "Pinboard";
                }

                return model;
            }

            string strErrorMsg = "[Deserializer.DeserializeLayer] Error while trying to parse " + refElement.Name + " item !";
            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strErrorMsg, IFWLogPriority.Error);
            throw new Exception(strErrorMsg);
        }
    }
}
