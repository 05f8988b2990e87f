#region Using Directives

using  SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using  SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Composites;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.ServicesLocator.Interfaces;
#endregion

namespace SellaNex.Presentation.Parameters
{
    /// <summary>
    /// Base for parameter view models. It follows its model's PropertyChanged events and hands each
    /// changed property name to SynchronizeVMFromModel.
    /// </summary>
    public abstract class AbstractParameterVM : IFWTreeViewModel, IModelConsumer<AbstractParameterModel>
    {
        #region Fields
        /// <summary>
        /// The model associated with the viewmodel.
        /// </summary>
        protected AbstractParameterModel m_refModel;
        #endregion

        #region Methods
        [IstarSync(skip = true)]
        public IIFWServicesLocator ServicesLocator { get; set; }
        protected AbstractParameterVM()
        {
        }

        /// <summary>
        /// Unsubscribe from events used in VMs and remove reference of VM
        /// </summary>
        public override void Dispose()
        {
            // Setting the model to null unsubscribes from the old model's PropertyChanged before
            // the base dispose runs.
            Model = null;

            base.Dispose();
        }
        public abstract object GetRuntimeArgumentValue(IFWParameterInfo refParameterInfo, IIFWComposite refCompositeContext, IActionArguments refActionArguments);
        #endregion

        #region IFWModelConsumerBase Implementation

        /// <summary>
        /// Contains an instance of the model used to manipulate its data.
        /// </summary>
        [IstarSync(skip = true)]
        public AbstractParameterModel Model
        {
            get { return m_refModel; }
            set
            {
                // The old value is captured first so both the handler and the event get the old
                // and new pair. For the same instance, nothing is raised.
                AbstractParameterModel pOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;
                    // Subscriptions are swapped before any listener is notified, so a listener
                    // that reads Model sees a view model already wired to the new model.
                    HandleModelChanged(pOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(pOldValue, m_refModel);
                }
            }
        }
        /// <summary>
        /// Model changed event handler declaration.
        /// </summary>
        public event IFWPropertyChangedEventHandler<AbstractParameterModel> ModelChanged;

        /// <summary>
        /// Raises the ModelChanged event.
        /// </summary>
        /// <param name="refOldValue">The old model value.</param>
        /// <param name="refNewValue">The new model value.</param>
        protected void RaiseModelChanged(AbstractParameterModel refOldValue, AbstractParameterModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<AbstractParameterModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Overriding method used when a new model instance is fulfilled.
        /// </summary>
        /// <param name="refOldValue">The old model value.</param>
        /// <param name="refNewValue">The new model value.</param>
        protected virtual void HandleModelChanged(AbstractParameterModel refOldValue, AbstractParameterModel refNewValue)
        {
            // A null old or new model is allowed; only the non-null side is subscribed or
            // unsubscribed.
            if (refOldValue != null)
            {
                refOldValue.PropertyChanged -= OnModelPropertyChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.PropertyChanged += OnModelPropertyChanged;
            }
        }

        protected AbstractParameterVM(IIFWServicesLocator refServicesLocator)
            : this()
        {
            ServicesLocator = refServicesLocator;
        }
        /// <summary>
        /// Parameterized constructor with a model.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        /// <param name="refParameterModel">The model with which to initialize the viewmodel.</param>
        protected AbstractParameterVM(IIFWServicesLocator refServicesLocator, AbstractParameterModel refParameterModel)
            : this(refServicesLocator)
        {
            // Set through the property so the constructor subscribes to the model just as a later
            // assignment would.
            Model = refParameterModel;
        }

        /// <summary>
        /// Manages synchronization of viewmodel values and model values.
        /// </summary>
        /// <param name="strModelPropertyNameToSynchronize">The model property name to synchronize.</param>
        public abstract void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize);

        /// <summary>
        /// Called when a property value of its model consumer is changed.
        /// </summary>
        /// <param name="sender">The item that raises the event.</param>
        /// <param name="e">An instance of PropertyChangedEventArgs.</param>
        protected void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property name is passed on as raised; an empty or null name depends on how the
            // subclass handles it.
            SynchronizeVMFromModel(e.PropertyName);
        }
        #endregion

        #region IModelConsumer Implementation
        #region IModelConsumer implementation
        public object GetModel()
        {
            return Model;
        }

        #endregion
        #endregion


        public bool PauseSynchronization { get; set; }

        public bool InitialazingPropertiesFromModel { get; set; }
    }
}
