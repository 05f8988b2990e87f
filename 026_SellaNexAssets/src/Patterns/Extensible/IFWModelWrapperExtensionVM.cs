/*
 * Holds one model reference for an extension view model and announces every accepted change to it.
 * Setting Model first asks ValidateModelChange, which by default accepts only a different
 * reference. It then stores the value, runs the HandleModelChanged hook, sends the property
 * notification and finally raises ModelChanged with the old and new models. Dispose clears the
 * model through the same setter before base disposal.
 */
using SellaNex.DataModel;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Patterns.Extensible
{
    public class IFWModelWrapperExtensionVM : IFWExtensionVM
    {
        protected IFWAbstractModel m_refModel;

        public IFWAbstractModel Model
        {
            get { return m_refModel; }
            set
            {
                IFWAbstractModel refOldValue = m_refModel;
                if (ValidateModelChange(refOldValue, value))
                {
                    m_refModel = value;
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWAbstractModel> ModelChanged;
        protected void RaiseModelChanged(IFWAbstractModel refOldValue, IFWAbstractModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<IFWAbstractModel>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateModelChange(IFWAbstractModel refOldValue, IFWAbstractModel refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleModelChanged(IFWAbstractModel refOldValue, IFWAbstractModel refNewValue)
        {
        }

        public virtual bool CanBeDisposed()
        {
            return true;
        }

        public override void Dispose()
        {
            // Going through the setter lets ModelChanged subscribers see the model drop to null;
            // if it is already null, the default validation rejects the change and nothing is
            // raised.
            Model = null;

            base.Dispose();
        }
    }
}
