using SellaNex.Presentation.Model;


using SellaNex.Composer.Common;


using SellaNex.MVVM.ViewModel;


namespace SellaNex.Composer.Extension.DotNet
{
	/// <summary>
	/// ViewModel of the properties section editing a map container
	/// (latitude, longitude, heading, width and height).
	/// </summary>
	public class MapContainerSectionEditorVM : SellaNex.Composer.Common.PropertiesSectionEditorVM
	{
		#region Managed Properties

		/// <summary>
		/// Property 'LatitudeEditor' declaration and management.
		/// </summary>
		#region LatitudeEditor
		
		/// <summary>
		/// Backing field of 'LatitudeEditor' property.
		/// </summary>
		protected SellaNex.Composer.Common.NamedValueViewVM m_refLatitudeEditor;
		/// <summary>
		/// Getter/setter of 'LatitudeEditor'.
		/// </summary>
		public SellaNex.Composer.Common.NamedValueViewVM LatitudeEditor
		{
			get { return this.m_refLatitudeEditor; }
			set
			{
				// The previous editor is captured before the field is overwritten, so the hook and
				// the typed event receive both the old and the new value.
				SellaNex.Composer.Common.NamedValueViewVM eOldValue = this.m_refLatitudeEditor;
				// The != comparison decides whether anything happens. Setting the current instance
				// again, or null over null, raises no hook and no notification.
				if (this.m_refLatitudeEditor != value)
				{
					this.m_refLatitudeEditor = value;
					// The field is already updated, so the hook runs first. An override sees the
					// new value through the getter before any PropertyChanged or
					// LatitudeEditorChanged listener is called.
					this.HandleLatitudeEditorChanged(eOldValue, this.m_refLatitudeEditor);
					// The string must match the property name exactly for bindings on
					// LatitudeEditor to refresh.
					this.NotifyPropertyChanged("LatitudeEditor");
					// The typed event comes last, after the generic notification, and carries the
					// old and the new editor. Either one may be null.
					this.RaiseLatitudeEditorChanged(eOldValue, this.m_refLatitudeEditor);
				}
			}
		}
		
		/// <summary>
		/// Event 'LatitudeEditorChanged'
		/// throwing 'IFWPropertyChangedEventArgs&lt;SellaNex.Composer.Common.NamedValueViewVM&gt;' event arguments.
		/// </summary>
		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> LatitudeEditorChanged;
		
		/// <summary>
		/// Raiser of the 'LatitudeEditorChanged' event.
		/// </summary>
		/// <param name="refOldValue">Value of the 'LatitudeEditor' property before modification.</param>
		/// <param name="refNewValue">Value of the 'LatitudeEditor' property after modification.</param>
		protected void RaiseLatitudeEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
		{
			// With no subscribers, nothing is raised and no event arguments are created.
			if (this.LatitudeEditorChanged != null)
			{
				this.LatitudeEditorChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
			}
		}
		
		/// <summary>
		/// Handler called when the 'LatitudeEditor' property has been changed.
		/// </summary>
		/// <param name="refOldValue">Value of the 'LatitudeEditor' property before modification.</param>
		/// <param name="refNewValue">Value of the 'LatitudeEditor' property after modification.</param>
		protected virtual void HandleLatitudeEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue) { }
		
		#endregion

		/// <summary>
		/// Property 'LongitudeEditor' declaration and management.
		/// </summary>
		#region LongitudeEditor
		
		/// <summary>
		/// Backing field of 'LongitudeEditor' property.
		/// </summary>
		protected SellaNex.Composer.Common.NamedValueViewVM m_refLongitudeEditor;
		/// <summary>
		/// Getter/setter of 'LongitudeEditor'.
		/// </summary>
		public SellaNex.Composer.Common.NamedValueViewVM LongitudeEditor
		{
			get { return this.m_refLongitudeEditor; }
			set
			{
				SellaNex.Composer.Common.NamedValueViewVM eOldValue = this.m_refLongitudeEditor;
				// Same rule as LatitudeEditor: assigning an equal value raises nothing.
				if (this.m_refLongitudeEditor != value)
				{
					this.m_refLongitudeEditor = value;
					// The hook runs before the notification and the typed event, with the field
					// already set.
					this.HandleLongitudeEditorChanged(eOldValue, this.m_refLongitudeEditor);
					// Must stay equal to the property name for bindings to update.
					this.NotifyPropertyChanged("LongitudeEditor");
					this.RaiseLongitudeEditorChanged(eOldValue, this.m_refLongitudeEditor);
				}
			}
		}
		
		/// <summary>
		/// Event 'LongitudeEditorChanged'
		/// throwing 'IFWPropertyChangedEventArgs&lt;SellaNex.Composer.Common.NamedValueViewVM&gt;' event arguments.
		/// </summary>
		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> LongitudeEditorChanged;
		
