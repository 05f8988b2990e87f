/*
 * Carries the byte count of one upload progress step.
 */
using System;

namespace MilaTix.S3
{
    public class S3WriteNotificationEventArgs : EventArgs
    {
        public long LastWriteLength { get; set; }
    }
}
