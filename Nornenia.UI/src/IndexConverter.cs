/*
 * Converts an int index to and from text for property editing. Any negative value is shown as
 * "(none)", and text is read back into an index, with -1 for anything that isn't a number.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace Nornenia.UI
{
	internal class IndexConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string)) return true;
			return base.CanConvertFrom (context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(string)) return true;
			return base.CanConvertTo (context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value is string)
			{
				int i = 0;
				string s = (string)value;
				// Empty text and "(none)" both map to -1, as does any text Convert.ToInt32
				// rejects: "7" gives 7, while "abc" or "99999999999" gives -1.
				if (value != null && s.Length>0 && s !="(none)")
				{
					try 
					{
						i = Convert.ToInt32(s);
					}
					catch 
					{
						return -1;
					}
				}
				else
				{
					return -1;
				}
				return i;
			}
			return base.ConvertFrom (context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType==typeof(string) && value is int)
			{
				// Every value of -1 or less is shown as "(none)", so -5 reads back as -1 rather
				// than -5.
				if ((int)value <= -1)
				{
					return "(none)";
				}
				return value.ToString ();
			}
			return base.ConvertTo (context ,culture, value, destinationType);
		}
	}
}
