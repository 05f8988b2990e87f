using System.Runtime.Serialization;
using SellaNex.Composer.Common;
using SpaceContent.Plugin.Composer.ViewModel;
using Xunit;

namespace Program.Tests
{
    public class CollectionDataProviderNodeVMTests
    {
        [Fact]
        public void Dispose_ReleasesTheDataSourceReference()
        {
            // The data source's constructor builds a WPF command, which Mono lacks; its reference
            // counting needs none of what the constructor sets.
            var refDataSource = (DesignCollectionDataSourceVM)FormatterServices.GetUninitializedObject(typeof(DesignCollectionDataSourceVM));
            var refNode = new CollectionDataProviderNodeVM(null, null, 0);
            refNode.DataSource = refDataSource;
            Assert.Equal(1, refDataSource.ReferencesCount);

            refNode.Dispose();

            Assert.Equal(0, refDataSource.ReferencesCount);
        }
    }
}
