/*
 * Adapts a method on an external asset into a converter by holding the asset and a method name and
 * forwarding Convert to the asset's dynamic invocation. The ExternalAsset setter keeps the asset's
 * reference count in step, adding a reference when an asset is attached and removing one when it
 * is replaced or cleared. Dispose clears the asset through that setter, which releases the
 * reference taken in the constructor.
 */
using System.Collections.Generic;
using SellaNex.Assets.ExternalAssets.DomainComponents;

namespace SellaNex.Assets.Converters
{
    public class IFWExternalConverterVM : IFWConverterVM
    {
        #region Properties

        /// <summary>
        /// Always change this through ExternalAsset, because writing the field directly skips the
        /// reference bookkeeping.
        /// </summary>
        protected IFWExternalAssetDCVM m_refExternalAsset = null;
        public IFWExternalAssetDCVM ExternalAsset
        {
            get
            {
                return m_refExternalAsset;
            }
            protected set
            {
                // The old value is captured first so the handler can release it after the field
                // already holds the new one.
                var refOldValue = m_refExternalAsset;
                if (ValidateExternalAssetChange(refOldValue, value))
                {
                    m_refExternalAsset = value;
                    HandleExternalAssetChanged(refOldValue, m_refExternalAsset);

                    NotifyPropertyChanged("ExternalAsset");
                }
            }
        }

        /// <summary>
        /// Assigning the same instance again is rejected here, which keeps AddReference from
        /// counting it twice.
        /// </summary>
        protected virtual bool ValidateExternalAssetChange(IFWExternalAssetDCVM refOldValue, IFWExternalAssetDCVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Releases the old asset before taking a reference on the new one; null on either side is
        /// skipped, so clearing only releases.
        /// </summary>
        protected virtual void HandleExternalAssetChanged(IFWExternalAssetDCVM refOldValue, IFWExternalAssetDCVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
            }
        }

        #endregion

        #region Fields

        protected string m_refMethodName = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Assigning through the property, not the field, makes construction take the asset
        /// reference that Dispose later releases.
        /// </summary>
        public IFWExternalConverterVM(IFWExternalAssetDCVM externalAsset, string methodName) : base()
        {
            ExternalAsset = externalAsset;
            m_refMethodName = methodName;

        }

        #endregion

        #region IFWDiposableObject implementation

        public override void Dispose()
        {
            // Setting null triggers RemoveReference on the current asset before the base dispose
            // runs.
            ExternalAsset = null;
            m_refMethodName = null;

            base.Dispose();
        }

        #endregion

        public override object Convert(System.Collections.Generic.Dictionary<string, object> parameters)
        {
            // A missing asset or a blank method name yields null rather than an invocation.
            if (ExternalAsset == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(m_refMethodName))
            {
                return null;
            }

            return ExternalAsset.InvokeDynamicMethod(m_refMethodName, parameters);
        }
    }
}
