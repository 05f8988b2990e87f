/*
 * Backs the editor for one trigger comparison condition. It holds the condition, its trigger and
 * composite, two operand editors and the list of operators offered for the left operand's type.
 * Every notifying setter follows the same order: store the value, run its Handle method, notify,
 * then raise its typed event if it has one. The Handle method moves references and event
 * subscriptions, so the constructor wires everything just by assigning properties, and Dispose
 * undoes it by nulling them. Operator choices flow both ways between SelectedOperator and the
 * condition model's Operator. Two ignore flags keep each direction from echoing back into the
 * other.
 */
using SellaNex.MVVM.ViewModel;
using System;
using System.Linq;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Editors.TriggerConditionEditors
{
    /// <summary>
    /// this class represents a view model for design trigger conditions editing
    /// </summary>
    public class TriggerConditionEditorVM : IFWViewModel
    {
        #region Properties
        /// <summary>
        /// Gets the services locator ref.
        /// </summary>
        /// <value>
        /// The services locator ref.
        /// </value>
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            // Only the constructor assigns this. Unlike the other setters, it runs no handler and
            // raises no event. The undo helper calls read it, so it must be set before anything
            // that selects an operator or deletes the condition.
            private set
            {
                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;
                }
            }
        }

        private IIFWServicesLocator m_refServicesLocator;
        
        /// <summary>
        /// Gets or sets the type of the view.
        /// </summary>
        /// <value>
        /// The type of the view.
        /// </value>
        public NamedValueViewTypes ViewType
        {
            get { return m_refViewType; }
            // The old value is captured before the field is overwritten because both the handler
            // and the typed event need it. The operand editors are updated before
            // NotifyPropertyChanged, so bindings refreshed by the notification already see editors
            // with the new view type.
            set
            {
                var currentViewType = m_refViewType;
                if (m_refViewType != value)
                {
                    m_refViewType = value;
                    HandleViewTypeChanged(currentViewType, m_refViewType);

                    NotifyPropertyChanged("ViewType");
                    RaiseViewTypeChanged(currentViewType, m_refViewType);
                }
            }
        }
        /// <summary>
        /// Starts at the enum default. HandleLeftOperandEditionChanged and
        /// HandleRightOperandEditionChanged copy it into each newly assigned operand editor, so
        /// editors created later still match it.
        /// </summary>
        protected NamedValueViewTypes m_refViewType;

        /// <summary>
        /// Occurs when ViewType changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewTypes> ViewTypeChanged;
        /// <summary>
        /// Called after NotifyPropertyChanged, and only when the value actually changed. It carries
        /// both the old and the new value, and does nothing when there are no subscribers.
        /// </summary>
        protected void RaiseViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            if (ViewTypeChanged != null)
            {
                ViewTypeChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewTypes>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets the delete condition command.
        /// </summary>
        public IFWDelegateCommand DeleteCondition { get; protected set; }

        /// <summary>
        /// Gets or sets the condition title.
        /// </summary>
        /// <value>
        /// The condition title.
        /// </value>
        public string ConditionTitle
        {
            get { return m_refConditionTitle; }
            // A plain notified value. Nothing in this class reads or writes it, so it has no
            // handler and no typed event.
            set
            {
                if (m_refConditionTitle != value)
                {
                    m_refConditionTitle = value;
                    NotifyPropertyChanged("ConditionTitle");
                }
            }
        }
        protected string m_refConditionTitle;

        /// <summary>
        /// Gets or sets the design composite.
        /// </summary>
        /// <value>
        /// The design composite.
        /// </value>
        public AbstractDesignCompositeVM DesignComposite
        {
            get { return m_refDesignComposite; }
            // Moves the tagged reference from the old composite to the new one before notifying,
            // and raises no typed event. UpdateAvailableOperators reads this property, so it has
            // to be set before the condition is assigned.
            set
            {
                var currentValue = m_refDesignComposite;
                if (m_refDesignComposite != value)
                {
                    m_refDesignComposite = value;
                    HandleDesignCompositeChanged(currentValue, value);
                    NotifyPropertyChanged("DesignComposite");
                }
            }
        }
        protected AbstractDesignCompositeVM m_refDesignComposite;

        /// <summary>
        /// Gets or sets the design trigger.
        /// </summary>
        /// <value>
        /// The design trigger.
        /// </value>
        public DesignTriggerVM DesignTrigger
        {
            get { return m_refDesignTrigger; }
            // Assigned before DesignTriggerCondition in the constructor. UpdateAvailableOperators
            // passes it as the trigger context when it resolves the left operand's binding source.
            set
            {
                var currentValue = m_refDesignTrigger;
                if (m_refDesignTrigger != value)
                {
                    m_refDesignTrigger = value;
                    HandleDesignTriggerChanged(currentValue, m_refDesignTrigger);

                    NotifyPropertyChanged("DesignTrigger");
                    RaiseDesignTriggerChanged(currentValue, m_refDesignTrigger);
                }
            }
        }
        protected DesignTriggerVM m_refDesignTrigger;

        public event IFWPropertyChangedEventHandler<DesignTriggerVM> DesignTriggerChanged;
        protected void RaiseDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (DesignTriggerChanged != null)
            {
                DesignTriggerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the design trigger condition.
        /// </summary>
        /// <value>
        /// The design trigger condition.
        /// </value>
        public DesignTriggerConditionVM DesignTriggerCondition
        {
            get { return m_refDesignTriggerCondition; }
            // Most of the wiring hangs off this setter. Its handler sets LeftConditionArgument,
            // rebuilds AvailableOperators and sets ConditionModel. By the time listeners are
            // notified, the operator list and the selection already belong to the new condition.
            set
            {
                var currentValue = m_refDesignTriggerCondition;
                if (m_refDesignTriggerCondition != value)
                {
                    m_refDesignTriggerCondition = value;
                    HandleDesignTriggerConditionChanged(currentValue, m_refDesignTriggerCondition);

                    NotifyPropertyChanged("DesignTriggerCondition");
                    RaiseDesignTriggerConditionChanged(currentValue, m_refDesignTriggerCondition);
                }
            }
        }
        protected DesignTriggerConditionVM m_refDesignTriggerCondition;

        public event IFWPropertyChangedEventHandler<DesignTriggerConditionVM> DesignTriggerConditionChanged;
        protected void RaiseDesignTriggerConditionChanged(DesignTriggerConditionVM refOldValue, DesignTriggerConditionVM refNewValue)
        {
            if (DesignTriggerConditionChanged != null)
            {
                DesignTriggerConditionChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerConditionVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the left condition argument.
        /// </summary>
        /// <value>
        /// The left condition argument.
        /// </value>
        public DesignTriggerConditionArgumentVM LeftConditionArgument
        {
            get { return m_refLeftConditionArgument; }
            // Set only from HandleDesignTriggerConditionChanged. Its handler moves the
            // ValueChanged subscription that rebuilds the operator list whenever the left
            // operand's value changes.
            set
            {
                var currentValue = m_refLeftConditionArgument;
                if (m_refLeftConditionArgument != value)
                {
                    m_refLeftConditionArgument = value;
                    HandleLeftConditionArgumentChanged(currentValue, m_refLeftConditionArgument);

                    NotifyPropertyChanged("LeftConditionArgument");
                    RaiseLeftConditionArgumentChanged(currentValue, m_refLeftConditionArgument);
                }
            }
        }
        protected DesignTriggerConditionArgumentVM m_refLeftConditionArgument;

        public event IFWPropertyChangedEventHandler<DesignTriggerConditionArgumentVM> LeftConditionArgumentChanged;
        protected void RaiseLeftConditionArgumentChanged(DesignTriggerConditionArgumentVM refOldValue, DesignTriggerConditionArgumentVM refNewValue)
        {
            if (LeftConditionArgumentChanged != null)
            {
                LeftConditionArgumentChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerConditionArgumentVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the condition model.
        /// </summary>
        /// <value>
        /// The condition model.
        /// </value>
        public ComparisonConditionModel ConditionModel
        {
            get { return m_refConditionModel; }
            // Its handler moves the OperatorChanged subscription and re-syncs SelectedOperator.
            // For that reason the operator list should already match the left operand when a new
            // model is assigned.
            set
            {
                var currentValue = m_refConditionModel;
                if (m_refConditionModel != value)
                {
                    m_refConditionModel = value;
                    HandleConditionModelChanged(currentValue, m_refConditionModel);

                    NotifyPropertyChanged("ConditionModel");
                    RaiseConditionModelChanged(currentValue, m_refConditionModel);
                }
            }
        }
        protected ComparisonConditionModel m_refConditionModel;

        public event IFWPropertyChangedEventHandler<ComparisonConditionModel> ConditionModelChanged;

        protected void RaiseConditionModelChanged(ComparisonConditionModel refOldValue, ComparisonConditionModel refNewValue)
        {
            if (ConditionModelChanged != null)
            {
                ConditionModelChanged(this, new IFWPropertyChangedEventArgs<ComparisonConditionModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the left operand edition.
        /// </summary>
        /// <value>
        /// The left operand edition.
        /// </value>
        public NamedValueViewForEditionVM LeftOperandEdition
        {
            get { return m_refLeftOperandEdition; }
            // Replacing the editor clears the client from the old one. The new one receives the
            // current BindingServiceClient and ViewType before listeners are notified.
            set
            {
                var currentValue = m_refLeftOperandEdition;
                if (m_refLeftOperandEdition != value)
                {
                    m_refLeftOperandEdition = value;
                    HandleLeftOperandEditionChanged(currentValue, m_refLeftOperandEdition);

                    NotifyPropertyChanged("LeftOperandEdition");
                    RaiseLeftOperandEditionChanged(currentValue, m_refLeftOperandEdition);
                }
            }
        }
        protected NamedValueViewForEditionVM m_refLeftOperandEdition;

        /// <summary>
        /// Occurs when LeftOperandEdition changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewForEditionVM> LeftOperandEditionChanged;
        protected void RaiseLeftOperandEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            if (LeftOperandEditionChanged != null)
            {
                LeftOperandEditionChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewForEditionVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the right operand edition.
        /// </summary>
        /// <value>
        /// The right operand edition.
        /// </value>
        public NamedValueViewForEditionVM RightOperandEdition
        {
            get { return m_refRightOperandEdition; }
            // Follows the same steps as LeftOperandEdition: the old editor loses its client, and
            // the new one gets the current client and view type.
            set
            {
                var currentValue = m_refRightOperandEdition;
                if (m_refRightOperandEdition != value)
                {
                    m_refRightOperandEdition = value;
                    HandleRightOperandEditionChanged(currentValue, m_refRightOperandEdition);

                    NotifyPropertyChanged("RightOperandEdition");
                    RaiseRightOperandEditionChanged(currentValue, m_refRightOperandEdition);
                }
            }
        }
        protected NamedValueViewForEditionVM m_refRightOperandEdition;

        /// <summary>
        /// Occurs when RightOperandEdition changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewForEditionVM> RightOperandEditionChanged;

        /// <summary>
        /// Raises the <see cref = "E:RightOperandEditionChanged" /> event.
        /// </summary>
        protected void RaiseRightOperandEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            if (RightOperandEditionChanged != null)
            {
                RightOperandEditionChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewForEditionVM>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Gets or sets the selected operator.
        /// </summary>
        /// <value>
        /// The selected operator.
        /// </value> 
        public TriggerConditionType SelectedOperator
        {
            get { return m_refSelectedOperator; }
            // Unless m_bIgnoreValueOperatorChanges is set, the handler writes the chosen operator
            // into ConditionModel. A null value, such as UpdateSelectedOperator sets when nothing
            // matches, leaves the model untouched.
            set
            {
                var currentValue = m_refSelectedOperator;
                if (m_refSelectedOperator != value)
                {
                    m_refSelectedOperator = value;
                    HandleSelectedOperatorChanged(currentValue, m_refSelectedOperator);

                    NotifyPropertyChanged("SelectedOperator");
                    RaiseSelectedOperatorChanged(currentValue, m_refSelectedOperator);
                }
            }
        }
        protected TriggerConditionType m_refSelectedOperator;

        /// <summary>
        /// Occurs when SelectedOperator changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<TriggerConditionType> SelectedOperatorChanged;
        protected void RaiseSelectedOperatorChanged(TriggerConditionType refOldValue, TriggerConditionType refNewValue)
        {
            if (SelectedOperatorChanged != null)
            {
                SelectedOperatorChanged(this, new IFWPropertyChangedEventArgs<TriggerConditionType>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the available operators.
        /// </summary>
        /// <value>
        /// The available operators.
        /// </value>
        public IFWObservableCollection<TriggerConditionType> AvailableOperators
        {
            get { return m_refAvailableOperators; }
            // Replacing the collection only notifies and raises the typed event; it does not
            // re-sync SelectedOperator. UpdateAvailableOperators never replaces it but clears and
            // refills this same instance.
            set
            {
                var currentValue = m_refAvailableOperators;
                if (m_refAvailableOperators != value)
                {
                    m_refAvailableOperators = value;
                    NotifyPropertyChanged("AvailableOperators");
                    RaiseAvailableOperatorsChanged(currentValue, m_refAvailableOperators);
                }
            }
        }
        /// <summary>
        /// Created together with the object, so UpdateAvailableOperators can clear and refill it
        /// from the first call in the constructor onward.
        /// </summary>
        protected IFWObservableCollection<TriggerConditionType> m_refAvailableOperators = new IFWObservableCollection<TriggerConditionType>();

        /// <summary>
        /// Occurs when AvailableOperators changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<TriggerConditionType>> AvailableOperatorsChanged;

        /// <summary>
        /// Raises the <see cref="E:AvailableOperatorsChanged" /> event.
        /// </summary>
        protected void RaiseAvailableOperatorsChanged(IFWObservableCollection<TriggerConditionType> refOldValue, IFWObservableCollection<TriggerConditionType> refNewValue)
        {
            if (AvailableOperatorsChanged != null)
            {
                AvailableOperatorsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<TriggerConditionType>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the binding service client.
        /// </summary>
        /// <value>
        /// The binding service client.
        /// </value>
        public BindingServiceClientVM BindingServiceClient
        {
            get { return m_refBindingServiceClient; }
            // Its handler pushes the new client into both existing operand editors. This is how
            // the editors built in the constructor without a client receive one later.
            set
            {
                var currentValue = m_refBindingServiceClient;
                if (m_refBindingServiceClient != value)
                {
                    m_refBindingServiceClient = value;
                    HandleBindingServiceClientChanged(currentValue, m_refBindingServiceClient);

                    NotifyPropertyChanged("BindingServiceClient");
                    RaiseBindingServiceClientChanged(currentValue, m_refBindingServiceClient);
                }
            }
        }
        protected BindingServiceClientVM m_refBindingServiceClient;

        /// <summary>
        /// Occurs when BindingServiceClient changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<BindingServiceClientVM> BindingServiceClientChanged;

        /// <summary>
        /// Raises the <see cref = "E:BindingServiceClientChanged" /> event.
        /// </summary>
        protected void RaiseBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            if (BindingServiceClientChanged != null)
            {
                BindingServiceClientChanged(this, new IFWPropertyChangedEventArgs<BindingServiceClientVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Raised while HandleSelectedOperatorChanged writes ConditionModel.Operator. Any
        /// OperatorChanged raised by that write then returns early instead of re-running
        /// UpdateSelectedOperator.
        /// </summary>
        protected bool m_bIgnoreModelOperatorChanges;
        /// <summary>
        /// Raised while UpdateSelectedOperator assigns SelectedOperator. Mirroring the model's
        /// operator into the selection then neither writes it back to the model nor opens an undo
        /// action.
        /// </summary>
        protected bool m_bIgnoreValueOperatorChanges;
        #endregion

        /// <summary>
        /// The assignment order matters. DesignComposite and DesignTrigger are read while the
        /// condition's handler rebuilds the operator list. The condition must be set before the
        /// operand editors are built from its LeftOperand and RightOperand, so a null condition
        /// fails there.
        /// </summary>
        public TriggerConditionEditorVM(IIFWServicesLocator refServicesLocator, AbstractDesignCompositeVM refComposite, DesignTriggerVM refDesignTrigger, DesignTriggerConditionVM refDesignTriggerCondition)
        {
            ServicesLocator = refServicesLocator;
            DesignComposite = refComposite;
            DesignTrigger = refDesignTrigger;
            DesignTriggerCondition = refDesignTriggerCondition;

			// At this point BindingServiceClient has not been set yet, so the operand editors
			// start without a client. HandleBindingServiceClientChanged passes one on to them
			// later when it is assigned.
			LeftOperandEdition = new NamedValueViewForEditionVM(ServicesLocator, DesignTriggerCondition.LeftOperand.CreateTriggerArgumentEditor(), BindingServiceClient);
            // Set after the assignment, so the handler has already given this editor the current
            // ViewType and client.
            LeftOperandEdition.ShowCaption = false;
			RightOperandEdition = new NamedValueViewForEditionVM(ServicesLocator, DesignTriggerCondition.RightOperand.CreateTriggerArgumentEditor(), BindingServiceClient);
            RightOperandEdition.ShowCaption = false;

            // Builds the operator list before selecting from it.
            UpdateAvailableOperators();
            // UpdateAvailableOperators already ends with this call, so this repeats the sync
            // against the final list. With a model present, an operator the list does not offer is
            // replaced by the first entry.
            UpdateSelectedOperator();
            
            // CanExecuteDeleteCondition returns true for any parameter, so the command is always
            // enabled.
            DeleteCondition = new IFWDelegateCommand(ExecuteDeleteCondition, CanExecuteDeleteCondition);
        }

        #region event handler
        /// <summary>
        /// Called when model  ComparisonConditionOperator changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs{ComparisonConditionOperator}" /> instance containing the event data.</param>
        protected void OnComparisonConditionModelOperatorChanged(object sender, IFWPropertyChangedEventArgs<ComparisonConditionOperator> args)
        {
            // Skipped while this class is itself writing the model's operator. Otherwise an
            // outside change to the model's operator re-selects the matching entry of
            // AvailableOperators, or falls back to the first entry.
            if (!m_bIgnoreModelOperatorChanges)
            {
                UpdateSelectedOperator();
            }
        }

        /// <summary>
        /// Executes the delete condition.
        /// </summary>
        /// <param name="objParam">The obj param.</param>
        public void ExecuteDeleteCondition(object objParam)
        {
            // The delete runs between the start and stop of one named undo action, so everything
            // Delete changes is recorded together as a single step.
            UndoHelper.TryStartActionRecording(ServicesLocator, "Deleting a trigger condition");
            DesignTriggerCondition.Delete();
            UndoHelper.TryStopActionRecording(ServicesLocator);
        }

        public bool CanExecuteDeleteCondition(object objParam)
        {
            return true;
        }
        #endregion
        
        #region Handlers
        /// <summary>
        /// Both operand editors always take this editor's view type. The null checks cover Dispose,
        /// which clears the editors, and any ViewType assignment made before they exist.
        /// </summary>
        protected virtual void HandleViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            if (LeftOperandEdition != null)
            {
                LeftOperandEdition.ViewType = refNewValue;
            }
            if (RightOperandEdition != null)
            {
                RightOperandEdition.ViewType = refNewValue;
            }
        }

        /// <summary>
        /// The same tag is used to add and to remove, so the old composite releases exactly the
        /// reference this editor took. Dispose relies on this when it nulls the property.
        /// </summary>
        protected void HandleDesignCompositeChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            if(refOldValue != null)
            {
                refOldValue.RemoveReference("TTEd_DC");
            }
            if(refNewValue != null)
            {
                refNewValue.AddReference("TTEd_DC");
            }
        }

        /// <summary>
        /// Pairs AddReference and RemoveReference under one tag, so switching triggers or disposing
        /// releases the reference held on the previous trigger.
        /// </summary>
        protected virtual void HandleDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if(refOldValue != null)
            {
                refOldValue.RemoveReference("TCEd_DT");
            }
            if(refNewValue != null)
            {
                refNewValue.AddReference("TCEd_DT");
            }
        }

        /// <summary>
        /// Clearing LeftConditionArgument and ConditionModel first unsubscribes this editor from
        /// the old condition's operand and model before the condition's own reference is released.
        /// With a null new value, SelectedOperator ends up null.
        /// </summary>
        protected virtual void HandleDesignTriggerConditionChanged(DesignTriggerConditionVM refOldValue, DesignTriggerConditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                LeftConditionArgument = null;
                ConditionModel = null;

                refOldValue.RemoveReference("TCEd_DTC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("TCEd_DTC");

                // The left operand is set and the operator list rebuilt before the model. Setting
                // the model subscribes to OperatorChanged and re-syncs the selection against the
                // list that matches the new left operand.
                LeftConditionArgument = refNewValue.LeftOperand;
                UpdateAvailableOperators();
                ConditionModel = refNewValue.Model;
            }
        }

        /// <summary>
        /// Moving the subscription keeps one ValueChanged handler attached, on the current left
        /// operand only, so an old operand can no longer rebuild this editor's list.
        /// </summary>
        protected virtual void HandleLeftConditionArgumentChanged(DesignTriggerConditionArgumentVM refOldValue, DesignTriggerConditionArgumentVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ValueChanged -= OnLeftOperandValueChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.ValueChanged += OnLeftOperandValueChanged;
            }
        }

        /// <summary>
        /// Called when left operand value changed.
        /// </summary>
        protected void OnLeftOperandValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            // A new left value can have a different type, so the offered operators are rebuilt.
            // The rebuild ends by re-syncing the selection against the new list.
            UpdateAvailableOperators();
        }

        /// <summary>
        /// UpdateSelectedOperator runs even when the new model is null, in which case
        /// SelectedOperator becomes null too. It matches against whatever AvailableOperators holds
        /// at that moment.
        /// </summary>
        protected virtual void HandleConditionModelChanged(ComparisonConditionModel refOldValue, ComparisonConditionModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.OperatorChanged -= OnComparisonConditionModelOperatorChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.OperatorChanged += OnComparisonConditionModelOperatorChanged;
            }
            UpdateSelectedOperator();
        }

        /// <summary>
        /// The old editor's client is cleared before its reference is released. The new editor
        /// receives the current client and ViewType because it may be assigned before either is
        /// set, as in the constructor.
        /// </summary>
        protected virtual void HandleLeftOperandEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.BindingServiceClient = null;

                refOldValue.RemoveReference("TCEd_LOE");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("TCEd_LOE");

                refNewValue.BindingServiceClient = BindingServiceClient;
                refNewValue.ViewType = ViewType;
            }
        }

        /// <summary>
        /// Same steps as the left operand editor: the old editor's client is cleared and its
        /// reference released, and the new one gets a reference, the client and the view type.
        /// </summary>
        protected virtual void HandleRightOperandEditionChanged(NamedValueViewForEditionVM refOldValue, NamedValueViewForEditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.BindingServiceClient = null;

                refOldValue.RemoveReference("TCEd_LOE");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("TCEd_LOE");

                refNewValue.BindingServiceClient = BindingServiceClient;
                refNewValue.ViewType = ViewType;
            }
        }

        /// <summary>
        /// For example, a user picks "Is less than". The value flag is clear, so
        /// m_bIgnoreModelOperatorChanges is raised and ConditionModel.Operator becomes LessThan.
        /// Any OperatorChanged raised by that write then returns without re-syncing the selection.
        /// </summary>
        protected virtual void HandleSelectedOperatorChanged(TriggerConditionType refOldValue, TriggerConditionType refNewValue)
        {
            if (!m_bIgnoreValueOperatorChanges)
            {
                m_bIgnoreModelOperatorChanges = true;

                // A null selection is never written to the model, and nothing is written while no
                // model is attached.
                if (refNewValue != null && ConditionModel != null)
                {
                    // If an undo action is already open, for example during the fallback in
                    // UpdateSelectedOperator inside a larger edit, the write joins it. Otherwise
                    // it is recorded as its own named action.
                    bool bRecordingAction = UndoHelper.IsRecordingAction(ServicesLocator);
                    if (!bRecordingAction)
                    {
                        UndoHelper.TryStartActionRecording(ServicesLocator, "Selecting a condition operator");
                    }
                    ConditionModel.Operator = refNewValue.Operator;
                    if (!bRecordingAction)
                    {
                        UndoHelper.TryStopActionRecording(ServicesLocator);
                    }
                }

                // Cleared so that later outside changes to the model's operator are mirrored into
                // SelectedOperator again.
                m_bIgnoreModelOperatorChanges = false;
            }
        }

        /// <summary>
        /// Pushes the client to whichever editors exist. Editors assigned later receive the current
        /// client from their own handlers.
        /// </summary>
        protected virtual void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            if (LeftOperandEdition != null)
            {
                LeftOperandEdition.BindingServiceClient = refNewValue;
            }

            if (RightOperandEdition != null)
            {
                RightOperandEdition.BindingServiceClient = refNewValue;
            }
        }
        #endregion
        
        #region Help
        /// <summary>
        /// Derives an operand type from the left operand's binding source. Only bool, int, float,
        /// double and enums are recognised. Anything else, including an operand that is not a
        /// binding or whose source or type cannot be resolved, stays object. Example: an int source
        /// gives six operators, while a string source stays object and gets all fourteen.
        /// </summary>
        protected void UpdateAvailableOperators()
        {
            // The list is cleared first, so until the final re-sync SelectedOperator may still
            // hold an entry that is no longer in it.
            AvailableOperators.Clear();

            var commonType = typeof(object);
            if (DesignTriggerCondition != null && DesignTriggerCondition.LeftOperand != null && DesignTriggerCondition.LeftOperand.Value != null && DesignTriggerCondition.LeftOperand.Value is DesignBindingValueVM)
            {
                var designBindingValueVM = DesignTriggerCondition.LeftOperand.Value as DesignBindingValueVM;
                // The lookup takes a reference under a tag that is released below once the type
                // has been read. It reads Model from DesignComposite taken as
                // DesignLocalCompositeVM, so the composite must be of that kind when the left
                // operand is a binding.
                var bindingSource = designBindingValueVM.GetBindingSource((DesignComposite as DesignLocalCompositeVM).Model, "TCE_UAO", new DesignBindingContext { TriggerContext = DesignTrigger });
                if (bindingSource != null)
                {
                    var sourceType = bindingSource.ValueType as DesignExplicitTypeVM;
                    if (sourceType != null)
                    {
                        var systemType = sourceType.SystemType;
                        // Only these types narrow the list. Any other explicit type leaves
                        // commonType as object.
                        if (systemType == typeof(bool) || systemType == typeof(int) || systemType == typeof(float) || systemType == typeof(double) || systemType.IsEnum)
                        {
                            commonType = systemType;
                        }
                    }

                    // Released only when the lookup returned a source, under the same tag that was
                    // passed to the lookup.
                    bindingSource.RemoveReference("TCE_UAO");
                }
            }

            // bool and enum values are offered only the two equality operators.
            if(commonType == typeof(bool) || commonType.IsEnum)
            {
                AvailableOperators.Add(new TriggerConditionType("Equals", ComparisonConditionOperator.Equal));
                AvailableOperators.Add(new TriggerConditionType("Does not equal", ComparisonConditionOperator.NotEqual));
            }
            else if (commonType == typeof(int) || commonType == typeof(float) || commonType == typeof(double))
            {
                // Numeric types add the four ordering comparisons to equality, six entries in all.
                AvailableOperators.Add(new TriggerConditionType("Equals", ComparisonConditionOperator.Equal));
                AvailableOperators.Add(new TriggerConditionType("Does not equal", ComparisonConditionOperator.NotEqual));
                AvailableOperators.Add(new TriggerConditionType("Is less than", ComparisonConditionOperator.LessThan));
                AvailableOperators.Add(new TriggerConditionType("Is less than or equal to", ComparisonConditionOperator.LessThanOrEqual));
                AvailableOperators.Add(new TriggerConditionType("Is greater than", ComparisonConditionOperator.GreaterThan));
                AvailableOperators.Add(new TriggerConditionType("Is greater than or equal to", ComparisonConditionOperator.GreaterThanOrEqual));
            }
            else
            {
                // Everything else, object included, gets all fourteen operators: equality,
                // ordering, and text operators such as Contains, StartsWith and Matches.
                AvailableOperators.Add(new TriggerConditionType("Equals", ComparisonConditionOperator.Equal));
                AvailableOperators.Add(new TriggerConditionType("Does not equal", ComparisonConditionOperator.NotEqual));
                AvailableOperators.Add(new TriggerConditionType("Is less than", ComparisonConditionOperator.LessThan));
                AvailableOperators.Add(new TriggerConditionType("Is less than or equal to", ComparisonConditionOperator.LessThanOrEqual));
                AvailableOperators.Add(new TriggerConditionType("Is greater than", ComparisonConditionOperator.GreaterThan));
                AvailableOperators.Add(new TriggerConditionType("Is greater than or equal to", ComparisonConditionOperator.GreaterThanOrEqual));
                AvailableOperators.Add(new TriggerConditionType("Contains", ComparisonConditionOperator.Contains));
                AvailableOperators.Add(new TriggerConditionType("Does not contain", ComparisonConditionOperator.DoesNotContain));
                AvailableOperators.Add(new TriggerConditionType("Starts with", ComparisonConditionOperator.StartsWith));
                AvailableOperators.Add(new TriggerConditionType("Does not start with", ComparisonConditionOperator.DoesNotStartWith));
                AvailableOperators.Add(new TriggerConditionType("Ends with", ComparisonConditionOperator.EndsWith));
                AvailableOperators.Add(new TriggerConditionType("Does not end with", ComparisonConditionOperator.DoesNotEndWith));
                AvailableOperators.Add(new TriggerConditionType("Matches", ComparisonConditionOperator.Matches));
                AvailableOperators.Add(new TriggerConditionType("Does not match", ComparisonConditionOperator.DoesNotMatch));
            }
            
            // The rebuilt list may no longer contain the model's operator, so the selection is
            // re-synced at once.
            UpdateSelectedOperator();
        }
        /// <summary>
        /// Updates the selected operator.
        /// </summary>
        protected void UpdateSelectedOperator()
        {
            // While this flag is set, assigning SelectedOperator only mirrors the model.
            // HandleSelectedOperatorChanged does not write back or open an undo action.
            m_bIgnoreValueOperatorChanges = true;

            if (ConditionModel != null && AvailableOperators != null)
            {
                // Matches on the Operator value and takes the first entry equal to the model's
                // operator. The result is null if the list does not offer it.
                SelectedOperator = AvailableOperators.Where(item => item.Operator == ConditionModel.Operator).FirstOrDefault();
            }
            else
            {
                SelectedOperator = null;
            }

            // Cleared before the fallback so that the fallback selection is written to the model.
            m_bIgnoreValueOperatorChanges = false;

            // If the model's operator is not offered, the first entry is chosen and written back.
            // Example: a model holding LessThan whose left operand turns out to be bool gets
            // Equal, recorded as "Selecting a condition operator" unless an undo action is already
            // open.
            if (SelectedOperator == null && ConditionModel != null && AvailableOperators != null)
            {
                SelectedOperator = AvailableOperators.FirstOrDefault();
            }
        }
        #endregion

        /// <summary>
        /// Nulling each property runs its handler, which releases references and removes
        /// subscriptions. BindingServiceClient goes first so both editors drop the client before
        /// they are released. Clearing DesignTriggerCondition also clears LeftConditionArgument and
        /// ConditionModel and leaves SelectedOperator null.
        /// </summary>
        public override void Dispose()
        {
            BindingServiceClient = null;
            LeftOperandEdition = null;
            RightOperandEdition = null;
            DesignComposite = null;
            DesignTrigger = null;
            DesignTriggerCondition = null;
            
            base.Dispose();
        }
    }
}
