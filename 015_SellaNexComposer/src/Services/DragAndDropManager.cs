/*
 * Coordinates drag and drop in the composer. UI code records the dragged payload with
 * SetDraggedData and the landing spot with SetDropTarget, then runs the Drop or
 * CreateCollectionFromDroppedData command. ExecuteDropCommand picks a Drop* helper by the
 * payload's runtime type; the helper calls the presentation, stencil, copy-paste or
 * resources-library services. The command wraps that work in one undo action, selects the models
 * it created and clears the shared drag state through ResetData. Dropped file paths are split into
 * spreadsheets, which are handed off through the ExcelFilesDropped event, and other paths, which
 * are imported as resources; rejected paths are reported in message boxes.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Toolbox;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Utilities;
using SellaNex.Composer.ViewModel;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using SellaNex.Composer.Common.Workspace.Panels;
namespace SellaNex.Composer.Services
{
    /// <summary>
    /// A service class used to handle drag and drop logic.
    /// </summary>
    public class DragAndDropManager:IDragAndDropManager
    {
        #region Fields
        /// <summary>
        /// Per-item step used when several resources land on one position: resource i is shifted by
        /// i times this value in both x and y, so the third resource (i = 2) is placed 40, 40 away
        /// from the drop point.
        /// </summary>
        private const double m_dDropOffset = 20;

        /// <summary>
        /// Service references resolved once in the constructor. Both commands return early if the
        /// presentation or selection reference is null, and the copy-paste and stencil references
        /// are checked before use.
        /// </summary>
        private IPresentationService refPresentationService;
        private ISelectionService refSelectionService;
        private IStencilsService refStencilsService;
        private IDesignCompositeManager refDesignCompositeManager;
        private ICopyPasteService refCopyPasteService;

        private Dictionary<DropTargetType, List<Type>> m_mapDropTargetToAllowedTypes = new Dictionary<DropTargetType, List<Type>>()
        {
            {
                DropTargetType.Scene,
                new List<Type>()
                {
                    typeof(ToolboxItemDefinitionVM),
                    typeof(DesignResourceDefinition),
                    typeof(List<DesignResourceDefinition>),
                    typeof(DaxFileVM),
                    typeof(DesignLocalExternalAssetVM),
                    typeof(IPanelItemVM)
                }
            },
            {
                DropTargetType.SpaceContent,
                new List<Type>()
                {
                    typeof(ToolboxItemDefinitionVM),
                    typeof(DesignResourceDefinition),
                    typeof(List<DesignResourceDefinition>),
                    typeof(DaxFileVM),
                    typeof(IFWObservableCollection<ISelectableObject>)
                }
            },
            {
                DropTargetType.ContentLibrary, new List<Type>(){ }
            },
            {
                DropTargetType.Spaces,
                new List<Type>()
                {
                    typeof(DesignLocalSpaceVM),
                    typeof(DesignLocalSequenceVM)
                }
            },
            {
                DropTargetType.InterfaceAssetInstances,
                new List<Type>()
                {
                    typeof(IPanelItemVM)
                }
            },
            {
                DropTargetType.PropertyPanel,
                new List<Type>()
                {
                    typeof(NamedValueViewVM)
                }
            }
        };
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the DragAndDropManager class.
        /// </summary>
        /// <param name="refServicesLocator">The application's services locator.</param>
        public DragAndDropManager(IIFWServicesLocator refServicesLocator)
        {
            // The locator is stored first because the resolves below and later helpers such as
            // AddResourcesFromPath go through this property.
            this.ServicesLocator = refServicesLocator;

            refPresentationService = this.ServicesLocator.Resolve<IPresentationService>();
            refSelectionService = this.ServicesLocator.Resolve<ISelectionService>();
            refStencilsService = this.ServicesLocator.Resolve<IStencilsService>();
            refDesignCompositeManager = this.ServicesLocator.Resolve<IDesignCompositeManager>();
            refCopyPasteService = this.ServicesLocator.Resolve<ICopyPasteService>();

            // Drop is enabled according to AllowDrop through CanExecuteDropCommand.
            // CreateCollectionFromDroppedData reports itself as always executable.
            this.Drop = new IFWDelegateCommand(ExecuteDropCommand, CanExecuteDropCommand);
            this.CreateCollectionFromDroppedData = new IFWDelegateCommand(ExecuteCreateCollectionFromDroppedDataCommand, CanExecuteCreateCollectionFromDroppedDataCommand);
        }
        #endregion

        #region IFWService Members

        /// <summary>
        /// Assigning a different locator later does not refresh the five cached service fields.
        /// Methods that call Resolve directly, such as AddResource and DropComposites, do use the
        /// new locator.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        #endregion

        #region Fields
        /// <summary>
        /// The dragged data
        /// </summary>
        protected object m_refDraggedData;
        /// <summary>
        /// The drop target
        /// </summary>
        protected DropTarget m_refDropTarget;
        /// <summary>
        /// The skip automatic drop
        /// </summary>
        protected bool m_refSkipAutomaticDrop;
        /// <summary>
        /// The allow drop
        /// </summary>
        protected bool m_bAllowDrop = true;
        /// <summary>
        /// The focus on dragged element
        /// </summary>
        protected bool m_bIsDraggableItemFocused;

        #endregion

        #region Properties

        /// <summary>
        /// The runtime type of this payload decides which drop branch runs. A null payload turns
        /// both commands into no-ops. No change notification is raised when it is set.
        /// </summary>
        public object DraggedData
        {
            get { return this.m_refDraggedData; }
            set
            {
                if (this.m_refDraggedData != value)
                {
                    this.m_refDraggedData = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets the drop target.
        /// </summary>
        /// <value>
        /// The drop target.
        /// </value>
        public DropTarget DropTarget
        {
            get
            {
                return this.m_refDropTarget;
            }
            set
            {
                if (this.m_refDropTarget != value)
                {
                    this.m_refDropTarget = value;
                }
            }
        }

        /// <summary>
        /// When true, ExecuteDropCommand returns before touching any model. The next ResetData then
        /// clears only this flag and keeps DraggedData and DropTarget for the caller to act on.
        /// </summary>
        public bool SkipAutomaticDrop
        {
            get
            {
                return this.m_refSkipAutomaticDrop;
            }
            set
            {
                if (this.m_refSkipAutomaticDrop != value)
                {
                    this.m_refSkipAutomaticDrop = value;
                }
            }
        }

        /// <summary>
        /// Backs the Drop command's CanExecute. It starts as true, so drops are enabled until a
        /// caller turns them off.
        /// </summary>
        public bool AllowDrop
        {
            get { return this.m_bAllowDrop; }
            set
            {
                if (this.m_bAllowDrop != value)
                {
                    this.m_bAllowDrop = value;
                }
            }
        }

        /// <summary>
        /// Only stored here. ResetData sets it back to false at the end of every drop.
        /// </summary>
        public bool IsDraggableItemFocused
        {
            get { return this.m_bIsDraggableItemFocused; }
            set
            {
                if (this.m_bIsDraggableItemFocused != value)
                {
                    this.m_bIsDraggableItemFocused = value;
                }
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Created in the constructor. The protected setter lets a derived class install a
        /// different command.
        /// </summary>
        public IFWDelegateCommand Drop
        {
            get;
            protected set;
        }

        /// <summary>
        /// Groups the dragged resources or files into a new collection at the drop position; see
        /// ExecuteCreateCollectionFromDroppedDataCommand.
        /// </summary>
        public IFWDelegateCommand CreateCollectionFromDroppedData
        {
            get;
            protected set;
        }

        #endregion
        #region Events
        /// <summary>
        /// Occurs when drag is started.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<object>> DragStarted;
        /// <summary>
        /// Raises the drag started event.
        /// </summary>
        /// <param name="refArgument">The ref argument.</param>
        public void RaiseDragStarted(object refArgument)
        {
            // The argument is wrapped in generic event args and the event is raised synchronously
            // on the caller's thread. Nothing happens when there are no subscribers.
            if (this.DragStarted != null)
                this.DragStarted(this, new IFWGenericEventArgs<object>(refArgument));

        }

        /// <summary>
        /// Occurs when drag is entered.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<object>> DragEntered;

        /// <summary>
        /// Raises the drag entered event.
        /// </summary>
        /// <param name="refDropZone">The ref drop zone.</param>
        public void RaiseDragEntered(object refDropZone)
        {
            if (this.DragEntered != null)
                this.DragEntered(this, new IFWGenericEventArgs<object>(refDropZone));
        }


        /// <summary>
        /// Occurs when drag moved over.
        /// </summary>
        public event DragEventHandler DragMovedOver;

        /// <summary>
        /// The WPF DragEventArgs instance is forwarded unchanged, so every handler reads and
        /// modifies the same object the caller holds.
        /// </summary>
        public void RaiseDragMovedOver(DragEventArgs args)
        {
            if (this.DragMovedOver != null)
                this.DragMovedOver(this, args);
        }


        /// <summary>
        /// Occurs when drag left.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<object>> DragLeft;

        public void RaiseDragLeft(object refDropZone)
        {
            if (this.DragLeft != null)
                this.DragLeft(this, new IFWGenericEventArgs<object>(refDropZone));
        }

        /// <summary>
        /// Occurs when item is dropped.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<object>> ItemDropped;
        /// <summary>
        /// The drop zone passed in is forwarded as is. This class never raises ItemDropped itself.
        /// </summary>
        public void RaiseItemDropped(object refDropZone)
        {
            if (this.ItemDropped != null)
                this.ItemDropped(this, new IFWGenericEventArgs<object>(refDropZone));
        }

        /// <summary>
        /// Raised by ExecuteDropCommand for panel-item payloads before the target and skip checks.
        /// Listeners therefore hear about such drops even when no model change follows.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<IPanelItemVM>> PanelItemDropped;

        public void RaisePanelItemDropped(IPanelItemVM refItem)
        {
            if (PanelItemDropped != null)
                PanelItemDropped(this, new IFWGenericEventArgs<IPanelItemVM>(refItem));
        }

        /// <summary>
        /// Occurs when drag is completed.
        /// </summary>
        public event EventHandler DragCompleted;

        /// <summary>
        /// Raises the drag completed.
        /// </summary>
        public void RaiseDragCompleted()
        {
            // This class never raises DragCompleted, DragEnded or DragCanceled itself; each is
            // raised only through its public Raise method.
            if (this.DragCompleted != null)
                this.DragCompleted(this, new EventArgs());
        }

        /// <summary>
        /// Occurs when drag ended.
        /// </summary>
        public event EventHandler DragEnded;

        /// <summary>
        /// Raises the drag ended event.
        /// </summary>
        public void RaiseDragEnded()
        {
            if (this.DragEnded != null)
                this.DragEnded(this, new EventArgs());
        }

        /// <summary>
        /// Occurs when drag canceled.
        /// </summary>
        public event EventHandler DragCanceled;

        /// <summary>
        /// Raises the drag canceled.
        /// </summary>
        public void RaiseDragCanceled()
        {
            if (this.DragCanceled != null)
                this.DragCanceled(this, new EventArgs());
        }

        /// <summary>
        /// The first list carries spreadsheet paths. The second carries the other dropped paths and
        /// may be null.
        /// </summary>
        public event IFWGenericEventHandler<List<string>, List<string>> ExcelFilesDropped;

        /// <summary>
        /// DropFiles passes additional files only when exactly one spreadsheet was dropped.
        /// Otherwise it leaves the default null.
        /// </summary>
        public void RaiseExcelFilesDropped(List<string> lstExcelFiles, List<string> lstAdditionalFiles = null)
        {
            if(ExcelFilesDropped != null)
                ExcelFilesDropped(this, new IFWGenericEventArgs<List<string>, List<string>>(lstExcelFiles, lstAdditionalFiles));
        }

        #endregion
        #region API
        /// <summary>
        /// Sets the dragged data.
        /// </summary>
        /// <param name="refDraggedObject">The reference dragged object.</param>
        public void SetDraggedData(object refDraggedObject)
        {
            this.DraggedData = refDraggedObject;
        }
        /// <summary>
        /// Sets the drop target.
        /// </summary>
        /// <param name="refTargetModel">The ref target model.</param>
        /// <param name="refTargetPosition">The ref target position.</param>
        /// <param name="nTargetIndex">Index of the n target.</param>
        public void SetDropTarget(object refTargetModel, Point? refTargetPosition = null, int nTargetIndex = -1)
        {
            // A null position means placement by index. The default index of -1 means no index,
            // which DropDesignAccelerator treats as "leave where injected".
            this.DropTarget = new DropTarget(refTargetModel, refTargetPosition, nTargetIndex);
        }

        /// <summary>
        /// Resets the data at the end of the drop actions
        /// </summary>
        public void ResetData()
        {
            // Runs at the end of both commands. With SkipAutomaticDrop set, the payload and target
            // survive one reset and only the flag is cleared. The next reset then clears them.
            this.IsDraggableItemFocused = false;
            if (this.SkipAutomaticDrop)
            {
                this.SkipAutomaticDrop = false;
            }
            else
                {

                this.DraggedData = null;
                this.DropTarget = null;
            }
        }

        /// <summary>
        /// Determines whether [is allowed drop] [the specified reference drop target type].
        /// </summary>
        /// <param name="refDropTargetType">Type of the reference drop target.</param>
        /// <returns>
        ///   <c>true</c> if [is allowed drop] [the specified reference drop target type]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAllowedDrop(DropTargetType refDropTargetType)
        {
            return true;
        }

        #endregion
        #region Private methods
        /// <summary>
        /// Executes the drop command.
        /// </summary>
        /// <param name="refParam">The reference parameter.</param>
        private void ExecuteDropCommand(object refParam)
        {
            // Without the two core services or a payload, nothing is done, not even ResetData, so
            // the previous drag state stays in place.
            if (this.refPresentationService == null || this.refSelectionService == null || this.DraggedData == null )
                return;

            // Panel items are announced before any target check. DaxFileVM payloads are excluded
            // from this notification because they are injected as mashups further down.
            if (DraggedData is IPanelItemVM && !(DraggedData is DaxFileVM))
                RaisePanelItemDropped(DraggedData as IPanelItemVM);

            // A file-path list may continue without a target because spreadsheet handoff needs
            // none. DropResources separately ignores resources when the target is null.
            if (this.DropTarget == null && !(DraggedData is List<string>))
                return;

            // The skip check comes before undo recording starts, so a skipped drop neither opens
            // an undo action nor clears the drag state.
            if (this.SkipAutomaticDrop)
                return;

            // Every model change made by the helpers below is grouped into one undo action named
            // "Drop". It is closed by the TryStopActionRecording call at the end of this method.
            UndoHelper.TryStartActionRecording(this.ServicesLocator, "Drop", null, false);

            // Branches that create nothing selectable, such as external assets, selectables,
            // sequences and properties, leave this list empty, and the current selection is then
            // left unchanged.
            List<CompositeModel> refNewSelection = new List<CompositeModel>();

            // A single resource is wrapped in a one-element list so that both payload shapes share
            // DropResources.
            if (this.DraggedData is DesignResourceDefinition || this.DraggedData is List<DesignResourceDefinition>)
            {
                if (this.DraggedData is DesignResourceDefinition)
                {
                    List<DesignResourceDefinition> drdList = new List<DesignResourceDefinition>() { this.DraggedData as DesignResourceDefinition };
                    this.DropResources(drdList, out refNewSelection);
                }
                else
                    this.DropResources(this.DraggedData as List<DesignResourceDefinition>, out refNewSelection);
            }
                
            else if (this.DraggedData is DaxFileVM)
            {
                ModelsMashupModel refMashup = (this.DraggedData as DaxFileVM).GetMashUp();
                this.DropDesignAccelerator(refMashup, out refNewSelection);                                
            }
            else if (this.DraggedData is ToolboxItemDefinitionVM)
            {
                ModelsMashupModel refMashup = (this.DraggedData as ToolboxItemDefinitionVM).GetToolboxItemData();
                // Toolbox items pass true to ignore collection siblings when injecting; DaxFileVM
                // mashups use the default false.
                this.DropDesignAccelerator(refMashup, out refNewSelection, true);                
            }

            else if (this.DraggedData is DesignLocalExternalAssetVM)
            {
                this.DropExternalAsset(this.DraggedData as DesignLocalExternalAssetVM);
            }

            else if (this.DraggedData is IFWObservableCollection<ISelectableObject>)
            {
                this.DropSelectables(this.DraggedData as IFWObservableCollection<ISelectableObject>);
            }

            else if (this.DraggedData is IDesignLocalSequenceItem)
            {
                this.DropSpaceOrSequence(this.DraggedData as IDesignLocalSequenceItem);
            }
            else if (this.DraggedData is List<string>)
            {
                this.DropFiles(this.DraggedData as List<string>, out refNewSelection);
            }
            else if(this.DraggedData is NamedValueViewVM)
            {
                this.DropProperty(this.DraggedData as NamedValueViewVM);
            }

            if (refNewSelection != null && refNewSelection.Count > 0)
            {
                // External asset models are dropped from the selection only when at least one
                // visual model was created. A mix of a visual and an external asset selects just
                // the visual, while a list of only external assets is selected whole.
                if (refNewSelection.OfType<VisualModel>().Count() > 0)
                {
                    var excizeList = refNewSelection.OfType<ExternalAssetModel>().ToList<ExternalAssetModel>();
                    foreach (var item in excizeList)
                    {
                        refNewSelection.Remove(item);
                    }
                }
                this.refSelectionService.Select(refNewSelection.ToList<AbstractModel>(), true);
            }

            // ResetData runs inside the undo recording, before the action is closed.
            this.ResetData();

            UndoHelper.TryStopActionRecording(this.ServicesLocator, null);

            return;
        }

        /// <summary>
        /// Executes the create collection from dropped data command.
        /// </summary>
        /// <param name="refParam">The reference parameter.</param>
        private void ExecuteCreateCollectionFromDroppedDataCommand(object refParam)
        {
            // Unlike Drop, this command needs the copy-paste service and a drop target as well. If
            // any is missing it returns without resetting state.
            if (this.refPresentationService == null || this.refSelectionService == null || this.refCopyPasteService==null || this.DraggedData == null || this.DropTarget == null)
                return;

            UndoHelper.TryStartActionRecording(this.ServicesLocator, "Create collection", null, false);

            INamedModel lastParent = null;
            // The composite root of the current selection becomes the parent of the new group. The
            // tag passed here must match the one given to RemoveReference just below, which
            // releases the reference once the model has been read.
            var container = refCopyPasteService.GetCompositeRootForTreeManipulations(this.refSelectionService.Selection.ToList(), "DnDM_ExCrCoCm", true);
            if (container != null)
            {
                lastParent = container.GetModel() as INamedModel;
                container.RemoveReference("DnDM_ExCrCoCm");
            }

            // A resource list becomes one group at the drop position and the new collection is
            // selected. Without a parent or a position nothing is created, but the state is still
            // reset.
            if (this.DraggedData is List<DesignResourceDefinition>)
            {
                if (lastParent != null)
                {
                    if (this.DropTarget.TargetPosition != null)
                    {
                        if (this.DropTarget.TargetPosition != null)
                        {
                            Point refTargetPosition = this.DropTarget.TargetPosition.Value;
                            CollectionModel cm = this.refPresentationService.AddGroupFromMultipleResources(lastParent, this.DraggedData as List<DesignResourceDefinition>, refTargetPosition);
                            refSelectionService.Select(cm, true);
                        }
                    }
                }
            }
            else if (this.DraggedData is List<string>)
            {
                List<string> refUnsupportedFiles = new List<string>();
                INamedModel parent2keep = null;
                // Files are imported into the resource library before the parent and position
                // checks. The import and the unsupported-file dialogs happen even when no group is
                // created.
                List<DesignResourceDefinition> refList = this.AddResourcesFromPath(this.DraggedData as List<string>, ref refUnsupportedFiles);

                if (lastParent != null)
                {
                    if (this.DropTarget.TargetPosition != null)
                    {
                        if (this.DropTarget.TargetPosition != null)
                        {
                            Point refTargetPosition = this.DropTarget.TargetPosition.Value;
                            this.refPresentationService.AddGroupFromMultipleResources(lastParent, refList, refTargetPosition);
                            refSelectionService.Select(parent2keep as CompositeModel, true);
                        }
                    }
                }

                this.ManageUnsupportedFiles(refUnsupportedFiles);
            }

            this.ResetData();

            UndoHelper.TryStopActionRecording(this.ServicesLocator, null);
        }
        /// <summary>
        /// Determines whether this instance [can execute drop command] the specified reference parameter.
        /// </summary>
        /// <param name="refParam">The reference parameter.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute drop command] the specified reference parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteDropCommand(object refParam)
        {
            return AllowDrop;
        }

        /// <summary>
        /// Determines whether this instance [can execute create collection from dropped data command] the specified reference parameter.
        /// </summary>
        /// <param name="refParam">The reference parameter.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute create collection from dropped data command] the specified reference parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteCreateCollectionFromDroppedDataCommand(object refParam)
        {
            return true;
        }

        /// <summary>
        /// Drops the resources.
        /// </summary>
        /// <param name="lstResources">The LST resources.</param>
        /// <param name="refNewSelection">The ref new selection.</param>
        private void DropResources(List<DesignResourceDefinition> lstResources, out List<CompositeModel> refNewSelection)
        {
            // The out list is always assigned a fresh instance, so callers get an empty list
            // rather than null when the target is missing.
            refNewSelection = new List<CompositeModel>();

            if (this.DropTarget != null)
            {
                // A non-composite target falls back to the currently selected space. If there is
                // none, nothing is added.
                CompositeModel refTargetComposite = this.DropTarget.TargetModel as CompositeModel;

                if (refTargetComposite == null)
                {
                    refTargetComposite = this.refSelectionService.GetSelectedSpace();
                }

                if (refTargetComposite != null)
                {
                    for (int i = 0; i < lstResources.Count; i++)
                    {
                        DesignResourceDefinition refResourceDefinition = lstResources[i];
                        // Only resources whose model carries a Uri as runtime data are placed.
                        // Other entries, including nulls, are skipped without being reported.
                        if (refResourceDefinition != null && refResourceDefinition.Model != null
                            && refResourceDefinition.Model.RuntimeData is Uri)
                        {
                            string refExtension = Path.GetExtension((refResourceDefinition.Model.RuntimeData as Uri).AbsolutePath);
                            // The asset name is the resource name without extension and with every
                            // "%" removed, so "photo%201.png" becomes "photo201".
                            string refShortName = Path.GetFileNameWithoutExtension(refResourceDefinition.Name);
                            if (refShortName != null) refShortName = refShortName.Replace("%", "");

                            if (this.DropTarget.TargetPosition != null)
                            {
                                if (this.DropTarget.TargetPosition != null)
                            {
                                Point refTargetPosition = this.DropTarget.TargetPosition.Value;
                                // Offsets grow with the list index: resource 0 goes exactly at the
                                // position, resource 1 at +20, +20, and resource 2 at +40, +40.
                                refNewSelection.Add(this.refPresentationService.AddAssetFromResourceWithPosition(refTargetComposite, refResourceDefinition.Model, refShortName, refTargetPosition, i * DragAndDropManager.m_dDropOffset, i * DragAndDropManager.m_dDropOffset));
                                }
                            }
                            else
                            {
                                // For index placement each resource is inserted at the current
                                // index, and the index is then advanced. A drop at index 3 of
                                // three resources fills 3, 4 and 5 in list order. The change to
                                // TargetIndex persists on the shared DropTarget until ResetData.
                                refNewSelection.Add(this.refPresentationService.AddAssetFromResource(refTargetComposite, refResourceDefinition.Model, refShortName, true, this.DropTarget.TargetIndex));
                                this.DropTarget.TargetIndex++;
                            }
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Drops the design accelerator.
        /// </summary>
        /// <param name="refMashup">The reference mashup.</param>
        /// <param name="refNewSelection">The reference new selection.</param>
        /// <param name="bIgnoreCollectionSiblings">if set to <c>true</c>, collection siblings are ignored.</param>
        private void DropDesignAccelerator(ModelsMashupModel refMashup, out List<CompositeModel> refNewSelection, bool bIgnoreCollectionSiblings = false)
        {
            // Relies on DropTarget being non-null, which ExecuteDropCommand guarantees for mashup
            // payloads. The target is tried as a composite, then as a data-source item provider,
            // and finally falls back to the selected space.
            refNewSelection = new List<CompositeModel>();

            AbstractModel refTargetModel = this.DropTarget.TargetModel as CompositeModel;

            if (refTargetModel == null)
            {
                refTargetModel = this.DropTarget.TargetModel as DataSourceCollectionItemProviderModel;
                if (refTargetModel == null)
                    refTargetModel = this.refSelectionService.GetSelectedSpace();
            }

            if (refMashup != null && refTargetModel != null && this.refStencilsService != null)
            {
                // InjectMashup returns the models it added. A null result means nothing is
                // positioned or selected.
                List<AbstractModel> refNewSyncAdds = this.refStencilsService.InjectMashup(refTargetModel, refMashup, null, bIgnoreCollectionSiblings);

                if (refNewSyncAdds != null)
                {
                    if (this.DropTarget.TargetPosition != null)
                    {
                        if (this.DropTarget.TargetPosition != null)
                            {
                            Point refTargetPosition = this.DropTarget.TargetPosition.Value;
                        // All injected containables are given the same drop position; no per-item
                        // offset is applied here.
                        foreach (ContainableVisualModel refContainable in refNewSyncAdds.OfType<ContainableVisualModel>())
                        {
                                this.refPresentationService.ConfigureContainableAtPosition(refContainable, refTargetPosition);
                        }
                    }
                    }
                    else
                    {
                        // An index of -1 leaves the injected containables where InjectMashup put
                        // them.
                        if (this.DropTarget.TargetIndex != -1)
                        {
                            foreach (ContainableVisualModel refContainable in refNewSyncAdds.OfType<ContainableVisualModel>())
                            {
                                this.refPresentationService.ConfigureContainableAtIndex(refContainable, this.DropTarget.TargetIndex);
                            }
                        }
                    }

                    // Only composite models among the additions become the new selection.
                    refNewSelection.AddRange(refNewSyncAdds.OfType<CompositeModel>());
                }
            }
        }

        /// <summary>
        /// Drops the external asset.
        /// </summary>
        /// <param name="refDesignLocalExternalAssetVM">The ref design local external asset vm.</param>
        public void DropExternalAsset(DesignLocalExternalAssetVM refDesignLocalExternalAssetVM)
        {
            // Places the external asset's view on the target composite, or on the selected space
            // as a fallback. Only positioned drops add anything; an index-only drop leaves the
            // model unchanged.
            if (this.DropTarget != null)
            {
                CompositeModel refTargetComposite = this.DropTarget.TargetModel as CompositeModel;

                if (refTargetComposite == null)
                {
                    refTargetComposite = this.refSelectionService.GetSelectedSpace();
                }

                if (refTargetComposite != null)
                {
                    if (this.DropTarget.TargetPosition != null)
                    {
                        if (this.DropTarget.TargetPosition != null)
                        {
                            Point refTargetPosition = this.DropTarget.TargetPosition.Value;
                            refDesignLocalExternalAssetVM.AddViewWithPosition(refTargetComposite, refTargetPosition);

                        }
                    }

                }
            }
        }

        /// <summary>
        /// Drops the selectables.
        /// </summary>
        /// <param name="lstSelectedItems">The LST selected items.</param>
        private void DropSelectables(IFWObservableCollection<ISelectableObject> lstSelectedItems)
        {
            // Splits the dragged selection into local visuals and collection data sources and
            // ignores every other selectable type. Visuals are moved before data sources.
            List<DesignLocalVisualVM> lstSelectedVisuals = new List<DesignLocalVisualVM>();
            List<DesignCollectionDataSourceVM> lstSelectedDataSources = new List<DesignCollectionDataSourceVM>();

            foreach (ISelectableObject refSelectedItem in lstSelectedItems)
            {
                if (refSelectedItem is DesignLocalVisualVM)
                {
                    lstSelectedVisuals.Add(refSelectedItem as DesignLocalVisualVM);
                }
                else if (refSelectedItem is DesignCollectionDataSourceVM)
                {
                    lstSelectedDataSources.Add(refSelectedItem as DesignCollectionDataSourceVM);
                }
            }


            if (lstSelectedVisuals.Any())
            {
                this.DropComposites(lstSelectedVisuals);
            }

            if (lstSelectedDataSources.Any())
            {
                this.DropDataSources(lstSelectedDataSources);
            }
        }

        /// <summary>
        /// Drops the composites.
        /// </summary>
        /// <param name="lstDroppedVisuals">The LST dropped visuals.</param>
        private void DropComposites(List<DesignLocalVisualVM> lstDroppedVisuals)
        {
            // A collection target receives moved visuals at the drop index, with the design
            // composite looked up under a tag that is released right after the move. A data-source
            // item-provider target instead makes the first dragged visual its master visual.
            // DropSelectables only calls this with a non-empty list, so First has an element.
            if (this.DropTarget.TargetModel is CollectionModel && this.refDesignCompositeManager != null)
            {
                DesignLocalCollectionVM refTargetComposite = this.refDesignCompositeManager.GetDesignComposite(this.DropTarget.TargetModel as CollectionModel, "D&D_DropCmp") as DesignLocalCollectionVM;

                if (refTargetComposite != null && refCopyPasteService != null)
                {
                    this.refCopyPasteService.MoveVisuals(lstDroppedVisuals, refTargetComposite, this.DropTarget.TargetIndex);
                    refTargetComposite.RemoveReference("D&D_DropCmp");
                }
            }
            else if (this.DropTarget.TargetModel is DataSourceCollectionItemProviderModel)
            {
                // The copy-paste service is resolved afresh here rather than taken from the cached
                // field.
                ServicesLocator.Resolve<ICopyPasteService>().SetMasterVisual(lstDroppedVisuals.First(), this.DropTarget.TargetModel as DataSourceCollectionItemProviderModel);
            }
        }

        /// <summary>
        /// Drops the data sources.
        /// </summary>
        /// <param name="lstDroppedDataSources">The LST dropped data sources.</param>
        private void DropDataSources(List<DesignCollectionDataSourceVM> lstDroppedDataSources)
        {
            // Data sources move only into collections that are not layers. The "D&D_DropDS" tag
            // used for the lookup is released after the move.
            if (this.DropTarget.TargetModel is CollectionModel && !(this.DropTarget.TargetModel is LayerModel) && this.refDesignCompositeManager != null)
            {
                DesignLocalCollectionVM refTargetComposite = this.refDesignCompositeManager.GetDesignComposite((this.DropTarget.TargetModel as CollectionModel), "D&D_DropDS") as DesignLocalCollectionVM;

                if (refTargetComposite != null && refCopyPasteService != null)
                {
                    this.refCopyPasteService.MoveDataSources(lstDroppedDataSources, refTargetComposite, this.DropTarget.TargetIndex);
                    refTargetComposite.RemoveReference("D&D_DropDS");
                }
            }
        }

        /// <summary>
        /// Drops the space or sequence.
        /// </summary>
        /// <param name="refDesignLocalSequenceItem">The reference design local sequence item.</param>
        private void DropSpaceOrSequence(IDesignLocalSequenceItem refDesignLocalSequenceItem)
        {
            // A dragged space is converted to its sequence item in the presentation model, while a
            // dragged sequence is used directly. Any other model leaves the item null and nothing
            // moves.
            INamedModel refDroppedModel = refDesignLocalSequenceItem.GetNamedModel();

            SequenceItemModel refDroppedSequenceItem = null;

            if (refDroppedModel is SpaceModel && this.refPresentationService.PresentationModel != null)
            {
                refDroppedSequenceItem = this.refPresentationService.PresentationModel.GetSpaceSequenceItemFromSpaceModel(refDroppedModel as SpaceModel);
            }
            else if (refDroppedModel is SequenceModel)
            {
                refDroppedSequenceItem = refDroppedModel as SequenceModel;
            }

            // The move needs a sequence target and the item's current parent sequence, because
            // MoveSequenceOrSpace takes both the old and the new parent.
            if (refDroppedSequenceItem != null && this.DropTarget.TargetModel is SequenceModel && this.refPresentationService.PresentationModel != null)
            {
                SequenceModel refParentSequence = this.refPresentationService.PresentationModel.GetSequenceParentForSpaceSequenceItem(refDroppedSequenceItem);

                if (refParentSequence != null)
                {
                    this.refPresentationService.MoveSequenceOrSpace(refDroppedSequenceItem, refParentSequence, this.DropTarget.TargetModel as SequenceModel, this.DropTarget.TargetIndex);
                }
            }
        }

        /// <summary>
        /// Drops the files.
        /// </summary>
        /// <param name="lstFiles">The LST files.</param>
        /// <param name="refNewSelection">The ref new selection.</param>
        private void DropFiles(List<string> lstFiles, out List<CompositeModel> refNewSelection)
        {
            // Sorts the dropped paths into spreadsheets and everything else. Paths that do not
            // exist as files, directories included, go to the resource list, where
            // AddResourcesFromPath either imports them as directories or reports them as
            // unsupported.
            List<string> refUnsupportedFiles = new List<string>();
            List<string> lstExcels = new List<string>();
            List<string> lstResources = new List<string>();

            foreach (var path in lstFiles)
            {
                if (File.Exists(path))
                {
                    var extension = Path.GetExtension(path);
                    // The extension is lowercased before lookup, so "Budget.XLSX" counts as a
                    // spreadsheet.
                    if (!string.IsNullOrEmpty(extension) && EXCEL_EXTENSIONS.Contains(extension.ToLowerInvariant()))
                        lstExcels.Add(path);
                    else
                        lstResources.Add(path);
                }
                else
                    lstResources.Add(path);
            }

            // With exactly one spreadsheet, the whole drop is handed to ExcelFilesDropped and
            // nothing is imported here. Dropping a.xlsx and b.png raises the event with [a.xlsx]
            // and [b.png], and the selection stays empty.
            if (lstExcels.Count == 1)
            {
                RaiseExcelFilesDropped(lstExcels, lstResources);
                refNewSelection = new List<CompositeModel>();
                return;
            }

            // With zero or several spreadsheets, the other paths are imported, rejected names are
            // reported, and the imports are placed like dragged resources. Two spreadsheets plus
            // b.png import b.png and then raise the event with both spreadsheets and no extra
            // list.
            List<DesignResourceDefinition> lst = this.AddResourcesFromPath(lstResources, ref refUnsupportedFiles);
            this.ManageUnsupportedFiles(refUnsupportedFiles);
            this.DropResources(lst, out refNewSelection);

            if (lstExcels.Any())
            {
                RaiseExcelFilesDropped(lstExcels);                
            }
        }

        private void DropProperty(NamedValueViewVM refNamedValueViewVM)
        {
            // The binding changes below run between a stop and a restart of undo recording. The
            // action started at the end is the one closed by ExecuteDropCommand's final
            // TryStopActionRecording.
            UndoHelper.TryStopActionRecording(this.ServicesLocator, null);
            if (this.DropTarget != null)
            {
                if(this.DropTarget.TargetModel is NamedValueViewForEditionVM)
                {
                    NamedValueViewForEditionVM target = this.DropTarget.TargetModel as NamedValueViewForEditionVM;

                    // A new binding client created without a model connects the two values. It is
                    // used only within this method and is not stored.
                    BindingServiceClientVM bindingServiceClientEmpty = new BindingServiceClientVM(ServicesLocator, null);

                    bindingServiceClientEmpty.SetBindingSource(null);

                    // The target's own binding client is set to null and then back to the target's
                    // value before the dragged value becomes the source of the new client.
                    if (target.BindingServiceClient != null && target.NamedValue != null)
                    {
                        target.BindingServiceClient.SetBindingTarget(null);
                        target.BindingServiceClient.SetBindingTarget(target.NamedValue);
                    }

                    bindingServiceClientEmpty.SetBindingSource(refNamedValueViewVM.NamedValue);
                }
                else if(this.DropTarget.TargetModel is NamedValueViewForBindingSourceVM)
                {
                    // Here the roles are reversed: the target's value becomes the source, and an
                    // editable dragged item has its own client detached and re-attached to its
                    // value first.
                    NamedValueViewForBindingSourceVM target = this.DropTarget.TargetModel as NamedValueViewForBindingSourceVM;

                    BindingServiceClientVM bindingServiceClientEmpty = new BindingServiceClientVM(ServicesLocator, null);

                    if (target.NamedValue != null)
                    {
                        bindingServiceClientEmpty.SetBindingSource(null);

                        if (refNamedValueViewVM is NamedValueViewForEditionVM)
                        {
                            NamedValueViewForEditionVM refEditionVM = refNamedValueViewVM as NamedValueViewForEditionVM;
                            if (refEditionVM.BindingServiceClient != null && refEditionVM.NamedValue != null)
                            {
                                refEditionVM.BindingServiceClient.SetBindingTarget(null);
                                refEditionVM.BindingServiceClient.SetBindingTarget(refEditionVM.NamedValue);
                            }
                        }
                        bindingServiceClientEmpty.SetBindingSource(target.NamedValue);
                    }
                }
            }

            UndoHelper.TryStartActionRecording(this.ServicesLocator, "Drop", null);
        }

        /// <summary>
        /// Without a resources library service, this returns an empty list and reports nothing, so
        /// every path is dropped silently. Names rejected here are appended to the caller's list,
        /// which the caller later passes to ManageUnsupportedFiles.
        /// </summary>
        private List<DesignResourceDefinition> AddResourcesFromPath(List<string> lstPath, ref List<string> lstUnsupportedFiles)
        {
            List<DesignResourceDefinition> lst = new List<DesignResourceDefinition>();

            if (this.ServicesLocator.HasService<IResourcesLibraryService>())
            {
                // Supported extensions are compared against the lowercased FileInfo extension,
                // which includes the leading dot.
                List<string> extensions = this.ServicesLocator.Resolve<IResourcesLibraryService>().GetAllExtensions();

                foreach (string path in lstPath)
                {
                    FileSystemInfo info;
                    info = new FileInfo(path);
                    if (info.Exists)
                    {
                        string extension = (info as FileInfo).Extension.ToLowerInvariant();
                        if (extension.Equals(".psd"))
                        {
                            // A single Photoshop file can produce several resources, and each
                            // non-null one is kept.
                            List<DesignResourceDefinition> lstResources = this.AddPhotoshopResources(path);

                            foreach (DesignResourceDefinition refResource in lstResources)
                            {
                                if (refResource != null)
                                    lst.Add(refResource);
                            }
                        }
                        else
                        {
                            if (extensions.Contains(extension))
                            {
                                DesignResourceDefinition refResource = this.AddResource(path);

                                if (refResource != null)
                                    lst.Add(refResource);
                            }
                            else
                                lstUnsupportedFiles.Add(info.Name);
                        }
                    }
                    else
                    {
                        // A path that is not a file is retried as a directory, and an existing
                        // directory is imported as a single resource. A path that is neither is
                        // reported by name.
                        info = new DirectoryInfo(path);
                        if (info.Exists)
                        {
                            DesignResourceDefinition refResource = this.AddResource(path);

                            if (refResource != null)
                                lst.Add(refResource);
                        }
                        else
                            lstUnsupportedFiles.Add(info.Name);
                    }
                }
            }

            return lst;
        }

        /// <summary>
        /// Creating the resource model and finding its design definition are two separate steps.
        /// The method returns null if either step yields nothing.
        /// </summary>
        private DesignResourceDefinition AddResource(string path)
        {
            ResourceModel refCreatedResource = this.ServicesLocator.Resolve<IResourcesLibraryService>().AddResource(path);

            if (refCreatedResource != null)
            {
                DesignResourceDefinition refResource = this.ServicesLocator.Resolve<IResourcesLibraryService>().GetResourceByModel(refCreatedResource);

                if (refResource != null)
                {
                    return refResource;
                }
            }
            return null;
        }

        /// <summary>
        /// Each created model is mapped to its design definition, and models or definitions that
        /// come back null are skipped. The list returned by the library is iterated directly, so it
        /// must not be null.
        /// </summary>
        private List<DesignResourceDefinition> AddPhotoshopResources(string path)
        {
            List<DesignResourceDefinition> lstResources = new List<DesignResourceDefinition>();
            List<ResourceModel> lstCreatedResource =  this.ServicesLocator.Resolve<IResourcesLibraryService>().AddPhotoshopResources(path);

            foreach(ResourceModel refCreatedResource in lstCreatedResource)
            {
                if (refCreatedResource != null)
                {
                    DesignResourceDefinition refResource = this.ServicesLocator.Resolve<IResourcesLibraryService>().GetResourceByModel(refCreatedResource);

                    if (refResource != null)
                    {
                        lstResources.Add(refResource);
                    }
                }
            }

            return lstResources;
        }

        /// <summary>
        /// Shows up to two error dialogs for rejected names: one for document formats that need
        /// manual conversion, and one listing every rejected name. An empty list shows nothing.
        /// </summary>
        private void ManageUnsupportedFiles(List<string> lstUnsupportedFiles)
        {
            if (lstUnsupportedFiles.Count > 0)
            {
                int docxCount = 0;
                string refFiles = "";
                foreach (string s in lstUnsupportedFiles)
                {
                    // Every name is prefixed with a newline and a space, so the second dialog
                    // lists one name per line.
                    refFiles += "\n " + s;

                    // The pattern matches on the end of the name and ignores case, so "Report.PDF"
                    // is counted as a document format.
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"(pdf|doc|docx|ppt|pptx|xls|xlsx)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (regex.IsMatch(s))
                    {
                        docxCount++;
                    }
                }

                // A single Yes/No dialog covers all document-format files together. Yes opens a
                // help page through the shell, and a failure to start it is logged at high
                // priority instead of being thrown.
                if (docxCount > 0)
                {
                    MessageBoxResult result = Microsoft.Windows.Controls.MessageBox.Show("TelveFen does not yet support automated conversion for this file format. Please convert your file manually using the XPS printer provided by your operating system. Do you want to open a web page explaining how to do this?", "Manual conversion required", MessageBoxButton.YesNo, MessageBoxImage.Error);

                    if (result == MessageBoxResult.Yes)
                    {
                        try
                        {
                            System.Diagnostics.Process.Start("http://help.example/kb/how-to/convert-a-pdf-or-microsoft-office-document-into-xps-format");
                        }
                        catch (Exception ex)
                        {
                            IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, ex.Message, IFWLogPriority.High);
                        }
                    }
                }


                // The full list appears whenever at least one name is not a document format.
                // Dropping a.pdf and b.xyz gives a count of 1 against 2 names, so both dialogs
                // show and the list contains both names.
                if (docxCount != lstUnsupportedFiles.Count)
                {
                    Microsoft.Windows.Controls.MessageBox.Show("These files are not supported by TelveFen Composer : " + refFiles, "Unsupported file format", MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
        }

        /// <summary>
        /// Lowercase extensions with the leading dot, which is the form DropFiles produces before
        /// the lookup.
        /// </summary>
        private static string[] EXCEL_EXTENSIONS = new string[] { ".xls", ".xlsx" };
        #endregion
    }
}
