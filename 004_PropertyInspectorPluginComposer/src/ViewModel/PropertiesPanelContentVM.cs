using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Extensibility;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace PropertyInspector.Plugin.Composer.ViewModel
{
    /// <summary>
    /// Basic functionality around the display of a <see cref="IPropertiesProvider"/> 
    /// and an <see cref="PropertiesManagerVM"/> in this IFWUserControl.
    /// </summary>
    public abstract class PropertiesPanelContentVM : IFWTreeViewModel
    {
        #region Properties

        public IIFWServicesLocator ServicesLocator
        {
            // The locator may be null, both before it is assigned and after Dispose.
            get { return m_refServicesLocator; }
            set
            {
                // This is a reference comparison, so assigning the same locator raises no
                // notification.
                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;
                    NotifyPropertyChanged("ServicesLocator");
                }
            }
        }

        /// <summary>
        /// Gets or sets the underlying <see cref="IPropertiesProvider"/> 
        /// to display in this <see cref="PropertiesPanel"/>.
        /// <para/>
        /// 
        /// Note that this setter causes a sequential execution of:
        /// <list type="bullet">
        /// <item>Disposing, unregistering and setting <see cref="PropertiesManager"/> to <code>null</code> if necessary.</item>
        /// <item>Registering and setting a new <see cref="PropertiesManager"/> based on the new value</item>
        /// <item><see cref="IIFWModel.NotifyPropertyChanged">Notyfing</see> the <c>PropertiesProvider</c> property</item>
        /// <item>Raising the <see cref="PropertiesProviderChanged"/> event</item>
        /// </list>
        /// </summary>
        public IPropertiesProvider PropertiesProvider
        {
            get { return m_refPropertiesProvider; }
            set
            {
                // The old provider is captured before the field is overwritten, so the handler and
                // the event both receive it.
                IPropertiesProvider refOldPropertiesProvider = m_refPropertiesProvider;
                if (m_refPropertiesProvider != value)
                {
                    // The field is assigned before the handler runs, so CreatePropertiesManager
                    // reads the new provider through m_refPropertiesProvider rather than the old
                    // one.
                    m_refPropertiesProvider = value;
                    // The manager is rebuilt before any notification, so PropertiesProvider
                    // listeners already find the matching PropertiesManager. A manager change
                    // therefore raises its own notifications first, nested inside this setter.
                    HandlePropertiesProviderChanged(refOldPropertiesProvider, m_refPropertiesProvider);
                    NotifyPropertyChanged("PropertiesProvider");
                    RaisePropertiesProviderChanged(refOldPropertiesProvider, m_refPropertiesProvider);
                }
            }
        }

        /// <summary>
        /// Raised upon a change in the value of <see cref="PropertiesProvider"/>.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IPropertiesProvider> PropertiesProviderChanged;

        protected void RaisePropertiesProviderChanged(IPropertiesProvider refOldValue, IPropertiesProvider refNewValue)
        {
            // With no subscribers, the event is null and nothing is raised.
            if (PropertiesProviderChanged != null)
                PropertiesProviderChanged(this, new IFWPropertyChangedEventArgs<IPropertiesProvider>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Gets or sets the <see cref="PropertiesManager"/> which is backing this UIManager.
        /// <para/>
        /// 
        /// Note that this setter causes a sequential execution of:
        /// <list type="bullet">
        /// <item>Disposing and unregistering the old value, if necessary</item>
        /// <item><see cref="IIFWModel.NotifyPropertyChanged">Notyfing</see> the <c>PropertiesManager</c> property</item>
        /// <item>Raising the <see cref="PropertiesManagerChanged"/> event</item>
        /// </list>
        /// </summary>
        public PropertiesManagerVM PropertiesManager
        {
            get { return m_refPropertiesManager; }
            set
            {
                PropertiesManagerVM refOldValue = m_refPropertiesManager;
                // Validation replaces a plain inequality check, so derived classes can reject
                // values. The default rejects the same reference, which keeps an unchanged manager
                // from being disposed by the handler.
                if (ValidatePropertiesManagerChange(refOldValue, value))
                {
                    m_refPropertiesManager = value;
                    // The old manager is disposed here, before notification, so
                    // PropertiesManagerChanged subscribers receive an already disposed object as
                    // the old value.
                    HandlePropertiesManagerChanged(refOldValue, m_refPropertiesManager);
                    NotifyPropertyChanged("PropertiesManager");
                    RaisePropertiesManagerChanged(refOldValue, m_refPropertiesManager);
                }
            }
        }

        /// <summary>
        /// Raised upon a change in the value of <see cref="PropertiesManager"/>.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertiesManagerVM> PropertiesManagerChanged;

        protected void RaisePropertiesManagerChanged(PropertiesManagerVM refOldValue, PropertiesManagerVM refNewValue)
        {
            // With no subscribers, the event is null and nothing is raised.
            if (PropertiesManagerChanged != null)
                PropertiesManagerChanged(this, new IFWPropertyChangedEventArgs<PropertiesManagerVM>(refOldValue, refNewValue));
        }

        #endregion

        #region Fields

        /// <summary>
        /// See property <see cref="ServicesLocator"/> for details.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// See property <see cref="PropertiesProvider"/> for details.
        /// This member may be <code>null</code>.
        /// </summary>
        protected IPropertiesProvider m_refPropertiesProvider;

        /// <summary>
        /// See property <see cref="PropertiesManager"/> for details.
        /// This member may be <code>null</code>, for example if no <see cref="PropertiesProvider"/> is set.
        /// </summary>
        protected PropertiesManagerVM m_refPropertiesManager;

        #endregion

        /// <summary>
        /// Called to create a properties manager for the current properties provider.
        /// </summary>
        /// <returns>The new properties manager</returns>
        protected abstract PropertiesManagerVM CreatePropertiesManager();

        /// <summary>
        /// Invoked to check if a change of the underlying <see cref="PropertiesManager"/> complies to the
        /// needs of this UserControl or class.
        /// </summary>
        /// <remarks>
        /// This method is called within the setter of the <see cref="PropertiesManager"/> property
        /// and can be used to disallow invalid values. By default it accepts every
        /// properties manager that differs from the current one.
        /// </remarks>
        /// <param name="refOldValue">The old value of the associated <see cref="PropertiesManager"/> property.</param>
        /// <param name="refRequestedValue">The requested new value of the associated <see cref="PropertiesManager"/> property.</param>
        /// <returns><code>True</code> if the provided <see cref="PropertiesManager"/> may be assinged to the <see cref="PropertiesManager"/> property.</returns>
        protected virtual bool ValidatePropertiesManagerChange(PropertiesManagerVM refOldValue, PropertiesManagerVM refRequestedValue)
        {
            // This is a reference comparison, so an overloaded equality on PropertiesManagerVM has
            // no effect. Null to null counts as no change.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        #region Constructors

        public PropertiesPanelContentVM(IIFWServicesLocator refServicesLocator)
        {
            // The setter is used, so a property change notification is raised during construction.
            // For a null locator nothing is raised, because the field already holds null.
            ServicesLocator = refServicesLocator;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Procedure required to handle a change in the underlying <see cref="IPropertiesProvider"/>
        /// serving as the data source of this <see cref="PropertiesPanel"/>.
        /// </summary>
        /// <param name="refOldValue">The former <see cref="PropertiesProvider"/>. This value may be <code>null</code>.</param>
        /// <param name="refNewValue">The new <see cref="PropertiesProvider"/>. This value may be <code>null</code>.</param>
        protected virtual void HandlePropertiesProviderChanged(IPropertiesProvider refOldValue, IPropertiesProvider refNewValue)
        {
            // Unregister from the former handler if possible.
            if (refOldValue != null)
            {
                // Forget the current UIManager.
                PropertiesManager = null;
                // Remove our reference from the former properties provider.
                refOldValue.RemoveReference("IsS_PP");
            }

            // Register to the new properties provider source if possible.
            if (refNewValue != null)
            {
                refNewValue.AddReference("IsS_PP");
                // Create the new UIManager.
                PropertiesManager = CreatePropertiesManager();
            }
        }

        /// <summary>
        /// Procedure required to handle a change in the underlying <see cref="PropertiesManagerVM"/>
        /// handling the data source of this <see cref="PropertiesPanel"/>.
        /// </summary>
        /// <param name="refOldValue">The former <see cref="PropertiesManager"/>. This value may be <code>null</code>.</param>
        /// <param name="refNewValue">The new <see cref="PropertiesManager"/>. This value may be <code>null</code>.</param>
        protected virtual void HandlePropertiesManagerChanged(PropertiesManagerVM refOldValue, PropertiesManagerVM refNewValue)
        {
            // Unregister from the former UI Manager.
            if (refOldValue != null)
            {
                refOldValue.Dispose();
            }
        }

        /// <summary>
        /// Forgets all references we have made by external objects so we can destroyed appropriatly.
        /// </summary>
        public override void Dispose()
        {
            // Clearing the manager first disposes it while the provider is still set. When the
            // provider is cleared next, its handler sets the manager to null again, and the
            // default validation skips that null-to-null change.
            PropertiesManager = null;
            // Assigning null removes the "IsS_PP" reference from the current provider. When the
            // provider is already null, nothing is released and no events are raised.
            PropertiesProvider = null;
            // The locator is cleared after the manager and provider, so it is still set while
            // their release runs.
            ServicesLocator = null;
            // The base cleanup runs last, after this class has raised its final change
            // notifications.
            base.Dispose();
        }

        #endregion
    }
}
