using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Layers;
using SellaNex.Presentation.Model.Localization;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Presentations;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Shapes;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Widgets;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using ZentaVel.Helper;
using System.Windows;
using SellaNex.Presentation.Model.Manifest;

namespace SellaNex.Presentation.Model.Xml
{
    [CLSCompliant(false)]
    public partial class Deserializer : IIFWServicesClient, IDisposable
    {
        #region CrossFade

        protected CrossFadeTransitionModel DeserializeCrossFadeTransition(XElement refElement)
        {
            // Callers dispatch on the element name, so reaching the else branch means this method
            // was called directly with the wrong element.
            if (refElement.Name == "CrossFadeTransition")
            {
                CrossFadeTransitionModel crossFadeTransition = new CrossFadeTransitionModel() { ServicesLocator = this.ServicesLocator };
                FullfillTransitionInfos(crossFadeTransition, refElement);
                return crossFadeTransition;
            }
            else
            {
                string sError = "[Deserializer.DeserializeCrossFadeTransition] " + refElement.Name + " item is not a Cross fade transition!";
                ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                throw new Exception(sError);
            }
        }

        #endregion

        #region InvokeServiceAction

        /// <summary>
        /// Deserialize an InvokeService action (-> InvokeServiceModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <InvokeService Type="Order" Target="ProgramRef1">                      *
        /// *      <Parameters>                               *
        /// *          ...                                        *
        /// *      </Parameters>                                  *
        /// * </InvokeService>                                   *
        /// * * * * * * * * * * * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of InvokeServiceModel.
        /// </returns>
        protected InvokeServiceModel DeserializeInvokeServiceAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "InvokeService")
                {
                    InvokeServiceModel invokeService = new InvokeServiceModel() { ServicesLocator = this.ServicesLocator };
                    // Target
                    XAttribute targetAttr = refElement.Attribute("Target");
                    if (targetAttr != null)
                    {
                        // Keep the raw name here as well as the XObject below. Only the XObject
                        // map is read when targets are resolved, after the whole presentation has
                        // been read.
                        m_mapInvokeServiceModelToTarget[invokeService] = targetAttr.Value;
                        // The attribute form is resolved later by name, through
                        // ParseInvokeServiceActionTargetName, because the target may be declared
                        // further down the document.
                        m_mapInvokeServiceModelToTargetXObject[invokeService] = targetAttr;
                    }
                    else
                    {
                        // When there is no Target attribute, a Target child element may hold a
                        // property value instead. With neither, the action is left without a
                        // target and is never revisited later.
                        var targetElement = refElement.Element("Target");
                        if (targetElement != null)
                        {
                            // No entry is made in the name map for the element form.
                            // FinalizeInvokeServiceActions tells the two forms apart by the
                            // XObject type.
                            m_mapInvokeServiceModelToTargetXObject[invokeService] = targetElement;
                        }
                    }
                    // PropertyPath
                    XAttribute propertyPathAttr = refElement.Attribute("PropertyPath");
                    if (propertyPathAttr != null)
                    {
                        invokeService.PropertyPath = propertyPathAttr.Value;
                    }
                    // Type
                    XAttribute typeAttr = refElement.Attribute("Type");
                    if (typeAttr != null)
                    {
                        // Enum.Parse is case-sensitive here and throws on an unknown value. That
                        // exception leaves this method without the error being logged.
                        invokeService.Type = (PartEnumType)Enum.Parse(typeof(PartEnumType), typeAttr.Value);
                    }
                    // Name
                    XAttribute nameAttr = refElement.Attribute("Name");
                    if (nameAttr != null)
                    {
                        invokeService.Name = nameAttr.Value;
                    }
                    // Parameters
                    foreach (XElement parameterXmlToken in refElement.Elements())
                    {
                        // Every child except Target is taken as a service parameter. This includes
                        // a Parameters wrapper element if one is present.
                        if (parameterXmlToken.Name != "Target")
                        {
                            // A parameter that fails to deserialize is skipped without logging, so
                            // one bad parameter does not lose the whole action.
                            try
                            {
                                ServiceParameterModel serviceParameter = DeserializeServiceParameter(parameterXmlToken);
                                invokeService.Parameters.Add(serviceParameter);
                            }
                            catch (Exception) { }
                        }
                    }

                    return invokeService;
                }
                else
                {
                    string sError = "[Deserializer.DeserializeInvokeServiceAction] " + refElement.Name + " item is not a InvokeService action !";
                    ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
            // Reached only when refElement is null. Both typed branches above either return or
            // throw.
            ServicesLocator.WriteErrorEntry("[Deserializer.DeserializeInvokeServiceAction] can not deserialize a null reference !", IFWLogPriority.High);
            throw new Exception("[Deserializer.DeserializeInvokeServiceAction] can not deserialize a null reference !");
        }

