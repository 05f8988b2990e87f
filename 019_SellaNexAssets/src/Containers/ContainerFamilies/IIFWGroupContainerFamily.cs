using System.ComponentModel;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Interfaces;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.Families;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;

using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;

namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// Family of 3D group containers with a position, a size, an orientation and two view angles.
    /// </summary>
    [IFWContainerFamilyDefinition(Name = "Group container family")]
    public interface IIFWGroupContainerFamily : IIFWContainerFamily
    {
        #region Properties

        /// <summary>
        /// Gets or sets the current horizontal position.
        /// </summary>
        [IFWComposer(DisplayedName = "X", Description = "Current horizontal position of the container")]
        double X { get; set; }
                
        /// <summary>
        /// Gets or sets the current vertical position.
        /// </summary>
        [IFWComposer(DisplayedName = "Y", Description = "Current vertical position of the container")]
        double Y { get; set; }

        /// <summary>
        /// Gets or sets the current depth position.
        /// </summary>
        [IFWComposer(DisplayedName = "Z", Description = "Current depth position of the container")]
        double Z { get; set; }

        /// <summary>
        /// Gets or sets the container's width.
        /// </summary>
        [IFWComposer(DisplayedName = "Width", Description = "Current width of the container")]
        double Width { get; set; }

        /// <summary>
        /// Gets or sets the container's height.
        /// </summary>
        [IFWComposer(DisplayedName = "Height", Description = "Current height of the container")]
        double Height { get; set; }

        /// <summary>
        /// Gets or sets the orientation.
        /// </summary>
        [IFWComposer(DisplayedName = "Orientation", IsBrowsable = true)]
        double Orientation { get; set; }

        /// <summary>
        /// Gets or sets the vertical view angle.
        /// </summary>
        [IFWComposer(DisplayedName = "Vertical view angle", IsBrowsable = true)]
        double VerticalViewAngle { get; set; }

        /// <summary>
        /// Gets or sets the horizontal view angle.
        /// </summary>
        [IFWComposer(DisplayedName = "Horizontal view angle", IsBrowsable = true)]
        double HorizontalViewAngle { get; set; }

        #endregion

        #region Events

            /// <summary>
            /// Each event below matches the property with the same name and is raised when it
            /// changes.
            /// </summary>
            event IFWPropertyChangedEventHandler<double> XChanged;
            event IFWPropertyChangedEventHandler<double> YChanged;
            event IFWPropertyChangedEventHandler<double> ZChanged;
            event IFWPropertyChangedEventHandler<double> WidthChanged;
            event IFWPropertyChangedEventHandler<double> HeightChanged;
            event IFWPropertyChangedEventHandler<double> OrientationChanged;
            event IFWPropertyChangedEventHandler<double> VerticalViewAngleChanged;
            event IFWPropertyChangedEventHandler<double> HorizontalViewAngleChanged;
        
        #endregion
    }
}
