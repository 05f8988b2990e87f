using System;

using SellaNex.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Templates;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;


namespace SellaNex.Presentation.Model.Properties
{
    /// <summary>
    /// PropertyValueModel for templates collection
    /// </summary>
    [IFWTerminalTreeViewModelAttribute(IsInheritanceOverriden = true)]
    public class TemplatesCollectionPropertyValueModel : PropertyValueModel
    {

        #region protected fields

        /// <summary>
        /// TemplatesCollection field
        /// </summary>
        protected TemplatesCollectionModel m_refTemplatesCollection;

        #endregion
 

        #region Property change events

        /// <summary>
        /// Raises when TemplatesCollection has been changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<TemplatesCollectionModel> TemplatesCollectionChanged;

        /// <summary>
        /// Raises the TemplatesCollection changed event
        /// </summary>
        /// <param name="refOldValue">Old TemplatesCollection value</param>
        /// <param name="refNewValue">New TemplatesCollection value</param>
        protected void RaiseTemplatesCollectionChanged(TemplatesCollectionModel refOldValue, TemplatesCollectionModel refNewValue)
        {
            if (TemplatesCollectionChanged != null)
                TemplatesCollectionChanged(this, new IFWPropertyChangedEventArgs<TemplatesCollectionModel>(refOldValue, refNewValue));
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
                return m_refTemplatesCollection;
            }
        }

        /// <summary>
        /// Gets or sets value of TemplatesCollection
        /// </summary>
        [IFWRegisterChild]
        public TemplatesCollectionModel TemplatesCollection
        {
            get
            {
                return m_refTemplatesCollection;
            }
            set
            {
                var refOldValue = m_refTemplatesCollection;
                // Reference comparison only, so assigning the same collection instance again
                // raises no events and leaves subscriptions untouched.
                if (ValidateTemplatesCollectionChange(refOldValue, value))
                {
                    m_refTemplatesCollection = value;
                    // Handlers are moved to the new collection before observers are told, so a
                    // listener that reads Data or TemplatesCollection already sees a wired-up
                    // value.
                    HandleTemplatesCollectionChanged(refOldValue, m_refTemplatesCollection);
                    NotifyPropertyChanged("TemplatesCollection", refOldValue, value);
                    RaiseTemplatesCollectionChanged(refOldValue, m_refTemplatesCollection);
                    // Data returns this collection, so replacing it counts as a data change as
                    // well as a property change.
                    RaiseDataChanged();
                }
            }
        }

        /// <summary>
        /// Base
        /// </summary>
        public string Base
        {
            get;
            set;
        }

        /// <summary>
        /// IsExternal
        /// </summary>
        public bool IsExternal
        {
            get;
            set;
        }

        #endregion


        #region Events handling

        /// <summary>
        /// Defines property modification events handler for property value model.
        /// </summary>
        /// <param name="refSource">Reference to event source</param>
        /// <param name="refArgs">Event arguments</param>
        protected void OnTemplatesModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            // Any property edit inside the held collection surfaces here as a change of this
            // value's Data.
            RaiseDataChanged();
        }

        /// <summary>
        /// Defines event handler for collection items addition events for property value model.
        /// </summary>
        /// <param name="refSource">Reference to event source</param>
        /// <param name="refArgs">Event arguments</param>
        protected void OnTemplatesModelCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
        {
            RaiseDataChanged();
        }

        /// <summary>
        /// Defines event handler for collection items removal events for property value model.
        /// </summary>
        /// <param name="refSource">Reference to event source</param>
        /// <param name="refArgs">Event arguments</param>
        protected void OnTemplatesModelCollectionItemRemoved(IFWTreeViewModel refSource, ModelCollectionItemRemovedEventArgs refArgs)
        {
            RaiseDataChanged();
        }

        #endregion

        #region Validation & Change handling

        /// <summary>
        /// Validates a TemplatesCollection change request. Checks if the value is really changed.
        /// </summary>
        /// <param name="refOldValue">Old TemplatesCollection value</param>
        /// <param name="refRequestedValue">Requested TemplatesCollection value</param>
        /// <returns>true if validation sucessful, false in other cases</returns>
        protected virtual bool ValidateTemplatesCollectionChange(TemplatesCollectionModel refOldValue, TemplatesCollectionModel refRequestedValue)
        {
            // A null to null assignment is rejected here, so setting null twice raises nothing.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the TemplatesCollection changed finalization
        /// </summary>
        /// <param name="refOldValue">Old TemplatesCollection value</param>
        /// <param name="refNewValue">New TemplatesCollection value</param>
        protected virtual void HandleTemplatesCollectionChanged(TemplatesCollectionModel refOldValue, TemplatesCollectionModel refNewValue)
        {
            // Unsubscribing from the old collection stops a detached collection from still raising
            // DataChanged on this model.
            if (refOldValue != null)
            {
                refOldValue.ModelPropertyModified -= OnTemplatesModelPropertyModified;
                refOldValue.ModelCollectionItemAdded -= OnTemplatesModelCollectionItemAdded;
                refOldValue.ModelCollectionItemRemoved -= OnTemplatesModelCollectionItemRemoved;
            }

            // Null is allowed; the model then holds no collection and listens to nothing.
            if (refNewValue != null)
            {
                refNewValue.ModelPropertyModified += OnTemplatesModelPropertyModified;
                refNewValue.ModelCollectionItemAdded += OnTemplatesModelCollectionItemAdded;
                refNewValue.ModelCollectionItemRemoved += OnTemplatesModelCollectionItemRemoved;
            }
        }
       
        #endregion

        #region FillPropertiesFrom - ICloneable Implementation

        /// <summary>
        /// Comparing a TemplatesCollectionPropertyValueModel object and fill the fields
        /// </summary>
        /// <param name="refObj">Model to compare</param>
        /// <param name="refServicesLocator">Services locator</param>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is TemplatesCollectionPropertyValueModel)
            {
                TemplatesCollectionPropertyValueModel refPropertyBoolModel = refObj as TemplatesCollectionPropertyValueModel;
                // Clearing first detaches handlers from the current collection, so a null source
                // leaves this model with no collection rather than the previous one.
                TemplatesCollection = null;
                if (refPropertyBoolModel.TemplatesCollection != null)
                    TemplatesCollection = refPropertyBoolModel.TemplatesCollection.Clone(refServicesLocator) as TemplatesCollectionModel;
            }
        }
        #endregion
    }
}
