/*
 * Holds the Trigger and Composite that an argument refers to, each a property that calls a virtual
 * hook, NotifyPropertyChanged and then a typed event whenever the value differs. Derived contexts
 * assign both and may override the hooks; Dispose resets them to null before base disposal.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Triggers;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
    /// <summary>
    /// Base triggers argument reference context
    /// </summary>
    public class TriggerArgumentReferenceContext : ReferenceContext
    {
        #region Ref Composite
        /// <summary>Composite property</summary>
        protected CompositeModel m_refComposite;
        /// <summary>Occurs when Composite property changed.</summary>
		public event IFWPropertyChangedEventHandler<CompositeModel> CompositeChanged;

        public CompositeModel Composite
        {
            get
            {
                return m_refComposite;
            }
            set
            {
                // The old value is captured before the field is overwritten, so the hook and the
                // event can report both values.
                CompositeModel refOldComposite = m_refComposite;
                if (refOldComposite != value)
                {
                    m_refComposite = value;
                    HandleCompositeChanged(refOldComposite, m_refComposite);
                    NotifyPropertyChanged("Composite");
                    RaiseCompositeChanged(refOldComposite, m_refComposite);
                }
            }
        }

        /// <summary>Raise Composite changed event.</summary>
		protected void RaiseCompositeChanged(CompositeModel refOldValue, CompositeModel refNewValue)
		{
			// Raises nothing when there are no subscribers.
			if (CompositeChanged != null)
			{
				CompositeChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
			}
		}
        #endregion

        #region Ref Trigger
        /// <summary>Trigger property</summary>
        protected TriggerModel m_refTrigger;
        /// <summary>Occurs when Trigger property changed.</summary>
		public event IFWPropertyChangedEventHandler<TriggerModel> TriggerChanged;

        public TriggerModel Trigger
        {
            get
            {
                return m_refTrigger;
            }
            set
            {
                TriggerModel refOldTrigger = m_refTrigger;
                // Assigning the instance already held raises nothing; otherwise the order matches
                // Composite.
                if (refOldTrigger != value)
                {
                    m_refTrigger = value;
                    HandleTriggerChanged(refOldTrigger, m_refTrigger);
                    NotifyPropertyChanged("Trigger");
                    RaiseTriggerChanged(refOldTrigger, m_refTrigger);
                }
            }
        }

        /// <summary>Raise Trigger changed event.</summary>
		protected void RaiseTriggerChanged(TriggerModel refOldValue, TriggerModel refNewValue)
		{
			if (TriggerChanged != null)
			{
				TriggerChanged(this, new IFWPropertyChangedEventArgs<TriggerModel>(refOldValue, refNewValue));
			}
		}

		/// <summary>Callback on Trigger changed</summary>
		protected virtual void HandleTriggerChanged(TriggerModel refOldValue, TriggerModel refNewValue)
		{
		}
        #endregion

        /// <summary>
        /// Runs after m_refComposite has been updated but before any notification, so an override
        /// sees the new value in the field.
        /// </summary>
        protected virtual void HandleCompositeChanged(CompositeModel refOldValue, CompositeModel refNewValue)
		{
		}

		public override void Dispose()
		{
			// Set through the setters so subscribers see the change to null; the base is disposed
			// only after both are cleared.
			Composite = null;

			Trigger = null;

			base.Dispose();
		}
    }
}
