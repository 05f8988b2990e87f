/*
 * Presents one worksheet row as a dynamic object whose properties are the sheet's column headers.
 * m_refColumnHeaders maps each header name to its column number and must be supplied through
 * SetColumnHeaders before any property is read or written. A read returns a cell value wrapper
 * that is kept per property and refreshed on later reads. A write converts the value, stores it in
 * the cell, drops the kept wrapper, saves the workbook through IFWExternalAssetExcelCache under
 * the protocol's WorkbookPath, and raises a change. The dynamic "Update" method routes to the same
 * setter. Swapping the wrapped row for another clears the kept wrappers and raises a change for
 * every property on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Common;
using SellaNex.Dynamic;
using SellaNex.Exceptions;
using SellaNex.Helpers;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Error;
using SellaNex.ServicesLocator.Interfaces.Logger;

using ClosedXML.Excel;

namespace SellaNex.Assets.ExternalAssets.Protocols.Excel
{
    [IFWDomainComponentDefinition(
            Name = "IFWExternalAssetExcelRowWrapper",
            DefaultContractType = typeof(IIFWContract))]
    public class IFWExternalAssetExcelRowWrapper : IFWAbstractExternalObjectWrapper
    {
        #region Constants

        /// <summary>
        /// InvokeDynamicMethod compares the method name against these constants and reads its
        /// parameters from the dictionary by the two parameter keys.
        /// </summary>
        public const string METHOD_UPDATE_NAME = "Update";
        public const string PARAM_UPDATE_PROPERTY_NAME = "Property";
        public const string PARAM_UPDATE_PROPERTY_VALUE = "Value";

        #endregion Constants

        #region Protected Variables

        /// <summary>
        /// Header name to absolute column number, as built by the protocol's ReadColumns. It is not
        /// filled in this class.
        /// </summary>
        protected Dictionary<string, int> m_refColumnHeaders;

        #endregion Protected Variables

        #region Constructors

        /// <summary>
        ///  Instantiates a new instance of an IFWExternalAssetExcelRowWrapper.
        /// </summary>
        /// <param name="wrappedObjectType">The type of the wrapped object.</param>
        /// <param name="wrappedRow">The wrapped Excel sheet row.</param>
        /// <param name="protocol">The protocol that manages its creation.</param>
        /// <param name="servicesLocator">The current services locator.</param>
        public IFWExternalAssetExcelRowWrapper(IFWTypeDescriptor wrappedObjectType, IXLRow wrappedRow, IFWExternalAssetExcelProtocol protocol, IIFWServicesLocator servicesLocator)
                : base(wrappedObjectType, wrappedRow, protocol, servicesLocator)
        {
            // --- register dynamic methods ---
            // dynamic method: Update
            IFWDynamicParameterInfo[] arrParametersInfos = new[]
                {
                        new IFWDynamicParameterInfo(
                                this, PARAM_UPDATE_PROPERTY_NAME, "Name of the property to update",
                                null, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof (string)), true),
                        new IFWDynamicParameterInfo(
                                this, PARAM_UPDATE_PROPERTY_VALUE, "New value of the property",
                                null, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof (string)), true)
                };
            // Registers "Update" with two parameters, Property and Value, both described with the
            // string type.
            IFWDynamicMethodInfo infoCreateMethod = new IFWDynamicMethodInfo(
                    this,
                    METHOD_UPDATE_NAME, "Update a property of the row",
                    null, arrParametersInfos);
            RegisterDynamicMethod(METHOD_UPDATE_NAME, infoCreateMethod);
        }

        #endregion Constructors

        #region Graph Methods

        /// <summary>
        /// Sets column header name / index pairs.
        /// </summary>
        /// <param name="headers">The column headers.</param>
        internal void SetColumnHeaders(Dictionary<string, int> headers)
        {
            m_refColumnHeaders = headers;
        }

        public override bool SetDynamicPropertyValue(string strPropertyName, object refValue)
        {
            // Trimming lets " Name " match the key "Name", since ReadColumns trims header text.
            strPropertyName = strPropertyName.Trim();

            // An unknown column is logged and reported as false, and nothing is written.
            if (!m_refColumnHeaders.ContainsKey(strPropertyName))
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Property does not exist " + strPropertyName);
                return false;
            }

            // convert to value
            IFWDynamicPropertyInfo infoProperty = GetPropertyByName(strPropertyName);
            // Conversion happens only for a property registered by
            // InitializeWrapperFromTypeDescriptor. Otherwise the value is written as given.
            if (infoProperty != null)
            {
                try
                {
                    refValue = IFWReflection.ConvertToType(infoProperty.Type, refValue);
                    if (refValue is IIFWEncryptedData)
                    {
                        // Encrypted data is unwrapped, so the cell receives the plain value.
                        refValue = (refValue as IIFWEncryptedData).GetValue();
                    }
                }
                catch (Exception ex)
                {
                    // A failed conversion is only logged. The value, as it stood when conversion
                    // failed, is still written below.
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error converting property " + strPropertyName, ex);
                }
            }

            // The cell is addressed by absolute worksheet column number, not by position within
            // the row's used range.
            IXLCell cell = ((IXLRow)WrappedObject).Cell(m_refColumnHeaders[strPropertyName]);
            cell.SetValue(refValue);

            // Storing null rather than removing the entry works because the getter treats null as
            // a miss and builds a fresh cell wrapper.
            m_mapDynamicPropertyNameToValue[strPropertyName] = null;
            // The whole workbook is saved on every single property write.
            IFWExternalAssetExcelCache.GetCache().Save((Protocol as IFWExternalAssetExcelProtocol).WorkbookPath);
            RaiseDynamicPropertyValueChanged(strPropertyName);

            return true;
        }

        public override bool GetDynamicPropertyValue(string strPropertyName, out object refValue)
        {
            strPropertyName = strPropertyName.Trim();

            if (!m_refColumnHeaders.ContainsKey(strPropertyName))
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Property does not exist " + strPropertyName);
                refValue = null;
                return false;
            }

            // A kept, non-null wrapper is reused and refreshed from its cell, so repeated reads
            // return the same instance.
            if (m_mapDynamicPropertyNameToValue.TryGetValue(strPropertyName, out refValue) &&
                        refValue != null)
            {
                if (refValue is IFWExternalAssetExcelCellValueWrapper)
                {
                    (refValue as IFWExternalAssetExcelCellValueWrapper).RefreshValue();
                }
                return true;
            }

            // get the cell object
            IXLCell cell = ((IXLRow)WrappedObject).Cell(m_refColumnHeaders[strPropertyName]);

            // get cell value
            try
            {
                // Building the wrapper can fail. FormatException and other exceptions are logged
                // with the cell's relative address, and the method then returns false with a null
                // value.
                refValue = new IFWExternalAssetExcelCellValueWrapper(cell, Protocol as IFWExternalAssetExcelProtocol);
                m_mapDynamicPropertyNameToValue[strPropertyName] = refValue;
                return true;
            }
            catch (FormatException ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error in cell " + cell.Address.ToStringRelative(true) + " (Property Name = " + strPropertyName + ") -- Exception message: " + ex.Message, IFWLogPriority.High);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't get cell value for cell '" + cell.Address.ToStringRelative(true) + "' (Property Name = " + strPropertyName + ").", ex, IFWLogPriority.High);
            }

            refValue = null;
            return false;
        }

        public override void BindToDynamicEvent(string strEventName, Delegate dlgHandler)
        {
            // Throws for every call.
            throw new NotImplementedException("Not used");
        }

        public override object InvokeDynamicMethod(string strMethodName, Dictionary<string, object> dicParameters)
        {
            // handle "Update" method
            if (METHOD_UPDATE_NAME.Equals(strMethodName))
            {
                // --- get parameters ---
                string strPropertyNameValue = dicParameters[PARAM_UPDATE_PROPERTY_NAME] as string;
                // Both parameter keys must be present; a missing one makes the dictionary indexer
                // throw.
                object refPropertyValue = dicParameters[PARAM_UPDATE_PROPERTY_VALUE];

                // --- call underlying setter ---
                SetDynamicPropertyValue(strPropertyNameValue, refPropertyValue);
                // Returns the value as passed in, whether or not the setter accepted or converted
                // it.
                return refPropertyValue;
            }

            // Any method other than "Update" goes to the base class.
            return base.InvokeDynamicMethod(strMethodName, dicParameters);
        }

        public override IFWDynamicMethodInfo GetMethodByName(string strMethodName)
        {
            throw new NotImplementedException("Not used");
        }

        public override void InitializeWrapperFromTypeDescriptor()
        {
            // ensure type descriptor is dynamic object
            IFWDynamicObjectTypeDescriptor typeDescriptor = WrappedObjectType as IFWDynamicObjectTypeDescriptor;
            // With a non-dynamic type descriptor no properties are registered, so the setter finds
            // no property info and skips conversion.
            if (typeDescriptor == null)
                return;

            // register dynamic properties
            foreach (IFWPropertyInfo pInfo in typeDescriptor.Properties)
            {
                // Each property of the type descriptor is registered by its name and type.
                RegisterDynamicProperty(pInfo.Name, pInfo.Type, null, true, true, null);
            }
        }

        #endregion Graph Methods

        #region Methods

        internal override void ChangeWrappedObject(object newObject)
        {
            // A null row is rejected before WrappedObject is replaced.
            if (newObject == null)
                throw new ArgumentNullException("newObject");

            WrappedObject = newObject;
        }

        protected override void HandleWrappedObjectChanged(object refOldValue, object refNewValue)
        {
            base.HandleWrappedObjectChanged(refOldValue, refNewValue);
            // Only a swap from one row to another, not the first assignment, clears the kept
            // values and raises changes.
            if (refOldValue != null && refNewValue != null)
            {
                this.InvokeOnUIThread(() =>
                        {
                            // Clearing happens inside the UI-thread callback, so the kept values
                            // are still present until the callback runs at DataBind priority.
                            m_mapDynamicPropertyNameToValue.Clear();

                            // trigger changed notification
                            IFWDynamicObjectTypeDescriptor typeDescriptor = WrappedObjectType as IFWDynamicObjectTypeDescriptor;
                            if (typeDescriptor != null)
                            {
                                foreach (IFWPropertyInfo info in typeDescriptor.Properties)
                                {
                                    // A change is raised for every property of the type, because
                                    // any of them may now read from a different row.
                                    RaiseDynamicPropertyValueChanged(info.Name);
                                }
                            }
                        }, DispatcherPriority.DataBind);
            }
        }

        private IFWDynamicPropertyInfo GetPropertyByName(string propertyName)
        {
            // Matches the name exactly and is case-sensitive. Returns null when no property has
            // that name.
            return DynamicProperties.FirstOrDefault(propertyInfo => propertyInfo.Name == propertyName);
        }

        /// <summary>
        /// Computes the absolute URI compared to the base path of the description.
        /// </summary>
        /// <param name="uri">The URI to change.</param>
        /// <returns>The absolute URI.</returns>
        protected Uri ComputeAbsoluteUri(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                return new Uri((Protocol as IFWExternalAssetExcelProtocol).WorkbookUri, uri);
            }
            return uri;
        }

        #endregion Methods
    }
}
