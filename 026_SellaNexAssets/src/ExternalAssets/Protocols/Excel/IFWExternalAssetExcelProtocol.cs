/*
 * Exposes an Excel workbook as an external asset, with worksheets served as wrapped objects and a
 * descriptor that can be generated from the file. When given a descriptor, the constructor finds
 * the .xlsx among its dependencies, loads it through IFWExternalAssetExcelCache and subscribes to
 * its change event. GetPropertyValue resolves a worksheet by name, wraps it through
 * CreateObjectWrapper and memoizes the wrapper in m_refResources. GenerateDescriptor opens a
 * workbook directly and emits a resource and schema pair for each sheet and for its rows. Row
 * schemas take their columns from ReadColumns (the first used row) and their types from
 * GetColumnType (the row below it). A change to the cached file drops the memoized wrappers and
 * notifies the descriptor manager and, outside design mode, the protocol's listeners.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;

using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Protocols.RestV1;
using SellaNex.Helpers;
using SellaNex.Exceptions;
using SellaNex.Assets.DomainComponents;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Error;
using SellaNex.ServicesLocator.Interfaces.Logger;

using Google.Apis.Discovery;
using Google.Apis.Discovery.Schema;
using Newtonsoft.Json.Schema;

using ClosedXML.Excel;

namespace SellaNex.Assets.ExternalAssets.Protocols.Excel
{
    public class IFWExternalAssetExcelProtocol : IFWAbstractExternalAssetProtocol
    {
        #region Variables

        // --- properties ---
        /// <summary>
        /// Gets the workbook.
        /// </summary>
        private ExcelFile m_refExcelFile;
        /// <summary>
        /// Set only by LoadExcelFile, after the cache read succeeds, so it stays null when no
        /// descriptor was given or the load failed. WorkbookUri builds a new Uri from it on every
        /// access.
        /// </summary>
        private String m_refWorkbookPath;

        #endregion Variables

        /// <summary>
        /// Always reads 0. The setter stores nothing and only logs a warning when a positive delay
        /// is assigned.
        /// </summary>
        public override int RequestDelay
        {
            get { return 0; }
            protected set
            {
                if (value > 0)
                {
                    IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "RequestDelay is ignored for Interface Asset with Excel protocol.",
                            IFWLogPriority.Low);
                }
            }
        }

        public Uri WorkbookUri { get { return new Uri(m_refWorkbookPath); } }
        public String WorkbookPath { get { return m_refWorkbookPath; } }

        #region Constructors

        /// <summary>
        /// Instantiates a new instance of an IFWExternalAssetExcelProtocol.
        /// </summary>
        /// <param name="servicesLocator">The current service locator.</param>
        /// <param name="descriptor">The associated descriptor.</param>
        public IFWExternalAssetExcelProtocol(IIFWServicesLocator servicesLocator, IFWExternalAssetDescriptor descriptor)
                : base(servicesLocator, descriptor)
        {
            // Without a descriptor nothing is loaded, so m_refExcelFile stays null and
            // GetPropertyValue returns null for every name.
            if (descriptor != null)
            {
                LoadExcelFile();
            }
        }

        #endregion Constructors

        #region Methods

        public override void Dispose()
        {
            // The base class is disposed before the event is detached.
            base.Dispose();

            if (m_refExcelFile != null)
            {
                // Detaching stops the cached ExcelFile, which can outlive this protocol, from
                // calling OnExcelFileChanged on a disposed instance.
                m_refExcelFile.ExcelFileChanged -= OnExcelFileChanged;
                m_refExcelFile = null;
            }
        }

        /// <summary>
        /// Gets the Excel file among the dependencies of a descriptor.
        /// </summary>
        /// <param name="descriptor">The associated descriptor.</param>
        /// <returns>The URI of the Excel file.</returns>
        public static Uri GetExcelFile(IFWExternalAssetDescriptor descriptor)
        {
            // Returns the first dependency whose local path ends with ".xlsx". The match is
            // case-sensitive, so "Book.XLSX" is not found.
            foreach (Uri uriPath in descriptor.Dependencies)
            {
                string path = uriPath.LocalPath;
                if (path.EndsWith(".xlsx")) return uriPath;
            }

            // Reached when no dependency matches, including when the list is empty. LoadExcelFile
            // lets this plain Exception propagate.
            throw new Exception("No Excel file found in dependencies of the descriptor '" + descriptor.Name + "'.");
        }

        public override void Reset()
        {
            // Only sheet wrappers have their filters cleared. Any other resource stored under a
            // name is skipped.
            foreach (KeyValuePair<string, object> pair in m_refResources)
            {
                IFWExternalAssetExcelSheetWrapper wrapper = pair.Value as IFWExternalAssetExcelSheetWrapper;
                if (wrapper != null)
                {
                    wrapper.ClearFilters(true);
                }
            }
        }

        public override object GetPropertyValue(string strPropertyName)
        {
            // Nothing can be resolved until LoadExcelFile has succeeded.
            if (m_refExcelFile == null || m_refExcelFile.Workbook == null)
            {
                return null;
            }
            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Getting Property " + strPropertyName, IFWLogPriority.Low);

            // A cache hit returns the same wrapper instance, so every caller asking for a sheet
            // name shares one wrapper until ClearResources runs.
            if (m_refResources != null
                    && m_refResources.ContainsKey(strPropertyName))
            {
                return m_refResources[strPropertyName];
            }
            IXLWorksheet sheet = null;
            try
            {
                // Resolving an unknown sheet name throws. Any exception here is logged and turned
                // into a null result.
                sheet = m_refExcelFile.Workbook.Worksheet(strPropertyName);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Property " + strPropertyName + " does not exist !", ex, IFWLogPriority.Low);
                return null;
            }

            // create the instance wrapper
            if (Descriptor != null)
            {
                // The type descriptor is looked up under the sheet name itself, which matches the
                // resource names GenerateDescriptor uses.
                IFWTypeDescriptor typeDescriptor = Descriptor.GetDescriptorTypeByName(strPropertyName);
                // If the created wrapper is not a sheet wrapper, or there is no Descriptor,
                // nothing is cached and null is returned.
                IFWExternalAssetExcelSheetWrapper objectWrapper = CreateObjectWrapper(typeDescriptor, sheet) as IFWExternalAssetExcelSheetWrapper;
                if (objectWrapper != null)
                {
                    // A reference is added before the wrapper is stored and returned.
                    objectWrapper.AddReference();
                    m_refResources[strPropertyName] = objectWrapper;
                    return objectWrapper;
                }
            }

            return null;
        }

        public override IFWAbstractDynamicDCVM GetExternalAssetInstance(IFWExternalAssetSummary summary)
        {
            // The summary name is treated as a sheet name, so this returns a sheet wrapper or
            // null.
            return GetPropertyValue(summary.Name) as IFWAbstractDynamicDCVM;
        }

        public override IIFWExternalAssetDescriptor GenerateDescriptor(string contextPath)
        {
            // if file is not rooted, resolve with current executable path
            if (!Path.IsPathRooted(contextPath))
            {
                // A relative path needs the runtime service's local path as its base. For example,
                // "data\Sales.xlsx" under "C:\App" becomes "C:\App\data\Sales.xlsx".
                if (!ServicesLocator.HasService<IIFWRuntimeService>())
                    throw new Exception("No runtime service set : unable to resolve Excel relative path!");
                string applicationPath = ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath;

                if (applicationPath == null)
                    throw new Exception("No Local Path set : unable to resolve DLL relative path !");

                contextPath = applicationPath + "\\" + contextPath;
            }

            FileInfo fileInfo = new FileInfo(contextPath);
            if (!fileInfo.Exists)
            {
                throw new Exception("Excel file " + contextPath + " does not exist !");
            }

            IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Loading Excel file " + contextPath);
            // The workbook is opened directly from disk, not through IFWExternalAssetExcelCache,
            // and only its sheets are read.
            XLWorkbook excelWorkbook = new XLWorkbook(contextPath);
            if (m_refExcelFile != null)
            {
                // This detaches the handler from the currently loaded file, but m_refExcelFile
                // still refers to that file afterwards.
                m_refExcelFile.ExcelFileChanged -= OnExcelFileChanged;
            }

            IFWGeneratedExternalAssetDescriptor jsonDescriptor = new IFWGeneratedExternalAssetDescriptor();
            // Name and Id are both the file name without its extension. For example,
            // "C:\App\Sales.xlsx" gives "Sales".
            jsonDescriptor.Name = System.IO.Path.GetFileNameWithoutExtension(contextPath);
            jsonDescriptor.Id = jsonDescriptor.Name;
            string directory = Path.GetDirectoryName(contextPath);
            string iconPath = Path.Combine(directory, "excel_icon.png");

            // The icon is written next to the workbook only when no file with that name is there
            // yet. Any failure is logged and the descriptor is still produced.
            if (!System.IO.File.Exists(iconPath))
            {
                try
                {
                    // extract resource icon
                    var assembly = System.Reflection.Assembly.GetAssembly(GetType());
                    // Copies the embedded icon resource byte for byte into iconPath.
                    using (Stream resource = assembly.GetManifestResourceStream("SellaNex.Assets.ExternalAssets.Protocols.Excel.excel_icon.png"))
                    {
                        byte[] bytes = new byte[resource.Length];
                        resource.Read(bytes, 0, (int)resource.Length);
                        using (var stream = new FileStream(iconPath, FileMode.Create))
                        {
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to extract excel icon for interface asset.", ex);
                }
            }

            jsonDescriptor.Protocol = "excel";
            jsonDescriptor.Version = "1.0";
            jsonDescriptor.BasePath = "";
            jsonDescriptor.Dependencies = new List<Uri>();
            // The only dependency is the workbook's file name as a relative URI. For example,
            // "C:\App\Sales.xlsx" gives "Sales.xlsx", and GetExcelFile later selects it by its
            // ".xlsx" ending.
            jsonDescriptor.Dependencies.Add(new Uri(Path.GetFileName(contextPath), UriKind.Relative));
            jsonDescriptor.Resources = new Dictionary<string, IResource>();
            jsonDescriptor.Schemas = new Dictionary<string, ISchema>();

            // generate resources and schemas for each worksheet
            foreach (IXLWorksheet worksheet in excelWorkbook.Worksheets)
            {
                // A sheet with no used row gets neither a resource nor a schema.
                if (worksheet.FirstRowUsed() != null) //filter sheets with no column headers
                {
                    jsonDescriptor.Resources[worksheet.Name] = GenerateSheetResource(worksheet);
                    jsonDescriptor.Schemas[worksheet.Name] = GenerateSheetSchema(worksheet);

                    // Each kept sheet yields two entries. For example, sheet "Orders" gives
                    // "Orders" and "Orders.Row", in both Resources and Schemas.
                    jsonDescriptor.Resources[worksheet.Name + ".Row"] = GenerateRowResource(worksheet);
                    jsonDescriptor.Schemas[worksheet.Name + ".Row"] = GenerateRowSchema(worksheet);
                }
            }
            return jsonDescriptor;
        }

        /// <summary>
        /// Generates the resource of a worksheet.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <returns>The resource.</returns>
        protected IResource GenerateSheetResource(IXLWorksheet worksheet)
        {
            IFWGeneratedExternalAssetResource foreignResource = new IFWGeneratedExternalAssetResource();
            foreignResource.Name = worksheet.Name;
            // Only the sheet resource is marked as an external asset; the row resource built by
            // GenerateRowResource is not.
            foreignResource.IsExternalAsset = true;
            foreignResource.Icon = "excel_icon.png";

            return foreignResource;
        }

        /// <summary>
        /// Generates the resource of a worksheet row.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <returns>The resource.</returns>
        protected IResource GenerateRowResource(IXLWorksheet worksheet)
        {
            IFWGeneratedExternalAssetResource foreignResource = new IFWGeneratedExternalAssetResource();
            foreignResource.Name = worksheet.Name + ".Row";
            foreignResource.Icon = "excel_icon.png";

            return foreignResource;
        }

        /// <summary>
        /// Generates the schema of a worksheet.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <returns>The schema.</returns>
        protected ISchema GenerateSheetSchema(IXLWorksheet worksheet)
        {
            IFWGeneratedSchema schema = new IFWGeneratedSchema();
            schema.Id = worksheet.Name;
            schema.Name = worksheet.Name;

            JsonSchema details = new JsonSchema();
            details.Id = worksheet.Name;
            // GenerateDescriptor passes only sheets that have a used row, so from there this
            // branch is always taken. The Null type applies only to an empty sheet.
            if (worksheet.FirstRowUsed() != null) //filter sheets with no column headers
            {
                // set type of column
                details.Type = JsonSchemaType.Object;

                // add properties
                details.Properties = new Dictionary<string, JsonSchema>();

                // "Rows" is a read-only array whose single item schema has the Id "<sheet>.Row".
                // This matches the Id GenerateRowSchema gives the row schema.
                JsonSchema propertyRow = new JsonSchema();
                propertyRow.ReadOnly = true;
                propertyRow.Type = JsonSchemaType.Array;

                propertyRow.Items = new List<JsonSchema>();
                JsonSchema propertyRowItems = new JsonSchema();
                propertyRowItems.Id = worksheet.Name + ".Row";

                propertyRow.Items.Add(propertyRowItems);

                details.Properties["Rows"] = propertyRow;
            }
            else
            {
                // set type of column
                details.Type = JsonSchemaType.Null;
            }

            schema.SchemaDetails = details;

            return schema;
        }

        /// <summary>
        /// Generates the schema of a worksheet row.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <returns>The schema.</returns>
        protected ISchema GenerateRowSchema(IXLWorksheet worksheet)
        {
            IFWGeneratedSchema schema = new IFWGeneratedSchema();
            schema.Id = worksheet.Name + ".Row";
            schema.Name = worksheet.Name + ".Row";

            JsonSchema details = new JsonSchema();
            details.Id = worksheet.Name + ".Row";
            // set type of column
            details.Type = JsonSchemaType.Object;

            // Maps each header text to its worksheet column number. With no headers, the row
            // schema is an object with no properties.
            Dictionary<string, int> columnNames = ReadColumns(worksheet);
            if (columnNames != null && columnNames.Count > 0)
            {
                // add properties
                details.Properties = new Dictionary<string, JsonSchema>();

                foreach (string columnName in columnNames.Keys)
                {
                    JsonSchema schemaProperty = new JsonSchema();
                    schemaProperty.Description = columnName + " column";
                    // Property Ids join the sheet and header. For example, sheet "Orders" and
                    // column "Amount" give "Orders.Amount".
                    schemaProperty.Id = worksheet.Name + "." + columnName;

                    // GetColumnType calls ReadColumns again, so the header row is read once more
                    // for every column.
                    IFWExplicitTypeDescriptor propertyType = GetColumnType(worksheet, columnName) as IFWExplicitTypeDescriptor;

                    // set property type
                    schemaProperty.Type = IFWJsonWriter.ConvertToJsonSchemaType(propertyType.Type);

                    // set property format if necessary
                    string format = IFWJsonWriter.ComputeTypeFormat(propertyType.Type);
                    // A format is set only for types for which ComputeTypeFormat returns one.
                    if (format != null)
                    {
                        schemaProperty.Format = format;
                    }

                    details.Properties[columnName] = schemaProperty;
                }
            }

            schema.SchemaDetails = details;

            return schema;
        }

        /// <summary>
        /// Loads the Excel file.
        /// </summary>
        public void LoadExcelFile()
        {
            // Throws a plain Exception when the descriptor has no .xlsx dependency.
            string excelFilePath = GetExcelFile(Descriptor).LocalPath;

            if (new FileInfo(excelFilePath).Exists)
            {
                try
                {
                    // The file is obtained through IFWExternalAssetExcelCache rather than opened
                    // directly. The path is stored only after the read succeeds, and the handler
                    // is attached last.
                    m_refExcelFile = IFWExternalAssetExcelCache.GetCache().Read(ServicesLocator, excelFilePath);
                    m_refWorkbookPath = excelFilePath;
                    m_refExcelFile.ExcelFileChanged += OnExcelFileChanged;
                }
                catch (IOException ioExc)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error reading Excel file", ioExc);
                    // Only an IOException is wrapped into IFWExternalAssetException. Any other
                    // exception from the read propagates unchanged.
                    throw new IFWExternalAssetException("Cannot read file " + excelFilePath, ioExc);
                }
            }
            else
            {
                throw new IFWExternalAssetException("Excel file " + excelFilePath + " does not exist !");
            }
        }

        protected override IFWAbstractExternalObjectWrapper CreateObjectWrapperOverride(
                IFWTypeDescriptor wrappedObjectType, object wrappedObject)
        {
            // Worksheets become sheet wrappers and rows become row wrappers. Any other object
            // throws InvalidOperationException.
            if (wrappedObject is IXLWorksheet)
            {
                return new IFWExternalAssetExcelSheetWrapper(wrappedObjectType, wrappedObject as IXLWorksheet, this, ServicesLocator);
            }
            if (wrappedObject is IXLRow)
            {
                return new IFWExternalAssetExcelRowWrapper(wrappedObjectType, wrappedObject as IXLRow, this, ServicesLocator);
            }
            throw new InvalidOperationException("Invalide object to wrap '" + wrappedObject + "'");
        }

        private void OnExcelFileChanged(object sender, EventArgs e)
        {
            // Memoized wrappers are dropped first, so sheets requested while listeners react are
            // built afresh from the changed file.
            ClearResources();

            // Design mode is assumed off when there is no runtime service, so the protocol-changed
            // event is then raised.
            bool inDesignMode = false;
            if (ServicesLocator != null && ServicesLocator.HasService<IIFWRuntimeService>())
                inDesignMode = ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;

            if (ServicesLocator != null && ServicesLocator.HasService<IIFWExternalAssetDescriptorManager>())
            {
                IIFWExternalAssetDescriptorManager Cim2DManager = ServicesLocator.Resolve<IIFWExternalAssetDescriptorManager>();
                // The descriptor manager is notified with the workbook path in both design and run
                // mode.
                Cim2DManager.RaiseContextFileChanged(this.WorkbookPath);
            }

            //Do not show warning message
            if (inDesignMode == false)
            {
                RaiseProtocolChanged();
            }
        }

        internal Dictionary<string, int> ReadColumns(IXLWorksheet sheet)
        {
            // Keys are header texts and values are absolute worksheet column numbers. When two
            // headers share a text, the later column wins.
            Dictionary<string, int> columnHeaders = new Dictionary<string, int>();

            // get first row and set the wrapper for each cell
            IXLRow rowHeader = sheet.FirstRowUsed();
            if (rowHeader != null)
            {
                IXLCell cell = rowHeader.FirstCellUsed();
                int cellPosition = 1;
                // The loop visits every cell from the first used header cell up to, but not
                // including, the cell just right of the last used one, so gaps are visited too.
                // For example, with B1 "Id", C1 empty and D1 " Name ", the result is {"Id": 2,
                // "Name": 4}.
                IXLCell lastCell = rowHeader.LastCellUsed().CellRight();
                while (cell != lastCell)
                {
                    if (!cell.IsEmpty())
                    {
                        try
                        {
                            // Header text is trimmed, which is why the row wrapper trims property
                            // names before looking them up.
                            string colName = cell.Value.ToString().Trim();
                            columnHeaders[colName] = (cell).WorksheetColumn().ColumnNumber();
                        }
                        catch (System.Exception ex)
                        {                            
                            // cellPosition counts from 1 at the first used header cell, so D1 in
                            // the example above is position 3. The copies keep the values from the
                            // moment of failure, because the loop keeps changing cellPosition and
                            // cell after the callback is queued.
                            int currentCellPosition = cellPosition;
                            var currentHasFormula = cell.HasFormula;
                            // The failing column is skipped and the loop continues. The error is
                            // reported asynchronously on the UI thread, and only if an error
                            // service is registered.
                            this.InvokeOnUIThread(() =>
                                {
                                    ClosedXMLException cx = new ClosedXMLException(ex,
                                            sheet.Name, currentCellPosition, currentHasFormula);
                                    if (ServicesLocator != null && ServicesLocator.HasService<IIFWErrorService>())
                                    {
                                        ServicesLocator.Resolve<IIFWErrorService>().NotifyError(cx);
                                    }
                                }, DispatcherPriority.Normal);
                        } 
                    }

                    cell = cell.CellRight();
                    cellPosition++;
                }
            }
            return columnHeaders;
        }

        internal IFWTypeDescriptor GetColumnType(IXLWorksheet sheet, string columnName)
        {
            Dictionary<string, int> columnHeaders = ReadColumns(sheet);
            // The type is taken from the cell right below the header. For example, header "Amount"
            // in C1 means C2 is read, and a number there gives double.
            IXLRow rowContent = sheet.FirstRowUsed().RowBelow();
            // columnName must be one of the keys ReadColumns returns; any other name makes the
            // dictionary indexer throw.
            IXLCell cell = rowContent.Cell(columnHeaders[columnName]);

            switch (cell.DataType)
            {
                case XLDataType.Boolean:
                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(bool));
                case XLDataType.DateTime:
                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(DateTime));
                case XLDataType.Text:
                case XLDataType.TimeSpan:
                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string));
                case XLDataType.Number:
                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(double));
                // TimeSpan and any data type not listed map to string.
                default:
                    return IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string));
            }
        }

        #endregion Methods
    }
}
