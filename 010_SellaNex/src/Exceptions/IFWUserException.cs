/*
 * Plain Exception subclass offering only the message and message-plus-inner constructors, so
 * callers can catch this type apart from other exceptions.
 */
#region

using System;

#endregion

namespace SellaNex.Exceptions
{
    public class IFWUserException : Exception
    {
        public IFWUserException(string message)
            : base(message)
        {
        }

        public IFWUserException(string message, Exception ex)
            : base(message, ex)
        {
        }
    }
}
