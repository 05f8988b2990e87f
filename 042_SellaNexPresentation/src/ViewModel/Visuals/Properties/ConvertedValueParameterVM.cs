/*
 * Keeps a bindable Value in step with the parameter held by a ServiceParameterModel, converting
 * what the model stores into the value to display. Assigning Model moves event subscriptions from
 * the old model and its parameter to the new ones, copies the parameter name into Name and
 * recomputes Value. After that, name, parameter, parameter-value and data-changed tree events keep
 * Name and Value current. Value comes from a stored constant through PresentationHelper, or, for
 * an argument parameter, from the runtime argument resolved against TargetedComposite and the
 * constructor's action arguments; otherwise it becomes null. The Value and Model setters share one
 * order: validate, store, adjust, notify bindings, then raise the typed event.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Presentation.ViewModel.Visuals.Properties
{
    /// <summary>
    /// Value container with value conversion
    /// </summary>
    public class ConvertedValueParameterVM : SellaNex.MVVM.ViewModel.IFWViewModel
    {
        #region Attributes and properties

        /// <summary>
        /// Backing field for Value; the Value setter pairs each write with validation, the property
        /// notification and ValueChanged.
        /// </summary>
        protected object m_refValue;
        /// <summary>
        /// Value container to use (generally any value bound to the interface)
        /// </summary>
        public object Value
        {
            get { return m_refValue; }
            set
            {
                // The previous value is captured before the write so that HandleValueChanged and
                // ValueChanged both receive the old and new values.
                object refCurrentValue = m_refValue;

                if (ValidateValueChange(refCurrentValue, value))
                {
                    m_refValue = value;

                    // Allow last second adjustements
                    HandleValueChanged(refCurrentValue, m_refValue);

                    // Listeners are notified only after HandleValueChanged has run, so an override
                    // can finish its adjustments before bindings and subscribers read Value.
                    NotifyPropertyChanged("Value");

                    RaiseValueChanged(refCurrentValue, m_refValue);
                }
            }
        }

        /// <summary>
        /// Triggered when the Value changes
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<object> ValueChanged;
        /// <summary>
        /// Triggers ValueChanged
        /// </summary>
        protected void RaiseValueChanged(object refOldValue, object refNewValue)
        {
            if (ValueChanged != null)
                ValueChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Checks if Value change is valid
        /// </summary>
        protected virtual bool ValidateValueChange(object refOldValue, object refRequestedValue)
        {
            // The object != operator compares references. Assigning the same instance is ignored,
            // but two separately boxed copies of an equal value, such as two boxed 5s, count as a
            // change and raise the notifications.
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        ///  Handles Value changed
        /// </summary>
        protected virtual void HandleValueChanged(object refOldValue, object refNewValue)
        { }

        /// <summary>
        /// Link to the model containing and transmitting the parameter informations
        /// </summary>
        protected ServiceParameterModel m_refModel;
        public ServiceParameterModel Model
        {
            get { return m_refModel; }
            set
            {
                ServiceParameterModel refCurrentValue = m_refModel;

                if (ValidateModelChange(refCurrentValue, value))
                {
                    m_refModel = value;

                    // Allow last second adjustements
                    HandleModelChanged(refCurrentValue, m_refModel);

                    NotifyPropertyChanged("Model");

                    RaiseModelChanged(refCurrentValue, m_refModel);
                }
            }
        }
        /// <summary>
        /// Event triggered on Model changed
        /// </summary>
        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<ServiceParameterModel> ModelChanged;
        /// <summary>
        /// Triggers ModelChanged
        /// </summary>
        protected void RaiseModelChanged(ServiceParameterModel refOldValue, ServiceParameterModel refNewValue)
        {
            if (ModelChanged != null)
                ModelChanged(this, new IFWPropertyChangedEventArgs<ServiceParameterModel>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Checks if Model change is valid
        /// </summary>
        protected virtual bool ValidateModelChange(ServiceParameterModel refOldValue, ServiceParameterModel refRequestedValue)
        {
            // Reference comparison as for Value; assigning the current model again neither
            // resubscribes nor resynchronizes.
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles Model changed
        /// </summary>
        protected virtual void HandleModelChanged(ServiceParameterModel refOldValue, ServiceParameterModel refNewValue)
        {
            // Handlers on the old model are removed first, so a model no longer shown cannot keep
            // driving Name and Value.
            if (refOldValue != null)
            {
                refOldValue.ParameterChanged -= OnModelParameterChanged;
                refOldValue.ParamNameChanged -= OnModelNameChanged;

                // Only a ValueParameterModel received value and tree-event subscriptions below, so
                // only that type has them removed here.
                ValueParameterModel refOldParameter = refOldValue.Parameter as ValueParameterModel;
                if (refOldParameter != null)
                {
                    refOldParameter.ValueChanged -= OnModelParameterValueChanged;
                    refOldParameter.RemoveTreeEventHandler(PropertyValueModel.DataChangedTreeEvent, new IFWTreeEventHandler(OnDataChangedTreeEvent));
                }
            }

            if (refNewValue != null)
            {
                // Name is copied once here and afterwards tracked through ParamNameChanged.
                Name = refNewValue.ParamName;
                refNewValue.ParameterChanged += OnModelParameterChanged;
                refNewValue.ParamNameChanged += OnModelNameChanged;

                // Recomputes Value from the new model's parameter; a null parameter passes neither
                // type check and ends in Value = null.
                SynchronizeValueFromModel(refNewValue.Parameter);

                ValueParameterModel refNewParameter = refNewValue.Parameter as ValueParameterModel;
                if (refNewParameter != null)
                {
                    refNewParameter.ValueChanged += OnModelParameterValueChanged;
                    refNewParameter.AddTreeEventHandler(PropertyValueModel.DataChangedTreeEvent, new IFWTreeEventHandler(OnDataChangedTreeEvent));
                }
            }
        }

        /// <summary>
        /// Arguments of the action
        /// </summary>
        protected Triggers.ActionArgumentsInterfaces.IActionArguments m_refActionArgumentsContext;

        /// <summary>
        /// Seeker that was used to link the Property to the composite
        /// </summary>
        public Assets.Composites.IIFWComposite TargetedComposite { get; protected set; }

        /// <summary>
        /// Name of the parameter
        /// </summary>
        public string Name { get; protected set; }
        #endregion Attributes and properties

        /// <summary>
        /// Model is assigned last so that TargetedComposite and the action arguments context are
        /// already set when HandleModelChanged computes the first Value. A null model leaves Name
        /// and Value null because the change check rejects null over null.
        /// </summary>
        public ConvertedValueParameterVM(ServiceParameterModel model, Assets.Composites.IIFWComposite targetedComposite, Triggers.ActionArgumentsInterfaces.IActionArguments refActionArguments)
                : base()
        {
            TargetedComposite = targetedComposite;
            m_refActionArgumentsContext = refActionArguments;
            Model = model;
        }


        /// <summary>
        /// Synchronize value of control from a given Value constant
        /// </summary>
        /// <param name="paramModel"></param>
        protected void SynchronizeValueFromModel(AbstractParameterModel paramModel)
        {
            // Set value if needed
            if (paramModel is ValueParameterModel)
            {
                ValueParameterModel refValueParameterModel = paramModel as ValueParameterModel;

                // A value parameter with no stored value falls through to the argument check and,
                // failing that, to Value = null.
                if (refValueParameterModel.Value != null)
                {
                    // Value is set through the helper, which receives this object, the property
                    // name "Value" and the composite, rather than by direct assignment; the return
                    // then skips the fallback below.
                    PresentationHelper.SetPropertyFromPropertyValueModel(refValueParameterModel.Value, this, "Value", TargetedComposite);
                    return;
                }
            }

            // Argument parameters are resolved only when action arguments were supplied to the
            // constructor; without them Value becomes null.
            if (paramModel is ArgumentParameterModel && m_refActionArgumentsContext != null)
            {
                Parameters.AbstractParameterVM refValue = Parameters.ParameterHelper.CreateParameterVM(paramModel);

                // If no parameter view model can be built from the model, Value falls back to
                // null.
                if (refValue != null)
                {
                    Value = refValue.GetRuntimeArgumentValue(null, this.TargetedComposite, m_refActionArgumentsContext);
                    return;
                }
            }

            Value = null;
        }

        #region Event handlers

        /// <summary>
        /// Sentinel with model name changes
        /// </summary>
        private void OnModelNameChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string> args)
        {
            Name = args.NewValue;
        }


        /// <summary>
        /// Sentinel with model parameter changes
        /// </summary>
        private void OnModelParameterChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<AbstractParameterModel> args)
        {
            // Unregister old style of handler
            ValueParameterModel oldValue = args.OldValue as ValueParameterModel;

            if (oldValue != null)
            {
                oldValue.ValueChanged -= OnModelParameterValueChanged;
                oldValue.RemoveTreeEventHandler(PropertyValueModel.DataChangedTreeEvent, new IFWTreeEventHandler(OnDataChangedTreeEvent));
            }

            // Value is recomputed between unsubscribing from the old parameter and subscribing to
            // the new one.
            SynchronizeValueFromModel(args.NewValue);

            // Register new style of handler
            ValueParameterModel newValue = args.NewValue as ValueParameterModel;

            if (newValue != null)
            {
                newValue.ValueChanged += OnModelParameterValueChanged;
                newValue.AddTreeEventHandler(PropertyValueModel.DataChangedTreeEvent, new IFWTreeEventHandler(OnDataChangedTreeEvent));
            }
        }


        /// <summary>
        /// Sentinel with model parameter value changes
        /// </summary>
        private void OnModelParameterValueChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<PropertyValueModel> args)
        {
            // Resynchronizes from the parameter that raised the event; a sender that is not a
            // ValueParameterModel arrives as null and sets Value to null.
            SynchronizeValueFromModel(sender as ValueParameterModel);
        }

        /// <summary>
        /// Sentinel with model parameter and value changes using tree event
        /// </summary>
        protected void OnDataChangedTreeEvent(IFWTreeViewModel refSender, IFWTreeEventArgs refArgs)
        {
            // Reads the parameter from the current model instead of the event sender, so any data
            // change reported in the parameter's tree recomputes Value from the whole parameter.
            SynchronizeValueFromModel(m_refModel.Parameter);
        }

        #endregion Event handlers

        #region IFWAbstractViewModel Members

        public override void Dispose()
        {
            // Clearing Model runs HandleModelChanged with a null new model, which removes the
            // subscriptions but leaves Value untouched, hence the explicit reset that follows.
            Model = null;
            // Going through the setter, this still raises ValueChanged when a non-null value was
            // held.
            Value = null;
            TargetedComposite = null;

            base.Dispose();
        }
        #endregion IFWAbstractViewModel Members
    }
}
