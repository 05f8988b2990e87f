using SellaNex.Common;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Interfaces
{
    /// <summary>
    /// Represents a view model which own an icon.
    /// </summary>
    public interface IIFWIconable
    {
        #region Attributes

        /// <summary>
        /// Gets the view model icon.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        IFWIcon Icon { get; }

        #endregion
    }
}
