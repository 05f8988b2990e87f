/*
 * Holds up to four property-section editors (general, main, secondary and quick access) as one
 * view model and keeps them in step. On a real change, each section setter first runs a virtual
 * handler that disposes the replaced editor and gives the new one the current ViewType. It then
 * raises PropertyChanged, and finally a typed event carrying the old and new values. Setting
 * ViewType pushes the new value down to every non-null section in the same handler, notify, event
 * order. Initialize forwards its arguments to each non-null section, and Dispose clears all four
 * slots so that the handlers dispose the editors.
 */
namespace SellaNex.Composer.Common
{
    using Interfaces.Editors;
    using Interfaces.Providers;
    using Extensibility;
    using MVVM.ViewModel;

    /// <summary>
    /// Description object of a generic section. It handles following fields:
    /// - GeneralProperties
    /// - MainProperties
    /// - SecondaryProperties
    /// - QuickAccessProperties
    /// </summary>
    public class PropertiesSectionDescription : IFWViewModel
    {
        #region Properties and Indexers

        /// <summary>protected field of <see cref="ViewType"/>.</summary>
        protected NamedValueViewTypes m_refViewType;

        /// <summary>
        /// View type of description
        /// </summary>
        public NamedValueViewTypes ViewType
        {
            get { return m_refViewType; }
            set
            {
                // The previous value is captured before the field is overwritten, so the handler
                // and the typed event can both receive the old view type.
                NamedValueViewTypes refOldViewType = m_refViewType;
                if (m_refViewType != value)
                {
                    m_refViewType = value;
                    // The handler runs before any notification, so listeners of PropertyChanged or
                    // ViewTypeChanged find every section editor already switched to the new view
                    // type.
                    this.HandleViewTypeChanged(refOldViewType, m_refViewType);
                    this.NotifyPropertyChanged("ViewType");
                    this.RaiseViewTypeChanged(refOldViewType, m_refViewType);
                }
            }
        }

        /// <summary>
        /// Raised last in the setter, after the field is stored and the handler has run, with the
        /// old value first and the new value second.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewTypes> ViewTypeChanged;
        protected void RaiseViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            // With no subscribers the event field is null and nothing is raised.
            if (this.ViewTypeChanged != null)
                this.ViewTypeChanged.Invoke(this, new IFWPropertyChangedEventArgs<NamedValueViewTypes>(refOldValue, refNewValue));
        }

        /// <summary>protected field of <see cref="GeneralProperties"/>.</summary>
        protected IPropertiesSectionEditor m_refGeneralProperties;

        /// <summary>
        /// Get or Set the General Properties Description.
        /// </summary>
        public IPropertiesSectionEditor GeneralProperties
        {
            get { return m_refGeneralProperties; }
            set
            {
                // Captured before assignment so the handler can dispose the replaced editor.
                IPropertiesSectionEditor refOldValue = m_refGeneralProperties;
                // Assigning the editor already held does nothing: no dispose, no notification and
                // no event.
                if (m_refGeneralProperties != value)
                {
                    m_refGeneralProperties = value;
                    // The replaced editor is disposed inside this handler, so a caller should not
                    // keep using an editor after taking it out of this section.
                    this.HandleGeneralPropertiesChanged(refOldValue, m_refGeneralProperties);
                    this.NotifyPropertyChanged("GeneralProperties");
                    this.RaiseGeneralPropertiesChanged(refOldValue, m_refGeneralProperties);
                }
            }
        }

        /// <summary>
        /// Subscribers receive the editor that was removed, which has already been disposed by the
        /// time the event fires.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IPropertiesSectionEditor> GeneralPropertiesChanged;
        protected void RaiseGeneralPropertiesChanged(IPropertiesSectionEditor refOldValue, IPropertiesSectionEditor refNewValue)
        {
            if (this.GeneralPropertiesChanged != null)
                this.GeneralPropertiesChanged.Invoke(this, new IFWPropertyChangedEventArgs<IPropertiesSectionEditor>(refOldValue, refNewValue));
        }

        /// <summary>protected field of <see cref="MainProperties"/>.</summary>
        protected IPropertiesSectionEditor m_refMainProperties;

