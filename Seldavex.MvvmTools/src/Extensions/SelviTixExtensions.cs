/*
 * Extension helpers for collections, strings and XmlReader. They cover bulk and sorted insertion,
 * merging without duplicates, case-insensitive comparison, search and replacement, skipping ahead
 * to XML elements, and number parsing that accepts either decimal separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Seldavex.MvvmTools.Extensions
{
    public static class SelviTixExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            // A null collection is silently ignored. A List uses its own AddRange, and other
            // collections add the items one at a time.
            if (collection == null)
            {
                return;
            }

            if (collection is List<T> listCollection)
            {
                listCollection.AddRange(items);
                return;
            }

            if (collection != null)
            {
                foreach (T item in items)
                {
                    collection.Add(item);
                }
            }
        }

        /// <summary>
        /// Merge two ICollections together such that repeating items are only merged in once.
        /// </summary>
        public static void MergeUnique<T>(this IList<T> list, IEnumerable<T> itemsToMerge)
        {
            // The list's order is not kept: items come back in HashSet enumeration order, and
            // duplicates already in the list are also collapsed.
            var hashItems = new HashSet<T>(list);
            hashItems.UnionWith(itemsToMerge);
            list.Clear();
            list.AddRange(hashItems);
        }

        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector)
        {
            // Keeps the first item for each key, in order of first appearance, because GroupBy
            // yields its groups in that order.
            return source.GroupBy(selector).Select(x => x.First());
        }

        public static int CompareNoCase(this string s1, string s2)
        {
            return string.Compare(s1, s2, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EqualsNoCase(this string s1, string s2)
        {
            return string.Compare(s1, s2, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static int IndexOfNoCase(this string s, string subS)
        {
            // Unlike CompareNoCase and EqualsNoCase, which compare ordinally, this search uses the
            // current culture's case rules.
            return s.IndexOf(subS, 0, StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool ContainsNoCase(this string s, string subS)
        {
            return s.IndexOfNoCase(subS) != -1;
        }


        /// <summary>
        /// Move the reader forward until an XmlNodeType element is reached, then return,
        /// Ie skip all text and comments found
        /// </summary>
        public static void MoveToNextElement(this XmlReader reader)
        {
            // If no element follows, Read returns false at the end of input and the reader stays
            // at the end.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    return;
                }
            }
        }

        public static void MoveToEndElement(this XmlReader reader)
        {
            // Stops at the next end tag of any element, not necessarily the current one, so in
            // <a><b>x</b></a> starting at a it stops at </b>. Self-closing elements produce no end
            // tag.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Add an item into a list in its sorted position according to the comparer.
        /// </summary>
        public static void AddSorted<T>(this IList<T> list, T item, IComparer<T> comparer = null)
        {
            if (list == null)
                return;
            if (comparer == null)
                comparer = Comparer<T>.Default;
            // Assumes the list is already sorted and scans it linearly. The item is inserted
            // before the first item that compares greater or equal, so equal items go ahead of
            // existing ones. For example, inserting 3 into [1,3,5] puts it at index 1.
            int i = 0;
            for (; i < list.Count; i++)
            {
                int comp = comparer.Compare(list[i], item);
                if (comp >= 0)
                    break;
            }
            list.Insert(i, item);
        }

        public static string Replace(this string originalString, string oldValue, string newValue, StringComparison comparisonType)
        {
            int count;
            var startIndex = 0;
            for (count = 0; ; count++)
            {
                // Each search resumes after the newly inserted text, so inserted text is never
                // matched again: replacing "a" with "aa" in "ab" gives "aab". A null newValue
                // deletes the matches.
                startIndex = originalString.IndexOf(oldValue, startIndex, comparisonType);
                if (startIndex == -1)
                {
                    break;
                }
                originalString = originalString.Substring(0, startIndex) + (newValue ?? string.Empty) +
                                 originalString.Substring(startIndex + oldValue.Length);

                startIndex += newValue?.Length ?? 0;
            }
            return originalString;
        }

        /// <summary>
        /// Performs conversion of use "." or "," as decimal separator to current culture
        /// </summary>
        public static bool TryParseEx(this string s, out double result)
        {
            // Both separators become '.' before an invariant-culture parse, so "1,5" and "1.5"
            // both give 1.5, but "1,234.5" fails because it ends up with two points. A null string
            // returns false.
            return double.TryParse(s?.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".").Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out result);
        }
    }
}
