/*
 * Exposes five property editors (X, Y, Orientation, Width, Height) from a properties view as
 * bindable view-model properties. The constructor passes the five names to the base class through
 * AddViewNameToRegister. Each UpdateEditors call then fetches every editor from PropertiesView and
 * assigns it through its property. Every setter follows the same order: store the value, call the
 * virtual Handle hook, send the binding notification, then raise a typed event that carries the
 * old and new editor. Orientation is the one editor that is registered and fetched with the extra
 * "Container" argument.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet
{
    public class PinboardContainerSectionEditorVM : PropertiesSectionEditorVM
    {
        #region X Editor

        /// <summary>
        /// Protected so subclasses can read it. Writing to it directly skips the hook, the binding
        /// notification and the XEditorChanged event.
        /// </summary>
        protected NamedValueViewVM m_refXEditor;
        public NamedValueViewVM XEditor
        {
            get { return m_refXEditor; }
            set
            {
                // Captured before the overwrite so the hook and the event can receive both the
                // previous and the current editor.
                NamedValueViewVM refOldValue = m_refXEditor;
                if (m_refXEditor != value)
                {
                    m_refXEditor = value;
                    // The hook runs before the binding notification and the event, so any work a
                    // subclass does here is finished before outside listeners hear of the change.
                    HandleXEditorChanged(refOldValue, m_refXEditor);
                    NotifyPropertyChanged("XEditor");
                    RaiseXEditorChanged(refOldValue, m_refXEditor);
                }
            }
        }

        /// <summary>
        /// Raised after NotifyPropertyChanged, giving subscribers the old and new editor instead of
        /// only the property name.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> XEditorChanged;
        
        protected void RaiseXEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // With no subscribers the delegate is null, so this check keeps the raise from
            // failing.
            if (XEditorChanged != null)
            {
                XEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty by default; override it to react to a new X editor, such as moving handlers from
        /// the old instance to the new one.
        /// </summary>
        protected virtual void HandleXEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }

        #endregion

        #region Y Editor
        protected NamedValueViewVM m_refYEditor;
        /// <summary>
        /// Follows the same store, hook, notify and raise order as XEditor.
        /// </summary>
        public NamedValueViewVM YEditor
        {
            get { return m_refYEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refYEditor;
                if (m_refYEditor != value)
                {
                    m_refYEditor = value;
                    HandleYEditorChanged(refOldValue, m_refYEditor);
                    NotifyPropertyChanged("YEditor");
                    RaiseYEditorChanged(refOldValue, m_refYEditor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<NamedValueViewVM> YEditorChanged;
        
        protected void RaiseYEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (YEditorChanged != null)
            {
                YEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleYEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }

        #endregion

        #region Orientation Editor
        protected NamedValueViewVM m_refOrientationEditor;
        /// <summary>
        /// Same pattern as XEditor; its value comes from the "Orientation" editor looked up with
        /// the "Container" argument.
        /// </summary>
        public NamedValueViewVM OrientationEditor
        {
            get { return m_refOrientationEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refOrientationEditor;
                if (m_refOrientationEditor != value)
                {
                    m_refOrientationEditor = value;
                    HandleOrientationEditorChanged(refOldValue, m_refOrientationEditor);
                    NotifyPropertyChanged("OrientationEditor");
                    RaiseOrientationEditorChanged(refOldValue, m_refOrientationEditor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<NamedValueViewVM> OrientationEditorChanged;

        protected void RaiseOrientationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (OrientationEditorChanged != null)
            {
                OrientationEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleOrientationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }

        #endregion

        #region Width Editor
        protected NamedValueViewVM m_refWidthEditor;
        /// <summary>
        /// Same pattern as XEditor, holding the editor fetched for "Width".
        /// </summary>
        public NamedValueViewVM WidthEditor
        {
            get { return m_refWidthEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refWidthEditor;
                if (m_refWidthEditor != value)
                {
                    m_refWidthEditor = value;
                    HandleWidthEditorChanged(refOldValue, m_refWidthEditor);
                    NotifyPropertyChanged("WidthEditor");
                    RaiseWidthEditorChanged(refOldValue, m_refWidthEditor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<NamedValueViewVM> WidthEditorChanged;
        
        protected void RaiseWidthEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (WidthEditorChanged != null)
            {
                WidthEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleWidthEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }

        #endregion

        #region Height Editor
        protected NamedValueViewVM m_refHeightEditor;
        /// <summary>
        /// Same pattern as XEditor, holding the editor fetched for "Height".
        /// </summary>
        public NamedValueViewVM HeightEditor
        {
            get { return m_refHeightEditor; }
            set
            {
                NamedValueViewVM refOldValue = m_refHeightEditor;
                if (m_refHeightEditor != value)
                {
                    m_refHeightEditor = value;
                    HandleHeightEditorChanged(refOldValue, m_refHeightEditor);
                    NotifyPropertyChanged("HeightEditor");
                    RaiseHeightEditorChanged(refOldValue, m_refHeightEditor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<NamedValueViewVM> HeightEditorChanged;
        
        protected void RaiseHeightEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (HeightEditorChanged != null)
            {
                HeightEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleHeightEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }

        #endregion

        /// <summary>
        /// Passes the base class the same names and second arguments that UpdateEditors later uses
        /// for lookup. "Orientation" is paired with "Container", and the rest use an empty string.
        /// </summary>
        public PinboardContainerSectionEditorVM()
            : base()
        {
            AddViewNameToRegister("X", "");
            AddViewNameToRegister("Y", "");
            AddViewNameToRegister("Orientation", "Container");
            AddViewNameToRegister("Width", "");
            AddViewNameToRegister("Height", "");
        }

        protected override void UpdateEditors()
        {
            // The base work runs first, so PropertiesView is read only after the base class has
            // done its own update.
            base.UpdateEditors();
            // When there is no properties view, nothing is reassigned and the five editors keep
            // their previous values rather than being cleared.
            if (PropertiesView != null)
            {
                // Each assignment goes through the setter, so only an editor whose instance
                // actually changed triggers its hook, notification and event.
                XEditor = PropertiesView.GetPropertyEditor("X");
                YEditor = PropertiesView.GetPropertyEditor("Y");
                // The "Container" argument here matches the pair registered for "Orientation" in
                // the constructor.
                OrientationEditor = PropertiesView.GetPropertyEditor("Orientation", "Container");
                WidthEditor = PropertiesView.GetPropertyEditor("Width");
                HeightEditor = PropertiesView.GetPropertyEditor("Height");
            }
        }
    }
}
