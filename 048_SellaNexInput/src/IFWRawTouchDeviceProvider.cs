/*
 * Defines what a raw touch source must offer: attaching to and detaching from a WPF window
 * together with its HwndSource, accepting a preferred acquisition delay, and reporting contacts
 * through a detailed event and a simple event. A separate interface exposes a settable flag for
 * forcing mouse usage.
 */
using System.Windows;
using System.Windows.Interop;

namespace SellaNex.Input
{
    public interface IIFWRawTouchDeviceProvider
    {
        event IFWRawTouchDeviceProviderEventHandler IFWRawTouchDeviceProviderEvent;

        event IFWRawTouchDeviceProviderSimpleEventHandler IFWRawTouchDeviceProviderSimpleEvent;

        void setPreferredAcquisitionDelay(int nPreferredAcquisitionDelay);

        void Attach(Window refWindow, HwndSource hwndSource);
		
		void Detach(Window refWindow, HwndSource hwndSource);
    }

    public delegate void IFWRawTouchDeviceProviderEventHandler(object sender, IFWRawTouchDeviceProviderEventArgs e);

    public delegate void IFWRawTouchDeviceProviderSimpleEventHandler(object sender, IFWRawTouchDeviceProviderSimpleEventArgs e);

    public interface IIFWMouseImpactingProvider
    {
        bool ForceMouseUsage { get; set; }
    }
}
