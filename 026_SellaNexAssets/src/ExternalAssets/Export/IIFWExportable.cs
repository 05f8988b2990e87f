using SellaNex.Attributes;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Export
{
    /// <summary>
    /// Exportable interface of sharing container
    /// <remarks>
    ///     How to use exportable :
    ///     <code>
    ///          Button share = new Button();
    ///          IFWExportable exportProperties = new IFWExportable();
    ///          public IFWButtonIconTextVM()
    ///          {
    ///              share.HasBeenSelectedForExport +=new IFWTreeEventHandler(share_HasBeenSelectedForExport);
    ///              share.HasBeenUnselectedForExport +=new IFWTreeEventHandler(share_HasBeenUnselectedForExport);            
    ///              exportProperties.ExportMode = IFWExportMode.Custom;
    ///              Servicelocator.ExportInterfaceService.RegisterExportableListener(this);
    ///              share.AddSelectionReference();
    ///              this.RootAssets.GetAssetByScriptingName("SharingList").AddInReferedAssets(share);
    ///          }
    ///          void share_HasBeenUnselectedForExport(IFWTreeViewModel source, IFWTreeEventArgs e)
    ///          {
    ///             System.Console.WriteLine("HasBeenUnselectedForExport");
    ///         }
    ///         void share_HasBeenSelectedForExport(IFWTreeViewModel source, IFWTreeEventArgs e)
    ///         {
    ///             System.Console.WriteLine("HasBeenSelectedForExport");
    ///         }
    ///         //Called when export data is requested
    ///         protected override object OnGetExportedData(IFWExportFormat format)
    ///         {
    ///             IFWDictionary currentValues = new IFWDictionary();              
    ///             currentValues.Add("Text", this.Text);
    ///             return new IFWDictionary() { { "Button", currentValues } };
    ///         }
    ///     </code>
    /// </remarks>
    /// </summary>
    public interface IIFWExportable : IIFWReferencable
    {
        /// <summary>
        /// Reads as "Allow export" in the composer. When false, the asset is not meant to be queued
        /// for sharing.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Allow export", Description = "Indicates if the asset is allowed for export")]
        bool AllowExport { get; set; }

        /// <summary>
        /// Read-only here. It changes only through RequestExport and CancelExport, or through
        /// selection-list calls.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Selected for export", Description = "Indicates if the asset is ready for export")]
        bool IsSelectedForExport { get; }

        /// <summary>
        /// Used by export interface to call HasBeenSelectedExport/HasBeenUnselectedForExport events
        /// </summary>
        bool IsExportTriggersEnabled { get; set; }

        /// <summary>
        /// Shown in the composer as "Is added in sharing queue". It is fired only while
        /// IsExportTriggersEnabled is true, since the export interface uses that flag to decide
        /// whether to raise these events.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Event fired when this item has been selected for export.")]
        [IFWComposer(Category = "Sharing queue", SubCategory = " ", Family = " ", DisplayedName = "Is added in sharing queue", Description = "Raised when this item is added in sharing queue.", IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event IFWTreeEventHandler HasBeenSelectedForExport;

        /// <summary>
        /// Counterpart of HasBeenSelectedForExport, fired when the item leaves the sharing queue
        /// under the same flag.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Raised when this item has been deselected for export.")]
        [IFWComposer(Category = "Sharing queue", SubCategory = " ", Family = " ", DisplayedName = "Is removed from sharing queue", Description = "Raised when this item is removed from sharing queue.", IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event IFWTreeEventHandler HasBeenUnselectedForExport;

        /// <summary>
        /// Used by export interface
        /// Get the exported data of the exportable element
        /// </summary>
        /// <param name="format">Enum of the export format</param>
        /// <returns>Data in the given format</returns>
        object GetData(IFWExportFormat format);

        /// <summary>
        /// Request the export for this item
        /// </summary>
        /// <param name="refList">List to add the exportable in</param>
        [IFWComposer(Category = "Sharing queue", SubCategory = " ", Family = " ", DisplayedName = "Add in sharing queue", Description = "Add this item in sharing queue.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Request the export for this item.")]
        void RequestExport([IFWViewModelInterfaceMethodArgument(Description = "refList")][IFWComposer(DisplayedName = "Sharing interface", Description = "Interface Asset used for sharing.", IsBrowsable = true, Role = IFWComposerResourceRole.ExportInterface)] IIFWExportSelectionList refList);

        /// <summary>
        /// Deselect this item for export
        /// </summary>
        /// <param name="refList">List to remove the exportable from</param>
        [IFWComposer(Category = "Sharing queue", SubCategory = " ", Family = " ", DisplayedName = "Remove from sharing queue", Description = "Remove this item from sharing queue.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Deselect this item for export.")]
        void CancelExport([IFWComposer(DisplayedName = "Sharing interface", Description = "Interface Asset used for sharing.", IsBrowsable = true, Role = IFWComposerResourceRole.ExportInterface)][IFWViewModelInterfaceMethodArgument(Description = "refList")] IIFWExportSelectionList refList);

        /// <summary>
        /// Used by export interface
        /// Indicate that the export service listen this exportable
        /// </summary>
        void AddSelectionReference();

        /// <summary>
        /// Used by export interface
        /// Indicate that the export service doesn't listen this exportable anymore
        /// </summary>
        void RemoveSelectionReference();

    }
}
