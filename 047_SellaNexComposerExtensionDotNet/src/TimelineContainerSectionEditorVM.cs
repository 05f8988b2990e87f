/*
 * Properties-section view model that exposes four editors for a timeline container: ItemStartDate,
 * Y, Width and Height. The constructor registers those names with the base. The UpdateEditors
 * override later fetches editors under the same names from PropertiesView and stores each one
 * through its property setter. Each setter ignores an unchanged reference. Otherwise it stores the
 * value, runs an overridable Handle hook, calls NotifyPropertyChanged and raises a typed event
 * with the old and new values.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// View model of the properties section.
    /// </summary>
    public class TimelineContainerSectionEditorVM : PropertiesSectionEditorVM
    {
        #region Fields

        /// <summary>
        /// These are backing fields for the editor properties. Assign through the properties,
        /// because writing a field directly skips the hook, the notification and the typed event.
        /// </summary>
        protected NamedValueViewVM m_refStartDateEditor;
        protected NamedValueViewVM m_refYEditor;
        protected NamedValueViewVM m_refWidthEditor;
        protected NamedValueViewVM m_refHeightEditor;

        #endregion

        #region Properties

        /// <summary>
        /// Object to handle ItemStartDate view. Could be null.
        /// </summary>
        public NamedValueViewVM StartDateEditor
        {
            get
            {
                return m_refStartDateEditor;
            }
            set
            {
                // The old reference is kept so the hook and event receive both values. Replacing
                // editor A with B passes (A, B), and clearing it passes (A, null).
                NamedValueViewVM refOldValue = m_refStartDateEditor;

                // Assigning the editor already held does nothing and raises nothing.
                if (m_refStartDateEditor != value)
                {
                    m_refStartDateEditor = value;

                    // The hook runs after the field changes but before any listener is told. An
                    // override can therefore read the new value and prepare state ahead of the
                    // notification.
                    this.HandleStartDateEditorChanged(refOldValue, m_refStartDateEditor);

                    NotifyPropertyChanged("StartDateEditor");
                    RaiseStartDateEditorChanged(refOldValue, m_refStartDateEditor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> StartDateEditorChanged;
        protected void RaiseStartDateEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // The event fires only when handlers are attached. It comes after
            // NotifyPropertyChanged, so binding listeners hear of the change first.
            if (StartDateEditorChanged != null)
            {
                StartDateEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// Chance to manage the end of the modification.
        /// </summary>
        protected virtual void HandleStartDateEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }


        /// <summary>
        /// Object to handle Y view. Could be null.
        /// </summary>
        public NamedValueViewVM YEditor
        {
            get
            {
                return m_refYEditor;
            }
            set
            {
                // This follows the same sequence as StartDateEditor: capture, skip if unchanged,
                // store, HandleYEditorChanged, notify "YEditor", then raise YEditorChanged.
                NamedValueViewVM refOldValue = m_refYEditor;

                if (m_refYEditor != value)
                {
                    m_refYEditor = value;

                    this.HandleYEditorChanged(refOldValue, m_refYEditor);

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


        /// <summary>
        /// Chance to manage the end of the modification.
        /// </summary>
        protected virtual void HandleYEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }


        /// <summary>
        /// Object to handle Width view. Could be null.
        /// </summary>
        public NamedValueViewVM WidthEditor
        {
            get
            {
                return m_refWidthEditor;
            }
            set
            {
                // Width keeps the same store, hook, notify and event order.
                NamedValueViewVM refOldValue = m_refWidthEditor;

                if (m_refWidthEditor != value)
                {
                    m_refWidthEditor = value;

                    this.HandleWidthEditorChanged(refOldValue, m_refWidthEditor);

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


        /// <summary>
        /// Chance to manage the end of the modification.
        /// </summary>
        protected virtual void HandleWidthEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }


        /// <summary>
        /// Object to handle Height view. Could be null.
        /// </summary>
        public NamedValueViewVM HeightEditor
        {
            get
            {
                return m_refHeightEditor;
            }
            set
            {
                // The string given to NotifyPropertyChanged must equal the property name for
                // bindings to refresh.
                NamedValueViewVM refOldValue = m_refHeightEditor;

                if (m_refHeightEditor != value)
                {
                    m_refHeightEditor = value;

                    this.HandleHeightEditorChanged(refOldValue, m_refHeightEditor);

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


        /// <summary>
        /// Chance to manage the end of the modification.
        /// </summary>
        protected virtual void HandleHeightEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) { }

        #endregion

        #region Constructor

        /// <summary>
        /// Default construtor
        /// </summary>
        public TimelineContainerSectionEditorVM()
            : base()
        {
            // UpdateEditors asks PropertiesView for these same four names, so a rename here must
            // be repeated there. Each name is registered with an empty second argument.
            this.AddViewNameToRegister("ItemStartDate", "");
            this.AddViewNameToRegister("Y", "");
            this.AddViewNameToRegister("Width", "");
            this.AddViewNameToRegister("Height", "");
        }
        #endregion

        #region Overriden methods

        /// <summary>
        /// Update the value of registered editors
        /// </summary>
        protected override void UpdateEditors()
        {
            // The base update runs before this section reads its own editors.
            base.UpdateEditors();

            // Without a PropertiesView, the four editors keep their previous values and are not
            // reset to null.
            if (PropertiesView != null)
            {
                // Every result, including null, goes through the setter. Only a reference that
                // differs from the current one triggers the hook and events.
                StartDateEditor = PropertiesView.GetPropertyEditor("ItemStartDate", null);
                YEditor = PropertiesView.GetPropertyEditor("Y", null);
                WidthEditor = PropertiesView.GetPropertyEditor("Width", null);
                HeightEditor = PropertiesView.GetPropertyEditor("Height", null);
            }
        }

        #endregion
    }
}
