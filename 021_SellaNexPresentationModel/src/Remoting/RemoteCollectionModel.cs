/*
 * Extends the remote containable visual model with two strings, Space and Layer, each kept in a
 * protected field. Each setter acts only when the value really changes: it calls the overridable
 * handler first, then the general property-changed notification, then the typed event.
 * FillPropertiesFrom copies both values from another RemoteCollectionModel after the base copy, so
 * the same change sequence also runs while cloning.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using System.Windows;

namespace SellaNex.Presentation.Model.Remoting
{
    public class RemoteCollectionModel : RemoteContainableVisualModel
    {
        #region Model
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
                // String == compares by value, so assigning an equal string, or null over null,
                // raises nothing.
                if (m_refSpace != value)
                {
                    m_refSpace = value;
                    // The handler runs before any listener is told, so a subclass reacts to the
                    // new value before outside code sees it.
                    HandleSpaceChanged(refOldValue, m_refSpace); NotifyPropertyChanged("Space", refOldValue, m_refSpace); RaiseSpaceChanged(refOldValue, m_refSpace);
                }
            }
        }

        protected string m_refLayer;
        public event IFWPropertyChangedEventHandler<string> LayerChanged;
        protected void RaiseLayerChanged(string refOldValue, string refNewValue) { if (LayerChanged != null) { LayerChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue)); } }

        public string Layer
        {
            get
            {
                return m_refLayer;
            }
            set
            {
                var refOldValue = m_refLayer;
                if (m_refLayer != value)
                {
                    m_refLayer = value;
                    HandleLayerChanged(refOldValue, m_refLayer); NotifyPropertyChanged("Layer", refOldValue, m_refLayer); RaiseLayerChanged(refOldValue, m_refLayer);
                }
            }
        }
        #endregion
        #region Controler

        /// <summary>
        /// Empty hook for subclasses; it runs inside the setter, after the field is updated and
        /// before any notification goes out.
        /// </summary>
        protected virtual void HandleSpaceChanged(string refOldValue, string refNewValue)
        {

        }

        protected virtual void HandleLayerChanged(string refOldValue, string refNewValue)
        {

        }

        #endregion

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            // Only a source of this type or a subclass supplies Space and Layer; for any other
            // source only the base copy applies.
            if (refObj is RemoteCollectionModel)
            {
                RemoteCollectionModel refM = refObj as RemoteCollectionModel;
                Space = refM.Space;
                Layer = refM.Layer;
            }
        }
    }
}
