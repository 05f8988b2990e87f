using System;
using System.Windows.Input;
using System.Windows;
using System.Globalization;

namespace SellaNex.MGRE.Gestures
{
    /// <summary>
    /// Grab multitouch gesture.
    /// </summary>
    public class MultitouchGestureGrab : MultitouchGesture
    {
        #region Constructors
        /// <summary>
        /// Creates a Grab multitouch gesture instance with default parameters.
        /// By default, you need to press with two fingers into a circle of ray 2cm
        /// to initiate the gesture.
        /// </summary>
        public MultitouchGestureGrab()
        {
            // Defaults: at least two contacts, a 2 cm distance threshold converted to pixels when
            // the specification is built, and a scale factor of 0.8.
            m_refGestureName = MultitouchGestureName.Grab;
            this.UseCentimeters = true;
            this.DistanceThreshold = 2;
            this.ScaleThreshold = 0.8;
        }
        #endregion

        #region Override methods
        /// <summary>
        /// Returns the XML gesture description.
        /// </summary>
        /// <returns>The XML gesture description.</returns>
        public override string GetXMLGestureSpecification()
        {
            // conversion in pixels if centimeters unit used
            double distThreshold = (this.UseCentimeters) ?
                PropertyHelper.ConvertCentimetersToPixels(this.DistanceThreshold) :
                this.DistanceThreshold;

            // Counts are written with the current culture, while the doubles use invariant
            // formatting so the decimal separator is always a dot, for example 0.8.
            string minContactPoints = this.MinContactPoints.ToString();
            string maxContactPoints = this.MaxContactPoints.ToString();
            string maxDist = CheckDoubleValue(distThreshold).ToString(NumberFormatInfo.InvariantInfo);
            string scaleFactor = CheckDoubleValue(ScaleThreshold).ToString(NumberFormatInfo.InvariantInfo);

            // The element names here are the format the native engine reads; renaming any of them
            // changes the gesture description it receives.
            return "<Grab>" +
                "<MinContactPoints Value=\"" + minContactPoints + "\" />" +
                "<MaxContactPoints Value=\"" + maxContactPoints + "\" />" +
                "<MaxDistance Value=\"" + maxDist + "\" />" +
                "<ScaleFactor Value=\"" + scaleFactor + "\" />" +
                "</Grab>";
        }

        /// <summary>
        /// Determines if the target element should receive any event by evaluating
        /// the inputs on this element.
        /// Checks if the given RawInput Event matches the gesture registered.
        /// </summary>
        /// <param name="targetElement">The object element on which the event was raised.</param>
        /// <param name="inputEventArgs">The WPF event raised.</param>
        /// <returns>True if the event matches the gesture. False else.</returns>
        public override bool Matches(Object targetElement, InputEventArgs inputEventArgs)
        {
            bool bRslt = false;

            // Only gesture events qualify; any other input event type never matches.
            if (inputEventArgs is MultitouchGestureEventArgs)
            {
                MultitouchGestureEventArgs rawMultitouchEvtArgs = inputEventArgs as MultitouchGestureEventArgs;
                // Only the appear event can match, so update, disappear and delete events for the
                // same gesture never trigger the binding.
                if (rawMultitouchEvtArgs.EventType == MultitouchGestureDevice.EVENTTYPE_APPEAR)
                {
                    // Ordinal comparison of the raw name with the enum name, so a matching name
                    // must spell the enum value exactly.
                    bRslt = (rawMultitouchEvtArgs.GestureName.CompareTo(this.GestureName.ToString()) == 0);
                    // The matched event is stored on the owning binding as its command parameter,
                    // so the command receives the raw gesture data.
                    if (bRslt)
                    {
                        // pass the raw Multitouch event to the executed command
                        this.OwnerGestureBinding.CommandParameter = rawMultitouchEvtArgs;
                    }
                }
            }
            return bRslt;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set if the thresholds are in centimeter unit, by default set to true (centimeters used)
        /// false to use pixels.
        /// </summary>
        public bool UseCentimeters
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults give a range of 2 up to int.MaxValue contact points, so no upper limit unless
        /// one is set.
        /// </summary>
        private int m_nMinContactPoint = 2;
        /// <summary>
        /// Set the minimum number of touch points required to perform this gesture.
        /// Must be greater or equal than 2.
        /// </summary>
        public int MinContactPoints
        {
            get
            {
                return m_nMinContactPoint;
            }
            set
            {
                // Raising the minimum above the maximum drags the maximum up with it, for example
                // min 5 with max 3 gives 5 to 5.
                m_nMinContactPoint = value;
                if (m_nMinContactPoint > m_nMaxContactPoint)
                {
                    m_nMaxContactPoint = m_nMinContactPoint;
                }
            }
        }

        private int m_nMaxContactPoint = int.MaxValue;
        /// <summary>
        /// Set the maximum number of touch points required to perform this gesture.
        /// Must be greater or equal than 2.
        /// </summary>
        public int MaxContactPoints
        {
            get
            {
                return m_nMaxContactPoint;
            }
            set
            {
                // Lowering the maximum below the minimum drags the minimum down, so the last value
                // assigned always wins and min never exceeds max.
                m_nMaxContactPoint = value;
                if (m_nMinContactPoint > m_nMaxContactPoint)
                {
                    m_nMinContactPoint = m_nMaxContactPoint;
                }
            }
        }

        /// <summary>
        /// Set the maximum distance between the initial touch point and the center of gravity of the shape.
        /// </summary>
        public double DistanceThreshold
        {
            get;
            set;
        }

        /// <summary>
        /// Set the size of the initial shape.
        /// </summary>
        public double ScaleThreshold
        {
            get;
            set;
        }

        /// <summary>
        /// Get the string identifier of the gesture.
        /// </summary>
        public override MultitouchGestureName GestureName
        {
            get
            {
                return m_refGestureName;
            }
        }
        #endregion
    }
}
