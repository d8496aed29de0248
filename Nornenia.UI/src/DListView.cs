using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;


namespace Nornenia.UI
{
	/// <summary>
	/// A fast listview. This listview is used to quickly draw a vertical list of
	/// items. There are some built-in Bitmaps(checkboxes) the user can
	/// show at the front of a row. A imageset can be added too for putting
	/// Bitmaps between the row-checkbox and the rowtext. A delegate 
	/// is used to determine which of the 3 checkbox-states should be shown.
	/// Multiselection is available, but a clickevent is required when the user
	/// changes it's selection.
	/// </summary>
	[DefaultEvent("SelectedItemChanged")]
	public class DListView : ScrollableControl
	{
		#region Variables
		//space between 'items'
		private const int _space=1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components=null;

		/// <summary>
		/// List to hold all added items.
		/// </summary>
		private DListViewItemCollection _items;

		/// <summary>
		/// List to hold the selected items.
		/// </summary>
		private DListViewSelectedItemCollection _selectedItems;

		/// <summary>
		/// Set of Bitmaps we can use with the row HasBitmap Instance function.
		/// </summary>
		private ImageSet _imageSet;

		/// <summary>
		/// The stringformat that handles the cut-off of text.
		/// </summary>
		private StringFormat _stringFormat;

		/// <summary>
		/// Font to draw bold items.
		/// </summary>
		private Font _boldFont;

		/// <summary>
		/// To prevent drawing while invalidated.
		/// </summary>
		private bool _updating;

		/// <summary>
		/// Gets if this list can hold more than 1 selected item at a time.
		/// </summary>
		private bool _multiSelect;

		/// <summary>
		/// The height that an item is in the listview. If this value is zero no item
		/// has been set or the imageset height is 0, the fontheight is a positive number.
		/// </summary>
		private int _itemHeight;

		/// <summary>
		/// The Bitmaps of the checkboxes.
		/// </summary>
		private Image[] _checkBoxImages=new Image[3];

		/// <summary>
		/// Gets if the scroll size has to be recalculated.
		/// </summary>
		private bool _updateScrollSize=true;

		/// <summary>
		/// Holds the sortorder where this list is configured to.
		/// </summary>
		private SortOrder _sortOrder=SortOrder.None;

		/// <summary>
		/// Whether shift has been pressed.
		/// </summary>
		private bool _shiftHeld;

		/// <summary>
		/// Whether ctrl has been pressed.
		/// </summary>
		private bool _ctrlHeld;

		/// <summary>
		/// The current focussed row index.
		/// </summary>
		private DListViewItem _focusedItem;

		/// <summary>
		/// Item that starts the selection of multiple items.
		/// </summary>
		private int _multiselectOrigin;
	
		/// <summary>
		/// Show a border.
		/// </summary>
		private BorderStyle _borderStyle = BorderStyle.FixedSingle;

		/// <summary>
		/// Actually a 'Show', but done in this way to make the program as fast as possible.
		/// </summary>
		private bool _checkBoxes=true;

		/// <summary>
		/// Raised with the row whose checkbox was clicked, or for each selected row when Space is
		/// pressed.
		/// </summary>
		public delegate void ItemCheckClickEventHandler(object sender,DListViewItem item);

		private int _verticalSpacing = 0;

