/*
 * Keeps a collection of selection wrappers in step with the IsSelected state of per-model
 * extensions and reports changes as cascading tree events. BindToExtension hooks an extension so
 * that selecting it adds a wrapper built by CreateModelWrapperForSelection to Items, and
 * deselecting it removes that wrapper. The ItemAdded and ItemRemoved handlers of Items then
 * balance references, raise the added or removed model and the new count, and raise
 * SelectionCleared at zero. When clear confirmation is needed, deselecting the last item is vetoed
 * and SelectionClearRequested is raised instead; ClearSelection sets a flag to bypass that veto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Patterns.Extensible.SelectionManagement.Events;
using SellaNex.DataModel;
using SellaNex.DataModel.Events;
using SellaNex.Events;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.SystemCore;


namespace SellaNex.Assets.Patterns.Extensible.SelectionManagement
{
    public abstract class IFWSelectionManagementDCVM<T, U, V> : IFWModelWrapperExtenderDCVM<T, U, V>, IIFWSelectionManagement<T, U, V>
        where T : IFWAbstractModel
        where U : class, IIFWModelWrapper<T>
        where V : IFWModelWrapperExtensionVM, IIFWSelectionExtensionVM, new()
    {
        #region Datas

        /// <summary>
        /// Backing field for Items; replace it only through the property so the add and remove
        /// handlers move from the old collection to the new one.
        /// </summary>
        protected IFWObservableCollection<IIFWContract> m_refItems;

        /// <summary>
        /// When true, deselecting the last selected item raises SelectionClearRequested and is
        /// refused instead of being carried out.
        /// </summary>
        protected bool m_refIsClearConfirmationNeeded;

        /// <summary>
        /// True only while ClearSelection runs, so deselections made during that loop pass the
        /// confirmation check in EvaluateIsSelectedForNestedExtension.
        /// </summary>
        protected bool m_bForceClearWithConfirmation;

        #endregion

        #region Abstract implementations

        /// <summary>
        /// The wrapper built here is found again by GetSelectionWrapperForModel only if its Model
        /// is the same reference as the model passed in.
        /// </summary>
        protected abstract U CreateModelWrapperForSelection(T refModel);

        #endregion

        #region Properties

        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<IIFWContract> Items
        {
            get { return m_refItems; }

            set
            {
                IFWObservableCollection<IIFWContract> refOldValue = m_refItems;

                // Assigning the same collection does nothing; otherwise handler rewiring in
                // HandleItemsChanged runs after the notification.
                if (m_refItems != value)
                {
                    m_refItems = value;
                    NotifyPropertyChanged("Items");
                    HandleItemsChanged(refOldValue, value);
                }
            }
        }


        [IFWViewModelInterfaceProperty]
        public bool IsClearConfirmationNeeded
        {
            get { return m_refIsClearConfirmationNeeded; }
            set
            {
                bool refOldValue = m_refIsClearConfirmationNeeded;
                // With the default validation, an unchanged value skips the store, the hook and
                // both notifications.
                if (ValidateIsClearConfirmationNeededChange(refOldValue, value))
                {
                    m_refIsClearConfirmationNeeded = value;
                    HandleIsClearConfirmationNeededChanged(refOldValue, m_refIsClearConfirmationNeeded);
                    NotifyPropertyChanged("IsClearConfirmationNeeded");
                    RaiseIsClearConfirmationNeededChanged(refOldValue, m_refIsClearConfirmationNeeded);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsClearConfirmationNeededChanged;
        protected void RaiseIsClearConfirmationNeededChanged(bool refOldValue, bool refNewValue)
        {
            if (IsClearConfirmationNeededChanged != null)
            {
                IsClearConfirmationNeededChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsClearConfirmationNeededChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleIsClearConfirmationNeededChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #region Events

        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading), IFWViewModelInterfaceEvent(Description = "Event fired when the selected items count has been changed")]
        public event IFWTreeEventHandler SelectedItemsCountChanged
        {
            add { AddTreeEventHandler(IFWSelectedItemsCountChangedEventArgs.SelectedItemsCountChangedEvent, value); }
            remove { RemoveTreeEventHandler(IFWSelectedItemsCountChangedEventArgs.SelectedItemsCountChangedEvent, value); }
        }
        /// <summary>
        /// Called after each add or remove in Items with the count read at that moment.
        /// </summary>
        protected void RaiseSelectedItemsCountChanged(int nSelectedItemCount)
        {
            RaiseEvent(new IFWSelectedItemsCountChangedEventArgs(this, nSelectedItemCount));
        }

        public static IFWTreeEvent ItemModelAddedTreeEvent = new IFWTreeEvent("ItemModelAdded", IFWRoutingMode.Cascading);
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading), IFWViewModelInterfaceEvent(Description = "an item has been added")]
        public event IFWTreeEventHandler ItemModelAdded
        {
            add { AddTreeEventHandler(ItemModelAddedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ItemModelAddedTreeEvent, value); }
        }
        protected void RaiseItemModelAdded(T refNewItem)
        {
            RaiseEvent(new IFWModelTreeEventArgs(ItemModelAddedTreeEvent, this, refNewItem));
        }

        public static IFWTreeEvent ItemModelRemovedTreeEvent = new IFWTreeEvent("ItemModelRemoved", IFWRoutingMode.Cascading);
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading), IFWViewModelInterfaceEvent(Description = "an item has been removed")]
        public event IFWTreeEventHandler ItemModelRemoved
        {
            add { AddTreeEventHandler(ItemModelRemovedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ItemModelRemovedTreeEvent, value); }
        }
        protected void RaiseItemModelRemoved(T refRemovedItem)
        {
            RaiseEvent(new IFWModelTreeEventArgs(ItemModelRemovedTreeEvent, this, refRemovedItem));
        }

        public static IFWTreeEvent SelectionClearedTreeEvent = new IFWTreeEvent("SelectionCleared", IFWRoutingMode.Cascading);
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading), IFWViewModelInterfaceEvent(Description = "all items have been removed from the selection")]
        public event IFWTreeEventHandler SelectionCleared
        {
            add { AddTreeEventHandler(SelectionClearedTreeEvent, value); }
            remove { RemoveTreeEventHandler(SelectionClearedTreeEvent, value); }
        }
        protected void RaiseSelectionCleared()
        {
            RaiseEvent(new IFWTreeEventArgs(SelectionClearedTreeEvent, this));
        }

        public static IFWTreeEvent SelectionClearRequestedTreeEvent = new IFWTreeEvent("SelectionClearRequested", IFWRoutingMode.Cascading);
        /// <summary>
        /// Raised when the last selected item is about to be removed from the selection and a confirmation is needed.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading), IFWViewModelInterfaceEvent(Description = "clearing the selection is requested")]
        public event IFWTreeEventHandler SelectionClearRequested
        {
            add { AddTreeEventHandler(SelectionClearRequestedTreeEvent, value); }
            remove { RemoveTreeEventHandler(SelectionClearRequestedTreeEvent, value); }
        }
        protected void RaiseSelectionClearRequested()
        {
            RaiseEvent(new IFWTreeEventArgs(SelectionClearRequestedTreeEvent, this));
        }
        #endregion

        #region Constructors

        public IFWSelectionManagementDCVM()
        {
            // Assigning through the property rather than the field subscribes the add and remove
            // handlers from construction on.
            Items = new IFWObservableCollection<IIFWContract>();
        }

        /// <summary>
        /// Handles ItemRemoved from Items. For example, if a removal leaves Items with 0 elements,
        /// ItemModelRemoved is raised, then the count event with 0, then SelectionCleared.
        /// </summary>
        protected virtual void OnSelectionItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            IIFWReferencable refReferencable = e.Param as IIFWReferencable;
            if (refReferencable != null)
            {
                // Pairs with AddReference(null) in OnSelectionItemAdded, so each element that is
                // added and later removed gets one call of each.
                refReferencable.RemoveReference(null);
            }
            // Only elements of the wrapper type U report a model; other contracts in Items still
            // update the count.
            U refRemovedItem = e.Param as U;
            if (refRemovedItem != null)
            {
                RaiseItemModelRemoved(refRemovedItem.Model);
            }
            if (Items != null)
            {
                RaiseSelectedItemsCountChanged(Items.Count);
                if (Items.Count == 0)
                {
                    RaiseSelectionCleared();
                }
            }
        }

        /// <summary>
        /// Mirror of the removal handler, except that no SelectionCleared can follow an add.
        /// </summary>
        protected virtual void OnSelectionItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            IIFWReferencable refReferencable = e.Param as IIFWReferencable;
            if (refReferencable != null)
            {
                refReferencable.AddReference(null);
            }
            U refAddedItem = e.Param as U;
            if (refAddedItem != null)
            {
                RaiseItemModelAdded(refAddedItem.Model);
            }
            if (Items != null)
            {
                RaiseSelectedItemsCountChanged(Items.Count);
            }
        }

        #endregion

        /// <summary>
        /// Veto installed on each bound extension; returning false refuses the deselection. It is
        /// refused only when every condition holds: the new value is false, the source's extender
        /// is this object, confirmation is needed, no ClearSelection is running, and exactly one
        /// item is selected. In that case SelectionClearRequested is raised. Example: with
        /// Items.Count 2, deselecting is allowed; with 1, it is refused.
        /// </summary>
        protected virtual bool EvaluateIsSelectedForNestedExtension(bool bNewIsSelectedValue, IIFWSelectionExtensionVM refSource)
        {
            if (bNewIsSelectedValue == false)
            {
                if (refSource != null)
                {
                    if (refSource.Extender == this)
                    {
                        if (IsClearConfirmationNeeded == true)
                        {
                            if (m_bForceClearWithConfirmation == false)
                            {
                                if (Items != null)
                                {
                                    if (Items.Count == 1)
                                    {
                                        RaiseSelectionClearRequested();
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Selecting, sources of another extender and every other combination pass.
            return true;
        }
        /// <summary>
        /// Only the current Items drives the handlers; a null on either side is skipped.
        /// </summary>
        protected virtual void HandleItemsChanged(IFWObservableCollection<IIFWContract> refOldValue, IFWObservableCollection<IIFWContract> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnSelectionItemAdded;
                refOldValue.ItemRemoved -= OnSelectionItemRemoved;
            }
            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnSelectionItemAdded;
                refNewValue.ItemRemoved += OnSelectionItemRemoved;
            }
        }

        protected override void BindToExtension(V refExtension)
        {
            // UnbindFromExtension reverses both this assignment and the subscription.
            refExtension.EvaluateIsSelectedDelegate = EvaluateIsSelectedForNestedExtension;
            refExtension.IsSelectedChanged += OnExtensibleIsSelectedChanged;
        }

        protected override void UnbindFromExtension(V refExtension)
        {
            refExtension.EvaluateIsSelectedDelegate = null;
            refExtension.IsSelectedChanged -= OnExtensibleIsSelectedChanged;
        }

        /// <summary>
        /// Keeps Items in step with the extensions: a model whose extension becomes selected gets
        /// a wrapper in Items, and loses it when the extension is deselected.
        /// </summary>
        protected virtual void OnExtensibleIsSelectedChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            V refExtension = sender as V;
            T refModel = refExtension != null ? refExtension.Model as T : null;
            // Extensions without a model of type T, or a null Items, are ignored.
            if (refModel == null || Items == null)
            {
                return;
            }

            // Looking up first makes this idempotent: a repeated selection adds no second wrapper,
            // and deselecting a model with no wrapper does nothing.
            U refWrapper = GetSelectionWrapperForModel(refModel);
            if (e.NewValue && refWrapper == null)
            {
                Items.Add(CreateModelWrapperForSelection(refModel));
            }
            else if (!e.NewValue && refWrapper != null)
            {
                Items.Remove(refWrapper);
            }
        }

        /// <summary>
        /// Linear scan of Items comparing Model by reference. It returns null when no wrapper
        /// matches, or when the first matching element is not a U. Callers make sure Items is not
        /// null before calling.
        /// </summary>
        protected U GetSelectionWrapperForModel(T refModel)
        {
            return
                Items.Select(item => new { item, curItem = item as IIFWModelWrapper<T> })
                .Where(e => e.curItem != null && e.curItem.Model == refModel)
                .Select(e => e.item)
                .FirstOrDefault() as U;
        }

        public void ClearSelection()
        {
            // Works on a snapshot list, so the loop does not enumerate the live map while each
            // ClearFromSelection runs.
            List<V> lstRemovedItemExtension = m_mapModelsToExtensions.Values.ToList();
            // Set so that any deselection checked by EvaluateIsSelectedForNestedExtension during
            // the loop passes without confirmation.
            m_bForceClearWithConfirmation = true;
            foreach (V curExtension in lstRemovedItemExtension)
            {
                curExtension.ClearFromSelection(null);
            }
            m_bForceClearWithConfirmation = false;

            // Empties whatever remains in Items, including elements that were not added through an
            // extension.
            Items.Clear();
        }

        /// <summary>
        /// Raises the request directly, without the count and flag checks made in
        /// EvaluateIsSelectedForNestedExtension.
        /// </summary>
        public void RequestClearingConfirmation()
        {
            RaiseSelectionClearRequested();
        }

        public override void Dispose()
        {
            // The selection is cleared with the confirmation veto bypassed before base disposal
            // runs.
            ClearSelection();
            base.Dispose();
        }
    }
}
