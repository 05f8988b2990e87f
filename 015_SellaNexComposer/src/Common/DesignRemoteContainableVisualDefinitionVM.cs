using SellaNex.Composer.Extensibility;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Remote visual definition that also looks up the container it is expected to sit in within a
    /// parent collection view.
    /// </summary>
    public class DesignRemoteContainableVisualDefinitionVM : DesignRemoteVisualDefinitionVM
    {
        #region Attributes

        protected DesignPartContainerDefinitionVM m_refPartContainerDefinition = null;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the parent collection view.
        /// </summary>
        /// <value>The name of the parent collection view.</value>
        public string ParentCollectionViewName
        {
            get
            {
                // Assumes the model is a RemoteContainableVisualModel; a null expected parent
                // collection gives null.
                if ((this.Model == null) || ((this.Model as RemoteContainableVisualModel).ExpectedParentCollection == null))
                {
                    return null;
                }
                else
                {
                    return (this.Model as RemoteContainableVisualModel).ExpectedParentCollection;
                }
            }
        }

        /// <summary>
        /// Gets the name of the container.
        /// </summary>
        /// <value>The name of the container.</value>
        public string ContainerName
        {
            get
            {
                // Same null rule as ParentCollectionViewName, for the expected container.
                if ((this.Model == null) || ((this.Model as RemoteContainableVisualModel).ExpectedContainer == null))
                {
                    return null;
                }
                else
                {
                    return (this.Model as RemoteContainableVisualModel).ExpectedContainer;
                }
            }
        }

        /// <summary>
        /// Gets or sets the PartContainerDefinition property.
        /// </summary>
        /// <value>The PartContainerDefinition property.</value>
        public DesignPartContainerDefinitionVM PartContainerDefinition
        {
            get { return m_refPartContainerDefinition; }
            set
            {
                DesignPartContainerDefinitionVM refPartContainerDefinition = m_refPartContainerDefinition;
                // The default check only rejects setting the same reference; subclasses may refuse
                // further changes.
                if (this.ValidatePartContainerDefinitionChange(refPartContainerDefinition, value) == true)
                {
                    m_refPartContainerDefinition = value;
                    HandlePartContainerDefinitionChanged(refPartContainerDefinition, m_refPartContainerDefinition);
                    NotifyPropertyChanged("PartContainerDefinition");
                    RaisePartContainerDefinitionChanged(refPartContainerDefinition, m_refPartContainerDefinition);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when [PartContainerDefinition changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignPartContainerDefinitionVM> PartContainerDefinitionChanged;

        /// <summary>
        /// Raises the <see cref="E:PartContainerDefinitionChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refNewValue">The reference new value.</param>
        protected void RaisePartContainerDefinitionChanged(DesignPartContainerDefinitionVM refOldValue, DesignPartContainerDefinitionVM refNewValue)
        {
            if (this.PartContainerDefinitionChanged != null)
            {
                this.PartContainerDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignPartContainerDefinitionVM>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region Constructors

        public DesignRemoteContainableVisualDefinitionVM(IIFWServicesLocator refServicesLocator, RemoteContainableVisualModel refRemoteContainableVisual)
            : base(refServicesLocator, refRemoteContainableVisual)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Validates the part container definition change according the live state, and the coherence of the requested change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refRequestedValue">The ref requested value.</param>
        /// <returns></returns>
        protected virtual bool ValidatePartContainerDefinitionChange(DesignPartContainerDefinitionVM refOldValue, DesignPartContainerDefinitionVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the part container definition changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandlePartContainerDefinitionChanged(DesignPartContainerDefinitionVM refOldValue, DesignPartContainerDefinitionVM refNewValue)
        {
            // Unregistering the old container first keeps one container definition registered at a
            // time.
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
            // The base handler runs first, so the part view is refreshed before the container.
            base.HandleRuntimeInstanceIdChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // A cleared or changed id drops the container, which unregisters it.
                this.PartContainerDefinition = null;
            }

            if (refNewValue != null)
            {
                // Both names may be null when the model does not set them; the lookup result
                // decides readiness.
                this.PartContainerDefinition = this.m_refPlayerPerspective.DesignPartsLibrary.GetContainerInfos(ParentCollectionViewName, ContainerName);
            }
        }

        protected override bool IsReadyForConsolidation()
        {
            // Needs the model, the base readiness (instance id and part view) and a resolved
            // container.
            return (this.Model != null && base.IsReadyForConsolidation() && this.PartContainerDefinition != null);
        }


        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }

}
