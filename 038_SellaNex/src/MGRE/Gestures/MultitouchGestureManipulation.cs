#region Using Directives

using System;
using System.Globalization;

using System.Windows;

#endregion Using Directives

namespace SellaNex.MGRE.Gestures
{
    // A class for defining manipulation gesture
    public class MultitouchGestureManipulation : MultitouchGesture
    {
        #region Constructors and Destructor

        // Constructor
        public MultitouchGestureManipulation()
        {
            // Set default values
            this.UseCentimeters = true;
            // The defaults impose no bounds: zero minimums and double.MaxValue maximums, so any
            // manipulation qualifies.
            this.ExclusiveMode = true;
            this.MinDisplacement = 0.0;
            this.MaxDisplacement = double.MaxValue;

            this.MinRotationAngle = 0.0;
            this.MaxRotationAngle = double.MaxValue;

            this.MinScaleStep = 0.0;
            this.MaxScaleStep = double.MaxValue;
        }

        #endregion Constructors and Destructor


        #region Public Properties

        // Get or set if measures are expressed in CM and pixels
        public bool UseCentimeters { get; set; }

        // Is gesture exclusive
        public bool ExclusiveMode { get; set; }

        // Get or set minimum number of contact points
        public int MinContactPoints
        {
            get { return m_nMinContactPoint; }
            set 
            {
                // Each contact setter keeps Min no greater than Max by moving the other bound. For
                // example, with Max at 3, setting Min to 5 also makes Max 5.
                m_nMinContactPoint = value;
                if (m_nMinContactPoint > m_nMaxContactPoint)
                {
                    m_nMaxContactPoint = m_nMinContactPoint;
                }
            }
        }

        // Get or set maximum number of contact points
        public int MaxContactPoints
        {
            get { return m_nMaxContactPoint; }
            set  
            {
                // Setting Max below Min pulls Min down. For example, with Min at 4, setting Max to
                // 2 makes Min 2.
                m_nMaxContactPoint = value;
                if (m_nMinContactPoint > m_nMaxContactPoint)
                {
                    m_nMinContactPoint = m_nMaxContactPoint;
                }
            }
        }

        // Get or set the minimum centroid displacement 
        public double MinDisplacement { get; set; }

        // Get or set the maximum centroid displacement 
        public double MaxDisplacement { get; set; }

        // Get or set the minimum rotation angle 
        public double MinRotationAngle { get; set; }

        // Get or set the maximum rotation angle 
        public double MaxRotationAngle { get; set; }

        // Get or set the minimum scale step
        public double MinScaleStep { get; set; }

        // Get or set the maximum scale step
        public double MaxScaleStep { get; set; }

        #endregion Public Properties

        #region Public Methods

        // Returns gesture specification in XML format
        public override String GetXMLGestureSpecification()
        {
            // Convert centimeters to pixels if needed
            double dMinDisplacement = this.UseCentimeters ? PropertyHelper.ConvertCentimetersToPixels(this.MinDisplacement) : this.MinDisplacement;
            double dMaxDisplacement = this.UseCentimeters ? PropertyHelper.ConvertCentimetersToPixels(this.MaxDisplacement) : this.MaxDisplacement;

            // Invariant formatting keeps the decimal point a dot, so the native parser reads 1.5
            // rather than 1,5 on any culture.
            return "<" + this.GestureName.ToString() + ">"
                + "<MinContactPoints Value=\"" + this.MinContactPoints.ToString() + "\" />"
                + "<ExclusiveMode Value=\"" + this.ExclusiveMode.ToString() + "\" />"
                + "<MaxContactPoints Value=\"" + this.MaxContactPoints.ToString() + "\" />"
                + "<MinDisplacement Value=\"" + CheckDoubleValue(dMinDisplacement).ToString(NumberFormatInfo.InvariantInfo) + "\" />"
                + "<MaxDisplacement Value=\"" + CheckDoubleValue(dMaxDisplacement).ToString(NumberFormatInfo.InvariantInfo) + "\" />"
                + "<MinRotationAngle Value=\"" + CheckDoubleValue(this.MinRotationAngle).ToString(NumberFormatInfo.InvariantInfo) + "\" />"
                + "<MaxRotationAngle Value=\"" + CheckDoubleValue(this.MaxRotationAngle).ToString(NumberFormatInfo.InvariantInfo) + "\" />"
                + "<MinScaleStep Value=\"" + CheckDoubleValue(this.MinScaleStep).ToString(NumberFormatInfo.InvariantInfo) + "\" />"
                + "<MaxScaleStep Value=\"" + CheckDoubleValue(this.MaxScaleStep).ToString(NumberFormatInfo.InvariantInfo) + "\" /></"
                + this.GestureName.ToString() + ">";
        }

        #endregion Public Methods

        #region Private Members

        // Contact point counting                    
        private int m_nMinContactPoint = 1;
        /// <summary>
        /// int.MaxValue stands for no upper limit on contact points.
        /// </summary>
        private int m_nMaxContactPoint = int.MaxValue; // Absence of contact limitation
        #endregion Private Members
    }
}
