/*
 * Checks what the boundary objects show in a property grid. Shown lists the names that
 * TypeDescriptor returns as browsable, and these change with the values of BndType, Format2,
 * Format3 and QHType. DropDown requires an exclusive list of standard values and returns them as
 * display text. The list properties are also checked to expand into one descriptor per item.
 */
using System;
using System.ComponentModel;
using System.Linq;
using LANNOLOR.Flooding.Interface.DataModule;
using Xunit;

namespace LANNOLOR.Flooding.DataModule.Tests
{
    public class PropertyGridTests
    {
        private static string[] Shown(object component)
        {
            // Filtering with BrowsableAttribute.Yes keeps properties marked browsable and those
            // with no Browsable attribute, so hidden ones drop out.
            return TypeDescriptor.GetProperties(component, new Attribute[] { BrowsableAttribute.Yes }).Cast<PropertyDescriptor>().Select(p => p.Name).ToArray();
        }

        private static string[] DropDown(object component, string property)
        {
            // The converter comes from the property descriptor, so it is the converter the grid
            // itself would use.
            TypeConverter converter = TypeDescriptor.GetProperties(component)[property].Converter;
            // An exclusive list means the grid offers a fixed drop-down and the user cannot type a
            // value of their own.
            Assert.True(converter.GetStandardValuesExclusive());
            // ConvertToString gives the text shown in the grid, which can differ from the enum
            // member's name.
            return converter.GetStandardValues().Cast<object>().Select(v => converter.ConvertToString(v)).ToArray();
        }

        [Fact]
        public void M21BoundaryShowsPropertiesByTypeAndFormat()
        {
            IM21Boundary boundary = new FloodingDataContainer().M21Container.Boundaries.AddNew();

            boundary.BndType = Boundary2DType.Source;
            Assert.Contains("SourceX", Shown(boundary));
            Assert.Contains("HDSource", Shown(boundary));
            Assert.DoesNotContain("FromX", Shown(boundary));
            // Format2 is not shown for a Source boundary.
            Assert.DoesNotContain("Format2", Shown(boundary));

            boundary.BndType = Boundary2DType.Constant;
            Assert.DoesNotContain("FilePath", Shown(boundary));
            boundary.Format2 = FormatType.TimeSeries;
            // FilePath appears only once the format is time-varying, not for a Constant format.
            Assert.Contains("FilePath", Shown(boundary));
            Assert.Equal(new[] { "Constant", "Time varying", "Time and Spacevarying" }, DropDown(boundary, "Format2"));

            boundary.BndType = Boundary2DType.Weir;
            Assert.Contains("QHRelation", Shown(boundary));
            Assert.Equal(new[] { "Constant", "Type 3", "Source", "Advanced source", "Weir" }, DropDown(boundary, "BndType"));

            boundary.BndType = Boundary2DType.Constant;
            // Setting the type back hides QHRelation again, so visibility follows the current
            // value and is not fixed once shown.
            Assert.DoesNotContain("QHRelation", Shown(boundary));
        }

        [Fact]
        public void LocationListExpandsIntoItsItems()
        {
            IM21Boundary boundary = new FloodingDataContainer().M21Container.Boundaries.AddNew();
            boundary.BndType = Boundary2DType.AdvancedSource;
            ILocation2D first = boundary.LocationList.AddNew();
            boundary.LocationList.AddNew();

            PropertyDescriptor list = TypeDescriptor.GetProperties(boundary)["LocationList"];
            // The list's converter turns each item into its own property, so the grid can expand
            // the list into rows.
            PropertyDescriptorCollection items = list.Converter.GetProperties(boundary.LocationList);

            Assert.Equal(2, items.Count);
            // The descriptor hands back the item object itself, not a copy.
            Assert.Same(first, items[0].GetValue(boundary.LocationList));
        }

        [Fact]
        public void M21FMBoundaryShowsPropertiesByTypeAndFormat()
        {
            var boundaries = new FloodingDataContainer().M21FMContainer.Boundaries;
            IM21FMBoundary boundary = boundaries.AddNew();

            boundary.BndType = Boundary2DType.Specific;
            boundary.Format3 = FormatType.Space;
            Assert.Contains("Format3", Shown(boundary));
            Assert.Contains("FilePath", Shown(boundary));
            Assert.Contains("InterpolationOrder", Shown(boundary));
            // With this type and format, InterpolationOrder is shown and InterpolationType is not.
            Assert.DoesNotContain("InterpolationType", Shown(boundary));

            boundary.BndType = Boundary2DType.ClosedType;
            Assert.Contains("ClosedType", Shown(boundary));
            Assert.DoesNotContain("Format3", Shown(boundary));
            Assert.Equal(new[] { "Land (zero normal velocity)", "Land (zero velocity)" }, DropDown(boundary, "ClosedType"));
            Assert.Contains("Point source", DropDown(boundary, "BndType"));
        }

        [Fact]
        public void QHCurveAndSourceShowTheirDomains()
        {
            IM21Boundary boundary = new FloodingDataContainer().M21Container.Boundaries.AddNew();
            IM2DHDQHCurve curve = boundary.QHRelation;

            Assert.DoesNotContain("ReferenceValue", Shown(curve));
            curve.QHType = QHRelationType.Formula;
            Assert.Contains("ReferenceValue", Shown(curve));
            Assert.Equal(new[] { "Table", "Formula" }, DropDown(curve, "QHType"));
            // The converter also maps display text back to the enum value, so picking a row in the
            // drop-down sets the right member.
            Assert.Equal(QHRelationType.Table, TypeDescriptor.GetProperties(curve)["QHType"].Converter.ConvertFromString("Table"));

            curve.QHList.AddNew();
            // One QH entry gives exactly one expandable property.
            Assert.Equal(1, TypeDescriptor.GetProperties(curve)["QHList"].Converter.GetProperties(curve.QHList).Count);
            Assert.Equal(new[] { "Constant", "Time varying", "Time and Spacevarying" }, DropDown(boundary.HDSource, "Format"));
        }
    }
}
