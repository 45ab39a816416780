/*
 * Keeps items sorted: an outside insert goes to AddSorted, and m_sorting lets inserts made during
 * that call reach the base list directly.
 */
using System;

namespace Seldavex.MvvmTools.Collections
{
    public class AsyncOrderedObservableCollection<T> : AsyncObservableCollection<T>
        where T : IComparable<T>
    {
        private bool m_sorting;

        protected override void InsertItem(int index, T item)
        {
            if (m_sorting)
            {
                base.InsertItem(index, item);
                return;
            }

            // The caller's index is ignored here.
            m_sorting = true;
            this.AddSorted(item);
            m_sorting = false;
        }
    }
}
