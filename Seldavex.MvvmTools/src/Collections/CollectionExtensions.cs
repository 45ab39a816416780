using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// Provides additional methods for working with <see cref="ICollection{T}"/>, <see cref="IList{T}"/> and <see cref="IEnumerable{T}"/>
    /// </summary>
    public static class CollectionExtensions
    {
        #region M:IList.ForEach(action)
        /// <summary>
        /// Runs the action on every element immediately, in list order; nothing is returned.
        /// </summary>
        public static void ForEach<T>(this IList<T> list, Action<T> action)
        {
            foreach (var i in list)
            action(i);
        }
        #endregion

        #region M:IEnumerable.ForEach(action)
        /// <summary>
        /// Lazy: the action runs only as the result is enumerated, once per element per
        /// enumeration, and each element is passed through unchanged.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> list, Action<T> action)
        {
            foreach (var i in list)
            {
                action(i);
                yield return i;
            }
        }
        #endregion

        #region Collection edit

        public static int RemoveAll<T>(this IList<T> list, Predicate<T> match)
        {
            // A List<T> does the removal itself in one pass; other lists fall back to removing one
            // index at a time.
            var list2 = list as List<T>;
            if (list2 != null)
                return list2.RemoveAll(match);

            var index = 0;
            var removedCount = 0;
            // The index advances only when nothing is removed, because RemoveAt shifts the next
            // element into the current slot.
            while (index < list.Count)
            {
                if (match(list[index]))
                {
                    list.RemoveAt(index);
                    ++removedCount;
                }
                else
                    ++index;
            }
            return removedCount;
        }

        public static void RemoveRange<T>(this IList<T> collection, int index, int count)
        {
            if(count == 0) return;

            var c = collection as List<T>;
            if (c != null)
            {
                c.RemoveRange(index, count);
                return;
            }

            // Removes from the highest index down so the lower indexes still to be removed do not
            // shift.
            for (var i = index + count - 1; i >= index; i--)
                collection.RemoveAt(i);
        }

        public static void RemoveDuplicates<T, TKey>(this IList<T> collection, Func<T, TKey> keySelector)
        {
            if (collection == null) 
                return;
            // The grouping is lazy, so Any and the loop each re-evaluate it; the first element of
            // each group by list order is kept and later ones are removed.
            var duplicates = collection.GroupBy(i => keySelector(i)).Where(g => g.Count() > 1);
            if (duplicates.Any())
            {
                ((collection as ISuppressableNotifications))?.SuppressNotifications(true, true);
                // Remove drops the first equal element, so with duplicates equal by Equals as well
                // as by key it can remove the kept one.
                foreach (var duplicate in duplicates)
                foreach (var value in duplicate.Skip(1))
                    collection.Remove(value);
                ((collection as ISuppressableNotifications))?.SuppressNotifications(false, true);
            }
        }

        public static void Sort<T>(this ObservableCollection<T> collection) where T : IComparable
        {
            // Each Move puts the next sorted element at position i, so after step i the first i+1
            // slots are final; the search for the next element starts at position i.
            var sorted = collection.OrderBy(x => x).ToList();
            for (var i = 0; i < sorted.Count; i++)
                collection.Move(collection.Skip(i).ToList().IndexOf(sorted[i]) + i, i);
        }

        public static void AddSorted<T>(this IList<T> list, T item)
        {
            AddSorted(list, item, x => x);
        }

        public static void AddSorted<T, TKey>(this IList<T> list, T item, Func<T, TKey> keySelector, IComparer<TKey> comparer = null)
        {
            // Without a comparer the key type's default ordering is used.
            if (comparer == null) comparer = Comparer<TKey>.Default;

            var lo = 0;
            var hi = list.Count - 1;
            while (lo <= hi)
            {
                // Binary search over a list assumed already sorted by the key; lo ends at the
                // first slot whose key is greater, e.g. key 5 into [1,3,7] gives lo = 2.
                var mid = (lo + hi) / 2;
                var comparison = comparer.Compare(keySelector(item), keySelector(list[mid]));
                if (comparison == 0)
                {
                    // On an equal key the item goes at that equal element's position, ahead of it.
                    lo = mid;
                    break;
                }

                if (comparison > 0)
                    lo = mid + 1;
                else
                    hi = mid - 1;
            }

            list.Insert(lo, item);
        }

        public static int FindIndex<T>(this IList<T> source, Predicate<T> match)
        {
            return FindIndex(source, 0, match);
        }
        public static int FindIndex<T>(this IList<T> source, int startIndex, Predicate<T> match)
        {
            // A null or empty source gives -1 before the arguments are checked.
            if (source == null || source.Count == 0) return -1;
            // startIndex equal to Count is allowed and simply finds nothing.
            if (startIndex > source.Count || match == null)
                throw new ArgumentOutOfRangeException();
            var resIndex = -1;
            for (var i = startIndex; i < source.Count; i++)
            {
                if (match(source[i]))
                {
                    resIndex = i;
                    break;
                }
            }
            return resIndex;
        }

        public static void Fill<T>(this T[] array, params T[] value)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            if (value.Length > array.Length)
                throw new ArgumentException("Length of value array must not be more than length of destination");

            // copy the source array into the destination
            Array.Copy(value, array, value.Length);

            // copy the step-up copied chunk while that chunk fits into the
            // array twice, doubling the size of the copied chunk on each
            // iteration.
            int copyLength, nextCopyLength;
            // Doubles the filled prefix each pass, e.g. value length 2 into 10 slots: copies 2,
            // then 4, stopping when 8 would reach the length.
            for (copyLength = value.Length; (nextCopyLength = copyLength << 1) < array.Length; copyLength = nextCopyLength)
                Array.Copy(array, 0, array, copyLength, copyLength);

            // Copy the remaining chunk that would take the count over the array
            // length.
            Array.Copy(array, 0, array, copyLength, array.Length - copyLength);
        }

        #endregion

        #region Collection reverse enumerable

        /// <summary>
        /// Reverse enumeration through list or linked list elements
        /// </summary>
        public static IEnumerable<T> Reverse<T>(IList<T> list)
        {
            if (list != null)
                for (var i = list.Count - 1; i >= 0; i--)
                    yield return list[i];
        }

        /// <summary>
        /// Reverse enumeration through list or linked list elements
        /// </summary>
        public static IEnumerable<T> Reverse<T>(LinkedList<T> list)
        {
            if (list != null)
                for (var node = list.Last; node != null; node = node.Previous)
                    yield return node.Value;
        }
        #endregion

        #region GetEnumerableHashCode(getItemHashCode)
        /// <summary>
        /// XOR of item hashes is order-independent, so permutations of the same items share a code;
        /// an empty sequence makes Aggregate throw.
        /// </summary>
        public static int GetEnumerableHashCode<T>(this IEnumerable<T> sequence, Func<T, int> getItemHashCode = null)
        {
            if (getItemHashCode == null) getItemHashCode = item => item.GetHashCode();
            return sequence.Select(item => getItemHashCode(item)).Aggregate((total, nextCode) => total ^ nextCode);
        }
        #endregion

        #region observable collection converter
        public static IObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerable)
        {
            return new ObservableCollection<T>(enumerable);
        }
        #endregion

        #region EqualDictionary(d1, d2)
        public static bool EqualDictionary<TKey, TValue>(this IDictionary<TKey, TValue> d1, IDictionary<TKey, TValue> d2)
        {
            if (d1 == null || d2 == null) return false;
            if (d1.Count != d2.Count) return false;
            // Same count plus every d1 key found in d2 with an equal value means the key sets
            // match; a null value in d1 throws on Equals.
            return d1.All(p => d2.TryGetValue(p.Key, out var value) && value.Equals(p.Value));
        }
        #endregion

        #region Weak CollectionChanged EventHandlers
        /// <summary>
        /// Adds a weak collection change event handler. References to the handler are not kept and it can be garbage collected whenever GC.Collect() is called.
        /// Note: Does not work for anonymous callbacks and usually requires a static handler method.
        /// </summary>
        /// <param name="source">An object to add the weak handler to.</param>
        /// <param name="handler">A handler to add.</param>
        public static void AddWeakCollectionChangeHandler(this INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> handler)
        {
            WeakEventManager<INotifyCollectionChanged, NotifyCollectionChangedEventArgs>.AddHandler(source, nameof(source.CollectionChanged), handler);
        }

        /// <summary>
        /// Removes a previously added weak collection change event handler.
        /// </summary>
        /// <param name="source">An object to add the weak handler to.</param>
        /// <param name="handler">A handler to remove.</param>
        public static void RemoveWeakCollectionChangeHandler(this INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> handler)
        {
            WeakEventManager<INotifyCollectionChanged, NotifyCollectionChangedEventArgs>.RemoveHandler(source, nameof(source.CollectionChanged), handler);
        }
        #endregion
    }
}
