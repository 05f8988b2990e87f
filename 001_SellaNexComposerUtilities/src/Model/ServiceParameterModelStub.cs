/*
 * Binds one named service parameter to a plain string Value by following a chain of links: an
 * InvokeServiceModel, its Parameters collection, the ServiceParameterModel whose ParamName matches
 * ParameterName, that item's Parameter cast to ValueParameterModel, its Value cast to
 * ValuePropertyValueModel, and finally its ExplicitValue. Each link is a property whose setter
 * stores the field, runs a virtual Handle...Changed hook, sends NotifyPropertyChanged and raises a
 * typed event. The hooks unsubscribe from the old link, clear the next link down, subscribe to the
 * new one and pull the next link from it, so one assignment cascades down the chain. Event
 * handlers carry later changes back up, and Value and ExplicitValue are kept in step in both
 * directions. Dispose clears the top link, which tears the whole chain down.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.SystemCore;
using System;
using System.Linq;

namespace SellaNex.Composer.Utilities.Model
{
    /// <summary>
    /// Parameters, ServiceParameterModel, ValueParameterModel and ValueModel have public setters,
    /// so a caller can attach a link below InvokeServiceModel directly, and the same hooks then
    /// rewire the rest of the chain.
    /// </summary>
    public class ServiceParameterModelStub : IFWViewModel
    {
        /// <summary>
        /// Backing store for Value; it is read by HandleValueChanged's partner,
        /// HandleValueModelChanged, and mirrored into the current ValueModel's ExplicitValue.
        /// </summary>
        protected string m_refValue;
        public string Value
        {
            get
            {
                return m_refValue;
            }
            set
            {
                // The old value is captured before the field is overwritten so the hook and the
                // event can report both ends of the change.
                string refOldValue = m_refValue;
                // For strings, != compares contents, so assigning an equal string does nothing: no
                // hook, no notification, no event. This is also what stops the Value and
                // ExplicitValue round trip, because an echo of the same text lands here and is
                // dropped.
                if (m_refValue != value)
                {
                    // The field is assigned before the hook runs, so anything the hook triggers
                    // that reads Value back (including an echo through
                    // OnValueModelExplicitValueChanged) already sees the new text.
                    m_refValue = value;

                    ///////////////////////////////////////////////////////////////
                    // NOTE: You can override the next function to change the
                    //       default behavior of the setter.
                    ///////////////////////////////////////////////////////////////
                    HandleValueChanged(refOldValue, m_refValue);

                    ///////////////////////////////////////////////////////////////
                    // NOTIFY PROPERTY CHANGED
                    ///////////////////////////////////////////////////////////////
                    NotifyPropertyChanged("Value");

                    ///////////////////////////////////////////////////////////////
                    // RAISE THE EVENT
                    ///////////////////////////////////////////////////////////////
                    RaiseValueChanged(refOldValue, m_refValue);
                }
            }
        }

        /// <summary>
        /// Raised after NotifyPropertyChanged, carrying the old and new strings; subscribers
        /// therefore run after the hook has already pushed the text into ValueModel.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> ValueChanged;
        protected void RaiseValueChanged(string refOldValue, string refNewValue)
        {
            // The delegate is copied to a local first so that a handler removed between the null
            // check and the call cannot leave a null reference to invoke; every Raise method below
            // follows the same pattern.
            IFWPropertyChangedEventHandler<string> handler = ValueChanged;
            if (handler != null)
            {
                handler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The name used to pick this object's item out of Parameters, both in the initial lookup
        /// and in the add and remove handlers.
        /// </summary>
        protected string m_refParameterName;
        public string ParameterName
        {
            get
            {
                return m_refParameterName;
            }
            // Protected setter: outside code can only supply the name through the constructor, and
            // HandleParameterNameChanged does nothing, so a later change does not trigger a new
            // lookup in the collection.
            protected set
            {
                string refOldValue = m_refParameterName;
                if (m_refParameterName != value)
                {
                    m_refParameterName = value;

                    ///////////////////////////////////////////////////////////////
                    // NOTE: You can override the next function to change the
                    //       default behavior of the setter.
                    ///////////////////////////////////////////////////////////////
                    HandleParameterNameChanged(refOldValue, m_refParameterName);

                    ///////////////////////////////////////////////////////////////
                    // NOTIFY PROPERTY CHANGED
                    ///////////////////////////////////////////////////////////////
                    NotifyPropertyChanged("ParameterName");

                    ///////////////////////////////////////////////////////////////
                    // RAISE THE EVENT
                    ///////////////////////////////////////////////////////////////
                    RaiseParameterNameChanged(refOldValue, m_refParameterName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ParameterNameChanged;
        protected void RaiseParameterNameChanged(string refOldValue, string refNewValue)
        {
            IFWPropertyChangedEventHandler<string> handler = ParameterNameChanged;
            if (handler != null)
            {
                handler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles additional processing when needed when ParameterName changes.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleParameterNameChanged(
            string refOldValue,
            string refNewValue)
        {
        }

        /// <summary>
        /// Top of the chain; setting it to null from Dispose is what releases every subscription
        /// below it.
        /// </summary>
        protected InvokeServiceModel m_refInvokeServiceModel;
        public InvokeServiceModel InvokeServiceModel
        {
            get
            {
                return m_refInvokeServiceModel;
            }
            // Only the constructor, Dispose and subclasses can replace this link.
            protected set
            {
                InvokeServiceModel refOldValue = m_refInvokeServiceModel;
                if (m_refInvokeServiceModel != value)
                {
                    m_refInvokeServiceModel = value;

                    ///////////////////////////////////////////////////////////////
                    // NOTE: You can override the next function to change the
                    //       default behavior of the setter.
                    ///////////////////////////////////////////////////////////////
                    HandleInvokeServiceModelChanged(refOldValue, m_refInvokeServiceModel);

                    ///////////////////////////////////////////////////////////////
                    // NOTIFY PROPERTY CHANGED
                    ///////////////////////////////////////////////////////////////
                    NotifyPropertyChanged("InvokeServiceModel");

                    ///////////////////////////////////////////////////////////////
                    // RAISE THE EVENT
                    ///////////////////////////////////////////////////////////////
                    RaiseInvokeServiceModelChanged(refOldValue, m_refInvokeServiceModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<InvokeServiceModel> InvokeServiceModelChanged;
        protected void RaiseInvokeServiceModelChanged(InvokeServiceModel refOldValue, InvokeServiceModel refNewValue)
        {
            IFWPropertyChangedEventHandler<InvokeServiceModel> handler = InvokeServiceModelChanged;
            if (handler != null)
            {
                handler(this, new IFWPropertyChangedEventArgs<InvokeServiceModel>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// The collection held here comes from InvokeServiceModel.Parameters and belongs to that
        /// model. This object only attaches ItemAdded and ItemRemoved handlers to it and detaches
        /// them when the collection is replaced.
        /// </summary>
        protected IFWObservableCollectionEx<ServiceParameterModel> m_refParameters;
        public IFWObservableCollectionEx<ServiceParameterModel> Parameters
        {
            get
            {
                return m_refParameters;
            }
            set
            {
                IFWObservableCollectionEx<ServiceParameterModel> refOldValue = m_refParameters;
                if (m_refParameters != value)
                {
                    m_refParameters = value;

                    ///////////////////////////////////////////////////////////////
                    // NOTE: You can override the next function to change the
                    //       default behavior of the setter.
                    ///////////////////////////////////////////////////////////////
                    HandleParametersChanged(refOldValue, m_refParameters);

                    ///////////////////////////////////////////////////////////////
                    // NOTIFY PROPERTY CHANGED
                    ///////////////////////////////////////////////////////////////
                    NotifyPropertyChanged("Parameters");

                    ///////////////////////////////////////////////////////////////
                    // RAISE THE EVENT
                    ///////////////////////////////////////////////////////////////
                    RaiseParametersChanged(refOldValue, m_refParameters);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ServiceParameterModel>> ParametersChanged;
        protected void RaiseParametersChanged(IFWObservableCollectionEx<ServiceParameterModel> refOldValue, IFWObservableCollectionEx<ServiceParameterModel> refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ServiceParameterModel>> handler = ParametersChanged;
            if (handler != null)
            {
                handler(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ServiceParameterModel>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The collection item whose ParamName equals ParameterName, or null when no such item is
        /// present.
        /// </summary>
        protected ServiceParameterModel m_refServiceParameterModel;
        public ServiceParameterModel ServiceParameterModel
        {
            get
            {
                return m_refServiceParameterModel;
            }
            set
            {
                ServiceParameterModel refOldValue = m_refServiceParameterModel;
                if (m_refServiceParameterModel != value)
                {
                    m_refServiceParameterModel = value;

                    ///////////////////////////////////////////////////////////////
                    // NOTE: You can override the next function to change the
                    //       default behavior of the setter.
                    ///////////////////////////////////////////////////////////////
                    HandleServiceParameterModelChanged(refOldValue, m_refServiceParameterModel);

                    ///////////////////////////////////////////////////////////////
                    // NOTIFY PROPERTY CHANGED
                    ///////////////////////////////////////////////////////////////
                    NotifyPropertyChanged("ServiceParameterModel");

                    ///////////////////////////////////////////////////////////////
                    // RAISE THE EVENT
                    ///////////////////////////////////////////////////////////////
                    RaiseServiceParameterModelChanged(refOldValue, m_refServiceParameterModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ServiceParameterModel> ServiceParameterModelChanged;
        protected void RaiseServiceParameterModelChanged(ServiceParameterModel refOldValue, ServiceParameterModel refNewValue)
        {
            IFWPropertyChangedEventHandler<ServiceParameterModel> handler = ServiceParameterModelChanged;
            if (handler != null)
            {
                handler(this, new IFWPropertyChangedEventArgs<ServiceParameterModel>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// The matched item's Parameter, kept only when it is a ValueParameterModel; any other
        /// parameter type leaves this null.
        /// </summary>
        protected ValueParameterModel m_refValueParameterModel;
        public ValueParameterModel ValueParameterModel
        {
            get
            {
                return m_refValueParameterModel;
            }
            set
            {
                ValueParameterModel refOldValue = m_refValueParameterModel;
                if (m_refValueParameterModel != value)
                {
                    m_refValueParameterModel = value;

                    ///////////////////////////////////////////////////////////////
                    // NOTE: You can override the next function to change the
                    //       default behavior of the setter.
                    ///////////////////////////////////////////////////////////////
                    HandleValueParameterModelChanged(refOldValue, m_refValueParameterModel);

                    ///////////////////////////////////////////////////////////////
                    // NOTIFY PROPERTY CHANGED
                    ///////////////////////////////////////////////////////////////
                    NotifyPropertyChanged("ValueParameterModel");

                    ///////////////////////////////////////////////////////////////
                    // RAISE THE EVENT
                    ///////////////////////////////////////////////////////////////
                    RaiseValueParameterModelChanged(refOldValue, m_refValueParameterModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ValueParameterModel> ValueParameterModelChanged;
        protected void RaiseValueParameterModelChanged(ValueParameterModel refOldValue, ValueParameterModel refNewValue)
        {
            IFWPropertyChangedEventHandler<ValueParameterModel> handler = ValueParameterModelChanged;
            if (handler != null)
            {
                handler(this, new IFWPropertyChangedEventArgs<ValueParameterModel>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// The ValueParameterModel's Value, kept only when it is a ValuePropertyValueModel; its
        /// ExplicitValue is the text mirrored in Value.
        /// </summary>
        protected ValuePropertyValueModel m_refValueModel;
        public ValuePropertyValueModel ValueModel
        {
            get
            {
                return m_refValueModel;
            }
            set
            {
                ValuePropertyValueModel refOldValue = m_refValueModel;
                if (m_refValueModel != value)
                {
                    m_refValueModel = value;

                    ///////////////////////////////////////////////////////////////
                    // NOTE: You can override the next function to change the
                    //       default behavior of the setter.
                    ///////////////////////////////////////////////////////////////
                    HandleValueModelChanged(refOldValue, m_refValueModel);

                    ///////////////////////////////////////////////////////////////
                    // NOTIFY PROPERTY CHANGED
                    ///////////////////////////////////////////////////////////////
                    NotifyPropertyChanged("ValueModel");

                    ///////////////////////////////////////////////////////////////
                    // RAISE THE EVENT
                    ///////////////////////////////////////////////////////////////
                    RaiseValueModelChanged(refOldValue, m_refValueModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ValuePropertyValueModel> ValueModelChanged;
        protected void RaiseValueModelChanged(ValuePropertyValueModel refOldValue, ValuePropertyValueModel refNewValue)
        {
            IFWPropertyChangedEventHandler<ValuePropertyValueModel> handler = ValueModelChanged;
            if (handler != null)
            {
                handler(this, new IFWPropertyChangedEventArgs<ValuePropertyValueModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// A null refModel gives an object with a name but no chain, which stays inert until a
        /// subclass assigns InvokeServiceModel.
        /// </summary>
        public ServiceParameterModelStub(
            InvokeServiceModel refModel,
            string strParameterName)
        {
            // ParameterName must be set before InvokeServiceModel, because assigning the model
            // cascades into HandleParametersChanged, which searches the collection by this name.
            // In the reverse order the search would run with a null name and find nothing.
            ParameterName = strParameterName;
            // This single assignment builds the whole chain: Parameters, then the matching item,
            // then its value parameter, then its value model, and finally Value is loaded from
            // ExplicitValue.
            InvokeServiceModel = refModel;
        }

        protected void OnParameterItemAdded(object sender, Events.IFWGenericEventArgs<object> e)
        {
            // e.Param is expected to be a ServiceParameterModel; a null or any other type gives a
            // null refItem, and the ParamName read on the next line then throws.
            ServiceParameterModel refItem = e.Param as ServiceParameterModel;
            if (refItem.ParamName == ParameterName)
            {
                // Only the first matching item is taken. An item with the same name added while
                // one is already assigned throws back into whatever raised ItemAdded, and the
                // current assignment stays unchanged.
                if (ServiceParameterModel == null)
                {
                    ServiceParameterModel = refItem;
                }
                else
                {
                    throw new Exception(
                        "A parameter with this name is already assigned to the item");
                }
            }
        }

        protected void OnParameterItemRemoved(object sender, Events.IFWGenericEventArgs<object> e)
        {
            ServiceParameterModel refItem = e.Param as ServiceParameterModel;
            // Items are matched by name, not by instance, so removing any item with this name
            // clears the link. That cascades down the chain and sets Value to null.
            if (refItem.ParamName == ParameterName)
            {
                ServiceParameterModel = null;
            }
        }

        /// <summary>
        /// You can suscribe this method to the parameter changed event to deal
        /// with casting automatically.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnServiceParameterModelParameterChanged(
            object sender,
            IFWPropertyChangedEventArgs<AbstractParameterModel> args)
        {
            // When the new parameter is not a ValueParameterModel the cast gives null, which
            // clears ValueModel and, through HandleValueModelChanged, resets Value to null.
            ValueParameterModel = args.NewValue as ValueParameterModel;
        }

        /// <summary>
        /// You can suscribe this method to the value changed event to deal with
        /// casting automatically.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnValueParameterModelValueChanged(
            object sender,
            IFWPropertyChangedEventArgs<PropertyValueModel> args)
        {
            // A replacement value that is not a ValuePropertyValueModel becomes null here and cuts
            // the link in the same way.
            ValueModel = args.NewValue as ValuePropertyValueModel;
        }

        /// <summary>
        /// This allows us to synchronize the "Value" property with the explicit value.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnValueModelExplicitValueChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            // When the echo comes from this object's own write in HandleValueChanged, the text is
            // already in the field, and the Value setter's equality check drops it.
            Value = args.NewValue;
        }

        /// <summary>
        /// Handles additional processing when needed when Value changes.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleValueChanged(
            string refOldValue,
            string refNewValue)
        {
            // With no ValueModel attached, a new Value is kept only in the field and nothing
            // downstream is updated. When a ValueModel is attached later, HandleValueModelChanged
            // overwrites Value with that model's ExplicitValue.
            if (ValueModel != null)
            {
                // This also runs when Value is being loaded from the model in
                // HandleValueModelChanged, and it then writes back the same text the model already
                // holds.
                ValueModel.ExplicitValue = refNewValue;
            }
        }

        /// <summary>
        /// Handles additional processing when needed when InvokeServiceModel
        /// changes.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleInvokeServiceModelChanged(
            InvokeServiceModel refOldValue,
            InvokeServiceModel refNewValue)
        {
            // Parameters is cleared first even when a new model follows. If the old and new models
            // shared one collection instance, assigning it directly would be skipped by the
            // setter's equality check and the name lookup would not run again. Going through null
            // forces a full detach and reattach.
            Parameters = null;
            if (refNewValue != null)
            {
                Parameters = refNewValue.Parameters;
            }
        }

        /// <summary>
        /// Handles additional processing when needed when Parameters changes.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleParametersChanged(
            IFWObservableCollectionEx<ServiceParameterModel> refOldValue,
            IFWObservableCollectionEx<ServiceParameterModel> refNewValue)
        {
            if (refOldValue != null)
            {
                // The item link is cleared while the old collection is still attached, so the
                // cascade below (value parameter, value model, Value) finishes before the handlers
                // are removed.
                ServiceParameterModel = null;
                refOldValue.ItemAdded -= OnParameterItemAdded;
                refOldValue.ItemRemoved -= OnParameterItemRemoved;
            }
            if (refNewValue != null)
            {
                // Handlers are attached before the lookup, so items added later are also matched
                // by OnParameterItemAdded.
                refNewValue.ItemAdded += OnParameterItemAdded;
                refNewValue.ItemRemoved += OnParameterItemRemoved;

                // Takes the first item with a matching name, or null if none matches. For example,
                // with items named "a" and "b" and ParameterName "b", the "b" item is linked; with
                // ParameterName "c", the link stays null and the chain below stays empty.
                ServiceParameterModel = refNewValue
                    .Where(item => item.ParamName == ParameterName)
                    .FirstOrDefault();
            }
        }

        protected virtual void HandleServiceParameterModelChanged(
            ServiceParameterModel refOldValue,
            ServiceParameterModel refNewValue)
        {
            if (refOldValue != null)
            {
                // Clearing the lower link first detaches its handlers and resets Value before this
                // item's ParameterChanged handler is removed.
                ValueParameterModel = null;

                refOldValue.ParameterChanged -= OnServiceParameterModelParameterChanged;
            }

            if (refNewValue != null)
            {
                // Subscribing before reading Parameter means a later swap of the item's parameter
                // object is followed through OnServiceParameterModelParameterChanged.
                refNewValue.ParameterChanged += OnServiceParameterModelParameterChanged;

                ValueParameterModel = refNewValue.Parameter as ValueParameterModel;
            }
        }

        /// <summary>
        /// Handles additional processing when needed when
        /// ValueParameterModel changes.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleValueParameterModelChanged(
            ValueParameterModel refOldValue,
            ValueParameterModel refNewValue)
        {
            if (refOldValue != null)
            {
                // The same order as the level above: the value model link is cleared before this
                // level's handler is removed.
                ValueModel = null;

                refOldValue.ValueChanged -= OnValueParameterModelValueChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.ValueChanged += OnValueParameterModelValueChanged;

                // A value that is not a ValuePropertyValueModel leaves ValueModel null, so the
                // chain ends here and Value is not refreshed from a model.
                ValueModel = refNewValue.Value as ValuePropertyValueModel;
            }
        }

        /// <summary>
        /// Handles additional processing when needed when ValueModel changes.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleValueModelChanged(
            ValuePropertyValueModel refOldValue,
            ValuePropertyValueModel refNewValue)
        {
            // Value is reset to null before the handler is removed, but only when no new model
            // follows; otherwise the new model's ExplicitValue is read into Value below.
            if (refOldValue != null)
            {
                if (refNewValue == null)
                {
                    // For example, if ExplicitValue was "x" and the model is cleared, Value goes
                    // from "x" to null and ValueChanged reports that change. When a new model
                    // replaces the old one, Value instead goes straight from "x" to the new
                    // ExplicitValue, with no null step in between.
                    Value = null;
                }

                refOldValue.ExplicitValueChanged -= OnValueModelExplicitValueChanged;
            }
            if (refNewValue != null)
            {
                // The handler is attached before Value is loaded, so later edits to ExplicitValue
                // flow back into Value.
                refNewValue.ExplicitValueChanged += OnValueModelExplicitValueChanged;

                // Loading Value runs HandleValueChanged, which writes the same text back into this
                // model's ExplicitValue; the equal text makes the round trip stop at the Value
                // setter.
                Value = refNewValue.ExplicitValue;
            }
        }

        public override void Dispose()
        {
            // Clearing the top link cascades through every Handle hook: Parameters, the item, the
            // value parameter and the value model all become null and each handler is detached. A
            // non-null Value ends as null, and ValueChanged is raised one last time before
            // base.Dispose runs.
            InvokeServiceModel = null;

            base.Dispose();
        }
    }
}
