using SellaNex.Assets.Assets;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System;
using System.ComponentModel;

namespace SellaNex.Assets.AssetViews
{
    /// <summary>
    /// Defines an IFW asset view.
    /// IFW asset view are views used on the server side to hold all the
    /// bindings and custom properties.
    /// This is necessary so it can be exported.
    /// </summary>
    public abstract class IFWAssetViewVM: IFWAbstractContainableViewVM
    {
        #region Properties
        /// <summary>
        /// Gets the infos associated with the AssetVM type.
        /// Theses informations are static for a specific type.
        /// </summary>
        [Browsable(false)]
        public override IFWLibraryItemInfos Infos
        {
            get
            {
                // The infos are looked up from the runtime type, so each derived view reports the
                // infos of its own concrete type rather than holding per-instance data.
                return IFWAssetViewInfos.GetInfosForType(GetType());
            }
        }

        /// <summary>
        /// Gets the type of contract that is exposed by the asset associated with this view.
        /// </summary>
        public abstract Type ContractType
        {
            get;
        }

        /// <summary>
        /// Gets or sets a value indicating whether snapshots of this view can be taken.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(Description = "Indicates if snapshot of this view can be taken or not", DisplayedName = "Enable snapshots", Category = "Snapshot", IsBrowsable = false)]
        public override Boolean IsSnapshotEnabled
        {
            get
            {
                // This override only adds attributes for the view model interface and the
                // composer; get and set still go straight to the base implementation.
                return base.IsSnapshotEnabled;
            }

            set
            {
                base.IsSnapshotEnabled = value;
            }
        }

