/*
 * Declares the contract for an image asset that holds its data as a settable byte array with
 * ImageBufferChanged, plus read-only ImageWidth and ImageHeight.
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
    [IFWContractDefinition(Name = "Image")]
    [IFWViewModelInterface(Version = 1.0, Description = "IIFWImageContract")]
    public interface IIFWImageContract : IIFWMediaContract, IIFWDataContract, IIFWExportable, IIFWThumbnailable, IIFWNamedContract
    {
        #region Properties

        [IFWViewModelInterfaceProperty()]
        byte[] ImageBuffer
        {
            get;
            set;
        }


        /// <summary>
        /// ImageWidth and ImageHeight have no setters and no attributes, unlike ImageBuffer; the
        /// contract does not state how they relate to the buffer.
        /// </summary>
        int ImageWidth
        {
            get;
        }

        int ImageHeight
        {
            get;
        }

        event IFWPropertyChangedEventHandler<byte[]> ImageBufferChanged;

        #endregion //Properties
    }
}
