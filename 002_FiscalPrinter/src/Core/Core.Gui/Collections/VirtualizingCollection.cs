/*
 * Shows a database result set as a read-only list. Count is asked from the IDataViewLoader once
 * and cached. The indexer loads items in pages of 100 on first access and keeps each page in a
 * dictionary. OrderBy and Where hand the sort or filter to the loader, then Reset drops the cached
 * count and pages and raises change events so bound views read everything again. Enumeration and
 * CopyTo walk every index, so they load every page. Members that change the list throw
 * NotSupportedException, and the non-generic IList members forward to the typed ones for WPF
 * binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Criteria;

namespace Ellenia.Core.Gui.Collections
{
    /// <summary>
    /// Lista tylko do odczytu nad <see cref="IDataViewLoader"/>: liczba elementów z bazy, strony wczytywane przy pierwszym odczycie.
    /// </summary>
    public class VirtualizingCollection<T> : IVirtualizingCollection<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged where T : class
    {
        #region Fields

        private const int PageSize = 100;

        private readonly IDataViewLoader _loader;
        /// <summary>
        /// Pages keyed by page number. They are not evicted; only Reset clears them, so a long
        /// scroll keeps every visited page in memory.
        /// </summary>
        private readonly Dictionary<int, IList<T>> _pages = new Dictionary<int, IList<T>>();
        /// <summary>
        /// -1 means not loaded yet; Count queries the loader only in that state.
        /// </summary>
        private int _count = -1;

        #endregion

        #region Constructors

        public VirtualizingCollection(IDataViewLoader loader)
        {
            _loader = loader;
        }

        #endregion

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        #region IVirtualizingCollection

        public void OrderBy(Order order)
        {
            // The loader gets the new sort before Reset, so the Count and page reads that the
            // Reset events trigger already use it.
            _loader.SetSort(order);
            Reset();
        }

        public void Where(IList<ICriterion> criterions)
        {
            _loader.SetFilter(criterions);
            Reset();
        }

        private void Reset()
        {
            _count = -1;
            _pages.Clear();
            // "Item[]" is the name WPF uses for the indexer. With the Reset collection change, it
            // makes bound controls read Count and items again.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #endregion

        #region IList<T>

        public int Count
        {
            get
            {
                if (_count < 0)
                    _count = _loader.GetDataCount();
                return _count;
            }
        }

        public T this[int index]
        {
            get
            {
                // Calling Count here loads the count on first access, so the range check always
                // uses the loader's total.
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException("index");

                // Example: index 250 gives page 2 and start 200, so the loader is called with 200
                // and 300. Take keeps at most 100 items, and offset 50 picks the item.
                int page = index / PageSize;
                IList<T> items;
                if (!_pages.TryGetValue(page, out items))
                {
                    int start = page * PageSize;
                    items = _loader.GetDataItems<T>(start, start + PageSize).Take(PageSize).ToList();
                    // The page is cached even when it is short, so later reads in the same page do
                    // not query the loader again.
                    _pages[page] = items;
                }

                int offset = index % PageSize;
                // When the loader returns fewer rows than the offset needs (the data shrank after
                // Count was read), the result is null instead of an exception.
                return offset < items.Count ? items[offset] : null;
            }
            set { throw new NotSupportedException(); }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Szuka elementu tylko we wczytanych stronach.
        /// </summary>
        public int IndexOf(T item)
        {
            // Only loaded pages are searched. An item that exists in the data but sits on a page
            // not yet read gives -1, and so does Contains.
            foreach (var page in _pages)
            {
                int offset = page.Value.IndexOf(item);
                if (offset >= 0)
                    return page.Key * PageSize + offset;
            }
            return -1;
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Goes through the enumerator, so it loads every page. The array must have room for
            // Count items from arrayIndex.
            foreach (T item in this)
                array[arrayIndex++] = item;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Count is read on each step; a Reset during enumeration changes both the count and
            // the pages being walked.
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T item) { throw new NotSupportedException(); }

        public void Insert(int index, T item) { throw new NotSupportedException(); }

        public bool Remove(T item) { throw new NotSupportedException(); }

        public void RemoveAt(int index) { throw new NotSupportedException(); }

        public void Clear() { throw new NotSupportedException(); }

        #endregion

        #region IList (wiązanie danych WPF)

        object IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        int IList.Add(object value) { throw new NotSupportedException(); }

        /// <summary>
        /// "as" turns a value of another type into null before the typed search.
        /// </summary>
        bool IList.Contains(object value) { return Contains(value as T); }

        int IList.IndexOf(object value) { return IndexOf(value as T); }

        void IList.Insert(int index, object value) { throw new NotSupportedException(); }

        void IList.Remove(object value) { throw new NotSupportedException(); }

        void ICollection.CopyTo(Array array, int index)
        {
            // Same walk as the typed CopyTo; SetValue throws if the array's element type cannot
            // hold T.
            foreach (T item in this)
                array.SetValue(item, index++);
        }

        #endregion
    }
}
