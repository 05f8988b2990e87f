/*
 * Base view-model for a design composite whose IsInitialized state follows the definition attached
 * to it. Name, IsInitialized and Definition share one setter pattern: compare, store, run a
 * virtual Handle hook, notify the property by name, then raise a typed event carrying the old and
 * new values. Assigning Definition detaches the previous definition by resetting IsInitialized,
 * unsubscribing and removing the "ADC_Def" reference. It then attaches the new one by adding that
 * reference, subscribing and copying its current IsInitialized. Dispose clears Definition through
 * the setter, so that detach path runs before the locator is dropped and base disposal happens.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Debug;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
    public abstract class AbstractDesignCompositeVM : IFWViewModel, IDebugReferencableInstance
    {
        /// <summary>
        /// Change this only through IsInitialized, so that the hook, notification and event all
        /// fire together.
        /// </summary>
        protected bool m_refIsInitialized = false;

        public bool IsInitialized
        {
            get
            {
                return m_refIsInitialized;
            }
            set
            {
                var refOldValue = m_refIsInitialized;
                // Assigning the value already held returns without any hook or event; for example,
                // setting true while already true does nothing.
                if (m_refIsInitialized != value)
                {
                    m_refIsInitialized = value;
                    // The hook runs before the name notification and the typed event, so subclass
                    // reactions finish before outside listeners see the change.
                    HandleIsInitializedChanged(refOldValue, m_refIsInitialized);
                    NotifyPropertyChanged("IsInitialized");
                    RaiseIsInitializedChanged(refOldValue, m_refIsInitialized);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsInitializedChanged;

        /// <summary>
        /// Raises the event with both values, and does nothing when there are no subscribers.
        /// </summary>
        protected void RaiseIsInitializedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsInitializedChanged != null)
            {
                IsInitializedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected string m_refName = @"";

        public string Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                var refOldValue = m_refName;
                // Strings compare by content, so assigning equal text raises nothing.
                if (m_refName != value)
                {
                    m_refName = value;
                    HandleNameChanged(refOldValue, m_refName);
                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> NameChanged;

        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected DesignCompositeDefinitionVM m_refDefinition = null;

        public DesignCompositeDefinitionVM Definition
        {
            get
            {
                return m_refDefinition;
            }
            // Only subclasses choose the definition; each change runs HandleDefinitionChanged,
            // which moves the subscription and the reference to the new definition.
            protected set
            {
                var refOldValue = m_refDefinition;
                if (m_refDefinition != value)
                {
                    m_refDefinition = value;
                    HandleDefinitionChanged(refOldValue, m_refDefinition);
                    NotifyPropertyChanged("Definition");
                    RaiseDefinitionChanged(refOldValue, m_refDefinition);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignCompositeDefinitionVM> DefinitionChanged;

        protected void RaiseDefinitionChanged(DesignCompositeDefinitionVM refOldValue, DesignCompositeDefinitionVM refNewValue)
        {
            if (DefinitionChanged != null)
            {
                DefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignCompositeDefinitionVM>(refOldValue, refNewValue));
            }
        }

        public IIFWServicesLocator ServicesLocator { get; protected set; }

        public IReferencableInstanceInfo ReferenceInfos { get; set; }

        #region AbstractDesignCompositeVM constructor and destructor

        /// <summary>
        /// Only the locator is stored; Definition stays null, and so IsInitialized stays false,
        /// until a subclass assigns a definition.
        /// </summary>
        public AbstractDesignCompositeVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }

        #endregion

        #region Property changed handlers

        /// <summary>
        /// Mirrors the attached definition's IsInitialized changes, and is subscribed only while
        /// that definition is attached.
        /// </summary>
        protected void OnDefinitionIsInitializedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            IsInitialized = args.NewValue;
        }

        protected virtual void HandleIsInitializedChanged(bool refOldValue, bool refNewValue)
        {

        }

        protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleDefinitionChanged(DesignCompositeDefinitionVM refOldValue, DesignCompositeDefinitionVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Resets before detaching, so listeners see false between definitions; if the new
                // definition is already initialized, the assignment further down turns it back to
                // true.
                IsInitialized = false;

                refOldValue.IsInitializedChanged -= OnDefinitionIsInitializedChanged;
                // The key must match the one passed to AddReference below, so that each attach and
                // detach pair balances.
                refOldValue.RemoveReference("ADC_Def");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("ADC_Def");

                refNewValue.IsInitializedChanged += OnDefinitionIsInitializedChanged;
                // Copies the current state, because the subscription reports only later changes.
                IsInitialized = refNewValue.IsInitialized;
            }
        }

        #endregion

        /// <summary>
        /// Empty hook that subclasses override to reload their content.
        /// </summary>
        public virtual void Refresh()
        {
        }

        public override void Dispose()
        {
            // Goes through the setter, so the definition is unsubscribed and its reference is
            // released before base disposal.
            Definition = null;
            ServicesLocator = null;
            base.Dispose();
        }
    }
}
