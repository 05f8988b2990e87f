/*
 * Backs a trigger editor. It attaches to a design trigger and its composite, mirrors the trigger's
 * conditions as a synchronized collection of condition editors, and keeps the conditions operator,
 * the view type and the binding client in step between itself, the trigger's conditions model and
 * each editor. Initialize drives the setup: setting DesignComposite, then DesignTrigger, then
 * BindingServiceClient runs each property's Handle…Changed method, which unhooks and releases the
 * old value and hooks the new one. The operator flows both ways: the model's OperatorChanged event
 * updates ConditionsOperator, and a local change is written back to the model inside an undo
 * recording. Editor titles are renumbered with an AND/OR prefix whenever the collection or the
 * operator changes, and the view type switches to binding values while the binding picker is
 * opening.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Composer.Common.Editors.TriggerConditionEditors;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.ViewModels.TriggerEditors
{
    public abstract class TriggerEditorVM : IFWViewModel, ITriggerEditor
    {
        #region properties

        #region Label

        /// <summary>
        /// Starts as an empty string. The setter raises "Label" only when the text actually
        /// changes, so assigning the same text is silent.
        /// </summary>
        protected string m_refLabel = "";
        public string Label
        {
            get { return m_refLabel; }
            set
            {
                if (m_refLabel != value)
                {
                    m_refLabel = value;
                    NotifyPropertyChanged("Label");
                }
            }
        }
        #endregion

        #region ViewType

        /// <summary>
        /// Holds the enum's default value until UpdateViewType runs, which Initialize calls once
        /// the binding client exists.
        /// </summary>
        protected NamedValueViewTypes m_refViewType;
        public NamedValueViewTypes ViewType
        {
            get { return m_refViewType; }
            // This setter sets the pattern for the handled properties below. It captures the old
            // value, stores the new one, runs the Handle…Changed hook, raises PropertyChanged,
            // then raises the typed event with the old and new values. Listeners of either
            // notification therefore see editors already updated by the hook. An equal value skips
            // all three steps.
            set
            {
                NamedValueViewTypes refOldValue = m_refViewType;
                if (m_refViewType != value)
                {
                    this.m_refViewType = value;
                    HandleViewTypeChanged(refOldValue, this.m_refViewType);
                    NotifyPropertyChanged("ViewType");
                    RaiseViewTypeChanged(refOldValue, this.m_refViewType);
                }
            }
        }

        /// <summary>
        /// Carries both the old and the new view type. It is raised only after
        /// HandleViewTypeChanged has pushed the new value to every condition editor.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewTypes> ViewTypeChanged;
        protected void RaiseViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            if (null != this.ViewTypeChanged)
                this.ViewTypeChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewTypes>(refOldValue, refNewValue));
        }

        #endregion

        #region Description

        protected string m_refDescription = "";
        public string Description
        {
            get { return m_refDescription; }
            set
            {
                if (m_refDescription != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        #endregion

        #region ServicesLocator

        /// <summary>
        /// Set once in the constructor; the private setter keeps other classes from replacing it.
        /// It is passed to undo recording, to binding client creation and to each new condition
        /// editor.
        /// </summary>
        IIFWServicesLocator m_refServicesLocator;
        public IIFWServicesLocator ServicesLocator
        {
            get { return this.m_refServicesLocator; }
            private set
            {
                if (this.m_refServicesLocator != value)
                {
                    this.m_refServicesLocator = value;
                }
            }
        }
        #endregion

        #region DesignComposite

        /// <summary>
        /// Editors built by CreateConditionEditor receive the composite held here at the time they
        /// are created, so this must be set before DesignTrigger.
        /// </summary>
        protected AbstractDesignCompositeVM m_refDesignComposite;
        public AbstractDesignCompositeVM DesignComposite
        {
            get { return m_refDesignComposite; }
            set
            {
                // No typed event is raised for this property, only PropertyChanged, after the
                // reference tags have moved.
                AbstractDesignCompositeVM refOldValue = this.m_refDesignComposite;
                if (this.m_refDesignComposite != value)
                {
                    this.m_refDesignComposite = value;
                    HandleDesignCompositeChanged(refOldValue, value);
                    NotifyPropertyChanged("DesignComposite");
                }
            }
        }

        #endregion

        #region DesignTrigger

        /// <summary>
        /// The trigger being edited. Assigning it rebuilds the whole condition editor collection
        /// and rebinds ConditionsModel through HandleDesignTriggerChanged.
        /// </summary>
        protected DesignTriggerVM m_refDesignTrigger;
        public DesignTriggerVM DesignTrigger
        {
            get { return m_refDesignTrigger; }
            set
            {
                DesignTriggerVM refOldValue = m_refDesignTrigger;
                if (this.m_refDesignTrigger != value)
                {
                    this.m_refDesignTrigger = value;
                    HandleDesignTriggerChanged(refOldValue, this.m_refDesignTrigger);
                    NotifyPropertyChanged("DesignTrigger");
                    RaiseDesignTriggerChanged(refOldValue, this.m_refDesignTrigger);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignTriggerVM> DesignTriggerChanged;
        protected void RaiseDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (null != this.DesignTriggerChanged)
                this.DesignTriggerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerVM>(refOldValue, refNewValue));
        }

        #endregion

        #region ConditionsModel

        /// <summary>
        /// Taken from DesignTrigger.ConditionsModel and refreshed through the trigger's
        /// ConditionsModelChanged event. It is null while no trigger is attached.
        /// </summary>
        protected ConditionsListModel m_refConditionsModel;
        public ConditionsListModel ConditionsModel
        {
            get { return m_refConditionsModel; }
            set
            {
                ConditionsListModel refOldValue = m_refConditionsModel;
                if (this.m_refConditionsModel != value)
                {
                    this.m_refConditionsModel = value;
                    HandleConditionsModelChanged(refOldValue, this.m_refConditionsModel);
                    NotifyPropertyChanged("ConditionsModel");
                    RaiseConditionsModelChanged(refOldValue, this.m_refConditionsModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ConditionsListModel> ConditionsModelChanged;
        protected void RaiseConditionsModelChanged(ConditionsListModel refOldValue, ConditionsListModel refNewValue)
        {
            if (null != this.ConditionsModelChanged)
                this.ConditionsModelChanged(this, new IFWPropertyChangedEventArgs<ConditionsListModel>(refOldValue, refNewValue));
        }

        #endregion

        #region ConditionsOperator

        /// <summary>
        /// Local copy of the model's operator, kept equal to ConditionsModel.Operator in both
        /// directions. It decides the AND/OR prefix of the condition titles.
        /// </summary>
        protected ConditionsListOperator m_refConditionsOperator;
        public ConditionsListOperator ConditionsOperator
        {
            get { return m_refConditionsOperator; }
            set
            {
                ConditionsListOperator refOldValue = m_refConditionsOperator;
                if (m_refConditionsOperator != value)
                {
                    this.m_refConditionsOperator = value;
                    HandleConditionsOperatorChanged(refOldValue, this.m_refConditionsOperator);
                    NotifyPropertyChanged("ConditionsOperator");
                    RaiseConditionsOperatorChanged(refOldValue, this.m_refConditionsOperator);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ConditionsListOperator> ConditionsOperatorChanged;
        protected void RaiseConditionsOperatorChanged(ConditionsListOperator refOldValue, ConditionsListOperator refNewValue)
        {
            if (null != this.ConditionsOperatorChanged)
                this.ConditionsOperatorChanged(this, new IFWPropertyChangedEventArgs<ConditionsListOperator>(refOldValue, refNewValue));
        }

        #endregion

        #region ConditionEditorsCount

        /// <summary>
        /// Mirrors ConditionEditors.Count(). It is recalculated when the collection is replaced or
        /// an item is added or removed, and reset to 0 when the old collection is detached.
        /// </summary>
        protected int m_refConditionEditorsCount;
        public int ConditionEditorsCount
        {
            get { return m_refConditionEditorsCount; }
            set
            {
                int refOldValue = m_refConditionEditorsCount;
                if (m_refConditionEditorsCount != value)
                {
                    m_refConditionEditorsCount = value;
                    NotifyPropertyChanged("ConditionEditorsCount");
                    RaiseConditionEditorsCountChanged(refOldValue, m_refConditionEditorsCount);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> ConditionEditorsCountChanged;
        protected void RaiseConditionEditorsCountChanged(int refOldValue, int refNewValue)
        {
            if (null != this.ConditionEditorsCountChanged)
                this.ConditionEditorsCountChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
        }

        #endregion

        #region ConditionEditors

        /// <summary>
        /// Built anew for each DesignTrigger and disposed when that trigger is replaced. It is null
        /// while no trigger is attached.
        /// </summary>
        protected IFWSynchronizedCollection<DesignTriggerConditionVM, TriggerConditionEditorVM> m_refConditionEditors;
        [IFWRegisterChildrenCollection]
        public IFWSynchronizedCollection<DesignTriggerConditionVM, TriggerConditionEditorVM> ConditionEditors
        {
            get { return m_refConditionEditors; }
            set
            {
                IFWSynchronizedCollection<DesignTriggerConditionVM, TriggerConditionEditorVM> refOldValue = m_refConditionEditors;
                if (m_refConditionEditors != value)
                {
                    m_refConditionEditors = value;
                    HandleConditionEditorsChanged(refOldValue, m_refConditionEditors);
                    NotifyPropertyChanged("ConditionEditors");
                    RaiseConditionEditorsChanged(refOldValue, m_refConditionEditors);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerConditionVM, TriggerConditionEditorVM>> ConditionEditorsChanged;
        protected void RaiseConditionEditorsChanged(IFWSynchronizedCollection<DesignTriggerConditionVM, TriggerConditionEditorVM> refOldValue, IFWSynchronizedCollection<DesignTriggerConditionVM, TriggerConditionEditorVM> refNewValue)
        {
            if (null != this.ConditionEditorsChanged)
                this.ConditionEditorsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignTriggerConditionVM, TriggerConditionEditorVM>>(refOldValue, refNewValue));
        }

        #endregion

        #region BindingServiceClient

        /// <summary>
        /// Owned by this editor: replacing or clearing it disposes the previous client. Each
        /// condition editor is given this same instance.
        /// </summary>
        protected BindingServiceClientVM m_refBindingServiceClient;
        public BindingServiceClientVM BindingServiceClient
        {
            get { return m_refBindingServiceClient; }
            set
            {
                BindingServiceClientVM refOldValue = this.m_refBindingServiceClient;
                if (m_refBindingServiceClient != value)
                {
                    this.m_refBindingServiceClient = value;
                    HandleBindingServiceClientChanged(refOldValue, m_refBindingServiceClient);
                    NotifyPropertyChanged("BindingServiceClient");
                    RaiseBindingServiceClientChanged(refOldValue, m_refBindingServiceClient);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<BindingServiceClientVM> BindingServiceClientChanged;
        protected void RaiseBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            if (null != this.BindingServiceClientChanged)
                this.BindingServiceClientChanged(this, new IFWPropertyChangedEventArgs<BindingServiceClientVM>(refOldValue, refNewValue));
        }

        #endregion

        #region commands

        #region AddTriggerCondition

        /// <summary>
        /// Its availability comes from CanExecuteAddTriggerCondition. The setter is protected, so
        /// derived editors may swap in another command.
        /// </summary>
        public IFWDelegateCommand AddTriggerCondition
        {
            get;
            protected set;
        }

        #endregion

        #region SwitchConditionsOperator

        public IFWDelegateCommand SwitchConditionsOperator
        {
            get;
            protected set;
        }

        #endregion
        #endregion

        #endregion

        #region constructors

        /// <summary>
        /// Only the commands are created here; the data is attached later in Initialize. Right
        /// after construction DesignTrigger is null, so both commands report that they cannot
        /// execute.
        /// </summary>
        public TriggerEditorVM(IIFWServicesLocator refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;

            this.AddTriggerCondition = new IFWDelegateCommand(new System.Action<object>(this.ExecuteAddTriggerCondition), new System.Predicate<object>(this.CanExecuteAddTriggerCondition));
            this.SwitchConditionsOperator = new IFWDelegateCommand(new System.Action<object>(this.ExecuteSwitchConditionsOperator), new System.Predicate<object>(this.CanExecuteSwitchConditionsOperator));
        }

        #endregion

        #region methods

        #region protected

        /// <summary>
        /// Follows the trigger when it replaces its conditions model; the ConditionsModel setter
        /// then moves the operator subscription to the new model.
        /// </summary>
        protected void OnTriggerConditionsModelChanged(object sender, IFWPropertyChangedEventArgs<ConditionsListModel> args)
        {
            this.ConditionsModel = args.NewValue;
        }

        /// <summary>
        /// Copies the model's new operator into ConditionsOperator. Because the values now match,
        /// HandleConditionsOperatorChanged writes nothing back and records no undo action; it only
        /// refreshes the titles.
        /// </summary>
        protected void OnConditionsModelOperatorChanged(object sender, IFWPropertyChangedEventArgs<ConditionsListOperator> args)
        {
            this.ConditionsOperator = args.NewValue;
        }

        /// <summary>
        /// Each added editor is tagged and given the current binding client and view type. The
        /// count and numbering are then refreshed so the new editor gets its title.
        /// </summary>
        protected void OnConditionEditorsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as TriggerConditionEditorVM).AddReference("TE_CE");
            (e.Param as TriggerConditionEditorVM).BindingServiceClient = BindingServiceClient;
            (e.Param as TriggerConditionEditorVM).ViewType = ViewType;
            ConditionEditorsCount = ConditionEditors.Count();
            UpdateConditionEditorsTitles();
        }

        /// <summary>
        /// Clears the binding client before releasing the "TE_CE" tag, then renumbers the remaining
        /// editors. For example, removing Condition 2 of three turns Condition 3 into Condition 2.
        /// </summary>
        protected void OnConditionEditorsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as TriggerConditionEditorVM).BindingServiceClient = null;
            (e.Param as TriggerConditionEditorVM).RemoveReference("TE_CE");
            ConditionEditorsCount = ConditionEditors.Count();
            UpdateConditionEditorsTitles();
        }

        /// <summary>
        /// The picker state decides the view type, so every change to it re-runs UpdateViewType.
        /// </summary>
        protected void OnIsPickerInOpeningStateChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateViewType();
        }
        #endregion

        #region command methods

        /// <summary>
        /// The start/stop pair groups the addition under one named undo action. This requires a
        /// non-null DesignTrigger, which CanExecuteAddTriggerCondition checks when the method is
        /// invoked through the command.
        /// </summary>
        public void ExecuteAddTriggerCondition(object objParam)
        {
            UndoHelper.TryStartActionRecording(ServicesLocator, "Adding a trigger condition");

            DesignTrigger.AddCondition();

            UndoHelper.TryStopActionRecording(ServicesLocator);
        }

        /// <summary>
        /// True only when a trigger is attached and every existing condition has a left operand
        /// whose Value is a DesignBindingValueVM. An empty condition list passes, since Any finds
        /// nothing. Example: with two conditions where the second has a null LeftOperand, Any is
        /// true, so the result is false until that operand is set.
        /// </summary>
        public bool CanExecuteAddTriggerCondition(object objParam)
        {
            return ((DesignTrigger != null) && 
                (DesignTrigger.Conditions.Any(
                    item => (item.LeftOperand == null) || !(item.LeftOperand.Value is DesignBindingValueVM)) == 
                    false));
        }

        /// <summary>
        /// Uses the same undo grouping as adding. If the trigger changes its model's operator, the
        /// change comes back here through OnConditionsModelOperatorChanged.
        /// </summary>
        public void ExecuteSwitchConditionsOperator(object objParam)
        {
            UndoHelper.TryStartActionRecording(ServicesLocator, "Switching the trigger operator");

            DesignTrigger.SwitchConditionsOperator();

            UndoHelper.TryStopActionRecording(ServicesLocator);
        }

        /// <summary>
        /// Requires at least two conditions. With a single condition the operator has no visible
        /// effect, because only conditions after the first get a prefix.
        /// </summary>
        public bool CanExecuteSwitchConditionsOperator(object objParam)
        {
            return ((DesignTrigger != null) && 
                (DesignTrigger.Conditions.Count() > 1));
        }

        #endregion

        #region virtual

        /// <summary>
        /// Keeps every existing editor's view type equal to this editor's. Editors added later copy
        /// it in OnConditionEditorsItemAdded.
        /// </summary>
        protected virtual void HandleViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            if (ConditionEditors != null)
            {
                foreach (TriggerConditionEditorVM conditionEditor in ConditionEditors)
                {
                    conditionEditor.ViewType = refNewValue;
                }
            }
        }

        /// <summary>
        /// A composite held here carries the "DTEd_ADC" tag once. The tag is removed from the old
        /// value before it is added to the new one, so a swap keeps the counts balanced.
        /// </summary>
        protected virtual void HandleDesignCompositeChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DTEd_ADC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DTEd_ADC");
            }
        }

        /// <summary>
        /// The teardown order matters. Setting ConditionsModel to null first unhooks the operator
        /// handler from the old model; then the trigger event is unhooked, the editors lose their
        /// binding client, and the collection is disposed and cleared, which resets the count to 0.
        /// </summary>
        protected virtual void HandleDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DTEd_DTr");
                ConditionsModel = null;
                refOldValue.ConditionsModelChanged -= OnTriggerConditionsModelChanged;
                if (ConditionEditors != null)
                {
                    foreach (TriggerConditionEditorVM item in ConditionEditors)
                    {
                        item.BindingServiceClient = null;
                    }
                    ConditionEditors.Dispose();
                    ConditionEditors = null;
                }
            }

            // Setting ConditionEditors runs HandleConditionEditorsChanged, which hooks ItemAdded
            // and ItemRemoved and tags the editors. The loop after it hands the binding client and
            // view type to the editors already present in the new collection.
            if (refNewValue != null)
            {
                refNewValue.AddReference("DTEd_DTr");
                refNewValue.ConditionsModelChanged += new IFWPropertyChangedEventHandler<ConditionsListModel>(this.OnTriggerConditionsModelChanged);
                // The collection tracks the trigger's "Conditions" and builds editors through
                // CreateConditionEditor. EvaluateConditionEditorCreation accepts every candidate,
                // so each condition gets an editor.
                ConditionEditors = new IFWSynchronizedCollection<DesignTriggerConditionVM, TriggerConditionEditorVM>(refNewValue, "Conditions", new ItemEvaluationDelegate<DesignTriggerConditionVM>(EvaluateConditionEditorCreation), new ItemCreatorDelegate<DesignTriggerConditionVM, TriggerConditionEditorVM>(CreateConditionEditor), new FinalizeRemoveItemDelegate<TriggerConditionEditorVM>(FinalizeConditionEditor));
                foreach (TriggerConditionEditorVM item in ConditionEditors)
                {
                    item.BindingServiceClient = BindingServiceClient;
                    item.ViewType = ViewType;
                }
                // Assigned last, so the operator copied from the model is applied after the
                // editors exist and their titles get the right prefix.
                ConditionsModel = refNewValue.ConditionsModel;
            }
        }

        /// <summary>
        /// Keeps a single OperatorChanged subscription, on the current model only, so operator
        /// changes from a detached model no longer reach this editor.
        /// </summary>
        protected virtual void HandleConditionsModelChanged(ConditionsListModel refOldValue, ConditionsListModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.OperatorChanged -= new IFWPropertyChangedEventHandler<ConditionsListOperator>(OnConditionsModelOperatorChanged);
                // Resetting to the default keeps the view from showing the detached model's
                // operator while no model is attached. The reset is made only when no new model
                // follows, so ConditionsModel is already null and nothing is written to a model.
                if (refNewValue == null)
                    ConditionsOperator = default(ConditionsListOperator);
            }

            if (refNewValue != null)
            {
                refNewValue.OperatorChanged += new IFWPropertyChangedEventHandler<ConditionsListOperator>(OnConditionsModelOperatorChanged);
                // Pulls in the model's operator. Since the values then match,
                // HandleConditionsOperatorChanged does not write the operator back.
                ConditionsOperator = refNewValue.Operator;
            }
        }

        /// <summary>
        /// Writes to the model only when its operator differs. This avoids an empty undo action and
        /// ends the loop with OnConditionsModelOperatorChanged. Titles are refreshed in every case,
        /// because the prefix depends on the operator.
        /// </summary>
        protected virtual void HandleConditionsOperatorChanged(ConditionsListOperator refOldValue, ConditionsListOperator refNewValue)
        {
            if (ConditionsModel != null && ConditionsModel.Operator != refNewValue)
            {
                UndoHelper.TryStartActionRecording(ServicesLocator, "Changing the trigger's conditions operator");
                ConditionsModel.Operator = refNewValue;
                UndoHelper.TryStopActionRecording(ServicesLocator);
            }
            UpdateConditionEditorsTitles();
        }

        protected bool EvaluateConditionEditorCreation(DesignTriggerConditionVM refCandidate)
        {
            return true;
        }

        /// <summary>
        /// The editor is bound to the current composite, the trigger and its own condition.
        /// DesignTrigger is already set when HandleDesignTriggerChanged builds the collection,
        /// because the setter stores the value before calling the hook.
        /// </summary>
        protected TriggerConditionEditorVM CreateConditionEditor(DesignTriggerConditionVM refSource)
        {
            return new TriggerConditionEditorVM(ServicesLocator, DesignComposite, DesignTrigger, refSource);
        }

        protected void FinalizeConditionEditor(TriggerConditionEditorVM refItem)
        {
        }

        /// <summary>
        /// While a collection is attached here, each of its editors carries "TE_CE". The tag is
        /// added on attach or ItemAdded and removed on detach or ItemRemoved, and the event
        /// handlers move with the collection.
        /// </summary>
        protected virtual void HandleConditionEditorsChanged(IFWSynchronizedCollection<DesignTriggerConditionVM, TriggerConditionEditorVM> refOldValue, IFWSynchronizedCollection<DesignTriggerConditionVM, TriggerConditionEditorVM> refNewValue)
        {
            if (refOldValue != null)
            {
                ConditionEditorsCount = 0;
                refOldValue.ItemAdded -= new System.EventHandler<IFWGenericEventArgs<object>>(this.OnConditionEditorsItemAdded);
                refOldValue.ItemRemoved -= new System.EventHandler<IFWGenericEventArgs<object>>(this.OnConditionEditorsItemRemoved);
                foreach (TriggerConditionEditorVM editor in refOldValue)
                {
                    editor.RemoveReference("TE_CE");
                }
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += new System.EventHandler<IFWGenericEventArgs<object>>(this.OnConditionEditorsItemAdded);
                refNewValue.ItemRemoved += new System.EventHandler<IFWGenericEventArgs<object>>(this.OnConditionEditorsItemRemoved);
                foreach (TriggerConditionEditorVM editor in refNewValue)
                {
                    editor.AddReference("TE_CE");
                }
                ConditionEditorsCount = ConditionEditors.Count();
            }
            UpdateConditionEditorsTitles();
        }

        /// <summary>
        /// The old client is unsubscribed before it is disposed. Every editor then receives the new
        /// client, and the view type is recomputed; for example, clearing the client yields
        /// eEditingValues.
        /// </summary>
        protected virtual void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.IsPickerInOpeningStateChanged -= OnIsPickerInOpeningStateChanged;
                refOldValue.Dispose();
            }

            if (refNewValue != null)
            {
                refNewValue.IsPickerInOpeningStateChanged += OnIsPickerInOpeningStateChanged;
            }

            if (ConditionEditors != null)
            {
                foreach (TriggerConditionEditorVM editor in ConditionEditors)
                {
                    editor.BindingServiceClient = refNewValue;
                }
            }

            UpdateViewType();
        }

        /// <summary>
        /// Numbers the editors from 1 in collection order, and only the second and later ones get
        /// an operator prefix. Example with And and three editors: "Condition 1", "AND Condition
        /// 2", "AND Condition 3". An operator other than And or Or leaves the prefix empty.
        /// </summary>
        protected void UpdateConditionEditorsTitles()
        {
            if (ConditionEditors != null)
            {
                int i = 1;
                string conditionTitle;
                foreach (TriggerConditionEditorVM conditionEditor in ConditionEditors)
                {
                    conditionTitle = "";
                    if (i != 1)
                    {
                        if (ConditionsOperator == ConditionsListOperator.And)
                        {
                            conditionTitle = "AND ";
                        }
                        else if (ConditionsOperator == ConditionsListOperator.Or)
                        {
                            conditionTitle = "OR ";
                        }
                    }
                    conditionTitle += "Condition " + (i++).ToString();
                    conditionEditor.ConditionTitle = conditionTitle;
                }
            }
        }

        /// <summary>
        /// Assigning ViewType its current value does nothing, so repeated calls are harmless; an
        /// actual change propagates to every editor.
        /// </summary>
        protected void UpdateViewType()
        {
            if (BindingServiceClient != null && BindingServiceClient.IsPickerInOpeningState)
            {
                ViewType = NamedValueViewTypes.eBindingValues;
            }
            else
            {
                ViewType = NamedValueViewTypes.eEditingValues;
            }
        }

        #endregion
        #endregion

        #region ICustomEditor

        /// <summary>
        /// The order is required. DesignComposite goes before DesignTrigger so new editors receive
        /// the composite, and BindingServiceClient goes after DesignTrigger so the client is pushed
        /// to the editors that now exist. With a null trigger, Label and Description keep their
        /// previous values.
        /// </summary>
        public virtual void Initialize(AbstractDesignCompositeVM refDesignComposite, DesignTriggerVM refDesignTrigger)
        {
            DesignComposite = refDesignComposite;
            DesignTrigger = refDesignTrigger;
            if (refDesignTrigger != null)
            {
                Label = refDesignTrigger.Definition.Name;
                Description = refDesignTrigger.Definition.Description;
            }

            // The cast yields null when the composite is not a DesignLocalCompositeVM.
            var bindingPanelContext = new TriggerBindingPanelContext(DesignComposite as DesignLocalCompositeVM, DesignTrigger);

            // Assigning a new client disposes any client created by an earlier Initialize call on
            // this editor.
            BindingServiceClient = new BindingServiceClientVM(this.ServicesLocator, bindingPanelContext);
            UpdateViewType();
        }
        #endregion

        #region IFWDisposableObject

        /// <summary>
        /// Setting these to null runs the change handlers. They release references, unhook events
        /// and dispose the condition editors and the binding client before the base class is disposed.
        /// </summary>
        public override void Dispose()
        {
            DesignComposite = null;
            DesignTrigger = null;
            BindingServiceClient = null;

            base.Dispose();
        }
        #endregion
    }
}
