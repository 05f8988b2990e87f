using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet.Sections;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Assets
{
    /// <summary>
    /// Model to manage the Quick Access editor of the Object3d
    /// </summary>
    public class Object3dQuickAccessEditorVM : AssetWithSourceSectionEditorVM
    {
        #region Properties

        #region XRotationEditor

        /// <summary>
        /// Represents the field backing the XRotationEditor property.
        /// </summary>
        protected NamedValueViewVM m_refXRotationEditor;

        /// <summary>
        /// Occurs just after the XRotationEditorChanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> XRotationEditorChanged;
		
        /// <summary>
        /// Gets or sets the XRotationEditor.
        /// </summary>
        public NamedValueViewVM XRotationEditor
        {
            get { return m_refXRotationEditor; }
            set
            {
                //Update property
                var refOldValue = m_refXRotationEditor;
                // Reference inequality decides whether anything happens: assigning the same editor
                // instance again, including null over null, skips the store, the handler, the
                // notification and the event.
                if(this.ValidateXRotationEditorChange(refOldValue, value))
                {
                    // The field is stored before any callback runs, so a handler, binding or
                    // listener that reads XRotationEditor already sees the new editor.
                    m_refXRotationEditor = value;
                    // Subclasses react here before bindings and event listeners hear of the
                    // change; this is the earliest place to hook the new or old editor.
                    this.HandleXRotationEditorChanged(refOldValue, m_refXRotationEditor);
                    // The property name string must match the property exactly, or bindings on
                    // XRotationEditor will not refresh.
                    this.NotifyPropertyChanged("XRotationEditor");
                    // The event fires last, after the binding notification, carrying the old and
                    // new editor; either may be null.
                    this.RaiseXRotationEditorChanged(refOldValue, m_refXRotationEditor);
                }
            }
        }

        /// <summary>
        /// Raises the XRotationEditorChanged event.
        /// </summary>
        protected void RaiseXRotationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            // With no subscribers the event is null, so nothing is raised and no event args are
            // allocated.
            if(this.XRotationEditorChanged != null)
            {
                this.XRotationEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the refRequestedValue to change the XRotationEditor property value.
        /// </summary>
        /// <returns>True if value change is allowed otherwise false.</returns>
        protected virtual bool ValidateXRotationEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            // Comparison is by reference through the operator, so two distinct editors are always
            // treated as a change; subclasses may override to veto a change.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Hepls to handle the changes of the XRotationEditor property.
        /// </summary>
        protected virtual void HandleXRotationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion

        #region YRotationEditor

        /// <summary>
        /// Represents the field backing the YRotationEditor property.
        /// </summary>
        protected NamedValueViewVM m_refYRotationEditor;

        /// <summary>
        /// Occurs just after the YRotationEditorChanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> YRotationEditorChanged;
		
        /// <summary>
        /// Gets or sets the YRotationEditor.
        /// </summary>
        public NamedValueViewVM YRotationEditor
        {
            get { return m_refYRotationEditor; }
            set
            {
                //Update property
                var refOldValue = m_refYRotationEditor;
                // Same rule as the X rotation editor: an unchanged reference leaves state,
                // notification and event untouched.
                if(this.ValidateYRotationEditorChange(refOldValue, value))
                {
                    m_refYRotationEditor = value;
                    this.HandleYRotationEditorChanged(refOldValue, m_refYRotationEditor);
                    // The string must stay equal to the property name for bindings to update.
                    this.NotifyPropertyChanged("YRotationEditor");
                    this.RaiseYRotationEditorChanged(refOldValue, m_refYRotationEditor);
                }
            }
        }

        /// <summary>
        /// Raises the YRotationEditorChanged event.
        /// </summary>
        protected void RaiseYRotationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if(this.YRotationEditorChanged != null)
            {
                this.YRotationEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the refRequestedValue to change the YRotationEditor property value.
        /// </summary>
        /// <returns>True if value change is allowed otherwise false.</returns>
        protected virtual bool ValidateYRotationEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Hepls to handle the changes of the YRotationEditor property.
        /// </summary>
        protected virtual void HandleYRotationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion

        #region ZRotationEditor

        /// <summary>
        /// Represents the field backing the ZRotationEditor property.
        /// </summary>
        protected NamedValueViewVM m_refZRotationEditor;

        /// <summary>
        /// Occurs just after the ZRotationEditorChanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ZRotationEditorChanged;
		
        /// <summary>
        /// Gets or sets the ZRotationEditor.
        /// </summary>
        public NamedValueViewVM ZRotationEditor
        {
            get { return m_refZRotationEditor; }
            set
            {
                //Update property
                var refOldValue = m_refZRotationEditor;
                // Same rule as the X rotation editor: an unchanged reference leaves state,
                // notification and event untouched.
                if(this.ValidateZRotationEditorChange(refOldValue, value))
                {
                    m_refZRotationEditor = value;
                    this.HandleZRotationEditorChanged(refOldValue, m_refZRotationEditor);
                    // The string must stay equal to the property name for bindings to update.
                    this.NotifyPropertyChanged("ZRotationEditor");
                    this.RaiseZRotationEditorChanged(refOldValue, m_refZRotationEditor);
                }
            }
        }

        /// <summary>
        /// Raises the ZRotationEditorChanged event.
        /// </summary>
        protected void RaiseZRotationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if(this.ZRotationEditorChanged != null)
            {
                this.ZRotationEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the refRequestedValue to change the ZRotationEditor property value.
        /// </summary>
        /// <returns>True if value change is allowed otherwise false.</returns>
        protected virtual bool ValidateZRotationEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Hepls to handle the changes of the ZRotationEditor property.
        /// </summary>
        protected virtual void HandleZRotationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion

        #region ZoomEditor

        /// <summary>
        /// Represents the field backing the ZoomEditor property.
        /// </summary>
        protected NamedValueViewVM m_refZoomEditor;

        /// <summary>
        /// Occurs just after the ZoomEditorChanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewVM> ZoomEditorChanged;
		
        /// <summary>
        /// Gets or sets the ZoomEditor.
        /// </summary>
        public NamedValueViewVM ZoomEditor
        {
            get { return m_refZoomEditor; }
            set
            {
                //Update property
                var refOldValue = m_refZoomEditor;
                // Same rule as the X rotation editor: an unchanged reference leaves state,
                // notification and event untouched.
                if(this.ValidateZoomEditorChange(refOldValue, value))
                {
                    m_refZoomEditor = value;
                    this.HandleZoomEditorChanged(refOldValue, m_refZoomEditor);
                    // The string must stay equal to the property name for bindings to update.
                    this.NotifyPropertyChanged("ZoomEditor");
                    this.RaiseZoomEditorChanged(refOldValue, m_refZoomEditor);
                }
            }
        }

        /// <summary>
        /// Raises the ZoomEditorChanged event.
        /// </summary>
        protected void RaiseZoomEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if(this.ZoomEditorChanged != null)
            {
                this.ZoomEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the refRequestedValue to change the ZoomEditor property value.
        /// </summary>
        /// <returns>True if value change is allowed otherwise false.</returns>
        protected virtual bool ValidateZoomEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Hepls to handle the changes of the ZoomEditor property.
        /// </summary>
        protected virtual void HandleZoomEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        #endregion

        #endregion

        #region QuickAccessSectionEditorVM

        /// <summary>
        /// Refreshes the four quick-access editors from the current properties view each time the
        /// base class asks for an editor update.
        /// </summary>
        protected override void UpdateEditors()
        {
            // The base update runs first, so PropertiesView and the base editors are settled
            // before these lookups read them.
            base.UpdateEditors();

            // Without a properties view the current editors are kept as they are rather than
            // cleared to null.
            if(this.PropertiesView != null)
            {
                // Each assignment goes through the property setter, so only editors whose
                // reference actually changed raise notifications and events. The lookup keys must
                // match the property names the properties view exposes.
                this.XRotationEditor = this.PropertiesView.GetPropertyEditor("XRotation");
                this.YRotationEditor = this.PropertiesView.GetPropertyEditor("YRotation");
                this.ZRotationEditor = this.PropertiesView.GetPropertyEditor("ZRotation");
                this.ZoomEditor = this.PropertiesView.GetPropertyEditor("Zoom");
            }
        }

        #endregion
    }
}
