using System;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;

namespace SellaNex.MGRE.Gestures
{
    #region MultitouchGestureEventArgs
    /// <summary>
    /// MultitouchGestureEventArgs is an abstraction for multitouch gesture concept.
    /// </summary>
    public class MultitouchGestureEventArgs : InputEventArgs
    {
        /// <summary>
        /// MultitouchGestureEventArgs constructor.
        /// The constructor generates a WPF event argument from the raw multitouch data
        /// see rawMultitouchGestureEventStruct structure.
        /// </summary>
        /// <param name="device">This value is just linked to the associated property, no treatment is made.</param>
        /// <param name="timestamp">This value is just linked to the associated property, no treatment is made.</param>
        /// <param name="rawMultitouchGestureEventStruct">Data describing an event from the gesture recognition module.</param>
        public MultitouchGestureEventArgs(InputDevice device, int timestamp, RawMultitouchGestureEventStruct rawMultitouchGestureEventStruct)
            : base(device, timestamp)
        {
            // Gesture name (with XML coded multitouch gesture name) (#FOREIGN MEMORY#)
            m_refName = rawMultitouchGestureEventStruct.strName;
            // Gesture identifier
            m_nID = rawMultitouchGestureEventStruct.nID;
            // Type of event
            m_nEventType = rawMultitouchGestureEventStruct.eEventType;
            // Confidence level for the gesture
            m_fConfidenceLevel = rawMultitouchGestureEventStruct.fConfidenceLevel;

            // pass the raw coordinates to a managed structure and set the indicative field (#FOREIGN MEMORY#)
            if (rawMultitouchGestureEventStruct.pCoordinates2D != IntPtr.Zero)
            {
                // Each optional block is copied out of native memory only when its pointer is
                // non-null; the matching flag records whether the struct field holds data.
                this.m_coordinates2D = (Coordinates2D)Marshal.PtrToStructure(rawMultitouchGestureEventStruct.pCoordinates2D,
                                                                             typeof(Coordinates2D));
                this.m_bHasCoordinates2D = true;
            }
            else
            {
                // When the pointer is null the struct stays at its default value, so callers must
                // check HasCoordinates2D before trusting Coordinates2D.
                this.m_bHasCoordinates2D = false;
            }

            // pass the raw matrix to a managed structure and set the indicative field (#FOREIGN MEMORY#)
            if (rawMultitouchGestureEventStruct.pMatrix2D != IntPtr.Zero)
            {
                this.m_matrix2D = (Matrix2D)Marshal.PtrToStructure(rawMultitouchGestureEventStruct.pMatrix2D,
                                                                   typeof(Matrix2D));
                this.m_bHasMatrix2D = true;
            }
            else
            {
                this.m_bHasMatrix2D = false;
            }

            // pass the raw affine transformation to a managed structure and set the indicative field (#FOREIGN MEMORY#)
            if (rawMultitouchGestureEventStruct.pAffineTransformation2D != IntPtr.Zero)
            {
                this.m_affineTransformation2D =
                    (AffineTransformation2D)Marshal.PtrToStructure(rawMultitouchGestureEventStruct.pAffineTransformation2D,
                                                                   typeof(AffineTransformation2D));
                this.m_bHasAffineTransformation2D = true;
            }
            else
            {
                this.m_bHasAffineTransformation2D = false;
            }

            // pass the raw blob description to a managed structure and set the indicative field (#FOREIGN MEMORY#)
            if (rawMultitouchGestureEventStruct.pBlobDescription != IntPtr.Zero)
            {
                this.m_blobDescription =
                    (BlobDescription)Marshal.PtrToStructure(rawMultitouchGestureEventStruct.pBlobDescription,
                                                            typeof(BlobDescription));
                this.m_bHasBlobDescription = true;
            }
            else
            {
                this.m_bHasBlobDescription = false;
            }
        }

