using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace Nornenia.UI
{
	/// <summary>
	/// The links of a Header. Add sets the item's owner and repaints the header.
	/// </summary>
	public class HeaderItemCollection : CollectionBase
	{
		Header _owner;
		public HeaderItemCollection(Header owner)
		{
			_owner = owner;
		}

		public HeaderItem this[int index]
		{
			get
			{
				return (HeaderItem)InnerList[index];
			}
		}

		public int IndexOf(HeaderItem item)
		{
			return InnerList.IndexOf(item);
		}

		public int Add(HeaderItem item)
		{
			int ret = InnerList.Add(item);
			item.Owner = _owner;
			_owner.Invalidate();
			return ret;
		}
	}


	/// <summary>
	/// Describes an item to the designer serializer as a call to the parameterless constructor,
	/// as MenuStripItemConverter does for menu items.
	/// </summary>
	internal class HeaderItemConverter : ExpandableObjectConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			if (destType == typeof(InstanceDescriptor))
			{
				return true;
			}

			return base.CanConvertTo(context, destType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo info, object value, Type destType)
		{
			if (destType == typeof(InstanceDescriptor))
			{
				return new InstanceDescriptor(typeof(HeaderItem).GetConstructor(new Type[] { }), null, false);
			}
			return base.ConvertTo(context, info, value, destType);
		}
	}
}
