/*
 * Contract for items that can carry a thumbnail. It declares CreateThumb together with flags for
 * the creating and created states, size properties, and three events. The created and failed
 * events carry IFWThumbnailGenerationInfos, while the invalidation event carries no data.
 */
using System;
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Features.Contracts
{
    [IFWContractDefinition(Name = "Thumbnailable")]
    [IFWComposer(DisplayedName = "Thumbnailable", Description = "Contract for all items which can have a thumbnail")]
    public interface IIFWThumbnailable : IIFWContract
    {
        #region Public properties

            /// <summary>
            /// The thumbnail is read-only in this contract, unlike the size and state properties,
            /// which all have setters.
            /// </summary>
            [IFWComposer(DisplayedName = "Thumbnail", Description = "The thumbnail of the asset")]
            Uri Thumbnail { get; }

            /// <summary>
            /// Width and height are integers, so thumbnail sizes are whole numbers.
            /// </summary>
            [IFWComposer(DisplayedName = "Thumbnail width", Description = "The width of the thumbnail")]
            int ThumbnailWidth { get; set; }

            [IFWComposer(DisplayedName = "Thumbnail height", Description = "The height of the thumbnail")]
            int ThumbnailHeight { get; set; }

            [IFWComposer(DisplayedName = "Is thumbnail creating", Description = "Indicates if the thumbnail is creating")]
            bool IsThumbnailCreating { get; set; }

            [IFWComposer(DisplayedName = "Is thumbnail created", Description = "Indicates if the thumbnail is created")]
            bool IsThumbnailCreated { get; set; }

        #endregion

        #region Public methods

            /// <summary>
            /// Part of the view model interface, so it can be called through that interface as well
            /// as directly.
            /// </summary>
            [IFWViewModelInterfaceMethod(Description = "Create the Thumbnail of the asset")]
            void CreateThumb();

        #endregion

        #region Events

            [IFWViewModelInterfaceEvent(Description = "Indicate that the thumbnail has been created")]
            event EventHandler<IFWThumbnailGenerationInfos> ThumbnailCreated;

            [IFWViewModelInterfaceEvent(Description = "Indicate that the creation of the thumbnail has failed")]
            event EventHandler<IFWThumbnailGenerationInfos> ThumbnailFailed;

            /// <summary>
            /// Uses a plain EventHandler, so subscribers receive no generation info, unlike the
            /// created and failed events.
            /// </summary>
            [IFWViewModelInterfaceEvent(Description = "Indicate that the thumbnail needs to be changed")]
            event EventHandler ThumbnailInvalidated;

        #endregion
    }
}
