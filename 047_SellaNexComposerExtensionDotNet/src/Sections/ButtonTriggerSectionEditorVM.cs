/*
 * Exposes three property editors of a button section (text, background color and border color) as
 * bindable properties filled from the section's PropertiesView. UpdateEditors first runs the base
 * refresh, then looks up each editor by key and assigns it through its setter. Each setter runs
 * the same sequence: compare with the stored field, store the new value, call the virtual Handle
 * hook, raise NotifyPropertyChanged, and finally fire the typed changed event with the old and new
 * values. A subclass can add editors by overriding UpdateEditors and calling this version first.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// PropertiesView and NotifyPropertyChanged come from PropertiesSectionEditorVM; each of the
    /// three editor regions below keeps its own field, event and hook.
    /// </summary>
    public class ButtonTriggerSectionEditorVM : PropertiesSectionEditorVM
    {
        #region Properties

        #region TextEditor
        /// <summary>
        /// TextEditor changed notification
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> TextEditorChanged;

        /// <summary>
        /// The TextEditor property's current value.
        /// </summary>
        protected NamedValueViewVM m_refTextEditor;

        /// <summary>
        /// Gets or sets the TextEditor property's value.
        /// </summary>
        public NamedValueViewVM TextEditor
        {
            get { return m_refTextEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refTextEditor;

                // If the value compares equal under != to the stored one, including null replacing
                // null, nothing happens: no hook call, no notification and no event, so a refresh
                // that yields the same editor stays silent.
                if (m_refTextEditor != value)
                {
                    m_refTextEditor = value;

                    // The hook runs after the field is written, so an override that reads
                    // TextEditor already sees the new value, and it runs before any binding or
                    // event listener is told.
                    HandleTextEditorChanged(refOldValue, m_refTextEditor);
                    NotifyPropertyChanged("TextEditor");
                    // The typed event fires last, after the binding notification, and carries the
                    // previous and the new editor, either of which may be null.
                    RaiseTextEditorChanged(refOldValue, m_refTextEditor);
                }
            }
        }

        /// <summary>
        /// Called when TextEditor changed.
        /// </summary>
        protected void RaiseTextEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // Invoking an event that has no subscribers would throw NullReferenceException, so the
            // call is skipped in that case.
            if (TextEditorChanged != null)
                TextEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Called when TextEditor changes.
        /// </summary>
        protected virtual void HandleTextEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion TextEditor

        #region BackgroundColorEditor
        /// <summary>
        /// BackgroundColorEditor changed notification
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> BackgroundColorEditorChanged;

        /// <summary>
        /// The BackgroundColorEditor property's current value.
        /// </summary>
        protected NamedValueViewVM m_refBackgroundColorEditor;

        /// <summary>
        /// Gets or sets the BackgroundColorEditor property's value.
        /// </summary>
        public NamedValueViewVM BackgroundColorEditor
        {
            get { return m_refBackgroundColorEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refBackgroundColorEditor;

                // Same guard as TextEditor: assigning the value already stored produces no hook
                // call, notification or event.
                if (m_refBackgroundColorEditor != value)
                {
                    m_refBackgroundColorEditor = value;

                    HandleBackgroundColorEditorChanged(refOldValue, m_refBackgroundColorEditor);
                    NotifyPropertyChanged("BackgroundColorEditor");
                    RaiseBackgroundColorEditorChanged(refOldValue, m_refBackgroundColorEditor);
                }
            }
        }

        /// <summary>
        /// Called when BackgroundColorEditor changed.
        /// </summary>
        protected void RaiseBackgroundColorEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (BackgroundColorEditorChanged != null)
                BackgroundColorEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Called when BackgroundColorEditor changes.
        /// </summary>
        protected virtual void HandleBackgroundColorEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion BackgroundColorEditor

        #region BorderColorEditor
        /// <summary>
        /// BorderColorEditor changed notification
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> BorderColorEditorChanged;

        /// <summary>
        /// The BorderColorEditor property's current value.
        /// </summary>
        protected NamedValueViewVM m_refBorderColorEditor;

        /// <summary>
        /// Gets or sets the BorderColorEditor property's value.
        /// </summary>
        public NamedValueViewVM BorderColorEditor
        {
            get { return m_refBorderColorEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refBorderColorEditor;

                // Only a different value passes, so repeated lookups that return the same border
                // editor change nothing.
                if (m_refBorderColorEditor != value)
                {
                    m_refBorderColorEditor = value;

                    HandleBorderColorEditorChanged(refOldValue, m_refBorderColorEditor);
                    NotifyPropertyChanged("BorderColorEditor");
                    RaiseBorderColorEditorChanged(refOldValue, m_refBorderColorEditor);
                }
            }
        }

        /// <summary>
        /// Called when BorderColorEditor changed.
        /// </summary>
        protected void RaiseBorderColorEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (BorderColorEditorChanged != null)
                BorderColorEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Called when BorderColorEditor changes.
        /// </summary>
        protected virtual void HandleBorderColorEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion BorderColorEditor

        #endregion Properties

        protected override void UpdateEditors()
        {
            // The base refresh runs before any lookup here; the quick-access subclass keeps this
            // order by calling this method before it adds its own Radius editor.
            base.UpdateEditors();

            // When PropertiesView is null the three editors keep their previous values and are not
            // cleared, so they may still refer to editors from an earlier view.
            if (PropertiesView != null)
            {
                // Each lookup goes through the setter. For example, if Text returns editor A on
                // the first refresh and A again on the next, only the first assignment notifies
                // and raises TextEditorChanged.
                TextEditor = PropertiesView.GetPropertyEditor("Text", null);
                BackgroundColorEditor = PropertiesView.GetPropertyEditor("BackgroundColor", null);
                // The BorderColorEditor property is filled from the key OutlineColor, not
                // BorderColor, so renaming either side changes which editor appears here.
                BorderColorEditor = PropertiesView.GetPropertyEditor("OutlineColor", null);
            }
        }
    }
}
