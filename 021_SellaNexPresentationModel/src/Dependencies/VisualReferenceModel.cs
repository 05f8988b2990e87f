using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Dependencies
{
	#region VisualReferenceModel
	/// <summary>
	/// This class represent a reference for an visual
	/// </summary>
	public class VisualReferenceModel : CompositeReferenceModel
	{

	#region Register.Automatic property 'AbsolutePath'
		protected string m_strAbsolutePath;

		/// <summary>
		/// Interned like the other strings in this hierarchy so identical paths share storage.
		/// </summary>
		public string AbsolutePath
		{
			get
			{
				return m_strAbsolutePath;
			}

			set
			{
				string refOldValue = m_strAbsolutePath;

				if (ValidateAbsolutePathChange(refOldValue, value))
				{
					m_strAbsolutePath = value != null ? string.Intern(value) : null;
					HandleAbsolutePathChanged(refOldValue, m_strAbsolutePath);
					NotifyPropertyChanged("AbsolutePath", refOldValue, m_strAbsolutePath);
					RaiseAbsolutePathChanged(refOldValue, m_strAbsolutePath);
				}
			}
		}
		#endregion
		#region Register.Event 'AbsolutePathChanged'
		/// <summary>
		/// Events triggered when the property 'AbsolutePath changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<string> AbsolutePathChanged;

		/// <summary>
		/// Triggers the event 'AbsolutePath changed'. 
		/// </summary>
		/// <param name="refOldValue">The old value of the property 'AbsolutePath'.</param>
		/// <param name="refNewValue">The new value of the property 'AbsolutePath'.</param>
		protected void RaiseAbsolutePathChanged(string refOldValue, string refNewValue)
		{
			if (AbsolutePathChanged != null)
			{
				AbsolutePathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}
		#endregion
	#region Register.Automatic property 'Visual'
		/// <summary>
		/// This property's the visual original name
		/// </summary>
		protected string m_strVisual;

		/// <summary>
		/// This property's the visual original name
		/// </summary>
		public string Visual
		{
			get
			{
				return m_strVisual;
			}

			set
			{
				string refOldValue = m_strVisual;

				if (ValidateVisualChange(refOldValue, value))
				{
					m_strVisual = value != null ? string.Intern(value) : null;
					HandleVisualChanged(refOldValue, m_strVisual);
					NotifyPropertyChanged("Visual", refOldValue, m_strVisual);
					RaiseVisualChanged(refOldValue, m_strVisual);
				}
			}
		}
		#endregion
		#region Register.Event 'VisualChanged'
		/// <summary>
		/// Events triggered when the property 'Visual changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<string> VisualChanged;

		/// <summary>
		/// Triggers the event 'Visual changed'. 
		/// </summary>
		/// <param name="refOldValue">The old value of the property 'Visual'.</param>
		/// <param name="refNewValue">The new value of the property 'Visual'.</param>
		protected void RaiseVisualChanged(string refOldValue, string refNewValue)
		{
			if (VisualChanged != null)
			{
				VisualChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}
		#endregion

		#region Constructor
		public VisualReferenceModel()
		{

		}

		/// <summary>
		/// Constructor from a VisualModel
		/// </summary>
		/// <param name="refVisualModel"></param>
		public VisualReferenceModel(VisualModel refVisualModel)
			: base(refVisualModel)
		{
			// The full path is taken once at construction; later moves of the visual do not update
			// this record.
			AbsolutePath = refVisualModel.GetFullPath();
			// Visual stores a string copied from the model, not the model itself, so the record
			// survives the visual being removed.
			Visual = refVisualModel.Visual;
		}
		#endregion

	#region Register.Validate value
		/// <summary>
		/// Default rule is inequality by value; overrides may tighten it.
		/// </summary>
		protected virtual bool ValidateAbsolutePathChange(string refOldValue, string refRequestedValue)
   {
			return refOldValue != refRequestedValue;
		}
		protected virtual bool ValidateVisualChange(string refOldValue, string refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}
		#endregion
	#region Register.Handle
		protected virtual void HandleAbsolutePathChanged(string refOldValue, string refNewValue)
   {
		}
		protected virtual void HandleVisualChanged(string refOldValue, string refNewValue)
		{
		}
		#endregion

		/// <summary>
		/// The base call copies Name first, then the visual fields are copied only from another
		/// visual reference, so filling from a plain composite reference keeps the current path and
		/// visual.
		/// </summary>
		protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);

			if (refObj is VisualReferenceModel)
			{
				VisualReferenceModel refVisualReferenceModel = refObj as VisualReferenceModel;
				// AbsolutePath is assigned before Visual, so AbsolutePathChanged handlers still
				// see the previous Visual.
				AbsolutePath = refVisualReferenceModel.AbsolutePath;
				Visual = refVisualReferenceModel.Visual;
			}
		}
	}
	#endregion
}
