using System;
using System.Drawing;
using System.Windows.Forms;

namespace Nornenia.UI
{
	/// <summary>
	/// Represents an item in a DListView.
	/// </summary>
	public class DListViewItem
	{
		/// <summary>
		/// Every constructor overwrites this field; the text-only constructor passes -1.
		/// </summary>
		private int _imageIndex = -1;
		private string _text;
		private CheckState _checkState;
		private bool _bold;
		private object _tag;
		private bool _selected;
		private Color _foreColor = SystemColors.ControlText;
		/// <summary>
		/// The item collection sets this on insert and AddRange. While it is null, property setters
		/// only store the value and notify no list.
		/// </summary>
		private DListView _listView;

		/// <summary>
		/// Initializes a new instance of the <see cref="Nornenia.UI.DListViewItem"/> class with the specified text.
		/// </summary>
		/// <param name="text">The text associated with the item.</param>
		public DListViewItem(string text)
			: this(text, -1) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Nornenia.UI.DListViewItem"/> class with the specified text and image.
		/// </summary>
		/// <param name="text">The text associated with the item.</param>
		/// <param name="imageIndex">The index of an image list entry associated with the item.</param>
		public DListViewItem(string text, int imageIndex)
			: this(text, imageIndex, CheckState.Unchecked) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Nornenia.UI.DListViewItem"/> class with the specified text, image, and check state.
		/// </summary>
		/// <param name="text">The text associated with the item.</param>
		/// <param name="imageIndex">The index of an image list entry associated with the item.</param>
		/// <param name="checkState">The check state of the item.</param>
		public DListViewItem(string text, int imageIndex, CheckState checkState)
			: this(text, imageIndex, checkState, false) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Nornenia.UI.DListViewItem"/> class with the specified text, image, check state, and boldness.
		/// </summary>
		/// <param name="text">The text associated with the item.</param>
		/// <param name="imageIndex">The index of an image list entry associated with the item.</param>
		/// <param name="checkState">The check state of the item.</param>
		/// <param name="bold"><i>True</i> if the item text is bold, otherwise <i>false</i>.</param>
		public DListViewItem(string text, int imageIndex, CheckState checkState, bool bold)
			: this(text, imageIndex, checkState, bold, SystemColors.ControlText) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Nornenia.UI.DListViewItem"/> class with the specified text, image, check state, boldness, and text colour.
		/// </summary>
		/// <param name="text">The text associated with the item.</param>
		/// <param name="imageIndex">The index of an image list entry associated with the item.</param>
		/// <param name="checkState">The check state of the item.</param>
		/// <param name="bold"><i>True</i> if the item text is bold, otherwise <i>false</i>.</param>
		/// <param name="foreColor">The text colour of the item.</param>
		public DListViewItem(string text, int imageIndex, CheckState checkState, bool bold, Color foreColor)
		{
			// Text must not be null here. ToString returns it, and the collection's sorter
			// compares ToString results.
			if (text == null)
				throw new ArgumentNullException("text");

			_text = text;
			_imageIndex = imageIndex;
			_checkState = checkState;
			_bold = bold;
			_foreColor = foreColor;
		}
		/// <summary>
		/// Gets or sets the text associated with the item.
		/// </summary>
		/// <value>The item's text.</value>
		public string Text
		{
			get { return _text; }
			set
			{
				// Changing Text re-sorts the owning collection and its selection, as the
				// collection's binary searches assume sorted text; during an update EndUpdate does.
				if (_text != value)
				{
					_text = value;
					if (_listView != null && !_listView.Updating)
					{
						_listView.Items.Sort();
						_listView.SelectedItems.Sort();
					}
					// Text and Bold pass true to the redraw request, while check state, image and
					// colour pass false.
					if (_listView != null)
						_listView.Item_RequestRedraw(true);
				}
			}
		}

		/// <summary>
		/// Gets or sets the check state of the item.
		/// </summary>
		/// <value>The item's check state.</value>
		public CheckState CheckState
		{
			get { return _checkState; }
			set
			{
				if (_checkState != value)
				{
					_checkState = value;
					if (_listView != null)
						_listView.Item_RequestRedraw(false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the image index of the item.
		/// </summary>
		/// <value>The item's image index.</value>
		public int ImageIndex
		{
			get { return _imageIndex; }
			set
			{
				if (_imageIndex != value)
				{
					_imageIndex = value;
					if (_listView != null)
						_listView.Item_RequestRedraw(false);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the item text appears bold.
		/// </summary>
		/// <value>
		/// True if the item text is bold, otherwise false.
		/// </value>
		public bool Bold
		{
			get { return _bold; }
			set
			{
				if (_bold != value)
				{
					_bold = value;
					if (_listView != null)
						_listView.Item_RequestRedraw(true);
				}
			}
		}

		/// <summary>
		/// Gets or sets the foreground (text) colour of the item.
		/// </summary>
		/// <value>The item's text colour.</value>
		public Color ForeColor
		{
			get { return _foreColor; }
			set
			{
				if (_foreColor != value)
				{
					_foreColor = value;
					if (_listView != null)
						_listView.Item_RequestRedraw(false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the object that contains data about the item.
		/// </summary>
		/// <value>An object that contains data about the item.</value>
		public object Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the item is selected.
		/// </summary>
		/// <value>True if the item is selected, otherwise false.</value>
		public bool Selected
		{
			get { return _selected; }
			set
			{
				// Assigning the current value raises nothing. Only a real change reaches the owner
				// through Item_SelectedChanged.
				if (_selected != value)
				{
					_selected = value;
					if (_listView != null)
						_listView.Item_SelectedChanged(this);
				}
			}
		}

		/// <summary>
		/// Gets the zero-based index of the item within the <see cref="Nornenia.UI.DListViewItemCollection">item collection</see>.
		/// </summary>
		/// <value>
		/// The zero-based index of the item.
		/// <p/>
		/// Returns -1 if the item is not within the collection.
		/// </value>
		public int Index
		{
			get
			{
				// The lookup goes through the owner's Items.IndexOf. When a sort order is set,
				// that is a binary search by text, checked by reference.
				if (_listView != null)
					return _listView.Items.IndexOf(this);
				else
					return -1;
			}
		}

		internal DListView DListView
		{
			get { return _listView; }
			set { _listView = value; }
		}

		/// <summary>
		/// This changes the flag without notifying the owner. The selected-item collection uses it
		/// to deselect many items before sending one notification.
		/// </summary>
		internal bool SelectedInternal
		{
			get { return _selected; }
			set { _selected = value; }
		}

		/// <summary>
		/// Returns the text associated with the item.
		/// </summary>
		/// <returns>The item's text.</returns>
		public override string ToString()
		{
			return _text;
		}
	}
}
