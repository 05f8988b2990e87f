/*
 * Decides by name whether a custom event matches this gesture, and on a match passes the event
 * args to the owning binding as its command parameter.
 */
using System;
using System.Windows.Input;

namespace SellaNex.Input.CustomEvent
{
    public class IFWCustomEventInputGesture : InputGesture
    {
        /// <summary>
        /// Returns the event name that is identifying the gesture.
        /// </summary>

        public string EventName { get; set; }

        /// <summary>
        /// Returns parent input binding.
        /// </summary>
        public InputBinding InputBinding { get; set; }

        public override bool Matches(object refTargetElement, InputEventArgs refEventArgs)
        {
            bool bIsAMatch = false;

            if (refEventArgs is IFWCustomEventInputEventArgs)
            {
                IFWCustomEventInputEventArgs refMultitouchArgs = refEventArgs as IFWCustomEventInputEventArgs;

                if (refMultitouchArgs != null && !string.IsNullOrEmpty(this.EventName) &&
                    !string.IsNullOrEmpty(refMultitouchArgs.EventName))
                {
                    // Names are compared ordinally ignoring case, so a gesture named "Next"
                    // matches an event "NEXT"; an empty name on either side never matches.
                    bIsAMatch = this.EventName.Equals(refMultitouchArgs.EventName, StringComparison.OrdinalIgnoreCase);

                    if (bIsAMatch && this.InputBinding != null)
                    {
                        // Gives the bound command the matching args as its parameter.
                        this.InputBinding.CommandParameter = refMultitouchArgs;
                    }
                }
            }

            return bIsAMatch;
        }
    }
}
