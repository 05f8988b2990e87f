/*
 * Base of the remote model chain, directly under AbstractModel, holding a RemotePresentationModel
 * reference and a Name string. Both setters use the same change pattern. On a real change they
 * store the value, run an overridable hook, call NotifyPropertyChanged with the property name and
 * the old and new values, and then raise a typed event. FillPropertiesFrom copies both from
 * another RemoteCompositeModel after the base copy has run.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Model.Remoting
{
    public class RemoteCompositeModel : AbstractModel
    {
        #region RemotePresentation

        protected RemotePresentationModel m_refRemotePresentation;

        public RemotePresentationModel RemotePresentation
        {
            get { return m_refRemotePresentation; }
            set
            {
                RemotePresentationModel refOldValue = m_refRemotePresentation;

                // This uses the != operator of RemotePresentationModel, which compares references
                // unless that type overloads it. Assigning the instance already held raises
                // nothing.
                if (m_refRemotePresentation != value)
                {
                    m_refRemotePresentation = value;
                    HandleRemotePresentationChanged(refOldValue, m_refRemotePresentation);
                    NotifyPropertyChanged("RemotePresentation", refOldValue, m_refRemotePresentation);

                    // raise specialized event
                    RaiseRemotePresentationChanged(refOldValue, m_refRemotePresentation);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<RemotePresentationModel> RemotePresentationChanged;

        protected void RaiseRemotePresentationChanged(RemotePresentationModel refOldValue, RemotePresentationModel refNewValue)
        {
            // Raised last, after the general notification, so typed subscribers see the field and
            // any hook effects already in place.
            if (RemotePresentationChanged != null)
            {
                RemotePresentationChanged(this, new IFWPropertyChangedEventArgs<RemotePresentationModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Name sits inside the RemotePresentation region but is an independent property with its
        /// own hook and event.
        /// </summary>
        protected string m_refName;

        public string Name
        {
            get { return m_refName; }
            set
            {   
                string refOldValue = m_refName;

                if (m_refName != value)
                {
                    m_refName = value;
                    HandleNameChanged(refOldValue, m_refName);
                    NotifyPropertyChanged("Name", refOldValue, m_refName);
                    // raise specialized event
                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> NameChanged;

        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

      
        #region HandleRemotePresentationChanged

        /// <summary>
        /// Empty hook for subclasses. It is called after the field is written and before any
        /// notification goes out.
        /// </summary>
        protected virtual void HandleRemotePresentationChanged(RemotePresentationModel refOldValue, RemotePresentationModel refNewValue)
        {
        }
        #endregion

        #region HandleNameChanged

        protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #region Duplication

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is RemoteCompositeModel)
            {
                RemoteCompositeModel refRemoteComposite = refObj as RemoteCompositeModel;
                // Only the reference is copied, so after duplication the copy and the source point
                // at the same RemotePresentationModel instance.
                this.RemotePresentation = refRemoteComposite.RemotePresentation;
                this.Name = refRemoteComposite.Name;
            }
        }

        #endregion
    }
}
