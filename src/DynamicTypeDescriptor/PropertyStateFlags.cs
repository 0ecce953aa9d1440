using System;

namespace DynamicTypeDescriptor
{
    /// <summary>
    /// How a property is shown beyond its plain value.
    /// </summary>
    [Flags]
    public enum PropertyFlags
    {
        /// <summary>
        /// nothing special
        /// </summary>
        None = 0,
        /// <summary>
        /// a list property expands into one sub-property per item
        /// </summary>
        ExpandIEnumerable = 1
    }

    /// <summary>
    /// Gives a property its PropertyFlags.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyStateFlagsAttribute : Attribute
    {
        public PropertyStateFlagsAttribute(PropertyFlags flags)
        {
            Flags = flags;
        }

        public PropertyFlags Flags { get; private set; }
    }
}
