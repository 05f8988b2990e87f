/*
 * Exposes editors for a toggle-button trigger section's "Text", "BackgroundColor" and
 * "OutlineColor" properties, taken from the inherited PropertiesView whenever UpdateEditors runs.
 * On a real change, each editor property follows the same sequence. It remembers the old editor,
 * stores the new one and calls a virtual handler. It then raises the property-changed notification
 * and finally a typed event with the old and new values. The quick-access subclass calls this
 * UpdateEditors first and then adds its own lookups.
 */
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    public class ToggleButtonTriggerSectionEditorVM : PropertiesSectionEditorVM
    {
        #region TextEditor : NamedValueViewVM

        /// <summary>
        /// Protected backing field; writing it directly skips the handler, the notification and the
        /// event below.
        /// </summary>
        protected NamedValueViewVM m_refTextEditor;
        public NamedValueViewVM TextEditor
        {
            get { return m_refTextEditor; }
            set
            {
                NamedValueViewVM refOldValue = this.m_refTextEditor;
                // The != comparison alone decides whether anything happens; with no validation
                // hook here, a subclass cannot veto a swap of this editor.
                if (this.m_refTextEditor != value)
                {
                    this.m_refTextEditor = value;
                    // The handler sees the field already updated, before outside listeners are
                    // told.
                    this.HandleTextEditorChanged(refOldValue, this.m_refTextEditor);
                    this.NotifyPropertyChanged("TextEditor");
                    RaiseTextEditorChanged(refOldValue, this.m_refTextEditor);
                }
            }
        }
        #endregion

        #region BackgroundColorEditor : NamedValueViewVM

        protected NamedValueViewVM m_refBackgroundColorEditor;
        public NamedValueViewVM BackgroundColorEditor
        {
            get { return m_refBackgroundColorEditor; }
            set
            {
                NamedValueViewVM refOldValue = this.m_refBackgroundColorEditor;
                // Same sequence as TextEditor: a same-instance assignment is ignored, otherwise
                // handler, notification, then event.
                if (this.m_refBackgroundColorEditor != value)
                {
                    this.m_refBackgroundColorEditor = value;
                    this.HandleBackgroundColorEditorChanged(refOldValue, this.m_refBackgroundColorEditor);
                    this.NotifyPropertyChanged("BackgroundColorEditor");
                    RaiseBackgroundColorEditorChanged(refOldValue, this.m_refBackgroundColorEditor);
                }
            }
        }
        #endregion

        #region BorderColorEditor : NamedValueViewVM

        protected NamedValueViewVM m_refBorderColorEditor;
        public NamedValueViewVM BorderColorEditor
        {
            get { return m_refBorderColorEditor; }
            set
            {
                NamedValueViewVM refOldValue = this.m_refBorderColorEditor;
                if (this.m_refBorderColorEditor != value)
                {
                    this.m_refBorderColorEditor = value;
                    // The old reference is passed separately because the field already holds the
                    // new editor at this point.
                    this.HandleBorderColorEditorChanged(refOldValue, this.m_refBorderColorEditor);
                    this.NotifyPropertyChanged("BorderColorEditor");
                    RaiseBorderColorEditorChanged(refOldValue, this.m_refBorderColorEditor);
                }
            }
        }
        #endregion

        /// <summary>
        /// Empty constructor; unlike WebBrowserSectionEditorVM, it registers nothing here.
        /// </summary>
        public ToggleButtonTriggerSectionEditorVM()
        {

        }

        /// <summary>
        /// Refreshes the three editors after the base class has done its own update. With a null
        /// PropertiesView they are left as they were, not reset to null.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            if (PropertiesView != null) {
                TextEditor = PropertiesView.GetPropertyEditor("Text");
                BackgroundColorEditor = PropertiesView.GetPropertyEditor("BackgroundColor");
                // BorderColorEditor reads the property named "OutlineColor", so the editor name
                // and the property name differ.
                BorderColorEditor = PropertiesView.GetPropertyEditor("OutlineColor");
            }
        }


        #region Events
        #region TextEditorChanged

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> TextEditorChanged;
        /// <summary>
        /// Fires TextEditorChanged only when subscribed; the args carry the replaced editor, null
        /// on the first assignment, and its replacement.
        /// </summary>
        protected void RaiseTextEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (this.TextEditorChanged != null)
            {
                this.TextEditorChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Virtual no-op hook called by the TextEditor setter ahead of the notification and the
        /// event.
        /// </summary>
        protected virtual void HandleTextEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {

        }
        #endregion
        #region BackgroundColorEditorChanged

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> BackgroundColorEditorChanged;
        /// <summary>
        /// Called by the BackgroundColorEditor setter after the property-changed notification, with
        /// this section as sender.
        /// </summary>
        protected void RaiseBackgroundColorEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (this.BackgroundColorEditorChanged != null)
            {
                this.BackgroundColorEditorChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleBackgroundColorEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {

        }
        #endregion
        #region BorderColorEditorChanged

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<NamedValueViewVM> BorderColorEditorChanged;
        /// <summary>
        /// Called by the BorderColorEditor setter as its last step, after the handler and the
        /// notification.
        /// </summary>
        protected void RaiseBorderColorEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (this.BorderColorEditorChanged != null)
            {
                this.BorderColorEditorChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleBorderColorEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {

        }
        #endregion
        #endregion
    }
}
