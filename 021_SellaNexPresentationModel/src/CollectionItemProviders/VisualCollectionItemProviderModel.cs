/*
 * Supplies collection items from a single containable visual, which shares this provider's
 * VisualContext. The Visual setter runs HandleVisualChanged, then NotifyPropertyChanged, then
 * VisualChanged. The handler signals that the provided items changed, clears the context of the
 * old visual and hands the provider's context to the new one. HandleVisualContextChanged carries
 * later context changes on to the current visual. FillPropertiesFrom copies by cloning the visual.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.CollectionItemProviders
{
    public class VisualCollectionItemProviderModel : CollectionItemProviderModel
    {
        protected SellaNex.Presentation.Model.Visuals.ContainableVisualModel m_refVisual;

        /// <summary>
        /// A composite or an resource
        /// </summary>        
        [IFWRegisterChild]
        public SellaNex.Presentation.Model.Visuals.ContainableVisualModel Visual
        {
            get
            {
                return this.m_refVisual;
            }
            set
            {
                SellaNex.Presentation.Model.Visuals.ContainableVisualModel refOldValue = this.m_refVisual;

                // Assigning the same reference does nothing: no handler, notification or event.
                if (this.m_refVisual != value)
                {
                    this.m_refVisual = value;
                    this.HandleVisualChanged(refOldValue, this.m_refVisual);
                    this.NotifyPropertyChanged("Visual", refOldValue, this.m_refVisual);
                    this.RaiseVisualChanged(refOldValue, this.m_refVisual);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Visuals.ContainableVisualModel> VisualChanged;

        protected void RaiseVisualChanged(SellaNex.Presentation.Model.Visuals.ContainableVisualModel refOldValue, SellaNex.Presentation.Model.Visuals.ContainableVisualModel refNewValue)
        {
            IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Visuals.ContainableVisualModel> evt = this.VisualChanged;
            if (evt != null)
            {
                evt(this, new IFWPropertyChangedEventArgs<SellaNex.Presentation.Model.Visuals.ContainableVisualModel>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleVisualChanged(SellaNex.Presentation.Model.Visuals.ContainableVisualModel refOldValue, SellaNex.Presentation.Model.Visuals.ContainableVisualModel refNewValue)
        {
            // Every swap, including to or from null, tells consumers that the provided items
            // changed.
            NotifyProvidedItemsChanged();

            if (refOldValue != null)
            {
                // The detached visual no longer shares this provider's context.
                refOldValue.VisualContext = null;
            }
            if (refNewValue != null)
            {
                // The new visual receives this provider's own VisualContext rather than a new
                // context of its own.
                refNewValue.VisualContext = VisualContext;
            }
        }

        protected override void HandleVisualContextChanged(VisualContext refOldValue, VisualContext refNewValue)
        {
            base.HandleVisualContextChanged(refOldValue, refNewValue);

            if (this.Visual != null)
            {
                // Keeps the visual's context equal to the provider's after the base has handled
                // the change.
                this.Visual.VisualContext = refNewValue;
            }
        }

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is VisualCollectionItemProviderModel)
            {
                SellaNex.Presentation.Model.CollectionItemProviders.VisualCollectionItemProviderModel visual_collection_item_provider_model = refObj as SellaNex.Presentation.Model.CollectionItemProviders.VisualCollectionItemProviderModel;
                // Resetting to null first means a source without a visual leaves none here, and
                // the old visual has its context cleared through the setter.
                this.Visual = null;
                if (visual_collection_item_provider_model.Visual != null)
                {
                    // The as-cast yields null if the clone is not a ContainableVisualModel.
                    this.Visual = (visual_collection_item_provider_model.Visual.Clone(refServicesLocator) as SellaNex.Presentation.Model.Visuals.ContainableVisualModel);
                }
            }
        }
    }
}
