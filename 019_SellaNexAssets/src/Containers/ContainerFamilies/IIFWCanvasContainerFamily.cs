/*
 * Contract for containers placed on a canvas by absolute position and size. Top and Left give the
 * offset, and Width and Height give the extent.
 */
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Interfaces;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    [IFWContainerFamilyDefinition(Name="Canvas container family")]
    public interface IIFWCanvasContainerFamily : IIFWContainerFamily
    {
        #region Properties

            /// <summary>
            /// These four values carry no composer attributes and have no change events in this
            /// contract.
            /// </summary>
            double Top { get; set; }

            double Left { get; set; }

            double Width { get; set; }
            
            double Height { get; set; }
        
        #endregion
    }
}
