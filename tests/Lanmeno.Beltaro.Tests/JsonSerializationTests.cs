/*
 * Tests JSON serializer options extensions. One test writes an object through a type's own
 * TypeConverter and writes an enum as its name, then reads it back. The other tests read raw
 * non-JSON text through the target type's converter, and then read quoted JSON text of the same
 * type. Point and PointConverter give the converter path a type whose text form is "X;Y".
 */
using System.ComponentModel;
using System.Globalization;
using System.Text.Json;
using Lanmeno.Json;
using Xunit;

namespace Lanmeno.Beltaro.Tests
{
    public class JsonSerializationTests
    {
        /// <summary>
        /// The attribute ties Point to PointConverter, so the TypeConverter-based JSON converter
        /// writes a Point as one string.
        /// </summary>
        [TypeConverter(typeof(PointConverter))]
        public class Point
        {
            public int X { get; set; }
            public int Y { get; set; }
        }

        public class PointConverter : TypeConverter
        {
            /// <summary>
            /// Only strings can be converted into a Point, which matches the string form the
            /// converter writes.
            /// </summary>
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                // Text "3;4" splits into "3" and "4", giving X=3 and Y=4. Text with no semicolon
                // throws when parts[1] is read, and non-numeric parts make int.Parse throw.
                var parts = ((string)value).Split(';');
                return new Point { X = int.Parse(parts[0]), Y = int.Parse(parts[1]) };
            }

            /// <summary>
            /// A Point becomes "X;Y", so X=1 and Y=2 give "1;2". Any other value goes to the base
            /// conversion.
            /// </summary>
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
                => value is Point p ? $"{p.X};{p.Y}" : base.ConvertTo(context, culture, value, destinationType);
        }

        public class Holder
        {
            public Point Where { get; set; }
            public DayOfWeek Day { get; set; }
        }

        [Fact]
        public void TypeConverterAndEnumConvertersRoundTrip()
        {
            var options = new JsonSerializerOptions().WithTypeConverterConverter().WithStringEnumConverter();
            // Asserts that calling WithStringEnumConverter again returns the same options
            // instance.
            Assert.Same(options, options.WithStringEnumConverter());

            var json = JsonSerializer.Serialize(new Holder { Where = new Point { X = 1, Y = 2 }, Day = DayOfWeek.Friday }, options);
            // Where is expected as the string "1;2" from PointConverter. Day is expected as the
            // name "Friday", not as a number.
            Assert.Equal("{\"Where\":\"1;2\",\"Day\":\"Friday\"}", json);

            var back = JsonSerializer.Deserialize<Holder>(json, options);
            Assert.Equal(2, back.Where.Y);
            Assert.Equal(DayOfWeek.Friday, back.Day);
        }

        [Fact]
        public void PlaintextIsReadThroughTheTargetTypesConverter()
        {
            var options = new JsonSerializerOptions().WithTypeConverterConverter();
            // "3;4" is not valid JSON, so the plaintext serializer has to hand the raw text to
            // PointConverter. The int read below passes no options.
            var point = JsonPlaintextSerializer.Deserialize<Point>("3;4", options);
            Assert.Equal(3, point.X);
            Assert.Equal(4, point.Y);
            Assert.Equal(5, JsonPlaintextSerializer.Deserialize<int>("5"));
        }

        [Fact]
        public void JsonTextIsReadDirectlyAfterPlaintextOfTheSameType()
        {
            var options = new JsonSerializerOptions().WithTypeConverterConverter();
            Assert.Equal(3, JsonPlaintextSerializer.Deserialize<Point>("3;4", options).X);

            // After a plaintext read of Point, properly quoted JSON text of the same type is still
            // expected to parse, giving X=5 and Y=6.
            var point = JsonPlaintextSerializer.Deserialize<Point>("\"5;6\"", options);
            Assert.Equal(5, point.X);
            Assert.Equal(6, point.Y);
        }
    }
}
