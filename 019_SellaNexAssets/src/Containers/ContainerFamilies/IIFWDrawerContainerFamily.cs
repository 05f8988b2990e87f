/*
 * Contract for drawer-style containers. It adds a single Position value on top of the base
 * container family.
 */
using SellaNex.Attributes;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Families;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Position is held as a string, not a number, and is hidden from the composer. This interface
    /// does not restrict which strings are accepted.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Drawer container family")]
    public interface IIFWDrawerContainerFamily : IIFWContainerFamily
    {
        #region Properties

        /// <summary>
        /// Gets / sets the position of the Drawer
        /// </summary>
        [IFWComposer(DisplayedName = "Position", IsBrowsable = false)]
        string Position { get; set; }

        #endregion
    }
}
