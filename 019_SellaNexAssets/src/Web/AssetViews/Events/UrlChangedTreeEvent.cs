namespace SellaNex.Assets.Web.AssetViews.Events
{
    using System;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.Assets.AssetViews;

    /// <summary>
    /// UrlChangedTreeEventHandler definition
    /// </summary>
    /// <param name="refSource">Source</param>
    /// <param name="refArgs">Event args</param>
    public delegate void IFWUrlChangedTreeEventHandler(IFWTreeViewModel refSource, IFWUrlChangedTreeEventArgs refArgs);

    /// <summary>
    /// Tree event args for URL changes
    /// </summary>
    public class IFWUrlChangedTreeEventArgs : IFWTreeEventArgs
    {
        #region Events

        /// <summary>
        /// Event raised when the url changed
        /// </summary>
        public static readonly IFWTreeEvent URL_CHANGED = new IFWTreeEvent("URL_CHANGED", IFWRoutingMode.Cascading);

        #endregion
        #region Constructor / Destructor

        /// <summary>
        /// Constructor of IFWUrlChangedTreeEventArgs
        /// </summary>
        /// <param name="refSource">The source</param>
        /// <param name="refUrl">The new url</param>
        public IFWUrlChangedTreeEventArgs(IFWTreeViewModel refSource, Uri refUrl) : 
            base(URL_CHANGED, refSource)
        {
            // The url may be null, and listeners should expect that. The null default then simply
            // stays.
            Url = refUrl;
        }
        #endregion
        #region Dependency properties

        #region Url

        /// <summary>
        /// Backing member of Url property
        /// </summary>
        protected Uri m_refUrl = null;

        /// <summary>
        /// Gets or sets Url property value
        /// </summary>
        public virtual Uri Url
        {
            get { return m_refUrl; }
            protected set
            {
                Uri oldValue = m_refUrl;
                // The Url can only change during construction or from a subclass, so nothing
                // outside can subscribe to UrlChanged in time to see it.
                if (ValidateUrlChange(oldValue, value))
                {
                    m_refUrl = value;

                    HandleUrlChanged(oldValue, m_refUrl);

                    RaiseUrlChanged(oldValue, m_refUrl);
                }
            }
        }

        /// <summary>
        /// Occurs when Url changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> UrlChanged;

        /// <summary>
        /// Raises the Url changed event
        /// </summary>
        /// <param name="refOldValue">Url old value</param>
        /// <param name="refNewValue">Url new value</param>
        protected void RaiseUrlChanged(Uri refOldValue, Uri refNewValue)
        {
            IFWPropertyChangedEventHandler<Uri> aEvent = UrlChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if Url can change
        /// </summary>
        /// <param name="refOldValue">Url old value</param>
        /// <param name="refRequestedValue">Url new value</param>
        /// <returns></returns>
        protected virtual bool ValidateUrlChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Equal Uris by value are treated as no change, and the field keeps the first
            // instance.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Url change
        /// </summary>
        /// <param name="refOldValue">Url old value</param>
        /// <param name="refNewValue">Url new value</param>
        protected virtual void HandleUrlChanged(Uri refOldValue, Uri refNewValue)
        {
            //override this to handle Url changed
        }

        #endregion
        #endregion
    }
}
