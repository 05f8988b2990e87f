// Stands in for the LibNFC class of the LibNFCdotNet wrapper, the managed access to the native
// libnfc (nfc.dll) that drives the Touchatag reader; the wrapper's structures are in nfc.cs beside
// this file. No NFC reader is reachable here: none is ever listed, connecting fails and no tag is
// ever selected.
using System;

namespace LibNFCdotNet
{
    public class LibNFC
    {
        /// <summary>
        /// Options of an opened reader (values of libnfc's nfc_device_option_t).
        /// </summary>
        public enum nfc_device_option_t
        {
            NDO_HANDLE_CRC = 0x00,
            NDO_ACTIVATE_FIELD = 0x10,
            NDO_INFINITE_SELECT = 0x20
        }

        /// <summary>
        /// Kind of a target found by a reader, as carried in nfc_target_t.
        /// </summary>
        public enum nfc_target_type_t
        {
        }

        /// <summary>
        /// Lists the readers plugged in; uiDeviceCount receives their number.
        /// </summary>
        public nfc_device_desc_t[] list_devices(ref uint uiDeviceCount)
        {
            uiDeviceCount = 0;
            return new nfc_device_desc_t[0];
        }

        /// <summary>
        /// Opens the reader described by refDeviceDesc; throws when it cannot be opened.
        /// </summary>
        public void connect(nfc_device_desc_t refDeviceDesc)
        {
            throw new InvalidOperationException("LibNFC: no NFC reader " + refDeviceDesc.acDevice + " can be opened");
        }

        /// <summary>
        /// Sets the opened reader up as initiator (the side that reads tags).
        /// </summary>
        public void initiator_init()
        {
        }

        /// <summary>
        /// Turns an option of the opened reader on or off.
        /// </summary>
        public void configure(nfc_device_option_t eOption, bool bEnable)
        {
        }

        /// <summary>
        /// Lists the ISO 14443-A tags in the field; uiTagsCount receives their number.
        /// </summary>
        public void initiator_list_passive_target_iso14443a(ref uint uiTagsCount)
        {
            uiTagsCount = 0;
        }

        /// <summary>
        /// Selects a tag in the field into refTarget; false when there is none.
        /// </summary>
        public bool initiator_select_passive_target(ref nfc_target_t refTarget)
        {
            return false;
        }

        /// <summary>
        /// Closes the opened reader.
        /// </summary>
        public void disconnect()
        {
        }
    }
}
