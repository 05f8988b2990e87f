/*
 * Declares the Windows shell COM interface for cancelling AutoPlay, its content-type flag set, and
 * an AutoPlay event handler delegate. The shell calls AllowAutoPlay with a path, a combined flags
 * value, a label and a serial number, and the returned HRESULT decides the outcome.
 */
using System;
using System.Runtime.InteropServices;
using SellaNex.Common;

namespace SellaNex.Helpers
{
    #region Events
    public delegate void AutoPlayEventHandler(object sender, AutoPlayEventArgs args);
    #endregion
    #region Flags
    /// <summary>
    /// Content bits sit in the low bits and phase bits in 0x10000000 to 0x40000000, so one value
    /// can carry both; AND it with ARCONTENT_MASK or ARCONTENT_PHASE_MASK to separate them.
    /// </summary>
    [Flags]
    public enum AutorunContentType
    {
        AutorunInf = 0x00000002,
        AudioCD = 0x00000004,
        DVDMovie = 0x00000008,
        BlankCD = 0x00000010,
        BlankDVD = 0x00000020,
        UnknownContent = 0x00000040,
        AutoPlayPictures = 0x00000080,
        AutoPlayMusics = 0x00000100,
        AutoPlayMovies = 0x00000200,
        ARCONTENT_VCD = 0x00000400,
        ARCONTENT_SVCD = 0x00000800,
        ARCONTENT_DVDAUDIO = 0x00001000,
        ARCONTENT_BLANKDVD = 0x00002000,
        ARCONTENT_BLURAY = 0x00004000,
        /// <summary>
        /// Zero, shared with ARCONTENT_PHASE_UNKNOWN; HasFlag against zero is always true, so
        /// compare for equality instead.
        /// </summary>
        ARCONTENT_NONE = 0x00000000,
        ARCONTENT_MASK = AutorunInf | AudioCD | DVDMovie | BlankCD | BlankDVD | UnknownContent | AutoPlayPictures | AutoPlayMusics | AutoPlayMovies | ARCONTENT_VCD | ARCONTENT_SVCD | ARCONTENT_DVDAUDIO | ARCONTENT_BLANKDVD | ARCONTENT_BLURAY,
        ARCONTENT_PHASE_UNKNOWN = 0x00000000,
        ARCONTENT_PHASE_PRESNIFF = 0x10000000,
        ARCONTENT_PHASE_SNIFFING = 0x20000000,
        ARCONTENT_PHASE_FINAL = 0x40000000,
        ARCONTENT_PHASE_MASK = ARCONTENT_PHASE_UNKNOWN | ARCONTENT_PHASE_PRESNIFF | ARCONTENT_PHASE_SNIFFING | ARCONTENT_PHASE_FINAL
    };
    #endregion

    [ComImport, Guid("DDEFE873-6997-4e68-BE26-39B633ADBE12"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQueryCancelAutoPlay
    {
        /// <summary>
        /// PreserveSig returns the raw HRESULT instead of throwing on failure codes; the flags are
        /// marshalled as a 32-bit unsigned value.
        /// </summary>
        [PreserveSig]
        int AllowAutoPlay([MarshalAs(UnmanagedType.LPWStr), In] string pszPath, [MarshalAs(UnmanagedType.U4), In] AutorunContentType dwContentType, [MarshalAs(UnmanagedType.LPWStr), In] string pszLabel, [MarshalAs(UnmanagedType.U4), In] int dwSerialNumber);
    }
}
