/*
 * Action model carrying the Duration of a flip, a TimeSpan that starts at one second. Its setter
 * accepts only values that differ from the current one and are not negative, then stores the
 * value, runs the hook and raises both notifications; copying from another instance uses the same
 * setter.
 */
using System;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Actions
{
    public class FlipPresentationModel : ActionModel
    {
        #region Duration Property


        public TimeSpan Duration
        {
            get
            {
                return m_refDuration;
            }
            set
            {
                TimeSpan refOldValue = m_refDuration;
                if (ValidateDurationChange(refOldValue, value))
                {
                    m_refDuration = value;
                    HandleDurationChanged(refOldValue, m_refDuration);

                    NotifyPropertyChanged("Duration", refOldValue, value);
                    RaiseDurationChanged(refOldValue, m_refDuration);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<TimeSpan> DurationChanged;
        protected void RaiseDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (DurationChanged != null)
            {
                this.DurationChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateDurationChange(TimeSpan refOldValue, TimeSpan refRequestedValue)
        {
            // Worked cases: with the current value at 1 s, assigning 1 s or -0.5 s is silently
            // ignored, while 0 s or 2 s is stored and notified. A zero duration is allowed.
            return (refOldValue != refRequestedValue && refRequestedValue.TotalSeconds >= 0);
        }
        protected virtual void HandleDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
        }

        #endregion Duration Property

        /// <summary>
        /// Default of 1000 ms, kept by a fresh instance until a differing, non-negative value is
        /// assigned.
        /// </summary>
        protected TimeSpan m_refDuration = TimeSpan.FromMilliseconds(1000);

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is FlipPresentationModel)
            {
                FlipPresentationModel givenFlipAction = refObj as FlipPresentationModel;
                if (givenFlipAction != null)
                {
                    // Goes through the setter's check, so a source duration equal to this one, or
                    // a negative one, leaves this value as it is and raises nothing.
                    Duration = givenFlipAction.Duration;
                }
            }
        }
    }

}
