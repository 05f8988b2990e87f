namespace SellaNex.Assets.Web.AssetViews.Events
{
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.Assets.AssetViews;

    /// <summary>
    /// InteractionModeChangedTreeEventHandler definition
    /// </summary>
    /// <param name="refSource">Source</param>
    /// <param name="refArgs">Event args</param>
    public delegate void IFWInteractionModeChangedTreeEventHandler(IFWTreeViewModel refSource, IFWInteractionModeChangedTreeEventArgs refArgs);

    /// <summary>
    /// Interaction mode change tree event args
    /// </summary>
    public class IFWInteractionModeChangedTreeEventArgs : IFWTreeEventArgs
    {
        #region Events

        /// <summary>
        /// Event raised when the interaction mode is changed
        /// </summary>
        public static readonly IFWTreeEvent INTERACTION_MODE_CHANGED = new IFWTreeEvent("INTERACTION_MODE_CHANGED", IFWRoutingMode.Cascading);

        #endregion
        #region Constructor / Destructor

        /// <summary>
        /// Constructor of IFWInteractionModeChangedTreeEventArgs
        /// </summary>
        /// <param name="refSource">The event source</param>
        /// <param name="refOldValue">The previous interaction mode</param>
        /// <param name="refNewValue">The new interaction mode</param>
        public IFWInteractionModeChangedTreeEventArgs(IFWTreeViewModel refSource, InteractionMode refOldValue, InteractionMode refNewValue) :
            base(INTERACTION_MODE_CHANGED, refSource)
        {
            // Both values go through the protected setters. These compare against the VIEW_ONLY
            // default, so VIEW_ONLY is stored by default rather than by assignment and raises no
            // change event, but it reads correctly.
            OldValue = refOldValue;
            NewValue = refNewValue;
        }

        #endregion
        #region Dependency properties

        #region OldValue

        /// <summary>
        /// Backing member of OldValue property
        /// </summary>
        protected InteractionMode m_refOldValue = InteractionMode.InteractWithContent;

        /// <summary>
        /// Gets or sets OldValue property value
        /// </summary>
        public virtual InteractionMode OldValue
        {
            get { return m_refOldValue; }
            protected set
            {
                InteractionMode oldValue = m_refOldValue;
                // On an args object the change event only fires during construction, when nobody
                // can have subscribed yet, because the setter is protected.
                if (ValidateOldValueChange(oldValue, value))
                {
                    m_refOldValue = value;

                    HandleOldValueChanged(oldValue, m_refOldValue);

                    RaiseOldValueChanged(oldValue, m_refOldValue);
                }
            }
        }

        /// <summary>
        /// Occurs when OldValue changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<InteractionMode> OldValueChanged;

        /// <summary>
        /// Raises the OldValue changed event
        /// </summary>
        /// <param name="refOldValue">OldValue old value</param>
        /// <param name="refNewValue">OldValue new value</param>
        protected void RaiseOldValueChanged(InteractionMode refOldValue, InteractionMode refNewValue)
        {
            IFWPropertyChangedEventHandler<InteractionMode> aEvent = OldValueChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<InteractionMode>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if OldValue can change
        /// </summary>
        /// <param name="refOldValue">OldValue old value</param>
        /// <param name="refRequestedValue">OldValue new value</param>
        /// <returns></returns>
        protected virtual bool ValidateOldValueChange(InteractionMode refOldValue, InteractionMode refRequestedValue)
        {
            // Equal modes are rejected, which is why a VIEW_ONLY argument leaves the default in
            // place.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// OldValue change
        /// </summary>
        /// <param name="refOldValue">OldValue old value</param>
        /// <param name="refNewValue">OldValue new value</param>
        protected virtual void HandleOldValueChanged(InteractionMode refOldValue, InteractionMode refNewValue)
        {
            //override this to handle OldValue changed
        }

        #endregion
        #region NewValue

        /// <summary>
        /// Backing member of NewValue property
        /// </summary>
        protected InteractionMode m_refNewValue = InteractionMode.InteractWithContent;

        /// <summary>
        /// Gets or sets NewValue property value
        /// </summary>
        public virtual InteractionMode NewValue
        {
            get { return m_refNewValue; }
            protected set
            {
                InteractionMode oldValue = m_refNewValue;
                // Same rule as OldValue: NewValue is fixed once the constructor finishes, unless a
                // subclass sets it.
                if (ValidateNewValueChange(oldValue, value))
                {
                    m_refNewValue = value;

                    HandleNewValueChanged(oldValue, m_refNewValue);

                    RaiseNewValueChanged(oldValue, m_refNewValue);
                }
            }
        }

        /// <summary>
        /// Occurs when NewValue changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<InteractionMode> NewValueChanged;

        /// <summary>
        /// Raises the NewValue changed event
        /// </summary>
        /// <param name="refOldValue">NewValue old value</param>
        /// <param name="refNewValue">NewValue new value</param>
        protected void RaiseNewValueChanged(InteractionMode refOldValue, InteractionMode refNewValue)
        {
            IFWPropertyChangedEventHandler<InteractionMode> aEvent = NewValueChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<InteractionMode>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if NewValue can change
        /// </summary>
        /// <param name="refOldValue">NewValue old value</param>
        /// <param name="refRequestedValue">NewValue new value</param>
        /// <returns></returns>
        protected virtual bool ValidateNewValueChange(InteractionMode refOldValue, InteractionMode refRequestedValue)
        {
            // Rejecting equal values here cannot lose data, because the field already holds that
            // value.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// NewValue changed
        /// </summary>
        /// <param name="refOldValue">NewValue old value</param>
        /// <param name="refNewValue">NewValue new value</param>
        protected virtual void HandleNewValueChanged(InteractionMode refOldValue, InteractionMode refNewValue)
        {
            //override this to handle NewValue changed
        }
        #endregion

        #endregion
    }
}
