/*
 * Checks that two NFC info structs marshal to the byte sizes of the native layouts listed below.
 */
using System.Runtime.InteropServices;
using LibNFCdotNet;
using Xunit;

namespace Program.Tests
{
    public class NfcStructTests
    {
        [Fact]
        public void FelicaAndJewelInfo_HaveTheNativeByteArrays()
        {
            // szLen, btResCode, abtId[8], abtPad[8], abtSysCode[2]; btSensRes[2], btId[4] (Pack=1)
            Assert.Equal(4 + 1 + 8 + 8 + 2, Marshal.SizeOf(typeof(nfc_felica_info_t)));
            // Two sense-response bytes plus four id bytes, with no padding under Pack=1.
            Assert.Equal(2 + 4, Marshal.SizeOf(typeof(nfc_jewel_info_t)));
        }
    }
}
