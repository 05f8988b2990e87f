/*
 * Handler signature for container manipulation tree events.
 */
using System.Runtime.CompilerServices;

using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Containers
{
    public delegate void IFWManipulationContainerTreeEventHandler(IFWTreeViewModel refSource, IFWManipulationContainerTreeEventArgs e);
}
