/*
 * Holds two serializable help flags, whether the help has been read and whether it is visible, and
 * reports every change to them. Each setter runs the same steps: a virtual validate check that by
 * default drops writes that don't change the value, a virtual handle hook, the general
 * NotifyPropertyChanged notification, and then a typed event carrying the old and new values.
 * Hiding the help marks it as read through the HasBeenRead setter, so HasBeenRead's notifications
 * fire before IsVisible's own. Event subscription uses lock-free compare-and-swap loops instead of
 * locks.
 */
using SellaNex.MVVM.ViewModel;
using System;

namespace SellaNex.Composer.Common.Workspace.Settings
{
    /// <summary>
    /// The settings infrastructure stores this object as XML, so its public read-write properties
    /// and the parameterless constructor are what gets saved and restored.
    /// </summary>
    [Serializable]
    [System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Xml)]
    public class HelpSettings : IFWViewModel
    {

        public bool HasBeenRead
        {
            get
            {
                return m_refHasBeenRead;
            }
            set
            {
                // The old value is captured before assignment so the hook and both notifications
                // can report the transition.
                bool refOldValue = m_refHasBeenRead;
                // With the default validation, writing true when the value is already true raises
                // nothing.
                if (this.ValidateHasBeenReadChange(refOldValue, value))
                {
                    m_refHasBeenRead = value;
                    // The hook runs after the field is updated but before any notification, so an
                    // override that reads the property sees the new value.
                    this.HandleHasBeenReadChanged(refOldValue, this.m_refHasBeenRead);
                    this.NotifyPropertyChanged("HasBeenRead");
                    this.RaiseHasBeenReadChanged(refOldValue, this.m_refHasBeenRead);
                }
            }
        }
        /// <summary>
        /// Writing this field directly from a subclass changes the value without running
        /// validation, the hook or any event.
        /// </summary>
        protected bool m_refHasBeenRead;
        private IFWPropertyChangedEventHandler<bool> m_hasBeenReadChanged;
        public event IFWPropertyChangedEventHandler<bool> HasBeenReadChanged
        {
            add
            {
                // Compare-and-swap loop: it builds a combined handler list from a snapshot and
                // stores it only if the field still holds that snapshot, retrying otherwise, so
                // concurrent subscriptions are not lost.
                IFWPropertyChangedEventHandler<bool> ifwPropertyChangedEventHandler = this.m_hasBeenReadChanged;
                IFWPropertyChangedEventHandler<bool> ifwPropertyChangedEventHandler2;
                do
                {
                    ifwPropertyChangedEventHandler2 = ifwPropertyChangedEventHandler;
                    IFWPropertyChangedEventHandler<bool> value2 = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(ifwPropertyChangedEventHandler2, value);
                    ifwPropertyChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<bool>>(ref this.m_hasBeenReadChanged, value2, ifwPropertyChangedEventHandler2);
                }
                while (ifwPropertyChangedEventHandler != ifwPropertyChangedEventHandler2);
            }
            remove
            {
                IFWPropertyChangedEventHandler<bool> ifwPropertyChangedEventHandler = this.m_hasBeenReadChanged;
                IFWPropertyChangedEventHandler<bool> ifwPropertyChangedEventHandler2;
                do
                {
                    ifwPropertyChangedEventHandler2 = ifwPropertyChangedEventHandler;
                    // Delegate.Remove returns the list unchanged if the handler was never added,
                    // and null once the last handler is removed.
                    IFWPropertyChangedEventHandler<bool> value2 = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(ifwPropertyChangedEventHandler2, value);
                    ifwPropertyChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<bool>>(ref this.m_hasBeenReadChanged, value2, ifwPropertyChangedEventHandler2);
                }
                while (ifwPropertyChangedEventHandler != ifwPropertyChangedEventHandler2);
            }
        }
        protected void RaiseHasBeenReadChanged(bool refOldValue, bool refNewValue)
        {
            // With no subscribers the field is null, and no event is raised.
            if (this.m_hasBeenReadChanged != null)
            {
                this.m_hasBeenReadChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Subclasses may override this to add rules, but the override then decides whether equal
        /// values still notify.
        /// </summary>
        protected virtual bool ValidateHasBeenReadChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleHasBeenReadChanged(bool refOldValue, bool refNewValue)
        {            
        }
        public bool IsVisible
        {
            get
            {
                return m_refIsVisible;
            }
            set
            {
                // The same pipeline as HasBeenRead, in the same order.
                bool refOldValue = m_refIsVisible;
                if (this.ValidateIsVisibleChange(refOldValue, value))
                {
                    m_refIsVisible = value;
                    this.HandleIsVisibleChanged(refOldValue, this.m_refIsVisible);
                    this.NotifyPropertyChanged("IsVisible");
                    this.RaiseIsVisibleChanged(refOldValue, this.m_refIsVisible);
                }
            }
        }
        protected bool m_refIsVisible;
        private IFWPropertyChangedEventHandler<bool> m_isVisibleChanged;
        public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<bool> ifwPropertyChangedEventHandler = this.m_isVisibleChanged;
                IFWPropertyChangedEventHandler<bool> ifwPropertyChangedEventHandler2;
                do
                {
                    ifwPropertyChangedEventHandler2 = ifwPropertyChangedEventHandler;
                    IFWPropertyChangedEventHandler<bool> value2 = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(ifwPropertyChangedEventHandler2, value);
                    ifwPropertyChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<bool>>(ref this.m_isVisibleChanged, value2, ifwPropertyChangedEventHandler2);
                }
                while (ifwPropertyChangedEventHandler != ifwPropertyChangedEventHandler2);
            }
            remove
            {
                IFWPropertyChangedEventHandler<bool> ifwPropertyChangedEventHandler = this.m_isVisibleChanged;
                IFWPropertyChangedEventHandler<bool> ifwPropertyChangedEventHandler2;
                do
                {
                    ifwPropertyChangedEventHandler2 = ifwPropertyChangedEventHandler;
                    IFWPropertyChangedEventHandler<bool> value2 = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(ifwPropertyChangedEventHandler2, value);
                    ifwPropertyChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<bool>>(ref this.m_isVisibleChanged, value2, ifwPropertyChangedEventHandler2);
                }
                while (ifwPropertyChangedEventHandler != ifwPropertyChangedEventHandler2);
            }
        }
        protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (this.m_isVisibleChanged != null)
            {
                this.m_isVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateIsVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Validation only lets real changes through, so an old value of true means the help is
        /// being hidden (true to false). That sets HasBeenRead, whose events fire before
        /// IsVisible's notifications go out.
        /// </summary>
        protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (refOldValue)
            {
                HasBeenRead = true;
            }
        }
        /// <summary>
        /// Both flags start false until they are set or restored from saved settings.
        /// </summary>
        public HelpSettings()
        {
        }
    }
}
