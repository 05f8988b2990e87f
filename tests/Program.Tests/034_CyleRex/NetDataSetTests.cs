using CyleRex;
using Xunit;

namespace Program.Tests
{
    public class NetDataSetTests
    {
        // A version read back from XML without its (empty, so omitted) Files element has no file list.
        [Fact]
        public void DataSetWhoseVersionHasNoFileList_IsAvailable()
        {
            var dataSet = new NetDataSet { Name = "Catalogue", Version = new NetDataSetVersion { VersionValue = "1" } };

            Assert.True(dataSet.IsAvailable);
        }
    }
}
