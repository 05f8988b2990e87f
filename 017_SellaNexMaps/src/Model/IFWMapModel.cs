using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.SystemCore;


namespace SellaNex.Maps.Model
{
    /// <summary>
    /// Class modelling a map with its data source, layers and properties
    /// </summary>
    public class IFWMapModel : IFWModel
    {
        #region MapDataFileNameChanged

        /// <summary>
        /// Backing field to MapDataFileName
        /// </summary>
        protected string m_refMapDataFileName;

        private IFWPropertyChangedEventHandler<string> m_refMapDataFileNameChangedEventHandler;

        /// <summary>
        /// Can be the file data name or the service connection string
        /// </summary>
        public string MapDataFileName
        {
            get
            {
                return m_refMapDataFileName;
            }
            set
            {
                var refOldValue = m_refMapDataFileName;

                // An equal value, including null to null, is rejected here, so nothing below runs
                // and no event fires; overrides can add further rules.
                if (ValidateMapDataFileNameChange(refOldValue, value))
                {
                    m_refMapDataFileName = value;
                    // Layers are updated before listeners hear of the change, so a handler of
                    // MapDataFileNameChanged already sees every current layer carrying the new
                    // name.
                    HandleMapDataFileNameChanged(refOldValue, m_refMapDataFileName);
                    NotifyPropertyChanged("MapDataFileName");
                    // The typed event runs after the generic notification and carries both old and
                    // new values, which the name-only notification does not.
                    RaiseMapDataFileNameChanged(refOldValue, m_refMapDataFileName);
                }
            }
        }

        /// <summary>
        /// Occurs when MapDataFileName changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> MapDataFileNameChanged
        {
            add
            {
                m_refMapDataFileNameChangedEventHandler += value;
            }
            remove
            {
                m_refMapDataFileNameChangedEventHandler -= value;
            }
        }

