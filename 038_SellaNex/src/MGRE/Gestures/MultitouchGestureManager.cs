#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

using SellaNex.Input;

using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;


#endregion Using Directives

namespace SellaNex.MGRE.Gestures
{
    /// <summary>
    /// Gesture handling is turned on per element through the AreGesturesManaged attached property.
    /// The class handlers below are registered for every UIElement and return early for any element
    /// where that property is false.
    /// </summary>
    public class MultitouchGestureManager : UIElement
    {
        #region Define PublicAttachedProperty

        // Get or set if gestures are managed
        public static readonly DependencyProperty AreGesturesManagedProperty = DependencyProperty.RegisterAttached("AreGesturesManaged", typeof(Boolean), typeof(MultitouchGestureManager), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnAreGesturesManagedChanged)));
        // Get set delay before recognition to avoid  wrong gesture detection
        public static readonly DependencyProperty RecognitionDelayProperty = DependencyProperty.RegisterAttached("RecognitionDelay", typeof(int), typeof(MultitouchGestureManager), new FrameworkPropertyMetadata(MultitouchGestureSession.DEFAULT_RECOGNITION_DELAY, new PropertyChangedCallback(OnRecognitionDelayChanged)));
        // Get interface for dealing with multitouch in UI element
        private static readonly DependencyPropertyKey MultitouchGestureSessionPropertyKey = DependencyProperty.RegisterAttachedReadOnly("MultitouchGestureSession", typeof(MultitouchGestureSession),typeof(MultitouchGestureManager),new FrameworkPropertyMetadata((MultitouchGestureSession)null));

        #region Public PropertyKey

        public static readonly DependencyProperty MultitouchGestureSessionProperty = MultitouchGestureSessionPropertyKey.DependencyProperty;

        #endregion Public PropertyKey

        #endregion Define PublicAttachedProperty

        #region Static Constructor and Destructor

        /// <summary>
        /// The order matters. The native library must be extracted (and possibly preloaded) before
        /// any MultitouchGestureSession makes its first P/Invoke call into mgrelibrary.dll, which
        /// happens when a session is created.
        /// </summary>
        static MultitouchGestureManager()
        {
            // Retrieve TranslateInput method CommandManager implementation 
            g_refTranslateInputMethod = null;
            BindingFlags Flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            // TranslateInput is looked up by reflection because CommandManager does not expose it
            // publicly. If the lookup fails the field stays null, and gesture events are then
            // never routed to command bindings.
            g_refTranslateInputMethod = typeof(CommandManager).GetMethod("TranslateInput", Flags);

            // Register event handlers
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.TouchDownEvent, new EventHandler<TouchEventArgs>(TouchDownEventThunk), false);
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(TouchMoveEventThunk), false);
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.TouchUpEvent, new EventHandler<TouchEventArgs>(TouchUpEventThunk), false);
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.GotTouchCaptureEvent, new EventHandler<TouchEventArgs>(GotTouchCaptureEventThunk), false);
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.LostTouchCaptureEvent, new EventHandler<TouchEventArgs>(LostTouchCaptureEventThunk), false);
            // Register mouse event handlers for emulating touch using mouse for debugging 
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.MouseDownEvent, new MouseButtonEventHandler(MouseDownEventThunk), false);
            // The mouse handlers emulate a single touch pointer with the left button. This lets
            // gestures be exercised without a touch screen.
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.MouseMoveEvent, new MouseEventHandler(MouseMoveEventThunk), false);
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.MouseUpEvent, new MouseButtonEventHandler(MouseUpEventThunk), false);
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.GotMouseCaptureEvent, new MouseEventHandler(GotMouseCaptureEventThunk), false);
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.LostMouseCaptureEvent, new MouseEventHandler(LostMouseCaptureEventThunk), false);
            // Record gesture routed events
            EventManager.RegisterClassHandler(typeof(UIElement), MultitouchGestureDevice.MultitouchGestureEvent, new MultitouchGestureEventHandler(MultitouchGestureEventThunk), false);

            // Translation DLL if needed
            if (System.IntPtr.Size == 4)
            {
                // In case of x86 processor load DLL compiled for x86 architecture 
                ExtractDllFromResources("GalraLix.mgrelibrary.dll", "x86/mgrelibrary.dll");
            }
            else
            {
                // In case of x86_64 processor load DLL compiled for x86_64 architecture 
                ExtractDllFromResources("GalraLix.mgrelibrary_x64.dll", "x86_64/mgrelibrary.dll");
            }

            // Initialize PrimaryDevice
            if (null == g_primaryDevice)
            {
                // A single shared device is used as the source of every gesture event raised by
                // any session.
                g_primaryDevice = new MultitouchGestureDevice();
            }
        }

        #endregion Static Constructor and Destructor


        #region Public Static Properties

        // Get multitouch primary device
        public static MultitouchGestureDevice PrimaryDevice
        {
            get { return g_primaryDevice; }
        }

        #endregion Public Static Properties

         #region Public Static Methods

         // Get if gestures are managed
        public static bool GetAreGesturesManaged(DependencyObject d)
        {
             return (bool)d.GetValue(AreGesturesManagedProperty);
        }

        // Set if gestures are managed
        public static void SetAreGesturesManaged(DependencyObject d, bool value)
        {
             d.SetValue(AreGesturesManagedProperty, value);
        }

        // Get recognition delay
        public static int GetRecognitionDelay(DependencyObject d)
        {
            return (int)d.GetValue(RecognitionDelayProperty);
        }

        // Set recognition delay
        public static void SetRecognitionDelay(DependencyObject d, int value)
        {
            d.SetValue(RecognitionDelayProperty, value);
        }

        // Get multitouch gesture session
        public static MultitouchGestureSession GetMultitouchGestureSession(DependencyObject d)
        {
            return (MultitouchGestureSession)d.GetValue(MultitouchGestureSessionProperty);
        }

        // Process touch down event for element
        public static void ProcessTouchDown(UIElement element, InputDevice inputDevice)
        {
            // 1 = touch down event
            ProcessTouchEvent(element, inputDevice, 1, true);
        }

        // Process touch move event for element
        public static void ProcessTouchMove(UIElement element, InputDevice inputDevice)
        {
            // 4 = touch move event
            ProcessTouchEvent(element, inputDevice, 4, true);
        }

        // Process touch up event for element
        public static void ProcessTouchUp(UIElement element, InputDevice inputDevice)
        {
            // 2 = touch up event
            ProcessTouchEvent(element, inputDevice, 2, true);
        }

        // Synchronize element gesture session with captured touch devices
        public static ReadOnlyMultitouchGestureEventArgsCollection Synchronize(Object elementToSynchronize)
        {
            // Dispatches the recognised gestures as routed events and also returns them.
            return Synchronize(elementToSynchronize, true);
        }

        // Synchronize element gesture session with captured touch devices
        public static ReadOnlyMultitouchGestureEventArgsCollection Synchronize(Object elementToSynchronize, bool bDispatchEvents)
        {
            List<MultitouchGestureEventArgs> refArgsCollection = new List<MultitouchGestureEventArgs>();
            // Elements that are not DependencyObjects, or have gestures turned off, yield the
            // empty collection.
            if ((elementToSynchronize is DependencyObject) && (true == GetAreGesturesManaged((DependencyObject)elementToSynchronize)))
            {
                UIElement refElement = elementToSynchronize as UIElement;
                if (null != refElement)
                {
                    List<MultitouchGestureEventArgs> refDeviceArgsCollection;
                    foreach (System.Windows.Input.TouchDevice refTouchDevice in refElement.TouchesCaptured)
                    {
                        // Process touch move event for each captured device
                        refDeviceArgsCollection = ProcessTouchEvent(elementToSynchronize, refTouchDevice, 4, bDispatchEvents);
                        foreach (MultitouchGestureEventArgs refArgs in refDeviceArgsCollection)
                        {
                            refArgsCollection.Add(refArgs);
                        }
                    }
                }
            }
            // A shared Empty instance is returned instead of allocating a new collection when
            // nothing was recognised.
            if (refArgsCollection.Count == 0)
            {
                return ReadOnlyMultitouchGestureEventArgsCollection.Empty;
            }
            return new ReadOnlyMultitouchGestureEventArgsCollection(refArgsCollection);
        }

        // Let command manager handle gesture event as a standard input event
        public static void TranslateInput(IInputElement sender, MultitouchGestureEventArgs eventArgs)
        {
            if (null != g_refTranslateInputMethod)
            {
                try
                {
                    // The target is null because TranslateInput is static. Reflection wraps any
                    // failure inside it, and the failure is only written to the console, so
                    // callers never see an exception.
                    g_refTranslateInputMethod.Invoke(null, new object[] { sender, eventArgs });
                }
                catch (Exception ex)
                {
                    Console.WriteLine("MultitouchGestureManager error:" + ex);
                }
            }
        }

        #endregion Public Static Methods

        #region Internal Static Methods

        // Set multitouch gesture session
        private static void SetMultitouchGestureSession(DependencyObject d, MultitouchGestureSession value)
        {
            // Setting the value goes through the private key, so outside code can read the session
            // but cannot replace it.
            d.SetValue(MultitouchGestureSessionPropertyKey, value);
        }

        #endregion Internal Static Methods

        #region Internal Event Handler Methods

        // Triggered when the property AreGesturesManaged changed
        private static void OnAreGesturesManagedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Boolean bNewValue = (Boolean)e.NewValue;
            // No session is created inside a design tool, so designers never load the native
            // library.
            if (false == Utils.GetIsInDesignTool(d))
            {
                if (true == bNewValue)
                {
                    // Create session if needed
                    if (null == GetMultitouchGestureSession(d))
                    {
                        // Create multitouch session
                        MultitouchGestureSession refSession = new MultitouchGestureSession((UIElement)(d));
                        // Set RecognitionDelay            
                        refSession.RecognitionDelay = GetRecognitionDelay(d);

                        // Set MultitouchSession
                        SetMultitouchGestureSession(d, refSession);
                    }
                }
                else
                {
                    // Unset MultitouchSession
                    CleanUpGestureSession(d);
                }
            }
        }

        // Triggered when the property RecognitionDelay changed
        private static void OnRecognitionDelayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (false == Utils.GetIsInDesignTool(d)) // For changing style in design experience 
            {
                // Only an existing session is updated. A session created later reads the current
                // RecognitionDelay when it is built.
                if (e.NewValue != e.OldValue)
                {
                    int nNewValue = (int)e.NewValue;
                    if (null != GetMultitouchGestureSession(d))
                    {
                        MultitouchGestureSession refSession = GetMultitouchGestureSession(d);
                        refSession.RecognitionDelay = nNewValue;
                    }
                }
            }
        }

        // Called on touch down for capturing touch device
        private static void TouchDownEventThunk(object sender, TouchEventArgs e)
        {
            if ((false == (sender is DependencyObject)) || (false == GetAreGesturesManaged((DependencyObject)sender)))
            {
                return;
            }
            if (true == e.Handled)
            {
                return;
            }
            // If touch device has not been captured capture it
            if (null == e.TouchDevice.Captured)
            {
                // The event is marked handled before capturing. Capturing raises GotTouchCapture,
                // and that handler sends the down event (type 1), so down is never processed here
                // directly.
                e.Handled = true;
                // Capture touch and let event thunk associated with GotTouchCaptureEvent managing event dispatching 
                e.TouchDevice.Capture((IInputElement)sender);
            }
        }

        // Called when touch has been captured
        // Process touch down event
        private static void GotTouchCaptureEventThunk(object sender, TouchEventArgs e)
        {
            if ((false == (sender is DependencyObject)) || (false == GetAreGesturesManaged((DependencyObject)sender)))
            {
                return;
            }
            if (true == e.Handled)
            {
                return;
            }
            // Only the element that actually holds the capture processes the down event, so a
            // routed capture notification cannot start a session on another element.
            if (e.TouchDevice.Captured != sender) // security
            {
                return;
            }
            // Yes already captured when touch down. Process event
            e.Handled = true;
            // 1 = touch down event
            ProcessTouchEvent(sender, e.TouchDevice, 1, true);
        }

        // Called when touch device move is detected
        private static void TouchMoveEventThunk(object sender, TouchEventArgs e)
        {
            if ((false == (sender is DependencyObject)) || (false == GetAreGesturesManaged((DependencyObject)sender)))
            {
                return;
            }
            if (true == e.Handled)
            {
                return;
            }
            // If touch device not captured cancel
            if (e.TouchDevice.Captured != sender)
            {
                return;
            }
            // Process touch move event
            e.Handled = true;
            // 4 = touch move event
            ProcessTouchEvent(sender, e.TouchDevice, 4, true);
        }

        // Called when touch up event occurs
        private static void TouchUpEventThunk(object sender, TouchEventArgs e)
        {
            if ((false == (sender is DependencyObject)) || (false == GetAreGesturesManaged((DependencyObject)sender)))
            {
                return;
            }
            if (true == e.Handled)
            {
                return;
            }
            // If touch not captured cancel
            if (e.TouchDevice.Captured != sender)
            {
                return;
            }
            e.Handled = true;
            // Release touch device capture
            // Let event thunk associated with LostTouchCaptureEvent manager event processing          
            if (sender is UIElement)
            {
                ((UIElement)sender).ReleaseTouchCapture(e.TouchDevice);
            }
        }

        // Called when touch capture has been lost 
        private static void LostTouchCaptureEventThunk(object sender, TouchEventArgs e)
        {
            if ((false == (sender is DependencyObject)) || (false == GetAreGesturesManaged((DependencyObject)sender)))
            {
                return;
            }
            if (true == e.Handled)
            {
                return;
            }
            // Check validity            
            if (e.OriginalSource != sender)
            {
                return;
            }
            // Process touch up event
            e.Handled = true;
            // 2 = touch up event
            ProcessTouchEvent(sender, e.TouchDevice, 2, true);
        }

        // Called on mouse down for capturing mouse (debug only) 
        private static void MouseDownEventThunk(object sender, MouseButtonEventArgs e)
        {
            // Only the left button acts as the emulated touch.
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            // Mouse events promoted from touch are ignored, since the touch handlers already
            // processed the real touch. Without this, each contact would count twice.
            if (false == IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                return;
            }
            if ((false == (sender is DependencyObject)) || (false == GetAreGesturesManaged((DependencyObject)sender)))
            {
                return;
            }
            if (true == e.Handled)
            {
                return;
            }
            // If mouse not captured capture it 
            if (null == e.MouseDevice.Captured)
            {
                e.Handled = true;
                // Capture touch and let event thunk associated with GotMouseCaptureEvent manage event
                e.MouseDevice.Capture((IInputElement)sender);
            }
        }

        // Called when mouse has been captured
        // Process touch down event
        private static void GotMouseCaptureEventThunk(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            if (false == IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                return;
            }
            if ((false == (sender is DependencyObject)) || (false == GetAreGesturesManaged((DependencyObject)sender)))
            {
                return;
            }
            if (true == e.Handled)
            {
                return;
            }
            // Yes already captured when touch down. Process event
            if (e.MouseDevice.Captured != sender) // security 
            {
                return;
            }
            // Process event
            e.Handled = true;
            // 1 = touch down event
            ProcessTouchEvent(sender, e.MouseDevice, 1, true);
        }

        // Called when mouse is movning 
        private static void MouseMoveEventThunk(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            if (false == IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                return;
            }
            if ((false == (sender is DependencyObject)) || (false == GetAreGesturesManaged((DependencyObject)sender)))
            {
                return;
            }
            if (true == e.Handled)
            {
                return;
            }
            if (e.MouseDevice.Captured != sender)
            {
                return;
            }
            e.Handled = true;
            // Process touch move
            // 4 = touch move event
            ProcessTouchEvent(sender, e.MouseDevice, 4, true);
        }

        // Called when mouse is releasing
        private static void MouseUpEventThunk(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            // MouseUp also fires for other buttons. This requires the left button to be up now.
            if (e.LeftButton != MouseButtonState.Released)
            {
                return;
            }
            if (false == IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                return;
            }
            if ((false == (sender is DependencyObject)) || (false == GetAreGesturesManaged((DependencyObject)sender)))
            {
                return;
            }
            if (true == e.Handled)
            {
                return;
            }
            if (e.MouseDevice.Captured != sender)
            {
                return;
            }
            e.Handled = true;
            // Release mouse capture
            // Let event thunk associated with LostMouseCaptureEvent manager event processing
            e.MouseDevice.Capture(null);
        }

        // Called when mouse capture has been lost
        private static void LostMouseCaptureEventThunk(object sender, MouseEventArgs e)
        {
            if (false == IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                return;
            }
            if ((false == (sender is DependencyObject)) || (false == GetAreGesturesManaged((DependencyObject)sender)))
            {
                return;
            }
            if (true == e.Handled)
            {
                return;
            }
            // Check validity            
            if (e.OriginalSource != sender)
            {
                return;
            }
            // Process touch up event
            e.Handled = true;
            // 2 = touch up event
            ProcessTouchEvent(sender, e.MouseDevice, 2, true);
        }

        // Called when gesture event is dispatched 
        private static void MultitouchGestureEventThunk(object sender, MultitouchGestureEventArgs e)
        {
            if (true == e.Handled)
            {
                return;
            }
            // If possible let command manager handle MultitouchGestureEvent as a standard input event
            if (null != g_refTranslateInputMethod)
            {
                try
                {
                    // The gesture event is handed to CommandManager as ordinary input, so
                    // MultitouchGestureBinding entries in InputBindings can fire their commands.
                    g_refTranslateInputMethod.Invoke(null, new object[] { (IInputElement)sender, e });
                }
                catch (Exception ex)
                {
                    Console.WriteLine("MultitouchGestureManager error:" + ex);
                }
            }
            // The event is marked handled even when TranslateInput was not found, so ancestors
            // never see the same gesture again.
            e.Handled = true;
        }

        #endregion Event Handler Methods


        #region Internal Static Methods

        // Clean gesture session
        public static void CleanUpGestureSession (DependencyObject refElement)
        {
            // The session is disposed before it is cleared, so the native session is freed at
            // once. Calling this with no session does nothing.
            MultitouchGestureSession refSession = GetMultitouchGestureSession(refElement);
            if (null != refSession)
            {
                refSession.Dispose();
                SetMultitouchGestureSession(refElement, null);
            }
        }

        // Pre processes touch event before raising 
        private static List<MultitouchGestureEventArgs> ProcessTouchEvent(Object sender, InputDevice inputDevice, int eEventType, bool bDispatchEvents)
        {
            List<MultitouchGestureEventArgs> refArgsCollection = new List<MultitouchGestureEventArgs>();

            try
            {
                // Retrive gesture session if any
                if (null == GetMultitouchGestureSession((DependencyObject)sender))
                {
                    // Create multitouch session
                    MultitouchGestureSession refSession = new MultitouchGestureSession((UIElement)sender);
                    // Set RecognitionDelay            
                    refSession.RecognitionDelay = GetRecognitionDelay((UIElement)sender);
                    // Register session
                    SetMultitouchGestureSession((DependencyObject)sender, refSession);
                }
                MultitouchGestureSession refSessionTmp = GetMultitouchGestureSession((DependencyObject)sender);

                // Check if session has expected gesture
                if (false == refSessionTmp.HasExpectedGestures())
                {
                    // Update session with gestures
                    MultitouchGestureBinding refBinding;
                    MultitouchGesture refGesture;
                    foreach (InputBinding refInputBinding in ((UIElement)sender).InputBindings)
                    {
                        if (refInputBinding is MultitouchGestureBinding)
                        {
                            refBinding = refInputBinding as MultitouchGestureBinding;
                            // Only bindings whose gesture is a MultitouchGesture contribute a
                            // specification. Other bindings are skipped.
                            if ((null != refBinding.Gesture) && (((refBinding.Gesture) is MultitouchGesture)))
                            {
                                refGesture = refBinding.Gesture as MultitouchGesture;
                                if (null != refGesture)
                                {
                                    refSessionTmp.AddExpectedGesture(refGesture.GetXMLGestureSpecification());
                                }
                            }
                        }
                    }
                }
                
                // Process event if specified gestures are available 
                if (true == refSessionTmp.HasExpectedGestures())
                {
                    // Process pointer event
                    refArgsCollection = refSessionTmp.ProcessPointerEvent(inputDevice, eEventType, bDispatchEvents);
                }
                else
                {
                    // Clean up session
                    CleanUpGestureSession((DependencyObject)sender);
                }
            }// End try
            catch (Exception ex)
            {
                // Any failure is logged and an empty list is returned, so input handling never
                // throws out of a class handler.
                IFWLoggerHelper.WriteErrorEntry(null, "Error processing touch event", ex, IFWLogPriority.High);
            }

            return refArgsCollection;
        }

        #endregion Internal Static Methods

        #region DLL Translation Methods

        /// <summary>
        /// Loading the extracted file by full path puts the module in the process. The DllImport
        /// calls that name only mgrelibrary.dll can then bind to it from the temporary folder.
        /// </summary>
        [DllImport("kernel32")]
        static extern IntPtr LoadLibrary(string strLibraryName);

        #endregion  DLL Translation Methods

        #region Internal DLL Export/Import

        // Extract dll from resource
        static void ExtractDllFromResources(string strResourceName, string strDllName)
        {
            // Management value
            bool bWasSuccessfull = false;


            // Method 1 try in running directory
            // Get running directory path
            String strAssemblyCodeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            // CodeBase is a URI, so it is parsed and unescaped to get a file path; for example,
            // spaces arrive as %20.
            UriBuilder refUriBuilder = new UriBuilder(strAssemblyCodeBase);
            String strApplicationPath = Uri.UnescapeDataString(refUriBuilder.Path);
            String strExecutingDirectoryPath = System.IO.Path.GetDirectoryName(strApplicationPath);
            // Compute entire path
            String strDLLPath = strExecutingDirectoryPath + @"\" + strDllName;
            // Check if DLL exists
            if (false == System.IO.File.Exists(strDLLPath))
            {
                // Check if application can have write access on directory
                if (true == CheckIfApplicationCanWriteInDirectory(strExecutingDirectoryPath))
                {
                    // Get manifest resource stream
                    System.IO.Stream refStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName);
                    if (refStream != null)
                    {
                        try
                        {
                            // Initialize settings bytes array
                            byte[] arrData = new byte[refStream.Length];
                            // Extract dll bytes
                            refStream.Read(arrData, 0, (int)refStream.Length);
                            // Create file stream
                            System.IO.FileStream refFileStream = new System.IO.FileStream(strDLLPath, System.IO.FileMode.Create);
                            // Copy extrated data
                            refFileStream.Write(arrData, 0, arrData.Length);
                            // Close output file streams
                            refFileStream.Close();
                            refFileStream.Dispose();

                            // Set flag
                            bWasSuccessfull = true;
                        }
                        catch
                        {
                            // Set flag
                            bWasSuccessfull = false;
                        }
                        // Close resources stream
                        refStream.Close();
                        refStream.Dispose();
                    }
                    else // Resource does not exist
                    {
                        Console.WriteLine("MultitouchGestureManager: " + strResourceName + " does not exist");
                    }
                }
            }
            else // DLL has been found
            {
                // An existing file is used as it is. It is never overwritten, even if it differs
                // from the embedded resource.
                bWasSuccessfull = (IntPtr.Zero != LoadLibrary(strDLLPath));
            }

            // If extracting dll in running directory failed try to extract it in temporary folder
            if (false == bWasSuccessfull)
            {
                // The temporary-folder path is the fallback whenever no usable copy exists beside
                // the assembly.
                ExtractDllInTemporaryDirectoryFromResources(strResourceName, strDllName);
            }
        }

        // Extract DLL from resources into temporary folder
        static private void ExtractDllInTemporaryDirectoryFromResources(string strResourceName, string strDllName)
        {
            // Retrieve application version
            String strApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Compute temporary folder name with application version
            String strUserDocumentsFolderPath = System.IO.Path.GetTempPath() + @"\" + AppDomain.CurrentDomain.FriendlyName + "_IFW_" + strApplicationVersion;
            // Compute DLL path
            String strDLLAbsolutePath = strUserDocumentsFolderPath + @"\" + strDllName;
            // Retieve DLL directory
            String strDLLDirectoryPath = System.IO.Path.GetDirectoryName(strDLLAbsolutePath);

            // Check if folder exits
            if (false == System.IO.Directory.Exists(strDLLDirectoryPath))
            {
                // Create folder
                System.IO.Directory.CreateDirectory(strDLLDirectoryPath);
            }
            // Check if file exits with the content of the embedded resource
            if (false == IsFileSameAsResource(strDLLAbsolutePath, strResourceName))
            {
                // Get manifest resource stream
                System.IO.Stream refStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName);
                if (refStream != null)
                {
                    try
                    {
                        // Initialize settings bytes array
                        byte[] arrData = new byte[refStream.Length];
                        // Extract dll bytes
                        refStream.Read(arrData, 0, (int)refStream.Length);
                        // Create file stream
                        System.IO.FileStream refFileStream = new System.IO.FileStream(strDLLAbsolutePath, System.IO.FileMode.Create);
                        // Copy extrated data
                        refFileStream.Write(arrData, 0, arrData.Length);
                        // Close output file streams
                        refFileStream.Close();
                        refFileStream.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("MultitouchGestureManager: DLL export error, " + ex);
                    }
                    // Close resources stream
                    refStream.Close();
                    refStream.Dispose();
                }
                else // Resource does not exist
                {
                    Console.WriteLine("MultitouchGestureManager: " + strResourceName + " does not exist");
                }
            }

            // Try to load library using exported dll
            try
            {
                // LoadLibrary is called even if extraction failed, since an earlier run may have
                // left the same file in place.
                if (IsFileSameAsResource(strDLLAbsolutePath, strResourceName))
                {
                    LoadLibrary(strDLLAbsolutePath);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("MultitouchGestureManager: load library error, " + ex);
            }                        
        }

        // Check if file exists and has the same content as the embedded resource
        private static bool IsFileSameAsResource(String strFilePath, String strResourceName)
        {
            if (false == System.IO.File.Exists(strFilePath))
            {
                return false;
            }
            using (System.IO.Stream refStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName))
            {
                if (refStream == null)
                {
                    return false;
                }
                byte[] arrData = new byte[refStream.Length];
                refStream.Read(arrData, 0, (int)refStream.Length);
                return System.Linq.Enumerable.SequenceEqual(arrData, System.IO.File.ReadAllBytes(strFilePath));
            }
        }

        // Check if application can have write access to directory
        private static bool CheckIfApplicationCanWriteInDirectory(String strDirectoryPath)
        {
            bool bCanWrite = false;
            try
            {
                System.IO.Directory.GetAccessControl(strDirectoryPath);
            }
            catch
            {
                bCanWrite = false;
            }
            return bCanWrite;
        }

        #endregion Internal Static Methods Exportation

        #region Internal Static Fields

        private static MultitouchGestureDevice g_primaryDevice = null;
        static MethodInfo g_refTranslateInputMethod = null;

        #endregion Internal Static Fields
    }
}
