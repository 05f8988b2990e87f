/*
 * Carries a batch of raw touch samples from a provider. Its flag tells the manager whether the
 * batch is already on the dispatcher thread and can be processed inline.
 */
using System;

namespace SellaNex.Input
{
    public class IFWRawTouchDeviceProviderEventArgs : EventArgs
    {
        public IFWRawTouchDeviceProviderEventArgs(IFWRawTouchDeviceData[] arrayRawTouchDeviceData, bool bIsOnDispatcher = false)
        {
            IsOnDispatcher = bIsOnDispatcher;
            RawTouchDeviceDataArray = arrayRawTouchDeviceData;
        }
        public bool IsOnDispatcher
        {
            get;
            protected set;
        }
        public IFWRawTouchDeviceData[] RawTouchDeviceDataArray { get; private set; }
    }
}
