using System.ComponentModel;
using SellaNex.Interfaces;

namespace SellaNex.MVVM.Contracts
{
    /// <summary>
    /// Contract of a view model: it notifies its property changes and is shared through
    /// references.
    /// </summary>
    public interface IIFWViewModel : IIFWReferencable, INotifyPropertyChanged
    {
    }
}
