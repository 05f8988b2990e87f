/*
 * Panel item view model that imports an Excel workbook into the presentation. Clicking it opens a
 * single-file .xlsx picker, copies the file into a per-workbook folder under the presentation's
 * external-assets folder, and generates a .ifd descriptor beside the copy. When that folder is
 * new, the descriptor is read into a catalog that both descriptor getters then serve, and the base
 * add runs. When the folder already existed, the files are refreshed in place and the panel just
 * closes. On failure it removes a folder it created, logs the error and shows an error dialog.
 */
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Common;
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Helpers;
using SellaNex.Monitoring;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
namespace SellaNex.Composer.ExternalAssets.RepositoryView
{
    public class ExcelExternalAssetsRepositoryItemVM : AbstractRepositoryInterfaceAssetPanelItem, IDraggablePanelItemVM
    {
        protected const string ExcelOpenFileFilter = "Excel file (*.xlsx)|*.xlsx";
        protected readonly static Uri ExcelIcon = new Uri("pack://application:,,,/SellaNex.Composer.ExternalAssets;Component/Resources/Images/ipc_ico_external_asset_excel.png", UriKind.RelativeOrAbsolute);

        /// <summary>
        /// Null until an import into a new folder succeeds. Only the add method assigns it, and
        /// both descriptor getters read it.
        /// </summary>
        protected ComposerCatalogDescriptor m_refGeneratedCatalog;

        protected object m_refDraggedData;
        protected bool m_refCanBeDragged = true;

        public override bool NeedsDeployment { get { return false; } }


        public IFWCommand GotoEnterpriseWebsite { get; protected set; }


        #region IDraggablePanelItemVM implementation

