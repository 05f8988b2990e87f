#region Using Directives

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

using System.Collections.Generic;

using Microsoft.Surface.Presentation.Input;


#endregion Using Directives

namespace SellaNex.MGRE.Gestures
{
    // A class for managing low-level multitouch gesture interaction
    public class MultitouchGestureSession : IDisposable
    {
        #region Constructor and Destructors

        // Constructor
        public MultitouchGestureSession(UIElement refElement)
        {
            // Record element
            m_refUIElement = refElement;
            // Create low level gesture session 
            m_cppGestureSession = GestureSessionNew();
            // Set default recognition delay
            this.RecognitionDelay = DEFAULT_RECOGNITION_DELAY;
        }

        // Destructor 
        ~MultitouchGestureSession()
        {
            // The finalizer frees the native session when Dispose was never called.
            Dispose();
        }

        #endregion Constructor and Destructors

        #region Public Constant
        public const int DEFAULT_RECOGNITION_DELAY = 15;
        #endregion Public Constant

        #region Public Properties

        // Get UIElement reference
        public UIElement UIElement
        {
            get { return m_refUIElement; }
        }

        // Get o rset delay before recognition to avoid false gesture detection 
        public int RecognitionDelay { get; set; }

        #endregion Public Properties


        #region Public Methods

        // Add expected gesture
        public bool AddExpectedGesture(String strGestureSpecification)
        {
            return (GestureSessionAddExpectedGesture(m_cppGestureSession, strGestureSpecification) == 1);
        }

        // Check if specified gestures are available
        public bool HasExpectedGestures()
        {
            return (GestureSessionHasExpectedGestures(m_cppGestureSession) == 1);
        }

        // Get the number of active pointers
        public int GetNumberOfActivePointers()
        {
            return GestureSessionGetNumberOfActivePointers(m_cppGestureSession);
        }


        #region Internal Methode
        // Process pointer event at low level
        private RawMultitouchGestureEventStruct[] RawProcessPointerEvent(int eEventType, int nID, double dX, double dY, out IntPtr refRawEventArrayStart)
        {
            // Initialize number of events out 
            int nNumberOfGestureEvents = 0;
            // Calling low level pointer event processing method
            IntPtr refRawEventArray = IntPtr.Zero;
            // Coordinates are narrowed to float for the native call.
            refRawEventArray = GestureSessionProcessPointerEvent(m_cppGestureSession, eEventType, nID, (float)dX, (float)dY, out nNumberOfGestureEvents);
            refRawEventArrayStart = refRawEventArray;
            // Initialize resulting array 
            RawMultitouchGestureEventStruct[] arrGestureEvents;
            // A zero count or a null pointer both yield an empty array.
            if ((nNumberOfGestureEvents == 0) || (refRawEventArray == IntPtr.Zero))
            {
                arrGestureEvents =  new RawMultitouchGestureEventStruct[0];
            }
            else
            {
                // Initialize output array    
                arrGestureEvents = new RawMultitouchGestureEventStruct[nNumberOfGestureEvents];
                // The native result is a contiguous array, so each struct is copied by stepping
                // the pointer by the managed struct size. The two layouts must match.
                for (int nIdx = 0; nIdx < nNumberOfGestureEvents; nIdx++)
                {
                    // Fill  resulting array 
                    arrGestureEvents[nIdx] = (RawMultitouchGestureEventStruct)(Marshal.PtrToStructure(refRawEventArray, typeof(RawMultitouchGestureEventStruct)));
                    // Shift pointer to next array element
                    refRawEventArray = refRawEventArray + Marshal.SizeOf(typeof(RawMultitouchGestureEventStruct));
                }
            }
            return arrGestureEvents;
        }
        #endregion Internal Methode


        // IDisposable interface implementation
        public void Dispose()
        {
            // Release UIElement Reference
            m_refUIElement = null;

            // Release gesture session OS resource
            if (m_cppGestureSession != IntPtr.Zero)
            {
                // The handle is zeroed after delete, so a second Dispose (explicit and then
                // finalizer) never deletes twice.
                GestureSessionDelete(m_cppGestureSession);
            }
            // Reset gesture session OS resource wrapper
            m_cppGestureSession = IntPtr.Zero;
            // Tell garbage collector to not try to finalize this object
            GC.SuppressFinalize(this);
        }

