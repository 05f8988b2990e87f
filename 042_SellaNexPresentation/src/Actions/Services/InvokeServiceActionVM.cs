/*
 * Builds the view model for an action that calls a named service, either on a local composite or
 * on a remote presentation, and runs that call. When a model is assigned, HandleModelChanged
 * rebuilds a synchronized collection over the model's Parameters. The collection's callbacks add
 * and remove parameter view models in ServiceParameters, and the method then copies Name and Type
 * into ServiceName and CompositePartType. Invoke takes the remote path when the model's Target is
 * a RemoteTargetReferenceModel and the local path otherwise. Both paths gather argument values
 * from ServiceParameters; when any value is an async result wrapper, the call waits until every
 * wrapper has a result, substitutes those results and then runs on the UI thread. Errors raised
 * while waiting for or performing the call are caught and logged through IFWLoggerHelper.
 */
#region Using Directives

using SellaNex.Assets.Attachments;
using SellaNex.Assets.Composites;
using SellaNex.SystemCore;
using SellaNex.Helpers;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Presentation.ViewModel.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;

// Asynchronous result
using SellaNex.Assets.ExternalAssets.Protocols;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Presentation.Parameters;

#endregion

namespace SellaNex.Presentation.Actions.Services
{
    public class InvokeServiceActionVM : AbstractActionVM
    {
        #region Constants


        /// <summary>
        /// Name of a set-property action, together with the position (0) and the name of the
        /// argument that carries the property name.
        /// </summary>
        internal const string ACTION_SETPROPERTY = "SetProperty";
        internal const int ACTION_SETPROPERTY_ARGUMENT_PROPERTYNAME_POSITION = 0;
        internal const string ACTION_SETPROPERTY_ARGUMENTNAME = "strPropertyName";       
                
        #endregion

        #region Field


        /// <summary>
        /// Mirrors the model's Parameters list into view models through
        /// CreateServiceParameterVMItem and FinalizeRemoveServiceParameterVM; it is replaced on
        /// every model change.
        /// </summary>
        protected IFWSynchronizedCollection<ServiceParameterModel, InvokeServiceActionParameterVM> m_refSyncServiceParametersCollection;
        /// <summary>
        /// Backing field for CompositePartType, filled from the model's Type by
        /// SynchronizeVMFromModel.
        /// </summary>
        protected IFWCompositePartTypes m_eCompositePartType;
        #endregion

        /// <summary>
        /// The base handling runs first, then the parameter collection is torn down for the old
        /// model and rebuilt for the new one. Name and Type are pulled last so the view model
        /// reflects the new model at once.
        /// </summary>
        protected override void HandleModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);

