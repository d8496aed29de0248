using System;
using System.Collections;
using System.Windows.Forms;

namespace Nornenia.UI
{
	/// <summary>
	/// Contains selected items of the DListView.
	/// </summary>
	public class DListViewSelectedItemCollection : CollectionBase
	{
		private DListView _owner;
		/// <summary>
		/// Keeps selected items ordered by their position in the owner's item collection.
		/// </summary>
		private DListViewItemIndexComparer _comparer;
		private bool _cleared;

		/// <summary>
		/// Initializes a new instance of the <see cref="Nornenia.UI.DListViewSelectedItemCollection"/> class with the specified owner.
		/// </summary>
		/// <param name="owner">The owner of the selected item collection.</param>
		public DListViewSelectedItemCollection(DListView owner)
		{
			if (owner == null)
				throw new ArgumentNullException("owner");

			_owner = owner;
			_comparer = new DListViewItemIndexComparer();
		}

		/// <summary>
		/// Sorts the items in the collection.
		/// </summary>
		public void Sort()
		{
			InnerList.Sort(_comparer);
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
		/// <value>The item with the specified index.</value>
		public DListViewItem this[int index]
		{
			get { return (DListViewItem)List[index]; }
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
			// The binary search relies on the list staying sorted by item Index. Inserts made
			// while the owner is Updating skip Sort; EndUpdate sorts them.
			return InnerList.BinarySearch(item, _comparer);
		}

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="item">The item to add to the collection.</param>
		/// <returns>The index of the new item added to the collection.</returns>
		public int Add(DListViewItem item)
		{
			return List.Add(item);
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
			// Setting Selected notifies the owner only if the item was not already selected.
			base.OnInsertComplete(index, value);
			((DListViewItem)value).Selected = true;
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
			DListViewItem item = (DListViewItem)value;
			// Only items still flagged as selected are reset. An item already deselected causes no
			// second notification or redraw.
			if (item.Selected)
			{
				item.Selected = false;
				_owner.Item_RequestRedraw(false);
			}
		}

		/// <summary>
		/// OnClear runs before the inner list is emptied, so the items are still reachable here.
		/// Flags are reset through SelectedInternal, so no per-item Item_SelectedChanged is raised.
		/// </summary>
		protected override void OnClear()
		{
			base.OnClear ();
			if (Count > 0)
			{
				for (int i=0; i<Count; i++)
					this[i].SelectedInternal = false;
				// This carries over to OnClearComplete the fact that something was cleared, since
				// Count is zero by then. Clearing an empty collection sends no notification.
				_cleared = true;
				_owner.Invalidate();
			}
		}

		/// <summary>
		/// Called immediately after the collection has been cleared.
		/// </summary>
		protected override void OnClearComplete()
		{
			base.OnClearComplete();
			if (_cleared)
			{
				// A single notification with a null item covers the whole clear.
				_owner.Item_SelectedChanged(null);
				_cleared = false;
			}
		}

		#region Unused ICollection properties and methods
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
		#endregion

		#region Item sorter class
		private class DListViewItemIndexComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				DListViewItem itemX = (DListViewItem)x;
				DListViewItem itemY = (DListViewItem)y;
				// Each comparison looks up both positions through Items.IndexOf. That is a linear
				// scan when the owner has no sort order.
				return itemX.Index - itemY.Index;
			}
		}
		#endregion
	}
}
