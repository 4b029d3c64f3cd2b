/*
 * Checks the runtime SDK conversions that generated code calls: JSON text and primitives to a
 * declared type, assignment property by property from another type, element conversion in
 * collections, XML output, and setting values that combine overrides with defaults and resolve
 * {name} references.
 */
using System.Text.RegularExpressions;
using Lanmeno.Beltaro.Runtime.SDK;
using Xunit;

namespace Lanmeno.Beltaro.RuntimeSdk.Tests
{
    public class ConversionTests
    {
        /// <summary>
        /// Public with settable properties, because the JSON conversion fills them and the XML
        /// serializer reads them.
        /// </summary>
        public class Order
        {
            public string Name { get; set; }
            public List<int> Lines { get; set; }
        }

        [Fact]
        public void GeneratedCodeConvertsJsonTextAndPrimitivesToTheDeclaredType()
        {
            var order = Converter.ConvertTo<Order>("{\"Name\":\"A-1\",\"Lines\":[1,2]}");

            Assert.Equal("A-1", order.Name);
            Assert.Equal([1, 2], order.Lines);
            Assert.Equal(42, Converter.ConvertTo<int>("42"));
            // A list converted to string comes out as its JSON text.
            Assert.Equal("[1,2]", Converter.ConvertTo<string>(new List<int> { 1, 2 }));
        }

        [Fact]
        public void AssignCopiesMatchingPropertiesFromAnotherType()
        {
            Order target = null;

            // target starts as null, so Assign hands a new Order to the setter; properties with
            // matching names are copied, and the int array becomes a List<int>.
            Assignment.Assign(target, value => target = value, new { Name = "B-2", Lines = new[] { 7 } });

            Assert.Equal("B-2", target.Name);
            Assert.Equal([7], target.Lines);
        }

        [Fact]
        public void ConvertToFillsDictionariesAndArraysOfOtherElementTypes()
        {
            // The object values are converted to the declared string values.
            var headers = Converter.ConvertTo<Dictionary<string, string>>(new Dictionary<string, object> { ["Accept"] = "text/plain" });

            Assert.Equal("text/plain", headers["Accept"]);
            Assert.Equal([1, 2], Converter.ConvertTo<int[]>(new List<int> { 1, 2 }));
        }

        [Fact]
        public void ConvertToXmlGivesTheInnerXmlOfTheValue()
        {
            var xml = Converter.ConvertToXml(new Order { Name = "C-3", Lines = [4] });

            // The serializer indents; the root element and its namespace declarations are dropped.
            Assert.Equal("<Name>C-3</Name><Lines><int>4</int></Lines>", Regex.Replace(xml, @">\s+<", "><").Trim());
        }

        [Fact]
        public void SettingValuesOverrideDefaultsAndResolveReferences()
        {
            var resolved = new ResolvedSettingValues(
                new SettingValues(new Dictionary<string, object> { ["Host"] = "prod", ["Unknown"] = "x" }),
                new Dictionary<string, object> { ["Host"] = "test", ["Url"] = "https://{Host}/api", ["Port"] = 80 });

            // Host from the overrides (prod) replaces the default (test) before {Host} in Url is
            // filled; Port comes from the defaults, and Unknown, found only in the overrides, is
            // not a known setting.
            Assert.Equal("https://prod/api", resolved.GetValue<string>("Url"));
            Assert.Equal(80, resolved.GetValue<int>("Port"));
            Assert.Throws<KeyNotFoundException>(() => resolved.GetValue<string>("Unknown"));
        }

        [Fact]
        public void SettingsThatReferToThemselvesOrHoldNoValueResolve()
        {
            var resolved = new ResolvedSettingValues(
                new SettingValues(new Dictionary<string, object>()),
                new Dictionary<string, object> { ["Path"] = "{Path}/in", ["Proxy"] = null });

            // A setting that refers to itself stays as its literal text, and a null value is
            // returned as null.
            Assert.Equal("{Path}/in", resolved.GetValue<string>("Path"));
            Assert.Null(resolved.GetValue<string>("Proxy"));
        }
    }
}
