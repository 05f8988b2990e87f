using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Dependencies
{
	#region ContainableVisualReferenceModel
	/// <summary>
	/// This class represent a reference for an conainable visual
	/// </summary>
	public class ContainableVisualReferenceModel : VisualReferenceModel
	{

	#region Register.Automatic property 'Container'
		/// <summary>
		/// This property's the visual's container
		/// </summary>
		protected string m_strContainer;

		/// <summary>
		/// This property's the visual's container
		/// </summary>
		public string Container
		{
			// Holds the container as a string value, not a link to the container model.
			get
			{
				return m_strContainer;
			}

			set
			{
				string refOldValue = m_strContainer;

				// Change detection goes through the virtual validator, so subclasses decide which
				// assignments fire notifications.
				if (ValidateContainerChange(refOldValue, value))
				{
					// Interned as with the other reference strings; null stays null.
					m_strContainer = value != null ? string.Intern(value) : null;
					HandleContainerChanged(refOldValue, m_strContainer);
					NotifyPropertyChanged("Container", refOldValue, m_strContainer);
					RaiseContainerChanged(refOldValue, m_strContainer);
				}
			}
		}
		#endregion
		#region Register.Event 'ContainerChanged'
		/// <summary>
		/// Events triggered when the property 'Container changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<string> ContainerChanged;

		/// <summary>
		/// Triggers the event 'Container changed'. 
		/// </summary>
		/// <param name="refOldValue">The old value of the property 'Container'.</param>
		/// <param name="refNewValue">The new value of the property 'Container'.</param>
		protected void RaiseContainerChanged(string refOldValue, string refNewValue)
		{
			if (ContainerChanged != null)
			{
				ContainerChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}
		#endregion

		#region Constructor

		public ContainableVisualReferenceModel()
		{

		}

		/// <summary>
		/// Constructor from a ContainableVisualModel
		/// </summary>
		/// <param name="refContainableVisualModel"></param>
		public ContainableVisualReferenceModel(ContainableVisualModel refContainableVisualModel)
			: base(refContainableVisualModel)
		{
			// Runs after the base constructors have set Name, AbsolutePath and Visual, so
			// Container change handlers see those already filled.
			Container = refContainableVisualModel.Container;
		}
		#endregion

	#region Register.Validate value
		/// <summary>
		/// Default rule: only a value that differs by string comparison is accepted.
		/// </summary>
		protected virtual bool ValidateContainerChange(string refOldValue, string refRequestedValue)
   {
			return refOldValue != refRequestedValue;
		}
		#endregion
	#region Register.Handle
		protected virtual void HandleContainerChanged(string refOldValue, string refNewValue)
   {
		}
		#endregion

		/// <summary>
		/// The whole chain runs base first, so Name, then AbsolutePath and Visual, then Container
		/// are copied in that order.
		/// </summary>
		protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);

			// Container is copied only from another containable reference; a plain visual
			// reference source leaves it as it was.
			if (refObj is ContainableVisualReferenceModel)
			{
				ContainableVisualReferenceModel refContainableVisualReferenceModel = refObj as ContainableVisualReferenceModel;
				Container = refContainableVisualReferenceModel.Container;
			}
		}
	}
	#endregion
}
