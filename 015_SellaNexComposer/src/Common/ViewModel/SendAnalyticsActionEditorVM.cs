/*
 * Keeps three lists of an analytics-sending action in step: the action model's parameters, the
 * argument definitions of the current design action, and the argument editors shown to the user.
 * Model parameters other than "EventName" flow through AnalyticsDesignParameters, which adds one
 * definition per parameter to DesignAction.Definition.Arguments. The design action's analytics
 * arguments then flow through CustomParameterEditors into AllEditors, which also holds editors not
 * yet backed by a model parameter. Editor events come back through OnParameterNameChanged and
 * OnParameterRemoved, which validate names and add, rename or remove model parameters inside undo
 * recordings. Accepted names are stored in user settings and in a "ParamName" composer extension,
 * and offered to editors through AvailableParamNames.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using TreeViewModel = SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Helpers;
using SellaNex.Composer.Utilities;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.ComposerExtensions;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// A SendAnalyticsActionEditorVM instance represents the editor for a send analytics action.
    /// The primitive EnterpriseAnalytics.SendAnalytics already has the EventName in the xml, so we don't need to parse the first
    /// parameter (position is not guaranteed) anymore.
    /// </summary>
    public class SendAnalyticsActionEditorVM : MethodActionEditorVM, IActionEditor
    {
        #region Properties

        #region CustomParameterEditors property

        /// <summary>
        /// Backing field for the synchronized collection that maps the design action's analytics
        /// arguments to editors; replaced whenever the design action changes.
        /// </summary>
        protected IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor> m_refCustomParameterEditors = null;

        [TreeViewModel.Attributes.IFWRegisterChildrenCollection]
        public IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor> CustomParameterEditors
        {
            get { return m_refCustomParameterEditors; }
            // Setter order is store, rewire through the Handle method, raise PropertyChanged, then
            // raise the typed event with old and new values.
            set
            {
                IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor> refOldValue = m_refCustomParameterEditors;

                // Reference equality means assigning the same instance again does nothing: no
                // rewiring and no events.
                if (object.ReferenceEquals(m_refCustomParameterEditors, value) == false)
                {
                    m_refCustomParameterEditors = value;
                    // Rewiring runs before both notifications, so any listener reacting to them
                    // already finds the new collection hooked and the old one released.
                    HandleCustomParameterEditorsChanged(refOldValue, m_refCustomParameterEditors);

                    base.NotifyPropertyChanged("CustomParameterEditors");

                    RaiseCustomParameterEditorsChanged(refOldValue, m_refCustomParameterEditors);
                }
            }
        }

        /// <summary>
        /// Explicit delegate field so the add and remove accessors below can update the invocation
        /// list without a lock.
        /// </summary>
        private IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor>> m_evtCustomParameterEditorsChanged;
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor>> CustomParameterEditorsChanged
        {
            add
            {
                // Lock-free subscribe: read the current list, build a combined list, and publish
                // it only if the field still holds what was read.
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor>> handler = this.m_evtCustomParameterEditorsChanged;
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor>> previousHandler;
                do
                {
                    previousHandler = handler;
                    IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor>> combineHandler =
                        (IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor>>)Delegate.Combine(previousHandler, value);
                    // CompareExchange returns the field's value before the attempted swap; if it
                    // is not previousHandler, another thread changed the list in between and the
                    // loop retries with that fresher value.
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_evtCustomParameterEditorsChanged, combineHandler, previousHandler);
                } while (handler != previousHandler);
            }
            remove
            {
                // Same compare-and-swap loop as add, using Delegate.Remove; removing a handler
                // that is not subscribed leaves the list unchanged.
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor>> handler = this.m_evtCustomParameterEditorsChanged;
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor>> previousHandler;
                do
                {
                    previousHandler = handler;
                    IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor>> removeDelegate =
                        (IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor>>)Delegate.Remove(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_evtCustomParameterEditorsChanged, removeDelegate, previousHandler);
                } while (handler != previousHandler);
            }
        }

        /// <summary>
        /// Raised only after the field is already updated, so a handler reading
        /// CustomParameterEditors sees refNewValue.
        /// </summary>
        protected void RaiseCustomParameterEditorsChanged(IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor> refOldValue, IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor> refNewValue)
        {
            if (m_evtCustomParameterEditorsChanged != null)
            {
                m_evtCustomParameterEditorsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region AnalyticsDesignParameters property

        /// <summary>
        /// Backing field for the synchronized collection that maps the action model's "Parameters"
        /// to argument definitions; rebuilt in HandleActionModelChanged.
        /// </summary>
        protected IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM> m_refAnalyticsDesignParameters = null;

        public IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM> AnalyticsDesignParameters
        {
            get { return m_refAnalyticsDesignParameters; }
            // Same store, rewire, notify, raise order as CustomParameterEditors; the Handle method
            // for this property does nothing.
            set
            {
                IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM> refOldValue = m_refAnalyticsDesignParameters;

                if (object.ReferenceEquals(m_refAnalyticsDesignParameters, value) == false)
                {
                    m_refAnalyticsDesignParameters = value;
                    HandleAnalyticsDesignParametersChanged(refOldValue, m_refAnalyticsDesignParameters);

                    base.NotifyPropertyChanged("AnalyticsDesignParameters");

                    RaiseAnalyticsDesignParametersChanged(refOldValue, m_refAnalyticsDesignParameters);
                }
            }
        }

        /// <summary>
        /// Delegate field for AnalyticsDesignParametersChanged, updated with the same
        /// compare-and-swap loop as the other events.
        /// </summary>
        private IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM>> m_evtAnalyticsDesignParametersChanged;
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM>> AnalyticsDesignParametersChanged
        {
            add
            {
                // Retries until no concurrent add or remove has replaced the list between the read
                // and the swap.
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM>> handler = this.m_evtAnalyticsDesignParametersChanged;
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM>> previousHandler;
                do
                {
                    previousHandler = handler;
                    IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM>> combineHandler =
                        (IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM>>)Delegate.Combine(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_evtAnalyticsDesignParametersChanged, combineHandler, previousHandler);
                } while (handler != previousHandler);
            }
            remove
            {
                // Mirror of the add accessor using Delegate.Remove.
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM>> handler = this.m_evtAnalyticsDesignParametersChanged;
                IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM>> previousHandler;
                do
                {
                    previousHandler = handler;
                    IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM>> removeDelegate =
                        (IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM>>)Delegate.Remove(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_evtAnalyticsDesignParametersChanged, removeDelegate, previousHandler);
                } while (handler != previousHandler);
            }
        }

        /// <summary>
        /// Passes the old and new collection references to subscribers.
        /// </summary>
        protected void RaiseAnalyticsDesignParametersChanged(IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM> refOldValue, IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM> refNewValue)
        {
            if (m_evtAnalyticsDesignParametersChanged != null)
            {
                m_evtAnalyticsDesignParametersChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region AvailableParamNames property
        /// <summary>
        /// Shared name list handed to every editor at construction; names added here also reach
        /// settings and the composer extension through OnPramNameItemAdded unless the suppression
        /// flags are set.
        /// </summary>
        protected IFWObservableCollection<string> m_refAvailableParamNames = null;

        public IFWObservableCollection<string> AvailableParamNames
        {
            get { return m_refAvailableParamNames; }
            set
            {
                // Rewiring moves the ItemAdded subscription from the old name list to the new one.
                IFWObservableCollection<string> refOldValue = m_refAvailableParamNames;

                if (object.ReferenceEquals(m_refAvailableParamNames, value) == false)
                {
                    m_refAvailableParamNames = value;
                    HandleAvailableParamNamesChanged(refOldValue, m_refAvailableParamNames);

                    base.NotifyPropertyChanged("AvailableParamNames");

                    RaiseAvailableParamNamesChanged(refOldValue, m_refAvailableParamNames);
                }

            }
        }

        /// <summary>
        /// Delegate field for AvailableParamNamesChanged, maintained with the same compare-and-swap
        /// loop.
        /// </summary>
        private IFWPropertyChangedEventHandler<IFWObservableCollection<string>> m_evtAvailableParamNamesChanged;
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<string>> AvailableParamNamesChanged
        {
            add
            {
                // Lock-free add; retries while another thread changes the list concurrently.
                IFWPropertyChangedEventHandler<IFWObservableCollection<string>> handler = this.m_evtAvailableParamNamesChanged;
                IFWPropertyChangedEventHandler<IFWObservableCollection<string>> previousHandler;
                do
                {
                    previousHandler = handler;
                    IFWPropertyChangedEventHandler<IFWObservableCollection<string>> combineHandler =
                        (IFWPropertyChangedEventHandler<IFWObservableCollection<string>>)Delegate.Combine(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_evtAvailableParamNamesChanged, combineHandler, previousHandler);
                } while (handler != previousHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<IFWObservableCollection<string>> handler = this.m_evtAvailableParamNamesChanged;
                IFWPropertyChangedEventHandler<IFWObservableCollection<string>> previousHandler;
                do
                {
                    previousHandler = handler;
                    IFWPropertyChangedEventHandler<IFWObservableCollection<string>> removeDelegate =
                        (IFWPropertyChangedEventHandler<IFWObservableCollection<string>>)Delegate.Remove(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_evtAvailableParamNamesChanged, removeDelegate, previousHandler);
                } while (handler != previousHandler);
            }
        }

        /// <summary>
        /// Subscribers receive both the replaced and the new name list.
        /// </summary>
        protected void RaiseAvailableParamNamesChanged(IFWObservableCollection<string> refOldValue, IFWObservableCollection<string> refNewValue)
        {
            if (m_evtAvailableParamNamesChanged != null)
            {
                m_evtAvailableParamNamesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<string>>(refOldValue, refNewValue));
            }
        }

        #endregion  

        #region AllEditors property

        /// <summary>
        /// Every editor on screen: those mirrored from CustomParameterEditors plus editors created
        /// here that have no model parameter yet, such as a new blank one or one holding a rejected
        /// name. Its order sets the "Parameter N" titles.
        /// </summary>
        protected IFWObservableCollection<EnterpriseAnalyticsArgumentEditor> m_refAllEditors = null;

        public IFWObservableCollection<EnterpriseAnalyticsArgumentEditor> AllEditors
        {
            get { return m_refAllEditors; }
            set
            {
                // Setting this rewires ItemAdded/ItemRemoved, which hand each added editor the
                // binding client and view type and renumber titles.
                IFWObservableCollection<EnterpriseAnalyticsArgumentEditor> refOldValue = m_refAllEditors;

                if (object.ReferenceEquals(m_refAllEditors, value) == false)
                {
                    m_refAllEditors = value;
                    HandleAllEditorsChanged(refOldValue, m_refAllEditors);

                    base.NotifyPropertyChanged("AllEditors");

                    RaiseAllEditorsChanged(refOldValue, m_refAllEditors);
                }
            }
        }

        /// <summary>
        /// Delegate field for AllEditorsChanged, maintained with the same compare-and-swap loop.
        /// </summary>
        private IFWPropertyChangedEventHandler<IFWObservableCollection<EnterpriseAnalyticsArgumentEditor>> m_evtAllEditorsChanged;
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<EnterpriseAnalyticsArgumentEditor>> AllEditorsChanged
        {
            add
            {
                // Lock-free add; the loop ends once the swap succeeds against an unchanged field.
                IFWPropertyChangedEventHandler<IFWObservableCollection<EnterpriseAnalyticsArgumentEditor>> handler = this.m_evtAllEditorsChanged;
                IFWPropertyChangedEventHandler<IFWObservableCollection<EnterpriseAnalyticsArgumentEditor>> previousHandler;
                do
                {
                    previousHandler = handler;
                    IFWPropertyChangedEventHandler<IFWObservableCollection<EnterpriseAnalyticsArgumentEditor>> combineHandler =
                        (IFWPropertyChangedEventHandler<IFWObservableCollection<EnterpriseAnalyticsArgumentEditor>>)Delegate.Combine(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_evtAllEditorsChanged, combineHandler, previousHandler);
                } while (handler != previousHandler);
            }
            remove
            {
                // Mirror of the add accessor using Delegate.Remove.
                IFWPropertyChangedEventHandler<IFWObservableCollection<EnterpriseAnalyticsArgumentEditor>> handler = this.m_evtAllEditorsChanged;
                IFWPropertyChangedEventHandler<IFWObservableCollection<EnterpriseAnalyticsArgumentEditor>> previousHandler;
                do
                {
                    previousHandler = handler;
                    IFWPropertyChangedEventHandler<IFWObservableCollection<EnterpriseAnalyticsArgumentEditor>> removeDelegate =
                        (IFWPropertyChangedEventHandler<IFWObservableCollection<EnterpriseAnalyticsArgumentEditor>>)Delegate.Remove(previousHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_evtAllEditorsChanged, removeDelegate, previousHandler);
                } while (handler != previousHandler);
            }
        }

        /// <summary>
        /// Subscribers get the old and new editor collections after the field and its event wiring
        /// have changed.
        /// </summary>
        protected void RaiseAllEditorsChanged(IFWObservableCollection<EnterpriseAnalyticsArgumentEditor> refOldValue, IFWObservableCollection<EnterpriseAnalyticsArgumentEditor> refNewValue)
        {
            if (m_evtAllEditorsChanged != null)
            {
                m_evtAllEditorsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<EnterpriseAnalyticsArgumentEditor>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region AddCustomParameter property


        /// <summary>
        /// Gets DelegateCommand that adds new custom parameter.
        /// </summary>
        public IFWDelegateCommand AddCustomParameter { get; protected set; }

        #endregion

        #endregion

        #region Attributs

        /// <summary>
        /// Design action that was current before the last change; RemoveArgument falls back to it
        /// when a definition being finalized is no longer in the current design action.
        /// </summary>
        DesignActionVM m_refPreviousDesignAction = null;

        /// <summary>
        /// Position in AllEditors where the next editor coming from CustomParameterEditors is
        /// inserted; -1 means append. Set only just before AddParameter when a blank or failed
        /// editor is replaced, and reset to -1 after one use.
        /// </summary>
        int m_nPendingIndex = -1;

        /// <summary>
        /// Names rejected as reserved. AttachNameToParameter lowercases the candidate before
        /// looking it up, so every entry here must be lowercase to match.
        /// </summary>
        string[] EXCLUDED_PARAMETERS_LIST = { "eventname", "userid", "creatorid", "licenseid", "devicename", "application", "applicationversion", "os", "osversion", "timestamp", "timezoneoffset", "experiencename"
                                                , "scenename", "sessionid", "playertags", "_id", "__v", "timestamputc", "timestamplocaltime", "alreadysenton", "credentialkey", "sentonallexternalconnector", "sendonexternalconnectors", "internaldateutc", "properties"
                                                , "record", "tobedeleted", "__id__for__delete__hotrecord__", "time", "distinct_id", "constructor", "hasownproperty", "isprototypeof", "propertyisenumerable", "tolocalestring", "tostring", "valueof", "__definegetter__", "__definesetter__", "__lookupgetter__", "__lookupsetter__", "__proto__" };

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor creates the name list early because editors built later receive this
        /// same instance.
        /// </summary>
        public SendAnalyticsActionEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // The command's availability depends on the HasError state of the editors in
            // AllEditors.
            AddCustomParameter = new IFWDelegateCommand(ExecuteAddCustomParameterCommand, CanExecuteAddCustomParameterCommand);
            // Going through the setter hooks OnPramNameItemAdded onto this list from the start.
            AvailableParamNames = new IFWObservableCollection<string>();
        }
        #endregion

        #region Private methods

        #region Command methods

        /// <summary>
        /// Handles custom parameter creation.
        /// </summary>
        /// <param name="obj"></param>
        protected void ExecuteAddCustomParameterCommand(object obj)
        {
            // Adds a blank editor at the end of AllEditors with no model parameter behind it; a
            // model parameter is created only once the user gives it a valid name.
            CreateEmptyParameterEditor();
        }

        /// <summary>
        /// Disables adding while any editor is in error, so a blank or rejected editor must be
        /// fixed or removed first. Example: after one click the new blank editor has HasError true,
        /// so this returns false until it gets a valid name.
        /// </summary>
        protected bool CanExecuteAddCustomParameterCommand(object obj)
        {
            if (AllEditors != null)
            {
                if (AllEditors.Any(item => item.HasError))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Velocity design VM <-> Presentation VM synchronization

        /// <summary>
        /// Rebuilds the parameter-to-definition mapping whenever the action model is replaced.
        /// </summary>
        protected override void HandleActionModelChanged(InvokeServiceModel refOldValue, InvokeServiceModel refNewValue)
        {
            // Disposing the old synchronized collection before dropping it releases its tie to the
            // old model; definitions it created are removed through FinalizeDesignParameter.
            if (refOldValue != null)
            {
                if (AnalyticsDesignParameters != null)
                {
                    AnalyticsDesignParameters.Dispose();

                    AnalyticsDesignParameters = null;
                }
            }
            if (refNewValue != null)
            {
                // Mirrors the new model's "Parameters": EvaluateDesignParameterCreation filters,
                // CreateDesignParameter builds and registers a definition, FinalizeDesignParameter
                // removes it again.
                AnalyticsDesignParameters = new IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM>(refNewValue, "Parameters", EvaluateDesignParameterCreation, CreateDesignParameter, FinalizeDesignParameter);
            }
        }

        /// <summary>
        /// Determines if a parameter should be mapped as action argument definition.
        /// </summary>
        /// <param name="refCandidate"></param>
        /// <returns></returns>
        protected bool EvaluateDesignParameterCreation(ServiceParameterModel refCandidate)
        {
            // "EventName" is compared case-sensitively and excluded. The Definition.Arguments
            // checks are required because CreateDesignParameter adds to that list without checking
            // it.
            return refCandidate != null && refCandidate.ParamName != "EventName" && (this.DesignAction != null) && (this.DesignAction.Definition != null) && (this.DesignAction.Definition.Arguments != null);
        }

        /// <summary>
        /// Creates and returns a parameter.
        /// </summary>
        /// <param name="refSource"></param>
        /// <returns></returns>
        protected DesignSendAnalyticsActionArgumentDefinitionVM CreateDesignParameter(ServiceParameterModel refSource)
        {
            // The definition takes its name from the model parameter, so a definition and its
            // parameter share a name.
            DesignSendAnalyticsActionArgumentDefinitionVM refDesignDefintion = new DesignSendAnalyticsActionArgumentDefinitionVM(ServicesLocator, refSource.ParamName);
            // Registering the definition on the design action is what links a model parameter to
            // the design side; RemoveArgument undoes this.
            DesignAction.Definition.Arguments.Add(refDesignDefintion);

            return refDesignDefintion;
        }

        /// <summary>
        /// Finalizes the parameter definition removal.
        /// </summary>
        /// <param name="refItem"></param>
        protected void FinalizeDesignParameter(DesignSendAnalyticsActionArgumentDefinitionVM refItem)
        {
            // Called by AnalyticsDesignParameters when a model parameter leaves the collection or
            // the collection is disposed.
            RemoveArgument(refItem);
        }

        /// <summary>
        /// Removes the definition from whichever design action still holds it, current first, then
        /// previous; if neither holds it nothing happens.
        /// </summary>
        private void RemoveArgument(DesignSendAnalyticsActionArgumentDefinitionVM refItem)
        {
            if ((DesignAction != null) && (DesignAction.Definition != null) && (DesignAction.Definition.Arguments != null) && (DesignAction.Definition.Arguments.Contains(refItem)))
            {
                DesignAction.Definition.Arguments.Remove(refItem);

            }
            // It is not present in the current DesignAction but might be present in the Previous one.
            // It happens when when the connector is change, a new screenplay is loaded or a new action is used.
            // In that case the reference of the current DesignAction is changed in favor of a new one.
            else if ((m_refPreviousDesignAction != null) && (m_refPreviousDesignAction.Definition != null) && (m_refPreviousDesignAction.Definition.Arguments != null) && (m_refPreviousDesignAction.Definition.Arguments.Contains(refItem)))
            {
                m_refPreviousDesignAction.Definition.Arguments.Remove(refItem);
            }
        }

        #endregion

        #region Velocity design VM <-> Editor VM synchronization

        /// <summary>
        /// Handles changes in the current <see cref="DesignActionVM"/>.
        /// </summary>
        /// <param name="refOldValue">The previous <see cref="DesignActionVM"/>.</param>
        /// <param name="refNewValue">The modififed <see cref="DesignActionVM"/>.</param>
        protected override void HandleDesignActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            // The base handler runs first, then the old design action is remembered so later
            // definition removals can still find it.
            base.HandleDesignActionChanged(refOldValue, refNewValue);
            m_refPreviousDesignAction = refOldValue;

            if (refOldValue != null)
            {
                if (CustomParameterEditors != null)
                {
                    // Disposing and nulling through the setter releases editor references and
                    // unhooks ItemAdded/ItemRemoved in HandleCustomParameterEditorsChanged.
                    CustomParameterEditors.Dispose();

                    CustomParameterEditors = null;
                }

                if (AllEditors != null)
                {
                    // Detaches every editor, including blank or failed ones that exist only in
                    // AllEditors, from the binding client before the list is dropped.
                    foreach (EnterpriseAnalyticsArgumentEditor editor in AllEditors)
                    {
                        editor.BindingServiceClient = null;
                    }

                    // Clearing before nulling empties the list; setting it to null then unhooks
                    // its item events.
                    AllEditors.Clear();
                    AllEditors = null;
                }
            }

            if (refNewValue != null)
            {
                // AllEditors must exist before CustomParameterEditors is set, because that setter
                // renumbers titles from AllEditors and later item additions are inserted into it.
                AllEditors = new IFWObservableCollection<EnterpriseAnalyticsArgumentEditor>();
                // Only arguments that pass EvaluateCustomParameterEditorCreation, i.e.
                // DesignSendAnalyticsActionArgumentVM, get editors here.
                CustomParameterEditors = new IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor>(refNewValue, "Arguments", EvaluateCustomParameterEditorCreation, CreateCustomParameterEditor, FinalizeCustomParameterEditor);
                // Editors built while the collection was constructed existed before the setter
                // hooked ItemAdded, so this loop does by hand what
                // OnCustomParameterEditorsItemAdded does for later ones: subscribe to their events
                // and add them to AllEditors.
                foreach (EnterpriseAnalyticsArgumentEditor editor in CustomParameterEditors)
                {
                    editor.ParameterRemoved += OnParameterRemoved;
                    editor.ParameterNameChanged += OnParameterNameChanged;
                    AllEditors.Add(editor);
                }

                // Walks AllEditors so every editor in it gets the current binding client and view
                // type.
                foreach (EnterpriseAnalyticsArgumentEditor editor in AllEditors)
                {
                    editor.BindingServiceClient = BindingServiceClient;
                    editor.ViewType = ViewType;
                }
                // Loads names from settings and the composer extension into AvailableParamNames;
                // this runs for each new design action.
                InitializeAvailableParamNames();
            }
        }

        /// <summary>
        /// Keeps the send analytics arguments out of the generic argument editors.
        /// </summary>
        /// <param name="refCandidate"></param>
        /// <returns></returns>
        protected override bool EvaluateEditorCreation(DesignActionArgumentVM refCandidate)
        {
            // Analytics arguments are left out of the base class's generic editors;
            // EvaluateCustomParameterEditorCreation claims exactly these arguments instead.
            if (refCandidate is DesignSendAnalyticsActionArgumentVM)
                return false;

            return base.EvaluateEditorCreation(refCandidate);
        }

        /// <summary>
        /// Determines if a DesignActionArgumentVM should be mapped as as parameter view.
        /// </summary>
        /// <param name="refCandidate"></param>
        /// <returns></returns>
        protected bool EvaluateCustomParameterEditorCreation(DesignActionArgumentVM refCandidate)
        {
            // Exact complement of EvaluateEditorCreation, so each argument gets one editor, either
            // generic or analytics.
            if (refCandidate is DesignSendAnalyticsActionArgumentVM)
                return true;

            return false;
        }

        /// <summary>
        /// Creates the ParameterEditor instance associated to the design action argument.
        /// </summary>
        /// <param name="refSource"></param>
        /// <returns></returns>
        protected EnterpriseAnalyticsArgumentEditor CreateCustomParameterEditor(DesignActionArgumentVM refSource)
        {
            // An argument without a definition yields an editor with a null name;
            // OnCustomParameterEditorsItemAdded then marks it as in error.
            string strParamName = (refSource.Definition != null) ? refSource.Definition.Name : null;

            // Every editor shares the same AvailableParamNames instance and the current binding
            // client.
            return new EnterpriseAnalyticsArgumentEditor(ServicesLocator, refSource, BindingServiceClient, AvailableParamNames, strParamName);
        }

        /// <summary>
        /// Finalizes the design action argument and parameter editor association removal.
        /// </summary>
        /// <param name="refItem"></param>
        protected void FinalizeCustomParameterEditor(EnterpriseAnalyticsArgumentEditor refItem)
        {
        }

        /// <summary>
        /// Create an empty parameterEditor
        /// </summary>
        private EnterpriseAnalyticsArgumentEditor CreateEmptyParameterEditor(string strParamName = null, int nIndex = -1)
        {
            // A new definition and argument are built around the editor but the definition is not
            // added to DesignAction.Definition.Arguments, so this editor lives only in AllEditors
            // until a model parameter exists.
            DesignSendAnalyticsActionArgumentDefinitionVM refDesignDefintion = new DesignSendAnalyticsActionArgumentDefinitionVM(ServicesLocator, strParamName);
            EnterpriseAnalyticsArgumentEditor refParameterEditor = new EnterpriseAnalyticsArgumentEditor(ServicesLocator, new DesignSendAnalyticsActionArgumentVM(ServicesLocator, DesignAction, refDesignDefintion), BindingServiceClient, AvailableParamNames, strParamName);
            // A blank editor starts in error, which disables the add command and tells
            // OnParameterRemoved and AttachNameToParameter that no model parameter backs it.
            if (string.IsNullOrEmpty(strParamName))
            {
                refParameterEditor.HasError = true;
            }

            // Subscribed here because this editor never passes through
            // OnCustomParameterEditorsItemAdded.
            refParameterEditor.ParameterRemoved += OnParameterRemoved;
            refParameterEditor.ParameterNameChanged += OnParameterNameChanged;

            // nIndex -1 appends; a given index is used when a renamed editor is replaced in place
            // so it keeps its visual position.
            if (nIndex == -1)
            {
                AllEditors.Add(refParameterEditor);
            }
            else
            {
                AllEditors.Insert(nIndex, refParameterEditor);
            }
            return refParameterEditor;
        }

        /// <summary>
        /// Add a new Parameter in the ActionModel
        /// </summary>
        /// <param name="strParamName"></param>
        private void AddParameter(string strParamName, int nIndex = -1)
        {
            // The model change happens inside one undo recording so it can be undone as a single
            // step.
            UndoHelper.TryStartActionRecording(ServicesLocator, "Add new Analytics parameter");

            // A new parameter starts with an explicit empty-string value.
            ServiceParameterModel refParamModel = new ServiceParameterModel() { ParamName = strParamName, Parameter = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "" } } };
            if (nIndex == -1)
            {
                ActionModel.Parameters.Add(refParamModel);
            }
            else
            {
                ActionModel.Parameters.Insert(nIndex, refParamModel);
            }

            UndoHelper.TryStopActionRecording(ServicesLocator);
        }

        /// <summary>
        /// Obsolete ParametersProperty has been removed from the ActionModel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnParameterRemoved(object sender, IFWGenericEventArgs<string> e)
        {
            //If the editor has been removed
            if (sender is EnterpriseAnalyticsArgumentEditor)
            {
                (sender as EnterpriseAnalyticsArgumentEditor).ParameterRemoved -= OnParameterRemoved;
                (sender as EnterpriseAnalyticsArgumentEditor).ParameterNameChanged -= OnParameterNameChanged;
                // Removing from AllEditors triggers OnAllEditorsItemRemoved, which clears the
                // binding client and renumbers titles.
                AllEditors.Remove(sender as EnterpriseAnalyticsArgumentEditor);
                // An editor in error has no model parameter behind it, so there is nothing more to
                // remove.
                if ((sender as EnterpriseAnalyticsArgumentEditor).HasError)
                {
                    return;
                }
            }
            //We remove the parameterModel linked to the ParameterEditor
            if (!string.IsNullOrEmpty(e.Param) && (ActionModel != null))
            {
                // Case-insensitive and only the first match: removing an editor named "Score"
                // deletes a model parameter named "score". Senders that are not editors still
                // reach this step.
                ServiceParameterModel refParamModel = ActionModel.Parameters.Where(item => e.Param.Equals(item.ParamName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                if (refParamModel != null)
                {
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Remove an analytics parameter");
                    ActionModel.Parameters.Remove(refParamModel);
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
            }
        }


        /// <summary>
        /// Handle the rename of a Parameter and check if its name is valid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnParameterNameChanged(object sender, IFWPropertyChangedEventArgs<string> e)
        {
            // Both the sender and the action model are needed because every path below reads
            // ActionModel.Parameters.
            EnterpriseAnalyticsArgumentEditor refParamEditor = sender as EnterpriseAnalyticsArgumentEditor;
            if (refParamEditor != null && (ActionModel != null))
            {
                // A real rename is possible only when there was an old name and the editor was
                // valid; a blank or failed editor has no model parameter to rename.
                if (!string.IsNullOrEmpty(e.OldValue) && !refParamEditor.HasError)
                {
                    //If we need to rename the ParameterModel and ParameterEditor
                    ServiceParameterModel refParamModel = ActionModel.Parameters.Where(item => e.OldValue.Equals(item.ParamName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    // If no model parameter carries the old name, the editor is treated like a new
                    // one and a parameter is created instead.
                    if (refParamModel != null)
                    {
                        UndoHelper.TryStartActionRecording(ServicesLocator, "Rename an analytics parameter");

                        // Passing the existing parameter lets AttachNameToParameter rename it in
                        // place and ignore it in the duplicate check.
                        AttachNameToParameter(refParamEditor, e.NewValue, true, refParamModel);

                        UndoHelper.TryStopActionRecording(ServicesLocator);
                    }
                    else
                    {
                        // Old name not found in the model: the new name is validated and, if
                        // valid, added as a new parameter.
                        AttachNameToParameter(refParamEditor, e.NewValue);
                    }
                }
                else
                {
                    // Blank or failed editor: the new name is validated and, if valid, added as a
                    // new parameter.
                    AttachNameToParameter(refParamEditor, e.NewValue);
                }

                // Only names accepted by AttachNameToParameter, judged by this editor's HasError,
                // are remembered below.
                if (!string.IsNullOrEmpty(e.NewValue) && !refParamEditor.HasError)
                {
                    if (!AvailableParamNames.Contains(e.NewValue, StringComparer.InvariantCultureIgnoreCase))
                    {
                        // The flags stop OnPramNameItemAdded from writing the name while it is
                        // added, because the two calls below write it explicitly; names already in
                        // the list still reach them.
                        bIgnoreParamNameFromUserSettings = true;
                        bIgnoreParamNameFromXPExtensions = true;
                        AvailableParamNames.Add(e.NewValue);
                        bIgnoreParamNameFromUserSettings = false;
                        bIgnoreParamNameFromXPExtensions = false;
                    }
                    // Both helpers skip names they already hold, comparing case-insensitively.
                    AddParamNameToUserSettings(e.NewValue);
                    AddComposerExtensionForParamName(e.NewValue);
                }
            }
        }

        /// <summary>
        /// Attach a name to a parameterEditor
        /// </summary>
        /// <param name="refEditor"></param>
        /// <param name="bIsParameterCreated"></param>
        /// <param name="strNewName"></param>
        private void AttachNameToParameter(EnterpriseAnalyticsArgumentEditor refEditor, string strNewName, bool bIsParameterCreated = false, ServiceParameterModel refExistingParameter = null)
        {
            // Position for a replacement editor; stays -1 unless a rename is rejected.
            int nIndex = -1;
            // Cleared so an index from an earlier call cannot leak into this one; it is set again
            // only right before AddParameter.
            m_nPendingIndex = -1;
            if (!string.IsNullOrWhiteSpace(strNewName))
            {
                // The parameter being renamed is excluded so a case-only rename such as "score" to
                // "Score" is not reported as a duplicate of itself.
                ServiceParameterModel refParamModel = ActionModel.Parameters.Where(item => item != refExistingParameter && strNewName.Equals(item.ParamName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                // Reserved-name match is case-insensitive: "TimeStamp" lowercases to "timestamp"
                // and is rejected.
                bool bInExclusionList = EXCLUDED_PARAMETERS_LIST.Contains(strNewName.ToLowerInvariant());
                // Character check used for the "letters, digits, spaces, underscores or hyphens"
                // error below.
                bool bNormalizeByteName = IFWStringHelper.IsLanguageAlphaNumericSequence(strNewName, true, true, true, false);
                // First() is reached only for a name that is not blank, so there is always a
                // character to test.
                bool bIsStartWithDigit = Char.IsDigit(strNewName.First());
                // True when the name has more than 32 characters. A 32-character name passes and
                // a 33-character name fails.
                bool bIsLongerThan32Chars = (strNewName.Count() > 32);

                // Acceptance needs all five checks to pass; if any fails, the else branch picks
                // one message in the order reserved, characters, leading digit, length, duplicate.
                if (refParamModel == null && !bInExclusionList
                    && (bNormalizeByteName && !bIsStartWithDigit && !bIsLongerThan32Chars))
                {
                    // True only when called for an existing model parameter from
                    // OnParameterNameChanged.
                    if (bIsParameterCreated && refExistingParameter != null) // Parameter is renamed

                    {
                        if (DesignAction != null && DesignAction.Definition != null
                            && DesignAction.Definition.Arguments != null && !string.IsNullOrEmpty(refExistingParameter.ParamName))
                        {
                            // The matching definition is found by exact, case-sensitive comparison
                            // with the parameter's current name, then renamed to keep the two
                            // names equal.
                            DesignActionArgumentDefinitionVM refDesignDefintion = DesignAction.Definition.Arguments
                                .Where(definition => definition.Name == refExistingParameter.ParamName)
                                .FirstOrDefault();
                            if (refDesignDefintion != null)
                            {
                                refDesignDefintion.Name = strNewName;
                            }
                        }

                        // The model parameter is renamed in place, so its value and position in
                        // Parameters are kept.
                        refExistingParameter.ParamName = strNewName;
                    }
                    else // ParameterModel has not been created
                    {
                        // A blank or failed editor records its slot so the editor created from the
                        // new model parameter takes that position.
                        if (AllEditors.Contains(refEditor) && refEditor.HasError)
                        {
                            // Example: AllEditors is [A, B, C] with B blank at index 1; the
                            // pending index becomes 1, the new editor D is inserted there as [A,
                            // D, B, C], and removing B below leaves [A, D, C].
                            m_nPendingIndex = AllEditors.IndexOf(refEditor);
                            AddParameter(strNewName);
                        }
                        else
                        {
                            // Not a pending slot: if the synchronized collections produce an
                            // editor for the new parameter, it is appended at the end.
                            AddParameter(strNewName);
                        }

                        // The temporary editor is dropped because the new model parameter gets its
                        // own editor through CustomParameterEditors.
                        AllEditors.Remove(refEditor);
                    }
                    // Clearing the error is what lets OnParameterNameChanged store the name and
                    // re-enables the add command.
                    refEditor.HasError = false;
                    refEditor.ErrorMessage = null;
                }
                else
                {
                    // A rejected rename of a real parameter: the bad name moves to a new editor
                    // and the model parameter is deleted.
                    if (bIsParameterCreated && refExistingParameter != null) // Parameter is renamed
                    {
                        nIndex = AllEditors.Contains(refEditor) ? AllEditors.IndexOf(refEditor) : -1;
                        // The replacement is inserted at the old editor's index, which pushes the
                        // old editor one slot down; refEditor now points at the replacement, so
                        // the error is set on it.
                        refEditor = CreateEmptyParameterEditor(strNewName, nIndex);
                        // Deleting the model parameter means the rejected name never reaches the
                        // saved model.
                        ActionModel.Parameters.Remove(refExistingParameter);
                    }
                    // The editor keeps its invalid name and stays in error, which also disables
                    // the add command.
                    refEditor.HasError = true;
                    // Only the first failing check in this order is reported, even when several
                    // fail: a reserved name that is also too long gets the reserved message.
                    if (bInExclusionList)
                    {
                        refEditor.ErrorMessage = "This is a reserved parameter name.";
                    }
                    else if (!bNormalizeByteName)
                    {
                        refEditor.ErrorMessage = "A parameter name can only contain letters, digits, spaces, underscores or hyphens.";
                    }
                    else if (bIsStartWithDigit)
                    {
                        refEditor.ErrorMessage = "A parameter name can't start with a digit character.";
                    }
                    else if (bIsLongerThan32Chars)
                    {
                        refEditor.ErrorMessage = "A parameter name can't be longer than 32 characters.";
                    }
                    else
                    {
                        refEditor.ErrorMessage = "A parameter with this name already exists.";
                    }
                }
            }
            else
            {
                // An empty or whitespace rename of a real parameter is handled like a rejected
                // rename: new error editor in place, model parameter deleted.
                if (bIsParameterCreated && refExistingParameter != null) //The parameter name is renamed
                {
                    nIndex = AllEditors.Contains(refEditor) ? AllEditors.IndexOf(refEditor) : -1;
                    refEditor = CreateEmptyParameterEditor(strNewName, nIndex);
                    ActionModel.Parameters.Remove(refExistingParameter);
                }
                // Blank names fail before any other check, since the other checks need at least
                // one character.
                refEditor.HasError = true;
                refEditor.ErrorMessage = "The parameter name is empty.";
            }
        }

        /// <summary>
        /// Keeps every editor, including those only in AllEditors, on the same binding client as
        /// this editor.
        /// </summary>
        protected override void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            base.HandleBindingServiceClientChanged(refOldValue, refNewValue);
            if (AllEditors != null)
            {
                foreach (EnterpriseAnalyticsArgumentEditor editor in AllEditors)
                {
                    // Editors added later get the current value through OnAllEditorsItemAdded
                    // instead.
                    editor.BindingServiceClient = refNewValue;
                }
            }
        }

        /// <summary>
        /// Propagates the view type to every editor; editors added later get it through
        /// OnAllEditorsItemAdded.
        /// </summary>
        protected override void HandleViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            base.HandleViewTypeChanged(refOldValue, refNewValue);
            if (AllEditors != null)
            {
                foreach (EnterpriseAnalyticsArgumentEditor editor in AllEditors)
                {
                    editor.ViewType = refNewValue;
                }
            }
        }

        /// <summary>
        /// Moves item-event subscriptions and the "SAAE_PE" references from the old synchronized
        /// collection to the new one, then renumbers titles.
        /// </summary>
        protected virtual void HandleCustomParameterEditorsChanged(IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor> refOldValue, IFWSynchronizedCollection<DesignActionArgumentVM, EnterpriseAnalyticsArgumentEditor> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnCustomParameterEditorsItemAdded;
                refOldValue.ItemRemoved -= OnCustomParameterEditorsItemRemoved;
                foreach (EnterpriseAnalyticsArgumentEditor editor in refOldValue)
                {
                    // Each AddReference made while an editor was in the collection is matched by a
                    // RemoveReference with the same key.
                    editor.RemoveReference("SAAE_PE");
                }
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnCustomParameterEditorsItemAdded;
                refNewValue.ItemRemoved += OnCustomParameterEditorsItemRemoved;
                foreach (EnterpriseAnalyticsArgumentEditor editor in refNewValue)
                {
                    // Covers editors already present when the collection was assigned; editors
                    // added later take their reference in OnCustomParameterEditorsItemAdded.
                    editor.AddReference("SAAE_PE");
                }
            }

            // Titles depend on AllEditors order; this returns early when AllEditors is null.
            UpdateCustomParameterEditorsTitles();
        }

        /// <summary>
        /// Moves ItemAdded/ItemRemoved subscriptions from the old editor list to the new one.
        /// </summary>
        protected virtual void HandleAllEditorsChanged(IFWObservableCollection<EnterpriseAnalyticsArgumentEditor> refOldValue, IFWObservableCollection<EnterpriseAnalyticsArgumentEditor> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnAllEditorsItemAdded;
                refOldValue.ItemRemoved -= OnAllEditorsItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnAllEditorsItemAdded;
                refNewValue.ItemRemoved += OnAllEditorsItemRemoved;
            }

            // Renumbering here titles any editors already in the new list.
            UpdateCustomParameterEditorsTitles();
        }

        /// <summary>
        /// No extra work is attached to replacing the parameter-to-definition collection.
        /// </summary>
        protected virtual void HandleAnalyticsDesignParametersChanged(IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM> refOldValue, IFWSynchronizedCollection<ServiceParameterModel, DesignSendAnalyticsActionArgumentDefinitionVM> refNewValue)
        {
        }

        /// <summary>
        /// Runs for arguments added after the collection was assigned, such as one created by
        /// AddParameter; editors present at assignment are handled in HandleDesignActionChanged.
        /// </summary>
        protected void OnCustomParameterEditorsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as EnterpriseAnalyticsArgumentEditor).AddReference("SAAE_PE");
            // An editor whose argument has no usable name starts in error, like a blank one.
            if (string.IsNullOrWhiteSpace((e.Param as EnterpriseAnalyticsArgumentEditor).ParameterName))
            {
                (e.Param as EnterpriseAnalyticsArgumentEditor).HasError = true;
            }
            else
            {
                string strParamName = (e.Param as EnterpriseAnalyticsArgumentEditor).ParameterName;
                // Flags suppress OnPramNameItemAdded during the Add; the explicit calls below then
                // write the name to settings and the extension even if it was already listed.
                if (!AvailableParamNames.Contains(strParamName, StringComparer.InvariantCultureIgnoreCase))
                {
                    bIgnoreParamNameFromUserSettings = true;
                    bIgnoreParamNameFromXPExtensions = true;
                    AvailableParamNames.Add(strParamName);
                    bIgnoreParamNameFromUserSettings = false;
                    bIgnoreParamNameFromXPExtensions = false;
                }
                AddParamNameToUserSettings(strParamName);
                AddComposerExtensionForParamName(strParamName);
            }
            (e.Param as EnterpriseAnalyticsArgumentEditor).ParameterRemoved += OnParameterRemoved;
            (e.Param as EnterpriseAnalyticsArgumentEditor).ParameterNameChanged += OnParameterNameChanged;
            // Uses the slot reserved by AttachNameToParameter so the editor replaces the blank one
            // in place; otherwise it is appended.
            if (m_nPendingIndex == -1)
            {
                AllEditors.Add(e.Param as EnterpriseAnalyticsArgumentEditor);
            }
            else
            {
                AllEditors.Insert(m_nPendingIndex, e.Param as EnterpriseAnalyticsArgumentEditor);
            }
            // Reset after one use so only the editor for the parameter just added is placed at the
            // reserved slot.
            m_nPendingIndex = -1;
        }

        /// <summary>
        /// Undoes everything OnCustomParameterEditorsItemAdded set up: reference, event
        /// subscriptions and list membership.
        /// </summary>
        protected void OnCustomParameterEditorsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as EnterpriseAnalyticsArgumentEditor).RemoveReference("SAAE_PE");
            (e.Param as EnterpriseAnalyticsArgumentEditor).ParameterRemoved -= OnParameterRemoved;
            (e.Param as EnterpriseAnalyticsArgumentEditor).ParameterNameChanged -= OnParameterNameChanged;
            // Removal from AllEditors triggers OnAllEditorsItemRemoved, which clears the binding
            // client and renumbers titles.
            AllEditors.Remove(e.Param as EnterpriseAnalyticsArgumentEditor);
        }

        /// <summary>
        /// Any editor entering AllEditors, from either source, gets the current binding client and
        /// view type.
        /// </summary>
        protected void OnAllEditorsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as EnterpriseAnalyticsArgumentEditor).BindingServiceClient = BindingServiceClient;
            (e.Param as EnterpriseAnalyticsArgumentEditor).ViewType = ViewType;
            // Example: adding a third editor titles it "Parameter 3".
            UpdateCustomParameterEditorsTitles();
        }

        /// <summary>
        /// Editors leaving the list are detached from the binding client before titles are
        /// renumbered.
        /// </summary>
        protected void OnAllEditorsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as EnterpriseAnalyticsArgumentEditor).BindingServiceClient = null;
            UpdateCustomParameterEditorsTitles();
        }

        /// <summary>
        /// While set, names added to AvailableParamNames are not written to user settings or to the
        /// composer extension respectively; each is cleared right after its guarded additions.
        /// </summary>
        bool bIgnoreParamNameFromUserSettings = false;
        bool bIgnoreParamNameFromXPExtensions = false;

        /// <summary>
        /// Only ItemAdded is tracked; removing a name from the list does not touch settings or
        /// extensions.
        /// </summary>
        protected void HandleAvailableParamNamesChanged(IFWObservableCollection<string> refOldValue, IFWObservableCollection<string> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnPramNameItemAdded;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnPramNameItemAdded;
            }

        }

        /// <summary>
        /// Writes each newly listed name to settings and to the composer extension unless the
        /// matching suppression flag is set.
        /// </summary>
        protected void OnPramNameItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            if (e.Param is string)
            {
                // Checked independently of the extension flag, so a name can be written to only
                // one of the two stores.
                if (!bIgnoreParamNameFromUserSettings)
                {
                    AddParamNameToUserSettings(e.Param.ToString());
                }
                if (!bIgnoreParamNameFromXPExtensions)
                {
                    AddComposerExtensionForParamName(e.Param.ToString());
                }
            }

        }

        /// <summary>
        /// Fills AvailableParamNames from two stores, skipping case-insensitive duplicates. Names
        /// from settings write nowhere; names found only in the extension are also written to
        /// settings.
        /// </summary>
        private void InitializeAvailableParamNames()
        {
            //First we get the paramName from the settings
            bIgnoreParamNameFromUserSettings = true;
            bIgnoreParamNameFromXPExtensions = true;
            // A missing settings collection is created empty, so nothing is read from settings on
            // that run.
            if (Properties.Settings.Default.AnalyticsParameters == null)
            {
                Properties.Settings.Default.AnalyticsParameters = new System.Collections.Specialized.StringCollection();
            }
            else
            {
                foreach (string strParamName in Properties.Settings.Default.AnalyticsParameters)
                {
                    if (!AvailableParamNames.Contains(strParamName, StringComparer.InvariantCultureIgnoreCase))
                    {
                        AvailableParamNames.Add(strParamName);
                    }
                }
            }
            // Cleared before the extension loop so names found only in the extension are written
            // to settings through OnPramNameItemAdded, while the still-set extension flag stops
            // them being written back to the extension.
            bIgnoreParamNameFromUserSettings = false;

            // Then we get the paramName from the XP extensions
            if (ServicesLocator != null && ServicesLocator.HasService<IPresentationService>()
                && ServicesLocator.Resolve<IPresentationService>().PresentationModel != null)
            {
                // Names come from the "ParamName" composer extension of the "EnterpriseAnalytics"
                // contract, the same place AddComposerExtensionForParamName writes to.
                ContractModel refAnalyticsContractModel = ServicesLocator.Resolve<IPresentationService>().PresentationModel.GetContractByDomain("EnterpriseAnalytics");

                if (refAnalyticsContractModel != null)
                {
                    // The extension name is compared case-sensitively.
                    ComposerExtensionModel refParamNameComposerExtensionModel = refAnalyticsContractModel.ComposerExtensions.Where(ext => ext.Name.Equals("ParamName")).FirstOrDefault();
                    if (refParamNameComposerExtensionModel != null && refParamNameComposerExtensionModel.ComplexAttributes != null)
                    {
                        foreach (ComplexExtensionAttributeModel refAttribute in refParamNameComposerExtensionModel.ComplexAttributes)
                        {
                            if (!AvailableParamNames.Contains(refAttribute.Key, StringComparer.InvariantCultureIgnoreCase))
                            {
                                AvailableParamNames.Add(refAttribute.Key);
                            }
                        }
                    }
                }
            }
            // Cleared last so later additions to the list again write to the extension.
            bIgnoreParamNameFromXPExtensions = false;
        }

        /// <summary>
        /// Updates the custom parameter editors titles.
        /// </summary>
        protected void UpdateCustomParameterEditorsTitles()
        {
            // Titles are 1-based positions in AllEditors. Example: with three editors, removing
            // the second renames the third from "Parameter 3" to "Parameter 2".
            if (AllEditors != null)
            {
                int nParamCount = 1;
                foreach (EnterpriseAnalyticsArgumentEditor editor in AllEditors)
                {
                    // Post-increment gives the first editor 1 and moves the counter on for the
                    // next.
                    editor.ParameterTitle = "Parameter " + nParamCount++;
                }
            }
        }

        /// <summary>
        /// Adds the name to the persisted settings list unless a case-insensitive match is already
        /// there, then saves.
        /// </summary>
        private void AddParamNameToUserSettings(string strParamName)
        {
            bool bIsAlreadyInSettings = false;
            if (Properties.Settings.Default.AnalyticsParameters != null)
            {
                // Linear case-insensitive scan: "Score" counts as already saved when "score" is
                // stored.
                foreach (string strSettingsParameter in Properties.Settings.Default.AnalyticsParameters)
                {
                    if (strParamName.Equals(strSettingsParameter, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bIsAlreadyInSettings = true;
                        break;
                    }
                }
            }


            if (!bIsAlreadyInSettings)
            {
                // The collection is modified in memory first; a failed Save below leaves that
                // change in memory.
                Properties.Settings.Default.AnalyticsParameters.Add(strParamName);
                try
                {
                    // Save failures are logged and not rethrown, so editing continues.
                    Properties.Settings.Default.Save();
                }
                catch (Exception e)
                {
                    Logger.Error("An error has occured while trying save default settings" + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Records the name as a key under the contract's "ParamName" composer extension, creating
        /// that extension when missing.
        /// </summary>
        private void AddComposerExtensionForParamName(string strParamName)
        {
            if (ServicesLocator != null && ServicesLocator.HasService<IPresentationService>()
                && ServicesLocator.Resolve<IPresentationService>().PresentationModel != null)
            {
                ContractModel refAnalyticsContractModel = ServicesLocator.Resolve<IPresentationService>().PresentationModel.GetContractByDomain("EnterpriseAnalytics");

                if (refAnalyticsContractModel != null)
                {
                    // Looked up by exact, case-sensitive name.
                    ComposerExtensionModel refParamNameComposerExtensionModel = refAnalyticsContractModel.ComposerExtensions.Where(ext => ext.Name.Equals("ParamName")).FirstOrDefault();
                    if (refParamNameComposerExtensionModel == null)
                    {
                        // A fresh extension is created and attached to the contract so the
                        // attribute below has a place to live.
                        refParamNameComposerExtensionModel = new ComposerExtensionModel() { Name = "ParamName" };
                        refAnalyticsContractModel.ComposerExtensions.Add(refParamNameComposerExtensionModel);
                    }

                    List<ComplexExtensionAttributeModel> refComplexExtensionAttributeModels = refParamNameComposerExtensionModel.ComplexAttributes;
                    // Keys are compared by lowercasing both sides, so "Score" and "score" share
                    // one attribute.
                    ComplexExtensionAttributeModel refComplexExtensionAttributeModel = refComplexExtensionAttributeModels.Where(attribute => attribute.Key.ToLowerInvariant().Equals(strParamName.ToLowerInvariant())).FirstOrDefault();

                    if (refComplexExtensionAttributeModel == null)
                    {
                        // The key keeps the casing of the name as first written.
                        refComplexExtensionAttributeModel = new ComplexExtensionAttributeModel() { Key = strParamName };
                        refParamNameComposerExtensionModel.ComplexAttributes.Add(refComplexExtensionAttributeModel);
                    }
                }
            }
        }


        /// <summary>
        /// Inverse of AddComposerExtensionForParamName: removes the name's attribute and drops the
        /// extension once it has none left.
        /// </summary>
        private void RemoveComposerExtensionForParamName(string strParamName)
        {
            if (ServicesLocator != null && ServicesLocator.HasService<IPresentationService>()
                && ServicesLocator.Resolve<IPresentationService>().PresentationModel != null)
            {
                ContractModel refAnalyticsContractModel = ServicesLocator.Resolve<IPresentationService>().PresentationModel.GetContractByDomain("EnterpriseAnalytics");

                if (refAnalyticsContractModel != null)
                {
                    ComposerExtensionModel refParamNameComposerExtensionModel = refAnalyticsContractModel.ComposerExtensions.Where(ext => ext.Name.Equals("ParamName")).FirstOrDefault();
                    if (refParamNameComposerExtensionModel != null)
                    {

                        List<ComplexExtensionAttributeModel> refComplexExtensionAttributeModels = refParamNameComposerExtensionModel.ComplexAttributes;
                        ComplexExtensionAttributeModel refComplexExtensionAttributeModel = refComplexExtensionAttributeModels.Where(attribute => attribute.Key.ToLowerInvariant().Equals(strParamName.ToLowerInvariant())).FirstOrDefault();

                        if (refComplexExtensionAttributeModel != null)
                        {
                            // Only the first case-insensitive match is removed.
                            refParamNameComposerExtensionModel.ComplexAttributes.Remove(refComplexExtensionAttributeModel);
                        }
                        // An extension left with no attributes is removed from the contract.
                        if (!refParamNameComposerExtensionModel.ComplexAttributes.Any())
                        {
                            refAnalyticsContractModel.ComposerExtensions.Remove(refParamNameComposerExtensionModel);
                        }
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
