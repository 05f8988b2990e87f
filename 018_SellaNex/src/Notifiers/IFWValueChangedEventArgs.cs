using System;

namespace SellaNex.Notifiers
{
    /// <summary>
    /// Carries a value before and after a change.
    /// </summary>
    public class IFWValueChangedEventArgs : EventArgs
    {
        public IFWValueChangedEventArgs(object refOldValue, object refNewValue)
        {
            OldValue = refOldValue;
            NewValue = refNewValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }
}
