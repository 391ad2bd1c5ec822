/*
 * Sorts a BindingList in place for data binding. ApplySortCore orders the items by the chosen
 * property's value, refills the inner list, records the sort and raises a single Reset so bound
 * views redraw.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace QuanoBex.Util
{
    /// <summary>
    /// A BindingList that a DataGridView can sort by a column's property; the sort reorders the
    /// list itself, so an index into the list matches the grid's row.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool _isSorted;
        private PropertyDescriptor _sortProperty;
        private ListSortDirection _sortDirection;

        protected override bool SupportsSortingCore => true;
        protected override bool IsSortedCore => _isSorted;
        protected override PropertyDescriptor SortPropertyCore => _sortProperty;
        protected override ListSortDirection SortDirectionCore => _sortDirection;

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            // Comparer<object>.Default needs the values to implement IComparable. OrderBy is
            // stable, so items with equal keys keep their current relative order.
            var sorted = direction == ListSortDirection.Ascending
                ? Items.OrderBy(item => prop.GetValue(item), Comparer<object>.Default).ToList()
                : Items.OrderByDescending(item => prop.GetValue(item), Comparer<object>.Default).ToList();
            // Items is the inner list, so clearing and refilling it raises no per-item events; the
            // one Reset below covers them all.
            Items.Clear();
            foreach (var item in sorted)
            {
                Items.Add(item);
            }

            _sortProperty = prop;
            _sortDirection = direction;
            _isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Clears only the sort state; the items stay in their sorted order.
        /// </summary>
        protected override void RemoveSortCore()
        {
            _isSorted = false;
            _sortProperty = null;
        }
    }
}
