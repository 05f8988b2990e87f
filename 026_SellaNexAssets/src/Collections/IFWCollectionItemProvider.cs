/*
 * Declares the callback through which a collection item provider answers a query for visuals.
 */
using System.Collections.Generic;

using SellaNex.Assets.Common;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Templates.Generic;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections
{
    /// <summary>
    /// nQueryId tells which query is being answered, eResult gives its outcome, and nStartIndex
    /// gives the position of the first visual in lstVisuals.
    /// </summary>
    public delegate void CollectionItemRetrievedDelegate(long nQueryId, IFWCollectionItemProviderVM refProvider,
                                                             GetDataResults eResult, long nStartIndex,
                                                             List<IFWContainableVisualVM> lstVisuals);
}
