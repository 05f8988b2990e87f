/*
 * Acts as the view model for one action inside a design trigger. It wraps an ActionModel, the
 * object the action targets and a DesignActionDefinitionVM. From the definition it builds a
 * synchronized collection of argument view models. Setters that have a hook all follow the same
 * order: store the value, run the Handle*Changed hook, notify bindings, then raise the typed
 * change event. Changing Model moves the model and tree-event subscriptions and recomputes Infos;
 * changing Definition rebuilds Arguments, whose setter moves the "DA_Ar" reference tags and
 * ValueUpdated subscriptions. The selection service is subscribed in the constructor and released
 * in Dispose, and it drives IsTriggerOrActionSelected.
 */
using System.Windows;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Events;
using SellaNex.Presentation.Model.Model;

using System;
using System.Linq;
using System.Windows.Media;



namespace SellaNex.Composer.Common
{
    public partial class DesignActionVM : IFWViewModel, ISelectableObject, IIFWReferencable
    {
        #region Members

        /// <summary>
        /// Set only through OwnerModel, whose hook is empty; GetActionTarget takes its owner as a
        /// parameter and does not read this field.
        /// </summary>
        protected CompositeModel m_refOwnerModel;
        protected ActionModel m_refModel;
        protected object m_refTarget;
        protected DesignActionDefinitionVM m_refDefinition;
        /// <summary>
        /// Argument view models kept in step with the definition's "Arguments" collection; it is
        /// replaced whenever Definition changes and disposed in Dispose.
        /// </summary>
        protected IFWSynchronizedCollection<DesignActionArgumentDefinitionVM, DesignActionArgumentVM> m_refArguments;
        protected bool m_refIsSelected;
        /// <summary>
        /// Summary text produced by Definition.GetInfos(this); UpdateInfos refreshes it on model,
        /// target and name changes.
        /// </summary>
        protected string m_refInfos;
        protected string m_refTargetIcon;
        protected DesignTriggerVM m_refTrigger;
        /// <summary>
        /// True when the selection holds the parent trigger or any action that shares that trigger;
        /// maintained only by UpdateIsSelected and separate from IsSelected.
        /// </summary>
        protected bool m_refIsTriggerOrActionSelected;

        /// <summary>
        /// Resolved once in the constructor and set to null in Dispose, after which
        /// UpdateIsSelected does nothing.
        /// </summary>
        protected ISelectionService m_refSelectionService;
        #endregion

        #region Properties

        /// <summary>
        /// Owner ModelObject (VisualModel or ContainerModel or ApplicationModel)
        /// </summary>
        public CompositeModel OwnerModel
        {
            get
            {
                return m_refOwnerModel;
            }
            set
            {
                CompositeModel refOldValue = m_refOwnerModel;

                // The comparison is by reference, so assigning the same instance does nothing; the
                // hook runs before notification, so listeners see state the hook has already
                // rewired.
                if (m_refOwnerModel != value)
                {
                    m_refOwnerModel = value;

                    HandleOwnerModelChanged(refOldValue, m_refOwnerModel);

                    NotifyPropertyChanged("OwnerModel");

                    RaiseOwnerModelChanged(refOldValue, m_refOwnerModel);
                }
            }
        }

