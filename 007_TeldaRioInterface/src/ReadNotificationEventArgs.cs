/*
 * Event data carrying one length value reported during a read.
 */
using System;

namespace TeldaRio.Interface
{
    public class ReadNotificationEventArgs : EventArgs
    {
        public long LastReadLength { get; set; }
    }
}
