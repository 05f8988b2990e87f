/*
 * Implements the designer's clipboard and layout commands: copy, cut, paste, delete, duplicate,
 * select all, group, ungroup, align and spread, each exposed as an IFWDelegateCommand. The
 * commands act on a command parameter when it is a list of selectable objects, and otherwise on
 * the selection service's current selection. Copy stores the chosen models twice: serialized as
 * XML under the custom "IP3" clipboard format, and as in-process ClipboardContext objects in
 * CopiedElements. Paste reads them back, using the XML when the data's recorded process or
 * presentation id differs from the current ones and the contexts otherwise. Most edits are wrapped
 * in undo recordings, and design composites are held with tagged AddReference calls and released
 * with RemoveReference under the same tag once they are no longer needed.
 */
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Services;
using SellaNex.Composer.Common.Toolbox;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.Parsers.Html;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Xml;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Windows.Controls;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using RichTextBox = System.Windows.Controls.RichTextBox;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Xml;
using System.Xml.Linq;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Service providing Copy, Cut, Paste, Delete, Duplicate, Select all and Group (Makes a group visual from the selection) operations
    /// </summary>
    public abstract class CopyPasteService : ICopyPasteService, IIFWService
    {
        /// <summary>
        /// Chooses which bounding-box coordinate Align lines up: the first three values act on X
        /// (left edge, center, right edge), the last three on Y (top edge, middle, bottom edge).
        /// </summary>
        public enum AlignmentTypes
        {
            eHorizontalLeft,
            eHorizontalCenter,
            eHorizontalRight,
            eVerticalTop,
            eVerticalMiddle,
            eVerticalBottom
        }

        /// <summary>
        /// Chooses the axis along which SpreadCenters places the centers of the inner visuals at
        /// equal intervals between the two outermost centers.
        /// </summary>
        public enum SpreadCentersTypes
        {
            eHorizontalSpreadCenters,
            eVerticalSpreadCenters
        }

        /// <summary>
        /// Chooses the axis along which SpreadSpacings makes the gaps between consecutive bounding
        /// boxes equal while keeping the outer edges fixed.
        /// </summary>
        public enum SpreadSpacingsTypes
        {
            eHorizontalSpreadSpacings,
            eVerticalSpreadSpacings
        }

        #region Fields

        /// <summary>
        /// Backing field of FocusedCollection; SelectAll compares it with the model of a single
        /// selected visual to decide whether to select that collection's items.
        /// </summary>
        protected CollectionModel m_refFocusedCollection = null;
        protected IIFWServicesLocator m_refServicesLocator = null;
        /// <summary>
        /// Stays null when the locator has no ISelectionService; in that case no SelectionChanged
        /// subscription is made, so the align and spread flags are never recomputed.
        /// </summary>
        protected ISelectionService m_refSelectionService = null;
        protected CollectionModel m_refPendingNewGroup = null;
        protected IFWObservableCollection<DesignLocalVisualVM> m_lstPendingGroupedVisuals = null;
        /// <summary>
        /// Cached enablement flags read by CanExecuteAlignCommand and CanExecuteSpreadCommand; both
        /// start false and are recomputed by UpdateCanExecuteAlignAndSpreadCommand on each
        /// selection change rather than on every query.
        /// </summary>
        protected bool m_bCanExecuteAlignCommand = false;
        protected bool m_bCanExecuteSpreadCommand = false;

        #endregion Fields

        #region Propeties

        public IFWDelegateCommand Copy { get; protected set; }

        public IFWDelegateCommand Cut { get; protected set; }

        public IFWDelegateCommand Paste { get; protected set; }

        public IFWDelegateCommand Delete { get; protected set; }

        public IFWDelegateCommand Duplicate { get; protected set; }

        public IFWDelegateCommand SelectAll { get; protected set; }

        public IFWDelegateCommand Group { get; protected set; }

        public IFWDelegateCommand Ungroup { get; protected set; }

        public IFWDelegateCommand AlignLeft { get; protected set; }

        public IFWDelegateCommand AlignCenter { get; protected set; }

        public IFWDelegateCommand AlignRight { get; protected set; }

        public IFWDelegateCommand AlignTop { get; protected set; }

        public IFWDelegateCommand AlignMiddle { get; protected set; }

        public IFWDelegateCommand AlignBottom { get; protected set; }

        public IFWDelegateCommand HorizontalSpreadCenters { get; protected set; }

        public IFWDelegateCommand VerticalSpreadCenters { get; protected set; }

        public IFWDelegateCommand HorizontalSpreadSpacings { get; protected set; }

        public IFWDelegateCommand VerticalSpreadSpacings { get; protected set; }

        /// <summary>
        /// Contexts built by the last successful Copy; LocalPaste replays them and
        /// CanExecutePasteCommand treats a non-empty list as pasteable content. ClearContext
        /// releases and nulls the list.
        /// </summary>
        public List<IClipboardContext> CopiedElements { get; protected set; }

        /// <summary>
        /// Gets or sets the focused collection, when select all is performed on a collection
        /// </summary>
        public CollectionModel FocusedCollection
        {
            get
            {
                return this.m_refFocusedCollection;
            }

            set
            {
                // The old value is captured before the field is overwritten so
                // HandleFocusedCollectionChanged receives both the previous and the new
                // collection.
                CollectionModel refOldValue = this.m_refFocusedCollection;
                // Reference comparison, so assigning the collection that is already focused does
                // not call the change handler a second time.
                if (this.m_refFocusedCollection != value)
                {
                    this.m_refFocusedCollection = value;
                    HandleFocusedCollectionChanged(refOldValue, this.m_refFocusedCollection);
                }
            }
        }

        #endregion Propeties

        #region Variables

        /// <summary>
        /// Forwarded as the second argument of every Delete call made by the delete command;
        /// ExecuteCutCommand sets it to false for the duration of its delete and back to true
        /// afterwards.
        /// </summary>
        protected bool m_bIsPopupAllowed = true;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyPasteService" /> class
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        public CopyPasteService(IIFWServicesLocator refServicesLocator)
        {
            this.m_refServicesLocator = refServicesLocator;

            // The selection service is optional at construction, but most command bodies
            // dereference m_refSelectionService directly, so they depend on it being registered.
            if (refServicesLocator.HasService<ISelectionService>())
            {
                this.m_refSelectionService = refServicesLocator.Resolve<ISelectionService>();
                this.m_refSelectionService.SelectionChanged += new EventHandler(OnSelectionChanged);
            }

            // Each command pairs an execute handler with a can-execute predicate; the six align
            // commands share CanExecuteAlignCommand and the four spread commands share
            // CanExecuteSpreadCommand, so they are enabled and disabled together.
            this.Copy = new IFWDelegateCommand(ExecuteCopyCommand, CanExecuteCopyCommand);
            this.Cut = new IFWDelegateCommand(ExecuteCutCommand, CanExecuteCutCommand);
            this.Paste = new IFWDelegateCommand(ExecutePasteCommand, CanExecutePasteCommand);
            this.Delete = new IFWDelegateCommand(ExecuteDeleteCommand, CanExecuteDeleteCommand);
            this.Duplicate = new IFWDelegateCommand(ExecuteDuplicateCommand, CanExecuteDuplicateCommand);
            this.SelectAll = new IFWDelegateCommand(ExecuteSelectAllCommand, CanExecuteSelectAllCommand);
            this.Group = new IFWDelegateCommand(ExecuteGroupCommand, CanExecuteGroupCommand);
            this.Ungroup = new IFWDelegateCommand(ExecuteUngroupCommand, CanExecuteUngroupCommand);
            this.AlignLeft = new IFWDelegateCommand(this.ExecuteAlignLeftCommand, this.CanExecuteAlignCommand);
            this.AlignCenter = new IFWDelegateCommand(this.ExecuteAlignCenterCommand, this.CanExecuteAlignCommand);
            this.AlignRight = new IFWDelegateCommand(this.ExecuteAlignRightCommand, this.CanExecuteAlignCommand);
            this.AlignTop = new IFWDelegateCommand(this.ExecuteAlignTopCommand, this.CanExecuteAlignCommand);
            this.AlignMiddle = new IFWDelegateCommand(this.ExecuteAlignMiddleCommand, this.CanExecuteAlignCommand);
            this.AlignBottom = new IFWDelegateCommand(this.ExecuteAlignBottomCommand, this.CanExecuteAlignCommand);
            this.HorizontalSpreadCenters = new IFWDelegateCommand(this.ExecuteHorizontalSpreadCentersCommand, this.CanExecuteSpreadCommand);
            this.VerticalSpreadCenters = new IFWDelegateCommand(this.ExecuteVerticalSpreadCentersCommand, this.CanExecuteSpreadCommand);
            this.HorizontalSpreadSpacings = new IFWDelegateCommand(this.ExecuteHorizontalSpreadSpacingsCommand, this.CanExecuteSpreadCommand);
            this.VerticalSpreadSpacings = new IFWDelegateCommand(this.ExecuteVerticalSpreadSpacingsCommand, this.CanExecuteSpreadCommand);
        }

        /// <summary>
        /// Handle the SelectionChanged event of the Selection
        /// </summary>
        /// <param name="refSender"></param>
        /// <param name="refEventArgs"></param>
        protected void OnSelectionChanged(object refSender, EventArgs refEventArgs)
        {
            // Recomputes the cached align and spread flags so the command predicates reflect the
            // new selection.
            UpdateCanExecuteAlignAndSpreadCommand();
        }

        #endregion Constructor

        #region Copy Command Implementation

        /// <summary>
        /// The Copy commande execution : we put the current data in the clipboard,
        /// and keep reference on this datas
        /// </summary>
        /// <param name="refParam">Not used</param>
        private void ExecuteCopyCommand(object refParam)
        {
            // A parameter that is an IEnumerable of ISelectableObject is copied into a list and
            // used as the selection; any other parameter, null included, falls back to the
            // selection service's current selection. Paste and Delete use the same rule.
            IEnumerable<ISelectableObject> lstCurrentSelection = (refParam is IEnumerable<ISelectableObject>) ?
                    (refParam as IEnumerable<ISelectableObject>).ToList() : null;

            if (lstCurrentSelection == null)
            {
                lstCurrentSelection = this.m_refSelectionService.Selection.ToList();
            }

            // Only one kind of object is copied per call, by priority: triggers first, then a
            // single sequence, then actions, then collection data sources, then everything else
            // after consolidation. A selection mixing a trigger and visuals therefore copies only
            // the triggers.
            DesignTriggerVM refTrigger = lstCurrentSelection.OfType<DesignTriggerVM>().FirstOrDefault();
            DesignActionVM refCurrentAction = lstCurrentSelection.OfType<DesignActionVM>().FirstOrDefault();

            DesignCollectionDataSourceVM refCurrentCollectionDatasource = lstCurrentSelection.OfType<DesignCollectionDataSourceVM>().FirstOrDefault();
            DesignLocalSequenceVM refSequenceVM = lstCurrentSelection.OfType<DesignLocalSequenceVM>().FirstOrDefault();
            List<ISelectableObject> lstItemsToBeCopied = new List<ISelectableObject>();

            if (refTrigger != null)
            {
                lstItemsToBeCopied.AddRange(lstCurrentSelection.OfType<DesignTriggerVM>());
            }
            else if (refSequenceVM != null)
            {
                // Only the first selected sequence is copied, even if several are selected.
                lstItemsToBeCopied.Add(refSequenceVM);
            }
            else
            {
                if (refCurrentAction != null)
                {
                    lstItemsToBeCopied.AddRange(lstCurrentSelection.OfType<DesignActionVM>());
                }
                else if (refCurrentCollectionDatasource != null)
                {
                    lstItemsToBeCopied.AddRange(lstCurrentSelection.OfType<DesignCollectionDataSourceVM>());
                }
                else
                {
                    // Consolidation drops every item whose model is a tree descendant of another
                    // selected model, so a child is not copied a second time inside its copied
                    // parent.
                    lstItemsToBeCopied.AddRange(this.ConsolidateForManipulations(lstCurrentSelection.ToList()));
                }
            }

            // With nothing eligible to copy, both the clipboard and CopiedElements keep their
            // previous content.
            if (lstItemsToBeCopied.Count() != 0)
            {
                List<AbstractModel> lstModels = lstItemsToBeCopied.Select(item => item.GetModel()).ToList();
                #region Copy for clipboard
                try
                {
                    // The system clipboard is cleared before serialization; if serialization
                    // throws, the exception is only logged as a low-priority warning and the
                    // in-process copy below still runs, leaving the clipboard empty of model data.
                    Clipboard.Clear();
                    CopyForClipboard(lstModels);
                }
                catch (Exception refError)
                {
                    IFWLoggerHelper.WriteWarningEntry(this.m_refServicesLocator, "[CopyPastService.CopyForClipboard] Exception occured while serial model for clipboard, Exception:" + refError.StackTrace, IFWLogPriority.Low);
                }
                #endregion

                var refPresentationModelService = m_refServicesLocator.Resolve<IPresentationModelService>();

                // The presentation model service is asked to copy the models first, because each
                // ClipboardContext below is created from the cloned context reference that service
                // returns for the model.
                refPresentationModelService.Copy(lstModels);

                #region Clone items

                try
                {
                    // The contexts of the previous copy are released before the new list replaces
                    // them.
                    ClearContext();

                    // One context per copied model; models for which CreateContext returns null
                    // are dropped, so CopiedElements may hold fewer entries than lstModels.
                    CopiedElements = lstModels.
                        Select(model => ClipboardContext.CreateContext(m_refServicesLocator, model, refPresentationModelService.GetClonedContextReference(model))).
                        Where(context => context != null).ToList();

                }
                catch (Exception refError)
                {
                    IFWLoggerHelper.WriteWarningEntry(this.m_refServicesLocator, "[CopyPastService.CopyForClipboard] Exception occured while Creating context for cloned items:" + refError.StackTrace, IFWLogPriority.Low);
                    // On failure the possibly half-built context list is released and cleared, so
                    // a later paste does not replay an incomplete copy.
                    ClearContext();
                }
                #endregion
            }

        }

        #endregion Copy Command Implementation

        #region Cut Command Implementation

        /// <summary>
        /// CUT command is equal to COPY if verifying some condition, then DELETE
        /// </summary>
        /// <param name="refParam">Not used</param>
        private void ExecuteCutCommand(object refParam)
        {
            // Call a copy of the selection
            this.Copy.Execute(refParam);

            // Delete popups are suppressed only for the delete half of a cut; the copy has already
            // run with the same parameter, so the deleted items are on the clipboard.
            this.m_bIsPopupAllowed = false;

            // Call a deletion of the selection
            this.Delete.Execute(refParam);

            // Restores the default so later stand-alone deletes may show popups again.
            this.m_bIsPopupAllowed = true;
        }

        #endregion Cut Command Implementation

        #region Paste Command Implementation

        /// <summary>
        /// Data are pasted inside cloned context and desing models associated if presents,
        /// in other cases, clipboard contents is parsed.
        /// </summary>
        /// <param name="refParam"></param>
        private void ExecutePasteCommand(object refParam)
        {
            IEnumerable<ISelectableObject> lstCurrentSelection = (refParam is IEnumerable<ISelectableObject>) ?
                    (refParam as IEnumerable<ISelectableObject>).ToList() : null;

            if (lstCurrentSelection == null)
            {
                lstCurrentSelection = this.m_refSelectionService.Selection.ToList();
            }

            // The paste target is the composite that would host tree manipulations for the
            // selection; the root is obtained under the "CPS_EPC" tag and released just below once
            // its model has been read.
            var refCompositeRoot = GetCompositeRootForTreeManipulations(lstCurrentSelection.ToList(), "CPS_EPC", false);
            AbstractModel refCurrentSelectionModel = refCompositeRoot != null ? refCompositeRoot.GetModel() : null;

            if (refCompositeRoot != null)
            {
                refCompositeRoot.RemoveReference("CPS_EPC");
            }
            // Compared with the process id stored in the clipboard XML to tell data written by
            // this process from data written elsewhere.
            int currentProcessId = Process.GetCurrentProcess().Id;

            //Paste Model in Clipboard
            if (Clipboard.ContainsData("IP3"))
            {
                try
                {
                    //Check if clipboard is not from another app
                    string clipboardData = Clipboard.GetData("IP3") as string;

                    // The "IP3" clipboard string is parsed as an XML document so attributes on its
                    // root element can be inspected before choosing a paste path.
                    StringReader theReader = new StringReader(clipboardData);
                    XmlReader refXmlReader = XmlReader.Create(theReader);
                    XDocument xdoc = XDocument.Load(refXmlReader);
                    refXmlReader.Close();


                    XAttribute originalProcessIdAttribute = xdoc.Root.Attribute("OriginalProcessID");
                    // Stays -1 when the root has no OriginalProcessID attribute, which cannot
                    // equal a process id, so such data always goes through the deserialization
                    // path.
                    int originalProcessId = -1;
                    if (originalProcessIdAttribute != null)
                    {
                        originalProcessId = int.Parse(originalProcessIdAttribute.Value);
                    }

                    XAttribute originalXpIdAttribute = xdoc.Root.Attribute("OriginalXpId");
                    string originalXpId = null;
                    if (originalXpIdAttribute != null)
                    {
                        originalXpId = originalXpIdAttribute.Value;
                    }

                    // Stays null when no presentation model service is registered; it is then
                    // compared with the clipboard's OriginalXpId, which is also null when that
                    // attribute is missing.
                    string currentXpId = null;
                    if (m_refServicesLocator.HasService<IPresentationModelService>())
                    {
                        currentXpId = m_refServicesLocator.Resolve<IPresentationModelService>().PresentationModel.Id;
                    }

                    // A different process or a different presentation id means CopiedElements
                    // cannot describe this data, so the XML is deserialized into a mashup and
                    // injected into the first selected CompositeModel. If no composite is
                    // selected, nothing is pasted.
                    if (originalProcessId != currentProcessId || originalXpId != currentXpId)
                    {
                        Deserializer refDeserializer = new Deserializer();
                        refDeserializer.ServicesLocator = this.m_refServicesLocator;

                        ModelsMashupModel refModels = refDeserializer.DeserializeString(clipboardData, true) as ModelsMashupModel;

                        CompositeModel refCurrentSelection = lstCurrentSelection.
                                      Select(item => item.GetModel()).
                                      OfType<CompositeModel>().
                                      FirstOrDefault();

                        if (refCurrentSelection != null)
                        {
                            this.m_refServicesLocator.Resolve<IStencilsService>().InjectMashup(refCurrentSelection, refModels, null, false);
                        }
                    }
                    else if (this.CopiedElements != null)
                    {
                        // Setting right doc of action when pasting action
                        if (CopiedElements.OfType<ActionClipboardContext>().Count() != 0)
                        {
                            // Copied actions must land in a trigger, so the target switches to the
                            // first selected action or trigger, or failing that to the trigger
                            // shown in the trigger/action window; if neither exists, the composite
                            // root's model stays the target.
                            ISelectableObject refCurrentAction = lstCurrentSelection.Where(item => item is DesignActionVM || item is DesignTriggerVM).FirstOrDefault();

                            if (refCurrentAction == null && m_refServicesLocator.HasService<ITriggerActionWindowService>())
                            {
                                refCurrentAction = m_refServicesLocator.Resolve<ITriggerActionWindowService>().Trigger;
                            }

                            if (refCurrentAction != null)
                                refCurrentSelectionModel = refCurrentAction.GetModel();

                        }

                        // The local paste is recorded as one undo step; the finally block stops
                        // the recording even if LocalPaste throws, and the exception then reaches
                        // the outer catch and is only logged.
                        UndoHelper.TryStartActionRecording(m_refServicesLocator, "past item", null, false);

                        try
                        {
                            LocalPaste(refCurrentSelectionModel);
                        }
                        finally
                        {
                            UndoHelper.TryStopActionRecording(m_refServicesLocator);
                        }
                    }
                }
                catch (Exception refError)
                {
                    // Any failure in parsing, deserializing, injecting or local pasting ends here;
                    // it is logged as a low-priority warning and not rethrown, so the command
                    // completes silently.
                    IFWLoggerHelper.WriteWarningEntry(this.m_refServicesLocator, "[CopyPastService.CopyForClipboard] Exception occured while pasting model from clipboard, Exception:" + refError.StackTrace, IFWLogPriority.Low);
                }
            }
            else if (Clipboard.ContainsImage())
            {
                // Image data is used only when no "IP3" data is present, and text only when
                // neither model data nor an image is present; each is recorded as its own undo
                // step.
                UndoHelper.TryStartActionRecording(m_refServicesLocator, "past image", null, false);
                PasteImageFromClipboard(refCurrentSelectionModel);
                UndoHelper.TryStopActionRecording(m_refServicesLocator);
            }
            else if (Clipboard.ContainsText())
            {
                UndoHelper.TryStartActionRecording(m_refServicesLocator, "past text", null, false);
                PasteTextFromClipboard(refCurrentSelectionModel);
                UndoHelper.TryStopActionRecording(m_refServicesLocator);
            }
        }

        #endregion Paste Command Implementation

        #region Duplicate Command Implementation

        /// <summary>
        /// The Duplicate command serves to copy (no need get clipboard data) then paste the currentModel
        /// </summary>
        /// <param name="refParam">Not used</param>
        private void ExecuteDuplicateCommand(object refParam)
        {
            // Call a copy of the selection
            this.Copy.Execute(refParam);

            // Call a paste of the selection
            this.Paste.Execute(refParam);
        }

        #endregion Duplicate Command Implementation

        #region Delete Command Implementation

        /// <summary>
        /// Remove or hide elements
        /// If one element or more can't be remove, only others will be removed or hiddeExted
        /// </summary>
        /// <param name="refParam"></param>
        private void ExecuteDeleteCommand(object refParam)
        {
            List<ISelectableObject> lstCurrentSelection = (refParam is IEnumerable<ISelectableObject>) ?
                                 (refParam as IEnumerable<ISelectableObject>).ToList() : null;

            if (lstCurrentSelection == null)
            {
                lstCurrentSelection = this.m_refSelectionService.Selection.ToList();
            }

            // The whole deletion, including any parent deletions it triggers, is recorded as one
            // undo step.
            UndoHelper.TryStartActionRecording(m_refServicesLocator, "Deleting items", null, false);

            List<ISelectableObject> lstModelsToRemove = null;

            // Selected triggers and actions take priority; when any are selected, only they are
            // deleted and the rest of the selection is ignored.
            List<ISelectableObject> lstObjectsInDelete = lstCurrentSelection.
                                                         Where(item => item is DesignTriggerVM || item is DesignActionVM).
                                                         ToList();

            // When no trigger or action is selected, the trigger currently shown in the
            // trigger/action window becomes the only item to delete, if there is one.
            DesignTriggerVM refTriggerSelected = m_refServicesLocator.Resolve<ITriggerActionWindowService>().Trigger;

            if (lstObjectsInDelete.Count() != 0)
            {
                lstModelsToRemove = lstObjectsInDelete;
            }
            else if (refTriggerSelected != null)
            {
                lstModelsToRemove = new List<ISelectableObject>();
                lstModelsToRemove.Add(refTriggerSelected);
            }
            else
            {
                // Otherwise the selection is consolidated so that deleting a parent does not also
                // attempt to delete its already removed children.
                List<ISelectableObject> lstObjectsToDelete = ConsolidateForManipulations(lstCurrentSelection, false);
                lstModelsToRemove = lstObjectsToDelete.Select(item => item).ToList();
            }

            List<ISelectableObject> lstDeletedParents = new List<ISelectableObject>();

            if (lstModelsToRemove != null)
            {
                // The selection is cleared before anything is deleted.
                this.m_refSelectionService.UnselectAll(false);
                foreach (var refModelToRemove in lstModelsToRemove)
                {
                    // Delete returns either null or a parent object that the code below releases
                    // with RemoveReference under the same "CPS_Del" tag.
                    ISelectableObject refDeleteParent = refModelToRemove.Delete("CPS_Del", m_bIsPopupAllowed);
                    if (refDeleteParent != null)
                    {
                        // A returned parent outside the delete list is kept so it can be selected
                        // afterwards. One that is itself in the list is kept only when it is the
                        // item just deleted; otherwise it is released at once, because it will be
                        // handled when its own turn comes.
                        if (!lstModelsToRemove.Contains(refDeleteParent))
                        {
                            lstDeletedParents.Add(refDeleteParent);
                        }
                        else
                        {
                            if (refDeleteParent == refModelToRemove)
                            {
                                lstDeletedParents.Add(refDeleteParent);
                            }
                            else
                            {
                                refDeleteParent.RemoveReference("CPS_Del");
                            }
                        }
                    }
                }
            }

            if (lstDeletedParents.Count() != 0)
            {
                // The first collected parent becomes the new selection; every collected parent is
                // then released under the tag its Delete call used.
                this.m_refSelectionService.Select(lstDeletedParents.First());
                foreach (var deletedparent in lstDeletedParents)
                {
                    deletedparent.RemoveReference("CPS_Del");
                }
            }
            else
            {
                // With no parent returned, selection falls back to the currently selected space,
                // if any.
                SpaceModel currentSpace = this.m_refSelectionService.GetSelectedSpace();

                if (currentSpace != null)
                {
                    this.m_refSelectionService.Select(currentSpace);
                }
            }


            // Ends the undo recording started before the deletion.
            UndoHelper.TryStopActionRecording(m_refServicesLocator);

        }

        #endregion Delete Command Implementation

        #region Group Command Implementation

        /// <summary>
        /// Handle the Group command
        /// </summary>
        /// <param name="refParam"></param>
        protected abstract void ExecuteGroupCommand(object refParam);

        #endregion Group Command Implementation

        #region Ungroup Command Implementation

        /// <summary>
        /// Handle the Ungroup command: it correspond to an extraction of the children of the container on which the ungroup Command is applied
        /// </summary>
        /// <param name="refParam"></param>
        private void ExecuteUngroupCommand(object refParam)
        {
            // The recording is started before any check, so an ungroup that finds nothing to do
            // still opens and closes an empty recording.
            UndoHelper.TryStartActionRecording(m_refServicesLocator, "Ungroup", null, false);
            // Only the first selected item is considered, and only when it is a
            // DesignLocalCollectionVM.
            DesignLocalCollectionVM refCurrentCollection = this.m_refSelectionService.Selection.FirstOrDefault() as DesignLocalCollectionVM;

            if (refCurrentCollection != null)
            {
                // Held under "CPS_UgC" for the whole operation so the collection stays alive while
                // its children are moved out and it is deleted.
                refCurrentCollection.AddReference("CPS_UgC");
                // make sure it is a group
                CollectionModel refModel = refCurrentCollection.Model as CollectionModel;

                IPresentationModelNode refParent = refModel.ParentNode;

                // Ungrouping needs a parent collection to receive the children; otherwise nothing
                // is changed.
                if (refParent != null && refParent is CollectionModel)
                {
                    DesignLocalCollectionVM refFutureParentDesignLocalCollection = this.m_refServicesLocator.Resolve<IDesignCompositeManager>().
                                                                                      GetDesignComposite(refParent as CollectionModel,
                                                                                       "CPS_UgC_DC") as DesignLocalCollectionVM;
                    // The group's index inside its parent becomes the insertion index, so the
                    // extracted children take the group's place in the stacking order.
                    int nPosition = refFutureParentDesignLocalCollection.GetVisualPosition(refCurrentCollection);

                    // Each returned visual carries a "CPS_EUgC" reference, released right after
                    // the move.
                    List<DesignLocalVisualVM> lstVisuals = refCurrentCollection.GetCollectionVisuals("CPS_EUgC");

                    // MoveVisuals consolidates, reparents in order starting at nPosition, and
                    // reselects the moved children.
                    MoveVisuals(lstVisuals, refFutureParentDesignLocalCollection, nPosition);
                    foreach (var visual in lstVisuals)
                    {
                        visual.RemoveReference("CPS_EUgC");
                    }

                    refFutureParentDesignLocalCollection.RemoveReference("CPS_UgC_DC");

                    // The now-empty group is deleted with popups allowed; if Delete returns an
                    // object, it is released under the same "CPS_UgC_Del" tag.
                    ISelectableObject refDeleted = refCurrentCollection.Delete("CPS_UgC_Del", true);
                    if (refDeleted != null)
                    {
                        refDeleted.RemoveReference("CPS_UgC_Del");
                    }
                }
                refCurrentCollection.RemoveReference("CPS_UgC");
            }
            UndoHelper.TryStopActionRecording(m_refServicesLocator);
        }

        #endregion Ungroup Command Implementation

        #region Select all Command Implementation

        /// <summary>
        /// Handle the Select All command: it corresponds to the selection of all the visaual children of a container
        /// if the selection corresponds to a visual               --> select all the children of this visual,
        /// if the selection corresponds to a collection           --> select all the visual items of the collection
        /// in all other cases                                     --> select all the visuals of the currents space's layer
        /// </summary>
        /// <param name="refParam">Not used</param>
        private void ExecuteSelectAllCommand(object refParam)
        {
            List<ISelectableObject> lstSelectableObjects = new List<ISelectableObject>();

            // Typed views over the current selection; all four are disposed at the end of the
            // method.
            var lstCurrentSelectedTriggers = m_refSelectionService.CreateSelectionView<DesignTriggerVM>();
            var lstCurrentSelectedActions = m_refSelectionService.CreateSelectionView<DesignActionVM>();
            var lstCurrentSelectedDesignLocalVisual = this.m_refSelectionService.CreateSelectionView<DesignLocalVisualVM>();
            var lstCurrentSelectedDesignDataSource = m_refSelectionService.CreateSelectionView<DesignLocalExternalAssetVM>();

            // The first matching rule wins: selected actions, then selected triggers, then the
            // trigger open in the trigger/action window, and only then data sources and visuals.
            if (lstCurrentSelectedActions.Count() != 0)
            {
                DesignActionVM refCurrentAction = lstCurrentSelectedActions.FirstOrDefault();
                // Selects every action of the trigger that owns the first selected action.
                lstSelectableObjects.AddRange(refCurrentAction.Trigger.Actions.ToList());
            }
            else if (lstCurrentSelectedTriggers.Count() != 0)
            {
                DesignTriggerVM refCurrentTrigger = lstCurrentSelectedTriggers.FirstOrDefault();
                // Selects every trigger of the composite that owns the first selected trigger; the
                // composite is obtained under "CPS_ESAC_1" and released after its triggers are
                // read.
                DesignLocalCompositeVM refDesignSpaceController = m_refServicesLocator.Resolve<IDesignCompositeManager>().
                                                                  GetDesignComposite(refCurrentTrigger.OwnerModel, "CPS_ESAC_1");
                if (refDesignSpaceController != null)
                {
                    lstSelectableObjects.AddRange(refDesignSpaceController.Triggers.ToList());
                    refDesignSpaceController.RemoveReference("CPS_ESAC_1");
                }
            }
            else if ((m_refServicesLocator.HasService<ITriggerActionWindowService>()) && (m_refServicesLocator.Resolve<ITriggerActionWindowService>().Trigger != null))
            {
                // Same as the previous branch but starting from the trigger shown in the
                // trigger/action window, under the tag "CPS_ESAC_2".
                DesignTriggerVM refCurrentTrigger = m_refServicesLocator.Resolve<ITriggerActionWindowService>().Trigger;
                DesignLocalCompositeVM refDesignSpaceController = m_refServicesLocator.Resolve<IDesignCompositeManager>().
                                                                  GetDesignComposite(refCurrentTrigger.OwnerModel, "CPS_ESAC_2");
                if (refDesignSpaceController != null)
                {
                    lstSelectableObjects.AddRange(refDesignSpaceController.Triggers.ToList());
                    refDesignSpaceController.RemoveReference("CPS_ESAC_2");
                }
            }
            else
            {
                // When an external asset is selected, every external asset of the presentation is
                // added, and the visual rules below can still add visuals to the same list.
                if (lstCurrentSelectedDesignDataSource.Count() != 0)
                {
                    lstSelectableObjects.AddRange(m_refServicesLocator.Resolve<IPresentationService>().Presentation.ExternalAssets.ToList());
                }

                // If the only selected visual is the focused collection, its items are selected
                // rather than its siblings.
                if ((FocusedCollection != null) &&
                    (lstCurrentSelectedDesignLocalVisual.Count() == 1) &&
                    (lstCurrentSelectedDesignLocalVisual.First().Model == FocusedCollection))
                {
                    AddItemsVisualsIntoList(FocusedCollection, lstSelectableObjects);
                }
                else if (lstCurrentSelectedDesignLocalVisual.Count() != 0)
                {
                    // Parents are taken from the selected visuals' models; a single common parent
                    // that is neither a layer nor the presentation has its visual items selected.
                    List<VisualModel> lstParents = lstCurrentSelectedDesignLocalVisual.Select(item => (item.GetModel() as VisualModel).ParentNode as VisualModel).Distinct().ToList();

                    if (lstParents.Count() == 1 && !(lstParents.First() is LayerModel) && !(lstParents.First() is PresentationModel))
                    {
                        AddItemsVisualsIntoList(lstParents.FirstOrDefault(), lstSelectableObjects);
                    }
                    else
                    {
                        // Otherwise every visual of the selected space is selected, layer by
                        // layer.
                        if (this.m_refSelectionService.GetSelectedSpace() != null)
                        {
                            AddItemsVisualsIntoList(this.m_refSelectionService.GetSelectedSpace(), lstSelectableObjects);
                        }
                    }
                }
            }

            // The collected objects are passed to Select even when the list is empty.
            this.m_refSelectionService.Select(lstSelectableObjects);

            lstCurrentSelectedTriggers.Dispose();
            lstCurrentSelectedActions.Dispose();
            lstCurrentSelectedDesignLocalVisual.Dispose();
            lstCurrentSelectedDesignDataSource.Dispose();
        }

        #endregion Select all Command Implementation

        #region Alignment Commands Implementation

        /// <summary>
        /// Each align and spread command wraps its work in one undo recording, so a single undo
        /// reverts the movement of every visual it moved.
        /// </summary>
        protected void ExecuteAlignLeftCommand(object refParam)
        {
            UndoHelper.TryStartActionRecording(m_refServicesLocator, "Align left", null, false);
            this.Align(AlignmentTypes.eHorizontalLeft);
            UndoHelper.TryStopActionRecording(m_refServicesLocator);
        }

        protected void ExecuteAlignCenterCommand(object refParam)
        {
            UndoHelper.TryStartActionRecording(m_refServicesLocator, "Align center", null, false);
            this.Align(AlignmentTypes.eHorizontalCenter);
            UndoHelper.TryStopActionRecording(m_refServicesLocator);
        }

        protected void ExecuteAlignRightCommand(object refParam)
        {
            UndoHelper.TryStartActionRecording(m_refServicesLocator, "Align right", null, false);
            this.Align(AlignmentTypes.eHorizontalRight);
            UndoHelper.TryStopActionRecording(m_refServicesLocator);
        }

        protected void ExecuteAlignTopCommand(object refParam)
        {
            UndoHelper.TryStartActionRecording(m_refServicesLocator, "Align top", null, false);
            this.Align(AlignmentTypes.eVerticalTop);
            UndoHelper.TryStopActionRecording(m_refServicesLocator);
        }

        protected void ExecuteAlignMiddleCommand(object refParam)
        {
            UndoHelper.TryStartActionRecording(m_refServicesLocator, "Align middle", null, false);
            this.Align(AlignmentTypes.eVerticalMiddle);
            UndoHelper.TryStopActionRecording(m_refServicesLocator);
        }

        protected void ExecuteAlignBottomCommand(object refParam)
        {
            UndoHelper.TryStartActionRecording(m_refServicesLocator, "Align bottom", null, false);
            this.Align(AlignmentTypes.eVerticalBottom);
            UndoHelper.TryStopActionRecording(m_refServicesLocator);
        }

        #endregion

        #region SpreadCenters Commands Implementation

        protected void ExecuteHorizontalSpreadCentersCommand(object refParam)
        {
            // Spreading moves only the inner visuals and needs at least three with bounding boxes;
            // fewer still open and close an empty recording.
            UndoHelper.TryStartActionRecording(m_refServicesLocator, "Spread center horizontally", null, false);
            this.SpreadCenters(CopyPasteService.SpreadCentersTypes.eHorizontalSpreadCenters);
            UndoHelper.TryStopActionRecording(m_refServicesLocator);
        }

        protected void ExecuteVerticalSpreadCentersCommand(object refParam)
        {
            UndoHelper.TryStartActionRecording(m_refServicesLocator, "Spread center vertically", null, false);
            this.SpreadCenters(SpreadCentersTypes.eVerticalSpreadCenters);
            UndoHelper.TryStopActionRecording(m_refServicesLocator);
        }

        #endregion


        #region SpreadSpacings Commands Implementation

        protected void ExecuteHorizontalSpreadSpacingsCommand(object refParam)
        {
            // Same recording pattern as the center spread, for equal gaps instead of equal center
            // intervals.
            UndoHelper.TryStartActionRecording(m_refServicesLocator, "Spread Spacing horizontally", null, false);
            this.SpreadSpacings(SpreadSpacingsTypes.eHorizontalSpreadSpacings);
            UndoHelper.TryStopActionRecording(m_refServicesLocator);
        }

        protected void ExecuteVerticalSpreadSpacingsCommand(object refParam)
        {
            UndoHelper.TryStartActionRecording(m_refServicesLocator, "Spread Spacing vertically", null, false);
            this.SpreadSpacings(SpreadSpacingsTypes.eVerticalSpreadSpacings);
            UndoHelper.TryStopActionRecording(m_refServicesLocator);
        }

        #endregion


        #region CanExecute Methods

        /// <summary>
        /// Determine if a selection is performed, so the COPY operation can be used
        /// </summary>
        /// <param name="refParam"></param>
        /// <returns></returns>
        private bool CanExecuteCopyCommand(object refParam)
        {
            //Current selection can be a selectable object (action, trigger ...)
            IEnumerable<ISelectableObject> lstCurrentSelection = refParam as IEnumerable<ISelectableObject>;

            // Copy is enabled whenever the parameter selection, or else the current selection, has
            // at least one item, whether or not any item would actually be copied.
            if (lstCurrentSelection == null)
            {
                lstCurrentSelection = this.m_refSelectionService.Selection;
            }

            return (lstCurrentSelection.Count() != 0);
        }

        /// <summary>
        /// Determine if something can be cutted
        /// </summary>
        /// <param name="refParam"></param>
        /// <returns></returns>
        private bool CanExecuteCutCommand(object refParam)
        {
            // Cut is enabled only when both halves are: something to copy and something to delete.
            return (this.Copy.CanExecute(refParam) && this.Delete.CanExecute(refParam));
        }

        /// <summary>
        /// Determines if something can be pasted
        /// </summary>
        /// <param name="refParam"></param>
        /// <returns></returns>
        private bool CanExecutePasteCommand(object refParam)
        {
            IEnumerable<ISelectableObject> lstCurrentSelection = refParam as IEnumerable<ISelectableObject>;

            if (lstCurrentSelection == null)
            {
                lstCurrentSelection = this.m_refSelectionService.Selection;
            }


            // Pasting needs content, meaning "IP3" data, text, an image or copied contexts, and
            // also a non-empty selection to paste into.
            return ((Clipboard.ContainsData("IP3") || Clipboard.ContainsText() || Clipboard.ContainsImage()
                || (this.CopiedElements != null && this.CopiedElements.Count() != 0))) && lstCurrentSelection.Count() != 0;
        }

        /// <summary>
        /// Determine if something can be deleted
        /// </summary>
        /// <param name="refParam"></param>
        /// <returns></returns>
        private bool CanExecuteDeleteCommand(object refParam)
        {
            IEnumerable<ISelectableObject> lstCurrentSelection = refParam as IEnumerable<ISelectableObject>;

            if (lstCurrentSelection == null)
            {
                lstCurrentSelection = this.m_refSelectionService.Selection;
            }

            // Delete is enabled for any non-empty selection, including one that may not be
            // deletable.
            return (lstCurrentSelection.Count() != 0);
        }

        /// <summary>
        /// Determines if something can be duplicated
        /// </summary>
        /// <param name="refParam"></param>
        /// <returns></returns>
        private bool CanExecuteDuplicateCommand(object refParam)
        {
            // Duplicate has the same precondition as Copy; Paste's own conditions are not checked
            // here.
            return this.Copy.CanExecute(refParam);
        }

        /// <summary>
        /// Determines if the selection can be ungrouped
        /// </summary>
        /// <param name="refParam"></param>
        /// <returns></returns>
        private bool CanExecuteUngroupCommand(object refParam)
        {
            // Ungroup requires exactly one selected item, and it must be a
            // DesignLocalCollectionVM.
            if ((this.m_refSelectionService.Selection.Count() == 1) && (this.m_refSelectionService.Selection.First() is DesignLocalCollectionVM))
            {
                DesignLocalCollectionVM refCurrentCollectionVM = this.m_refSelectionService.Selection.First() as DesignLocalCollectionVM;
                CollectionModel refCurrentCollectionModel = refCurrentCollectionVM.Model as CollectionModel;
                // A collection whose model is missing, or which is the root visual of a template
                // context, cannot be ungrouped.
                if (refCurrentCollectionModel == null || (refCurrentCollectionModel.VisualContext is TemplateContext && (refCurrentCollectionModel.VisualContext as TemplateContext).RootVisual == refCurrentCollectionModel))
                {
                    return false;
                }
                else
                {
                    // The collection must have a parent, and either no providers or a first
                    // provider that is a VisualCollectionItemProviderModel; its definition must
                    // also allow ungrouping.
                    bool bCanBeUnGrouped = (refCurrentCollectionModel.ParentNode != null && (refCurrentCollectionModel.Providers.Count == 0 || refCurrentCollectionModel.Providers[0] is VisualCollectionItemProviderModel));
                    return (bCanBeUnGrouped && (refCurrentCollectionVM.Definition as DesignLocalCollectionDefinitionVM).CanBeUnGrouped);
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Determines if all can be selected
        /// </summary>
        /// <param name="refParam">Not used</param>
        /// <returns></returns>
        private bool CanExecuteSelectAllCommand(object refParam)
        {
            // Select All inside a sequence is disabled for the moment
            if ((m_refSelectionService != null) && (m_refSelectionService.GetSelectedSequenceOrSpace() is SequenceModel))
            {
                // Disabled while the selected sequence-or-space is a SequenceModel; enabled in
                // every other case, including when no selection service exists.
                return false;
            }
            else
            {
                return true;
            }
        }

        protected abstract bool CanExecuteGroupCommand(object refParam);

        /// <summary>
        /// Returns the cached flag rather than inspecting the selection; the parameter is ignored.
        /// </summary>
        private bool CanExecuteAlignCommand(object refParam)
        {
            return m_bCanExecuteAlignCommand;
        }

        /// <summary>
        /// Same as CanExecuteAlignCommand, using the flag that requires at least three eligible
        /// visuals.
        /// </summary>
        private bool CanExecuteSpreadCommand(object refParam)
        {
            return m_bCanExecuteSpreadCommand;
        }

        #endregion CanExecute Methods

        #region Protected Methods

        /// <summary>
        /// Handle the change of the FocuseCollection => Select all the children of the new Focused collection
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleFocusedCollectionChanged(CollectionModel refOldValue, CollectionModel refNewValue)
        {
        }

        /// <summary>
        /// Handle the Align operation
        /// </summary>
        /// <param name="eAlignementType">Left, Right or Center horizontal alignment</param>
        protected void Align(AlignmentTypes eAlignementType)
        {
            // Select current visuals
            List<DesignLocalVisualVM> lstDesignVisuals = this.ConsolidateForManipulations(this.m_refSelectionService.Selection.OfType<ISelectableObject>().ToList())
                                                         .OfType<DesignLocalVisualVM>().Where(item => (item.CanBeAlignedOrSpreaded())).ToList();
            // Only consolidated, alignable visuals take part; a visual whose bounding box cannot
            // be obtained is skipped entirely.
            var refVisualConfigurationService = this.m_refServicesLocator.Resolve<IVisualConfigurationService>();

            // Remove not elligible thumbnails
            if (lstDesignVisuals.Count() > 0)
            {
                // Compute movements
                Dictionary<DesignLocalVisualVM, System.Windows.Point> dicMovements = new Dictionary<DesignLocalVisualVM, System.Windows.Point>();
                // The reference coordinate comes from the first visual that yields a bounding box;
                // that visual does not move and becomes the anchor. Example for eHorizontalLeft
                // with Left values 10, 40, 25: the reference is 10 and the offsets are (-30, 0)
                // and (-15, 0).
                double? dAlignmentRef = null;
                foreach (var designVisual in lstDesignVisuals)
                {
                    Rect refBoundingBox;
                    if (refVisualConfigurationService.GetItemBoundingBox(designVisual, out refBoundingBox))
                    {
                        if (dAlignmentRef == null)
                        {
                            if (eAlignementType == AlignmentTypes.eHorizontalLeft)
                            {
                                dAlignmentRef = refBoundingBox.Left;
                            }
                            else if (eAlignementType == AlignmentTypes.eHorizontalCenter)
                            {
                                dAlignmentRef = (refBoundingBox.Left + refBoundingBox.Right) / 2;
                            }
                            else if (eAlignementType == CopyPasteService.AlignmentTypes.eHorizontalRight)
                            {
                                dAlignmentRef = refBoundingBox.Right;
                            }
                            else if (eAlignementType == CopyPasteService.AlignmentTypes.eVerticalTop)
                            {
                                dAlignmentRef = refBoundingBox.Top;
                            }
                            else if (eAlignementType == CopyPasteService.AlignmentTypes.eVerticalMiddle)
                            {
                                dAlignmentRef = (refBoundingBox.Top + refBoundingBox.Bottom) / 2;
                            }
                            else if (eAlignementType == CopyPasteService.AlignmentTypes.eVerticalBottom)
                            {
                                dAlignmentRef = refBoundingBox.Bottom;
                            }
                        }
                        else
                        {
                            // Each later visual is given the offset that brings its chosen edge or
                            // center onto the reference, only along the axis of the alignment
                            // type.
                            if (eAlignementType == AlignmentTypes.eHorizontalLeft)
                            {
                                dicMovements[designVisual] = new System.Windows.Point(dAlignmentRef.Value - refBoundingBox.Left, 0);
                            }
                            else if (eAlignementType == AlignmentTypes.eHorizontalCenter)
                            {
                                dicMovements[designVisual] = new System.Windows.Point(dAlignmentRef.Value - (refBoundingBox.Left + refBoundingBox.Right) / 2, 0);
                            }
                            else if (eAlignementType == CopyPasteService.AlignmentTypes.eHorizontalRight)
                            {
                                dicMovements[designVisual] = new System.Windows.Point(dAlignmentRef.Value - refBoundingBox.Right, 0);
                            }
                            else if (eAlignementType == CopyPasteService.AlignmentTypes.eVerticalTop)
                            {
                                dicMovements[designVisual] = new System.Windows.Point(0, dAlignmentRef.Value - refBoundingBox.Top);
                            }
                            else if (eAlignementType == CopyPasteService.AlignmentTypes.eVerticalMiddle)
                            {
                                dicMovements[designVisual] = new System.Windows.Point(0, dAlignmentRef.Value - (refBoundingBox.Top + refBoundingBox.Bottom) / 2);
                            }
                            else if (eAlignementType == CopyPasteService.AlignmentTypes.eVerticalBottom)
                            {
                                dicMovements[designVisual] = new System.Windows.Point(0, dAlignmentRef.Value - refBoundingBox.Bottom);
                            }
                        }
                    }
                }

                // do it
                foreach (var kvPair in dicMovements)
                {
                    DesignLocalVisualVM refDesignVisual = kvPair.Key;
                    System.Windows.Point refMovement = kvPair.Value;

                    // An offset is applied only to a visual whose model sits directly in a
                    // CollectionModel, through that collection's design composite; other visuals
                    // are left in place.
                    if ((refDesignVisual.Model != null) &&
                        (refDesignVisual.Model.ParentNode != null) &&
                        (refDesignVisual.Model.ParentNode is CollectionModel))
                    {
                        var refCollectionModel = refDesignVisual.Model.ParentNode as CollectionModel;
                        // The parent composite is obtained under "CPS_Al" and released right after
                        // the offset is applied.
                        var refParent = this.m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refCollectionModel, "CPS_Al") as DesignLocalCollectionVM;
                        if (refParent != null)
                        {
                            refParent.ApplyOffsetToVisual(refDesignVisual, refMovement);
                            refParent.RemoveReference("CPS_Al");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the two outermost visuals in place and moves each inner visual so that
        /// consecutive centers are equally spaced along the chosen axis.
        /// </summary>
        protected void SpreadCenters(SpreadCentersTypes eSpreadingType)
        {
            // Select current visuals
            List<DesignLocalVisualVM> lstDesignVisuals = this.ConsolidateForManipulations(this.m_refSelectionService.Selection.OfType<ISelectableObject>().ToList())
                                                         .OfType<DesignLocalVisualVM>().Where(item => (item.CanBeAlignedOrSpreaded())).ToList();

            // Remove not elligible thumbnails
            var refVisualConfigurationService = this.m_refServicesLocator.Resolve<IVisualConfigurationService>();
            if (this.m_refSelectionService.Selection.Count() > 0)
            {
                Dictionary<DesignLocalVisualVM, System.Windows.Point> dicMovements = new Dictionary<DesignLocalVisualVM, System.Windows.Point>();
                // Only visuals that yield a bounding box are collected, paired with that box for
                // sorting.
                List<KeyValuePair<DesignLocalVisualVM, Rect>> lstBoundingBoxes = new List<KeyValuePair<DesignLocalVisualVM, Rect>>();
                foreach (var designVisual in lstDesignVisuals)
                {
                    Rect refBoundingBox;
                    if (refVisualConfigurationService.GetItemBoundingBox(designVisual, out refBoundingBox))
                    {
                        lstBoundingBoxes.Add(new KeyValuePair<DesignLocalVisualVM, Rect>(designVisual, refBoundingBox));
                    }
                }

                // Needs at least three boxes, because the first and last define the range and only
                // the ones between move.
                if (lstBoundingBoxes.Count() > 2)
                {
                    double dMinCoordinates = double.NaN;
                    double dMaxCoordinates = double.NaN;
                    // Order bounding boxes to find min, max
                    if (eSpreadingType == SpreadCentersTypes.eHorizontalSpreadCenters)
                    {
                        // Sorting by center makes the first and last entries the outermost visuals
                        // along the axis.
                        lstBoundingBoxes = lstBoundingBoxes.OrderBy(item => (item.Value.Left + item.Value.Right) / 2).ToList();
                        dMinCoordinates = (lstBoundingBoxes.First().Value.Left + lstBoundingBoxes.First().Value.Right) / 2;
                        dMaxCoordinates = (lstBoundingBoxes.Last().Value.Left + lstBoundingBoxes.Last().Value.Right) / 2;
                    }
                    else if (eSpreadingType == SpreadCentersTypes.eVerticalSpreadCenters)
                    {
                        lstBoundingBoxes = lstBoundingBoxes.OrderBy(item => (item.Value.Top + item.Value.Bottom) / 2).ToList();
                        dMinCoordinates = (lstBoundingBoxes.First().Value.Top + lstBoundingBoxes.First().Value.Bottom) / 2;
                        dMaxCoordinates = (lstBoundingBoxes.Last().Value.Top + lstBoundingBoxes.Last().Value.Bottom) / 2;
                    }
                    // Do pile
                    double dSpread = (dMaxCoordinates - dMinCoordinates) / (lstBoundingBoxes.Count() - 1);
                    // The interval is (max - min) / (count - 1). Example with centers 0, 30 and
                    // 100: the interval is 50, so the middle visual gets an offset of 50 - 30 =
                    // 20.
                    double dNewCentersPosition = dMinCoordinates + dSpread;
                    // Runs from the second to the next-to-last entry; the outermost two are never
                    // moved.
                    for (int iLoopIndex = 1; iLoopIndex != lstBoundingBoxes.Count() - 1; iLoopIndex++)
                    {
                        var designVisual = lstBoundingBoxes[iLoopIndex].Key;
                        var refBoundingBox = lstBoundingBoxes[iLoopIndex].Value;
                        Point refMovement = new Point();

                        if (eSpreadingType == SpreadCentersTypes.eHorizontalSpreadCenters)
                        {
                            refMovement.X = dNewCentersPosition - (refBoundingBox.Left + refBoundingBox.Right) / 2;
                        }
                        else if (eSpreadingType == SpreadCentersTypes.eVerticalSpreadCenters)
                        {
                            refMovement.Y = dNewCentersPosition - (refBoundingBox.Top + refBoundingBox.Bottom) / 2;
                        }
                        // Advances the target center by one interval for the next visual in sorted
                        // order.
                        dNewCentersPosition += dSpread;
                        // Apply movements
                        if ((designVisual.Model != null) &&
                            (designVisual.Model.ParentNode != null) &&
                            (designVisual.Model.ParentNode is CollectionModel))
                        {
                            var refCollectionModel = designVisual.Model.ParentNode as CollectionModel;
                            // Offsets go through the parent collection's design composite,
                            // obtained under "CPS_SprC" and released right after use.
                            var refParent = this.m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refCollectionModel, "CPS_SprC") as DesignLocalCollectionVM;
                            if (refParent != null)
                            {
                                refParent.ApplyOffsetToVisual(designVisual, refMovement);
                                refParent.RemoveReference("CPS_SprC");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the two outermost visuals in place and moves the inner ones so that all gaps
        /// between consecutive bounding boxes along the chosen axis are equal.
        /// </summary>
        protected void SpreadSpacings(SpreadSpacingsTypes eSpreadingType)
        {
            // Select current visuals
            List<DesignLocalVisualVM> lstDesignVisuals = this.ConsolidateForManipulations(this.m_refSelectionService.Selection.OfType<ISelectableObject>().ToList())
                                                         .OfType<DesignLocalVisualVM>().Where(item => (item.CanBeAlignedOrSpreaded())).ToList();

            // Remove not elligible thumbnails
            var refVisualConfigurationService = this.m_refServicesLocator.Resolve<IVisualConfigurationService>();
            if (this.m_refSelectionService.Selection.Count() > 0)
            {
                Dictionary<DesignLocalVisualVM, System.Windows.Point> dicMovements = new Dictionary<DesignLocalVisualVM, System.Windows.Point>();
                // The sum of widths for horizontal spreading, of heights for vertical spreading.
                double dSumOfSizes = 0;
                // Width or height is summed over the same boxes that take part, so boxes that
                // could not be measured affect neither the span nor the gaps.
                List<KeyValuePair<DesignLocalVisualVM, Rect>> lstBoundingBoxes = new List<KeyValuePair<DesignLocalVisualVM, Rect>>();
                foreach (var designVisual in lstDesignVisuals)
                {
                    Rect refBoundingBox;
                    if (refVisualConfigurationService.GetItemBoundingBox(designVisual, out refBoundingBox))
                    {
                        lstBoundingBoxes.Add(new KeyValuePair<DesignLocalVisualVM, Rect>(designVisual, refBoundingBox));
                        if (eSpreadingType == SpreadSpacingsTypes.eHorizontalSpreadSpacings)
                        {
                            dSumOfSizes += refBoundingBox.Width;
                        }
                        else if (eSpreadingType == SpreadSpacingsTypes.eVerticalSpreadSpacings)
                        {
                            dSumOfSizes += refBoundingBox.Height;
                        }
                    }
                }

                // Boxes are ordered by center, so the first and last entries are the outermost
                // ones whose outer edges define the total span.
                if (eSpreadingType == SpreadSpacingsTypes.eHorizontalSpreadSpacings)
                {
                    lstBoundingBoxes = lstBoundingBoxes.OrderBy(item => (item.Value.Left + item.Value.Right) / 2).ToList();
                }
                else if (eSpreadingType == SpreadSpacingsTypes.eVerticalSpreadSpacings)
                {
                    lstBoundingBoxes = lstBoundingBoxes.OrderBy(item => (item.Value.Top + item.Value.Bottom) / 2).ToList();
                }

                // At least three boxes are needed; with two there is no inner visual to move.
                if (lstBoundingBoxes.Count() > 2)
                {
                    var refFirst = lstBoundingBoxes.First();
                    var refLast = lstBoundingBoxes.Last();
                    double dNetContent = 0;
                    double dSpreadSpacings = 0;
                    double dPosition = 0;
                    if (eSpreadingType == SpreadSpacingsTypes.eHorizontalSpreadSpacings)
                    {
                        var refCurrentRect = refLast.Value;
                        dNetContent = refCurrentRect.Right - refFirst.Value.Left;
                        // The gap is (span - sum of sizes) / (count - 1). Example with boxes
                        // [0,10], [15,35] and [80,100]: span 100, sizes 50, gap 25, so the middle
                        // box starts at 10 + 25 = 35 and moves by 20.
                        dSpreadSpacings = (dNetContent - dSumOfSizes) / (lstBoundingBoxes.Count() - 1);
                        var refCurrent = refFirst.Value;
                        // The first inner box starts one gap after the right edge of the first
                        // box.
                        dPosition = refCurrent.Right + dSpreadSpacings;
                    }
                    else if (eSpreadingType == SpreadSpacingsTypes.eVerticalSpreadSpacings)
                    {
                        var refCurrentRect = refLast.Value;
                        dNetContent = refCurrentRect.Bottom - refFirst.Value.Top;
                        dSpreadSpacings = (dNetContent - dSumOfSizes) / (lstBoundingBoxes.Count() - 1);
                        dPosition = refFirst.Value.Bottom + dSpreadSpacings;
                    }

                    // Only inner boxes move; the outer edges of the first and last boxes stay
                    // fixed.
                    for (int iLoopIndex = 1; iLoopIndex != lstBoundingBoxes.Count() - 1; iLoopIndex++)
                    {
                        var refCurrent = lstBoundingBoxes[iLoopIndex];
                        var designVisual = refCurrent.Key;
                        var refBoundingBox = lstBoundingBoxes[iLoopIndex].Value;
                        Point refMovement = new Point();

                        if (eSpreadingType == SpreadSpacingsTypes.eHorizontalSpreadSpacings)
                        {
                            // The offset aligns this box's leading edge with the running position,
                            // which then advances by the box's size and one gap.
                            refMovement.X = dPosition - refBoundingBox.Left;
                            dPosition += refBoundingBox.Width + dSpreadSpacings;
                        }
                        else if (eSpreadingType == SpreadSpacingsTypes.eVerticalSpreadSpacings)
                        {
                            refMovement.Y = dPosition - refBoundingBox.Top;
                            dPosition += refBoundingBox.Height + dSpreadSpacings;
                        }

                        // Apply movements
                        if ((designVisual.Model != null) &&
                            (designVisual.Model.ParentNode != null) &&
                            (designVisual.Model.ParentNode is CollectionModel))
                        {
                            var refCollectionModel = designVisual.Model.ParentNode as CollectionModel;
                            // Offsets go through the parent collection's design composite,
                            // obtained under "CPS_SprS" and released right after use.
                            var refParent = this.m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refCollectionModel, "CPS_SprS") as DesignLocalCollectionVM;
                            if (refParent != null)
                            {
                                refParent.ApplyOffsetToVisual(designVisual, refMovement);
                                refParent.RemoveReference("CPS_SprS");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Consolidate a liste a selection so we do not have child and parent in a same selection
        /// </summary>
        /// <param name="lstSelectableObjects">List to consolidate</param>
        /// <returns>Consolidated list</returns>
        public List<ISelectableObject> ConsolidateForManipulations(List<ISelectableObject> lstSelectableObjects, bool bKeepOrdering = false)
        {
            // Keyed by model, so two selectable objects sharing one model collapse to a single
            // entry holding the later one.
            Dictionary<AbstractModel, ISelectableObject> dicNotConsolidated = new Dictionary<AbstractModel, ISelectableObject>();
            foreach (var item in lstSelectableObjects)
            {
                dicNotConsolidated[item.GetModel()] = item;
            }

            List<AbstractModel> lstModels = lstSelectableObjects.
                                            Select(item => item.GetModel()).
                                            ToList();

            // Quadratic scan: any model that is a tree descendant of another model in the list is
            // removed, so only topmost items remain. Selecting a group and one of its children
            // yields just the group.
            foreach (var refModel in lstModels)
            {
                bool bFoundAncestor = false;
                foreach (var refAncestorModel in lstModels)
                {
                    if ((refModel != refAncestorModel) && refModel.IsTreeDescendantOf(refAncestorModel))
                    {
                        bFoundAncestor = true;
                        break;
                    }
                }
                if (bFoundAncestor)
                {
                    dicNotConsolidated.Remove(refModel);
                }
            }

            // Ordering is attempted only when requested and when more than one item remains; a
            // single item is returned as is.
            if (bKeepOrdering && dicNotConsolidated.Count() > 1)
            {
                try
                {
                    // Reordering applies only when every remaining model is a VisualModel whose
                    // parent is a CollectionItemProviderModel.
                    if (dicNotConsolidated.Where(item => !(item.Key is VisualModel) ||
                    !(item.Key.Parent is CollectionItemProviderModel)).Count() == 0)
                    {
                        // All such models must share one nearest CollectionModel ancestor;
                        // otherwise the order of the collection's provider list has no single
                        // meaning.
                        var lstRoots = dicNotConsolidated.Select(item => item.Key.FindAncestor<CollectionModel>(false)).Distinct();
                        if (lstRoots.Count() == 1)
                        {
                            var refCommonParent = lstRoots.First();
                            // Items are sorted by their provider's index in the common collection,
                            // which keeps the collection's stacking order when the items are
                            // moved.
                            return dicNotConsolidated.
                                          Select(item => item).
                                          OrderBy(item => refCommonParent.Providers.IndexOf(item.Key.Parent as CollectionItemProviderModel)).
                                          Select(item => item.Value).
                                          ToList();
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Any failure while ordering is swallowed and the unordered consolidated values
                // are returned instead.
                return dicNotConsolidated.Values.ToList();
            }
            else
            {
                return dicNotConsolidated.Values.ToList();
            }
        }

        /// <summary>
        /// Add all ISelectableObject visuals contained in a visual model into a list
        /// </summary>
        /// <param name="refCurrentRoot">Visual model of which we want to find ISelectableObject visuals</param>
        /// <param name="lstSelectables">List into which we want these ISelectableObject visuals</param>
        protected void AddItemsVisualsIntoList(VisualModel refCurrentRoot, List<ISelectableObject> lstSelectables)
        {
            // A space is expanded by recursing into each of its layers.
            if (refCurrentRoot is SpaceModel)
            {
                SpaceModel refSpace = refCurrentRoot as SpaceModel;

                //visual space
                foreach (LayerModel refLayerNode in refSpace.Layers)
                {
                    this.AddItemsVisualsIntoList(refLayerNode, lstSelectables);
                }
            }
            else if (refCurrentRoot is CollectionModel)
            {
                CollectionModel refCollection = refCurrentRoot as CollectionModel;

                // Only VisualCollectionItemProviderModel providers contribute; providers of other
                // kinds are skipped.
                foreach (CollectionItemProviderModel itemsProvider in refCollection.Providers)
                {
                    if (itemsProvider is VisualCollectionItemProviderModel)
                    {
                        ContainableVisualModel refVisualModel = (itemsProvider as VisualCollectionItemProviderModel).Visual;
                        var refDesignComposite = this.m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refVisualModel, "CPS_AIsVsInLst");

                        // The design composite is added to the list and its "CPS_AIsVsInLst"
                        // reference is released immediately, so the list itself holds no tagged
                        // reference.
                        lstSelectables.Add(refDesignComposite);
                        refDesignComposite.RemoveReference("CPS_AIsVsInLst");
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the two cached flags from the current selection: alignment needs at least two
        /// eligible visuals, spreading at least three.
        /// </summary>
        protected void UpdateCanExecuteAlignAndSpreadCommand()
        {
            int iVisualCount = 0;

            if (this.m_refSelectionService.Selection.Count() > 0)
            {
                foreach (var refItem in this.m_refSelectionService.Selection)
                {
                    // Any selected item that is not an asset, a collection or a trigger disables
                    // both commands at once, regardless of the other items.
                    if (!(refItem is DesignLocalAssetVM) && (!(refItem is DesignLocalCollectionVM)) && (!(refItem is DesignTriggerVM)))
                    {
                        m_bCanExecuteAlignCommand = false;
                        m_bCanExecuteSpreadCommand = false;
                        return;
                    }
                    else if (!(refItem is DesignTriggerVM) && (refItem as DesignLocalVisualVM).CanBeAlignedOrSpreaded())
                    {
                        // Triggers are tolerated but not counted; an asset or collection counts
                        // only if CanBeAlignedOrSpreaded returns true.
                        iVisualCount++;
                    }
                }

                // Example: two alignable assets plus a trigger enable Align and leave Spread
                // disabled.
                m_bCanExecuteAlignCommand = (iVisualCount >= 2);
                m_bCanExecuteSpreadCommand = (iVisualCount >= 3);
            }
            else
            {
                m_bCanExecuteAlignCommand = false;
                m_bCanExecuteSpreadCommand = false;
            }
        }
        /// <summary>
        /// Moves visuals into refFutureParent starting at nPosition, keeping their original
        /// stacking order, then reselects them.
        /// </summary>
        public void MoveVisuals(List<DesignLocalVisualVM> lstMovedItems, DesignLocalCollectionVM refFutureParent, int nPosition)
        {
            // Consolidation with ordering keeps only topmost items, sorted by provider index when
            // they share one parent collection.
            var lstReallyMovedItems = this.ConsolidateForManipulations(lstMovedItems.OfType<ISelectableObject>().ToList(), true).OfType<DesignLocalVisualVM>().ToList();

            foreach (var movedVisual in lstReallyMovedItems)
            {
                // The whole move is abandoned if the target is one of the moved visuals or lies
                // inside one, since a visual cannot become its own descendant.
                if ((refFutureParent.Model.IsTreeDescendantOf(movedVisual.Model)) || (movedVisual == refFutureParent))
                {
                    return;
                }
            }

            // Every passed item, not only the consolidated ones, is held under "CPS_VTBM" while
            // reparenting and released afterwards.
            foreach (var item in lstMovedItems)
            {
                item.AddReference("CPS_VTBM");
            }

            this.m_refSelectionService.UnselectAll(false);
            foreach (var refMovedVisual in lstReallyMovedItems)
            {
                // Each visual is inserted right after the previous one. Example: with nPosition 3,
                // if MoveVisual returns 3 the next visual goes to 4.
                int nNewPosition = refFutureParent.MoveVisual(refMovedVisual, nPosition);
                nPosition = nNewPosition + 1;
            }

            foreach (var visual in lstMovedItems)
            {
                visual.RemoveReference("CPS_VTBM");
            }

            // The original list, including children dropped by consolidation, is reselected.
            this.m_refSelectionService.Select(lstMovedItems.OfType<ISelectableObject>().ToList(), false);
        }

        /// <summary>
        /// Same procedure as MoveVisuals for collection data sources, using MoveDataSource.
        /// </summary>
        public void MoveDataSources(List<DesignCollectionDataSourceVM> lstMovedItems, DesignLocalCollectionVM refFutureParent, int nPosition)
        {
            var lstReallyMovedItems = this.ConsolidateForManipulations(lstMovedItems.OfType<ISelectableObject>().ToList(), true).OfType<DesignCollectionDataSourceVM>().ToList();

            foreach (var movedVisual in lstReallyMovedItems)
            {
                // Only the descendant check is made here; there is no identity comparison with the
                // target.
                if ((refFutureParent.Model.IsTreeDescendantOf(movedVisual.Model)))
                {
                    return;
                }
            }

            foreach (var item in lstMovedItems)
            {
                item.AddReference("CPS_VTBM");
            }

            this.m_refSelectionService.UnselectAll(false);
            foreach (var refMovedDataSource in lstReallyMovedItems)
            {
                // Consecutive placement, with each data source inserted right after the position
                // the previous one received.
                int nNewPosition = refFutureParent.MoveDataSource(refMovedDataSource, nPosition);
                nPosition = nNewPosition + 1;
            }

            foreach (var visual in lstMovedItems)
            {
                visual.RemoveReference("CPS_VTBM");
            }
            this.m_refSelectionService.Select(lstMovedItems.OfType<ISelectableObject>().ToList(), false);
        }

        /// <summary>
        /// Makes a visual the master of a data-source provider of a collection, provided the
        /// provider is not inside that visual.
        /// </summary>
        public void SetMasterVisual(DesignLocalVisualVM refNewMasterVisual, DataSourceCollectionItemProviderModel refTarget)
        {
            // Held under "CPS_MV" for the whole call; the selection is cleared even when the
            // descendant check then prevents the change.
            refNewMasterVisual.AddReference("CPS_MV");
            this.m_refSelectionService.UnselectAll(false);
            // A provider inside the new master visual would create a cycle, so in that case
            // nothing is changed and nothing is reselected.
            if (!refTarget.IsTreeDescendantOf(refNewMasterVisual.Model))
            {
                var refParent = refTarget.Parent as CollectionModel;
                var refTargetDesignComposite = this.m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refParent, "CPS_MV_DC") as DesignLocalCollectionVM;
                // The provider's parent collection composite performs the change and is released
                // under the "CPS_MV_DC" tag it was obtained with.
                refTargetDesignComposite.SetVisualAsMaster(refNewMasterVisual, refTarget);
                refTargetDesignComposite.RemoveReference("CPS_MV_DC");
                this.m_refSelectionService.Select(refNewMasterVisual);
            }
            refNewMasterVisual.RemoveReference("CPS_MV");
        }

        /// <summary>
        /// Returns the composite that should host tree edits for the given selection; the caller
        /// must release it with RemoveReference under strCompositeRootReferenceTag.
        /// </summary>
        public DesignLocalCompositeVM GetCompositeRootForTreeManipulations(List<ISelectableObject> lstSelectableObjects, string strCompositeRootReferenceTag, bool bForceCollectionParent = false)
        {
            DesignLocalCompositeVM refDesignComposite = null;

            List<DesignLocalVisualVM> lstDesignVisuals = lstSelectableObjects.OfType<DesignLocalVisualVM>().ToList();

            // With several visuals, a root is found only when all of them are assets or
            // collections sharing the same ParentNode, and that collection becomes the root.
            if (lstDesignVisuals.Count() > 1)
            {
                CollectionModel refCurrentCommonParent = null;
                foreach (var item in lstDesignVisuals)
                {
                    // Any other visual kind breaks the search, and the code falls back to the
                    // middle layer below.
                    if ((item is DesignLocalAssetVM) || (item is DesignLocalCollectionVM))
                    {
                        var refContained = item.GetModel() as ContainableVisualModel;
                        if (refCurrentCommonParent == null)
                        {
                            refCurrentCommonParent = refContained.ParentNode as CollectionModel;
                        }
                        else
                        {
                            if ((item.GetModel() as ContainableVisualModel).ParentNode == refCurrentCommonParent)
                            {
                                continue;
                            }
                            else
                            {
                                refCurrentCommonParent = null;
                                break;
                            }
                        }
                    }
                    else
                    {
                        refCurrentCommonParent = null;
                        break;
                    }
                }
                if (refCurrentCommonParent != null)
                {
                    refDesignComposite = this.m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refCurrentCommonParent, strCompositeRootReferenceTag);
                }
            }
            else if (lstDesignVisuals.Count() > 0)
            {
                // A single visual is its own root and gets the tag reference added here.
                refDesignComposite = lstDesignVisuals.FirstOrDefault();

                if (refDesignComposite != null)
                {
                    // When bForceCollectionParent is true and the single visual is a collection,
                    // its parent collection is used as the root instead.
                    if (refDesignComposite is DesignLocalCollectionVM && bForceCollectionParent != false)
                    {
                        CollectionModel refRoot = (refDesignComposite.GetModel() as VisualModel).ParentNode as CollectionModel;
                        if (refRoot != null)
                        {
                            refDesignComposite = this.m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refRoot, strCompositeRootReferenceTag);
                        }
                    }
                    else
                    {
                        refDesignComposite.AddReference(strCompositeRootReferenceTag);
                    }
                }
            }
            else
            {
                // Without visuals, a selected collection data source resolves to its owner's
                // composite, and failing that a selected external asset becomes the root.
                DesignCollectionDataSourceVM refDataSource = lstSelectableObjects.FirstOrDefault(item => (item is DesignCollectionDataSourceVM)) as DesignCollectionDataSourceVM;
                if ((refDataSource != null) && (refDataSource.OwnerModel != null))
                {
                    refDesignComposite = this.m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refDataSource.OwnerModel, strCompositeRootReferenceTag);
                }
                else
                {
                    DesignLocalExternalAssetVM refExternalAsset = lstSelectableObjects.FirstOrDefault(item => (item is DesignLocalExternalAssetVM)) as DesignLocalExternalAssetVM;
                    if (refExternalAsset != null)
                    {
                        refDesignComposite = refExternalAsset;
                        refDesignComposite.AddReference(strCompositeRootReferenceTag);
                    }
                }
            }
            // Last resort: the layer named "MIDDLE" in the selected space, matched without regard
            // to case; the result is null when there is none.
            if (refDesignComposite == null)
            {
                var refCurrentSpace = m_refSelectionService.GetSelectedSpace();

                if (refCurrentSpace != null)
                {
                    var refMiddleLayer = refCurrentSpace.Layers.Where(item => item.Name.ToUpper() == "MIDDLE").
                                         FirstOrDefault();
                    if (refMiddleLayer != null)
                    {
                        refDesignComposite = this.m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refMiddleLayer, strCompositeRootReferenceTag);
                    }
                }
            }
            return refDesignComposite;
        }

        public void ClearContext()
        {
            // Each context releases its content before the list is cleared and set to null, so
            // CanExecutePasteCommand no longer counts it.
            if (this.CopiedElements != null)
            {
                foreach (var item in this.CopiedElements)
                {
                    item.ReleaseContent();
                }
                this.CopiedElements.Clear();
                this.CopiedElements = null;
            }

            // The resources library is refreshed whenever the service exists, even if there was no
            // context to release.
            if (m_refServicesLocator != null
                && m_refServicesLocator.HasService<IResourcesLibraryService>())
            {
                m_refServicesLocator.Resolve<IResourcesLibraryService>().Refresh();
            }
        }
        #endregion Protected Methods

        #region Private Methods

        protected void CopyForClipboard(List<AbstractModel> lstModels)
        {
            int MyProcessId = Process.GetCurrentProcess().Id;

            XElement refModelsRoot = null;

            // The mashup also includes unreferenced external assets and resources and their
            // dependencies, so the serialized data can be rebuilt without this presentation.
            MashupBuilder mashupBuilder = new MashupBuilder(this.m_refServicesLocator);

            mashupBuilder.MashupUnreferencedExternalAssets = true;
            mashupBuilder.MashupUnreferencedResources = true;
            mashupBuilder.AddDependenciesForUnreferencedItems = true;

            // The models are turned into a ModelsMashupModel and serialized to XML by the model
            // serializer.
            ModelsMashupModel refModels = mashupBuilder.Generate(lstModels);

            SellaNex.Presentation.Model.Xml.Serializer ser = new SellaNex.Presentation.Model.Xml.Serializer();
            ser.ServicesLocator = this.m_refServicesLocator;

            refModelsRoot = ser.SerializeModelsMashupModel(refModels);

            // The clipboard is written only when serialization produced a root element; otherwise
            // it stays as Copy cleared it.
            if (refModelsRoot != null)
            {
                Clipboard.SetData("IP3", refModelsRoot.ToString());
            }
        }

        /// <summary>
        /// Replays CopiedElements into refCurrentSelection and selects the models the contexts
        /// report as pasted.
        /// </summary>
        protected void LocalPaste(AbstractModel refCurrentSelection)
        {
            List<AbstractModel> lstPastedModels = new List<AbstractModel>();
            if (this.CopiedElements != null)
            {
                bool bConsolidatePastedItemAsGroup = false;

                // Only asset and collection contexts are counted when deciding whether to paste as
                // a consolidated group.
                int nNumberAsset = CopiedElements.OfType<AssetClipboardContext>().Count();
                int nNumberGroup = CopiedElements.OfType<CollectionClipboardContext>().Count();

                // With more than one asset or collection, the target is moved up to the nearest
                // CollectionModel ancestor when it is not already a collection; if there is none,
                // the target is kept.
                if (nNumberAsset + nNumberGroup > 1)
                {
                    if (!(refCurrentSelection is CollectionModel))
                    {
                        var refCollection = PresentationModelHelper.GetAncestor<CollectionModel>(refCurrentSelection);
                        refCurrentSelection = refCollection != null ? refCollection : refCurrentSelection;
                    }

                    // When the target is a space, a single common original layer is looked for
                    // among the copied contexts.
                    if (refCurrentSelection is SpaceModel)
                    {
                        LayerModel refLayer = null;
                        // Contexts without an original layer are ignored; two different layers
                        // cancel the search and the space stays the target.
                        foreach (var item in this.CopiedElements)
                        {
                            LayerModel refCandidate = null;
                            if (item is AssetClipboardContext)
                            {
                                refCandidate = (item as AssetClipboardContext).OriginalLayer;
                            }
                            else if (item is CollectionClipboardContext)
                            {
                                refCandidate = (item as CollectionClipboardContext).OriginalLayer;
                            }
                            if (refCandidate != null)
                            {
                                if (refLayer == null)
                                {
                                    refLayer = refCandidate;
                                }
                                else if (refLayer != refCandidate)
                                {
                                    refLayer = null;
                                    break;
                                }
                            }
                        }

                        // The layer of the space with the same name as the common original layer
                        // becomes the target, so items return to their layer.
                        if (refLayer != null)
                        {
                            foreach (var item in (refCurrentSelection as SpaceModel).Layers)
                            {
                                if (item.Name.Equals(refLayer.Name))
                                {
                                    refCurrentSelection = item;
                                    break;
                                }
                            }
                        }
                    }

                    // Set whenever more than one asset or collection is pasted, whatever target
                    // was chosen above.
                    bConsolidatePastedItemAsGroup = true;
                }

                // The shared static list of paste composites is emptied first so only composites
                // touched by this paste are refreshed.
                ClipboardContext.CleanPasteComposites();
                foreach (var item in CopiedElements)
                {
                    // All contexts are pasted before any is finalized, so finalization sees every
                    // pasted model.
                    item.Paste(refCurrentSelection, lstPastedModels, bConsolidatePastedItemAsGroup);
                }

                foreach (var item in CopiedElements)
                {
                    item.FinalizePaste();
                }

                // Each composite recorded during the paste is refreshed once, and the shared list
                // is emptied again afterwards.
                foreach (var item in ClipboardContext.PasteComposites)
                {
                    item.Refresh();
                }
                ClipboardContext.CleanPasteComposites();
            }

            // The pasted models are selected; when nothing was copied, an empty list is passed.
            this.m_refSelectionService.Select(lstPastedModels);
        }


        /// <summary>
        /// Stores the clipboard image as a PNG resource and creates an asset from it in the target;
        /// any failure is logged as an error.
        /// </summary>
        protected virtual void PasteImageFromClipboard(AbstractModel refSelectedItem)
        {
            try
            {
                BitmapSource source = Clipboard.GetImage();

                PngBitmapEncoder encoder = new PngBitmapEncoder();

                // The file is written in the session's "Clipboard" temporary directory under the
                // first free name from MakeUniqueFile.
                string fileName = MakeUniqueFile(IFWFileHelper.GetSessionTempDirectory("Clipboard"));

                using (FileStream fs = new FileStream(fileName, System.IO.FileMode.Create))
                {
                    encoder.Frames.Add(BitmapFrame.Create(source));
                    encoder.Save(fs);
                }

                var refResourceModel = this.m_refServicesLocator.Resolve<IResourcesLibraryService>().AddResource(fileName);

                // An asset cannot contain another asset, so a selected asset is replaced by its
                // parent as the target.
                if (refSelectedItem != null && refSelectedItem is AssetModel)
                {
                    refSelectedItem = refSelectedItem.Parent as AbstractModel;
                }

                // The asset name is the file name without extension, for example "Image_2".
                string assetName = Path.GetFileNameWithoutExtension(fileName);
                var refAssetModel = m_refServicesLocator.Resolve<IPresentationService>().AddAssetFromResource(refSelectedItem, refResourceModel, assetName);

                // The temporary file is deleted once the resource and asset exist.
                File.Delete(fileName);

                this.m_refSelectionService.Select(refAssetModel, false);
            }
            catch (Exception refError)
            {
                IFWLoggerHelper.WriteErrorEntry(m_refServicesLocator, "Cannot paste image from clipboard: " + refError.Message + " " + refError.StackTrace);
            }
        }

        /// <summary>
        /// Converts clipboard text to HTML and places it in a new "Rich text" item under the
        /// target.
        /// </summary>
        protected virtual void PasteTextFromClipboard(AbstractModel refSelectedItem)
        {
            RichTextBox refRichTextBox = new RichTextBox();

            // Pasting into a new RichTextBox lets WPF turn any supported clipboard text format
            // into a FlowDocument.
            refRichTextBox.Paste();

            TextRange refRange = new TextRange(refRichTextBox.Document.ContentStart, refRichTextBox.Document.ContentEnd);

            using (MemoryStream refStream = new MemoryStream())
            {
                // The whole document range is saved as XAML, decoded as UTF-8 and converted to
                // HTML.
                refRange.Save(refStream, DataFormats.Xaml);

                string strXAML = Encoding.UTF8.GetString(refStream.ToArray());

                string strHTML = HtmlFromXamlConverter.ConvertXamlToHtml(strXAML, false);

                if (refSelectedItem != null && refSelectedItem is AssetModel)
                {
                    refSelectedItem = refSelectedItem.Parent as AbstractModel;
                }

                // The "Rich text" toolbox item is looked up by name; when it is missing, nothing
                // is injected or selected.
                var refRichTextboxTemplate = m_refServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.PlayerAvailableItemsLibrary.GetToolboxItemDefinitionFromName("Rich text");

                if (refRichTextboxTemplate != null)
                {
                    List<AbstractModel> lstInjected = m_refServicesLocator.Resolve<IStencilsService>().InjectMashup(refSelectedItem, refRichTextboxTemplate.GetToolboxItemData(), null, false);

                    // The HTML is written to the "Text" property only when the injection produced
                    // exactly one model.
                    if (lstInjected.Count() == 1)
                    {
                        m_refServicesLocator.Resolve<IPresentationService>().SetDomainProperty(lstInjected.First() as VisualModel, "Text", strHTML, false);
                    }

                    m_refSelectionService.Select(lstInjected);
                }

            }
        }

        /// <summary>
        /// Returns the first path in the directory that does not exist yet, trying "Image.png",
        /// then "Image_2.png", "Image_3.png" and so on.
        /// </summary>
        protected string MakeUniqueFile(string path)
        {
            string directory = path;
            string fileName = "Image";
            string extension = ".png";
            path = Path.Combine(directory, fileName + extension);
            int count = 2;

            // The check and the later file creation are separate steps, so the name is only free
            // at the time of this check.
            while (File.Exists(path))
            {
                path = Path.Combine(directory, fileName + "_" + count + extension);
                count++;
            }

            return path;
        }
        #endregion Private Methods
    }
}
