/*
 * A list-item view model for an external asset backed by an Excel workbook. When the asset
 * changes, HandleExternalAssetChanged clears three paths and refills them from the asset catalog's
 * descriptor: the descriptor's local source path, the workbook path resolved by the Excel
 * protocol, and that workbook's folder. Two commands open the workbook or its folder through the
 * shell, and each is enabled only while its target exists on disk. The constructor subscribes to
 * the descriptor manager's ContextFileChanged event, and Dispose removes that subscription. When
 * the event names this item's workbook, the descriptor is regenerated unless it is already newer
 * than the workbook.
 */
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Assets.ExternalAssets.Protocols.Excel;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Monitoring;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using System.Diagnostics;
using System.IO;

namespace SellaNex.Composer.ExternalAssets.InstancesList
{
    public class ExcelListItemVM : InterfaceAssetItemVM
    {
        #region ATTRIBUTES

        /// <summary>
        /// Resolved once in the constructor and left null when the locator lacks the service, so
        /// OnExcelFileChanged and Dispose both check it before use.
        /// </summary>
        private IIFWExternalAssetDescriptorManager m_refDescriptorManager = null;
        protected string m_refExcelFilePath = "";
        protected string m_refExcelContainingFolder = "";
        protected string m_refExcelDescriptorPath = "";
        #endregion ATTRIBUTES

        #region PROPERTIES
        public string ExcelFilePath
        {
            get { return m_refExcelFilePath; }
            set
            {
                // Because of the equality check, assigning the same string again raises no
                // PropertyChanged notification.
                if (m_refExcelFilePath != value)
                {
                    m_refExcelFilePath = value;
                    NotifyPropertyChanged("ExcelFilePath");
                }
            }
        }

        public string ExcelContainingFolder
        {
            get { return m_refExcelContainingFolder; }
            set
            {
                if (m_refExcelContainingFolder != value)
                {
                    m_refExcelContainingFolder = value;
                    NotifyPropertyChanged("ExcelContainingFolder");
                }
            }
        }

        public string ExcelDescriptorPath
        {
            get { return m_refExcelDescriptorPath; }
            set
            {
                if (m_refExcelDescriptorPath != value)
                {
                    m_refExcelDescriptorPath = value;
                    NotifyPropertyChanged("ExcelDescriptorPath");
                }
            }
        }

        public IFWDelegateCommand EditInExcel { get; protected set; }

        public IFWDelegateCommand OpenExcelFileLocation { get; protected set; }

        #endregion PROPERTIES

        #region CONSTRUCTORS
        public ExcelListItemVM(IIFWServicesLocator refServicesLocator, DesignLocalExternalAssetVM refExternalAsset) : base(refServicesLocator, refExternalAsset)
        {
            // Without a descriptor manager there is no subscription, so workbook changes never
            // trigger regeneration for this item, though both commands still work.
            if (ServicesLocator != null && ServicesLocator.HasService<IIFWExternalAssetDescriptorManager>())
            {
                m_refDescriptorManager = ServicesLocator.Resolve<IIFWExternalAssetDescriptorManager>();
                m_refDescriptorManager.ContextFileChanged += OnExcelFileChanged;
            }
            EditInExcel = new IFWDelegateCommand(ExecuteEditInExcel, CanExecuteEditInExcel);
            OpenExcelFileLocation = new IFWDelegateCommand(ExecuteOpenExcelFileLocation, CanExecuteOpenExcelFileLocation);
        }
        #endregion CONSTRUCTORS

        #region COMMANDS
        protected void ExecuteEditInExcel(object param)
        {
            try
            {
                // Starting a file path lets the shell open it with its associated application; any
                // failure is logged instead of propagating to the caller.
                Process.Start(ExcelFilePath);
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, e.Message, IFWLogPriority.High);
            }
        }

        protected bool CanExecuteEditInExcel(object param)
        {
            // Checked against the disk each time the command is queried, so an empty path or a
            // deleted workbook disables the command.
            return !string.IsNullOrEmpty(ExcelFilePath) && File.Exists(ExcelFilePath);
        }

