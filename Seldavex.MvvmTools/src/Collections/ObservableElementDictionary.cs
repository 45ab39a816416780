/*
 * Presents a list of ObservableKeyValuePair elements as an IDictionary, so the pairs keep the
 * element-change notifications of the base collection. Every key lookup is a linear scan that
 * compares keys with object.Equals. Uniqueness is checked only in Add(key, value), which the other
 * Add overloads, the indexer setter and the constructors call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Seldavex.MvvmTools.Collections
{
    public class ObservableElementDictionary<TKey, TValue> : ObservableElementCollection<ObservableKeyValuePair<TKey, TValue>>, IDictionary<TKey, TValue>, IDisposable
    {
        /// <summary>
        /// Starts from an empty dictionary, so no pairs are added.
        /// </summary>
        public ObservableElementDictionary()
            : this(new Dictionary<TKey, TValue>())
        {
        }

        public ObservableElementDictionary(IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            // This resolves to the Add overload declared below, so a repeated key (for example two
            // entries with key 1) throws ArgumentException.
            foreach (var data in items)
                Add(new ObservableKeyValuePair<TKey, TValue>(data.Key, data.Value));
        }

        public ObservableElementDictionary(IDictionary<TKey, TValue> dictionary)
        {
            foreach (var data in dictionary)
                Add(new ObservableKeyValuePair<TKey, TValue>(data.Key, data.Value));
        }

        /// <summary>
        /// Views this as its element type, so LINQ calls see ObservableKeyValuePair items rather
        /// than the KeyValuePair sequence from GetEnumerator.
        /// </summary>
        private ObservableCollection<ObservableKeyValuePair<TKey, TValue>> Collection => this;

        #region IDictionary/ICollection Implementation

        public bool ContainsKey(TKey key)
        {
            return Collection.Any(i => Equals(i.Key, key));
        }

        public bool Contains(KeyValuePair<TKey, TValue> pair)
        {
            var item = Collection.FirstOrDefault(i => Equals(i.Key, pair.Key));
            return item != null && Equals(item.Value, pair.Value);
        }

        /// <summary>
        /// Keys and Values are new lists built on each read; changing them does not touch the
        /// dictionary.
        /// </summary>
        public System.Collections.Generic.ICollection<TKey> Keys => Collection.Select(i => i.Key).ToList();

        public System.Collections.Generic.ICollection<TValue> Values => Collection.Select(i => i.Value).ToList();

        public void Add(TKey key, TValue value)
        {
            if (ContainsKey(key))
                throw new ArgumentException("Key already exists");

            base.Add(new ObservableKeyValuePair<TKey, TValue>(key, value));
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Add(ObservableKeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            var item = Collection.FirstOrDefault(i => Equals(i.Key, key));
            return (item != null && base.Remove(item));
        }

        public bool Remove(KeyValuePair<TKey, TValue> pair)
        {
            return Remove(pair.Key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            var item = Collection.FirstOrDefault(i => Equals(i.Key, key));
            if (item != null)
            {
                value = item.Value;
                return true;
            }

            value = default(TValue);
            return false;
        }

        public TValue this[TKey key]
        {
            get
            {
                // A missing key makes First throw InvalidOperationException.
                return Collection.First(i => Equals(i.Key, key)).Value;
            }
            set
            {
                // An existing key has its pair's Value set in place, so no element is added or
                // removed.
                var item = Collection.FirstOrDefault(i => Equals(i.Key, key));
                if (item == null)
                    Add(key, value);
                else
                    item.Value = value;
            }
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Copies into a temporary list first; List.CopyTo throws when the array is too short
            // from arrayIndex.
            Collection.Select(n => new KeyValuePair<TKey, TValue>(n.Key, n.Value)).ToList().CopyTo(array, arrayIndex);
        }


        public bool IsReadOnly => false;

        #endregion // IDictionary Implementation

        #region IEnumerable<...> Implementation

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator yields the ObservableKeyValuePair elements themselves,
            // unlike the generic one below, which yields new KeyValuePair copies.
            return base.GetEnumerator();
        }

        public new IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return Collection.Select(i => new KeyValuePair<TKey, TValue>(i.Key, i.Value)).GetEnumerator();
        }

        #endregion // IEnumerable<...> Implementation


    }


}
