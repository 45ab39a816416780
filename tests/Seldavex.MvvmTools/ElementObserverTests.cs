using System.Collections.Generic;
using System.ComponentModel;
using Seldavex.MvvmTools.Collections;
using Xunit;

namespace Tests.SeldavexMvvmTools
{
    public class ElementObserverTests
    {
        private class Item : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public void Change(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        [Fact]
        public void ReportsChangesOfPresentElementsOnly()
        {
            var kept = new Item();
            var removed = new Item();
            var added = new Item();
            var collection = new ObservableCollection<Item> { kept, removed };
            var heard = new List<string>();
            var observer = new CollectionElementPropertyObserver<Item>(collection, (s, e) => heard.Add(e.PropertyName));

            // The removal comes before any change is raised. The removed item must be
            // unsubscribed, so its "b" is never heard.
            collection.Remove(removed);
            collection.Add(added);
            kept.Change("a");
            removed.Change("b");
            added.Change("c");
            Assert.Equal(new[] { "a", "c" }, heard);

            // Clear drops the subscription of every item, so the "d" of the cleared item is not
            // heard. Adding the item again subscribes it anew.
            collection.Clear();
            kept.Change("d");
            collection.Add(kept);
            // After Dispose nothing is heard again: not the "e" of a present item, and not an item
            // added later.
            observer.Dispose();
            kept.Change("e");
            collection.Add(new Item());
            Assert.Equal(new[] { "a", "c" }, heard);
        }
    }
}
