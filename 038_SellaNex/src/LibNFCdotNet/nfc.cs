/*
 * Mirrors structures of a native NFC library so P/Invoke can marshal them. The info structs use
 * byte-packed sequential layouts, and MarshalAs attributes turn fixed-size native arrays and
 * character buffers into managed arrays and strings. nfc_target_info_t uses explicit layout to
 * stand in for a union of target info, and nfc_target_t places that union ahead of a target type
 * defined in LibNFC. The two device structs have no StructLayout attribute, so they keep the
 * default sequential layout with natural alignment instead of Pack=1.
 */
using System;
using System.Runtime.InteropServices;

namespace LibNFCdotNet
{
    #region Structures

    /// <summary>
    /// With its only member at offset 0, this union marshals to the size of nfc_iso14443a_info_t,
    /// which is 57 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct nfc_target_info_t
    {
        [FieldOffset(0)]
        public nfc_iso14443a_info_t nai;
        
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct nfc_target_t
    {
        /// <summary>
        /// ntt is placed directly after nti, so its offset equals the marshalled size of nti.
        /// </summary>
        public nfc_target_info_t nti;
        public LibNFC.nfc_target_type_t ntt;
    }

    [StructLayout(LayoutKind.Sequential,Pack=1)]
    public struct nfc_felica_info_t
    {
        /// <summary>
        /// Packed size is 4 + 1 + 8 + 8 + 2 = 23 bytes.
        /// </summary>
        public uint szLen;
        public byte btResCode;
        /// <summary>
        /// These fields are inline byte arrays sized to match the native struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] abtId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] abtPad;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] abtSysCode;
    }
    
    [StructLayout(LayoutKind.Sequential,Pack=1)]
    public struct nfc_iso14443a_info_t
    {
        /// <summary>
        /// Pack=1 removes padding, giving offsets abtAtqa 0, btSak 2, szUidLen 3, abtUid 7,
        /// szAtsLen 17 and abtAts 21, for 57 bytes in all.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] abtAtqa;
        public byte btSak;
        public uint szUidLen;
        /// <summary>
        /// The tag reader in this document hex-formats only the first szUidLen of these 10 bytes;
        /// for example, a length of 4 gives an 8-character ID.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] abtUid;
        public uint szAtsLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public byte[] abtAts;
    }
    
    [StructLayout(LayoutKind.Sequential,Pack=1)]
    public struct nfc_iso14443b_info_t
    {
        /// <summary>
        /// Packed size is 12 + 4 + 5 single bytes + 4 + 64 = 89 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] abtAtqb;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] abtId;
        public byte btParam1;
        public byte btParam2;
        public byte btParam3;
        public byte btParam4;
        public byte btCid;
        public uint szInfLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] abtInf;
    }
    
    [StructLayout(LayoutKind.Sequential,Pack=1)]
    public struct nfc_jewel_info_t
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] btSensRes;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] btId;
    }

    [StructLayout(LayoutKind.Sequential,Pack=1)]
    public struct nfc_dep_info_t
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
      public byte[] NFCID3i;
      public byte btDID;
      public byte btBSt;
      public byte btBRt;
    }
 
    public struct nfc_device_desc_t
    {
      /// <summary>
      /// ByValTStr stores the string inline in a 256-element buffer, so a longer value is cut to
      /// 255 characters plus the terminator.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
      public string acDevice;
      /// <summary>
      /// Only the pointer value is marshalled; whatever it refers to has to be read from native
      /// memory separately.
      /// </summary>
      public IntPtr pcDriver;
      public IntPtr pcPort;
      public uint uiSpeed; ///< Current bus speed in kHz (or 0 when unknow).
      public UInt32 uiBusIndex; ///< Bus index starting at 0 (or result from generating connstring = 0:pcPort).
    }

   public struct nfc_device_t {
     public IntPtr driver_callbacks;
     [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
     public string acDevice; // the device string used when opening the device
     public IntPtr nc;
     public IntPtr nds;

     public byte bActive;
     public byte bCrc;
     public byte bPar;
     public byte bEasyFraming;
     public byte ui8TxBits; // number of transmitted bits in the last byte (handled in the driver)
     /// <summary>
     /// Without a Pack setting, this int is aligned to a 4-byte boundary after the five single-byte
     /// fields before it.
     /// </summary>
     public int iLastError;
    };

    #endregion
}
