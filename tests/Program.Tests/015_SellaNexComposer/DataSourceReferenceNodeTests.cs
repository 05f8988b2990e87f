/*
 * Checks that a data source reference node reports no design collection when its data source
 * provider sits in no collection. The test puts a composite manager into a fresh services locator.
 * Every query on that manager returns null, and every other call on it does nothing. The test then
 * gives that locator and a data source context to the node's constructor and asserts on the
 * resulting node's DesignCollection.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Referencing.ReferenceNodes;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using Xunit;

namespace Program.Tests
{
    [Collection("PresentationModel")]
    public class DataSourceReferenceNodeTests
    {
        // Like DesignCompositeManager, gives no design composite for a missing composite. (A layer's design composite,
        // the other one that is no collection, cannot be built under Mono: its Select command names WPF.)
        private class CompositeManager : IDesignCompositeManager
        {
            /// <summary>
            /// The setter drops the locator, since none of this manager's methods use any service.
            /// </summary>
            public IIFWServicesLocator ServicesLocator { set { } }
            public bool ForceDefinitionsCaching { get; set; }
            /// <summary>
            /// Both composite lookups return null. A node meets that case when no design composite
            /// exists for what it looks up.
            /// </summary>
            public DesignLocalCompositeVM GetDesignComposite(CompositeModel refComposite, string strDesignCompositeReferenceTag) { return null; }
            public DesignRemoteCompositeVM GetDesignComposite(RemoteCompositeModel refComposite, string strDesignCompositeReferenceTag) { return null; }
            public DesignLocalCompositeDefinitionVM GetDesignCompositeDefinition(CompositeModel refComposite, string strCompositeDefinitionReferenceTag) { return null; }
            public DesignCompositeDefinitionVM GetDesignCompositeDefinition(RemoteCompositeModel refComposite, string strCompositeDefinitionReferenceTag) { return null; }
            public void CacheCompositesTree(CompositeModel refCompositeTreeRoot) { }
            public void UncacheCompositesTree(CompositeModel refCompositeTreeRoot) { }
            public void RefreshComposites() { }
            public void SetAvailableCatalogsPool(DesignCatalogsPoolVM refPool) { }
            public DesignCatalogExternalAssetVM GetDesignExternalAssetType(ExternalAssetModel refExternalAsset) { return null; }
            public DesignPropertyDefinitionVM GetExternalAssetProperty(string strReferenceTag, VisualModel refVisualModel, string strBindingPath = "") { return null; }
            public DesignPropertyDefinitionVM GetExternalAssetProperty(string strReferenceTag, TemplateContext refTemplateContext, out ExternalAssetModel refOwningExternalAsset, string strBindingPath = "") { refOwningExternalAsset = null; return null; }
            public string GetFullVisualContextPath(VisualContext refVisualContext) { return null; }
            public string GetContextFullPropertyPath(string strVisualContextPath, string strBindingPath) { return null; }
        }

        [Fact]
        public void ADataSourceOutsideAnyCollection_MakesANodeWithoutCollection()
        {
            var refLocator = new IFWServicesLocator();
            // Registered under the interface type, so lookups by IDesignCompositeManager through
            // this locator get this instance.
            refLocator.Add<IDesignCompositeManager>(new CompositeManager());
            // The provider is made on its own and added to no collection model, so nothing
            // encloses the context's data source.
            var refContext = new DataSourceReferenceContext(new DataSourceCollectionItemProviderModel());

            // The node is built with the locator that holds the null-returning manager, so any
            // composite it asks for comes back null.
            var refNode = new DesignDataSourceReferenceNodeVM(refLocator, refContext);

            // The node must leave DesignCollection null when no collection encloses its data
            // source.
            Assert.Null(refNode.DesignCollection);
        }
    }
}