		/// <summary>
		/// The kind of selection a mouse click performs.
		/// </summary>
		private enum MultiselectType
		{
			None,
			Single,
			Multi,
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor to instance a new listview.
		/// </summary>
		public DListView()
		{
			// The styles below give a double-buffered control that paints everything itself in
			// OnPaint and can take keyboard focus.
			InitializeComponent();

			this.SetStyle( ControlStyles.UserPaint
				| ControlStyles.ResizeRedraw
				| ControlStyles.Selectable
				| ControlStyles.AllPaintingInWmPaint
				| ControlStyles.DoubleBuffer, true );

			AutoScroll=true;

			_items=new DListViewItemCollection(this);
			_selectedItems=new DListViewSelectedItemCollection(this);

			//to prevent making fonts all the time
			_boldFont=new Font(Font.FontFamily,Font.Size,FontStyle.Bold);

			//new juicy sstring format for focus rects
			_stringFormat=new StringFormat(StringFormatFlags.NoWrap);
			_stringFormat.Alignment=StringAlignment.Near; //horizontal
			_stringFormat.LineAlignment=StringAlignment.Center; //vertical

			// The resource names must match the embedded bitmaps. If one is missing the stream is
			// null and Image.FromStream throws.
			Assembly assembly=Assembly.GetAssembly(typeof(DListView));
			Stream stream=assembly.GetManifestResourceStream("Nornenia.UI.DListView.Images.unchecked.bmp");
			// Index 0 is unchecked, 1 is indeterminate and 2 is checked, matching imgNr in
			// OnPaint. Layout measures image 0 only, so all three should be the same size.
			_checkBoxImages[0]=Image.FromStream(stream);
			stream=assembly.GetManifestResourceStream("Nornenia.UI.DListView.Images.indeterminate.bmp");
			_checkBoxImages[1]=Image.FromStream(stream);
			stream=assembly.GetManifestResourceStream("Nornenia.UI.DListView.Images.checked.bmp");
			_checkBoxImages[2]=Image.FromStream(stream);
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components!=null)
				{
					components.Dispose();
				}
				if(_stringFormat!=null)
				{
					_stringFormat.Dispose();
					_stringFormat=null;
				}
				if(_boldFont!=null)
				{
					_boldFont.Dispose();
					_boldFont=null;
				}
				// The checkbox images come from the assembly resources and belong to this control,
				// so they are disposed here.
				for(int x=0; x<_checkBoxImages.Length; x++)
				{
					if(_checkBoxImages[x]!=null)
					{
						_checkBoxImages[x].Dispose();
						_checkBoxImages[x]=null;
					}
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region Properties

		[Category("Appearance")]
		[Description("Space between items.")]
		[DefaultValue(0)]
		public int VerticalSpacing
		{
			get { return _verticalSpacing; }
			set 
			{ 
				if( _verticalSpacing!=value) {
					_verticalSpacing=value;
					// Spacing changes the row height, so the scroll size must be recomputed on the
					// next paint.
					_updateScrollSize=true;
					this.Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[Description("The border style")]
		[DefaultValue(BorderStyle.FixedSingle)]
		public BorderStyle BorderStyle
		{
			get { return _borderStyle; }
			set 
			{ 
				if( _borderStyle!=value ) {
					_borderStyle=value;
					// Border styles are applied only through CreateParams when the handle is
					// created, so the handle is recreated.
					this.RecreateHandle();
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Get the item that has the focuts
		/// </summary>
		[Browsable(false)]
		public DListViewItem FocusedItem
		{
			get{ return _focusedItem;}
		}

		/// <summary>
		/// Set or get whether the listview has multiselect enabled.
		/// </summary>
		public bool Multiselect
		{
			get{return _multiSelect;}
			set{_multiSelect=value;}
		}

		/// <summary>
		/// Set or get the items to draw.
		/// </summary>
		[Browsable(false)]
		public DListViewItemCollection Items
		{
			get{return _items;}
		}

		/// <summary>
		/// Get a collection of selected items.
		/// </summary>
		[Browsable(false)]
		public DListViewSelectedItemCollection SelectedItems
		{
			get{return _selectedItems;}
		}
		
		/// <summary>
		/// Set or get ImageSet object.
		/// </summary>
		public ImageSet ImageSet
		{
			get{return _imageSet;}
			set{_imageSet=value;}
		}

		/// <summary>
		/// Get or set the sortorder for this control.
		/// </summary>
		public SortOrder SortOrder
		{
			get{return _sortOrder;}
			set
			{
				if(_sortOrder!=value)
				{
					_sortOrder=value;
					// Sorting happens as soon as the value changes, including a change to None.
					_items.Sort();
				}
			}
		}

		/// <summary>
		/// Set or get the _checkBoxes variable.
		/// </summary>
		public bool CheckBoxes
		{
			get{return _checkBoxes;}
			set
			{
				if(_checkBoxes!=value)
				{
					_checkBoxes=value;
					this._updateScrollSize=true;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Get whether this control is updating.
		/// </summary>
		internal bool Updating
		{
			get{return _updating;}
		}

		/// <summary>
		/// Shift takes precedence over Ctrl. Without Multiselect every click is treated as a plain
		/// single selection.
		/// </summary>
		MultiselectType ActiveSelectionType
		{
			get
			{
				if(this._multiSelect)
				{
					if(this._shiftHeld)
					{
						return MultiselectType.Multi;
					}
					if(this._ctrlHeld)
					{
						return MultiselectType.Single;
					}
				}
				return MultiselectType.None;
			}
		}

		/// <summary>
		/// An out-of-range origin, for example after items were removed, falls back to the first
		/// row.
		/// </summary>
		int MultiselectOrigin
		{
			get
			{
				if(_multiselectOrigin<0 || _multiselectOrigin>=_items.Count)
				{
					return 0;
				}
				return _multiselectOrigin;
			}
		}

		/// <summary>
		/// AutoScrollPosition.Y is zero or negative. For example, Y = -45 with 15-pixel rows gives
		/// top row 3. With no items this can return -1.
		/// </summary>
		int TopItem
		{
			get
			{
				int result=0;
				if(_itemHeight!=0)
				{
					result=Math.Abs(AutoScrollPosition.Y)/_itemHeight;
					if(result<0)
					{
						result=0;
					}
					else if (result>=_items.Count)
					{
						result=_items.Count-1;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Counts whole rows only. For example, a 100-pixel-high client area with 15-pixel rows
		/// gives 6.
		/// </summary>
		int ItemsPerPage
		{
			get
			{
				if(_itemHeight==0)
				{
					return 0;
				}
				return ClientRectangle.Height/_itemHeight;
			}
		}

		int BottomItem
		{
			get
			{
				// This is clamped to [0, Count-1]. It is never below 0, even for an empty list.
				return Math.Max(0,Math.Min(_items.Count-1,TopItem+ItemsPerPage));
			}
		}
		#endregion

		#region Overrides of Control
		/// <summary>
		/// Make sure we are all Windows Look.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				// FixedSingle maps to WS_BORDER and Fixed3D to WS_EX_CLIENTEDGE. None adds no
				// style.
				CreateParams cp=base.CreateParams;

				//add the Windows (borderstyle) styles
				switch(_borderStyle)
				{
					case BorderStyle.FixedSingle:
						cp.Style|= 0x00800000; //WS_BORDER
						break;
						
					case BorderStyle.Fixed3D:
						cp.ExStyle|= 0x00000200; //WS_EX_CLIENTEDGE
						break;

					default:
						break;
				}

				return cp;
			}
		}

		public override Font Font
		{
			get{ return base.Font;}
			set
			{
				base.Font=value;
				if(_boldFont!=null)
				{
					_boldFont.Dispose();
				}
				// The bold font must follow the new family and size. The old one is disposed first
				// so it is not leaked.
				_boldFont=new Font(base.Font.FontFamily,base.Font.Size,FontStyle.Bold);
				// The row height follows the bold font, so the scroll size is recalculated.
				this._updateScrollSize=true;
				this.Invalidate();			
			}
		}
		#endregion

		#region Focus overrides
		/// <summary>
		/// Override the OnLostFocus function.
		/// </summary>
		protected override void OnLostFocus(EventArgs e)
		{
			if(SelectedItems.Count>0)
			{
				this.Invalidate();
			}
			base.OnLostFocus (e);
		}

		/// <summary>
		/// Override the OnGotFocus function.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			if(SelectedItems.Count>0)
			{
				this.Invalidate();
			}
			base.OnGotFocus (e);
		}
		#endregion

		#region Item events
		/// <summary>
		/// Function to handle an item SelectedChanged event.
		/// </summary>
		/// <param name="item">item.</param>
		internal void Item_SelectedChanged(DListViewItem item)
		{
			if(item!=null)
			{
				if(item.Selected)
				{
					if(this.ActiveSelectionType==MultiselectType.None)
					{ //in the none case we are not allowed to have more than 1 item in the selected collection
						_selectedItems.Clear();
					}
					_selectedItems.Add(item);
					_focusedItem=item;
				}
				else
				{
					int ndx=_selectedItems.IndexOf(item);
					if(ndx>=0)
					{  //remove it from the selected collection
						_selectedItems.RemoveAt(ndx);
					}
					// Deselecting the focused item clears the focus.
					if(item==_focusedItem)
					{
						_focusedItem=null;
					}
				}
			}
			this.OnSelectedItemChanged();
		}

		/// <summary>
		/// Request a redraw, optionally recalculating the scrollsize.
		/// </summary>
		internal void Item_RequestRedraw(bool updateScroll)
		{
			if(updateScroll)
			{
				// The flag is only ever set here, never reset. An earlier pending recalculation is
				// kept.
				this._updateScrollSize=updateScroll;
			}
			this.Invalidate();
		}

		/// <summary>
		/// A row is removed. Handle is needed.
		/// </summary>
		internal void Item_Remove(DListViewItem item)
		{
			int ndx=_selectedItems.IndexOf(item);
			if(ndx>=0)
			{  //remove this slave too
				// Focus is cleared only when the removed item was also selected.
				if(_focusedItem!=null && item==_focusedItem)
				{
					_focusedItem=null;
				}
				_selectedItems.RemoveAt(ndx);
				this.OnSelectedItemChanged();
			}
		}

		internal void Item_Clear()
		{
			if(_selectedItems.Count>0)
			{
				_selectedItems.Clear();
				_focusedItem=null;
				this.OnSelectedItemChanged();
			}
		}
		#endregion

		#region Events (this = interface) definitions
		/// <summary>
		/// Event to pass to subscribing objects to notify the selection of an item has changed.
		/// </summary>
		public event EventHandler SelectedItemChanged;

		/// <summary>
		/// Redraw and raise the SelectedItemChanged event.
		/// </summary>
		protected void OnSelectedItemChanged()
		{
			this.Invalidate();
			if(SelectedItemChanged!=null)
			{
				SelectedItemChanged(this,EventArgs.Empty);
			}
		}

		/// <summary>
		/// Event to pass to subscribing objects to notify the check state of an item has changed.
		/// </summary>
		public event ItemCheckClickEventHandler ItemCheckClick;

		/// <summary>
		/// Redraw and raise the ItemCheckClick event.
		/// </summary>
		protected void OnItemCheckClick(DListViewItem item)
		{
			this.Invalidate();
			if(ItemCheckClick!=null)
			{
				ItemCheckClick(this,item);
			}
		}
		#endregion

		#region Overrides of Control
		/// <summary>
		/// Handled so that listener can get new checkstate.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			
			// Focus is taken first, so highlight colors and keyboard handling apply to this click.
			this.Focus();
			int itemNr=GetItemAt(e.X,e.Y);
			if(itemNr!=-1)
			{
				DListViewItem item=_items[itemNr];
				Rectangle itemRect=GetItemRect(itemNr);
				// The checkbox sits at x = 2, centred vertically in the row, using the size of the
				// unchecked image.
				Rectangle checkRect=this._checkBoxes ? new Rectangle(new Point(2,itemRect.Y+(this._itemHeight-this._checkBoxImages[0].Height)/2),this._checkBoxImages[0].Size) : Rectangle.Empty;
	
				if(this._checkBoxes && checkRect.Contains(e.X,e.Y))
				{// check checkbox rect.
					OnItemCheckClick(item);
					return;
				}

				// Clicks at or left of one pixel past the checkbox do nothing. Only the image and
				// text span selects; a click past the text clears the selection.
				if(e.X>(checkRect.Right+1))
				{ //between checkrect and imagerect
					using(Graphics g=CreateGraphics())
					{
						int len=checkRect.Right + 1;
						if(this._imageSet!=null && item.ImageIndex>=0 && item.ImageIndex<this._imageSet.Images.Count)
						{
							len+= _imageSet[item.ImageIndex].Width + 1;
						}
						if(e.X<len+Utils.MeasureTextWidth(g,item.Bold ? _boldFont : Font,item.Text))
						{
							switch(this.ActiveSelectionType)
							{
								case MultiselectType.None:
									if(this._selectedItems.Count>0)
									{
										// The selection is cleared only when it is not already
										// this one item, so clicking the lone selected row causes
										// no clear.
										if(_selectedItems.Count!=1 || _selectedItems[0]!=item)
										{
											_selectedItems.Clear();
										}
									}
									item.Selected=true;
									break;
								case MultiselectType.Single:
									item.Selected=!item.Selected;
									break;
								case MultiselectType.Multi:
									// A Shift-click selects the inclusive range between the origin
									// and the clicked row, in either direction.
									_selectedItems.Clear();
									if(MultiselectOrigin < itemNr)
									{
										for(int x=MultiselectOrigin; x<=itemNr; x++)
										{
											_items[x].Selected=true;
										}
									}
									else
									{
										for(int x=MultiselectOrigin; x>=itemNr;x--)
										{
											_items[x].Selected=true;
										}
									}
									break;
							}
						}
						else
						{ //un-select
							_focusedItem=null;
							_multiselectOrigin=0;
							_selectedItems.Clear();
						}
					}
				}
			}
			else
			{ //un-select	
				_focusedItem=null;
				_multiselectOrigin=0;
				_selectedItems.Clear();
			}
		}

		/// <summary>
		/// Calculate scrollsize to fit all lines with images and texts.
		/// </summary>
		Size GetScrollSize(Graphics g)
		{
			Size result=Size.Empty;

			if(_items.Count>0)
			{
				//get the item height
				this._itemHeight=_boldFont.Height;

				if(this._imageSet!=null)
				{
					this._itemHeight=Math.Max(this._itemHeight,this._imageSet.ImageSize.Height);
				}
				// For example, a 13-pixel bold font, 16-pixel images and spacing 0 give rows 18
				// pixels high.
				this._itemHeight+=2+_verticalSpacing;

				//fill the height of the scrollsize
				result.Height=(this._itemHeight)*_items.Count;

				for(int x=0; x<_items.Count; x++)
				{
					DListViewItem item=_items[x];
					int len=1;
					if(this._checkBoxes)
					{ //add checkbox
						len+=this._checkBoxImages[0].Width;
					}
					if(this._imageSet!=null)
					{  //add img
						len+=1+this._imageSet.ImageSize.Width;
					}
					//add text
					len+=1+Utils.MeasureTextWidth(g,item.Bold ? _boldFont : Font,item.Text);
	
					// The width is that of the widest row: margins, checkbox, image slot and
					// measured text, plus one pixel.
					result.Width=Math.Max(result.Width,len+1);
				}
			}
			return result;
		}
		#endregion

		#region Overrides of Control
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			// While BeginUpdate is active nothing is drawn, and any pending scroll size update
			// waits for a later paint.
			if(!this._updating)
			{
				Graphics g=e.Graphics;

				if(this._updateScrollSize)
				{
					this.AutoScrollMinSize=GetScrollSize(g);
					this._updateScrollSize=false;
				}

				//clear it white
				g.Clear(Enabled ? SystemColors.Window : ControlPaint.Light(SystemColors.Control));

				DListViewItem item=null;
				int start=this._itemHeight==0 ? 0 : Math.Max(TopItem,0);
				// Two extra rows cover partly visible rows at the top and bottom. The end is
				// capped at Count.
				int end=this._itemHeight==0 ? 0 : Math.Min(start + ItemsPerPage + 2, _items.Count);

				for(int x=start; x<end; x++)
				{
					item=_items[x];
					int left=2 + AutoScrollPosition.X;
					int top=x*this._itemHeight + AutoScrollPosition.Y;

					if(this._checkBoxes)
					{
						// Unchecked draws image 0, Indeterminate image 1, and anything else image
						// 2.
						int imgNr=item.CheckState==CheckState.Unchecked ? 0 : item.CheckState==CheckState.Indeterminate ? 1 : 2;

						//draw checkbox
						DrawImage(g,this._checkBoxImages[imgNr],new Rectangle(new Point(left,top + (this._itemHeight-this._checkBoxImages[imgNr].Height)/2),this._checkBoxImages[imgNr].Size));
						left+=this._checkBoxImages[imgNr].Width+1;
					}

					if(this._imageSet!=null && item.ImageIndex>=0 && item.ImageIndex<this._imageSet.Images.Count)
					{
						//get image dimensions
						//draw the image	
						DrawImage(g,_imageSet[item.ImageIndex],new Rectangle(new Point(left,top + (this._itemHeight-_imageSet[item.ImageIndex].Height)/2),this._imageSet[item.ImageIndex].Size));
						left+=this._imageSet[item.ImageIndex].Width+1;
					}

					// The text rectangle runs to the right edge of the wider of the client area
					// and the scroll area.
					Rectangle rect=new Rectangle(left,top,Math.Max(this.ClientRectangle.Width,this.AutoScrollMinSize.Width)-left,this._itemHeight);
				
					if(item.Selected)
					{ //item is selected (highlighted). Get it's dimensions for a highlight-rectangle.
						Rectangle r=Rectangle.Empty;
						r.X=rect.X;
						r.Y=top;
						// The highlight covers only the measured text, not the full row width.
						r.Width=Utils.MeasureTextWidth(g, item.Bold ? _boldFont : Font, item.Text);
						r.Height=this._itemHeight;
						g.FillRectangle(Focused ? SystemBrushes.Highlight : SystemBrushes.Control,r);
				
						if(_focusedItem!=null && item==_focusedItem)
						{ //(dotted) rectangle
							r.Width--;
							r.Height--;
							using(Pen p=(Pen)Pens.Tan.Clone())
							{
								p.DashStyle=System.Drawing.Drawing2D.DashStyle.Dot;
								g.DrawRectangle(p,r);
							}
						}

						//put text over it
						g.DrawString(item.Text,item.Bold ? _boldFont : Font, Focused ? SystemBrushes.HighlightText : SystemBrushes.ControlText,rect,this._stringFormat);
					}
					else
					{
						if(this.Enabled)
						{
							using(SolidBrush b=new SolidBrush(item.ForeColor))
							{
								g.DrawString(item.Text,item.Bold ? _boldFont : Font, b,rect,this._stringFormat);
							}
						}
						else
						{
							ControlPaint.DrawStringDisabled(g,item.Text,item.Bold ? _boldFont : Font, SystemColors.GrayText,rect,this._stringFormat);
						}
					}
				}
			}
		}

		private void DrawImage( Graphics g, Image image, Rectangle rect )
		{
			if( this.Enabled )
			{
				g.DrawImage(image,rect);
			}
			else
			{
				ControlPaint.DrawImageDisabled(g,image,rect.X,rect.Y,this.BackColor);
			}
		}

		/// <summary>
		/// Call this function when you need to make a lot of changes to the Items collection.
		/// </summary>
		public void BeginUpdate()
		{
			this._updating=true;
		}

		/// <summary>
		/// Call this function after you have a lot of changes in the Items collection.
		/// </summary>
		public void EndUpdate()
		{
			EndUpdate(false);
		}
		/// <summary>
		/// Use this overload if you need to recalculate the scrollsize
		/// directly after the EndUpdate call. This function does not 
		/// perform a immediate invalidate when the updateScroll param is set to true.
		/// </summary>
		/// <param name="updateScroll">Indicates wether to recalculate the scrollsize</param>
		public void EndUpdate(bool updateScroll)
		{
			if(updateScroll)
			{
				this._updateScrollSize=updateScroll;
			}
			this._updating=false;

			// With a sort order set, items are re-sorted after every batch update.
			if(this._sortOrder!=SortOrder.None)
			{ //configure to be sorted
				this._items.Sort();
			}
			this._selectedItems.Sort();
			this.Invalidate();
		}

		/// <summary>
		/// Get the dimensions of an item.
		/// </summary>
		/// <param name="index">item nr</param>
		/// <returns>Rectangle with dimensions.</returns>
		private Rectangle GetItemRect(int index)
		{
			return new Rectangle(this.ClientRectangle.X,index*this._itemHeight + AutoScrollPosition.Y,Math.Max(this.AutoScrollMinSize.Width,this.ClientRectangle.Width),this._itemHeight);
		}

		/// <summary>
		/// Get at which item the mouse is sitting.
		/// </summary>
		/// <param name="x">x position</param>
		/// <param name="y">y position</param>
		/// <returns>The zero-based item nr. -1 if no item can be found.</returns>
		private int GetItemAt(int x,int y)
		{
			if(this._itemHeight>0)
			{
				// The scroll offset is removed so y is measured from the first row. For example, y
				// = 10 with scroll -45 and 15-pixel rows gives row 3.
				int ndx=(y - AutoScrollPosition.Y)/(this._itemHeight);
				if(ndx<_items.Count)
				{
					return ndx;
				}
				else
				{
					return -1;
				}
			}
			return -1;
		}
		#endregion

		#region Public Functions
		/// <summary>
		/// Unchecks every item.
		/// </summary>
		public void ClearChecking()
		{
			this.BeginUpdate();
			for(int x=0; x<_items.Count; x++)
			{
				this._items[x].CheckState=CheckState.Unchecked;
			}
			this.EndUpdate();
		}

		/// <summary>
		/// Ensure the specified item is visible.
		/// </summary>
		public void EnsureVisible(int itemIndex)
		{
			// This scrolls so that the row above itemIndex is at the top, keeping one row of
			// context.
			this.AutoScrollPosition=new Point(this.AutoScrollPosition.X,this._itemHeight*(itemIndex-1));
		}
		#endregion

		#region Process keys
		/// <summary>
		/// Determines whether a character key should be processed further.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (_items.Count>0)
			{
				switch(keyData)
				{					
					case Keys.Up:
						if(this._selectedItems.Count==0)
						{
							this._items[0].Selected=true;
						}
						else
						{
							// Up moves from the first selected item and Down from the last one.
							// Either key collapses a multi-selection to a single row.
							int ndx=this._selectedItems[0].Index;
							if(ndx>0)
							{
								this._selectedItems.Clear();
								this._items[ndx-1].Selected=!this._items[ndx-1].Selected;

								// Scrolls up one row when the new row would start above the client
								// area.
								if((ndx-1)*this._itemHeight + AutoScrollPosition.Y < 0)
								{
									this.AutoScrollPosition=new Point(Math.Abs(AutoScrollPosition.X),Math.Abs(AutoScrollPosition.Y)-this._itemHeight);
								}
							}
						}
						break;
						
					case Keys.Down:				
						if(this._selectedItems.Count==0)
						{
							this._items[0].Selected=true;
						}
						else
						{
							int ndx=this._selectedItems[this._selectedItems.Count-1].Index;
							if(ndx<_items.Count-1)
							{
								this._selectedItems.Clear();
								this._items[ndx+1].Selected=true;

								// Scrolls down one row when the new row's bottom edge would pass
								// the client area.
								if((ndx+2)*this._itemHeight + AutoScrollPosition.Y > this.ClientRectangle.Height)
								{
									this.AutoScrollPosition=new Point(Math.Abs(AutoScrollPosition.X),Math.Abs(AutoScrollPosition.Y)+this._itemHeight);
								}
							}
						}
						break;

					case Keys.Home:
						this._selectedItems.Clear();
						this.EnsureVisible(0);
						this._items[0].Selected=true;
						break;
						
					case Keys.End:
						this._selectedItems.Clear();
						this.EnsureVisible(_items.Count-1);
						this._items[_items.Count-1].Selected=true;
						break;
					
					case Keys.PageDown:
						// When the single selected item is already the bottom row, PageDown
						// scrolls a page and selects the new bottom row. Otherwise it selects the
						// current bottom row.
						if(this._selectedItems.Count==1 && _items[BottomItem].Selected)
						{
							if(this.BottomItem!=0)
							{
								_items[BottomItem].Selected=false;
								AutoScrollPosition=new Point(Math.Abs(AutoScrollPosition.X),(TopItem+this.ItemsPerPage)*this._itemHeight);
								_items[BottomItem].Selected=true;
							}
						}
						else
						{
							_selectedItems.Clear();
							AutoScrollPosition=new Point(Math.Abs(AutoScrollPosition.X),(this.BottomItem-this.ItemsPerPage)*this._itemHeight);
							_items[BottomItem].Selected=true;
						}
						break;

					case Keys.PageUp:
						if(this._selectedItems.Count==1 && _items[TopItem].Selected)
						{
							if(this.TopItem!=0)
							{
								_items[TopItem].Selected=false;
								AutoScrollPosition=new Point(Math.Abs(AutoScrollPosition.X),(TopItem-this.ItemsPerPage)*this._itemHeight);
								_items[TopItem].Selected=true;
							}
						}
						else
						{
							_selectedItems.Clear();
							AutoScrollPosition=new Point(Math.Abs(AutoScrollPosition.X),this.TopItem*this._itemHeight);
							_items[TopItem].Selected=true;
						}
						break;

					case Keys.Space:
						for(int x=0; x<this._selectedItems.Count; x++)
						{
							this.OnItemCheckClick(_selectedItems[x]);
						}
						break;
				}
			}

			// Ctrl+A selects all items inside one update, so the list is repainted once.
			if(this._ctrlHeld && (keyData & Keys.KeyCode)==Keys.A)
			{
				BeginUpdate();
				for(int x=0; x<this._items.Count; x++)
				{
					this._items[x].Selected=true;
				}
				EndUpdate();
			}

			return base.ProcessCmdKey(ref msg,keyData);
		}

		/// <summary>
		/// Make sure the control will respond to the cusrsor up/down/right/left keys.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch(keyData)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					return true;
				default:
					if(((keyData & Keys.KeyCode)==Keys.A))
					{
						return true;
					}
					break;
			}

			return base.IsInputKey (keyData);
		}

		/// <summary>
		/// Handled to remember whether shift has been pressed(to start a selection of multiple items).
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);
			
			if(e.Shift && !this._shiftHeld)
			{
				this._shiftHeld=true;
				// The Shift range starts at the focused item, or at row 0 when nothing has focus.
				this._multiselectOrigin=this._focusedItem!=null ? this._focusedItem.Index : 0;
				return;
			}
			if(e.Control && !this._ctrlHeld)
			{
				this._ctrlHeld=true;
			}
		}

		/// <summary>
		/// Handled to determine wether shift has been lifted.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp (e);
			if(this._shiftHeld)
			{
				// A modifier stays held only while the key event still reports it.
				this._shiftHeld=e.Shift;
			}
			if(this._ctrlHeld)
			{
				this._ctrlHeld=e.Control;
			}
		}
		#endregion
	}
}
