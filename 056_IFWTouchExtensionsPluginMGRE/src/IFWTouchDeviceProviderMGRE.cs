#region Using Directives

using System;
using SellaNex.Input;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Interop;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Media;
using SellaNex.Input.Tag;
using SellaNex.Helpers;

#endregion

namespace IFWTouchExtensions.PluginMGRE
{
    /// <summary>
    /// This class manages the device (open, close, raise raw touch input messages) which are not handled by WM_TOUCH messages
    /// </summary>
    public class IFWTouchDeviceProviderMGRE : IIFWRawTouchDeviceProvider
    {
        #region Defaults

        // width / height / orientation of a touch contact
        private const float DEFAULT_CONTACT_WIDTH = 20f;
        private const float DEFAULT_CONTACT_HEIGHT = 20f;
        private const float DEFAULT_CONTACT_ORIENTATION = 0.0f;

        // number of attempts to disable stylus support when using 3M devices
        private const int MAXIMUM_NUMBER_OF_ATTEMPTS_TO_DISABLE_STYLUS = 100;

        #endregion

        #region CPP event types

        // a device event must be one of these types
        public const int EVENTTYPE_APPEAR = 1;
        public const int EVENTTYPE_DISAPPEAR = 2;
        public const int EVENTTYPE_UPDATE = 4;
        public const int EVENTTYPE_DELETE = 8;

        #endregion

        #region CPP device types

        // a device event must be produced by one of these device types
        public const int DEVICE_MANYMOUSE = 0;
        public const int DEVICE_SMK = 1;
        public const int DEVICE_STUB = 2;
        public const int DEVICE_TUIO = 4;
        public const int DEVICE_3M_MT7 = 8;

        #endregion

        #region IIFWRawTouchDeviceProvider Members


        public event IFWRawTouchDeviceProviderEventHandler IFWRawTouchDeviceProviderEvent;
        public event IFWRawTouchDeviceProviderSimpleEventHandler IFWRawTouchDeviceProviderSimpleEvent;

        #endregion

        #region Members

        private Window m_refRoot;
        private InputDeviceManagerEventSetDelegate m_deviceEventSetDelegate;
        private InputDeviceManagerConnectionDelegate m_connectionDelegate;
        private int m_n3MDevicesCounter = 0;
        private int m_nNumberOfAttemptsToDisableStylus = 0;


        #endregion

        #region Dll imports

        [DllImport("kernel32", EntryPoint = "LoadLibrary")]
        static extern IntPtr LoadLibrary(string strLibraryName);

