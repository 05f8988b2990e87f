/*
 * Exposes four editors from a timeline's properties view as bindable view-model properties: fill
 * color, viewport, start date and end date. Each property uses the same tracked sequence. The
 * setter asks a virtual Validate method whether the change is accepted, stores the value, calls a
 * virtual Handle hook, raises NotifyPropertyChanged with the property name, and then fires a typed
 * changed event carrying the old and new editors. UpdateEditors runs the base update first and
 * then looks the editors up by key from PropertiesView. When PropertiesView is null, all four
 * properties keep their previous values.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Collections {
    public class TimelineQuickAccessEditorVM : PropertiesSectionEditorVM {
        #region FillColorEditor
        /// <summary>
        /// FillColorEditor Tracked Property
        /// </summary>
		protected NamedValueViewVM m_refFillColorEditor;
		/// <summary>
		/// By default a change is accepted only when the requested value differs from the current
		/// one by !=. Assigning the same editor again therefore stores nothing and raises nothing.
		/// Overrides can reject other values too.
		/// </summary>
		protected virtual bool ValidateFillColorEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue) {
			return (refOldValue != refRequestedValue);
		}
		/// <summary>
		/// This empty hook runs after the field already holds the new value and before any
		/// notification is raised, so an override sees the updated state.
		/// </summary>
		protected virtual void HandleFillColorEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) {}
	    public NamedValueViewVM FillColorEditor {
	        get { 
	            return m_refFillColorEditor;
	        }
	        set {
	            NamedValueViewVM refOldValue = m_refFillColorEditor;
	            // The order matters: store, then hook, then NotifyPropertyChanged, then the typed
	            // event. Handlers of either notification therefore read the new value from the
	            // getter.
	            if (ValidateFillColorEditorChange(refOldValue, value)) {
	                m_refFillColorEditor = value;
					HandleFillColorEditorChanged(refOldValue, m_refFillColorEditor);
	                NotifyPropertyChanged("FillColorEditor");
					RaiseFillColorEditorChanged(refOldValue, m_refFillColorEditor);
	            }
	        }
	    }
	    #endregion // FillColorEditor

	    #region FillColorEditorChanged EVENT 
	    /// <summary>
	    /// Subscribers receive both the previous and the new editor, which lets them detach from
	    /// the old one.
	    /// </summary>
	    public event IFWPropertyChangedEventHandler<NamedValueViewVM> FillColorEditorChanged;
	    protected void RaiseFillColorEditorChanged(NamedValueViewVM refOldValue,NamedValueViewVM refNewValue) {
	        // With no subscribers, raising the event does nothing.
	        if (FillColorEditorChanged != null) {
                FillColorEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
	        }
	    }
	    #endregion //FillColorEditorChanged EVENT 
        #region ViewportEditor
        /// <summary>
        /// ViewportEditor Tracked Property
        /// </summary>
		protected NamedValueViewVM m_refViewportEditor;
		protected virtual bool ValidateViewportEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue) {
			return (refOldValue != refRequestedValue);
		}
		protected virtual void HandleViewportEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) {}
	    /// <summary>
	    /// The viewport editor uses the same validate, store, hook, notify and raise sequence as
	    /// FillColorEditor.
	    /// </summary>
	    public NamedValueViewVM ViewportEditor {
	        get { 
	            return m_refViewportEditor;
	        }
	        set {
	            NamedValueViewVM refOldValue = m_refViewportEditor;
	            if (ValidateViewportEditorChange(refOldValue, value)) {
	                m_refViewportEditor = value;
					HandleViewportEditorChanged(refOldValue, m_refViewportEditor);
	                NotifyPropertyChanged("ViewportEditor");
					RaiseViewportEditorChanged(refOldValue, m_refViewportEditor);
	            }
	        }
	    }
	    #endregion // ViewportEditor

	    #region ViewportEditorChanged EVENT 
	    public event IFWPropertyChangedEventHandler<NamedValueViewVM> ViewportEditorChanged;
	    protected void RaiseViewportEditorChanged(NamedValueViewVM refOldValue,NamedValueViewVM refNewValue) {
	        if (ViewportEditorChanged != null) {
                ViewportEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
	        }
	    }
	    #endregion //ViewportEditorChanged EVENT 
        #region StartDateEditor
        /// <summary>
        /// StartDateEditor Tracked Property
        /// </summary>
		protected NamedValueViewVM m_refStartDateEditor;
		protected virtual bool ValidateStartDateEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue) {
			return (refOldValue != refRequestedValue);
		}
		protected virtual void HandleStartDateEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) {}
	    /// <summary>
	    /// The start date editor follows the same tracked pattern, with its own validation and
	    /// change hooks.
	    /// </summary>
	    public NamedValueViewVM StartDateEditor {
	        get { 
	            return m_refStartDateEditor;
	        }
	        set {
	            NamedValueViewVM refOldValue = m_refStartDateEditor;
	            if (ValidateStartDateEditorChange(refOldValue, value)) {
	                m_refStartDateEditor = value;
					HandleStartDateEditorChanged(refOldValue, m_refStartDateEditor);
	                NotifyPropertyChanged("StartDateEditor");
					RaiseStartDateEditorChanged(refOldValue, m_refStartDateEditor);
	            }
	        }
	    }
	    #endregion // StartDateEditor

	    #region StartDateEditorChanged EVENT 
	    public event IFWPropertyChangedEventHandler<NamedValueViewVM> StartDateEditorChanged;
	    protected void RaiseStartDateEditorChanged(NamedValueViewVM refOldValue,NamedValueViewVM refNewValue) {
	        if (StartDateEditorChanged != null) {
                StartDateEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
	        }
	    }
	    #endregion //StartDateEditorChanged EVENT 
        #region EndDateEditor
        /// <summary>
        /// EndDateEditor Tracked Property
        /// </summary>
		protected NamedValueViewVM m_refEndDateEditor;
		protected virtual bool ValidateEndDateEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue) {
			return (refOldValue != refRequestedValue);
		}
		protected virtual void HandleEndDateEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue) {}
	    /// <summary>
	    /// The end date editor follows the same tracked pattern, with its own validation and change
	    /// hooks.
	    /// </summary>
	    public NamedValueViewVM EndDateEditor {
	        get { 
	            return m_refEndDateEditor;
	        }
	        set {
	            NamedValueViewVM refOldValue = m_refEndDateEditor;
	            if (ValidateEndDateEditorChange(refOldValue, value)) {
	                m_refEndDateEditor = value;
					HandleEndDateEditorChanged(refOldValue, m_refEndDateEditor);
	                NotifyPropertyChanged("EndDateEditor");
					RaiseEndDateEditorChanged(refOldValue, m_refEndDateEditor);
	            }
	        }
	    }
	    #endregion // EndDateEditor

	    #region EndDateEditorChanged EVENT 
	    public event IFWPropertyChangedEventHandler<NamedValueViewVM> EndDateEditorChanged;
	    protected void RaiseEndDateEditorChanged(NamedValueViewVM refOldValue,NamedValueViewVM refNewValue) {
	        if (EndDateEditorChanged != null) {
                EndDateEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
	        }
	    }
	    #endregion //EndDateEditorChanged EVENT 
        #region Overrides

        /// <summary>
        /// The base update runs first. Each assignment below goes through its property setter, so
        /// events fire only for editors whose reference actually changed.
        /// </summary>
        protected override void UpdateEditors() {
            base.UpdateEditors();
            if (PropertiesView != null) {
                // The fill color editor is looked up under the key "TimelineColor", not under its
                // own property name.
                FillColorEditor = PropertiesView.GetPropertyEditor("TimelineColor");
                ViewportEditor = PropertiesView.GetPropertyEditor("Viewport");
                StartDateEditor = PropertiesView.GetPropertyEditor("StartDate");
                EndDateEditor = PropertiesView.GetPropertyEditor("EndDate");
            }
        }

        #endregion
    }
}
