/*
 * Single-sample form of the batch event arguments; the manager wraps the sample in a one-element
 * array and handles it through the batch path.
 */
using System;

namespace SellaNex.Input
{
    public class IFWRawTouchDeviceProviderSimpleEventArgs : EventArgs
    {
        public IFWRawTouchDeviceProviderSimpleEventArgs(IFWRawTouchDeviceData refRawTouchDeviceData, bool bIsOnDispatcher = false)
        {
            IsOnDispatcher = bIsOnDispatcher;
            RawTouchDeviceData = refRawTouchDeviceData;
        }
        public bool IsOnDispatcher { get; protected set; }
        public IFWRawTouchDeviceData RawTouchDeviceData { get; private set; }
    }
}
