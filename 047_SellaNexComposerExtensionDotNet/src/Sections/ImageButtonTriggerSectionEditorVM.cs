/*
 * Exposes the text, released-image and pressed-image editors of an image button section as
 * bindable properties taken from the section's PropertiesView. UpdateEditors runs the base refresh
 * and then assigns each editor through its setter. Each setter compares the new value with the
 * stored field and ignores a repeat. On a real change it stores the value, calls a virtual Handle
 * hook, raises NotifyPropertyChanged and then fires a typed event carrying both values. The
 * quick-access image button view model derives from this class without changes.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// Shares no members with ButtonTriggerSectionEditorVM; its TextEditor members are declared
    /// again here, and both classes derive from PropertiesSectionEditorVM.
    /// </summary>
    public class ImageButtonTriggerSectionEditorVM : PropertiesSectionEditorVM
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

                // Assigning the stored value again, null over null included, returns without side
                // effects.
                if (m_refTextEditor != value)
                {
                    m_refTextEditor = value;

                    // Overrides of this hook see m_refTextEditor already updated and run before
                    // bound views or event subscribers react.
                    HandleTextEditorChanged(refOldValue, m_refTextEditor);
                    NotifyPropertyChanged("TextEditor");
                    // Last step of the change sequence; subscribers get the old and new editors,
                    // and either may be null.
                    RaiseTextEditorChanged(refOldValue, m_refTextEditor);
                }
            }
        }

        /// <summary>
        /// Called when TextEditor changed.
        /// </summary>
        protected void RaiseTextEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // Skips the call when nobody has subscribed, which would otherwise throw
            // NullReferenceException.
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

        #region ReleasedImageEditor
        /// <summary>
        /// ReleasedImageEditor changed notification
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ReleasedImageEditorChanged;

        /// <summary>
        /// The ReleasedImageEditor property's current value.
        /// </summary>
        protected NamedValueViewVM m_refReleasedImageEditor;

        /// <summary>
        /// Gets or sets the ReleasedImageEditor property's value.
        /// </summary>
        public NamedValueViewVM ReleasedImageEditor
        {
            get { return m_refReleasedImageEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refReleasedImageEditor;

                // An unchanged released-image editor triggers no hook, notification or event.
                if (m_refReleasedImageEditor != value)
                {
                    m_refReleasedImageEditor = value;

                    // The order hook, then property notification, then typed event holds in all
                    // three setters of this class.
                    HandleReleasedImageEditorChanged(refOldValue, m_refReleasedImageEditor);
                    NotifyPropertyChanged("ReleasedImageEditor");
                    RaiseReleasedImageEditorChanged(refOldValue, m_refReleasedImageEditor);
                }
            }
        }

        /// <summary>
        /// Called when ReleasedImageEditor changed.
        /// </summary>
        protected void RaiseReleasedImageEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (ReleasedImageEditorChanged != null)
                ReleasedImageEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Called when ReleasedImageEditor changes.
        /// </summary>
        protected virtual void HandleReleasedImageEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion ReleasedImageEditor

        #region PressedImageEditor
        /// <summary>
        /// PressedImageEditor changed notification
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> PressedImageEditorChanged;

        /// <summary>
        /// The PressedImageEditor property's current value.
        /// </summary>
        protected NamedValueViewVM m_refPressedImageEditor;

        /// <summary>
        /// Gets or sets the PressedImageEditor property's value.
        /// </summary>
        public NamedValueViewVM PressedImageEditor
        {
            get { return m_refPressedImageEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refPressedImageEditor;

                // Same equality guard as the other two editors, so a refresh that returns an
                // identical pressed-image editor stays silent.
                if (m_refPressedImageEditor != value)
                {
                    m_refPressedImageEditor = value;

                    HandlePressedImageEditorChanged(refOldValue, m_refPressedImageEditor);
                    NotifyPropertyChanged("PressedImageEditor");
                    RaisePressedImageEditorChanged(refOldValue, m_refPressedImageEditor);
                }
            }
        }

        /// <summary>
        /// Called when PressedImageEditor changed.
        /// </summary>
        protected void RaisePressedImageEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (PressedImageEditorChanged != null)
                PressedImageEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Called when PressedImageEditor changes.
        /// </summary>
        protected virtual void HandlePressedImageEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion PressedImageEditor

        #endregion Properties

        protected override void UpdateEditors()
        {
            // The base refresh runs first, before the lookups by key below.
            base.UpdateEditors();

            // With no PropertiesView, the editors are left as they were rather than set to null.
            if (PropertiesView != null)
            {
                // The setter decides whether anything is announced. For example, a lookup that
                // returns null when TextEditor is already null raises nothing.
                TextEditor = PropertiesView.GetPropertyEditor("Text", null);
                ReleasedImageEditor = PropertiesView.GetPropertyEditor("ReleasedImage", null);
                // Property names match their keys here, so each key must match the name
                // PropertiesView knows for that editor.
                PressedImageEditor = PropertiesView.GetPropertyEditor("PressedImage", null);
            }
        }
    }
}
