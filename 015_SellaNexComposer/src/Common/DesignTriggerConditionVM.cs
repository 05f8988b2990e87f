/*
 * Keeps one comparison condition of a design trigger in step with its ComparisonConditionModel and
 * exposes the two operands as DesignTriggerConditionArgumentVM instances. Each property setter
 * follows the same sequence: store the new reference, run its Handle hook, send the property
 * notification, then raise the matching typed event (Trigger has no event of its own). The
 * operator is mirrored both ways between this view model and Model. Two flags break the loop so
 * that a write in one direction is not echoed back. The trigger's selection state is pushed into
 * each operand's UpdateExtendedInfos, and value updates from either operand surface through
 * ArgumentValueUpdated.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Events;


namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Design trigger condition view model
    /// </summary>
    public class DesignTriggerConditionVM : IFWViewModel
    {
        #region Members

        protected CompositeModel                        m_refOwnerModel               = null;
        protected ComparisonConditionModel              m_refModel                    = null;
        protected DesignTriggerVM                       m_refTrigger                  = null;
        protected ComparisonConditionOperator           m_refOperator;
        protected DesignTriggerConditionArgumentVM      m_refLeftOperand              = null;
        protected DesignTriggerConditionArgumentVM      m_refRightOperand             = null;
        /// <summary>
        /// Set while this class writes Model.Operator itself, so that the model's OperatorChanged
        /// coming back from that write is ignored instead of being copied into Operator again.
        /// </summary>
        protected bool                                  m_bIgnoreModelOperatorChanged = false;
        /// <summary>
        /// Set while Operator is being filled from the model, so HandleOperatorChanged skips
        /// writing the same value back; the property notification and OperatorChanged event still
        /// fire.
        /// </summary>
        protected bool                                  m_bIgnoreDesignOperatorChanged = false;


        #endregion // Members

        #region Events

        public event IFWPropertyChangedEventHandler<CompositeModel> OwnerModelChanged;
        public event IFWPropertyChangedEventHandler<ComparisonConditionModel> ModelChanged;
        public event IFWPropertyChangedEventHandler<ComparisonConditionOperator> OperatorChanged;
        public event IFWPropertyChangedEventHandler<DesignTriggerConditionArgumentVM> LeftOperandChanged;
        public event IFWPropertyChangedEventHandler<DesignTriggerConditionArgumentVM> RightOperandChanged;
        public event EventHandler<IFWGenericEventArgs<DesignTriggerConditionArgumentVM>> ArgumentValueUpdated;

        #endregion // Events

        #region Properties

        public CompositeModel OwnerModel
        {
            get { return m_refOwnerModel; }
            set
            {
                CompositeModel refOldValue = m_refOwnerModel;
                if (m_refOwnerModel != value)
                {
                    m_refOwnerModel = value;

                    // Manage the changes
                    HandleOwnerModelChanged(refOldValue, m_refOwnerModel);

                    // Send the notifications
                    NotifyPropertyChanged("OwnerModel");

                    RaiseOwnerModelChanged(refOldValue, m_refOwnerModel);
                }
            }
        }

        public ComparisonConditionModel Model
        {
            get { return m_refModel; }
            set
            {
                ComparisonConditionModel refOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;

                    // Manage the changes
                    HandleModelChanged(refOldValue, m_refModel);

                    // Send the notifications
                    NotifyPropertyChanged("Model");

                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        public DesignTriggerVM Trigger
        {
            get { return m_refTrigger; }
            set
            {
                DesignTriggerVM refOldValue = m_refTrigger;
                if (m_refTrigger != value)
                {
                    m_refTrigger = value;

                    // Manage the changes
                    HandleTriggerChanged(refOldValue, m_refTrigger);

                    // Send the notifications
                    NotifyPropertyChanged("Trigger");
                }
            }
        }

        public ComparisonConditionOperator Operator
        {
            get { return m_refOperator; }
            set
            {
                ComparisonConditionOperator refOldValue = m_refOperator;
                if (m_refOperator != value)
                {
                    m_refOperator = value;

                    // Manage the changes
                    HandleOperatorChanged(refOldValue, m_refOperator);

                    // Send the notifications
                    NotifyPropertyChanged("Operator");

                    RaiseOperatorChanged(refOldValue, m_refOperator);
                }
            }
        }

        public DesignTriggerConditionArgumentVM LeftOperand
        {
            get { return m_refLeftOperand; }
            set
            {
                DesignTriggerConditionArgumentVM refOldValue = m_refLeftOperand;
                if (m_refLeftOperand != value)
                {
                    m_refLeftOperand = value;

                    // Manage the changes
                    HandleLeftOperandChanged(refOldValue, m_refLeftOperand);

                    // Send the notifications
                    NotifyPropertyChanged("LeftOperand");

                    RaiseLeftOperandChanged(refOldValue, m_refLeftOperand);
                }
            }
        }

        public DesignTriggerConditionArgumentVM RightOperand
        {
            get { return m_refRightOperand; }
            set
            {
                DesignTriggerConditionArgumentVM refOldValue = m_refRightOperand;
                if (m_refRightOperand != value)
                {
                    m_refRightOperand = value;

                    // Manage the changes
                    HandleRightOperandChanged(refOldValue, m_refRightOperand);

                    // Send the notifications
                    NotifyPropertyChanged("RightOperand");

                    RaiseRightOperandChanged(refOldValue, m_refRightOperand);
                }
            }
        }

        /// <summary>
        /// Set once in the constructor and handed on to both operands.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        #endregion // Properties        

        #region Constructor & Destructor

        public DesignTriggerConditionVM(IIFWServicesLocator refServicesLocator, DesignTriggerVM refTrigger, ComparisonConditionModel refModel)
        {
            ServicesLocator = refServicesLocator;
            // Both operands are still null at this point, so HandleTriggerChanged only subscribes
            // to IsSelectedChanged; operand selection state is applied later by the operand
            // setters.
            Trigger         = refTrigger;
            // Reads the trigger's OwnerModel directly, so refTrigger must not be null.
            OwnerModel      = Trigger.OwnerModel;
            // Subscribes to the model's OperatorChanged and copies its operator into Operator with
            // the design-side flag held, so nothing is written back to the model.
            Model           = refModel;

            // The operands are created after Model is set because each receives it. Assigning them
            // through the setters adds their references, hooks ValueUpdated and sets
            // UpdateExtendedInfos from Trigger.IsSelected.
            LeftOperand     = new DesignTriggerConditionArgumentVM(ServicesLocator, this, Model, DesignConditionOperand.eLeft);
            RightOperand    = new DesignTriggerConditionArgumentVM(ServicesLocator, this, Model, DesignConditionOperand.eRight);
        }
               
        #endregion // Constructor & Destructor

        #region Facilities

        /// <summary>
        /// Reacts to operator changes made on the model side. It is skipped while
        /// HandleOperatorChanged is itself writing Model.Operator, which keeps a design-side change
        /// from bouncing back.
        /// </summary>
        protected void OnModelOperatorChanged(object sender, IFWPropertyChangedEventArgs<ComparisonConditionOperator> args)
        {
            if (!m_bIgnoreModelOperatorChanged)
            {
                UpdateOperatorFromModel();
            }
        }

        /// <summary>
        /// Makes each operand's UpdateExtendedInfos follow the trigger's new IsSelected value; a
        /// null operand is skipped.
        /// </summary>
        protected void OnTriggerIsSelectedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (LeftOperand != null)
            {
                LeftOperand.UpdateExtendedInfos = args.NewValue;
            }
            if (RightOperand != null)
            {
                RightOperand.UpdateExtendedInfos = args.NewValue;
            }
        }

        /// <summary>
        /// Both operand handlers forward to ArgumentValueUpdated with the sending operand; a sender
        /// of any other type arrives as null because of the as cast.
        /// </summary>
        protected void OnLeftOperandValueUpdated(object sender, EventArgs args)
        {
            RaiseArgumentValueUpdated(sender as DesignTriggerConditionArgumentVM);
        }

        protected void OnRightOperandValueUpdated(object sender, EventArgs args)
        {
            RaiseArgumentValueUpdated(sender as DesignTriggerConditionArgumentVM);
        }

        protected virtual void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            // Nothing to do in this version
        }

        /// <summary>
        /// Moves the OperatorChanged subscription from the old model to the new one, then refreshes
        /// Operator. With a null new model the subscription is only removed, and Operator keeps its
        /// last value because UpdateOperatorFromModel does nothing without a model.
        /// </summary>
        protected virtual void HandleModelChanged(ComparisonConditionModel refOldValue, ComparisonConditionModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.OperatorChanged -= OnModelOperatorChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.OperatorChanged += OnModelOperatorChanged;
            }

            UpdateOperatorFromModel();
        }

        /// <summary>
        /// Pushes a design-side operator change into Model, unless the change came from the model
        /// itself. The model-side flag is held during the write, so any OperatorChanged the model
        /// raises from that assignment is ignored. Example: the user picks a new operator, the
        /// Operator setter runs this method, Model.Operator is assigned, and the model's echo stops
        /// at OnModelOperatorChanged.
        /// </summary>
        protected virtual void HandleOperatorChanged(ComparisonConditionOperator refOldValue, ComparisonConditionOperator refNewValue)
        {
            if (!m_bIgnoreDesignOperatorChanged)
            {
                m_bIgnoreModelOperatorChanged = true;
                if (Model != null)
                {
                    Model.Operator = Operator;
                }
                m_bIgnoreModelOperatorChanged = false;
            }
        }

        /// <summary>
        /// Detaches from the old trigger and attaches to the new one. Leaving a trigger turns off
        /// UpdateExtendedInfos on both operands. Joining one sets it to that trigger's current
        /// IsSelected, and OnTriggerIsSelectedChanged keeps it current afterwards. Setting Trigger
        /// to null therefore leaves both operands at false.
        /// </summary>
        protected virtual void HandleTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Update arguments
                if (LeftOperand != null) 
                {
                    LeftOperand.UpdateExtendedInfos = false;
                }
                if (RightOperand != null)
                {
                    RightOperand.UpdateExtendedInfos = false;
                }
                refOldValue.IsSelectedChanged -= OnTriggerIsSelectedChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.IsSelectedChanged += OnTriggerIsSelectedChanged;

                // Update arguments
                if (LeftOperand != null) 
                {
                    LeftOperand.UpdateExtendedInfos = refNewValue.IsSelected;
                }
                if (RightOperand != null)
                {
                    RightOperand.UpdateExtendedInfos = refNewValue.IsSelected;
                }
            }
        }

        /// <summary>
        /// Holds one reference on the current left operand and hooks its ValueUpdated, and the old
        /// operand loses both. The tag given to RemoveReference matches the one given to
        /// AddReference; the right-operand handler uses a different tag.
        /// </summary>
        protected virtual void HandleLeftOperandChanged(DesignTriggerConditionArgumentVM refOldValue, DesignTriggerConditionArgumentVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ValueUpdated -= OnLeftOperandValueUpdated;
                refOldValue.RemoveReference("DTC_HLOC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DTC_HLOC");
                refNewValue.ValueUpdated += OnLeftOperandValueUpdated;

                // A new operand starts with extended infos on only when a trigger is set and
                // selected.
                refNewValue.UpdateExtendedInfos = (Trigger != null && Trigger.IsSelected);
            }
        }

        /// <summary>
        /// Same steps as HandleLeftOperandChanged for the right slot, with its own reference tag
        /// and its own ValueUpdated handler.
        /// </summary>
        protected virtual void HandleRightOperandChanged(DesignTriggerConditionArgumentVM refOldValue, DesignTriggerConditionArgumentVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ValueUpdated -= OnRightOperandValueUpdated;
                refOldValue.RemoveReference("DTC_HROC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("DTC_HROC");
                refNewValue.ValueUpdated += OnRightOperandValueUpdated;

                refNewValue.UpdateExtendedInfos = (Trigger != null && Trigger.IsSelected);
            }
        }

        /// <summary>
        /// Copies the model's operator into Operator with the design-side flag held, so the
        /// resulting HandleOperatorChanged does not write it back. With no model, the flag is set
        /// and cleared with no change. If the two values are already equal, the setter does nothing
        /// at all.
        /// </summary>
        protected void UpdateOperatorFromModel()
        {
            m_bIgnoreDesignOperatorChanged = true;
            if (Model != null)
            {
                Operator = Model.Operator;
            }
            m_bIgnoreDesignOperatorChanged = false;
        }

        #endregion // Facilities

        #region Public commands

        /// <summary>
        /// Asks the owning trigger to remove this condition; does nothing when there is no trigger.
        /// </summary>
        public void Delete()
        {
            if (Trigger != null)
            {
                Trigger.RemoveCondition(this);
            }
        }

        /// <summary>
        /// Forwards the source and target context paths to each operand's ChangeValueContext; a
        /// null operand is skipped.
        /// </summary>
        public void ChangeVisualContext(string strSourceContextPath, string strTargetContextPath)
        {
            if (LeftOperand != null)
            {
                LeftOperand.ChangeValueContext(strSourceContextPath, strTargetContextPath);
            }
            if (RightOperand != null)
            {
                RightOperand.ChangeValueContext(strSourceContextPath, strTargetContextPath);
            }
        }
        #endregion // Public commands

        #region Dispose methods

        /// <summary>
        /// Clearing the operands through their setters unsubscribes from ValueUpdated and drops the
        /// references added by the operand handlers. It also raises LeftOperandChanged and
        /// RightOperandChanged with null as the new value, all before the base dispose runs.
        /// </summary>
        public override void Dispose()
        {
            LeftOperand = null;
            RightOperand = null;

            base.Dispose();
        }
        #endregion // Dispose methods

        #region Events raisers

        /// <summary>
        /// Each raiser checks for subscribers first, so raising with none attached does nothing.
        /// The arguments carry the old and new values.
        /// </summary>
        protected void RaiseOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (OwnerModelChanged != null)
            {
                OwnerModelChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
            }
        }

        protected void RaiseModelChanged(ComparisonConditionModel refOldValue, ComparisonConditionModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<ComparisonConditionModel>(refOldValue, refNewValue));
            }
        }

        protected void RaiseOperatorChanged(ComparisonConditionOperator refOldValue, ComparisonConditionOperator refNewValue)
        {
            if (OperatorChanged != null)
            {
                OperatorChanged(this, new IFWPropertyChangedEventArgs<ComparisonConditionOperator>(refOldValue, refNewValue));
            }
        }

        protected void RaiseLeftOperandChanged(DesignTriggerConditionArgumentVM refOldValue, DesignTriggerConditionArgumentVM refNewValue)
        {
            if (LeftOperandChanged != null)
            {
                LeftOperandChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerConditionArgumentVM>(refOldValue, refNewValue));
            }
        }

        protected void RaiseRightOperandChanged(DesignTriggerConditionArgumentVM refOldValue, DesignTriggerConditionArgumentVM refNewValue)
        {
            if (RightOperandChanged != null)
            {
                RightOperandChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerConditionArgumentVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Reports which operand's value changed; the argument is that operand, or null when the
        /// sender was not one.
        /// </summary>
        protected void RaiseArgumentValueUpdated(DesignTriggerConditionArgumentVM refConditionArgument)
        {
            if (ArgumentValueUpdated != null)
            {
                ArgumentValueUpdated(this, new IFWGenericEventArgs<DesignTriggerConditionArgumentVM>(refConditionArgument));
            }
        }

        #endregion // Events raisers
    }
}