        /// <summary>
        /// Set the Target property for all referenced assets 
        /// after the presentation has been fully deserialized
        /// </summary>
        protected void FinalizeInvokeServiceActions()
        {
            // Runs after all screens and assets exist, so that name lookups can find things
            // declared after the action that refers to them.
            foreach (KeyValuePair<InvokeServiceModel, XObject> pair in m_mapInvokeServiceModelToTargetXObject)
            {
                InvokeServiceModel invokeServiceModel = pair.Key;
                XObject xObject = pair.Value;
                try
                {
                    // An attribute holds a name resolved against the presentation. An element
                    // holds a property value wrapped in a local target reference.
                    if (xObject is XAttribute)
                    {
                        invokeServiceModel.Target = ParseInvokeServiceActionTargetName(ServicesLocator, Presentation, (xObject as XAttribute).Value);
                    }
                    else if (xObject is XElement)
                    {
                        var targetProperty = DeserializePropertyValue(xObject as XElement, false);
                        invokeServiceModel.Target = new LocalTargetReferenceModel() { Target = targetProperty, ServicesLocator = ServicesLocator };
                    }
                    // An unresolved target is only a warning. The action is kept with a null
                    // Target.
                    if (invokeServiceModel.Target == null)
                    {
                        ServicesLocator.WriteWarningEntry("[Deserialiazer.FinalizeInvokeServiceActions] Unknown target '" + xObject.ToString() + "' for InvokeService action.", IFWLogPriority.High);
                    }
                }
                catch (Exception) { }
            }
        }

        #endregion

        #region NavigateAction

