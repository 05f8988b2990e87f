/*
 * Contract for a view model exposing a synchronized collection typed by IIFWContract and
 * IFWContainerVM, plus an event for changes to that collection; the whole interface is marked
 * [Obsolete].
 */
using System;

using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Templates;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Contracts;

namespace SellaNex.Assets.AssetViews
{
    /// <summary>
    /// @deprecated !!!!!!!!!!!! DO NOT USE !!!!!!!!!!!!!!!!!!!!!! IT WILL BE REMOVED IN THE FUTURE 
    /// </summary>
    [Obsolete]
    public interface IIFWCollectionAssetViewVM : IIFWTemplatableChild
    {
        /// <summary>
        /// Getter only, so a replacement collection is reported through ContainerInterfacesChanged
        /// rather than set from outside.
        /// </summary>
        IFWSynchronizedCollectionEx<IIFWContract, IFWContainerVM> ContainerInterfaces { get; }

        event IFWPropertyChangedEventHandler<IFWSynchronizedCollectionEx<IIFWContract, IFWContainerVM>> ContainerInterfacesChanged;
    }
}
