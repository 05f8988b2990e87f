/*
 * Wipe transition with a Direction that defaults to LeftToRight, layered on the base transition's
 * Duration. The Direction setter goes through ValidateDirectionChange, the HandleDirectionChanged
 * hook, NotifyPropertyChanged and the DirectionChanged event, in that order. FillPropertiesFrom
 * reuses the setter, so a copy from another wipe raises the same notifications.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Presentation.Model.Transitions
{
	/// <summary>
	/// Defines 'wipe' transition.
	/// </summary>
	public class WipeTransitionModel : TransitionModel
	{
		#region Direction Property

		/// <summary>
		/// Gets or sets the Direction.
		/// </summary>
		public DirectionEnumType Direction
		{
			get
			{
				return m_refDirection;
			}
			set
			{
				DirectionEnumType refOldValue = m_refDirection;
				// Default validation passes any value other than the current one; for example,
				// assigning LeftToRight while it is already LeftToRight is silently dropped.
				if (ValidateDirectionChange(refOldValue, value))
				{
					m_refDirection = value;
					HandleDirectionChanged(refOldValue, m_refDirection);
					NotifyPropertyChanged("Direction", refOldValue, value);
					RaiseDirectionChanged(refOldValue, m_refDirection);
				}
			}
		}

		protected DirectionEnumType m_refDirection = DirectionEnumType.LeftToRight;

		public event IFWPropertyChangedEventHandler<DirectionEnumType> DirectionChanged;
		protected void RaiseDirectionChanged(DirectionEnumType refOldValue, DirectionEnumType refNewValue)
		{
			// The null check lets the property change when no handler is subscribed.
			if (this.DirectionChanged != null)
			{
				this.DirectionChanged(this, new IFWPropertyChangedEventArgs<DirectionEnumType>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateDirectionChange(DirectionEnumType refOldValue, DirectionEnumType refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleDirectionChanged(DirectionEnumType refOldValue, DirectionEnumType refNewValue)
		{
		}

		#endregion

		#region AbstractModel overrides

		protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);

			if (refObj is WipeTransitionModel)
			{
				WipeTransitionModel src = refObj as WipeTransitionModel;

				// Plain enum copy; Duration was already copied by the base call.
				this.Direction = src.Direction;
			}
		}

		#endregion
	}
}
