/*
 * Adds two string settings to RemoteVisualModel: ExpectedParentCollection and ExpectedContainer.
 * They use the same change pattern as the rest of the chain: a changed value is stored, passed to
 * an overridable hook, announced through NotifyPropertyChanged and then through its own typed
 * event. Duplication extends the inherited copy. A source of this type or a subclass, such as
 * RemoteAssetModel, supplies these two values, while a plainer source leaves them untouched.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Model.Remoting
{
    public class RemoteContainableVisualModel : RemoteVisualModel
    {
        #region ExpectedParentCollection

        protected string m_refExpectedParentCollection;

        public string ExpectedParentCollection
        {
            get { return m_refExpectedParentCollection; }
            set
            {
                string refOldValue = m_refExpectedParentCollection;

                // Strings compare by content, so re-setting an equal value, or null over null,
                // skips the hook and both notifications.
                if (m_refExpectedParentCollection != value)
                {
                    m_refExpectedParentCollection = value;
                    // The hook runs before the notification: an override sees the new field value,
                    // and its work finishes before listeners hear of the change.
                    HandleExpectedParentCollectionChanged(refOldValue, m_refExpectedParentCollection);
                    NotifyPropertyChanged("ExpectedParentCollection", refOldValue, m_refExpectedParentCollection);

                    // raise specialized event
                    RaiseExpectedParentCollectionChanged(refOldValue, m_refExpectedParentCollection);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ExpectedParentCollectionChanged;

        protected void RaiseExpectedParentCollectionChanged(string refOldValue, string refNewValue)
        {
            // With no subscribers the event is null and the raise is skipped.
            if (ExpectedParentCollectionChanged != null)
            {
                ExpectedParentCollectionChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region HandleExpectedParentCollectionChanged

        protected virtual void HandleExpectedParentCollectionChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion
       
        #region ExpectedContainer

        protected string m_refExpectedContainer;

        public string ExpectedContainer
        {
            get { return m_refExpectedContainer; }
            set
            {
                string refOldValue = m_refExpectedContainer;

                if (m_refExpectedContainer != value)
                {
                    m_refExpectedContainer = value;
                    HandleExpectedContainerChanged(refOldValue, m_refExpectedContainer);
                    NotifyPropertyChanged("ExpectedContainer", refOldValue, m_refExpectedContainer);

                    // raise specialized event
                    RaiseExpectedContainerChanged(refOldValue, m_refExpectedContainer);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ExpectedContainerChanged;

        protected void RaiseExpectedContainerChanged(string refOldValue, string refNewValue)
        {
            if (ExpectedContainerChanged != null)
            {
                ExpectedContainerChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region HandleExpectedContainerChanged

        protected virtual void HandleExpectedContainerChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #region Duplication

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            // The base copy runs first, so RemotePresentation, Name and ExpectedVisual are
            // assigned before these two.
            base.FillPropertiesFrom(refObj, refServicesLocator);

            // Example: copying from a RemoteVisualModel sets ExpectedVisual in the base step but
            // fails this test, so ExpectedParentCollection and ExpectedContainer are left as they
            // were.
            if (refObj is RemoteContainableVisualModel)
            {
                RemoteContainableVisualModel refRemoteContainableVisual = refObj as RemoteContainableVisualModel;
                // Both are assigned through the setters, ExpectedParentCollection before
                // ExpectedContainer, so only values that differ raise the hook and events.
                this.ExpectedParentCollection = refRemoteContainableVisual.ExpectedParentCollection;
                this.ExpectedContainer = refRemoteContainableVisual.ExpectedContainer;
            }
        }

        #endregion
    }
}
