using System.ComponentModel;
using SellaNex.Attributes;
using SellaNex.Composer.Common;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Presentation.XmlModel.Interfaces;

namespace SpaceContent.Plugin.Composer.ViewModel
{
    /// <summary>
    /// Provides VM of a screen node.
    /// </summary>
    public class SpaceNodeVM : CompositeNodeVM
    {
        #region private members

        /// <summary>
        /// Container of <see cref="LayerNodeVM"/> view models.
        /// </summary>
        protected IFWObservableCollection<LayerNodeVM> m_refLayers;

        #endregion

        #region Public accessors

        /// <summary>
        /// The layer nodes of the space.
        /// </summary>
        public virtual IFWObservableCollection<LayerNodeVM> Layers
        {
            // May return null after Dispose.
            get { return m_refLayers; }
            set
            {
                IFWObservableCollection<LayerNodeVM> refOldValue = m_refLayers;
                // Assigning the same instance does nothing, so handlers are never attached twice.
                if (ValidateLayersChange(refOldValue, value))
                {
                    m_refLayers = value;
                    // Parent links and handlers are updated before notifying listeners.
                    HandleLayersChanged(refOldValue, m_refLayers);
                    NotifyPropertyChanged("Layers");
                    // Raised after the property notification with both old and new collections,
                    // either possibly null.
                    RaiseLayersChanged(refOldValue, m_refLayers);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Signals that the <see cref="Layers"/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<LayerNodeVM>> LayersChanged;

        /// <summary>
        /// Raises the <see cref="LayersChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The old value of the <see cref="Layers"/> property.</param>
        /// <param name="refNewValue">The new value of the <see cref="Layers"/> property.</param>
        protected void RaiseLayersChanged(IFWObservableCollection<LayerNodeVM> refOldValue, IFWObservableCollection<LayerNodeVM> refNewValue)
        {
            // Raising with no subscribers is a no-op.
            if (LayersChanged != null)
            {
                LayersChanged.Invoke(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<LayerNodeVM>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of <see cref="SpaceNodeVM"/>.
        /// </summary>
        /// <param name="refModel">A reference on the associated space model.</param>
        /// <param name="refParent">A reference on the owner model.</param>
        public SpaceNodeVM(SpaceModel refModel, INamedModel refParent, IIFWServicesLocator refServicesLocator, int level)
            : base(refServicesLocator, refModel)
        {
            // Layers share the space's level rather than going one deeper.
            Level = level;
            Icon = "SpaceIcon";
            IconOver = "SpaceIconPressed";

            // The empty collection is assigned first so HandleLayersChanged hooks ItemAdded, and
            // each layer added below is parented to this space.
            Layers = new IFWObservableCollection<LayerNodeVM>();
            foreach (LayerModel reModel in refModel.Layers)
            {
                // This is a one-time copy of the model's layers; layers added to the model later
                // are not mirrored.
                Layers.Add(new LayerNodeVM(reModel, ServicesLocator, level));
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Triggered when an item has just been added to an items collection.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event arguments</param>
        protected void OnItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as BaseNodeVM).ParentNode = this;
        }

        /// <summary>
        /// Triggered when an item has just been removed from an items collection.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event arguments</param>
        protected void OnItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as BaseNodeVM).ParentNode = null;
        }

        /// <summary>
        /// Keeps every layer's ParentNode pointing at the space that currently holds it.
        /// </summary>
        protected virtual void HandleLayersChanged(IFWObservableCollection<LayerNodeVM> refOldValue, IFWObservableCollection<LayerNodeVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnItemAdded;
                refOldValue.ItemRemoved -= OnItemRemoved;
                foreach (BaseNodeVM kdItem in refOldValue)
                {
                    // Layers of a replaced collection lose their parent link.
                    kdItem.ParentNode = null;
                }
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnItemAdded;
                refNewValue.ItemRemoved += OnItemRemoved;
                foreach (BaseNodeVM kdItem in refNewValue)
                {
                    kdItem.ParentNode = this;
                }
            }
        }

        /// <summary>
        /// Tells whether the requested layers collection differs from the current one.
        /// </summary>
        /// <param name="refOldValue">Current layers collection.</param>
        /// <param name="refRequestedValue">Requested layers collection.</param>
        protected virtual bool ValidateLayersChange(IFWObservableCollection<LayerNodeVM> refOldValue, IFWObservableCollection<LayerNodeVM> refRequestedValue)
        {
            // Compares identity only, not contents.
            return ReferenceEquals(refOldValue, refRequestedValue) == false;
        }

        #endregion

        #region Dispose

        /// <inheritdoc />
        /// <summary>
        /// Releases all unmanaged and managed ressources.
        /// </summary>
        public override void Dispose()
        {
            // The layers are disposed before the collection is dropped.
            Layers.ClearDisposingItems();
            // Setting null detaches the item handlers from the old collection.
            Layers = null;

            base.Dispose();
        }

        #endregion

        #region ISettingsInformation Members

        public string PanelSettingsName
        {
            get
            {
                // Same settings name as CollectionNodeVM.
                return ("SpaceContent");
            }
        }

        #endregion 

    }
}