        protected void ExecuteOpenExcelFileLocation(object param)
        {
            try
            {
                // Starting a directory path opens it in the shell's file browser.
                Process.Start(ExcelContainingFolder);
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, e.Message, IFWLogPriority.High);
            }
        }

        protected bool CanExecuteOpenExcelFileLocation(object param)
        {
            return !string.IsNullOrEmpty(ExcelContainingFolder) && Directory.Exists(ExcelContainingFolder);
        }

        #endregion COMMANDS

        private void OnExcelFileChanged(object sender, IFWGenericEventArgs<string> e)
        {
            // Only events whose parameter equals this item's workbook path, compared as exact
            // strings, lead to work, and only when a descriptor target path is known.
            if (!string.IsNullOrEmpty(ExcelFilePath) && e.Param == ExcelFilePath && m_refDescriptorManager != null && !string.IsNullOrEmpty(ExcelDescriptorPath))
            {
                // Do not regenerate the descriptor when it is already newer than the excel file
                
                if (File.Exists(ExcelFilePath) && File.Exists(ExcelDescriptorPath))
                {
                    FileInfo excelFi = new FileInfo(ExcelFilePath);
                    FileInfo descriptorFi = new FileInfo(ExcelDescriptorPath);
                    // The test is strictly older, so equal timestamps still regenerate. For
                    // example, a workbook written at 10:00 with a descriptor written at 10:05
                    // returns here. If either file is missing, the comparison is skipped and
                    // regeneration runs.
                    if (excelFi != null && descriptorFi != null && excelFi.LastWriteTimeUtc < descriptorFi.LastWriteTimeUtc)
                        return;
                }

                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "ExcelUpdateDebug: Attempt to regenerate a descriptor for file " + ExcelFilePath + " to " + ExcelDescriptorPath, IFWLogPriority.High);
                m_refDescriptorManager.GenerateDescriptor(ExcelFilePath, ExcelDescriptorPath);
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "ExcelUpdateDebug: Descriptor is considered to be regenerated: " + ExcelDescriptorPath, IFWLogPriority.High);

                // send a monitoring event in case of edition level = free (developer)
                if (!string.IsNullOrEmpty(EditionLevel) && EditionLevel == "FREE")
                {
                    // The report is sent only at the "FREE" edition level and only when the
                    // presentation and monitoring services are both available; otherwise
                    // regeneration ends without a report.
                    if (ServicesLocator != null && ServicesLocator.HasService<IPresentationService>()
                        && ServicesLocator.Resolve<IPresentationService>().Presentation != null
                        && ServicesLocator.HasService<IIFWMonitoringService>())
                    {
                        // The descriptor is read after regeneration, so the report payload
                        // reflects the newly written descriptor.
                        string descriptorContent = ServicesLocator.Resolve<IPresentationService>().Presentation.GetExcelInfos(ExcelDescriptorPath);
                        ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("EXCEL_UPDATE", 0, descriptorContent, true);
                    }
                }
                
            }
        }

        protected override void HandleExternalAssetChanged(DesignLocalExternalAssetVM refOldValue, DesignLocalExternalAssetVM refNewValue)
        {
            base.HandleExternalAssetChanged(refOldValue, refNewValue);
            // Clearing runs before refilling, so a new asset with no descriptor or no workbook
            // leaves empty paths instead of the previous asset's paths.
            if (refOldValue != null)
            {
                ExcelDescriptorPath = "";
                ExcelFilePath = "";
                ExcelContainingFolder = "";
            }
            if (refNewValue != null
                && refNewValue.ExternalAssetType != null
                && refNewValue.ExternalAssetType.Catalog != null
                && refNewValue.ExternalAssetType.Catalog.Descriptor is IFWExternalAssetDescriptor)
            {
                IFWExternalAssetDescriptor xfDesc = refNewValue.ExternalAssetType.Catalog.Descriptor as IFWExternalAssetDescriptor;
                if (xfDesc.Source != null && !string.IsNullOrEmpty(xfDesc.Source.LocalPath))
                {
                    // This is set independently of the workbook lookup, so the descriptor path can
                    // be filled even when GetExcelFile throws.
                    ExcelDescriptorPath = xfDesc.Source.LocalPath;
                }
                try
                {
                    Uri excelUri = IFWExternalAssetExcelProtocol.GetExcelFile(xfDesc);
                    if (excelUri != null)
                    {
                        ExcelFilePath = excelUri.LocalPath;
                        // For example, C:\Data\Prices.xlsx gives C:\Data as the folder that
                        // OpenExcelFileLocation opens.
                        ExcelContainingFolder = Path.GetDirectoryName(ExcelFilePath);
                    }
                }
                catch (Exception excp)
                {
                    // The error is logged and swallowed, so the workbook path and folder stay
                    // unset by this call.
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Could not find excel location.", excp, IFWLogPriority.High);
                }
            }
        }

        public override void Dispose()
        {
            if (m_refDescriptorManager != null)
            {
                // Unsubscribing removes the manager's reference to this item so events stop after
                // disposal; nulling the field makes a second Dispose skip this block.
                m_refDescriptorManager.ContextFileChanged -= OnExcelFileChanged;
                m_refDescriptorManager = null;
            }
            base.Dispose();
        }
    }
}
