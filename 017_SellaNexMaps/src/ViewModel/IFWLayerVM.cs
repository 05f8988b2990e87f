/*
 * Keeps a tree view model of a map layer in step with its layer model. Setting Model subscribes to
 * the model's GUID and item events, copies its GUID, and rebuilds Items by passing each model item
 * through HandleModelItemAdded. Pushpin items get a PositionChanged subscription. When
 * IsValidPositionModel accepts a pin's position, CreatePushpinViewModel makes a view model for it,
 * which is recorded in a model-to-view-model dictionary and added to Items. Items' own add and
 * remove events call AddReference and RemoveReference on layer item view models. Dispose sets
 * Model and then Items to null, which drops both sets of subscriptions.
 */
using System;
using System.Collections.Generic;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Maps.Model;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;
using SellaNex.Maps.Model.Position;

namespace SellaNex.Maps.ViewModel
{

    public class IFWLayerVM : IFWTreeViewModel
    {
        #region Interface : IIFWLayerVM

        protected IFWLayerModel m_refModel;
        public IFWLayerModel Model
        {
            get { return m_refModel; }
            protected set
            {
                // The old value is captured before assignment so HandleModelChanged can
                // unsubscribe from it. An equal value skips everything, so reassigning the same
                // model does not rebuild Items.
                IFWLayerModel refOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;

                    // HandleModelChanged runs before both notifications, so ModelChanged listeners
                    // already see the new GUID and the rebuilt Items.
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWLayerModel> ModelChanged;
        /// <summary>
        /// Handlers receive this view model as sender plus the old and new model. Nothing is raised
        /// when no handler is attached.
        /// </summary>
        protected void RaiseModelChanged(IFWLayerModel refOldValue, IFWLayerModel refNewValue)
        {
            if (ModelChanged != null)
                ModelChanged(this, new IFWPropertyChangedEventArgs<IFWLayerModel>(refOldValue, refNewValue));
        }

        protected string m_refGUID;
        public string GUID
        {
            get { return m_refGUID; }
            set
            {
                string refOldValue = m_refGUID;
                // Skipping equal strings keeps UpdateGUID from raising GUIDChanged when a model
                // with an unchanged GUID is assigned.
                if (m_refGUID != value)
                {
                    m_refGUID = value;

                    HandleGUIDChanged(refOldValue, m_refGUID);
                    NotifyPropertyChanged("GUID");
                    RaiseGUIDChanged(refOldValue, m_refGUID);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> GUIDChanged;
        protected void RaiseGUIDChanged(string refOldValue, string refNewValue)
        {
            if (GUIDChanged != null)
                GUIDChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        protected IFWObservableCollection<IIFWLayerItemVM> m_refItems;
        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<IIFWLayerItemVM> Items
        {
            get { return m_refItems; }
            set
            {
                IFWObservableCollection<IIFWLayerItemVM> refOldValue = m_refItems;
                if (m_refItems != value)
                {
                    m_refItems = value;
                    // For Items the property notification is raised before HandleItemsChanged
                    // moves the add and remove subscriptions to the new collection.
                    NotifyPropertyChanged("Items");

                    HandleItemsChanged(refOldValue, m_refItems);
                    RaiseItemsChanged(refOldValue, m_refItems);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWLayerItemVM>> ItemsChanged;
        protected void RaiseItemsChanged(IFWObservableCollection<IIFWLayerItemVM> refOldValue, IFWObservableCollection<IIFWLayerItemVM> refNewValue)
        {
            if (ItemsChanged != null)
                ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IIFWLayerItemVM>>(refOldValue, refNewValue));
        }
        #endregion

        #region Attribute
        /// <summary>
        /// Maps each pushpin model to the one view model it produced. Removal uses it to find the
        /// view model to drop, and it keeps the same model from being added twice.
        /// </summary>
        protected Dictionary<IFWPushpinModel, IIFWPushpinVM> m_mapPushpinModelToViewmodel = new Dictionary<IFWPushpinModel, IIFWPushpinVM>();
        #endregion

        #region Constructor
        public IFWLayerVM(IFWLayerModel refLayerModel)
        {
            // Items is created before Model is set because the Model setter rebuilds Items. It
            // needs a collection whose add events are already wired to OnItemAdded.
            Items = new IFWObservableCollection<IIFWLayerItemVM>();
            Model = refLayerModel;
        }
        #endregion

        #region Events Handling Methods
        protected void OnItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // Only items deriving from IFWAbstractLayerItemVM get the reference call. Other
            // IIFWLayerItemVM implementations are added without one.
            IFWAbstractLayerItemVM ItemVM = e.Param as IFWAbstractLayerItemVM;
            if (ItemVM != null)
                ItemVM.AddReference();
        }
        protected void OnItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            IFWAbstractLayerItemVM ItemVM = e.Param as IFWAbstractLayerItemVM;
            if (ItemVM != null)
                ItemVM.RemoveReference();
        }
        /// <summary>
        /// Wired to the model's GUIDChanged event, so the view model's GUID follows the model's
        /// GUID.
        /// </summary>
        protected void OnModelNameChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateGUID();
        }
        protected void OnModelItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            HandleModelItemAdded(e.Param as IFWLayerItemModel);
        }
        protected void OnModelItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            HandleModelItemRemoved(e.Param as IFWLayerItemModel);
        }
        protected void OnPushpinModelPositionChanged(object sender, IFWPropertyChangedEventArgs<IFWPositionModel> args)
        {
            // For example, on a Cartesian layer a pin moving from a geodesic to a Cartesian
            // position is only added. One moving between two Cartesian positions is removed and
            // re-added with a new view model. One moving to a geodesic position is only removed.
            if (IsValidPositionModel(args.OldValue))
                HandleModelPushpinRemoved(sender as IFWPushpinModel);
            if (IsValidPositionModel(args.NewValue))
                HandleModelPushpinAdded(sender as IFWPushpinModel);
        }
        #endregion

        #region Private and/or Virtual Methods
        /// <summary>
        /// The layer's collection is unsubscribed here, and so is the PositionChanged
        /// subscription of each of its pins.
        /// </summary>
        protected virtual void HandleModelChanged(IFWLayerModel refOldValue, IFWLayerModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.GUIDChanged -= OnModelNameChanged;

                if (refOldValue.Items != null)
                {
                    refOldValue.Items.ItemAdded -= OnModelItemAdded;
                    refOldValue.Items.ItemRemoved -= OnModelItemRemoved;

                    foreach (IFWLayerItemModel ItemModel in refOldValue.Items)
                    {
                        IFWPushpinModel refPushpinModel = ItemModel as IFWPushpinModel;
                        if (refPushpinModel != null)
                            refPushpinModel.PositionChanged -= OnPushpinModelPositionChanged;
                    }
                }
            }

            // Only the collection events are subscribed here. Each pin's PositionChanged is
            // subscribed afterwards, when UpdateItems passes it through HandleModelItemAdded.
            if (refNewValue != null)
            {
                refNewValue.GUIDChanged += OnModelNameChanged;
				
                if (refNewValue.Items != null)
                {
                    refNewValue.Items.ItemAdded += OnModelItemAdded;
                    refNewValue.Items.ItemRemoved += OnModelItemRemoved;
                }
            }

            // With a null new model, UpdateGUID leaves GUID as it was, while UpdateItems still
            // empties Items and the dictionary.
            UpdateGUID();
            UpdateItems();
        }
        protected virtual void HandleGUIDChanged(string refOldValue, string refNewValue)
        {
        }
        protected virtual void HandleItemsChanged(IFWObservableCollection<IIFWLayerItemVM> refOldValue, IFWObservableCollection<IIFWLayerItemVM> refNewValue)
        {
            // Moving the subscriptions ties the reference calls only to the collection currently
            // exposed as Items.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnItemAdded;
                refOldValue.ItemRemoved -= OnItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnItemAdded;
                refNewValue.ItemRemoved += OnItemRemoved;
            }
        }
        protected void ClearItems()
        {
            // The collection and the dictionary are cleared together, so the dictionary holds no
            // model whose view model has left Items.
            if (Items != null)
                Items.Clear();
            if (m_mapPushpinModelToViewmodel != null)
                m_mapPushpinModelToViewmodel.Clear();
        }
        protected void UpdateGUID()
        {
            if (Model != null)
                GUID = Model.GUID;
        }
        protected void UpdateItems()
        {
            // Clearing first makes each rebuild start empty, so no item of a previous model is
            // kept.
            ClearItems();

            if (Model != null)
            {
                foreach (IFWLayerItemModel ItemModel in Model.Items)
                {
                    HandleModelItemAdded(ItemModel);
                }
            }
        }
        protected virtual void HandleModelItemAdded(IFWLayerItemModel refLayerItemModel)
        {
            // add Pushpin
            if (refLayerItemModel is IFWPushpinModel)
            {
                IFWPushpinModel refPushpinModel = refLayerItemModel as IFWPushpinModel;
                // The PositionChanged subscription is made even when the position is rejected, so
                // a pin that later moves to an accepted position gets added at that point.
                refPushpinModel.PositionChanged += OnPushpinModelPositionChanged;

                if (IsValidPositionModel(refPushpinModel.Position))
                    HandleModelPushpinAdded(refPushpinModel);
            }
        }
        protected virtual void HandleModelItemRemoved(IFWLayerItemModel refLayerItemModel)
        {
            // remove Pushpin
            if (refLayerItemModel is IFWPushpinModel)
            {
                IFWPushpinModel refPushpinModel = refLayerItemModel as IFWPushpinModel;
                // Unsubscribing means later position changes of the removed pin no longer reach
                // this layer.
                refPushpinModel.PositionChanged -= OnPushpinModelPositionChanged;

                if (IsValidPositionModel(refPushpinModel.Position))
                    HandleModelPushpinRemoved(refPushpinModel);
            }
        }
        protected virtual void HandleModelPushpinAdded(IFWPushpinModel refPushpinModel)
        {
            // A model already in the dictionary is ignored, so repeated add events for the same
            // pin do not create a second view model.
            if (!m_mapPushpinModelToViewmodel.ContainsKey(refPushpinModel))
            {
                IIFWPushpinVM refPushpinVM = CreatePushpinViewModel(refPushpinModel);
                // A null result, such as for a pin without a position or with an unrecognised
                // position type, leaves the pin out of both the dictionary and Items.
                if (refPushpinVM != null)
                {
                    m_mapPushpinModelToViewmodel[refPushpinModel] = refPushpinVM;
                    Items.Add(refPushpinVM);
                }
            }
        }
        protected virtual void HandleModelPushpinRemoved(IFWPushpinModel refPushpinModel)
        {
            if (m_mapPushpinModelToViewmodel.ContainsKey(refPushpinModel))
            {
                // The view model is looked up by the pin model, removed from Items, and then its
                // dictionary entry is dropped.
                IIFWPushpinVM refPushpinVM = m_mapPushpinModelToViewmodel[refPushpinModel];
                Items.Remove(refPushpinVM);
                m_mapPushpinModelToViewmodel.Remove(refPushpinModel);
            }
        }
        /// <summary>
        /// Accepting every position lets the base layer show both geodesic and Cartesian pins, and
        /// subclasses can narrow this.
        /// </summary>
        protected virtual bool IsValidPositionModel(IFWPositionModel refPositionModel)
        {
            return true;
        }
        protected virtual IIFWPushpinVM CreatePushpinViewModel(IFWPushpinModel refPushpinModel)
        {
            if ((refPushpinModel == null) || (refPushpinModel.Position == null))
                return null;

            // The view model type follows the runtime position type. Geodesic positions, static or
            // dynamic, get a geodesic pin view model, and Cartesian ones get a Cartesian one.
            if (refPushpinModel.Position is IFWGeodesicPositionModel || refPushpinModel.Position is IFWGeodesicDynamicPositionModel)
                return new IFWGeodesicPushpinVM(refPushpinModel);
            if (refPushpinModel.Position is IFWCartesianPositionModel || refPushpinModel.Position is IFWCartesianDynamicPositionModel)
                return new IFWCartesianPushpinVM(refPushpinModel);
            
            return null;
        }
        #endregion

        #region Implementation of IFWAbstractLayerVM

        public override void Dispose()
        {
            // Disconnect from model & data
            this.Model = null;
            
            // Clear items collection
            if (Items != null)
            {
                Items.Clear();
                // Assigning null runs HandleItemsChanged, which detaches OnItemAdded and
                // OnItemRemoved from the collection.
                Items = null;
            }
			
            base.Dispose();
        }

        #endregion
    }
}
