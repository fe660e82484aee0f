/*
 * Adds a filter of type TFilter to a list module. After the base rebuild, RefreshItems passes the
 * criteria from Filter.BuildCriterions to the list when the list is a virtualizing collection. The
 * apply command only refreshes. The reset command clears the filter first, then refreshes.
 */
using Ellenia.Core.Gui.Collections;

namespace Ellenia.Core.Gui.Model.Base
{
    /// <summary>
    /// Bazowa klasa modułu z listą filtrowaną filtrem <typeparamref name="TFilter"/>.
    /// </summary>
    public abstract class FilteredListViewModel<TFilter, T> : ListViewModel<T> where TFilter : FilterModel, new()
    {
        protected FilteredListViewModel()
        {
            // The new() constraint lets the list build its filter itself, before any refresh needs
            // it.
            Filter = new TFilter();
            ApplyFilterCommand = new DelegateCommand(OnApplyFilter);
            ResetFilterCommand = new DelegateCommand(OnResetFilter);
        }

        public TFilter Filter { get; private set; }

        public DelegateCommand ApplyFilterCommand { get; private set; }

        public DelegateCommand ResetFilterCommand { get; private set; }

        /// <summary>
        /// Odświeża listę i nakłada na nią kryteria filtra.
        /// </summary>
        protected override void RefreshItems()
        {
            base.RefreshItems();

            // Lists of other types are left unfiltered. Where also makes the collection drop its
            // cached count and pages.
            var items = Items as IVirtualizingCollection<T>;
            if (items != null)
                items.Where(Filter.BuildCriterions());
        }

        protected virtual void OnApplyFilter()
        {
            RefreshItems();
        }

        protected virtual void OnResetFilter()
        {
            Filter.ClearCriterions();
            RefreshItems();
        }
    }
}
