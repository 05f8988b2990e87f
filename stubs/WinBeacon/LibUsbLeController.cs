// Stands in for WinBeacon's LibUsbLeController (a Bluetooth LE USB dongle driven through LibUsb).
// This machine has no dongle: Open always fails with WinBeaconException, so nothing is advertised
// or scanned.
using System;
using WinBeacon.Stack.Hci.Events;

namespace WinBeacon.Stack
{
    public class WinBeaconException : Exception
    {
        public WinBeaconException(string message) : base(message) { }
    }
}

namespace WinBeacon.Stack.Controllers
{
    public class LeMetaEventReceivedEventArgs : EventArgs
    {
        public LeMetaEventReceivedEventArgs(LeMetaEvent leMetaEvent)
        {
            LeMetaEvent = leMetaEvent;
        }

        public LeMetaEvent LeMetaEvent { get; private set; }
    }

    public class LibUsbLeController : IDisposable
    {
        private readonly int m_nVid;
        private readonly int m_nPid;

        public LibUsbLeController(int vid, int pid)
        {
            m_nVid = vid;
            m_nPid = pid;
        }

        public event EventHandler<LeMetaEventReceivedEventArgs> LeMetaEventReceived;

        public void Open()
        {
            throw new WinBeacon.Stack.WinBeaconException(string.Format("No Bluetooth LE dongle with VID 0x{0:X4} and PID 0x{1:X4}", m_nVid, m_nPid));
        }

        public void Close() { }

        public void EnableAdvertising(byte[] advertisementData)
        {
            throw new WinBeacon.Stack.WinBeaconException("Bluetooth LE dongle not open");
        }

        public void DisableAdvertising() { }

        public void EnableScanning()
        {
            throw new WinBeacon.Stack.WinBeaconException("Bluetooth LE dongle not open");
        }

        public void DisableScanning() { }

        public void Dispose() { }
    }
}

namespace WinBeacon.Stack.Hci.Events
{
    public class AdvertisingEvent
    {
        public byte[] Address { get; set; }
        public byte[] Payload { get; set; }
        public sbyte Rssi { get; set; }
    }

    public class LeMetaEvent
    {
        public enum LeMetaSubEvent
        {
            ConnectionComplete = 0x01,
            AdvertisingReport = 0x02
        }

        public LeMetaSubEvent SubEvent { get; set; }
        public AdvertisingEvent[] AdvertisingEvents { get; set; }
    }
}
