using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Model.Properties
{
    /// <summary>
    /// A <see cref="IPropertyValueModel"/> which must be converted before its usage.
    /// </summary>
    public class ConvertedPropertyValueModel : PropertyValueModel
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ConvertedPropertyValueModel()
        {
            // The setter starts from a null field, so HandleParametersChanged only attaches
            // handlers to the new empty collection.
            Parameters = new IFWObservableCollectionEx<ServiceParameterModel>();
            // This subscribes to obsolete-value notices coming up the tree from child values, such
            // as the parameters.
            base.AddTreeEventHandler(PropertyValueModel.ObsoleteValueNotifiedTreeEvent,
                                     new IFWTreeEventHandler<IFWTreeEventArgs<PropertyValueModel>>(OnObsoletePropertyValueNotified));
        }

        #endregion Constructors

        #region Data members
        /// <summary>
        /// Data without having to perform a conversion and get a converted model.
        /// </summary>
        public override Object Data
        {
            get
            {
                // This is always null. The value is meant to be read only after conversion, never
                // directly from this model.
                return null;
            }
        }

        /// <summary>
        /// Converter type name.
        /// </summary>
        protected PropertyValueModel m_refConverterName;
        /// <summary>
        /// Converter type name.
        /// </summary>
        [IFWRegisterChild]
        public PropertyValueModel ConverterName
        {
            get { return m_refConverterName; }
            set
            {
                // The old value is kept for the handle step and for both change notifications.
                PropertyValueModel refOldValue = m_refConverterName;
                if (ValidateConverterNameChange(refOldValue, value))
                {
                    // The field is assigned before HandleConverterNameChanged runs, so the order
                    // is validate, assign, handle, notify, raise. Handlers reading ConverterName
                    // during ConverterUpdated already see the new value.
                    m_refConverterName = value;
                    HandleConverterNameChanged(refOldValue, m_refConverterName);
                    NotifyPropertyChanged(@"ConverterName", refOldValue, value);
                    RaiseConverterNameChanged(refOldValue, m_refConverterName);
                }
            }
        }

        /// <summary>
        /// Event fired after the value of ConverterName is modified.
        /// </summary>		
        public event IFWPropertyChangedEventHandler<PropertyValueModel> ConverterNameChanged;
        /// <summary>
        /// Raise an event that signals that "ConverterName" has changed.
        /// </summary>
        protected void RaiseConverterNameChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // The delegate is copied to a local so a handler removed between the null test and the
            // call cannot cause a null invocation.
            IFWPropertyChangedEventHandler<PropertyValueModel> delEvent = ConverterNameChanged;
            if (delEvent != null)
                delEvent(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));

        }

        /// <summary>
        /// Performs additional validation before a setting the value of ConverterName
        /// </summary>
        protected virtual bool ValidateConverterNameChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            // Reference comparison, so assigning the same instance or null over null does nothing
            // and raises no events. Two distinct but equal models still count as a change.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Converter instance.
        /// </summary>
        protected PropertyValueModel m_refConverterInstance;
        /// <summary>
        /// Converter instance.
        /// </summary>
        [IFWRegisterChild]
        public PropertyValueModel ConverterInstance
        {
            get { return m_refConverterInstance; }
            set
            {
                // The old instance is needed to detach its handlers.
                PropertyValueModel refOldValue = m_refConverterInstance;
                if (ValidateConverterInstanceChange(refOldValue, value))
                {
                    // The order matches ConverterName: validate, assign, handle (which raises
                    // ConverterUpdated), notify, then raise ConverterInstanceChanged.
                    m_refConverterInstance = value;
                    HandleConverterInstanceChanged(refOldValue, m_refConverterInstance);
                    NotifyPropertyChanged(@"ConverterInstance", refOldValue, value);
                    RaiseConverterInstanceChanged(refOldValue, m_refConverterInstance);
                }
            }
        }

        /// <summary>
        /// Event fired after the value of ConverterInstance is modified.
        /// </summary>		
        public event IFWPropertyChangedEventHandler<PropertyValueModel> ConverterInstanceChanged;
        /// <summary>
        /// Raise an event that signals that "ConverterInstance" has changed.
        /// </summary>
        protected void RaiseConverterInstanceChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // This uses the same local copy as for ConverterNameChanged.
            IFWPropertyChangedEventHandler<PropertyValueModel> delEvent = ConverterInstanceChanged;
            if (delEvent != null)
                delEvent(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));

        }

        /// <summary>
        /// Performs additional validation before a setting the value of ConverterInstance
        /// </summary>
        protected virtual bool ValidateConverterInstanceChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
        {
            // This uses the same reference test as ConverterName.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Converter parameters.
        /// </summary>
        protected IFWObservableCollectionEx<ServiceParameterModel> m_refParameters;
        /// <summary>
        /// Converter parameters.
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<ServiceParameterModel> Parameters
        {
            get { return m_refParameters; }
            set
            {
                // The old collection is needed so its items and handlers can be released.
                IFWObservableCollectionEx<ServiceParameterModel> refOldValue = m_refParameters;
                if (ValidateParametersChange(refOldValue, value))
                {
                    // The new collection is stored before HandleParametersChanged moves the item
                    // handlers and reference contexts over to it.
                    m_refParameters = value;
                    HandleParametersChanged(refOldValue, m_refParameters);
                    NotifyPropertyChanged(@"Parameters", refOldValue, value);
                    RaiseParametersChanged(refOldValue, m_refParameters);
                }
            }
        }

        /// <summary>
        /// Event fired after the value of Parameters is modified.
        /// </summary>		
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ServiceParameterModel>> ParametersChanged;
        /// <summary>
        /// Raise an event that signals that "Parameters" has changed.
        /// </summary>
        protected void RaiseParametersChanged(IFWObservableCollectionEx<ServiceParameterModel> refOldValue, IFWObservableCollectionEx<ServiceParameterModel> refNewValue)
        {
            // The handler list is read once into a local before the call.
            IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ServiceParameterModel>> delEvent = ParametersChanged;
            if (delEvent != null)
                delEvent(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ServiceParameterModel>>(refOldValue, refNewValue));

        }

        /// <summary>
        /// Performs additional validation before a setting the value of Parameters
        /// </summary>
        protected virtual bool ValidateParametersChange(IFWObservableCollectionEx<ServiceParameterModel> refOldValue, IFWObservableCollectionEx<ServiceParameterModel> refRequestedValue)
        {
            // Reassigning the same collection is ignored, so the handlers on it are not detached
            // and reattached.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Does additional things before changing the value of Parameters. 
        /// </summary>
        /// <remarks>
        /// This completes the changing of Parameters, the process is:
        /// <para>1- ValidateParametersChanged </para>
        /// <para>2- HandleParametersChanged </para>
        /// <para>3- Actually changes the value </para>
        /// <para>4- RaiseParametersChanged </para>
        /// </remarks>
        protected virtual void HandleParametersChanged(IFWObservableCollectionEx<ServiceParameterModel> refOldValue, IFWObservableCollectionEx<ServiceParameterModel> refNewValue)
        {
            // The old collection's items lose the inherited context and its handlers are detached.
            // Otherwise later changes to a discarded collection would still be reported as changes
            // to Parameters.
            if (refOldValue != null)
            {
                foreach (ServiceParameterModel refitem in refOldValue)
                {
                    refitem.UnsetInheritedReferenceContext();
                }
                refOldValue.ItemRemovedWithExtendedInfos -= OnParametersItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnParametersItemAdded;
            }

            // Handlers are attached before the existing items get the context. A null collection
            // leaves this model with no parameter handlers.
            if (refNewValue != null)
            {
                refNewValue.ItemRemovedWithExtendedInfos += OnParametersItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnParametersItemAdded;
                foreach (ServiceParameterModel refitem in refNewValue)
                {
                    // The context is taken from this model's current ReferenceContext, so items
                    // entering through a whole-collection swap match items added one by one.
                    refitem.SetInheritedReferenceContext(ReferenceContext);
                }
            }
        }

        /// <summary>
        /// Event triggered when the converter has been completely instantiated.
        /// </summary>
        public event EventHandler ConverterUpdated;

        /// <summary>
        /// Raises the <see cref="ConverterUpdated"/> event.
        /// </summary>
        protected void RaiseConverterUpdated()
        {
            // A single read of the event field keeps the null test and the invocation on the same
            // delegate.
            var handler = ConverterUpdated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion Data members

        #region Public methods

        /// <summary>
        /// When called, takes the necessary action to consume the Event identified by the parameter
        /// </summary>
        public void OnObsoletePropertyValueNotified(IFWTreeViewModel source, IFWTreeEventArgs<PropertyValueModel> e)
        {
            // Only ServiceParameterModel sources are removed from Parameters. Propagation is
            // stopped for every obsolete notice reaching this handler, including those from other
            // sources.
            if (e.Source is ServiceParameterModel)
            {
                ServiceParameterModel refParameter = e.Source as ServiceParameterModel;
                // Removal fires OnParametersItemRemoved, which clears the parameter's inherited
                // reference context and reports the removal.
                Parameters.Remove(refParameter);
            }

            // Stop propagation
            e.IsPropagating = false;
        }
        #endregion // Public methods

        #region Internal methods

        /// <summary>
        /// Fill properties with the specified object
        /// </summary>
        /// <param name="refObj">Object to fill properties from</param>
        /// <param name="refServicesLocator">Services locator to use</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Checked by base method")]
        protected override void FillPropertiesFrom(object refObj,
                                                    IIFWServicesLocator refServicesLocator)
        {
            // The base values are filled first. The converter parts below are only copied when the
            // source is itself a ConvertedPropertyValueModel.
            base.FillPropertiesFrom(refObj,
                                    refServicesLocator);

            var refConvertedPropertyValue = refObj as ConvertedPropertyValueModel;
            if (refConvertedPropertyValue != null)
            {
                // Fill converter name
                if (refConvertedPropertyValue.ConverterName != null)
                {
                    // Each value is set through its setter so handler wiring and events happen as
                    // for any other assignment. When the source's ConverterName is null, the
                    // current value is kept rather than cleared.
                    ConverterName = refConvertedPropertyValue.ConverterName.Clone(refServicesLocator) as PropertyValueModel;
                }

                // Fill converter instance
                if (refConvertedPropertyValue.ConverterInstance != null)
                {
                    // A null ConverterInstance on the source leaves this instance's current value
                    // in place.
                    ConverterInstance = refConvertedPropertyValue.ConverterInstance.Clone(refServicesLocator) as PropertyValueModel;
                }

                // Fill converter parameters
                if (refConvertedPropertyValue.Parameters != null)
                {
                    foreach (ServiceParameterModel refSPMItem in refConvertedPropertyValue.Parameters)
                    {
                        // Cloned parameters are appended to the existing collection, not
                        // substituted for it, so items already present stay. Each Add fires
                        // OnParametersItemAdded, which gives the clone this model's reference
                        // context.
                        Parameters.Add(refSPMItem.Clone(refServicesLocator) as ServiceParameterModel);
                    }
                }
            }
        }

        #region Mashup methods

        /// <summary>
        /// Called to let a PropertyValueModel do additional processing when a MashupBuilder cloned it (see IMashupBuilderContextElement behavior).
        /// </summary>
        /// <remarks>
        /// This method also calls the ICopySafeContextElement behavior.
        /// It returns an instance of the PropertyValueModel object (which may not necessarily be the same instance it was previously, so always use the return value
        /// returned by the Mashup context as the new instance).
        /// </remarks>
        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            // The base processing runs before the converter instance is handed to the context.
            base.FinalizeMashupBuilderProcessing(refContext);

            // The mashup context may return a different instance than the one passed in, so the
            // result goes back through the setter. That moves the change handlers from the old
            // converter instance to the new one and raises ConverterUpdated.
            ConverterInstance = refContext.ProcessPropertyValue(ConverterInstance);
        }

        /// <summary>
        /// Called when a MashupInjector is processing a tree of model elements.
        /// </summary>
        /// <remarks>
        /// This method also calls the ICopySafeContextElement behavior.
        /// It returns an instance of the PropertyValueModel object (which may not necessarily be the same instance it was previously, so always use the return value
        /// returned by the Mashup context as the new instance).
        /// </remarks>
        internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            // The base processing runs before the converter instance is handed to the context.
            base.FinalizeMashupInjectorProcessing(refContext);

            // Same as for the builder: assigning through the setter keeps the handler
            // subscriptions on whichever instance the injector context returns.
            ConverterInstance = refContext.ProcessPropertyValue(ConverterInstance);
        }

        #endregion Mashup methods

        #endregion // Internal methods

        #region Protected methods

        #region Events handlers

        /// <summary>
        /// Raise event ConverterUpdated in case of modification.
        /// </summary>
        /// <param name="refSource">Model property emitter</param>
        /// <param name="refArgs">Property event</param>
        protected void OnConverterCriticalPropertyModePropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            // Any property change on the converter name or instance counts as a converter update.
            RaiseConverterUpdated();
        }

        /// <summary>
        /// Raise event ConverterUpdated in case of modification.
        /// </summary>
        /// <param name="refSource">Model property emitter</param>
        /// <param name="refArgs">Property event</param>
        protected void OnConverterCriticalPropertyModelCollectionItemRemoved(IFWTreeViewModel refSource, ModelCollectionItemRemovedEventArgs refArgs)
        {
            // A removal from a collection inside the converter name or instance counts as a
            // converter update.
            RaiseConverterUpdated();
        }

        /// <summary>
        /// Raise event ConverterUpdated in case of modification.
        /// </summary>
        /// <param name="refSource">Model property emitter</param>
        /// <param name="refArgs">Property event</param>
        protected void OnConverterCriticalPropertyModelCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
        {
            // An addition to a collection inside the converter name or instance counts as a
            // converter update.
            RaiseConverterUpdated();
        }

        #endregion // Events handlers

        /// <summary>
        /// Does additional things before changing the value of ConverterName. 
        /// </summary>
        /// <remarks>
        /// This completes the changing of ConverterName, the process is:
        /// <para>1- ValidateConverterNameChanged </para>
        /// <para>2- HandleConverterNameChanged </para>
        /// <para>3- Actually changes the value </para>
        /// <para>4- RaiseConverterNameChanged </para>
        /// </remarks>
        protected virtual void HandleConverterNameChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // The old value is detached first so its later edits no longer raise ConverterUpdated
            // for this model.
            if (refOldValue != null)
            {
                refOldValue.ModelPropertyModified -= OnConverterCriticalPropertyModePropertyModified;
                refOldValue.ModelCollectionItemRemoved -= OnConverterCriticalPropertyModelCollectionItemRemoved;
                refOldValue.ModelCollectionItemAdded -= OnConverterCriticalPropertyModelCollectionItemAdded;
            }

            // Property edits and collection additions or removals inside the new name model all
            // count as converter updates.
            if (refNewValue != null)
            {
                refNewValue.ModelPropertyModified += OnConverterCriticalPropertyModePropertyModified;
                refNewValue.ModelCollectionItemRemoved += OnConverterCriticalPropertyModelCollectionItemRemoved;
                refNewValue.ModelCollectionItemAdded += OnConverterCriticalPropertyModelCollectionItemAdded;
            }

            // ConverterUpdated is raised on every accepted change, including a change to null.
            RaiseConverterUpdated();
        }

        /// <summary>
        /// Does additional things before changing the value of ConverterInstance. 
        /// </summary>
        /// <remarks>
        /// This completes the changing of ConverterInstance, the process is:
        /// <para>1- ValidateConverterInstanceChanged </para>
        /// <para>2- HandleConverterInstanceChanged </para>
        /// <para>3- Actually changes the value </para>
        /// <para>4- RaiseConverterInstanceChanged </para>
        /// </remarks>
        protected virtual void HandleConverterInstanceChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            // The instance uses the same three handlers as the name. Either sub-model changing
            // therefore raises one ConverterUpdated per edit.
            if (refOldValue != null)
            {
                refOldValue.ModelPropertyModified -= OnConverterCriticalPropertyModePropertyModified;
                refOldValue.ModelCollectionItemRemoved -= OnConverterCriticalPropertyModelCollectionItemRemoved;
                refOldValue.ModelCollectionItemAdded -= OnConverterCriticalPropertyModelCollectionItemAdded;
            }

            if (refNewValue != null)
            {
                refNewValue.ModelPropertyModified += OnConverterCriticalPropertyModePropertyModified;
                refNewValue.ModelCollectionItemRemoved += OnConverterCriticalPropertyModelCollectionItemRemoved;
                refNewValue.ModelCollectionItemAdded += OnConverterCriticalPropertyModelCollectionItemAdded;
            }

            // This is raised even when the new instance is null, so listeners must allow for a
            // converter that is not set.
            RaiseConverterUpdated();
        }

        /// <summary>
        /// Handles the update of the reference context
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Infrastructure objects")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Infrastructure objects")]
        protected override void HandleReferenceContextChanged(Model.ReferenceContext.ReferenceContext refOldValue,
                                                              Model.ReferenceContext.ReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);

            // Update also converter parameters
            foreach (ServiceParameterModel refSPM in Parameters)
            {
                // The new context is pushed to each parameter so parameters always resolve lookups
                // against the same context as their owner.
                refSPM.SetInheritedReferenceContext(refNewValue);
            }
        }

        /// <summary>
        /// Called when the Item has been removed from collection
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Pending validation coherence")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Pending validation coherence")]
        protected void OnParametersItemRemoved(Object sender,
                                               IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            (e.Item as ServiceParameterModel).UnsetInheritedReferenceContext();
            // The inherited context is cleared before the removal is reported, so listeners see
            // the parameter already detached.
            NotifyItemRemovedFromCollection(@"Parameters", e.Item, e.Position);
        }

        /// <summary>
        /// Called when the Item has been added
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Defensive programming.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Defensive programming.")]
        protected void OnParametersItemAdded(Object sender,
                                            IFWItemAddedWithExtendedInfosEventArgs e)
        {
            // The addition is reported before the item receives the reference context, so
            // listeners of the collection notice see the item still without it.
            NotifyItemAddedInCollection(@"Parameters", e.Item, e.Position);
            (e.Item as ServiceParameterModel).SetInheritedReferenceContext(ReferenceContext);
        }
        #endregion Protected methods
    }
}