        /// <summary>
        /// Get or Set the Main Properties Description.
        /// </summary>
        public IPropertiesSectionEditor MainProperties
        {
            get { return m_refMainProperties; }
            set
            {
                IPropertiesSectionEditor refOldValue = m_refMainProperties;
                if(m_refMainProperties != value)
                {
                    m_refMainProperties = value;
                    // Same order as the general section: dispose the old editor and align the new
                    // one's view type, then notify, then raise MainPropertiesChanged.
                    this.HandleMainPropertiesChanged(refOldValue, m_refMainProperties);
                    this.NotifyPropertyChanged("MainProperties");
                    this.RaiseMainPropertiesChanged(refOldValue, m_refMainProperties);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IPropertiesSectionEditor> MainPropertiesChanged;
        protected void RaiseMainPropertiesChanged(IPropertiesSectionEditor refOldValue, IPropertiesSectionEditor refNewValue)
        {
            if (this.MainPropertiesChanged != null)
                this.MainPropertiesChanged.Invoke(this, new IFWPropertyChangedEventArgs<IPropertiesSectionEditor>(refOldValue, refNewValue));
        }

        /// <summary>protected field of <see cref="SecondaryProperties"/>.</summary>
        protected IPropertiesSectionEditor m_refSecondaryProperties;

        /// <summary>
        /// Get or Set the Secondary Properties Description.
        /// </summary>
        public IPropertiesSectionEditor SecondaryProperties
        {
            get { return m_refSecondaryProperties; }
            set
            {
                IPropertiesSectionEditor refOldValue = m_refSecondaryProperties;
                if (m_refSecondaryProperties != value)
                {
                    m_refSecondaryProperties = value;
                    // The secondary section follows the same dispose-then-align step before
                    // listeners are told.
                    this.HandleSecondaryPropertiesChanged(refOldValue, m_refSecondaryProperties);
                    this.NotifyPropertyChanged("SecondaryProperties");
                    this.RaiseSecondaryPropertiesChanged(refOldValue, m_refSecondaryProperties);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IPropertiesSectionEditor> SecondaryPropertiesChanged;
        protected void RaiseSecondaryPropertiesChanged(IPropertiesSectionEditor refOldValue, IPropertiesSectionEditor refNewValue)
        {
            if (this.SecondaryPropertiesChanged != null)
                this.SecondaryPropertiesChanged.Invoke(this, new IFWPropertyChangedEventArgs<IPropertiesSectionEditor>(refOldValue, refNewValue));
        }

        /// <summary>protected field of <see cref="QuickAccessProperties"/>.</summary>
        protected IPropertiesSectionEditor m_refQuickAccessProperties;

        /// <summary>
        /// Get or Set the Quick Access Properties Description.
        /// </summary>
        public IPropertiesSectionEditor QuickAccessProperties
        {
            get { return m_refQuickAccessProperties; }
            set
            {
                IPropertiesSectionEditor refOldValue = m_refQuickAccessProperties;
                // Unlike the other three sections, this one asks a virtual check instead of
                // comparing directly, so a derived class can refuse a change; when it refuses, the
                // field, the old editor and all listeners are left untouched.
                if (this.ValidateQuickAccessPropertiesChange(refOldValue, value))
                {
                    m_refQuickAccessProperties = value;
                    this.HandleQuickAccessPropertiesChanged(refOldValue, m_refQuickAccessProperties);
                    this.NotifyPropertyChanged("QuickAccessProperties");
                    this.RaiseQuickAccessPropertiesChanged(refOldValue, m_refQuickAccessProperties);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IPropertiesSectionEditor> QuickAccessPropertiesChanged;
        protected void RaiseQuickAccessPropertiesChanged(IPropertiesSectionEditor refOldValue, IPropertiesSectionEditor refNewValue)
        {
            if (QuickAccessPropertiesChanged != null)
                QuickAccessPropertiesChanged.Invoke(this, new IFWPropertyChangedEventArgs<IPropertiesSectionEditor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validation to be performed if something impacts the QuickAccessProperties description.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">value after the change request.</param>
        /// <returns><code>true</code> if method authorize the change. Otherwise, must return <code>false</code>.</returns>
        protected virtual bool ValidateQuickAccessPropertiesChange(IPropertiesSectionEditor refOldValue, IPropertiesSectionEditor refRequestedValue)
        {
            // By default only an identical value is refused. For example, old null and requested
            // null returns false and nothing happens, while old A and requested B returns true and
            // A gets disposed.
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Each assignment goes through its setter, so every non-null editor receives the current
        /// ViewType. Because all old values are still null, nothing is disposed.
        /// </summary>
        public PropertiesSectionDescription(IPropertiesSectionEditor refGeneralProperties, IPropertiesSectionEditor refMainProperties, IPropertiesSectionEditor refSecondaryProperties, IPropertiesSectionEditor refQuickAccessProperties)
        {
            this.GeneralProperties = refGeneralProperties;
            this.MainProperties = refMainProperties;
            this.SecondaryProperties = refSecondaryProperties;
            // This call goes through ValidateQuickAccessPropertiesChange, so a derived override
            // already runs here, before the derived constructor body.
            this.QuickAccessProperties = refQuickAccessProperties;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Handle the change to the new view type.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            // Every section is null-checked, so a description with only some sections set still
            // passes the new view type to the ones that exist.
            if (this.GeneralProperties != null)
                this.GeneralProperties.ViewType = refNewValue;

            if (this.MainProperties != null)
                this.MainProperties.ViewType = refNewValue;

            if (this.SecondaryProperties != null)
                this.SecondaryProperties.ViewType = refNewValue;

            if (this.QuickAccessProperties != null)
                this.QuickAccessProperties.ViewType = refNewValue;
        }

        /// <summary>
        /// Handle the change to the new General Properties.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleGeneralPropertiesChanged(IPropertiesSectionEditor refOldValue, IPropertiesSectionEditor refNewValue)
        {
            // When this is reached from Dispose, refNewValue is null, so only the disposal of the
            // old editor takes place.
            if (refOldValue != null)
                refOldValue.Dispose();

            // The new editor adopts the description's ViewType, so a section keeps matching the
            // others whatever view type it was created with.
            if (refNewValue != null)
                refNewValue.ViewType = this.ViewType;
        }

        /// <summary>
        /// Handle the change to the new Main Properties.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleMainPropertiesChanged(IPropertiesSectionEditor refOldValue, IPropertiesSectionEditor refNewValue)
        {
            // The old main editor is disposed before the new one is configured; a null on either
            // side skips that half.
            if (refOldValue != null)
                refOldValue.Dispose();

            if (refNewValue != null)
                refNewValue.ViewType = this.ViewType;
        }

        /// <summary>
        /// Handle the change to the new Secondary Properties.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleSecondaryPropertiesChanged(IPropertiesSectionEditor refOldValue, IPropertiesSectionEditor refNewValue)
        {
            // Same handling as the other sections: a removed secondary editor is disposed and not
            // reused.
            if (refOldValue != null)
                refOldValue.Dispose();

            if (refNewValue != null)
                refNewValue.ViewType = this.ViewType;
        }

        /// <summary>
        /// Handle the change to the new Quick Access Properties.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleQuickAccessPropertiesChanged(IPropertiesSectionEditor refOldValue, IPropertiesSectionEditor refNewValue)
        {
            // This runs only when ValidateQuickAccessPropertiesChange allowed the change, so an
            // override that refuses also prevents this disposal.
            if (refOldValue != null)
                refOldValue.Dispose();

            if (refNewValue != null)
                refNewValue.ViewType = this.ViewType;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialize all the sections.
        /// </summary>
        /// <param name="refProvider">Provider of the description.</param>
        /// <param name="refPropertiesView">View Type contain all sections.</param>
        /// <param name="ePropertiesManagerType">Type of the Property.</param>
        public void Initialize(IPropertiesProvider refProvider, PropertiesViewVM refPropertiesView, PropertiesManagerTypes ePropertiesManagerType)
        {
            //Initialize all sections.
            if (this.GeneralProperties != null)
                this.GeneralProperties.Initialize(refProvider, refPropertiesView, ePropertiesManagerType);

            // Sections are initialized in the order general, main, secondary, quick access, each
            // with the same three arguments. Null sections are skipped, so an editor assigned
            // after this call is not initialized by it.
            if (this.MainProperties != null)
                this.MainProperties.Initialize(refProvider, refPropertiesView, ePropertiesManagerType);

            if (this.SecondaryProperties != null)
                this.SecondaryProperties.Initialize(refProvider, refPropertiesView, ePropertiesManagerType);

            if (this.QuickAccessProperties != null)
                this.QuickAccessProperties.Initialize(refProvider, refPropertiesView, ePropertiesManagerType);
        }

        /// <summary>
        /// Dispose all section's view.
        /// </summary>
        public void Dispose()
        {
            // Clearing through the setters makes each handler dispose its editor, and raises
            // PropertyChanged plus the typed event with a null new value. A second Dispose call
            // finds every slot already null, so the setters see no change and nothing is disposed
            // twice.
            this.GeneralProperties = null;
            this.MainProperties = null;
            this.SecondaryProperties = null;
            // Clearing this slot depends on ValidateQuickAccessPropertiesChange; an override that
            // rejects null would leave this editor in place and undisposed.
            this.QuickAccessProperties = null;
        }

        #endregion
    }
}
