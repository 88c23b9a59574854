/*
 * Lets designers and markup parse a comma-separated colour list into a Color array and write such
 * an array back as text. Every piece becomes exactly one Color, so the array length always equals
 * the number of comma-separated pieces.
 */
using System;
using System.Drawing;
namespace RichTextBoxControl.Common
{
	public class ColorsConverter : System.ComponentModel.TypeConverter
	{
		public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
			{
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}
		public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value is string)
			{
				string str = value.ToString();
				string[] strArray = str.Split(new char[] { ',' });
				Color[] colorArray = new Color[strArray.Length];
				for (int i = 0; i < strArray.Length; i++)
				{
					try
					{
						// Each piece is tried first as a known colour name, then in HTML notation
						// such as #FF0000; a piece that neither parse accepts becomes
						// Color.Yellow. For example, "Red,#00FF00,xyz" gives Red, a green ARGB
						// colour and Yellow.
						colorArray[i] = Color.FromName(strArray[i]);
						if (!colorArray[i].IsKnownColor)
						{
							colorArray[i] = System.Drawing.ColorTranslator.FromHtml(strArray[i]);
						}
					}
					catch
					{
						try
						{
							colorArray[i] = System.Drawing.ColorTranslator.FromHtml(strArray[i]);
						}
						catch
						{
							colorArray[i] = Color.Yellow;
						}
					}
				}
				return colorArray;
			}
			return base.ConvertFrom(context, culture, value);
		}
		public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
			{
				return true;
			}
			return base.CanConvertTo(context, sourceType);
		}
		public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (value is Color[] && destinationType == typeof(string))
			{
				string str = "";
				Color[] colorArray = (Color[])value;
				for (int i = 0; i < colorArray.Length; i++)
				{
					if (i > 0)
					{
						str = str + ",";
					}
					// ToHtml gives the colour name for named colours and #RRGGBB for others, which
					// ConvertFrom reads back; the names are joined without spaces.
					str = str + System.Drawing.ColorTranslator.ToHtml(colorArray[i]);
				}
				return str;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
