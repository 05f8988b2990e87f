using System;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Medias.Contracts
{
    /// <summary>
    /// Defintion de l'asset video
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWVideoContract", Version = 1.0)]
    [IFWContractDefinition(Name = "Video")]
    [IFWComposer(IsBrowsable = true, DisplayedName = "Video")]
    public interface IIFWVideoContract : IIFWMediaContract, IIFWExportable, IIFWNamedContract, IIFWThumbnailable
    {
        /// <summary>
        /// Gets the duration.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(IsBrowsable = true, IsReadOnly = true, Category = "Video", DisplayedName = "Total time")]
        TimeSpan Duration { get; }

        /// <summary>
        /// Gets the width of the video.
        /// </summary>
        /// <value>
        /// The width of the video.
        /// </value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Video width")]
        int VideoWidth { get; }

        /// <summary>
        /// Gets the height of the video.
        /// </summary>
        /// <value>
        /// The height of the video.
        /// </value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Video height")]
        int VideoHeight { get; }

        /// <summary>
        /// Gets or sets the thumb position.
        /// </summary>
        /// <value>
        /// The thumb position.
        /// </value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Thumb position")]
        TimeSpan ThumbPosition { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance can seek.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can seek; otherwise, <c>false</c>.
        /// </value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Can seek into the video")]
        bool CanSeek { get; }

        /// <summary>
        /// Gets a value indicating whether this instance pending continuous play.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance pending continuous play; otherwise, <c>false</c>.
        /// </value>
        bool IsContineousPlayPending { get; }

        /// <summary>
        /// Initializes the video attributes.
        /// </summary>
        /// <param name="timDuration">Duration of the media file.</param>
        /// <param name="nNativeWidth">Native width of media file.</param>
        /// <param name="nNativeHeight">Native height of media file.</param>
        void InitializeVideoAttributes(TimeSpan timDuration, int nNativeWidth, int nNativeHeight);


        /// <summary>
        /// Permet de demander à changer dynamiquement le contenu, 
        /// tout en introduisant des instructions liées au contrôle des medias
        /// </summary>
        /// <remarks>
        /// Peut être généralisable à d'autres assets si on déplace cet élément de l'interface dans IIFWMediaContract
        /// </remarks>
        [IFWViewModelInterfaceMethod(Description = "Change content with media control.")]
        void ChangeContentWithMediaControl([IFWComposer(DisplayedName = "URI")] [IFWViewModelInterfaceMethodArgument(Description = "URI")] Uri refContent, [IFWComposer(DisplayedName = "Reset media")] bool bContinuePlaying);
        
        /// <summary>
        /// Occurs when can seek changed.
        /// </summary>
        [IFWViewModelInterfaceEvent]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        event IFWPropertyChangedEventHandler<bool> CanSeekChanged;
    }
}
