/*
 * Lets the user pick a target model from a tree of spaces. The node holds a current space, the
 * spaces of the presentation service's model sorted by name, and a target model. Changing the
 * current space rebuilds a LocalSpaceTreeItemVM root for that space. Changing the target moves the
 * current space to the one holding the target and pushes the selection into the tree. Picks made
 * in the tree come back through the item-selected tree event and the root's RequestedSpaceChanged
 * event. A flag keeps the move to the target's space from replacing the target with the space
 * itself.
 */
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System.Linq;

namespace SellaNex.Composer.ViewModel.Selector.LocalVisualTarget
{
    /// <summary>
    /// Represents a view model for local visual target selection
    /// </summary>
    public class LocalVisualTargetSelectorNodeVM : CompositeSelectorNodeVM, TreeStructure.ILabelledNode
    {
        #region Data

        /// <summary>
        /// backing store for AttachedObject
        /// </summary>
        protected CompositeModel m_refAttachedObject;

        /// <summary>
        /// backing store for RootSpaceItem
        /// </summary>
        protected LocalSpaceTreeItemVM m_refRootSpaceItem;

        /// <summary>
        /// backing store for space tree type
        /// </summary>
        protected SelectorTreeTypes m_eTreeType;

        #endregion Data


        #region Properties

        /// <summary>
        /// Gets or sets the AttachedObject
        /// </summary>
        public CompositeModel AttachedObject
        {
            get => m_refAttachedObject;
            set
            {
                var refOldValue = m_refAttachedObject;
                // Unlike LocalTreeItemVM, this setter does not push the new value into an existing
                // tree; the value is only read when UpdateSpaceTreeItems builds a new root.
                if (m_refAttachedObject != value)
                {
                    m_refAttachedObject = value;
                    NotifyPropertyChanged("AttachedObject");
                }
            }
        }

        /// <summary>
        /// Gets or sets the RootSpaceItem
        /// </summary>
        public LocalSpaceTreeItemVM RootSpaceItem
        {
            get => m_refRootSpaceItem;
            set
            {
                var refOldValue = m_refRootSpaceItem;
                if (m_refRootSpaceItem != value)
                {
                    m_refRootSpaceItem = value;
                    // Wiring runs before listeners are notified, so handlers of
                    // RootSpaceItemChanged see a root that already forwards selections and has the
                    // space list.
                    HandleRootSpaceItemChanged(refOldValue, m_refRootSpaceItem);
                    NotifyPropertyChanged("RootSpaceItem");
                    RaiseRootSpaceItemChanged(refOldValue, m_refRootSpaceItem);
                }
            }
        }

        /// <summary>
        /// RootSpaceItemChanged event
        /// </summary>
        public event IFWPropertyChangedEventHandler<LocalSpaceTreeItemVM> RootSpaceItemChanged;

        /// <summary>
        /// Raises RootSpaceItemChanged event
        /// </summary>
        protected void RaiseRootSpaceItemChanged(LocalSpaceTreeItemVM refOldValue, LocalSpaceTreeItemVM refNewValue)
        {
            if (RootSpaceItemChanged != null)
            {
                RootSpaceItemChanged(this, new IFWPropertyChangedEventArgs<LocalSpaceTreeItemVM>(refOldValue, refNewValue));
            }
        }

        #endregion Properties


        #region Event handlers

        /// <summary>
        /// Called when an item has been selected by the LocalSpaceTreeItemVM
        /// </summary>
        protected void OnLocalTreeItemSelected(IFWTreeViewModel refSource, ItemSelectedEventArgs refArgs)
        {
            // A selected item whose model is not a VisualModel yields null here, which clears the
            // target and the SelectedItem.
            TargetModel = refArgs.Item.Model as VisualModel;
        }

        /// <summary>
        /// Called when a space selection is requested from the space tree
        /// </summary>
        protected void OnChangeSpaceRequested(object sender,IFWPropertyChangedEventArgs<SpaceModel> e)
        {
            // Setting the space rebuilds the tree and, when both the old and new space are
            // non-null, makes the new space the target (see HandleCurrentSpaceChanged).
            CurrentSpace = e.NewValue;
        }