		/// <summary>
		/// Raiser of the 'LongitudeEditorChanged' event.
		/// </summary>
		/// <param name="refOldValue">Value of the 'LongitudeEditor' property before modification.</param>
		/// <param name="refNewValue">Value of the 'LongitudeEditor' property after modification.</param>
		protected void RaiseLongitudeEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
		{
			// Raises nothing when LongitudeEditorChanged has no subscribers.
			if (this.LongitudeEditorChanged != null)
			{
				this.LongitudeEditorChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
			}
		}
		
		/// <summary>
		/// Handler called when the 'LongitudeEditor' property has been changed.
		/// </summary>
		/// <param name="refOldValue">Value of the 'LongitudeEditor' property before modification.</param>
		/// <param name="refNewValue">Value of the 'LongitudeEditor' property after modification.</param>
		protected virtual void HandleLongitudeEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue) { }
		
		#endregion

		/// <summary>
		/// Property 'OrientationEditor' declaration and management.
		/// </summary>
		#region OrientationEditor
		
		/// <summary>
		/// Backing field of 'OrientationEditor' property.
		/// </summary>
		protected SellaNex.Composer.Common.NamedValueViewVM m_refOrientationEditor;
		/// <summary>
		/// Getter/setter of 'OrientationEditor'.
		/// </summary>
		public SellaNex.Composer.Common.NamedValueViewVM OrientationEditor
		{
			get { return this.m_refOrientationEditor; }
			set
			{
				SellaNex.Composer.Common.NamedValueViewVM eOldValue = this.m_refOrientationEditor;
				// Same rule: assigning an equal value raises nothing.
				if (this.m_refOrientationEditor != value)
				{
					this.m_refOrientationEditor = value;
					// The hook sees the new Heading editor before any listener does.
					this.HandleOrientationEditorChanged(eOldValue, this.m_refOrientationEditor);
					// The notification uses the property name "OrientationEditor", not the view
					// name "Heading".
					this.NotifyPropertyChanged("OrientationEditor");
					this.RaiseOrientationEditorChanged(eOldValue, this.m_refOrientationEditor);
				}
			}
		}
		
		/// <summary>
		/// Event 'OrientationEditorChanged'
		/// throwing 'IFWPropertyChangedEventArgs&lt;SellaNex.Composer.Common.NamedValueViewVM&gt;' event arguments.
		/// </summary>
		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> OrientationEditorChanged;
		
		/// <summary>
		/// Raiser of the 'OrientationEditorChanged' event.
		/// </summary>
		/// <param name="refOldValue">Value of the 'OrientationEditor' property before modification.</param>
		/// <param name="refNewValue">Value of the 'OrientationEditor' property after modification.</param>
		protected void RaiseOrientationEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
		{
			// Raises nothing when OrientationEditorChanged has no subscribers.
			if (this.OrientationEditorChanged != null)
			{
				this.OrientationEditorChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
			}
		}
		
		/// <summary>
		/// Handler called when the 'OrientationEditor' property has been changed.
		/// </summary>
		/// <param name="refOldValue">Value of the 'OrientationEditor' property before modification.</param>
		/// <param name="refNewValue">Value of the 'OrientationEditor' property after modification.</param>
		protected virtual void HandleOrientationEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue) { }
		
		#endregion

		/// <summary>
		/// Property 'WidthEditor' declaration and management.
		/// </summary>
		#region WidthEditor
		
		/// <summary>
		/// Backing field of 'WidthEditor' property.
		/// </summary>
		protected SellaNex.Composer.Common.NamedValueViewVM m_refWidthEditor;
		/// <summary>
		/// Getter/setter of 'WidthEditor'.
		/// </summary>
		public SellaNex.Composer.Common.NamedValueViewVM WidthEditor
		{
			get { return this.m_refWidthEditor; }
			set
			{
				SellaNex.Composer.Common.NamedValueViewVM eOldValue = this.m_refWidthEditor;
				// Same rule: assigning an equal value raises nothing.
				if (this.m_refWidthEditor != value)
				{
					this.m_refWidthEditor = value;
					// The hook runs before the notification and the typed event, with the field
					// already set.
					this.HandleWidthEditorChanged(eOldValue, this.m_refWidthEditor);
					// Must stay equal to the property name for bindings to update.
					this.NotifyPropertyChanged("WidthEditor");
					this.RaiseWidthEditorChanged(eOldValue, this.m_refWidthEditor);
				}
			}
		}
		
		/// <summary>
		/// Event 'WidthEditorChanged'
		/// throwing 'IFWPropertyChangedEventArgs&lt;SellaNex.Composer.Common.NamedValueViewVM&gt;' event arguments.
		/// </summary>
		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> WidthEditorChanged;
		
		/// <summary>
		/// Raiser of the 'WidthEditorChanged' event.
		/// </summary>
		/// <param name="refOldValue">Value of the 'WidthEditor' property before modification.</param>
		/// <param name="refNewValue">Value of the 'WidthEditor' property after modification.</param>
		protected void RaiseWidthEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
		{
			// Raises nothing when WidthEditorChanged has no subscribers.
			if (this.WidthEditorChanged != null)
			{
				this.WidthEditorChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
			}
		}
		
		/// <summary>
		/// Handler called when the 'WidthEditor' property has been changed.
		/// </summary>
		/// <param name="refOldValue">Value of the 'WidthEditor' property before modification.</param>
		/// <param name="refNewValue">Value of the 'WidthEditor' property after modification.</param>
		protected virtual void HandleWidthEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue) { }
		
		#endregion

		/// <summary>
		/// Property 'HeightEditor' declaration and management.
		/// </summary>
		#region HeightEditor
		
		/// <summary>
		/// Backing field of 'HeightEditor' property.
		/// </summary>
		protected SellaNex.Composer.Common.NamedValueViewVM m_refHeightEditor;
		/// <summary>
		/// Getter/setter of 'HeightEditor'.
		/// </summary>
		public SellaNex.Composer.Common.NamedValueViewVM HeightEditor
		{
			get { return this.m_refHeightEditor; }
			set
			{
				SellaNex.Composer.Common.NamedValueViewVM eOldValue = this.m_refHeightEditor;
				// Same rule: assigning an equal value raises nothing.
				if (this.m_refHeightEditor != value)
				{
					this.m_refHeightEditor = value;
					// The hook runs before the notification and the typed event, with the field
					// already set.
					this.HandleHeightEditorChanged(eOldValue, this.m_refHeightEditor);
					// Must stay equal to the property name for bindings to update.
					this.NotifyPropertyChanged("HeightEditor");
					this.RaiseHeightEditorChanged(eOldValue, this.m_refHeightEditor);
				}
			}
		}
		
		/// <summary>
		/// Event 'HeightEditorChanged'
		/// throwing 'IFWPropertyChangedEventArgs&lt;SellaNex.Composer.Common.NamedValueViewVM&gt;' event arguments.
		/// </summary>
		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Composer.Common.NamedValueViewVM> HeightEditorChanged;
		
		/// <summary>
		/// Raiser of the 'HeightEditorChanged' event.
		/// </summary>
		/// <param name="refOldValue">Value of the 'HeightEditor' property before modification.</param>
		/// <param name="refNewValue">Value of the 'HeightEditor' property after modification.</param>
		protected void RaiseHeightEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue)
		{
			// Raises nothing when HeightEditorChanged has no subscribers.
			if (this.HeightEditorChanged != null)
			{
				this.HeightEditorChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Composer.Common.NamedValueViewVM>(refOldValue, refNewValue));
			}
		}
		
		/// <summary>
		/// Handler called when the 'HeightEditor' property has been changed.
		/// </summary>
		/// <param name="refOldValue">Value of the 'HeightEditor' property before modification.</param>
		/// <param name="refNewValue">Value of the 'HeightEditor' property after modification.</param>
		protected virtual void HandleHeightEditorChanged(SellaNex.Composer.Common.NamedValueViewVM refOldValue, SellaNex.Composer.Common.NamedValueViewVM refNewValue) { }
		
		#endregion

		#endregion		

		#region Constructor

		/// <summary>
		/// Only registers the five view names. The editors stay null until UpdateEditors runs with
		/// a PropertiesView set.
		/// </summary>
		public MapContainerSectionEditorVM()
		{
			// These names must match the names later passed to GetPropertyEditor in UpdateEditors.
			// A name missing here but queried there, or the reverse, leaves the pair out of step.
			AddViewNameToRegister("Latitude", "");
			AddViewNameToRegister("Longitude", "");
			AddViewNameToRegister("Heading", "");
			AddViewNameToRegister("Width", "");
			AddViewNameToRegister("Height", "");
		}

		#endregion

		#region Base Class Override Methods

		protected override void UpdateEditors()
		{
            // The base update runs before this class reads PropertiesView, so anything the base
            // prepares is already in place when the editors are fetched.
            base.UpdateEditors();
			// With no PropertiesView, the five editor properties keep whatever they held before.
			// They are not cleared to null, and no change is raised.
			if(PropertiesView != null)
			{
				// Each assignment goes through its setter. Only an editor whose instance differs
				// from the current one raises HandleXxxChanged, PropertyChanged and the typed
				// event, so an unchanged editor stays silent.
				LatitudeEditor = PropertiesView.GetPropertyEditor("Latitude", null);
				LongitudeEditor = PropertiesView.GetPropertyEditor("Longitude", null);
				// The property is named OrientationEditor, but its editor is looked up under the
				// view name "Heading", the same name registered in the constructor. If one of the
				// two is renamed, the other has to change with it.
				OrientationEditor = PropertiesView.GetPropertyEditor("Heading", null);
				WidthEditor = PropertiesView.GetPropertyEditor("Width", null);
				HeightEditor = PropertiesView.GetPropertyEditor("Height", null);
			}
		}

		#endregion
	}
}
