/*
 * A property-grid converter that keeps an object expandable but blocks text editing, offering no
 * conversion either way and showing empty text for the object.
 */
namespace LANNOLOR.Flooding.DataModule.Basics
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    public class UneditableExpandConvertor : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return false;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return false;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Returns an empty string whatever the value or target type, so the row's text stays
            // blank.
            return string.Empty;
        }
    }
}
