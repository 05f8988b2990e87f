using SellaNex.Assets.Attachments;
using SellaNex.Attributes;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;
using IIFWModel = SellaNex.Presentation.Common.Interfaces.IModelConsumer<SellaNex.Presentation.Model.Actions.ActionModel>;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

namespace SellaNex.Presentation.Actions
{
    /// <summary>
    /// Abstract class for an Action View model.
    /// </summary>
    [IFWTerminalTreeViewModel]
    public abstract class AbstractActionVM : IFWTreeViewModel, IIFWServicesClient, IIFWModel
    {

        #region Protected fields

        /// <summary>
        /// Holds the element where this action is attached to.
        /// </summary>
        protected IIFWAttachable m_refAttachedObject;

        /// <summary>
        /// Holds the delay value for this action
        /// </summary>
        protected double m_refDelay;

        #endregion Protected fields

        /// <summary>
        /// Executes the action.
        /// </summary>
        public abstract void Invoke(IActionArguments refArguments);

        #region AttachedObject Property

        /// <summary>
        /// Gets Or Sets the element at wich this action is attached.
        /// </summary>
        public IIFWAttachable AttachedObject
        {
            get { return m_refAttachedObject; }
            set
            {
                // Assigning the same instance is ignored, so the detach and attach hooks never run
                // twice for one element.
                if (m_refAttachedObject != value)
                {
                    // The old element is detached before the field changes, so the hook still sees
                    // it as the current attachment.
                    if (m_refAttachedObject != null)
                        HandleAttachedObjectDetached(m_refAttachedObject);

                    m_refAttachedObject = value;

                    NotifyPropertyChanged("AttachedObject");

                    // The attach hook runs after the change notification, so listeners already see
                    // the new element when it is called.
                    if (m_refAttachedObject != null)
                        HandleAttachedObjectAttached(m_refAttachedObject);
                }
            }
        }


        /// <summary>
        /// Called when the <see cref="AttachedObject"/> has been attached.
        /// </summary>
        /// <param name="refAttachable">the element attached.</param>
        protected virtual void HandleAttachedObjectAttached(IIFWAttachable refAttachable) { }

        /// <summary>
        /// Called when the <see cref="AttachedObject"/> has been detached.
        /// </summary>
        /// <param name="refAttachable">the element detached.</param>
        protected virtual void HandleAttachedObjectDetached(IIFWAttachable refAttachable) { }
        #endregion AttachedObject Property

        #region Delay Property

        /// <summary>
        /// Gets the action delay time
        /// </summary>
        public double Delay
        {
            get { return m_refDelay; }
            set
            {
                double oldValue = m_refDelay;
                // Changes smaller than 0.001 are rejected, so the hook, the notification and
                // DelayChanged are skipped for them.
                if (ValidateDelayChange(oldValue, value))
                {
                    m_refDelay = value;

                    // Overrides see the new value already stored, before any listener is told of
                    // the change.
                    HandleDelayChanged(oldValue, m_refDelay);

                    NotifyPropertyChanged("Delay");
                    RaiseDelayChanged(oldValue, m_refDelay);
                }
            }
        }

        /// <summary>
        /// Occurs when Delay has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> DelayChanged;

