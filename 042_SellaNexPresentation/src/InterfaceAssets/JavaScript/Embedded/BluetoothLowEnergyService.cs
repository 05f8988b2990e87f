/*
 * Lets embedded JavaScript send and receive Bluetooth LE advertisements in two ways: through a USB
 * LE controller from WinBeacon.Stack, and through the Windows Runtime advertisement watcher. One
 * shared instance holds both the USB controller with the VID/PID it was opened for and the WinRT
 * watcher with its script callbacks, so each start call must be matched by its stop call on the
 * same instance. Both scan paths turn each received advertisement into an advertising object,
 * serialize it with IFWJavaScriptHelper.Serialize and pass the JSON string to the stored
 * JavascriptFunction. Dispose stops advertising and, when osVersionNumber marks a system that can
 * run the watcher, stops the watcher too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Foundation;
using Windows.Storage.Streams;
using WinBeacon.Stack.Controllers;
using Noesis.Javascript;
using WinBeacon.Stack;
using SellaNex.Assets.ExternalAssets.Protocols.JavaScript;
using System.Management;

namespace SellaNex.Presentation.InterfaceAssets.JavaScript.Embedded
{
    public class BluetoothLowEnergyService
    {
        /// <summary>
        /// Created on the first GetSingleton call and then returned to every caller; the private
        /// constructor leaves no other way to build one.
        /// </summary>
        private static BluetoothLowEnergyService _singleton = null;
        /// <summary>
        /// Filled in by IFWJavaScriptPlayerService on its first beacon call; Dispose reads it to
        /// decide whether the WinRT watcher may be stopped.
        /// </summary>
        public string osVersionNumber;

        /// <summary>
        /// Null whenever no USB controller is open; DisableAdvertising and stopBLEScan both reset
        /// it, so the next LeControlerInit builds a new one.
        /// </summary>
        private LibUsbLeController usbLeController = null;
        /// <summary>
        /// VID and PID the current controller was built with, compared in LeControlerInit to decide
        /// whether it can be reused.
        /// </summary>
        private int current_vid = 0;
        private int current_pid = 0;
        public JavascriptFunction beaconCallback = null;

        public static BluetoothLowEnergyService GetSingleton()
        {
            if (_singleton == null)
            {
                _singleton = new BluetoothLowEnergyService();
            }
            return _singleton;
        }

        public static void DisposeSingleton()
        {
            if (_singleton != null)
            {
                _singleton.Dispose();
            }
        }

        private BluetoothLowEnergyService()
        {
        }

        /// <summary>
        /// Does nothing beyond logging when the payload is null or empty. VID and PID are parsed as
        /// base 16, and Convert.ToInt32 accepts them with or without the "0x" prefix. If either one
        /// is null or empty, both fall back to LeControlerInit's defaults.
        /// </summary>
        public void advertisingStartEmission(string stringPayload, string vid = "0x050D", string pid = "0x065A")
        {
            if (stringPayload != null && stringPayload != "")
            {
                int int_vid;
                int int_pid;
                if(vid == null || vid == "" || pid == null || pid == "")
                {
                    LeControlerInit();
                }
                else
                {
                    int_vid = Convert.ToInt32(vid, 16);
                    int_pid = Convert.ToInt32(pid, 16);

                    LeControlerInit(int_vid, int_pid);
                }

                // A payload of odd length comes back null and is rejected just below; a non-hex
                // character makes Convert.ToByte throw, and that exception is not caught here.
                byte[] hexBytepayload = HexStringPayloadToHexByteList(stringPayload);

                if (hexBytepayload != null && hexBytepayload.Length > 0)
                {
                    EnableAdvertising(hexBytepayload);
                }
                else
                {
                    Console.WriteLine("Invalid payload");
                }

            }
            else
            {
                Console.WriteLine("Invalid payload");
            }
        }

        public void advertisingStopEmission()
        {
            DisableAdvertising();
        }

        /// <summary>
        /// Reuses an existing controller only when VID and PID both match. Otherwise
        /// DisableAdvertising closes, disposes and nulls the old one before a new one is built.
        /// Open runs on every call, including for a reused controller. Any exception from creation
        /// or Open is caught and ignored, so callers must still check usbLeController for null.
        /// </summary>
        private void LeControlerInit(int vid = 0x050D, int pid = 0x065A)
        {
            Console.WriteLine("BluetoothLowEnergyService: LeControlerInit");
            try
            {

                if (usbLeController == null)
                {
                    Console.WriteLine("Player Service: LibUsbLeController creation");
                    this.usbLeController = new LibUsbLeController(vid, pid);
                    current_vid = vid;
                    current_pid = pid;

                }
                else if (current_vid != vid || current_pid != pid)
                {
                    DisableAdvertising();
                    this.usbLeController = new LibUsbLeController(vid, pid);
                    current_vid = vid;
                    current_pid = pid;
                }
                usbLeController.Open();
            }
            catch
            {
            }
        }

        /// <summary>
        /// the Host will parse hexBytepayload and signal it as Hex
        /// hexadecimalString "11223344" will became a four element array of byte {0x11,0x22,0x33,0x44}
        /// 
        /// but sometime we want to use a string to put some human readable data to the payload.
        /// char 'a' is 0x61 or "61" in the payload
        /// then we need to put the sting 'a' 'b' 0x61 0x62  into the array "61626162"
        /// </summary>
        /// <param name="hexStringPayload"> need with format "hexStringPayload"</param>
        protected byte[] HexStringPayloadToHexByteList(string hexStringPayload)
        {
            // Every two characters become one byte: "0A1B" gives {0x0A, 0x1B}, "ABC" gives null,
            // and an empty string gives an empty array.
            int stringCount = hexStringPayload.Length;

            if (stringCount % 2  != 0)
            {
                return null;
            }

            byte[] hexBytes = new byte[stringCount /2];

            for (int i = 0; i < stringCount; i += 2)
            {
                // convert each 2 char (string) to one hexvalue (byte)
                hexBytes[i/2] = Convert.ToByte(hexStringPayload.Substring(i, 2), 16);
            }

            return hexBytes;
            
        }

        private void EnableAdvertising(byte[] payload)
        {
            if (usbLeController != null && payload != null)
            {
                usbLeController.EnableAdvertising(payload);
            }
        }

        /// <summary>
        /// Besides stopping the emission, this closes, disposes and forgets the controller, so the
        /// next advertising or scan call opens a new one.
        /// </summary>
        private void DisableAdvertising()
        {
            if (usbLeController != null)
            {
                usbLeController.DisableAdvertising();
                usbLeController.Close();
                usbLeController.Dispose();
                usbLeController = null;
            }
        }

        private void leControlerDispose()
        {
            stopBLEScan();
            if (usbLeController != null)
            {
                usbLeController.DisableAdvertising();
                usbLeController.Close();
                usbLeController.Dispose();
                usbLeController = null;
            }
        }

        /// <summary>
        /// Scans through the USB controller opened with the default VID/PID. If the argument is not
        /// a JavascriptFunction, the cast yields null and reports are received but not forwarded.
        /// The handler is attached after scanning is enabled, and only when a controller exists.
        /// </summary>
        public void startBLEScan(object function)
        {
            try
            {
                LeControlerInit();
            
                this.beaconCallback = function as JavascriptFunction;
                if (this.usbLeController != null)
                {
                    usbLeController.EnableScanning();
                    usbLeController.LeMetaEventReceived += UsbLeController_LeMetaEventReceived;
                }
            }
            catch (WinBeacon.Stack.WinBeaconException)
            {
                Console.WriteLine("catch (WinBeaconException)");
            }
        }

        /// <summary>
        /// Keeps only advertising-report sub-events. In the JSON, the address keeps BitConverter's
        /// dashes ({0xAA,0x0B} becomes "aa-0b"), the payload has them removed ("aa0b"), and
        /// displayName is always empty. A failure on one report is logged and the loop goes on to
        /// the next.
        /// </summary>
        private void UsbLeController_LeMetaEventReceived(object sender, LeMetaEventReceivedEventArgs e)
        {
            Console.WriteLine(e.LeMetaEvent);
            if (e.LeMetaEvent == null)
            {
                return;
            }

            if (e.LeMetaEvent.SubEvent != WinBeacon.Stack.Hci.Events.LeMetaEvent.LeMetaSubEvent.AdvertisingReport)
            {
                return;
            }

            if (e.LeMetaEvent.AdvertisingEvents == null)
            {
                return;
            }

            advertising vMetaAdvertisement;
            String jsonMetaAdvertisement;

            foreach (var advertisingEvent in e.LeMetaEvent.AdvertisingEvents)
            {
                if (advertisingEvent != null)
                {
                    try
                    {
                        vMetaAdvertisement = new advertising
                        {
                            displayName = "",
                            address = BitConverter.ToString(advertisingEvent.Address).ToLower(),
                            advertisingData = BitConverter.ToString(advertisingEvent.Payload).Replace("-", "").ToLower(),
                            rssi = advertisingEvent.Rssi.ToString()
                        };
                        jsonMetaAdvertisement = IFWJavaScriptHelper.Serialize(vMetaAdvertisement);
                        
                        if (this.beaconCallback != null)
                        {
                            this.beaconCallback.Call(jsonMetaAdvertisement);
                        }
                    }
                    catch
                    {
                        Console.WriteLine("PB with advertisingEvent" + advertisingEvent.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the handler before disabling scanning so no report reaches the callback during
        /// teardown, then drops the controller so a later start builds a fresh one.
        /// </summary>
        public void stopBLEScan()
        {
            Console.WriteLine("Player Service: stopBLEScan (dispose usbLeController and hub");
            if (usbLeController != null)
            {
                usbLeController.LeMetaEventReceived -= UsbLeController_LeMetaEventReceived;
                usbLeController.DisableScanning();
                usbLeController.Dispose();
                usbLeController = null;
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        private BluetoothLEAdvertisementWatcher m_beaconWatcher = null;
        /// <summary>
        /// WinRT path: watcher and publisher live apart from the USB controller and are used only
        /// on systems that IFWJavaScriptPlayerService lets through.
        /// </summary>
        private BluetoothLEAdvertisementPublisher m_beaconPublisher = null;

        private JavascriptFunction m_refSuccessCallbackFunction = null;
        private JavascriptFunction m_refFailureCallbackFunction = null;

        public void beaconInitialize()
        {
            if (m_beaconWatcher == null)
            {
                // Setup BLE watcher
                m_beaconWatcher = new BluetoothLEAdvertisementWatcher();
                // Active mode also asks devices for scan responses, so their data sections reach
                // OnBeaconAdvertisementReceived along with the advertisement.
                m_beaconWatcher.ScanningMode = BluetoothLEScanningMode.Active;
            }
        }

        /// <summary>
        /// Creates the watcher in Active mode if beaconInitialize has not, stores both callbacks
        /// (null when the cast fails), attaches the handlers and starts it. Any exception is caught
        /// and ignored.
        /// </summary>
        public void beaconStartScan(object refServiceUUIDs, object refProximityUUIDs, object refSuccessCallbackFunction, object refFailureCallbackFunction)
        {
            try
            {
                if (m_beaconWatcher == null)
                {
                    // Setup BLE watcher
                    m_beaconWatcher = new BluetoothLEAdvertisementWatcher();
                    m_beaconWatcher.ScanningMode = BluetoothLEScanningMode.Active;
                }

                m_refSuccessCallbackFunction = refSuccessCallbackFunction as JavascriptFunction;
                m_refFailureCallbackFunction = refFailureCallbackFunction as JavascriptFunction;

                m_beaconWatcher.Received += OnBeaconAdvertisementReceived;
                m_beaconWatcher.Stopped += OnBeaconAdvertisementWatcherStopped;

                m_beaconWatcher.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The stored callbacks are disposed but the references are kept. A callback that is
        /// null, because its cast to JavascriptFunction failed, is skipped.
        /// </summary>
        public void beaconStopScan()
        {
            // The watcher object is kept after Stop, so a later beaconStartScan reuses it and only
            // attaches the handlers again.
            if (m_beaconWatcher != null)
            {
                m_beaconWatcher.Stop();
                m_beaconWatcher.Received -= OnBeaconAdvertisementReceived;
                m_beaconWatcher.Stopped -= OnBeaconAdvertisementWatcherStopped;

                if (m_refSuccessCallbackFunction != null) m_refSuccessCallbackFunction.Dispose();
                if (m_refFailureCallbackFunction != null) m_refFailureCallbackFunction.Dispose();
            }
        }

        // Invoked when receiving a given beacon region
        private void OnBeaconAdvertisementReceived(BluetoothLEAdvertisementWatcher watcher, BluetoothLEAdvertisementReceivedEventArgs eventArgs)
        {
            // Also fires for advertisements with no local name, in which case displayName is
            // empty.
            short signalRaw = eventArgs.RawSignalStrengthInDBm;
            string str_rssi = signalRaw.ToString();
            string str_displayName = eventArgs.Advertisement.LocalName;

            BluetoothLEAdvertisementReceivedEventArgs receivedArgs = eventArgs;
            string str_advertisingData = "";
            if (receivedArgs.Advertisement.DataSections.Any())
            {
                // Rebuilds the raw length-type-data layout: the length byte counts the type byte
                // as well, so a section of type 0xFF holding {0x01,0x02} becomes "03FF0102".
                foreach (BluetoothLEAdvertisementDataSection dataSection in receivedArgs.Advertisement.DataSections)
                    str_advertisingData = str_advertisingData + (dataSection.Data.Length + 1U).ToString("X2") + dataSection.DataType.ToString("X2") + BitConverter.ToString(dataSection.Data.ToArray()).Replace("-", "");
            }
            // The 48-bit address is printed as 12 zero-padded hex digits, so 0x1A2B becomes
            // "000000001a2b" once lowercased.
            string str_address = string.Format("{0:X12}", receivedArgs.BluetoothAddress);

            var vMetaAdvertisement = new advertising
            {
                displayName = str_displayName,
                address = str_address.ToLower(),
                advertisingData = str_advertisingData.ToLower(),
                rssi = str_rssi
            };

            var jsonMetaAdvertisement = IFWJavaScriptHelper.Serialize(vMetaAdvertisement);

            if (this.m_refSuccessCallbackFunction != null)
            {
                try
                {
                    // The script function is called from the watcher's event, and any exception it
                    // throws is logged here instead of reaching the watcher.
                    this.m_refSuccessCallbackFunction.Call(jsonMetaAdvertisement);
                }
                catch
                {
                    Console.WriteLine("Can't Call success Beacon Callback");
                }
            }

        }

        // Invoked when BeaconAdvertisementWatcher has been stopped
        private void OnBeaconAdvertisementWatcherStopped(BluetoothLEAdvertisementWatcher watcher, BluetoothLEAdvertisementWatcherStoppedEventArgs eventArgs)
        {
            // Runs when Stop is called or when the system ends the scan, and logs the error status
            // either way.
            Console.WriteLine(string.Format("Beacon watcher stopped or aborted: {0}", eventArgs.Error.ToString()));
        }

        public void Dispose()
        {
            DisableAdvertising();
            if (osVersionNumber != null)
            {
                // Same version check as in IFWJavaScriptPlayerService, so the watcher is only
                // touched where that service allowed it to start.
                if (osVersionNumber.StartsWith("10.") || osVersionNumber.StartsWith("6.3")) // win10 or win 8.1
                {
                    beaconStopScan();
                }

            }
        }

    }

    /// <summary>
    /// Holds the four string values that both scan paths fill in and serialize before handing them
    /// to the script callback.
    /// </summary>
    public class advertising
    {

        public string displayName = "";
        public string address = "";
        public string advertisingData = "";
        public string rssi = "";
    }
}