        /// <summary>
        /// Deserialize a Navigate action (-> NavigateModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <Navigate Target="ProgramRef1"/>                      *
        /// * * * * * * * * * * * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of NavigateModel.
        /// </returns>
        protected NavigateModel DeserializeNavigateAction(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "Navigate")
                {
                    NavigateModel navigateModel = new NavigateModel() { ServicesLocator = this.ServicesLocator };

                    XAttribute typeAttr = refElement.Attribute("Type");
                    if (typeAttr != null)
                    {
                        navigateModel.Type = (NavigationType)Enum.Parse(typeof(NavigationType), typeAttr.Value);
                    }

                    // Target may be given either as an attribute or as a child element. A plain
                    // value is taken as a screen name, and any other property kind is used
                    // directly as the target.
                    var targetProperty = DeserializePropertyValueFromAttributeOrElement(refElement, "Target");

                    XAttribute remoteTarget = refElement.Attribute("RemoteTarget");

                    if (targetProperty != null)
                    {
                        // A Target is meaningful only for SpecificScreen navigation. For other
                        // types it is ignored with a warning rather than rejected.
                        if (navigateModel.Type == NavigationType.SpecificScreen)
                        {
                            // A literal screen name cannot be resolved yet, because the screen may
                            // appear later in the document. It is stored and resolved in
                            // FinalizeNavigateActions.
                            if (targetProperty is ValuePropertyValueModel)
                            {
                                //Target screen will be set when all screens have been deserialized
                                //To avoid case : an action is deserialized, and then referenced screen
                                this.m_mapNavigateModelToRequestedSpace[navigateModel] = (targetProperty as ValuePropertyValueModel).ExplicitValue;
                            }
                            else
                            {
                                navigateModel.Target = targetProperty;
                            }
                        }
                        else
                        {
                            var sMsg = "[Deserializer.DeserializeNavigateAction] Navigate action with Type '" + navigateModel.Type + "' shouldn't have a Target !";
                            this.ServicesLocator.WriteWarningEntry(sMsg, IFWLogPriority.High);
                        }
                    }
                    else if (navigateModel.Type == NavigationType.SpecificScreen)
                    {
                        // A SpecificScreen navigation must have either a Target or a RemoteTarget.
                        // A RemoteTarget alone is enough.
                        if (remoteTarget == null || remoteTarget.Value == null)
                        {
                            var sError = "[Deserializer.DeserializeNavigateAction] Navigate action doesn't have any target !";
                            this.ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                            throw new Exception(sError);
                        }
                    }
                    
                    if( remoteTarget != null)
                    {
                        navigateModel.RemoteTarget = remoteTarget.Value;
                    }
                    
                    // A Transition is used only when it wraps exactly one child element. With zero
                    // children or more than one, the transition is silently ignored.
                    if (refElement.Element("Transition") != null)
                    {
                        XElement transition = refElement.Element("Transition");
                        if (transition != null && transition.Elements().Count() == 1)
                        {
                            XElement transitionXmlToken = transition.Elements().First();

                            navigateModel.Transition = DeserializeTransition(transitionXmlToken);
                        }
                    }

                    return navigateModel;
                }
                else
                {
                    string sError = "[Deserializer.DeserializeNavigateAction] " + refElement.Name + " item is not a Navigate action !";
                    this.ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
            else
            {
                var sError = "[Deserializer.DeserializeNavigateAction] can not deserialize a null reference !";
                this.ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                throw new Exception(sError);
            }
        }

        /// <summary>
        /// Set the Target for all Navigate Actions 
        /// after the presentation has been fully deserialized
        /// </summary>
        protected void FinalizeNavigateActions()
        {
            foreach (KeyValuePair<NavigateModel, string> pair in m_mapNavigateModelToRequestedSpace)
            {
                NavigateModel navigateModel = pair.Key;
                string sRequestedSpaceKey = pair.Value;

                // Runs after all spaces are read. GetSpaceByName may find no match, which is
                // checked just below.
                navigateModel.SetTargetSpace(Presentation.GetSpaceByName(sRequestedSpaceKey));

                // An unknown screen name leaves Target null and only logs a warning. Compare
                // FinalizeSpaceSequenceItems, which throws in the same case.
                if (navigateModel.Target == null)
                {
                    this.ServicesLocator.WriteWarningEntry("[Deserialiazer.FinalizeNavigateActions] Unknown target '" + sRequestedSpaceKey + "' for Navigate action.", IFWLogPriority.High);
                }
            }
        }

        #endregion

        #region Action
        /// <summary>
        /// Deserialize an action (NavigateModel/InvokeServiceModel/ChangeLanguageModel/ExitModel/LaunchApplicationModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <Navigate Target="ProgramRef1"/>                      *
        /// * * * * * * * * * * * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of ActionModel.
        /// </returns>
        protected ActionModel DeserializeAction(XElement refElement)
        {
            // Dispatch is by element name. Each branch throws on a wrong name or a null element,
            // so action is non-null after the chain unless a branch returns null.
            ActionModel action = null;
            if (refElement.Name == "ActionsGroup")
                action = DeserializeActionsGroup(refElement);
            else if (refElement.Name == "Navigate")
                action = DeserializeNavigateAction(refElement);
            else if (refElement.Name == "InvokeService")
                action = DeserializeInvokeServiceAction(refElement);
            else if (refElement.Name == "ChangeLanguage")
                action = DeserializeChangeLanguageAction(refElement);
            else if (refElement.Name == "CreateAsset")
                action = DeserializeCreateAssetAction(refElement);
            else if (refElement.Name == "LaunchApplication")
                action = DeserializeLaunchApplicationAction(refElement);
            else if (refElement.Name == "CallUrl")
                action = DeserializeCallUrlAction(refElement);
            else if (refElement.Name == "FlipPresentation")
                action = DeserializeFlipPresentationAction(refElement);
            else if (refElement.Name == "Exit")
                action = DeserializeExitAction(refElement);
            else if (refElement.Name == "RemoteAction")
                action = DeserializeRemoteAction(refElement);
            else
            {
                // The unknown element name is not included in this message, unlike the other
                // errors in this class.
                string sError = "[Deserializer.DeserializeAction] Presentation item is not a valid action !";
                this.ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                throw new Exception(sError);
            }

            // The delay is applied after the type-specific parsing, so it is read from the same
            // element whatever the action kind is.
            if (action != null) DeserializeActionDelay(refElement, action);
            
            return action;
        }

