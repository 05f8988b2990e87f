/*
 * Declares the value types a gesture engine exchanges: 2D points, blob shapes, six-coefficient
 * matrices and affine transformation parameters, each made of Single fields in declaration order.
 * An enumeration with fixed numbers names the recognised gestures, and a delegate defines the
 * handler signature for gesture events. RawMultitouchGestureEventStruct is shaped for P/Invoke:
 * its name is an inline MarshalAs string, its event type is a plain Int32 matching the
 * enumeration's numbers, and its geometry is referenced through IntPtr fields rather than
 * embedded. Callers must convert the type and follow the pointers themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace SellaNex.MGRE.Gestures
{
    #region 2D structures
    public struct Coordinates2D
    {
        public Single fX;                    
        public Single fY;   
    };

    public struct BlobDescription
    {
        public Single fCenterX;
        public Single fCenterY;
        public Single fRadiusMin;
        public Single fRadiusMax;
        public Single fAngle;
    };


    /// <summary>
    /// Six Single coefficients, 24 bytes, laid out in order from fA to fF.
    /// </summary>
    public struct Matrix2D
    {
        public Single fA;
        public Single fB;
        public Single fC;
        public Single fD;
        public Single fE;
        public Single fF;
    };


    /// <summary>
    /// Nine Singles (36 bytes): a translation, a rotation angle with its own center, and a scale
    /// with its own center.
    /// </summary>
    public struct AffineTransformation2D
    {
        public Single fTx;
        public Single fTy;

        public Single fRotationAngle;
        public Single fRotationCenterX;
        public Single fRotationCenterY;

        public Single fScaleX;
        public Single fScaleY;
        public Single fScaleCenterX;
        public Single fScaleCenterY;
    };
    #endregion

    #region Event handling
    /// <summary>
    /// list of gestures handled by this manager.
    /// </summary>
    public enum MultitouchGestureName
    {
        /// <summary>
        /// The explicit numbers matter because events carry the type as a raw Int32; Any is 0, so
        /// it is also default(MultitouchGestureName).
        /// </summary>
        Any = 0,
        Unhandled = 1,
        Loops = 2,
        HorizontalSawtooth = 3,
        VerticalSawtooth = 4,
        HorizontalReturn = 5,
        VerticalReturn = 6,
        ObliqueReturnNE = 7,
        ObliqueReturnNW = 8,
        ObliqueReturnSE = 9,
        ObliqueReturnSW = 10,
        Greater = 11,
        Smaller = 12,
        Caret = 13,
        Alpha = 14,
        Gamma = 15,
        b = 16,
        d = 17,
        p = 18,
        q = 19,
        L = 20,
        M = 21,
        S = 22,
        V = 23,
        W = 24,
        Z = 25,
        DirectionN = 26,
        DirectionNNE = 27,
        DirectionNEE = 28,
        DirectionE = 29,
        DirectionSEE = 30,
        DirectionSSE = 31,
        DirectionS = 32,
        DirectionSSW = 33,
        DirectionSWW = 34,
        DirectionW = 35,
        DirectionNWW = 36,
        DirectionNNW = 37,
        Circle = 38,
        Rectangle = 39,
        Triangle = 40,
        Star = 41,
        Question = 42,
        Pigtail = 43,
        CurlyBrace = 44,
        SquareBracket = 45,
        X = 46,
        OneDollarV = 47,

        //affine transformations
        Translate = 48,
        Rotate = 49,
        Scale = 50,
        TranslateRotateScale = 51,

        //static gestures
        Grab = 52,
        Ungrab = 53,

        //tap
        Tap = 54,

        //static posture
        StaticPosture = 55,

        //TUIO
        TouchDown = 56,
        TouchUp = 57,
        /// <summary>
        /// The highest value is 58; casting an Int32 outside 0..58 to this enum yields an unnamed
        /// value without raising an error.
        /// </summary>
        TouchMove = 58
    };

    /// <summary>
    /// delegate for gesture detection event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void MultitouchGestureEventHandler(object sender, MultitouchGestureEventArgs e);

    /// <summary>
    /// raw structure of a gesture event
    /// </summary>
    public struct RawMultitouchGestureEventStruct
    {
        public Int32 nID;

        /// <summary>
        /// Stored as a raw integer; this struct does not convert it to MultitouchGestureName.
        /// </summary>
        public Int32 eEventType;

        /// <summary>
        /// Inline 64-character buffer, so longer names are cut to 63 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
        public string strName;
                     
        public Single fConfidenceLevel;
        public Int32 nTimeStamp;

        /// <summary>
        /// These four fields copy only native addresses; what they point to is not marshalled with
        /// this struct and must be read separately, for example with Marshal.PtrToStructure.
        /// </summary>
        public IntPtr pCoordinates2D;
        public IntPtr pBlobDescription;
        public IntPtr pMatrix2D;
        public IntPtr pAffineTransformation2D;
    }
    #endregion

 }