        /// <summary>
        /// Raises the DelayChanged event.
        /// </summary>
        protected void RaiseDelayChanged(double refOldValue, double refNewValue)
        {
            if (DelayChanged != null)
                DelayChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the Delay modification request.
        /// </summary>
        /// <example>
        /// Reject every even numer.
        /// <code>
        /// return ((int)refRequestedValue % 2) != 0;
        /// </code>
        /// </example>
        protected virtual bool ValidateDelayChange(double refOldValue, double refRequestedValue)
        {
            // The tolerance absorbs rounding, so 1.0 to 1.0005 counts as no change, while 1.0 to
            // 1.002 is accepted.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue, 0.001);
        }

        /// <summary>
        /// Handles the Delay modifications.
        /// </summary>
        protected virtual void HandleDelayChanged(double refOldValue, double refNewValue) { }

        #endregion

        #region IIFWServicesClient Implementation

        /// <summary>
        /// Gets or sets the Istar Services Locator instance.
        /// </summary>
        [IstarSync(skip = true)]
        public IIFWServicesLocator ServicesLocator { get; set; }

        #endregion IIFWServicesClient Implementation

        #region Constructors

        /// <summary>
        /// Instantiate an AbstractActionVM.
        /// </summary>
        protected AbstractActionVM() : base() { }

        #endregion Constructors

        public override void Dispose()
        {
            // The model is cleared so HandleModelChanged unsubscribes from it; without this the
            // model keeps a live handler pointing at a disposed view model.
            ServicesLocator = null;
            Model           = null;
            base.Dispose();
        }

        #region IIFWViewModelWhithModel<ActionModel> Implementation

        #region Model Property

        /// <summary>
        /// Gets or sets the associated data model.
        /// </summary>
        [IstarSync(skip = true)]
        public SellaNex.Presentation.Model.Actions.ActionModel Model
        {
            get { return m_refModel; }
            set
            {
                SellaNex.Presentation.Model.Actions.ActionModel oldValue = m_refModel;
                // Only a different instance goes through; setting the same model again does not
                // subscribe twice.
                if (m_refModel != value)
                {
                    // The field is set before HandleModelChanged, so the synchronisation it starts
                    // reads the new model.
                    m_refModel = value;

                    HandleModelChanged(oldValue, m_refModel);

                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(oldValue, m_refModel);
                }
            }
        }

        /// <summary>
        /// Holds the associated data model.
        /// </summary>
        protected SellaNex.Presentation.Model.Actions.ActionModel m_refModel;

        /// <summary>
        /// Occurs when Model has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Actions.ActionModel> ModelChanged;

        /// <summary>
        /// Raises the ModelChanged event.
        /// </summary>
        protected void RaiseModelChanged(SellaNex.Presentation.Model.Actions.ActionModel refOldValue, SellaNex.Presentation.Model.Actions.ActionModel refNewValue)
        {
            if (ModelChanged != null)
                ModelChanged(this, new IFWPropertyChangedEventArgs<SellaNex.Presentation.Model.Actions.ActionModel>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Handles the Model modifications.
        /// </summary>
        protected virtual void HandleModelChanged(SellaNex.Presentation.Model.Actions.ActionModel refOldValue, SellaNex.Presentation.Model.Actions.ActionModel refNewValue)
        {
            // The old model is unsubscribed first, so its later changes no longer reach this view
            // model.
            if (refOldValue != null)
                refOldValue.PropertyChanged -= OnModelPropertyChanged;

            if (refNewValue != null)
            {
                refNewValue.PropertyChanged += OnModelPropertyChanged;

                // Only Delay is copied here; subclasses copy their own properties in their
                // overrides after this base call.
                SynchronizeVMFromModel("Delay");
            }
        }
        #endregion

        /// <summary>
        /// Instantiate the VM with its <see cref="ServicesLocator"/> and <see cref="AttachedObject"/>
        /// </summary>
        public AbstractActionVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject)
            :this()
        {
            ServicesLocator = refServicesLocator;
            // AttachedObject is set before the three-argument constructor assigns Model, so
            // synchronisation from the model can resolve values against the attached element.
            AttachedObject = refAttachedObject;
        }

        /// <summary>
        /// Instantiate the VM with its <see cref="ServicesLocator"/>, <see cref="AttachedObject"/> and associated <paramref name="refActionModel"/>
        /// </summary>
        public AbstractActionVM(IIFWServicesLocator refServicesLocator, IIFWAttachable refAttachedObject, SellaNex.Presentation.Model.Actions.ActionModel refActionModel)
            :this(refServicesLocator, refAttachedObject)
        {         
            Model = refActionModel;
        }

        /// <summary>
        /// Handles the synchronization from Model.
        /// </summary>
        protected void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SynchronizeVMFromModel(e.PropertyName);
        }

        #endregion IIFWViewModelWhithModel<ActionModel> Implementation

        #region IModelController

        /// <summary>
        ///  IIFWViewModelWhithModel implementation.
        /// </summary>
        public object GetModel()
        {
            return Model;
        }
       

        /// <summary>
        /// Indicates whether the synchronisation is frozen
        /// </summary>
        public bool PauseSynchronization { get; set; }

        /// <summary>
        /// Indicates whether we are initializing all properties from <see cref="Model"/>, called <see cref="SynchronizeVMFromModel"/> method
        /// </summary>
        public bool InitialazingPropertiesFromModel { get; set; }

        /// <summary>
        /// Synchronize View Model from <see cref="Model"/> changes.
        /// </summary>
        /// <param name="strModelPropertyNameToSynchronize"></param>
        public virtual void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            // With no model there is nothing to copy, so every property keeps its current value.
            if (Model == null)
                return;

            switch (strModelPropertyNameToSynchronize)
            {
                case "Delay":
                    // Only a ValueParameterModel supplies a delay; any other parameter kind leaves
                    // Delay unchanged.
                    if (Model.Delay != null && Model.Delay is ValueParameterModel)
                        PresentationHelper.SetPropertyFromPropertyValueModel((Model.Delay as ValueParameterModel).Value, this, "Delay", AttachedObject as SellaNex.Assets.Composites.IIFWComposite);
                    break;
            }
        }
        #endregion IModelController
    }
}
