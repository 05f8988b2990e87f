using System;

using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.Workspace.Panels;


namespace SellaNex.Composer.Common.Workspace.Toolbar
{
	/// <summary>
	/// View model that represents an <see cref="IFWDelegateCommand">IFWDelegateCommand</see> in a toolbar.
	/// </summary>
    public class CommandToolbarItemVM : ToolbarItemVM
    {
		#region Command

		/// <summary>The delegate command.</summary>
		protected IFWDelegateCommand m_refCommand;
		/// <summary>The command changed event.</summary>
		#pragma warning disable 67 // <- To remove warning "Event not used"
		new public event IFWPropertyChangedEventHandler<IFWDelegateCommand> CommandChanged;
		#pragma warning restore
		/// <summary>
		/// Accessor and mutator to the property <see cref="Command"/>.
		/// </summary>
		public IFWDelegateCommand Command
		{
			set
			{
				var refOldValue = m_refCommand;
				// When validation rejects the value, the field is left untouched and neither the
				// hook nor any notification runs.
				if (ValidateCommandChange (refOldValue, value)) {
					m_refCommand = value;
					// The field is already updated when the hook runs, so an override that reads
					// Command sees the new value.
					HandleCommandChanged (refOldValue, m_refCommand);
					// Bound views are notified before the typed CommandChanged event, so its
					// handlers run after the binding has refreshed.
					NotifyPropertyChanged ("Command");
					RaiseCommandChanged (refOldValue, m_refCommand);
				}
			}
			get
			{
				return m_refCommand;
			}
		}

		/// <summary>
		/// Raises an <see cref="CommandChanged"></see> event.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseCommandChanged (IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
		{
			// With no subscribers the event is null and nothing is raised.
			if (CommandChanged != null)
				CommandChanged (this, new IFWPropertyChangedEventArgs<IFWDelegateCommand> (refOldValue, refNewValue));
		}

		/// <summary>
		/// Checks whether the change of <see cref="Command"></see> is valid.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refRequestedValue">The requested value.</param>
		/// <returns>True if the new value is valid.</returns>
		protected virtual bool ValidateCommandChange (IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
		{
            // Reference inequality is the only rule, so assigning the same command again does
            // nothing and raises no notification; null is accepted like any other value.
            return (refOldValue != refRequestedValue);
		}

		/// <summary>
		/// Handles the change of the <see cref="Command"></see> property.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected virtual void HandleCommandChanged (IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue) {}

		#endregion

        #region Icon

        /// <summary>The icon.</summary>
        protected Uri m_refIcon;
        /// <summary>Event raised when the property <see cref="Icon">Icon</see> has changed.</summary>
        #pragma warning disable 67 // <- To remove warning "The event is never used"
        new public event IFWPropertyChangedEventHandler<Uri> IconChanged;
        #pragma warning restore
        /// <summary>
		/// Represents the <see cref="Icon"/> of the <see cref="CommandToolbarItemVM"/>.
        /// </summary>
        public Uri Icon
        {
            set
            {
                var refOldValue = m_refIcon;
                if (ValidateIconChange (refOldValue, value)) {
                    m_refIcon = value;
                    HandleIconChanged (refOldValue, m_refIcon);
                    // The same order as Command: field, hook, binding notification, then the typed
                    // IconChanged event.
                    NotifyPropertyChanged ("Icon");
                    RaiseIconChanged (refOldValue, m_refIcon);
                }
            }
            get
            {
                return m_refIcon;
            }
        }

        /// <summary>
        /// Raises an <see cref="IconChanged"></see> event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseIconChanged  (Uri refOldValue, Uri refNewValue)
        {
            if (IconChanged != null)
                IconChanged (this, new IFWPropertyChangedEventArgs<Uri> (refOldValue, refNewValue));
        }

        /// <summary>
        /// Checks whether the change of <see cref="Icon"></see> is valid.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>True if the new value is valid.</returns>
        protected virtual bool ValidateIconChange (Uri refOldValue, Uri refRequestedValue)
        {
            // Uri is compared with its overloaded equality, so an equal address held in a
            // different instance counts as no change.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the change of the <see cref="Icon"></see> property.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleIconChanged (Uri refOldValue, Uri refNewValue) {}
        #endregion
    }
}
