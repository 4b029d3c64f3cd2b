/*
 * Checks rules of the plugin common library directly, with no state shared between tests: how
 * names become valid identifiers, when two type references are equal, what a reference built from
 * a CLR type reports, how a designer raises save requests and snapshots its data, and what a
 * property collection refuses.
 */
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Xunit;

namespace Lanmeno.Beltaro.Plugin.Tests;

/// <summary>
/// Rules of Plugin.Common that designers, code generators and the compiler rely on.
/// </summary>
public class PluginCommonTests
{
    [Theory]
    [InlineData("Order_1", "Order_1")]
    [InlineData("a-b", "a_45b")]
    [InlineData(" 1x ", "_1x")]
    public void GetValidName_MakesNamesValidAndDistinct(string name, string expected)
    {
        // The expected values show how names are mapped: a valid name is kept, a hyphen becomes an
        // underscore followed by its character code 45, and " 1x " loses its spaces and gains a
        // leading underscore before the digit.
        Assert.Equal(expected, Names.GetValidName(name));
        // Each expected result must itself pass IsNameValid.
        Assert.True(Names.IsNameValid(expected));
    }

    [Fact]
    public void TypeReferences_AreEqualWhenTheyReferToTheSameType()
    {
        Assert.True(TypeReference.Create(typeof(string)) == TypeReference.Create(typeof(string).AssemblyQualifiedName));
        // A list reference is the same whether its element type is given as a Type or as a
        // TypeReference, and differs when the element type differs.
        Assert.True(TypeReference.CreateList(typeof(int)) == TypeReference.CreateList(TypeReference.Create(typeof(int))));
        Assert.False(TypeReference.CreateList(typeof(int)) == TypeReference.CreateList(typeof(long)));
        // Generated types compare by their properties: the same property name and type give equal
        // references, while a different name gives unequal ones.
        Assert.Equal(TypeReference.CreateGeneratedType(new TypeProperty("A", typeof(int))), TypeReference.CreateGeneratedType(new TypeProperty("A", typeof(int))));
        Assert.NotEqual(TypeReference.CreateGeneratedType(new TypeProperty("A", typeof(int))), TypeReference.CreateGeneratedType(new TypeProperty("B", typeof(int))));
    }

    [Fact]
    public void CompiledTypeReference_DescribesItsClrType()
    {
        var list = TypeReference.Create(typeof(List<DateTime>));

        // List<DateTime> is enumerable and its content type unwraps to DateTime, and its
        // getter-only Count reports read access; string counts as not enumerable although it
        // implements IEnumerable<char>.
        Assert.True(list.IsEnumerable);
        Assert.Equal(typeof(DateTime), list.GetEnumerableContentType().GetUnderlyingType());
        Assert.Equal(AccessType.Read, list.GetProperty("Count").Access);
        Assert.False(TypeReference.Create(typeof(string)).IsEnumerable);
    }

    /// <summary>
    /// The parameterless constructor starts with one static-only Count property of value 1, and the
    /// other constructor rebuilds the designer from saved data with a null context.
    /// </summary>
    private class Designer : FunctionDesigner
    {
        public Designer(IFunctionData data) : base(data, null) { }
        public Designer() : base(null) => Properties.Add(new Property("Count", typeof(int), ValueUseOption.StaticOnly, 1));
    }

    [Fact]
    public void FunctionDesigner_AsksToSaveOnEachChange_AndSavesASnapshot()
    {
        var designer = new Designer();
        var saves = 0;
        designer.ExecuteSave += (sender, e) => saves++;

        // Two value changes and one type change must raise three save requests.
        designer.Properties["Count"].Value = 2;
        designer.Properties["Count"].Value = 3;
        designer.Properties["Count"].TypeReference = TypeReference.Create(typeof(long));
        Assert.Equal(3, saves);

        // The data is taken before Count is set to 4, so the reloaded designer still sees 3:
        // GetFunctionData returns a snapshot, not a live view.
        var data = designer.GetFunctionData();
        designer.Properties["Count"].Value = 4;
        var reloaded = new Designer(data);
        Assert.Equal(3, reloaded.Properties["Count"].GetValue<int>());
        Assert.Equal(ValueUseOption.StaticOnly, reloaded.Properties["Count"].ValueUsage);
    }

    private class Expression : IExpression { }

    [Fact]
    public void Property_RejectsExpressionsOnStaticOnlyProperties_AndDuplicateNames()
    {
        var properties = new PropertyCollection { new Property("Count", typeof(int), ValueUseOption.StaticOnly, 1) };

        Assert.ThrowsAny<Exception>(() => properties["Count"].Value = new Expression());
        // The new property has its own id but reuses the name Count, so the clash is on the name,
        // and the failed Add leaves a single property.
        Assert.ThrowsAny<Exception>(() => properties.Add(new Property("other id", "Count", typeof(int), ValueUseOption.Dynamic, 1)));
        Assert.Single(properties);
    }
}
