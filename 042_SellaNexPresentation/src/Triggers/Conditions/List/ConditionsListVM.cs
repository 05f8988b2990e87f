/*
 * Presents a composite condition that combines child condition view models with an And or Or
 * operator and mirrors a ConditionsListModel. When a model is set, HandleModelChanged copies
 * Operator from the model and builds a synchronized collection that uses CreateConditionVMItem and
 * FinalizeRemoveConditionVM as callbacks, so child view models are created and released as the
 * model's "Conditions" change. Children hold a reference while they are in Conditions, get the
 * parent's services locator when added, and follow the parent's attached object. Evaluate asks
 * each child in order and stops at the first result that decides the operator.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Presentation.Triggers.Conditions.Comparison;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Attachments;
using SellaNex.SystemCore;
using SellaNex.Events;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

namespace SellaNex.Presentation.Triggers.Conditions.List
{
    public class ConditionsListVM : AbstractConditionVM
    {
        
        #region Operator

        /// <summary>
        /// Backing field for Operator; only the Operator setter and subclasses assign it, so the
        /// change hooks run for each accepted change.
        /// </summary>
        protected ConditionsListOperator m_refOperator;

        public ConditionsListOperator Operator
        {
            get { return m_refOperator; }
            set
            {
                // The old value is captured before assignment so the handler, the property
                // notification and the event all see both the old and the new value.
                ConditionsListOperator refOldValue = m_refOperator;
                // With the default validation, setting the same operator again is rejected, so
                // nothing is raised for a no-op assignment.
                if (ValidateOperatorChange(refOldValue, value))
                {
                    m_refOperator = value;
                    // Subclass handling runs before listeners are notified, so they observe any
                    // follow-up state it sets.
                    HandleOperatorChanged(refOldValue, m_refOperator);
                    NotifyPropertyChanged("Operator");
                    RaiseOperatorChanged(refOldValue, m_refOperator);
                }
            }
        }

        /// <summary>
        /// Raised after the Operator property has changed.
        /// The first argument of the event is the property old value, the second the new one.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ConditionsListOperator> OperatorChanged;

        protected void RaiseOperatorChanged(ConditionsListOperator refOldValue, ConditionsListOperator refNewValue)
        {
            if (OperatorChanged != null)
            {
                OperatorChanged(this, new IFWPropertyChangedEventArgs<ConditionsListOperator>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Can be used to cancel or modify a change of Operator.
        /// Use HandleOperatorChanged to handle the change.
        /// </summary>
        /// <param name="refOldValue">The current value of Operator</param>
        /// <param name="refRequestedValue">The requested value of Operator</param>
        /// <returns>True if the requested value is valid, else false</returns>
        protected virtual bool ValidateOperatorChange(ConditionsListOperator refOldValue, ConditionsListOperator refRequestedValue)
        {
            // Accepts any real change and refuses an identical value; overrides may also refuse or
            // alter changes.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// The Operator has just changed and can be handled.
        /// </summary>
        /// <param name="refOldValue">The current (old) value</param>
        /// <param name="refNewValue">The new value</param>
        protected virtual void HandleOperatorChanged(ConditionsListOperator refOldValue, ConditionsListOperator refNewValue)
        {

        }

        #endregion

        #region Conditions

        protected IFWObservableCollection<AbstractConditionVM> m_refConditions;

        /// <summary>
        /// Keeps Conditions in step with the current model's "Conditions"; it is replaced whenever
        /// the model changes.
        /// </summary>
        protected IFWSynchronizedCollection<ConditionModel, AbstractConditionVM> m_refSyncConditionsCollection;

        /// <summary>
        /// The list of conditions in this conditions list.
        /// </summary>
        [IFWRegisterChildrenCollectionAttribute]
        public IFWObservableCollection<AbstractConditionVM> Conditions
        {
            get { return m_refConditions; }
            set
            {
                // Assigning the same instance is ignored, so references are not added twice for
                // the same items.
                if (m_refConditions != value)
                {
                    if (m_refConditions != null)
                    {
                        // Stop listening for collection changed event.
                        m_refConditions.ItemAdded -= OnConditionAdded;
                        // Handlers are detached from the outgoing collection so its later edits no
                        // longer touch reference counts here.
                        m_refConditions.ItemRemoved -= OnConditionRemoved;
                    }

                    m_refConditions = value;
                    if (m_refConditions != null)
                    {
                        // Add conditions references
                        foreach (AbstractConditionVM refActionVM in m_refConditions)
                        {
                            // Items already in the incoming collection never raise ItemAdded, so
                            // they are given their reference here.
                            refActionVM.AddReference();
                        }
                        // Listen for collection changed event.
                        m_refConditions.ItemAdded += OnConditionAdded;
                        m_refConditions.ItemRemoved += OnConditionRemoved;
                    }

                    /// Notify Property Changed
                    NotifyPropertyChanged("Conditions");
                }
            }
        }

        /// <summary>
        /// A view model cannot be empty, so we need to initialize the conditions list
        /// in the constructor.
        /// </summary>
        public ConditionsListVM() : base()
        {
            
            // Empty list required to work with an empty view model
            if (Conditions == null)
            {
                // The null check keeps any collection that was already created while the base
                // constructor ran.
                Conditions = new IFWObservableCollection<AbstractConditionVM>();
            }
        }

        protected void OnConditionAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // The event argument is typed as object, and the cast assumes that only
            // AbstractConditionVM instances are added.
            AbstractConditionVM refAction = (AbstractConditionVM)e.Param;

            // An added child uses the same services locator as this list.
            refAction.ServicesLocator = ServicesLocator;

            refAction.AddReference();
        }

        protected void OnConditionRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            AbstractConditionVM refAction = (AbstractConditionVM)e.Param;

            // Balances the reference taken when the child entered the collection.
            refAction.RemoveReference();
        }

        #endregion

        /// <summary>
        /// Override this method to handle the fact that the attached object has been attached.
        /// </summary>
        /// <param name="refAttachable">The attached object</param>
        protected override void HandleAttachedObjectAttached(IIFWAttachable refAttachable)
        {
            base.HandleAttachedObjectAttached(refAttachable);

            if (Conditions != null)
            {
                foreach (AbstractConditionVM refCondition in Conditions)
                {
                    // Every current child follows the list's attached object; children created
                    // later get it in CreateConditionVMItem.
                    refCondition.AttachedObject = refAttachable;
                }
            }
        }

        /// <summary>
        /// Override this method to handle the fact that the attached object has been detached.
        /// </summary>
        /// <param name="refAttachable">The attached object</param>
        protected override void HandleAttachedObjectDetached(IIFWAttachable refAttachable)
        {
            base.HandleAttachedObjectDetached(refAttachable);

            if (Conditions != null)
            {
                foreach (AbstractConditionVM refCondition in Conditions)
                {
                    // Children are detached together with their parent.
                    refCondition.AttachedObject = null;
                }
            }
        }

        public override bool Evaluate(IActionArguments refArguments)
        {
            if (Conditions != null)
            {
                foreach (AbstractConditionVM refCondition in Conditions)
                {
                    bool bConditionMet = refCondition.Evaluate(refArguments);
                    // Short-circuits. With And and children returning true, false, true, it
                    // returns false at the second child without evaluating the third. With Or and
                    // children returning false, true, it returns true at the second child.
                    switch (Operator)
                    {
                        case ConditionsListOperator.And:
                            if (!bConditionMet)
                                return false;
                            break;
                        case ConditionsListOperator.Or:
                            if (bConditionMet)
                                return true;
                            break;
                    }
                }
                // Reached only when no child decided the result. An empty And list gives true and
                // an empty Or list gives false.
                switch (Operator)
                {
                    case ConditionsListOperator.And:
                        return true;
                    case ConditionsListOperator.Or:
                        return false;
                }
            }

            // Reached when Conditions is null or when the operator is neither And nor Or, and the
            // result is then true.
            return true;
        }

        public override void Dispose()
        {
            // Without a model there is no synchronized collection to release the children, so the
            // list is cleared here before base disposal. Assigning null also detaches the
            // collection handlers.
            if (Model == null && Conditions != null)
            {
                Conditions.Clear();
                Conditions = null;               
            }

            base.Dispose();
            // With a model, the list is cleared after base disposal, and by then the base may
            // already have emptied or replaced it.
            if (Conditions != null)
            {
                Conditions.Clear();
                Conditions = null;
            }
        }
        
        protected override void HandleModelChanged(ConditionModel refOldValue, ConditionModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);
                        

            // The old synchronized collection is disposed so that it stops acting on the old
            // model's conditions.
            if (refOldValue != null && m_refSyncConditionsCollection != null)
            {
                m_refSyncConditionsCollection.Dispose();
                m_refSyncConditionsCollection = null;
            }

            if (refNewValue != null)
            {
                // Only Operator is copied explicitly; the conditions are filled by the
                // synchronized collection built next.
                SynchronizeVMFromModel("Operator");

                // The two callbacks keep Conditions equal to the model's "Conditions", one view
                // model per condition model.
                m_refSyncConditionsCollection = new IFWSynchronizedCollection<ConditionModel, AbstractConditionVM>(refNewValue, "Conditions", CreateConditionVMItem, FinalizeRemoveConditionVM);
            }

        }

        public ConditionsListVM(IIFWServicesLocator refServicesLocator, ConditionsListModel refModel) : base(refServicesLocator, refModel)
        {
            // Empty list required to work with an empty view model
            if (Conditions == null)
            {
                Conditions = new IFWObservableCollection<AbstractConditionVM>();
            }
        }
        
        #region ModelSynchronization

        /// <summary>
        /// Maps each condition model type to its view model. A ConditionsListModel gets a nested
        /// ConditionsListVM, which allows nested And and Or groups. Any other model type yields
        /// null and nothing is added.
        /// </summary>
        protected AbstractConditionVM CreateConditionVMItem(ConditionModel refConditionModel)
        {
            AbstractConditionVM refResult = null;

            // Now create the condition
            if(refConditionModel is ComparisonConditionModel)
                refResult = new ComparisonConditionVM(ServicesLocator, refConditionModel as ComparisonConditionModel);
            else if (refConditionModel is ConditionsListModel)
                refResult = new ConditionsListVM(ServicesLocator, refConditionModel as ConditionsListModel);    

            // Add it to the view model
            if (refResult != null)
            {
                if (Conditions == null)
                {
                    Conditions = new IFWObservableCollection<AbstractConditionVM>();
                }

                // Adding to Conditions goes through the ItemAdded handler that the Conditions
                // setter subscribed.
                Conditions.Add(refResult);
                // The new child inherits the parent's current attached object, which may be null.
                refResult.AttachedObject = AttachedObject;
                refResult.AddReference();
            }     

            return refResult;
        }

        protected void FinalizeRemoveConditionVM(AbstractConditionVM refConditionVM)
        {
            // The Contains check keeps a child that was already removed from Conditions from being
            // removed a second time. The child is still detached and released either way.
            if (Conditions.Contains(refConditionVM))
            {
                Conditions.Remove(refConditionVM);
            }
            refConditionVM.AttachedObject = null;
            refConditionVM.RemoveReference();
        }

        public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            // Models that are not a ConditionsListModel, including a null model, leave the view
            // model unchanged.
            ConditionsListModel refModelAsConditionsListModel = Model as ConditionsListModel;
            if (refModelAsConditionsListModel == null)
                return;

            switch (strModelPropertyNameToSynchronize)
            {
                case "Operator":
                    Operator = refModelAsConditionsListModel.Operator;
                    break;
                // Names other than "Operator" are ignored.
                default:
                    break;
            }
        }

        #endregion
    }
}
