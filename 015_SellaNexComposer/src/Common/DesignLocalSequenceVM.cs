/*
 * Wraps a SequenceModel as a selectable, deletable node of a design tree. Its SequenceItems
 * collection mirrors the model's Items: SequenceModel items become nested DesignLocalSequenceVM
 * instances, and space items whose GetSpace is non-null become DesignLocalSpaceVM instances
 * fetched from IDesignCompositeManager. Setting Model drives the rest. The old collection is
 * disposed, the ModelPropertyModified subscription moves to the new model, and a new collection is
 * built; assigning that collection registers each child and hooks ItemAdded and ItemRemoved. A
 * nested sequence raises DeleteRequested at the end of its Delete, and the parent answers by
 * removing that child's model from its own Items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Events;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Composer.Common
{
    public class DesignLocalSequenceVM : IFWViewModel, IDesignLocalSequenceItem
    {
        #region - Observed Sequence -

        /// <summary>
        /// Backing field for Model. Assign through the property so that subscriptions and the child
        /// collection follow the new value.
        /// </summary>
        protected SequenceModel m_refModel = null;

        public SequenceModel Model
        {
            get { return m_refModel; }
            // HandleModelChanged runs before both notifications, so PropertyChanged and
            // ModelChanged listeners already see the rebuilt SequenceItems. Assigning the same
            // reference does nothing.
            set
            {
                var vrefOldValue = m_refModel;

                if (m_refModel != value)
                {
                    m_refModel = value;
                    HandleModelChanged(vrefOldValue, m_refModel);
                    this.NotifyPropertyChanged("Model");
                    this.RaiseModelChanged(vrefOldValue, m_refModel);
                }
            }
        }

        #region " Event Declaration "

        public event IFWPropertyChangedEventHandler<SequenceModel> ModelChanged;

        #endregion

        #region " Raise "

        /// <summary>
        /// Passes the old and new model to ModelChanged subscribers. It does nothing when there are
        /// none.
        /// </summary>
        protected void RaiseModelChanged(SequenceModel refOldValue, SequenceModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<SequenceModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region - SequenceItems Collection -

        /// <summary>
        /// Contains DesignSequence & DesignSpace only
        /// </summary>
        protected IFWSynchronizedCollection<SequenceItemModel, IDesignLocalSequenceItem> m_refSequenceItems = null;

        /// <summary>
        /// HandleSequenceItemsChanged unregisters the old children and registers the new ones
        /// before listeners are told. In this class only HandleModelChanged assigns it.
        /// </summary>
        public IFWSynchronizedCollection<SequenceItemModel, IDesignLocalSequenceItem> SequenceItems
        {
            get { return m_refSequenceItems; }
            set
            {
                var vrefOldValue = m_refSequenceItems;

                if (m_refSequenceItems != value)
                {
                    m_refSequenceItems = value;
                    HandleSequenceItemsChanged(vrefOldValue, m_refSequenceItems);
                    this.NotifyPropertyChanged("SequenceItems");
                    this.RaiseSequenceItemsChanged(vrefOldValue, m_refSequenceItems);
                }
            }
        }

        #region " Event Declaration "

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<SequenceItemModel, IDesignLocalSequenceItem>> SequenceItemsChanged;

        #endregion

        #region " Raise "

        protected void RaiseSequenceItemsChanged(IFWSynchronizedCollection<SequenceItemModel, IDesignLocalSequenceItem> refOldValue, IFWSynchronizedCollection<SequenceItemModel, IDesignLocalSequenceItem> refNewValue)
        {
            if (SequenceItemsChanged != null)
            {
                SequenceItemsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<SequenceItemModel, IDesignLocalSequenceItem>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region - Select -

        protected bool m_refIsSelected = false;

        public bool IsSelected
        {
            get { return m_refIsSelected; }
            set
            {
                var vrefOldValue = m_refIsSelected;

                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    HandleIsSelectedChanged(vrefOldValue, m_refIsSelected);
                    this.NotifyPropertyChanged("IsSelected");
                    this.RaiseIsSelectedChanged(vrefOldValue, m_refIsSelected);
                }
            }
        }

        #region " Event Declaration "

        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        #endregion

        #region " Raise "

        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region - Service Locator Services -

        public IIFWServicesLocator ServicesLocator { get; set; }

        #endregion

        #region - Command -

        /// <summary>
        /// Built in the constructor over ExecuteSelect and CanExecuteSelect.
        /// </summary>
        public IFWDelegateCommand Select { get; protected set; }

        #endregion

        #region - Delete Requested -

        #region " Event Declaration "

        public event EventHandler DeleteRequested;

        #endregion

        #region " Raise "

        /// <summary>
        /// Raised as the last step of Delete. A parent sequence that registered this instance
        /// handles it by removing this Model from its Items.
        /// </summary>
        public void RaiseDeleteRequested()
        {
            if (DeleteRequested != null)
            {
                DeleteRequested(this, new EventArgs());
            }
        }

        #endregion

        #endregion

        #region - Ctor(s) -

        /// <summary>
        /// ServicesLocator is assigned before Model because the Model setter builds SequenceItems,
        /// and that collection's factory resolves IDesignCompositeManager through the locator.
        /// Select is still null while that happens.
        /// </summary>
        public DesignLocalSequenceVM(IIFWServicesLocator refServicesLocator, SequenceModel refSequenceModel)
        {
            // parameters
            ServicesLocator = refServicesLocator;
            Model = refSequenceModel;

            // commands
            Select = new IFWDelegateCommand(ExecuteSelect, CanExecuteSelect);
        }

        #endregion

        #region - Methods -

        #region " Event Handlers "

        protected void OnSequenceItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // The added item arrives as an object in e.Param and is cast with as, so a
            // non-matching item reaches RegisterSequenceItem as null.
            this.RegisterSequenceItem(e.Param as IDesignLocalSequenceItem);
        }

        protected void OnSequenceItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            this.UnregisterSequenceItem(e.Param as IDesignLocalSequenceItem);
        }

        protected void OnSequenceDeleteRequested(object sender, EventArgs e)
        {
            // Only DesignLocalSequenceVM children are subscribed, in RegisterSequenceItem, so
            // sender is expected to be one. Its model is removed from this sequence's Items, the
            // list that the synchronized collection is built over.
            SequenceModel vrefSequenceToBeRemove = (sender as DesignLocalSequenceVM).Model;
            Model.Items.Remove(vrefSequenceToBeRemove);
        }

        #endregion

        #region " OnModel "

        /// <summary>
        /// On the old model, the collection is disposed and set to null through the property, which
        /// unregisters its children, and then the event is unhooked. On the new model, the event is
        /// hooked and a collection is built over its "Items" property with three callbacks: a
        /// filter, a factory and a finalizer. Dispose passes null here to tear everything down.
        /// </summary>
        protected virtual void HandleModelChanged(SequenceModel refOldValue, SequenceModel refNewValue)
        {
            if (refOldValue != null)
            {
                if (SequenceItems != null)
                {
                    SequenceItems.Dispose();
                    SequenceItems = null;
                }

                refOldValue.ModelPropertyModified -= OnModelPropertyModified;
            }

            if (refNewValue != null)
            {
                refNewValue.ModelPropertyModified += OnModelPropertyModified;

                SequenceItems = new IFWSynchronizedCollection<SequenceItemModel, IDesignLocalSequenceItem>(refNewValue, "Items", EvaluateDesignSequenceItemCreation, CreateDesignSequenceItem, FinalizeDesignSequenceItem);
            }
        }

        protected void OnModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            // Reacts only when a space item held directly in this sequence's Items reports a
            // change to its "Space" property. That item alone is resynchronized, because both the
            // creation filter and the factory depend on GetSpace.
            if (refArgs.OriginalSource is SpaceSequenceItemModel &&
                this.Model.Items.Contains(refArgs.OriginalSource as SpaceSequenceItemModel) &&
                refArgs.PropertyName == "Space")
            {
                this.SequenceItems.UpdateItemSynchronisation(refArgs.OriginalSource as SpaceSequenceItemModel);
            }
        }

        #endregion

        #region " OnSequenceItems "

        /// <summary>
        /// Children are unregistered before the handlers are detached from the old collection. On
        /// the new collection the handlers are attached first, then the existing items are
        /// registered, so none is missed or registered twice.
        /// </summary>
        protected virtual void HandleSequenceItemsChanged(IFWSynchronizedCollection<SequenceItemModel, IDesignLocalSequenceItem> refOldValue, IFWSynchronizedCollection<SequenceItemModel, IDesignLocalSequenceItem> refNewValue)
        {
            if (refOldValue != null)
            {
                foreach (IDesignLocalSequenceItem vrefSequenceItem in refOldValue)
                {
                    this.UnregisterSequenceItem(vrefSequenceItem);
                }

                refOldValue.ItemAdded -= OnSequenceItemAdded;
                refOldValue.ItemRemoved -= OnSequenceItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnSequenceItemAdded;
                refNewValue.ItemRemoved += OnSequenceItemRemoved;

                foreach (IDesignLocalSequenceItem vrefSequenceItem in refNewValue)
                {
                    this.RegisterSequenceItem(vrefSequenceItem);
                }
            }
        }

        #endregion

        #region " OnIsSelected "

        /// <summary>
        /// Empty hook that subclasses can override. It runs before IsSelected notifications.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {

        }

        #endregion

        #region " SequenceItems "

        protected bool EvaluateDesignSequenceItemCreation(SequenceItemModel refCandidate)
        {
            // Example: a SpaceSequenceItemModel whose GetSpace returns null gets no child view
            // model until its Space changes. Item kinds other than sequences and spaces never get
            // one.
            return (refCandidate is SequenceModel || (refCandidate is SpaceSequenceItemModel && (refCandidate as SpaceSequenceItemModel).GetSpace() != null));
        }

        protected IDesignLocalSequenceItem CreateDesignSequenceItem(SequenceItemModel refSource)
        {
            if (refSource is SequenceModel)
            {
                // A nested sequence shares this locator, so it builds its own subtree recursively.
                return new DesignLocalSequenceVM(ServicesLocator, refSource as SequenceModel);
            }
            else if (refSource is SpaceSequenceItemModel)
            {
                // The tag "DLS_SI" is passed to GetDesignComposite. The as-cast yields null if the
                // composite is not a DesignLocalSpaceVM.
                return (ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite((refSource as SpaceSequenceItemModel).GetSpace(), "DLS_SI")) as DesignLocalSpaceVM;
            }
            // Reached only for item kinds that the filter already excludes.
            return null;
        }

        /// <summary>
        /// Empty finalizer passed to the synchronized collection.
        /// </summary>
        protected void FinalizeDesignSequenceItem(IDesignLocalSequenceItem refItem)
        {

        }

        protected void RegisterSequenceItem(IDesignLocalSequenceItem refItem)
        {
            // Only nested sequences get AddReference("DLS_SI") and a DeleteRequested subscription
            // here. Space items were given the same tag through GetDesignComposite in the factory.
            if (refItem is DesignLocalSequenceVM)
            {
                refItem.AddReference("DLS_SI");
                (refItem as DesignLocalSequenceVM).DeleteRequested += OnSequenceDeleteRequested;
            }
        }

        protected void UnregisterSequenceItem(IDesignLocalSequenceItem refItem)
        {
            if (refItem is DesignLocalSequenceVM)
            {
                (refItem as DesignLocalSequenceVM).DeleteRequested -= OnSequenceDeleteRequested;
            }

            // Runs for both kinds of item, matching the two places where "DLS_SI" was given. A
            // null refItem would throw here.
            refItem.RemoveReference("DLS_SI");
        }

        #endregion

        /// <summary>
        /// Get model
        /// </summary>
        /// <returns>Returns Model</returns>
        public INamedModel GetNamedModel()
        {
            return Model;
        }

        /// <summary>
        /// Checks if a DesignSequence is inside another
        /// </summary>
        /// <param name="refSequenceItem">The sequence</param>
        /// <returns>True if inside</returns>
        public bool IsInside(DesignLocalSequenceVM refSequenceItem)
        {
            // Returns true when this instance is refSequenceItem or appears anywhere in its
            // subtree. Example: if A contains B and B contains C, then C.IsInside(A) is true and
            // A.IsInside(C) is false. The argument and every nested sequence visited need a
            // non-null SequenceItems.
            if (this == refSequenceItem)
            {
                return true;
            }

            foreach (IDesignLocalSequenceItem vrefSequenceItem in refSequenceItem.SequenceItems)
            {
                if (vrefSequenceItem is DesignLocalSequenceVM)
                {
                    if (IsInside(vrefSequenceItem as DesignLocalSequenceVM))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Get model
        /// </summary>
        /// <returns>Returns Model</returns>
        public AbstractModel GetModel()
        {
            return this.Model;
        }

        /// <summary>
        /// Delete an ISelectable object, if Possible
        /// </summary>
        /// <param name="strNewSelectionReferenceTag">After the deletion, an ISelectable instance will be provided so a new element can be selected. This is the ref tag for the new selected element. If there is no new selected element, then you can pass a null argument</param>
        /// <param name="isPopupAllowed">True to ask the user for a confirmation first</param>
        public ISelectableObject Delete(string strNewSelectionReferenceTag, bool isPopupAllowed = true)
        {
            // With no popup, deletion goes ahead without asking. The nested deletions below always
            // pass false.
            if (isPopupAllowed)
            {
                bool bIsConfirmationDenied = false;

                // Only the No action sets the flag. Yes returns true without other effect, and No
                // is the default action.
                MessageBoxAction[] actions =
                {
                    new MessageBoxAction
                        {
                            Name = "Yes", DisplayName = "Yes",
                            Action = () => true
                        },
                    new MessageBoxAction
                        {
                            Name = "No", DisplayName = "No", 
                            Action = () => { bIsConfirmationDenied = true; return true; }, 
                            IsDefaultAction = true
                        }
                };

                ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Confirmation", "Are you sure you want to remove this sequence?", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png", null, actions);

                // The flag is read right after ShowMessageBox returns. On denial this instance is
                // returned with a reference under the caller's tag, the same way a real successor
                // would be tagged.
                if (bIsConfirmationDenied)
                {
                    // The user doesn't confirm ==> He doesn't want to remove this sequence
                    this.AddReference(strNewSelectionReferenceTag);
                    return (this);
                }
            }
            
            ISelectableObject vrefSelectionAfterRemove = null;

            // If this model is the selected sequence or space, the selection is cleared before
            // anything is removed.
            if (ServicesLocator.Resolve<ISelectionService>().GetSelectedSequenceOrSpace() == this.Model)
            {
                ServicesLocator.Resolve<ISelectionService>().UnselectAll(true);
            }

            IPresentationService vrefPresentationService = ServicesLocator.Resolve<IPresentationService>();

            // Create a new DS selectable - will be used for single DS selection after removing this DS
            if (Model != null)
            {
                // The successor is the previous sibling in the parent's Items, or the parent's
                // design sequence when this is the first item. Example: if the parent's Items are
                // [S1, this, S2], index 1 gives S1; at index 0 the parent itself is chosen. When
                // the parent is not a SequenceModel, there is no successor.
                SequenceModel refParentSeqModel = Model.Parent as SequenceModel;
                if (refParentSeqModel != null && refParentSeqModel.Items != null)
                {
                    int iIdx = refParentSeqModel.Items.IndexOf(Model);
                    if (iIdx > 0)
                    {
                        SequenceItemModel vreChild = refParentSeqModel.Items[iIdx - 1];
                        vrefSelectionAfterRemove = ServicesLocator.Resolve<ISelectionService>().GetSelectableForModel(vreChild, strNewSelectionReferenceTag);
                    }
                    else if (vrefPresentationService != null && vrefPresentationService.Presentation != null)
                    {
                        vrefSelectionAfterRemove = vrefPresentationService.Presentation.GetDesignSequence(refParentSeqModel, strNewSelectionReferenceTag);
                    }
                }
            }
            // The root sequence is never handed back. Its reference under the caller's tag is
            // released and null is returned instead.
            if (vrefSelectionAfterRemove != null && vrefPresentationService != null && vrefPresentationService.Presentation != null && vrefSelectionAfterRemove == vrefPresentationService.Presentation.RootSequence)
            {
                vrefSelectionAfterRemove.RemoveReference(strNewSelectionReferenceTag);
                vrefSelectionAfterRemove = null;
            }

            // Removes all elements
            if (SequenceItems != null)
            {
                // The children are copied to a list first, because each child's Delete ends by
                // raising DeleteRequested, which this instance handles by removing that child's
                // model from Items. Children are deleted without popups under the temporary tag
                // "DLSeq_Del", and any selection they return is released at once.
                var vlstDesignSequenceItems = SequenceItems.ToList<IDesignLocalSequenceItem>();
                foreach (IDesignLocalSequenceItem vrefSequenceItem in vlstDesignSequenceItems)
                {
                    var vrefChildSelectionAfterRemove = vrefSequenceItem.Delete("DLSeq_Del", isPopupAllowed: false);
                    if (vrefChildSelectionAfterRemove != null)
                    {
                        vrefChildSelectionAfterRemove.RemoveReference("DLSeq_Del");
                    }
                }
            }

            // remove myself from parent collection
            RaiseDeleteRequested();

            // May be null: no parent sequence, a root successor, or a failed lookup.
            return vrefSelectionAfterRemove;
        }


        #region " SequenceItems "

        /// <summary>
        /// Returns the DesignSequence corresponding to model
        /// </summary>
        /// <param name="refSequenceModel">The seqence model</param>
        /// <param name="strDesignSequenceReferenceTag">Reference tag</param>
        /// <returns>Resulting design sequence</returns>
        public DesignLocalSequenceVM GetDesignSequence(SequenceItemModel refSequenceModel, string strDesignSequenceReferenceTag)
        {
            // Depth-first search that returns the first match. AddReference is called only on the
            // node found. Any non-matching node must have a non-null SequenceItems.
            if (Model == refSequenceModel)
            {
                this.AddReference(strDesignSequenceReferenceTag);
                return this;
            }

            foreach (IDesignLocalSequenceItem vrefChildDesignSequence in this.SequenceItems)
            {
                if (vrefChildDesignSequence is DesignLocalSequenceVM)
                {
                    DesignLocalSequenceVM vrefFound = (vrefChildDesignSequence as DesignLocalSequenceVM).GetDesignSequence(refSequenceModel, strDesignSequenceReferenceTag);
                    if (vrefFound != null)
                    {
                        return vrefFound;
                    }
                }
            }

            return null;
        }

        #endregion

        #region " NotifySpaceThumbnailUpdated "

        /// <summary>
        /// Required to update each Space that is a leaf of this composite.
        /// So it is recursive.
        /// In the end, it calls Update on the spaces that "contain" the thumbnail file
        /// </summary>
        /// <param name="strModifiedThumbnailName">The name of the file that changed</param>
        public void NotifySpaceThumbnailUpdated(string strModifiedThumbnailName)
        {
            // Forwards the name to every child, and nested sequences recurse in turn.
            // SequenceItems must be non-null.
            foreach (IDesignLocalSequenceItem vrefDesignLocalSequenceItem in this.SequenceItems)
            {
                vrefDesignLocalSequenceItem.NotifySpaceThumbnailUpdated(strModifiedThumbnailName);
            }
        }

        #endregion
        
        /// <summary>
        /// Setting Model to null runs HandleModelChanged, which disposes the child collection,
        /// unregisters the children and unhooks the model before base disposal.
        /// </summary>
        public override void Dispose()
        {
            // Unregister events & references
            Model = null;

            base.Dispose();
        }

        #endregion

        #region - Commands -

        /// <summary>
        /// The method to call when the Select command is executed
        /// </summary>
        /// <param name="objParam">Parameter passed to the command</param>
        public void ExecuteSelect(object objParam)
        {
            ISelectionService vrefSelectionService = ServicesLocator.Resolve<ISelectionService>();

            // Hands this instance to ISelectionService.Select with true as the second argument.
            vrefSelectionService.Select(this, true);
        }

        /// <summary>
        /// Evaluates if the Select command can be executed
        /// </summary>
        /// <param name="objParam">Parameter passed to the command</param>
        /// <returns>True if the command can be executed, false otherwise</returns>
        public bool CanExecuteSelect(object objParam)
        {
            // The command is enabled only while this node is not selected.
            return !IsSelected;
        }

        #endregion
    }
}
