/*
 * Extends the containable visual remote model with three string settings: ExpectedDomain, Space
 * and Layer. Each uses one setter pattern. A real change stores the field, calls an overridable
 * hook, calls the base NotifyPropertyChanged, and then raises a typed event carrying the old and
 * new values. Duplication copies the three only after the base chain has copied the inherited
 * properties, and only when the source is itself a RemoteAssetModel or a subclass.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Model.Remoting
{
    public class RemoteAssetModel : RemoteContainableVisualModel
    {
        #region ExpectedDomain

        protected string m_refExpectedDomain;

        public string ExpectedDomain
        {
            get { return m_refExpectedDomain; }
            set
            {
                // The old value is captured before the write so that the hook, the notification
                // and the event all receive the pair. String != compares contents, so assigning an
                // equal string, or null over null, does nothing at all.
                string refOldValue = m_refExpectedDomain;

                if (m_refExpectedDomain != value)
                {
                    m_refExpectedDomain = value;
                    // The hook runs before any listener is told, so an override sees the new field
                    // value and can adjust its own state before NotifyPropertyChanged and the
                    // typed event fire.
                    HandleExpectedDomainChanged(refOldValue, m_refExpectedDomain);
                    NotifyPropertyChanged("ExpectedDomain", refOldValue, m_refExpectedDomain);

                    // raise specialized event
                    RaiseExpectedDomainChanged(refOldValue, m_refExpectedDomain);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ExpectedDomainChanged;

        protected void RaiseExpectedDomainChanged(string refOldValue, string refNewValue)
        {
            // With no subscribers the event field is null and the call is skipped; the general
            // notification through NotifyPropertyChanged has already gone out by then.
            if (ExpectedDomainChanged != null)
            {
                ExpectedDomainChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Space

        protected string m_refSpace;

        public string Space
        {
            get { return m_refSpace; }
            set
            {
                string refOldValue = m_refSpace;

                if (m_refSpace != value)
                {
                    m_refSpace = value;
                    HandleSpaceChanged(refOldValue, m_refSpace);
                    NotifyPropertyChanged("Space", refOldValue, m_refSpace);

                    // raise specialized event
                    RaiseSpaceChanged(refOldValue, m_refSpace);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> SpaceChanged;

        protected void RaiseSpaceChanged(string refOldValue, string refNewValue)
        {
            if (SpaceChanged != null)
            {
                SpaceChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Layer

        protected string m_refLayer;

        public string Layer
        {
            get { return m_refLayer; }
            set
            {
                string refOldValue = m_refLayer;

                if (m_refLayer != value)
                {
                    m_refLayer = value;
                    HandleLayerChanged(refOldValue, m_refLayer);
                    NotifyPropertyChanged("Layer", refOldValue, m_refLayer);

                    // raise specialized event
                    RaiseLayerChanged(refOldValue, m_refLayer);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> LayerChanged;

        protected void RaiseLayerChanged(string refOldValue, string refNewValue)
        {
            if (LayerChanged != null)
            {
                LayerChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region HandleExpectedDomainChanged

        /// <summary>
        /// Empty here, as are the Space and Layer hooks below; subclasses override them to react.
        /// They run only when the value actually differs.
        /// </summary>
        protected virtual void HandleExpectedDomainChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #region HandleSpaceChanged

        protected virtual void HandleSpaceChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #region HandleLayerChanged

        protected virtual void HandleLayerChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #region Duplication

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            // The base runs first, so RemotePresentation, Name, ExpectedVisual,
            // ExpectedParentCollection and ExpectedContainer are set before the three values
            // below.
            base.FillPropertiesFrom(refObj, refServicesLocator);

            // If the source is a less derived model, such as a plain RemoteVisualModel, this test
            // fails and ExpectedDomain, Space and Layer keep their current values. A null source
            // fails it too.
            if (refObj is RemoteAssetModel)
            {
                RemoteAssetModel refRemoteVisual = refObj as RemoteAssetModel;
                // Copying goes through the setters, so each value that differs fires its hook,
                // notification and event, in the order ExpectedDomain, Space, Layer. Values that
                // are equal stay silent.
                this.ExpectedDomain = refRemoteVisual.ExpectedDomain;
                this.Space = refRemoteVisual.Space;
                this.Layer = refRemoteVisual.Layer;
            }
        }

        #endregion
    }
}
