using System;
using System.ComponentModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Requestors
{
    /// <summary>
    /// Interface for requestors involving URIs
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWUriRequestor", Version = 1.0)]
    public interface IIFWUriRequestor : IIFWRequestor
    {
        #region Properties

        /// <summary>
        /// Property containing the requestor's request URI
        /// Must be an absolute URI
        /// </summary>
        [Category("Component|Properties")]
        Uri Uri
        { get; set; }

        #endregion
    }
}
