/*
 * Builds, once at type initialization, a table from domain id to the int values and display texts
 * that a property's drop-down list may offer, and gives a property its list when its id is found.
 * Each list is keyed by an enum value cast to int, so a CustomPropertyDescriptor can turn the keys
 * back into the property's own enum type.
 */
namespace LANNOLOR.Flooding.DataModule.Basics
{
    using System.Collections.Generic;

    using DynamicTypeDescriptor;

    using LANNOLOR.Flooding.DataModule.Properties;
    using LANNOLOR.Flooding.Interface.DataModule;

    /// <summary>
    /// The values and texts that a property's drop-down list offers, by domain id
    /// "InterfaceName.PropertyName".
    /// </summary>
    public static class DomainValueStrings
    {
        /// <summary>
        /// Domain id to the values and their texts.
        /// </summary>
        public static readonly Dictionary<string, SortedList<int, string>> PropertyValueStrings = CreateDomains();

        /// <summary>
        /// Runs once, from the static field initializer, before any caller can read
        /// PropertyValueStrings. A duplicate key in any initializer below makes Add throw, which
        /// fails the type's initialization and every later use of the class.
        /// </summary>
        private static Dictionary<string, SortedList<int, string>> CreateDomains()
        {
            // One list instance is shared by the three format domains below, so changing it
            // changes all three drop-downs.
            var formatTypes = new SortedList<int, string>
            {
                { (int)FormatType.Constant, Resources.FormatType_Constant_Name },
                { (int)FormatType.TimeSeries, Resources.FormatType_TimeVarying_Name },
                { (int)FormatType.Space, Resources.FormatType_TimeAndSpaceVarying_Name }
            };

            // SortedList orders entries by key, so a drop-down shows its values in numeric order,
            // not in the order written. The two BndType domains take different members of the same
            // Boundary2DType. The ClosedType and interpolation domains use plain 0 and 1 keys,
            // which the converter turns into the property's enum when its type is an enum.
            return new Dictionary<string, SortedList<int, string>>
            {
                {
                    "IM21Boundary.BndType", new SortedList<int, string>
                    {
                        { (int)Boundary2DType.Constant, "Constant" },
                        { (int)Boundary2DType.Type3, "Type 3" },
                        { (int)Boundary2DType.Source, "Source" },
                        { (int)Boundary2DType.AdvancedSource, "Advanced source" },
                        { (int)Boundary2DType.Weir, "Weir" }
                    }
                },
                { "IM21Boundary.Format2", formatTypes },
                { "IM21Boundary.Format3", formatTypes },
                { "IM2DHDSource.Format", formatTypes },
                {
                    "IM2DHDQHCurve.QHType", new SortedList<int, string>
                    {
                        { (int)QHRelationType.Table, "Table" },
                        { (int)QHRelationType.Formula, "Formula" }
                    }
                },
                {
                    "IM21FMBoundary.BndType", new SortedList<int, string>
                    {
                        { (int)Boundary2DType.Total, "Total" },
                        { (int)Boundary2DType.Specific, "Specific" },
                        { (int)Boundary2DType.PointSource, "Point source" },
                        { (int)Boundary2DType.Interval, "Interval" },
                        { (int)Boundary2DType.QH, "QH" },
                        { (int)Boundary2DType.ClosedType, "Closed" },
                        { (int)Boundary2DType.MDU, "MDU" },
                        { (int)Boundary2DType.Closed1D2D, "Closed 1D/2D" }
                    }
                },
                {
                    "IM21FMBoundary.ClosedType", new SortedList<int, string>
                    {
                        { 0, "Land (zero normal velocity)" },
                        { 1, "Land (zero velocity)" }
                    }
                },
                {
                    "IM21FMBoundary.InterpolationType", new SortedList<int, string>
                    {
                        { 0, "Linear" },
                        { 1, "Piecewise cubic" }
                    }
                },
                {
                    "IM21FMBoundary.InterpolationOrder", new SortedList<int, string>
                    {
                        { 0, "Linear" },
                        { 1, "Quadratic" }
                    }
                }
            };
        }

        /// <summary>
        /// Gives the property the values of its domain as its drop-down list; a property without
        /// a domain is left alone.
        /// </summary>
        public static void PopululateDomainDropDownList(string typeName, CustomPropertyDescriptor property)
        {
            SortedList<int, string> values;
            // The dictionary uses the default ordinal string comparison, so case must match; type
            // "IM21FMBoundary" and property "ClosedType" give "IM21FMBoundary.ClosedType".
            if (PropertyValueStrings.TryGetValue(typeName + "." + property.Name, out values))
            {
                // The shared list itself is stored, not a copy; a property with no match keeps any
                // list it already had.
                property.SetStandardValues(values);
            }
        }
    }
}