        /// <summary>
        /// Handles RootSpaceItem changed
        /// </summary>
        protected virtual void HandleRootSpaceItemChanged(LocalSpaceTreeItemVM refOldValue, LocalSpaceTreeItemVM refNewValue)
        {
            // The old root is fully unhooked and then disposed, so a replaced tree can no longer
            // change this node's space or target.
            if (refOldValue != null)
            {
                refOldValue.RequestedSpaceChanged -= OnChangeSpaceRequested;
                // The root gets its space list through this property; clearing it on the old root
                // drops the link to this node's shared collection before disposal.
                refOldValue.AvailableSpaces = null;

                refOldValue.RemoveTreeEventHandler(ItemSelectedEventArgs.Event, new IFWTreeEventHandler<ItemSelectedEventArgs>(OnLocalTreeItemSelected));

                refOldValue.Dispose();
            }
            if (refNewValue != null)
            {
                refNewValue.AddTreeEventHandler(ItemSelectedEventArgs.Event, new IFWTreeEventHandler<ItemSelectedEventArgs>(OnLocalTreeItemSelected));
                refNewValue.RequestedSpaceChanged += OnChangeSpaceRequested;
                // The root is handed the same collection instance that this node holds, not a copy
                // of it.
                refNewValue.AvailableSpaces = AvailableSpaces;
            }
        }

        #endregion Event handlers


        #region SpaceTree update functions

        /// <summary>
        /// Updates space tree
        /// </summary>
        protected void UpdateSpaceTreeItems()
        {
            // Clearing first disposes the previous tree even when there is no current space, so a
            // null space always leaves no tree.
            RootSpaceItem = null;
            if (CurrentSpace != null)
            {
                // The attached object and tree type are fixed when the root is built; a later
                // change to AttachedObject only takes effect on the next rebuild.
                RootSpaceItem = new LocalSpaceTreeItemVM(CurrentSpace, AttachedObject, ServicesLocator, m_eTreeType);
                UpdateSpaceTreeSelection();
            }
        }

        /// <summary>
        /// Updates selection in space tree
        /// </summary>
        protected void UpdateSpaceTreeSelection()
        {
            if (RootSpaceItem != null)
            {
                // The request travels through the tree's event routing; handlers are added for it
                // in the LocalTreeItemVM constructor. A target that is not a VisualModel is sent
                // as null.
                RootSpaceItem.RaiseEvent(new SelectItemForModelEventArgs(RootSpaceItem, TargetModel as VisualModel));
            }
        }

        #endregion SpaceTree update functions


        /// <summary>
        /// Gets the services locator
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }


        #region ILabelledNode Members

        /// <summary>
        /// backing store for Label
        /// </summary>
        protected string m_refLabel;

        /// <summary>
        /// Gets or sets the Label
        /// </summary>
        public string Label
        {
            get => m_refLabel;
            set
            {
                var refOldValue = m_refLabel;
                if (m_refLabel != value)
                {
                    m_refLabel = value;
                    NotifyPropertyChanged("Label");
                    RaiseLabelChanged(refOldValue, m_refLabel);
                }
            }
        }

        /// <summary>
        /// LabelChanged event
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> LabelChanged;

        /// <summary>
        /// Raises LabelChanged event
        /// </summary>
        protected void RaiseLabelChanged(string refOldValue, string refNewValue)
        {
            if (LabelChanged != null)
            {
                LabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion


        #region Space

        /// <summary>
        /// backing store for CurrentSpace
        /// </summary>
        protected SpaceModel m_refCurrentSpace;

        /// <summary>
        /// Gets or sets the CurrentSpace
        /// </summary>
        public SpaceModel CurrentSpace
        {
            get => m_refCurrentSpace;
            set
            {
                var refOldValue = m_refCurrentSpace;
                if (m_refCurrentSpace != value)
                {
                    m_refCurrentSpace = value;
                    HandleCurrentSpaceChanged(refOldValue, m_refCurrentSpace);
                    NotifyPropertyChanged("CurrentSpace");
                    RaiseCurrentSpaceChanged(refOldValue, m_refCurrentSpace);
                }
            }
        }

        /// <summary>
        /// CurrentSpaceChanged event
        /// </summary>
        public event IFWPropertyChangedEventHandler<SpaceModel> CurrentSpaceChanged;

        /// <summary>
        /// Raises CurrentSpaceChanged event
        /// </summary>
        protected void RaiseCurrentSpaceChanged(SpaceModel refOldValue, SpaceModel refNewValue)
        {
            if (CurrentSpaceChanged != null)
            {
                CurrentSpaceChanged(this, new IFWPropertyChangedEventArgs<SpaceModel>(refOldValue, refNewValue));
            }
        }

        #endregion Space



        #region Available Spaces

        /// <summary>
        /// backing store for AvailableSpaces
        /// </summary>
        protected IFWObservableCollection<SpaceModel> m_refAvailableSpaces;

        /// <summary>
        /// Gets or sets the AvailableSpaces
        /// </summary>
        public IFWObservableCollection<SpaceModel> AvailableSpaces
        {
            get => m_refAvailableSpaces;
            set
            {
                var refOldValue = m_refAvailableSpaces;
                if (m_refAvailableSpaces != value)
                {
                    m_refAvailableSpaces = value;
                    HandleAvailableSpacesChanged(refOldValue, m_refAvailableSpaces);
                    NotifyPropertyChanged("AvailableSpaces");
                    RaiseAvailableSpacesChanged(refOldValue, m_refAvailableSpaces);
                }
            }
        }

        /// <summary>
        /// AvailableSpacesChanged event
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<SpaceModel>> AvailableSpacesChanged;

        /// <summary>
        /// Raises AvailableSpacesChanged event
        /// </summary>
        protected void RaiseAvailableSpacesChanged(IFWObservableCollection<SpaceModel> refOldValue, IFWObservableCollection<SpaceModel> refNewValue)
        {
            if (AvailableSpacesChanged != null)
            {
                AvailableSpacesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<SpaceModel>>(refOldValue, refNewValue));
            }
        }

        #endregion Available Spaces


        #region Target Model

        /// <summary>
        /// backing store for TargetModel
        /// </summary>
        protected CompositeModel m_refTargetModel;

        /// <summary>
        /// TargetModelChanged event
        /// </summary>
        public event IFWPropertyChangedEventHandler<CompositeModel> TargetModelChanged;

        /// <summary>
        /// Gets or sets the TargetModel
        /// </summary>
        public CompositeModel TargetModel
        {
            get => m_refTargetModel;
            set
            {
                var refOldValue = m_refTargetModel;
                if (m_refTargetModel != value)
                {
                    m_refTargetModel = value;
                    HandleTargetModelChanged(refOldValue, m_refTargetModel);
                    NotifyPropertyChanged("TargetModel");
                    RaiseTargetModelChanged(refOldValue, m_refTargetModel);
                }
            }
        }

        /// <summary>
        /// Raises TargetModelChanged event
        /// </summary>
        protected void RaiseTargetModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (TargetModelChanged != null)
            {
                TargetModelChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
            }
        }

