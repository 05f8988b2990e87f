using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using Microsoft.Win32.SafeHandles;
using System.Management;

namespace SellaNex.Helpers
{
    /// <summary>
    /// Reads the system disk's serial number once, in the static constructor; SerialNumber stays
    /// null when the drive cannot be opened, the query fails or anything throws.
    /// </summary>
    internal static class IFWPhysicalDiskHelper
    {
        // not respect Framework Design Guidelines, but idel for windows API wrapper
        #region PInvoke definitions


        [StructLayout(LayoutKind.Sequential)]
        private struct STORAGE_DEVICE_DESCRIPTOR
        {
            public Int32 Version;
            public Int32 Size;
            public Byte DeviceType;
            public Byte DeviceTypeModifier;
            public Byte RemovableMedia;
            public Byte CommandQueueing;
            public Int32 VendorIdOffset;
            public Int32 ProductIdOffset;
            public Int32 ProductRevisionOffset;
            public Int32 SerialNumberOffset;
            public Byte BusType;
            public Int32 RawPropertiesLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10 * 1024)]
            public Byte[] RawDeviceProperties;  // PWin 7
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct STORAGE_PROPERTY_QUERY
        {
            public Int32 PropertyId;
            public Int32 QueryType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public Byte[] AdditionalParameters;
        }