        protected ActionModel DeserializeActionsGroup(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "ActionsGroup")
                {
                    ActionsGroupModel actionsGroup = new ActionsGroupModel();
                    actionsGroup.ServicesLocator = ServicesLocator;
                    // Every child must be an action. Unlike properties and attachments, a bad
                    // child here is not caught, so it makes the whole group fail.
                    foreach (XElement actionsXmlToken in refElement.Elements())
                    {
                        ActionModel action = DeserializeAction(actionsXmlToken);
                        actionsGroup.Actions.Add(action);
                    }
                    return actionsGroup;
                }
                else
                {
                    string sError = "[Deserializer.DeserializeActionsGroup] " + refElement.Name + " token is not an actions group!";
                    ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
            ServicesLocator.WriteErrorEntry("[Deserializer.DeserializeActionsGroup] Error: can not parse a null element!", IFWLogPriority.High);
            throw new Exception("[Deserializer.DeserializeActionsGroup] Error: can not parse a null element!");
        }

        /// <summary>
        /// Deserialize the delay of the action (delay specified after the space animation) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// </param>
        protected void DeserializeActionDelay(XElement refElement,ActionModel action)
        {
            if (refElement != null && action !=null)
            {
                //DELAY
                PropertyValueModel delayProperty = DeserializePropertyValueFromAttributeOrElement(refElement, "Delay");
                // Delay is wrapped as a parameter so that it can hold any property value kind, not
                // only a literal.
                if (delayProperty != null) action.Delay = new ValueParameterModel()
                {
                    Value = delayProperty
                };
            }
        }

        #endregion

        #region Attachment
        /// <summary>
        /// Deserialize an attachment (EventTrigger/TimerTrigger/InactivityTrigger/UserActivityTrigger/GestureTrigger) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// </param>
        /// <returns>
        /// The corresponding instance of AttachmentModel.
        /// </returns>
        protected AttachmentModel DeserializeAttachment(XElement refElement)
        {
            // Triggers are the only attachment kinds. Any other element name throws, and
            // FullfillCompositeInfos catches that and skips the element.
            if (refElement.Name == "EventTrigger")
                return DeserializeEventTrigger(refElement);
            if (refElement.Name == "TimerTrigger")
                return DeserializeTimerTrigger(refElement);
            if (refElement.Name == "InactivityTrigger")
                return DeserializeInactivityTrigger(refElement);
            if (refElement.Name == "UserActivityTrigger")
                return DeserializeUserActivityTrigger(refElement);
            if (refElement.Name == "GestureTrigger")
                return DeserializeGestureTrigger(refElement);
            else
            {
                string sError = "[Deserializer.DeserializeAttachment] Presentation item is not a valid attachment !";
                this.ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                throw new Exception(sError);
            }
        }

        #endregion

