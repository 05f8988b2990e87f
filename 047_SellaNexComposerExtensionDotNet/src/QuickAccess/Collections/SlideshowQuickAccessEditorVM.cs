/*
 * Exposes three property editors for a slideshow quick-access section: display duration,
 * transition duration and zoom type. UpdateEditors fetches them by property name from
 * PropertiesView after the base refresh. Each fetched editor is assigned through a setter that
 * checks the change, stores it, calls a virtual hook, sends a name-based notification and raises a
 * typed old/new event, in that order.
 */
namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Collections
{
    using SellaNex.Composer.Common;
    using SellaNex.MVVM.ViewModel;


    public class SlideshowQuickAccessEditorVM
        : PropertiesSectionEditorVM
    {
        /// <summary>
        /// Null until UpdateEditors runs with a non-null PropertiesView.
        /// </summary>
        protected NamedValueViewVM m_refDisplayDurationEditor;
        public NamedValueViewVM DisplayDurationEditor
        {
            get { return m_refDisplayDurationEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refDisplayDurationEditor;
                // A refused change leaves the field as it was and sends nothing.
                if (ValidateDisplayDurationEditorChange( refOldValue, value ))
                {
                    m_refDisplayDurationEditor = value;
                    // The override hook sees the new value already stored, before any binding or
                    // subscriber is told.
                    HandleDisplayDurationEditorChanged( refOldValue, m_refDisplayDurationEditor );
                    NotifyPropertyChanged( "DisplayDurationEditor" );
                    RaiseDisplayDurationEditorChanged(refOldValue, m_refDisplayDurationEditor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> DisplayDurationEditorChanged;
        protected void RaiseDisplayDurationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // Raised only when at least one handler is attached.
            if (DisplayDurationEditorChanged != null)
            {
                DisplayDurationEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateDisplayDurationEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // The default rejects a value equal to the current one under !=, so repeated refreshes
            // that return the same editor stay silent.
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleDisplayDurationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }
        protected NamedValueViewVM m_refTransitionDurationEditor;
        public NamedValueViewVM TransitionDurationEditor
        {
            get { return m_refTransitionDurationEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refTransitionDurationEditor;
                if (ValidateTransitionDurationEditorChange( refOldValue, value ))
                {
                    m_refTransitionDurationEditor = value;
                    // The hook runs before the notification, the same order used by the other two
                    // editors.
                    HandleTransitionDurationEditorChanged( refOldValue, m_refTransitionDurationEditor );
                    NotifyPropertyChanged( "TransitionDurationEditor" );
                    RaiseTransitionDurationEditorChanged(refOldValue, m_refTransitionDurationEditor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> TransitionDurationEditorChanged;
        protected void RaiseTransitionDurationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (TransitionDurationEditorChanged != null)
            {
                TransitionDurationEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateTransitionDurationEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // An override can return false to keep the current transition editor.
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleTransitionDurationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }
        protected NamedValueViewVM m_refZoomTypeEditor;
        public NamedValueViewVM ZoomTypeEditor
        {
            get { return m_refZoomTypeEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refZoomTypeEditor;
                // When ZoomTypeEditor is refused here, the ZoomTypeEditorChanged event is not
                // raised either.
                if (ValidateZoomTypeEditorChange( refOldValue, value ))
                {
                    m_refZoomTypeEditor = value;
                    HandleZoomTypeEditorChanged( refOldValue, m_refZoomTypeEditor );
                    NotifyPropertyChanged( "ZoomTypeEditor" );
                    RaiseZoomTypeEditorChanged(refOldValue, m_refZoomTypeEditor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ZoomTypeEditorChanged;
        protected void RaiseZoomTypeEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (ZoomTypeEditorChanged != null)
            {
                ZoomTypeEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateZoomTypeEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty by default; it is called with both the previous and the new editor.
        /// </summary>
        protected virtual void HandleZoomTypeEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }


        protected override void UpdateEditors()
        {
            // The base refresh always runs, even when PropertiesView turns out to be null.
            base.UpdateEditors();
            // With no PropertiesView, the three editors keep their previous values.
            if (PropertiesView != null)
            {
                // The property names looked up differ from the editor names: DisplayDurationEditor
                // reads "TotalDuration", TransitionDurationEditor reads "FadeDuration" and
                // ZoomTypeEditor reads "TransitionMode".
                DisplayDurationEditor = PropertiesView.GetPropertyEditor("TotalDuration", null);
                TransitionDurationEditor = PropertiesView.GetPropertyEditor("FadeDuration", null);
                // Editors are assigned one at a time, so each change notification goes out while
                // the editors later in this list still hold their old values.
                ZoomTypeEditor = PropertiesView.GetPropertyEditor("TransitionMode", null);
            }
        }
    }
}
