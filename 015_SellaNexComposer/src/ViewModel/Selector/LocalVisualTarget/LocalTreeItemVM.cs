using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using System.Linq;

namespace SellaNex.Composer.ViewModel.Selector.LocalVisualTarget
{
    /// <summary>
    /// Represents an item ViewModel for treeview with local visual target selection
    /// </summary>
    public class LocalTreeItemVM : TreeItemVM
    {
        #region Data

        /// <summary>
        /// backing store for AttachedObject
        /// </summary>
        protected CompositeModel m_refAttachedObject;

        /// <summary>
        /// backing store for IsAttachedModel
        /// </summary>
        protected bool m_refIsAttachedModel;

        /// <summary>
        /// backing store for type of selector vm
        /// </summary>
        protected SelectorTreeTypes m_eTreeType;

        #endregion Data

        /// <summary>
        /// Gets or sets the AttachedObject
        /// </summary>
        public CompositeModel AttachedObject
        {
            get => m_refAttachedObject;
            set
            {
                var refOldValue = m_refAttachedObject;
                if (m_refAttachedObject != value)
                {
                    m_refAttachedObject = value;
                    HandleAttachedObjectChanged(refOldValue, m_refAttachedObject);
                    NotifyPropertyChanged("AttachedObject");
                }
            }
        }

        /// <summary>
        /// Gets or sets the IsAttachedModel
        /// </summary>
        public bool IsAttachedModel
        {
            get => m_refIsAttachedModel;
            set
            {
                if (m_refIsAttachedModel != value)
                {
                    m_refIsAttachedModel = value;
                    NotifyPropertyChanged("IsAttachedModel");
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refModel">Associated model</param>
        protected LocalTreeItemVM(AbstractModel refModel, CompositeModel refAttachedObject, IIFWServicesLocator refServicesLocator, SelectorTreeTypes eTreeType)
        {
            ServicesLocator = refServicesLocator;
            m_eTreeType = eTreeType;

            // AttachedObject is assigned before Model so that the Model change handler computes
            // IsAttachedModel against the final attached object; while Children is still empty
            // here, the cascade to children does nothing.
            AttachedObject = refAttachedObject;
            Model = refModel;

            Select = new MVVM.ViewModel.IFWDelegateCommand(ExecuteSelect, CanExecuteSelect);

            // Each item listens for SelectItemForModel requests raised on the tree, which is how
            // the selector node pushes its TargetModel down into this tree.
            AddTreeEventHandler(SelectItemForModelEventArgs.Event, new IFWTreeEventHandler<SelectItemForModelEventArgs>(OnSelectItemForModel));
        }


        #region Event handlers

        /// <summary>
        /// Handles Model changed
        /// </summary>
        protected override void HandleModelChanged(AbstractModel refOldValue, AbstractModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);

            UpdateIsAttachedModel();
        }

        /// <summary>
        /// Handles AttachedObject changed
        /// </summary>
        protected virtual void HandleAttachedObjectChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            // The flag is recomputed before the cascade so this item reflects the new attached
            // object even if a child setter raises notifications.
            UpdateIsAttachedModel();
            // Pushes the attached object down so every LocalTreeItemVM in the subtree marks the
            // same object; children that are not LocalTreeItemVM are skipped.
            foreach (var refChild in Children.OfType<LocalTreeItemVM>())
            {
                refChild.AttachedObject = AttachedObject;
            }
        }

        #endregion Event handlers


        #region Private functions

        /// <summary>
        /// Updates IsAttachedModel from Model and AttachedObject
        /// </summary>
        protected void UpdateIsAttachedModel()
        {
            // A null attached object never marks an item, even one whose Model is also null.
            // Comparison is by reference, so only the exact attached instance is flagged.
            IsAttachedModel = (AttachedObject != null)
                && (AttachedObject == Model);
        }

        #endregion Private functions
    }
}
