/*
 * Keeps an editable pair, UriType plus the text in Value, in step with the value held by one named
 * parameter of an InvokeServiceModel. Setting InvokeServiceModel resolves a chain: the model's
 * Parameters collection, then the ServiceParameterModel whose ParamName equals ParameterName, then
 * its Parameter if that is a ValueParameterModel, then that parameter's Value as ValueModel. At
 * each link the handler unsubscribes from the old object and subscribes to the new one, so later
 * changes further down still reach this class. A new ValueModel is mapped onto UriType and Value,
 * and an edit of UriType or Value is written back as a fresh value model by UpdateModelValue. Two
 * flags stop either direction from echoing into the other, and Dispose clears InvokeServiceModel
 * so the whole chain unsubscribes.
 */
using System;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Uris;
using SellaNex.SystemCore;
using System.Linq;

namespace SellaNex.Composer.Utilities.Model
{
    /// <summary>
    /// Each setter below stores the field and then calls its Handle method before raising
    /// PropertyChanged and the typed event, so any chained property changes a handler makes are
    /// announced before the outer change is.
    /// </summary>
    public class ServiceUriParameterModelStub : IFWViewModel
    {
        /// <summary>
        /// Starts as eExplicit, so a stub whose parameter is never resolved reports eExplicit with
        /// a null Value.
        /// </summary>
        protected UriTypes m_refUriType = UriTypes.eExplicit;
        public UriTypes UriType
        {
            get
            {
                return this.m_refUriType;
            }
            set
            {
                UriTypes refOldValue = this.m_refUriType;
                // The value-equality check stops reassigning the same enum value from running
                // UpdateModelValue again.
                if (this.m_refUriType != value)
                {
                    this.m_refUriType = value;
                    this.HandleUriTypeChanged(refOldValue, this.m_refUriType);
                    base.NotifyPropertyChanged("UriType");
                    this.RaiseUriTypeChanged(refOldValue, this.m_refUriType);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<UriTypes> UriTypeChanged;
        protected void RaiseUriTypeChanged(UriTypes refOldValue, UriTypes refNewValue)
        {
            if (this.UriTypeChanged != null)
                this.UriTypeChanged(this, new IFWPropertyChangedEventArgs<UriTypes>(refOldValue, refNewValue));
        }

        protected string m_refValue;
        public string Value
        {
            get
            {
                return this.m_refValue;
            }
            set
            {
                string refOldValue = this.m_refValue;
                // String != compares content, so setting equal text, even as a different string
                // instance, changes nothing and writes nothing to the model.
                if (this.m_refValue != value)
                {
                    this.m_refValue = value;
                    this.HandleValueChanged(refOldValue, this.m_refValue);
                    base.NotifyPropertyChanged("Value");
                    this.RaiseValueChanged(refOldValue, this.m_refValue);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ValueChanged;
        protected void RaiseValueChanged(string refOldValue, string refNewValue)
        {
            if (this.ValueChanged != null)
                this.ValueChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        protected string m_refParameterName;
        /// <summary>
        /// Only the constructor assigns this here. The name is used to pick the matching entry out
        /// of Parameters, both at resolve time and when items are added or removed.
        /// </summary>
        public string ParameterName
        {
            get
            {
                return this.m_refParameterName;
            }
            protected set
            {
                string refOldValue = this.m_refParameterName;
                if (this.m_refParameterName != value)
                {
                    this.m_refParameterName = value;
                    this.HandleParameterNameChanged(refOldValue, this.m_refParameterName);
                    base.NotifyPropertyChanged("ParameterName");
                    this.RaiseParameterNameChanged(refOldValue, this.m_refParameterName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ParameterNameChanged;
        protected void RaiseParameterNameChanged(string refOldValue, string refNewValue)
        {
            if (this.ParameterNameChanged != null)
                this.ParameterNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Left empty, so changing the name after construction does not search Parameters again for
        /// a matching entry.
        /// </summary>
        protected virtual void HandleParameterNameChanged(string refOldValue, string refNewValue)
        {
        }

        protected InvokeServiceModel m_refInvokeServiceModel;
        /// <summary>
        /// Root of the chain. Assigning it rebuilds every link beneath it through
        /// HandleInvokeServiceModelChanged.
        /// </summary>
        public InvokeServiceModel InvokeServiceModel
        {
            get
            {
                return this.m_refInvokeServiceModel;
            }
            protected set
            {
                InvokeServiceModel refOldValue = this.m_refInvokeServiceModel;
                if (this.m_refInvokeServiceModel != value)
                {
                    this.m_refInvokeServiceModel = value;
                    this.HandleInvokeServiceModelChanged(refOldValue, this.m_refInvokeServiceModel);
                    base.NotifyPropertyChanged("InvokeServiceModel");
                    this.RaiseInvokeServiceModelChanged(refOldValue, this.m_refInvokeServiceModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<InvokeServiceModel> InvokeServiceModelChanged;
        protected void RaiseInvokeServiceModelChanged(InvokeServiceModel refOldValue, InvokeServiceModel refNewValue)
        {
            if (this.InvokeServiceModelChanged != null)
                this.InvokeServiceModelChanged(this, new IFWPropertyChangedEventArgs<InvokeServiceModel>(refOldValue, refNewValue));
        }

        protected IFWObservableCollectionEx<ServiceParameterModel> m_refParameters;
        /// <summary>
        /// Normally taken from InvokeServiceModel.Parameters. Assigning it directly also moves the
        /// ItemAdded and ItemRemoved subscriptions to the new collection.
        /// </summary>
        public IFWObservableCollectionEx<ServiceParameterModel> Parameters
        {
            get
            {
                return this.m_refParameters;
            }
            set
            {
                IFWObservableCollectionEx<ServiceParameterModel> refOldValue = this.m_refParameters;
                if (this.m_refParameters != value)
                {
                    this.m_refParameters = value;
                    this.HandleParametersChanged(refOldValue, this.m_refParameters);
                    base.NotifyPropertyChanged("Parameters");
                    this.RaiseParametersChanged(refOldValue, this.m_refParameters);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ServiceParameterModel>> ParametersChanged;
        protected void RaiseParametersChanged(IFWObservableCollectionEx<ServiceParameterModel> refOldValue, IFWObservableCollectionEx<ServiceParameterModel> refNewValue)
        {
            if (this.ParametersChanged != null)
                this.ParametersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ServiceParameterModel>>(refOldValue, refNewValue));
        }

        protected ServiceParameterModel m_refServiceParameterModel;
        /// <summary>
        /// The entry in Parameters whose ParamName matches ParameterName, or null when there is
        /// none.
        /// </summary>
        public ServiceParameterModel ServiceParameterModel
        {
            get
            {
                return this.m_refServiceParameterModel;
            }
            set
            {
                ServiceParameterModel refOldValue = this.m_refServiceParameterModel;
                if (this.m_refServiceParameterModel != value)
                {
                    this.m_refServiceParameterModel = value;
                    this.HandleServiceParameterModelChanged(refOldValue, this.m_refServiceParameterModel);
                    base.NotifyPropertyChanged("ServiceParameterModel");
                    this.RaiseServiceParameterModelChanged(refOldValue, this.m_refServiceParameterModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ServiceParameterModel> ServiceParameterModelChanged;
        protected void RaiseServiceParameterModelChanged(ServiceParameterModel refOldValue, ServiceParameterModel refNewValue)
        {
            if (this.ServiceParameterModelChanged != null)
                this.ServiceParameterModelChanged(this, new IFWPropertyChangedEventArgs<ServiceParameterModel>(refOldValue, refNewValue));
        }

        protected ValueParameterModel m_refValueParameterModel;
        /// <summary>
        /// Null when the matched parameter's Parameter is not a ValueParameterModel, which leaves
        /// UpdateModelValue with nowhere to write.
        /// </summary>
        public ValueParameterModel ValueParameterModel
        {
            get
            {
                return this.m_refValueParameterModel;
            }
            set
            {
                ValueParameterModel refOldValue = this.m_refValueParameterModel;
                if (this.m_refValueParameterModel != value)
                {
                    this.m_refValueParameterModel = value;
                    this.HandleValueParameterModelChanged(refOldValue, this.m_refValueParameterModel);
                    base.NotifyPropertyChanged("ValueParameterModel");
                    this.RaiseValueParameterModelChanged(refOldValue, this.m_refValueParameterModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ValueParameterModel> ValueParameterModelChanged;
        protected void RaiseValueParameterModelChanged(ValueParameterModel refOldValue, ValueParameterModel refNewValue)
        {
            if (this.ValueParameterModelChanged != null)
                this.ValueParameterModelChanged(this, new IFWPropertyChangedEventArgs<ValueParameterModel>(refOldValue, refNewValue));
        }

        protected PropertyValueModel m_refValueModel;
        /// <summary>
        /// The value model currently stored in ValueParameterModel.Value. Setting it drives the
        /// mapping onto UriType and Value.
        /// </summary>
        public PropertyValueModel ValueModel
        {
            get
            {
                return this.m_refValueModel;
            }
            set
            {
                PropertyValueModel refOldValue = this.m_refValueModel;
                if (this.m_refValueModel != value)
                {
                    this.m_refValueModel = value;
                    this.HandleValueModelChanged(refOldValue, this.m_refValueModel);
                    base.NotifyPropertyChanged("ValueModel");
                    this.RaiseValueModelChanged(refOldValue, this.m_refValueModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<PropertyValueModel> ValueModelChanged;
        protected void RaiseValueModelChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (this.ValueModelChanged != null)
                this.ValueModelChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
        }

        /// <summary>
        /// ParameterName must be set before InvokeServiceModel, because assigning the model
        /// resolves the chain immediately and looks the parameter up by this name. In the reverse
        /// order the lookup would compare against a null name.
        /// </summary>
        public ServiceUriParameterModelStub(InvokeServiceModel refModel, string strParameterName)
        {
            this.ParameterName = strParameterName;
            this.InvokeServiceModel = refModel;
        }

        /// <summary>
        /// Picks up a parameter added later under this stub's name. A second parameter with the
        /// same name while one is already held throws instead of replacing it.
        /// </summary>
        protected void OnParameterItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            ServiceParameterModel serviceParameterModel = e.Param as ServiceParameterModel;
            if (serviceParameterModel.ParamName == this.ParameterName)
            {
                if (this.ServiceParameterModel == null)
                    this.ServiceParameterModel = serviceParameterModel;
                else
                    throw new Exception("A parameter with this name is already assigned to the item");
            }
        }

        /// <summary>
        /// The match is by name only, so removing any parameter with this name clears the held
        /// ServiceParameterModel. That in turn unsubscribes it and resets UriType and Value to
        /// eNone and "".
        /// </summary>
        protected void OnParameterItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            ServiceParameterModel serviceParameterModel = e.Param as ServiceParameterModel;
            if (serviceParameterModel.ParamName == this.ParameterName)
                this.ServiceParameterModel = null;
        }

        /// <summary>
        /// If the parameter is replaced by something that is not a ValueParameterModel, the cast
        /// yields null and the lower part of the chain is cleared.
        /// </summary>
        protected void OnServiceParameterModelParameterChanged(object sender, IFWPropertyChangedEventArgs<AbstractParameterModel> args)
        {
            ValueParameterModel valueParameterModel = args.NewValue as ValueParameterModel;
            this.ValueParameterModel = valueParameterModel;
        }

        /// <summary>
        /// Follows replacement of the parameter's value model. When UpdateModelValue is what
        /// replaced it, m_bIgnoreModelChanges makes the resulting mapping a no-op.
        /// </summary>
        protected void OnValueParameterModelValueChanged(object sender, IFWPropertyChangedEventArgs<PropertyValueModel> args)
        {
            this.ValueModel = args.NewValue;
        }

        /// <summary>
        /// A user edit of the kind is written back at once, using the Value that is current at that
        /// moment.
        /// </summary>
        protected virtual void HandleUriTypeChanged(UriTypes refOldValue, UriTypes refNewValue)
        {
            this.UpdateModelValue();
        }

        protected virtual void HandleValueChanged(string refOldValue, string refNewValue)
        {
            this.UpdateModelValue();
        }

        /// <summary>
        /// Parameters is cleared first so the old collection is always detached, even when the new
        /// model is null.
        /// </summary>
        protected virtual void HandleInvokeServiceModelChanged(InvokeServiceModel refOldValue, InvokeServiceModel refNewValue)
        {
            this.Parameters = null;

            if (refNewValue != null)
                this.Parameters = refNewValue.Parameters;
        }

        /// <summary>
        /// The order matters: the old collection's match is cleared and its handlers removed before
        /// the new collection is subscribed. FirstOrDefault then takes the first entry with this
        /// name, or null if there is none.
        /// </summary>
        protected virtual void HandleParametersChanged(IFWObservableCollectionEx<ServiceParameterModel> refOldValue, IFWObservableCollectionEx<ServiceParameterModel> refNewValue)
        {
            if (refOldValue != null)
            {
                this.ServiceParameterModel = null;
                refOldValue.ItemAdded -= this.OnParameterItemAdded;
                refOldValue.ItemRemoved -= this.OnParameterItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += this.OnParameterItemAdded;
                refNewValue.ItemRemoved += this.OnParameterItemRemoved;
                // If several entries share the name, only the first is held here. A later
                // ItemAdded for that name would throw, because one is already assigned.
                this.ServiceParameterModel = refNewValue.Where((ServiceParameterModel item) => item.ParamName == this.ParameterName).FirstOrDefault();
            }
        }

        /// <summary>
        /// Clearing ValueParameterModel before unsubscribing detaches the old value parameter and
        /// resets ValueModel. The new parameter is then subscribed and its current Parameter is
        /// taken in one step.
        /// </summary>
        protected virtual void HandleServiceParameterModelChanged(ServiceParameterModel refOldValue, ServiceParameterModel refNewValue)
        {
            if (refOldValue != null)
            {
                this.ValueParameterModel = null;
                refOldValue.ParameterChanged -= this.OnServiceParameterModelParameterChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.ParameterChanged += this.OnServiceParameterModelParameterChanged;
                ValueParameterModel valueParameterModel = refNewValue.Parameter as ValueParameterModel;
                this.ValueParameterModel = valueParameterModel;
            }
        }

        /// <summary>
        /// ValueModel is reset to null first, which maps UriType and Value to eNone and "". It is
        /// then replaced by the new parameter's current Value, which maps it again.
        /// </summary>
        protected virtual void HandleValueParameterModelChanged(ValueParameterModel refOldValue, ValueParameterModel refNewValue)
        {
            if (refOldValue != null)
            {
                this.ValueModel = null;
                refOldValue.ValueChanged -= this.OnValueParameterModelValueChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.ValueChanged += this.OnValueParameterModelValueChanged;
                this.ValueModel = refNewValue.Value;
            }
        }

        /// <summary>
        /// m_bIgnoreModelChanges is true while UpdateModelValue is writing into the model.
        /// m_bIgnorePropertiesChanges is true while this method is setting UriType and Value.
        /// </summary>
        protected bool m_bIgnoreModelChanges = false;
        protected bool m_bIgnorePropertiesChanges = false;
        /// <summary>
        /// Translates the value model into the edit pair. For example, a LocalUriValueModel whose
        /// LocalRelativePath is "images/a.png" gives eLocal with "images/a.png", and an
        /// ExplicitUriValueModel gives eExplicit with its Uri's ToString(). Unknown kinds and null
        /// both give eNone with "".
        /// </summary>
        protected virtual void HandleValueModelChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (!this.m_bIgnoreModelChanges)
            {
                // Setting UriType and Value below would otherwise call UpdateModelValue and write
                // a new model back into the parameter while it is being read.
                this.m_bIgnorePropertiesChanges = true;
                if (refNewValue != null)
                {
                    if (refNewValue is LocalUriValueModel)
                    {
                        this.UriType = UriTypes.eLocal;
                        this.Value = (refNewValue as LocalUriValueModel).LocalRelativePath;
                    }
                    else if (refNewValue is DataUriValueModel)
                    {
                        this.UriType = UriTypes.eData;
                        this.Value = (refNewValue as DataUriValueModel).DataRelativePath;
                    }
                    else if (refNewValue is ExplicitUriValueModel)
                    {
                        this.UriType = UriTypes.eExplicit;
                        this.Value = (refNewValue as ExplicitUriValueModel).ExplicitUri.ToString();
                    }
                    else if (refNewValue is ResourcePropertyValueModel)
                    {
                        this.UriType = UriTypes.eResource;
                        // The resource's Name is shown as the text, and UpdateModelValue later
                        // passes that same text to GetResourceByKey when the user edits it.
                        this.Value = (refNewValue as ResourcePropertyValueModel).Resource.Name;
                    }
                    else if (refNewValue is ValuePropertyValueModel)
                    {
                        // A plain value model is represented as eNone, which is also the kind
                        // UpdateModelValue uses to write plain text back.
                        this.UriType = UriTypes.eNone;
                        this.Value = (refNewValue as ValuePropertyValueModel).ExplicitValue;
                    }
                    else
                    {
                        this.UriType = UriTypes.eNone;
                        this.Value = "";
                    }
                }
                else
                {
                    this.UriType = UriTypes.eNone;
                    this.Value = "";
                }
                // Cleared only after both properties are set, so neither of the two setter calls
                // writes to the model.
                this.m_bIgnorePropertiesChanges = false;
            }
        }

        /// <summary>
        /// Writes the current UriType and Value into ValueParameterModel.Value as a new value
        /// model. m_bIgnoreModelChanges stops the resulting ValueModel change from being mapped
        /// straight back onto UriType and Value. Nothing is written while InvokeServiceModel or
        /// ValueParameterModel is null.
        /// </summary>
        private void UpdateModelValue()
        {
            // Also skipped while HandleValueModelChanged is copying from the model, so mapping
            // model to properties never writes back.
            if (this.InvokeServiceModel != null && this.ValueParameterModel != null && !this.m_bIgnorePropertiesChanges)
            {
                this.m_bIgnoreModelChanges = true;
                bool success = false;
                // Every value model built below gets this locator, including the empty fallback.
                var locator = this.InvokeServiceModel.ServicesLocator;
                if (this.UriType == UriTypes.eLocal)
                {
                    LocalUriValueModel refLocalValueModel = new LocalUriValueModel() { ServicesLocator = locator, LocalRelativePath = this.Value };
                    this.ValueParameterModel.Value = refLocalValueModel;
                    success = true;
                }
                else if (this.UriType == UriTypes.eData)
                {
                    DataUriValueModel refDataValueModel = new DataUriValueModel() { ServicesLocator = locator, DataRelativePath = this.Value };
                    this.ValueParameterModel.Value = refDataValueModel;
                    success = true;
                }
                else if (this.UriType == UriTypes.eExplicit)
                {
                    try
                    {
                        ExplicitUriValueModel refExplicitValueModel = new ExplicitUriValueModel() { ServicesLocator = locator, ExplicitUri = new Uri(this.Value, UriKind.Absolute) };
                        this.ValueParameterModel.Value = refExplicitValueModel;
                        success = true;
                    }
                    catch (Exception) {
                        try
                        {
                            ExplicitUriValueModel refExplicitValueModel = new ExplicitUriValueModel() { ServicesLocator = locator, ExplicitUri = new Uri(this.Value, UriKind.Relative) };
                            this.ValueParameterModel.Value = refExplicitValueModel;
                            success = true;
                        }
                        catch (Exception) { }
                    }
                }
                else if (this.UriType == UriTypes.eResource)
                {
                    if (locator.HasService<IPresentationModelService>())
                    {
                        IPresentationModelService service = locator.Resolve<IPresentationModelService>();
                        if (service.PresentationModel != null)
                        {
                            // The typed text is used as the resource key.
                            ResourceModel resource = service.PresentationModel.GetResourceByKey(this.Value);
                            if (resource != null)
                            {
                                ResourcePropertyValueModel refResourceValueModel = new ResourcePropertyValueModel() { ServicesLocator = locator, Resource = resource };
                                this.ValueParameterModel.Value = refResourceValueModel;
                                success = true;
                            }
                        }
                    }
                }
                else if (this.UriType == UriTypes.eNone)
                {
                    ValuePropertyValueModel refExplicitValueModel = new ValuePropertyValueModel() { ServicesLocator = locator, ExplicitValue = this.Value };
                    this.ValueParameterModel.Value = refExplicitValueModel;
                    success = true;
                }
                // When no kind produced a model, the parameter gets an empty plain value. UriType
                // and Value are left as the user entered them, because the mapping back is
                // suppressed while m_bIgnoreModelChanges is set, so the pair and the stored model
                // can differ until the next edit.
                if (!success)
                {
                    ValuePropertyValueModel refExplicitValueModel = new ValuePropertyValueModel() { ServicesLocator = locator, ExplicitValue = "" };
                    this.ValueParameterModel.Value = refExplicitValueModel;
                }
                // Reset only after the write, so a ValueModel update triggered by the assignment
                // above is ignored by HandleValueModelChanged.
                this.m_bIgnoreModelChanges = false;
            }
        }

        /// <summary>
        /// Clearing InvokeServiceModel cascades through Parameters, ServiceParameterModel and
        /// ValueParameterModel, removing every handler this object added. It runs before
        /// base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            this.InvokeServiceModel = null;
            base.Dispose();
        }
    }
}
