namespace SellaNex.Assets.Web.AssetViews.Events
{
    using System;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.Assets.AssetViews;

    /// <summary>
    /// LinkClicked TreeEventHandler definition
    /// </summary>
    /// <param name="refSource">Source</param>
    /// <param name="refArgs">Event args</param>
    public delegate void IFWLinkClickedTreeEventHandler(IFWTreeViewModel refSource, IFWLinkClickedTreeEventArgs refArgs);

    /// <summary>
    /// Raised when a link has been clicked tree event args
    /// </summary>
    public class IFWLinkClickedTreeEventArgs : IFWTreeEventArgs
    {
        #region Events

        /// <summary>
        /// Event raised when a link has been clicked
        /// </summary>
        public static readonly IFWTreeEvent LINK_CLICKED = new IFWTreeEvent("LINK_CLICKED", IFWRoutingMode.Cascading);

        #endregion
        #region Constructor / Destructor

        /// <summary>
        /// Constructor of IFWLinkClickedTreeEventArgs
        /// </summary>
        /// <param name="refSource">The source of the event</param>
        /// <param name="refUrl">The clicked url</param>
        public IFWLinkClickedTreeEventArgs(IFWTreeViewModel refSource, Uri refUrl) : 
            base(LINK_CLICKED, refSource)
        {
            // A null url leaves the default null in place. The Validate check rejects equal
            // values, so no change event fires.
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
                // The setter is protected, so handlers can read Url but cannot change it on a
                // routed args object.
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
            // Uri != compares values, so a different instance of the same address would not
            // replace the stored one.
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
