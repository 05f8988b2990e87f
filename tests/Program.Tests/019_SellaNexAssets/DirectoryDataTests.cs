using SellaNex.Assets.Collections.DomainComponents;
using SellaNex.Assets.Contracts;
using Xunit;

namespace Program.Tests
{
    public class DirectoryDataTests
    {
        [Fact]
        public void StartPastTheEndReportsFailureNotConnectionError()
        {
            GetDataResults eResult = GetDataResults.eSuccess;
            new IFWDirectoryDCVM().GetData(1, 0, 5, (nQueryId, eDataResult, nStartIndex, lstData) => eResult = eDataResult);

            Assert.Equal(GetDataResults.Failure, eResult);
        }
    }
}
