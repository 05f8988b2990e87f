/*
 * Event data carrying one length value reported during a write.
 */
using System;
namespace TeldaRio.Interface
{
    public class WriteNotificationEventArgs : EventArgs
    {
        public long LastWriteLength { get; set; }
    }
}
