/*
 * Exposes the property editors of an image toggle-button trigger section: one for "Text" and four
 * for the image of each released or pressed, checked or unchecked combination. UpdateEditors looks
 * each one up by property name in the inherited PropertiesView and assigns it through its
 * property. Only TextEditor has a change-handler hook and a typed event with old and new values.
 * The four image editors just raise the plain property-changed notification when their reference
 * changes.
 */
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    public class ImageToggleButtonTriggerSectionEditorVM : PropertiesSectionEditorVM
    {
        #region TextEditor : NamedValueViewVM

        /// <summary>
        /// The field is protected, so a subclass that writes it directly bypasses the handler, the
        /// notification and the event.
        /// </summary>
        protected NamedValueViewVM m_refTextEditor;
        public NamedValueViewVM TextEditor
        {
            get { return m_refTextEditor; }
            set
            {
                // The old value is captured before the field is overwritten, so the handler and
                // the event can both report it.
                NamedValueViewVM refOldValue = this.m_refTextEditor;
                // Reassigning the same editor instance is a no-op: no handler, no notification and
                // no event.
                if (this.m_refTextEditor != value)
                {
                    this.m_refTextEditor = value;
                    this.HandleTextEditorChanged(refOldValue, this.m_refTextEditor);
                    this.NotifyPropertyChanged("TextEditor");
                    RaiseTextEditorChanged(refOldValue, this.m_refTextEditor);
                }
            }
        }
        #endregion

        #region ReleasedUncheckedImageEditor : NamedValueViewVM

        protected NamedValueViewVM m_refReleasedUncheckedImageEditor;
        public NamedValueViewVM ReleasedUncheckedImageEditor
        {
            get { return m_refReleasedUncheckedImageEditor; }
            set
            {
                // The image editors have no hook or typed event; code that must react to a swap
                // has to watch the property-changed notification for that property's name.
                if (this.m_refReleasedUncheckedImageEditor != value)
                {
                    this.m_refReleasedUncheckedImageEditor = value;
                    this.NotifyPropertyChanged("ReleasedUncheckedImageEditor");
                }
            }
        }
        #endregion

        #region ReleasedCheckedImageEditor : NamedValueViewVM

        protected NamedValueViewVM m_refReleasedCheckedImageEditor;
        public NamedValueViewVM ReleasedCheckedImageEditor
        {
            get { return m_refReleasedCheckedImageEditor; }
            set
            {
                if (this.m_refReleasedCheckedImageEditor != value)
                {
                    this.m_refReleasedCheckedImageEditor = value;
                    this.NotifyPropertyChanged("ReleasedCheckedImageEditor");
                }
            }
        }
        #endregion

        #region PressedUncheckedImageEditor : NamedValueViewVM

        protected NamedValueViewVM m_refPressedUncheckedImageEditor;
        public NamedValueViewVM PressedUncheckedImageEditor
        {
            get { return m_refPressedUncheckedImageEditor; }
            set
            {
                if (this.m_refPressedUncheckedImageEditor != value)
                {
                    this.m_refPressedUncheckedImageEditor = value;
                    this.NotifyPropertyChanged("PressedUncheckedImageEditor");
                }
            }
        }
        #endregion

        #region PressedCheckedImageEditor : NamedValueViewVM

        protected NamedValueViewVM m_refPressedCheckedImageEditor;
        public NamedValueViewVM PressedCheckedImageEditor
        {
            get { return m_refPressedCheckedImageEditor; }
            set
            {
                if (this.m_refPressedCheckedImageEditor != value)
                {
                    this.m_refPressedCheckedImageEditor = value;
                    this.NotifyPropertyChanged("PressedCheckedImageEditor");
                }
            }
        }
        #endregion

        public ImageToggleButtonTriggerSectionEditorVM()
        {

        }

        /// <summary>
        /// As an override, it refreshes the base editors first. If PropertiesView is null, all five
        /// editors keep their earlier values.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            if (PropertiesView != null)
            {
                // Each lookup uses an exact property-name string; the four image names match the
                // editor property names without the "Editor" suffix.
                TextEditor = PropertiesView.GetPropertyEditor("Text");
                ReleasedUncheckedImageEditor = PropertiesView.GetPropertyEditor("ReleasedUncheckedImage");
                ReleasedCheckedImageEditor = PropertiesView.GetPropertyEditor("ReleasedCheckedImage");
                PressedUncheckedImageEditor = PropertiesView.GetPropertyEditor("PressedUncheckedImage");
                PressedCheckedImageEditor = PropertiesView.GetPropertyEditor("PressedCheckedImage");
            }
        }


        #region Events
        #region TextEditorChanged

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> TextEditorChanged;
        /// <summary>
        /// Invokes subscribers only if any are attached, passing this section as sender and the
        /// previous and new text editors in the args.
        /// </summary>
        protected void RaiseTextEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (this.TextEditorChanged != null)
            {
                this.TextEditorChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Empty by default; it runs after the field is stored but before the property-changed
        /// notification and the TextEditorChanged event.
        /// </summary>
        protected virtual void HandleTextEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {

        }
        #endregion
        #endregion
    }
}
