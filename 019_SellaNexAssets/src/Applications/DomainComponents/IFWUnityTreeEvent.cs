using SellaNex.Assets.Contracts;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;
using SellaNex.Interfaces;
using SellaNex.IO;
using SellaNex.MVVM;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Applications.DomainComponents;

namespace SellaNex.Assets.Applications.DomainComponents
{
    /// <summary>
    /// <see cref="IIFWTreeViewModel"/> event callback.
    /// </summary>
    /// <param name="refSource"><see cref="IIFWTreeViewModel"/> reference.</param>
    /// <param name="refArgs"><see cref="IFWUnityTreeEventArgs"/> instance containing the event data.</param>
    public delegate void IFWUnityTreeEventHandler(IFWTreeViewModel refSource, IFWUnityTreeEventArgs refArgs);
}
