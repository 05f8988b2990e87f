/*
 * Checks the remote control helper's parsing of a comma-separated list of alternating keys and
 * values. It also checks its replacement of only the first occurrence of a path segment, used to
 * send a call to the inner web service path.
 */
using System.Collections.Generic;
using SellaNex.Presentation.ViewModel.Services.RemoteControl;
using Xunit;

namespace Program.Tests
{
    public class RemoteControlHelperTests
    {
        [Fact]
        public void ExtraParamsOfARemoteNavigationAreReadAsKeyValuePairs()
        {
            // "color,red,size,12" splits into four items, which pair up as color=red and size=12.
            Dictionary<string, string> dicParams = RemoteControlHelper.ParseListParams("color,red,size,12");

            Assert.Equal(2, dicParams.Count);
            Assert.Equal("red", dicParams["color"]);
            Assert.Equal("12", dicParams["size"]);
        }

        [Fact]
        public void ExtraParamsWithAKeyWithoutValueGiveNothing()
        {
            // An odd item count, here three, or an empty string gives null rather than a partial
            // dictionary.
            Assert.Null(RemoteControlHelper.ParseListParams("color,red,size"));
            Assert.Null(RemoteControlHelper.ParseListParams(""));
        }

        [Fact]
        public void LegacyCallIsRedirectedToTheInnerWebservice()
        {
            // Only the first occurrence is replaced, so the host, port and query stay as they
            // were.
            string strInner = RemoteControlHelper.ReplaceFirstOccurence("http://localhost:8000/telvefenpresentationplayer/getfile?uri=x",
                "telvefenpresentationplayer", "telvefenpresentationplayer/inner");

            Assert.Equal("http://localhost:8000/telvefenpresentationplayer/inner/getfile?uri=x", strInner);
        }
    }
}
