/*
 * List view collection view control with no template parts of its own. It starts its collection's
 * realized range at index 0 and supplies collapsed list-view containers as placeholders for items
 * that are still loading.
 */
#region Namespaces

using System.Windows;
using System.Windows.Controls;

using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.ViewControls;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Containers.ContainerControls;

#endregion

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWListViewCollectionViewVM))]

    public class IFWListViewCollectionViewControl : IFWDeferredCollectionViewControl<IFWListViewCollectionViewVM>
    {
        /// <summary>
        /// Sets index 0 and count -1 first, then HasBeenInitializedByView, so the flag follows the
        /// range values. Nothing happens without a Collection.
        /// </summary>
        protected override void InitializeCollectionVirtualizationProperties()
        {
            //Guard against a null collection
            if (Collection != null)
            {
                //Be able to determine the way to virtualize the collection
                Collection.FirstRealizedItemIndex = 0;
                Collection.MaxRealizedItemsCount = -1;

                //Collection can now be virtualized
                Collection.HasBeenInitializedByView = true;
            } 
        }

        protected override void BindToTemplateParts()
        {
        }

        protected override void UnbindFromTemplateParts()
        {
        }

        protected override void ClearTemplateParts()
        {
        }

        protected override void GetTemplateParts()
        {
        }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWListViewCollectionViewVM refCollectionViewVM)
        {
        }

        public override Control CreateControlForLoadingItem()
        {
            // Collapsed so the loading placeholder stays out of layout until it is made visible.
            var refContainerControl = new IFWListViewContainerControl()
            {
                Visibility = Visibility.Collapsed
            };

            return refContainerControl;
        }
    }
}
