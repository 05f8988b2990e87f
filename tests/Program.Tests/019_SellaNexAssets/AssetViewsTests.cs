/*
 * Tests asset domain components. The directory test lists a temporary folder through a real URI
 * resolver. A note plug-in declared here maps ".note" files to an empty note component. An XML
 * file data source is reloaded while its file watcher's calls wait in a queue that the test
 * drains. Other tests cover XML data children, grid scroll direction and axis, resource
 * collections, dynamic data URIs and PDF page changes. Each test instance makes its own folder
 * under the temp path, and Dispose deletes that folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Collections.DomainComponents;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.ExternalAsset.DomainComponents;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Assets.Librairies;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Assets.PlugIns;
using SellaNex.Assets.Resolvers;
using SellaNex.Assets.Services;
using SellaNex.Assets.Services.UriResolving;
using SellaNex.Common;
using SellaNex.Extensibility.PlugIns;
using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.ServicesLocator.Services;
using SellaNex.SystemCore;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// An empty domain component whose definition attribute gives its name and default contract.
    /// Files resolved by the plug-in below become instances of it, and tests check items by this
    /// type.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "Test note", DefaultContractType = typeof(IIFWContract))]
    public class TestNoteDCVM : IFWDomainComponentVM
    {
    }

    /// <summary>Registers the ".note" files as notes.</summary>
    [Export(typeof(IIFWUriResolverPlugIn))]
    public class TestNoteUriResolverPlugIn : IFWUriResolverPlugIn
    {
        public override string Name { get { return "Test notes"; } }
        public override string Description { get { return "Resolves notes"; } }
        public override string Author { get { return "Tests"; } }
        public override int Priority { get { return 1; } }

        public override IFWUriResolutionInfos GetUriResolutionInfos(Uri refContractUri, Type refExceptedContractType, IFWUriResolutionConfiguration refUriResolutionConfiguration)
        {
            // Only paths ending in ".note" are resolved. Any other URI gets null, so this plug-in
            // gives it no resolution.
            if (!refContractUri.AbsolutePath.EndsWith(".note"))
            {
                return null;
            }
            // The resolution names the library's entry for TestNoteDCVM, so the library must be
            // registered in the locator before any note is resolved.
            return new IFWUriResolutionInfos(refContractUri, refExceptedContractType, refUriResolutionConfiguration,
                ServicesLocator.Resolve<IIFWDomainComponentsLibrary>().GetInfos(typeof(TestNoteDCVM)), null);
        }

        public override bool FinalizeUriResolution(IFWUriResolutionInfos refResolutionInfo, IFWUriResolutionResult refResult)
        {
            // Resolution is reported as finished only when the component built for the URI is a
            // TestNoteDCVM.
            return refResult.DomainComponent is TestNoteDCVM;
        }
    }

    /// <summary>A resource whose runtime data is given as is.</summary>
    public class TestDataResource : ResourceModel
    {
        public TestDataResource(object objData)
        {
            // RuntimeData is set as given, so a collection over resources sees this object itself
            // as an item.
            RuntimeData = objData;
        }
    }

    public class AssetViewsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the test class for each test. The GUID in the name then
        /// gives every test its own empty folder.
        /// </summary>
        private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), "assets019-" + Guid.NewGuid().ToString("N"));

        public AssetViewsTests()
        {
            Directory.CreateDirectory(m_strFolder);
        }

        public void Dispose()
        {
            // Recursive delete, since tests leave files in the folder.
            Directory.Delete(m_strFolder, true);
        }

        [Fact]
        public void Directory_ListsItsFilesAsAssets_ServedByPage()
        {
            // Three empty files with the extension the note plug-in matches. Their content is
            // never read by the assertions.
            foreach (string strName in new[] { "a.note", "b.note", "c.note" })
            {
                File.WriteAllText(Path.Combine(m_strFolder, strName), "");
            }
            var locator = new IFWServicesLocator();
            // The plug-ins service, the domain component library and the resolver share this one
            // locator. The note plug-in carries an MEF export for IIFWUriResolverPlugIn and is not
            // added here by hand.
            locator.Add<IIFWPlugInsService>(new IFWPlugInsService(locator));
            locator.Add<IIFWDomainComponentsLibrary>(new IFWDomainComponentsLibrary(locator));
            var resolver = new IFWUriResolver(locator);
            locator.Add<IIFWUriResolver>(resolver);

            // The locator is set in the initializer, before Source is assigned. The next line then
            // sets Source to the folder's URI.
            var directory = new IFWDirectoryDCVM { ServicesLocator = locator };
            directory.Source = new Uri(m_strFolder);

            Assert.True(directory.DirectoryExists);
            Assert.Equal(3, directory.Items.Count);
            Assert.All(directory.Items, item => Assert.IsType<TestNoteDCVM>(item));
            // Three items: GetData(1, 5) yields two of them, and GetData(3, 1) yields null rather
            // than an empty list.
            Assert.Equal(2, directory.GetData(1, 5).Count);
            Assert.Null(directory.GetData(3, 1));
        }

        [Fact]
        public void XmlFileDataSource_KeepsKeyedEntitiesAcrossFileChanges()
        {
            string strFile = Path.Combine(m_strFolder, "data.xml");
            // Two entities keyed by id, "1" and "2".
            File.WriteAllText(strFile, "<data><item id=\"1\" name=\"one\"/><item id=\"2\" name=\"two\"/></data>");
            var locator = new IFWServicesLocator();
            // Reloads from the file watcher are queued here and run only when the test calls
            // RunQueued.
            var mainThread = new QueuedInvokationService();
            locator.Add<IIFWInvokationService>(mainThread);
            // Each item element is an entity, and its id attribute is the key that matches
            // entities across reloads.
            var source = new IFWXmlFileDataSourceDCVM { ServicesLocator = locator, XmlNodeForEntity = "item", EntityAttributeKey = "id" };
            source.Source = new Uri(strFile);

            Assert.Equal(2, source.Items.Count);
            // Kept to check, after the reload, that the entity for key "1" is still this same
            // object.
            IFWXmlDataDCVM refFirst = (IFWXmlDataDCVM)source.Items[0];

            // Key "1" stays with a new name, key "2" goes, and key "3" is new.
            File.WriteAllText(strFile, "<data><item id=\"1\" name=\"uno\"/><item id=\"3\" name=\"three\"/></data>");
            // Polls up to 100 times at 100 ms, about ten seconds, and runs the queued reloads each
            // time, until the sorted ids are "1" and "3".
            for (int i = 0; i < 100 && !Ids(source).SequenceEqual(new[] { "1", "3" }); i++)
            {
                Thread.Sleep(100);
                mainThread.RunQueued();
            }

            Assert.Equal(new[] { "1", "3" }, Ids(source));
            // The entity for key "1" is the same instance, updated in place: its name is now
            // "uno".
            Assert.Contains(refFirst, source.Items);
            object objName;
            Assert.True(refFirst.GetDynamicPropertyValue("name", out objName));
            Assert.Equal("uno", objName);
            // Source is set back to null before Dispose deletes the folder.
            source.Source = null;
        }

        /// <summary>The file watcher's reloads wait, as on the program's main thread, until the test runs them.</summary>
        private class QueuedInvokationService : IIFWInvokationService
        {
            /// <summary>
            /// A concurrent queue, since calls can be enqueued from the watcher's thread while the
            /// test thread drains it.
            /// </summary>
            private readonly System.Collections.Concurrent.ConcurrentQueue<Action> m_Queue = new System.Collections.Concurrent.ConcurrentQueue<Action>();
            /// <summary>
            /// Dequeues until the queue is empty, so actions enqueued while others run are also
            /// run.
            /// </summary>
            public void RunQueued() { Action action; while (m_Queue.TryDequeue(out action)) action(); }
            public void InvokeOnMainThread(Action actAction) { m_Queue.Enqueue(actAction); }
            /// <summary>
            /// The priority is ignored, and calls run in the order they were queued.
            /// </summary>
            public void InvokeOnMainThread(Action actAction, IFWInvokationPriorities ePriority) { m_Queue.Enqueue(actAction); }
            public void RegisterRenderingTimeAction(Predicate<object> actAction) { }
            public void UnregisterRenderingTimeAction(Predicate<object> actAction) { }
            public void Dispose() { }
        }

        private static IEnumerable<string> Ids(IFWXmlFileDataSourceDCVM refSource)
        {
            // Reads each item's "id" value, or null when it has none, and sorts the list, so the
            // order of Items does not matter. Items with ids "3" then "1" give "1", "3".
            return refSource.Items.Cast<IFWXmlDataDCVM>().Select(item =>
            {
                object objId;
                return item.GetDynamicPropertyValue("id", out objId) ? (string)objId : null;
            }).OrderBy(id => id).ToList();
        }

        [Fact]
        public void XmlData_UpdateFreesTheOldNestedChildren()
        {
            var element = System.Xml.Linq.XElement.Parse("<data><list><item id=\"1\"/></list></data>");
            var data = new IFWXmlDataDCVM(element);
            object objList;
            // The nested list element shows up as the "list" property: a collection of child XML
            // data components.
            data.GetDynamicPropertyValue("list", out objList);
            IFWXmlDataDCVM refOldChild = ((IFWObservableCollection<IFWXmlDataDCVM>)objList)[0];

            // Updating from the very same element must still dispose the children made before the
            // update.
            data.UpdateFromElement(element);

            Assert.True(refOldChild.HasBeenDisposed);
        }

        [Fact]
        public void AssetGrid_ScrollDirectionFollowsTheAxis()
        {
            var grid = new IFWAssetGridCollectionViewVM();

            grid.Axis = IFWAxis.Vertical;
            // A vertical axis gives top-to-bottom scrolling.
            Assert.Equal(IFWScrollDirection.TopToBottom, grid.ScrollDirection);

            grid.ScrollDirection = IFWScrollDirection.RightToLeft;
            // A horizontal direction on a vertical axis leaves the direction at TopToBottom.
            Assert.Equal(IFWScrollDirection.TopToBottom, grid.ScrollDirection);

            grid.ScrollDirection = IFWScrollDirection.BottomToTop;
            // The reverse vertical direction is kept by turning on InvertRowsOrder.
            Assert.True(grid.InvertRowsOrder);
        }

        [Fact]
        public void AssetGrid_KeepsTheItemCountAcrossWhenTheAxisChanges()
        {
            // Three columns on a vertical axis.
            var grid = new IFWAssetGridCollectionViewVM { Axis = IFWAxis.Vertical, Columns = 3 };

            grid.Axis = IFWAxis.Horizontal;

            // After the switch to a horizontal axis, the count of three moves to Rows.
            Assert.Equal(3, grid.Rows);
        }

        [Fact]
        public void ResourcesCollection_RemovingAContractResourceLeavesTheContractAlive()
        {
            var note = new TestNoteDCVM();
            // The test holds its own reference on the note, so clearing the resources must leave
            // the note undisposed.
            note.AddReference();
            var resources = new IFWObservableCollection<SellaNex.Interfaces.IIFWResourceModel> { new TestDataResource(note) };
            var collection = new IFWResourcesCollectionDCVM { ResourcesList = resources };
            // The collection's items are the resources' runtime data, here the note itself.
            Assert.Equal(new object[] { note }, collection.Items.Cast<object>());

            resources.Clear();

            Assert.False(note.HasBeenDisposed);
        }

        [Fact]
        public void DynamicDataUri_TakesTheAssetNameFromAnAbsoluteUri()
        {
            string strParameters;
            // The absolute URI's path "/feeds/feed.json" is returned, and its query part goes to
            // strParameters.
            string strPath = IFWDynamicDataUriResolverPlugIn.GetPathWithoutParameters(new Uri("http://host/feeds/feed.json?name=Cam"), out strParameters);

            Assert.Equal("/feeds/feed.json", strPath);
            // The asset name "Cam" is taken from the query's name parameter.
            Assert.Equal("Cam", IFWExternalAssetDCVM.GetExternalAssetName(strParameters));
        }

        [Fact]
        public void PdfDocument_ChangesAPageContentAndResetsIt()
        {
            // Three empty image files. The two pages start on the first two, and the third is the
            // replacement.
            string[] arrFiles = new[] { "page1.png", "page2.png", "other.png" }.Select(name => Path.Combine(m_strFolder, name)).ToArray();
            foreach (string strFile in arrFiles)
            {
                File.WriteAllText(strFile, "");
            }
            var pages = new IFWObservableCollection<IIFWDocumentPageContract>
            {
                new IFWDocumentPageDCVM { Source = arrFiles[0] },
                new IFWDocumentPageDCVM { Source = arrFiles[1] }
            };
            var document = new IFWPdfDocumentDCVM { Pages = pages };

            // Page numbers count from 1: 2 replaces the second page's source, and 5 is past the
            // two pages and changes nothing.
            document.ChangePageContent(2, arrFiles[2]);
            document.ChangePageContent(5, arrFiles[2]);
            Assert.Equal(new[] { arrFiles[0], arrFiles[2] }, pages.Select(page => page.Source));

            // Resetting restores every page's source from before the changes.
            document.ResetPageChanges();
            Assert.Equal(new[] { arrFiles[0], arrFiles[1] }, pages.Select(page => page.Source));
        }
    }
}
