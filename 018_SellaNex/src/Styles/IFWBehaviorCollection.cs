/*
 * Non-generic IList of Behavior objects, built on a List<Behavior> that is created only on the
 * first add. A null inner list stands for an empty collection, and Clear returns to that state.
 * Every typed member therefore checks for null first, returning 0, -1, false or an empty
 * enumerator, or throwing from the indexer. The explicit IList members convert their object
 * arguments with as Behavior and forward to the typed members, so a value of any other type
 * arrives as null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;

namespace SellaNex.Styles
{
    public class IFWBehaviorCollection : IList
    {
        public IFWBehaviorCollection() { }

        /// <summary>
        /// A null or empty source leaves the inner list unallocated, so the ArgumentNullException
        /// in AddRange cannot be reached from here.
        /// </summary>
        public IFWBehaviorCollection(IList inputBindings)
        {
            if (inputBindings != null && inputBindings.Count > 0)
            {
                AddRange(inputBindings);
            }
        }

        /// <summary>
        /// The first add allocates a list with capacity 1, so a single behavior costs only one
        /// slot.
        /// </summary>
        public int Add(Behavior inputBinding)
        {
            if (_innerBindingList == null)
            {
                _innerBindingList = new List<Behavior>(1);
            }

            _innerBindingList.Add(inputBinding);

            // For now, ignore indexes.
            return 0;
        }

        public void AddRange(ICollection collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            if (collection.Count > 0)
            {
                if (_innerBindingList == null)
                {
                    // The list is sized to the incoming count, so a bulk add into an empty
                    // collection does not grow the list repeatedly.
                    _innerBindingList = new List<Behavior>(collection.Count);
                }

                IEnumerator e = collection.GetEnumerator();
                while (e.MoveNext())
                {
                    // The as cast turns any element that is not a Behavior into a null entry
                    // instead of throwing.
                    Behavior inputBinding = e.Current as Behavior;
                    _innerBindingList.Add(inputBinding);
                }
            }
        }

        public void Clear()
        {
            if (_innerBindingList != null)
            {
                _innerBindingList.Clear();
                // Dropping the list, not just emptying it, puts the collection back in the same
                // unallocated state it had before anything was added.
                _innerBindingList = null;
            }
        }

        public bool Contains(Behavior key)
        {
            // A null key returns false without searching, even if null entries were stored through
            // AddRange or the object-based Add.
            return ((_innerBindingList != null) && (key != null) && _innerBindingList.Contains(key));
        }

        public void CopyTo(Behavior[] inputBindings, int index)
        {
            if (_innerBindingList != null)
            {
                _innerBindingList.CopyTo(inputBindings, index);
            }
        }

        public IEnumerator GetEnumerator()
        {
            if (_innerBindingList != null)
            {
                // The enumerator is live over the inner list, so changing the collection while
                // enumerating fails as List<T> enumeration does.
                return _innerBindingList.GetEnumerator();    // We have a list.
            }

            // A fresh empty list supplies an enumerator when nothing has been added, so callers
            // never receive null.
            List<Behavior> emptyList = new List<Behavior>(0);  // Return enumerator on an empty list.
            return emptyList.GetEnumerator();
        }

        public int IndexOf(Behavior value)
        {
            if (_innerBindingList == null)
            {
                return -1;
            }

            return _innerBindingList.IndexOf(value);
        }

        public void Insert(int index, Behavior inputBinding)
        {
            if (_innerBindingList != null)
            {
                _innerBindingList.Insert(index, inputBinding);
            }
        }

        public void Remove(Behavior inputBinding)
        {
            if (_innerBindingList != null && inputBinding != null)
            {
                _innerBindingList.Remove(inputBinding);
            }
        }

        public void RemoveAt(int index)
        {
            if (_innerBindingList != null)
            {
                _innerBindingList.RemoveAt(index);
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
        }

        int IList.Add(object inputBinding)
        {
            this.Add(inputBinding as Behavior);

            // For now, ignore indexes.
            return 0;
        }

        bool IList.Contains(object key)
        {
            return this.Contains(key as Behavior);
        }

        int IList.IndexOf(object value)
        {
            // A value that is not a Behavior returns -1 before the typed IndexOf is called.
            Behavior inputBinding = value as Behavior;
            if (inputBinding == null)
            {
                return -1;
            }

            return this.IndexOf(inputBinding);
        }

        void IList.Insert(Int32 index, object value)
        {
            this.Insert(index, value as Behavior);
        }

        void IList.Remove(object inputBinding)
        {
            this.Remove(inputBinding as Behavior);
        }


        public int Count
        {
            get
            {
                if (_innerBindingList == null)
                {
                    return 0;
                }

                return _innerBindingList.Count;
            }
        }

        /// <summary>
        /// It reports the same as IsReadOnly, which reads _isReadOnly.
        /// </summary>
        public bool IsFixedSize
        {
            get
            {
                return this.IsReadOnly;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                // It passes through the inner list's own synchronized flag, and reports false when
                // no list exists yet.
                return (_innerBindingList != null) && ((ICollection)_innerBindingList).IsSynchronized;
            }
        }

        /// <summary>
        /// Gets the input binding at the specified index.
        /// </summary>
        public Behavior this[int index]
        {

            get
            {
                if (_innerBindingList == null)
                {
                    // With no list allocated, every index is out of range. Throwing the same
                    // exception type as List<T> keeps both states consistent for callers.
                    throw new ArgumentOutOfRangeException("index");
                }

                return _innerBindingList[index];
            }

            set
            {
                if (_innerBindingList == null)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                _innerBindingList[index] = value;
            }
        }

        /// <summary>
        /// The collection itself serves as the lock object for callers that synchronize through
        /// ICollection.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }

            set
            {
                Behavior inputBinding = value as Behavior;
                this[index] = inputBinding;
            }
        }


        List<Behavior> _innerBindingList;
        bool _isReadOnly;
    }
}