        /// <summary>
        /// MultitouchGestureEventArgs constructor.
        /// The constructor generates a WPF event argument from raw multitouch data passed as argument.
        /// </summary>        
        /// <param name="device">This value is just linked to the associated property, no treatment is made.</param>
        /// <param name="timestamp">This value is just linked to the associated property, no treatment is made.</param>
        /// <param name="name">Gesture name.</param>
        /// <param name="nID">Gesture identifier.</param>
        /// <param name="nEventType">Type of event.</param>
        /// <param name="fConfidenceLevel">Confidence level for the gesture.</param>
        /// <param name="bHasAffineTransformation2D">Has an affine transformation.</param>
        /// <param name="structAffineTransformation2D">Affine transformation.</param>
        /// <param name="bHasMatrix2D">Has a 2D matrix.</param>
        /// <param name="structMatrix2D">2D matrix.</param>
        /// <param name="bHasCoordinates2D">Has 2D coordinates.</param>
        /// <param name="structCoordinates2D">2D coordinates.</param>
        /// <param name="bHasBlobDescription">Has a blob description.</param>
        /// <param name="structBlobDescription">Blob description.</param>
        public MultitouchGestureEventArgs(InputDevice device, int timestamp,
            String name,
            int nID,
            int nEventType,
            float fConfidenceLevel,
            bool bHasAffineTransformation2D, AffineTransformation2D structAffineTransformation2D,
            bool bHasMatrix2D, Matrix2D structMatrix2D,
            bool bHasCoordinates2D, Coordinates2D structCoordinates2D,
            bool bHasBlobDescription, BlobDescription structBlobDescription)
            : base(device, timestamp)
        {
            //Gesture name (with XML coded multitouch gesture name) (#FOREIGN MEMORY#)
            m_refName = name;
            //Gesture identifier
            m_nID = nID;
            //Type of event
            m_nEventType = nEventType;
            //Confidence level for the gesture
            m_fConfidenceLevel = fConfidenceLevel;
            //set the AffineTransformation field to the parameter value
            m_bHasAffineTransformation2D = bHasAffineTransformation2D;
            // The struct is stored only when its flag is set; otherwise the field keeps its
            // default value and the flag reports it as absent.
            if (bHasAffineTransformation2D)
            {
                this.m_affineTransformation2D = structAffineTransformation2D;
            }
            //set the Coordinate field to the parameter value
            m_bHasCoordinates2D = bHasCoordinates2D;
            if (bHasCoordinates2D)
            {
                this.m_coordinates2D = structCoordinates2D;
            }
            //set the Matrix field to the parameter value
            m_bHasMatrix2D = bHasMatrix2D;
            if (bHasMatrix2D)
            {
                this.m_matrix2D = structMatrix2D;
            }
            //set the BlobDescription field to the parameter value
            m_bHasBlobDescription = bHasBlobDescription;
            if (bHasBlobDescription)
            {
                this.m_blobDescription = structBlobDescription;
            }
        }

        #region Private fields
        private String m_refName;
        private int m_nID;
        private int m_nEventType;
        private float m_fConfidenceLevel;

        private bool m_bHasAffineTransformation2D;
        private AffineTransformation2D m_affineTransformation2D;
        private bool m_bHasMatrix2D;
        private Matrix2D m_matrix2D;
        private bool m_bHasCoordinates2D;
        private Coordinates2D m_coordinates2D;
        private bool m_bHasBlobDescription;
        private BlobDescription m_blobDescription;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the gesture name.
        /// </summary>
        public String GestureName
        {
            get
            {
                return m_refName;
            }
        }

        /// <summary>
        /// Gets the confidence level for the gesture.
        /// </summary>
        public float ConfidenceLevel
        {
            get
            {
                return m_fConfidenceLevel;
            }
        }

        /// <summary>
        /// Gets the gesture identifier.
        /// </summary>
        public int Id
        {
            get
            {
                return m_nID;
            }
        }

        /// <summary>
        /// Gets the type of event.
        /// </summary>
        public int EventType
        {
            get
            {
                return m_nEventType;
            }
        }

        /// <summary>
        /// Gets the 2D coordinates.
        /// </summary>
        public Coordinates2D Coordinates2D
        {
            get
            {
                return m_coordinates2D;
            }
        }

        /// <summary>
        /// Gets the 2D matrix.
        /// </summary>
        public Matrix2D Matrix2D
        {
            get
            {
                return m_matrix2D;
            }
        }

        /// <summary>
        /// Gets or sets the affine transformation.
        /// </summary>
        public AffineTransformation2D AffineTransformation2D
        {
            get
            {
                return m_affineTransformation2D;
            }
            // Unlike the other blocks, the affine transformation can be replaced after
            // construction, but the setter does not update its availability flag.
            set
            {
                m_affineTransformation2D = value;
            }
        }

        /// <summary>
        /// Gets the blob description.
        /// </summary>
        public BlobDescription BlobDescription
        {
            get
            {
                return m_blobDescription;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Indicates if the event has an affine transformation.
        /// </summary>
        /// <returns>True if an affine transformation is available.</returns>
        public bool HasAffineTransformation2D()
        {
            return m_bHasAffineTransformation2D;
        }

        /// <summary>
        /// Indicates if the event has a blob description.
        /// </summary>
        /// <returns>True if a blob description is available.</returns>
        public bool HasBlobDescription()
        {
            return m_bHasBlobDescription;
        }

        /// <summary>
        /// Indicates if the event has 2D coordinates.
        /// </summary>
        /// <returns>True if 2D coordinates are available.</returns>
        public bool HasCoordinates2D()
        {
            return m_bHasCoordinates2D;
        }

        /// <summary>
        /// Indicates if the event has a 2D matrix.
        /// </summary>
        /// <returns>True if a 2D matrix is available.</returns>
        public bool HasMatrix2D()
        {
            return m_bHasMatrix2D;
        }

        /// <summary>
        /// Invokes the event handler in a type-specific way.
        /// </summary>
        /// <param name="genericHandler">The generic handler to call.</param>
        /// <param name="genericTarget">The target on which the handler is invoked.</param>
        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            // Handlers registered for these events must be MultitouchGestureEventHandler, or this
            // cast throws InvalidCastException.
            MultitouchGestureEventHandler handler = (MultitouchGestureEventHandler)genericHandler;
            // The event args themselves are passed to the handler, so every handler along the
            // route sees and can change the same instance.
            handler(genericTarget, this);
        }
        #endregion
    }
    #endregion
}
