// Stands in for Wrapper.Windows.RawInput.RawInputEventArgs, RawType and DeviceData of the
// Wrapper.Windows.RawInput library: one raw input report, its device kind and its HID data.
using System;

namespace Wrapper.Windows.RawInput
{
    /// <summary>
    /// Kind of device that sent a raw input report; HID devices other than mouse and keyboard are
    /// Undefined (the only kind used here).
    /// </summary>
    public enum RawType
    {
        Undefined
    }

    public class RawInputEventArgs : EventArgs
    {
        private readonly object m_refRawData;

        public RawInputEventArgs(IntPtr hDevice, RawType eRawType, object refRawData)
        {
            Handle = hDevice;
            RawType = eRawType;
            m_refRawData = refRawData;
        }

        /// <summary>
        /// Handle of the device that sent the report.
        /// </summary>
        public IntPtr Handle { get; private set; }

        public RawType RawType { get; private set; }

        /// <summary>
        /// The report data; a DeviceData for HID devices.
        /// </summary>
        public object GetRawData()
        {
            return m_refRawData;
        }
    }

    /// <summary>
    /// HID reports of one raw input message: one row per report, one column per report byte.
    /// </summary>
    public class DeviceData
    {
        private readonly byte[,] m_arrDataBuffer;

        public DeviceData(byte[,] arrDataBuffer)
        {
            m_arrDataBuffer = arrDataBuffer;
        }

        public byte[,] GetDataBuffer()
        {
            return m_arrDataBuffer;
        }
    }
}
