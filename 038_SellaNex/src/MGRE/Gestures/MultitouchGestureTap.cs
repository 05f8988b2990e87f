using System;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.MGRE.Gestures
{
    /// <summary>
    /// Represents a specification of MultitouchGestureTap.
    /// </summary>
    public class MultitouchGestureTap : MultitouchGesture
    {
        #region Public interface

        /// <summary>
        /// Constructs an instance of a MultitouchGestureTap
        /// </summary>
        public MultitouchGestureTap()
        {
            m_refGestureName = MultitouchGestureName.Tap; // defines the name of this specific gesture
            UseCentimeters = true;
            DisplacementThreshold = 0.5;
            // Duration is in milliseconds and is written without CheckDoubleValue or invariant
            // formatting, so its text follows the current culture.
            DurationThreshold = 750; // in ms
        }

        /// <summary>
        /// USE IN THE DESIGNER. Set if the values in DistanceThreshold of DisplacementThreshold properties must be coded in centimetre
        /// </summary>
        public bool UseCentimeters
        {
            get;
            set;
        }

        /// <summary>
        /// Represents the minimum number of contact points that constitute a tap. By default only one point is accepted.
        /// </summary>
        public int MinContactPoints 
        {
            get
            {
                return m_nMinContactPoint;
            }
            set
            {
                // Same Min <= Max rule as the static posture: the setter adjusts the other bound.
                m_nMinContactPoint = value;
                if (m_nMinContactPoint > m_nMaxContactPoint)
                {
                    m_nMaxContactPoint = m_nMinContactPoint;
                }
            }
        }

        /// <summary>
        /// Represents the maximum number of contact points that constitute a tap. By default it is 1.
        /// </summary>
        public int MaxContactPoints
        {
            get
            {
                return m_nMaxContactPoint;
            }
            set
            {
                m_nMaxContactPoint = value;
                if (m_nMinContactPoint > m_nMaxContactPoint)
                {
                    m_nMinContactPoint = m_nMaxContactPoint;
                }
            }
        }

        /// <summary>
        /// USE IN THE DESIGNER. Represents the duration threshold the area object can stay inside the area zone characterized by a point center and a radius.
        /// </summary>
        public double DurationThreshold
        {
            get;
            set;
        }

        /// <summary>
        /// USE IN THE DESIGNER. Represents the maximum displacement allowed of the area object farthest away during a period of Duration
        /// </summary>
        public double DisplacementThreshold
        {
            get;
            set;
        }

        /// <summary>
        /// Represents the name of this instance of a gesture.
        /// </summary>
        public override MultitouchGestureName GestureName
        {
            get
            {
                return m_refGestureName;
            }
        }

        /// <summary>
        /// Creates an XML specification of the instance it is called from.
        /// </summary>
        /// <returns>A XML description of this class</returns>
        public override string GetXMLGestureSpecification()
        {
            string gestureXML;
            double dDisplacementThreshold = UseCentimeters ? PropertyHelper.ConvertCentimetersToPixels(DisplacementThreshold) : DisplacementThreshold;

            gestureXML = "<Tap>" +
                         "<MinContactPoints Value=\"" + MinContactPoints.ToString() + "\" />" + 
                         "<MaxContactPoints Value=\"" + MaxContactPoints.ToString() + "\" />" + 
                         "<Displacement Value=\"" + CheckDoubleValue(dDisplacementThreshold).ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\" />" + 
                         "<Duration Value=\"" + DurationThreshold.ToString() + "\" />" +
                         "</Tap>";
            return gestureXML;
        }

        /// <summary>
        /// Check if the evaluating parameters are satisfied to have a match for a gesture.
        /// </summary>
        /// <param name="targetElement">An instance of the gesture recognizer that handle this gesture.</param>
        /// <param name="inputEventArgs">Represents an instance of a MultitouchGestureEventArgs evaluated.</param>
        /// <returns>True if gesture has been recognized false otherwise.</returns>
        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            bool bGestureMatched = false;
            if (inputEventArgs as MultitouchGestureEventArgs != null)
            {
                MultitouchGestureEventArgs mtInfo = inputEventArgs as MultitouchGestureEventArgs;
                if (mtInfo.EventType == MultitouchGestureEventType.MT_Detect)
                {
                    // Spec string is "Tap:Min:Max", e.g. "Tap:1:1" with defaults; only MT_Detect
                    // events are considered.
                    string strGestureSpecification = this.GestureName + ":" + this.MinContactPoints + ":" + this.MaxContactPoints;
                    bGestureMatched = mtInfo.GestureName.CompareTo(strGestureSpecification) == 0;
                    if (bGestureMatched)
                    {
                        this.OwnerGestureBinding.CommandParameter = mtInfo;
                    }
                }
            }
            return bGestureMatched;
        }
        #endregion

        #region
        int m_nMinContactPoint = 1;
        /// <summary>
        /// Default range is exactly one contact point.
        /// </summary>
        int m_nMaxContactPoint = 1;
        #endregion
    }
}