        public object DraggedData
        {
            get { return m_refDraggedData; }
            // Changes are compared by reference. Only a different object raises both the property
            // notification and DraggedDataChanged, with the old and new values.
            set
            {
                object refOldValue = m_refDraggedData;

                if (m_refDraggedData != value)
                {
                    m_refDraggedData = value;

                    NotifyPropertyChanged("DraggedData");

                    RaiseDraggedDataChanged(refOldValue, m_refDraggedData);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<object> DraggedDataChanged;

        /// <summary>
        /// Raises nothing when no handler is subscribed.
        /// </summary>
        protected void RaiseDraggedDataChanged(object refOldValue, object refNewValue)
        {
            if (DraggedDataChanged != null)
            {
                DraggedDataChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
            }
        }


        public bool CanBeDragged
        {
            // Same pattern as DraggedData: only a real change notifies and raises
            // CanBeDraggedChanged.
            get { return m_refCanBeDragged; }
            set
            {
                bool refOldValue = m_refCanBeDragged;

                if (m_refCanBeDragged != value)
                {
                    m_refCanBeDragged = value;

                    NotifyPropertyChanged("CanBeDragged");

                    RaiseCanBeDraggedChanged(refOldValue, m_refCanBeDragged);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> CanBeDraggedChanged;

        protected void RaiseCanBeDraggedChanged(bool refOldValue, bool refNewValue)
        {
            if (CanBeDraggedChanged != null)
            {
                CanBeDraggedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Always null, so this item supplies no ghost key for dragging.
        /// </summary>
        public string DragGhostKey
        {
            get { return null; }
        }

        #endregion

        public ExcelExternalAssetsRepositoryItemVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            Name = "Excel";
            Description = "Access each spreadsheet and data column in a Microsoft Excel workbook";
            Category = "Excel";
            Icon = ExcelIcon;
            IsAvailable = true;

            // The default link is the configured McUrl plus /Pricing.aspx. When a client service
            // is registered, it is replaced by the auto-login URL built from it, then wrapped in
            // [url=...] markup for the unavailable message.
            var strMcUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl + "/Pricing.aspx";
            if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
            {
                strMcUrl = ServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl(strMcUrl);
            }

            UnAvailableErrorMessage = "Available in [url=" + strMcUrl + "]Entreprise Edition[/url]";

            // A click runs the same add command. Setting DraggedData to the item itself means a
            // drag hands over this view model.
            ClickedCommand = AddExternalAssetToPresentation;
            DraggedData = this;
        }

        protected override void ExecuteAddExternalAssetToPresentation(object param)
        {
            var oDialogService = ServicesLocator.Resolve<IDialogService>();

            var oDialogSettings = new OpenFileDialogSettings
            {
                Filters = ExcelOpenFileFilter,
                Title = "Import Excel file",
                Multiselection = false,
                RestoreDirectory = true,
                CheckFileExists = true,
                CheckPathExists = true
            };

            if (oDialogService.ShowOpenFileDialog(oDialogSettings) == DialogResult.OK)
            {
                string strIfiDirPath = null;
                string strExcelFilePath = null;
                // Multiselection is off, so the first name is the only selected file.
                string strFileToImportPath = oDialogSettings.FileNames[0];

                bool bIfdDirectoryAlreadyExists = false;
                try
                {
                    var strDestinationPath = ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteExternalAssetsFolder();                   

                    // Example: C:\in\Sales.xlsx with external-assets folder D:\A gives
                    // D:\A\Sales_xlsx. Substring(1) drops the dot from the extension.
                    strIfiDirPath = strDestinationPath + "\\" + Path.GetFileNameWithoutExtension(strFileToImportPath) + "_" + Path.GetExtension(strFileToImportPath).Substring(1);

                    // Existence is captured before CreateDirectory, which also succeeds on an
                    // existing folder. This flag later chooses between add and update and limits
                    // cleanup.
                    bIfdDirectoryAlreadyExists = Directory.Exists(strIfiDirPath);

                    Directory.CreateDirectory(strIfiDirPath);

                    strExcelFilePath = strIfiDirPath + "\\" + Path.GetFileName(strFileToImportPath);

                    // Overwrite is true, so re-importing the same workbook replaces the earlier
                    // copy.
                    File.Copy(strFileToImportPath, strExcelFilePath, true);


                    // In the example above this is D:\A\Sales_xlsx\Sales.ifd. The descriptor is
                    // generated from the copied workbook, not the original file.
                    string strIfdFilePath = strIfiDirPath + "\\" + Path.GetFileNameWithoutExtension(strFileToImportPath) + ".ifd";
                    var oIifwExternalAssetDescriptorManager = ServicesLocator.Resolve<IIFWExternalAssetDescriptorManager>();
                    oIifwExternalAssetDescriptorManager.GenerateDescriptor(strExcelFilePath, strIfdFilePath);

                    // New folder: the catalog is assigned before the base add runs, so both
                    // getters already return it during that call.
                    if (!bIfdDirectoryAlreadyExists)
                    {
                        var refGeneratedDescriptor = oIifwExternalAssetDescriptorManager.ReadDescriptor(new Uri(strIfdFilePath, UriKind.RelativeOrAbsolute), false);

                        m_refGeneratedCatalog = new ComposerCatalogDescriptor(refGeneratedDescriptor);

                        base.ExecuteAddExternalAssetToPresentation(param);

                        // A monitoring report is sent only at the FREE edition level, and only
                        // when the presentation and monitoring services are present. It is tagged
                        // EXCEL_IMPORT here and EXCEL_UPDATE in the other branch.
                        if (!string.IsNullOrEmpty(EditionLevel) && EditionLevel == "FREE")
                        {
                            if (ServicesLocator != null && ServicesLocator.HasService<IPresentationService>() && ServicesLocator.Resolve<IPresentationService>().Presentation != null && ServicesLocator.HasService<IIFWMonitoringService>())
                            {
                                string strInfos = ServicesLocator.Resolve<IPresentationService>().Presentation.GetExcelInfos(strIfdFilePath);
                                ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("EXCEL_IMPORT", 0, strInfos, true);
                            }
                        }
                    }
                    else
                    {
                        // Existing folder: the workbook and descriptor were already refreshed in
                        // place, so no asset is added, and m_refGeneratedCatalog keeps any earlier
                        // value.
                        RaiseClosePanelEvent();

                        if (!string.IsNullOrEmpty(EditionLevel) && EditionLevel == "FREE")
                        {
                            if (ServicesLocator != null && ServicesLocator.HasService<IPresentationService>() && ServicesLocator.Resolve<IPresentationService>().Presentation != null && ServicesLocator.HasService<IIFWMonitoringService>())
                            {
                                string strInfos = ServicesLocator.Resolve<IPresentationService>().Presentation.GetExcelInfos(strIfdFilePath);
                                ServicesLocator.Resolve<IIFWMonitoringService>().SendIFSReport("EXCEL_UPDATE", 0, strInfos, true);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only a folder created by this call is deleted, so a failed update never
                    // removes an earlier import. Deletion errors are ignored so the original error
                    // is still logged and shown.
                    if (!string.IsNullOrEmpty(strIfiDirPath) && Directory.Exists(strIfiDirPath) && !bIfdDirectoryAlreadyExists)
                    {
                        try
                        {
                            this.ServicesLocator.Resolve<IFileService>().DeleteFolder(strIfiDirPath, this.ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteResourcesFolder());
                        }
                        catch (Exception) { }
                    }

                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error opening the Excel file", e, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);

                    this.ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Import Excel file", "Error opening the Excel file : " + strFileToImportPath, "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", new MessageBoxDetails { Exception = e }, MessageBoxAction.OK);
                }
            }
            else
            {
                // A cancelled file dialog deselects the item.
                IsSelected = false;
            }
        }

        public override IEnumerable<ComposerExternalAssetDescriptor> GetExternalAssetDescriptors()
        {
            // Null until a catalog was generated, otherwise that catalog's external assets.
            if(m_refGeneratedCatalog != null)
            {
                return m_refGeneratedCatalog.ExternalAssets;
            }

            return null;
        }

        public override ComposerCatalogDescriptor GetCatalogDescriptor()
        {
            return m_refGeneratedCatalog;
        }
    }
}
