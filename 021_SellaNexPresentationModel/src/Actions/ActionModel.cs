using System;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Actions
{
    /// <summary>
    /// Model of an action. 
    /// </summary>
    [IFWTerminalTreeViewModel]
    public class ActionModel : AbstractModel
    {
        #region Events
        /// <summary>
        /// Event launch when the Delay property of the action is modified
        /// </summary>
        public event IFWPropertyChangedEventHandler<AbstractParameterModel> DelayChanged;
        /// <summary>
        /// Event launch when an Obsolete Action Notified
        /// </summary>
        public static IFWTreeEvent ObsoleteActionNotifiedTreeEvent = new IFWTreeEvent("ObsoleteActionNotified", IFWRoutingMode.Bubbling);

        #endregion

        #region protected methods
        /// <summary>
        /// Call the notification event for the Delay property.
        /// </summary>
        /// <param name="refOldValue">Old value of Delay</param>
        /// <param name="refNewValue">New value of Delay</param>
        protected void RaiseDelayChanged(AbstractParameterModel refOldValue, AbstractParameterModel refNewValue)
        {
            // The null check skips the raise when no handler is subscribed; the handler list is
            // read twice, so an unsubscribe between the check and the call is not guarded.
            if (DelayChanged != null)
            {
                DelayChanged(this, new IFWPropertyChangedEventArgs<AbstractParameterModel>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Called when the Delay property is modified. 
        /// Override it in derived class, to validate or not the modification on the Delay property.
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refRequestedValue">The requested value of the property</param>
        /// <returns>True if the property change is allowed, otherwise false</returns>
        protected virtual bool ValidateDelayChange(AbstractParameterModel refOldValue, AbstractParameterModel refRequestedValue)
        {
            // Reference comparison of the parameter models: assigning the same instance is
            // refused, so no handler or notification runs for a no-op set.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Called when the Delay property is modified.
        /// You can override this method in a derived class, to change the value in this case.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleDelayChanged(AbstractParameterModel refOldValue, AbstractParameterModel refNewValue)
        {
        }
        #endregion

        #region Property(ies)
        /// <summary>
        /// get/set the value of the property <see cref="Delay"/>.
        /// </summary>
        protected AbstractParameterModel m_refDelay =
            new ValueParameterModel {Value = new ValuePropertyValueModel {ExplicitValue = "0.0"}};
        #endregion

        #region IFW TreeView
        /// <summary>
        /// Gets or sets property Delay.
        /// </summary>
        /// <value>
        /// The  property.
        /// </value>
        [IFWRegisterChild]
        public AbstractParameterModel Delay
        {
            get { return m_refDelay; }
            set
            {
                // Captured before validation so the handler, the property notification and the
                // event all receive the same previous instance.
                AbstractParameterModel refOldValue = m_refDelay;

                if (ValidateDelayChange(refOldValue, value))
                {
                    m_refDelay = value;
                    // Order matters: the derived-class hook runs before observers are told, so an
                    // override sees the new field value but listeners have not reacted yet.
                    HandleDelayChanged(refOldValue, m_refDelay);
                    NotifyPropertyChanged("Delay", refOldValue, value);
                    // The typed DelayChanged event fires last, after the generic property
                    // notification.
                    RaiseDelayChanged(refOldValue, m_refDelay);
                }
            }
        }

        /// <summary>
        /// Launch a notification "ObsoleteActionNotified"
        /// </summary>
        public event IFWTreeEventHandler<IFWTreeEventArgs<ActionModel>> ObsoleteActionNotified
        {
            // Handlers are stored through the tree-event system rather than a delegate field, so
            // the event bubbles up through parent models in the tree.
            add { AddTreeEventHandler(ObsoleteActionNotifiedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ObsoleteActionNotifiedTreeEvent, value); }
        }
        /// <summary>
        /// Raises the event ObsoleteActionNotified
        /// </summary>
        /// <param name="refObsoleteActionModel">Obsolete Action Model which must be notified.</param>
        protected void RaiseObsoleteActionNotified(ActionModel refObsoleteActionModel)
        {
            // The notified model is carried as the event parameter; this instance is the source,
            // so an ancestor group can remove it from its Actions.
            RaiseEvent(new IFWTreeEventArgs<ActionModel>(ObsoleteActionNotifiedTreeEvent, this, refObsoleteActionModel));
        }
        #endregion

        #region Other
        /// <summary>
        /// Fill member of this instance with the copy of second instance passed in parameter.
        /// </summary>
        /// <param name="refObj">Instance of this class to copy.</param>
        /// <param name="refServicesLocator">Service locator</param>
        protected override void FillPropertiesFrom(Object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            // A source of another type is ignored here; only the base part of the copy applies.
            if (refObj is ActionModel)
            {
                ActionModel refActionModel = refObj as ActionModel;
                // A null Delay on the source leaves this copy's default delay of "0.0" in place
                // instead of copying null.
                if (refActionModel.Delay != null)
                    Delay = refActionModel.Delay.Clone(refServicesLocator) as AbstractParameterModel;
            }
        }
        /// <summary>
        /// Clone this instance by performing a "Deep copy"
        /// </summary>
        /// <param name="refServicesLocator">Service locator</param>
        /// <returns>Cloned instance</returns>
        public override Object Clone(IIFWServicesLocator refServicesLocator = null)
        {
            // The base clone is expected to call FillPropertiesFrom, so the Delay is already
            // deep-copied when this line returns.
            var refClonedActionModel = base.Clone(refServicesLocator) as ActionModel;

            // Registration happens only when the clone has a locator that provides the
            // presentation model service; otherwise the clone is returned unregistered.
            if (refClonedActionModel.ServicesLocator != null &&
                refClonedActionModel.ServicesLocator.HasService<IPresentationModelService>())
            {
                IPresentationModelService refPresentationModelService =
                    refClonedActionModel.ServicesLocator.Resolve<IPresentationModelService>();

                // Maps this source model to its clone, so the service can relate copies to their
                // originals.
                refPresentationModelService.RegisterClonedModel(this, refClonedActionModel);
            }

            return refClonedActionModel;
        }
        #endregion
    }
}
