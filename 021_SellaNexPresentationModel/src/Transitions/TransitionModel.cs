/*
 * Abstract base for the transition models, holding the Duration that every subclass inherits and
 * copying it when a model is filled from another. Subclasses extend FillPropertiesFrom by calling
 * this version first and then copying their own settings.
 */
using System;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;

namespace SellaNex.Presentation.Model.Transitions
{
	/// <summary>
	/// Defines a base class used to deal with transitions SEEDS file.
	/// </summary>
	public abstract class TransitionModel : Common.AbstractModel
	{
		#region Duration Property

		/// <summary>
		/// Gets or sets the Duration.
		/// </summary>
		public TimeSpan Duration
		{
			get
			{
				return m_refDuration;
			}
			set
			{
				TimeSpan refOldValue = m_refDuration;
				// Validation returns false for an equal TimeSpan, so setting the same duration
				// raises no events; subclasses may override it to reject other values.
				if (ValidateDurationChange(refOldValue, value))
				{
					m_refDuration = value;
					HandleDurationChanged(refOldValue, m_refDuration);
					NotifyPropertyChanged("Duration", refOldValue, value);
					RaiseDurationChanged(refOldValue, m_refDuration);
				}
			}
		}

		/// <summary>
		/// Raised last, after the hook and NotifyPropertyChanged, carrying the old and new
		/// durations.
		/// </summary>
		public event IFWPropertyChangedEventHandler<TimeSpan> DurationChanged;
		protected void RaiseDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
		{
			if (this.DurationChanged != null)
			{
				this.DurationChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateDurationChange(TimeSpan refOldValue, TimeSpan refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
		{
		}

		#endregion

		#region AbstractModel overrides

		protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);

			// Only another TransitionModel supplies a Duration; for any other object the current
			// duration stays.
			if (refObj is TransitionModel)
			{
				TransitionModel src = refObj as TransitionModel;

				this.Duration = src.Duration;
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// New transitions last one second until Duration is set.
		/// </summary>
		protected TimeSpan m_refDuration = TimeSpan.FromMilliseconds(1000);

		#endregion
	}
}