        #region Composite
        /// <summary>
        /// Fullfill name and properties information on a composite (helper method used
        /// by the deserialization methods that are concerned by a composite structure).
        /// </summary>
        /// <param name="refCompositeModel">The CompositeModel instance to fullfill.</param>
        /// <param name="refElement">
        /// An XML element that holds the information about name and properties to aggregate.
        ///
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <CompositeToken Name="token1">   *
        /// *    <Properties>                  *
        /// * ...                              *
        /// *    </Properties>                 *
        /// * </CompositeToken>                *
        /// *..................................*
        /// </param>
        protected void FullfillCompositeInfos(CompositeModel refCompositeModel, XElement refElement)
        {
            if (refElement != null)
            {
                XAttribute nameAttr = refElement.Attribute("Name");
                if (nameAttr != null)
                {
                    refCompositeModel.Name = nameAttr.Value;
                }
                // Extensions, properties and attachments are each parsed item by item. A failing
                // item is dropped without logging, and the rest of the composite is still filled.
                if (refElement.Element("ComposerExtensions") != null)
                {
                    var extensions = refElement.Element("ComposerExtensions");
                    if (extensions != null)
                    {
                        foreach (var extension in extensions.Elements())
                        {
                            try
                            {
                                ComposerExtensionModel composerExtension = this.DeserializeComposerExtension(extension);
                                refCompositeModel.ComposerExtensions.Add(composerExtension);
                            }
                            catch (Exception) { }
                        }
                    }
                }
                XElement properties = refElement.Element("Properties");
                if (properties != null)
                {
                    foreach (XElement propertyXmlToken in properties.Elements())
                    {
                        try
                        {
                            PropertyModel property = DeserializeProperty(propertyXmlToken);
                            refCompositeModel.Properties.Add(property);
                        }
                        catch (Exception) { }
                    }
                }
                if (refElement.Element("Attachments") != null)
                {
                    var attachements = refElement.Element("Attachments");
                    if (attachements != null)
                    {
                        foreach (var attachment in attachements.Elements())
                        {
                            try
                            {
                                AttachmentModel att = this.DeserializeAttachment(attachment);
                                refCompositeModel.Attachments.Add(att);
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
        }

        #endregion

        #region EventTrigger
        /// <summary>
        /// Deserialize an EventTrigger (-> EventTriggerModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <EventTrigger Source="Program2" EventType="Common" EventName="Selected" />   *
        /// * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of EventTriggerModel.
        /// </returns>
        protected EventTriggerModel DeserializeEventTrigger(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "EventTrigger")
                {
                    EventTriggerModel eventTrigger = new EventTriggerModel() { ServicesLocator = this.ServicesLocator };
                    FullfillTriggerInfos(eventTrigger, refElement);

                    // Source
                    var sourceProperty = DeserializePropertyValueFromAttributeOrElement(refElement, "Source");
                    // Source is optional. Without it, the trigger keeps whatever default Source
                    // the model has.
                    if( sourceProperty != null ) eventTrigger.Source = sourceProperty;
                    // EventType
                    XAttribute eventTypeAttr = refElement.Attribute("EventType");
                    if (eventTypeAttr != null)
                    {
                        eventTrigger.EventType = (PartEnumType)Enum.Parse(typeof(PartEnumType), eventTypeAttr.Value);
                    }
                    // EventName
                    XAttribute eventNameAttr = refElement.Attribute("EventName");
                    if (eventNameAttr != null)
                    {
                        eventTrigger.EventName = eventNameAttr.Value;
                    }

                    return eventTrigger;
                }
                else
                {
                    this.ServicesLocator.WriteErrorEntry("[Deserializer.DeserializeEventTrigger] Presentation item is not an EventTrigger !", IFWLogPriority.High);
                    throw new Exception("[Deserializer.DeserializeEventTrigger] Presentation item is not an EventTrigger !");
                }
            }
            else
            {
                this.ServicesLocator.WriteErrorEntry("[Deserializer.DeserializeEventTrigger] can not deserialize a null reference !", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeEventTrigger] can not deserialize a null reference !");
            }
        }
        #endregion

        #region InactivityTrigger
        /// <summary>
        /// Deserialize an InactivityTrigger (-> InactivityTriggerModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <InactivityTrigger TimeoutInSeconds="30" RepeatTimer="False" />   *
        /// * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of InactivityTriggerModel.
        /// </returns>
        protected InactivityTriggerModel DeserializeInactivityTrigger(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "InactivityTrigger")
                {
                    InactivityTriggerModel inactivityTrigger = new InactivityTriggerModel() { ServicesLocator = this.ServicesLocator };
                    FullfillTriggerInfos(inactivityTrigger, refElement);

                    // TimeoutInSeconds
                    var timeoutProperty = DeserializePropertyValueFromAttributeOrElement(refElement, "TimeoutInSeconds");
                    if (timeoutProperty != null) inactivityTrigger.TimeoutInSeconds = timeoutProperty;
                    // RepeatTimer
                    XAttribute repeatTimerAttr = refElement.Attribute("RepeatTimer");
                    if (repeatTimerAttr != null)
                    {
                        // Boolean.Parse accepts only "True" or "False", in any case. Any other
                        // text throws, and the error is not logged here.
                        inactivityTrigger.RepeatTimer = Boolean.Parse(repeatTimerAttr.Value);
                    }

                    return inactivityTrigger;
                }
                else
                {
                    this.ServicesLocator.WriteErrorEntry("[Deserializer.DeserializeInactivityTrigger] Presentation item is not a InactivityTrigger !", IFWLogPriority.High);
                    throw new Exception("[Deserializer.DeserializeInactivityTrigger] Presentation item is not a InactivityTrigger !");
                }
            }
            else
            {
                this.ServicesLocator.WriteErrorEntry("[Deserializer.DeserializeInactivityTrigger] can not deserialize a null reference !", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeInactivityTrigger] can not deserialize a null reference !");
            }
        }
        #endregion

        #region Space
        /// <summary>
        /// Deserialize a space (-> SpaceModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <Space Name="Space" AutoReset="False" BackgroundColor="#FFFFFFFF">   *
        /// *      <BackgroundAsset>                            *
        /// *        ...                                        *
        /// *      </BackgroundAsset>                           *
        /// *      <Layer>                                      *
        /// *        ...                                        *
        /// *      </Layer>                                     *
        /// *      <Templates>                                  *
        /// *        ...                                        *
        /// *      </Templates>                                 *
        /// * </Space>                                          *
        /// * * * * * * * * * * * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of SpaceModel.
        /// </returns>
        public SpaceModel DeserializeSpace(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "Space")
                {
                    SpaceModel space = new SpaceModel() { ServicesLocator = this.ServicesLocator };

                    // Visual info is filled first, so space.Name is available for the
                    // duplicate-templates message further down.
                    FullfillVisualInfos(space, refElement);
                   
                    // AutoReset
                    XAttribute autoResetAttr = refElement.Attribute("AutoReset");
                    if (autoResetAttr != null)
                    {
                        space.IsAutoResetEnabled = Boolean.Parse(autoResetAttr.Value);
                    }
                    // BackgroundColor
                    XAttribute backColorAttr = refElement.Attribute("BackgroundColor");
                    if (backColorAttr != null)
                    {
                        space.BackgroundColor = new IFWColor(backColorAttr.Value);
                    }
                    // BackgroundAsset
                    XElement backgroundAssetRef = refElement.Element("BackgroundAsset");
                    if (backgroundAssetRef != null)
                    {
                        AssetModel backgroundAsset = this.DeserializeAsset(backgroundAssetRef);
                        space.BackgroundAsset = backgroundAsset;
                    }
                    //LAYERS
                    foreach (var layerRef in refElement.Elements("Layer"))
                    {
                        // A layer that fails is dropped without logging, and the screen is still
                        // built with its other layers.
                        try
                        {
                            LayerModel layer = this.DeserializeLayer(layerRef);
                            space.Layers.Add(layer);
                        }
                        catch (Exception) { }
                    }
                    
                    
                    // Templates
                    XAttribute templatesAttr = refElement.Attribute("Templates");
                    // Templates may come from an attribute as a property value, from a child
                    // element, or from both.
                    if (templatesAttr != null)
                    {
                        space.Templates = DeserializePropertyValue(templatesAttr.Value, false);
                    }
                    XElement templates = refElement.Element("Templates");
                    if (templates != null)
                    {
                        // When both forms are present, the Templates element wins and overwrites
                        // the value taken from the attribute. This is logged at Medium priority.
                        if (space.Templates != null)
                        {
                            ServicesLocator.WriteErrorEntry("The templates are defined twice in the screen " + space.Name + ", the resource templates will be ignored", IFWLogPriority.Medium);
                        }
                        space.Templates = new TemplatesCollectionPropertyValueModel() { TemplatesCollection = this.DeserializeAssetTemplates(refElement.Element("Templates")) };
                    }

                    return space;
                }
                else
                {
                    string sError = "[Deserializer.DeserializeSpace] Error while trying to parse " + refElement.Name + " item !";
                    this.ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
            else
            {
                string sError = "[Deserializer.DeserializeSpace] Can not deserialize a null reference!";
                this.ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                throw new Exception(sError);
            }
        }

        /// <summary>
        /// Deserialize an SpaceSequenceItem (-> SpaceSequenceItemModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <SpaceRef Name="Space1" />                        *
        /// * * * * * * * * * * * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of SpaceSequenceItemModel.
        /// </returns>
        public SpaceSequenceItemModel DeserializeSpaceSequenceItem(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "SpaceRef")
                {
                    SpaceSequenceItemModel spaceSequenceItem = new SpaceSequenceItemModel() { ServicesLocator = this.ServicesLocator };

                    XAttribute SpaceNameRefAttr = refElement.Attribute("Name");
                    if (SpaceNameRefAttr != null)
                    {
                        // A Name reference is resolved after the whole presentation has been read,
                        // because the referenced space may come later in the document. The raw
                        // name is also kept on the item.
                        m_mapSpaceSequenceItemToReferencedSpace[spaceSequenceItem] = SpaceNameRefAttr.Value;
                        spaceSequenceItem.SpaceNameReference = SpaceNameRefAttr.Value;
                    }
                    else
                    {
                        // Without a Name attribute, the space is taken from a Space property
                        // value. Such an item is not revisited during finalization.
                        var refSpaceProperty = DeserializePropertyValueFromAttributeOrElement(refElement, "Space");
                        if (refSpaceProperty != null)
                        {
                            spaceSequenceItem.Space = refSpaceProperty;
                        }
                    }

                    return spaceSequenceItem;
                }
                else
                {
                    string sError = "[Deserializer.DeserializeSpaceSequenceItem] Error while trying to parse " + refElement.Name + " item !";
                    this.ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
            else
            {
                string sError = "[Deserializer.DeserializeSpaceSequenceItem] can not deserialize a null reference!";
                this.ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                throw new Exception(sError);
            }
        }

        /// <summary>
        /// Set the Space for all SpaceSequenceItems
        /// after the presentation has been fully deserialized
        /// </summary>
        protected void FinalizeSpaceSequenceItems()
        {
            foreach (KeyValuePair<SpaceSequenceItemModel, string> pair in m_mapSpaceSequenceItemToReferencedSpace)
            {
                SpaceSequenceItemModel spaceSequenceItem = pair.Key;
                string spaceName = pair.Value;

                // Runs once all spaces exist. An unresolved name is fatal here, unlike a Navigate
                // target, which only gives a warning.
                spaceSequenceItem.SetSpace(Presentation.GetSpaceByName(spaceName));

                if (spaceSequenceItem.Space == null)
                {
                    string sError = "[Deserializer.FinalizeSpaceSequenceItems] Error while referencing a space in sequence. No space called '" + spaceName + "' was found !";
                    this.ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
        }

        #endregion

        #region TimerTrigger
        /// <summary>
        /// Deserialize an TimerTrigger (-> TimerTriggerModel) from an XML element.
        /// </summary>
        /// <param name="refElement">
        /// An XML element that will be converted into an intance
        /// of the corresponding presentation model structure.
        /// 
        /// *       XML ELEMENT  STRUCTURE  *
        /// ******************************** * *
        /// * <TimerTrigger Interval="1000" NumberOfTicks="3">   *
        /// *      <Action>                                  *
        /// *          <Actions>                             *
        /// *            ...                                 *
        /// *          </Action>                             *
        /// * </TimerTrigger>                                *
        /// * * * * * * * * * * * * * * * * * * * * * * * * * * * *
        /// </param>
        /// <returns>
        /// The corresponding instance of TimerTriggerModel.
        /// </returns>
        protected TimerTriggerModel DeserializeTimerTrigger(XElement refElement)
        {
            if (refElement != null)
            {
                if (refElement.Name == "TimerTrigger")
                {
                    TimerTriggerModel timerTrigger = new TimerTriggerModel() { ServicesLocator = this.ServicesLocator };
                    FullfillTriggerInfos(timerTrigger, refElement);

                    // Interval
                    var intervalProperty = DeserializePropertyValueFromAttributeOrElement(refElement,"Interval");
                    if (intervalProperty != null)
                    {
                        timerTrigger.Interval = intervalProperty;
                    }                   
                    // NumberOfTicks
                    XAttribute numberOfTicksAttr = refElement.Attribute("NumberOfTicks");
                    if (numberOfTicksAttr != null)
                    {
                        // Int16.Parse throws on text that is not a number or is outside
                        // -32768..32767. The error propagates to the caller.
                        timerTrigger.NumberOfTicks = Int16.Parse(numberOfTicksAttr.Value);
                    }
                   

                    return timerTrigger;
                }
                else
                {
                    string sError = "[Deserializer.DeserializeTimerTrigger] " + refElement.Name + " item is not a TimerTrigger !";
                    this.ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                    throw new Exception(sError);
                }
            }
            else
            {
                this.ServicesLocator.WriteErrorEntry("[Deserializer.DeserializeTimerTrigger] can not deserialize a null reference !", IFWLogPriority.High);
                throw new Exception("[Deserializer.DeserializeTimerTrigger] can not deserialize a null reference !");
            }
        }
        #endregion

        #region Transition
        protected TransitionModel DeserializeTransition(XElement refElement)
        {
            // Transition kinds are matched by exact element name. Any other name is logged and
            // then throws.
            if (refElement.Name == "SlideTransition")
            {
                return DeserializeSlideTransition(refElement);
            }
            else if (refElement.Name == "CrossFadeTransition")
            {
                return DeserializeCrossFadeTransition(refElement);
            }
            else if (refElement.Name == "BlackFadeTransition")
            {
                return DeserializeBlackFadeTransition(refElement);
            }
            else if (refElement.Name == "ZoomInTransition")
            {
                return DeserializeZoomInTransition(refElement);
            }
            else if (refElement.Name == "ZoomOutTransition")
            {
                return DeserializeZoomOutTransition(refElement);
            }
            else if (refElement.Name == "WipeTransition")
            {
                return DeserializeWipeTransition(refElement);
            }
            else if (refElement.Name == "CircularTransition")
            {
                return DeserializeCircularTransition(refElement);
            }
            else
            {
                string sError = "[Deserializer.DeserializeTransition] " + refElement.Name + " item is not a valid transition !";
                this.ServicesLocator.WriteErrorEntry(sError, IFWLogPriority.High);
                throw new Exception(sError);
            }
        }

        protected void FullfillTransitionInfos(TransitionModel refTransitionModel, XElement refElement)
        {
            
            if (refElement != null)
            {
                XAttribute durationAttr = refElement.Attribute("Duration");
                if (durationAttr != null)
                {
                    // The Duration value is parsed as a TimeSpan using the invariant culture, so
                    // "00:00:01.5" is read as 1.5 seconds whatever the machine locale is. A plain
                    // "1000" would be read as 1000 days.
                    refTransitionModel.Duration = TimeSpan.Parse(durationAttr.Value, CultureInfo.InvariantCulture);
                }
            }
        }
        #endregion
    }
}
