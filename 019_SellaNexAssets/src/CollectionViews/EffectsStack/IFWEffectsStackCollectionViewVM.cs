/*
 * View model for the effects stack collection view, tied by its attributes to the effects stack
 * container family. When a collection is attached, it configures that collection's realization
 * settings. Each child visual added afterwards has its container content relation set to Children,
 * after the base class has handled the addition.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Visuals;
using SellaNex.Attributes;
using SellaNex.Events;

namespace SellaNex.Assets.CollectionViews.EffectsStack
{
    [IFWCollectionViewDefinition(Name = "Effects stack", ContainerFamilyType = typeof(IIFWEffectsStackContainerFamily))]
    [IFWComposer(DisplayedName = "Effects stack", IsBrowsable = false)]
    public class IFWEffectsStackCollectionViewVM : IFWCollectionViewVM
    {
        public IFWEffectsStackCollectionViewVM()
        {
        }

        protected override void OnCollectionChildVisualAdded(object sender, IFWGenericEventArgs<IFWContainableVisualVM> args)
        {
            // The base handler runs first, so the content relation is applied to a visual the base
            // class has already processed.
            base.OnCollectionChildVisualAdded(sender, args);

            // Always set the container content relation to Children
            args.Param.ContainerInterface.ContainerContentRelation = ContainerContentRelations.Children;
        }

        protected override void OnCollectionChildVisualRemoved(object sender, IFWGenericEventArgs<IFWContainableVisualVM> args)
        {
            // Only the base behaviour runs on removal; the content relation set on add is not
            // reset here.
            base.OnCollectionChildVisualRemoved(sender, args);
        }

        protected override void HandleCollectionChanged(IFWCollectionVM refOldValue, IFWCollectionVM refNewValue)
        {
            base.HandleCollectionChanged(refOldValue, refNewValue);

            // A null new value means the collection was detached, so there is nothing to
            // configure; the old collection's settings are left as they are.
            if (refNewValue != null)
            {
                // These settings are applied after the base handler and start realization at index
                // 0 with IgnoreVirtualization set.
                refNewValue.FirstRealizedItemIndex = 0;
                refNewValue.MaxRealizedItemsCount = -1;
                refNewValue.HasBeenInitializedByView = true;
                refNewValue.IgnoreVirtualization = true;
            }
        }

    }
}
