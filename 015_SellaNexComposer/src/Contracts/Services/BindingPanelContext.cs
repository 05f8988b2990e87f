using System;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// This is the base for the binding panel's contexts. Composite may be null, and subclasses may
    /// replace it through the protected setter.
    /// </summary>
    public abstract class BindingPanelContext
    {
        #region Properties

        /// <summary>
        /// Gets the composite that owns this context.
        /// </summary>
        public DesignLocalCompositeVM Composite
        {
            get;
            protected set;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when the binding panel context has been changed.
        /// </summary>
        public event EventHandler ContextChanged;

        #endregion

        #region Public Events Raisers

        /// <summary>
        /// Raises the 'ContextChanged' event.
        /// </summary>
        public void RaiseContextChanged()
        {
            // Checking for null first avoids invoking the event when nobody is subscribed.
            // Subscribers get a fresh empty EventArgs.
            if (ContextChanged != null)
            {
                ContextChanged(this, new EventArgs());
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="BindingPanelContext"/> class.
        /// </summary>
        /// <param name="refComposite">The composite that owns this context.</param>
        public BindingPanelContext( DesignLocalCompositeVM refComposite )
        {
            // A null composite is accepted. The data source context passes null and resolves its
            // composite later.
            this.Composite = refComposite;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public virtual void Dispose()
        {
        }

        #endregion
    }
}
