/*
 * Lets scripted callers queue named visual assets into a shared export selection list. It mirrors
 * that list's count as the bindable ItemsCount and turns count changes into added, removed and
 * cleared tree events. Asset names are resolved through the visual naming service taken from the
 * services locator, and the resolved exportable part is added to or removed from the list given to
 * the constructor. Export puts the list's exported data into a parameter dictionary, invokes a
 * named dynamic method on another component, and can clear the list afterwards. The constructor
 * subscribes to the list's CountChanged and Dispose unsubscribes, so the list holds a handler to
 * this instance until Dispose runs.
 */
using SellaNex.Assets.Composites;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.ExternalAssets;
using SellaNex.Assets.Services.VisualNaming;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Interfaces;
using SellaNex.Attributes;

using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Assets.ExternalAssets.Export
{
    [IFWDomainComponentDefinition(Name = "IFWExternalAssetExportDecorator", DefaultContractType = typeof(IIFWContract))]
    public abstract class IFWExternalAssetExportDecorator : IFWAbstractDynamicDCVM
    {
        #region Protected Members

        /// <summary>
        /// Backing field that is changed only through the ClearAfterExport setter, so the hook, the
        /// notification and the typed event all fire.
        /// </summary>
        protected bool m_refClearAfterExport;
        /// <summary>
        /// Mirror of the selection list's count, refreshed in OnExportSelectionListCountChanged;
        /// the list itself stays the source of the count.
        /// </summary>
        protected int m_refItemsCount;
        /// <summary>
        /// Set in the constructor and nulled in Dispose; ClearExportSelection and Export return
        /// early when it is null.
        /// </summary>
        protected IIFWExportSelectionList m_refExportSelectionList;

        #endregion

        #region Public Properties

        #region Clear After Export
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(IsBrowsable = false, DisplayedName = "Clear after sharing", Category = "Sharing")]
        public bool ClearAfterExport
        {
            get
            {
                return m_refClearAfterExport;
            }
            set
            {
                // The old value is captured before assignment so the hook and the typed event both
                // receive the old and the new value.
                var _refOldValue = m_refClearAfterExport;

                // Assigning the current value again does nothing, so no hook runs and no
                // notification is sent.
                if (m_refClearAfterExport != value)
                {
                    m_refClearAfterExport = value;
                    HandleClearAfterExportChanged(_refOldValue, m_refClearAfterExport);
                    NotifyPropertyChanged("ClearAfterExport");
                    RaiseClearAfterExportChanged(_refOldValue, m_refClearAfterExport);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ClearAfterExportChanged;

        /// <summary>
        /// The event is raised only when at least one handler is attached.
        /// </summary>
        protected void RaiseClearAfterExportChanged(bool refOldValue, bool refNewValue)
        {
            if (ClearAfterExportChanged != null)
            {
                ClearAfterExportChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Override hook that runs after the field is stored but before NotifyPropertyChanged and
        /// ClearAfterExportChanged.
        /// </summary>
        protected virtual void HandleClearAfterExportChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region Items Count

        [IFWViewModelInterfaceProperty()]
        [IFWComposer(IsBrowsable = true, Description = "Item count", DisplayedName = "Item count", Category = "Sharing queue")]
        public int ItemsCount
        {
            get
            {
                return m_refItemsCount;
            }
            // Protected, so outside code cannot set the count directly; it changes through derived
            // classes and the count-changed handler.
            protected set
            {
                var _refOldValue = m_refItemsCount;
                // The decision to apply a change is left to a virtual validator; with the default,
                // setting 3 while the count is 3 does nothing, and setting 4 stores it and
                // notifies.
                if (ValidateItemsCountChange(_refOldValue, value))
                {
                    m_refItemsCount = value;
                    HandleItemsCountChanged(_refOldValue, m_refItemsCount);
                    NotifyPropertyChanged("ItemsCount");
                    RaiseItemsCountChanged(_refOldValue, m_refItemsCount);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> ItemsCountChanged;

        protected void RaiseItemsCountChanged(int refOldValue, int refNewValue)
        {
            if (ItemsCountChanged != null)
            {
                ItemsCountChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Default rule accepts any value that differs from the current one, including negatives.
        /// </summary>
        protected virtual bool ValidateItemsCountChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleItemsCountChanged(int refOldValue, int refNewValue)
        {
        }
        #endregion

        #endregion

        #region Public Events

        #region Sharing queue item added

        /// <summary>
        /// Static descriptor shared by all instances; handlers are registered against it in the
        /// base tree-event mechanism with Direct routing.
        /// </summary>
        public static IFWTreeEvent ExportSelectionItemAddedTreeEvent = new IFWTreeEvent("ExportSelectionItemAdded", IFWRoutingMode.Direct);

        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when an item has been added to the sharing queue.")]
        [IFWComposer(IsBrowsable = true, DisplayedName = "Sharing queue item added", Category = "Sharing queue", SubCategory = " ", Family = " ", Description = "Raised when an item has been added to the sharing queue.")]
        public event IFWTreeEventHandler ExportSelectionItemAdded
        {
            // The event has no delegate field of its own; add and remove forward to the base
            // tree-event registry keyed by the static descriptor.
            add { AddTreeEventHandler(ExportSelectionItemAddedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ExportSelectionItemAddedTreeEvent, value); }
        }

        protected void RaiseExportSelectionItemAdded()
        {
            // This instance is passed as the event source.
            RaiseEvent(new IFWTreeEventArgs(ExportSelectionItemAddedTreeEvent, this));
        }

        #endregion

        #region Sharing queue item removed

        public static IFWTreeEvent ExportSelectionItemRemovedTreeEvent = new IFWTreeEvent("ExportSelectionItemRemoved", IFWRoutingMode.Direct);

        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when item has been removed from the sharing queue.")]
        [IFWComposer(IsBrowsable = true, DisplayedName = "Sharing queue item removed", Category = "Sharing queue", SubCategory = " ", Family = " ", Description = "Raised when item has been removed from the sharing queue.")]
        public event IFWTreeEventHandler ExportSelectionItemRemoved
        {
            add { AddTreeEventHandler(ExportSelectionItemRemovedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ExportSelectionItemRemovedTreeEvent, value); }
        }

        protected void RaiseExportSelectionItemRemoved()
        {
            RaiseEvent(new IFWTreeEventArgs(ExportSelectionItemRemovedTreeEvent, this));
        }

        #endregion

        #region Sharing queue cleared

        public static IFWTreeEvent ExportSelectionClearedTreeEvent = new IFWTreeEvent("ExportSelectionCleared", IFWRoutingMode.Direct);

        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when sharing queue selection is cleared.")]
        [IFWComposer(IsBrowsable = true, DisplayedName = "Sharing queue cleared", Category = "Sharing queue", SubCategory = " ", Family = " ", Description = "Raised when sharing queue selection is cleared.")]
        public event IFWTreeEventHandler ExportSelectionCleared
        {
            add { AddTreeEventHandler(ExportSelectionClearedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ExportSelectionClearedTreeEvent, value); }
        }

        protected void RaiseExportSelectionCleared()
        {
            RaiseEvent(new IFWTreeEventArgs(ExportSelectionClearedTreeEvent, this));
        }

        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// The list must not be null, because the constructor subscribes to it immediately.
        /// </summary>
        public IFWExternalAssetExportDecorator(IIFWServicesLocator refServicesLocator, IIFWExportSelectionList refExportSelectionList)
        {
            ServicesLocator = refServicesLocator;

            m_refExportSelectionList = refExportSelectionList;
            // From here on, each count change on the list goes through
            // OnExportSelectionListCountChanged, which keeps ItemsCount in step.
            m_refExportSelectionList.CountChanged += OnExportSelectionListCountChanged;
        }
        #endregion

        #region Public Methods

        [IFWViewModelInterfaceMethod(Description = "AddAssetToExport")]
        [IFWComposer(IsBrowsable = false, DisplayedName = "AddAssetToExport", Category = "Sharing queue", SubCategory = "", Family = " ", Description = "[WORDING]AddAssetToExport")]
        public void AddAssetToExport([IFWComposer(IsBrowsable = true, Description = "Asset name", DisplayedName = "Asset name")] [IFWViewModelInterfaceMethodArgument(Description = "Asset name")] string strAssetName)
        {
            // Name lookup needs both a locator and a registered naming service; otherwise an error
            // is logged and nothing is queued.
            if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWVisualNamingService>())
            {
                var _refVisualNamingService = ServicesLocator.Resolve<IIFWVisualNamingService>();
                IFWVisualVM _refVisualVM = _refVisualNamingService.GetVisualByName(strAssetName);
                if (_refVisualVM != null)
                {
                    // Parts are tried in the order Domain, Visual, Container, and the first that
                    // implements IIFWExportable with AllowExport true is kept; for example, a
                    // Domain part with AllowExport false and a Visual part that is not exportable
                    // lead to the Container part.
                    IIFWExportable _refIFWExportable = _refVisualVM.GetPart(IFWCompositePartTypes.Domain) as IIFWExportable;

                    if (_refIFWExportable == null || !_refIFWExportable.AllowExport)
                    {
                        _refIFWExportable = _refVisualVM.GetPart(IFWCompositePartTypes.Visual) as IIFWExportable;

                        if (_refIFWExportable == null || !_refIFWExportable.AllowExport)
                        {
                            _refIFWExportable = _refVisualVM.GetPart(IFWCompositePartTypes.Container) as IIFWExportable;
                        }
                    }

                    // The Container part may also be missing or not allowed, so the result is
                    // checked once more; failure is only logged, with no exception.
                    if (_refIFWExportable != null && _refIFWExportable.AllowExport)
                    {
                        m_refExportSelectionList.AddToSelection(_refIFWExportable);
                    }
                    else
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "AddAssetToExport: the visual called '" + strAssetName + "' is not exportable");
                    }
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "AddAssetToExport: can't find a visual called '" + strAssetName + "'");
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "AddAssetToExport: you have to add 'IIFWVisualNamingService' service to be able to find the visual called '" + strAssetName + "'");
            }
        }

        [IFWViewModelInterfaceMethod(Description = "RemoveAssetFromExport")]
        [IFWComposer(IsBrowsable = false, DisplayedName = "RemoveAssetFromExport", Category = "Sharing queue", SubCategory = "", Family = " ", Description = "[WORDING]RemoveAssetFromExport")]
        public void RemoveAssetFromExport([IFWComposer(IsBrowsable = true, Description = "Asset name", DisplayedName = "Asset name")] [IFWViewModelInterfaceMethodArgument(Description = "Asset name")] string strAssetName)
        {
            if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWVisualNamingService>())
            {
                var _refVisualNamingService = ServicesLocator.Resolve<IIFWVisualNamingService>();
                IFWVisualVM _refVisualVM = _refVisualNamingService.GetVisualByName(strAssetName);
                if (_refVisualVM != null)
                {
                    // Here the part is resolved with GetFirstExportablePart instead of probing
                    // Domain, Visual and Container in this method.
                    IIFWExportable _refIFWExportable = _refVisualVM.GetFirstExportablePart();

                    // When the part is missing or not allowed to export, nothing is removed and an
                    // error is logged.
                    if (_refIFWExportable != null && _refIFWExportable.AllowExport)
                    {
                        m_refExportSelectionList.RemoveFromSelection(_refIFWExportable);
                    }
                    else
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "RemoveAssetFromExport: the visual called '" + strAssetName + "' is not exportable");
                    }
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "RemoveAssetFromExport: can't find a visual called '" + strAssetName + "'");
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "RemoveAssetFromExport: you have to add 'IIFWVisualNamingService' service to be able to find the visual called '" + strAssetName + "'");
            }
        }

        [IFWViewModelInterfaceMethod(Description = "Clear the sharing queue of all items.")]
        [IFWComposer(IsBrowsable = true, DisplayedName = "Clear sharing queue", Category = "Sharing queue", SubCategory = "", Family = " ", Description = "Clear the sharing queue of all items.")]
        public void ClearExportSelection()
        {
            // After Dispose the list is null, and clearing then returns silently.
            if (m_refExportSelectionList == null)
            {
                return;
            }

            m_refExportSelectionList.ClearSelection();
        }

        /// <summary>
        /// The caller supplies the target component, the dynamic method name and the key under
        /// which the selection data is passed. The caller's dictionary is modified in place. The
        /// method returns null when no list is held; otherwise it returns the dynamic method's
        /// result.
        /// </summary>
        internal object Export(IFWAbstractDynamicDCVM externalAssetInstance, string strExportMethodName, string exportMethodSelectionParameterName, Dictionary<string, object> dicParameters)
        {
            if (m_refExportSelectionList == null)
            {
                return null;
            }

            var _refExportedData = m_refExportSelectionList.GetExportedData();
            // The indexer overwrites any existing entry under the same key instead of throwing.
            dicParameters[exportMethodSelectionParameterName] = _refExportedData;
            var _refExportResult = externalAssetInstance.InvokeDynamicMethod(strExportMethodName, dicParameters);

            if (ClearAfterExport)
            {
                // && binds tighter than ||, so the list is cleared when the result is true or
                // null. Example: true or null clears it, while false or a string result leaves the
                // queue untouched.
                if (_refExportResult is bool && ((bool)_refExportResult) || _refExportResult == null)
                {
                    m_refExportSelectionList.ClearSelection();
                }
            }

            return _refExportResult;
        }

        #endregion

        #region Protected Methods

        public override void Dispose()
        {
            ServicesLocator = null;
            // Unsubscribing first removes the list's reference to this instance through the
            // handler; it must happen before the field is nulled.
            m_refExportSelectionList.CountChanged -= OnExportSelectionListCountChanged;
            m_refExportSelectionList = null;

            base.Dispose();
        }

        protected virtual void OnExportSelectionListCountChanged(IFWTreeViewModel refSource, IFWCountChangedEventArgs args)
        {
            // The previous mirror value is kept so the new count can be compared against it.
            var _refOldCount = ItemsCount;
            // ItemsCount is taken from the list's Count property, cast to int, while the
            // comparisons below use args.Count.
            ItemsCount = (int)m_refExportSelectionList.Count;
            // Example: old count 2 and args.Count 3 raises added; old count 2 and args.Count 1
            // raises removed.
            if (args.Count > _refOldCount)
            {
                RaiseExportSelectionItemAdded();
            }

            if (args.Count < _refOldCount)
            {
                RaiseExportSelectionItemRemoved();
            }

            // Cleared is raised whenever the count reaches zero, including removal of the last
            // single item. In that case it follows the removed event, so an old count of 1 and a
            // new count of 0 raises both events.
            if (args.Count == 0)
            {
                RaiseExportSelectionCleared();
            }
        }

        #endregion
    }
}
