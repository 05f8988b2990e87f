/*
 * Lets the user pick a model from a remote presentation and exposes it as the node's selected
 * design composite. Setting CurrentRemotePresentation rebuilds RemoteItems, one tree item per
 * remote reference, with the item class chosen by the model's type. Selecting an item in the tree
 * sets TargetModel. A TargetModel change selects this node, resolves the matching design composite
 * into SelectedItem, and raises a selection event back to the items. Deselecting the node clears
 * TargetModel, and the AddRemoteTarget command registers a new remote target, rebuilds the items
 * and targets the new model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.ViewModel.TreeStructure;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.ViewModel.Selector.RemoteTarget
{
    /// <summary>
    /// A good LE selector node.
    /// </summary>
    public class RemoteTargetSelectorNodeVM : CompositeSelectorNodeVM, ILabelledNode
    {

        /// <summary>
        /// the children collection.
        /// </summary>
        protected IFWObservableCollection<RemoteTreeItemVM> m_refRemoteItems;

        /// <summary>
        /// Event to notify the property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<RemoteTreeItemVM>> RemoteItemsChanged;

        /// <summary>
        /// Raise RemoteItems changed event.
        /// </summary>
        /// <param name="refOldValue">old value</param>
        /// <param name="refNewValue">new value</param>
        protected void RaiseRemoteItemsChanged(IFWObservableCollection<RemoteTreeItemVM> refOldValue, IFWObservableCollection<RemoteTreeItemVM> refNewValue)
        {
            if (RemoteItemsChanged != null)
            {
                RemoteItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<RemoteTreeItemVM>>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// the children collection.
        /// </summary>
        [IFWRegisterChildrenCollectionAttribute]
        public IFWObservableCollection<RemoteTreeItemVM> RemoteItems
        {
            get
            {
                return m_refRemoteItems;
            }
            set
            {
                IFWObservableCollection<RemoteTreeItemVM> refOldValue;
                // The old value is kept so that the hook and the event both receive it. The order
                // is hook first, then the property notification, then the typed event, so the hook
                // already sees the new field value.
                if (m_refRemoteItems != value)
                {
                    refOldValue = m_refRemoteItems;
                    m_refRemoteItems = value;
                    HandleRemoteItemsChanged(refOldValue, m_refRemoteItems);
                    NotifyPropertyChanged("RemoteItems");
                    RaiseRemoteItemsChanged(refOldValue, m_refRemoteItems);
                }
            }
        }

        /// <summary>
        /// Registered in the constructor for ItemSelectedEventArgs. The cast uses "as", so an item
        /// whose model is not a RemoteVisualModel sets TargetModel to null, and
        /// HandleTargetModelChanged then clears SelectedItem.
        /// </summary>
        protected void OnRemoteTreeItemSelected(IFWTreeViewModel refSource, ItemSelectedEventArgs refArgs)
        {
            this.TargetModel = refArgs.Item.Model as RemoteVisualModel;
        }

        /// <summary>
        /// Handle <see cref="RemoteItems"/> changed event.
        /// </summary>
        /// <param name="refOldValue">old value</param>
        /// <param name="refNewValue">new value</param>
        protected virtual void HandleRemoteItemsChanged(IFWObservableCollection<RemoteTreeItemVM> refOldValue, IFWObservableCollection<RemoteTreeItemVM> refNewValue)
        {
        }

        /// <summary>
        /// The old items are disposed first, then replaced by a new collection or by null. Because
        /// a new collection instance is assigned each time a presentation is present, the
        /// RemoteItems setter always sees a changed reference and notifies. A presentation with no
        /// remote references gives an empty collection, not null.
        /// </summary>
        protected void UpdateRemoteItems()
        {
            if (this.RemoteItems != null)
            {
                this.RemoteItems.ClearDisposingItems();
            }

            if (this.CurrentRemotePresentation != null)
            {
                this.RemoteItems = new IFWObservableCollection<RemoteTreeItemVM>();

                foreach (var tmpRemoteModelItem in this.CurrentRemotePresentation.RemoteReferences)
                {
                    this.RemoteItems.Add(CreateItemForRemoteModel(tmpRemoteModelItem));
                }
            }
            else
            {
                this.RemoteItems = null;
            }
        }

        /// <summary>
        /// The type checks run in this order, so a model matching several of these types gets the
        /// item of the first match. Any other type throws, and inside UpdateRemoteItems that stops
        /// the loop with the collection only partly filled.
        /// </summary>
        protected RemoteTreeItemVM CreateItemForRemoteModel(RemoteCompositeModel refItemModel)
        {
            if (refItemModel is RemoteAssetModel)
            {
                return new RemoteAssetTreeItemVM((RemoteAssetModel)refItemModel, this.ServicesLocator);
            }
            else if (refItemModel is RemoteCollectionModel)
            {
                return new RemoteCollectionTreeItemVM((RemoteCollectionModel)refItemModel, this.ServicesLocator);
            }
            else if (refItemModel is RemoteLayerModel)
            {
                return new RemoteLayerTreeItemVM((RemoteLayerModel)refItemModel, this.ServicesLocator);
            }
            else if (refItemModel is RemoteSpaceModel)
            {
                return new RemoteSpaceTreeItemVM((RemoteSpaceModel)refItemModel, this.ServicesLocator);
            }
            else
            {
                // The thrown text is shown as it stands.
                throw new Exception("Unexcepted remote visual type !");
            }
        }


        /// <summary>
        /// Asks the tree to select the item for the current TargetModel. It is skipped when there
        /// are no items. When TargetModel is null, the event carries null because "as" on null
        /// yields null.
        /// </summary>
        protected void UpdateRemoteItemsSelection()
        {
            if (this.RemoteItems != null)
            {
                this.RaiseEvent(new SelectItemForModelEventArgs(this, this.TargetModel as RemoteVisualModel));
            }
        }

        /// <summary>
        /// destructor logic.
        /// </summary>
        public override void Dispose()
        {
            // Unhooks the handler added in the constructor before the items are disposed, so that
            // item selection no longer reaches TargetModel during teardown.
            this.RemoveTreeEventHandler(ItemSelectedEventArgs.Event, new IFWTreeEventHandler<ItemSelectedEventArgs>(OnRemoteTreeItemSelected));

            if (this.RemoteItems != null)
            {
                // The items are disposed while still attached. Setting the property to null
                // afterwards raises RemoteItemsChanged with the old collection as the old value.
                this.RemoteItems.ClearDisposingItems();
                this.RemoteItems = null;
            }

            // The base is disposed last, after this node's own handler and items are released.
            base.Dispose();
        }

        /// <summary>
        /// Set once in the constructor. It is used to create items, to reach the remoting service
        /// and to resolve design composites.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        /// <summary>
        /// La valeur du <see cref="Label"/>.
        /// </summary>
        protected string m_refLabel;

        /// <summary>
        /// L'évènement indiquant que <see cref="Label"/> a changé.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> LabelChanged;
        /// <summary>
        /// Notifie de la modification de <see cref="Label"/>.
        /// </summary>
        /// <param name="refOldValue">L'ancienne valeur</param>
        /// <param name="refNewValue">La nouvelle valeur</param>
        protected void RaiseLabelChanged(string refOldValue, string refNewValue)
        {
            if (LabelChanged != null)
            {
                LabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// <para>le contenu textuel</para>
        /// </summary>
        public string Label
        {
            get
            {
                return m_refLabel;
            }

            set
            {
                string refOldValue;

                // String inequality compares by value, so assigning the same text raises nothing.
                // Unlike the other properties, Label has no Handle hook.
                if (m_refLabel != value)
                {
                    refOldValue = m_refLabel;
                    m_refLabel = value;
                    NotifyPropertyChanged("Label");
                    RaiseLabelChanged(refOldValue, m_refLabel);
                }
            }
        }




        /// <summary>
        /// The underlying remote presentation.
        /// </summary>
        protected RemotePresentationModel m_refCurrentRemotePresentation;

        /// <summary>
        /// Event to notify the property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<RemotePresentationModel> CurrentRemotePresentationChanged;

        /// <summary>
        /// Raise CurrentRemotePresentation changed event.
        /// </summary>
        /// <param name="refOldValue">old value</param>
        /// <param name="refNewValue">new value</param>
        protected void RaiseCurrentRemotePresentationChanged(RemotePresentationModel refOldValue, RemotePresentationModel refNewValue)
        {
            if (CurrentRemotePresentationChanged != null)
            {
                CurrentRemotePresentationChanged(this, new IFWPropertyChangedEventArgs<RemotePresentationModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The underlying remote presentation.
        /// </summary>
        public RemotePresentationModel CurrentRemotePresentation
        {
            get
            {
                return m_refCurrentRemotePresentation;
            }
            set
            {
                RemotePresentationModel refOldValue;
                // The hook runs before the notification, so RemoteItems has already been rebuilt
                // when listeners learn of the new presentation. TargetModel is left as it was.
                if (m_refCurrentRemotePresentation != value)
                {
                    refOldValue = m_refCurrentRemotePresentation;
                    m_refCurrentRemotePresentation = value;
                    HandleCurrentRemotePresentationChanged(refOldValue, m_refCurrentRemotePresentation);
                    NotifyPropertyChanged("CurrentRemotePresentation");
                    RaiseCurrentRemotePresentationChanged(refOldValue, m_refCurrentRemotePresentation);
                }
            }
        }


        /// <summary>
        /// The refernce handled by this node.
        /// </summary>
        protected RemoteCompositeModel m_refTargetModel;

        /// <summary>
        /// Event to notify the property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<RemoteCompositeModel> TargetModelChanged;

        /// <summary>
        /// Raise TargetModel changed event.
        /// </summary>
        /// <param name="refOldValue">old value</param>
        /// <param name="refNewValue">new value</param>
        protected void RaiseTargetModelChanged(RemoteCompositeModel refOldValue, RemoteCompositeModel refNewValue)
        {
            if (TargetModelChanged != null)
            {
                TargetModelChanged(this, new IFWPropertyChangedEventArgs<RemoteCompositeModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The refernce handled by this node.
        /// </summary>
        public RemoteCompositeModel TargetModel
        {
            get
            {
                return m_refTargetModel;
            }
            set
            {
                RemoteCompositeModel refOldValue;
                // The hook runs first, so SelectedItem and the selection event are already updated
                // by the time TargetModel listeners are notified.
                if (m_refTargetModel != value)
                {
                    refOldValue = m_refTargetModel;
                    m_refTargetModel = value;
                    HandleTargetModelChanged(refOldValue, m_refTargetModel);
                    NotifyPropertyChanged("TargetModel");
                    RaiseTargetModelChanged(refOldValue, m_refTargetModel);
                }
            }
        }


        /// <summary>
        /// Command to add a remote reference.
        /// </summary>
        protected IFWDelegateCommand m_refAddRemoteTarget;

        /// <summary>
        /// Event to notify the property changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> AddRemoteTargetChanged;

        /// <summary>
        /// Raise AddRemoteTarget changed event.
        /// </summary>
        /// <param name="refOldValue">old value</param>
        /// <param name="refNewValue">new value</param>
        protected void RaiseAddRemoteTargetChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (AddRemoteTargetChanged != null)
            {
                AddRemoteTargetChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Command to add a remote reference.
        /// </summary>
        public IFWDelegateCommand AddRemoteTarget
        {
            get
            {
                return m_refAddRemoteTarget;
            }
            set
            {
                IFWDelegateCommand refOldValue;
                if (m_refAddRemoteTarget != value)
                {
                    refOldValue = m_refAddRemoteTarget;
                    m_refAddRemoteTarget = value;
                    HandleAddRemoteTargetChanged(refOldValue, m_refAddRemoteTarget);
                    NotifyPropertyChanged("AddRemoteTarget");
                    RaiseAddRemoteTargetChanged(refOldValue, m_refAddRemoteTarget);
                }
            }
        }

        /// <summary>
        /// Handle <see cref="AddRemoteTarget"/> changed event.
        /// </summary>
        /// <param name="refOldValue">old value</param>
        /// <param name="refNewValue">new value</param>
        protected virtual void HandleAddRemoteTargetChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }



        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator"></param>
        public RemoteTargetSelectorNodeVM(IIFWServicesLocator refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;
            // This subscription pairs with the removal in Dispose and is the only path from a tree
            // selection to TargetModel.
            AddTreeEventHandler(ItemSelectedEventArgs.Event, new IFWTreeEventHandler<ItemSelectedEventArgs>(OnRemoteTreeItemSelected));
            // The label starts as this fixed text, set through the property so the change
            // notifications fire.
            Label = "ZZZZ";
            // The command is built from the execute method alone; no can-execute condition is
            // passed here.
            AddRemoteTarget = new IFWDelegateCommand(ExecuteAddRemoteTarget);
        }

        /// <summary>
        /// Execute add remote reference command.
        /// </summary>
        /// <param name="refParameters"></param>
        protected void ExecuteAddRemoteTarget(object refParameters)
        {
            // The command does nothing when the remoting service is not registered, or when it
            // returns no model.
            if (ServicesLocator.HasService<IRemotingManagerService>())
            {
                var tmpRemoteModel = ServicesLocator.Resolve<IRemotingManagerService>().RegisterNewRemoteTarget(this.CurrentRemotePresentation);
                if (tmpRemoteModel != null)
                {
                    // The items are rebuilt before TargetModel is set. This way the new model
                    // already has a tree item when HandleTargetModelChanged raises the selection
                    // event.
                    this.UpdateRemoteItems();
                    this.TargetModel = tmpRemoteModel;
                }
            }
        }


        /// <summary>
        /// Handle IsSelected changes.
        /// </summary>
        /// <param name="refOldValue">old value</param>
        /// <param name="refNewValue">new value</param>
        protected override void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            // The base handler runs first. The check then reads IsSelected rather than
            // refNewValue, and on deselection it clears TargetModel, which in turn clears
            // SelectedItem.
            base.HandleIsSelectedChanged(refOldValue, refNewValue);
            if (!IsSelected)
            {
                this.TargetModel = null;
            }
        }

        /// <summary>
        /// Handle <see cref="CurrentRemotePresentation"/> changed event.
        /// </summary>
        /// <param name="refOldValue">old value</param>
        /// <param name="refNewValue">new value</param>
        protected virtual void HandleCurrentRemotePresentationChanged(RemotePresentationModel refOldValue, RemotePresentationModel refNewValue)
        {
            // For example, switching from a presentation with three remote references to one with
            // none leaves an empty RemoteItems, and TargetModel keeps its value.
            this.UpdateRemoteItems();
        }

        /// <summary>
        /// Handle <see cref="TargetModel"/> changed event.
        /// </summary>
        /// <param name="refOldValue">old value</param>
        /// <param name="refNewValue">new value</param>
        protected virtual void HandleTargetModelChanged(RemoteCompositeModel refOldValue, RemoteCompositeModel refNewValue)
        {
            // A null model clears SelectedItem, while any other model selects this node and
            // resolves its design composite.
            if (refNewValue != null)
            {
                // Selecting the node first does not undo the new target, since
                // HandleIsSelectedChanged clears TargetModel only on deselection.
                this.Select.Execute(null);
                // The same key string is passed to GetDesignComposite here and to RemoveReference
                // on the returned item in the next step.
                base.SelectedItem = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue, "ReTaSeNo_HTMC");
                // Releasing that key right away means this node holds no reference on the design
                // composite under this key.
                base.SelectedItem.RemoveReference("ReTaSeNo_HTMC");
            }
            else
            {
                base.SelectedItem = null;
            }
            // This runs on both branches, so clearing the target also raises a selection event,
            // with a null model.
            this.UpdateRemoteItemsSelection();
        }
    }
}
