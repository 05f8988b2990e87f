using System;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.MGRE.Gestures
{
    /// <summary>
    /// Represents a specification of a MultitouchGestureStaticPosture.
    /// </summary>
    public class MultitouchGestureStaticPosture : MultitouchGesture
    {
        #region Public interface

        /// <summary>
        /// Constructs an instance of a MultitouchGestureStaticPosture
        /// </summary>
        public MultitouchGestureStaticPosture()
        {
            // Matches compares against this name, so changing it changes the spec string the
            // engine must report.
            m_refGestureName = MultitouchGestureName.StaticPosture; // defines the name of this specific gesture
            UseCentimeters = true;
            // A minimum of 0 combined with the maximum below leaves the distance between contact
            // points effectively unconstrained.
            MinDistanceThreshold = 0; // means that we don't check the wrist topology, i.e. we don't check the distance between two contact points part of the same wrist 
            // double.MaxValue passes through ConvertCentimetersToPixels unchanged, so the "no
            // limit" value is not scaled into an infinity.
            MaxDistanceThreshold = double.MaxValue; // means that we don't check the wrist topology, i.e. we don't check the distance between two contact points part of the same wrist 
            DisplacementThreshold = 0.5; // NOT Checked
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
        /// Represents the minimum number of contact points that constitute a static posture.
        /// </summary>
        public int MinContactPoints 
        {
            // Defaults to 1 contact point minimum and int.MaxValue maximum, so any posture of at
            // least one point qualifies.
            get
            {
                return m_nMinContactPoint;
            }
            set
            {
                // Raising the minimum above the maximum pulls the maximum up, keeping Min <= Max
                // at all times.
                m_nMinContactPoint = value;
                if (m_nMinContactPoint > m_nMaxContactPoint)
                {
                    m_nMaxContactPoint = m_nMinContactPoint;
                }
            }
        }

        /// <summary>
        /// Represents the maximum number of contact points that constitute a static posture.
        /// </summary>
        public int MaxContactPoints
        {
            get
            {
                return m_nMaxContactPoint;
            }
            set
            {
                // Lowering the maximum below the minimum pulls the minimum down, so the last
                // setter called wins.
                m_nMaxContactPoint = value;
                if (m_nMinContactPoint > m_nMaxContactPoint)
                {
                    m_nMinContactPoint = m_nMaxContactPoint;
                }
            }
        }

        /// <summary>
        /// USE OF THE DESIGNER. Represents the minimum of distance between two contact points of the same wrist topology. In this case between two fingers of the same hand.
        /// </summary>
        public double MinDistanceThreshold
        {
            get;
            set;
        }

        /// <summary>
        /// USE IN THE DESIGNER. Represents the maximum of distance between two contact points of the same wrist topology. In this case between two fingers of the same hand.
        /// </summary>
        public double MaxDistanceThreshold
        {
            get;
            set;
        }

        /// <summary>
        /// NOT CONSIDERED. Represents the maximum displacement allowed of the area object farthest away during a period of Duration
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
                MultitouchGestureEventArgs multitouchConfiguration = inputEventArgs as MultitouchGestureEventArgs;
                // The engine reports a static posture as "Name:Min:Max", e.g.
                // "StaticPosture:1:2147483647" with defaults, so the match only succeeds when both
                // counts agree exactly with the XML sent.
                string strGestureSpecification = this.GestureName + ":" + this.MinContactPoints + ":" + this.MaxContactPoints;
                // Unlike the other gestures, no EventType filter is applied here, so any event
                // type with the matching name matches.
                bGestureMatched = multitouchConfiguration.GestureName.CompareTo(strGestureSpecification) == 0;
                if (bGestureMatched)
                {
                    // The recognized event data becomes the command parameter so the bound command
                    // can read contact details.
                    this.OwnerGestureBinding.CommandParameter = multitouchConfiguration;
                }
            }
            return bGestureMatched;
        }

        /// <summary>
        /// Creates an XML specification of the instance it is called from.
        /// </summary>
        /// <returns>A XML description of this class</returns>
        public override string GetXMLGestureSpecification()
        {
            string gestureXML;
            // Centimetre values are converted to pixels with the display DPI, e.g. 0.5 cm at 96
            // DPI is about 18.9 pixels.
            double dMinDistanceThreshold = UseCentimeters ? PropertyHelper.ConvertCentimetersToPixels(MinDistanceThreshold) : MinDistanceThreshold;
            double dMaxDistanceThreshold = UseCentimeters ? PropertyHelper.ConvertCentimetersToPixels(MaxDistanceThreshold) : MaxDistanceThreshold;
            double dDisplacementThreshold = UseCentimeters ? PropertyHelper.ConvertCentimetersToPixels(DisplacementThreshold) : DisplacementThreshold;

            gestureXML = "<StaticPosture>" +
                         "<MinContactPoints Value=\"" + MinContactPoints.ToString() + "\" />" + 
                         "<MaxContactPoints Value=\"" + MaxContactPoints.ToString() + "\" />" + 
                         "<MinDistance Value=\"" + CheckDoubleValue(dMinDistanceThreshold).ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\" />" + 
                         "<MaxDistance Value=\"" + CheckDoubleValue(dMaxDistanceThreshold).ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\" />" + 
                         "<Displacement Value=\"" + CheckDoubleValue(dDisplacementThreshold).ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\" />" + 
                         "</StaticPosture>";
            return gestureXML;
        }
        #endregion

        #region Private members
        int m_nMinContactPoint = 1;
        int m_nMaxContactPoint = int.MaxValue;
        #endregion
    }
}
