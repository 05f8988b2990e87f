/*
 * Extends the remote visual model with a Space string and a constant marker name. The Space setter
 * acts only on a real change, calling the overridable handler, then the general notification, then
 * SpaceChanged. FillPropertiesFrom copies Space from another RemoteLayerModel after the base copy.
 */
using System.Windows;
using SellaNex.Collections;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Attributes;

namespace SellaNex.Presentation.Model.Remoting
{
    public class RemoteLayerModel : RemoteVisualModel
    {
        /// <summary>
        /// Marker string constant; nothing in this class compares against it.
        /// </summary>
        public const string c_strAnyRemoteLayer = "[AnyRemoteLayer]";
        protected string m_refSpace;
        public event IFWPropertyChangedEventHandler<string> SpaceChanged;
        protected void RaiseSpaceChanged(string refOldValue, string refNewValue) { if (SpaceChanged != null) { SpaceChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue)); } }

        public string Space
        {
            get
            {
                return m_refSpace;
            }
            set
            {
                var refOldValue = m_refSpace;
                if (m_refSpace != value)
                {
                    m_refSpace = value;
                    HandleSpaceChanged(refOldValue, m_refSpace); NotifyPropertyChanged("Space", refOldValue, m_refSpace); RaiseSpaceChanged(refOldValue, m_refSpace);
                }
            }
        }

        /// <summary>
        /// Empty hook that runs before listeners are notified, so subclasses can react first.
        /// </summary>
        protected virtual void HandleSpaceChanged(string refOldValue, string refNewValue)
        {

        }
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            // A source of another type leaves Space as it was; only the base copy applies.
            if (refObj is RemoteLayerModel)
            {
                var refM = refObj as RemoteLayerModel;
                Space = refM.Space;

            }
        }
    }
}
