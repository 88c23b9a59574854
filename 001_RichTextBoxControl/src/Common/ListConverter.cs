using System;
using System.ComponentModel;
using System.Globalization;


namespace RichTextBoxControl.Common
{
    public class ListConverter : TypeConverter
    {
        // Overrides the CanConvertFrom method of TypeConverter.
        // The ITypeDescriptorContext interface provides the context for the
        // conversion. Typically, this interface is used at design time to 
        // provide information about the design-time container.
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        // Overrides the ConvertFrom method of TypeConverter.
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if ((value is string))
            {
                return value.ToString().Split(',');

            }
            return base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, sourceType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is string[] && destinationType == typeof(string))
            {
                string result = "";
                string[] items = (string[])value;
                for (int i = 0; i < items.Length; i++)
                {
                    if (i > 0) result += ",";
                    result += items[i];
                }
                return result;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
