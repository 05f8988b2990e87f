/*
 * Forwards an action to another presentation through the player's remote control service. The
 * model's target and inner action are synced into Target and into an inner action view model of
 * the matching type, built afresh from the model's action on each sync. Invoke reads that inner
 * action and turns it into one remote call: navigation passes the target name, the transition's
 * class name, its duration text and its extra properties, while launching an application, exiting,
 * flipping and calling a URL pass their own values. The target name comes from
 * GetTargetNameForService, and an exception during the call is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using SellaNex.Assets.Attachments;
using SellaNex.ServicesLocator;

using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Actions.Navigation;
using SellaNex.Presentation.Transitions.ScreenTransitions;
using SellaNex.Presentation.ViewModel.Services;
using SellaNex.Presentation.Transitions.ScreenTransitions.Interfaces;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.Actions
{
    /// <summary>
    /// Actions on others presentations.
    /// </summary>
    public class RemoteActionVM : AbstractActionVM
    {
        /// <summary>
        /// Remote presentation this action addresses; its targeting model decides the name string
        /// sent to the remote control service.
        /// </summary>
        protected RemotePresentationModel m_strTarget;
        /// <summary>
        /// Inner action describing what the remote presentation should do; Invoke only reads its
        /// type and values and never invokes it directly.
        /// </summary>
        protected AbstractActionVM m_refAction;

        #region C# Events

        /// <summary>
        /// Occurs when [model changed]. Update the view model properties which depends on model properties
        /// </summary>
        protected override void HandleModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);

            // The target is synced before the action; with a null new model neither is touched.
            if (refNewValue != null)
            {
                SynchronizeVMFromModel("Target");
                SynchronizeVMFromModel("Action");
            }
        }

        #endregion C# Events

        #region IRemoteActionVM Members

        [IFWExposableProperty(EIFWExposedPropertyType.Editable)]
        [Category("Common Properties")]
        public RemotePresentationModel Target
        {
            get { return m_strTarget; }
            set
            {
                if (m_strTarget != value)
                {
                    m_strTarget = value;
                    NotifyPropertyChanged("Target");
                }
            }
        }

        [IFWExposableProperty(EIFWExposedPropertyType.Editable)]
        [Category("Common Properties")]
        public AbstractActionVM Action
        {
            get { return m_refAction; }
            set
            {
                AbstractActionVM refOldValue = m_refAction;

                if (m_refAction != value)
                {
                    m_refAction = value;
                    HandleActionChanged(refOldValue, m_refAction);
                    NotifyPropertyChanged("Action");
                }
            }
        }

        protected void HandleActionChanged(AbstractActionVM refOldValue, AbstractActionVM refNewValue)
        {
        }

        [Obsolete("Use new ctor with this parameters RemoteActionVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, RemoteActionModel refModel)")]
        public RemoteActionVM() { }

        public RemoteActionVM(ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, RemoteActionModel refModel)
            :base(refServicesLocator, refAttachedObject, refModel)
        {
        }

        public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            base.SynchronizeVMFromModel(strModelPropertyNameToSynchronize);

            RemoteActionModel remoteAction = Model as RemoteActionModel;
            AbstractActionVM newAction = null;

            // Without a RemoteActionModel nothing below is synced.
            if (remoteAction == null)
            {
                return;
            }

            switch (strModelPropertyNameToSynchronize)
            {
                case "Target":
                    // A null target in the model returns early and keeps the Target set before.
                    if (remoteAction.Target == null)
                    {
                        return;
                    }

                    Target = remoteAction.Target;
                    break;

                case "Action":
                    if (remoteAction.Action != null)
                    {
                        ActionModel action = remoteAction.Action;

                        // Each recognised action model gets a new view model of the matching type
                        // that shares this action's services locator and attached object; eight
                        // model types are recognised and the first match wins.
                        if (action is NavigateModel)
                        {
                            newAction = new NavigateActionVM(ServicesLocator, AttachedObject, action as NavigateModel);
                        }
                        else if (action is InvokeServiceModel)
                        {
                            newAction = new Services.InvokeServiceActionVM(ServicesLocator, AttachedObject, action as InvokeServiceModel);
                        }
                        else if (action is ChangeLanguageModel)
                        {
                            newAction = new ChangeLanguageActionVM(ServicesLocator, AttachedObject, action as ChangeLanguageModel);
                        }
                        else if (action is CreateAssetModel)
                        {
                            newAction = new CreateAssetActionVM(ServicesLocator, AttachedObject, action as CreateAssetModel);
                        }
                        else if (action is LaunchApplicationModel)
                        {
                            newAction = new LaunchApplicationActionVM(ServicesLocator, AttachedObject, action as LaunchApplicationModel);
                        }
                        else if (action is ExitModel)
                        {
                            newAction = new ExitActionVM(ServicesLocator, AttachedObject, action as ExitModel);
                        }
                        else if (action is FlipPresentationModel)
                        {
                            newAction = new FlipPresentationActionVM(ServicesLocator, AttachedObject, action as FlipPresentationModel);
                        }
                        else if (action is CallUrlActionModel)
                        {
                            newAction = new CallUrlActionVM(ServicesLocator, AttachedObject, action as CallUrlActionModel);
                        }

                        // An action model of any other type leaves the current Action as it was,
                        // while a null action model clears it.
                        if (newAction != null)
                        {
                            Action = newAction;
                        }
                    }
                    else
                    {
                        Action = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Invokes the command with arguments
        /// </summary>
        public override void Invoke(IActionArguments refArguments)
        {
            // With no services locator, or no remote control service as checked below, Invoke
            // returns quietly: nothing is sent and nothing is thrown.
            if (ServicesLocator == null)
            {
                return;
            }

            // remote control service doesn't exist so wait for it. Don't throw exception because action service must invoke all actions even if one breaks
            if (!ServicesLocator.HasService<IPlayerRemoteControlService>())
            {
                return;
            }

            // remote control service exist
            try
            {
                IPlayerRemoteControlService remoteControlService = ServicesLocator.Resolve<IPlayerRemoteControlService>();

                // Navigation sends the transition as three values: its concrete class name, such
                // as "SlideScreenTransition", its Duration as text, and the property dictionary
                // from GetTransitionProperties. With no transition these are "", "" and an empty
                // dictionary.
                if (Action is NavigateActionVM)
                {
                    // to change the presentation transition
                    NavigateActionVM navigationAction = Action as NavigateActionVM;
                    Dictionary<String, String> dicoPresentationTransitionInformations = GetTransitionProperties(navigationAction.ScreenTransition);
                    String strTransitionName = navigationAction.ScreenTransition != null ? navigationAction.ScreenTransition.GetType().Name : "";
                    String strTransitionDuration = navigationAction.ScreenTransition != null ? navigationAction.ScreenTransition.Duration.ToString() : "";

                    // Normal navigation is the only kind that passes a screen name, and it takes
                    // RemoteTargetScreenName rather than TargetScreenName; the other four types
                    // send only the target and the transition. A NavigationType value not listed
                    // here sends nothing.
                    switch (navigationAction.Type)
                    {
                        case NavigationType.Normal:
                            // A null ScreenTransition is sent as an empty transition name and
                            // duration.
                            remoteControlService.GotoSpace(GetTargetNameForService(),
                                                           navigationAction.RemoteTargetScreenName,
                                                           strTransitionName,
                                                           strTransitionDuration,
                                                           dicoPresentationTransitionInformations);
                            break;

                        case NavigationType.Backward:
                            remoteControlService.GoBackward(GetTargetNameForService(),
                                                            strTransitionName,
                                                            strTransitionDuration,
                                                            dicoPresentationTransitionInformations);
                            break;

                        case NavigationType.Forward:
                            remoteControlService.GoForward(GetTargetNameForService(),
                                                           strTransitionName,
                                                           strTransitionDuration,
                                                           dicoPresentationTransitionInformations);
                            break;

                        case NavigationType.Next:
                            remoteControlService.GoToNext(GetTargetNameForService(),
                                                          strTransitionName,
                                                          strTransitionDuration,
                                                          dicoPresentationTransitionInformations);
                            break;

                        case NavigationType.Previous:
                            remoteControlService.GoToPrevious(GetTargetNameForService(),
                                                              strTransitionName,
                                                              strTransitionDuration,
                                                              dicoPresentationTransitionInformations);
                            break;
                    }
                }
                else if (!(Action is Services.InvokeServiceActionVM) && !(Action is ChangeLanguageActionVM) && !(Action is CreateAssetActionVM))
                {
                    if (Action is LaunchApplicationActionVM)
                    {
                        LaunchApplicationActionVM lauchApplicationAction = Action as LaunchApplicationActionVM;
                        remoteControlService.RunApplication(GetTargetNameForService(), lauchApplicationAction.ApplicationUri, lauchApplicationAction.Parameters);
                    }
                    else if (Action is ExitActionVM)
                    {
                        remoteControlService.Exit(GetTargetNameForService());
                    }
                    else if (Action is FlipPresentationActionVM)
                    {
                        FlipPresentationActionVM flipPresentationAction = Action as FlipPresentationActionVM;
                        // The flip duration is sent as its ToString text.
                        remoteControlService.Rotate(GetTargetNameForService(), flipPresentationAction.Duration.ToString());
                    }
                    else if (Action is CallUrlActionVM)
                    {
                        CallUrlActionVM callUrlAction = Action as CallUrlActionVM;
                        remoteControlService.RunCallUrl(GetTargetNameForService(), callUrlAction.Url);
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception from resolving the service or from a remote call is logged at high
                // priority instead of propagating to the caller.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error while executing remote action.", ex, IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Builds name-to-text pairs from the transition's public instance properties, skipping
        /// those named Duration or Model since the duration travels separately. A null property
        /// value is left out, and a null transition yields an empty dictionary.
        /// </summary>
        protected Dictionary<String, String> GetTransitionProperties(AbstractScreenTransition transition)
        {
            Dictionary<String, String> dicoPresentationTransitionInformations = new Dictionary<string, string>();

            if (transition != null)
            {
                Type transitionType = transition.GetType();

                // DeclaredOnly keeps just the properties declared by the concrete transition
                // class, so inherited properties are not sent.
                foreach (PropertyInfo pi in transitionType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance))
                {
                    if (pi.Name != "Duration" && pi.Name != "Model")
                    {
                        object propertyValue = pi.GetValue(transition, null);

                        if (propertyValue != null)
                        {
                            if (propertyValue is double)
                            {
                                // Doubles use the invariant culture, so 0.5 is sent as "0.5"
                                // whatever the current culture; other values use their own
                                // ToString.
                                dicoPresentationTransitionInformations.Add(pi.Name, ((double)propertyValue).ToString(System.Globalization.CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                dicoPresentationTransitionInformations.Add(pi.Name, propertyValue.ToString());
                            }
                        }
                    }
                }
            }

            return dicoPresentationTransitionInformations;
        }

        /// <summary>
        /// Builds the name the remote control service uses to find the target. Ambiguous targeting
        /// sends its single presentation-or-device name, with null sent as "". Strict targeting
        /// joins device and presentation with a slash: device "Lobby" and presentation "Main" give
        /// "Lobby/Main", a null device gives "Main" and a null presentation gives "Lobby/". A null
        /// Target, or targeting of another type, gives "".
        /// </summary>
        protected String GetTargetNameForService()
        {
            if (Target != null)
            {
                if (Target.RemotePresentationTargeting is RemotePresentationAmbiguousTargetingModel)
                {
                    // first search a device named this way and if not found find a player named this way
                    if ((Target.RemotePresentationTargeting as RemotePresentationAmbiguousTargetingModel).PresentationOrDeviceName == null)
                    {
                        return "";
                    }
                    return (Target.RemotePresentationTargeting as RemotePresentationAmbiguousTargetingModel).PresentationOrDeviceName;
                }
                else if (Target.RemotePresentationTargeting is RemotePresentationStrictTargetingModel)
                {
                    // create the path in the tree to find the related presentation
                    String strDevice = (Target.RemotePresentationTargeting as RemotePresentationStrictTargetingModel).DeviceName;
                    String strPresentation = (Target.RemotePresentationTargeting as RemotePresentationStrictTargetingModel).PresentationName;

                    return (strDevice != null ? strDevice + "/" : "") + (strPresentation != null ? strPresentation : "");
                }
            }
            return "";
        }

        /// <summary>
        /// Disposes the content.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion IRemoteActionVM Members
    }
}
