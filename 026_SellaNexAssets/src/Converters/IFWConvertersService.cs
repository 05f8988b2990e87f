/*
 * Keeps a registry of converters keyed by lower-cased id, built from a placeholder, static methods
 * found by reflection, and methods on external assets. The constructor fills the dummy and native
 * entries, RegisterExternalConverter adds more later, and Convert looks the id up
 * case-insensitively and delegates to the converter found. Failed lookups log a warning through
 * ServicesLocator and return null. Dispose disposes every registered converter and leaves the
 * service unusable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.Converters.Native;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Converters
{
    public class IFWConvertersService : 
        IIFWConvertersService
    {
        #region Properties

        public IIFWServicesLocator ServicesLocator
        {
            get;
            set;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Keys are always lower-case, so ids that differ only by case replace each other.
        /// </summary>
        protected Dictionary<string, IFWConverterVM> m_refConvertersById = new Dictionary<string, IFWConverterVM>();
        /// <summary>
        /// Only native methods are listed here; if two share a name, both stay in this list while
        /// only the later one is kept in the dictionary.
        /// </summary>
        protected List<IFWMethodInfo> m_lstNativeConvertersMethods = new List<IFWMethodInfo>(); 

        #endregion

        #region Constructor

        public IFWConvertersService()
        {
            // Registered before the native converters, so a native method named Dummy would
            // replace this entry.
            m_refConvertersById["dummy"] = new IFWDummyConverterVM();
            this.RegisterNativeConverter(typeof(IFWLogicalConverters));
            this.RegisterNativeConverter(typeof(IFWMathConverters));
        }

        #endregion

        #region IIFWconvertersService implementation

        public List<IFWMethodInfo> GetNativeConverters()
        {
            return m_lstNativeConvertersMethods;
        }
        /// <summary>
        /// ServicesLocator is only used here for warnings, so it can be assigned after construction
        /// but must be set before converting.
        /// </summary>
        public object Convert(string converter, Dictionary<string,object> parameters)
        {
            if (String.IsNullOrWhiteSpace(converter))
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Unspecified converter.");
                return null;
            }

            IFWConverterVM refConverter = null;
            // Lower-casing the requested id matches registration, so "Add", "ADD" and "add" all
            // find the same converter.
            m_refConvertersById.TryGetValue(converter.ToLowerInvariant(), out refConverter);

            if(null != refConverter)
            {
                return refConverter.Convert(parameters);
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Can't find converter '" + converter + "'.");
                return null;
            }
        }

        #endregion


        #region Converters registration

        /// <summary>
        /// Keeps only methods tagged with IFWViewModelInterfaceMethodAttribute, including inherited
        /// tags, and registers each one under its lower-cased method name; for example,
        /// IFWMathConverters.Divide becomes "divide".
        /// </summary>
        public void RegisterNativeConverter(Type classType)
        {
            List<IFWTypeMethodInfo> methods = IFWReflection.ListAllMethods(classType);
            List<IFWMethodInfo> converters = (from item in methods 
                                              where item.SystemInfo.GetCustomAttributes(typeof (IFWViewModelInterfaceMethodAttribute), true).Length > 0 
                                              select item).ToList<IFWMethodInfo>();

            IFWNativeConverterVM instance = null;

            foreach (var converter in converters)
            {
                instance = new IFWNativeConverterVM(converter);
                var converterID = converter.Name.ToLowerInvariant();
                m_refConvertersById[converterID] = instance;

                m_lstNativeConvertersMethods.Add(converter);
            }

        }

        /// <summary>
        /// The id combines the asset name and the method, so asset "Calc" with method "Scale" is
        /// found as "calc.scale".
        /// </summary>
        public void RegisterExternalConverter(ExternalAssets.DomainComponents.IFWExternalAssetDCVM externalAsset, string methodName)
        {
            IFWExternalConverterVM instance = new IFWExternalConverterVM(externalAsset, methodName);
            var converterID = externalAsset.ExternalAssetName + "." + methodName;
            converterID = converterID.ToLowerInvariant();
            m_refConvertersById[converterID] = instance;
        }


        #endregion

        #region IIFWBaseService implementation

        /// <summary>
        /// Each converter's Dispose runs first, so external converters can release their asset
        /// references before the registry is dropped.
        /// </summary>
        public void Dispose()
        {
            foreach (IFWConverterVM vm in m_refConvertersById.Values)
            {
                vm.Dispose();
            }
            m_refConvertersById.Clear();
            // The dictionary is null after this, so Convert and the Register methods must not be
            // called afterwards.
            m_refConvertersById = null;

            m_lstNativeConvertersMethods.Clear();
        } 

        #endregion
    }
}