        private const Int32 OPEN_EXISTING = 3;
        private const Int32 FILE_SHARE_READ = 0x00000001;
        private const Int32 FILE_SHARE_WRITE = 0x00000002;
        private const Int32 FILE_SHARE_DELETE = 0x00000004;
        private const Int32 IOCTL_STORAGE_QUERY_PROPERTY = 0x002d1400;
        private const Int32 PropertyStandardQuery = 0;
        private const Int32 StorageDeviceProperty = 0;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern SafeFileHandle CreateFile(String lpFileName, Int32 dwDesiredAccess, Int32 dwShareMode, IntPtr lpSecurityAttributes, Int32 dwCreationDisposition, Int32 dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32")]
        private static extern Boolean DeviceIoControl(SafeFileHandle hDevice, UInt32 dwIoControlCode, IntPtr lpInBuffer, UInt32 nInBufferSize, IntPtr lpOutBuffer, UInt32 nOutBufferSize, ref UInt32 lpBytesReturned, IntPtr lpOverlapped);
        #endregion

        private static String _serialNumber;
        internal static String SerialNumber
        {
            get
            {
                return _serialNumber;
            }
        }

        /// <summary>
        /// Order matters: open the volume, run the storage property query, then read the serial as
        /// a zero-terminated byte string at SerialNumberOffset inside the returned buffer.
        /// </summary>
        static IFWPhysicalDiskHelper()
        {
            try
            {
                String windir = Environment.GetEnvironmentVariable("SystemRoot");
                // Only the first character of SystemRoot is kept, so a value like C:\Windows opens
                // the volume \\.\C:.
                using (SafeFileHandle handle = OpenDisk(windir.Substring(0, 1)))
                {
                    if (handle == null)
                        return;

                    UInt32 bytesReturned = 0;
                    var query = new STORAGE_PROPERTY_QUERY { PropertyId = StorageDeviceProperty, QueryType = PropertyStandardQuery }; //prepare the query
                    var buffer = Marshal.AllocHGlobal(Marshal.SizeOf(query));
                    Marshal.Copy(new Int32[2], 0, buffer, 2);   //init data to pass to IOCTRL

                    // The output buffer is sized to the whole descriptor, including the 10 KB raw
                    // property area, so the variable-length strings that follow the fixed fields
                    // fit in it.
                    var nativeOutBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(STORAGE_DEVICE_DESCRIPTOR))); // alloc space for out data (native pointer, as managed world refs memory if i pass reserved space via Stream).
                    Marshal.StructureToPtr(query, buffer, true);    //serializes the struct into native ptr

                    //make the actual call
                    if (!DeviceIoControl(handle, IOCTL_STORAGE_QUERY_PROPERTY, buffer, (UInt32)Marshal.SizeOf(query), nativeOutBuffer,
                        (UInt32)Marshal.SizeOf(typeof(STORAGE_DEVICE_DESCRIPTOR)), ref bytesReturned, IntPtr.Zero))
                        return;

                    //use Marshaling functions to convert the managed world unmanaged blob to managed world struct
                    STORAGE_DEVICE_DESCRIPTOR ddDescriptor = (STORAGE_DEVICE_DESCRIPTOR)Marshal.PtrToStructure(nativeOutBuffer, typeof(STORAGE_DEVICE_DESCRIPTOR));

                    // An offset of zero means the device reports no serial number, and
                    // SerialNumber then stays null.
                    if (ddDescriptor.SerialNumberOffset > 0)    //get the actual serial number. Note that "Reserved" pointer was used to describe the position where data can be found & read, even if struct defines various member types.
                    {
                        List<Byte> lstSerialNumber = new List<Byte>();
                        // Reading is bounded by bytesReturned as well as by the first zero byte,
                        // so a missing terminator cannot run past the data the driver wrote.
                        for (int idx = ddDescriptor.SerialNumberOffset; idx < bytesReturned; ++idx)
                        {
                            Byte b = Marshal.ReadByte(nativeOutBuffer + idx);
                            if (b == 0) break;
                            lstSerialNumber.Add(b);
                        }
                        // The characters are sorted after decoding, so the result keeps the set of
                        // characters but not their order; two serials made of the same characters
                        // give the same value.
                        _serialNumber = FlipAndCodeBytes(lstSerialNumber.ToArray());
                        // sort by alphabet
                        _serialNumber = new String(_serialNumber.OrderBy(x => x).ToArray());
                    }

                    Marshal.FreeHGlobal(buffer);
                    Marshal.FreeHGlobal(nativeOutBuffer);
                }
            }
            catch (Exception)
            {
                _serialNumber = null;
            }
        }

        private static bool IsSpace(char c)
        {
            Char[] whiteSpacesChars = new Char[] { ' ', '\x0009', '\x000A', '\x000B', '\x000C', '\x000D' };  //C11.2.10 of "The C# programming langage".
            if (whiteSpacesChars.Contains(c))
                return true;
            return false;
        }

        private static bool IsPrintable(byte c)
        {
            if (c > 31 && c != 127)
                return true;
            return false;
        }

        /// <summary>
        /// Decodes a serial that may be hex-encoded with swapped byte pairs, for example "3132"
        /// becomes the byte 0x31 then 0x32. If any character is not lowercase hex, or a decoded
        /// byte is not printable, the raw bytes are copied as they are. Adjacent pairs are then
        /// swapped, so "BA" becomes "AB", and trailing spaces are trimmed.
        /// </summary>
        private static String FlipAndCodeBytes(Byte[] data)
        {
            Int32 k = 0;
            Byte[] result = new Byte[data.Length];
            for (int i = 0; i < data.Length; ++i)
                result[i] = 0x20;

            Int32 j = 0;            //fill the serial number into a block buffer
            Boolean processError = false;
            for (int i = 0; i < data.Length; ++i)
            {
                Char c = (Char)data[i];
                // Whitespace is counted as the digit '0', so trailing padding decodes to zero
                // bytes rather than failing the hex path.
                if (IsSpace(c)) // at end of the data there is space chars sometimes
                    c = '0';
                ++j;
                // Each hex digit shifts the previous nibble up; after two digits result[k] holds
                // one full byte.
                result[k] <<= 4;
                if (c >= '0' && c <= '9') //validate data
                    result[k] |= (Byte)(c - '0');
                else if (c >= 'a' && c <= 'f') //validate data
                    result[k] |= (Byte)((Byte)(c - 'a') + 10);
                else
                {
                    processError = true;
                    break;
                }

                if (j == 2)
                {
                    // A decoded zero byte is allowed; any other control byte sends the data to the
                    // raw copy path.
                    if (result[k] != 0 && !IsPrintable(result[k])) // some devices return garbage instead of serial number.
                    {                                              // when this happens - we should ignore it and pass our parsing
                        processError = true;                       // exactly like NT infrastructure does and get the string as is.
                        break;
                    }
                    k++;
                    j = 0;
                    result[k] = 0x20;       //fill the empty entry with space
                }
            }

            // Fallback path: k is reset, so the swap below only covers the bytes copied here, and
            // it stops at the first unprintable byte.
            if (processError)       //maybe some data not converted from WCHAR to 1-bytes - try that
            {
                processError = false;
                k = 0;

                for (int i = 0; i < data.Length; ++i)
                {
                    Char c = (Char)data[i];
                    if (!IsPrintable((byte)c))
                    {
                        processError = true;
                        break;
                    }
                    result[k++] = (Byte)c;
                }
            }

            for (int i = 0; i < k; i += 2) //swap bytes
            {
                Byte tmp = result[i];
                result[i] = result[i + 1];
                result[i + 1] = tmp;
            }

            return Encoding.ASCII.GetString(result).Trim();
        }

        /// <summary>
        /// Opens the volume with zero access rights, which is enough to run the property query;
        /// null means the volume could not be opened.
        /// </summary>
        private static SafeFileHandle OpenDisk(String diskLetter)
        {
            try
            {
                SafeFileHandle handle = CreateFile(String.Format(@"\\.\{0}:", diskLetter), 0, (FILE_SHARE_READ | FILE_SHARE_WRITE | FILE_SHARE_DELETE), IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                //check the returned handle
                if (handle.IsInvalid)
                    return null;
                return handle;
            }
            catch
            {
                return null;
            }
        }
    }
}
