/*
 * Group collection view control that takes nothing from its template, hands out collapsed
 * resizable group containers while items load, and mirrors the view model's ClipItems flag onto
 * ClipToBounds. On a typed-interface change the base handling runs first. Then the
 * ClipItemsChanged subscription moves from the old model to the new one, and the new model's
 * current ClipItems value is copied across.
 */
#region NameSpaces

using System.Windows;
using System.Windows.Controls;

using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.ViewControls;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Containers.ContainerControls;

#endregion

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWGroupCollectionViewVM))]
    public class IFWGroupCollectionViewControl : IFWCollectionViewControl<IFWGroupCollectionViewVM>
    {
        #region Overrides of IFWViewControl

        /// <summary>
        /// The template-part hooks are all empty, so this control keeps no references to named
        /// template parts.
        /// </summary>
        protected override void UnbindFromTemplateParts() { }

        protected override void ClearTemplateParts() { }

        protected override void GetTemplateParts() { }

        protected override void BindToTemplateParts() { }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWGroupCollectionViewVM refAssetViewVM) { }

        /// <summary>
        /// Starts the realized range at index 0 with a count of -1, and only then sets
        /// HasBeenInitializedByView. A null Collection leaves everything untouched.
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

        public override Control CreateControlForLoadingItem()
        {
            // Collapsed so the placeholder takes no layout space until it is shown.
            var refContainerControl = new IFWResizableGroupContainerControl()
            {
                Visibility = Visibility.Collapsed
            };

            return refContainerControl;
        }

        protected override void OnTypedInterfaceChanged(IFWGroupCollectionViewVM refOldValue, IFWGroupCollectionViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // Unsubscribed so a replaced model's ClipItems no longer drives this control.
                refOldValue.ClipItemsChanged -= OnClipItemsChanged;
            }

            if (refNewValue != null)
            {
                ClipToBounds = refNewValue.ClipItems;
                refNewValue.ClipItemsChanged += OnClipItemsChanged;
            }
        }

        protected void OnClipItemsChanged(object sender, MVVM.ViewModel.IFWPropertyChangedEventArgs<bool> args)
        {
            // Later ClipItems changes are applied only when a services locator exists, has a
            // runtime service registered, and that service reports design mode. Otherwise
            // ClipToBounds keeps the value copied when the model was bound.
            if (ServicesLocator != null && ServicesLocator.HasService<IIFWRuntimeService>() && ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
            {
                ClipToBounds = args.NewValue;
            }
        }

        #endregion
    }
}
