using System;
using System.Collections;
using System.Windows.Forms;

namespace Nornenia.UI
{
	/// <summary>
	/// Contains items of the DListView.
	/// </summary>
	public class DListViewItemCollection : CollectionBase
	{
		private DListView _owner;

		/// <summary>
		/// Initializes a new instance of the <see cref="Nornenia.UI.DListViewItemCollection"/> class with the specified owner.
		/// </summary>
		/// <param name="owner">The owner of the item collection.</param>
		public DListViewItemCollection(DListView owner)
		{
			if (owner == null)
				throw new ArgumentNullException("owner");

			_owner = owner;
		}

		/// <summary>
		/// Sorts the items in the collection.
		/// </summary>
		public void Sort()
		{
			// With SortOrder.None, items keep the order they were inserted in.
			if (_owner != null && _owner.SortOrder != SortOrder.None)
				InnerList.Sort(new DListViewItemSorter(_owner.SortOrder));
		}

		/// <summary>
		/// Gets whether the collection is read-only.
		/// </summary>
		/// <value>True if the collection is read-only, otherwise false.</value>
		public bool IsReadOnly
		{
			get { return List.IsReadOnly; }
		}

		/// <summary>
		/// Gets the item with the specified index from the collection.
		/// </summary>
		/// <value>The item with the specified index, or <i>null</i> if the index is out of range.</value>
		public DListViewItem this[int index]
		{
			get
			{
				// Out-of-range indexes return null instead of throwing. This is what lets the
				// string indexer yield null when IndexOf is negative.
				if (index < 0 || index >= Count)
					return null;
				else
					return (DListViewItem)List[index];
			}
		}

		/// <summary>
		/// Gets the item with the specified text from the collection.
		/// </summary>
		/// <value>The item with the specified text, or <i>null</i> if the item is not contained within the collection.</value>
		public DListViewItem this[string text]
		{
			get { return this[IndexOf(text)];  }
		}

		/// <summary>
		/// Inserts an item into the collection at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index where the item is to be inserted in the collection.</param>
		/// <param name="item">The item to insert into the collection.</param>
		public void Insert(int index, DListViewItem item)
		{
			List.Insert(index, item);
		}

		/// <summary>
		/// Removes an item from the collection.
		/// </summary>
		/// <param name="item">The item to be removed from the collection.</param>
		public void Remove(DListViewItem item)
		{
			List.Remove(item);
		}

		/// <summary>
		/// Removes the item with the specified text from the collection.
		/// </summary>
		/// <param name="text">The text of the item to be removed from the collection.</param>
		public void Remove(string text)
		{
			// Only the first match is removed. A miss does nothing.
			int index = IndexOf(text);
			if (index >= 0)
				List.RemoveAt(index);
		}

		/// <summary>
		/// Gets whether the collection contains the specified item.
		/// </summary>
		/// <param name="item">The item to locate in the collection.</param>
		/// <returns>True if the collection contains the item, otherwise false.</returns>
		public bool Contains(DListViewItem item)
		{
			return List.Contains(item);
		}

		/// <summary>
		/// Searches the collection for the index of the specified item.
		/// </summary>
		/// <param name="item">The item to locate in the collection.</param>
		/// <returns>The zero-based index of the specified item; otherwise a negative number.</returns>
		public int IndexOf(DListViewItem item)
		{
			// In sorted mode, the binary search assumes the list is still sorted under the current
			// order. It matches by ToString text, so a hit on another item with equal text falls
			// back to a search by reference. A miss gives a negative number.
			SortOrder sortOrder = _owner.SortOrder;
			if (sortOrder == SortOrder.None)
				return List.IndexOf(item);
			int index = InnerList.BinarySearch(item, new DListViewItemSorter(_owner.SortOrder));
			return (index >= 0 && InnerList[index] != item) ? List.IndexOf(item) : index;
		}

		/// <summary>
		/// Searches the collection for the index of the specified item.
		/// </summary>
		/// <param name="text">The text of the item to locate in the collection.</param>
		/// <returns>The zero-based index of the item with the specified text; otherwise a negative number.</returns>
		public int IndexOf(string text)
		{
			SortOrder sortOrder = _owner.SortOrder;
			if (sortOrder == SortOrder.None)
			{
				// The unsorted path compares case-insensitively and returns the first match in
				// list order.
				for (int i = 0; i < List.Count; i++)
					if (string.Compare(this[i].Text, text, true) == 0)
						return i;
				return -1;
			}
			else
				return InnerList.BinarySearch(text, new DListViewItemSorter(_owner.SortOrder, true));
		}

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="item">The item to add to the collection.</param>
		/// <returns>The index of the new item added to the collection.</returns>
		public int Add(DListViewItem item)
		{
			// Outside an update a sorted insert moves the item, so its index is looked up again.
			int index = List.Add(item);
			return (_owner.SortOrder == SortOrder.None || _owner.Updating) ? index : IndexOf(item);
		}

