/*
 * Contract for containers placed on a map by geographic coordinates and a heading. Latitude,
 * Longitude and Heading each have a matching change event, so views can follow a container as it
 * moves or turns.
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
    [IFWContainerFamilyDefinition(Name = "Map container family")]
    public interface IIFWMapContainerFamily : IIFWContainerFamily
    {
        #region Properties

            [IFWComposer(DisplayedName = "Latitude", IsBrowsable = true)]
            IFWLatitude Latitude { get; set; }

            [IFWComposer(DisplayedName = "Longitude", IsBrowsable = true)]
            IFWLongitude Longitude { get; set; }

            /// <summary>
            /// Heading appears in the composer under the name Orientation, so the displayed name
            /// differs from the property name.
            /// </summary>
            [IFWComposer(DisplayedName = "Orientation", IsBrowsable = true)]
            double Heading { get; set; }
        
        #endregion

        #region Events

            event IFWPropertyChangedEventHandler<IFWLatitude> LatitudeChanged;
            event IFWPropertyChangedEventHandler<IFWLongitude> LongitudeChanged;
            event IFWPropertyChangedEventHandler<double> HeadingChanged;
        
        #endregion
    }
}
