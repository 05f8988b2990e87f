/*
 * Presents a sequence model as a node in the presentation tree, with one child node per space or
 * nested sequence in the model's Items, kept in step through the Items CollectionChanged event.
 * The constructor stores the models and level, builds the children and reads the node's expanded
 * state from an "IsExpanded" composer extension, which HandleIsExpandedChanged later writes back.
 * The Sequence property holds a design sequence that is reference-counted with string tags. That
 * sequence is fetched from the presentation service when the visual object changes; if none is
 * available, the node waits for a one-time selection event. Dispose detaches the handlers,
 * releases the sequence and disposes the whole child subtree.
 */
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Common;
using SellaNex.Composer.Utilities;

namespace PresentationTree.Plugin.Composer.ViewModel
{
    [IFWViewModelInterfaceAttribute(Description = "SequenceNodeVM", IsGenerated = true)]
    public class SequenceNodeVM : AbstractSequenceNodeVM
    {
        /// <summary>
        /// Starts at 4; the setter raises a change notification only when the value actually
        /// differs.
        /// </summary>
        protected double m_refVerticalSpacesHeight = 4;
        public double VerticalSpacesHeight
        {
            get { return m_refVerticalSpacesHeight; }
            set
            {
                if (m_refVerticalSpacesHeight != value)
                {
                    m_refVerticalSpacesHeight = value;
                    NotifyPropertyChanged("VerticalSpacesHeight");
                }
            }
        }

        #region HasChildren Property
        /// <summary>
        /// Recomputed as SequenceItems.Count &gt; 0 after every change to the children, in both the
        /// constructor and the collection handler.
        /// </summary>
        protected bool m_refHasChildren;
        public bool HasChildren
        {
            get
            {
                return m_refHasChildren;
            }
            set
            {
                if (m_refHasChildren != value)
                {
                    m_refHasChildren = value;
                    this.NotifyPropertyChanged("HasChildren");
                }
            }
        }
        #endregion
        #region Sequence Property
        protected DesignLocalSequenceVM m_refSequence;
        public DesignLocalSequenceVM Sequence
        {
            get
            {
                return m_refSequence;
            }
            // The order matters: validate, store, move the "SqNoVM_Sequence" reference in
            // HandleSequenceChanged, then notify bindings and raise SequenceChanged, so listeners
            // see an already-referenced value.
            set
            {
                DesignLocalSequenceVM refOldValue = m_refSequence;
                if (ValidateSequenceChange(refOldValue, value))
                {
                    m_refSequence = value;
                    this.HandleSequenceChanged(refOldValue, m_refSequence);
                    this.NotifyPropertyChanged("Sequence");
                    this.RaiseSequenceChanged(refOldValue, m_refSequence);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignLocalSequenceVM> SequenceChanged;
        /// <summary>
        /// Raises the event only when at least one handler is attached, passing both the old and
        /// the new value.
        /// </summary>
        protected void RaiseSequenceChanged(DesignLocalSequenceVM refOldValue, DesignLocalSequenceVM refNewValue)
        {
            if (SequenceChanged != null)
                SequenceChanged(this, new IFWPropertyChangedEventArgs<DesignLocalSequenceVM>(refOldValue, refNewValue));
        }
        /// <summary>
        /// By default only a different instance is accepted, so assigning the same object, or null
        /// over null, does nothing and moves no reference.
        /// </summary>
        protected virtual bool ValidateSequenceChange(DesignLocalSequenceVM refOldValue, DesignLocalSequenceVM refRequestedValue)
        {
            return !object.ReferenceEquals(refOldValue, refRequestedValue);
        }
        #endregion


        /// <summary>
        /// Level, VisualObject, parent model and item model are set before any children are built,
        /// because each child is created with Level + 1 and this node's VisualObject as its parent
        /// model.
        /// </summary>
        public SequenceNodeVM(SequenceItemModel refSequenceItemModel, SequenceModel refModel, SequenceModel refParentModel, int level, IIFWServicesLocator servicesLocator) :
            base(servicesLocator)
        {
            this.Level = level;
            this.VisualObject = refModel;
            this.VisualObjectParent = refParentModel;
            this.SequenceItemModelRef = refSequenceItemModel;

            if(servicesLocator != null)
            {
                if (servicesLocator.HasService<IDragAndDropManager>())
                {
                    var refDragAndDropVM = servicesLocator.Resolve<IDragAndDropManager>();
                    var refDesignLocalData = refDragAndDropVM.DraggedData as IDesignLocalSequenceItem;
                    // The node starts selected only when the drag manager's dragged data is an
                    // IDesignLocalSequenceItem whose GetModel() compares equal with == to this
                    // node's model; any other dragged data, or none, leaves it unselected.
                    this.IsSelected = refDesignLocalData != null && refDesignLocalData.GetModel() == refModel;
                }
            }

            this.Icon = "GroupIcon";
            this.IconOver = "GroupIconPressed";
            // The child collection must exist before the Items handler is attached and before
            // AddSequenceItemNodes fills it.
            this.SequenceItems = new IFWObservableCollection<BaseNodeVM>();

            if (refModel.Items != null)
            {
                // Dispose removes this same handler; the subscription lasts as long as the node.
                refModel.Items.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);

                AddSequenceItemNodes(refModel);

            }
            this.HasChildren = SequenceItems.Count > 0;

            ComposerExtensionModel cem;

            // Defaults to expanded. An empty Value keeps true; an unparsable Value such as "yes"
            // makes TryParse output false, so the node opens collapsed.
            bool isExpanded = true;
            if (refModel != null)
            {
                cem = refModel.ComposerExtensions.Where(item => item.Name == "IsExpanded").FirstOrDefault();
                if (cem != null)
                {
                    if (!String.IsNullOrEmpty(cem.Value))
                    {
                        Boolean.TryParse(cem.Value, out isExpanded);
                    }
                }
                else
                    refModel.ComposerExtensions.Add(new ComposerExtensionModel { Name = "IsExpanded", Value = isExpanded.ToString() });
            }

            this.IsExpanded = isExpanded;
        }

        /// <summary>
        /// Writes the new state into the model's "IsExpanded" extension so it persists with the
        /// model; when no such extension exists, nothing is written and only the base handler runs.
        /// </summary>
        protected override void HandleIsExpandedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.VisualObject is SequenceModel)
            {
                SequenceModel sm = this.VisualObject as SequenceModel;
                ComposerExtensionModel cem = sm.ComposerExtensions.Where(item => item.Name == "IsExpanded").FirstOrDefault();
                if (cem != null)
                {
                    cem.Value = refNewValue.ToString();
                }
                
            }
            
            base.HandleIsExpandedChanged(refOldValue, refNewValue);
        }
   


