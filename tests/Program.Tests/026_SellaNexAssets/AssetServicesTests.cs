/*
 * Builds on the asset URI resolution pipeline a drawing domain component and two plug-ins,
 * exported through MEF, that the first test relies on being found. The resolver plug-in accepts
 * only ".drw" paths. For those it hands back the library's infos for the drawing component. It
 * confirms a resolution only when the built component is a drawing. Other tests check that an
 * asset returns to the uninitialized state when its URI is cleared, and that a named converter
 * runs while an unknown name gives null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SellaNex.Assets.Assets;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Converters;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Librairies;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.PlugIns;
using SellaNex.Assets.Resolvers;
using SellaNex.Assets.Services;
using SellaNex.Assets.Services.UriResolving;
using SellaNex.Assets.States;
using SellaNex.Extensibility.PlugIns;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The definition attribute gives the drawing component a display name and IIFWContract as its
    /// default contract type.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "Test drawing", DefaultContractType = typeof(IIFWContract))]
    public class TestDrawingDCVM : IFWDomainComponentVM
    {
    }

    /// <summary>
    /// Exported under the library plug-in interface; it adds only a name, description and author to
    /// its base class.
    /// </summary>
    [Export(typeof(IIFWDomainComponentsLibraryPlugIn))]
    public class TestDomainComponentsPlugIn : IFWDomainComponentsLibraryPlugIn
    {
        public override string Name { get { return "Test domain components"; } }
        public override string Description { get { return "Domain components of the tests"; } }
        public override string Author { get { return "Tests"; } }
    }

    /// <summary>Registers the ".drw" files as drawings.</summary>
    [Export(typeof(IIFWUriResolverPlugIn))]
    public class TestDrawingUriResolverPlugIn : IFWUriResolverPlugIn
    {
        public override string Name { get { return "Test drawings"; } }
        public override string Description { get { return "Resolves drawings"; } }
        public override string Author { get { return "Tests"; } }
        public override int Priority { get { return 1; } }

        public override IFWUriResolutionInfos GetUriResolutionInfos(Uri refContractUri, Type refExceptedContractType, IFWUriResolutionConfiguration refUriResolutionConfiguration)
        {
            if (!refContractUri.AbsolutePath.EndsWith(".drw"))
            {
                return null;
            }
            return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(TestDrawingDCVM)), null);
        }

        public override bool FinalizeUriResolution(IFWUriResolutionInfos refResolutionInfo, IFWUriResolutionResult refResult)
        {
            // Accepts the finished resolution only when the built component really is a drawing.
            return refResult.DomainComponent is TestDrawingDCVM;
        }
    }

    public class AssetServicesTests
    {
        [Fact]
        public void UriResolver_PicksTheDomainComponentThatAPlugInRegisteredForTheFileType()
        {
            var locator = new IFWServicesLocator();
            locator.Add<IIFWPlugInsService>(new IFWPlugInsService(locator));
            locator.Add<IIFWDomainComponentsLibrary>(new IFWDomainComponentsLibrary(locator));
            var resolver = new IFWUriResolver(locator);
            var configuration = new IFWUriResolutionConfiguration(true, false);

            // No expected contract type is given, so the only filter is what each plug-in accepts.
            var resolutions = resolver.GetCompliantResolutions(new Uri("file:///tmp/plan.drw"), null, configuration);

            var resolution = Assert.Single(resolutions);
            Assert.Equal(typeof(TestDrawingDCVM), resolution.DomainComponentInfos.Type);
            Assert.IsType<TestDrawingDCVM>(resolver.Resolve(resolution).DomainComponent);
            // No plug-in accepts ".txt", so the same resolver finds no resolution for it.
            Assert.Empty(resolver.GetCompliantResolutions(new Uri("file:///tmp/plan.txt"), null, configuration));
        }

        [Fact]
        public void Asset_LeavesTheErrorStateWhenItsUriIsCleared()
        {
            var locator = new IFWServicesLocator();
            locator.Add<IIFWPlugInsService>(new IFWPlugInsService(locator));
            locator.Add<IIFWDomainComponentsLibrary>(new IFWDomainComponentsLibrary(locator));
            locator.Add<IIFWUriResolver>(new IFWUriResolver(locator));
            var asset = new IFWAssetVM { ServicesLocator = locator };

            // A URI that nothing resolves puts the asset in the error state; clearing the URI
            // afterwards must move it back to uninitialized.
            asset.Uri = new Uri("file:///tmp/plan.txt");
            Assert.IsType<IFWErrorStateVM>(asset.State);
            asset.Uri = null;
            Assert.IsType<IFWUninitializedStateVM>(asset.State);
        }

        [Fact]
        public void NamedConverter_Converts()
        {
            var converters = new IFWConvertersService();

            // The "Add" converter adds "param" to "input": 2.0 + 3.0 gives 5.0. An unknown
            // converter name returns null instead of throwing.
            Assert.Equal(5.0, converters.Convert("Add", new Dictionary<string, object> { { "input", 2.0 }, { "param", 3.0 } }));
            Assert.Null(converters.Convert("NoSuchConverter", new Dictionary<string, object>()));
        }
    }
}
