using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using System.Linq;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    /// <summary>
    /// Holds the action's X and Y arguments for the move-to overlay and notifies on change. Each
    /// property follows the same order: assign, handle, notify the property name, then raise the
    /// typed event.
    /// </summary>
    public class AnimatedMoveToEditionOverlayInfos : AnimationEditionOverlayInfos
    {
        protected DesignActionArgumentVM m_refXArgument;
        public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> XArgumentChanged;
        protected void RaiseXArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        {
            // The event field is read twice, so a handler removed between the check and the call
            // is not guarded against.
            if (XArgumentChanged != null)
            {
                XArgumentChanged(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates the XArgument change request.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if the value can be changed; otherwise, false.</returns>
        protected virtual bool ValidateXArgumentChange(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refRequestedValue)
        {
            // Only reference equality is tested. The setters repeat this same test inline and
            // never call this method, so overriding it changes nothing.
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Performs actions when XArgument changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleXArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        {

        }
        /// <summary>
        /// Gets or sets the XArgument property value.
        /// </summary>
        public DesignActionArgumentVM XArgument
        {
            get
            {
                return m_refXArgument;
            }
            set
            {
                DesignActionArgumentVM refOldValue = m_refXArgument;

                // Setting the same reference again, null included, raises no notification.
                if (refOldValue != value)
                {
                    m_refXArgument = value;

                    // Overrides run before listeners are notified, so they see the new field value
                    // while subscribers still get the old value afterwards.
                    HandleXArgumentChanged(refOldValue, m_refXArgument);

                    // NotifyPropertyChanged runs before the typed event, so binding listeners hear
                    // of the change before XArgumentChanged subscribers.
                    NotifyPropertyChanged("XArgument");
                    RaiseXArgumentChanged(refOldValue, m_refXArgument);
                }
            }
        }

        protected DesignActionArgumentVM m_refYArgument;
        public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> YArgumentChanged;
        protected void RaiseYArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        {
            if (YArgumentChanged != null)
            {
                YArgumentChanged(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates the YArgument change request.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if the value can be changed; otherwise, false.</returns>
        protected virtual bool ValidateYArgumentChange(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Performs actions when YArgument changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleYArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        {

        }
        /// <summary>
        /// Gets or sets the YArgument property value.
        /// </summary>
        public DesignActionArgumentVM YArgument
        {
            get
            {
                return m_refYArgument;
            }
            set
            {
                DesignActionArgumentVM refOldValue = m_refYArgument;

                // Same guard as XArgument: an unchanged reference skips the handler and both
                // notifications.
                if (refOldValue != value)
                {
                    m_refYArgument = value;

                    // Same order as XArgument: handler, then property notification, then the typed
                    // event.
                    HandleYArgumentChanged(refOldValue, m_refYArgument);

                    NotifyPropertyChanged("YArgument");
                    RaiseYArgumentChanged(refOldValue, m_refYArgument);
                }
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AnimatedMoveToEditionOverlayInfos" /> class.
        /// </summary>
        public AnimatedMoveToEditionOverlayInfos(DesignActionVM refAction)
        {
            // Search of X Argument
            this.XArgument = refAction.Arguments.Where(item => item.Definition.Name == "X").FirstOrDefault();

            // Search of Y Argument
            this.YArgument = refAction.Arguments.Where(item => item.Definition.Name == "Y").FirstOrDefault();
        }



        /// <summary>
        /// Clearing the arguments after base.Dispose still raises change events with null as the
        /// new value, unless they were already null.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            XArgument = null;
            YArgument = null;
        }
    }
}