        // Process pointer event (to be called by low level input device)
        public List<MultitouchGestureEventArgs> ProcessPointerEvent(InputDevice refInputDevice, int eEventType, bool bDispatchEvents)
        {
            List<MultitouchGestureEventArgs> refArgsCollection = new List<MultitouchGestureEventArgs>();
            try
            {
                // Get location according parent if reachable and visible
                Point ptPosition;
                // The position is taken relative to the parent when the parent is visible,
                // otherwise relative to the root, so gestures on a transformed element are
                // measured in a stable frame.
                UIElement refParentElement = VisualTreeHelper.GetParent(this.UIElement) as UIElement;
                if ((null != refParentElement) && (refParentElement.IsVisible))
                {
                    ptPosition = refInputDevice.GetPosition(refParentElement);
                }
                else
                {
                    ptPosition = refInputDevice.GetPosition(null);
                }
                // Get Id from input device
                int nID = 0;
                // Mouse input always uses pointer id 0, so only one emulated pointer exists.
                if (refInputDevice is TouchDevice)
                {
                    nID = ((TouchDevice)refInputDevice).Id;
                }
                // Call low level processing
                IntPtr refRawEventArray;
                RawMultitouchGestureEventStruct[] arrGestureEvents = RawProcessPointerEvent(eEventType, nID, ptPosition.X, ptPosition.Y, out refRawEventArray);

                // Turn gesture events into .NET routed events and dispatch them
                if (bDispatchEvents)
                {
                    for (int nIdx = 0; nIdx < arrGestureEvents.Length; nIdx++)
                    {
                        // Every event from one call gets the current TickCount as its timestamp.
                        MultitouchGestureEventArgs refEventArgs = new MultitouchGestureEventArgs(MultitouchGestureManager.PrimaryDevice, Environment.TickCount, arrGestureEvents[nIdx]);
                        refEventArgs.RoutedEvent = MultitouchGestureDevice.MultitouchGestureEvent;
                        MultitouchGestureManager.PrimaryDevice.DispatchMultitouchGestureEvent(UIElement, refEventArgs);
                    }
                }
                else
                {
                    // Without dispatch, the args are only collected and returned so the caller can
                    // handle them itself.
                    for (int nIdx = 0; nIdx < arrGestureEvents.Length; nIdx++)
                    {
                        MultitouchGestureEventArgs refEventArgs = new MultitouchGestureEventArgs(MultitouchGestureManager.PrimaryDevice, Environment.TickCount, arrGestureEvents[nIdx]);
                        refEventArgs.RoutedEvent = MultitouchGestureDevice.MultitouchGestureEvent;
                        // Add 
                        refArgsCollection.Add(refEventArgs);
                    }
                }
                // The native array is freed only once the event args have copied the blocks its
                // events point to.
                if (arrGestureEvents.Length != 0)
                {
                    DeleteGestureEventsArray(refRawEventArray, arrGestureEvents.Length);
                }
                // Clean up gesture session if needed   
                if (GetNumberOfActivePointers() == 0)
                {
                    MultitouchGestureManager.CleanUpGestureSession(UIElement);
                }
            }// End try
            catch (Exception)
            {
                // Any failure discards the session, so the next event starts from a fresh native
                // state.
                MultitouchGestureManager.CleanUpGestureSession(UIElement);
            }
            return refArgsCollection;
        }
        #endregion Public Methods

        #region Internal Methods

        #region Internal DLL Import
        // Create gesture session
        [DllImport("mgrelibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr GestureSessionNew();

        // Delete gesture session
        [DllImport("mgrelibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void GestureSessionDelete(IntPtr pGestureSession);

        // Add expected gesture
        [DllImport("mgrelibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GestureSessionAddExpectedGesture(IntPtr pGestureSession, String strGestureSpecification);

        // Check if specified gestures are available 
        [DllImport("mgrelibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GestureSessionHasExpectedGestures(IntPtr pGestureSession);

        // Process pointer event
        [DllImport("mgrelibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr GestureSessionProcessPointerEvent(IntPtr pGestureSession, int eEventType, int nID, float fX, float fY, out int nOutNumberOfGestureEvents);

        // Add pending pointer event
        [DllImport("mgrelibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void GestureSessionAddPendingPointerEvent(IntPtr pGestureSession, int eEventType, int nID, float fX, float fY);

        // Process pending pointer event 
        [DllImport("mgrelibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr GestureSessionProcessPendingPointerEvents(IntPtr pGestureSession, out int nOutNumberOfGestureEvents);

        // Get the number of active pointers
        [DllImport("mgrelibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GestureSessionGetNumberOfActivePointers(IntPtr pGestureSession);

        [DllImport("mgrelibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void DeleteGestureEventsArray(IntPtr pGestureEventsArray, int nNomberOfGesturesEvents);
        #endregion Internal DLL Import

        #endregion Internal Methods

        #region Private Members

        // Session on low-level layer
        private IntPtr m_cppGestureSession;

        // A reference on the related user interface element
        protected UIElement m_refUIElement;
        #endregion Private Members

    }
}
