using System.Linq;
using SellaNex.Assets.Attributes;
using SellaNex.SystemCore.Reflection;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.ExternalAssets.Protocols
{
    /// <summary>
    /// Base class for wrappers around objects supplied by an external asset protocol.
    /// </summary>
    public abstract class IFWAbstractExternalObjectWrapper : SellaNex.Assets.DomainComponents.IFWAbstractDynamicDCVM
    {
        #region ProtocolChanged event

        /// <summary>
        /// Event raised whenever the 'Protocol' property value get exchanged with a different value
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWAbstractExternalAssetProtocol> ProtocolChanged;

        protected void RaiseProtocolChanged(IFWAbstractExternalAssetProtocol refOldValue, IFWAbstractExternalAssetProtocol refNewValue)
        {
            if (ProtocolChanged != null)
            {
                this.ProtocolChanged(this, new IFWPropertyChangedEventArgs<IFWAbstractExternalAssetProtocol>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Protocol Property 

        protected IFWAbstractExternalAssetProtocol m_refProtocol;

        public IFWAbstractExternalAssetProtocol Protocol
        {
            get { return m_refProtocol; }
            set
            {
                IFWAbstractExternalAssetProtocol tmpOldValue = m_refProtocol;
                if (this.ValidateProtocolChange(tmpOldValue, value))
                {
                    m_refProtocol = value;

                    this.HandleProtocolChanged(tmpOldValue, m_refProtocol);

                    NotifyPropertyChanged("Protocol");
                    this.RaiseProtocolChanged(tmpOldValue, m_refProtocol);
                }
            }
        }

        /// <summary>
        /// Ask the derived class instance if we can modify the m_refProtocol after ProtocolChanged from m_refOldValue to m_refRequestedValue
        /// </summary>
        protected virtual bool ValidateProtocolChange(IFWAbstractExternalAssetProtocol refOldValue, IFWAbstractExternalAssetProtocol refRequestedValue)
        {
            // The protocol is compared by reference, so an equal but distinct instance still
            // counts as a change.
            return !(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// Notify the derived class instance that the m_refProtocol has been modified
        /// Usefull for dependant properties (When the value is not in the setter in order to avoid endless loop)
        /// </summary>
        protected virtual void HandleProtocolChanged(IFWAbstractExternalAssetProtocol refOldValue, IFWAbstractExternalAssetProtocol refNewValue)
        {
        }
        #endregion

        #region WrappedObject Property 

        protected object m_refWrappedObject;

        public object WrappedObject
        {
            get { return m_refWrappedObject; }
            // Unlike Protocol, a change here raises no property-changed notification; only the
            // derived-class hook is called.
            protected set
            {
                object tmpOldValue = m_refWrappedObject;
                if (this.ValidateWrappedObjectChange(tmpOldValue, value))
                {
                    m_refWrappedObject = value;

                    HandleWrappedObjectChanged(tmpOldValue, m_refWrappedObject);
                }
            }
        }

        /// <summary>
        /// Ask the derived class instance if we can modify the m_refWrappedObject after WrappedObjectChanged from m_refOldValue to m_refRequestedValue
        /// </summary>
        protected virtual bool ValidateWrappedObjectChange(object refOldValue, object refRequestedValue)
        {
            // Compares by reference, so assigning the same object again does nothing.
            return !(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// Notify the derived class instance that the m_refWrappedObject has been modified
        /// Usefull for dependant properties (When the value is not in the setter in order to avoid endless loop)
        /// </summary>
        protected virtual void HandleWrappedObjectChanged(object refOldValue, object refNewValue)
        {
        }
        #endregion

        #region WrappedObjectType Property 
        public SystemCore.Reflection.IFWTypeDescriptor WrappedObjectType { get; protected set; }
        #endregion

        protected IFWAbstractExternalObjectWrapper(SystemCore.Reflection.IFWTypeDescriptor wrappedObjectType, object wrappedObject, IFWAbstractExternalAssetProtocol protocol, IIFWServicesLocator servicesLocator)
        {
            // The wrapped object is set before the type and protocol, so
            // HandleWrappedObjectChanged overrides see those two still null during construction.
            WrappedObject = wrappedObject;
            WrappedObjectType = wrappedObjectType;
            Protocol = protocol;

            ServicesLocator = servicesLocator;
        }

        public abstract void InitializeWrapperFromTypeDescriptor();
        /// <summary>
        /// Wrappers built once from their object refuse to wrap another one.
        /// </summary>
        internal virtual void ChangeWrappedObject(object newObject)
        {
            throw new System.NotSupportedException();
        }

        public override void Dispose()
        {
            // Clearing through the setters lets derived classes and protocol listeners react to
            // the release.
            WrappedObject = null;
            WrappedObjectType = null;
            Protocol = null;

            base.Dispose();
        }
    }
}