        /// <summary>
        /// Implements logic to raise event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseMapDataFileNameChanged(string refOldValue, string refNewValue)
        {
            if (m_refMapDataFileNameChangedEventHandler != null)
            {
                m_refMapDataFileNameChangedEventHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the future value w.r.t. given property rules.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        protected virtual bool ValidateMapDataFileNameChange(string refOldValue, string refRequestedValue)
        {
            // Uses string value equality, so assigning an equal string built separately does not
            // count as a change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the actions to perform when value changes
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleMapDataFileNameChanged(string refOldValue, string refNewValue)
        {
            // Add the MapData path to layers. It is needed so that the Layers can give us the path to the georeference files
            if (!string.IsNullOrEmpty(refNewValue) && Layers != null)
            {
                // A null or empty name is not pushed down, so layers keep the name they held
                // before the map's name was cleared.
                foreach (IFWLayerModel refLayer in Layers)
                {
                    // Only layers present now are updated here; layers added later get the name
                    // through OnLayersItemAdded.
                    refLayer.MapDataFileName = refNewValue;
                }
            }
        }
        #endregion

        #region Layers
        /// <summary>
        /// Backing field to Layers
        /// </summary>
        protected IFWObservableCollection<IFWLayerModel> m_refLayers;

        private IFWPropertyChangedEventHandler<IFWObservableCollection<IFWLayerModel>> m_refLayersChangedEventHandler;

        /// <summary>
        /// Layer list
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWObservableCollection<IFWLayerModel> Layers
        {
            get
            {
                return m_refLayers;
            }
            set
            {
                var refOldValue = m_refLayers;

                // Reference comparison: assigning the same collection instance is ignored, while a
                // different instance with the same items is a change.
                if (ValidateLayersChange(refOldValue, value))
                {
                    m_refLayers = value;
                    // The ItemAdded subscription moves from the old collection to the new one
                    // before anyone is notified, so items added from inside a LayersChanged
                    // handler still get the map's name.
                    HandleLayersChanged(refOldValue, m_refLayers);
                    NotifyPropertyChanged("Layers");
                    RaiseLayersChanged(refOldValue, m_refLayers);
                }
            }
        }

        /// <summary>
        /// Occurs when Layers changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IFWLayerModel>> LayersChanged
        {
            add
            {
                m_refLayersChangedEventHandler += value;
            }
            remove
            {
                m_refLayersChangedEventHandler -= value;
            }
        }

        /// <summary>
        /// Implements logic to raise event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseLayersChanged(IFWObservableCollection<IFWLayerModel> refOldValue, IFWObservableCollection<IFWLayerModel> refNewValue)
        {
            if (m_refLayersChangedEventHandler != null)
            {
                m_refLayersChangedEventHandler(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IFWLayerModel>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the future value w.r.t. given property rules.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        protected virtual bool ValidateLayersChange(IFWObservableCollection<IFWLayerModel> refOldValue, IFWObservableCollection<IFWLayerModel> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the actions to perform when value changes
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleLayersChanged(IFWObservableCollection<IFWLayerModel> refOldValue, IFWObservableCollection<IFWLayerModel> refNewValue)
        {
            // Unhooking the old collection keeps layers later added to a discarded collection from
            // being stamped with this map's name.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnLayersItemAdded;
            }

            if (refNewValue != null)
            {
                // Only additions are watched; layers already in the assigned collection do not
                // receive MapDataFileName at this point.
                refNewValue.ItemAdded += OnLayersItemAdded;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Backing field to Properties
        /// </summary>
        protected IFWObservableCollection<IFWMapPropertyModel> m_refProperties = new IFWObservableCollection<IFWMapPropertyModel>();

        private IFWPropertyChangedEventHandler<IFWObservableCollection<IFWMapPropertyModel>> m_refPropertiesChangedEventHandler;

        /// <summary>
        /// Properties of the map
        /// </summary>
        public IFWObservableCollection<IFWMapPropertyModel> Properties
        {
            get
            {
                return m_refProperties;
            }
            set
            {
                var refOldValue = m_refProperties;

                // Also a reference comparison; Properties starts as an empty collection, so
                // assigning a fresh empty one still counts as a change.
                if (ValidatePropertiesChange(refOldValue, value))
                {
                    m_refProperties = value;
                    HandlePropertiesChanged(refOldValue, m_refProperties);
                    NotifyPropertyChanged("Properties");
                    RaisePropertiesChanged(refOldValue, m_refProperties);
                }
            }
        }

        /// <summary>
        /// Occurs when Properties changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IFWMapPropertyModel>> PropertiesChanged
        {
            add
            {
                m_refPropertiesChangedEventHandler += value;
            }
            remove
            {
                m_refPropertiesChangedEventHandler -= value;
            }
        }

        /// <summary>
        /// Implements logic to raise event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaisePropertiesChanged(IFWObservableCollection<IFWMapPropertyModel> refOldValue, IFWObservableCollection<IFWMapPropertyModel> refNewValue)
        {
            if (m_refPropertiesChangedEventHandler != null)
            {
                m_refPropertiesChangedEventHandler(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IFWMapPropertyModel>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the future value w.r.t. given property rules.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        protected virtual bool ValidatePropertiesChange(IFWObservableCollection<IFWMapPropertyModel> refOldValue, IFWObservableCollection<IFWMapPropertyModel> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the actions to perform when value changes
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandlePropertiesChanged(IFWObservableCollection<IFWMapPropertyModel> refOldValue, IFWObservableCollection<IFWMapPropertyModel> refNewValue)
        {
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the IFWMapModel class.
        /// </summary>
        public IFWMapModel()
        {
            // Assigned through the setter rather than the field so HandleLayersChanged subscribes
            // to ItemAdded from the start; a direct field write would leave added layers without
            // the name.
            Layers = new IFWObservableCollection<IFWLayerModel>();
        }

        protected void OnLayersItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // Items that are not IFWLayerModel are skipped.
            IFWLayerModel refLayer = e.Param as IFWLayerModel;
            if (refLayer != null)
            {
                // Unlike HandleMapDataFileNameChanged, this copies the name even when it is null
                // or empty, so a layer added before a name is set receives that empty value.
                refLayer.MapDataFileName = MapDataFileName;
            }
        }
    }
}
