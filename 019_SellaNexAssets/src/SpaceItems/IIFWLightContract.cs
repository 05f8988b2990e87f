/*
 * Base contract for the directional, point and spot lights: an active flag and red, green and blue
 * color channels as doubles, each with a typed change event.
 */
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.SpaceItems
{
    public interface IIFWLightContract : IIFWContract
    {
        bool IsActive { get; set; }
        double ColorRed { get; set; }
        double ColorGreen { get; set; }
        double ColorBlue { get; set; }

        event IFWPropertyChangedEventHandler<bool> IsActiveChanged;
        event IFWPropertyChangedEventHandler<double> ColorRedChanged;
        event IFWPropertyChangedEventHandler<double> ColorGreenChanged;
        event IFWPropertyChangedEventHandler<double> ColorBlueChanged;
    }
}