        #endregion Target Model


        /// <summary>
        /// Constructor
        /// </summary>
        public LocalVisualTargetSelectorNodeVM(IIFWServicesLocator refServicesLocator, CompositeModel refAttachedObject, SelectorTreeTypes eTreeType)
        {
            AttachedObject = refAttachedObject;
            ServicesLocator = refServicesLocator;
            m_eTreeType = eTreeType;


            // Spaces are sorted by Name, so the fallback FirstOrDefault picks the alphabetically
            // first space. For example, spaces named "B" and "A" become A, B, and A is chosen when
            // nothing else applies.
            var enumSpaces = from item in ServicesLocator.Resolve<IPresentationService>().PresentationModel.Spaces
                             orderby item.Name
                             select item;
            AvailableSpaces = new IFWObservableCollection<SpaceModel>(enumSpaces.ToList());

            // AttachedObject, ServicesLocator, m_eTreeType and AvailableSpaces are all set before
            // CurrentSpace. Setting the space builds the tree, which reads each of them. Because
            // the old space is null on this first set, the target is not changed here.
            if (refAttachedObject is VisualModel)
            {
                // If the attached visual has no space among its parents this yields null, and no
                // tree is built.
                CurrentSpace = GetParentSpaceModel(refAttachedObject as VisualModel);
            }
            else
            {
                CurrentSpace = ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();
                if (CurrentSpace == null)
                {
                    // FirstOrDefault gives null when there are no spaces, which leaves no tree.
                    CurrentSpace = AvailableSpaces.FirstOrDefault();
                }
            }
            Label = "ZZZZ";
        }


        #region Event handlers

        /// <summary>
        /// Handles IsSelected changed
        /// </summary>
        protected override void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsSelectedChanged(refOldValue, refNewValue);

