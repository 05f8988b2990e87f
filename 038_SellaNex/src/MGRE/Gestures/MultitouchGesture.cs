using System;
using System.Linq;
using System.Windows.Input;

namespace SellaNex.MGRE.Gestures
{
    /// <summary>
    /// Base for gestures that are bound to commands through MultitouchGestureBinding. Subclasses
    /// supply their XML specification.
    /// </summary>
    public abstract class MultitouchGesture : InputGesture
    {
        #region Public properties

        /// <summary>
        /// Returns the MultitouchGestureName that is identifying the gesture.
        /// </summary>
        public virtual MultitouchGestureName GestureName
        {
            get
            {
                return m_refGestureName;
            }
            set
            {
                m_refGestureName = value;
            }
        }

        /// <summary>
        /// Returns parent multitouch gesture binding.
        /// </summary>
        public MultitouchGestureBinding OwnerGestureBinding { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the XML specification of the gesture.
        /// </summary>
        public abstract string GetXMLGestureSpecification();

        #region Overriden from InputGesture

        /// <summary>
        /// Determines whether the MultitouchGesture matches the user input event.
        /// </summary>
        /// <param name="targetElement">Target element of this event.</param>
        /// <param name="inputEventArgs">Event argument.</param>
        /// <returns>true if event matches with binding, false otherwise.</returns>
        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            bool bIsAMatch = false;

            if (inputEventArgs is MultitouchGestureEventArgs)
            {
                MultitouchGestureEventArgs refMultitouchArgs = inputEventArgs as MultitouchGestureEventArgs;
                // The args carry the gesture name as a string, so it is compared with the ToString
                // text of this gesture's name. string.CompareTo is case-sensitive and
                // culture-aware.
                bIsAMatch = (refMultitouchArgs.GestureName.CompareTo(this.GestureName.ToString()) == 0);

                if (bIsAMatch && this.OwnerGestureBinding != null)
                {
                    // On a match the args become the binding's CommandParameter, so the command
                    // receives the gesture data.
                    this.OwnerGestureBinding.CommandParameter = refMultitouchArgs;
                }
            }

            return bIsAMatch;
        }

        #endregion

        #endregion

        #region Protected methods
        
        /// <summary>
        /// Checks if the double value is too high or too low for the Command.
        /// </summary>
        /// <param name="dValue">Value of the manipulation.</param>
        /// <returns>The new value for the manipulation.</returns>
        protected double CheckDoubleValue(double dValue)
        {
            // Clamps the value to the range -1e9 to 1e9. For example, 2.5e9 becomes 1e9 and -3e9
            // becomes -1e9. Values inside the range pass unchanged, and NaN fails both tests and
            // is returned as is.
            double dMaxAdminissibleValue = 1000000000;   // Admissible value arbitrarily fixed to 10^9.

            if (dValue > dMaxAdminissibleValue)
            {
                dValue = dMaxAdminissibleValue;
            }
            else if (dValue < -dMaxAdminissibleValue)
            {
                dValue = -dMaxAdminissibleValue;
            }

            return dValue;
        }
        #endregion

        #region Protected attributes

        /// <summary>
        /// Name of the multitouch gesture.
        /// </summary>
        protected MultitouchGestureName m_refGestureName;

        #endregion
    }
}
