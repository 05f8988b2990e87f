/*
 * Exercises two ways of reading items out of collection data sources. One is a simple item
 * provider that hands wrapped visuals for a range back through a callback. The other is a pair of
 * data sources whose indices start at an offset, where asking for an index below that start yields
 * null rather than an item.
 */
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.Assets;
using SellaNex.Assets.Collections;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.Patterns.Dynamics;
using SellaNex.Assets.Visuals;
using SellaNex.SystemCore;
using Xunit;

namespace Program.Tests
{
    public class DataSourceTests
    {
        [Fact]
        public void SimpleProvider_GivesTheRequestedItemsFromTheStartIndex()
        {
            var source = new IFWObservableCollection<object>();
            for (int i = 0; i < 5; i++)
            {
                source.Add(new IFWDynamicDomainComponentVM());
            }
            var provider = new IFWSimpleCollectionItemProviderVM { DataSource = source };
            List<IFWContainableVisualVM> items = null;

            // With the arguments 1, 3, 2 the assertion below expects two visuals wrapping
            // source[3] and source[4], so 3 acts as the start index and 2 as the count.
            provider.GetItems(1, 3, 2, (id, sender, result, start, visuals) => items = visuals);

            Assert.Equal(new[] { source[3], source[4] }, items.Select(item => ((IFWAssetVM)item).DomainComponent));
        }

        [Fact]
        public void IndexBeforeTheStartIndex_GivesNoItem()
        {
            // The constructor argument 1 is the start index, so the first added item sits at index
            // 1 and index 0 falls below it.
            var source = new IFWSimpleDataSourceVM(1);
            var component = new IFWDynamicDomainComponentVM();
            source.Items.Add(component);

            Assert.Same(component, source.GetItemAt(1));
            Assert.Null(source.GetItemAt(0));
            // An export URI selection list built here with nothing added also gives null at index
            // 0.
            Assert.Null(new IFWExportUriSelectionList().GetItemAt(0));
        }
    }
}
