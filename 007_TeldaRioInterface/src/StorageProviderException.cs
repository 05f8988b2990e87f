/*
 * Exception that wraps an inner exception and reuses its message unless one is given. It also
 * carries a separately settable MessageToDisplay.
 */
using System;

namespace TeldaRio.Interface
{
    public class StorageProviderException : Exception
    {
        public string MessageToDisplay { get; set; }

        public StorageProviderException(Exception e)
            : base(e.Message, e)
        { }
        
        public StorageProviderException(string message, Exception e) : base(message, e)
        { }

    }
}