        /// <summary>
        /// Arguments of the action
        /// </summary>
        public IFWSynchronizedCollection<DesignActionArgumentDefinitionVM, DesignActionArgumentVM> Arguments
        {
            get
            {
                return m_refArguments;
            }
            set
            {
                IFWSynchronizedCollection<DesignActionArgumentDefinitionVM, DesignActionArgumentVM> refOldValue = m_refArguments;

                // Assigning a new collection lets HandleArgumentsChanged move tags and
                // subscriptions from the old items to the new ones before bindings are told.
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
        /// Definition of the action to execute
        /// </summary>
        public DesignActionDefinitionVM Definition
        {
            get
            {
                return m_refDefinition;
            }
            set
            {
                DesignActionDefinitionVM refOldValue = m_refDefinition;

                // HandleDefinitionChanged disposes and replaces Arguments before "Definition" is
                // notified, so listeners find the matching argument set already in place.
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
        /// Extended Infos Properties Val
        /// </summary>
        public string Infos
        {
            get
            {
                return m_refInfos;
            }
            set
            {
                string refOldValue = m_refInfos;

                // String inequality compares by value, so an unchanged text coming back from
                // GetInfos raises neither a notification nor InfosChanged.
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
        /// Is this action currently selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_refIsSelected;
            }
            set
            {
                bool refOldValue = m_refIsSelected;

                // HandleIsSelectedChanged passes the new value on to every argument before
                // bindings and IsSelectedChanged listeners hear of it.
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;

                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);

                    NotifyPropertyChanged("IsSelected");

                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        public bool IsTriggerOrActionSelected
        {
            get
            {
                return m_refIsTriggerOrActionSelected;
            }
            // This setter has no hook and no typed event, only the binding notification;
            // UpdateIsSelected is its only writer here.
            set
            {
                if (m_refIsTriggerOrActionSelected != value)
                {
                    m_refIsTriggerOrActionSelected = value;

                    NotifyPropertyChanged("IsTriggerOrActionSelected");
                }
            }
        }

        /// <summary>
        /// Gets the services locator
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get;
            // Assigned in the constructor before any service is resolved; every later Resolve call
            // in this class goes through it.
            protected set;
        }

        /// <summary>
        /// Target of Action
        /// </summary>
        public object Target
        {
            get
            {
                return m_refTarget;
            }
            set
            {
                object refOldValue = m_refTarget;

                // HandleTargetChanged recomputes Infos, because the definition's summary is built
                // from this view model, target included.
                if (m_refTarget != value)
                {
                    m_refTarget = value;

                    HandleTargetChanged(refOldValue, m_refTarget);

                    NotifyPropertyChanged("Target");

                    RaiseTargetChanged(refOldValue, m_refTarget);
                }
            }
        }

        /// <summary>
        /// Icon of target view
        /// </summary>
        public string TargetIcon
        {
            get
            {
                return m_refTargetIcon;
            }
            set
            {
                // Only a binding notification; nothing else in this class reacts to the icon.
                if (m_refTargetIcon != value)
                {
                    m_refTargetIcon = value;
                    NotifyPropertyChanged("TargetIcon");
                }
            }
        }

        public DesignTriggerVM Trigger
        {
            get
            {
                return m_refTrigger;
            }
            set
            {
                // Setting Trigger does not call UpdateIsSelected, so IsTriggerOrActionSelected
                // reflects a new trigger only after the next SelectionChanged.
                if (m_refTrigger != value)
                {
                    m_refTrigger = value;

                    NotifyPropertyChanged("Trigger");
                }
            }
        }

        /// <summary>
        /// Gets and sets the ModelObject
        /// </summary>
        public ActionModel Model
        {
            get
            {
                return m_refModel;
            }
            set
            {
                ActionModel refOldValue = m_refModel;

                // HandleModelChanged detaches the old model's handlers and attaches the new one's
                // before the change is announced.
                if (m_refModel != value)
                {
                    m_refModel = value;

                    HandleModelChanged(refOldValue, m_refModel);

                    NotifyPropertyChanged("Model");

                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }
        #endregion

        #region IFWSelectableObject

        /// <summary>
        /// Command that select this node
        /// </summary>

        public IFWDelegateCommand Select { get; protected set; }

        #endregion

        #region Events

        public event IFWPropertyChangedEventHandler<CompositeModel> OwnerModelChanged;

        public event IFWPropertyChangedEventHandler<ActionModel> ModelChanged;

        public event IFWPropertyChangedEventHandler<object> TargetChanged;

        public event IFWPropertyChangedEventHandler<DesignActionDefinitionVM> DefinitionChanged;

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentDefinitionVM, DesignActionArgumentVM>> ArgumentsChanged;

        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        public event IFWPropertyChangedEventHandler<string> InfosChanged;

        /// <summary>
        /// Raised for each ValueUpdated of an item in Arguments, with that argument view model as
        /// the parameter.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<DesignActionArgumentVM>> ArgumentValueUpdated;

        /// <summary>
        /// Each Raise method checks for subscribers first, so with none attached it does nothing.
        /// </summary>
        protected void RaiseOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (OwnerModelChanged != null)
            {
                OwnerModelChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
            }
        }

        protected void RaiseModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<ActionModel>(refOldValue, refNewValue));
            }
        }

        protected void RaiseTargetChanged(object refOldValue, object refNewValue)
        {
            if (TargetChanged != null)
            {
                TargetChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
            }
        }

        protected void RaiseDefinitionChanged(DesignActionDefinitionVM refOldValue, DesignActionDefinitionVM refNewValue)
        {
            if (DefinitionChanged != null)
            {
                DefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignActionDefinitionVM>(refOldValue, refNewValue));
            }
        }

        protected void RaiseArgumentsChanged(IFWSynchronizedCollection<DesignActionArgumentDefinitionVM, DesignActionArgumentVM> refOldValue, IFWSynchronizedCollection<DesignActionArgumentDefinitionVM, DesignActionArgumentVM> refNewValue)
        {
            if (ArgumentsChanged != null)
            {
                ArgumentsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignActionArgumentDefinitionVM, DesignActionArgumentVM>>(refOldValue, refNewValue));
            }
        }

        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected void RaiseInfosChanged(string refOldValue, string refNewValue)
        {
            if (InfosChanged != null)
            {
                InfosChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The argument may be null when OnActionArgumentValueUpdated gets a sender that is not a
        /// DesignActionArgumentVM.
        /// </summary>
        protected void RaiseArgumentValueUpdated(DesignActionArgumentVM refActionArgument)
        {
            if (ArgumentValueUpdated != null)
            {
                ArgumentValueUpdated(this, new IFWGenericEventArgs<DesignActionArgumentVM>(refActionArgument));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">services locator</param>
        /// <param name="refActionTarget">target of the action</param>
        /// <param name="refModel">source model</param>
        /// <param name="refDefinition">source definition</param> 
        public DesignActionVM(IIFWServicesLocator refServicesLocator,
                              object refActionTarget,
                              ActionModel refModel,
                              DesignActionDefinitionVM refDefinition)
        {
            // The order matters: Target and Model run UpdateInfos while Definition is still null,
            // so Infos stays unset here; Definition comes last and builds Arguments, and the
            // selection service is resolved only after ServicesLocator is set.
            ServicesLocator = refServicesLocator;
            Target = refActionTarget;
            Model = refModel;
            Definition = refDefinition;

            m_refSelectionService = ServicesLocator.Resolve<ISelectionService>();
            // Every later selection change re-runs UpdateIsSelected until Dispose unsubscribes.
            m_refSelectionService.SelectionChanged += OnSelectionChanged;
            // The command is enabled only while IsSelected is false, through CanExecuteSelect.
            Select = new IFWDelegateCommand(ExecuteSelect, CanExecuteSelect);
            
            // Trigger has not been set yet, so at this point the query counts only selected items
            // equal to null or actions whose own Trigger is null.
            UpdateIsSelected();
        }

        #endregion

        #region Methods

        #region Event methods

        /// <summary>
        /// All model change notifications funnel into UpdateInfos so the summary text follows any
        /// edit of the action model.
        /// </summary>
        protected void OnModelCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
        {
            UpdateInfos();
        }

        protected void OnModelCollectionItemRemoved(IFWTreeViewModel refSource, ModelCollectionItemRemovedEventArgs refArgs)
        {
            UpdateInfos();
        }

        protected void OnModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            UpdateInfos();
        }

        protected void OnPropertyCompositeNameChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateInfos();
        }

        /// <summary>
        /// Rebinds a template target. When the visual named in the event is this action's Target,
        /// and the model invokes a service on a local target that is a binding, the binding is
        /// replaced by a direct property built from the visual's full path. GetActionTarget then
        /// takes the non-binding branch and reads the target's Data.
        /// </summary>
        protected void OnPropertyNameInMasterChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            if (refArgs is PropertyVisualInMasterNameChangedEventArgs &&
                    (refArgs as PropertyVisualInMasterNameChangedEventArgs).Visual != null &&
                    (Target == (refArgs as PropertyVisualInMasterNameChangedEventArgs).Visual))
            {
                // The event argument's Visual has already been checked against Target by
                // reference, so this is the same object as Target.
                CompositeModel visual = (refArgs as PropertyVisualInMasterNameChangedEventArgs).Visual;

                if (Model is InvokeServiceModel)
                {
                    InvokeServiceModel refModel = (InvokeServiceModel)Model;

                    if ((refModel.Target != null) && (refModel.Target is LocalTargetReferenceModel) &&
                        (((refModel.Target as LocalTargetReferenceModel).Target != null) && (refModel.Target as LocalTargetReferenceModel).Target is BindingPropertyValueModel))
                    {
                        // The new property is built from the visual's current full path, so it
                        // picks up the renamed location.
                        PropertyValueModel visualProp = PropertyValueModelFactory.CreateProperty(visual.GetFullPath(), ServicesLocator, true);
                        (Model as InvokeServiceModel).Target = new LocalTargetReferenceModel() { Target = visualProp };
                    }
                }
            }
        }

        /// <summary>
        /// Handles incremental adds the same way HandleArgumentsChanged handles a whole collection:
        /// tag "DA_Ar", subscribe to ValueUpdated, and match extended-info updating to the current
        /// selection.
        /// </summary>
        protected void OnArgumentsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignActionArgumentVM).AddReference("DA_Ar");
            (e.Param as DesignActionArgumentVM).ValueUpdated += OnActionArgumentValueUpdated;

