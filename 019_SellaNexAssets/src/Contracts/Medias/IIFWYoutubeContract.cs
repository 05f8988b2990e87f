/*
 * Media contract for YouTube content, identified by the single string YoutubeURLOrID. How that
 * string is interpreted is left to implementations.
 */
using System;

using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Contracts.Medias
{
    [IFWComposer(DisplayedName = "YouTube", IsBrowsable = true)]
    [IFWContractDefinition(Name = "YouTube")]
    [IFWViewModelInterface(Version = 1.0, Description = "IIFWYoutubeContract")]
    public interface IIFWYoutubeContract : IIFWMediaContract
    {
        #region Public properties

        string YoutubeURLOrID { get; set; }

        #endregion
    }
}
