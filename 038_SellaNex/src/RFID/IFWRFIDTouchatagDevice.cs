using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Threading;
using System.ComponentModel;
using LibNFCdotNet;
using System.Runtime.InteropServices;

namespace SellaNex.RFID
{
    /// <summary>
    /// Provide features for the Touchatag which is an HF RFID cards
    /// reader : manage the connection to the device, raise an event
    /// when a card is detected which inherits from IFWRFIDEventArgs.
    /// </summary>
    public class IFWRFIDTouchatagDevice : IFWRFIDDevice
    {
        /// <summary>
        /// Beep frequency used when a new tag is detected.
        /// </summary>
        public const int BEEP_FREQUENCY = 1567;

        /// <summary>
        /// Beep duration used when a new tag is detected.
        /// </summary>
        public const int BEEP_DURATION = 250;

        #region Internal variables
        //attribute indicating if the nfc.dll is available and thus if
        //the driver is ready to be loaded
        private bool m_bDependenciesAreReady;

        //device discovery delay in millisecond to use in several calls of device discovery methods
        //in the polling thread
        private int m_nDeviceDiscoveryDelayInMilliseconds = 30000;

        //delay in millisecond to wait between two scans of the tags
        private int m_nSleepDelayInMillisecondsBetweenTwoScans = 100;

        //string which stocks the current tag Id
        private string m_strCurrentTagID;

        //polling thread
        private Thread m_refPollingThread;
        
        /// <summary>
        /// Only the polling thread reads this flag; clearing it, or starting a newer polling thread,
        /// ends the loops, so the thread exits at its next check, up to one discovery delay later.
        /// </summary>
        private bool m_bIsPollingThreadRunning;

        //background worker used to measure time for the "beep"
        private BackgroundWorker m_refBackgroundWorkerForBeep;
        #endregion

        #region Imported functions
        /// <summary>
        /// Used to load the extracted native library by full path when it sits outside the assembly
        /// directory.
        /// </summary>
        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string strLibraryName);
        #endregion

        #region Constructors and Destructor
        /// <summary>
        /// Create a new instance of IFWRFIDTouchatagDevice.
        /// </summary>
        public IFWRFIDTouchatagDevice()
        {
            //beep
            this.m_refBackgroundWorkerForBeep = new BackgroundWorker();
            // One worker is kept for the life of the instance so a new beep never starts while the
            // previous one is still playing.
            this.m_refBackgroundWorkerForBeep.DoWork += new DoWorkEventHandler(OnBackgroundWorkerDoWork);
            this.m_refBackgroundWorkerForBeep.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBackgroundWorkerRunWorkerCompleted);

            //only for 32-bit builds  
            if (IntPtr.Size == 4)
            {
                //extract the dependency file nfc.dll
                IFWRFIDTouchatagDevice.ExtractDllFromResources("GalraLix.nfc.dll", "nfc.dll");

                // Set after extraction is attempted, not after it succeeds, so a failed extraction
                // only surfaces later as a library error in the polling thread.
                this.m_bDependenciesAreReady = true;
            }
            else
            {
                // On 64-bit the flag stays false, so Connect never starts polling and the device
                // stays silent apart from this log entry.
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(null, "IFWRFIDTouchatagDevice: x64 is not supported", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Destroy the current IFWRFIDTouchatagDevice instance.
        /// </summary>
        ~IFWRFIDTouchatagDevice()
        {
            // The finalizer runs on the finalizer thread; it only clears the flag and the
            // reference, it does not wait for the polling thread to finish.
            this.StopPolling();

            if (this.m_refBackgroundWorkerForBeep != null)
            {
                // No code shown sets WorkerSupportsCancellation, so this branch is skipped as long
                // as that holds.
                if (this.m_refBackgroundWorkerForBeep.WorkerSupportsCancellation)
                {
                    this.m_refBackgroundWorkerForBeep.CancelAsync();
                }

                // Clearing the reference makes OnTagDetected skip the beep if the polling thread
                // is still running.
                this.m_refBackgroundWorkerForBeep = null;
            }
        }
        #endregion

        #region Properties
        /*  /!\ properties are accessed by several threads*/

        /// <summary>
        /// Gets or sets the device discovery delay of time in milliseconds
        /// for each retry in the Polling thread.
        /// </summary>
        public int DeviceDiscoveryDelayInMilliseconds
        {
            // Read only once, when PollingMethod starts, so a change takes effect at the next
            // Connect.
            get { return this.m_nDeviceDiscoveryDelayInMilliseconds; }
            set { this.m_nDeviceDiscoveryDelayInMilliseconds = value; }
        }

        /// <summary>
        /// Gets or sets the sleep delay in milliseconds between each scan of the tags
        /// performed in the Polling thread.
        /// </summary>
        public int SleepDelayInMillisecondsBetweenTwoScans
        {
            // Also copied at thread start, so changes while polling have no effect until
            // reconnect.
            get { return this.m_nSleepDelayInMillisecondsBetweenTwoScans; }
            set { this.m_nSleepDelayInMillisecondsBetweenTwoScans = value; }
        }

        #endregion

        #region Internal functions


        //extract a dependency file from the resources
        private static void ExtractDllFromResources(string strResourceName, string strDllName)
        {
            bool bResult = false;

            // CodeBase is a file URI, so it is unescaped to turn sequences such as %20 back into
            // spaces before the path is used.
            Assembly executingAss = Assembly.GetExecutingAssembly();

            //get the directory of the current assembly
            string strLocalPath = executingAss.CodeBase;
            UriBuilder uri = new UriBuilder(strLocalPath);
            string strPath = Uri.UnescapeDataString(uri.Path);
            string strCurrentDirectoryPath = Path.GetDirectoryName(strPath);

            //concatenate the name of the dll to its directory path
            string strDllPath = strCurrentDirectoryPath + @"\" + strDllName;

            //try to extract the .dll only if it doesn't exist already
            if (!File.Exists(strDllPath))
            {
                //try to extract the .dll in the current directory
                if (IFWRFIDTouchatagDevice.CheckIfApplicationCanWriteInDirectory(strCurrentDirectoryPath))
                {
                    // Reached only if the write check returns true; the resource name must match
                    // the embedded resource exactly or null is returned.
                    System.IO.Stream myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName);

                    if (myStream != null)
                    {
                        try
                        {
                            byte[] myStreamContent = new byte[myStream.Length];
                            // A single Read is assumed to fill the whole buffer; the length comes
                            // from the manifest stream.
                            myStream.Read(myStreamContent, 0, (int)myStream.Length);

                            //write nfcdll content in a file
                            System.IO.FileStream fileWriter = new System.IO.FileStream(strDllPath,
                                                                                      System.IO.FileMode.Create);

                            fileWriter.Write(myStreamContent, 0, myStreamContent.Length);

                            fileWriter.Close();
                            fileWriter.Dispose();

                            // Left false if the file already existed but the directory check
                            // failed, which sends the code to the temporary directory path below.
                            bResult = true;
                        }
                        catch //if exception occurs, let's try a temporary directory
                        {
                            bResult = false;
                        }

                        myStream.Close();
                        myStream.Dispose();
                    }
                    else
                    {
                        SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(null, "IFWRFIDTouchatagDevice: " + strResourceName + " does not exist", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                    }
                }
            }
            else
            {
                // An existing file is reused as is, even if its content differs from the embedded
                // resource.
                bResult = true;
            }


            // A false result means the dll is loaded from the temporary directory by full path
            // instead of the assembly directory.
            if (!bResult)
            {
                IFWRFIDTouchatagDevice.ExtractDllInTemporaryDirectoryFromResources(strResourceName,
                                                                                  strDllName);
            }

        }

        //extract a dependency file from the resources in a temporary directory and load it
        private static void ExtractDllInTemporaryDirectoryFromResources(string strResourceName, string strDllName)
        {
            //extract files in a temporary directory
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string strCurrentVersion = version.ToString();

            string strTempDirectoryPath = Path.GetTempPath() + @"\" +
                                              AppDomain.CurrentDomain.FriendlyName + "_IFW_" +
                                              strCurrentVersion;

            if (!System.IO.Directory.Exists(strTempDirectoryPath))
            {
                System.IO.Directory.CreateDirectory(strTempDirectoryPath);
            }

            string strDllPath = strTempDirectoryPath + @"\" + strDllName;

            // An existing file of the same name is reused only if its content matches the
            // resource.
            if (!IFWRFIDTouchatagDevice.IsFileSameAsResource(strDllPath, strResourceName))
            {
                System.IO.Stream myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName);

                if (myStream != null)
                {
                    try
                    {
                        byte[] myStreamContent = new byte[myStream.Length];
                        myStream.Read(myStreamContent, 0, (int)myStream.Length);

                        //write nfcdll content in a file
                        System.IO.FileStream fileWriter = new System.IO.FileStream(strDllPath,
                                                                                  System.IO.FileMode.Create);

                        fileWriter.Write(myStreamContent, 0, myStreamContent.Length);

                        fileWriter.Close();
                        fileWriter.Dispose();
                    }
                    catch (Exception exc)
                    {
                        SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(null, "MultitouchGestureManager: DLL export error",exc, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                    }

                    myStream.Close();
                    myStream.Dispose();
                }
                else
                {
                    SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(null, "MultitouchGestureManager: " + strResourceName + " does not exist", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                }
            }

            //Load library
            try
            {
                // The handle is ignored; preloading the module lets later calls that name plain
                // "nfc.dll" resolve to this copy.
                if (IFWRFIDTouchatagDevice.IsFileSameAsResource(strDllPath, strResourceName))
                {
                    IFWRFIDTouchatagDevice.LoadLibrary(strDllPath);
                }
                else
                {
                    SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(null, "IFWRFIDTouchatagDevice: " + strDllPath + " does not match " + strResourceName, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                }
            }
            catch (Exception exc)
            {
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(null, "IFWRFIDTouchatagDevice: load library error", exc, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
            }
        }


        //check that a file exists and has the same content as the embedded resource
        private static bool IsFileSameAsResource(string strFilePath, string strResourceName)
        {
            if (!File.Exists(strFilePath))
            {
                return false;
            }

            using (Stream refStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strResourceName))
            {
                if (refStream == null)
                {
                    return false;
                }

                byte[] abtExpected = new byte[refStream.Length];
                refStream.Read(abtExpected, 0, abtExpected.Length);
                byte[] abtActual = File.ReadAllBytes(strFilePath);

                if (abtActual.Length != abtExpected.Length)
                {
                    return false;
                }

                for (int i = 0; i < abtExpected.Length; i++)
                {
                    if (abtActual[i] != abtExpected[i])
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        //try to get access to the directory specified in the input parameter
        private static bool CheckIfApplicationCanWriteInDirectory(string strDirectoryPath)
        {
            // Never set to true in this method, so it always returns false.
            bool bResult = false;

            try
            {
                System.IO.Directory.GetAccessControl(strDirectoryPath);
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }
        #endregion


        #region Internal functions related to Polling thread before connecting the device

        //initialize the polling thread
        private void InitPolling()
        {
            ThreadStart pollingStart = new ThreadStart(this.PollingMethod);
            this.m_refPollingThread = new Thread(pollingStart);
            this.m_refPollingThread.Name = "TouchatagPollingThread";
            this.m_refPollingThread.IsBackground = true;
            this.m_refPollingThread.Priority = ThreadPriority.Normal;
        }


        // start the polling thread
        private void StartPolling()
        {
            if (this.m_refPollingThread != null)
            {
                // A Thread object can be started only once, which is why Connect creates a new
                // thread each time through InitPolling.
                if ((this.m_refPollingThread.ThreadState & ThreadState.Unstarted) == ThreadState.Unstarted)
                {
                    this.m_bIsPollingThreadRunning = true;
                    this.m_refPollingThread.Start();
                }
            }
        }


        // stop the polling thread
        private void StopPolling()
        {
            if (this.m_refPollingThread != null)
            {
                this.m_bIsPollingThreadRunning = false;
                // The reference is dropped without Join; a thread that is still sleeping exits at
                // its next check since it is no longer the current polling thread.
                this.m_refPollingThread = null;
            }
        }

        //true while polling is enabled and the calling thread is the current polling thread
        private bool IsPollingThreadRunning()
        {
            return this.m_bIsPollingThreadRunning && this.m_refPollingThread == Thread.CurrentThread;
        }

        //main polling method
        //
        //infinite loop to detect the device and then display informations about the tag
        //description
        //This method list the devices found and try to connect it.
        //After connect the device, it try to  detect the presence of tag during a period.
        // If this method fails to connect the device, tru to restart at first.
        // If it detects a tag description in the reader, it notifies the tag events.
        private void PollingMethod()
        {
            bool bConnected = false;
            LibNFC refDevice = null;
            int nDeviceDiscoveryDelay = this.DeviceDiscoveryDelayInMilliseconds;
            int nSleepDelayBetweenTwoScans = this.SleepDelayInMillisecondsBetweenTwoScans;

            //initialize
            this.m_strCurrentTagID = null;

            try
            {
                // Created once per thread; reconnection after the reader is unplugged reuses this
                // instance.
                refDevice = new LibNFC();

                while (this.IsPollingThreadRunning())
                {
                    //try to detect the device while the thread is running
                    //using the method list_devices from LibNFC library

                    bool bTryToConnect = false;
                    uint uiDeviceCount = 0;

                    while (this.IsPollingThreadRunning() && !bTryToConnect)
                    {
                        uiDeviceCount = 0;

                        nfc_device_desc_t[] fielddeviceDesc = refDevice.list_devices(ref uiDeviceCount);

                        // Only the first listed reader is used; with no reader the loop waits the
                        // full discovery delay, 30000 ms by default, before retrying.
                        if (uiDeviceCount != 0 && fielddeviceDesc[0].acDevice != null)
                        {
                            try
                            {
                                refDevice.connect(fielddeviceDesc[0]);
                                bTryToConnect = true;
                                bConnected = true;
                                Helpers.IFWLoggerHelper.WriteGeneralEntry(null, "IFWRFIDTouchatagDevice: device connected", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                            }
                            catch (Exception exc)
                            {
                                Helpers.IFWLoggerHelper.WriteWarningEntry(null, "IFWRFIDTouchatagDevice error: could not connect to device i.e. device must be used by another program, " + exc, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                            }
                        }

                        //if the device could not be connected, wait for the discovery delay
                        //before trying again
                        if (!bTryToConnect)
                        {
                            // A reader plugged in during this sleep is found only after the sleep
                            // ends, and a Disconnect is likewise noticed only then.
                            Thread.Sleep(nDeviceDiscoveryDelay);
                        }
                    }//while (this.m_bIsPollingThreadRunning && !bTryToConnect)

                    if (this.IsPollingThreadRunning())
                    {
                        //connection is ok, let's continue with the initiator and some configurations
                        refDevice.initiator_init();

                        // The field is switched off before the options are set and switched back
                        // on last, so the new settings apply when the field starts.
                        refDevice.configure(LibNFC.nfc_device_option_t.NDO_ACTIVATE_FIELD, false);
                        refDevice.configure(LibNFC.nfc_device_option_t.NDO_INFINITE_SELECT, false);
                        refDevice.configure(LibNFC.nfc_device_option_t.NDO_HANDLE_CRC, true);
                        refDevice.configure(LibNFC.nfc_device_option_t.NDO_ACTIVATE_FIELD, true);

                        // uiDeviceCount is refreshed at the end of each scan; when the reader is
                        // removed it drops to 0 and control returns to discovery.
                        while (this.IsPollingThreadRunning() && uiDeviceCount != 0)
                        {
                            uint uiTagsCount = 0;
                            nfc_target_t fieldTag;
                            fieldTag = new nfc_target_t();

                            refDevice.initiator_list_passive_target_iso14443a(ref uiTagsCount);

                            if (refDevice.initiator_select_passive_target(ref fieldTag))
                            {
                                string strNewTagID = "";

                                // Each UID byte becomes two uppercase hex digits, so bytes 0x04
                                // and 0xA1 give "04A1".
                                for (int i = 0; i < fieldTag.nti.nai.szUidLen; i++)
                                {
                                    strNewTagID += (Convert.ToString(fieldTag.nti.nai.abtUid[i], 16)).PadLeft(2, '0').ToUpper();
                                }

                                // Called on every scan while the card stays on the reader;
                                // OnTagDetected ignores a repeated ID.
                                this.OnTagDetected(strNewTagID);
                            }
                            else
                            {
                                this.OnNoTagDetected();
                            }

                            //check if the device is still in the usb port and if the thread is still running
                            refDevice.list_devices(ref uiDeviceCount);

                            // The sleep is skipped on removal, so discovery starts again
                            // immediately.
                            if (uiDeviceCount != 0) 
                            {
                                Thread.Sleep(nSleepDelayBetweenTwoScans);
                            }
                        }

                    }//if(this.m_bIsPollingThreadRunning)
                }//while(this.m_bIsPollingThreadRunning)

            }
            catch (ThreadAbortException) //end of thread
            {
            }
            catch (Exception exc)
            {
                Helpers.IFWLoggerHelper.WriteErrorEntry(null, "IFWRFIDTouchatagDevice error",exc, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
            }


            //disconnect the device
            try
            {
                // Disconnect is attempted if any connection succeeded during this thread's life,
                // even after the reader was unplugged.
                if (bConnected)
                {
                    refDevice.disconnect();
                }
            }
            catch (Exception exc)
            {
                Helpers.IFWLoggerHelper.WriteErrorEntry(null, "IFWRFIDTouchatagDevice disconnect error",exc, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
            }
        }
        #endregion

        #region Internal functions related to the device during and after connection

        //called when a tag is detected
        private void OnTagDetected(string strTagID)
        {
            // A repeated ID produces no event and no beep, so the card must leave or be swapped
            // before it is reported again.
            if (strTagID != this.m_strCurrentTagID)
            {
                if (this.m_strCurrentTagID != null)
                {
                    string strOldTagID = this.m_strCurrentTagID;
                    this.m_strCurrentTagID = strTagID;
                    SellaNex.Helpers.IFWLoggerHelper.WriteGeneralEntry(null, "Tag detected " + strTagID,SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                    // A card swap is sent as Up for the old ID then Down for the new one, in that
                    // order, on the UI thread.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                    {
                        this.NotifyRFIDEvent(SellaNex.RFID.IFWRFIDState.Up, strOldTagID);
                        this.NotifyRFIDEvent(SellaNex.RFID.IFWRFIDState.Down, strTagID);
                    }));
                }
                else
                {
                    this.m_strCurrentTagID = strTagID;
                    SellaNex.Helpers.IFWLoggerHelper.WriteGeneralEntry(null, "Tag detected " + strTagID,SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                    // The first card uses Send priority while a swap uses Normal, so a first Down
                    // can run ahead of queued Normal work.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(delegate
                    {
                        this.NotifyRFIDEvent(SellaNex.RFID.IFWRFIDState.Down, strTagID);
                    }));
                }

                if (this.m_refBackgroundWorkerForBeep != null)
                {
                    if (!this.m_refBackgroundWorkerForBeep.IsBusy)
                    {
                        // A card detected while the last beep is playing produces no beep.
                        this.m_refBackgroundWorkerForBeep.RunWorkerAsync();
                    }
                }
            }
        }


        //called when no tag is detected
        private void OnNoTagDetected()
        {
            // Clears the current ID so the same card placed again is reported as a new Down.
            if (this.m_strCurrentTagID != null)
            {
                string strOldTagID = this.m_strCurrentTagID;

                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                {
                    this.NotifyRFIDEvent(SellaNex.RFID.IFWRFIDState.Up, strOldTagID);
                }));

                this.m_strCurrentTagID = null;
            }
        }

        #endregion

        #region Internal functions for beep

        private void OnBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            Console.Beep(IFWRFIDTouchatagDevice.BEEP_FREQUENCY, IFWRFIDTouchatagDevice.BEEP_DURATION);
        }

        private void OnBackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        #endregion

        #region Implementation of the abstract methods of IFWRFIDDevice

        /// <summary>
        /// Check if dependencies are OK and activate the polling
        /// </summary>
        public override void Connect()
        {
            // Only set in the constructor for 32-bit processes.
            if (this.m_bDependenciesAreReady)
            {
                this.InitPolling();
                this.StartPolling();
            }
        }

        /// <summary>
        /// Close the connection to the device by stopping the
        /// polling thread that check if the cards are in the device.
        /// </summary>
        public override void Disconnect()
        {
            // The thread ends on its own at its next flag check and disconnects the reader itself.
            this.StopPolling();
        }

        #endregion
    }
}