            // Because null doesn't impact the creation, a comparison is required to handle the deletion of the list here.
            // If null's impact the constructor, this can be done in the constructor
            if ((refOldValue != null) && (m_refSyncServiceParametersCollection != null))
            {
                // Disposing before dropping the reference releases the link to the old model, so
                // its parameter changes no longer create or remove view models here.
                m_refSyncServiceParametersCollection.Dispose();
                m_refSyncServiceParametersCollection = null;
            }
            if (refNewValue != null)
            {
                // The two callbacks keep ServiceParameters in step: each model entry yields a view
                // model that is added, and each removal takes its view model out again.
                m_refSyncServiceParametersCollection = new IFWSynchronizedCollection<ServiceParameterModel, InvokeServiceActionParameterVM>(
                    refNewValue,
                    "Parameters",
                    CreateServiceParameterVMItem,
                    FinalizeRemoveServiceParameterVM);
                SynchronizeVMFromModel("Type");
                SynchronizeVMFromModel("Name");
                // The switch in this class handles only Name and Type, so Target reaches only the
                // base implementation.
                SynchronizeVMFromModel("Target");
            }
        }

        #region Fields


        /// <summary>
        /// Starts empty so that ServiceName is never null before a model supplies a name.
        /// </summary>
        protected string m_strServiceName = "";
        /// <summary>
        /// Filled and emptied only through the synchronized collection's callbacks, not by direct
        /// assignment from the model.
        /// </summary>
        protected ObservableCollection<InvokeServiceActionParameterVM> m_eServiceParameters = new ObservableCollection<InvokeServiceActionParameterVM>();


        #endregion



        #region Constructor


        /// <summary>
        /// The model is handed to the base constructor; no extra setup is done here.
        /// </summary>
        public InvokeServiceActionVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, InvokeServiceModel refModel)
            : base(refServicesLocator, refAttachedObject, refModel)
        {
        }


        #endregion

        /// <summary>
        /// Factory callback for the synchronized collection. It wraps the model's parameter in a
        /// typed parameter view model, pairs it with the parameter name, and registers the result
        /// in ServiceParameters.
        /// </summary>
        protected InvokeServiceActionParameterVM CreateServiceParameterVMItem(ServiceParameterModel refServiceParameterModel)
        {
            AbstractParameterVM pParameter = ParameterHelper.CreateParameterVM(refServiceParameterModel.Parameter);
            if (pParameter == null)
            {
                // A parameter whose kind ParameterHelper cannot map aborts creation, so no
                // half-built entry reaches ServiceParameters.
                throw new Exception("InvokeServiceAction::CreateServiceParameterVMItem: the parameter viewmodel must be fulfilled !" + refServiceParameterModel);
            }

            InvokeServiceActionParameterVM pServiceParameterVM = new InvokeServiceActionParameterVM(
                refServiceParameterModel.ParamName,
                pParameter);
            ServiceParameters.Add(pServiceParameterVM);

            // Takes a reference on the new view model; FinalizeRemoveServiceParameterVM releases
            // it with the matching RemoveReference(null).
            pServiceParameterVM.AddReference(null);
            return pServiceParameterVM;
        }

        /// <summary>
        /// Removal callback: it drops the entry from ServiceParameters if it is still there and
        /// always releases the reference taken at creation.
        /// </summary>
        protected void FinalizeRemoveServiceParameterVM(InvokeServiceActionParameterVM refServiceParameterVM)
        {
            if (ServiceParameters.Contains(refServiceParameterVM))
            {
                ServiceParameters.Remove(refServiceParameterVM);
            }
            // Runs even when the item was already gone from the list, so every created view model
            // gets its reference released once.
            refServiceParameterVM.RemoveReference(null);
        }

        /// <summary>
        /// Base synchronization runs first; the local switch then updates only the properties this
        /// class owns.
        /// </summary>
        public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            base.SynchronizeVMFromModel(strModelPropertyNameToSynchronize);

            var pModel = Model as InvokeServiceModel;
            if (pModel == null)
            {
                // Without an InvokeServiceModel there is nothing specific to copy, so only the
                // base handling takes effect.
                return;
            }

            switch (strModelPropertyNameToSynchronize)
            {
                case "Name":
                    // The setter raises ServiceName change only when the text really differs.
                    ServiceName = pModel.Name;
                    break;

                case "Type":

                    IFWCompositePartTypes eType;
                    // The model's Type is converted by its string form, so a member maps to the
                    // IFWCompositePartTypes member of the same name. When no such member exists,
                    // CompositePartType keeps its previous value.
                    if (Enum.TryParse(pModel.Type.ToString(), out eType))
                    {
                        CompositePartType = eType;
                    }
                    break;
            }
        }


        ///////////////////////////////////////////////////////////////////////
        #region Properties


        public string ServiceName
        {
            get
            {
                // Holds the service or action name used as the method name locally and as the
                // action name remotely.
                return m_strServiceName;
            }

            set
            {
                // Change notification fires only for a different value, so re-syncing the same
                // name stays silent.
                if (m_strServiceName != value)
                {
                    m_strServiceName = value;
                    NotifyPropertyChanged("ServiceName");
                }
            }
        }

        public IFWCompositePartTypes CompositePartType
        {
            get
            {
                // Passed to the local lookup helper to choose which part of the composite provides
                // the service.
                return m_eCompositePartType;
            }

            set
            {
                // Same guard as ServiceName: there is no notification when the enum value is
                // unchanged.
                if (m_eCompositePartType != value)
                {
                    m_eCompositePartType = value;
                    NotifyPropertyChanged("CompositePartType");
                }
            }
        }

        public ObservableCollection<InvokeServiceActionParameterVM> ServiceParameters
        {
            get
            {
                // Both invoke paths and both collection callbacks read the list through this
                // property, so a replaced collection is used from then on.
                return m_eServiceParameters;
            }

            set
            {
                if (m_eServiceParameters != value)
                {
                    // Replacing the collection notifies the view; the old instance is not cleared.
                    m_eServiceParameters = value;
                    NotifyPropertyChanged("ServiceParameters");
                }
            }
        }


        #endregion // Properties
        ///////////////////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////////////////
        #region Constructors


        public InvokeServiceActionVM()
        {
        }


        #endregion
        ///////////////////////////////////////////////////////////////////////

        public override void Invoke(IActionArguments refArguments)
        {
            // A model whose Target is a RemoteTargetReferenceModel goes remote; a missing model or
            // any other target goes through the local path.
            var pModel = Model as InvokeServiceModel;
            if ((pModel != null) && (pModel.Target != null)
                && (pModel.Target is RemoteTargetReferenceModel))
            {
                InvokeRemoteAction(refArguments);
            }
            else
            {
                InvokeLocalAction(refArguments);
            }
        }

        /// <summary>
        /// Resolves a target object and a callable for ServiceName on the attached composite,
        /// builds the named argument dictionary, and then invokes either at once or after the async
        /// arguments complete.
        /// </summary>
        protected void InvokeLocalAction(IActionArguments refArguments)
        {
            var pLocalProvider = InvokeServiceActionHelper.GetLibraryItemAndMethodToCall(
                ServiceName,
                Model as InvokeServiceModel,
                AttachedObject as IIFWComposite,
                CompositePartType,
                ServicesLocator,
                true);

            // Item1 is the object to call on and Item2 the callable; if either is missing, the
            // action cannot run and only a log entry is written.
            if (pLocalProvider.Item1 != null && pLocalProvider.Item2 != null)
            {
                // A null dictionary means the parameters could not be turned into arguments for
                // the callable, which is handled in the else branch.
                var dicArguments = InvokeServiceActionHelper.PrepareParametersArray(ServiceParameters, refArguments, pLocalProvider.Item2, AttachedObject as IIFWComposite, ServicesLocator, true);
                if(dicArguments != null)
                {
                    // Argument values that are async wrappers decide the path: one or more of them
                    // means deferring the call.
                    var pParameters = dicArguments.Values.OfType<IFWAbstractExternalAsyncResultWrapper>().ToList();

                    //async
                    if (pParameters.Count > 0)
                    {
                        try
                        {
                            var pAsyncParameters =  pParameters;
                            // When all async results are retrieved, then 
                            IFWAbstractExternalAsyncResultWrapper.AfterAll(pAsyncParameters, results =>
                            {
                                // Replace asynchrone arguments by results
                                foreach (IFWExternalAsyncResult r in results)
                                {
                                    //Find the key associate to the valute we want to change
                                    var argument = dicArguments.FirstOrDefault(pair => { return pair.Value == r.OrigineWrapper; });
                                    // Writing by key replaces the wrapper in place, so the
                                    // callable receives the final values under the same argument
                                    // names.
                                    dicArguments[argument.Key] = r.Value;
                                }
                                // Invoke action on ui thread
                                this.InvokeOnUIThread(() =>
                                {
                                    // This catch covers only the deferred call, so a failing
                                    // action is logged with the async wording and does not escape
                                    // the dispatcher delegate.
                                    try
                                    {
                                        pLocalProvider.Item2.Invoke(pLocalProvider.Item1, dicArguments);
                                    }
                                    catch (Exception ex)
                                    {
                                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
                                            "InvokeServiceActionVM.Invoke : An error has occured when performing the action with async parameters "
                                            + "'" + ServiceName + "' on the target " + "'" + pLocalProvider.Item1 + "': " + ex, IFWLogPriority.High);
                                    }
                                }, DispatcherPriority.Normal);
                            });
                        }
                        catch (Exception ex)
                        {
                            // Catches exceptions raised while AfterAll runs in this call, for
                            // example while registering the wait on the wrappers.
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "InvokeServiceActionVM.Invoke : An error has occured when waiting for async parameters of the action "
                                + "'" + ServiceName + "' on the target " + "'" + pLocalProvider.Item1 + "': " + ex, IFWLogPriority.High);
                        }
                    }

                    //sync
                    else
                    {
                        try
                        {
                            // No async arguments: the callable runs immediately on the calling
                            // thread with the prepared dictionary.
                            pLocalProvider.Item2.Invoke(pLocalProvider.Item1, dicArguments);
                        }
                        catch (Exception ex)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
                                "InvokeServiceActionVM.Invoke : An error has occured when performing the action " + "'" + ServiceName + "' on the target "
                                + "'" + pLocalProvider.Item1 + "': " + ex, IFWLogPriority.High);
                        }
                    }
                }
                else
                {
                    // Parameter preparation failed, so the action is skipped rather than called
                    // with incomplete arguments.
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
                                "InvokeServiceActionVM.Invoke : An error has occured when parsing parameters. " + "'" + ServiceName + "' cannot be invoked.", IFWLogPriority.High);                        
                    return;
                }                
            }
            else
            {
                // Reached when the helper found no target object or no callable for ServiceName.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator,"InvokeServiceActionVM.Invoke: Can not call action '" + ServiceName + "'", IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Sends the action to another presentation through IPlayerRemoteControlService, addressing
        /// it by device name, presentation name and, for assets, the remote composite name, with
        /// all arguments converted to strings.
        /// </summary>
        protected void InvokeRemoteAction(IActionArguments refArguments)
        {
            // Without the remote control service nothing can be sent, so only the error at the end
            // is logged.
            if (ServicesLocator != null && ServicesLocator.HasService<IPlayerRemoteControlService>())
            {
                var pModel = Model as InvokeServiceModel;
                if ((pModel != null) && (pModel.Target != null)
                    && (pModel.Target is RemoteTargetReferenceModel))
                {
                    var pRemoteTargetModel = pModel.Target as RemoteTargetReferenceModel;
                    // A reference without a resolved remote composite ends the method without a
                    // call or a log entry.
                    RemoteCompositeModel pRemoteCompositeModel = pRemoteTargetModel.Target;
                    if (pRemoteCompositeModel != null)
                    {
                        var pPlayerRemoteControlService = ServicesLocator.Resolve<IPlayerRemoteControlService>();
                        // Host and presentation names stay empty when the remote composite has no
                        // RemotePresentation or no targeting.
                        string strHostName = string.Empty;
                        string strPresentationName = string.Empty;
                        string strActionName = ServiceName;
                        Dictionary<string, object> dicArguments = new Dictionary<string, object>();

                        // get hostname and presentation name
                        if (pRemoteCompositeModel.RemotePresentation != null)
                        {
                            var pRemoteTargeting = pRemoteCompositeModel.RemotePresentation.RemotePresentationTargeting;
                            if (pRemoteTargeting != null)
                            {
                                if (pRemoteTargeting is RemotePresentationStrictTargetingModel)
                                {
                                    var pStrictTargeting = pRemoteTargeting as RemotePresentationStrictTargetingModel;
                                    strHostName = pStrictTargeting.DeviceName;
                                    strPresentationName = pStrictTargeting.PresentationName;
                                }
                                else
                                {
                                    // Only strict targeting provides a fixed device and
                                    // presentation name. Any other targeting model throws here,
                                    // outside the try blocks, so the exception reaches the caller
                                    // of Invoke.
                                    throw new Exception("InvokeServiceActionVM.InvokeRemoteAction: a RemotePresentationTargetingModel must be a strict targeting model !");
                                }
                            }
                        }

                        // compute arguments as string
                        if (ServiceParameters != null)
                        {
                            // Arguments are evaluated in list order with no parameter info. Two
                            // parameters with the same ParameterName make Dictionary.Add throw.
                            foreach (var pervmParameter in ServiceParameters)
                            {
                                string strArgName = pervmParameter.ParameterName;
                                object objValue = null;
                                if (pervmParameter.Parameter != null)
                                {
                                    // A parameter view model without a Parameter contributes a
                                    // null value, which the string conversion later leaves out.
                                    objValue = pervmParameter.Parameter.GetRuntimeArgumentValue(null, AttachedObject as IIFWComposite, refArguments);
                                }
                                dicArguments.Add(strArgName, objValue);
                            }
                        }

                        //Async result
                        var pParameters = dicArguments.Values.OfType<IFWAbstractExternalAsyncResultWrapper>().ToList();

                        //async
                        if (pParameters.Count > 0)
                        {
                            // The try covers AfterAll itself; the deferred send has its own catch
                            // inside the UI-thread delegate.
                            try
                            {
                                // Execute action on remote presentation when all async results are retrieved
                                IFWAbstractExternalAsyncResultWrapper.AfterAll(pParameters, results =>
                                {
                                    // Replace asynchrone arguments by results
                                    Dictionary<string, string> dicStrArguments = new Dictionary<string, string>();
                                    // Builds the string arguments. Null values are left out, and
                                    // each wrapper is replaced by the ToString of its matching
                                    // result. For example, {"x": 3, "y": W, "z": null} with W
                                    // resolving to "on" gives {"x": "3", "y": "on"}.
                                    foreach (var argument in dicArguments)
                                    {
                                        if (argument.Value != null)
                                        {
                                            if (argument.Value is IFWAbstractExternalAsyncResultWrapper)
                                            {
                                                //Find the key associate to the valute we want to change
                                                var r = results.FirstOrDefault(x => x.OrigineWrapper == argument.Value);
                                                // A wrapper without a matching result, or whose
                                                // result Value is null, produces no entry, so that
                                                // argument is not sent.
                                                if (r != null && r.Value != null)
                                                {
                                                    dicStrArguments[argument.Key] = r.Value.ToString();
                                                }
                                            }
                                            else
                                            {
                                                dicStrArguments[argument.Key] = argument.Value.ToString();
                                            }
                                        }
                                    }

                                    // Invoke action on ui thread
                                    this.InvokeOnUIThread(() =>
                                    {
                                        try
                                        {
                                            // This loop runs after the async substitution over the
                                            // original values, so wrappers are skipped to keep
                                            // their resolved results.
                                            foreach (KeyValuePair<string, object> pArg in dicArguments)
                                            {
                                                if (pArg.Value!=null && !(pArg.Value is IFWAbstractExternalAsyncResultWrapper))
                                                {
                                                    dicStrArguments[pArg.Key] = pArg.Value.ToString();
                                                }
                                            }

                                            // Executing action for asset or space
                                            if (pRemoteCompositeModel is RemoteSpaceModel)
                                            {
                                                pPlayerRemoteControlService.CurrentSpaceExecuteAction(strHostName, strPresentationName, strActionName, dicStrArguments);
                                            }
                                            else
                                            {
                                                var strAssetName = pRemoteCompositeModel.Name;
                                                pPlayerRemoteControlService.CurrentSpaceExecuteAssetOrCollectionAction(
                                                    strHostName, strPresentationName, strAssetName, strActionName, dicStrArguments);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // The log names the target as "host.presentation" so
                                            // failures can be matched to the remote device.
                                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
                                                "InvokeServiceActionVM.InvokeRemoteAction : An error has occured when performing the action with async parameters "
                                                + "'" + strActionName + "' on a remote target "
                                                + "'" + strHostName + "."
                                                + strPresentationName + "': " + ex, IFWLogPriority.High);
                                        }
                                    }, DispatcherPriority.Normal);
                                });
                            }
                            catch (Exception ex)
                            {
                                // Catches exceptions raised while AfterAll runs in this call,
                                // before any remote send.
                                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "InvokeServiceActionVM.InvokeRemoteAction : An error has occured when waiting async parameters for the action "
                                    + "'" + strActionName + "' on a remote target "
                                    + "'" + strHostName + "."
                                    + strPresentationName + "': " + ex, IFWLogPriority.High);
                            }

                        }

                        //sync
                        else
                        {
                            try
                            {
                                // Every non-null value is sent as its ToString text; null values
                                // are omitted rather than sent as empty strings.
                                Dictionary<string, string> dicStrArguments = new Dictionary<string, string>();
                                foreach (KeyValuePair<string, object> pArg in dicArguments)
                                {
                                    if (pArg.Value != null)
                                    {
                                        dicStrArguments[pArg.Key] = pArg.Value.ToString();
                                        
                                    }
                                }

                                // Executing action for asset or space
                                if (pRemoteCompositeModel is RemoteSpaceModel)
                                {
                                    // Same space versus asset choice as in the async branch, but
                                    // the call runs on the calling thread.
                                    pPlayerRemoteControlService.CurrentSpaceExecuteAction(strHostName, strPresentationName, strActionName, dicStrArguments);
                                }
                                else
                                {
                                    var strAssetName = pRemoteCompositeModel.Name;
                                    pPlayerRemoteControlService.CurrentSpaceExecuteAssetOrCollectionAction(
                                        strHostName, strPresentationName, strAssetName, strActionName, dicStrArguments);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure of the remote send is logged; the exception is not
                                // passed on to the caller.
                                IFWLoggerHelper.WriteErrorEntry(ServicesLocator,
                                    "InvokeServiceActionVM.InvokeRemoteAction : An error has occured when performing the action "
                                    + "'" + strActionName + "' on a remote target "
                                    + "'" + strHostName + "."
                                    + strPresentationName + "': " + ex, IFWLogPriority.High);
                            }
                        }
                    }
                }
            }
            else
            {
                // This branch covers both a null ServicesLocator and one that lacks
                // IPlayerRemoteControlService.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "InvokeServiceActionVM.InvokeRemoteAction: the ServicesLocator is null or IPlayerRemoteControlService service does'nt exist", IFWLogPriority.High);
            }
        }
    }
}
