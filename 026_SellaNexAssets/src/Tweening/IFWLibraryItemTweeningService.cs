using SellaNex.Assets.Common;
using SellaNex.Assets.Services;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SellaNex.Helpers;

namespace SellaNex.Assets.Tweening
{
    public class IFWLibraryItemTweeningService : IIFWLibraryItemTweeningService
    {
        #region Properties

        /// <summary>
        /// Returns the list of TweeningDescription items.
        /// </summary>
        public List<TweeningDescription> TweeningDescriptions { get; protected set; }

        /// <summary>
        /// Returns the timer used to animate properties.
        /// </summary>
        public DispatcherTimer Timer { get; protected set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the IFWLibraryItemTweeningService.
        /// </summary>
        public IFWLibraryItemTweeningService()
        {
            TweeningDescriptions = new List<TweeningDescription>();

            // The timer fires every 20 ms, about 50 steps per second. It is bound to the
            // dispatcher of the constructing thread, so the service should be built on the UI
            // thread.
            Timer = new DispatcherTimer(TimeSpan.FromMilliseconds(20),
                                        DispatcherPriority.Normal,
                                        OnTimer,
                                        Dispatcher.CurrentDispatcher);
            // The timer is stopped at once so it runs only while animations are pending.
            Timer.Stop();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Animates a double property of a library item given a target value and a duration.
        /// </summary>
        public void AnimateProperty(IFWAbstractLibraryItem refSource, string strPropertyName, double dTargetValue, TimeSpan timDuration)
        {
            TweeningDescription td = new TweeningDescription(refSource, strPropertyName, dTargetValue, timDuration);
            TweeningDescriptions.Add(td);
            // Only the first pending animation starts the timer; it is stopped again when the list
            // empties.
            if (TweeningDescriptions.Count == 1)
            {
                Timer.Start();
            }
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Called when the timer ticks.
        /// </summary>
        public void OnTimer(Object sender, EventArgs args)
        {
            // The loop walks a copy because finished descriptions are removed from the live list
            // during iteration.
            List<TweeningDescription> descriptions = TweeningDescriptions.ToList();
            DateTime currentTime = DateTime.Now;
            foreach (TweeningDescription td in descriptions)
            {
                // Check whether the animation should be terminated
                if (currentTime >= td.EndTime)
                {
                    td.Target.SetProperty(td.PropertyName, td.EndValue);
                    TweeningDescriptions.Remove(td);
                }
                else
                {
                    // Animate the property value
                    double progress = (currentTime - td.StartTime).TotalMilliseconds / (td.EndTime - td.StartTime).TotalMilliseconds;
                    // Quadratic interpolation of animated property
                    double p = progress * progress;
                    // Ease-in. Example: from 0 to 100 at half time, progress 0.5 squared gives
                    // 0.25, so the value is 25.
                    double currentValue = (td.EndValue - td.StartValue) * p + td.StartValue;
                    td.Target.SetProperty(td.PropertyName, currentValue);
                }
            }

            // Stop timer if no more animation is needed
            if (TweeningDescriptions.Count == 0)
            {
                Timer.Stop();
            }
        }
        #endregion
    }
}
