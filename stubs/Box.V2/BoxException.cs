// Stands in for Box.V2.Exceptions.BoxException of the Box.V2 SDK: an error answer of the service.
using System;

namespace Box.V2.Exceptions
{
    public class BoxException : Exception
    {
        public BoxException(string message) : base(message)
        {
        }
    }
}
