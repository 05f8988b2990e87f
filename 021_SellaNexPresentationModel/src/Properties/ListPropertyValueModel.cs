using System;
using System.Collections.Generic;


using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Templates;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Model.Properties
{
    /// <summary>
    /// List property value item model
    /// </summary>
    public class ListPropertyValueItemModel : AbstractModel
    {
        #region protected fields

        /// <summary>
        /// Value field
        /// </summary>
        protected PropertyValueModel m_refValue;

        #endregion

        #region Property change events

        /// <summary>
        /// Raises when Value has been changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyValueModel> ValueChanged;

        /// <summary>
        /// Raises the Value changed event
        /// </summary>
        /// <param name="refOldValue">Old Value value</param>
        /// <param name="refNewValue">New Value value</param>
        protected void RaiseValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (ValueChanged != null)
                ValueChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets value of Value
        /// </summary>
        [IFWRegisterChild]
        public PropertyValueModel Value
        {
            get
            {
                return m_refValue;
            }
            set
            {
                var refOldValue = m_refValue;
                // Same reference check as the other setters: reassigning the current value is
                // ignored.
                if (ValidateValueChange(refOldValue, value))
                {
                    m_refValue = value;
                    // The base hook is empty; unlike the list model, an item does not listen to
                    // changes inside its value.
                    HandleValueChanged(refOldValue, m_refValue);
                    NotifyPropertyChanged("Value", refOldValue, value);
                    RaiseValueChanged(refOldValue, m_refValue);
                }
            }
        }

        #endregion

        #region Validation & Change handling

        /// <summary>
        /// Validates a Value change request. Checks if the value is really changed.
        /// </summary>
        /// <param name="refOldValue">Old Value value</param>
        /// <param name="refRequestedValue">Requested Value value</param>
        /// <returns>true if validation sucessful, false in other cases</returns>
        protected virtual bool ValidateValueChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the Value changed finalization
        /// </summary>
        /// <param name="refOldValue">Old Value value</param>
        /// <param name="refNewValue">New Value value</param>
        protected virtual void HandleValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
        }

        #endregion

        #region FillPropertiesFrom - ICloneable Implementation

        /// <summary>
        /// Comparing a ListPropertyValueItem and fill the fields
        /// </summary>
        /// <param name="refObj">Model to compare</param>
        /// <param name="refServicesLocator">Services locator</param>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is ListPropertyValueItemModel)
            {
                ListPropertyValueItemModel refPropertyBoolModel = refObj as ListPropertyValueItemModel;
                // Reset before copying so a source with a null Value leaves this item with null,
                // not its earlier value.
                Value = null;
                if (refPropertyBoolModel.Value != null)
                    Value = refPropertyBoolModel.Value.Clone(refServicesLocator) as PropertyValueModel;
            }
        }

        #endregion

        #region Framework Methods implementation

        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            base.FinalizeMashupBuilderProcessing(refContext);

            // The processed result is assigned back through the setter, so a different instance
            // raises the Value change events, while the same instance raises nothing.
            Value = refContext.ProcessPropertyValue(Value);
        }

        internal override void FinalizeMashupInjectorProcessing(MashUp.MashupInjectorProcessingContext refContext)
        {
            base.FinalizeMashupInjectorProcessing(refContext);

            // Same write-back as the builder step, done for the injector pass.
            Value = refContext.ProcessPropertyValue(Value);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion

    }
    /// <summary>
    /// List property value model
    /// </summary>
    public class ListPropertyValueModel : PropertyValueModel
    {
        #region protected fields

        /// <summary>
        /// Items field
        /// </summary>
        protected IFWObservableCollectionEx<ListPropertyValueItemModel> m_lstItems;

        #endregion
 

        #region Property change events

        /// <summary>
        /// Raises when Items has been changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ListPropertyValueItemModel>> ItemsChanged;

        /// <summary>
        /// Raises the Items changed event
        /// </summary>
        /// <param name="refOldValue">Old Items value</param>
        /// <param name="refNewValue">New Items value</param>
        protected void RaiseItemsChanged(IFWObservableCollectionEx<ListPropertyValueItemModel> refOldValue, IFWObservableCollectionEx<ListPropertyValueItemModel> refNewValue)
        {
            if (ItemsChanged != null)
                ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ListPropertyValueItemModel>>(refOldValue, refNewValue));
        }

        #endregion

        #region Constructor

        public ListPropertyValueModel()
        {
            // Items starts as an empty collection, never null, and because it goes through the
            // setter the add and remove handlers are attached from construction.
            Items = new IFWObservableCollectionEx<ListPropertyValueItemModel>();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets data
        /// </summary>
        public override object Data
        {
            get
            {
                return m_lstItems;
            }
        }

        /// <summary>
        /// Gets or sets value of Items
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<ListPropertyValueItemModel> Items
        {
            get
            {
                return m_lstItems;
            }
            set
            {
                var refOldValue = m_lstItems;
                if (ValidateItemsChange(refOldValue, value))
                {
                    // The field is set before the handlers are moved, so a subclass
                    // HandleItemsChanged override sees the new collection through Items.
                    m_lstItems = value;
                    HandleItemsChanged(refOldValue, m_lstItems);
                    NotifyPropertyChanged("Items", refOldValue, value);
                    RaiseItemsChanged(refOldValue, m_lstItems);
                    // Data returns the items collection itself, so swapping the collection counts
                    // as a data change.
                    RaiseDataChanged();
                }
            }
        }

        #endregion
 
        #region Event handler

        /// <summary>
        /// Handles an item an item removed for collection change event.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            // Position is forwarded so observers know the index the item left, not just which
            // item.
            NotifyItemRemovedFromCollection("Items", e.Item, e.Position);
        }

        /// <summary>
        /// Handles an item added for collection change event.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            // Forwards the index at which the item was added to the collection observers.
            NotifyItemAddedInCollection("Items", e.Item, e.Position);
        }

        #endregion

        #region Validation & Change handling

        /// <summary>
        /// Validates a Items change request. Checks if the value is really changed.
        /// </summary>
        /// <param name="refOldValue">Old Items value</param>
        /// <param name="refRequestedValue">Requested Items value</param>
        /// <returns>true if validation sucessful, false in other cases</returns>
        protected virtual bool ValidateItemsChange(IFWObservableCollectionEx<ListPropertyValueItemModel> refOldValue, IFWObservableCollectionEx<ListPropertyValueItemModel> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the Items changed finalization
        /// </summary>
        /// <param name="refOldValue">Old Items value</param>
        /// <param name="refNewValue">New Items value</param>
        protected virtual void HandleItemsChanged(IFWObservableCollectionEx<ListPropertyValueItemModel> refOldValue, IFWObservableCollectionEx<ListPropertyValueItemModel> refNewValue)
        {
            if (refOldValue != null)
            {
                // Detaching from the replaced collection keeps its later adds or removes from
                // being reported as changes of this model.
                refOldValue.ItemRemovedWithExtendedInfos -= OnItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnItemAdded;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemRemovedWithExtendedInfos += OnItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnItemAdded;
            }
        }
       
        #endregion

        #region FillPropertiesFrom - ICloneable Implementation

        /// <summary>
        /// Comparing a ListPropertyValueModel object and fill the fields
        /// </summary>
        /// <param name="refObj">Model to compare</param>
        /// <param name="refServicesLocator">Services locator</param>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is ListPropertyValueModel)
            {
                ListPropertyValueModel refPropertyBoolModel = refObj as ListPropertyValueModel;
                // A fresh collection is always assigned, even when the source Items is null, so
                // the clone ends up with an empty list and never shares the source's collection.
                Items = new IFWObservableCollectionEx<ListPropertyValueItemModel>();
                if (refPropertyBoolModel.Items != null)
                    foreach (ListPropertyValueItemModel refItem in refPropertyBoolModel.Items)
                        Items.Add(refItem.Clone(refServicesLocator) as ListPropertyValueItemModel);
            }
        }
        #endregion
    }
}
