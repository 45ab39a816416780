/*
 * Tests CollectionElementPropertyObserver, which hands on PropertyChanged from the items currently
 * in an ObservableCollection. Also tests PropertyChangeHelper's SetProperty and the nesting of
 * Suppressor guards. Small fake classes stand in for real items and models.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Xunit;

namespace Tests.SeldavexMvvmTools
{
    public class ElementObserverTests
    {
        private class Item : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Raises PropertyChanged with the given name, so a test can trigger a change on
            /// demand.
            /// </summary>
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

            collection.Remove(removed);
            collection.Add(added);
            kept.Change("a");
            removed.Change("b");
            added.Change("c");
            // The removed item's "b" is not heard, while the item added after the observer was
            // built is heard.
            Assert.Equal(new[] { "a", "c" }, heard);

            collection.Clear();
            kept.Change("d");
            // After Clear, "d" from the former item goes unheard. Re-adding that item just before
            // Dispose does not let "e" through.
            collection.Add(kept);
            observer.Dispose();
            kept.Change("e");
            collection.Add(new Item());
            // After Dispose, neither item changes nor later additions reach the handler.
            Assert.Equal(new[] { "a", "c" }, heard);
        }
    }

    public class PropertyChangeHelperTests
    {
        private class Model : PropertyChangeHelper, ISuppressable
        {
            public int Level;
            public int Updates;
            public bool IsSuppressed { get; private set; }
            /// <summary>
            /// SetProperty takes an equality check, a setter and the property name, and returns
            /// false when the value is unchanged.
            /// </summary>
            public bool SetLevel(int value) => SetProperty<int>(() => Level == value, () => Level = value, "Level");
            /// <summary>
            /// Counts one update on each release that asks for it, so the tests can see how many
            /// releases really happened.
            /// </summary>
            public void Suppress(bool suppress, bool updateOnRelease = true)
            {
                if (!suppress && updateOnRelease)
                    Updates++;
                IsSuppressed = suppress;
            }
            public void OnUnsuppressed() { }
        }

        [Fact]
        public void EqualityCheckSkipsOnlyEqualValues()
        {
            var model = new Model { Level = 5 };
            var heard = new List<string>();
            model.PropertyChanged += (s, e) => heard.Add(e.PropertyName);

            Assert.False(model.SetLevel(5));
            Assert.True(model.SetLevel(7));
            Assert.Equal(7, model.Level);
            // Only the change from 5 to 7 raised PropertyChanged; setting the same value raised
            // nothing.
            Assert.Equal(new[] { "Level" }, heard);
        }

        [Fact]
        public void GuardWithoutSuppressLeavesOuterSuppression()
        {
            var model = new Model();
            using (new Suppressor(model))
            {
                // A guard built with false leaves the model in the outer suppression.
                using (new Suppressor(false, model))
                    Assert.True(model.IsSuppressed);
                Assert.True(model.IsSuppressed);
                Assert.Equal(0, model.Updates);
            }
            Assert.False(model.IsSuppressed);
            // Only the outer guard's release counted as an update.
            Assert.Equal(1, model.Updates);
        }
    }
}
