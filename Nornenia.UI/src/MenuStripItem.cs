/*
 * Defines a menu bar entry (text plus an optional context menu), the collection MenuStrip keeps
 * its entries in, and the type converter that lets the forms designer write entries as code. The
 * collection asks its owner to repaint after adding, inserting or removing entries. An entry
 * forgets its cached width whenever its text changes, so the next paint measures it again.
 */
using System;
using System.Collections;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace Nornenia.UI
{
	[TypeConverter (typeof (MenuStripItemConverter))]
	public class MenuStripItem
	{
		private string _text;
		private ContextMenu _menu;
		/// <summary>
		/// This is the pixel width cached by MenuStrip.OnPaint; -1 means the item hasn't been
		/// measured yet.
		/// </summary>
		private int _width = -1;

		public MenuStripItem()
		{
		}

		public MenuStripItem (string text, ContextMenu menu)
		{
			_text = text;
			_menu = menu;
		}

		public ContextMenu Menu
		{
			get {return _menu;}
			set {_menu=value;}
		}

		public string Text
		{
			get {return _text;}
			set 
			{
				// Assigning the same text keeps the cached width, while new text resets it to -1.
				if (_text !=value) 
				{
					_text=value;
					_width = -1;
				}
			}
		}

		internal int Width
		{
			get {return _width;}
			set {_width=value;}
		}
	}


	public class MenuStripItemCollection:CollectionBase
	{
		MenuStrip _owner;
		/// <summary>
		/// _owner is the strip that Add, AddRange, Insert and Remove ask to repaint.
		/// </summary>
		public MenuStripItemCollection(MenuStrip owner)
		{
			_owner=owner;
		}

		public bool IsReadOnly
		{
			get 
			{
				return InnerList.IsReadOnly;
			}
		}

		public MenuStripItem this[int index]
		{
			get 
			{
				return (MenuStripItem)InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}

		public void Insert (int index, MenuStripItem item)
		{
			InnerList.Insert (index, item);
			_owner.Invalidate();
		}

		public void Remove (MenuStripItem item)
		{
			InnerList.Remove (item);
			_owner.Invalidate();
		}

		public bool Contains (MenuStripItem item)
		{
			return InnerList.Contains (item);
		}

		public int IndexOf (MenuStripItem item)
		{
			return InnerList.IndexOf (item);
		}

		public int Add (MenuStripItem item)
		{
			int ret = InnerList.Add (item);
			_owner.Invalidate();
			return ret;
		}

		public void AddRange (MenuStripItem[] items)
		{
			InnerList.AddRange (items);
			_owner.Invalidate();
		}

		public bool IsFixedSize
		{
			get
			{
				return InnerList.IsFixedSize;
			}
		}

		public bool IsSynchronized
		{
			get 
			{
				return InnerList.IsSynchronized;
			}
		}


		public void CopyTo (Array array, int index)
		{
			InnerList.CopyTo (array, index);
		}
  
		public object SyncRoot
		{
			get 
			{
				return InnerList.SyncRoot;
			}
		}
	}


	internal class MenuStripItemConverter:ExpandableObjectConverter
	{
		public override bool CanConvertTo (ITypeDescriptorContext context , Type destType)
		{
			if( destType == typeof(InstanceDescriptor) )
			{
				return true;
			}

			return base.CanConvertTo (context , destType);
		}

		public override object ConvertTo (ITypeDescriptorContext context , CultureInfo info , object value , Type destType) 
		{
			if( destType == typeof( InstanceDescriptor ) )
			{				
				// Describes each item as a call to the parameterless constructor. isComplete is
				// false, so the designer then writes the item's public properties, such as Text
				// and Menu, as separate assignments.
				return new InstanceDescriptor (typeof(MenuStripItem).GetConstructor (new Type[]{}), null, false);
			}
			return base.ConvertTo( context , info, value , destType ) ;
		}
	}
}
