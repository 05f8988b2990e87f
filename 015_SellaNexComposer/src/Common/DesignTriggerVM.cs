/*
 * Keeps a designer-side view of one trigger in step with its TriggerModel. Setting Model rebuilds
 * the Actions collection and picks the ConditionsModel, which in turn rebuilds Conditions. Setting
 * Definition rebuilds Arguments. Each collection setter moves event subscriptions and tagged
 * references from the old collection to the new one. Adding or changing actions goes through the
 * model: InsertAction parks the ready-made DesignActionVM in m_refPendingAction while the model
 * insert runs, so the synchronized collection's creation callbacks reuse it instead of building a
 * new one. Infos is recomputed from the Definition whenever the model tree, conditions or
 * definition change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Perspective;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Services;
using SellaNex.Events;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;

using Action = System.Action;
using ActionModel = SellaNex.Presentation.Model.Actions.ActionModel;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Design-time view model of a trigger, exposing its actions, conditions and arguments as
    /// synchronized collections and supporting selection, preview and deletion.
    /// </summary>
    public class DesignTriggerVM : IFWViewModel, ISelectableObject, IIFWReferencable
    {
        #region IIFWSelectableObject members

        #region OwnerModel property

        /// <summary>
        /// Composite that owns this trigger; design actions get it as their owner, and action
        /// definitions are looked up through it when an action has no explicit target.
        /// </summary>
        protected CompositeModel m_refOwnerModel;

        /// <summary>
        /// OwnerModel property changed event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<CompositeModel> OwnerModelChanged;

        /// <summary>
        /// Owner model
        /// </summary>
        public CompositeModel OwnerModel
        {
            // Every property setter in this class follows the same order when the value really
            // changes: store the value, run the Handle…Changed hook, send NotifyPropertyChanged,
            // then raise the typed event. Assigning an equal value does nothing.
            get { return m_refOwnerModel; }
            set
            {
                CompositeModel refOldValue = m_refOwnerModel;

                if (m_refOwnerModel != value)
                {
                    m_refOwnerModel = value;

                    // The hook runs before any notification, so listeners already see the
                    // collections it has rebuilt.
                    HandleOwnerModelChanged(refOldValue, m_refOwnerModel);

                    NotifyPropertyChanged("OwnerModel");

                    RaiseOwnerModelChanged(refOldValue, m_refOwnerModel);
                }
            }
        }


        /// <summary>
        /// Launches the OwnerModel property changed event
        /// </summary>
        /// <param name="refOldValue">The former OwnerModel value</param>
        /// <param name="refNewValue">The new OwnerModel value</param>
        protected void RaiseOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (OwnerModelChanged != null)
            {
                OwnerModelChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region Model property

        /// <summary>
        /// Trigger model being edited; its setter rebuilds Actions and ConditionsModel through
        /// HandleModelChanged.
        /// </summary>
        protected TriggerModel m_refModel;

        /// <summary>
        /// Model property changed event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<TriggerModel> ModelChanged;

        /// <summary>
        /// Trigger model
        /// </summary>
        public TriggerModel Model
        {
            get { return m_refModel; }
            set
            {
                TriggerModel refOldValue = m_refModel;

                if (m_refModel != value)
                {
                    m_refModel = value;

                    HandleModelChanged(refOldValue, m_refModel);

                    NotifyPropertyChanged("Model");

                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }


        /// <summary>
        /// Launches the Model property changed event
        /// </summary>
        /// <param name="refOldValue">The former ModelValue value</param>
        /// <param name="refNewValue">The new ModelValue value</param>
        protected void RaiseModelChanged(TriggerModel refOldValue, TriggerModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<TriggerModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ConditionsModel property

        /// <summary>
        /// Condition list that the Conditions collection mirrors: either the trigger's root list or
        /// a nested list found as its last condition.
        /// </summary>
        protected ConditionsListModel m_refConditionsModel;

        /// <summary>
        /// ConditionsModel property changed event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<ConditionsListModel> ConditionsModelChanged;

        /// <summary>
        /// Conditions list model
        /// </summary>
        public ConditionsListModel ConditionsModel
        {
            get { return m_refConditionsModel; }
            set
            {
                ConditionsListModel refOldValue = m_refConditionsModel;

                if (m_refConditionsModel != value)
                {
                    m_refConditionsModel = value;

                    HandleConditionsModelChanged(refOldValue, m_refConditionsModel);

                    NotifyPropertyChanged("ConditionsModel");

                    RaiseConditionsModelChanged(refOldValue, m_refConditionsModel);
                }
            }
        }


        /// <summary>
        /// Launches the ConditionsModel property changed event
        /// </summary>
        /// <param name="refOldValue">The former ConditionsModelValue value</param>
        /// <param name="refNewValue">The new ConditionsModelValue value</param>
        protected void RaiseConditionsModelChanged(ConditionsListModel refOldValue, ConditionsListModel refNewValue)
        {
            if (ConditionsModelChanged != null)
            {
                ConditionsModelChanged(this, new IFWPropertyChangedEventArgs<ConditionsListModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Definition property

        /// <summary>
        /// Definition of the trigger, which supplies the argument definitions, the property
        /// definitions and the Infos text.
        /// </summary>
        protected DesignTriggerDefinitionVM m_refDefinition;

        /// <summary>
        /// Definition property changed event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignTriggerDefinitionVM> DefinitionChanged;

        /// <summary>
        /// Trigger definition
        /// </summary>
        public DesignTriggerDefinitionVM Definition
        {
            get { return m_refDefinition; }
            set
            {
                DesignTriggerDefinitionVM refOldValue = m_refDefinition;

                if (m_refDefinition != value)
                {
                    m_refDefinition = value;

                    HandleDefinitionChanged(refOldValue, m_refDefinition);

                    NotifyPropertyChanged("Definition");

                    RaiseDefinitionChanged(refOldValue, m_refDefinition);
                }
            }
        }


        /// <summary>
        /// Launches the Definition property changed event
        /// </summary>
        /// <param name="refOldValue">The former Definition value</param>
        /// <param name="refNewValue">The new Definition value</param>
        protected void RaiseDefinitionChanged(DesignTriggerDefinitionVM refOldValue, DesignTriggerDefinitionVM refNewValue)
        {
            if (DefinitionChanged != null)
            {
                DefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerDefinitionVM>(refOldValue, refNewValue));
            }
        }

        #endregion


        #region Arguments property

        /// <summary>
        /// One DesignTriggerArgumentVM per argument definition of Definition. It is rebuilt
        /// whenever Definition changes.
        /// </summary>
        protected IFWSynchronizedCollection<DesignTriggerArgumentDefinitionVM, DesignTriggerArgumentVM> m_refArguments;

        /// <summary>
        /// Arguments property changed event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerArgumentDefinitionVM, DesignTriggerArgumentVM>> ArgumentsChanged;

        /// <summary>
        /// Trigger arguments
        /// </summary>
        public IFWSynchronizedCollection<DesignTriggerArgumentDefinitionVM, DesignTriggerArgumentVM> Arguments
        {
            get { return m_refArguments; }
            set
            {
                IFWSynchronizedCollection<DesignTriggerArgumentDefinitionVM, DesignTriggerArgumentVM> refOldValue = m_refArguments;

                if (m_refArguments != value)
                {
                    m_refArguments = value;

                    HandleArgumentsChanged(refOldValue, m_refArguments);

                    NotifyPropertyChanged("Arguments");

                    RaiseArgumentsChanged(refOldValue, m_refArguments);
                }
            }
        }


        /// <summary>
        /// Launches the Arguments property changed event
        /// </summary>
        /// <param name="refOldValue">The former Arguments value</param>
        /// <param name="refNewValue">The new Arguments value</param>
        protected void RaiseArgumentsChanged(IFWSynchronizedCollection<DesignTriggerArgumentDefinitionVM, DesignTriggerArgumentVM> refOldValue, IFWSynchronizedCollection<DesignTriggerArgumentDefinitionVM, DesignTriggerArgumentVM> refNewValue)
        {
            if (ArgumentsChanged != null)
            {
                ArgumentsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignTriggerArgumentDefinitionVM, DesignTriggerArgumentVM>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Conditions property

        /// <summary>
        /// Design conditions kept in step with ConditionsModel. Only comparison conditions without
        /// an AutoTriggerCondition extension get an entry here.
        /// </summary>
        protected IFWSynchronizedCollection<ConditionModel, DesignTriggerConditionVM> m_refConditions;

        /// <summary>
        /// Conditions property changed event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ConditionModel, DesignTriggerConditionVM>> ConditionsChanged;

        /// <summary>
        /// Conditions
        /// </summary>
        public IFWSynchronizedCollection<ConditionModel, DesignTriggerConditionVM> Conditions
        {
            get { return m_refConditions; }
            set
            {
                IFWSynchronizedCollection<ConditionModel, DesignTriggerConditionVM> refOldValue = m_refConditions;

                if (m_refConditions != value)
                {
                    m_refConditions = value;

                    HandleConditionsChanged(refOldValue, m_refConditions);

                    NotifyPropertyChanged("Conditions");

                    RaiseConditionsChanged(refOldValue, m_refConditions);
                }
            }
        }


        /// <summary>
        /// Launches the Conditions property changed event
        /// </summary>
        /// <param name="refOldValue">The former Conditions value</param>
        /// <param name="refNewValue">The new Conditions value</param>
        protected void RaiseConditionsChanged(IFWSynchronizedCollection<ConditionModel, DesignTriggerConditionVM> refOldValue, IFWSynchronizedCollection<ConditionModel, DesignTriggerConditionVM> refNewValue)
        {
            if (ConditionsChanged != null)
            {
                ConditionsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<ConditionModel, DesignTriggerConditionVM>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Actions property

        /// <summary>
        /// Design actions kept in step with Model.Actions. The creation callbacks either reuse
        /// m_refPendingAction or build a new action from its definition.
        /// </summary>
        protected IFWSynchronizedCollection<ActionModel, DesignActionVM> m_refActions;

        /// <summary>
        /// Actions property changed event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ActionModel, DesignActionVM>> ActionsChanged;

        /// <summary>
        /// Trigger actions
        /// </summary>
        public IFWSynchronizedCollection<ActionModel, DesignActionVM> Actions
        {
            get { return m_refActions; }
            set
            {
                IFWSynchronizedCollection<ActionModel, DesignActionVM> refOldValue = m_refActions;

                if (m_refActions != value)
                {
                    m_refActions = value;

                    HandleActionsChanged(refOldValue, m_refActions);

                    NotifyPropertyChanged("Actions");

                    RaiseActionsChanged(refOldValue, m_refActions);
                }
            }
        }


        /// <summary>
        /// Launches the Actions property changed event
        /// </summary>
        /// <param name="refOldValue">The former Actions value</param>
        /// <param name="refNewValue">The new Actions value</param>
        protected void RaiseActionsChanged(IFWSynchronizedCollection<ActionModel, DesignActionVM> refOldValue, IFWSynchronizedCollection<ActionModel, DesignActionVM> refNewValue)
        {
            if (ActionsChanged != null)
            {
                ActionsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<ActionModel, DesignActionVM>>(refOldValue, refNewValue));
            }
        }

        #endregion


        #region IsSelected property

        /// <summary>
        /// Selection flag. Changing it toggles extended-info updates on every argument and, on
        /// deselection, prunes conditions.
        /// </summary>
        protected bool m_refIsSelected;

        /// <summary>
        /// Notification of property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        /// <summary>
        /// Property value
        /// </summary>
        public bool IsSelected
        {
            get { return m_refIsSelected; }
            set
            {
                bool refOldValue = m_refIsSelected;

                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;

                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);

                    NotifyPropertyChanged("IsSelected");

                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }


        /// <summary>
        /// Raise the property changed handler 
        /// </summary>
        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Assumes Arguments and Conditions are set, which is the case once a Definition and a
        /// Model with a condition list have been assigned.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            foreach (DesignTriggerArgumentVM dtaArgument in Arguments)
            {
                // Arguments compute extended information only while the trigger is selected;
                // OnArgumentsItemAdded applies the same rule to arguments added later.
                dtaArgument.UpdateExtendedInfos = refNewValue;
            }

            // A snapshot is taken so that Delete, which can remove entries from Conditions, does
            // not disturb the enumeration below.
            var conditions = Conditions.ToList();

            // Pruning happens only on deselection and never while an undo or redo is replaying, so
            // replayed history is not rewritten.
            if (!refNewValue && !UndoHelper.IsPerformingUndoRedo(ServicesLocator))
            {
                #region Remove useless conditions

                // A condition survives only if its left operand holds a DesignBindingValueVM. A
                // condition created by AddCondition without a left operand being set is therefore
                // deleted here.
                foreach (DesignTriggerConditionVM condition in conditions)
                {
                    //Condition is not a dynamicCondition, consider it as useless, hence remove it
                    if (condition.LeftOperand.Value == null || !(condition.LeftOperand.Value is DesignBindingValueVM))
                    {
                        condition.Delete();
                    }
                }

                #endregion
            }
        }

        #endregion


        #region Infos property

        /// <summary>
        /// Summary text produced by Definition.GetInfos; it is refreshed by UpdateInfos.
        /// </summary>
        protected string m_refInfos;

        /// <summary>
        /// Notification of property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> InfosChanged;

        /// <summary>
        /// Property value
        /// </summary>
        public string Infos
        {
            get { return m_refInfos; }
            set
            {
                string refOldValue = m_refInfos;

                if (m_refInfos != value)
                {
                    m_refInfos = value;

                    HandleInfosChanged(refOldValue, m_refInfos);

                    NotifyPropertyChanged("Infos");

                    RaiseInfosChanged(refOldValue, m_refInfos);
                }
            }
        }


        /// <summary>
        /// Raise the property changed handler 
        /// </summary>
        protected void RaiseInfosChanged(string refOldValue, string refNewValue)
        {
            if (InfosChanged != null)
            {
                InfosChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        /// <summary>
        /// Gets the Multi Views services locator
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        /// <summary>
        /// Command bound to selection; it is enabled only while the trigger is not selected.
        /// </summary>
        public IFWDelegateCommand Select { get; protected set; }

        #region ArgumentValueUpdated event

        /// <summary>
        /// Notification of an argument value update
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<DesignTriggerArgumentVM>> ArgumentValueUpdated;

        /// <summary>
        /// Raise the argument value updated event
        /// </summary>
        /// <param name="refActionArgument">The argument whose value has been updated</param>
        protected void RaiseArgumentValueUpdated(DesignTriggerArgumentVM refActionArgument)
        {
            if (ArgumentValueUpdated != null)
            {
                ArgumentValueUpdated(this, new IFWGenericEventArgs<DesignTriggerArgumentVM>(refActionArgument));
            }
        }

        #endregion

        /// <summary>
        /// Cache of trigger property view models keyed by binding name. An entry is filled by
        /// GetPropertyFromBindingName and dropped when its property raises Disposed.
        /// </summary>
        protected Dictionary<string, DesignTriggerPropertyVM> m_mapPropertyNamesToProperties = new Dictionary<string, DesignTriggerPropertyVM>();

        /// <summary>
        /// Set only for the duration of InsertAction's model insert, so CreateDesignAction and
        /// GetActionFromModel can hand back the already built action.
        /// </summary>
        protected DesignActionVM m_refPendingAction;
        /// <summary>
        /// Definition found by EvaluateDesignActionCreation for the candidate model. It holds a
        /// reference under its own tag until CreateDesignAction consumes and releases it.
        /// </summary>
        protected DesignActionDefinitionVM m_refPendingActionDefinition;

        #region Constructors

        /// <summary>
        /// ServicesLocator and OwnerModel are assigned before Model, because the Actions collection
        /// created in HandleModelChanged has callbacks that resolve services and use OwnerModel.
        /// Definition comes after Model, so the UpdateInfos run by the Model setter finds no
        /// Definition, and the Definition setter then computes Infos once everything is present.
        /// </summary>
        public DesignTriggerVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, TriggerModel refModel, DesignTriggerDefinitionVM refDefinition)
        {
            ServicesLocator = refServicesLocator;
            OwnerModel = refOwnerModel;
            Model = refModel;
            Definition = refDefinition;

            Select = new IFWDelegateCommand(ExecuteSelect, CanExecuteSelect);
        }

        /// <summary>
        /// Every action entering the collection gets a tagged reference, released by
        /// OnActionsItemRemoved when it leaves.
        /// </summary>
        protected void OnActionsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignActionVM).AddReference("DT_Ac");
        }

        protected void OnActionsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignActionVM).RemoveReference("DT_Ac");
        }


        protected void OnConditionsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignTriggerConditionVM).AddReference("DT_Ac");
        }

        protected void OnConditionsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignTriggerConditionVM).RemoveReference("DT_Ac");
        }


        /// <summary>
        /// A new argument is referenced, forwards its ValueUpdated through ArgumentValueUpdated,
        /// and follows the current selection for extended infos.
        /// </summary>
        protected void OnArgumentsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignTriggerArgumentVM).AddReference("DT_Ar");
            (e.Param as DesignTriggerArgumentVM).ValueUpdated += OnTriggerArgumentValueUpdated;
            (e.Param as DesignTriggerArgumentVM).UpdateExtendedInfos = this.IsSelected;
        }

        /// <summary>
        /// Undoes OnArgumentsItemAdded in reverse order, switching off extended infos before the
        /// argument is released.
        /// </summary>
        protected void OnArgumentsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignTriggerArgumentVM).UpdateExtendedInfos = false;
            (e.Param as DesignTriggerArgumentVM).ValueUpdated -= OnTriggerArgumentValueUpdated;

            (e.Param as DesignTriggerArgumentVM).RemoveReference("DT_Ar");
        }

        /// <summary>
        /// Reacts to any property change in the trigger's model tree: it resynchronizes the design
        /// action whose target changed, then refreshes Infos.
        /// </summary>
        protected void OnTriggerModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            // Resynchronization is skipped while the model reports an action being removed, and
            // when no Actions collection exists yet.
            if ((Actions != null) && (Model.ActionBeingRemoved == null))
            {
                #region Update synchronizations lists for targets

                //Invoke Service action target
                if (refArgs.OriginalSource is InvokeServiceModel && refArgs.PropertyName == "Target")
                {
                    Actions.UpdateItemSynchronisation(refArgs.OriginalSource as InvokeServiceModel);
                }
                //value property of local target
                else if (refArgs.OriginalSource is PropertyValueModel && ((refArgs.OriginalSource.Parent is LocalTargetReferenceModel)))
                {
                    ActionModel actionParent = PresentationModelHelper.GetAncestor<ActionModel>((refArgs.OriginalSource as PropertyValueModel));
                    if (actionParent != null)
                    {
                        Actions.UpdateItemSynchronisation(actionParent);
                    }
                }
                //value property of remote target
                else if (refArgs.OriginalSource is RemoteCompositeModel && (refArgs.OriginalSource.Parent is RemoteTargetReferenceModel))
                {
                    ActionModel actionParent = PresentationModelHelper.GetAncestor<ActionModel>((refArgs.OriginalSource as RemoteCompositeModel));
                    if (actionParent != null)
                    {
                        Actions.UpdateItemSynchronisation(actionParent);
                    }
                }

                #endregion
            }

            UpdateInfos();
        }

        /// <summary>
        /// Called when a cached trigger property is disposed, so the cache never hands out a
        /// disposed instance.
        /// </summary>
        protected void OnTriggerPropertyDisposed(object sender, EventArgs e)
        {
            DesignTriggerPropertyVM refTriggerProperty = sender as DesignTriggerPropertyVM;
            refTriggerProperty.Disposed -= OnTriggerPropertyDisposed;

            // The cache is keyed by binding name, but only the instance is known here, so the key
            // is found by searching on the value.
            string strRemovedKey = m_mapPropertyNamesToProperties.Where(item => item.Value == refTriggerProperty).Select(item => item.Key).FirstOrDefault();

            if (strRemovedKey != null)
            {
                m_mapPropertyNamesToProperties.Remove(strRemovedKey);
            }
        }

        protected void OnModelCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
        {
            //Infos may have changed, so update it
            UpdateInfos();
        }

        protected void OnModelCollectionItemRemoved(IFWTreeViewModel refSource, ModelCollectionItemRemovedEventArgs refArgs)
        {
            //Infos may have changed, so update it
            UpdateInfos();
        }

        /// <summary>
        /// Re-raises an argument's ValueUpdated as this trigger's ArgumentValueUpdated, with the
        /// argument as the payload.
        /// </summary>
        protected void OnTriggerArgumentValueUpdated(object sender, EventArgs args)
        {
            RaiseArgumentValueUpdated(sender as DesignTriggerArgumentVM);
        }

        protected virtual void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            return;
        }

        /// <summary>
        /// Detaches everything tied to the old model, then builds the Actions collection,
        /// subscriptions and ConditionsModel for the new one. A null new value leaves the trigger
        /// without actions or conditions.
        /// </summary>
        protected virtual void HandleModelChanged(TriggerModel refOldValue, TriggerModel refNewValue)
        {
            if (refOldValue != null)
            {
                //Unregister from tree events
                refOldValue.ModelPropertyModified -= OnTriggerModelPropertyModified;
                refOldValue.ModelCollectionItemAdded -= OnModelCollectionItemAdded;
                refOldValue.ModelCollectionItemRemoved -= OnModelCollectionItemRemoved;

                //Manage actions
                if (Actions != null)
                {
                    // The collection is disposed and then cleared through the setter, so
                    // HandleActionsChanged releases the per-action references and unsubscribes.
                    Actions.Dispose();
                    Actions = null;
                }

                // Clearing ConditionsModel runs HandleConditionsModelChanged, which disposes the
                // Conditions collection as well.
                ConditionsModel = null;
            }

            if (refNewValue != null)
            {
                // The collection mirrors the model's "Actions" member. For each model item it
                // calls EvaluateDesignActionCreation to filter, CreateDesignAction to build and
                // FinalizeDesignAction to finish.
                Actions = new IFWSynchronizedCollection<ActionModel, DesignActionVM>(refNewValue, "Actions", EvaluateDesignActionCreation, CreateDesignAction, FinalizeDesignAction);

                //Register on tree events
                refNewValue.ModelPropertyModified += OnTriggerModelPropertyModified;
                refNewValue.ModelCollectionItemAdded += OnModelCollectionItemAdded;
                refNewValue.ModelCollectionItemRemoved += OnModelCollectionItemRemoved;

                // If the root list ends with a nested ConditionsListModel, that nested list is
                // edited instead of the root. For example, root [Comparison, List(...)] gives the
                // nested list, while root [Comparison] or an empty root gives the root itself.
                ConditionModel condition = refNewValue.ConditionsList.Conditions.LastOrDefault();

                if (condition != null && condition is ConditionsListModel)
                {
                    ConditionsModel = condition as ConditionsListModel;
                }
                else
                {
                    ConditionsModel = refNewValue.ConditionsList;
                }
            }

            //Infos may have to be updated
            UpdateInfos();
        }

        /// <summary>
        /// Rebuilds Conditions for the new list; the old collection is disposed first so its items
        /// drop their references.
        /// </summary>
        protected virtual void HandleConditionsModelChanged(ConditionsListModel refOldValue, ConditionsListModel refNewValue)
        {
            if (refOldValue != null)
            {
                //Manage conditions
                if (Conditions != null)
                {
                    Conditions.Dispose();
                    Conditions = null;
                }
            }

            if (refNewValue != null)
            {
                // Mirrors the list's "Conditions" member, filtered by
                // EvaluateDesignConditionCreation.
                Conditions = new IFWSynchronizedCollection<ConditionModel, DesignTriggerConditionVM>(refNewValue, "Conditions", EvaluateDesignConditionCreation, CreateDesignCondition, FinalizeDesignCondition);
            }

            //Infos may have to be updated
            UpdateInfos();
        }

        /// <summary>
        /// Swaps the tagged reference held on the definition and rebuilds the arguments from the
        /// new definition's "Arguments" member.
        /// </summary>
        protected virtual void HandleDefinitionChanged(DesignTriggerDefinitionVM refOldValue, DesignTriggerDefinitionVM refNewValue)
        {
            if (refOldValue != null)
            {
                //Manage arguments
                if (Arguments != null)
                {
                    Arguments.Dispose();
                    Arguments = null;
                }

                refOldValue.RemoveReference("DT_D");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DT_D");

                Arguments = new IFWSynchronizedCollection<DesignTriggerArgumentDefinitionVM, DesignTriggerArgumentVM>(refNewValue, "Arguments", EvaluateDesignArgumentCreation, CreateDesignArgument, FinalizeDesignArgument);
            }

            //Infos may have to be updated
            UpdateInfos();
        }

        /// <summary>
        /// Moves the item added and removed subscriptions and the per-argument references and
        /// ValueUpdated handlers from the old collection to the new one, covering both items
        /// already present and items added later.
        /// </summary>
        protected virtual void HandleArgumentsChanged(IFWSynchronizedCollection<DesignTriggerArgumentDefinitionVM, DesignTriggerArgumentVM> refOldValue, IFWSynchronizedCollection<DesignTriggerArgumentDefinitionVM, DesignTriggerArgumentVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnArgumentsItemAdded;
                refOldValue.ItemRemoved -= OnArgumentsItemRemoved;

                foreach (DesignTriggerArgumentVM argument in refOldValue)
                {
                    argument.RemoveReference("DT_Ar");
                    argument.ValueUpdated -= OnTriggerArgumentValueUpdated;
                }
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnArgumentsItemAdded;
                refNewValue.ItemRemoved += OnArgumentsItemRemoved;

                foreach (DesignTriggerArgumentVM argument in refNewValue)
                {
                    argument.AddReference("DT_Ar");
                    argument.ValueUpdated += OnTriggerArgumentValueUpdated;
                }
            }
        }

        protected virtual void HandleInfosChanged(string refOldValue, string refNewValue)
        {
            return;
        }

        /// <summary>
        /// Same hand-over as for arguments, applied to the action collection and its per-action
        /// references.
        /// </summary>
        protected virtual void HandleActionsChanged(IFWSynchronizedCollection<ActionModel, DesignActionVM> refOldValue, IFWSynchronizedCollection<ActionModel, DesignActionVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnActionsItemAdded;
                refOldValue.ItemRemoved -= OnActionsItemRemoved;

                foreach (DesignActionVM actionVM in refOldValue)
                {
                    actionVM.RemoveReference("DT_Ac");
                }
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnActionsItemAdded;
                refNewValue.ItemRemoved += OnActionsItemRemoved;

                foreach (DesignActionVM actionVM in refNewValue)
                {
                    actionVM.AddReference("DT_Ac");
                }
            }
        }

        /// <summary>
        /// Filter callback for the action collection. It also stores the matching definition in
        /// m_refPendingActionDefinition, and CreateDesignAction relies on it being called just
        /// before, for the same model. Any exception while resolving, or a missing definition,
        /// makes the model have no design action.
        /// </summary>
        protected bool EvaluateDesignActionCreation(ActionModel refCandidate)
        {
            //Get Design Action Definition for candidate
            m_refPendingActionDefinition = null;

            try
            {
                if (refCandidate != null)
                {
                    m_refPendingActionDefinition = GetDesignActionDefinitionForModel(refCandidate, "DT_PnADcef");
                    return (m_refPendingActionDefinition != null);
                }
            }
            catch
            {
                return false;
            }
            
            return false;
        }

        /// <summary>
        /// Build callback for the action collection. It reuses the action parked by InsertAction if
        /// one exists; otherwise it creates a new action from the pending definition. The action is
        /// then bound to this trigger and its owner, and the definition reference taken during
        /// evaluation is released.
        /// </summary>
        protected DesignActionVM CreateDesignAction(ActionModel refSource)
        {
            if (refSource != null)
            {
                DesignActionVM refDesignAction = null;

                //Check if an action is already ready to be attributed
                if (m_refPendingAction != null)
                {
                    if (m_refPendingAction.Model == refSource)
                    {
                        refDesignAction = m_refPendingAction;
                        refDesignAction.OwnerModel = OwnerModel;
                        refDesignAction.Trigger = this;
                    }
                    else
                    {
                        // A parked action whose model differs from the one being added means the
                        // collection is creating an entry out of sequence with InsertAction, so
                        // creation is stopped.
                        throw new Exception("DesignTrigger : A design action is pending, but not owning the same model than the one being added !");
                    }

                    
                }
                else
                {
                    // The target context is resolved from the action model and the owner composite
                    // and handed to the definition's factory.
                    object refTargetContext = DesignActionVM.GetActionTarget(ServicesLocator, refSource, OwnerModel);
                    refDesignAction = m_refPendingActionDefinition.CreateDesignAction(refTargetContext, refSource);
                    refDesignAction.OwnerModel = OwnerModel;
                    refDesignAction.Trigger = this;
                }

                // Released on both paths; this pairs with the AddReference made in
                // GetDesignActionDefinitionForModel under the same tag.
                m_refPendingActionDefinition.RemoveReference("DT_PnADcef");
                m_refPendingActionDefinition = null;

                return refDesignAction;
            }

            return null;
        }

        protected void FinalizeDesignAction(DesignActionVM refItem)
        {
            return;
        }

        protected virtual void HandleConditionsChanged(IFWSynchronizedCollection<ConditionModel, DesignTriggerConditionVM> refOldValue, IFWSynchronizedCollection<ConditionModel, DesignTriggerConditionVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnConditionsItemAdded;
                refOldValue.ItemRemoved -= OnConditionsItemRemoved;

                foreach (DesignTriggerConditionVM condition in refOldValue)
                {
                    condition.RemoveReference("DT_C");
                }
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnConditionsItemAdded;
                refNewValue.ItemRemoved += OnConditionsItemRemoved;

                foreach (DesignTriggerConditionVM condition in refNewValue)
                {
                    condition.AddReference("DT_C");
                }
            }
        }

        protected bool EvaluateDesignConditionCreation(ConditionModel refCandidate)
        {
            // Only plain comparisons become design conditions. Those carrying an
            // AutoTriggerCondition extension, and any other condition kind such as nested lists,
            // are left out.
            return refCandidate is ComparisonConditionModel && refCandidate.GetExtensionValue("AutoTriggerCondition") == null;
        }

        protected DesignTriggerConditionVM CreateDesignCondition(ConditionModel refSource)
        {
            return new DesignTriggerConditionVM(ServicesLocator, this, refSource as ComparisonConditionModel);
        }

        protected void FinalizeDesignCondition(DesignTriggerConditionVM refItem)
        {
            return;
        }

        protected bool EvaluateDesignArgumentCreation(DesignTriggerArgumentDefinitionVM refCandidate)
        {
            // Every argument definition yields a design argument.
            return true;
        }

        protected DesignTriggerArgumentVM CreateDesignArgument(DesignTriggerArgumentDefinitionVM refSource)
        {
            return refSource.CreateDesignTriggerArgument(this);
        }

        protected void FinalizeDesignArgument(DesignTriggerArgumentVM refItem)
        {
            return;
        }

        /// <summary>
        /// Finds the action definition matching a model by first locating the composite definition
        /// the action targets. The returned definition carries a reference under the caller's tag,
        /// which the caller must release. It returns null if no composite definition or no matching
        /// action is found.
        /// </summary>
        protected DesignActionDefinitionVM GetDesignActionDefinitionForModel(ActionModel refActionModel, string strActionDefinitionReferenceTag)
        {
            //Retrieve target of our action in order to find its definition
            DesignCompositeDefinitionVM refDesignCompositeDefinition = null;
            // Set when a target is named but cannot be resolved. In that case there is no fallback
            // to the owner composite and null is returned.
            bool bContinue = false;

            //Our action refers to an agent or ui
            if (refActionModel is InvokeServiceModel && (refActionModel as InvokeServiceModel).Target != null)
            {
                TargetReferenceModel refTargetReference = (refActionModel as InvokeServiceModel).Target;

                //Our action refers to a local target
                if (refTargetReference is LocalTargetReferenceModel)
                {
                    LocalTargetReferenceModel refLocalTarget = (refTargetReference as LocalTargetReferenceModel);

                    if (refLocalTarget.Target != null)
                    {
                        //The local target refers to a binding value (property of a particular visual on which a binding is defined)
                        if (refLocalTarget.Target is BindingPropertyValueModel)
                        {
                            // A binding target is resolved through the owner's design composite,
                            // which is looked up under a temporary tag and released as soon as the
                            // visual is found.
                            var refDesignDesignLocalComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(OwnerModel, "DT_GDADFM");
                            if (refDesignDesignLocalComposite != null)
                            {
                                // The binding's property path selects the visual in the
                                // composite's context, whose definition is then fetched.
                                var refVisual = (refDesignDesignLocalComposite as DesignLocalVisualVM).GetVisualInContext((refLocalTarget.Target as BindingPropertyValueModel).PropertyPath);
                                refDesignDesignLocalComposite.RemoveReference("DT_GDADFM");
                                if (refVisual != null)
                                {
                                    refDesignCompositeDefinition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refVisual, "DT_GDADFM_2");
                                }
                                else
                                {
                                    bContinue = true;
                                }
                            }
                        }
                        else
                        {
                            // Any other local target must carry a CompositeModel as its data;
                            // otherwise the lookup stops.
                            CompositeModel refComposite = (refTargetReference as LocalTargetReferenceModel).Target.Data as CompositeModel;
                            if (refComposite != null)
                            {
                                refDesignCompositeDefinition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refComposite, "DT_GDADFM_2");
                            }
                            else
                            {
                                bContinue = true;
                            }
                        }
                    }
                    else
                    {
                        bContinue = true;
                    }
                }
                //Our action refers to a remote target
                else if (refTargetReference is RemoteTargetReferenceModel)
                {
                    if ((refTargetReference as RemoteTargetReferenceModel).Target != null)
                    {
                        RemoteCompositeModel refRemoteCompositeModel = (refTargetReference as RemoteTargetReferenceModel).Target;

                        if (refRemoteCompositeModel != null)
                        {
                            refDesignCompositeDefinition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refRemoteCompositeModel, "DT_GDADFM_2");
                        }
                        else
                        {
                            bContinue = true;
                        }
                    }
                    else
                    {
                        bContinue = true;
                    }
                }
            }

            //Our action does not refer to an agent or ui, so it refers to the model
            if (refDesignCompositeDefinition == null && !bContinue)
            {
                refDesignCompositeDefinition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(OwnerModel, "DT_GDADFM_2");
            }

            //Composite definition has been found
            if (refDesignCompositeDefinition != null)
            {
                //Retrieve action definition in composite
                DesignActionDefinitionVM refActionDefinition = refDesignCompositeDefinition.Actions.Where(item => item.IsMatchingAction(refActionModel)).FirstOrDefault();

                if (refActionDefinition != null)
                {
                    refActionDefinition.AddReference(strActionDefinitionReferenceTag);
                }

                // The composite definition was only needed for the search, so its temporary
                // reference is dropped whether or not an action definition was found.
                refDesignCompositeDefinition.RemoveReference("DT_GDADFM_2");

                //If action definition could be found, assign it
                return refActionDefinition;
            }

            return null;
        }

        /// <summary>
        /// Method to be called in order to update infos
        /// </summary>
        protected void UpdateInfos()
        {
            // Without a Definition, Infos keeps its previous value; the setter raises change
            // events only if the text differs.
            if (Definition != null)
            {
                Infos = Definition.GetInfos(this);
            }
        }

        /// <summary>
        /// Preview completion callback, which may arrive off the UI thread. It stops each action's
        /// preview and clears the playback feedback on the main thread.
        /// </summary>
        protected void OnPreviewCompletedNotifierDelegate()
        {
            ServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread(
                    () =>
                    {
                        //Notify actions pre-views ending
                        foreach (DesignActionVM refActionVM in Actions)
                        {
                            refActionVM.StopPreview();
                        }

                        //Remove playback current selection
                        ServicesLocator.Resolve<IVisualConfigurationService>().MaskAllItemsFeedback();
                    }
            );
        }

        /// <summary>
        /// Preview of Trigger
        /// </summary>
        /// <param name="refComposerTaskWatcher">Composer Watcher used to survey end of preview (if no pending action, call watcher right away)</param>
        public void ExecutePreview(RuntimeActionPreviewWatcher refComposerTaskWatcher)
        {
            // Starts every action's preview in one batch on the runtime controller. If previews
            // remain pending, completion is reported through watchers; otherwise the completion
            // callback and the caller's watcher run at once.
            AbstractRuntimeControllerVM refPlayerPerspective = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController;

            //Stop all actions preview (case when trigger starts another trigger)
            refPlayerPerspective.StopAllActionPreviews();

            //Start any pending registration
            refPlayerPerspective.StartBatchActionPreviewsRegistration();

            //Notify actions previews starting
            foreach (DesignActionVM refActionVM in Actions)
            {
                refActionVM.StartPreview();
            }

            //Stop any pending registration
            refPlayerPerspective.StopBatchActionPreviewsRegistrations();

            //Register Preview watcher, that is used to notify end of previews after a certain laps of notifications
            if (refPlayerPerspective.HasPendingActionPreviews())
            {
                // This watcher triggers the cleanup in OnPreviewCompletedNotifierDelegate once the
                // controller reports the pending previews as done.
                RuntimeActionPreviewWatcher PreviewWatcher = new RuntimeActionPreviewWatcher() { CompletedNotificationDelegate = OnPreviewCompletedNotifierDelegate };
                refPlayerPerspective.RegisterActionPreviewWatcher(PreviewWatcher);

                //Register given composer watches as well
                if (refComposerTaskWatcher != null)
                {
                    refPlayerPerspective.RegisterActionPreviewWatcher(refComposerTaskWatcher);
                }
            }
            else
            {
                // Nothing is pending, so cleanup runs right away and the caller's watcher delegate
                // is invoked directly.
                OnPreviewCompletedNotifierDelegate();
                if (refComposerTaskWatcher != null)
                {
                    refComposerTaskWatcher.CompletedNotificationDelegate();
                }
            }
        }

        #endregion

        /// <summary>
        /// Appends a comparison whose right operand is an empty explicit value. The Conditions
        /// collection picks it up through the model, and it is pruned on deselection unless its
        /// left operand gets a binding value.
        /// </summary>
        public void AddCondition()
        {
            ComparisonConditionModel refCondition = new ComparisonConditionModel();
            refCondition.RightOperand = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "" } };
            ConditionsModel.Conditions.Add(refCondition); 
        }

        public void RemoveCondition(DesignTriggerConditionVM refCondition)
        {
            // Removal goes through the model; the Conditions collection drops the matching view
            // model in response.
            ConditionsModel.Conditions.Remove(refCondition.Model);
        }

        /// <summary>
        /// Toggles the list between And and Or. Any operator other than And becomes And, and with
        /// no ConditionsModel nothing happens.
        /// </summary>
        public void SwitchConditionsOperator()
        {
            if (ConditionsModel != null)
            {
                if (ConditionsModel.Operator == ConditionsListOperator.And)
                {
                    ConditionsModel.Operator = ConditionsListOperator.Or;
                }
                else
                {
                    ConditionsModel.Operator = ConditionsListOperator.And;
                }
            }
        }

        /// <summary>
        /// Removes a given action from the trigger
        /// </summary>
        /// <param name="refAction"></param>
        public void RemoveAction(DesignActionVM refAction)
        {
            // The model performs the removal, and the Actions collection follows it.
            Model.RemoveAction(refAction.Model);
        }

        /// <summary>
        /// Adds a given action to a trigger, at trigger end
        /// </summary>
        /// <param name="refDesignAction">The action to add to the trigger</param>
        /// <returns>The action that have been added</returns>
        public DesignActionVM AddAction(DesignActionVM refDesignAction)
        {
            //Calculate position where action should be add (Last position if none is specified)
            int nIndex = Model.Actions.Count();
            // Appending is an insert at the end. For example, with three actions, nIndex is 3.
            return InsertAction(nIndex, refDesignAction);
        }

        /// <summary>
        /// Inserts the given actionto the trigger
        /// </summary>
        /// <param name="nIndex">The index where to insert the action</param>
        /// <param name="refDesignAction">The action to add to the trigger</param>
        /// <returns>The action that has been added</returns>
        public DesignActionVM InsertAction(int nIndex, DesignActionVM refDesignAction)
        {
            // The model insert triggers the collection's Evaluate and Create callbacks
            // synchronously within this call. Parking the action in m_refPendingAction makes
            // CreateDesignAction adopt it instead of building a duplicate.
            ActionModel refNewActionModel = refDesignAction.Model;

            //Store new design action and model (to be used in design action construction)
            m_refPendingAction = refDesignAction;

            //Add new model
            Model.Actions.Insert(nIndex, refNewActionModel);

            //Reset new design action and model
            m_refPendingAction = null;

            //New target reference are attributed in collection, and therefore not attributed in OnDesignToolChanged, so force this
            refDesignAction.Initialize();
            return refDesignAction;
        }

        /// <summary>
        /// Replaces an action with another at the same position and carries over argument values
        /// whose names match. It returns null if the old action's model is not in the trigger.
        /// </summary>
        public DesignActionVM ChangeAction(DesignActionVM refAction, DesignActionVM refNewDesignAction)
        {
            if (Model.Actions.Contains(refAction.Model))
            {
                const string strReferenceTag = "DT_ChgA";
                // The old action is held for the duration of the swap, because removing its model
                // releases the collection's reference while its arguments are still being read.
                refAction.AddReference(strReferenceTag);

                ActionModel refOldcActionModel = refAction.Model;
                int nPosition = Model.Actions.IndexOf(refOldcActionModel);

                // The new action goes in at the old one's index, pushing the old one down by one.
                // For example, [A, B, C] with B replaced by N becomes [A, N, B, C], and removing B
                // below gives [A, N, C].
                DesignActionVM refNewDesignActionVM = InsertAction(nPosition, refNewDesignAction);

                //Transfer old values of action arguments to the new definition
                foreach (var argument in refAction.Arguments)
                {
                    string strArgumentName = argument.Definition.Name;
                    var refMatchingNewArgument = refNewDesignAction.Arguments.Where(item => item.Definition.Name == strArgumentName).FirstOrDefault();
                    
                    if (refMatchingNewArgument != null)
                    {
                        //If the old argument value is a converted and binded one, copy the first converter and the binding
                        if (argument.Value is DesignConverterBindingValueVM)
                        {
                            var oldConvertedBinding = argument.Value as DesignConverterBindingValueVM;
                            // A converter-binding value is cloned so the new argument gets its own
                            // model rather than sharing the old action's, which is about to be
                            // removed.
                            refMatchingNewArgument.SetValue(new DesignConverterBindingValueVM(oldConvertedBinding.Definition, oldConvertedBinding.Model.Clone(null) as ConvertedPropertyValueModel));
                        }
                        //Otherwise reuse the old value as is
                        else
                        {
                            refMatchingNewArgument.SetValue(argument.Value);
                        }
                    }
                }

                // Removed only after the values are copied, because the old arguments are read
                // above.
                Model.RemoveAction(refOldcActionModel);

                refAction.RemoveReference(strReferenceTag);

                return refNewDesignActionVM;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Moves an action one position up
        /// </summary>
        /// <param name="refDesignAction">Action to move</param>
        public void MoveActionUp(DesignActionVM refDesignAction)
        {
            // The action is taken out and reinserted one slot earlier. For example, [A, B, C] with
            // B moved up gives [A, C], then [B, A, C].
            ActionModel refActionModel = refDesignAction.Model;
            int nActionIndex = Model.Actions.IndexOf(refActionModel);

            //Move action in Model
            Model.Actions.Remove(refActionModel);
            Model.Actions.Insert(nActionIndex - 1, refActionModel);
        }

        /// <summary>
        /// Moves an action one position down
        /// </summary>
        /// <param name="refDesignAction">Action to move</param>
        public void MoveActionDown(DesignActionVM refDesignAction)
        {
            // After removal, inserting at the old index plus one places the action after its
            // former successor. For example, [A, B, C] with B moved down gives [A, C], then [A, C,
            // B].
            ActionModel refActionModel = refDesignAction.Model;
            int nActionIndex = Model.Actions.IndexOf(refActionModel);

            //Move action in Model
            Model.Actions.Remove(refActionModel);
            Model.Actions.Insert(nActionIndex + 1 , refActionModel);
        }

        /// <summary>
        /// Return the model
        /// </summary>
        /// <returns></returns>
        public AbstractModel GetModel()
        {
            return Model;
        }

        /// <summary>
        /// Retrieves design action corresponding to a given model
        /// </summary>
        /// <param name="refActionModel">The model to retrieve design action from</param>
        /// <returns>Corresponding design action</returns>
        public DesignActionVM GetActionFromModel(ActionModel refActionModel)
        {
            //If model is the one being added to the list, return current design action
            if (m_refPendingAction != null && m_refPendingAction.Model == refActionModel)
            {
                return m_refPendingAction;
            }

            return Actions.Where(item => item.Model == refActionModel).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves design condition corresponding to a given model
        /// </summary>
        /// <param name="refConditionModel">The model to retrieve design condition from</param>
        /// <returns>Corresponding design condition</returns>
        public DesignTriggerConditionVM GetConditionFromModel(ConditionModel refConditionModel)
        {
            return Conditions.Where(item => item.Model == refConditionModel).FirstOrDefault();
        }

        public void Refresh()
        {
            if (Actions != null)
            {
                // Forces every action entry to resynchronize with its model, for example after
                // targets have changed outside the events handled above.
                Actions.UpdateItemsSynchronisation();
            }
        }

        /// <summary>
        /// Method to be called in order to delete an item
        /// </summary>
        /// <param name="strNewSelectionReferenceTag">Reference to be used for new selection</param>
        public ISelectableObject Delete(string strNewSelectionReferenceTag, bool isPopupAllowed = true)
        {
            // Deletion is delegated to the design composite that owns this trigger, which is
            // returned as the new selection. It is fetched under the caller's tag, so the caller
            // holds that reference. It returns null if already disposed or if no owning composite
            // is found.
            if (!HasBeenDisposed)
            {
                //Retrieve Design Value or Composite that contains this trigger
                DesignLocalCompositeVM refDesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(OwnerModel, strNewSelectionReferenceTag);

                if (refDesignComposite != null)
                {
                    refDesignComposite.RemoveTrigger(this);
                    return refDesignComposite;
                }
                else
                {
                    return null;
                }
            }

            else { return null; }
        }

        /// <summary>
        /// Moves every argument, condition and action from one visual context path to another, for
        /// example when the trigger's content is relocated to another visual.
        /// </summary>
        public void ChangeVisualContext(string strSourceContextPath, string strTargetContextPath)
        {
            //Manage Arguments
            foreach (DesignTriggerArgumentVM refArgumentVM in Arguments)
            {
                refArgumentVM.ChangeValueContext(strSourceContextPath, strTargetContextPath);
            }

            //Manage Conditions
            foreach (DesignTriggerConditionVM refConditionVM in Conditions)
            {
                refConditionVM.ChangeVisualContext(strSourceContextPath, strTargetContextPath);
            }

            //Manage Actions
            foreach (DesignActionVM refActionVM in Actions)
            {
                refActionVM.ChangeVisualContext(strSourceContextPath, strTargetContextPath);
            }
        }

        /// <summary>
        /// Used to know whether a trigger can be deleted or not
        /// </summary>
        /// <returns></returns>
        public bool IsTriggerDeletable()
        {
            // A trigger may be deleted only when it has no actions and has no IsDefault extension
            // set to the true string. Any action, or IsDefault="True", makes it non-deletable.
            if (Model != null && Model.Actions.Count() == 0)
            {
                //Look for a IsDefault extension
                ComposerExtensionModel isDefaultExtension = Model.ComposerExtensions.Where(item => item.Name == "IsDefault" && item.Value == Boolean.TrueString).FirstOrDefault();

                //Trigger can be removed if it as no action and it not marked as "IsDefault = True"
                if (isDefaultExtension == null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the property view model for a binding name, creating and caching it on first
        /// use. Each call adds a reference under strReferenceTag, which the caller must release. It
        /// returns null if the definition has no property with that binding name.
        /// </summary>
        public DesignTriggerPropertyVM GetPropertyFromBindingName(string strBindingName, string strReferenceTag)
        {
            if (m_mapPropertyNamesToProperties.ContainsKey(strBindingName))
            {
                DesignTriggerPropertyVM refCachedTriggerPropertyVM = m_mapPropertyNamesToProperties[strBindingName];

                refCachedTriggerPropertyVM.AddReference(strReferenceTag);

                return refCachedTriggerPropertyVM;
            }

            DesignTriggerPropertyDefinitionVM refDesignPropertyTriggerDefinitionVM = Definition.Properties.Where(item => item.BindingName == strBindingName).FirstOrDefault();

            if (refDesignPropertyTriggerDefinitionVM != null)
            {
                DesignTriggerPropertyVM refDesignTriggerPropertyVM = new DesignTriggerPropertyVM(ServicesLocator, refDesignPropertyTriggerDefinitionVM, null);
                
                // The position is the property's index among all property names sorted by the
                // default ordering. For example, names Speed, Angle and Color sort to Angle,
                // Color, Speed, so Color gets position 1.
                var OrderingList = Definition.Properties.Select(item => item.Name).OrderBy(item => item).ToList();
                int nPosition = OrderingList.IndexOf(refDesignPropertyTriggerDefinitionVM.Name);

                refDesignTriggerPropertyVM.PropertyStructure.Position = nPosition;
                // Subscribing to Disposed lets OnTriggerPropertyDisposed remove the cache entry
                // when the property goes away.
                refDesignTriggerPropertyVM.Disposed += OnTriggerPropertyDisposed;
                m_mapPropertyNamesToProperties[strBindingName] = refDesignTriggerPropertyVM;
                refDesignTriggerPropertyVM.AddReference(strReferenceTag);

                return refDesignTriggerPropertyVM;
            }

            return null;
        }

        /// <summary>
        /// The order matters: Actions and Arguments are disposed explicitly before Definition and
        /// Model are cleared. Clearing Model then clears ConditionsModel, which disposes
        /// Conditions, so every collection is released before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            OwnerModel = null;

            if (Actions != null)
            {
                Actions.Dispose();
                Actions = null;
            }

            if (Arguments != null)
            {
                Arguments.Dispose();
                Arguments = null;
            }

            Definition = null;

            Model = null;

            base.Dispose();
        }

        #region ISelectableObject members

        public void ExecuteSelect(object objParam)
        {
            ISelectionService refSelectionService = ServicesLocator.Resolve<ISelectionService>();
            // Routes selection through the selection service rather than setting IsSelected
            // directly.
            refSelectionService.Select(this, true);
        }

        public bool CanExecuteSelect(object objParam)
        {
            return IsSelected == false;
        }

        #endregion
    }
}
