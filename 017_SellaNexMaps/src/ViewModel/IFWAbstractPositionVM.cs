using SellaNex.MVVM.ViewModel;
using SellaNex.Maps.Model.Position;

namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// Base class of position view models: holds the underlying position model and lets derived
    /// classes follow it through HandleModelChanged.
    /// </summary>
    public abstract class IFWAbstractPositionVM : IFWViewModel, IIFWPositionVM
    {
        protected IFWPositionModel m_refModel;
        public IFWPositionModel Model
        {
            get { return m_refModel; }
            protected set
            {
                IFWPositionModel refOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                }
            }
        }

        protected IFWAbstractPositionVM(IFWPositionModel refPositionModel)
        {
            Model = refPositionModel;
        }

        protected virtual void HandleModelChanged(IFWPositionModel refOldValue, IFWPositionModel refNewValue)
        {
        }

        public override void Dispose()
        {
            // Disconnect from the model
            Model = null;
            base.Dispose();
        }
    }
}
