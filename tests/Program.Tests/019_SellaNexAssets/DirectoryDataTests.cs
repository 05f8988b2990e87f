/*
 * Checks two behaviors of asset domain component view models: a data request that starts past the
 * end reports Failure through its callback, and a web page's Refresh command raises the Refresh
 * event on the page itself.
 */
using SellaNex.Assets.Collections.DomainComponents;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Web.DomainComponents;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using Xunit;

namespace Program.Tests
{
    public class DirectoryDataTests
    {
        [Fact]
        public void StartPastTheEndReportsFailureNotConnectionError()
        {
            // Starting at eSuccess means the assertion only passes if the callback actually ran
            // and reported Failure.
            GetDataResults eResult = GetDataResults.eSuccess;
            new IFWDirectoryDCVM().GetData(1, 0, 5, (nQueryId, eDataResult, nStartIndex, lstData) => eResult = eDataResult);

            Assert.Equal(GetDataResults.Failure, eResult);
        }

        [Fact]
        public void WebPageCommandReachesTheHandlerOnTheWebPage()
        {
            // The web page's commands are tree events of unspecified routing, raised on the web page itself.
            var refWebPage = new IFWWebPageDCVM();
            int nRefreshes = 0;
            // The handler is attached directly on the web page; since the event is raised on the
            // page itself, this is enough to receive it.
            refWebPage.Refresh += new IFWTreeEventHandler((s, a) => nRefreshes++);

            refWebPage.RefreshAction();

            Assert.Equal(1, nRefreshes);
        }
    }
}