            // Deselecting the node clears the target, which in turn clears SelectedItem and the
            // tree selection.
            if (IsSelected == false)
            {
                TargetModel = null;
            }
        }

        /// <summary>
        /// Prevents from changing the target when space changes from a TargetModel change
        /// </summary>
        protected bool m_bDontSetTargetWhenChangingSpace;

        /// <summary>
        /// Handles CurrentSpace changed
        /// </summary>
        protected virtual void HandleCurrentSpaceChanged(SpaceModel refOldValue, SpaceModel refNewValue)
        {
            // The tree is rebuilt on every space change, so its selection is lost and only
            // restored through UpdateSpaceTreeSelection.
            UpdateSpaceTreeItems();

            if (!m_bDontSetTargetWhenChangingSpace)
            {
                // Needing both values to be non-null skips the first space assignment (old is
                // null) and clearing during Dispose (new is null). A user-driven switch from space
                // A to space B makes B the target.
                if (refOldValue != null
                    && refNewValue != null)
                {
                    TargetModel = refNewValue;
                }
            }
        }

        /// <summary>
        /// Handles AvailableSpace changed
        /// </summary>
        protected virtual void HandleAvailableSpacesChanged(IFWObservableCollection<SpaceModel> refOldValue, IFWObservableCollection<SpaceModel> refNewValue)
        {
            // Only an existing root is updated; a root built later picks up the list in
            // HandleRootSpaceItemChanged.
            if (RootSpaceItem != null)
            {
                RootSpaceItem.AvailableSpaces = refNewValue;
            }
        }

        /// <summary>
        /// Handles TargetModel changed
        /// </summary>
        protected virtual void HandleTargetModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (refNewValue != null)
            {
                // Selects this node itself before the space and selected item are moved to the new
                // target.
                Select.Execute(null);

                // While set, the CurrentSpace assignments below rebuild the tree but do not turn
                // the target into the space.
                m_bDontSetTargetWhenChangingSpace = true;
                // Fallback order for a visual: its parent space, then the space reported by the
                // selection service, then the first available space. For a non-visual target the
                // parent search is skipped.
                if (refNewValue is VisualModel)
                {
                    CurrentSpace = GetParentSpaceModel(refNewValue as VisualModel);
                    if (CurrentSpace == null)
                    {
                        CurrentSpace = ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();
                        if (CurrentSpace == null)
                        {
                            CurrentSpace = AvailableSpaces.FirstOrDefault();
                        }
                    }
                }
                else
                {
                    CurrentSpace = ServicesLocator.Resolve<ISelectionService>().GetSelectedSpace();
                    if (CurrentSpace == null)
                    {
                        CurrentSpace = AvailableSpaces.FirstOrDefault();
                    }
                }
                // The flag is reset only on this normal path. If a call above throws, it stays
                // set, and later space changes stop moving the target.
                m_bDontSetTargetWhenChangingSpace = false;

                // The same string key is passed to GetDesignComposite and to RemoveReference on
                // the returned item.
                SelectedItem = ServicesLocator.Resolve<Composer.Common.Interfaces.Services.IDesignCompositeManager>().GetDesignComposite(refNewValue, "LVTSNo_HTMC");
                if (SelectedItem != null)
                {
                    SelectedItem.RemoveReference("LVTSNo_HTMC");
                }
            }
            else
            {
                SelectedItem = null;
            }

            // Runs after every target change, including clearing, so the tree shows the new
            // target, or nothing when the target is not a VisualModel.
            UpdateSpaceTreeSelection();
        }

        #endregion Event handlers


        #region Private functions

        /// <summary>
        /// Gets the parent space model of given model
        /// </summary>
        protected SpaceModel GetParentSpaceModel(AbstractModel refModel)
        {
            // Walks up the Parent chain one level per call. For example, a visual inside a layer
            // inside space S returns S in three calls. The walk returns null once a parent is null
            // or not an AbstractModel.
            if (refModel is SpaceModel)
            {
                return (SpaceModel)refModel;
            }
            if (refModel != null)
            {
                return GetParentSpaceModel(refModel.Parent as AbstractModel);
            }

            return null;
        }

        #endregion Private functions






        /// <summary>
        /// Looks only at items directly inside each layer of the current root tree. The first one
        /// whose CompositeModel full path equals value exactly is selected. Nothing happens if
        /// there is no tree or no match.
        /// </summary>
        public void SelectVisualByFullPath(string value)
        {
            if(RootSpaceItem!=null)
            {
                // Iterates over list copies of the layers and their items.
                var itemLayerList = RootSpaceItem.Layers.ToList();
                foreach (var itemLayer in itemLayerList)
                {
                    var itemList = itemLayer.Items.ToList();
                    foreach (var item in itemList)
                    {
                        if (item.Model is CompositeModel && (item.Model as CompositeModel).GetFullPath() == value)
                        {
                            // Running the item's Select command goes through the same tree
                            // selection path as a user click, which ends in
                            // OnLocalTreeItemSelected and sets TargetModel.
                            item.Select.Execute(null);
                            return;
                        }
                    }
                }
            }
        }




        #region IFWDisposable Members

        /// <summary>
        /// Disposes acquired ressources
        /// </summary>
        public override void Dispose()
        {
            // Clearing the space first disposes the tree through UpdateSpaceTreeItems and
            // HandleRootSpaceItemChanged. Because the new value is null, the target is not
            // replaced with a space.
            CurrentSpace = null;
            if (AvailableSpaces != null)
            {
                // Clear empties the collection instance itself before the reference is dropped.
                AvailableSpaces.Clear();
            }
            AvailableSpaces = null;
            // Clearing the target last resets SelectedItem; by now there is no tree, so no tree
            // selection is sent.
            TargetModel = null;
            base.Dispose();
        }

        #endregion
    }
}
