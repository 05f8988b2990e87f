/*
 * Targeting model holding one combined PresentationOrDeviceName string, where the strict variant
 * keeps presentation and device names apart. Its setter follows the chain's change pattern: store,
 * hook, NotifyPropertyChanged, then the typed event. Duplication copies the name only from a
 * source of the same type or a subclass.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Model.Remoting
{
    public class RemotePresentationAmbiguousTargetingModel : RemotePresentationTargetingModel
    {
        #region PresentationOrDeviceName

        protected string m_refPresentationOrDeviceName;

        public string PresentationOrDeviceName
        {
            get { return m_refPresentationOrDeviceName; }
            set
            {
                string refOldValue = m_refPresentationOrDeviceName;

                // Strings compare by content, so an equal value, or null over null, triggers
                // nothing.
                if (m_refPresentationOrDeviceName != value)
                {
                    m_refPresentationOrDeviceName = value;
                    HandlePresentationOrDeviceNameChanged(refOldValue, m_refPresentationOrDeviceName);
                    NotifyPropertyChanged("PresentationOrDeviceName", refOldValue, m_refPresentationOrDeviceName);

                    // raise specialized event
                    RaisePresentationOrDeviceNameChanged(refOldValue, m_refPresentationOrDeviceName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> PresentationOrDeviceNameChanged;

        protected void RaisePresentationOrDeviceNameChanged(string refOldValue, string refNewValue)
        {
            if (PresentationOrDeviceNameChanged != null)
            {
                PresentationOrDeviceNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #region HandlePresentationOrDeviceNameChanged

        /// <summary>
        /// Empty hook, run after the field changes and before both notifications.
        /// </summary>
        protected virtual void HandlePresentationOrDeviceNameChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #endregion

        #region Duplication

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            // A RemotePresentationStrictTargetingModel is a sibling, not a subclass. Copying from
            // one fails this test, so PresentationOrDeviceName is kept and only the part handled
            // by the base copy is taken.
            if (refObj is RemotePresentationAmbiguousTargetingModel)
            {
                RemotePresentationAmbiguousTargetingModel refRemotePresentationAmbiguousTargeting = refObj as RemotePresentationAmbiguousTargetingModel;
                this.PresentationOrDeviceName = refRemotePresentationAmbiguousTargeting.PresentationOrDeviceName;
            }
        }

        #endregion
    }
}
