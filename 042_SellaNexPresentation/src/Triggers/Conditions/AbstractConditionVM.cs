/*
 * Base for condition view models that wrap a ConditionModel, follow its property changes and let
 * subclasses decide via Evaluate against action arguments. Assigning Model moves the
 * PropertyChanged subscription from the old model to the new one, so each later model property
 * change calls SynchronizeVMFromModel with that property's name. AttachedObject works in a similar
 * way, calling a detach hook for the old object and an attach hook for the new one. Dispose clears
 * Model through its setter, which drops the model subscription.
 */
using SellaNex.Assets.Attachments;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Triggers.Conditions
{
    public abstract class AbstractConditionVM : IFWTreeViewModel, IIFWServicesClient, IModelConsumer<ConditionModel>
    {
        protected IIFWAttachable m_refAttachedObject;

        public IIFWAttachable AttachedObject
        {
            get { return m_refAttachedObject; }
            set
            {
                // Assigning the current object again does nothing, so neither hook runs twice for
                // the same object.
                if (m_refAttachedObject != value)
                {
                    if (m_refAttachedObject != null)
                        HandleAttachedObjectDetached(m_refAttachedObject);

                    m_refAttachedObject = value;

                    // The notification comes after the old object's detach hook and before the new
                    // object's attach hook.
                    NotifyPropertyChanged("AttachedObject");

                    if (m_refAttachedObject != null)
                        HandleAttachedObjectAttached(m_refAttachedObject);
                }
            }
        }

        protected AbstractConditionVM()
        {
            // Empty
        }

        protected virtual void HandleAttachedObjectAttached(IIFWAttachable refAttachable)
        {
            // Empty
        }

        protected virtual void HandleAttachedObjectDetached(IIFWAttachable refAttachable)
        {
            // Empty
        }

        [SellaNex.Attributes.IstarSync(skip = true)]
        public IIFWServicesLocator ServicesLocator { get; set; }

        /// <summary>
        /// Model is cleared through its setter rather than the field, so HandleModelChanged removes
        /// OnModelPropertyChanged from the old model before the base cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            ServicesLocator = null;
            Model = null;

            base.Dispose();
        }

        public abstract bool Evaluate(IActionArguments refArguments);

        public abstract void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize);
        
        #region IFWViewModel<ConditionModel> Members

        [SellaNex.Attributes.IstarSync(skip = true)]
        public ConditionModel Model
        {
            get { return m_refModel; }
            set
            {
                // The old model is captured before the field is overwritten so the hook and the
                // ModelChanged event receive both values.
                var refOldModel = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;

                    // Order is subscription swap, then NotifyPropertyChanged, then ModelChanged.
                    HandleModelChanged(refOldModel, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldModel, m_refModel);
                }
            }
        }

        protected ConditionModel m_refModel;

        public event IFWPropertyChangedEventHandler<ConditionModel> ModelChanged;

        protected void RaiseModelChanged(ConditionModel refOldValue, ConditionModel refNewValue)
        {
            // The event is null when nothing has subscribed, so no event is raised then.
            if (ModelChanged != null)
                ModelChanged(this, new IFWPropertyChangedEventArgs<ConditionModel>(refOldValue, refNewValue));
        }

        protected virtual void HandleModelChanged(ConditionModel refOldValue, ConditionModel refNewValue)
        {
            if (refOldValue != null)
                refOldValue.PropertyChanged -= OnModelPropertyChanged;

            if (refNewValue != null)
                refNewValue.PropertyChanged += OnModelPropertyChanged;
        }

        protected AbstractConditionVM(IIFWServicesLocator refServicesLocator)
            : this()
        {
            ServicesLocator = refServicesLocator;
        }

        protected AbstractConditionVM(IIFWServicesLocator refServicesLocator, ConditionModel refConditionModel)
            : this(refServicesLocator)
        {
            // This goes through the setter, so a model passed here is already subscribed: a later
            // change to a property named X calls SynchronizeVMFromModel("X").
            Model = refConditionModel;
        }

        #endregion

        #region IModelConsumer Members

        /// <summary>
        /// Returns the same object as Model, typed as object.
        /// </summary>
        public object GetModel()
        {
            return Model;
        }

        #endregion IModelConsumer Members

        #region IModelConsumer<ConditionModel> Members

        protected void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the property name is forwarded; the sender is not used.
            SynchronizeVMFromModel(e.PropertyName);
        }
        #endregion IModelConsumer<ConditionModel> Members

        #region IFWDataContextConsumer Members

        public bool PauseSynchronization { get; set; }

        public bool InitialazingPropertiesFromModel { get; set; }

        #endregion
    }
}