		/// <summary>
		/// Adds a range of items to the collection.
		/// </summary>
		/// <param name="items">An array containing the items to add to the collection.</param>
		public void AddRange(DListViewItem[] items)
		{
			// AddRange writes to InnerList, so OnInsertComplete does not run per item. The owner
			// is assigned here, and exactly one redraw and one sort follow, even while the owner
			// is Updating.
			for (int i = 0; i < items.Length; i++)
				items[i].DListView = _owner;
			InnerList.AddRange(items);
			_owner.Item_RequestRedraw(true);
			Sort();
		}

		/// <summary>
		/// Gets whether the collection has a fixed size.
		/// </summary>
		/// <value><i>True</i> if the collection has a fixed size, otherwise <i>false</i>.</value>
		public bool IsFixedSize
		{
			get { return List.IsFixedSize; }
		}

		/// <summary>
		/// Called immediately after an item has been inserted.
		/// </summary>
		/// <param name="index">The zero-based index at which the value can be found.</param>
		/// <param name="value">The value to insert.</param>
		protected override void OnInsertComplete(int index, object value)
		{
			// Every insert requests a redraw and a new scroll size; while the owner is Updating
			// the sort is left to EndUpdate.
			base.OnInsertComplete(index, value);
			((DListViewItem)value).DListView = _owner;
			_owner.Item_RequestRedraw(true);
			if (!_owner.Updating)
				Sort();
		}

		/// <summary>
		/// Called inmediately after an item has been removed.
		/// </summary>
		/// <param name="index">The zero-based index at which the value can be found.</param>
		/// <param name="value">The value to remove.</param>
		protected override void OnRemoveComplete(int index, object value)
		{
			base.OnRemoveComplete(index, value);
			// The owner is told after the item has already left the list.
			_owner.Item_Remove((DListViewItem)value);
			_owner.Item_RequestRedraw(true);
		}

		/// <summary>
		/// Called immediately after the collection has been cleared.
		/// </summary>
		protected override void OnClearComplete()
		{
			base.OnClearComplete();
			_owner.Item_Clear();
			_owner.Item_RequestRedraw(true);
		}

		/// <summary>
		/// Gets whether access to the collection is synchronized (thread safe).
		/// </summary>
		/// <value>True if access to the collection is synchronized (thread safe), otherwise false.</value>
		public bool IsSynchronized
		{
			get { return List.IsSynchronized; }
		}

		/// <summary>
		/// Copies the collection to an array, starting at the specified index.
		/// </summary>
		/// <param name="array">The array to copy the items to.</param>
		/// <param name="index">The position in the collection where copying starts.</param>
		public void CopyTo(Array array, int index)
		{
			List.CopyTo(array, index);
		}

		/// <summary>
		/// Gets an object which can be used to synchronize access to the collection.
		/// </summary>
		/// <value>An object which can be used to synchronize access to the collection.</value>
		public object SyncRoot
		{
			get { return List.SyncRoot; }
		}

		#region ListView item sorter class
		/// <summary>
		/// Only Descending reverses the comparison. None and Ascending both compare in ascending
		/// text order. ToString lets items and plain strings be compared alike.
		/// </summary>
		private class DListViewItemSorter : IComparer
		{
			private SortOrder _sortOrder;
			private bool _ignoreCase;

			public DListViewItemSorter(SortOrder sortOrder)
				: this(sortOrder, false) { }

			public DListViewItemSorter(SortOrder sortOrder, bool ignoreCase)
			{
				_sortOrder = sortOrder;
				_ignoreCase = ignoreCase;
			}

			public int Compare(object x, object y)
			{
				if (_sortOrder != SortOrder.Descending)
					return string.Compare(x.ToString(), y.ToString(), _ignoreCase);
				else
					return string.Compare(y.ToString(), x.ToString(), _ignoreCase);
			}
		}
		#endregion
	}
}
