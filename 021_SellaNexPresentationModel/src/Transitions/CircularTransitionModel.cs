/*
 * Circular transition that adds a Direction to the base transition's Duration and uses the same
 * change pattern. The setter asks ValidateDirectionChange, stores the value, runs the
 * HandleDirectionChanged hook, then raises the generic and the typed change notifications.
 * FillPropertiesFrom chains to the base copy before taking the source's Direction.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Presentation.Model.Transitions
{
	/// <summary>
	/// Defines 'circular' transition.
	/// </summary>
	public class CircularTransitionModel : TransitionModel
	{
		#region Direction Property

		/// <summary>
		/// Gets or sets the Direction.
		/// </summary>
		public CircularDirectionEnumType Direction
		{
			get
			{
				return m_refDirection;
			}
			set
			{
				CircularDirectionEnumType refOldValue = m_refDirection;
				// The default validation rejects the current value, so assigning it runs no hook
				// and raises no event.
				if (ValidateDirectionChange(refOldValue, value))
				{
					m_refDirection = value;
					HandleDirectionChanged(refOldValue, m_refDirection);
					NotifyPropertyChanged("Direction", refOldValue, value);
					RaiseDirectionChanged(refOldValue, m_refDirection);
				}
			}
		}

		/// <summary>
		/// No initializer, so a new instance starts at the enum's zero value.
		/// </summary>
		protected CircularDirectionEnumType m_refDirection;

		public event IFWPropertyChangedEventHandler<CircularDirectionEnumType> DirectionChanged;
		protected void RaiseDirectionChanged(CircularDirectionEnumType refOldValue, CircularDirectionEnumType refNewValue)
		{
			if (this.DirectionChanged != null)
			{
				this.DirectionChanged(this, new IFWPropertyChangedEventArgs<CircularDirectionEnumType>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateDirectionChange(CircularDirectionEnumType refOldValue, CircularDirectionEnumType refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleDirectionChanged(CircularDirectionEnumType refOldValue, CircularDirectionEnumType refNewValue)
		{
		}

		#endregion

		#region AbstractModel overrides

		protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);

			if (refObj is CircularTransitionModel)
			{
				CircularTransitionModel src = refObj as CircularTransitionModel;

				// Copied through the setter, so events fire only when the source's direction
				// differs from this one.
				this.Direction = src.Direction;
			}
		}

		#endregion
	}
}
