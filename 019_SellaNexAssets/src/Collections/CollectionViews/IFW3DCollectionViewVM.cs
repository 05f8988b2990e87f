
/*
 * Extends the base collection-change handling so that any newly attached collection starts
 * realizing items at index zero and is flagged as view-initialized, with virtualization ignored.
 */
namespace SellaNex.Assets.Collections.CollectionViews
{
	public class IFW3DCollectionViewVM : IFWCollectionViewVM
	{
        protected override void HandleCollectionChanged(IFWCollectionVM refOldValue, IFWCollectionVM refNewValue)
        {
            base.HandleCollectionChanged(refOldValue, refNewValue);

            // A null new value only gets the base handling.
            if (refNewValue != null)
            {
                refNewValue.FirstRealizedItemIndex = 0;
                refNewValue.MaxRealizedItemsCount = -1;
                refNewValue.HasBeenInitializedByView = true;
                refNewValue.IgnoreVirtualization = true;
            }
        }
	}
}
