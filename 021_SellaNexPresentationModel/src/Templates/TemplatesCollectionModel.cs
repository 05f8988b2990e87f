/*
 * A model that holds an observable collection of VisualTemplateModel and turns item-level changes
 * in it into model notifications. Whenever Templates is replaced, HandleTemplatesChanged moves the
 * added and removed handlers from the old collection to the new one, so only the current
 * collection reports. Each add or remove then calls NotifyItemAddedInCollection or
 * NotifyItemRemovedFromCollection with the property name "Templates", the item and its position.
 * The constructor assigns an empty collection through the setter, so the handlers are in place
 * from the start. FillPropertiesFrom swaps in a fresh collection filled with clones of the
 * source's templates.
 */
using SellaNex.Presentation.Model.Templates.Generic;

namespace SellaNex.Presentation.Model.Templates
{
    public class TemplatesCollectionModel : SellaNex.Presentation.Model.Common.AbstractModel
    {
        protected SellaNex.SystemCore.IFWObservableCollectionEx<SellaNex.Presentation.Model.Templates.Generic.VisualTemplateModel> m_lstTemplates;
        [SellaNex.MVVM.ViewModel.TreeViewModel.Attributes.IFWRegisterChildrenCollectionAttribute]
        public SellaNex.SystemCore.IFWObservableCollectionEx<SellaNex.Presentation.Model.Templates.Generic.VisualTemplateModel> Templates
        {
            get
            {
                return m_lstTemplates;
            }
            set
            {
                SellaNex.SystemCore.IFWObservableCollectionEx<SellaNex.Presentation.Model.Templates.Generic.VisualTemplateModel> refOldValue = m_lstTemplates;
                // An assignment that != does not tell apart from the current collection is turned
                // down, so no handler rewiring or notification takes place.
                if (ValidateTemplatesChange(refOldValue, value))
                {
                    m_lstTemplates = value;
                    // Handlers are moved to the new collection before listeners hear of the
                    // change.
                    this.HandleTemplatesChanged(refOldValue, m_lstTemplates);
                    this.NotifyPropertyChanged("Templates", refOldValue, value);
                    this.RaiseTemplatesChanged(refOldValue, m_lstTemplates);
                }
            } // end set
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.SystemCore.IFWObservableCollectionEx<SellaNex.Presentation.Model.Templates.Generic.VisualTemplateModel>> TemplatesChanged;
        protected void RaiseTemplatesChanged(SellaNex.SystemCore.IFWObservableCollectionEx<SellaNex.Presentation.Model.Templates.Generic.VisualTemplateModel> refOldValue, SellaNex.SystemCore.IFWObservableCollectionEx<SellaNex.Presentation.Model.Templates.Generic.VisualTemplateModel> refNewValue)
        {
            if (TemplatesChanged != null)
            {
                TemplatesChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.SystemCore.IFWObservableCollectionEx<SellaNex.Presentation.Model.Templates.Generic.VisualTemplateModel>>(refOldValue, refNewValue));
            }
        }

        public TemplatesCollectionModel()
        {
            // Assigning through the property, not the field, subscribes the handlers; the old
            // value is null, so there is nothing to detach.
            Templates = new SellaNex.SystemCore.IFWObservableCollectionEx<SellaNex.Presentation.Model.Templates.Generic.VisualTemplateModel>();
        }

        protected void OnTemplatesItemRemoved(object sender, SellaNex.SystemCore.IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            // Relays the collection's removal, with the item and its former position, as a model
            // notification under the name "Templates".
            this.NotifyItemRemovedFromCollection("Templates", e.Item, e.Position);
        }

        protected void OnTemplatesItemAdded(object sender, SellaNex.SystemCore.IFWItemAddedWithExtendedInfosEventArgs e)
        {
            // Relays an addition the same way, with the item and the position where it was
            // inserted.
            this.NotifyItemAddedInCollection("Templates", e.Item, e.Position);
        }



        protected virtual bool ValidateTemplatesChange(SellaNex.SystemCore.IFWObservableCollectionEx<SellaNex.Presentation.Model.Templates.Generic.VisualTemplateModel> refOldValue, SellaNex.SystemCore.IFWObservableCollectionEx<SellaNex.Presentation.Model.Templates.Generic.VisualTemplateModel> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleTemplatesChanged(SellaNex.SystemCore.IFWObservableCollectionEx<SellaNex.Presentation.Model.Templates.Generic.VisualTemplateModel> refOldValue, SellaNex.SystemCore.IFWObservableCollectionEx<SellaNex.Presentation.Model.Templates.Generic.VisualTemplateModel> refNewValue)
        {
            if (refOldValue != null)
            {
                // Detaching the old collection stops it from sending changes into this model after
                // it has been replaced.
                refOldValue.ItemRemovedWithExtendedInfos -= this.OnTemplatesItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= this.OnTemplatesItemAdded;
            }
            if (refNewValue != null)
            {
                // Both handlers are attached to the new collection, so later adds and removes on
                // it are reported.
                refNewValue.ItemRemovedWithExtendedInfos += this.OnTemplatesItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += this.OnTemplatesItemAdded;
            }
        }

        protected override void FillPropertiesFrom(object refObj, SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is TemplatesCollectionModel)
            {
                TemplatesCollectionModel templateModel= refObj as TemplatesCollectionModel;

                // A new collection is assigned through the setter before any item is added, so the
                // handlers are attached while the clones go in.
                Templates = new SellaNex.SystemCore.IFWObservableCollectionEx<VisualTemplateModel>();
                // A source with a null collection leaves this model with an empty collection, not
                // null.
                if (templateModel.Templates != null)
                {
                    foreach (VisualTemplateModel visual in templateModel.Templates)
                        Templates.Add(visual.Clone(refServicesLocator) as VisualTemplateModel);
                }
            }
        }

    }

}
