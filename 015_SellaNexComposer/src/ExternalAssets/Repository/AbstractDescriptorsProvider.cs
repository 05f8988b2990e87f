/*
 * Holds a replaceable collection of external asset descriptors and reports each replacement
 * through a protected hook, a property-change notification and a typed event, in that order.
 * Subclasses define how a descriptor is deployed to a target path and where its descriptor lives.
 * They can also react to a new collection by overriding the hook. Disposal empties the collection
 * and then detaches it through the same setter, so the hook and both notifications also fire on
 * teardown.
 */
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.ExternalAssets.Repository
{
    /// <summary>
    /// Base class for <see cref="Assets.ExternalAssets.Descriptor.IIFWExternalAssetDescriptor"/> provider.
    /// </summary>
    public abstract class AbstractDescriptorsProvider : IFWViewModel
    {
        protected IFWObservableCollection<IIFWExternalAssetDescriptor> m_refDescriptors = null;

        /// <summary>
        /// Each concrete provider defines how one descriptor is deployed into strTargetPath and
        /// which string it returns for that.
        /// </summary>
        public abstract string Deploy(IIFWExternalAssetDescriptor refDescriptor, string strTargetPath);
        public abstract string GetDescriptorPath(IIFWExternalAssetDescriptor refDescriptor);

        #region Events related to public members

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWExternalAssetDescriptor>> DescriptorsChanged = null;
        protected void RaiseDescriptorsChanged(IFWObservableCollection<IIFWExternalAssetDescriptor> refOldValue, IFWObservableCollection<IIFWExternalAssetDescriptor> refNewValue)
        {
            if (DescriptorsChanged != null)
            {
                DescriptorsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IIFWExternalAssetDescriptor>>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Public members

        public IFWObservableCollection<IIFWExternalAssetDescriptor> Descriptors
        {
            get
            {
                return m_refDescriptors;
            }
            set
            {
                IFWObservableCollection<IIFWExternalAssetDescriptor> refOldValue = m_refDescriptors;
                // This is a reference comparison, so assigning the same collection instance does
                // nothing and raises nothing. refOldValue is captured before the field changes so
                // the hook and the event both receive the previous instance.
                if (m_refDescriptors != value)
                {
                    m_refDescriptors = value;
                    HandleDescriptorsChanged(refOldValue, m_refDescriptors);
                    NotifyPropertyChanged("Descriptors");
                    RaiseDescriptorsChanged(refOldValue, m_refDescriptors);
                }
            }
        }
        #endregion

        #region Public properties

        public IIFWServicesLocator ServicesLocator
        {
            get;
            protected set;
        }
        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">Services locator to use.</param>
        public AbstractDescriptorsProvider(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }
        #endregion

        #region Protected or private methods

        /// <summary>
        /// Empty by default. An override runs after the field already holds refNewValue but before
        /// any listener is notified, so it can prepare state that listeners will read.
        /// </summary>
        protected virtual void HandleDescriptorsChanged(IFWObservableCollection<IIFWExternalAssetDescriptor> refOldValue, IFWObservableCollection<IIFWExternalAssetDescriptor> refNewValue)
        {
        }
        #endregion

        #region IIFWDispsableObject

        public override void Dispose()
        {
            if (Descriptors != null)
            {
                // Clearing first empties the collection for anyone else still holding it.
                // Assigning null then goes through the setter, so HandleDescriptorsChanged
                // receives (old, null) and DescriptorsChanged fires.
                Descriptors.Clear();
                Descriptors = null;
            }

            base.Dispose();
        }
        #endregion
    }
}
