/*
 * Configures a canvas-style collection view whose template-part hooks and view-model initializer
 * do nothing. Its only real setup is the collection's realized range: start index 0, maximum count
 * -1, and a flag marking the collection as set up by its view. Its loading placeholder is an empty
 * canvas container that starts collapsed.
 */
#region Using Directives
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

using SellaNex.MVVM.ViewModel;

using SellaNex.Assets.ViewControls;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Events;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerControls;
#endregion

namespace SellaNex.Assets.Collections.CollectionViewControls
{
	[IFWViewControlDefinition (InterfaceType = typeof(IFWCanvasCollectionViewVM))]

	public class IFWCanvasCollectionViewControl : IFWCollectionViewControl<IFWCanvasCollectionViewVM>
	{
		#region Overridden Methods

        /// <summary>
        /// These four template-part overrides and the view-model initializer are empty, so this
        /// control reads nothing from its template.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
           
        }

        protected override void ClearTemplateParts()
        {
            
        }

        protected override void GetTemplateParts()
        {
            
        }

        protected override void BindToTemplateParts()
        {
            
        }

		protected override void InitializeTemplatePartsFromAssetViewVM (IFWCanvasCollectionViewVM refAssetViewVM)
		{
            
		}

		protected override void InitializeCollectionVirtualizationProperties()
		{
			// With no collection attached nothing is set, and HasBeenInitializedByView keeps its
			// previous value.
			if (Collection != null)
			{
				Collection.FirstRealizedItemIndex = 0;
				Collection.MaxRealizedItemsCount = -1;
                Collection.HasBeenInitializedByView = true;
            }
		}

		public override Control CreateControlForLoadingItem()
		{
			// We have a special loading item...
			IFWCanvasContainerControl refContainer = new IFWCanvasContainerControl();
			// Collapsed means the placeholder takes no layout space and is not drawn until
			// something changes its visibility.
			refContainer.Visibility = System.Windows.Visibility.Collapsed;
			return refContainer;
		}
		#endregion
	}
}
