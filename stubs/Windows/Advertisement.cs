// Stands in for Windows.Devices.Bluetooth.Advertisement (Windows Runtime Bluetooth LE). This
// machine has no Bluetooth radio: a watcher that is started stops at once with RadioNotAvailable,
// as the real one does, and never receives an advertisement.
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothError
    {
        Success,
        RadioNotAvailable,
        ResourceInUse,
        DeviceNotConnected,
        OtherError,
        DisabledByPolicy,
        NotSupported,
        DisabledByUser,
        ConsentRequired,
        TransportNotSupported
    }
}

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEScanningMode
    {
        Passive,
        Active
    }

    public enum BluetoothLEAdvertisementWatcherStatus
    {
        Created,
        Started,
        Stopping,
        Stopped,
        Aborted
    }

    public class BluetoothLEAdvertisementDataSection
    {
        public byte DataType { get; set; }
        public IBuffer Data { get; set; }
    }

    public class BluetoothLEAdvertisement
    {
        public BluetoothLEAdvertisement()
        {
            DataSections = new List<BluetoothLEAdvertisementDataSection>();
        }

        public string LocalName { get; set; }
        public IList<BluetoothLEAdvertisementDataSection> DataSections { get; private set; }
    }

    public class BluetoothLEAdvertisementReceivedEventArgs
    {
        public short RawSignalStrengthInDBm { get; set; }
        public ulong BluetoothAddress { get; set; }
        public BluetoothLEAdvertisement Advertisement { get; set; }
    }

    public class BluetoothLEAdvertisementWatcherStoppedEventArgs
    {
        public BluetoothLEAdvertisementWatcherStoppedEventArgs(Windows.Devices.Bluetooth.BluetoothError error)
        {
            Error = error;
        }

        public Windows.Devices.Bluetooth.BluetoothError Error { get; private set; }
    }

    public class BluetoothLEAdvertisementWatcher
    {
        public BluetoothLEScanningMode ScanningMode { get; set; }
        public BluetoothLEAdvertisementWatcherStatus Status { get; private set; }

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementWatcherStoppedEventArgs> Stopped;

        public void Start()
        {
            Status = BluetoothLEAdvertisementWatcherStatus.Aborted;
            var handler = Stopped;
            if (handler != null)
                handler(this, new BluetoothLEAdvertisementWatcherStoppedEventArgs(Windows.Devices.Bluetooth.BluetoothError.RadioNotAvailable));
        }

        public void Stop()
        {
            if (Status == BluetoothLEAdvertisementWatcherStatus.Started)
                Status = BluetoothLEAdvertisementWatcherStatus.Stopped;
        }
    }

    public class BluetoothLEAdvertisementPublisher
    {
    }
}
