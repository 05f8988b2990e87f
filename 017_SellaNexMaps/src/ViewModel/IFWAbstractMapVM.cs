/*
 * Keeps one layer view model per layer of a map model and passes zoom changes down to them.
 * Setting Model unhooks the old model's layer add/remove events, hooks the new model's, and
 * rebuilds the items through UpdateLayers; later adds and removes come in through
 * OnModelLayerAdded and OnModelLayerRemoved. The dictionary from layer model to view model, shared
 * by these handlers, blocks duplicates and finds the item to take out. Each item gets a reference
 * when added and loses it when removed.
 */
using System;
using System.Collections.Generic;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Maps.Model;
using SellaNex.Maps.ViewModel.Events;
using SellaNex.SystemCore;

namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// Map view model: one layer view model of type T per layer of the map model, kept in sync
    /// with the model's layers, and the zoom level shown, cascaded to the layer items.
    /// </summary>
    public abstract class IFWAbstractMapVM<T> : IFWTreeViewModel where T : IFWLayerVM
    {
        protected IFWMapModel m_refModel;
        public IFWMapModel Model
        {
            get { return m_refModel; }
            protected set
            {
                IFWMapModel refOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                }
            }
        }

        protected IFWObservableCollection<T> m_refLayers;
        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<T> Layers
        {
            get { return m_refLayers; }
            set
            {
                if (m_refLayers != value)
                {
                    m_refLayers = value;
                    NotifyPropertyChanged("Layers");
                }
            }
        }

        protected double m_dZoomLevel;
        public double ZoomLevel
        {
            get { return m_dZoomLevel; }
            set
            {
                double dOldValue = m_dZoomLevel;
                // double.Equals treats NaN as equal to NaN, so setting NaN twice in a row fires
                // nothing the second time.
                if (!m_dZoomLevel.Equals(value))
                {
                    m_dZoomLevel = value;
                    // The layer items hear of the change through the tree event before the
                    // property notification and the ZoomLevelChanged event go out.
                    HandleZoomLevelChanged(dOldValue, m_dZoomLevel);
                    NotifyPropertyChanged("ZoomLevel");
                    RaiseZoomLevelChanged(dOldValue, m_dZoomLevel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> ZoomLevelChanged;
        protected void RaiseZoomLevelChanged(double dOldValue, double dNewValue)
        {
            if (ZoomLevelChanged != null)
                ZoomLevelChanged(this, new IFWPropertyChangedEventArgs<double>(dOldValue, dNewValue));
        }

        /// <summary>
        /// Filled and emptied only by HandleModelLayerAdded and HandleModelLayerRemoved, so its
        /// keys are exactly the layers that have an item in Layers.
        /// </summary>
        protected Dictionary<IFWLayerModel, T> m_mapLayerModelToViewmodel = new Dictionary<IFWLayerModel, T>();

        /// <summary>
        /// Layers must exist before Model is set, because setting Model runs UpdateLayers, which
        /// adds to Layers. This also means virtual HandleModelChanged and CreateLayerViewModel run
        /// before a derived constructor's body.
        /// </summary>
        protected IFWAbstractMapVM(IFWMapModel refMapModel)
        {
            Layers = new IFWObservableCollection<T>();
            Model = refMapModel;
        }

        protected void OnModelLayerAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // A parameter that is not an IFWLayerModel becomes null here and the handler then
            // ignores it.
            HandleModelLayerAdded(e.Param as IFWLayerModel);
        }
        protected void OnModelLayerRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            HandleModelLayerRemoved(e.Param as IFWLayerModel);
        }

        protected virtual void HandleModelChanged(IFWMapModel refOldValue, IFWMapModel refNewValue)
        {
            if (refOldValue != null && refOldValue.Layers != null)
            {
                refOldValue.Layers.ItemAdded -= OnModelLayerAdded;
                refOldValue.Layers.ItemRemoved -= OnModelLayerRemoved;
            }

            if (refNewValue != null && refNewValue.Layers != null)
            {
                refNewValue.Layers.ItemAdded += OnModelLayerAdded;
                refNewValue.Layers.ItemRemoved += OnModelLayerRemoved;
            }

            UpdateLayers();
        }
        /// <summary>
        /// Tells every layer item below the map that the zoom level has changed.
        /// </summary>
        protected virtual void HandleZoomLevelChanged(double dOldValue, double dNewValue)
        {
            RaiseEvent(new IFWTreeEventArgs(IFWMapEvents.ZoomLevelChangedCascadingEventTreeEvent, this));
        }
        protected void UpdateLayers()
        {
            // The keys are copied first because HandleModelLayerRemoved removes entries from the
            // dictionary, which would break a direct enumeration of it.
            foreach (IFWLayerModel refLayerModel in new List<IFWLayerModel>(m_mapLayerModelToViewmodel.Keys))
            {
                HandleModelLayerRemoved(refLayerModel);
            }

            if (Model != null && Model.Layers != null)
            {
                foreach (IFWLayerModel refLayerModel in Model.Layers)
                {
                    HandleModelLayerAdded(refLayerModel);
                }
            }
        }
        protected virtual void HandleModelLayerAdded(IFWLayerModel refLayerModel)
        {
            // A null layer, or one already mapped, is skipped, so a layer listed twice still gets
            // one view model.
            if (refLayerModel != null && !m_mapLayerModelToViewmodel.ContainsKey(refLayerModel))
            {
                T refLayerVM = CreateLayerViewModel(refLayerModel);
                // An override of CreateLayerViewModel can return null to leave a layer without an
                // item.
                if (refLayerVM != null)
                {
                    m_mapLayerModelToViewmodel[refLayerModel] = refLayerVM;
                    Layers.Add(refLayerVM);
                    refLayerVM.AddReference();
                }
            }
        }
        protected virtual void HandleModelLayerRemoved(IFWLayerModel refLayerModel)
        {
            if (refLayerModel != null && m_mapLayerModelToViewmodel.ContainsKey(refLayerModel))
            {
                T refLayerVM = m_mapLayerModelToViewmodel[refLayerModel];
                m_mapLayerModelToViewmodel.Remove(refLayerModel);
                // Released once out of the tree: a layer view model is disposed with its last
                // reference, which it can't be while it still has the map as parent.
                Layers.Remove(refLayerVM);
                refLayerVM.RemoveReference();
            }
        }
        /// <summary>
        /// Layer view models are built by their (IFWLayerModel) constructor.
        /// </summary>
        protected virtual T CreateLayerViewModel(IFWLayerModel refLayerModel)
        {
            // T needs a public constructor taking one argument that accepts the layer model;
            // otherwise Activator.CreateInstance throws.
            return (T)Activator.CreateInstance(typeof(T), refLayerModel);
        }

        public override void Dispose()
        {
            // Disconnect from model
            Model = null;

            // Comes after Model is cleared, since clearing Model runs UpdateLayers, which removes
            // and releases every layer item through this collection.
            Layers = null;

            base.Dispose();
        }
    }
}
