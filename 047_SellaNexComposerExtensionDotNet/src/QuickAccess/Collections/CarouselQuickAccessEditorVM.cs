using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Collections
{
	/// <summary>
	/// Represents the quick access view model to a Carousel view model quick access editor.
	/// </summary>
	public class CarouselQuickAccessEditorVM : CollectionWithItemSizeQuickAccessEditorVM
	{
		#region Fields

		/// <summary>
		/// The orientation editor.
		/// </summary>
		protected NamedValueViewVM m_refOrientationEditor;

		/// <summary>
		/// The view angle editor.
		/// </summary>
		protected NamedValueViewVM m_refViewAngleEditor;

		/// <summary>
		/// The diameter editor.
		/// </summary>
		protected NamedValueViewVM m_refDiameterEditor;

		#endregion

		#region Orientation editor

		/// <summary>
		/// Gets or sets the orientation editor.
		/// </summary>
		public NamedValueViewVM OrientationEditor
		{
			get
			{
				return m_refOrientationEditor;
			}
			set
			{
				NamedValueViewVM refOldValue = m_refOrientationEditor;
				// A change is applied only when validation passes; by default that means a
				// different reference, so assigning the same instance raises no notification. Null
				// is accepted as a new value.
				if (ValidateOrientationEditorChange(refOldValue, value))
				{
					m_refOrientationEditor = value;
					// The override hook runs after the field is stored and before any
					// notification, so a subclass can react before bindings and event subscribers
					// observe the new editor.
					HandleOrientationEditorChanged(refOldValue, m_refOrientationEditor);
					NotifyPropertyChanged("OrientationEditor");
					// The typed event fires after the generic property notification and carries
					// both the old and the new editor.
					RaiseOrientationEditorChanged(refOldValue, m_refOrientationEditor);
				}
			}
		}

		/// <summary>
		/// Occurs when the orientation editor changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<NamedValueViewVM> OrientationEditorChanged;

		/// <summary>
		/// Raises the orientation editor changed event.
		/// </summary>
		protected void RaiseOrientationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
		{
			// The delegate is copied to a local so that an unsubscription on another thread
			// between the null check and the call cannot cause a null invocation.
			IFWPropertyChangedEventHandler<NamedValueViewVM> refHandler = OrientationEditorChanged;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Validates the orientation editor change.
		/// </summary>
		protected virtual bool ValidateOrientationEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
		{
			// Comparison is by reference only; two distinct editors with equal content still count
			// as a change. Overrides may add further conditions.
			return !ReferenceEquals(refOldValue, refRequestedValue);
		}

		/// <summary>
		/// Handles the orientation editor change.
		/// </summary>
		protected virtual void HandleOrientationEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
		{
		}

		#endregion

		#region View angle editor

		/// <summary>
		/// Gets or sets the view angle editor.
		/// </summary>
		public NamedValueViewVM ViewAngleEditor
		{
			get
			{
				return m_refViewAngleEditor;
			}
			set
			{
				NamedValueViewVM refOldValue = m_refViewAngleEditor;
				// Same rules as the orientation editor: reference change only, hook before
				// notifications.
				if (ValidateViewAngleEditorChange(refOldValue, value))
				{
					m_refViewAngleEditor = value;
					HandleViewAngleEditorChanged(refOldValue, m_refViewAngleEditor);
					NotifyPropertyChanged("ViewAngleEditor");
					RaiseViewAngleEditorChanged(refOldValue, m_refViewAngleEditor);
				}
			}
		}

		/// <summary>
		/// Occurs when the view angle editor changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<NamedValueViewVM> ViewAngleEditorChanged;

		/// <summary>
		/// Raises the view angle editor changed event.
		/// </summary>
		protected void RaiseViewAngleEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
		{
			IFWPropertyChangedEventHandler<NamedValueViewVM> refHandler = ViewAngleEditorChanged;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Validates the view angle editor change.
		/// </summary>
		protected virtual bool ValidateViewAngleEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
		{
			return !ReferenceEquals(refOldValue, refRequestedValue);
		}

		/// <summary>
		/// Handles the view angle editor change.
		/// </summary>
		protected virtual void HandleViewAngleEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
		{
		}

		#endregion

		#region Diameter editor

		/// <summary>
		/// Gets or sets the diameter editor.
		/// </summary>
		public NamedValueViewVM DiameterEditor
		{
			get
			{
				return m_refDiameterEditor;
			}
			set
			{
				NamedValueViewVM refOldValue = m_refDiameterEditor;
				// Same rules as the orientation editor: reference change only, hook before
				// notifications.
				if (ValidateDiameterEditorChange(refOldValue, value))
				{
					m_refDiameterEditor = value;
					HandleDiameterEditorChanged(refOldValue, m_refDiameterEditor);
					NotifyPropertyChanged("DiameterEditor");
					RaiseDiameterEditorChanged(refOldValue, m_refDiameterEditor);
				}
			}
		}

		/// <summary>
		/// Occurs when the diameter editor changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<NamedValueViewVM> DiameterEditorChanged;

		/// <summary>
		/// Raises the diameter editor changed event.
		/// </summary>
		protected void RaiseDiameterEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
		{
			IFWPropertyChangedEventHandler<NamedValueViewVM> refHandler = DiameterEditorChanged;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Validates the diameter editor change.
		/// </summary>
		protected virtual bool ValidateDiameterEditorChange(NamedValueViewVM refOldValue, NamedValueViewVM refRequestedValue)
		{
			return !ReferenceEquals(refOldValue, refRequestedValue);
		}

		/// <summary>
		/// Handles the diameter editor change.
		/// </summary>
		protected virtual void HandleDiameterEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Updates the editors.
		/// </summary>
		protected override void UpdateEditors()
		{
			// The base editors are refreshed first, so handlers raised by the assignments below
			// see base editors that are already current.
			base.UpdateEditors();
			// When there is no properties view the three editors keep their previous instances
			// rather than being cleared to null.
			if (PropertiesView != null)
			{
				// The "Axis" property backs the orientation editor; the other two use names
				// matching their editors. Each assignment goes through the property setter, so
				// listeners are notified only when the returned editor is a different instance.
				OrientationEditor = PropertiesView.GetPropertyEditor("Axis", null);
				ViewAngleEditor = PropertiesView.GetPropertyEditor("ViewAngle", null);
				DiameterEditor = PropertiesView.GetPropertyEditor("Diameter", null);
			}
		}

		#endregion
	}
}
