using System;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.MGRE.Gestures
{
    /// <summary>
    /// Represents a specification of MultitouchGestureUngrab.
    /// </summary>
    public class MultitouchGestureUngrab : MultitouchGesture
    {
        #region Public interface

        /// <summary>
        /// Constructs an instance of a MultitouchGestureUngrab
        /// </summary>
        public MultitouchGestureUngrab()
        {
            m_refGestureName = MultitouchGestureName.Ungrab; // defines the name of this specific gesture
            UseCentimeters = true;
            // Here the counts are plain auto-properties, so nothing keeps MinContactPoints <=
            // MaxContactPoints.
            MinContactPoints = 2;
            MaxContactPoints = int.MaxValue;
            // 5 is in centimetres while UseCentimeters is true and becomes pixels in the XML.
            MinDistanceThreshold = 5; // some distance has to be part fo two different wrist topologies
            MaxDistanceThreshold = Double.MaxValue; // Nothing specific about the maximum distance
            // Written out as the ScaleFactor element without unit conversion.
            ScaleThreshold = 1.25;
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
        /// Represents the minimum number of contact points that constitute an ungrab.
        /// </summary>
        public int MinContactPoints 
        {
            get;
            set;
        }

        /// <summary>
        /// Represents the maximum number of contact points that constitute an ungrab.
        /// </summary>
        public int MaxContactPoints
        {
            get;
            set;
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
        /// USE IN THE DESIGNER. Represents a scale threshold.
        /// </summary>
        public double ScaleThreshold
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
            double dMinDistanceThreshold = UseCentimeters ? PropertyHelper.ConvertCentimetersToPixels(MinDistanceThreshold) : MinDistanceThreshold;
            double dMaxDistanceThreshold = UseCentimeters ? PropertyHelper.ConvertCentimetersToPixels(MaxDistanceThreshold) : MaxDistanceThreshold;

            gestureXML = "<Ungrab>" +
                         "<MinContactPoints Value=\"" + MinContactPoints.ToString() + "\" />" + 
                         "<MaxContactPoints Value=\"" + MaxContactPoints.ToString() + "\" />" +
                         "<MinDistance Value=\"" + CheckDoubleValue(dMinDistanceThreshold).ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\" />" + 
                         "<MaxDistance Value=\"" + CheckDoubleValue(dMaxDistanceThreshold).ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\" />" + 
                         "<ScaleFactor Value=\"" + CheckDoubleValue(ScaleThreshold).ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "\" />" + 
                         "</Ungrab>";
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
                MultitouchGestureEventArgs multitouchConfiguration = inputEventArgs as MultitouchGestureEventArgs;
                if (multitouchConfiguration.EventType == MultitouchGestureEventType.MT_Detect)
                {
                    // Ungrab compares by bare name only; contact counts and distances are not part
                    // of the match.
                    bGestureMatched = multitouchConfiguration.GestureName.CompareTo(this.GestureName.ToString()) == 0;
                    if (bGestureMatched)
                    {
                        this.OwnerGestureBinding.CommandParameter = multitouchConfiguration;
                    }
                }
            }
            return bGestureMatched;
        }
        #endregion
    }
}
