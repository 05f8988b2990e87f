/*
 * Targeting model that keeps a presentation name and a device name as two separate strings. Each
 * setter stores a changed value, runs its overridable hook, calls NotifyPropertyChanged and then
 * raises its own typed event; it does nothing when the value is equal. Duplication copies both
 * names, after the base copy, and only from another strict targeting model or a subclass.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Model.Remoting
{
    public class RemotePresentationStrictTargetingModel : RemotePresentationTargetingModel
    {
        #region PresentationName

        protected string m_refPresentationName;

        public string PresentationName
        {
            get { return m_refPresentationName; }
            set
            {
                string refOldValue = m_refPresentationName;

                // Content comparison: setting "A" when "A" is already held skips the hook, the
                // notification and the event.
                if (m_refPresentationName != value)
                {
                    m_refPresentationName = value;
                    // The hook comes first, so an override's effects are in place before
                    // NotifyPropertyChanged and the typed event reach listeners.
                    HandlePresentationNameChanged(refOldValue, m_refPresentationName);
                    NotifyPropertyChanged("PresentationName", refOldValue, m_refPresentationName);

                    // raise specialized event
                    RaisePresentationNameChanged(refOldValue, m_refPresentationName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> PresentationNameChanged;

        protected void RaisePresentationNameChanged(string refOldValue, string refNewValue)
        {
            // The event is null when nobody has subscribed, and the check avoids invoking it.
            if (PresentationNameChanged != null)
            {
                PresentationNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region DeviceName

        protected string m_refDeviceName;

        public string DeviceName
        {
            get { return m_refDeviceName; }
            set
            {
                string refOldValue = m_refDeviceName;

                // This setter is independent of PresentationName: changing one never touches the
                // other field or its events.
                if (m_refDeviceName != value)
                {
                    m_refDeviceName = value;
                    HandleDeviceNameChanged(refOldValue, m_refDeviceName);
                    NotifyPropertyChanged("DeviceName", refOldValue, m_refDeviceName);

                    // raise specialized event
                    RaiseDeviceNameChanged(refOldValue, m_refDeviceName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> DeviceNameChanged;

        protected void RaiseDeviceNameChanged(string refOldValue, string refNewValue)
        {
            if (DeviceNameChanged != null)
            {
                DeviceNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region HandlePresentationNameChanged

        protected virtual void HandlePresentationNameChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #region HandleDeviceNameChanged

        /// <summary>
        /// Empty, like the PresentationName hook above; both are called only on a real change, with
        /// the old and new values.
        /// </summary>
        protected virtual void HandleDeviceNameChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #region Duplication

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            // Copying from a RemotePresentationAmbiguousTargetingModel fails this test, since the
            // two are siblings under RemotePresentationTargetingModel. Neither name is taken from
            // the combined field.
            if (refObj is RemotePresentationStrictTargetingModel)
            {
                RemotePresentationStrictTargetingModel refRemotePresentationStrictTargeting = refObj as RemotePresentationStrictTargetingModel;
                // Both names go through the setters, PresentationName first and then DeviceName,
                // and each notifies only if it changed.
                this.PresentationName = refRemotePresentationStrictTargeting.PresentationName;
                this.DeviceName = refRemotePresentationStrictTargeting.DeviceName;
            }
        }

        #endregion
    }
}
