/*
 * Adds an ExpectedVisual string to RemoteCompositeModel, using the chain's change pattern: store,
 * hook, NotifyPropertyChanged, typed event. Its duplication step runs between the composite copy
 * and the containable one.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Model.Remoting
{
    public class RemoteVisualModel : RemoteCompositeModel
    {
        #region ExpectedVisual

        protected string m_refExpectedVisual;

        public string ExpectedVisual
        {
            get { return m_refExpectedVisual; }
            set
            {
                string refOldValue = m_refExpectedVisual;

                // Equal strings, including null over null, leave the hook and every notification
                // silent.
                if (m_refExpectedVisual != value)
                {
                    m_refExpectedVisual = value;
                    HandleExpectedVisualChanged(refOldValue, m_refExpectedVisual);
                    NotifyPropertyChanged("ExpectedVisual", refOldValue, m_refExpectedVisual);

                    // raise specialized event
                    RaiseExpectedVisualChanged(refOldValue, m_refExpectedVisual);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ExpectedVisualChanged;

        protected void RaiseExpectedVisualChanged(string refOldValue, string refNewValue)
        {
            if (ExpectedVisualChanged != null)
            {
                ExpectedVisualChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #region HandleExpectedVisualChanged

        /// <summary>
        /// Empty hook, called with the old and new values before notifications go out.
        /// </summary>
        protected virtual void HandleExpectedVisualChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #endregion

        #region Duplication

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            // A plain RemoteCompositeModel source fails this test, so ExpectedVisual keeps its
            // value while the base still copies RemotePresentation and Name.
            if (refObj is RemoteVisualModel)
            {
                RemoteVisualModel refRemoteVisual = refObj as RemoteVisualModel;
                this.ExpectedVisual = refRemoteVisual.ExpectedVisual;
            }
        }

        #endregion
    }
}