        /// <summary>
        /// Gets the composite part type of this view.
        /// </summary>
        public override IFWCompositePartTypes PartType
        {
            get
            {
                // Every asset view reports itself as a visual composite part.
                return IFWCompositePartTypes.Visual;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of the <see cref="SellaNex.Assets.AssetViews.IFWAssetViewVM"/> class.
        /// </summary>
        protected IFWAssetViewVM() : base()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Assigns the domain component of this view.
        /// </summary>
        /// <param name="refDomainComponent">The domain component to assign.</param>
        public abstract void SetDomainComponent(IFWDomainComponentVM refDomainComponent);

        /// <summary>
        /// Gets the domain component of this view.
        /// </summary>
        /// <returns>The domain component.</returns>
        public abstract IFWDomainComponentVM GetDomainComponent();

        /// <summary>
        /// Prepare the exported view for an hosting object which domain component is represented by a ressource.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="SellaNex.Assets.Containers.IFWContainerVM"/> which define the hosting object.</typeparam>
        /// <param name="strContainerName">The container name to create.</param>
        /// <param name="refDomainComponent">The domain component represented by a ressource to host as child.</param>
        /// <returns>The <see cref="SellaNex.Assets.Common.IFWAbstractContainableViewVM"/> defined to represent the <paramref name="refDomainComponent"/>.</returns>
        protected virtual T PrepareHostForChildDomainComponent<T>(String strContainerName, IFWDomainComponentVM refDomainComponent) where T : IFWContainerVM, new()
        {
            IIFWAssetViewsLibrary refAssetViewLibrary = ServicesLocator.Resolve<IIFWAssetViewsLibrary>();

            // When the library has no default asset view for this domain component, no host is
            // built and null is returned.
            IFWAssetViewInfos refAssetViewInfos = refAssetViewLibrary.GetDefaultAssetViewsForDomainComponent(refDomainComponent);

            if (refAssetViewInfos != null)
            {
                T refNewHost = new T();

                // The locator is passed to the constructor and also set on the property, so the
                // new asset has it either way.
                IFWAssetVM refNewAssetVM = new IFWAssetVM(ServicesLocator);
                refNewAssetVM.ServicesLocator = ServicesLocator;

                // The domain component is assigned before the view is created and attached, so the
                // asset already holds its data when the view is set.
                refNewAssetVM.DomainComponent = refDomainComponent;

                refNewAssetVM.AssetView = refAssetViewLibrary.Create(refAssetViewInfos);

                // Asset and host reference each other: the asset points to its container here and
                // the host shows the asset as its visual just below.
                refNewAssetVM.ContainerInterface = refNewHost;

                refNewHost.Visual = refNewAssetVM;

                return refNewHost;
            }

            return null;
        }
        #endregion
    }

    /// <summary>
    /// Provides support for domain component typing in the AssetViewVM.
    /// The generic type is provided to specify the contract being used by the model.
    /// </summary>
    /// <typeparam name="T">The type of domain component supported by the view model.</typeparam>
    public abstract class IFWAssetViewVM<T> : IFWAssetViewVM
        where T : class, IIFWContract
    {
        #region Attributes
        /// <summary>
        /// Represents the domain component being associated with the asset.
        /// </summary>
        protected T m_refDomainComponent = null;
        #endregion // Attributes

        #region Properties
        /// <summary>
        /// Gets the type of contract that is exposed by the asset associated with this view.
        /// </summary>
        public override Type ContractType
        {
            get
            {
                // The contract type is the generic argument, which SetDomainComponent uses to
                // check assignments.
                return typeof(T);
            }
        }

        /// <summary>
        /// Gets or sets the domain component.
        /// </summary>
        [Browsable(false)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual T DomainComponent
        {
            get
            {
                return m_refDomainComponent;
            }

            set
            {
                T refOldValue = m_refDomainComponent;

                // As with effects, the default validation passes only a different reference, so
                // setting the same component again raises nothing.
                if (ValidateDomainComponentChange(refOldValue, value))
                {
                    // The update order matches the other setters: field, derived hook, property
                    // notification, then the typed event.
                    m_refDomainComponent = value;
                    HandleDomainComponentChanged(refOldValue, m_refDomainComponent);
                    NotifyPropertyChanged("DomainComponent");
                    RaiseDomainComponentChanged(refOldValue, m_refDomainComponent);
                }
            }
        }

        /// <summary>
        /// Event raised when the DomainComponent property has been changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<T> DomainComponentChanged;

        /// <summary>
        /// Triggers the DomainComponentChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseDomainComponentChanged(T refOldValue, T refNewValue)
        {
            // Copying to a local keeps the null check and the call on the same delegate.
            var eTemporary = DomainComponentChanged;

            if (eTemporary != null)
            {
                eTemporary(this, new IFWPropertyChangedEventArgs<T>(refOldValue, refNewValue));
            }
        }
        #endregion //Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the IFWAssetViewVM class.
        /// </summary>
        public IFWAssetViewVM(): base()
        { } 
        #endregion // Constructors

        #region Protected methods
        /// <summary>
        /// Determines if a change on DomainComponent is possible.
        /// </summary>
        /// <param name="refOldValue">The current value.</param>
        /// <param name="refRequestedValue">The new requested value.</param>
        /// <returns>TRUE if the modification can be done, otherwise RETURN FALSE.</returns>
        protected virtual Boolean ValidateDomainComponentChange(T refOldValue, T refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        ///<summary>
        /// Handles a change on the DomainComponent property.
        ///</summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleDomainComponentChanged(T refOldValue, T refNewValue)
        {
            // Empty, the derived class is reponsible for override this method.
        }        
        #endregion

        #region IFWAssetViewVM implementation

        public override void SetDomainComponent(IFWDomainComponentVM refDomainComponent)
        {
            // Null is allowed and clears the component; a non-null value must inherit the contract
            // type, otherwise an exception is thrown before any state changes.
            if (refDomainComponent != null &&
                !IFWTypeHelper.IsInheritingType(refDomainComponent.GetType(), ContractType))
            {
                throw new Exception("Cannot assign a domain component with type " + refDomainComponent.GetType() + " to an instance of " + GetType());
            }

            // Casting through object allows conversion to the generic parameter; the check above
            // ensures the type matches.
            DomainComponent = (T)(object)refDomainComponent;
        }

        public override IFWDomainComponentVM GetDomainComponent()
        {
            // When the component does not derive from IFWDomainComponentVM, this returns null
            // rather than throwing.
            return DomainComponent as IFWDomainComponentVM;
        }

        #endregion

        #region Disposal
        /// <summary>
        /// Releases the domain component and the base resources.
        /// </summary>
        public override void Dispose()
        {
            // Clearing the component through the property runs the change hook and raises the
            // events, so listeners can release the old component before the base is disposed.
            DomainComponent = null;
            base.Dispose();
        }
        #endregion
    }
}
