/*
 * Wraps Dictionary so that changes made through this type's indexer, Add, Remove and Clear raise
 * CollectionChanged after the base change, with KeyValuePair items. These members hide the base
 * ones, so changes made through a Dictionary or IDictionary reference raise nothing.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace SellaNex.SystemCore
{
    /// <summary>
    /// Dictionary that tells its listeners, through INotifyCollectionChanged, when an entry is
    /// added, replaced or removed, or when it is cleared.
    /// </summary>
    public class IFWObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public new TValue this[TKey key]
        {
            get { return base[key]; }
            set
            {
                TValue refOldValue;
                // An existing key raises Replace carrying the new and old pairs; a new key raises
                // Add.
                if (TryGetValue(key, out refOldValue))
                {
                    base[key] = value;
                    RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                        new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, refOldValue)));
                }
                else
                {
                    base[key] = value;
                    RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
                }
            }
        }

        public new void Add(TKey key, TValue value)
        {
            // A duplicate key makes base.Add throw first, so no event fires.
            base.Add(key, value);
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
        }

        public new bool Remove(TKey key)
        {
            TValue refValue;
            // A missing key returns false with no event; the value is read first because the
            // Remove event carries it.
            if (!TryGetValue(key, out refValue))
            {
                return false;
            }
            base.Remove(key);
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, refValue)));
            return true;
        }

        public new void Clear()
        {
            base.Clear();
            // Reset fires even when the dictionary was already empty.
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected void RaiseCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // The local copy cannot turn null between the check and the call if the last listener
            // unsubscribes.
            NotifyCollectionChangedEventHandler refHandler = CollectionChanged;
            if (refHandler != null)
            {
                refHandler(this, args);
            }
        }
    }
}
