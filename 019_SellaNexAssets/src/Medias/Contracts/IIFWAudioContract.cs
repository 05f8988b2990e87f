/*
 * Declares the contract for an audio media asset, combining the media, data, export and thumbnail
 * contracts. It exposes a read-only Duration, a settable ThumbPosition, a read-only CanSeek paired
 * with CanSeekChanged, and a Title paired with TitleChanged and GetTitle. Duration has no setter
 * here, and InitializeAudioAttributes is the member that receives a TimeSpan named for a duration.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System;

namespace SellaNex.Assets.Medias.Contracts
{
    [IFWComposer(DisplayedName = "Audio", IsBrowsable = true)]
    [IFWContractDefinition(Name = "Audio")]
    [IFWViewModelInterface(Version = 1.0, Description = "IIFWAudioContract")]
    public interface IIFWAudioContract : IIFWMediaContract, IIFWDataContract, IIFWExportable, IIFWThumbnailable
    {
        #region Properties

        [IFWComposer(DisplayedName = "Total time", IsBrowsable = true, IsReadOnly = true, Category = "Audio")]
        [IFWViewModelInterfaceProperty()]
        TimeSpan Duration
        {
            get;
        }

        [IFWComposer(DisplayedName = "Thumb position")]
        [IFWViewModelInterfaceProperty()]
        TimeSpan ThumbPosition
        {
            get;
            set;
        }

        /// <summary>
        /// CanSeek is read-only; CanSeekChanged is typed on bool, matching this property, so
        /// changes to it are announced through that event rather than a setter.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Can seek into the audio")]
        bool CanSeek
        {
            get;
        }

        /// <summary>
        /// The only member in this contract without any attribute.
        /// </summary>
        void InitializeAudioAttributes(TimeSpan timDuration);

        [IFWViewModelInterfaceEvent()]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = MVVM.ViewModel.TreeViewModel.IFWRoutingMode.Direct)]
        event IFWPropertyChangedEventHandler<bool> CanSeekChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Title sits in a second Properties region and is marked not browsable, unlike Duration.
        /// </summary>
        [IFWComposer(DisplayedName = "Title", Category= "Title", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty()]
        string Title
        {
            get;
            set;
        }

        [IFWViewModelInterfaceEvent()]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = MVVM.ViewModel.TreeViewModel.IFWRoutingMode.Direct)]
        event IFWPropertyChangedEventHandler<string> TitleChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Retrieve the default file name without the extension
        /// </summary>
        /// <returns></returns>
        [IFWViewModelInterfaceMethod(Description = "Retrieve the default file name without the extension")]
        string GetTitle();

        #endregion
    }
}
