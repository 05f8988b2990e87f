/*
 * Scroll collection view control that holds a reference to the PART_ScrollCollectionItemsHost
 * template part and otherwise relies on its base class. It sets none of the collection's
 * realized-range properties itself.
 */
#region NameSpaces

using System.Windows;
using System.Windows.Controls;

using SellaNex.Helpers;
using SellaNex.Attributes;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.ViewControls;
using SellaNex.Assets.Collections.CollectionViews;

#endregion

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWScrollCollectionViewVM))]
    public class IFWScrollCollectionViewControl : IFWDeferredCollectionViewControl<IFWScrollCollectionViewVM>
    {
        #region Internal Properties

        protected IFWScrollCollectionItemsHost m_refPARTScrollCollectionItemsHost;

        #endregion
        #region Overrides of IFWViewControl

        protected override void BindToTemplateParts()
        {
        }

        protected override void UnbindFromTemplateParts()
        {
        }

        protected override void ClearTemplateParts()
        {
            // Dropped when template parts are cleared so the control does not keep a host from a
            // replaced template.
            m_refPARTScrollCollectionItemsHost = null;
        }

        protected override void GetTemplateParts()
        {
            // Null when the template has no such part or the part is of another type, because of
            // the as cast.
            m_refPARTScrollCollectionItemsHost = GetTemplateChild("PART_ScrollCollectionItemsHost") as IFWScrollCollectionItemsHost;
        }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWScrollCollectionViewVM refCollectionViewVM)
        {
        }

        /// <summary>
        /// Left empty, so FirstRealizedItemIndex, MaxRealizedItemsCount and
        /// HasBeenInitializedByView are not set by this control.
        /// </summary>
        protected override void InitializeCollectionVirtualizationProperties()
        {
        }

        #endregion
    }
}
