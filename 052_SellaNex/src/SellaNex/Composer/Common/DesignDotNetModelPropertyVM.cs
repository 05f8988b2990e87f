/*
 * Represents a design-time property whose value lives in one part of a composite, tracking the
 * owning composite and the library item for that part. Changing the owner or the definition
 * re-resolves the library item from the owner. Changing the library item moves a "DDTMP_LI"
 * reference from the old item to the new one and refreshes the current value. Dispose clears the
 * library item so that its reference is released.
 */
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Represents a property of a compositional model.
    /// </summary>
    public class DesignDotNetModelPropertyVM : DesignModelPropertyVM
    {
        #region Properties
        #region Owner
        /// <summary>
        /// Represents the owner of this property value.
        /// </summary>
        protected IFWCompositeVM m_refOwner;
        /// <summary>
        /// Gets or sets the owner of this property value.
        /// </summary>
        /// <value>
        /// The composite owning this property value.
        /// </value>
        public IFWCompositeVM Owner
        {
            get { return this.m_refOwner; }
            set
            {
                // The old value is captured before assignment so both the handler and the event
                // receive it.
                IFWCompositeVM refOldValue = this.m_refOwner;
                if (this.m_refOwner != value)
                {
                    this.m_refOwner = value;

                    // The handler runs before the notification and the event, so by the time
                    // listeners hear of the new owner the library item has already been
                    // re-resolved.
                    HandleOwnerChanged(refOldValue, this.m_refOwner);

                    NotifyPropertyChanged("Owner");
                    RaiseOwnerChanged(refOldValue, this.m_refOwner);
                }
            }
        }
        #endregion
        #region OwnerChanged
        /// <summary>
        /// Occurs when the <see cref="Owner"/> property value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWCompositeVM> OwnerChanged;
        /// <summary>
        /// Raises the OwnerChanged event.
        /// </summary>
        /// <param name="refOldValue">Old property value.</param>
        /// <param name="refNewValue">New property value.</param>
        protected void RaiseOwnerChanged(IFWCompositeVM refOldValue, IFWCompositeVM refNewValue)
        {
            if (this.OwnerChanged != null)
                OwnerChanged(this, new IFWPropertyChangedEventArgs<IFWCompositeVM>(refOldValue, refNewValue));
        }
        #endregion
        /// <summary>
        /// Holds the owner's part matching the property type; each non-null value carries one
        /// "DDTMP_LI" reference, taken in HandleLibraryItemChanged.
        /// </summary>
        protected IFWAbstractLibraryItem m_refLibraryItem;
        public IFWAbstractLibraryItem LibraryItem
        {
            get
            {
                return m_refLibraryItem;
            }
            set
            {
                IFWAbstractLibraryItem refOldValue = m_refLibraryItem;
                // Assigning the same item again does nothing, so no extra reference is added to
                // it.
                if (m_refLibraryItem != value)
                {
                    m_refLibraryItem = value;
                    HandleLibraryItemChanged(refOldValue, this.m_refLibraryItem);
                    NotifyPropertyChanged("LibraryItem");
                    RaiseLibraryItemChanged(refOldValue, this.m_refLibraryItem);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWAbstractLibraryItem> LibraryItemChanged;
        protected void RaiseLibraryItemChanged(IFWAbstractLibraryItem refOldValue, IFWAbstractLibraryItem refNewValue)
        {
            if (this.LibraryItemChanged != null)
                LibraryItemChanged(this, new IFWPropertyChangedEventArgs<IFWAbstractLibraryItem>(refOldValue, refNewValue));
        }

        #endregion Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignDotNetModelPropertyVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        /// <param name="refOwner">The property owner.</param>
        /// <param name="refOwnerModel">The property owner model.</param>
        /// <param name="refDefinition">The property definition.</param>
        public DesignDotNetModelPropertyVM(IIFWServicesLocator refServicesLocator, IFWCompositeVM refOwner, CompositeModel refOwnerModel, DesignDotNetModelPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
            Owner = refOwner;
        }
        #endregion Constructors

        #region Methods

        protected override void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
        {
            base.HandleDefinitionChanged(refOldValue, refNewValue);
            // Re-resolves the library item only after the base class has applied the new
            // definition, so UpdateLibraryItem reads the updated state.
            UpdateLibraryItem();
        }

        protected virtual void HandleOwnerChanged(IFWCompositeVM refOldValue, IFWCompositeVM refNewValue)
        {
            UpdateLibraryItem();
        }

        protected virtual void HandleLibraryItemChanged(IFWAbstractLibraryItem refOldValue, IFWAbstractLibraryItem refNewValue)
        {
            // The reference on the previous item is released before one is taken on the new item,
            // so this property keeps at most one item referenced. The current value is then
            // re-read.
            if(refOldValue != null)
                refOldValue.RemoveReference("DDTMP_LI");
            if(refNewValue != null)
                refNewValue.AddReference("DDTMP_LI");

            UpdateCurrentValue();
        }

        protected virtual void UpdateLibraryItem()
        {
            // Without an owner there is no part to resolve, so the item is cleared, which also
            // releases its reference.
            if (Owner != null)
                LibraryItem = Owner.GetPart(ConvertPartTypes(PropertyType));
            else
                LibraryItem = null;
        }

        protected IFWCompositePartTypes ConvertPartTypes(PartEnumType ePartType)
        {
            // Any part type other than Model, Domain or Visual falls back to Domain.
            if (ePartType == PartEnumType.Model)
                return IFWCompositePartTypes.ModelComposite;
            else if (ePartType == PartEnumType.Domain)
                return IFWCompositePartTypes.Domain;
            else if (ePartType == PartEnumType.Visual)
                return IFWCompositePartTypes.Visual;
            else
                return IFWCompositePartTypes.Domain;
        }

        public override void Dispose()
        {
            // Clearing the library item goes through the setter, which removes the "DDTMP_LI"
            // reference before base disposal runs.
            LibraryItem = null;
            base.Dispose();
        }
        #endregion //Methods
    }
}
