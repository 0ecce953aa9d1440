/*
 * Wraps a PropertyDescriptor so that its browsable state and its drop-down values can be changed
 * after creation, while reads, writes, resets and serialization still go to the wrapped
 * descriptor. The Converter getter picks, in order, a converter over the set domain values, a
 * converter that expands an enumerable into indexed read-only sub-properties when the
 * ExpandIEnumerable flag is present, or the wrapped converter. The nested converters are built
 * anew on each Converter read and hold only the list or item references they are given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace DynamicTypeDescriptor
{
    /// <summary>
    /// A property whose visibility and drop-down values can change at run time.
    /// </summary>
    public class CustomPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Every value operation and the property type come from this descriptor; only the
        /// attributes and the converter are changed here.
        /// </summary>
        private readonly PropertyDescriptor _inner;
        /// <summary>
        /// Starts from the wrapped value and is reported through Attributes, which the base
        /// IsBrowsable reads, so SetIsBrowsable changes whether DynamicCustomTypeDescriptor lists
        /// the property.
        /// </summary>
        private bool _isBrowsable;
        /// <summary>
        /// Null until SetStandardValues is called; once set, it overrides every other converter
        /// choice.
        /// </summary>
        private SortedList<int, string> _standardValues;

        public CustomPropertyDescriptor(PropertyDescriptor inner, int index)
            : base(inner)
        {
            _inner = inner;
            _isBrowsable = inner.IsBrowsable;
            // Index is the position the caller gives, which DynamicCustomTypeDescriptor uses when
            // sorting by id.
            Index = index;
        }

        /// <summary>
        /// The property's position in its declaring type.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// The declared attributes, with the browsable state set at run time.
        /// </summary>
        public override AttributeCollection Attributes
        {
            // FromExisting replaces any declared BrowsableAttribute with one holding the current
            // flag and keeps the other attributes; a new collection is built on every read.
            get { return AttributeCollection.FromExisting(base.Attributes, new BrowsableAttribute(_isBrowsable)); }
        }

        public void SetIsBrowsable(bool isBrowsable)
        {
            _isBrowsable = isBrowsable;
        }

        /// <summary>
        /// The only values the drop-down list offers, each shown by its text.
        /// </summary>
        public void SetStandardValues(SortedList<int, string> values)
        {
            _standardValues = values;
        }

        public override TypeConverter Converter
        {
            get
            {
                // A domain list wins even when the property also carries the expand flag.
                if (_standardValues != null)
                {
                    return new DomainValueConverter(PropertyType, _standardValues);
                }

                // The null test covers a property that has no PropertyStateFlagsAttribute.
                var flags = (PropertyStateFlagsAttribute)Attributes[typeof(PropertyStateFlagsAttribute)];
                if (flags != null && (flags.Flags & PropertyFlags.ExpandIEnumerable) != 0)
                {
                    return new ExpandableListConverter();
                }

                return _inner.Converter;
            }
        }

        public override Type ComponentType
        {
            get { return _inner.ComponentType; }
        }

        public override bool IsReadOnly
        {
            get { return _inner.IsReadOnly; }
        }

        public override Type PropertyType
        {
            get { return _inner.PropertyType; }
        }

        public override bool CanResetValue(object component)
        {
            return _inner.CanResetValue(component);
        }

        public override object GetValue(object component)
        {
            return _inner.GetValue(component);
        }

        public override void ResetValue(object component)
        {
            _inner.ResetValue(component);
        }

        public override void SetValue(object component, object value)
        {
            _inner.SetValue(component, value);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return _inner.ShouldSerializeValue(component);
        }

        /// <summary>
        /// Offers exactly the domain's values and converts between a value and its text.
        /// </summary>
        private class DomainValueConverter : TypeConverter
        {
            private readonly Type _type;
            private readonly SortedList<int, string> _values;

            public DomainValueConverter(Type type, SortedList<int, string> values)
            {
                _type = type;
                _values = values;
            }

            private object ToValue(int key)
            {
                // For an enum property the key becomes that enum's value, so key 1 gives the
                // member whose value is 1; for any other type the boxed int is returned.
                return _type.IsEnum ? Enum.ToObject(_type, key) : key;
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                // Exclusive tells callers that honour it to allow only these values and no free
                // typed text.
                return true;
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                // Values are listed in the list's key order, each converted by ToValue.
                return new StandardValuesCollection(_values.Keys.Select(ToValue).ToArray());
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                var text = value as string;
                if (text == null)
                {
                    return base.ConvertFrom(context, culture, value);
                }

                // IndexOfValue makes an exact, case-sensitive match on the display text. For
                // example, "Piecewise cubic" finds index 1, whose key 1 is then converted back.
                int index = _values.IndexOfValue(text);
                if (index < 0)
                {
                    // Text not in the list is refused rather than passed on to the wrapped
                    // converter.
                    throw new FormatException(text + " is not a value of this list.");
                }

                return ToValue(_values.Keys[index]);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                string text;
                // Convert.ToInt32 accepts a boxed enum as well as an int. A value whose key is not
                // in the list falls to the base conversion, so a Boundary2DType value missing from
                // a domain shows its plain ToString text.
                if (destinationType == typeof(string) && value != null && _values.TryGetValue(Convert.ToInt32(value), out text))
                {
                    return text;
                }

                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        /// <summary>
        /// Expands a list into one read-only sub-property per item.
        /// </summary>
        private class ExpandableListConverter : ExpandableObjectConverter
        {
            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                // The value must be enumerable. Items are taken at this call and named by
                // position, so a three-item list shows [0], [1] and [2].
                var items = ((IEnumerable)value).Cast<object>()
                    .Select((item, index) => (PropertyDescriptor)new ItemPropertyDescriptor(value.GetType(), item, index));
                // The true argument makes the returned collection read-only.
                return new PropertyDescriptorCollection(items.ToArray(), true);
            }
        }

        /// <summary>
        /// Holds the item itself, so GetValue ignores the component it is given, and ResetValue and
        /// SetValue do nothing.
        /// </summary>
        private class ItemPropertyDescriptor : PropertyDescriptor
        {
            private readonly Type _listType;
            private readonly object _item;

            /// <summary>
            /// The name is the bracketed index, and no attributes are passed to the base.
            /// </summary>
            public ItemPropertyDescriptor(Type listType, object item, int index)
                : base("[" + index + "]", null)
            {
                _listType = listType;
                _item = item;
            }

            public override Type ComponentType
            {
                get { return _listType; }
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }

            public override Type PropertyType
            {
                // The type shown is the item's own runtime type, so items of one list can show
                // different types.
                get { return _item.GetType(); }
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                return _item;
            }

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
