using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Common
{
    /// <summary>
    /// Defines a IFWSimpleItemDictionary as a optimized dictionary. It uses a specific 
    /// memory from 0 to 2 elements and when you adds more than two elements, it uses the standard dictionary.
    /// </summary>
    /// <typeparam name="T">The key entry</typeparam>
    /// <typeparam name="U">The entry value</typeparam>
    public class IFWSimpleItemDictionary<T, U> where T:class
    {
        /// <summary>
        /// The internal implementation
        /// </summary>
        internal SimpleItemPair<T, U> m_refItems;

        /// <summary>
        /// The key collection of the IFWSimpleItemDictionary
        /// </summary>
        public IEnumerable<T> Keys
        {
            get
            {
                // m_refItems stays null until the first write, so an empty dictionary allocates no
                // storage.
                if (m_refItems != null)
                    return m_refItems.Keys;

                // A new empty list is returned on each call when nothing has been stored.
                return new List<T>();
            }
        }

        /// <summary>
        /// The value collection of the IFWSimpleItemDictionary
        /// </summary>
        public IEnumerable<U> Values
        {
            get
            {
                if (m_refItems != null)
                    return m_refItems.Values;

                return new List<U>();
            }
        }

        /// <summary>
        /// Get the count of the IFWSimpleItemDictionary
        /// </summary>
        public int Count
        {
            get
            {
                if (m_refItems == null)
                    return 0;

                return m_refItems.Count;
            }
        }

        /// <summary>
        /// Add a entry to the IFWSimpleItemDictionary. It can upgrade dynamically if the given key doesn't already exist
        /// </summary>
        /// <param name="key">The key to add</param>
        /// <param name="value">The value to add</param>
        /// <exception cref="System.ArgumentException">An element with the same key has already been added</exception>
        public void Add(T key, U value)
        {
            // A null key is rejected here by the indexer setter with ArgumentNullException, since
            // ContainsKey on empty storage returns false.
            if (ContainsKey(key))
                throw new System.ArgumentException("The key already exists in the dictionary");

            this[key] = value;
        }

        /// <summary>
        /// Test the existance of a givrn key in the collection
        /// </summary>
        /// <param name="key">The key to test</param>
        /// <returns>True if the key exists in the collection, false otherwise</returns>
        public bool ContainsKey(T key)
        {
            return m_refItems != null && m_refItems.ContainsKey(key);
        }

        /// <summary>
        /// Clear the collection
        /// </summary>
        public void Clear()
        {
            if (m_refItems != null)
            {
                m_refItems.Clear();
                // Back to the unallocated state, so the next write starts again from a single-item
                // store.
                m_refItems = null;
            }
        }

        /// <summary>
        /// Remove an entry from the IFWSimpleItemDictionary
        /// </summary>
        /// <param name="key">The key to remove.</param>
        /// <returns>True if succed, false otherwise</returns>
        public bool Remove(T key)
        {
            // Removing never downgrades the storage: a store that grew to a full dictionary keeps
            // that form when it shrinks.
            return m_refItems != null && m_refItems.Count > 0 && m_refItems.Remove(key);
        }

        /// <summary>
        /// Defines the indexor property
        /// </summary>
        public U this[T index]
        {
            //The getter status
            get
            {
                if (index == null)
                    throw new ArgumentNullException("The key can't be null");

                // Behaviour for a missing key depends on the storage level: the one- and two-item
                // stores return default(U), while the dictionary store throws
                // KeyNotFoundException.
                if (m_refItems != null)
                    return m_refItems[index];

                return default(U);
            }
            //The setter method
            set
            {
                if (index == null)
                    throw new System.ArgumentNullException("Index cannot be null");

                if (m_refItems == null)
                    m_refItems = new SingleItemPair<T, U>();

                // An existing key is overwritten in place, which never needs more room and so
                // never triggers an upgrade.
                if (m_refItems.ContainsKey(index))
                {
                    m_refItems[index] = value;
                    return;
                }

                // Growth goes one step at a time, from one item to two items to an unbounded
                // dictionary; Upgrade copies the current entries before the new key is added.
                if (m_refItems.IsFull)
                    m_refItems = m_refItems.Upgrade();

                m_refItems.Add(index, value);
            }
        }
    }

    /// <summary>
    /// An abstract collection of SimpleItemDictionanry
    /// </summary>
    /// <typeparam name="T">Key to entries</typeparam>
    /// <typeparam name="U">Values to entries</typeparam>
    abstract class SimpleItemPair<T, U> where T:class
    {
        /// <summary>
        /// Defines the count of the SimpleItemDico
        /// </summary>
        internal abstract int Count { get; }

        /// <summary>
        /// Defines the keys collection of the SimpleItemDico
        /// </summary>
        internal abstract IEnumerable<T> Keys { get; }
        /// <summary>
        /// Defines the value collection of the SimpleItemDico
        /// </summary>
        internal abstract IEnumerable<U> Values { get; }
        /// <summary>
        /// Defines if the capacity of the collection is full
        /// </summary>
        internal abstract bool IsFull { get; }
        /// <summary>
        /// Defines the access of a pivot.
        /// </summary>
        /// <param name="index">The index value</param>
        /// <returns>The found entry</returns>
        internal abstract U this[T index] { get; set; }

        /// <summary>
        /// Add an entry into the collection 
        /// </summary>
        /// <param name="key">The key</param>
        /// <param name="value">The value</param>
        internal abstract void Add(T key, U value);

        /// <summary>
        /// Clear all the content of the collection
        /// </summary>
        internal abstract void Clear();

        /// <summary>
        /// Test if the key exists in the collection
        /// </summary>
        /// <param name="key">The key to test</param>
        /// <returns>true if the key exist, false otherwise</returns>
        internal abstract bool ContainsKey(T key);

        /// <summary>
        /// Upgrade the collection to the next level.
        /// </summary>
        /// <returns>The collection "updated"</returns>
        internal abstract SimpleItemPair<T, U> Upgrade();

        /// <summary>
        /// Remove an entry from the colection
        /// </summary>
        /// <param name="key">The key to remove.</param>
        /// <returns>true is successfull, false otherwise</returns>
        internal abstract bool Remove(T key);
    }

    /// <summary>
    /// Definition of a SingleItemPair. (0 or 1 object stored)
    /// </summary>
    /// <typeparam name="T">Key to entries</typeparam>
    /// <typeparam name="U">Values to entries</typeparam>
    class SingleItemPair<T, U> : SimpleItemPair<T, U> where T:class
    {
        // Memory storing
        private T _key;
        /// <summary>
        /// A null _key marks the slot as empty, which is why T is limited to reference types and
        /// null keys are refused.
        /// </summary>
        private U _value;  

        /// <summary>
        /// Get the count of the single pair
        /// </summary>
        internal override int Count
        {
            get { return _key == null ? 0 : 1; }
        }

        /// <summary>
        /// Get the key collection of the single pair
        /// </summary>
        internal override IEnumerable<T> Keys
        {
            get { return _key == null ? new List<T>() : new List<T> { _key }; }
        }

        /// <summary>
        /// Get the values collection of the single pair
        /// </summary>
        internal override IEnumerable<U> Values
        {
            get { return _key == null ? new List<U>() : new List<U> { _value }; }
        }

        /// <summary>
        /// Test if the single pair is full
        /// </summary>
        internal override bool IsFull
        {
            get { return _key != null; }
        }

        /// <summary>
        /// Access to a determinate pivot
        /// </summary>
        /// <param name="index">The pivot</param>
        /// <returns>The determinate pivot</returns>
        internal override U this[T index]
        {
            get
            {
                // Returns default(U) for a key that is not stored instead of throwing.
                return _key == null || !_key.Equals(index) ? default(U) : _value;
            }
            set
            {
                // When the slot is empty the key is claimed; a different key when it is full
                // throws rather than replacing the entry.
                if (_key == null)
                    _key = index;
                else if (!index.Equals(_key))
                    throw new System.InvalidOperationException("The SingleItemDictionary cannot have more that one object");

                _value = value;
            }
        }

        /// <summary>
        /// Add a new pair to the collection
        /// </summary>
        /// <param name="key">The key of new pair</param>
        /// <param name="value">The value of new pair</param>
        internal override void Add(T key, U value)
        {
            if (IsFull)
                throw new System.InvalidOperationException("The SingleItemDictionary cannot have more that one object. Upgrade it !");

            _key = key;
            _value = value;
        }

        /// <summary>
        /// Clear the Single pair
        /// </summary>
        internal override void Clear()
        {
            _key = default(T);
            _value = default(U);
        }

        /// <summary>
        /// Test if the SingleItemPair contains a test key
        /// </summary>
        /// <param name="key">The test key</param>
        /// <returns>true is the SingleItemPai contains the key, false otherwise</returns>
        internal override bool ContainsKey(T key)
        {
            return _key != null && _key.Equals(key);
        }

        /// <summary>
        /// Remove en entry to SingleItemPair
        /// </summary>
        /// <param name="key">The key to remove</param>
        /// <returns>True is success, false otherwise</returns>
        internal override bool Remove(T key)
        {
            // Compares from the given key's side, so a null key here throws
            // NullReferenceException.
            if (!key.Equals(_key))
                return false;

            _key = default(T);
            _value = default(U);

            return true;
        }

        /// <summary>
        /// Upgrade the SingleItemPair to its TwoItem version
        /// </summary>
        /// <returns>The upgraded collection</returns>
        internal override SimpleItemPair<T, U> Upgrade()
        {
            SimpleItemPair<T, U> upgraded = new TwoItemPair<T, U>();
            // Only called when full (IsFull), so _key is never null here.
            upgraded.Add(_key, _value);
            return upgraded;
        }
    }

    /// <summary>
    /// Definition of a TwoItemPair. (0, 1 or 2 objects stored)
    /// </summary>
    /// <typeparam name="T">Key to entries</typeparam>
    /// <typeparam name="U">Values to entries</typeparam>
    class TwoItemPair<T, U> : SimpleItemPair<T, U> where T:class
    {
        // Memory for 2 pivot storing
        private T _key1;
        private U _value1;
        private T _key2;
        private U _value2;

        /// <summary>
        /// Get the count of the TwoItemPair collection. (0/1/2)
        /// </summary>
        internal override int Count
        {
            get 
            { 
                // Remove keeps the entries packed into slot 1 first, so a null _key1 always means
                // empty.
                return _key1 == null ? 0 :  (_key2 == null ? 1 : 2);
            }
        }

        /// <summary>
        /// Get the key collection
        /// </summary>
        internal override IEnumerable<T> Keys
        {
            get { 
                List<T> keys = new List<T>();
                
                if (_key1 != null)
                {
                    keys.Add(_key1);
                    if (_key2 != null)
                        keys.Add(_key2);
                }

                return keys; 
            }
        }
        /// <summary>
        /// Defines if the the collection is full
        /// </summary>
        internal override bool IsFull
        {
            get { return _key1 != null && _key2 != null; }
        }

        /// <summary>
        /// Defines the collection of the values collection
        /// </summary>
        internal override IEnumerable<U> Values
        {
            get {
                List<U> values = new List<U>();

                if (_key1 != null)
                {
                    values.Add(_value1);
                    if (_key2 != null)
                        values.Add(_value2);
                }

                 return values; 
                
             }
        }

        /// <summary>
        /// Add a ney entry to TwoItemPair
        /// </summary>
        /// <param name="key">The entering key</param>
        /// <param name="value">The entering value</param>
        internal override void Add(T key, U value)
        {
            // A null key throws NullReferenceException here; the outer indexer normally blocks
            // this earlier.
            if (key.Equals(_key1) || key.Equals(_key2))
                throw new System.ArgumentException("An element with the same key has already been added");

            if (_key1 == null)
            {
                _key1 = key;
                _value1 = value;
                return;
            }
            if (_key2 == null)
            {
                _key2 = key;
                _value2 = value;
                return;
            }
            throw new System.InvalidOperationException("The TwoItemPair cannot have more that two objects. Upgrade !");
        }

        /// <summary>
        /// Clear the collection
        /// </summary>
        internal override void Clear()
        {
            _key1 = _key2 = default(T);
            _value1 = _value2 = default(U);
        }

        /// <summary>
        /// Test if the collection contains a determinate key
        /// </summary>
        /// <param name="key">The key to search</param>
        /// <returns>True if the key exist, false otherwise</returns>
        internal override bool ContainsKey(T key)
        {
            return key.Equals(_key1) || key.Equals(_key2);
        }

        /// <summary>
        /// Remove a determined key to the collection
        /// </summary>
        /// <param name="key">The key to remove</param>
        /// <returns>True if the removed succed, false otherwise</returns>
        internal override bool Remove(T key)
        {
            if (key.Equals(_key1))
            {
                // Slot 2 moves into slot 1 so the rule that filled slots come first still holds
                // after a removal.
                _key1 = _key2;
                _value1 = _value2;

                _key2 = default(T);
                _value2 = default(U);
                return true;
            }

            if (key.Equals(_key2))
            {
                _key2 = default(T);
                _value2 = default(U);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Upgrade the collection to DictionnaryItemPair
        /// </summary>
        /// <returns>The upgraded collection</returns>
        internal override SimpleItemPair<T, U> Upgrade()
        {
            SimpleItemPair<T, U> upgraded = new DictionaryItemPair<T, U>();

            // Upgrade is only reached when both slots are full, but these checks keep it correct
            // for a partly filled store too.
            if (_key1 != null)
            {
                upgraded.Add(_key1, _value1);
                if (_key2 != null)
                    upgraded.Add(_key2, _value2);
            }

            return upgraded;
        }

        /// <summary>
        /// Access to a determinated key.
        /// </summary>
        /// <param name="key">The key to search</param>
        /// <returns>The determined value</returns>
        internal override U this[T key]
        {

            get
            {
                if (key.Equals(_key1))
                    return _value1;
                if (key.Equals(_key2))
                    return _value2;

                return default(U);

            }
            set
            {
                // An empty slot 1 is taken first; slot 2 is used only if slot 1 holds a different
                // key.
                if (_key1 == null || key.Equals(_key1))
                {
                    _key1 = key;
                    _value1 = value;
                    return;
                }

                if (_key2 == null || key.Equals(_key2))
                {
                    _key2 = key;
                    _value2 = value;
                    return;
                }

                throw new System.InvalidOperationException("The TwoItemPair cannot have more that two objects");
            }
        }
    }

    /// <summary>
    /// Defines a DictionnaryItemPair equivalent to a standard Dictionnary
    /// </summary>
    /// <typeparam name="T">The SImpleItemPair key</typeparam>
    /// <typeparam name="U">The SimpleItemPair value</typeparam>
    class DictionaryItemPair<T, U> : SimpleItemPair<T, U> where T : class
    {
        /// <summary>
        /// Uses the key type's default equality, the same Equals the smaller stores call, so
        /// lookups behave the same after an upgrade.
        /// </summary>
        Dictionary<T, U> _refIternalMap = new Dictionary<T, U>();

        /// <summary>
        /// Add a value to the DictionaryItemPair
        /// </summary>
        /// <param name="key">The key to value</param>
        /// <param name="value">The value</param>
        internal override void Add(T key, U value)
        {
            _refIternalMap.Add(key, value);
        }

        /// <summary>
        /// Clear the inner Dictionary
        /// </summary>
        internal override void Clear()
        {
            _refIternalMap.Clear();
        }

        /// <summary>
        /// Test if the key exist in the Dictionnary
        /// </summary>
        /// <param name="key">tThe key to search</param>
        /// <returns>true if exisis, false otherwise</returns>
        internal override bool ContainsKey(T key)
        {
            return _refIternalMap.ContainsKey(key);
        }

        /// <summary>
        /// Remove a determinated key to the Dictionnary.
        /// </summary>
        /// <param name="key">The key to remove</param>
        /// <returns>true if the remove succed, false otherwise</returns>
        internal override bool Remove(T key)
        {
            return _refIternalMap.Remove(key);
        }

        /// <summary>
        /// Get the count of Dictionary
        /// </summary>
        internal override int Count
        {
            get { return _refIternalMap.Count; }
        }

        /// <summary>
        /// The dictionary is not limited
        /// </summary>
        internal override bool IsFull
        {
            get { return false; }
        }
        
        /// <summary>
        /// A DictionnaryItemPair couldnt be updraded, because it is already a Dictionary
        /// </summary>
        /// <returns>throw a System.InvalidOperationException</returns>
        internal override SimpleItemPair<T, U> Upgrade()
        {
            throw new System.InvalidOperationException("Cannot upgrade from DictionaryItemPair");
        }


        /// <summary>
        /// Access to a pivot
        /// </summary>
        /// <param name="index">The key pivot</param>
        /// <returns>The value of the pivot</returns>
        internal override U this[T index]
        {
            get
            {
                // Throws KeyNotFoundException for a missing key, unlike the smaller stores.
                return _refIternalMap[index];
            }
            set
            {
                _refIternalMap[index] = value;
            }
        }

        /// <summary>
        /// Get the collection of the keys
        /// </summary>
        internal override IEnumerable<T> Keys
        {
            // ToList hands callers a snapshot, so changing the dictionary while they iterate does
            // not invalidate their enumeration.
            get { return _refIternalMap.Keys.ToList(); }
        }

        /// <summary>
        /// Get the collection of the values
        /// </summary>
        internal override IEnumerable<U> Values
        {
            get { return _refIternalMap.Values.ToList(); }
        }
    }
}
