/*
 * Exercises the presentation model tree in several ways. It covers saving as XML, copying and
 * pasting through mashups, file parsing, property references, building property values from stored
 * text, JSON export of actions, cloning, renaming and paths. xUnit makes a new instance per test,
 * so the fields rebuild the tree P1, S1/L1 and S2/L2 for each test. AddAsset puts image assets
 * into L1, and Bind points a property of one composite at another composite's
 * DomainComponent/Source. The reference and copy tests work on those links.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Json;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Templates.Asset;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Xml;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using Xunit;

namespace Program.Tests
{
    // Model trees are built one at a time: the tree view model base keeps unsynchronized type caches.
    [Collection("PresentationModel")]
    public class PresentationModelTests
    {
        /// <summary>
        /// Shared by every model, serializer and service in one test. Services a test adds live
        /// only in that test's instance.
        /// </summary>
        readonly IFWServicesLocator locator = new IFWServicesLocator();
        readonly PresentationModel presentation;
        readonly SpaceModel s1 = new SpaceModel { Name = "S1" };
        readonly SpaceModel s2 = new SpaceModel { Name = "S2" };
        readonly LayerModel l1 = new LayerModel { Name = "L1" };
        readonly LayerModel l2 = new LayerModel { Name = "L2" };

        // P1 / S1 / L1 holds the assets; S2 / L2 is empty. The naming service knows P1, as in the composer.
        public PresentationModelTests()
        {
            presentation = new PresentationModel { ServicesLocator = locator, Name = "P1" };
            locator.Add<IPlayerNamingService>(new PlayerNamingService(locator) { CurrentPresentationModel = presentation });
            // S1 is added first, which is why the save tests reach the assets through the first
            // Space element.
            presentation.Spaces.Add(s1);
            presentation.Spaces.Add(s2);
            s1.Layers.Add(l1);
            s2.Layers.Add(l2);
        }

        AssetModel AddAsset(string name)
        {
            var asset = new AssetModel { Name = name, Type = "Image", ServicesLocator = locator };
            // A layer holds its visuals through providers, so each asset is wrapped in its own
            // VisualCollectionItemProviderModel.
            l1.Providers.Add(new VisualCollectionItemProviderModel { Visual = asset });
            return asset;
        }

        static PropertyModel Bind(CompositeModel owner, string name, VisualModel target)
        {
            // The value names the target composite and its DomainComponent/Source. Adding the
            // property to the owner is what lists it among the target's referencers, as the
            // referencer test checks.
            var property = new PropertyModel { Name = name, Value = new VisualPropertyValueModel { Composite = target, PropertyPath = "DomainComponent/Source" } };
            owner.Properties.Add(property);
            return property;
        }

        [Fact]
        public void SaveFile_WritesTheTreeInTheFormTheLoaderReads()
        {
            // The platform is written as its enum name, "android".
            presentation.Platform = Platform.android;
            AddAsset("A1").Properties.Add(new PropertyModel { Name = "Opacity", Value = new ValuePropertyValueModel { ExplicitValue = "0.5" } });
            presentation.Resources.Add(new ResourceModel { Key = "logo" });
            // The file gets the main project extension, the kind of file the parser accepts.
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ConfigurationParser.FILE_MAIN_EXTENSTION);

            new Serializer { ServicesLocator = locator }.SerializeFile(presentation, file);

            var root = XDocument.Load(file).Root;
            File.Delete(file);
            Assert.Equal("android", (string)root.Attribute("Platform"));
            // The layer is written directly under its Space, and the asset directly under its
            // Layer, with no element for the provider.
            var asset = root.Element("Spaces").Elements("Space").First().Element("Layer").Element("Asset");
            Assert.Equal("A1", (string)asset.Attribute("Name"));
            // A plain value is stored as text with a "value:" prefix: 0.5 is saved as "value:0.5".
            Assert.Equal("value:0.5", asset.Element("Properties").Element("Property").Value);
            Assert.Equal("logo", (string)root.Element("Resources").Element("Resource").Attribute("Key"));
        }

        [Fact]
        public void CopyPaste_ThroughMashupXml_PastesTheAssetWithItsNavigateBoundToTheSpace()
        {
            var asset = AddAsset("A1");
            var trigger = new EventTriggerModel { Name = "T1", EventName = "Click" };
            asset.Attachments.Add(trigger);
            // The navigate targets space S2, which is outside the copied asset.
            trigger.Actions.Add(new NavigateModel { Target = new VisualPropertyValueModel { Composite = s2 } });
            // Copied as the composer's clipboard copy does it
            var builder = new MashupBuilder(locator) { MashupUnreferencedExternalAssets = true, MashupUnreferencedResources = true, AddDependenciesForUnreferencedItems = true };
            string clipboard = new Serializer { ServicesLocator = locator }.SerializeModelsMashupModel(builder.Generate(new[] { (AbstractModel)asset }.ToList())).ToString();

            // The clipboard text is read back; the cast gives null if anything other than a mashup
            // comes out.
            var mashup = new Deserializer { ServicesLocator = locator }.DeserializeString(clipboard, true) as ModelsMashupModel;
            // Injecting into L2 returns the pasted models.
            var pasted = new MashupInjector(locator, mashup).Inject(l2);

            // Exactly one model is pasted, and it must be an asset.
            var copy = Assert.IsType<AssetModel>(Assert.Single(pasted));
            // The copy becomes the only visual of L2, inside its own provider.
            Assert.Same(copy, ((VisualCollectionItemProviderModel)Assert.Single(l2.Providers)).Visual);
            Assert.NotSame(asset, copy);
            var navigate = (NavigateModel)((TriggerModel)Assert.Single(copy.Attachments)).Actions.Single();
            // S2 was not copied, so the pasted navigate still targets S2 itself.
            Assert.Same(s2, navigate.GetTargetSpace());
        }

        [Fact]
        public void ConfigurationParser_AcceptsProjectExtensionsOnly()
        {
            // The check ignores case, since ".IFX" passes, and also accepts ".ifxp" and ".ip3". A
            // name with no extension fails.
            Assert.True(ConfigurationParser.IsValidExtension("a.IFX"));
            Assert.True(ConfigurationParser.IsValidExtension("a.ifxp"));
            Assert.True(ConfigurationParser.IsValidExtension("old.ip3"));
            Assert.False(ConfigurationParser.IsValidExtension("noextension"));

            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            // A missing file throws FileNotFoundException even though its extension is wrong, so
            // existence is checked first.
            Assert.Throws<FileNotFoundException>(() => ConfigurationParser.Parse(locator, file));
            File.WriteAllText(file, "<Presentation/>");
            // xUnit's Assert.Throws needs the exact type, so the parser must throw Exception
            // itself and not a subclass.
            var error = Assert.Throws<Exception>(() => ConfigurationParser.Parse(locator, file));
            // The file is deleted before the message is checked.
            File.Delete(file);
            Assert.Contains("hasn't a correct extension", error.Message);
        }

        [Fact]
        public void BoundProperty_IsListedAmongTheTargetsReferencers_UntilRemoved()
        {
            var a1 = AddAsset("A1");
            var a2 = AddAsset("A2");

            var property = Bind(a1, "Image", a2);

            // A2's aggregator lists exactly one referencer context for the binding made by A1.
            var context = Assert.Single(a2.ReferencesAggregator.CompositePropertiesReferencers);
            // The reference names the bound property of A2; its top context is the referencing property of A1
            var top = Assert.IsType<CompositePropertyReferenceContext>(context.TopContext);
            Assert.Same(a1, top.Composite);
            // The path is the owner's property name under DomainComponent/: "Image" gives
            // "DomainComponent/Image".
            Assert.Equal("DomainComponent/Image", top.PropertyPath);
            // Removing the property from A1 must drop the reference from A2's aggregator.
            a1.Properties.Remove(property);
            Assert.Empty(a2.ReferencesAggregator.CompositePropertiesReferencers);
        }

        [Fact]
        public void PropertyValueFactory_RoutesStoredTextByItsScheme()
        {
            var a1 = AddAsset("A1");
            var logo = new ResourceModel { Key = "logo" };
            presentation.Resources.Add(logo);

            // The "value:" prefix makes the rest plain text even when it reads as a resource URI.
            // ExplicitValue keeps the text after the prefix.
            var plain = Assert.IsType<ValuePropertyValueModel>(PropertyValueModelFactory.CreateProperty("value:player://resources/logo", locator));
            // The segments P1/S1/L1/A1 resolve to a1 through the naming service, and the remainder
            // becomes the property path.
            var visual = Assert.IsType<VisualPropertyValueModel>(PropertyValueModelFactory.CreateProperty("player://visuals/P1/S1/L1/A1/DomainComponent/Source", locator));
            // A resources URI is matched by key against the presentation's resources, here "logo".
            var resource = Assert.IsType<ResourcePropertyValueModel>(PropertyValueModelFactory.CreateProperty("player://resources/logo", locator));

            Assert.Equal("player://resources/logo", plain.ExplicitValue);
            Assert.Same(a1, visual.Composite);
            Assert.Equal("DomainComponent/Source", visual.PropertyPath);
            Assert.Same(logo, resource.Resource);
        }

        [Fact]
        public void Copy_RedirectsLinksInsideTheCopiedSet_AndKeepsLinksOutOfIt()
        {
            // The service gets the tree and is registered in the locator before anything is
            // copied.
            var service = new PresentationModelService { PresentationModel = presentation };
            locator.Add<IPresentationModelService>(service);
            var a1 = AddAsset("A1");
            var a2 = AddAsset("A2");
            var a3 = AddAsset("A3");
            Bind(a1, "Inside", a2);
            Bind(a1, "Outside", a3);

            // A1 and A2 are copied together. The test takes copies[0] as A1's copy and copies[1]
            // as A2's.
            var copies = service.Copy(new AbstractModel[] { a1, a2 }).Cast<AssetModel>().ToList();

            // Reads the composite bound by the named property of A1's copy.
            Func<string, VisualModel> target = name => ((VisualPropertyValueModel)copies[0].Properties.Single(p => p.Name == name).Value).Composite;
            // A link to a model inside the copied set points to that model's copy.
            Assert.Same(copies[1], target("Inside"));
            // A link to a model outside the set keeps pointing to the original A3.
            Assert.Same(a3, target("Outside"));
        }

        [Fact]
        public void JsonAsset_WritesItsActionsGroup()
        {
            var asset = AddAsset("A1");
            var trigger = new EventTriggerModel { Name = "T1", EventName = "Click" };
            asset.Attachments.Add(trigger);
            var group = new ActionsGroupModel { Name = "G1" };
            trigger.Actions.Add(group);
            group.Actions.Add(new NavigateModel { Target = new VisualPropertyValueModel { Composite = s2 } });

            // The asset's JSON form is turned into text by Json.NET, so the assertion can search
            // it.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new JsonSerializer { ServicesLocator = locator }.SerializeAssetToJSON(asset, null));

            // A group is written as an "actionsGroup" object holding an "actionsGroup" array of
            // its actions.
            Assert.Contains("{\"actionsGroup\":{\"actionsGroup\":[{", json);
        }

        [Fact]
        public void JsonAsset_WritesARemoteNavigate_WithBothTargets()
        {
            var asset = AddAsset("A1");
            var trigger = new EventTriggerModel { Name = "T1", EventName = "Click" };
            asset.Attachments.Add(trigger);
            // Strict targeting names device D1 and presentation P2.
            var remote = new RemotePresentationModel { RemotePresentationTargeting = new RemotePresentationStrictTargetingModel { DeviceName = "D1", PresentationName = "P2" } };
            trigger.Actions.Add(new RemoteActionModel { Target = remote, Action = new NavigateModel { Target = new VisualPropertyValueModel { Composite = s2 } } });

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new JsonSerializer { ServicesLocator = locator }.SerializeAssetToJSON(asset, null));

            // The remote target is written as "D1/P2", followed by the navigate action with its
            // own action type and target.
            Assert.Contains("{\"remoteAction\":{\"target\":\"D1/P2\",\"navigate\":{\"actionType\":\"navigate\",\"target\":", json);
        }

        [Fact]
        public void JsonAsset_WritesARemoteCreateAsset_AsARemoteActionWithoutItsAction()
        {
            var asset = AddAsset("A1");
            var trigger = new EventTriggerModel { Name = "T1", EventName = "Click" };
            asset.Attachments.Add(trigger);
            var remote = new RemotePresentationModel { RemotePresentationTargeting = new RemotePresentationStrictTargetingModel { DeviceName = "D1", PresentationName = "P2" } };
            trigger.Actions.Add(new RemoteActionModel { Target = remote, Action = new CreateAssetModel() });

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new JsonSerializer { ServicesLocator = locator }.SerializeAssetToJSON(asset, null));

            // A remote create-asset action is written with its target only, with no key for the
            // action.
            Assert.Contains("{\"remoteAction\":{\"target\":\"D1/P2\"}}", json);
        }

        [Fact]
        public void Save_WritesTemplatesWhoseResourceIsGone_AsEmpty()
        {
            var asset = AddAsset("A1");
            // A resource value with no resource set.
            asset.Templates = new ResourcePropertyValueModel();
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ConfigurationParser.FILE_MAIN_EXTENSTION);

            new Serializer { ServicesLocator = locator }.SerializeFile(presentation, file);
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new JsonSerializer { ServicesLocator = locator }.SerializeAssetToJSON(asset, null));

            var saved = XDocument.Load(file).Root.Element("Spaces").Elements("Space").First().Element("Layer").Element("Asset");
            File.Delete(file);
            // Both the XML attribute and the JSON key are written, each with an empty string.
            Assert.Equal("", (string)saved.Attribute("Templates"));
            Assert.Contains("\"templates\":\"\"", json);
        }

        [Fact]
        public void DataUri_ReportsItsAddressGone_WhenItsPathIsCleared()
        {
            // Runtime paths are registered first; with them and a relative path set, Data is not
            // null.
            locator.Add<IIFWRuntimeService>(new PlayerRuntimeStatusService { RuntimeLocalPath = Path.GetTempPath(), RuntimeDataPath = "Data/" });
            var uri = new DataUriValueModel { ServicesLocator = locator, DataRelativePath = "a.png" };
            Assert.NotNull(uri.Data);
            int nChanges = 0;
            // Counts only changes made after the initial path was set.
            uri.DataChanged += (s, a) => nChanges++;

            // Clearing the path must make Data null and raise DataChanged exactly once.
            uri.DataRelativePath = null;

            Assert.Null(uri.Data);
            Assert.Equal(1, nChanges);
        }

        [Fact]
        public void Clone_OfAnInvokeServiceAction_KeepsItsPropertyPath()
        {
            var action = new InvokeServiceModel { Name = "Play", PropertyPath = "DomainComponent/Play" };

            // Clone must carry the property path over to the new action.
            var copy = (InvokeServiceModel)action.Clone(locator);

            Assert.Equal("DomainComponent/Play", copy.PropertyPath);
        }

        [Fact]
        public void CmsResource_FallsBackToItsDefaultData_WhenItsValueIsNoLongerAResource()
        {
            var logo = new ResourceModel { Key = "logo", DefaultValue = new ValuePropertyValueModel { ExplicitValue = "logo.png" } };
            var cms = new CMSResourceModel { DefaultValue = new ValuePropertyValueModel { ExplicitValue = "default.png" } };
            cms.Value = new ResourcePropertyValueModel { Resource = logo };
            // While Value is a resource, RuntimeData comes from that resource's default value,
            // "logo.png".
            Assert.Equal("logo.png", cms.RuntimeData);

            // With no resource as value, RuntimeData falls back to the CMS resource's own default,
            // "default.png".
            cms.Value = null;

            Assert.Equal("default.png", cms.RuntimeData);
        }

        [Fact]
        public void OwnedValue_BecomesABinding_WhenGivenAPropertyPath()
        {
            // An owned value, not a binding.
            var value = new VisualPropertyValueModel { IsBinding = false };

            // Setting a property path must turn the value into a binding.
            value.PropertyPath = "DomainComponent/Source";

            Assert.True(value.IsBinding);
        }

        [Fact]
        public void OwnedValue_GivenAnotherComposite_KeepsOnlyTheNewOneAsChild()
        {
            var first = new AssetModel { Name = "A1", Type = "Image", ServicesLocator = locator };
            var second = new AssetModel { Name = "A2", Type = "Image", ServicesLocator = locator };
            var value = new VisualPropertyValueModel { IsBinding = false, Composite = first };

            // Replacing the composite of an owned value.
            value.Composite = second;

            // The new composite is the value's only child.
            Assert.Same(second, Assert.Single(value.Children));
            // The old composite is detached, so its Parent is null.
            Assert.Null(first.Parent);
        }

        [Fact]
        public void ReusedDeserializer_ReturnsTheCmsReadAfterAMashup()
        {
            var builder = new MashupBuilder(locator) { MashupUnreferencedExternalAssets = true, MashupUnreferencedResources = true, AddDependenciesForUnreferencedItems = true };
            string clipboard = new Serializer { ServicesLocator = locator }.SerializeModelsMashupModel(builder.Generate(new[] { (AbstractModel)AddAsset("A1") }.ToList())).ToString();
            var deserializer = new Deserializer { ServicesLocator = locator };
            // The same deserializer first reads a mashup.
            Assert.IsType<ModelsMashupModel>(deserializer.DeserializeString(clipboard, true));

            // Reusing it for a CMS string must return the CMS model, not the mashup read before.
            var cms = Assert.IsType<CMSModel>(deserializer.DeserializeString("<CMS Key=\"news\" Name=\"News\" />", true));

            Assert.Equal("news", cms.Key);
        }

        [Fact]
        public void RenamingACollection_ToTheNameOfItsOwnChild_PicksAnotherName()
        {
            var collection = new CollectionModel { Name = "C1", ServicesLocator = locator };
            l1.Providers.Add(new VisualCollectionItemProviderModel { Visual = collection });
            // The collection's child asset is named "Logo".
            collection.Providers.Add(new VisualCollectionItemProviderModel { Visual = new AssetModel { Name = "Logo", Type = "Image", ServicesLocator = locator } });

            // The new name clashes with the collection's own child.
            collection.Name = "Logo";

            // A number is appended to get a free name: "Logo" becomes "Logo 1".
            Assert.Equal("Logo 1", collection.Name);
        }

        [Fact]
        public void Clone_OfATemplate_KeepsItsPropagation()
        {
            var template = new AssetTemplateModel { PropagateTemplate = false };

            // Cloning a template whose propagation is off.
            var copy = (AssetTemplateModel)template.Clone(locator);

            // The flag stays off on the copy.
            Assert.False(copy.PropagateTemplate);
        }

        [Fact]
        public void FullPath_OutsideAPresentation_KeepsASegmentThatRepeatsTheRootsName()
        {
            // The space is added to no presentation, so its layer's path is built without one.
            var menu = new SpaceModel { Name = "Menu" };
            var layer = new LayerModel { Name = "MenuLayer" };
            menu.Layers.Add(layer);

            Assert.Equal("current://View/RootVisual/MenuLayer", layer.GetFullPath());
        }
    }
}
