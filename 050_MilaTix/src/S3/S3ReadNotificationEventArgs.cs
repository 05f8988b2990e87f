/*
 * Carries the byte count of one download progress step.
 */
using System;

namespace MilaTix.S3
{
    public class S3ReadNotificationEventArgs : EventArgs
    {
        public long LastReadLength { get; set; }
    }
}
