using System;
using System.Collections.Generic;
using SellaNex.Attributes;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Model;

namespace SellaNex.Presentation.Model.Conditions.List
{
    /// <summary>
    /// IFW Object Model -> List
    /// </summary>
    public class ConditionsListModel : ConditionModel
    {
        #region Properties
        /// <summary>
        /// Operator
        /// </summary>
        public ConditionsListOperator Operator
        {
            get
            {
                return m_refOperator;
            }
            set
            {
                ConditionsListOperator value_old = m_refOperator;
                // The setter does nothing when the validator refuses. By default that means
                // assigning the current operator again skips the handler, the notification and the
                // event.
                if (ValidateOperatorChange(value_old, value))
                {
                    m_refOperator = value;

                    // The handler runs before any notification, so derived classes can react while
                    // listeners have not yet seen the change. The field already holds the new
                    // value at this point.
                    HandleOperatorChanged(value_old, m_refOperator);

                    // The generic notification goes out first and the typed OperatorChanged event
                    // follows. Subscribers of both see them in that order.
                    NotifyPropertyChanged("Operator", value_old, value);
                    RaiseOperatorChanged(value_old, m_refOperator);
                }
            }
        }
        /// <summary>
        /// Internal field of <link>Operator</link>.
        /// </summary>
        protected ConditionsListOperator m_refOperator;

        /// <summary>
        /// Raised when Operator has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ConditionsListOperator> OperatorChanged;

        /// <summary>
        /// Raises the Operator changed event (<link>IFWPropertyChangedEventHandler</link>)
        /// </summary>
        protected void RaiseOperatorChanged(ConditionsListOperator refOldValue, ConditionsListOperator refNewValue)
        {
            if (OperatorChanged != null)
            {
                OperatorChanged(this, new IFWPropertyChangedEventArgs<ConditionsListOperator>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Invoked before the Operator changes to check if the change is valide and should be done or not.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The new request value.</param>
        /// <returns>True if the Operator could changed to refRequestedValue value; false otherwise.</returns>
        protected virtual bool ValidateOperatorChange(ConditionsListOperator refOldValue, ConditionsListOperator refRequestedValue)
        {
            // This compares enum values, so a change is accepted only when the operator actually
            // differs.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Invoked when the <link>Operator</link> has changed to do some action if needed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleOperatorChanged(ConditionsListOperator refOldValue, ConditionsListOperator refNewValue)
        {
        }

        /// <summary>
        /// Conditions
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<ConditionModel> Conditions
        {
            get
            {
                return m_refConditions;
            }
            set
            {
                IFWObservableCollectionEx<ConditionModel> value_old = m_refConditions;
                // The collection reference is compared, not its contents. Assigning the same
                // instance again never moves the item handlers.
                if (ValidateConditionsChange(value_old, value))
                {
                    m_refConditions = value;

                    // The handlers are moved from the old collection to the new one before anyone
                    // is notified, so additions made by listeners are already reported.
                    HandleConditionsChanged(value_old, m_refConditions);

                    NotifyPropertyChanged("Conditions", value_old, value);

                    RaiseConditionsChanged(value_old, m_refConditions);
                }
            }
        }
        /// <summary>
        /// Internal field of <link>Conditions</link>.
        /// </summary>
        protected IFWObservableCollectionEx<ConditionModel> m_refConditions;

        /// <summary>
        /// Raised when Conditions has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ConditionModel>> ConditionsChanged;

        /// <summary>
        /// Raises the Conditions changed event (<link>IFWPropertyChangedEventHandler</link>)
        /// </summary>
        protected void RaiseConditionsChanged(IFWObservableCollectionEx<ConditionModel> refOldValue, IFWObservableCollectionEx<ConditionModel> refNewValue)
        {
            if (ConditionsChanged != null)
            {
                ConditionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ConditionModel>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Invoked before the Conditions changes to check if the change is valide and should be done or not.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The new request value.</param>
        /// <returns>True if the Conditions could changed to refRequestedValue value; false otherwise.</returns>
        protected virtual bool ValidateConditionsChange(IFWObservableCollectionEx<ConditionModel> refOldValue, IFWObservableCollectionEx<ConditionModel> refRequestedValue)
        {
            // This is reference equality. A different collection with identical items still counts
            // as a change.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Invoked when the <link>Conditions</link> has changed to do some action if needed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleConditionsChanged(IFWObservableCollectionEx<ConditionModel> refOldValue, IFWObservableCollectionEx<ConditionModel> refNewValue)
        {
            // The handlers are detached from the old collection. Without this, edits to a
            // collection that is no longer owned would still be reported as changes to Conditions.
            if (refOldValue != null)
            {
                refOldValue.ItemRemovedWithExtendedInfos -= OnConditionsItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnConditionsItemAdded;
            }
            // A null collection is allowed. It simply leaves no item handlers attached.
            if (refNewValue != null)
            {
                refNewValue.ItemRemovedWithExtendedInfos += OnConditionsItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnConditionsItemAdded;
            }
        }
        #endregion //Properties

        #region Constructors

        /// <summary>
        /// Default contructor
        /// </summary>
        public ConditionsListModel()
        {
            // The collection is assigned through the setter so the item handlers are wired from
            // construction on. Conditions is therefore never null unless it is set to null later.
            Conditions = new IFWObservableCollectionEx<ConditionModel>();
        }
        #endregion //Constructors

        #region Protected Handlers
        /// <summary>
        /// Invoked when an item has been removed in the collection.
        /// </summary>
        protected void OnConditionsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            // Removals are forwarded with their position, so tree listeners can find the exact
            // slot under the "Conditions" name.
            NotifyItemRemovedFromCollection("Conditions", e.Item, e.Position);
        }

        /// <summary>
        /// Invoked when an item has been added in the collection.
        /// </summary>
        protected void OnConditionsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            // Additions are likewise forwarded with their position under the "Conditions" name.
            NotifyItemAddedInCollection("Conditions", e.Item, e.Position);
        }
        #endregion // Protected Handlers

        #region Management
        /// <summary>
        /// Fills the properties of the current instance with those of refObj after a clone process.
        /// </summary>
        /// <param name="refObj">The object from which to copies the properties.</param>
        /// <param name="refServicesLocator">An optional services locator.</param>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is ConditionsListModel)
            {
                ConditionsListModel refModel = refObj as ConditionsListModel;
                // The operator is copied through the setter, so the validator, the handler and the
                // events all run on the clone as well.
                Operator = refModel.Operator;
                // A fresh collection is created rather than reusing the source's, so the clone and
                // the source never share a list. Going through the setter rewires the item
                // handlers.
                Conditions = new IFWObservableCollectionEx<ConditionModel>();
                // A source whose Conditions is null yields an empty list on the clone, not null.
                if (refModel.Conditions != null)
                {
                    foreach (ConditionModel child in refModel.Conditions)
                    {
                        // Each child is cloned, never shared, so editing a condition in the copy
                        // leaves the source untouched. Each Add raises an item-added notification.
                        Conditions.Add(child.Clone(refServicesLocator) as ConditionModel);
                    }
                }
            }
        }
        #endregion //Management
    }
}
