using System;
using System.Windows;
using System.Windows.Media.Media3D;

using SellaNex.Attributes;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.Families;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;

using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Family of containers inside a scrollable 3D collection that can be brought into focus.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Scrollable 3D container family")]
    public interface IIFWScrollable3DContainerFamily : IIFWContainerFamily
    {
        #region Properties

        /// <summary>
        /// Gets / sets the focus state of the container
        /// </summary>
        bool IsFocused { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the container needs to be placed in the center of the screen.
        /// </summary>
        event EventHandler ScrollIntoFocusRequested;

        /// <summary>
        /// These two events mark the container entering and leaving focus.
        /// </summary>
        event IFWTreeEventHandler MovedIntoFocus;
        event IFWTreeEventHandler MovedOutOfFocus;

        #endregion

    }
}
