#region Namespaces

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.ModelListeners;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
#endregion

namespace SellaNex.Presentation.Model.Visuals
{
    /// <summary>
    /// Class defining the model of a presentation space.
    /// </summary>
    public class SpaceModel : VisualModel
    {
        #region Properties
        /// <summary>
        /// Stores its layers.
        /// </summary>
        protected IFWObservableCollectionEx<LayerModel> m_refLayers = null;
        /// <summary>
        /// Gets or sets the layers.
        /// </summary>
        /// <value>The layers.</value>
        [IFWRegisterChildrenCollectionAttribute]
        public IFWObservableCollectionEx<LayerModel> Layers
        {
            get
            {
                return m_refLayers;
            }
            set
            {
                IFWObservableCollectionEx<LayerModel> refOldValue = m_refLayers;
                // The order below is kept by every setter here: store the field, let the virtual
                // handler rewire, then notify the tree and finally raise the typed event, so
                // listeners always see handlers already attached.
                if (ValidateLayersChange(refOldValue, value))
                {
                    // Must be assigned before HandleLayersChanged, which compares nothing and
                    // simply moves subscriptions from the old to the new collection.
                    m_refLayers = value;
                    HandleLayersChanged(refOldValue, m_refLayers);
                    NotifyPropertyChanged("Layers", refOldValue, value);
                    // Raised last so subscribers read a fully wired Layers; an equal reference is
                    // rejected by ValidateLayersChange and raises nothing.
                    RaiseLayersChanged(refOldValue, m_refLayers);
                }
            }
        }

