/*
 * Gives one object a property list that can hide properties and reorder them by category and by
 * name or id. The constructor wraps the parent's properties once in CustomPropertyDescriptor,
 * numbered by position. Callers change a property through GetProperty and set the two sort orders,
 * and each GetProperties call rebuilds the filtered, sorted collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DynamicTypeDescriptor
{
    /// <summary>
    /// The type descriptor of one object: it shows the browsable properties in the chosen order.
    /// </summary>
    public class DynamicCustomTypeDescriptor : CustomTypeDescriptor
    {
        private readonly List<CustomPropertyDescriptor> _properties;

        public DynamicCustomTypeDescriptor(ICustomTypeDescriptor parent)
            : base(parent)
        {
            // Taken once, so properties the parent would report later are not picked up; each
            // wrapper's Index is its position here.
            _properties = base.GetProperties().Cast<PropertyDescriptor>()
                .Select((property, index) => new CustomPropertyDescriptor(property, index)).ToList();
        }

        public CustomSortOrder PropertySortOrder { get; set; }

        public CustomSortOrder CategorySortOrder { get; set; }

        public CustomPropertyDescriptor GetProperty(string name)
        {
            // Returns the first property with this exact name, or null when none matches.
            return _properties.FirstOrDefault(property => property.Name == name);
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            // Each category's id is the Index of the first property seen in it. For example, A (X,
            // 0), B (Y, 1) and C (X, 2) give X 0 and Y 1, so ascending by id orders A, C, B.
            var categoryIds = new Dictionary<string, int>();
            foreach (var property in _properties)
            {
                if (!categoryIds.ContainsKey(property.Category))
                {
                    categoryIds[property.Category] = property.Index;
                }
            }

            // OrderBy on a constant gives an ordered sequence in which all items tie, so the
            // category sort applies first and the property sort only breaks ties inside a
            // category. The sort is stable, so with no order set the wrapping order is kept.
            var sorted = _properties.Where(property => property.IsBrowsable).OrderBy(property => 0);
            sorted = Sort(sorted, CategorySortOrder, property => property.Category, property => categoryIds[property.Category]);
            sorted = Sort(sorted, PropertySortOrder, property => property.DisplayName, property => property.Index);
            return new PropertyDescriptorCollection(sorted.ToArray<PropertyDescriptor>(), true);
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored; only the browsable filter applies.
            return GetProperties();
        }

        private static IOrderedEnumerable<CustomPropertyDescriptor> Sort(IOrderedEnumerable<CustomPropertyDescriptor> properties, CustomSortOrder order, Func<CustomPropertyDescriptor, string> name, Func<CustomPropertyDescriptor, int> id)
        {
            switch (order)
            {
                case CustomSortOrder.AscendingByName:
                    // Ordinal comparison sorts by character code, so upper-case names come before
                    // lower-case ones.
                    return properties.ThenBy(name, StringComparer.Ordinal);
                case CustomSortOrder.DescendingByName:
                    return properties.ThenByDescending(name, StringComparer.Ordinal);
                case CustomSortOrder.AscendingById:
                    return properties.ThenBy(id);
                case CustomSortOrder.DescendingById:
                    return properties.ThenByDescending(id);
                // Any other order value adds no sort key.
                default:
                    return properties;
            }
        }
    }
}
