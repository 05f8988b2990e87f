/*
 * Wraps a design property view-model so it also tracks the composite model that owns it. Assigning
 * OwnerModel a different reference runs the HandleOwnerModelChanged hook, then the plain
 * property-changed notification, then the typed OwnerModelChanged event with old and new values.
 * The constructor and Dispose both go through that setter, so the same sequence runs at
 * construction and on clearing.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public abstract class DesignCompositePropertyVM : DesignPropertyVM
    {
        #region Fields
        #region OwnerModel
        protected CompositeModel m_refOwnerModel;
        public CompositeModel OwnerModel
        {
            get { return m_refOwnerModel; }
            set
            {
                // The old owner is captured before it is overwritten, so the hook and the event
                // both receive the previous and new values.
                CompositeModel refOldValue = m_refOwnerModel;
                // Assigning the same owner again changes nothing and fires no hook or events.
                if (m_refOwnerModel != value)
                {
                    m_refOwnerModel = value;
                    HandleOwnerModelChanged(refOldValue, m_refOwnerModel);
                    NotifyPropertyChanged("OwnerModel");
                    RaiseOwnerModelChanged(refOldValue, m_refOwnerModel);
                }

            }
        }
        public event IFWPropertyChangedEventHandler<CompositeModel> OwnerModelChanged;
        protected void RaiseOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (OwnerModelChanged != null)
                OwnerModelChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
        } 
        #endregion
        #endregion

        public DesignCompositePropertyVM()
        { }

        public DesignCompositePropertyVM(IIFWServicesLocator refServicesLocator,
                                         CompositeModel refOwnerModel,
                                         DesignPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refDefinition)
        {
            // Going through the setter makes a subclass override of HandleOwnerModelChanged run
            // here, before that subclass's own constructor body.
            OwnerModel = refOwnerModel;
        }

        protected virtual void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {

        }

        public override void Dispose()
        {
            // Clearing the owner through the setter notifies listeners of the old owner, but only
            // if one was set, and does so before base disposal.
            OwnerModel = null;
            base.Dispose();
        }
    }
}