        /// <summary>
        /// Occurs when the layers have changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<LayerModel>> LayersChanged;
        /// <summary>
        /// Raises the LayersChanged event.
        /// </summary>
        /// <param name="refOldValue">Reference to the old layers.</param>
        /// <param name="refNewValue">Reference to the new layers.</param>
        protected void RaiseLayersChanged(IFWObservableCollectionEx<LayerModel> refOldValue, IFWObservableCollectionEx<LayerModel> refNewValue)
        {
            if (LayersChanged != null)
            {
                LayersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<LayerModel>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Stores the is auto reset enabled.
        /// </summary>
        protected bool m_refIsAutoResetEnabled = false;
        /// <summary>
        /// Gets or sets the is auto reset enabled.
        /// </summary>
        /// <value>The is auto reset enabled.</value>
        public bool IsAutoResetEnabled
        {
            get
            {
                return m_refIsAutoResetEnabled;
            }
            set
            {
                bool refOldValue = m_refIsAutoResetEnabled;
                // Equal values are rejected, so assigning the current flag raises no notification.
                if (ValidateIsAutoResetEnabledChange(refOldValue, value))
                {
                    m_refIsAutoResetEnabled = value;
                    HandleIsAutoResetEnabledChanged(refOldValue, m_refIsAutoResetEnabled);
                    NotifyPropertyChanged("IsAutoResetEnabled", refOldValue, value);
                    RaiseIsAutoResetEnabledChanged(refOldValue, m_refIsAutoResetEnabled);
                }
            }
        }

        /// <summary>
        /// Occurs when the is auto reset enabled has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Boolean> IsAutoResetEnabledChanged;
        /// <summary>
        /// Raises the IsAutoResetEnabledChanged event.
        /// </summary>
        /// <param name="refOldValue">Reference to the old is auto reset enabled.</param>
        /// <param name="refNewValue">Reference to the new is auto reset enabled.</param>
        protected void RaiseIsAutoResetEnabledChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (IsAutoResetEnabledChanged != null)
            {
                IsAutoResetEnabledChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Stores the color of its background.
        /// </summary>
        protected   IFWColor m_refBackgroundColor = new IFWColor("#FF000000");
        /// <summary>
        /// Gets or sets the color of the background.
        /// </summary>
        /// <value>The color of the background.</value>
        public IFWColor BackgroundColor
        {
            get
            {
                return m_refBackgroundColor;
            }
            set
            {
                IFWColor refOldValue=m_refBackgroundColor;
                // Comparison is by the != operator of IFWColor, so whether an equal but distinct
                // colour counts as a change depends on that type.
                if (ValidateBackgroundColorChange(refOldValue, value))
                {
                    m_refBackgroundColor = value;
                    HandleBackgroundColorChanged(refOldValue, m_refBackgroundColor);
                    NotifyPropertyChanged("BackgroundColor", refOldValue, value);
                    RaiseBackgroundColorChanged(refOldValue, m_refBackgroundColor);
                }
            }
        }

        /// <summary>
        /// Occurs when the background color has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundColorChanged;


        /// <summary>
        /// Raises the BackgroundColorChanged event.
        /// </summary>
        /// <param name="refOldValue">Reference to the old background color.</param>
        /// <param name="refNewValue">Reference to the new background color.</param>
        protected void RaiseBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (BackgroundColorChanged != null)
            {
                BackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the background color change.
        /// </summary>
        /// <returns><c>true</c>, if background color change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Reference to old value.</param>
        /// <param name="refRequestedValue">Reference to the requested value.</param>
        protected virtual bool ValidateBackgroundColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the background color changed.
        /// </summary>
        /// <param name="refOldValue">Reference to old value.</param>
        /// <param name="refNewValue">Reference the new value.</param>
        protected virtual void HandleBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
			// The listener is cast with "as", so a listener that is not an ISpaceModelListener
			// would throw a NullReferenceException here.
			if (ModelListener != null)
				(ModelListener as ISpaceModelListener).NotifyBackgroundColorChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Stores its background asset.
        /// </summary>
        protected AssetModel m_refBackgroundAsset = null;
        /// <summary>
        /// Gets or sets the background asset.
        /// </summary>
        /// <value>The background asset.</value>
        [IFWRegisterChild]
        public AssetModel BackgroundAsset
        {
            get
            {
                return m_refBackgroundAsset;
            }
            set
            {
                AssetModel refOldValue = m_refBackgroundAsset;
                if (ValidateBackgroundAssetChange(refOldValue, value))
                {
                    // Assigned before HandleBackgroundAssetChanged so the new asset receives this
                    // space's visual context.
                    m_refBackgroundAsset = value;
                    HandleBackgroundAssetChanged(refOldValue, m_refBackgroundAsset);
                    NotifyPropertyChanged("BackgroundAsset", refOldValue, value);
                    RaiseBackgroundAssetChanged(refOldValue, m_refBackgroundAsset);
                }
            }
        }

        /// <summary>
        /// Occurs when the background asset has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<AssetModel> BackgroundAssetChanged;
        /// <summary>
        /// Raises the BackgroundAssetChanged event.
        /// </summary>
        /// <param name="refOldValue">Reference to the old background asset.</param>
        /// <param name="refNewValue">Reference to the new background asset.</param>
        protected void RaiseBackgroundAssetChanged(AssetModel refOldValue, AssetModel refNewValue)
        {
            if (BackgroundAssetChanged != null)
            {
                BackgroundAssetChanged(this, new IFWPropertyChangedEventArgs<AssetModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the background asset change.
        /// </summary>
        /// <returns><c>true</c>, if background asset change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Reference to old value.</param>
        /// <param name="refRequestedValue">Reference to the requested value.</param>
        protected virtual bool ValidateBackgroundAssetChange(AssetModel refOldValue, AssetModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion

        #region Members
		/// <summary>
		/// Flat list of the space's layers, rebuilt whole on each layers collection change rather
		/// than patched.
		/// </summary>
		protected List<VisualModel> m_lstInternalVisuals = new List<VisualModel>();
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SellaNex.Presentation.Model.Visuals.SpaceModel"/> class.
        /// </summary>
        public SpaceModel()
            : base()
        {
			// Going through the setter, not the field, so the collection events are subscribed
			// from construction onward.
			this.Layers = new IFWObservableCollectionEx<LayerModel>();
            // Subscribed once here; naming of added content depends on this handler.
            this.ModelCollectionItemAdded += OnModelCollectionItemAdded;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Event handler that is raised when the layers collection has changed
        /// </summary>
        /// <param name="sender">Collection that raised changed event</param>
        /// <param name="e">Event args</param>
		private void OnLayersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change, including reset or move, rebuilds the list, so it never drifts from
            // Layers.
            UpdateInternalVisuals();
        }

        /// <summary>
        /// Occurs when a layer has been removed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnLayersItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
			if (ModelListener != null)
				(ModelListener as ISpaceModelListener).NotifyLayerRemoved(e.Item as LayerModel);

            NotifyItemRemovedFromCollection("Layers", e.Item, e.Position);
			
            // Cleared after the listener and tree are told, so they can still read the layer's old
            // context.
            if(e.Item is VisualModel) {
                (e.Item as VisualModel).VisualContext=null;
            }
        }

        /// <summary>
        /// Occurs when a layer has been added.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnLayersItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            // Context is assigned before notifying, so listeners see the layer already attached to
            // this space.
            if (e.Item is VisualModel) {
                (e.Item as VisualModel).VisualContext = this.VisualContext;
            }

			NotifyItemAddedInCollection("Layers", e.Item, e.Position);

			if (ModelListener != null)
				(ModelListener as ISpaceModelListener).NotifyLayerAdded(e.Position, e.Item as LayerModel);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the snapshot attachment file name.
        /// </summary>
        /// <returns>The snapshot file name.</returns>
        public string GetSnapshotFileName()
        {
            // Returns null when no locator or runtime service exists; callers must handle that.
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IIFWRuntimeService>())
            {
                var runtimeService = this.ServicesLocator.Resolve<IIFWRuntimeService>();
                
                string absolutePath = Path.Combine(runtimeService.RuntimeDataPath, "Snapshots");
                // The file name is the hex form of Name.GetHashCode(), e.g. a hash of 255 gives
                // "ff.jpg". String hash codes are not guaranteed stable across processes or
                // runtimes, and a null Name throws here.
                return Path.Combine(absolutePath, Name.GetHashCode().ToString("x2") + ".jpg");
            }

            return null;
        }

        /// <summary>
        /// Validates the layers change.
        /// </summary>
        /// <returns><c>true</c>, if layers change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Reference to old value.</param>
        /// <param name="refRequestedValue">Reference to the requested value.</param>
        protected virtual bool ValidateLayersChange(IFWObservableCollectionEx<LayerModel> refOldValue, IFWObservableCollectionEx<LayerModel> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the layers changed.
        /// </summary>
        /// <param name="refOldValue">Reference to old value.</param>
        /// <param name="refNewValue">Reference to the new value.</param>
        protected virtual void HandleLayersChanged(IFWObservableCollectionEx<LayerModel> refOldValue, IFWObservableCollectionEx<LayerModel> refNewValue)
        {
            // Old layers lose their context and the handlers are removed so the discarded
            // collection no longer drives this space.
            if (refOldValue != null)
            {
                foreach (LayerModel elt in refOldValue) { elt.VisualContext = null; }
                refOldValue.CollectionChanged -= OnLayersCollectionChanged;
                refOldValue.ItemRemovedWithExtendedInfos -= OnLayersItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnLayersItemAdded;
            }
            if (refNewValue != null)
            {
                refNewValue.CollectionChanged += OnLayersCollectionChanged;
                refNewValue.ItemRemovedWithExtendedInfos += OnLayersItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnLayersItemAdded;

                // Existing items of the new collection get no ItemAdded event, so their context is
                // set directly.
                foreach (LayerModel elt in refNewValue) { elt.VisualContext = this.VisualContext; }
            }
        }

        /// <summary>
        /// Handles the background asset value changed.
        /// </summary>
        /// <param name="refOldValue">Reference to old value.</param>
        /// <param name="refNewValue">Reference the new value.</param>
        protected virtual void HandleBackgroundAssetChanged(AssetModel refOldValue, AssetModel refNewValue)
        {
            // Detaching the old asset first keeps only the current background bound to this
            // space's context.
            if (refOldValue != null) { refOldValue.VisualContext = null; }
            if (refNewValue != null) { refNewValue.VisualContext = this.VisualContext; }

			if (ModelListener != null)
				(ModelListener as ISpaceModelListener).NotifyBackgroundAssetChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Called when an item is added to the model collection.
        /// </summary>
        /// <param name="refSource">Reference.</param>
        /// <param name="refArgs">Reference arguments.</param>
        protected void OnModelCollectionItemAdded(IFWTreeViewModel refSource, ModelCollectionItemAddedEventArgs refArgs)
        {
            /* Provide a unique and readable PLAYER name to the added item (if it needs a name) */
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IPlayerNamingService>())
            {
                /* Assets, collections and attachments must have a name because they can be instantiated (AssetInstance, CollectionInstance) */
                if (refArgs.ItemAdded is AssetModel || refArgs.ItemAdded is CollectionModel || refArgs.ItemAdded is AttachmentModel)
                {
                    // Only items already carrying a name are renamed; unnamed ones fall through to
                    // the second block.
                    if (!String.IsNullOrEmpty((refArgs.ItemAdded as INamedModel).Name))
                    {
                        // Layers are skipped here; returning prevents the second block from naming
                        // the same item again.
                        if (!Layers.Contains(refArgs.ItemAdded))
                        {
                            ServicesLocator.Resolve<IPlayerNamingService>().PerformNamingRecursivelyFromSpace(this, refArgs.ItemAdded as INamedModel);
                        }
                        return;
                    }
                }
            }

            /* Provide a unique and readable PLAYER name to the added item (if it needs a name) */
            if (this.ServicesLocator != null && this.ServicesLocator.HasService<IPlayerNamingService>())
            {
                /* Added item is a property value related to a visual : i.e. PenModel */
                if (refArgs.ItemAdded is VisualCollectionItemProviderModel)
                {
                    VisualCollectionItemProviderModel visualCollectionItemProviderModel = refArgs.ItemAdded as VisualCollectionItemProviderModel;

                    // The visual is cast with "as", so a visual that is not an INamedModel would
                    // throw on Name.
                    if (visualCollectionItemProviderModel.Visual != null && !String.IsNullOrEmpty((visualCollectionItemProviderModel.Visual as INamedModel).Name))
                    {
                        ServicesLocator.Resolve<IPlayerNamingService>().PerformNamingRecursivelyFromSpace(this, visualCollectionItemProviderModel.Visual);
                    }
                }
                else if (refArgs.ItemAdded is DataSourceCollectionItemProviderModel)
                {
                    DataSourceCollectionItemProviderModel dataSourceCollectionItemProviderModel = refArgs.ItemAdded as DataSourceCollectionItemProviderModel;

                    /* Added item is a visual or a property value (that is not a visual) related to a visual */
                    if (dataSourceCollectionItemProviderModel.Master != null && dataSourceCollectionItemProviderModel.Master is VisualPropertyValueModel
                        && (dataSourceCollectionItemProviderModel.Master as VisualPropertyValueModel).Composite != null)
                    {
                        // The composite visual is named, not the property value itself.
                        VisualModel vm = (dataSourceCollectionItemProviderModel.Master as VisualPropertyValueModel).Composite;
                        if (!String.IsNullOrEmpty(vm.Name))
                        {
                            ServicesLocator.Resolve<IPlayerNamingService>().PerformNamingRecursivelyFromSpace(this, vm);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates change and fixes value if needed to comply model constraints with reset behavior
        /// </summary>
        /// <param name="refOldValue">Old property value</param>
        /// <param name="refRequestedValue">Requested new property value</param>
        /// <returns>True if value is valid, false otherwise</returns>
        protected virtual bool ValidateIsAutoResetEnabledChange(bool? refOldValue, bool? refRequestedValue)
        {
            // Values arrive as nullable but IsAutoResetEnabled always passes non-null bools.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles change and fixes any data related to this change.
        /// </summary>
        /// <param name="refOldValue">Old property value</param>
        /// <param name="refNewValue">New property value</param>
        protected virtual void HandleIsAutoResetEnabledChanged(bool? refOldValue, bool? refNewValue)
        { }

        /// <summary>
        /// Handle the visual context change
        /// </summary>
        /// <param name="refOldValue">Old visual context</param>
        /// <param name="refNewValue">New visual context</param>
        protected override void HandleVisualContextChanged(VisualContext refOldValue, VisualContext refNewValue)
        {
            // Base handling runs first; then layers and background asset follow the space's new
            // context.
            base.HandleVisualContextChanged(refOldValue, refNewValue);

            // Layers is dereferenced without a null check, unlike UpdateInternalVisuals.
            foreach (LayerModel layer in Layers) { layer.VisualContext = refNewValue; }
            
            if(BackgroundAsset!=null) {BackgroundAsset.VisualContext = refNewValue;}
        }

        /// <summary>
        /// Updates the internal storage of all visuals in space
        /// </summary>
        protected void UpdateInternalVisuals()
        {
            m_lstInternalVisuals = new List<VisualModel>();

            if (Layers != null) { m_lstInternalVisuals.AddRange(this.Layers); }
        }

		/// <summary>
		/// Fills the properties from refObj
		/// </summary>
		/// <param name="refObj">Object to use for filling properties</param>
		/// <param name="refServicesLocator">Services locator used for cloning</param>
        protected override void FillPropertiesFrom(Object refObj, IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj,refServicesLocator);
			if (refObj is SpaceModel)
			{
                SpaceModel refSpaceModel = refObj as SpaceModel;
                // Cleared first so a null colour on the source leaves this copy null instead of
                // keeping its own.
                this.BackgroundColor = null;
                if (refSpaceModel.BackgroundColor != null)
                {
                    // A clone, so editing one space's colour never alters the other's.
                    this.BackgroundColor = refSpaceModel.BackgroundColor.Clone() as IFWColor;
                }

                // Same pattern as the colour: null on the source yields null here.
                this.BackgroundAsset = null;
                if (refSpaceModel.BackgroundAsset != null)
                {
                    this.BackgroundAsset = refSpaceModel.BackgroundAsset.Clone(refServicesLocator) as AssetModel;
                }

				this.IsAutoResetEnabled = refSpaceModel.IsAutoResetEnabled;

				// A fresh collection goes through the setter, so each cloned layer added below
				// triggers the added handlers and gets this space's context.
				this.Layers = new IFWObservableCollectionEx<LayerModel>();
				if (refSpaceModel.Layers != null)
				{
					foreach (LayerModel refElt in refSpaceModel.Layers)
						this.Layers.Add(refElt.Clone(refServicesLocator) as LayerModel);
				}

                // Rebuilt rather than shared so the copy owns its own extensions.
                this.ComposerExtensions = new IFWObservableCollectionEx<ComposerExtensionModel>();
                if (refSpaceModel.ComposerExtensions != null)
                {
                    foreach (var ext in refSpaceModel.ComposerExtensions)
                    {
                        // Extensions named "Notifications" are never copied to the clone.
                        if (ext.Name != "Notifications")
                            this.ComposerExtensions.Add(ext.Clone(refServicesLocator) as ComposerExtensionModel);
                    }
                }
			}
		}

        /// <summary>
        /// Removes the layer.
        /// </summary>
        /// <param name="refLayerModel">Reference layer model.</param>
        public void RemoveLayer(LayerModel refLayerModel)
        {
            // The layer is unreferenced before removal, while it is still part of Layers.
            refLayerModel.RequestUnreferenceModel(null);
            this.Layers.Remove(refLayerModel);
        }
        #endregion
    }
}
