/*
 * Tests the external asset connectors (Excel workbooks, JSON files, JavaScript scripts, REST
 * objects), descriptor availability, the script promise wrapper and licence gating. xUnit makes a
 * new instance for each test, so each test gets its own temporary folder and its own services
 * locator, and Dispose deletes the folder recursively. Most tests serialize a descriptor document
 * into the folder, read it back through ReadDescriptor, build a protocol with the factory and
 * query the asset instances it returns. The script tests instead register a descriptor manager and
 * an invocation service in the locator, then drive an external asset view model by setting its
 * descriptor path and then its asset name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Assets.ExternalAssets.Protocols;
using SellaNex.Assets.ExternalAssets.Protocols.Excel;
using SellaNex.Assets.ExternalAssets.Protocols.RestV1;
using SellaNex.Assets.ExternalAssets.Protocols.RestV1.DynamicJSON;
using SellaNex.Interfaces;
using SellaNex.Licensing;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.FileWatcher;
using SellaNex.ServicesLocator.Services;
using Xunit;

namespace Program.Tests
{
    public class ExternalAssetsTests : IDisposable
    {
        /// <summary>
        /// A GUID formatted with "N" (no hyphens) makes the folder unique to this instance, so
        /// parallel or leftover runs do not share files.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "026-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This locator is shared by everything a test builds; the constructor registers the
        /// file-watchers service, and some tests add the descriptor manager and invocation service.
        /// </summary>
        private readonly IFWServicesLocator m_Locator = new IFWServicesLocator();

        public ExternalAssetsTests()
        {
            Directory.CreateDirectory(m_Folder);
            m_Locator.Add<IIFWFileWatchersService>(new IFWDefaultFileWatchersService());
        }

        public void Dispose()
        {
            // The recursive delete removes every workbook, script and descriptor the test wrote.
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// Serializes the document with Json.NET (a dictionary, an anonymous object or a converted
        /// generated descriptor) to fileName in the test folder, then has a fresh manager parse it
        /// from a file Uri. The descriptor is read from disk, not handed over in memory. The tests
        /// put each dependency file in the same folder as this file, so the relative names in the
        /// document point at them.
        /// </summary>
        private IFWExternalAssetDescriptor ReadDescriptor(string fileName, object document)
        {
            string path = Path.Combine(m_Folder, fileName);
            File.WriteAllText(path, JsonConvert.SerializeObject(document));
            var manager = new IFWExternalAssetDescriptorManager { ServicesLocator = m_Locator };
            return (IFWExternalAssetDescriptor)manager.ReadDescriptor(new Uri(path));
        }

        [Fact]
        public void ExcelConnector_GivesTheRowsAndColumnsOfTheWorkbook()
        {
            string workbookPath = Path.Combine(m_Folder, "stock.xlsx");
            // Row 1 holds the headers and rows 2 and 3 hold the data, (Pen, 1.5) and (Book, 12);
            // the using block disposes the workbook after it is saved.
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Products");
                sheet.Cell(1, 1).Value = "Name";
                sheet.Cell(1, 2).Value = "Price";
                sheet.Cell(2, 1).Value = "Pen";
                sheet.Cell(2, 2).Value = 1.5;
                sheet.Cell(3, 1).Value = "Book";
                sheet.Cell(3, 2).Value = 12;
                workbook.SaveAs(workbookPath);
            }

            // The descriptor is the one the program generates for a workbook, written as a document.
            var generated = new IFWExternalAssetExcelProtocol(m_Locator, null).GenerateDescriptor(workbookPath);
            // The generated descriptor is converted, written and parsed again, so the protocol is
            // built from what the manager reads back.
            var descriptor = ReadDescriptor("stock.ifd", IFWJsonWriter.Convert(generated));
            var protocol = IFWExternalAssetFactory.CreateProtocolFromDescriptor(m_Locator, descriptor);

            var products = (IFWExternalAssetExcelSheetWrapper)protocol.GetExternalAssetInstance(descriptor.GetExternalAssetByName("Products"));

            // The header keys are sorted before they are compared, so the order of ColumnHeaders
            // does not matter.
            Assert.Equal(new[] { "Name", "Price" }, products.ColumnHeaders.Keys.OrderBy(k => k));
            // Count is 2 because the header row is not a data row.
            Assert.Equal(2, products.Count);
            // Reading 2 rows from StartIndex gives rows[0] = the Pen row and rows[1] = the Book
            // row, so the expected name is Book and the expected price is 1.5.
            var rows = products.GetData(products.StartIndex, 2);
            object name, price;
            ((SellaNex.Assets.DomainComponents.IFWAbstractDynamicDCVM)rows[1]).GetDynamicPropertyValue("Name", out name);
            ((SellaNex.Assets.DomainComponents.IFWAbstractDynamicDCVM)rows[0]).GetDynamicPropertyValue("Price", out price);
            Assert.Equal("Book", Convert.ToString(name));
            Assert.Equal(1.5, Convert.ToDouble(price));
            // An unknown sheet name must give null, not an exception.
            Assert.Null(protocol.GetPropertyValue("NoSuchSheet"));
        }

        [Fact]
        public void JsonFileConnector_GivesTheItemsOfTheFile()
        {
            File.WriteAllText(Path.Combine(m_Folder, "team.json"),
                "{ \"members\": [ { \"name\": \"Ada\", \"age\": 36 }, { \"name\": \"Alan\", \"age\": 41 } ] }");
            // The descriptor uses protocol file_json with team.json as its dependency and one
            // interface asset, Team. Its schema types members as an array whose items refer to the
            // Member schema through $ref.
            var descriptor = ReadDescriptor("team.ifd", new Dictionary<string, object>
            {
                { "name", "team" }, { "version", "1.0" }, { "protocol", "file_json" },
                { "if.dependencies", new[] { "team.json" } },
                { "resources", new Dictionary<string, object> { { "Team", new Dictionary<string, object> { { "isInterfaceAsset", true } } } } },
                { "schemas", new Dictionary<string, object>
                    {
                        { "Member", new { id = "Member", type = "object", properties = new { name = new { type = "string" }, age = new { type = "integer" } } } },
                        { "Team", new { id = "Team", type = "object", properties = new Dictionary<string, object> { { "members", new { type = "array", items = new Dictionary<string, object> { { "$ref", "Member" } } } } } } }
                    } }
            });
            var protocol = IFWExternalAssetFactory.CreateProtocolFromDescriptor(m_Locator, descriptor);

            var team = (SellaNex.Assets.DomainComponents.IFWAbstractDynamicDCVM)protocol.GetPropertyValue("Team");
            object members;
            Assert.True(team.GetDynamicPropertyValue("members", out members));
            // The members array comes back as a data source, not as a plain list.
            var list = (IIFWDataSourceContract)members;

            Assert.Equal(2, list.Count);
            object name;
            ((SellaNex.Assets.DomainComponents.IFWAbstractDynamicDCVM)list.GetItemAt(list.StartIndex + 1)).GetDynamicPropertyValue("name", out name);
            Assert.Equal("Alan", Convert.ToString(name));
        }

        [Fact]
        public void JavaScriptConnector_GivesThePropertyMethodAndEventOfTheScriptObject()
        {
            // Counter starts with count 2. on('reached', f) stores f. add(n) adds n to count,
            // calls every stored listener with the new count and returns it.
            File.WriteAllText(Path.Combine(m_Folder, "counter.js"),
                "function Counter() { this.count = 2; this.listeners = []; }" +
                "Counter.prototype.on = function (name, listener) { if (name === 'reached') this.listeners.push(listener); };" +
                "Counter.prototype.add = function (n) { this.count += n; for (var i = 0; i < this.listeners.length; i++) this.listeners[i](this.count); return this.count; };");
            string path = Path.Combine(m_Folder, "counter.ifd");
            // The descriptor declares the method add(n: integer) -> integer, the event reached
            // with one integer property named value, and a schema exposing count.
            File.WriteAllText(path, JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "name", "counter" }, { "version", "1.0" }, { "protocol", "js" },
                { "if.dependencies", new[] { "counter.js" } },
                { "resources", new Dictionary<string, object> { { "Counter", new Dictionary<string, object>
                    {
                        { "isInterfaceAsset", true },
                        { "methods", new { add = new { parameters = new { n = new { type = "integer" } }, response = new { type = "integer" } } } },
                        { "events", new { reached = new { properties = new { value = new { type = "integer" } } } } }
                    } } } },
                { "schemas", new Dictionary<string, object> { { "Counter", new { id = "Counter", type = "object", properties = new { count = new { type = "integer" } } } } } }
            }));
            // The descriptor manager and the invocation service are registered before the view
            // model is created and pointed at the descriptor.
            m_Locator.Add<IIFWExternalAssetDescriptorManager>(new IFWExternalAssetDescriptorManager { ServicesLocator = m_Locator });
            m_Locator.Add<IIFWInvokationService>(new IFWDefaultInvokationService());

            // As the player's external asset view model sets it up.
            var asset = new SellaNex.Assets.ExternalAssets.DomainComponents.IFWExternalAssetDCVM { ServicesLocator = m_Locator };
            // The descriptor path is set before the asset name, in the same order as in the other
            // script tests.
            asset.DescriptorPath = new Uri(path);
            asset.ExternalAssetName = "Counter";
            var reached = new List<object>();
            // The handler records the value parameter of each reached event raised through the
            // view model.
            asset.AddTreeEventHandler("reached", (SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)((sender, args) =>
                reached.Add(((SellaNex.Dynamic.IFWDynamicTreeEventArgs)args).DynamicParameters["value"])));

            object count;
            Assert.True(asset.GetDynamicPropertyValue("count", out count));
            Assert.Equal(2, Convert.ToInt32(count));
            // add(3) raises count from 2 to 5, calls the listener with 5 and returns 5.
            Assert.Equal(5, Convert.ToInt32(asset.InvokeDynamicMethod("add", new Dictionary<string, object> { { "n", 3 } })));
            Assert.True(asset.GetDynamicPropertyValue("count", out count));
            Assert.Equal(5, Convert.ToInt32(count));
            // Exactly one event arrives, and the script's single positional argument appears under
            // the declared property name value.
            Assert.Equal(new object[] { 5 }, reached.ToArray());
        }

        [Fact]
        public void ExportInterface_IsBuiltAgainWhenTheAssetNameChanges()
        {
            // Both constructors set size: Inbox to 1, Outbox to 2.
            File.WriteAllText(Path.Combine(m_Folder, "queues.js"),
                "function Inbox() { this.size = 1; } function Outbox() { this.size = 2; }");
            string path = Path.Combine(m_Folder, "queues.ifd");
            // The same dictionary serves both resources, so both are interface assets that share
            // their interface.
            var shared = new Dictionary<string, object> { { "isInterfaceAsset", true }, { "if.shareInterface", true } };
            File.WriteAllText(path, JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "name", "queues" }, { "version", "1.0" }, { "protocol", "js" },
                { "if.dependencies", new[] { "queues.js" } },
                { "resources", new Dictionary<string, object> { { "Inbox", shared }, { "Outbox", shared } } },
                { "schemas", new Dictionary<string, object>
                    {
                        { "Inbox", new { id = "Inbox", type = "object", properties = new { size = new { type = "integer" } } } },
                        { "Outbox", new { id = "Outbox", type = "object", properties = new { size = new { type = "integer" } } } }
                    } }
            }));
            m_Locator.Add<IIFWExternalAssetDescriptorManager>(new IFWExternalAssetDescriptorManager { ServicesLocator = m_Locator });
            m_Locator.Add<IIFWInvokationService>(new IFWDefaultInvokationService());

            var asset = new SellaNex.Assets.ExternalAssets.DomainComponents.IFWExternalAssetDCVM { ServicesLocator = m_Locator };
            asset.DescriptorPath = new Uri(path);
            asset.ExternalAssetName = "Inbox";
            // These counts are taken while the asset is Inbox; after the switch to Outbox they
            // must be the same, neither doubled nor lost.
            int exportProperties = asset.DynamicProperties.Count(p => p.Name.StartsWith("Export"));
            int exportEvents = asset.DynamicEvents.Count(e => e.Name.StartsWith("ExportSelection"));
            asset.ExternalAssetName = "Outbox";

            // A nonzero count makes the equality checks below meaningful.
            Assert.NotEqual(0, exportProperties);
            Assert.Equal(exportProperties, asset.DynamicProperties.Count(p => p.Name.StartsWith("Export")));
            Assert.Equal(exportEvents, asset.DynamicEvents.Count(e => e.Name.StartsWith("ExportSelection")));
            object size;
            Assert.True(asset.GetDynamicPropertyValue("size", out size));
            // size is now 2, which shows the view model reads from Outbox after the rename.
            Assert.Equal(2, Convert.ToInt32(size));
        }

        [Fact]
        public void RelativeSystemDependency_ThatIsMissing_MakesTheDescriptorUnavailable()
        {
            File.WriteAllText(Path.Combine(m_Folder, "data.json"), "{ }");

            // The system dependency names a file that does not exist in the folder, and it carries
            // its own error message.
            var descriptor = ReadDescriptor("data.ifd", new Dictionary<string, object>
            {
                { "name", "data" }, { "version", "1.0" }, { "protocol", "file_json" },
                { "if.dependencies", new[] { "data.json" } },
                { "if.systemDependencies", new[] { new Dictionary<string, object> { { "path", "missing-runtime.dll" }, { "errorMessage", "Install the runtime" } } } }
            });

            Assert.False(descriptor.AvailabilityInfo.IsAvailable);
            // HasFlag is used, not equality, so other error bits may be set together with this
            // one.
            Assert.True(descriptor.AvailabilityInfo.Error.HasFlag(IFWAvailabilityErrorCode.Error_XX_systemDependencyNotFound));
            // The dependency's errorMessage is passed through as the availability message.
            Assert.Equal("Install the runtime", descriptor.AvailabilityInfo.ErrorMessage);
        }

        [Fact]
        public void ExternalAssetName_IsFoundBesideATokenWithoutValue()
        {
            // The first token, preview, has no "=" value; the name must still be taken from the
            // following name=Cam token.
            Assert.Equal("Cam", SellaNex.Assets.ExternalAssets.DomainComponents.IFWExternalAssetDCVM.GetExternalAssetName("preview&name=Cam"));
        }

        [Fact]
        public void JavaScriptConnector_RaisesAnEventSentWithMoreArgumentsThanDeclared()
        {
            // ring calls each listener with two arguments, (3, 'loud'), while the descriptor
            // declares only the property times for rung.
            File.WriteAllText(Path.Combine(m_Folder, "bell.js"),
                "function Bell() { this.listeners = []; }" +
                "Bell.prototype.on = function (name, listener) { if (name === 'rung') this.listeners.push(listener); };" +
                "Bell.prototype.ring = function () { for (var i = 0; i < this.listeners.length; i++) this.listeners[i](3, 'loud'); return 3; };");
            string path = Path.Combine(m_Folder, "bell.ifd");
            File.WriteAllText(path, JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "name", "bell" }, { "version", "1.0" }, { "protocol", "js" },
                { "if.dependencies", new[] { "bell.js" } },
                { "resources", new Dictionary<string, object> { { "Bell", new Dictionary<string, object>
                    {
                        { "isInterfaceAsset", true },
                        { "methods", new { ring = new { response = new { type = "integer" } } } },
                        { "events", new { rung = new { properties = new { times = new { type = "integer" } } } } }
                    } } } },
                { "schemas", new Dictionary<string, object> { { "Bell", new { id = "Bell", type = "object" } } } }
            }));
            m_Locator.Add<IIFWExternalAssetDescriptorManager>(new IFWExternalAssetDescriptorManager { ServicesLocator = m_Locator });
            m_Locator.Add<IIFWInvokationService>(new IFWDefaultInvokationService());
            var asset = new SellaNex.Assets.ExternalAssets.DomainComponents.IFWExternalAssetDCVM { ServicesLocator = m_Locator };
            asset.DescriptorPath = new Uri(path);
            asset.ExternalAssetName = "Bell";
            var rung = new List<object>();
            asset.AddTreeEventHandler("rung", (SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)((sender, args) =>
                rung.Add(((SellaNex.Dynamic.IFWDynamicTreeEventArgs)args).DynamicParameters["times"])));

            asset.InvokeDynamicMethod("ring", new Dictionary<string, object>());

            // A single event is recorded, with times = 3: the first argument maps to the declared
            // property and the extra one does not stop the event.
            Assert.Equal(new object[] { 3 }, rung.ToArray());
        }

        [Fact]
        public void ExcelConnector_ShowsTheMinutesOfADateAndTimeCell()
        {
            string workbookPath = Path.Combine(m_Folder, "meetings.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Meetings");
                sheet.Cell(1, 1).Value = "When";
                // The cell holds 4 March 2020 10:25. In this format the mm after hh means minutes,
                // and the mm between the day and the year means month.
                sheet.Cell(2, 1).Value = new DateTime(2020, 3, 4, 10, 25, 0);
                sheet.Cell(2, 1).Style.NumberFormat.Format = "dd/mm/yyyy hh:mm";
                workbook.SaveAs(workbookPath);
            }
            var generated = new IFWExternalAssetExcelProtocol(m_Locator, null).GenerateDescriptor(workbookPath);
            var descriptor = ReadDescriptor("meetings.ifd", IFWJsonWriter.Convert(generated));
            var protocol = IFWExternalAssetFactory.CreateProtocolFromDescriptor(m_Locator, descriptor);
            var meetings = (IFWExternalAssetExcelSheetWrapper)protocol.GetExternalAssetInstance(descriptor.GetExternalAssetByName("Meetings"));

            object when;
            ((SellaNex.Assets.DomainComponents.IFWAbstractDynamicDCVM)meetings.GetItemAt(meetings.StartIndex)).GetDynamicPropertyValue("When", out when);

            // Day 04, month 03, minutes 25. Reading the second mm as a month would give 10:03.
            Assert.Equal("04/03/2020 10:25", Convert.ToString(when));
        }

        [Fact]
        public void ExcelFile_KeepsAWorkbookWhoseExtensionIsUpperCase()
        {
            // The file name and its extension are in upper case.
            string workbookPath = Path.Combine(m_Folder, "STOCK.XLSX");
            using (var workbook = new XLWorkbook())
            {
                workbook.AddWorksheet("Products").Cell(1, 1).Value = "Name";
                workbook.SaveAs(workbookPath);
            }

            // The folder is watched already, as the descriptor manager watches it.
            m_Locator.Resolve<IIFWFileWatchersService>().GetFileWatcher(m_Folder);

            // Creating and disposing an ExcelFile while the folder is watched must leave the
            // workbook on disk.
            new ExcelFile(m_Locator, workbookPath).Dispose();

            Assert.True(File.Exists(workbookPath));
        }

        [Fact]
        public void DataValue_ReadsADecimalNumberUnderACultureWithADecimalComma()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // fr-FR uses a comma as its decimal separator, so parsing "1.5" with the current
            // culture would not give 1.5.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            try
            {
                Assert.Equal(1.5, Convert.ToDouble(new SellaNex.Assets.ExternalAssets.Protocols.Format.IFWExternalAssetDataValueWrapper("1.5", null)));
            }
            finally
            {
                // Restoring the culture in finally keeps later tests on this thread unaffected,
                // even if the assertion fails.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RestObject_ReleasesTheObjectItReplaces_AndKeepsTheNewOne()
        {
            var protocol = new IFWExternalAssetRestProtocol(m_Locator, null);
            // The wrapped JSON has an address property that is itself an object, so reading it
            // gives a referencable wrapper.
            var person = new IFWExternalAssetRestObjectWrapper(null, new DynamicJsonObject(JObject.Parse("{ \"address\": { \"city\": \"Paris\" } }")), protocol, m_Locator);
            object oldAddress, newAddress;
            person.GetDynamicPropertyValue("address", out oldAddress);

            person.SetDynamicPropertyValue("address", new DynamicJsonObject(JObject.Parse("{ \"city\": \"Rome\" }")));
            person.GetDynamicPropertyValue("address", out newAddress);

            // Replacing the value releases the old wrapper down to 0 references, while the new one
            // is held exactly once.
            Assert.Equal(0, ((IIFWReferencable)oldAddress).ReferencesCount);
            Assert.Equal(1, ((IIFWReferencable)newAddress).ReferencesCount);
        }

        [Fact]
        public void JsonFileObject_ReleasesTheObjectItReplaces()
        {
            File.WriteAllText(Path.Combine(m_Folder, "team.json"), "{ \"lead\": { \"name\": \"Ada\" } }");
            var descriptor = ReadDescriptor("team.ifd", new Dictionary<string, object>
            {
                { "name", "team" }, { "version", "1.0" }, { "protocol", "file_json" },
                { "if.dependencies", new[] { "team.json" } },
                { "resources", new Dictionary<string, object> { { "Team", new Dictionary<string, object> { { "isInterfaceAsset", true } } } } }
            });
            // The Team asset is read from team.json; its lead property is a nested object like the
            // REST case above.
            var team = (SellaNex.Assets.DomainComponents.IFWAbstractDynamicDCVM)IFWExternalAssetFactory.CreateProtocolFromDescriptor(m_Locator, descriptor).GetPropertyValue("Team");
            object oldLead;
            team.GetDynamicPropertyValue("lead", out oldLead);

            team.SetDynamicPropertyValue("lead", new DynamicJsonObject(JObject.Parse("{ \"name\": \"Alan\" }")));

            // Setting lead to a new object must release the wrapper that was read before.
            Assert.Equal(0, ((IIFWReferencable)oldLead).ReferencesCount);
        }

        [Fact]
        public void DllWrapperOfANullItem_IsDisposedWithoutError()
        {
            // There is no assertion; the test passes as long as Dispose does not throw when the
            // wrapped item and the other arguments are null.
            new IFWExternalAssetDllWrapper(null, null, null, m_Locator).Dispose();
        }

        [Fact]
        public void GenerateDescriptor_ReportsFailure_WhenTheDescriptorCannotBeWritten()
        {
            string workbookPath = Path.Combine(m_Folder, "stock.xlsx");
            using (var workbook = new XLWorkbook())
            {
                workbook.AddWorksheet("Products").Cell(1, 1).Value = "Name";
                workbook.SaveAs(workbookPath);
            }
            var manager = new IFWExternalAssetDescriptorManager { ServicesLocator = m_Locator };

            // The folder "missing" is never created, so the descriptor cannot be written and
            // GenerateDescriptor must return false rather than throw.
            Assert.False(manager.GenerateDescriptor(workbookPath, Path.Combine(m_Folder, "missing", "stock.ifd")));
        }

        [Fact]
        public void JavascriptPromise_WaitGivesUpWhenItsTimeoutEnds()
        {
            var wrapperInterface = new SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded.IFWJavaScripWrapperInterface(null, null);
            // The promise is tied to the wrapper interface by an id from newInvokeId; settling
            // that id through the interface settles the promise.
            var promise = new SellaNex.Assets.ExternalAssets.Protocols.JavaScript.IFWJavascriptPromiseWrapper(wrapperInterface, wrapperInterface.newInvokeId());
            // The context is cleared, so the promise never settles.
            wrapperInterface.Dispose();

            // Wait runs on a pool thread, so a wait that never returns is caught by the bounded
            // outer wait instead of hanging the test run.
            var wait = System.Threading.Tasks.Task.Run(() =>
            {
                IFWExternalAsyncResult result;
                return promise.Wait(50, out result);
            });

            // The outer 5000 ms is a wide margin over the 50 ms timeout; the inner result must be
            // false because nothing settled.
            Assert.True(wait.Wait(5000));
            Assert.False(wait.Result);
        }

        [Fact]
        public void JavascriptPromise_ThenCalledFromAHandlerRuns()
        {
            var wrapperInterface = new SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded.IFWJavaScripWrapperInterface(null, null);
            string id = wrapperInterface.newInvokeId();
            var promise = new SellaNex.Assets.ExternalAssets.Protocols.JavaScript.IFWJavascriptPromiseWrapper(wrapperInterface, id);
            object chained = null;
            // The first handler registers a second Then on the same promise while it runs; that
            // nested handler must still run and receive 42.
            promise.Then(first => promise.Then(second => chained = second.Value));

            // Settling the id with 42 runs the first handler, which chains the second.
            wrapperInterface.notifyPromiseTerminated(id, 42);

            Assert.Equal(42, chained);
        }

        [Fact]
        public void UnsignedDescriptor_IsRefusedBelowTheEnterpriseEdition()
        {
            // No licence is installed: the edition level is below ENTERPRISE and the signature of
            // the descriptor cannot be accepted.
            IFWLicenseService.Initialize(m_Locator);
            // data.json is a valid empty object, and the descriptor has no signature or system
            // dependency, so the licence check is the only thing under test.
            File.WriteAllText(Path.Combine(m_Folder, "data.json"), "{ }");

            var descriptor = ReadDescriptor("data.ifd", new Dictionary<string, object>
            {
                { "name", "data" }, { "version", "1.0" }, { "protocol", "file_json" },
                { "if.dependencies", new[] { "data.json" } }
            });

            // This checks the precondition that the installed edition really is below ENTERPRISE.
            Assert.NotEqual("ENTERPRISE", IFWLicenseService.Instance.EditionLevel);
            Assert.False(descriptor.AvailabilityInfo.IsAvailable);
            Assert.NotEqual(IFWAvailabilityErrorCode.None, descriptor.AvailabilityInfo.Error);
            // The availability info names the edition the descriptor requires.
            Assert.Equal("ENTERPRISE", descriptor.AvailabilityInfo.EditionLevel);
        }
    }
}
