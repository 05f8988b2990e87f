/*
 * Generic event arguments that carry one or two typed values, plus a handler delegate for the
 * one-value form. Values are set in the constructor, and only subclasses can change them
 * afterwards.
 */
#region

using System;

#endregion

namespace SellaNex.Events
{
    public class IFWGenericEventArgs<T> : EventArgs
    {
        public T Param { get; protected set; }

        public IFWGenericEventArgs(T refParam)
        {
            Param = refParam;
        }
    }

    public class IFWGenericEventArgs<T, U> : EventArgs
    {
        public T FirstParam { get; protected set; }
        public U SecondParam { get; protected set; }

        public IFWGenericEventArgs(T refFirstParam, U refSecondParam)
        {
            FirstParam = refFirstParam;
            SecondParam = refSecondParam;
        }
    }

    public delegate void IFWGenericEventHandler<T>(object sender, IFWGenericEventArgs<T> args);
}