        /// <summary>
        /// Uses the model's event indices as positions in SequenceItems, so the children are kept
        /// at the same positions as the model's Items.
        /// </summary>
        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the first new item is handled; a multi-item Add is not mirrored into
                // SequenceItems.
                var item = e.NewItems[0] as SequenceItemModel;
                // The new child copies this node's thumbnail sizes and ItemSize and sits one level
                // deeper; SpaceAdded is raised only after it is in the collection.
                if (item is SpaceSequenceItemModel)
                {
                    var spaceNodeVM = new SpaceNodeVM(item, (item as SpaceSequenceItemModel).GetSpace(), this.VisualObject as SequenceModel, Level + 1, this.ServicesLocator)
                    { ThumbnailWidth = ThumbnailWidth, ThumbnailHeight = ThumbnailHeight, ItemSize = this.ItemSize };

                    this.SequenceItems.Insert(e.NewStartingIndex, spaceNodeVM);
                    this.RaiseSpaceAdded(spaceNodeVM);                    
                }
                else if (item is SequenceModel)
                    this.SequenceItems.Insert(e.NewStartingIndex, new SequenceNodeVM(item, item as SequenceModel, this.VisualObject as SequenceModel, Level + 1, this.ServicesLocator) { ThumbnailWidth = ThumbnailWidth, ThumbnailHeight = ThumbnailHeight, ItemSize = this.ItemSize });

                this.HasChildren = SequenceItems.Count > 0;
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // The child is taken before it is removed so it can still be disposed after
                // removal.
                BaseNodeVM refVM = this.SequenceItems[e.OldStartingIndex];
                bool isSelection = false;
                // An IDesignLocalSequenceItem in the drag manager counts as a drag in progress; in
                // that case the selection is not moved.
                if(this.ServicesLocator != null)
                {
                    if (this.ServicesLocator.HasService<IDragAndDropManager>())
                    {
                        var refDragAndDropVM = this.ServicesLocator.Resolve<IDragAndDropManager>();
                        var refDesignLocalData = refDragAndDropVM.DraggedData as IDesignLocalSequenceItem;
                        if (refDesignLocalData != null)
                        {
                            isSelection = true;                            
                        }
                    }
                }
                //When we delete an item we want the selection to move up
                if (!isSelection)
                {
                    PresentationTreeVM refPreVM = Parent as PresentationTreeVM;
                    SequenceNodeVM refList = this;
                    // Walks up the parent chain until a PresentationTreeVM is found; if the chain
                    // ends without one, the selection is left as it is.
                    while (refPreVM == null && refList != null)
                    {
                        if (refList != null)
                        {
                            refPreVM = refList.Parent as PresentationTreeVM;
                            refList = refList.Parent as SequenceNodeVM;
                        }
                    }
                    refList = null;
                    if (refPreVM != null)
                        refPreVM.MoveSelection(Key.Up, false);
                }

