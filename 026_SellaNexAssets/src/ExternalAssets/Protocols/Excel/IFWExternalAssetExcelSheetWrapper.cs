/*
 * Exposes a ClosedXML worksheet as a dynamic object and as a paged data source whose items are row
 * wrappers. The first used row is read as column headers and every later used row as data. A
 * public 1-based index becomes a 0-based view index, and ComputeRowNumber turns that into a sheet
 * row number that honors active filters and reverse order. Dynamic methods registered at
 * construction add, delete and update rows, add or clear filters and sort. After each change Count
 * is recomputed and NotifyDataChanged remaps cached row wrappers and raises count, add and remove
 * events on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using System.Dynamic;
using System.Reflection;
using System.Collections.Generic;


using System.Windows.Input;
using SellaNex.Interfaces;

using SellaNex.Dynamic;
using SellaNex.Helpers;
using SellaNex.MVVM.Contracts;
using SellaNex.SystemCore;
using SellaNex.Common;
using System.Collections.Concurrent;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using ClosedXML.Excel;

namespace SellaNex.Assets.ExternalAssets.Protocols.Excel
{
	/// <summary>
	/// An IFWExternalAssetExcelSheetWrapper class is a wrapper around a data object retrieved from [Protocol].
	/// An IFWDomainComponentDefinition attributes allow to define the TypeDescriptor name to use to retrieve the domain Object [Name]
	/// </summary>
	/// <example>
	/// 	<code>
	/// [IFWDomainComponentDefinition(Name = "YourIFWDomainComponentName", DefaultContractType = typeof(TYPE_OF_IIFWDomainComponent))]
	/// </code>
	/// </example>
	[IFWDomainComponentDefinition(Name = "IFWExternalAssetExcelSheetWrapper", DefaultContractType = typeof(IIFWContract))]
    public class IFWExternalAssetExcelSheetWrapper : IFWAbstractExternalObjectWrapper, IIFWContract, IIFWDataSourceContract
    {
        /// <summary>
        /// The wrapped object seen as a worksheet; null when the wrapped object is not an
        /// IXLWorksheet, and every data access below goes through it.
        /// </summary>
        public IXLWorksheet Sheet
        {
            get
            {
                return WrappedObject as IXLWorksheet;
            }
        }
       
        /// <summary>
        /// Maps each header text to its column number in the sheet, as used in Cell(rowNumber,
        /// ColumnHeaders[name]); stays null when the constructor finds no columns.
        /// </summary>
        public Dictionary<string, int> ColumnHeaders { get; protected set; }
        /// <summary>
        /// Sheet row number of the first data row, one below the first used (header) row; set only
        /// by ComputeRowCount and read by every index-to-row mapping.
        /// </summary>
        protected int m_nFirstDataRowIndex;
        /// <summary>
        /// Cache of row wrappers keyed by 0-based view index, not by sheet row number, so after a
        /// filter, sort or delete the same key is remapped to another sheet row by
        /// NotifyDataChanged or GetData.
        /// </summary>
        protected ConcurrentDictionary<int, IFWExternalAssetExcelRowWrapper> m_refWrappedRows = new ConcurrentDictionary<int, IFWExternalAssetExcelRowWrapper>();
        /// <summary>
        /// Type of each row
        /// </summary>
        protected IFWTypeDescriptor m_refRowTypeDescriptor;
   
        /// <summary>
        /// Active filter predicates, each tagged with its column name; a row is kept only when all
        /// of them accept it.
        /// </summary>
        private List<FilterExpression> m_refFilterExpressions = new List<FilterExpression>();
        /// <summary>
        /// Sheet row numbers of the rows that pass every filter, in sheet order; null means no
        /// filtering, so view indexes map straight onto consecutive data rows.
        /// </summary>
        protected List<int> m_refFilteredRows;
        /// <summary>
        /// Set by Sort for descending order; the sheet itself is always sorted ascending and
        /// ComputeRowNumber reads the view from the end instead.
        /// </summary>
        protected bool m_bReverseOrder;
        /// <summary>
        /// Raised while registering AddRow or UpdateRow when some column has no type in the row
        /// descriptor, so that ColumnHeaders is read again from the sheet.
        /// </summary>
        protected bool m_bIsColumnRefreshNeeded;
        /// <summary>
        /// Guards m_refFilterExpressions, m_refFilteredRows and the Count they produce;
        /// ComputeRowNumber also takes it, so a mapping never sees a half-rebuilt list.
        /// </summary>
        protected object m_refFilteredRowsLock = new object();
        /// <summary>
        /// Guards m_refPendingOldCount, which is shared between the callers of NotifyDataChanged
        /// and its delayed action.
        /// </summary>
        protected object m_refPendingNotificationLock = new object();
        /// <summary>
        /// Count before the earliest change that has not been announced yet; only the first writer
        /// sets it, so later changes before the notification runs do not overwrite the baseline.
        /// </summary>
        protected long? m_refPendingOldCount = null;


        /// <summary>
        /// Names under which the sheet actions are registered and matched in InvokeDynamicMethod;
        /// renaming one changes what callers must pass.
        /// </summary>
        public const string METHOD_ADD_ROW_NAME= "AddRow";
        public const string METHOD_DELETE_ROW_NAME = "DeleteRow";
        public const string METHOD_UPDATE_CELL_NAME = "UpdateCell";
        public const string METHOD_UPDATE_ROW_NAME = "UpdateRow";
        public const string METHOD_ADD_FILTER_NAME = "AddFilter";
        public const string METHOD_ADD_RANGE_FILTER_NAME = "AddRangeFilter";
        public const string METHOD_CLEAR_FILTERS_NAME = "ClearFilters";
        public const string METHOD_CLEAR_FILTER_NAME = "ClearFilter";
        public const string METHOD_SORT_NAME = "Sort";
        /// <summary>
        /// Parameter keys read from the dictionaries passed to the dynamic methods; RowIndex is
        /// 1-based, matching StartIndex.
        /// </summary>
        public const string PARAM_UPDATE_ROW_INDEX = "RowIndex";
        public const string PARAM_UPDATE_PROPERTY_NAME = "Property";
        public const string PARAM_UPDATE_PROPERTY_VALUE = "Value";
        public const string PARAM_FILTER_PROPERTY_FILTER = "Filter";
        public const string PARAM_FILTER_RESET_FILTER = "Reset";
        public const string PARAM_SORT_PROPERTY_ORDER_ASCENDING = "OrderAscending";
        /// <summary>
        /// Dynamic property names: Rows returns this wrapper itself, RowCount the current (possibly
        /// filtered) Count and Source the workbook path.
        /// </summary>
        public const string ROW_PROPERTY_NAME = "Rows";
        public const string ROW_COUNT_PROPERTY_NAME = "RowCount";
        public const string SOURCE_PROPERTY_NAME = "Source";


        /// <summary>
        /// Bounds used by AddRangeFilter; both are exclusive.
        /// </summary>
        public const string PARAM_FILTER_PROPERTY_MIN_VALUE = "MinValue";
        public const string PARAM_FILTER_PROPERTY_MAX_VALUE = "MaxValue";
        /// <summary>
        /// Delay handed to IFWNamedTask when scheduling the data-changed notification.
        /// </summary>
        public const int FILTER_NOTIFICATION_DELAY = 200;



        /// <summary>
        /// Filter qualifier
        /// </summary>
        public enum Filter
        {
            /// <summary>
            /// Equals and NotEquals compare numerically for int, double and DateTime values and by
            /// string comparison otherwise.
            /// </summary>
            [IFWComposerAttribute(DisplayedName = "Equals", IsBrowsable = true)]
            Equals,
            [IFWComposerAttribute(DisplayedName = "Does not equal", IsBrowsable = true)]
            NotEquals,
            /// <summary>
            /// Keeps rows whose cell is greater than the filter value: with filter value 10, a cell
            /// holding 12 passes because 10.CompareTo(12) is below zero.
            /// </summary>
            [IFWComposerAttribute(DisplayedName = "Greater than", IsBrowsable = true)]
            GreaterThan,
            /// <summary>
            /// Keeps rows whose cell is less than the filter value, the mirror of GreaterThan.
            /// </summary>
            [IFWComposerAttribute(DisplayedName = "Less than", IsBrowsable = true)]
            LessThan,
            /// <summary>
            /// Substring test on the cell text; a null filter value becomes the empty string, which
            /// every cell contains.
            /// </summary>
            [IFWComposerAttribute(DisplayedName = "Contains (case sensitive)", IsBrowsable = true)]
            Contains,
            [IFWComposerAttribute(DisplayedName = "Contains (case insensitive)", IsBrowsable = true)]
            ContainsIgnoreCase
        }
		
		/// <summary>
        /// Initilazes a new instance of the IFWExternalAssetExcelSheetWrapper class
        /// </summary>
        /// <param name="wrappedObjectType">Type of object with which the domain object type must be compatible</param>
        /// <param name="wrappedSheet">Object wrapped by the domain object (the external object)</param>
        /// <param name="protocol">The protocol instance</param>
        /// <param name="servicesLocator">The ServicesLocator instance</param>
        public IFWExternalAssetExcelSheetWrapper(IFWTypeDescriptor wrappedObjectType, IXLWorksheet wrappedSheet, IFWExternalAssetExcelProtocol protocol, IIFWServicesLocator servicesLocator)
            : base(wrappedObjectType, wrappedSheet, protocol, servicesLocator)
        {
            // Column headers come from the protocol; an empty result ends construction early,
            // leaving ColumnHeaders and the row type null, Count at 0 and no sheet actions
            // registered.
            var columns = protocol.ReadColumns(wrappedSheet);
            if (columns.Count == 0)
            {
                // Should not happen normally
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Excel sheet '" + wrappedSheet.Name + "' is empty.");
                return;
            }
            ColumnHeaders = columns;
            // Rows default to an empty dynamic type; if the wrapped type declares a collection
            // property named Rows, its item type becomes the row type so columns get typed values.
            m_refRowTypeDescriptor = new IFWDynamicObjectTypeDescriptor();
            var rowProperty = WrappedObjectType is IFWDynamicObjectTypeDescriptor ? (WrappedObjectType as IFWDynamicObjectTypeDescriptor).GetPropertyInfo(ROW_PROPERTY_NAME) : null;
            if(rowProperty!=null)
            {
                if (rowProperty.Type.CheckIsCollection())
                {
                    m_refRowTypeDescriptor = rowProperty.Type.GetCollectionItemsType();
                }
            }
            // ComputeRowCount also sets m_nFirstDataRowIndex, which every later row lookup needs,
            // so it must run before any GetData call.
            var rowCount = ComputeRowCount();
            if (rowCount == 0)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Excel sheet '" + wrappedSheet.Name + "' has no data. Check rows in your excel file.");
            }
            Count = rowCount;
            // The actions are registered only after ColumnHeaders and the row type are set,
            // because parameter lists and column enums are built from them.
            RegisterSheetActions();
        }
		
			/// <summary>
        /// Initilazes the properties of the current Type object (the domain object type) with respect to the properties defined in the wrapped type object (the type of the wrapped external object) 
        /// </summary>
        public override void InitializeWrapperFromTypeDescriptor()
        {
            // Only dynamic type descriptors carry properties to copy; any other descriptor leaves
            // the wrapper without declared properties.
            var wrappedTypeDescriptor = WrappedObjectType as IFWDynamicObjectTypeDescriptor;
            if (wrappedTypeDescriptor == null)
            {
                return;
            }
            foreach (IFWPropertyInfo pi in wrappedTypeDescriptor.Properties)
            {
                // RowCount and Source are skipped here and registered below as read-only
                // properties with their own composer metadata, so a declared version never
                // replaces them.
                if(pi.Name!=ROW_COUNT_PROPERTY_NAME && pi.Name!=SOURCE_PROPERTY_NAME)
                {
                    RegisterDynamicProperty(pi.Name, pi.Type, null, pi.HasGetMethod, pi.HasSetMethod, pi.DefaultValue);
                }
             }
            // Registered with a getter and no setter; their values come from
            // GetDynamicPropertyValue rather than from stored state.
            var rowCountProperty = RegisterDynamicProperty(ROW_COUNT_PROPERTY_NAME, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(int)), null, true, false, null);
            rowCountProperty.RegisterMetadata("Composer", new IFWComposerInfo(rowCountProperty.Name, "Number of rows", "Number of rows",string.Empty,  string.Empty, string.Empty, string.Empty, IFWComposerResourceRole.None, true, true, null));
            var sourceProperty = RegisterDynamicProperty(SOURCE_PROPERTY_NAME, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string)), null, true, false, null);
            sourceProperty.RegisterMetadata("Composer", new IFWComposerInfo(sourceProperty.Name, "File path of the source excel file", "File path", string.Empty, string.Empty, string.Empty, string.Empty, IFWComposerResourceRole.None, true, true, null));
       }

     
		/// <summary>
        /// Changes the external object wrapped by the current object
        /// </summary>
        /// <param name="newObject">New wrapped external object</param>
        internal override void ChangeWrappedObject(object newObject)
        {
            // The worksheet behind this wrapper cannot be swapped; only the row wrappers are
            // re-pointed at other rows.
            throw new NotSupportedException();
        }
		
		/// <summary>
		/// Resolves the three sheet-level properties here and passes every other name to the base
		/// class; an empty or null name yields false with a null value.
		/// </summary>
		public override bool GetDynamicPropertyValue(string strPropertyName, out object refValue)
        {
            if (string.IsNullOrEmpty(strPropertyName))
            {
                refValue = null;
                return false;
            }
            // Rows returns the wrapper itself, so consumers page through it as an
            // IIFWDataSourceContract instead of receiving a list.
            if(ROW_PROPERTY_NAME.Equals(strPropertyName))
            {
                refValue = this;
                return true;
            }
            if (ROW_COUNT_PROPERTY_NAME.Equals(strPropertyName) )
            {
                refValue = Count;
                return true;
            }
            // Source reads the workbook path from the protocol, which is assumed to be the Excel
            // protocol; with no protocol the lookup fails with false.
            if (SOURCE_PROPERTY_NAME.Equals(strPropertyName))
            {
                if (Protocol != null)
                {
                    refValue = (Protocol as IFWExternalAssetExcelProtocol).WorkbookPath;
                    return true;
                }
                refValue = null;
                return false;
            }
            return base.GetDynamicPropertyValue(strPropertyName, out refValue);
        }
		
		 /// <summary>
		 /// Dispatches by exact, case-sensitive method name to the private actions; names that
		 /// match none fall through to the base class.
		 /// </summary>
		 public override object InvokeDynamicMethod(string strMethodName, Dictionary<string, object> dicParameters)
        {
            if (METHOD_ADD_ROW_NAME.Equals(strMethodName))
            {
                return AddRow(dicParameters);
            }

            if (METHOD_DELETE_ROW_NAME.Equals(strMethodName))
            {
                return DeleteRow(dicParameters);
            }

            if (METHOD_UPDATE_ROW_NAME.Equals(strMethodName))
            {
                return UpdateRow(dicParameters);
            }

            if (METHOD_UPDATE_CELL_NAME.Equals(strMethodName))
            {
                return UpdateCell(dicParameters);
            }

            if (METHOD_ADD_FILTER_NAME.Equals(strMethodName))
            {
                return AddFilter(dicParameters);
            }

            if (METHOD_ADD_RANGE_FILTER_NAME.Equals(strMethodName))
            {
                return AddRangeFilter(dicParameters);
            }

            if (METHOD_CLEAR_FILTER_NAME.Equals(strMethodName))
            {
                ClearFilter(dicParameters);
                return null;
            }

            // ClearFilters ignores the parameters and always notifies listeners.
            if (METHOD_CLEAR_FILTERS_NAME.Equals(strMethodName))
            {
                ClearFilters(true);
                return null;
            }
            if (METHOD_SORT_NAME.Equals(strMethodName))
            {
                Sort(dicParameters);
                return null;
            }
            return base.InvokeDynamicMethod(strMethodName, dicParameters);
        }
		
		#region IIFWDataSourceContract interface Implementation

        /// <summary>
        /// Count of data in current Excel sheet
        /// </summary>
        public long Count
        {
            // Number of rows in the current view: all data rows when unfiltered, the number of
            // matching rows when filters are active.
            get;
            protected set;
        }

        /// <summary>
        /// Start index = 1 for Excel workbooks
        /// </summary>
        public long StartIndex
        {
            // Public indexes start at 1; GetData, DeleteRow and the async query subtract this to
            // get the 0-based view index.
            get { return 1; }
        }

        /// <summary>
        /// CountChanged event handler : raised count of data changed
        /// </summary>
        public event IFWTreeEventHandler<IFWCountChangedEventArgs> CountChanged
        {
            add { AddTreeEventHandler(IFWCountChangedEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWCountChangedEventArgs.Event, value); }
        }

        /// <summary>
        /// Raise CountChanged event
        /// </summary>
        protected void RaiseCountChanged()
        {
            // Announces the new count both as a tree event and as a change of the RowCount dynamic
            // property.
            RaiseEvent(new IFWCountChangedEventArgs(this, Count));
            RaiseDynamicPropertyValueChanged(ROW_COUNT_PROPERTY_NAME);
        }

        /// <summary>
        /// DataAdded event handler : raised when data are added
        /// </summary>
        public event IFWTreeEventHandler<IFWDataAddedEventArgs> DataAdded
        {
            add { AddTreeEventHandler(IFWDataAddedEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWDataAddedEventArgs.Event, value); }
        }

        /// <summary>
        /// Raise DataAdded event with start index and number of data
        /// </summary>
        /// <param name="nStartIndex">Start index of added data</param>
        /// <param name="nItemsCount">Number of added data</param>
        protected void RaiseDataAdded(long nStartIndex, long nItemsCount)
        {
            // Start index and count are passed through as given; NotifyDataChanged supplies them
            // from the old and new counts.
            RaiseEvent(new IFWDataAddedEventArgs(this, nStartIndex, nItemsCount));
        }

        /// <summary>
        /// DataRemoved event handler : raised when data are removed
        /// </summary>
        public event IFWTreeEventHandler<IFWDataRemovedEventArgs> DataRemoved
        {
            add { AddTreeEventHandler(IFWDataRemovedEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWDataRemovedEventArgs.Event, value); }
        }

        /// <summary>
        /// Raise DataRemoved event with start index and number of removed data
        /// </summary>
        /// <param name="nStartIndex">Start index of removed data</param>
        /// <param name="nItemsCount">Number of removed data</param>
        protected void RaiseDataRemoved(long nStartIndex, long nItemsCount)
        {
            // Raised by NotifyDataChanged with the first index past the new count and the number
            // of rows that disappeared.
            RaiseEvent(new IFWDataRemovedEventArgs(this, nStartIndex, nItemsCount));
        }

        /// <summary>
        /// DataReset event handler : raised when data are reset
        /// </summary>
        public event IFWTreeEventHandler<IFWDataResetEventArgs> DataReset
        {
            add { AddTreeEventHandler(IFWDataResetEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWDataResetEventArgs.Event, value); }
        }

        /// <summary>
        /// Raise DataReset event
        /// </summary>
        protected void RaiseDataReset()
        {
            // Not raised by any code in this class; sorting only remaps wrappers.
            RaiseEvent(new IFWDataResetEventArgs(this));
        }

        /// <summary>
        /// Retrieve data using start index and number of data to retrieve, synchronously
        /// </summary>
        /// <param name="nStartIndex">Start index of data to retrieve</param>
        /// <param name="nItemsCount">Number of data to retrieve</param>
        /// <returns>List of retrieved data</returns>
        public List<IIFWContract> GetData(long nStartIndex, long nItemsCount)
        {
            // Returns null, not an empty list, when there is no sheet or protocol, and also when
            // the start index is out of range.
            if(Sheet==null || Protocol == null)
            {
                return null;
            }
            // Converts the 1-based index to a 0-based view index: GetData(1, 5) on a view of 3
            // rows reads view indexes 0, 1 and 2 and stops at Count.
            nStartIndex -= StartIndex;
            if (nStartIndex >= 0 && nStartIndex < Count)
            {
                var list = new List<IIFWContract>();  
                // The end is clamped to Count, so asking for more items than remain returns only
                // the available ones.
                for (long i = nStartIndex; i < Math.Min(nStartIndex + nItemsCount, Count); i++)
                {
                    int rowIndex=ComputeRowNumber((int)i);
                    // ComputeRowNumber returns -1 for an index outside the filtered list; such
                    // entries are logged and skipped, so the list can be shorter than requested.
                    if (rowIndex <= 0)
                    {
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Row " + rowIndex + " does not exist !");
                        continue;
                    }

                    IFWExternalAssetExcelRowWrapper wrappedRow;
                    // Creation and remapping of a cached wrapper are serialized on the dictionary
                    // itself so two readers do not build two wrappers for the same index.
                    lock(m_refWrappedRows)
                    {
                        // A new wrapper is created through the protocol for the sheet row, given
                        // an extra reference held by the cache (released in Dispose) and the
                        // header map to resolve its columns.
                        wrappedRow = m_refWrappedRows.AddOrUpdate((int)i, rn =>
                        {
                            var refRow = Sheet.Row(rowIndex);
                            var domainObject = Protocol.CreateObjectWrapper(m_refRowTypeDescriptor, refRow) as IFWExternalAssetExcelRowWrapper;
                            domainObject.AddReference();
                            domainObject.SetColumnHeaders(ColumnHeaders);
                            return domainObject;
                        },
                        (rn, wrapper) =>
                        {
                            // An existing wrapper is re-pointed when its row number no longer
                            // matches, for example after a sort, filter or deletion moved a
                            // different sheet row into this view index.
                            var currentRow = wrapper.WrappedObject as IXLRow;
                            if (currentRow == null || currentRow.RowNumber() != rowIndex)
                            {
                                wrapper.ChangeWrappedObject(Sheet.Row(rowIndex));
                            }
                            return wrapper;
                        });
                    }
                    list.Add(wrappedRow);
                }
                return list;
            }

            return null;
        }

		/// <summary>
        /// Retrieve the item at the specified index synchronously
        /// </summary>
        /// <param name="nIndex">Index of the item to retrieve</param>
        /// <returns>The item at the specified index or null if no item found</returns>
        public object GetItemAt(long nIndex)
        {
             // Reuses GetData with a count of one, so the index is 1-based and an out-of-range
             // index gives null.
             var data = GetData(nIndex, 1);
             return data == null ? null : data.FirstOrDefault() ;
        }
        /// <summary>
        /// Retrieve data asynchronously
        /// </summary>
        /// <param name="nQueryId">Id of the query</param>
        /// <param name="nStartIndex">Start index</param>
        /// <param name="nItemsCount">Number of data to retrieve</param>
        /// <param name="dlgCallback">Callback called when query complete</param>
        public void GetData(long nQueryId, long nStartIndex, long nItemsCount, DataRetrievedDelegate dlgCallback)
        {
            // Only the upper bound is checked before the callback; the callback runs synchronously
            // on the caller's thread with eSuccess and whatever GetData returned.
            if (nStartIndex - StartIndex < Count)
            {
                List<IIFWContract> list = GetData(nStartIndex, nItemsCount);
                // With eSuccess the list can still be null, for instance when the start index is
                // below StartIndex.
                dlgCallback(nQueryId, GetDataResults.eSuccess, nStartIndex, list);
            }
            else
            {
                dlgCallback(nQueryId, GetDataResults.eOutOfRange, nStartIndex, null);
            }
        }
        
        /// <summary>
        /// Cancel an asynchronous query
        /// </summary>
        /// <param name="nQueryId">Id of the query</param>
        public void CancelRequest(long nQueryId)
        {

        }
        #endregion


        
       public override void Dispose()
        {
            // The pending notification is cancelled first, because its action walks
            // m_refWrappedRows, which is set to null just below.
            IFWNamedTask.CancelNamedTask("NotifyDataCountChanged" + ObjectUniqueId);
            // The cache is emptied before references are released so no lookup can hand out a
            // wrapper that is being let go.
            var wrappedRows = m_refWrappedRows.Values.ToList();
            m_refWrappedRows.Clear();
            m_refWrappedRows = null;
            foreach(var rw in wrappedRows)
            {
                rw.RemoveReference();
            }

            base.Dispose();
        }
		
		/// <summary>
        /// Add a row to the worksheet
        /// </summary>
        /// <param name="dicParameters">Column values of the new row</param>
        /// <returns>The added row number</returns>
        private object AddRow(Dictionary<string, object> dicParameters)
        {
            // AddRow, like the other actions, works on the wrapped object directly and throws when
            // it is not a worksheet.
            var sheet = WrappedObject as IXLWorksheet;
            if (sheet == null)
            {
                throw new NullReferenceException("Missing sheet !");
            }
            // The new row goes directly below the last used row: with data ending on row 11, a row
            // is inserted below it and the values are written to row 12, which is also the return
            // value.
            var numRow = sheet.LastRowUsed().RowNumber();
            sheet.LastRowUsed().InsertRowsBelow(1);
            numRow++;
            if (dicParameters != null)
            {
                foreach (var parameter in dicParameters)
                {
                    // Keys that are not column headers are logged and ignored, so a misspelled
                    // column name never stops the insert.
                    if (!ColumnHeaders.ContainsKey(parameter.Key))
                    {
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Unable to find column with name " + parameter.Key + " : ignoring...");
                        continue;
                    }

                    // Values are converted to the column's type from the row descriptor; when the
                    // column has none, the descriptor lookup yields null and the conversion
                    // receives a null type.
                    var value = IFWReflection.ConvertToType(GetTypeForProperty(parameter.Key), parameter.Value);
                    // Encrypted values are unwrapped to their plain value before being written to
                    // the cell.
                    if (value is IIFWEncryptedData)
                    {
                        value = (value as IIFWEncryptedData).GetValue();
                    }

                    sheet.Cell(numRow, ColumnHeaders[parameter.Key])
                        .SetValue(value);
                }
            }
            // The workbook is written back to its file through the shared cache after every add.
            IFWExternalAssetExcelCache.GetCache().Save((Protocol as IFWExternalAssetExcelProtocol).WorkbookPath);
            // With active filters, ApplyFilters recomputes the matching rows and Count and sends
            // the notification itself, so the plain recount below is skipped.
            if (m_refFilterExpressions.Count>0)
            {
                ApplyFilters();
                return numRow;
            }
            // The old count is kept so NotifyDataChanged can raise DataAdded for the difference.
            var count = Count;
            Count = ComputeRowCount();
            NotifyDataChanged(count);
            return numRow;
        }

        /// <summary>
        /// Delete an existing row from the worksheet
        /// </summary>
        /// <param name="dicParameters">Value is required for RowIndex parameter</param>
        /// <returns>The row number of a successfully deleted row</returns>
        private object DeleteRow(Dictionary<string, object> dicParameters)
        {
            var sheet = WrappedObject as IXLWorksheet;
            if (sheet == null)
            {
                throw new NullReferenceException("Missing sheet !");
            }
            // RowIndex is required and parsed from its text form, so any value whose ToString is
            // an integer is accepted.
            if (!dicParameters.ContainsKey(PARAM_UPDATE_ROW_INDEX))
            {
                throw new Exception("Missing required property " + PARAM_UPDATE_ROW_INDEX);
            }
            // Converts the 1-based RowIndex to a view index and maps it to a sheet row: RowIndex 1
            // with data starting on row 2 and no filter deletes sheet row 2, or the last data row
            // in descending order.
            var rowIndex = int.Parse(dicParameters[PARAM_UPDATE_ROW_INDEX].ToString()) - (int)StartIndex;
            var rowNumber = ComputeRowNumber(rowIndex);
            // An index outside the current view is logged and reported as -1 instead of throwing.
            if (rowIndex < 0 || rowIndex >= Count || rowNumber == -1)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Row " + rowIndex + " does not exist !");
                return -1;
            }
            // The sheet row is deleted in the worksheet, then the file is saved before counts and
            // notifications are updated.
            sheet.Row(rowNumber).Delete();
            IFWExternalAssetExcelCache.GetCache().Save((Protocol as IFWExternalAssetExcelProtocol).WorkbookPath);
            // Filtered views are rebuilt from scratch because the deleted row shifts the row
            // numbers of all rows below it.
            if (m_refFilterExpressions.Count > 0)
            {
                ApplyFilters();
                return rowNumber;
            }
            var count = Count;
            Count = ComputeRowCount();
            NotifyDataChanged(count);
            return rowNumber;
        }

        /// <summary>
        /// Updates an existing row of the worksheet
        /// </summary>
        /// <param name="dicParameters">Values are required for RowIndex, and changed parameters</param>
        /// <returns>True if the update successfull, otherwise false</returns>
        private bool UpdateRow(Dictionary<string, object> dicParameters)
        {
            var sheet = WrappedObject as IXLWorksheet;
            if (sheet == null)
            {
                throw new NullReferenceException("Missing sheet !");
            }
            if (!dicParameters.ContainsKey(PARAM_UPDATE_ROW_INDEX))
            {
                throw new Exception("Missing required property " + PARAM_UPDATE_ROW_INDEX);
            }
            // RowIndex stays 1-based here because GetData subtracts StartIndex itself.
            var rowIndex = int.Parse(dicParameters[PARAM_UPDATE_ROW_INDEX].ToString());
            // Going through GetData yields the cached row wrapper for that view index, already
            // pointed at the right sheet row.
            var row = GetData(rowIndex, 1);
            if (row == null || row.Count == 0)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Row " + rowIndex + " does not exist !");
                return false;
            }
            var refRow = row[0] as IFWExternalAssetExcelRowWrapper;

            // Only keys naming a column are applied; RowIndex and unknown keys are skipped
            // silently, unlike AddRow which logs them.
            foreach (var parameter in dicParameters)
            {
                // Each value is converted to the column type and written through the row wrapper's
                // dynamic property, so the row wrapper decides how the cell is stored.
                if (ColumnHeaders.ContainsKey(parameter.Key))
                {
                    var value = IFWReflection.ConvertToType(GetTypeForProperty(parameter.Key), parameter.Value);
                    if (value is IIFWEncryptedData)
                    {
                        value = (value as IIFWEncryptedData).GetValue();
                    }
                    refRow.SetDynamicPropertyValue(parameter.Key, value);
                }
            }

            return true;
        }

        /// <summary>
        /// Updates a cell on the worksheet
        /// </summary>
        /// <param name="dicParameters">Values are required for RowIndex, PropertyName and PropertyValue</param>
        /// <returns>The set value</returns>
        private object UpdateCell(Dictionary<string, object> dicParameters)
        {
            var sheet = WrappedObject as IXLWorksheet;
            if (sheet == null)
            {
                throw new NullReferenceException("Missing sheet !");
            }
            if (dicParameters == null)
            {
                throw new NullReferenceException("Missing parameters !");
            }
            if (!dicParameters.ContainsKey(PARAM_UPDATE_ROW_INDEX))
            {
                throw new Exception("Missing required property " + PARAM_UPDATE_ROW_INDEX);
            }
            // RowIndex is 1-based, parsed from text; a row outside the view logs a warning and
            // returns null.
            var rowIndex = int.Parse(dicParameters[PARAM_UPDATE_ROW_INDEX].ToString());
            var row = GetData(rowIndex, 1);
            if (row == null || row.Count == 0)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Row " + rowIndex + " does not exist !");
                return null;
            }
            var refRow = row[0] as IFWExternalAssetExcelRowWrapper;
            // The Property and Value keys must both be present because the dictionary indexer is
            // used directly; only Property may hold null.
            var propertyName = dicParameters[PARAM_UPDATE_PROPERTY_NAME] == null ? null : dicParameters[PARAM_UPDATE_PROPERTY_NAME].ToString();
            var propertyValue = dicParameters[PARAM_UPDATE_PROPERTY_VALUE];
            // Returns whatever the row wrapper's setter returns for the named column.
            return refRow.SetDynamicPropertyValue(propertyName, propertyValue);
        }

        /// <summary>
        /// Builds one predicate from a column, a qualifier and a value, appends it to the active
        /// filters and returns the new Count of matching rows.
        /// </summary>
        private object AddFilter(Dictionary<string, object> dicParameters)
        {
            var sheet = WrappedObject as IXLWorksheet;
            if (sheet == null)
            {
                throw new NullReferenceException("Missing sheet !");
            }
            if (dicParameters == null)
            {
                throw new NullReferenceException("Missing parameters !");
            }
            var propertyName = dicParameters[PARAM_UPDATE_PROPERTY_NAME] == null ? null : dicParameters[PARAM_UPDATE_PROPERTY_NAME].ToString();
            var propertyValue = dicParameters[PARAM_UPDATE_PROPERTY_VALUE];
            // The Filter parameter must hold a boxed Filter value; any other object yields null
            // and is rejected below.
            var filter = dicParameters[PARAM_FILTER_PROPERTY_FILTER] as Filter?;

            if (!ColumnHeaders.ContainsKey(propertyName))
            {
                throw new Exception("Unable to find column with name " + propertyName);
            }
            if (!filter.HasValue)
            {
                throw new Exception("Missing filter qualifier!");
            }
            // Reset is optional, but when present it must be a bool, since Value is read from the
            // nullable cast.
            var reset = false;
            if (dicParameters.ContainsKey(PARAM_FILTER_RESET_FILTER))
            {
                reset = (dicParameters[PARAM_FILTER_RESET_FILTER] as bool?).Value;
            }
            // Reset first removes the column's existing filters without notifying, so only the
            // single recount after the new filter is announced.
            if (reset)
            {
                ClearFilter(dicParameters, false);
            }

            var type = GetTypeForProperty(propertyName);
            // For Double columns a text value is parsed to double first; a failed parse is ignored
            // and left to the general conversion below.
            if (type!=null && "Double".Equals(type.Name, StringComparison.InvariantCultureIgnoreCase) && !(propertyValue is double) )
            {
                try
                {
                    propertyValue = double.Parse(propertyValue.ToString());
                }
                catch { }
            }
            // A value that cannot be converted to the column type is logged and the filter is
            // dropped, returning the unchanged Count.
            try
            {
                propertyValue = IFWReflection.ConvertToType(GetTypeForProperty(propertyName), propertyValue);
            }
            catch(Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Invalid filter value " + propertyValue+" : filter ignored", ex);
                return Count;
            }

            // The branch is chosen by the runtime type of the converted value; int, double and
            // DateTime compare numerically, anything else by string comparison.
            Func<IXLRow, bool> filterFunction=null;
            switch (filter)
            {
                case Filter.Equals:
                    if (propertyValue is int)
                    {
                        int ival;
                        // TryGetValue makes a cell that cannot be read as an int fail the filter,
                        // so blank or text cells are excluded rather than throwing.
                        filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out ival) && ((int)propertyValue).CompareTo(ival)==0;
                    }
                    else if(propertyValue is double)
                    {
                        Double dval;
                        filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out dval) && ((Double)propertyValue).CompareTo(dval)==0;
                    }
                    else if(propertyValue is DateTime)
                    {
                        DateTime tval;
                        filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out tval) && ((DateTime)propertyValue).CompareTo(tval)==0;
                    }
                    else
                    {
                        // Fallback string match compares the filter text with the cell text; a
                        // null filter value would fail when the predicate runs.
                        filterFunction = row => propertyValue.ToString().CompareTo(row.Cell(ColumnHeaders[propertyName]).Value.ToString()) == 0;
                    }
                    break;
                case Filter.NotEquals:
                    if (propertyValue is int)
                    {
                        int ival;
                        // A cell that cannot be read as an int fails the test, so NotEquals also
                        // drops such cells instead of keeping them as different.
                        filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out ival) && ((int)propertyValue).CompareTo(ival)!=0;
                    }
                    else if (propertyValue is double)
                    {
                        Double dval;
                        filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out dval) && ((Double)propertyValue).CompareTo(dval)!=0;
                    }
                    else if (propertyValue is DateTime)
                    {
                        DateTime tval;
                        filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out tval) && ((DateTime)propertyValue).CompareTo(tval)!=0;
                    }
                    else
                    {
                        filterFunction = row => propertyValue.ToString().CompareTo(row.Cell(ColumnHeaders[propertyName]).Value.ToString()) != 0;
                    }
                    break;
                case Filter.Contains:
                    // Case-sensitive substring test on the cell's text.
                    filterFunction = row => row.Cell(ColumnHeaders[propertyName]).Value.ToString().Contains(propertyValue==null ? "" : propertyValue.ToString());
                    break;
                case Filter.ContainsIgnoreCase:
                    // Both sides are lowered with the invariant culture before the substring test,
                    // so "ABC" matches a filter value of "bc".
                    filterFunction = row => row.Cell(ColumnHeaders[propertyName]).Value.ToString().ToLowerInvariant().Contains(propertyValue == null ? "" : propertyValue.ToString().ToLowerInvariant());
                    break;
                case Filter.GreaterThan:
                    if (propertyValue is int)
                    {
                        int ival;
                        // The filter value is on the left of CompareTo, so a negative result means
                        // the cell is greater than the value.
                        filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out ival) && ((int)propertyValue).CompareTo(ival) < 0;
                    }
                    else if (propertyValue is double)
                    {
                        Double dval;
                        filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out dval) && ((Double)propertyValue).CompareTo(dval) < 0;
                    }
                    else if (propertyValue is DateTime)
                    {
                        DateTime tval;
                        filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out tval) && ((DateTime)propertyValue).CompareTo(tval) < 0;
                    }
                    else
                    {
                        filterFunction = row => propertyValue.ToString().CompareTo(row.Cell(ColumnHeaders[propertyName]).Value.ToString()) < 0;
                    }
                    break;
                case Filter.LessThan:
                    if (propertyValue is int)
                    {
                        int ival;
                        // A positive CompareTo means the filter value exceeds the cell, so cells
                        // below the value pass.
                        filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out ival) && ((int)propertyValue).CompareTo(ival) > 0;
                    }
                    else if (propertyValue is double)
                    {
                        Double dval;
                        filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out dval) && ((Double)propertyValue).CompareTo(dval) > 0;
                    }
                    else if (propertyValue is DateTime)
                    {
                        DateTime tval;
                        filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out tval) && ((DateTime)propertyValue).CompareTo(tval) > 0;
                    }
                    else
                    {
                        filterFunction = row => propertyValue.ToString().CompareTo(row.Cell(ColumnHeaders[propertyName]).Value.ToString()) > 0;
                    }
                    break;
                default:
                    throw new Exception("Unsupported filter " + filter);

            }
            // The predicate closes over the column name and value, so it stays valid for later
            // reapplications after rows are added, deleted or sorted.
            m_refFilterExpressions.Add(new FilterExpression
            {
                Column=propertyName,
                Function = filterFunction
            });
            ApplyFilters();
         
            // Count here already reflects ApplyFilters, which ran just above.
            return Count;
        }

        /// <summary>
        /// Adds a predicate that keeps rows whose cell lies strictly between MinValue and MaxValue
        /// and returns the new Count.
        /// </summary>
        private object AddRangeFilter(Dictionary<string, object> dicParameters)
        {
            var sheet = WrappedObject as IXLWorksheet;
            if (sheet == null)
            {
                throw new NullReferenceException("Missing sheet !");
            }
            if (dicParameters == null)
            {
                throw new NullReferenceException("Missing parameters !");
            }
            var propertyName = dicParameters[PARAM_UPDATE_PROPERTY_NAME] == null ? null : dicParameters[PARAM_UPDATE_PROPERTY_NAME].ToString();
            var propertyMinValue = dicParameters[PARAM_FILTER_PROPERTY_MIN_VALUE];
            var propertyMaxValue = dicParameters[PARAM_FILTER_PROPERTY_MAX_VALUE];
            

            if (!ColumnHeaders.ContainsKey(propertyName))
            {
                throw new Exception("Unable to find column with name " + propertyName);
            }
            var reset = false;
            if (dicParameters.ContainsKey(PARAM_FILTER_RESET_FILTER))
            {
                reset = (dicParameters[PARAM_FILTER_RESET_FILTER] as bool?).Value;
            }
            if (reset)
            {
                ClearFilter(dicParameters, false);
            }

            // The column type decides the conversion of both bounds; both are parsed to double for
            // Double columns, failures being left to ConvertToType.
            var type = GetTypeForProperty(propertyName);
            // Force double datatype conversion
            if (type != null && "Double".Equals(type.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                if (!(propertyMinValue is double))
                {
                    try
                    {
                        propertyMinValue = double.Parse(propertyMinValue.ToString());
                    }
                    catch { }
                }
                if (!(propertyMaxValue is double))
                {
                    try
                    {
                        propertyMaxValue = double.Parse(propertyMaxValue.ToString());
                    }
                    catch { }
                }
            }

            // Unlike AddFilter, a failed conversion here is not caught and propagates to the
            // caller.
            propertyMinValue = IFWReflection.ConvertToType(type, propertyMinValue);
            propertyMaxValue = IFWReflection.ConvertToType(type, propertyMaxValue);

            Func<IXLRow, bool> filterFunction = null;
            // The branch follows the type of the converted minimum, and the maximum is cast to the
            // same type inside the predicate.
            if (propertyMinValue is int)
            {
                int ival;
                // Both bounds are exclusive: with 10 and 20, cells holding 15 pass while 10 and 20
                // are rejected.
                filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out ival) && ((int)propertyMinValue)<ival && ((int)propertyMaxValue) > ival;
            }
            else if (propertyMinValue is double)
            {
                Double dval;
                filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out dval) && ((Double)propertyMinValue) < dval && ((Double)propertyMaxValue) > dval;
            }
            else if (propertyMinValue is DateTime)
            {
                DateTime tval;
                filterFunction = row => row.Cell(ColumnHeaders[propertyName]).TryGetValue(out tval) && ((DateTime)propertyMinValue) < tval && ((DateTime)propertyMaxValue) > tval;
            }
            else
            {
                // Text range uses string comparison against both bounds, again excluding values
                // equal to either bound.
                filterFunction = row => row.Cell(ColumnHeaders[propertyName]).Value.ToString().CompareTo(propertyMinValue.ToString()) > 0 && row.Cell(ColumnHeaders[propertyName]).Value.ToString().CompareTo(propertyMaxValue.ToString()) < 0;
            }

            
            // Range filters join the same list as single-value filters, so both kinds combine as
            // an AND.
            m_refFilterExpressions.Add(new FilterExpression
            {
                Column = propertyName,
                Function = filterFunction
            });
            ApplyFilters();

            return Count;
        }

        /// <summary>
        /// Removes every filter tagged with the given column; notifyChanges is false only when
        /// AddFilter or AddRangeFilter reset a column before adding to it.
        /// </summary>
        private void ClearFilter(Dictionary<string, object> dicParameters, bool notifyChanges = true)
        {
            var sheet = WrappedObject as IXLWorksheet;
            if (sheet == null)
            {
                throw new NullReferenceException("Missing sheet !");
            }
            if (dicParameters == null)
            {
                throw new NullReferenceException("Missing parameters !");
            }
            var propertyName = dicParameters[PARAM_UPDATE_PROPERTY_NAME] == null ? null : dicParameters[PARAM_UPDATE_PROPERTY_NAME].ToString();
            if (!ColumnHeaders.ContainsKey(propertyName))
            {
                throw new Exception("Unable to find column with name " + propertyName);
            }

            // Captured before any change so the notification can compare old and new counts.
            var previousCount = Count;
            int numRemovedFilters = 0;
            // Filters are removed under the filtered-rows lock so ComputeRowNumber and
            // ApplyFilters never see a list being modified.
            lock (m_refFilteredRowsLock)
            {
                if (m_refFilterExpressions.Count > 0)
                {
                    numRemovedFilters = m_refFilterExpressions.RemoveAll(expression => expression.Column == propertyName);
                }
            }
            // When nothing matched the column, no recount happens and only the baseline count is
            // recorded for a later notification.
            if (numRemovedFilters > 0)
            {
                if (notifyChanges)
                {
                    // With no filters left, the filtered list is dropped so row mapping falls back
                    // to plain consecutive rows, and Count becomes the full data row count again.
                    if (m_refFilterExpressions.Count == 0)
                    {
                        lock (m_refFilteredRowsLock)
                        {
                            m_refFilteredRows = null;
                            Count = ComputeRowCount();
                        }
                        NotifyDataChanged(previousCount);
                    }
                    else
                    {
                        // Remaining filters on other columns are reapplied, which recounts and
                        // notifies.
                        ApplyFilters();
                    }
                }
            }
            else
            {
                // Records the current count as baseline only if no earlier change is already
                // waiting to be announced.
                lock (m_refPendingNotificationLock)
                {
                    if (!m_refPendingOldCount.HasValue)
                    {
                        m_refPendingOldCount = previousCount;
                    }
                }

            }
        }

        /// <summary>
        /// Drops every filter and returns the view to all data rows; with notifyChanges false the
        /// change is only recorded as a pending baseline.
        /// </summary>
        public void ClearFilters(bool notifyChanges = true)
        {
            var sheet = WrappedObject as IXLWorksheet;
            if (sheet == null)
            {
                throw new NullReferenceException("Missing sheet !");
            }
            var previousCount = Count;
            // When no filters are active nothing changes, but a notification is still sent if
            // requested; it raises no events because the count is the same.
            lock (m_refFilteredRowsLock)
            {
                if (m_refFilterExpressions.Count > 0)
                {
                    m_refFilterExpressions.Clear();
                    m_refFilteredRows = null;
                    Count = ComputeRowCount();
                }
            }
            // Notifying after releasing the lock keeps the delayed action, which also takes that
            // lock, from waiting on this caller.
            if (notifyChanges)
            {
                NotifyDataChanged(previousCount);
            }
            else
            {
                lock (m_refPendingNotificationLock)
                {
                    if (!m_refPendingOldCount.HasValue)
                    {
                        m_refPendingOldCount = previousCount;
                    }
                }

            }
        }

        /// <summary>
        /// Sorts the used range of the sheet by one column and re-presents the rows; descending
        /// order is produced by reading the ascending result backwards.
        /// </summary>
        private void Sort(Dictionary<string, object> dicParameters)
        {
            var sheet = WrappedObject as IXLWorksheet;
            if (sheet == null)
            {
                throw new NullReferenceException("Missing sheet !");
            }
            if (dicParameters == null)
            {
                throw new NullReferenceException("Missing parameters !");
            }
            var propertyName = dicParameters[PARAM_UPDATE_PROPERTY_NAME] == null ? null : dicParameters[PARAM_UPDATE_PROPERTY_NAME].ToString();
            // OrderAscending must be present; a missing or non-bool value counts as ascending.
            var orderAscending = dicParameters[PARAM_SORT_PROPERTY_ORDER_ASCENDING] as bool?;

            if (!ColumnHeaders.ContainsKey(propertyName))
            {
                throw new Exception("Unable to find column with name " + propertyName);
            }

            // Only an explicit false reverses the order; true or null keep ascending.
            m_bReverseOrder = orderAscending.HasValue && !orderAscending.Value;

            // The whole used range, header row included, is taken as a table so the header stays
            // on top while the data rows are reordered.
            IXLRange table = Sheet.RangeUsed().AsTable();
            // The column is given by its column number as text, sorted ascending with case ignored
            // and blanks ignored.
            table.Sort(ColumnHeaders[propertyName].ToString(), XLSortOrder.Ascending, false, true);
            if (m_refFilterExpressions.Count > 0)
            {
                ApplyFilters();
            }
            else
            {
                // The count does not change, so no events fire; the notification still re-points
                // every cached row wrapper at its new sheet row.
                NotifyDataChanged(Count);
            }
        }

        /// <summary>
        /// Looks up the column's type in the row descriptor; returns null when the row type is not
        /// dynamic or lacks that column, which callers read as untyped.
        /// </summary>
        private IFWTypeDescriptor GetTypeForProperty(string propertyName)
        {
            var tdesc = m_refRowTypeDescriptor as IFWDynamicObjectTypeDescriptor;
            if (tdesc == null)
            {
                return null;
            }
            var pi = tdesc.GetPropertyInfo(propertyName);
            if(pi==null)
            {
                return null;
            }
            return pi.Type;
        }

        /// <summary>
        /// Counts data rows from the row after the first used row through the last used row,
        /// ignoring filters.
        /// </summary>
        private int ComputeRowCount()
        {
            // Also stores the first data row as a side effect: header on row 1 and last used row
            // 11 give first data row 2 and a count of 11 - 2 + 1 = 10.
            m_nFirstDataRowIndex = Sheet.FirstRowUsed().RowNumber() + 1;
            var lastRowIndex = Sheet.LastRowUsed().RowNumber();
            // A sheet with only the header row yields 0.
            return (lastRowIndex - m_nFirstDataRowIndex) + 1;
        }

        /// <summary>
        /// Rebuilds m_refFilteredRows from every used row that passes all predicates and sets Count
        /// to their number.
        /// </summary>
        private void ApplyFilters(bool notifyChanges=true)
        {
            var previousCount = Count;
            lock (m_refFilteredRowsLock)
            {
                // With no predicates the method returns before touching Count or notifying, so
                // callers must clear the filtered list themselves in that case.
                if (m_refFilterExpressions.Count == 0)
                {
                    return;
                }
                if (m_refFilteredRows == null)
                {
                    m_refFilteredRows = new List<int>();
                }
                else
                {
                    m_refFilteredRows.Clear();
                }

                // FilterRow acts as the predicate for RowsUsed, so only rows accepted by every
                // filter are enumerated.
                var filteredRows = Sheet.RowsUsed(FilterRow);
                {
                    foreach (var row in filteredRows)
                    {
                        // Rows above the first data row, that is the header, are excluded even if
                        // they match.
                        if (row.RowNumber() >= m_nFirstDataRowIndex)
                        {
                            m_refFilteredRows.Add(row.RowNumber());
                        }
                    }
                }
                // Count becomes the number of matches: filtered rows 3, 5 and 9 give Count 3.
                Count = m_refFilteredRows.Count;
            }

            // The notification is sent outside the lock because its action takes the same lock.
            if (notifyChanges)
            {
                NotifyDataChanged(previousCount);
            }
            else
            {
                lock (m_refPendingNotificationLock)
                {
                    if (!m_refPendingOldCount.HasValue)
                    {
                        m_refPendingOldCount = previousCount;
                    }
                }

            }

        }

        /// <summary>
        /// Remembers the count before the change, then runs the update either after a delay as a
        /// named task or at once, re-pointing wrappers and announcing the difference.
        /// </summary>
        private void NotifyDataChanged(long oldCount)
        {
            // Only the first call since the last notification sets the baseline, so several quick
            // changes are compared against the count before the first of them.
            lock (m_refPendingNotificationLock)
            {
                if (!m_refPendingOldCount.HasValue)
                {
                    m_refPendingOldCount = oldCount;
                }
            }

                // The action takes and clears the baseline, so a later call starts a new baseline;
                // -1 means none was recorded and no events are raised.
                Action notifyDataCountChanged = () =>
                {
                    var previousCount =-1L;
                    lock (m_refPendingNotificationLock)
                    {
                        if (m_refPendingOldCount.HasValue)
                        {
                            previousCount = m_refPendingOldCount.Value;
                        }
                        m_refPendingOldCount = null;
                    }

                    lock (m_refFilteredRowsLock)
                    {
                        // Keys are copied to a list so the cache can be modified while iterating.
                        var keys = m_refWrappedRows.Keys.ToList();
                        foreach (var k in keys)
                        {
                            // Only view indexes still inside the new Count are remapped; wrappers
                            // beyond it are left as they are.
                            if (k < Count)
                            {
                                IFWExternalAssetExcelRowWrapper wrapper;
                                var rowNumber = ComputeRowNumber(k);
                                if (rowNumber != -1 && m_refWrappedRows.TryGetValue(k, out wrapper))
                                {
                                    // Wrappers that were disposed elsewhere are dropped from the
                                    // cache instead of being re-pointed.
                                    if (wrapper.HasBeenDisposed)
                                    {
                                        m_refWrappedRows.TryRemove(k, out wrapper);
                                        continue;
                                    }
                                    // Each cached wrapper is pointed at the sheet row that now
                                    // sits at its view index, so held references show the new
                                    // data.
                                    wrapper.ChangeWrappedObject(Sheet.Row(rowNumber));
                                }
                            }
                        }
                    }
                
                    // Events are raised on the UI thread; equal old and new counts raise nothing.
                    this.InvokeOnUIThread(() =>
                        {
                            if (previousCount != -1)
                            {
                                if (previousCount > Count)
                                {
                                    RaiseCountChanged();
                                    // The start index works out to the new Count: going from 10
                                    // rows to 7 raises DataRemoved with start 7 and count 3.
                                    RaiseDataRemoved(previousCount - (previousCount - Count), previousCount - Count);
                                }
                                else if (previousCount < Count)
                                {
                                    RaiseCountChanged();
                                    // Going from 7 rows to 10 raises DataAdded with start 7 and
                                    // count 3.
                                    RaiseDataAdded(previousCount, Count - previousCount);
                                }
                            }
                        });
                };
            // With a WPF application running the update is scheduled under a name unique to this
            // object after FILTER_NOTIFICATION_DELAY; otherwise it runs synchronously.
            if (Application.Current != null)
            {
                IFWNamedTask.AddNamedTask("NotifyDataCountChanged" + ObjectUniqueId, FILTER_NOTIFICATION_DELAY, notifyDataCountChanged);
            }
            else
            {
                notifyDataCountChanged();
            }
        }

        /// <summary>
        /// A row passes only if every predicate accepts it; with no predicates every row passes.
        /// </summary>
        private bool FilterRow(IXLRow row)
        {
            foreach (var expression in m_refFilterExpressions)
            {
                if (!expression.Function(row))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Maps a 0-based view index to a sheet row number, or -1 when a filtered view has no such
        /// index.
        /// </summary>
        private int ComputeRowNumber(int index)
        {
            lock (m_refFilteredRowsLock)
            {
                if (m_refFilteredRows != null)
                {
                    // Only filtered views reject out-of-range indexes; the unfiltered path returns
                    // a row number for any index.
                    if (index<0 || index >= m_refFilteredRows.Count)
                    {
                        return -1;
                    }
                    if (m_bReverseOrder)
                    {
                        // Reverse order reads the filtered list from its end: with rows 3, 5 and
                        // 9, index 0 maps to row 9.
                        return m_refFilteredRows[m_refFilteredRows.Count - (index + 1)];
                    }
                    return m_refFilteredRows[index];
                }
                else if (m_bReverseOrder)
                {
                    // Unfiltered reverse order counts back from the last data row: first data row
                    // 2 and Count 10 map index 0 to row 11.
                    return (int)(m_nFirstDataRowIndex+Count-index-1);
                }
                return m_nFirstDataRowIndex + index;
            }
        }

        /// <summary>
        /// Sheet actions are registered only when column headers are known, since their parameters
        /// and column choices are built from them.
        /// </summary>
        private void RegisterSheetActions()
        {
            if (ColumnHeaders != null && ColumnHeaders.Count > 0)
            {
                RegisterAddRowMethod();
                RegisterDeleteRowMethod();
                RegisterUpdateRowMethod();
                RegisterUpdateCellMethod();
                RegisterAddFilterMethod();
                RegisterAddRangeFilterMethod();
                RegisterClearFiltersMethod();
                RegisterClearFilterMethod();
                RegisterSortMethod();
            }
        }

        /// <summary>
        /// Builds an enum type named after the sheet whose members are the header names valued by
        /// their column numbers, used as the choice list for column parameters.
        /// </summary>
        private Type CreateEnumForColumns()
        {
            return IFWExternalAssetHelper.CreateEnumForList(Sheet.Name, new List<string>(ColumnHeaders.Keys),null, new List<int>(ColumnHeaders.Values));
        }

        /// <summary>
        /// Declares UpdateRow with RowIndex first, then one optional parameter per column, each
        /// typed from the row descriptor or, failing that, from the sheet via the protocol.
        /// </summary>
        private void RegisterUpdateRowMethod()
        {
            // One slot for RowIndex plus one per column.
            var parameters = new IFWParameterInfo[ColumnHeaders.Count + 1];
            parameters[0] = new IFWDynamicParameterInfo(this, PARAM_UPDATE_ROW_INDEX, "Index of the row to update", 1, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(int)), true);
            parameters[0].RegisterMetadata("Composer", new IFWComposerInfo(parameters[0].Name, parameters[0].Description, "Row number",null));
            int i = 1;
            foreach (var column in ColumnHeaders.Keys)
            {
                // Columns typed by the row descriptor use that type; the others take the column
                // type the protocol reads from the sheet.
                if (GetTypeForProperty(column) != null)
                {
                    parameters[i++] = new IFWDynamicParameterInfo(this, column, "Value of " + column + " property", null, GetTypeForProperty(column), false);
                    continue;
                }
                else
                {
                    // A column without a descriptor type marks the headers for a fresh read after
                    // the loop.
                    if (Protocol is IFWExternalAssetExcelProtocol && WrappedObject is IXLWorksheet)
                    {
                        var columnType = (Protocol as IFWExternalAssetExcelProtocol).GetColumnType(WrappedObject as IXLWorksheet, column);
                        parameters[i++] = new IFWDynamicParameterInfo(this, column, "Value of " + column + " property", null, columnType, false);
                    }
                   m_bIsColumnRefreshNeeded = true;
                }
            }

            // ColumnHeaders is replaced by a fresh read; an empty result logs a warning and leaves
            // the method unregistered.
            if (m_bIsColumnRefreshNeeded)
            {
                if (Protocol is IFWExternalAssetExcelProtocol && WrappedObject is IXLWorksheet)
                {
                    var newColumns = (Protocol as IFWExternalAssetExcelProtocol).ReadColumns(WrappedObject as IXLWorksheet);
                    if (newColumns.Count == 0)
                    {
                        // Should not happen normally
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Excel sheet '" + (WrappedObject as IXLWorksheet).Name + "' is empty.");
                        return;
                    }
                    ColumnHeaders = newColumns;
                    m_bIsColumnRefreshNeeded = false;
                }
            }
            // The method is registered under METHOD_UPDATE_ROW_NAME and shown in the composer
            // under the Excel category, Edit group.
            var method = new IFWDynamicMethodInfo(this, METHOD_UPDATE_ROW_NAME, "Update a row in this worksheet", null, parameters);
            method.Title = "Update row";
            var composerInfo = new IFWComposerInfo(method.Name, method.Description, method.Title,  "Excel", "Edit");
            method.RegisterMetadata("Composer", composerInfo);
            RegisterDynamicMethod(METHOD_UPDATE_ROW_NAME, method);

        }

        /// <summary>
        /// Declares AddRow with one optional parameter per column, typed the same way as in
        /// RegisterUpdateRowMethod.
        /// </summary>
        private void RegisterAddRowMethod()
        {
            // Exactly one slot per column; unlike UpdateRow there is no RowIndex, since the new
            // row always goes after the last used row.
            var parameters = new IFWParameterInfo[ColumnHeaders.Count];
            int i = 0;
            foreach (var column in ColumnHeaders.Keys)
            {
                
                if (GetTypeForProperty(column)!=null)
                {
                    parameters[i++]=new IFWDynamicParameterInfo(this, column, "Value of " + column + " property", null, GetTypeForProperty(column), false);
                    continue;
                }
                else
                {
                    if (Protocol is IFWExternalAssetExcelProtocol && WrappedObject is IXLWorksheet)
                    {
                        var columnType = (Protocol as IFWExternalAssetExcelProtocol).GetColumnType(WrappedObject as IXLWorksheet, column);
                        parameters[i++] = new IFWDynamicParameterInfo(this, column, "Value of " + column + " property", null, columnType, false);
                    }
                   m_bIsColumnRefreshNeeded = true;
                }
            }

            // Because AddRow registers first, a header refresh here also affects the parameter
            // list built for UpdateRow afterwards.
            if (m_bIsColumnRefreshNeeded)
            {
                if (Protocol is IFWExternalAssetExcelProtocol && WrappedObject is IXLWorksheet)
                {
                    var newColumns = (Protocol as IFWExternalAssetExcelProtocol).ReadColumns(WrappedObject as IXLWorksheet);
                    if (newColumns.Count == 0)
                    {
                        // Should not happen normally
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Excel sheet '" + (WrappedObject as IXLWorksheet).Name + "' is empty.");
                        return;
                    }
                    ColumnHeaders = newColumns;
                    m_bIsColumnRefreshNeeded = false;
                }
            }
             var method = new IFWDynamicMethodInfo(this, METHOD_ADD_ROW_NAME, "Add a row to this worksheet", null, parameters);
            method.Title = "Add row";
            var composerInfo = new IFWComposerInfo(METHOD_ADD_ROW_NAME, method.Description, method.Title, "Excel", "Edit");
            method.RegisterMetadata("Composer", composerInfo);
            RegisterDynamicMethod(METHOD_ADD_ROW_NAME, method);
        }

        /// <summary>
        /// Declares DeleteRow with a single required 1-based RowIndex defaulting to 1.
        /// </summary>
        private void RegisterDeleteRowMethod()
        {
            var parameters = new IFWParameterInfo[1];
            parameters[0] = new IFWDynamicParameterInfo(this, PARAM_UPDATE_ROW_INDEX, "Index of the row to delete", 1, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(int)), true);
            parameters[0].RegisterMetadata("Composer", new IFWComposerInfo(parameters[0].Name, parameters[0].Description, "Row number", null));
            var method = new IFWDynamicMethodInfo(this, METHOD_DELETE_ROW_NAME, "Delete a row from this worksheet", null, parameters);
            method.Title = "Delete row";
            var composerInfo = new IFWComposerInfo(method.Name, method.Description, method.Title, "Excel", "Edit");
            method.RegisterMetadata("Composer", composerInfo);
            RegisterDynamicMethod(METHOD_DELETE_ROW_NAME, method);
        }

        /// <summary>
        /// Declares UpdateCell with the row index, the column chosen from the sheet's column enum
        /// and the new value passed as a string.
        /// </summary>
        private void RegisterUpdateCellMethod()
        {
            var parameters = new IFWParameterInfo[3];
            parameters[0] = new IFWDynamicParameterInfo(this, PARAM_UPDATE_ROW_INDEX, "Index of the row to update", 1, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(int)), true);
            parameters[0].RegisterMetadata("Composer", new IFWComposerInfo(parameters[0].Name, parameters[0].Description, "Row number", null));
            // The column parameter uses the generated enum, so callers pick from the header names
            // present when the wrapper was built.
            parameters[1] = new IFWDynamicParameterInfo(this, PARAM_UPDATE_PROPERTY_NAME, "Name of the column to update", null, IFWExplicitTypeDescriptor.GetTypeDescriptor(CreateEnumForColumns()), true);
            parameters[1].RegisterMetadata("Composer", new IFWComposerInfo(parameters[1].Name, parameters[1].Description, "Column", null));
            // The value is declared as text; conversion to the cell's type is left to the row
            // wrapper's setter.
            parameters[2] = new IFWDynamicParameterInfo(this, PARAM_UPDATE_PROPERTY_VALUE, "New value of the rown", null, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string)), true);
            var method = new IFWDynamicMethodInfo(this, METHOD_UPDATE_CELL_NAME, "Update value in specified cell", null, parameters);
            method.Title = "Update cell";
            var composerInfo = new IFWComposerInfo(method.Name, method.Description, method.Title, "Excel", "Edit");
            method.RegisterMetadata("Composer", composerInfo);
            RegisterDynamicMethod(METHOD_UPDATE_CELL_NAME, method);
        }

        /// <summary>
        /// Declares AddFilter with the column, the Filter qualifier, the value as text and an
        /// optional Reset flag defaulting to false.
        /// </summary>
        private void RegisterAddFilterMethod()
        {
            var parameters = new IFWParameterInfo[4];
            parameters[0] = new IFWDynamicParameterInfo(this, PARAM_UPDATE_PROPERTY_NAME, "Name of the column to filter", null, IFWExplicitTypeDescriptor.GetTypeDescriptor(CreateEnumForColumns()), true);
            parameters[0].RegisterMetadata("Composer", new IFWComposerInfo(parameters[0].Name, parameters[0].Description, "Column", null));
            // Declared with the Filter enum type, matching the boxed Filter value AddFilter
            // expects.
            parameters[1] = new IFWDynamicParameterInfo(this, PARAM_FILTER_PROPERTY_FILTER, "Value of the filter", null, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(Filter)), true);
            parameters[2] = new IFWDynamicParameterInfo(this, PARAM_UPDATE_PROPERTY_VALUE, "The value of the filter", null, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string)), true);
            // Reset clears only the chosen column's filters before the new one is added.
            parameters[3] = new IFWDynamicParameterInfo(this, PARAM_FILTER_RESET_FILTER, "Clear filters of the column", false, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(bool)), true);
            parameters[3].RegisterMetadata("Composer", new IFWComposerInfo(parameters[3].Name, parameters[3].Description, "Clear column filters", null));
            var method = new IFWDynamicMethodInfo(this, METHOD_ADD_FILTER_NAME, "Add a filter to the sheet", null, parameters);
            method.Title = "Add filter";
            var composerInfo = new IFWComposerInfo(method.Name, method.Description, method.Title, "Excel", "Sort/Filter");
            method.RegisterMetadata("Composer", composerInfo);
            RegisterDynamicMethod(METHOD_ADD_FILTER_NAME, method);
        }

        /// <summary>
        /// Declares AddRangeFilter with the column, the two exclusive bounds as text and the
        /// optional Reset flag.
        /// </summary>
        private void RegisterAddRangeFilterMethod()
        {
            var parameters = new IFWParameterInfo[4];
            parameters[0] = new IFWDynamicParameterInfo(this, PARAM_UPDATE_PROPERTY_NAME, "Name of the column to filter", null, IFWExplicitTypeDescriptor.GetTypeDescriptor(CreateEnumForColumns()), true);
            parameters[0].RegisterMetadata("Composer", new IFWComposerInfo(parameters[0].Name, parameters[0].Description, "Column", null));
            parameters[1] = new IFWDynamicParameterInfo(this, PARAM_FILTER_PROPERTY_MIN_VALUE, "Minimum value of the column", null, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string)), true);
            parameters[1].RegisterMetadata("Composer", new IFWComposerInfo(parameters[1].Name, parameters[1].Description, "Minimum value", null));
            parameters[2] = new IFWDynamicParameterInfo(this, PARAM_FILTER_PROPERTY_MAX_VALUE, "Maximum value of the column", null, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string)), true);
            parameters[2].RegisterMetadata("Composer", new IFWComposerInfo(parameters[2].Name, parameters[2].Description, "Maximum value", null));
            // Despite its wording, Reset in AddRangeFilter goes through ClearFilter, so only
            // filters on the chosen column are removed.
            parameters[3] = new IFWDynamicParameterInfo(this, PARAM_FILTER_RESET_FILTER, "Clear all preexisting filters", false, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(bool)), true);
            parameters[3].RegisterMetadata("Composer", new IFWComposerInfo(parameters[3].Name, parameters[3].Description, "Clear all filters", null));
            var method = new IFWDynamicMethodInfo(this, METHOD_ADD_RANGE_FILTER_NAME, "Filter by cell value within a specified range", null, parameters);
            method.Title = "Add range filter";
            var composerInfo = new IFWComposerInfo(method.Name, method.Description, method.Title, "Excel", "Sort/Filter");
            method.RegisterMetadata("Composer", composerInfo);
            RegisterDynamicMethod(METHOD_ADD_RANGE_FILTER_NAME, method);
        }

        /// <summary>
        /// Declares ClearFilters with no parameters; it always notifies when invoked by name.
        /// </summary>
        private void RegisterClearFiltersMethod()
        {
            var method = new IFWDynamicMethodInfo(this, METHOD_CLEAR_FILTERS_NAME, "Clear filters on all columns", null, new IFWParameterInfo[0]);
            method.Title = "Clear all filters";
            var composerInfo = new IFWComposerInfo(method.Name, method.Description, method.Title, "Excel", "Sort/Filter");
            method.RegisterMetadata("Composer", composerInfo);
            RegisterDynamicMethod(METHOD_CLEAR_FILTERS_NAME, method);
        }

        /// <summary>
        /// Declares ClearFilter with only the column, chosen from the generated column enum.
        /// </summary>
        private void RegisterClearFilterMethod()
        {
            var parameters = new IFWParameterInfo[1];
            parameters[0] = new IFWDynamicParameterInfo(this, PARAM_UPDATE_PROPERTY_NAME, "Name of the column to clear filters", null, IFWExplicitTypeDescriptor.GetTypeDescriptor(CreateEnumForColumns()), true);
            parameters[0].RegisterMetadata("Composer", new IFWComposerInfo(parameters[0].Name, parameters[0].Description, "Column", null));
            var method = new IFWDynamicMethodInfo(this, METHOD_CLEAR_FILTER_NAME, "Clear all filters applied to a column", null, parameters);
            method.Title = "Clear column filters";
            var composerInfo = new IFWComposerInfo(method.Name, method.Description, method.Title, "Excel", "Sort/Filter");
            method.RegisterMetadata("Composer", composerInfo);
            RegisterDynamicMethod(method.Name, method);
        }

        /// <summary>
        /// Declares Sort with the column and a required OrderAscending flag.
        /// </summary>
        private void RegisterSortMethod()
        {
            var parameters = new IFWParameterInfo[2];
            parameters[0] = new IFWDynamicParameterInfo(this, PARAM_UPDATE_PROPERTY_NAME, "Name of the column to sort", null, IFWExplicitTypeDescriptor.GetTypeDescriptor(CreateEnumForColumns()), true);
            parameters[0].RegisterMetadata("Composer", new IFWComposerInfo(parameters[0].Name, parameters[0].Description, "Column", null));
            // A false value switches the view to descending by reversing the read order, not the
            // sheet content.
            parameters[1] = new IFWDynamicParameterInfo(this, PARAM_SORT_PROPERTY_ORDER_ASCENDING, "Ascending", null, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(bool)), true);
            parameters[1].RegisterMetadata("Composer", new IFWComposerInfo(parameters[1].Name, parameters[1].Description, "Ascending order", null));
            var method = new IFWDynamicMethodInfo(this, METHOD_SORT_NAME, "Sort worksheet by a specified column", null, parameters);
            // The displayed title is the method name itself, "Sort".
            method.Title = METHOD_SORT_NAME;
            var composerInfo = new IFWComposerInfo(method.Name, method.Description, method.Title, "Excel", "Sort/Filter");
            method.RegisterMetadata("Composer", composerInfo);
            RegisterDynamicMethod(method.Name, method);
        }
	}
}
