/*
 * Exposes four property editors (latitude, longitude, zoom and display mode) as bindable
 * view-model properties for a quick-access section. UpdateEditors looks each editor up by property
 * name on PropertiesView and assigns it through its property setter. Each setter passes the
 * request through a virtual Validate check, stores the value, calls a virtual Handle hook, sends
 * the name-based property-change notification, and then raises a typed event that carries both the
 * old and the new editor.
 */
namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Collections
{
    using SellaNex.Composer.Common;
    using SellaNex.MVVM.ViewModel;


    public class MapQuickAccessEditorVM
        : PropertiesSectionEditorVM
    {
        /// <summary>
        /// Backing field for LatitudeEditor; it stays null until UpdateEditors assigns it while
        /// PropertiesView is non-null.
        /// </summary>
        protected NamedValueViewVM m_refLatitudeEditor;
        public NamedValueViewVM LatitudeEditor
        {
            get { return m_refLatitudeEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refLatitudeEditor;
                // When the Validate check refuses the value, the field is not changed and no hook,
                // notification or event runs.
                if (ValidateLatitudeEditorChange( refOldValue, value ))
                {
                    m_refLatitudeEditor = value;
                    // The hook runs before NotifyPropertyChanged, so an override sees the field
                    // already updated and can act before bindings or event subscribers hear of the
                    // change.
                    HandleLatitudeEditorChanged( refOldValue, m_refLatitudeEditor );
                    NotifyPropertyChanged( "LatitudeEditor" );
                    // The typed event comes last and carries the old editor as well, which the
                    // name-only notification does not.
                    RaiseLatitudeEditorChanged(refOldValue, m_refLatitudeEditor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> LatitudeEditorChanged;
        protected void RaiseLatitudeEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // With no subscribers the event is null and nothing is raised.
            if (LatitudeEditorChanged != null)
            {
                LatitudeEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateLatitudeEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // The default accepts only a value for which != against the current one holds, so
            // assigning the same editor again is a no-op; for example, if UpdateEditors returns
            // editor A twice, the second assignment fires nothing.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty by default; an override may react to the swap, for example by unhooking the old
        /// editor, with both references supplied.
        /// </summary>
        protected virtual void HandleLatitudeEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }
        protected NamedValueViewVM m_refLongitudeEditor;
        public NamedValueViewVM LongitudeEditor
        {
            get { return m_refLongitudeEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refLongitudeEditor;
                if (ValidateLongitudeEditorChange( refOldValue, value ))
                {
                    m_refLongitudeEditor = value;
                    HandleLongitudeEditorChanged( refOldValue, m_refLongitudeEditor );
                    NotifyPropertyChanged( "LongitudeEditor" );
                    RaiseLongitudeEditorChanged(refOldValue, m_refLongitudeEditor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> LongitudeEditorChanged;
        protected void RaiseLongitudeEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (LongitudeEditorChanged != null)
            {
                LongitudeEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Same rule as the latitude check: a value equal to the current editor under != is
        /// rejected.
        /// </summary>
        protected virtual bool ValidateLongitudeEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleLongitudeEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }
        protected NamedValueViewVM m_refZoomEditor;
        public NamedValueViewVM ZoomEditor
        {
            get { return m_refZoomEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refZoomEditor;
                if (ValidateZoomEditorChange( refOldValue, value ))
                {
                    m_refZoomEditor = value;
                    HandleZoomEditorChanged( refOldValue, m_refZoomEditor );
                    NotifyPropertyChanged( "ZoomEditor" );
                    RaiseZoomEditorChanged(refOldValue, m_refZoomEditor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ZoomEditorChanged;
        protected void RaiseZoomEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (ZoomEditorChanged != null)
            {
                ZoomEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Rejecting a value here also suppresses the ZoomEditor notification and the
        /// ZoomEditorChanged event.
        /// </summary>
        protected virtual bool ValidateZoomEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleZoomEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }
        protected NamedValueViewVM m_refDisplayModeEditor;
        public NamedValueViewVM DisplayModeEditor
        {
            get { return m_refDisplayModeEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refDisplayModeEditor;
                if (ValidateDisplayModeEditorChange( refOldValue, value ))
                {
                    m_refDisplayModeEditor = value;
                    HandleDisplayModeEditorChanged( refOldValue, m_refDisplayModeEditor );
                    NotifyPropertyChanged( "DisplayModeEditor" );
                    RaiseDisplayModeEditorChanged(refOldValue, m_refDisplayModeEditor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> DisplayModeEditorChanged;
        protected void RaiseDisplayModeEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (DisplayModeEditorChanged != null)
            {
                DisplayModeEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// An override may return false to keep the current display-mode editor even when a
        /// different one is requested.
        /// </summary>
        protected virtual bool ValidateDisplayModeEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleDisplayModeEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }


        protected override void UpdateEditors()
        {
            // The base refresh runs first; this override then looks up its four editors on
            // PropertiesView.
            base.UpdateEditors();
            // If PropertiesView is null, all four editors keep their previous values.
            if (PropertiesView != null)
            {
                // Each result goes through the setter, so only editors that differ from the
                // current ones raise notifications; for example, if Latitude now yields B where A
                // was stored, the hook, the "LatitudeEditor" notification and the event run with
                // old A and new B.
                LatitudeEditor = PropertiesView.GetPropertyEditor("Latitude", null);
                LongitudeEditor = PropertiesView.GetPropertyEditor("Longitude", null);
                ZoomEditor = PropertiesView.GetPropertyEditor("Zoom", null);
                DisplayModeEditor = PropertiesView.GetPropertyEditor("DisplayMode", null);
            }
        }
    }
}
