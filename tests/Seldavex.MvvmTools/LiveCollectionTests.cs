/*
 * Checks the live views over ObservableCollection that follow their source as it changes. Filtered
 * keeps matching items in source order. Sorted orders by a comparison and keeps ties in source
 * order. Converter maps each item at its index, and Cast casts each item. Merging joins several
 * sources in slot order. For the views that take a filter, comparison or conversion, Update
 * applies that delegate again when it depends on a changed variable. One test chains a filtered
 * and a sorted view and counts the events one added item raises. Each test traces edits and
 * compares the view's contents.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Seldavex.MvvmTools.Collections;
using Xunit;

namespace Tests.SeldavexMvvmTools
{
    public class LiveCollectionTests
    {
        [Fact]
        public void FilteredFollowsSourceInSourceOrder()
        {
            var source = new ObservableCollection<int> { 1, 2, 3, 4 };
            var even = new FilteredObservableCollection<int>(source, n => n % 2 == 0);
            Assert.Equal(new[] { 2, 4 }, even);

            // Source becomes 1,2,6,3,4, then 1,2,6,3,4,5 after Add(5), then 1,6,3,4,5 after
            // Remove(2); its even items in source order are 6 and 4.
            source.Insert(2, 6);   // between 2 and 4 in the source
            source.Add(5);
            source.Remove(2);
            Assert.Equal(new[] { 6, 4 }, even);
        }

        [Fact]
        public void FilteredUpdateAppliesAChangedFilter()
        {
            var limit = 2;
            var source = new ObservableCollection<int> { 1, 2, 3 };
            // The filter reads limit each time it runs, but raising limit to 3 changes nothing
            // until Update filters again.
            var small = new FilteredObservableCollection<int>(source, n => n <= limit);
            limit = 3;
            Assert.Equal(new[] { 1, 2 }, small);
            small.Update();
            Assert.Equal(new[] { 1, 2, 3 }, small);
        }

        [Fact]
        public void FilteredFollowsANewSource()
        {
            // Built without a source; assigning BaseObservableCollection later fills the view and
            // follows that source's changes.
            var filtered = new FilteredObservableCollection<int>(null, n => n > 1);
            var source = new ObservableCollection<int> { 1, 2 };
            filtered.BaseObservableCollection = source;
            source.Add(3);
            Assert.Equal(new[] { 2, 3 }, filtered);
        }

        [Fact]
        public void SortedKeepsOrderAndSourceOrderOfTies()
        {
            var source = new ObservableCollection<string> { "bb", "a", "cc" };
            // Order by length. With bb,a,cc,d,eee after the adds and bb removed, the length-1
            // items stay in source order (a, d), then cc, then eee.
            var byLength = new SortedObservableCollection<string>(source, (x, y) => x.Length - y.Length, false);
            Assert.Equal(new[] { "a", "bb", "cc" }, byLength);

            source.Add("d");
            source.Add("eee");
            source.Remove("bb");
            Assert.Equal(new[] { "a", "d", "cc", "eee" }, byLength);
        }

        [Fact]
        public void SortedUpdateSortsAgainWithChangedComparison()
        {
            var descending = false;
            var source = new ObservableCollection<int> { 2, 1, 3 };
            // Changing descending has no effect until Update sorts again with the comparison.
            var sorted = new SortedObservableCollection<int>(source, (x, y) => descending ? y - x : x - y);
            descending = true;
            sorted.Update();
            Assert.Equal(new[] { 3, 2, 1 }, sorted);
        }

        [Fact]
        public void ConverterMapsAndFollowsEachChangeAtItsIndex()
        {
            var source = new ObservableCollection<int> { 1, 2, 3 };
            var texts = new ConverterObservableCollection<int, string>(source, n => "#" + n, false);
            Assert.Equal(new[] { "#1", "#2", "#3" }, texts);

            // Source goes 1,9,2,3 after the insert, 1,9,2 after RemoveAt(3), 7,9,2 after the
            // assignment, and 9,2,7 after Move(0,2); each step is mirrored at the same index.
            source.Insert(1, 9);
            source.RemoveAt(3);
            source[0] = 7;
            source.Move(0, 2);
            Assert.Equal(new[] { "#9", "#2", "#7" }, texts);
        }

        [Fact]
        public void ConverterUpdateConvertsAgain()
        {
            var prefix = "a";
            var source = new ObservableCollection<int> { 1 };
            // The conversion reads prefix when it runs; Update converts all items again, turning
            // a1 into b1.
            var texts = new ConverterObservableCollection<int, string>(source, n => prefix + n);
            prefix = "b";
            texts.Update();
            Assert.Equal(new[] { "b1" }, texts);
        }

        [Fact]
        public void CastFollowsItsSource()
        {
            var source = new ObservableCollection<string> { "x" };
            var objects = new CastObservableCollection<string, object>(source);
            source.Add("y");
            Assert.Equal(new object[] { "x", "y" }, objects);
        }

        [Fact]
        public void MergingConcatenatesAndPlacesChangesOfLaterSources()
        {
            var first = new ObservableCollection<int> { 1, 2 };
            var second = new ObservableCollection<int> { 10 };
            // Merged starts as 1,2,10. Then 1,2,9,10 after the insert into second, 1,2,3,9,10
            // after first.Add(3), 1,2,3,9 after removing 10, and 2,3,9 after first.RemoveAt(0).
            var merged = new MergingObservableCollection<int>(first, second, false);

            second.Insert(0, 9);
            first.Add(3);
            second.Remove(10);
            first.RemoveAt(0);
            Assert.Equal(new[] { 2, 3, 9 }, merged);
        }

        [Fact]
        public void MergingSetCollectionAddsEmptySlotsAndReplacesASlot()
        {
            var merged = new MergingObservableCollection<int>(thread: false);
            // Setting slot 2 of an empty merge creates slots 0 and 1 with no collection, so there
            // are three slots and slot 0 is null.
            merged.SetCollection(2, new ObservableCollection<int> { 5 });
            Assert.Equal(3, merged.CollectionCount);
            Assert.Null(merged.GetCollection(0));

            var replaced = new ObservableCollection<int> { 1 };
            merged.SetCollection(0, replaced);
            // Replacing slot 0 stops the merge from following the replaced collection; the null
            // slot 1 adds no items, leaving 4 then 5.
            merged.SetCollection(0, new ObservableCollection<int> { 4 });
            replaced.Add(8);   // no longer merged
            Assert.Equal(new[] { 4, 5 }, merged);
        }

        [Fact]
        public void ChainedViewsRaiseAddForASingleNewItem()
        {
            var source = new ObservableCollection<int> { 3, 1 };
            // Adding 2 passes through the filter and is placed by the sort; the sorted view must
            // report it as one Add, not as a reset or several events.
            var sorted = new SortedObservableCollection<int>(new FilteredObservableCollection<int>(source, n => n > 0), (x, y) => x - y);
            var actions = new List<NotifyCollectionChangedAction>();
            sorted.CollectionChanged += (s, e) => actions.Add(e.Action);

            source.Add(2);
            Assert.Equal(NotifyCollectionChangedAction.Add, Assert.Single(actions));
            Assert.Equal(new[] { 1, 2, 3 }, sorted);
        }

        [Fact]
        public void SortPlacesEqualElementsTogether()
        {
            var collection = new ObservableCollection<int> { 3, 1, 2, 1 };
            // Equal values end up next to each other: 3,1,2,1 sorts to 1,1,2,3.
            collection.Sort();
            Assert.Equal(new[] { 1, 1, 2, 3 }, collection);
        }
    }
}