                // Removal comes before Dispose, so bindings stop seeing the child before it is
                // torn down.
                this.SequenceItems.RemoveAt(e.OldStartingIndex);
                refVM.Dispose();
                refVM = null;

                this.HasChildren = SequenceItems.Count > 0;
            }
            else
            {
                // Reset, Replace and Move rebuild the children from the model's Items.
                this.SequenceItems.ClearDisposingItems();
                // Assumes VisualObject is a SequenceModel; this is the same model whose Items
                // raised the event.
                AddSequenceItemNodes((SequenceModel)this.VisualObject);

                this.HasChildren = SequenceItems.Count > 0;
            }
        }

        /// <summary>
        /// Adds a child node for each space and sequence item of refModel, raising SpaceAdded for
        /// each space.
        /// </summary>
        private void AddSequenceItemNodes(SequenceModel refModel)
        {
            // Items that are neither spaces nor sequences get no child node.
            foreach (SequenceItemModel item in refModel.Items)
            {
                if (item is SpaceSequenceItemModel)
                {
                    SpaceNodeVM spaceNodeVM = new SpaceNodeVM(item, (item as SpaceSequenceItemModel).GetSpace(), this.VisualObject as SequenceModel, Level + 1, this.ServicesLocator)
                    { ThumbnailWidth = ThumbnailWidth, ThumbnailHeight = ThumbnailHeight, ItemSize = this.ItemSize };
                    this.SequenceItems.Add(spaceNodeVM);
                    this.RaiseSpaceAdded(spaceNodeVM);
                }
                else if (item is SequenceModel)
                    this.SequenceItems.Add(new SequenceNodeVM(item, item as SequenceModel, this.VisualObject as SequenceModel, Level + 1, this.ServicesLocator) { ThumbnailWidth = ThumbnailWidth, ThumbnailHeight = ThumbnailHeight, ItemSize = this.ItemSize });
            }
        }

        /// <summary>
        /// After the base handler runs, the new width and the resulting ItemSize are pushed to
        /// every direct child; nested sequence nodes pass them on in turn when their own handler
        /// runs.
        /// </summary>
        protected override void HandleThumbnailWidthChanged(double refOldValue, double refNewValue)
        {
            base.HandleThumbnailWidthChanged(refOldValue, refNewValue);

            foreach (BaseNodeVM item in this.SequenceItems)
            {
                item.ThumbnailWidth = this.ThumbnailWidth;
                item.ItemSize = this.ItemSize;
            }
        }

        /// <summary>
        /// Mirrors the width handler for height, again pushing ItemSize to each direct child along
        /// with the new height.
        /// </summary>
        protected override void HandleThumbnailHeightChanged(double refOldValue, double refNewValue)
        {
            base.HandleThumbnailHeightChanged(refOldValue, refNewValue);

            foreach (BaseNodeVM item in this.SequenceItems)
            {
                item.ThumbnailHeight = this.ThumbnailHeight;
                item.ItemSize = this.ItemSize;
            }
        }

        /// <summary>
        /// Keeps exactly one "SqNoVM_Sequence" reference on the current design sequence: the old
        /// one is released and the new one is taken. Null on either side is skipped.
        /// </summary>
        protected virtual void HandleSequenceChanged(DesignLocalSequenceVM refOldValue, DesignLocalSequenceVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("SqNoVM_Sequence");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("SqNoVM_Sequence");
            }
        }

        /// <summary>
        /// Assigning null to Sequence first releases the old sequence's reference through the
        /// setter, before a sequence for the new model is looked up.
        /// </summary>
        protected override void HandleVisualObjectChanged(INamedModel refOldValue, INamedModel refNewValue)		
        {
            base.HandleVisualObjectChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                if (this.Sequence != null)
                    this.Sequence = null;
            }

            if (refNewValue != null && refNewValue is SequenceModel)
            {
                if (this.ServicesLocator != null)
                {
                    if (this.ServicesLocator.HasService<IPresentationService>())
                    {
                        if(this.ServicesLocator.Resolve<IPresentationService>().Presentation != null)
                        {
                            // GetDesignSequence is called with the temporary tag "SqNoVM_HVOChgd".
                            // The setter then adds "SqNoVM_Sequence", so the temporary tag is
                            // removed right after, leaving one reference.
                            this.Sequence = this.ServicesLocator.Resolve<IPresentationService>().Presentation.GetDesignSequence(refNewValue as SequenceModel,"SqNoVM_HVOChgd");
                            if(this.Sequence != null)
                            {
                                this.Sequence.RemoveReference("SqNoVM_HVOChgd");
                            }
                            else
                            {
                                // Without a design sequence, the node subscribes to selection
                                // changes so it can retry when its own model is selected.
                                if (this.ServicesLocator.HasService<ISelectionService>())
                                {
                                    this.ServicesLocator.Resolve<ISelectionService>().SelectedSequenceOrSpaceChanged += new EventHandler<SelectionEventArgs>(OnSelectedSequenceOrSpaceChanged);
                                }
                            }
                        }                        
                    }
                }
            }
        }
        /// <summary>
        /// Acts only when the newly selected object is this node's VisualObject. It fetches the
        /// design sequence with the temporary tag "SqNoVM_OnSelChgd", swaps that tag for the
        /// setter's reference, then unsubscribes, so it runs at most once per subscription.
        /// </summary>
        private void OnSelectedSequenceOrSpaceChanged(object sender, SelectionEventArgs e)
        {
            if (e.NewValue == this.VisualObject)
            {
                if (this.VisualObject is SequenceModel)
                {
                    if (this.ServicesLocator != null)
                    {
                        if (this.ServicesLocator.HasService<IPresentationService>())
                        {
                            if (this.ServicesLocator.Resolve<IPresentationService>().Presentation != null)
                            {
                                this.Sequence = this.ServicesLocator.Resolve<IPresentationService>().Presentation.GetDesignSequence(this.VisualObject as SequenceModel,"SqNoVM_OnSelChgd");
                                if(this.Sequence != null)
                                {
                                    this.Sequence.RemoveReference("SqNoVM_OnSelChgd");
                                }
                            }
                            
                        }
                    }
                }

                if (this.ServicesLocator.HasService<ISelectionService>())
                {
                    // A new delegate for the same method and target removes the earlier
                    // subscription, because delegates compare by target and method.
                    this.ServicesLocator.Resolve<ISelectionService>().SelectedSequenceOrSpaceChanged -= new EventHandler<SelectionEventArgs>(OnSelectedSequenceOrSpaceChanged);
                }
            }
        }

        /// <summary>
        /// Depth-first search by reference through this node's children and nested sequence nodes.
        /// It returns false for an empty subtree and does not match this node itself.
        /// </summary>
        public bool IsInside(BaseNodeVM refRefNodeVM)
        {
            foreach (BaseNodeVM item in this.SequenceItems)
            {
                if (item == refRefNodeVM)
                    return true;
                else
                {
                    if (item is SequenceNodeVM)
                    {
                        bool isInside = (item as SequenceNodeVM).IsInside(refRefNodeVM);
                        if(isInside)
                            return true;
                    }                        
                }
            }
            return false;
        }

        /// <summary>
        /// Collects space nodes depth-first in child order, so a space in a nested sequence appears
        /// at its sequence's position. It returns an empty list when SequenceItems is null, as it
        /// is after Dispose.
        /// </summary>
        public List<SpaceNodeVM> GetAllChildrenSpace()
        {            
            var list = new List<SpaceNodeVM>();
            if (this.SequenceItems != null)
            {
                foreach (BaseNodeVM child in this.SequenceItems)
                {
                    if (child is SpaceNodeVM)
                        list.Add((SpaceNodeVM)child);
                    else if (child is SequenceNodeVM)
                    {
                        List<SpaceNodeVM> subList = ((SequenceNodeVM)child).GetAllChildrenSpace();
                        list.AddRange(subList);
                    }
                }             
            }
            return list; 
        }

        /// <summary>
        /// Order of teardown: stop listening to the model's Items, release the sequence reference
        /// through the setter, dispose and clear all children, then drop the collection. Removing
        /// the selection handler is harmless when it was never attached.
        /// </summary>
        public override void Dispose()
        {
            if (this.VisualObject != null && ((SequenceModel)this.VisualObject).Items != null)
                ((SequenceModel)this.VisualObject).Items.CollectionChanged -= new NotifyCollectionChangedEventHandler(Items_CollectionChanged);

            this.Sequence = null;
            this.SequenceItems.ClearDisposingItems();
            this.SequenceItems = null;
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<ISelectionService>())
                this.ServicesLocator.Resolve<ISelectionService>().SelectedSequenceOrSpaceChanged -= new EventHandler<SelectionEventArgs>(OnSelectedSequenceOrSpaceChanged);
            base.Dispose();
        }
        /// <summary>
        /// Always returns the constant "PresentationTree".
        /// </summary>
        public String PanelSettingsName
        {
            get
            {
                return "PresentationTree";
            }
        }
    }
}
