using System.Windows;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Services;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    /// <summary>
    /// This section editor holds one editor view model per text setting. Each editor property
    /// follows the same pattern: a backing field, a change event, a setter that skips equal values,
    /// a raise method, and an empty virtual hook that derived sections can override.
    /// </summary>
    public class SimpleTextSectionEditorVM : PropertiesSectionEditorVM, IIFWServicesClient
    {
        #region SECTION MODEL PROPERTIES

        #region TextEditor

        /// <summary>
        /// The backing field for the <see cref="TextEditor"/> property.
        /// </summary>
        protected NamedValueViewVM m_refTextEditor;

        /// <summary>
        /// An event that gets raised when the <see cref="TextEditor"/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> TextEditorChanged;

        /// <summary>
        /// Gets or sets the value of the property that this property object models.
        /// </summary>
        public NamedValueViewVM TextEditor
        {
            get { return m_refTextEditor; }
            set
            {
                // An assignment that compares equal to the current value returns early. Setting
                // the same editor twice therefore produces no hook call, no notification and no
                // event. Null is a valid value in both directions, so clearing the editor and
                // setting it from null are both reported.
                if (m_refTextEditor != value)
                {
                    NamedValueViewVM refOldValue = m_refTextEditor;
                    // The field is written before the hook runs, so an override that reads
                    // TextEditor already sees the new value. The old value is available only
                    // through the first argument.
                    m_refTextEditor = value;
                    // The order is fixed: the virtual hook first, then the binding notification,
                    // then the public event. Subclass state is updated before bound views or
                    // external listeners react to the change. Reordering these lines would let
                    // subscribers observe a half-updated section.
                    HandleTextEditorChanged(refOldValue, m_refTextEditor);
                    // The property name string must match the property's own name exactly, or
                    // bindings to TextEditor will not refresh.
                    NotifyPropertyChanged("TextEditor");
                    // The event carries both the old and the new editor, so a listener can detach
                    // from the old instance and attach to the new one.
                    RaiseTextEditorChanged(refOldValue, m_refTextEditor);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="TextEditorChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected void RaiseTextEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // With no subscribers the event field is null, and invoking it would throw. This check
            // makes raising the event a no-op when nobody listens.
            if (this.TextEditorChanged != null)
            {
                this.TextEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="TextEditor"/> property.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected virtual void HandleTextEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // This is intentionally empty: the base class does nothing on change. Overrides do not
            // need to call it.
            return;
        }

        #endregion TextEditor

        #region FontEditor

        /// <summary>
        /// The backing field for the <see cref="FontEditor"/> property.
        /// </summary>
        protected NamedValueViewVM m_refFontEditor;

        /// <summary>
        /// An event that gets raised when the <see cref="FontEditor"/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> FontEditorChanged;

        /// <summary>
        /// Gets or sets the value of the property that this property object models.
        /// </summary>
        public NamedValueViewVM FontEditor
        {
            get { return m_refFontEditor; }
            set
            {
                // This uses the same equality rule as TextEditor: reassigning the current font
                // editor is silently ignored.
                if (m_refFontEditor != value)
                {
                    NamedValueViewVM refOldValue = m_refFontEditor;
                    m_refFontEditor = value;
                    // The hook runs after the field update and before the notification, matching
                    // the order used for every editor property in this section.
                    HandleFontEditorChanged(refOldValue, m_refFontEditor);
                    // The notified name must stay identical to the property name for bindings to
                    // update.
                    NotifyPropertyChanged("FontEditor");
                    RaiseFontEditorChanged(refOldValue, m_refFontEditor);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="FontEditorChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected void RaiseFontEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // The null check guards against invoking the event when no handler is subscribed.
            if (this.FontEditorChanged != null)
            {
                this.FontEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="FontEditor"/> property.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected virtual void HandleFontEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            return;
        }

        #endregion FontEditor

        #region FontSizeEditor

        /// <summary>
        /// The backing field for the <see cref="FontSizeEditor"/> property.
        /// </summary>
        protected NamedValueViewVM m_refFontSizeEditor;

        /// <summary>
        /// An event that gets raised when the <see cref="FontSizeEditor"/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> FontSizeEditorChanged;

        /// <summary>
        /// Gets or sets the value of the property that this property object models.
        /// </summary>
        public NamedValueViewVM FontSizeEditor
        {
            get { return m_refFontSizeEditor; }
            set
            {
                // Reassigning the same font size editor is ignored, with no notification or event.
                if (m_refFontSizeEditor != value)
                {
                    NamedValueViewVM refOldValue = m_refFontSizeEditor;
                    m_refFontSizeEditor = value;
                    // The hook sees the new value in the field; the old one is passed as an
                    // argument.
                    HandleFontSizeEditorChanged(refOldValue, m_refFontSizeEditor);
                    // The notified name must stay identical to the property name for bindings to
                    // update.
                    NotifyPropertyChanged("FontSizeEditor");
                    RaiseFontSizeEditorChanged(refOldValue, m_refFontSizeEditor);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="FontSizeEditorChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected void RaiseFontSizeEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // The event is raised only when at least one handler is attached.
            if (this.FontSizeEditorChanged != null)
            {
                this.FontSizeEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="FontSizeEditor"/> property.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected virtual void HandleFontSizeEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            return;
        }

        #endregion FontSizeEditor

        #region FontColorEditor

        /// <summary>
        /// The backing field for the <see cref="FontColorEditor"/> property.
        /// </summary>
        protected NamedValueViewVM m_refFontColorEditor;

        /// <summary>
        /// An event that gets raised when the <see cref="FontColorEditor"/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> FontColorEditorChanged;

        /// <summary>
        /// Gets or sets the value of the property that this property object models.
        /// </summary>
        public NamedValueViewVM FontColorEditor
        {
            get { return m_refFontColorEditor; }
            set
            {
                // Reassigning the same colour editor is ignored, with no notification or event.
                if (m_refFontColorEditor != value)
                {
                    NamedValueViewVM refOldValue = m_refFontColorEditor;
                    m_refFontColorEditor = value;
                    // The hook runs before bound views and event listeners learn of the change.
                    HandleFontColorEditorChanged(refOldValue, m_refFontColorEditor);
                    // The notified name must stay identical to the property name for bindings to
                    // update.
                    NotifyPropertyChanged("FontColorEditor");
                    RaiseFontColorEditorChanged(refOldValue, m_refFontColorEditor);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="FontColorEditorChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected void RaiseFontColorEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // The event is raised only when at least one handler is attached.
            if (this.FontColorEditorChanged != null)
            {
                this.FontColorEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="FontColorEditor"/> property.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected virtual void HandleFontColorEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            return;
        }

        #endregion FontColorEditor

        #region BoldEditor

        /// <summary>
        /// The backing field for the <see cref="BoldEditor"/> property.
        /// </summary>
        protected NamedValueViewVM m_refBoldEditor;

        /// <summary>
        /// An event that gets raised when the <see cref="BoldEditor"/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> BoldEditorChanged;

        /// <summary>
        /// Gets or sets the value of the property that this property object models.
        /// </summary>
        public NamedValueViewVM BoldEditor
        {
            get { return m_refBoldEditor; }
            set
            {
                // Reassigning the same bold editor is ignored, with no notification or event.
                if (m_refBoldEditor != value)
                {
                    NamedValueViewVM refOldValue = m_refBoldEditor;
                    m_refBoldEditor = value;
                    // The hook runs before bound views and event listeners learn of the change.
                    HandleBoldEditorChanged(refOldValue, m_refBoldEditor);
                    // The notified name must stay identical to the property name for bindings to
                    // update.
                    NotifyPropertyChanged("BoldEditor");
                    RaiseBoldEditorChanged(refOldValue, m_refBoldEditor);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="BoldEditorChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected void RaiseBoldEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // The event is raised only when at least one handler is attached.
            if (this.BoldEditorChanged != null)
            {
                this.BoldEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="BoldEditor"/> property.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected virtual void HandleBoldEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            return;
        }

        #endregion BoldEditor

        #region ItalicEditor

        /// <summary>
        /// The backing field for the <see cref="ItalicEditor"/> property.
        /// </summary>
        protected NamedValueViewVM m_refItalicEditor;

        /// <summary>
        /// An event that gets raised when the <see cref="ItalicEditor"/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ItalicEditorChanged;

        /// <summary>
        /// Gets or sets the value of the property that this property object models.
        /// </summary>
        public NamedValueViewVM ItalicEditor
        {
            get { return m_refItalicEditor; }
            set
            {
                // Reassigning the same italic editor is ignored, with no notification or event.
                if (m_refItalicEditor != value)
                {
                    NamedValueViewVM refOldValue = m_refItalicEditor;
                    m_refItalicEditor = value;
                    // The hook runs before bound views and event listeners learn of the change.
                    HandleItalicEditorChanged(refOldValue, m_refItalicEditor);
                    // The notified name must stay identical to the property name for bindings to
                    // update.
                    NotifyPropertyChanged("ItalicEditor");
                    RaiseItalicEditorChanged(refOldValue, m_refItalicEditor);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="ItalicEditorChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected void RaiseItalicEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // The event is raised only when at least one handler is attached.
            if (this.ItalicEditorChanged != null)
            {
                this.ItalicEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="ItalicEditor"/> property.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected virtual void HandleItalicEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            return;
        }

        #endregion ItalicEditor

        #region UnderlineEditor

        /// <summary>
        /// The backing field for the <see cref="UnderlineEditor"/> property.
        /// </summary>
        protected NamedValueViewVM m_refUnderlineEditor;

        /// <summary>
        /// An event that gets raised when the <see cref="UnderlineEditor"/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> UnderlineEditorChanged;

        /// <summary>
        /// Gets or sets the value of the property that this property object models.
        /// </summary>
        public NamedValueViewVM UnderlineEditor
        {
            get { return m_refUnderlineEditor; }
            set
            {
                // Reassigning the same underline editor is ignored, with no notification or event.
                if (m_refUnderlineEditor != value)
                {
                    NamedValueViewVM refOldValue = m_refUnderlineEditor;
                    m_refUnderlineEditor = value;
                    // The hook runs before bound views and event listeners learn of the change.
                    HandleUnderlineEditorChanged(refOldValue, m_refUnderlineEditor);
                    // The notified name must stay identical to the property name for bindings to
                    // update.
                    NotifyPropertyChanged("UnderlineEditor");
                    RaiseUnderlineEditorChanged(refOldValue, m_refUnderlineEditor);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="UnderlineEditorChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected void RaiseUnderlineEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // The event is raised only when at least one handler is attached.
            if (this.UnderlineEditorChanged != null)
            {
                this.UnderlineEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="UnderlineEditor"/> property.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected virtual void HandleUnderlineEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            return;
        }

        #endregion UnderlineEditor

        #region HorizontalAlignmentEditor

        /// <summary>
        /// The backing field for the <see cref="HorizontalAlignmentEditor"/> property.
        /// </summary>
        protected NamedValueViewVM m_refHorizontalAlignmentEditor;

        /// <summary>
        /// An event that gets raised when the <see cref="HorizontalAlignmentEditor"/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> HorizontalAlignmentEditorChanged;

        /// <summary>
        /// Gets or sets the value of the property that this property object models.
        /// </summary>
        public NamedValueViewVM HorizontalAlignmentEditor
        {
            get { return m_refHorizontalAlignmentEditor; }
            set
            {
                // Reassigning the same horizontal alignment editor is ignored, with no
                // notification or event.
                if (m_refHorizontalAlignmentEditor != value)
                {
                    NamedValueViewVM refOldValue = m_refHorizontalAlignmentEditor;
                    m_refHorizontalAlignmentEditor = value;
                    // The hook runs before bound views and event listeners learn of the change.
                    HandleHorizontalAlignmentEditorChanged(refOldValue, m_refHorizontalAlignmentEditor);
                    // The notified name must stay identical to the property name for bindings to
                    // update.
                    NotifyPropertyChanged("HorizontalAlignmentEditor");
                    RaiseHorizontalAlignmentEditorChanged(refOldValue, m_refHorizontalAlignmentEditor);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="HorizontalAlignmentEditorChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected void RaiseHorizontalAlignmentEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // The event is raised only when at least one handler is attached.
            if (this.HorizontalAlignmentEditorChanged != null)
            {
                this.HorizontalAlignmentEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="HorizontalAlignmentEditor"/> property.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected virtual void HandleHorizontalAlignmentEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            return;
        }

        #endregion HorizontalAlignmentEditor

        #region VerticalAlignmentEditor

        /// <summary>
        /// The backing field for the <see cref="VerticalAlignmentEditor"/> property.
        /// </summary>
        protected NamedValueViewVM m_refVerticalAlignmentEditor;

        /// <summary>
        /// An event that gets raised when the <see cref="VerticalAlignmentEditor"/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> VerticalAlignmentEditorChanged;

        /// <summary>
        /// Gets or sets the value of the property that this property object models.
        /// </summary>
        public NamedValueViewVM VerticalAlignmentEditor
        {
            get { return m_refVerticalAlignmentEditor; }
            set
            {
                // Reassigning the same vertical alignment editor is ignored, with no notification
                // or event.
                if (m_refVerticalAlignmentEditor != value)
                {
                    NamedValueViewVM refOldValue = m_refVerticalAlignmentEditor;
                    m_refVerticalAlignmentEditor = value;
                    // The hook runs before bound views and event listeners learn of the change.
                    HandleVerticalAlignmentEditorChanged(refOldValue, m_refVerticalAlignmentEditor);
                    // The notified name must stay identical to the property name for bindings to
                    // update.
                    NotifyPropertyChanged("VerticalAlignmentEditor");
                    RaiseVerticalAlignmentEditorChanged(refOldValue, m_refVerticalAlignmentEditor);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="VerticalAlignmentEditorChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected void RaiseVerticalAlignmentEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // The event is raised only when at least one handler is attached.
            if (this.VerticalAlignmentEditorChanged != null)
            {
                this.VerticalAlignmentEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="VerticalAlignmentEditor"/> property.
        /// </summary>
        /// <param name="refOldValue">The property's old value.</param>
        /// <param name="refNewValue">The property's new value.</param>
        protected virtual void HandleVerticalAlignmentEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            return;
        }

        #endregion VerticalAlignmentEditor

        #endregion SECTION MODEL PROPERTIES

        #region IIFWServicesClient implementation

        /// <summary>
        /// Gets or sets the services locator instance used by this class.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        #endregion IIFWServicesClient implementation

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleTextSectionEditorVM" /> class.
        /// </summary>
        public SimpleTextSectionEditorVM()
        {
            // This registers the "Text" property under the "SimpleText" view name. UpdateEditors
            // later looks up its editor by the same "Text" name, so the two strings have to change
            // together.
            AddViewNameToRegister("Text", "SimpleText");
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Updates the section editors.
        /// <para>This method must be called every time <b>PropertiesView</b> changed.</para>
        /// <para>It is called automatically when an instance of this property editors section
        /// is <b>attached</b> to a properties editor.</para>
        /// </summary>
        protected override void UpdateEditors()
        {
            // The base update runs first, so that anything it prepares on the section is in place
            // before this section asks the view for its editor.
            base.UpdateEditors();

            // When no properties view is attached, the text editor keeps whatever value it held
            // before, including an editor from a previously attached view. Nothing is cleared
            // here.
            if (PropertiesView != null)
            {
                // The property name "Text" matches the name registered in the constructor. Going
                // through the property setter instead of the field means the override hook, the
                // PropertyChanged notification and the TextEditorChanged event all fire, but only
                // if the returned editor differs from the current one.
                this.TextEditor = PropertiesView.GetPropertyEditor("Text", null);
            }
        }

        #endregion Methods
    }
}