            (e.Param as DesignActionArgumentVM).UpdateExtendedInfos = IsSelected;
        }

        /// <summary>
        /// Undoes OnArgumentsItemAdded in reverse order: it stops extended-info updates,
        /// unsubscribes, then releases the "DA_Ar" tag.
        /// </summary>
        protected void OnArgumentsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignActionArgumentVM).UpdateExtendedInfos = false;

            (e.Param as DesignActionArgumentVM).ValueUpdated -= OnActionArgumentValueUpdated;
            (e.Param as DesignActionArgumentVM).RemoveReference("DA_Ar");
        }

        protected void OnSelectionChanged(object sender, EventArgs e)
        {
            UpdateIsSelected();
        }

        /// <summary>
        /// The sender is cast with as, so a sender of another type is forwarded as null.
        /// </summary>
        protected void OnActionArgumentValueUpdated(object sender, EventArgs args)
        {
            RaiseArgumentValueUpdated(sender as DesignActionArgumentVM);
        }

        #endregion

        #region Handle properties changed

        protected virtual void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
        }

        /// <summary>
        /// The old model's handlers are removed exactly as the new model's are added. The tree
        /// handlers are removed through new delegate instances, which match the ones added because
        /// delegates compare by target and method. UpdateInfos then runs even when the new model is
        /// null.
        /// </summary>
        protected virtual void HandleModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ModelPropertyModified -= OnModelPropertyModified;

                refOldValue.ModelCollectionItemAdded -= OnModelCollectionItemAdded;
                refOldValue.ModelCollectionItemRemoved -= OnModelCollectionItemRemoved;

                refOldValue.RemoveTreeEventHandler(PropertyCompositeNameChangedEventArgs.c_refCompositeNameChanged, new IFWTreeEventHandler(OnPropertyCompositeNameChanged));
                refOldValue.RemoveTreeEventHandler(PropertyVisualInMasterNameChangedEventArgs.VisualInMasterNameChangedTreeEvent, new IFWTreeEventHandler(OnPropertyNameInMasterChanged));
            }

            if (refNewValue != null)
            {
                refNewValue.ModelPropertyModified += OnModelPropertyModified;

                refNewValue.ModelCollectionItemAdded += OnModelCollectionItemAdded;
                refNewValue.ModelCollectionItemRemoved += OnModelCollectionItemRemoved;

                refNewValue.AddTreeEventHandler(PropertyCompositeNameChangedEventArgs.c_refCompositeNameChanged, new IFWTreeEventHandler(OnPropertyCompositeNameChanged));
                refNewValue.AddTreeEventHandler(PropertyVisualInMasterNameChangedEventArgs.VisualInMasterNameChangedTreeEvent, new IFWTreeEventHandler(OnPropertyNameInMasterChanged));
            }

            UpdateInfos();
        }

        protected virtual void HandleTargetChanged(object refOldValue, object refNewValue)
        {
            UpdateInfos();
        }

        protected virtual void HandleDefinitionChanged(DesignActionDefinitionVM refOldValue, DesignActionDefinitionVM refNewValue)
        {
            // The old Arguments are disposed before being set to null; the Arguments setter then
            // detaches the handlers and releases the "DA_Ar" tags of the old items. This runs only
            // when there was a previous definition.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DA_D");

                if (Arguments != null)
                {
                    Arguments.Dispose();
                    Arguments = null;
                }
            }

            // The "DA_D" tag keeps a reference on the definition for as long as this action uses
            // it; it is released when the definition is replaced or Dispose sets it to null.
            if (refNewValue != null)
            {
                refNewValue.AddReference("DA_D");

                // The new collection is tied to the definition's "Arguments" member. The filter
                // accepts every candidate, each item is created by CreateDesignArgument, and the
                // finalizer does nothing.
                Arguments = new IFWSynchronizedCollection<DesignActionArgumentDefinitionVM, DesignActionArgumentVM>(refNewValue,
                                                                                                                      "Arguments",
                                                                                                                      EvaluateDesignArgumentCreation,
                                                                                                                      CreateDesignArgument,
                                                                                                                      FinalizeDesignArgument);
            }
        }

        /// <summary>
        /// Together with OnArgumentsItemAdded and OnArgumentsItemRemoved, this keeps exactly one
        /// "DA_Ar" reference and one ValueUpdated subscription on every item of the current
        /// collection.
        /// </summary>
        protected virtual void HandleArgumentsChanged(IFWSynchronizedCollection<DesignActionArgumentDefinitionVM, DesignActionArgumentVM> refOldValue, IFWSynchronizedCollection<DesignActionArgumentDefinitionVM, DesignActionArgumentVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnArgumentsItemAdded;
                refOldValue.ItemRemoved -= OnArgumentsItemRemoved;

                foreach (DesignActionArgumentVM refArgument in refOldValue)
                {
                    refArgument.RemoveReference("DA_Ar");

                    refArgument.ValueUpdated -= OnActionArgumentValueUpdated;
                }
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnArgumentsItemAdded;
                refNewValue.ItemRemoved += OnArgumentsItemRemoved;

                foreach (DesignActionArgumentVM refArgument in refNewValue)
                {
                    refArgument.AddReference("DA_Ar");

                    refArgument.ValueUpdated += OnActionArgumentValueUpdated;
                }
            }
        }

        protected virtual void HandleInfosChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Method to be called in order to update infos
        /// </summary>
        protected void UpdateInfos()
        {
            // With no definition, Infos keeps its previous value instead of being cleared.
            if (Definition != null)
            {
                Infos = Definition.GetInfos(this);
            }
        }

        /// <summary>
        /// Arguments compute extended infos only while this action is selected.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            foreach (DesignActionArgumentVM refArg in Arguments)
            {
                refArg.UpdateExtendedInfos = refNewValue;
            }
        }

        #endregion

        #region Create and Finalize items

        /// <summary>
        /// Returning true gives every argument definition a view model.
        /// </summary>
        protected bool EvaluateDesignArgumentCreation(DesignActionArgumentDefinitionVM refCandidate)
        {
            return true;
        }

        /// <summary>
        /// The argument definition builds its own view model, given this action as its owner.
        /// </summary>
        protected DesignActionArgumentVM CreateDesignArgument(DesignActionArgumentDefinitionVM refSource)
        {
            return refSource.CreateDesignActionArgument(this);
        }

        protected void FinalizeDesignArgument(DesignActionArgumentVM refItem)
        {
        }

        #endregion

        /// <summary>
        /// Example: if the selection holds trigger T, or another DesignActionVM whose Trigger is T,
        /// the flag becomes true; if it holds only unrelated items, the flag becomes false.
        /// </summary>
        protected void UpdateIsSelected()
        {
           if(m_refSelectionService != null)
            {
                var triggerOrActionSelected = from item in m_refSelectionService.Selection where item == Trigger || (item is DesignActionVM && (item as DesignActionVM).Trigger == Trigger) select item;

                // A count of zero maps to false and any other count to true.
                IsTriggerOrActionSelected = (triggerOrActionSelected.Count() == 0) ? false : true;
            }
        }

        /// <summary>
        /// Method called by synthesis to initialize action value
        /// </summary>
        public virtual void Initialize()
        {
            // Resets each argument to its own default value through SetValue.
            foreach (DesignActionArgumentVM arg in Arguments)
            {
                arg.SetValue(arg.GetDefaultValue());
            }
        }

        public AbstractModel GetModel()
        {
            return Model;
        }

        /// <summary>
        /// The next selection goes to the action that takes the removed one's place, or to the
        /// trigger. Example: with actions [A,B,C], deleting B at index 1 leaves [A,C]; the count 2
        /// is greater than 1, so C is chosen. Deleting C at index 2 leaves a count of 2, which is
        /// not greater than 2, so the trigger is chosen. Without a trigger nothing is removed and
        /// null is returned.
        /// </summary>
        public ISelectableObject Delete(string strNewSelectionReferenceTag, bool isPopupAllowed = true)
        {
            if (Trigger != null)
            {
                ISelectableObject refNewSelected = null;
                int iIndex = Trigger.Actions.IndexOf(this);

                Trigger.RemoveAction(this);

                refNewSelected = Trigger;

                if (Trigger.Actions.Count > iIndex)
                {
                    refNewSelected = Trigger.Actions[iIndex];
                }

                // The caller's tag is added to the returned object, so the caller must release it
                // with the same tag.
                refNewSelected.AddReference(strNewSelectionReferenceTag);

                return refNewSelected;
            }

            return null;
        }

        public virtual void StartPreview()
        {
        }

        public virtual void StopPreview()
        {
        }

        /// <summary>
        /// A CompositeModel resolves to a local design composite; a RemoteCompositeModel that is
        /// not a RemotePresentationModel resolves to a remote one; any other target, or null, gives
        /// null. The tag goes to the manager, as GetActionTarget does before releasing the same
        /// tag.
        /// </summary>
        public virtual AbstractDesignCompositeVM GetTarget(string strTargetReferenceTag)
        {
            if (Target != null)
            {
                if (Target is CompositeModel)
                {
                    return ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(Target as CompositeModel, strTargetReferenceTag);
                }
                else if (Target is RemoteCompositeModel && !(Target is RemotePresentationModel))
                {
                    return ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(Target as RemoteCompositeModel, strTargetReferenceTag);
                }
            }

            return null;
        }
        /// <summary>
        /// Update the context of all values of the action 
        /// </summary>
        /// <param name="strSourceContextPath"></param>
        /// <param name="strTargetContextPath"></param>
        public void ChangeVisualContext(string strSourceContextPath, string strTargetContextPath)
        {
            // Each argument moves its own value from the source context path to the target context
            // path.
            foreach (DesignActionArgumentVM refArg in Arguments)
            {
                refArg.ChangeValueContext(strSourceContextPath, strTargetContextPath);
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            if (Arguments != null)
            {
                Arguments.Dispose();
                Arguments = null;
            }

            if (m_refSelectionService != null)
            {
                m_refSelectionService.SelectionChanged -= OnSelectionChanged;
                m_refSelectionService = null;
            }

            Model = null;
            Definition = null;

            base.Dispose();
        }

        private static bool IsNotEmpty(string item)
        {
            // Strings made only of whitespace count as empty, the same as null or "".
            return !String.IsNullOrWhiteSpace(item);
        }

        /// <summary>
        /// Get target of den action 
        /// </summary>
        public static object GetActionTarget(IIFWServicesLocator refServicesLocator, ActionModel refActionModel, CompositeModel refOwnerModel)
        {
            if (refActionModel is InvokeServiceModel)
            {
                if ((refActionModel as InvokeServiceModel).Target != null)
                {
                    if ((refActionModel as InvokeServiceModel).Target is LocalTargetReferenceModel)
                    {
                        PropertyValueModel localTarget = ((refActionModel as InvokeServiceModel).Target as LocalTargetReferenceModel).Target;
                        if (localTarget is BindingPropertyValueModel)
                        {
                            if (refOwnerModel is VisualModel)
                            {
                                DesignLocalCompositeVM refComposite = refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refOwnerModel, "DAc_GT");
                                // The binding's PropertyPath is resolved in the context of the
                                // owner visual's design composite.
                                VisualModel refResultModel = (refComposite as DesignLocalVisualVM).GetVisualInContext((localTarget as BindingPropertyValueModel).PropertyPath);
                                // Released before the null check, so the reference does not leak
                                // when the exception below is thrown.
                                refComposite.RemoveReference("DAc_GT");

                                if (refResultModel == null)
                                {
                                    throw new Exception("[Invalid case] Invalid binding expression in template... ");
                                }

                                return refResultModel;
                            }
                            else
                            {
                                throw new Exception("[Invalid case] Template binding on an external asset ?!");
                            }
                        }
                        else
                        {
                            return ((refActionModel as InvokeServiceModel).Target as LocalTargetReferenceModel).Target.Data as CompositeModel;
                        }
                    }
                    else if ((refActionModel as InvokeServiceModel).Target is RemoteTargetReferenceModel)
                    {
                        return ((refActionModel as InvokeServiceModel).Target as RemoteTargetReferenceModel).Target;
                    }
                }
                else
                {
                    return null;
                }
            }
            else if (refActionModel is RemoteActionModel)
            {
                return (refActionModel as RemoteActionModel).Target;
            }

            return null;
        }

        public void ExecuteSelect(object objParam)
        {
            // Resolves the service again through the locator instead of using the cached field,
            // which is null after Dispose.
            ISelectionService selectionService = ServicesLocator.Resolve<ISelectionService>();
            selectionService.Select(this, true);
        }
        public bool CanExecuteSelect(object objParam)
        {
            // Once the action is selected the command turns off, until IsSelected becomes false
            // again.
            return !IsSelected;
        }
        #endregion
    }
}
