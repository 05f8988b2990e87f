/*
 * Presents one external asset as a draggable list item. Assigning ExternalAsset runs
 * HandleExternalAssetChanged, which moves references, model and descriptor subscriptions, name,
 * tooltip, category, icon, drop ability and availability from the old asset to the new one. The
 * setter then raises the property notification and the ExternalAssetChanged event. Item selection
 * is mirrored to the selection service, and a rename is checked against the other assets' names
 * before it is written to the asset model as an undoable action. The AddToSpace command, which is
 * also the double-click command, adds the asset's view only while a space is selected. Dispose
 * detaches the handlers and clears the asset.
 */
namespace SellaNex.Composer.ExternalAssets.InstancesList
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using ComposerVM = Common;
    using Contracts = SellaNex.Composer.Contracts;
    using ContractsServices = SellaNex.Composer.Contracts.Services;
    using CrossReference = SellaNex.Composer.Common.Referencing.CrossReferences;
    using Extensibility = SellaNex.Composer.Extensibility;
    using IFW = SellaNex;
    using Licensing = SellaNex.Licensing;
    using Model = SellaNex.Presentation.Model;
    using ViewModel = SellaNex.MVVM.ViewModel;
    using Workspace = SellaNex.Composer.Common.Workspace;

    public class InterfaceAssetItemVM : AbstractInterfaceAssetItemVM, ComposerVM.Workspace.Panels.IDraggablePanelItemVM
    {
        /// <summary>
        /// Holds the wrapped asset, which is null after Dispose.
        /// </summary>
        protected ComposerVM.DesignLocalExternalAssetVM m_refExternalAsset;
        public ComposerVM.DesignLocalExternalAssetVM ExternalAsset
        {
            get
            {
                return m_refExternalAsset;
            }
            set
            {
                ComposerVM.DesignLocalExternalAssetVM refOldValue = m_refExternalAsset;
                // The comparison is by reference. The hook runs before the notification and the
                // event, so observers see the item's derived state already updated.
                if (m_refExternalAsset != value)
                {
                    m_refExternalAsset = value;
                    HandleExternalAssetChanged(refOldValue, m_refExternalAsset);
                    NotifyPropertyChanged("ExternalAsset");
                    RaiseExternalAssetChanged(refOldValue, m_refExternalAsset);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<ComposerVM.DesignLocalExternalAssetVM> ExternalAssetChanged;
        protected void RaiseExternalAssetChanged(ComposerVM.DesignLocalExternalAssetVM refOldValue, ComposerVM.DesignLocalExternalAssetVM refNewValue)
        {
            if (ExternalAssetChanged != null)
            {
                ExternalAssetChanged(this, new ViewModel.IFWPropertyChangedEventArgs<ComposerVM.DesignLocalExternalAssetVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Set from the asset type's CanBeAddedToSpace. It is false when the asset has no type,
        /// when its definition has errors, or after the asset has been replaced.
        /// </summary>
        protected bool m_refCanBeDropped;
        public bool CanBeDropped
        {
            get
            {
                return m_refCanBeDropped;
            }
            set
            {
                if (m_refCanBeDropped != value)
                {
                    m_refCanBeDropped = value;
                    NotifyPropertyChanged("CanBeDropped");
                }
            }
        }

        /// <summary>
        /// Refreshed from the license service's edition level on every UpdateAvailability call.
        /// </summary>
        protected string m_refLicense = "";
        public string License
        {
            get
            {
                return m_refLicense;
            }
            set
            {
                if (m_refLicense != value)
                {
                    m_refLicense = value;
                    NotifyPropertyChanged("License");
                }
            }
        }
        
        /// <summary>
        /// The constructor sets this to the wrapped asset itself. Setting it raises both the
        /// property notification and DraggedDataChanged.
        /// </summary>
        protected object m_refDraggedData;
        public object DraggedData
        {
            get
            {
                return m_refDraggedData;
            }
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
        public event ViewModel.IFWPropertyChangedEventHandler<object> DraggedDataChanged;
        protected void RaiseDraggedDataChanged(object refOldValue, object refNewValue)
        {
            if (DraggedDataChanged != null)
            {
                DraggedDataChanged(this, new ViewModel.IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Starts as true and is not changed anywhere in this class.
        /// </summary>
        protected bool m_refCanBeDragged = true;
        public bool CanBeDragged
        {
            get
            {
                return m_refCanBeDragged;
            }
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
        public event ViewModel.IFWPropertyChangedEventHandler<bool> CanBeDraggedChanged;
        protected void RaiseCanBeDraggedChanged(bool refOldValue, bool refNewValue)
        {
            if (CanBeDraggedChanged != null)
            {
                CanBeDraggedChanged(this, new ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Always null, so no ghost key is offered for a drag.
        /// </summary>
        public string DragGhostKey
        {
            get
            {
                return null;
            }
        }

        public ViewModel.IFWDelegateCommand AddToSpace { get; protected set; }

        protected Extensibility.IKeyShortCutService m_refKeyshortcutService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">The IFW services locator</param>
        /// <param name="refExternalAsset">The design time external asset</param>
        public InterfaceAssetItemVM(IFW.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, ComposerVM.DesignLocalExternalAssetVM refExternalAsset)
            : base(refServicesLocator)
        {
            // This assignment runs the virtual HandleExternalAssetChanged before the rest of the
            // constructor, so name, category, indicators and availability are ready before the
            // command is created.
            ExternalAsset = refExternalAsset;
            // This second Name listener works on the standard PropertyChanged event, while
            // HandleExternalAssetChanged also subscribes to ModelPropertyModified. This one is
            // added only for the asset given here and is removed in Dispose.
            if (ExternalAsset != null && ExternalAsset.Model != null)
            {
                ExternalAsset.Model.PropertyChanged += ExternalAsset_PropertyChanged;
            }

            AddToSpace = new ViewModel.IFWDelegateCommand(ExecuteAddToSpace, CanExecuteAddToSpace);
            // A double click runs the same command as an explicit add to space.
            DoubleClickedCommand = AddToSpace;
            // UpdateSelection reads ExternalAsset.IsSelected, so the asset must not be null
            // whenever a selection service is present.
            UpdateSelection();
            DraggedData = ExternalAsset;
        }

        protected void ExternalAsset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The asset and model are checked again because the handler can fire after
            // ExternalAsset has been cleared.
            if (e.PropertyName == "Name" && ExternalAsset != null && ExternalAsset.Model != null)
            {
                Name = ExternalAsset.Model.Name;
            }
        }

        protected void ExecuteAddToSpace(object param)
        {
            // The item is selected first. The space check is then run here again rather than
            // relying only on the command's CanExecute.
            IsSelected = true;
            if (CanExecuteAddToSpace(null))
            {
                // Adding the view is wrapped in a single undo action, so one undo removes it.
                Extensibility.Helpers.UndoHelper.TryStartActionRecording(ServicesLocator, "Add IA to space");
                ExternalAsset.AddViewToSelection();
                Extensibility.Helpers.UndoHelper.TryStopActionRecording(ServicesLocator);
            }
        }

        /// <summary>
        /// Resolves the selection service on each call. It returns true only when the current
        /// sequence-or-space selection is a SpaceModel, so a selected sequence or no selection
        /// gives false.
        /// </summary>
        protected bool CanExecuteAddToSpace(object param)
        {
            ContractsServices.ISelectionService oSelectionService = ServicesLocator.Resolve<ContractsServices.ISelectionService>();
            if (oSelectionService.GetSelectedSequenceOrSpace() is Model.Visuals.SpaceModel)
            {
                return true;
            }
            return false;
        }        

        protected override void ExecuteDeleteCommand(object param)
        {
            Extensibility.Contracts.ICopyPasteService oCopyPasteService = ServicesLocator.Resolve<Extensibility.Contracts.ICopyPasteService>();

            List<ContractsServices.ISelectableObject> refObjectsToDelete = new List<ContractsServices.ISelectableObject>();
            // Only the wrapped asset is deleted, as a one-element list passed to the copy/paste
            // service's Delete command.
            refObjectsToDelete.Add(ExternalAsset);
            oCopyPasteService.Delete.Execute(refObjectsToDelete);
        }

        /// <summary>
        /// Mirrors the item's selection into the selection service. A call is made only when the
        /// asset's state differs, and nothing is sent while UpdateSelection holds
        /// m_bIgnoreSelectionChanges.
        /// </summary>
        protected override void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (m_refSelectionService == null)
            {
                return;
            }

            if (m_bIgnoreSelectionChanges)
            {
                return;
            }

            if (refNewValue)
            {
                if (!ExternalAsset.IsSelected)
                {
                    m_refSelectionService.Select(ExternalAsset, true);
                }
            }
            else
            {
                if (ExternalAsset.IsSelected)
                {
                    m_refSelectionService.Unselect(ExternalAsset);
                }
            }
        }

        protected override void HandleNameChanged(string refOldValue, string refNewValue)
        {
            base.HandleNameChanged(refOldValue, refNewValue);
            if (ServicesLocator != null && ExternalAsset != null && ExternalAsset.Model != null)
            {
                bool bStartedRecording = false;

                // Recording starts only when no undo action is open, so a rename inside a larger
                // action joins it. Only a recording started here is stopped.
                if (!Extensibility.Helpers.UndoHelper.IsRecordingAction(ServicesLocator))
                {
                    bStartedRecording = Extensibility.Helpers.UndoHelper.TryStartActionRecording(ServicesLocator, "Set IA name");
                }

                ServicesLocator.Resolve<Contracts.Services.IPresentationService>().SetModelPropertyValueByName(ExternalAsset.Model, "Name", m_refName);

                if (bStartedRecording)
                {
                    Extensibility.Helpers.UndoHelper.TryStopActionRecording(ServicesLocator);
                }
            }
        }

        /// <summary>
        /// Rejects a name that another asset in the presentation already uses. For example,
        /// renaming "A" to "B" while a different asset is named "B" logs a warning and returns
        /// false. Renaming an asset to its own current name finds this same asset, so the check
        /// falls through to the base rule. When there is no presentation service or presentation,
        /// only the base rule applies.
        /// </summary>
        protected override bool ValidateNameChange(string refOldValue, string refRequestedValue)
        {
            if (ServicesLocator != null && ServicesLocator.HasService<Contracts.Services.IPresentationService>())
            {
                ComposerVM.DesignLocalPresentationVM oPresentationVM = ServicesLocator.Resolve<Contracts.Services.IPresentationService>().Presentation;
                if (oPresentationVM != null)
                {
                    ComposerVM.DesignLocalExternalAssetVM refExternalAssetWithNewName = oPresentationVM.GetExternalAsset(refRequestedValue);
                    if (refExternalAssetWithNewName != null && refExternalAssetWithNewName != ExternalAsset)
                    {
                        // another IA has already this name
                        IFW.Helpers.IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "'" + refRequestedValue + "' is a name used by antoher interface asset.");

                        // On rejection the item stays in renaming mode, and Name is re-notified so
                        // bound views read the unchanged name again.
                        IsRenaming = true;
                        NotifyPropertyChanged("Name");
                        return false;
                    }
                }
            }

            return base.ValidateNameChange(refOldValue, refRequestedValue);
        }

        protected override void UpdateSelection()
        {
            if (m_refSelectionService != null)
            {
                m_bIgnoreSelectionChanges = true;
                IsSelected = ExternalAsset.IsSelected;
                m_bIgnoreSelectionChanges = false;
            }
        }

        /// <summary>
        /// The old asset is released before the new one is attached: both its handlers are removed,
        /// the item is marked not droppable, its indicators are dropped and its reference is
        /// removed. For a new asset, the category is taken from the first usable source: the
        /// descriptor's Category if it is not blank, else the descriptor's Name, else the asset
        /// type's Name. For example, a descriptor Category of "  " falls back to the descriptor
        /// Name. When the asset has no type or its definition has errors, the category is "Error"
        /// and dropping is off.
        /// </summary>
        protected virtual void HandleExternalAssetChanged(ComposerVM.DesignLocalExternalAssetVM refOldValue, ComposerVM.DesignLocalExternalAssetVM refNewValue)
        {
            if (refOldValue != null)
            {
                if (refOldValue.ExternalAssetType != null && refOldValue.ExternalAssetType.Catalog != null && refOldValue.ExternalAssetType.Catalog.Descriptor != null)
                {
                    refOldValue.ExternalAssetType.Catalog.Descriptor.AvailabilityInfoChanged -= OnDescriptorAvailabilityInfoChanged;
                }
                if (refOldValue.Model != null)
                {
                    refOldValue.Model.ModelPropertyModified -= OnModelPropertyModified_Model;
                }
                CanBeDropped = false;
                Indicators = null;

                refOldValue.RemoveReference("EALI_EA");
            }

            if (refNewValue != null)
            {
                Indicators = new CrossReference.CrossReferenceIndicatorsVM(ServicesLocator, refNewValue);
                if (refNewValue.ExternalAssetType != null)
                {
                    Tooltip = refNewValue.ExternalAssetType.Name;
                }
                // The reference key must match the one removed above, so each asset holds exactly
                // one reference from this item while it is attached.
                refNewValue.AddReference("EALI_EA");
                Name = refNewValue.Name;
                if (refNewValue.ExternalAssetType != null && !(refNewValue.Definition as ComposerVM.DesignLocalExternalAssetDefinitionVM).HasErrors)
                {
                    if (refNewValue.ExternalAssetType.Catalog != null && refNewValue.ExternalAssetType.Catalog.Descriptor != null)
                    {
                        if (!string.IsNullOrWhiteSpace(refNewValue.ExternalAssetType.Catalog.Descriptor.Category))
                        {
                            Category = refNewValue.ExternalAssetType.Catalog.Descriptor.Category;
                        }
                        else
                        {
                            Category = refNewValue.ExternalAssetType.Catalog.Descriptor.Name;
                        }
                        // Only assets with a descriptor subscribe to availability changes, and the
                        // unsubscribe above checks for the same chain.
                        refNewValue.ExternalAssetType.Catalog.Descriptor.AvailabilityInfoChanged += OnDescriptorAvailabilityInfoChanged;
                    }
                    else
                    {
                        Category = refNewValue.ExternalAssetType.Name;
                    }
                    CanBeDropped = refNewValue.ExternalAssetType.CanBeAddedToSpace;
                    Icon = refNewValue.ExternalAssetType.Icon;
                }
                else
                {
                    Category = "Error";
                    CanBeDropped = false;
                }
                if (refNewValue.Model != null)
                {
                    refNewValue.Model.ModelPropertyModified += OnModelPropertyModified_Model;
                }

                // Runs last, after the descriptor subscription, so the initial availability and
                // license are set for the new asset.
                UpdateAvailability();
            }
        }

        private void OnDescriptorAvailabilityInfoChanged(object sender, EventArgs eventArgs)
        {
            UpdateAvailability();
        }

        /// <summary>
        /// Only Name changes are applied. A null new value becomes an empty string.
        /// </summary>
        private void OnModelPropertyModified_Model(ViewModel.TreeViewModel.IFWTreeViewModel refSource, Model.Common.ModelPropertyModifiedEventArgs refArgs)
        {
            if (refArgs.PropertyName == "Name")
            {
                Name = refArgs.NewValue == null ? string.Empty : refArgs.NewValue.ToString();
            }
        }

        /// <summary>
        /// IsAvailable comes from the descriptor's AvailabilityInfo. If any link from asset to type
        /// to catalog to descriptor is missing, the item is treated as available.
        /// </summary>
        protected void UpdateAvailability()
        {
            if (ExternalAsset != null && ExternalAsset.ExternalAssetType != null
                && ExternalAsset.ExternalAssetType.Catalog != null && ExternalAsset.ExternalAssetType.Catalog.Descriptor != null)
            {
                IsAvailable = ExternalAsset.ExternalAssetType.Catalog.Descriptor.AvailabilityInfo.IsAvailable;                
            }
            else
            {
                IsAvailable = true;
            }

            License = Licensing.IFWLicenseService.Instance.EditionLevel;
        }

        #region IDisposable

        public override void Dispose()
        {
            // The command is cleared, and the PropertyChanged handler added in the constructor is
            // removed while ExternalAsset still refers to the asset. Setting the asset to null
            // then runs HandleExternalAssetChanged, which releases its other subscriptions and its
            // reference before base disposal.
            AddToSpace = null;
            if (ExternalAsset != null && ExternalAsset.Model != null)
            {
                ExternalAsset.Model.PropertyChanged -= ExternalAsset_PropertyChanged;
            }
            ExternalAsset = null;
            base.Dispose();
        }
        #endregion
    }
}
