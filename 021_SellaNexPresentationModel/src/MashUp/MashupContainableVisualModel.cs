using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Presentation.Model.MashUp
{
	/// <summary>
	/// Adds the placement data for a visual that can be dropped into a container. TargetLayer names
	/// the layer to receive it, and CreateAsCollectionSibling chooses sibling placement.
	/// </summary>
	public class MashupContainableVisualModel : MashupVisualModel
	{
		public string TargetLayer
		{
			get
			{
				return m_refTargetLayer;
			}

			set
			{
				var refOldValue = m_refTargetLayer;
				// A repeated or unchanged layer name raises nothing. A null layer is allowed and
				// leaves the value unset.
				if (ValidateTargetLayerChange(refOldValue, value))
				{
					m_refTargetLayer = value;

					HandleTargetLayerChanged(refOldValue, m_refTargetLayer);

					NotifyPropertyChanged("TargetLayer");
					RaiseTargetLayerChanged(refOldValue, m_refTargetLayer);
				}
			}
		}

		protected string m_refTargetLayer = null;

		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> TargetLayerChanged;

		protected void RaiseTargetLayerChanged(string refOldValue, string refNewValue)
		{
			if (TargetLayerChanged != null)
			{
				TargetLayerChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Call on set property, return true to validate the property change
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refRequestedValue">Requested value</param>
		/// <returns>Return true to validate the change</returns>

		protected virtual bool ValidateTargetLayerChange(string refOldValue, string refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		public bool CreateAsCollectionSibling
		{
			get
			{
				return m_refCreateAsCollectionSibling;
			}

			set
			{
				var refOldValue = m_refCreateAsCollectionSibling;
				// This defaults to false. Setting false on a new instance is rejected by the
				// guard, so no notification fires.
				if (ValidateCreateAsCollectionSiblingChange(refOldValue, value))
				{
					m_refCreateAsCollectionSibling = value;

					HandleCreateAsCollectionSiblingChanged(refOldValue, m_refCreateAsCollectionSibling);

					NotifyPropertyChanged("CreateAsCollectionSibling");
					RaiseCreateAsCollectionSiblingChanged(refOldValue, m_refCreateAsCollectionSibling);
				}
			}
		}

		protected bool m_refCreateAsCollectionSibling = false;

		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> CreateAsCollectionSiblingChanged;

		protected void RaiseCreateAsCollectionSiblingChanged(bool refOldValue, bool refNewValue)
		{
			if (CreateAsCollectionSiblingChanged != null)
			{
				CreateAsCollectionSiblingChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Call on set property, return true to validate the property change
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refRequestedValue">Requested value</param>
		/// <returns>Return true to validate the change</returns>

		protected virtual bool ValidateCreateAsCollectionSiblingChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Call after change (when ValidateTargetLayerChange return true)
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refNewValue">New value</param>

		protected virtual void HandleTargetLayerChanged(string refOldValue, string refNewValue)
		{
		}

		/// <summary>
		/// Call after change (when ValidateCreateAsCollectionSiblingChange return true)
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refNewValue">New value</param>

		protected virtual void HandleCreateAsCollectionSiblingChanged(bool refOldValue, bool refNewValue)
		{
		}

		/// <summary>
		/// With the parameterless path, TargetLayer stays null and the sibling flag stays false
		/// until they are set.
		/// </summary>
		public MashupContainableVisualModel()
			: base()
		{
		}



		/// <summary>
		/// The placement properties are not set here. Callers must assign them after construction.
		/// </summary>
		public MashupContainableVisualModel(string strName, MashupBuilderProcessingContext refContext, ContainableVisualModel refContainableVisualModel)
			: base(strName, refContext, refContainableVisualModel)
		{
		}
	}
}
