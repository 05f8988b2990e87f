/*
 * A remote visual model that adds only a constant marker name and takes all other behavior from
 * RemoteVisualModel.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using System.Windows;

namespace SellaNex.Presentation.Model.Remoting
{
    public class RemoteSpaceModel : RemoteVisualModel
    {
        public const string c_strCurrentRemoteSpace = "[CurrentRemoteSpace]";
    }
}
