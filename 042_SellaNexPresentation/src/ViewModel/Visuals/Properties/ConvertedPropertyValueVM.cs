/*
 * Computes a displayed value by running a named converter over a set of named parameters, and
 * keeps that value current as the model, its converter or any parameter changes. The model
 * supplies the converter name, an optional external-asset converter instance and a parameter list
 * that is mirrored into parameter view models, and changes from any of these funnel into
 * UpdateValue. UpdateValue builds a name-to-value dictionary, asks the converters service to
 * convert, and stores the result in Value. It stores it either directly or, with async enabled,
 * when a pending result resolves on the UI thread. An associated binding, when set, ties this
 * object's lifetime to it: disposing the binding disposes this view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using SellaNex.Assets.Bindings.Services;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Converters;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Protocols;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.ViewModel.Visuals.ExternalAsset;
using SellaNex.Presentation.ViewModel.Mapping;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.ViewModel.Visuals.Properties
{
    /// <summary>
    /// Wraps a ConvertedPropertyValueModel and exposes the converted Value. Model, Value,
    /// TargetedComposite and Parameters follow the same setter pattern: validate, store, handle,
    /// notify, then raise a typed change event that carries the old and new values.
    /// </summary>
    public class ConvertedPropertyValueVM : IFWTreeViewModel, IModelConsumer<ConvertedPropertyValueModel>, IModelConsumer, IIFWServicesClient
    {
        #region Properties

        protected ConvertedPropertyValueModel m_refModel;
        private IFWPropertyChangedEventHandler<ConvertedPropertyValueModel> ModelChangedEvent;
        protected object m_refValue;
        private IFWPropertyChangedEventHandler<object> ValueChangedEvent;
        protected IIFWComposite m_refTargetedComposite;
        private IFWPropertyChangedEventHandler<IIFWComposite> TargetedCompositeChangedEvent;
        protected IFWObservableCollection<ConvertedValueParameterVM> m_refParameters;
        private IFWPropertyChangedEventHandler<IFWObservableCollection<ConvertedValueParameterVM>> ParametersChangedEvent;
        protected IIFWBinding m_refAssociatedBinding;
        /// <summary>
        /// True while HandleModelChanged or OnModelConverterUpdated copies state from the model.
        /// UpdateValue returns early while it is set, so the several synchronization steps end in
        /// one conversion instead of one per step.
        /// </summary>
        protected bool m_bSettingModel;
        protected bool m_bIsDisposing;
        /// <summary>
        /// Action-arguments context handed to every parameter view model created from the model.
        /// </summary>
        protected IActionArguments m_refActionsArgumentsContext;

        /// <summary>
        /// Async result of the latest conversion that has not resolved yet; null when no conversion
        /// is pending.
        /// </summary>
        protected IFWAbstractExternalAsyncResultWrapper m_refPendingAsyncResult;

        public IIFWServicesLocator ServicesLocator
        { get; set; }

        #endregion

        #region IModelConsumer impl

        /// <summary>
        /// While true, SynchronizeVMFromModel and UpdateValue both return without doing anything,
        /// so Value stays as it was.
        /// </summary>
        public bool PauseSynchronization { get; set; }

        public bool InitialazingPropertiesFromModel { get; set; }

        public string ConverterName
        { get; set; }

        /// <summary>
        /// When set, its ExternalAssetName is put in front of ConverterName, separated by a dot, to
        /// form the name passed to the converters service.
        /// </summary>
        public IFWExternalAssetDCVM ConverterInstance
        { get; set; }

        /// <summary>
        /// Fixed at construction. Only when true is an async wrapper returned by a converter
        /// awaited instead of being stored as Value.
        /// </summary>
        public bool EnableAsync { get; private set; }

        #region Model

        public ConvertedPropertyValueModel Model
        {
            get
            {
                return m_refModel;
            }
            // Private: the model is set by the constructor and cleared by Dispose. The field is
            // updated before HandleModelChanged runs, so the handler and later listeners already
            // see the new model.
            private set
            {
                ConvertedPropertyValueModel oldValue = m_refModel;

                if (ValidateModelChange(oldValue, value))
                {
                    m_refModel = value;

                    HandleModelChanged(oldValue, m_refModel);

                    NotifyPropertyChanged("Model");

                    RaiseModelChanged(oldValue, m_refModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ConvertedPropertyValueModel> ModelChanged
        {
            add
            {
                // Lock-free add: read the current delegate, combine, and swap it in only if no
                // other thread replaced it meanwhile; otherwise retry with the value
                // CompareExchange returned. Removal and the other three events use the same loop.
                var prevEvent = ModelChangedEvent;
                IFWPropertyChangedEventHandler<ConvertedPropertyValueModel> newEvent;
                do
                {
                    newEvent = prevEvent;
                    IFWPropertyChangedEventHandler<ConvertedPropertyValueModel> combinedEvent = (IFWPropertyChangedEventHandler<ConvertedPropertyValueModel>)Delegate.Combine(newEvent, value);
                    prevEvent = System.Threading.Interlocked.CompareExchange(ref ModelChangedEvent, combinedEvent, newEvent);
                }
                while (prevEvent != newEvent);
            }
            remove
            {
                var prevEvent = ModelChangedEvent;
                IFWPropertyChangedEventHandler<ConvertedPropertyValueModel> newEvent;
                do
                {
                    newEvent = prevEvent;
                    IFWPropertyChangedEventHandler<ConvertedPropertyValueModel> combinedEvent = (IFWPropertyChangedEventHandler<ConvertedPropertyValueModel>)Delegate.Remove(newEvent, value);
                    prevEvent = System.Threading.Interlocked.CompareExchange(ref ModelChangedEvent, combinedEvent, newEvent);
                }
                while (prevEvent != newEvent);
            }
        }

        protected void RaiseModelChanged(ConvertedPropertyValueModel refOldValue,
            ConvertedPropertyValueModel refNewValue)
        {
            if (ModelChangedEvent != null)
            {
                ModelChangedEvent(this, new IFWPropertyChangedEventArgs<ConvertedPropertyValueModel>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateModelChange(ConvertedPropertyValueModel refOldValue,
            ConvertedPropertyValueModel refRequestedValue)
        {
            // Assigning the current model again is filtered out here, so HandleModelChanged does
            // not subscribe to ConverterUpdated a second time.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleModelChanged(ConvertedPropertyValueModel refOldValue,
            ConvertedPropertyValueModel refNewValue)
        {
            // Detach from the previous model first so its converter updates no longer trigger
            // conversions on this view model.
            if (refOldValue != null)
            {
                refOldValue.ConverterUpdated -= OnModelConverterUpdated;
            }

            // When the model is cleared to null, Parameters is left as is and Value keeps its last
            // result; Dispose clears both separately.
            if (refNewValue != null)
            {
                m_bSettingModel = true;

                refNewValue.ConverterUpdated += OnModelConverterUpdated;

                SynchronizeVMFromModel("ConverterName");
                SynchronizeVMFromModel("ConverterInstance");

                // Replacing Parameters disposes the previous collection (see
                // HandleParametersChanged). The new collection is given the model's "Parameters"
                // with CreateParameterFromModel as the factory for each ServiceParameterModel and
                // FinalizeRemoveParameter for removed entries. The factory reads TargetedComposite
                // and the action context, so those must be set before the model.
                Parameters = new IFWSynchronizedCollection<ServiceParameterModel, ConvertedValueParameterVM>(refNewValue, "Parameters", CreateParameterFromModel, FinalizeRemoveParameter);

                m_bSettingModel = false;

                // Runs after the flag is cleared, so the converter and parameters copied above
                // produce exactly one conversion.
                UpdateValue();
            }
        }

        /// <summary>
        /// Raised by the model when its converter changes. Re-reads name and instance under the
        /// settling flag, then converts once.
        /// </summary>
        private void OnModelConverterUpdated(object sender, EventArgs eventArgs)
        {
            m_bSettingModel = true;

            SynchronizeVMFromModel("ConverterName");
            SynchronizeVMFromModel("ConverterInstance");

            m_bSettingModel = false;

            UpdateValue();
        }

        private void FinalizeRemoveParameter(ConvertedValueParameterVM refSource)
        {
            // Unhook before disposing so a removed parameter can no longer trigger UpdateValue.
            refSource.ValueChanged -= OnParameterValueChanged;
            refSource.Dispose();
        }

        private ConvertedValueParameterVM CreateParameterFromModel(ServiceParameterModel refSource)
        {
            // Each parameter view model gets the TargetedComposite and action context current at
            // creation time; a later change to TargetedComposite is not passed on to existing
            // parameters.
            ConvertedValueParameterVM refDest = new ConvertedValueParameterVM(refSource, TargetedComposite, m_refActionsArgumentsContext);
            // Any value change of this parameter reconverts through OnParameterValueChanged.
            refDest.ValueChanged += OnParameterValueChanged;
            return refDest;
        }

        #endregion

        #endregion

        #region Value

        public object Value
        {
            get
            {
                return m_refValue;
            }
            set
            {
                object oldValue = m_refValue;

                if (ValidateValueChange(oldValue, value))
                {
                    m_refValue = value;

                    HandleValueChanged(oldValue, m_refValue);

                    NotifyPropertyChanged("Value");

                    RaiseValueChanged(oldValue, m_refValue);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<object> ValueChanged
        {
            add
            {
                var prevEvent = ValueChangedEvent;
                IFWPropertyChangedEventHandler<object> newEvent;
                do
                {
                    newEvent = prevEvent;
                    IFWPropertyChangedEventHandler<object> combinedEvent = (IFWPropertyChangedEventHandler<object>)Delegate.Combine(newEvent, value);
                    prevEvent = System.Threading.Interlocked.CompareExchange(ref ValueChangedEvent, combinedEvent, newEvent);
                }
                while (prevEvent != newEvent);
            }
            remove
            {
                var prevEvent = ValueChangedEvent;
                IFWPropertyChangedEventHandler<object> newEvent;
                do
                {
                    newEvent = prevEvent;
                    IFWPropertyChangedEventHandler<object> combinedEvent = (IFWPropertyChangedEventHandler<object>)Delegate.Remove(newEvent, value);
                    prevEvent = System.Threading.Interlocked.CompareExchange(ref ValueChangedEvent, combinedEvent, newEvent);
                }
                while (prevEvent != newEvent);
            }
        }

        protected void RaiseValueChanged(object refOldValue, object refNewValue)
        {
            if (ValueChangedEvent != null)
            {
                ValueChangedEvent(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateValueChange(object refOldValue, object refRequestedValue)
        {
            // For object, != compares references. Two separately boxed 5s therefore count as a
            // change and raise ValueChanged, while assigning the same string instance again does
            // not.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleValueChanged(object refOldValue, object refNewValue)
        {
        }

        #endregion

        #region TargetedComposite

        public IIFWComposite TargetedComposite
        {
            get
            {
                return m_refTargetedComposite;
            }
            set
            {
                IIFWComposite oldValue = m_refTargetedComposite;

                if (ValidateTargetedCompositeChange(oldValue, value))
                {
                    m_refTargetedComposite = value;

                    HandleTargetedCompositeChanged(oldValue, m_refTargetedComposite);

                    NotifyPropertyChanged("TargetedComposite");

                    RaiseTargetedCompositeChanged(oldValue, m_refTargetedComposite);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IIFWComposite> TargetedCompositeChanged
        {
            add
            {
                var prevEvent = TargetedCompositeChangedEvent;
                IFWPropertyChangedEventHandler<IIFWComposite> newEvent;
                do
                {
                    newEvent = prevEvent;
                    IFWPropertyChangedEventHandler<IIFWComposite> combinedEvent = (IFWPropertyChangedEventHandler<IIFWComposite>)Delegate.Combine(newEvent, value);
                    prevEvent = System.Threading.Interlocked.CompareExchange(ref TargetedCompositeChangedEvent, combinedEvent, newEvent);
                }
                while (prevEvent != newEvent);
            }
            remove
            {
                var prevEvent = TargetedCompositeChangedEvent;
                IFWPropertyChangedEventHandler<IIFWComposite> newEvent;
                do
                {
                    newEvent = prevEvent;
                    IFWPropertyChangedEventHandler<IIFWComposite> combinedEvent = (IFWPropertyChangedEventHandler<IIFWComposite>)Delegate.Remove(newEvent, value);
                    prevEvent = System.Threading.Interlocked.CompareExchange(ref TargetedCompositeChangedEvent, combinedEvent, newEvent);
                }
                while (prevEvent != newEvent);
            }
        }

        protected void RaiseTargetedCompositeChanged(IIFWComposite refOldValue,
            IIFWComposite refNewValue)
        {
            if (TargetedCompositeChangedEvent != null)
            {
                TargetedCompositeChangedEvent(this, new IFWPropertyChangedEventArgs<IIFWComposite>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateTargetedCompositeChange(IIFWComposite refOldValue,
            IIFWComposite refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleTargetedCompositeChanged(IIFWComposite refOldValue,
            IIFWComposite refNewValue)
        {
        }

        #endregion

        #region Parameters

        public IFWObservableCollection<ConvertedValueParameterVM> Parameters
        {
            get
            {
                return m_refParameters;
            }
            protected set
            {
                IFWObservableCollection<ConvertedValueParameterVM> oldValue = m_refParameters;

                if (ValidateParametersChange(oldValue, value))
                {
                    m_refParameters = value;

                    HandleParametersChanged(oldValue, m_refParameters);

                    NotifyPropertyChanged("Parameters");

                    RaiseParametersChanged(oldValue, m_refParameters);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ConvertedValueParameterVM>> ParametersChanged
        {
            add
            {
                var prevEvent = ParametersChangedEvent;
                IFWPropertyChangedEventHandler<IFWObservableCollection<ConvertedValueParameterVM>> newEvent;
                do
                {
                    newEvent = prevEvent;
                    IFWPropertyChangedEventHandler<IFWObservableCollection<ConvertedValueParameterVM>> combinedEvent = (IFWPropertyChangedEventHandler<IFWObservableCollection<ConvertedValueParameterVM>>)Delegate.Combine(newEvent, value);
                    prevEvent = System.Threading.Interlocked.CompareExchange(ref ParametersChangedEvent, combinedEvent, newEvent);
                }
                while (prevEvent != newEvent);
            }
            remove
            {
                var prevEvent = ParametersChangedEvent;
                IFWPropertyChangedEventHandler<IFWObservableCollection<ConvertedValueParameterVM>> newEvent;
                do
                {
                    newEvent = prevEvent;
                    IFWPropertyChangedEventHandler<IFWObservableCollection<ConvertedValueParameterVM>> combinedEvent = (IFWPropertyChangedEventHandler<IFWObservableCollection<ConvertedValueParameterVM>>)Delegate.Remove(newEvent, value);
                    prevEvent = System.Threading.Interlocked.CompareExchange(ref ParametersChangedEvent, combinedEvent, newEvent);
                }
                while (prevEvent != newEvent);
            }
        }

        protected void RaiseParametersChanged(IFWObservableCollection<ConvertedValueParameterVM> refOldValue,
            IFWObservableCollection<ConvertedValueParameterVM> refNewValue)
        {
            if (ParametersChangedEvent != null)
            {
                ParametersChangedEvent(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ConvertedValueParameterVM>>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateParametersChange(IFWObservableCollection<ConvertedValueParameterVM> refOldValue,
            IFWObservableCollection<ConvertedValueParameterVM> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleParametersChanged(
            IFWObservableCollection<ConvertedValueParameterVM> refOldValue,
            IFWObservableCollection<ConvertedValueParameterVM> refNewValue)
        {
            // The old collection is detached and disposed here, so replacing Parameters hands the
            // old one over to this method for cleanup.
            if (refOldValue != null)
            {
                refOldValue.CollectionItemsChanged -= OnParametersCollectionItemsChanged;
                refOldValue.Dispose();
            }

            if (refNewValue != null)
            {
                // Structural changes to the collection reconvert. Value changes of existing
                // parameters arrive through OnParameterValueChanged instead.
                refNewValue.CollectionItemsChanged += OnParametersCollectionItemsChanged;
            }
        }

        private void OnParametersCollectionItemsChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            UpdateValue();
        }

        #endregion

        #region AssociatedBinding

        public IIFWBinding AssociatedBinding
        {
            get
            {
                return m_refAssociatedBinding;
            }
            set
            {
                var oldValue = m_refAssociatedBinding;

                if (ValidateAssociatedBindingChange(oldValue, value))
                {
                    m_refAssociatedBinding = value;

                    HandleAssociatedBindingChanged(oldValue, m_refAssociatedBinding);

                    // No typed change event is raised for this property, unlike Model, Value,
                    // TargetedComposite and Parameters.
                    NotifyPropertyChanged("AssociatedBinding");
                }
            }
        }

        protected virtual bool ValidateAssociatedBindingChange(IIFWBinding refOldValue,
            IIFWBinding refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleAssociatedBindingChanged(IIFWBinding refOldValue,
            IIFWBinding refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Disposed -= OnAssociatedBindingDisposed;

                // The old binding's infos are removed from the binding service only when the
                // binding has infos and a locator offering that service is present; otherwise only
                // the Disposed handler is detached.
                if (refOldValue.BindingInfos != null && ServicesLocator != null && ServicesLocator.HasService<IIFWBindingService>())
                {
                    ServicesLocator.Resolve<IIFWBindingService>()
                        .RemoveBinding(refOldValue.BindingInfos);
                }
            }

            if (refNewValue != null)
            {
                refNewValue.Disposed += OnAssociatedBindingDisposed;
            }
        }

        /// <summary>
        /// Disposal of the associated binding disposes this view model too.
        /// </summary>
        private void OnAssociatedBindingDisposed(object sender, EventArgs eventArgs)
        {
            Dispose();
        }

        #endregion

        /// <summary>
        /// Order matters: EnableAsync, ServicesLocator, TargetedComposite and the action context
        /// are set before Model. Assigning Model synchronizes from it, builds parameter view models
        /// from TargetedComposite and the context, and runs the first conversion through the
        /// locator.
        /// </summary>
        public ConvertedPropertyValueVM(IIFWServicesLocator servicesLocator, ConvertedPropertyValueModel model, IIFWComposite targetedComposite, IActionArguments refActionArguments, bool enableAsyncConversion)
        {
            EnableAsync = enableAsyncConversion;
            ServicesLocator = servicesLocator;
            TargetedComposite = targetedComposite;
            m_refActionsArgumentsContext = refActionArguments;
            Model = model;
        }

        public object GetModel()
        {
            return m_refModel;
        }

        public void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            // Without a model there is nothing to copy from, and the trailing UpdateValue is
            // skipped as well.
            if (Model == null || PauseSynchronization)
            {
                return;
            }

            switch (strModelPropertyNameToSynchronize)
            {
                case "ConverterName":

                    // Copies the model's ConverterName value into this view model's ConverterName
                    // property, with TargetedComposite passed along.
                    PresentationHelper.SetPropertyFromPropertyValueModel(Model.ConverterName, this, "ConverterName", TargetedComposite);

                    break;

                case "ConverterInstance":

                    // The converter instance is resolved only when it is an external-converter
                    // value with a composite that maps to an ExternalAssetVM; otherwise
                    // ConverterInstance is cleared.
                    ExternalConvertersPropertyValueModel extConv = Model.ConverterInstance as ExternalConvertersPropertyValueModel;

                    // Cleared first so that a failed lookup leaves null rather than the previous
                    // converter.
                    ConverterInstance = null;

                    if (extConv != null && extConv.Composite != null)
                    {
                        ExternalAssetVM extAssetVM = ModelVMCompositeMappingServiceHelper.GetCompositeVM(ServicesLocator, extConv.Composite) as ExternalAssetVM;

                        if (extAssetVM != null)
                        {
                            ConverterInstance = extAssetVM.TypedDomainComponent;
                        }
                    }

                    break;
            }

            // When m_bSettingModel is set, this call returns immediately, and the caller converts
            // once afterwards.
            UpdateValue();
        }

        protected void UpdateValue()
        {
            // Each of these guards leaves Value unchanged. There is no conversion while settling
            // from the model, while paused, or without a converters service.
            if (m_bSettingModel)
            {
                return;
            }

            if (PauseSynchronization)
            {
                return;
            }

            if (ServicesLocator == null)
            {
                return;
            }

            if (!ServicesLocator.HasService<IIFWConvertersService>())
            {
                return;
            }

            // Cancels the callback on the earlier pending result before starting a new conversion,
            // so only the latest request's result is written to Value.
            if (m_refPendingAsyncResult != null)
            {
                m_refPendingAsyncResult.CancelAction(OnAsyncResultResolved);
                m_refPendingAsyncResult = null;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            foreach (ConvertedValueParameterVM param in Parameters)
            {
                // Parameters with null, empty or whitespace names are skipped. Two parameters with
                // the same name make Dictionary.Add throw ArgumentException.
                if (!string.IsNullOrWhiteSpace(param.Name))
                {
                    parameters.Add(param.Name, param.Value);
                }
            }

            string converterName = ConverterName;

            if (ConverterInstance != null)
            {
                // Example: ExternalAssetName "MyAsset" and ConverterName "Format" give
                // "MyAsset.Format"; without an instance the plain "Format" is used.
                converterName = ConverterInstance.ExternalAssetName + "." + converterName;
            }

            object result = ServicesLocator.Resolve<IIFWConvertersService>().Convert(converterName, parameters);

            // An async wrapper is awaited only when EnableAsync is true. With EnableAsync false
            // the wrapper object itself becomes Value, as does any ordinary result.
            if (result is IFWAbstractExternalAsyncResultWrapper && EnableAsync)
            {
                m_refPendingAsyncResult = result as IFWAbstractExternalAsyncResultWrapper;
                m_refPendingAsyncResult.Then(OnAsyncResultResolved);
            }
            else
            {
                Value = result;
            }
        }

        /// <summary>
        /// Called when a pending conversion completes. Value is assigned on the UI thread through
        /// InvokeOnUIThread, while the pending reference is cleared on the calling thread.
        /// </summary>
        private void OnAsyncResultResolved(IFWExternalAsyncResult result)
        {
            // On failure Value becomes the error text instead of a converted value, whether the
            // failure was reported as Error or as Exception.
            if (!string.IsNullOrWhiteSpace(result.Error) || result.Exception != null)
            {
                this.InvokeOnUIThread(() =>
                {
                    Value = result.Error;
                });
            }
            else
            {
                this.InvokeOnUIThread(() =>
                {
                    Value = result.Value;
                });
            }

            m_refPendingAsyncResult = null;
        }

        /// <summary>
        /// Registered on each parameter view model in CreateParameterFromModel.
        /// </summary>
        protected void OnParameterValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            UpdateValue();
        }

        #region Disposable impl

        public override void Dispose()
        {
            // Stops Dispose from running its teardown again while the steps below are still in
            // progress.
            if (m_bIsDisposing)
            {
                return;
            }

            m_bIsDisposing = true;

            // Clearing Model unhooks ConverterUpdated, and clearing Parameters disposes the
            // collection. AssociatedBinding is cleared before ServicesLocator so the binding
            // service can still be resolved to remove the old binding.
            Model = null;
            Parameters = null;
            TargetedComposite = null;
            // If Value was non-null, remaining subscribers still receive a ValueChanged to null.
            Value = null;
            AssociatedBinding = null;
            ServicesLocator = null;

            base.Dispose();

            // Reset afterwards, so a later Dispose call runs the teardown again.
            m_bIsDisposing = false;
        }
        #endregion
    }
}