        [DllImport("inputdevicemanagerlibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr InputDeviceManagerNew();

        [DllImport("inputdevicemanagerlibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InputDeviceManagerDelete(IntPtr pInputDeviceManager);

        [DllImport("inputdevicemanagerlibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int InputDeviceManagerStart(IntPtr pInputDeviceManager);

        [DllImport("inputdevicemanagerlibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int InputDeviceManagerStop(IntPtr pInputDeviceManager);

        [DllImport("inputdevicemanagerlibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int InputDeviceManagerInitWithFile(IntPtr pInputDeviceManager, string strConfigurationFile);

        [DllImport("inputdevicemanagerlibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int InputDeviceManagerInitWithXML(IntPtr pInputDeviceManager, string strXML);

        [DllImport("inputdevicemanagerlibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InputDeviceManagerUseEventSetMode(IntPtr pInputDeviceManager, int nUseEventSetMode);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void InputDeviceManagerEventSetDelegate(IntPtr pCppArrayDeviceEvents, int nNumberOfEvents);

        [DllImport("inputdevicemanagerlibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InputDeviceManagerSetEventSetCallback(IntPtr pInputDeviceManager, InputDeviceManagerEventSetDelegate callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void InputDeviceManagerConnectionDelegate(IntPtr pCppEvent);

        [DllImport("inputdevicemanagerlibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InputDeviceManagerSetConnectionCallback(IntPtr pInputDeviceManager, InputDeviceManagerConnectionDelegate callback);

        [DllImport("inputdevicemanagerlibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InputDeviceManagerSetPreferredAcquisitionDelay(IntPtr pInputDeviceManager, int nPreferredAcquisitionDelay);

        #endregion

        #region Properties

        private IntPtr m_pInputDeviceManager = System.IntPtr.Zero;

        #endregion

        #region Constructor, destructor

        /// <summary>
        /// constructor
        /// </summary>
        public IFWTouchDeviceProviderMGRE()
        {
            // The native library files must be on disk or already loaded before InitCPPLibrary
            // runs, because the DllImport entry points are resolved on their first call, and that
            // first call is InputDeviceManagerNew.
            ExtractCPPLibrariesFromAssembly();

            InitCPPLibrary();
        }

        /// <summary>
        /// destructor
        /// </summary>
        ~IFWTouchDeviceProviderMGRE()
        {
            // close input device manager
            if (m_pInputDeviceManager != System.IntPtr.Zero)
            {
                // The finalizer only deletes the native manager. It does not call
                // InputDeviceManagerStop, so Detach is expected to have run before this point.
                InputDeviceManagerDelete(m_pInputDeviceManager);
                m_pInputDeviceManager = System.IntPtr.Zero;
            }
        }

        #endregion

        #region Public methods


        /// <summary>
        /// initialised the device manager
        /// </summary>
        /// <param name="refWindow">main window</param>
        public void Attach(Window refWindow, HwndSource hwndSource)
        {
            bool bStarted = false;

            m_refRoot = refWindow;
            
            // start the input device manager
            if (m_pInputDeviceManager != System.IntPtr.Zero)
            {
                // The native start call reports success as 1. Any other value leaves bStarted
                // false, and the only effect of that is that no readiness message is printed.
                bStarted = (InputDeviceManagerStart(m_pInputDeviceManager) == 1 ? true : false);
            }

            // check if the device manager is ready to send messages
            if (bStarted)
            {
                System.Console.WriteLine("IFWTouchExtensions.PluginMGRE is ready to send multitouch events");
            }
        }

        /// <summary>
        /// close the device manager
        /// </summary>
        /// <param name="refWindow">parent window</param>
        public void Detach(Window refWindow, HwndSource hwndSource)
        {
            // stop the input device manager
            if (m_pInputDeviceManager != System.IntPtr.Zero)
            {
                // Stop is called only when the manager was created. The handle is kept, so a later
                // Attach can start the same manager again.
                InputDeviceManagerStop(m_pInputDeviceManager);
            }
        }

        /// <summary>
        /// used to set the preferred acquisition delay in the input device manager
        /// </summary>
        /// <param name="nPreferredAcquisitionDelay"></param>
        public void setPreferredAcquisitionDelay(int nPreferredAcquisitionDelay)
        {
            //set the preferred amount of time in milliseconds
            // between two acquisition loop
            if (m_pInputDeviceManager != System.IntPtr.Zero && nPreferredAcquisitionDelay > 0)
            {
                // Zero and negative delays are ignored, which leaves the native library's current
                // delay in place.
                InputDeviceManagerSetPreferredAcquisitionDelay(m_pInputDeviceManager, nPreferredAcquisitionDelay);
            }
        }

        #endregion

        #region Private methods

        //check if the libSMT and MT7 libraries are embedded in the assembly
        //if yes, extract them the in the assembly directory
        private void ExtractCPPLibrariesFromAssembly()
        {
            // IntPtr.Size tells whether this process is 32-bit or 64-bit, which matters more than
            // the OS bitness here. The 64-bit resource is written under the same file name as the
            // 32-bit one so that the single DllImport name works in both cases. Only the 32-bit
            // build unpacks the two helper libraries.
            if (IntPtr.Size == 4)//if the system is 32 bits
            {
                ExtractDllFromResources("IFWTouchExtensions.PluginMGRE.libSMT.dll", "libSMT.dll");
                ExtractDllFromResources("IFWTouchExtensions.PluginMGRE.MT7Trace.dll", "MT7Trace.dll");
                ExtractDllFromResources("IFWTouchExtensions.PluginMGRE.inputdevicemanagerlibrary.dll", "inputdevicemanagerlibrary.dll");
            }
            else
            {
                ExtractDllFromResources("IFWTouchExtensions.PluginMGRE.inputdevicemanagerlibrary_x64.dll", "inputdevicemanagerlibrary.dll");
            }
        }

        //extract, if possible, the dll from resources
        private static void ExtractDllFromResources(string strResourceName, string strDllName)
        {
            bool bResult = false;

            string strCodeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uriBuilder = new UriBuilder(strCodeBase);
            string strAssemblyPath = Uri.UnescapeDataString(uriBuilder.Path);
            string strExecutingPath = Path.GetDirectoryName(strAssemblyPath);

            // Files are written next to this plugin assembly, not next to the host executable.
            // CodeBase is a URI, which is why it is unescaped above to get a file path.
            string strDllPath = strExecutingPath + "\\" + strDllName;

            // A file that already exists is never overwritten, even if it came from a different
            // build of the plugin.
            if (!File.Exists(strDllPath))
            {
                if (CheckIfApplicationCanWriteInDirectory(strExecutingPath))
                {
                    Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName);
                    if (stream != null)
                    {
                        try
                        {
                            // Read byte array from stream 
                            byte[] data = new byte[stream.Length];
                            stream.Read(data, 0, (int)stream.Length);

                            FileStream fs = new FileStream(strDllPath, FileMode.Create);
                            fs.Write(data, 0, data.Length);
                            fs.Close();
                            fs.Dispose();

                            bResult = true;
                        }
                        catch
                        {
                            bResult = false;
                        }

                        stream.Close();
                        stream.Dispose();
                    }
                    else
                    {
                        System.Console.WriteLine("IFWTouchExtensions.PluginMGRE: " + strResourceName + " does not exist");
                    }
                }
            }
            else
            {
                bResult = true;//dll already exists
            }

            // This fallback runs whenever the file could not be placed beside the assembly, which
            // includes a missing resource.
            if (!bResult)//we try to extract the dll in the TEMP directory
            {
                ExtractDllInTemporaryDirectoryFromResources(strResourceName, strDllName);
            }
        }

        //tries to extract the dll from the resources in the temporary directory
        private static void ExtractDllInTemporaryDirectoryFromResources(string strResourceName, string strDllName)
        {
            string strAssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // The process name and the assembly version are both part of the folder name. This
            // keeps different applications and different plugin versions from sharing, or fighting
            // over, the same extracted file.
            string strTempDirectory = System.IO.Path.GetTempPath() + "\\" + System.AppDomain.CurrentDomain.FriendlyName +
                                      "_IFW_" + strAssemblyVersion;

            if (!System.IO.Directory.Exists(strTempDirectory))
            {
                // create the directory
                System.IO.Directory.CreateDirectory(strTempDirectory);
            }

            string strDestinationFileFullPath = strTempDirectory + "\\" + strDllName;

            // delete previous file if it already exists
            if (System.IO.File.Exists(strDestinationFileFullPath))
            {
                // A file left by an earlier run may still be loaded by another process, in which
                // case it cannot be deleted. The existing copy is then kept and loaded below.
                try
                {
                    System.IO.File.Delete(strDestinationFileFullPath);
                }
                catch(Exception e)
                {
                    System.Console.WriteLine("IFWTouchExtensions.PluginMGRE warning: could not delete previous file " +
                        strDestinationFileFullPath + ", warning=" + e);
                }
            }

            // export file
            if (!System.IO.File.Exists(strDestinationFileFullPath))
            {
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName);
                if (stream != null)
                {
                    try
                    {
                        // Read byte array from stream 
                        byte[] data = new byte[stream.Length];
                        stream.Read(data, 0, (int)stream.Length);

                        FileStream fs = new FileStream(strDestinationFileFullPath, FileMode.Create);
                        fs.Write(data, 0, data.Length);
                        fs.Close();
                        fs.Dispose();
                    }
                    catch(Exception e)
                    {
                        System.Console.WriteLine("IFWTouchExtensions.PluginMGRE: DLL export error, " + e);
                    }

                    stream.Close();
                    stream.Dispose();
                }
                else
                {
                    System.Console.WriteLine("IFWTouchExtensions.PluginMGRE: " + strResourceName + " does not exist");
                }
            }

            // load dll in memory
            try
            {
                // When a library is already loaded under a given module name, later DllImport
                // lookups by that same name resolve to it. That is how the copy in the temporary
                // directory is picked up without changing the DllImport path.
                LoadLibrary(strDestinationFileFullPath);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("MultitouchGestureManager: load library error, " + e);
            }
        }

        private static bool CheckIfApplicationCanWriteInDirectory(string strDirectoryPath)
        {
            bool bResult = false;

            try
            {
                // GetAccessControl only reads the directory's ACL. Success of this call is not the
                // same thing as permission to write files there.
                System.IO.Directory.GetAccessControl(strDirectoryPath);
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        // initializes the C++ library
        private void InitCPPLibrary()
        {
            // raise exceptions if any
            try
            {
                // instantiate the c++ object
                m_pInputDeviceManager = InputDeviceManagerNew();

                // define the callback to be called and the events to be got from the C++ device manager
                // (in this case, each time the device manager gets a set of events from the devices, this callback will be called)
                m_deviceEventSetDelegate = new InputDeviceManagerEventSetDelegate(OnDeviceEventSetEvent);

                // define the callback to be called each time we get new device connected
                m_connectionDelegate = new InputDeviceManagerConnectionDelegate(OnConnectionEvent);

                // set the callback : each time new events are received from devices, the callback will be called
                InputDeviceManagerSetEventSetCallback(m_pInputDeviceManager, m_deviceEventSetDelegate);

                // set the connection callback : each time new device is connected,
                // the callback will be called
                InputDeviceManagerSetConnectionCallback(m_pInputDeviceManager, m_connectionDelegate);

                // tell the device manager we want to treat an entire set of events
                InputDeviceManagerUseEventSetMode(m_pInputDeviceManager, 1);

                // get the accurate devices configuration from the path stored in the IIFWInputDeviceHelper
                string strConfigurationFile = IFWInputDeviceHelper.INSTANCE.ConfigurationFile;

                // parse the configuration file
                InputDeviceManagerInitWithFile(m_pInputDeviceManager, strConfigurationFile);
            }
            catch (Exception e)
            {
                // Any failure during native setup shuts down the entire application. A missing or
                // unloadable DLL typically shows up here as DllNotFoundException or
                // EntryPointNotFoundException.
                System.Console.WriteLine("IFWTouchExtensions.PluginMGRE error: " + e.ToString());
                System.Windows.Application.Current.Shutdown();
            }
        }

        // check the device event and change its width and height property.
        private void CheckWidthAndHeight(ref DeviceEvent deviceEvent)
        {
            // check the width
            if (deviceEvent.fWidth < DEFAULT_CONTACT_WIDTH)
                deviceEvent.fWidth = DEFAULT_CONTACT_WIDTH;

            // check height
            if (deviceEvent.fHeight < DEFAULT_CONTACT_HEIGHT)
                deviceEvent.fHeight = DEFAULT_CONTACT_HEIGHT;
        }

        // raise the touch event
        private void RaiseIFWRawTouchDeviceProviderEvent(IFWRawTouchDeviceData[] arrayIFWRawTouchDeviceData)
        {
            if (IFWRawTouchDeviceProviderEvent != null)
                IFWRawTouchDeviceProviderEvent(this, new IFWRawTouchDeviceProviderEventArgs(arrayIFWRawTouchDeviceData, false));
        }

        // raise the touch event
        private void RaiseIFWRawTouchDeviceProviderSimpleEvent(IFWRawTouchDeviceData refIFWRawTouchDeviceData)
        {
            if (IFWRawTouchDeviceProviderSimpleEvent != null)
                IFWRawTouchDeviceProviderSimpleEvent(this, new IFWRawTouchDeviceProviderSimpleEventArgs(refIFWRawTouchDeviceData, false));
        }

        /// <summary>
        /// callback called each time the device manager gets a set of events from the devices
        /// </summary>
        /// <param name="pCppArrayDeviceEvents">array of events</param>
        /// <param name="nNumberOfEvents">number of events</param>
        private void OnDeviceEventSetEvent(IntPtr pCppArrayDeviceEvents, int nNumberOfEvents)
        {
            IFWRawTouchDeviceData[] arrayIFWRawTouchDeviceData;

            // An empty set or a null pointer produces an empty array. Empty arrays are never
            // raised as events.
            if (nNumberOfEvents == 0 || pCppArrayDeviceEvents == IntPtr.Zero)
            {
                arrayIFWRawTouchDeviceData = new IFWRawTouchDeviceData[0];
            }
            else
            {
                DeviceEvent[] arrayDeviceEvents = new DeviceEvent[nNumberOfEvents];
                arrayIFWRawTouchDeviceData = new IFWRawTouchDeviceData[nNumberOfEvents];

                for (int i = 0; i < nNumberOfEvents; i++)
                {
                    // The native array is read as tightly packed DeviceEvent structures. The
                    // pointer is advanced by the marshalled size of one structure per element, so
                    // DeviceEvent must keep exactly the native field order and types.
                    arrayDeviceEvents[i] = (DeviceEvent)Marshal.PtrToStructure(pCppArrayDeviceEvents, typeof(DeviceEvent));
                    pCppArrayDeviceEvents = IntPtr.Add(pCppArrayDeviceEvents, Marshal.SizeOf(typeof(DeviceEvent)));

                    // convert the event type
                    TouchDeviceEventType eventType = TouchDeviceEventType.Unknown;

                    // An event type that does not match exactly one of the flag values, including
                    // a combination of flags, maps to Unknown. The event is still forwarded.
                    switch (arrayDeviceEvents[i].eEventType)
                    {
                        case EVENTTYPE_APPEAR:
                            eventType = TouchDeviceEventType.Appear;
                            break;
                        case EVENTTYPE_UPDATE:
                            eventType = TouchDeviceEventType.Move;
                            break;
                        case EVENTTYPE_DISAPPEAR:
                            eventType = TouchDeviceEventType.Disappear;
                            break;
                        case EVENTTYPE_DELETE:
                            eventType = TouchDeviceEventType.Deleted;
                            break;
                        default:
                            eventType = TouchDeviceEventType.Unknown;
                            break;
                    }
                    
                    // check the world space width and height values
                    CheckWidthAndHeight(ref arrayDeviceEvents[i]);

                    // Only tags carry a marker ID and an orientation. Plain contacts keep the
                    // default orientation of the data object.
                    if (arrayDeviceEvents[i].nIsTag == 1)//the event is a tag
                    {
                        IFWRawSurfaceTouchDeviceData rawSurfaceTouchDeviceData = new IFWRawSurfaceTouchDeviceData();
                        arrayIFWRawTouchDeviceData[i] = rawSurfaceTouchDeviceData;
                        rawSurfaceTouchDeviceData.TagData = new TagData(0, 0, arrayDeviceEvents[i].nMarkerID, 0);
                        rawSurfaceTouchDeviceData.Orientation = arrayDeviceEvents[i].fAngle;
                    }
                    else
                    {
                        arrayIFWRawTouchDeviceData[i] = new IFWRawTouchDeviceData();
                    }
                    
                    arrayIFWRawTouchDeviceData[i].Id = arrayDeviceEvents[i].nID;
                    arrayIFWRawTouchDeviceData[i].EventType = eventType;
                    arrayIFWRawTouchDeviceData[i].Position = new System.Windows.Point(arrayDeviceEvents[i].fX, arrayDeviceEvents[i].fY);
                    // Any value other than zero counts as absolute coordinates.
                    arrayIFWRawTouchDeviceData[i].Absolute = (arrayDeviceEvents[i].nAbsolute == 0 ? false : true);
                    // the device can provide us the width and height property of the touch
                    arrayIFWRawTouchDeviceData[i].Dimension = new System.Windows.Size(arrayDeviceEvents[i].fWidth,
                                                                                        arrayDeviceEvents[i].fHeight);
                }
            }
            
            // The event is raised on the native callback thread, not on the dispatcher thread.
            if (arrayIFWRawTouchDeviceData.Length > 0)
            {
                // raise our own IFWRawTouchDeviceProviderEvent
                RaiseIFWRawTouchDeviceProviderEvent(arrayIFWRawTouchDeviceData);
            }
        }

        /// <summary>
        /// callback called each time a device is connected/disconnected
        /// </summary>
        /// <param name="pCppEvent">event</param>
        private void OnConnectionEvent(IntPtr pCppEvent)
        {
            if (pCppEvent != IntPtr.Zero)
            {
                ConnectionEvent connectionEvent = (ConnectionEvent)Marshal.PtrToStructure(pCppEvent, typeof(ConnectionEvent));

                // Only type 1 counts as a connection. Every other type, including unknown ones, is
                // treated as a disconnection.
                if (connectionEvent.eEventType == 1) // events of type connection
                {
                    this.OnNewDeviceConnected(connectionEvent);
                }
                else
                {
                    this.OnDeviceDisconnected(connectionEvent);
                }
            }
        }

        // called when a new device is connected
        private void OnNewDeviceConnected(ConnectionEvent connectionEvent)
        {
            if (connectionEvent.eDeviceType == DEVICE_3M_MT7) // if it is a 3M device
            {
                // first 3M device just connected
                if (m_refRoot != null && m_n3MDevicesCounter == 0)
                {
                    // Window events and CompositionTarget must be touched on the window's
                    // dispatcher thread, and this callback comes from the native library. The zero
                    // check happens before the increment below, so only the first connected device
                    // schedules this work.
                    m_refRoot.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)delegate
                    {
                        Console.WriteLine("the first 3M device is connected: stylus events must be disabled");

                        // capture mouse events
                        CaptureMouseEvents();

                        // try to disable stylus support
                        bool bStylusDisabled = Win32API.DisableStylusSupport();
                        // The first attempt counts toward the limit. Together with the per-frame
                        // retries this gives about 101 attempts in total. The counter is never
                        // reset, so a later reconnection starts with little or no retry budget.
                        m_nNumberOfAttemptsToDisableStylus++;

                        // if we have not managed to disable stylus support, try it again as soon as possible
                        if (!bStylusDisabled)
                        {
                            Version osVersion = Environment.OSVersion.Version;
                            // Version 6.1 or higher corresponds to Windows 7 or later. On older
                            // systems a failed first attempt is not retried.
                            if (osVersion.Major > 6 || (osVersion.Major == 6 && osVersion.Minor >= 1)) // the computer has at least Windows 7
                            {
                                // Rendering fires once per rendered frame, so the retries run at
                                // the frame rate on the UI thread.
                                CompositionTarget.Rendering += new EventHandler(CompositionTargetTryToDisableStylusSupport);
                            }
                        }
                    });                  
                }

                // increment the number of 3M devices connected
                m_n3MDevicesCounter++;
            }
        }

        // used to disable stylus support
        void CompositionTargetTryToDisableStylusSupport(object sender, EventArgs e)
        {
            // try to disable stylus support
            bool bStylusDisabled = Win32API.DisableStylusSupport();
            m_nNumberOfAttemptsToDisableStylus++;

            // if we have not managed to disable stylus support after a number of attempts, then stop the trying
            if(bStylusDisabled || m_nNumberOfAttemptsToDisableStylus> MAXIMUM_NUMBER_OF_ATTEMPTS_TO_DISABLE_STYLUS) 
            {
                // Removing a newly created delegate works because delegates that target the same
                // method on the same instance compare equal.
                CompositionTarget.Rendering -= new EventHandler(CompositionTargetTryToDisableStylusSupport);
            }
        }

        // called when a new device is disconnected
        private void OnDeviceDisconnected(ConnectionEvent connectionEvent)
        {
            if (connectionEvent.eDeviceType == DEVICE_3M_MT7) // if it is a 3M device
            {
                // decrement the number of 3M devices connected
                m_n3MDevicesCounter--;

                // just in case, if the counter starts to indicate negative values, set it to 0
                if (m_n3MDevicesCounter < 0)
                    m_n3MDevicesCounter = 0;

                // last 3M device just disconnected
                if (m_refRoot != null && m_n3MDevicesCounter == 0)
                {
                    m_refRoot.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)delegate
                    {
                        Console.WriteLine("The last 3M device is disconnected!");
                        
                        // release the mouse captura
                        ReleaseMouseEventsCapture();
                    });
                }
            }
        }

        #region Mouse events capture methods

        // used to manages mouse events correctly, in case of using a stylus device
        private void CaptureMouseEvents()
        {
            if (m_refRoot != null)
            {
                m_refRoot.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(OnPreviewMouseDown);
                m_refRoot.MouseMove += new System.Windows.Input.MouseEventHandler(OnMouseMove);
                m_refRoot.MouseUp += new System.Windows.Input.MouseButtonEventHandler(OnMouseUp);
            }
        }

        // release the mouse events capture
        private void ReleaseMouseEventsCapture()
        {
            if (m_refRoot != null)
            {
                m_refRoot.PreviewMouseDown -= new System.Windows.Input.MouseButtonEventHandler(OnPreviewMouseDown);
                m_refRoot.MouseMove -= new System.Windows.Input.MouseEventHandler(OnMouseMove);
                m_refRoot.MouseUp -= new System.Windows.Input.MouseButtonEventHandler(OnMouseUp);
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            UIElement refUIElement = sender as UIElement;

            if (refUIElement != null)
            {
                // A position above the top edge of the window (Y < 0) is treated as ordinary mouse
                // input and left unhandled. Everything inside the window is treated as device
                // input and consumed.
                if (e.GetPosition(refUIElement).Y < 0)
                {
                    e.Handled = false;

                    if (e.MouseDevice.Captured != null)
                        e.MouseDevice.Capture(null);
                }
                else
                {
                    e.MouseDevice.Capture(null);
                    e.Handled = true;
                }
            }
        }

        // 3M device emulates a mouse, check if the mouse move is from the device or not
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            UIElement refUIElement = sender as UIElement;

            if (refUIElement != null)
            {
                if (e.GetPosition(refUIElement).Y < 0)
                {
                    e.Handled = false;

                    if (e.MouseDevice.Captured != null)
                        e.MouseDevice.Capture(null);
                }
                else
                {
                    e.Handled = true;

                    // Capture is taken only when nothing holds it, so a capture already owned by
                    // another element is left alone.
                    if (e.MouseDevice.Captured == null)
                        e.MouseDevice.Capture(refUIElement);
                }
            }
        }

        // 3M device emulates a mouse, check if the mouse event is from the device or not
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            UIElement refUIElement = sender as UIElement;

            if (refUIElement != null)
            {
                if (e.GetPosition(refUIElement).Y < 0) // not from wall display
                {
                    e.Handled = false;
                }
                else // from wall
                {
                    // Capturing on mouse down keeps the following move and up events routed to the
                    // window even when the pointer leaves it.
                    e.MouseDevice.Capture(refUIElement);
                    e.Handled = true;
                }
            }
        }

        #endregion

        #endregion
    }
}
