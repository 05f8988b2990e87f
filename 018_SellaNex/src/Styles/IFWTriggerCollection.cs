/*
 * Holds a list of Interactivity triggers and serves as the value type of the style helper's
 * Triggers attached property. Items live in a private List<TriggerBase> that is created on first
 * add and set back to null by Clear, so members check for null before using it. The typed members
 * do the work. The object-typed IList members cast with as and forward to them, so a value that is
 * not a TriggerBase becomes a null entry when stored and is treated as absent when looked up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Interactivity;
using System.Windows.Markup;

namespace SellaNex.Styles
{
    public class IFWTriggerCollection : IList
    {
        /// <summary>
        /// Null means empty: Count, the enumerator, Contains and IndexOf all report an empty
        /// collection while it is null.
        /// </summary>
        List<TriggerBase> _innerBindingList;
        bool _isReadOnly;

        #region Constructor
        public IFWTriggerCollection()
        {
        }

        /// <summary>
        /// A null or empty list leaves the inner list null; otherwise AddRange copies the items in
        /// order.
        /// </summary>
        public IFWTriggerCollection(IList inputBindings)
        {
            if (inputBindings != null && inputBindings.Count > 0)
            {
                AddRange(inputBindings);
            }
        }
        #endregion

        /// <summary>
        /// The first add creates the inner list with capacity 1; a null trigger is stored like any
        /// other item.
        /// </summary>
        public int Add(TriggerBase inputBinding)
        {
            if (_innerBindingList == null)
                _innerBindingList = new List<TriggerBase>(1);

            _innerBindingList.Add(inputBinding);
            return 0;
        }

        /// <summary>
        /// Throws for a null collection. Items are cast with as, so a source list holding a trigger
        /// and then a string stores the trigger followed by a null entry.
        /// </summary>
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
                    _innerBindingList = new List<TriggerBase>(collection.Count);
                }

                var enumerator = collection.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var inputBinding = enumerator.Current as TriggerBase;
                    _innerBindingList.Add(inputBinding);
                }
            }
        }

        /// <summary>
        /// Nulling the list after clearing returns the collection to its never-filled state; the
        /// next Add builds a new list.
        /// </summary>
        public void Clear()
        {
            if (_innerBindingList != null)
            {
                _innerBindingList.Clear();
                _innerBindingList = null;
            }
        }

        /// <summary>
        /// Returns false for a null key without searching, so a null entry stored by Add is never
        /// reported as contained.
        /// </summary>
        public bool Contains(TriggerBase key)
        {
            return (_innerBindingList != null) && (key != null) && _innerBindingList.Contains(key);
        }

        /// <summary>
        /// Leaves the target array untouched when the list is null.
        /// </summary>
        public void CopyTo(TriggerBase[] inputBindings, int index)
        {
            // Make sure we have the array initialized
            if (_innerBindingList != null)
            {
                _innerBindingList.CopyTo(inputBindings, index);
            }
        }

        /// <summary>
        /// The foreach in the style helper's trigger handler walks this enumerator and gets nothing
        /// when the list is null.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // Make sure that we at least have an empty array initialized
            if (_innerBindingList != null)
            {
                return _innerBindingList.GetEnumerator();
            }

            var bindings = new List<TriggerBase>(0);
            return bindings.GetEnumerator();
        }

        public int IndexOf(TriggerBase value)
        {
            if (_innerBindingList == null)
                return -1;

            return _innerBindingList.IndexOf(value);
        }

        /// <summary>
        /// With no inner list the call does nothing, even for index 0, so inserting into a new or
        /// cleared collection leaves it empty; otherwise List.Insert throws for an index past
        /// Count.
        /// </summary>
        public void Insert(int index, TriggerBase inputBinding)
        {
            if (_innerBindingList != null)
            {
                _innerBindingList.Insert(index, inputBinding);
            }
        }

        /// <summary>
        /// Removing the last item leaves an empty list in place rather than null; Count still reads
        /// 0.
        /// </summary>
        public void Remove(TriggerBase inputBinding)
        {
            if (_innerBindingList != null && inputBinding != null)
            {
                _innerBindingList.Remove(inputBinding);
            }
        }

        /// <summary>
        /// Ignored while the list is null; otherwise an index outside 0 to Count-1 throws from
        /// List.RemoveAt.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (_innerBindingList != null)
            {
                _innerBindingList.RemoveAt(index);
            }
        }


        void ICollection.CopyTo(Array array, int index)
        {
            if (_innerBindingList != null)
            {
                ((ICollection)_innerBindingList).CopyTo(array, index);
            }
        }

        int IList.Add(object inputBinding)
        {
            this.Add(inputBinding as TriggerBase);
            return 0;
        }

        bool IList.Contains(object key)
        {
            return Contains(key as TriggerBase);
        }

        /// <summary>
        /// A value that is not a TriggerBase returns -1 without touching the list.
        /// </summary>
        int IList.IndexOf(object value)
        {
            var triggerBase = value as TriggerBase;

            if (triggerBase == null)
            {
                return -1;
            }

            return IndexOf(triggerBase);
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, value as TriggerBase);
        }

        void IList.Remove(object inputBinding)
        {
            Remove(inputBinding as TriggerBase);
        }

        public int Count
        {
            get
            {
                if (_innerBindingList == null)
                    return 0;

                return _innerBindingList.Count;
            }
        }

        public bool IsFixedSize
        {
            get { return IsReadOnly; }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
        }

        /// <summary>
        /// List&lt;T&gt; reports false here, so this is false whether or not the list exists.
        /// </summary>
        public bool IsSynchronized
        {
            get { return (_innerBindingList != null) && ((ICollection)_innerBindingList).IsSynchronized; }
        }

        /// <summary>
        /// Both accessors throw ArgumentOutOfRangeException when the list is null, the same
        /// exception type List&lt;T&gt; throws for a bad index.
        /// </summary>
        public TriggerBase this[int index]
        {
            get
            {
                if (_innerBindingList == null)
                    throw new ArgumentOutOfRangeException("index");

                return _innerBindingList[index];
            }
            set
            {
                if (_innerBindingList == null)
                    throw new ArgumentOutOfRangeException("index");

                _innerBindingList[index] = value;
            }
        }

        /// <summary>
        /// The lock object is the collection itself, which stays the same even when the inner list
        /// is replaced.
        /// </summary>
        public object SyncRoot
        {
            get { return this; }
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                // A value that is not a TriggerBase is stored as null at that index.
                var triggerBase = value as TriggerBase;
                this[index] = triggerBase;
            }
        }
    }
}
