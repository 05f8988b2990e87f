/*
 * Carries the values of type T from before and after a change, and both can still be set after
 * construction.
 */
using System;

namespace SellaNex.MVVM.ViewModel
{
    public class IFWPropertyChangedEventArgs<T> : EventArgs
    {
        public T OldValue { get; set; }
        public T NewValue { get; set; }

        public IFWPropertyChangedEventArgs(T refOldValue, T refNewValue)
        {
            OldValue = refOldValue;
            NewValue = refNewValue;
        }
    }
}
