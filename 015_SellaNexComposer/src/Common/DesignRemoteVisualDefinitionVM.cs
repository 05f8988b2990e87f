using SellaNex.Composer.Extensibility;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Remote composite definition that also looks up the part view matching the remote model's
    /// expected visual.
    /// </summary>
    public class DesignRemoteVisualDefinitionVM : DesignRemoteCompositeDefinitionVM
    {
        #region Attributes

        protected DesignPartViewDefinitionVM m_refPartViewDefinition = null;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the visual.
        /// </summary>
        /// <value>The name of the visual.</value>
        public string VisualName
        {
            get
            {
                if (this.Model == null)
                {
                    return null;
                }
                else
                {
                    // Assumes the model is a RemoteVisualModel; any other model type makes the
                    // cast null and throws here.
                    return (this.Model as RemoteVisualModel).ExpectedVisual;
                }
            }
        }

        /// <summary>
        /// Gets or sets the PartViewDefinition property.
        /// </summary>
        /// <value>The PartViewDefinition property.</value>
        public DesignPartViewDefinitionVM PartViewDefinition
        {
            get { return m_refPartViewDefinition; }
            set
            {
                DesignPartViewDefinitionVM refOldPartViewDefinition = m_refPartViewDefinition;
                // The default check only rejects setting the same reference; subclasses may refuse
                // further changes.
                if (this.ValidatePartViewDefinitionChange(refOldPartViewDefinition, value) == true)
                {
                    m_refPartViewDefinition = value;
                    HandlePartViewDefinitionChanged(refOldPartViewDefinition, m_refPartViewDefinition);
                    NotifyPropertyChanged("PartViewDefinition");
                    RaisePartViewDefinitionChanged(refOldPartViewDefinition, m_refPartViewDefinition);
                }
            }
        }
        #endregion
        #region Events

        /// <summary>
        /// Occurs when [PartViewDefinition changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignPartViewDefinitionVM> PartViewDefinitionChanged;

        /// <summary>
        /// Raises the <see cref="E:PartViewDefinitionChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaisePartViewDefinitionChanged(DesignPartViewDefinitionVM refOldValue, DesignPartViewDefinitionVM refNewValue)
        {
            if (this.PartViewDefinitionChanged != null)
            {
                this.PartViewDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignPartViewDefinitionVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region Constructors

        public DesignRemoteVisualDefinitionVM(IIFWServicesLocator refServicesLocator, RemoteVisualModel refRemoteVisual)
            : base(refServicesLocator, refRemoteVisual)
        {
        }

        #endregion
        #region Methods

        /// <summary>
        /// Validates the part view definition change according the live state, the coherence of the change
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refRequestedValue">The ref requested value.</param>
        /// <returns></returns>
        protected virtual bool ValidatePartViewDefinitionChange(DesignPartViewDefinitionVM refOldValue, DesignPartViewDefinitionVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the part view model change and update the source if needed
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandlePartViewDefinitionChanged(DesignPartViewDefinitionVM refOldValue, DesignPartViewDefinitionVM refNewValue)
        {
            // Unregistering the old view before registering the new one keeps exactly one part
            // view registered.
            if (refOldValue != null)
            {
                UnregisterPartDefinition(refOldValue);
            }

            if (refNewValue != null)
            {
                RegisterPartDefinition(refNewValue);
            }
        }

        /// <summary>
        /// Handles the runtime instance id changed.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refNewValue">The reference new value.</param>
        protected override void HandleRuntimeInstanceIdChanged(object refOldValue, object refNewValue)
        {
            // The base handler runs first so its own bookkeeping for the id is done before views
            // are looked up.
            base.HandleRuntimeInstanceIdChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // A cleared or changed id drops the current view, which unregisters it.
                this.PartViewDefinition = null;
            }

            // Layers and collections both resolve to collection views, spaces to screen views;
            // other model types leave no view.
            if (refNewValue != null)
            {
                // the visual type id corresponding to instance
                if (this.Model is RemoteAssetModel)
                {
                    this.PartViewDefinition = this.m_refPlayerPerspective.DesignPartsLibrary.GetAssetViewInfos(VisualName);
                }
                else if (this.Model is RemoteLayerModel)
                {
                    this.PartViewDefinition = this.m_refPlayerPerspective.DesignPartsLibrary.GetCollectionViewInfos(VisualName);
                }
                else if (this.Model is RemoteCollectionModel)
                {
                    this.PartViewDefinition = this.m_refPlayerPerspective.DesignPartsLibrary.GetCollectionViewInfos(VisualName);
                }
                else if ((this.Model is RemoteSpaceModel))
                {
                    this.PartViewDefinition = this.m_refPlayerPerspective.DesignPartsLibrary.GetScreenViewInfos(VisualName);
                }
            }
        }

        protected override bool IsReadyForConsolidation()
        {
            // Also requires a matching part view; a failed library lookup keeps this definition
            // from consolidating.
            return (this.Model != null && base.IsReadyForConsolidation() && this.PartViewDefinition != null);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
