/*
 * Tests the SDK base classes that plugins derive from. Saved function data is built from records,
 * and the context's services are all null. Designer creates a "Count" property and a "Loop" path
 * when new, and otherwise takes everything from the data it is given. Provider routes the two
 * CreateDesigner overloads to those two constructors. Other tests cover change notification, the
 * check on static properties, event data built from a designer event, and updates to execution
 * paths.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.Core.BeltaroFunctionProvider;
using Lanmeno.Beltaro.Sdk.Core.BeltaroProperties;
using Lanmeno.Beltaro.Sdk.Core.BeltaroServiceProvider;
using Lanmeno.Beltaro.Sdk.Core.PluginData;
using Xunit;

namespace Lanmeno.Beltaro.Interfaces.Tests;

public class SdkCoreTests
{
    /// <summary>
    /// Every service is null, so the SDK calls made in these tests must work without any of them.
    /// </summary>
    private sealed class Context : IFunctionDesignerContext
    {
        public IDesignTimeInteroperability DesignTimeInteroperability => null;
        public INameUtility NameUtility => null;
        public ITypeReferenceFactory TypeReferenceFactory => null;
        public ICustomTypeRegistry CustomTypeRegistry => null;
        public IValueResolver ValueResolver => null;
        public IExpressionFactory ExpressionFactory => null;
        public ITransactionManager TransactionManager => null;
        public IExpressionEditor ExpressionEditor => null;
    }

    /// <summary>
    /// Positional records implement the data interfaces, so test data can be built inline with
    /// value equality.
    /// </summary>
    private sealed record Property(string Id, ITypeReference TypeReference, ValueUseOption ValueUsage, object Value) : IPropertyData;

    private sealed record Path(string Id, string Name, ITypeReference Result, int Order, IterationHint IterationHint, bool ConstitutesControlFlow) : IExecutionPathData;

    private sealed record Data(
        IReadOnlyDictionary<string, IPropertyData> Properties,
        IReadOnlyDictionary<string, IExecutionPathData> ExecutionPaths,
        ITypeReference Result,
        RuntimeCharacteristics RuntimeCharacteristics,
        string Version) : IFunctionData;

    // A plugin's designer as plugins write it: the base class does the work.
    private sealed class Designer : FunctionDesigner
    {
        /// <summary>
        /// Only a new function gets the default Count property, starting static at 1, and the Loop
        /// path. The data constructor adds nothing, and the test expects an inflated designer to
        /// hold exactly what the data had.
        /// </summary>
        public Designer(IFunctionDesignerContext context) : base(context)
        {
            Properties.Add(Context.CreateProperty("Count", null, ValueUseOption.Static, 1));
            ExecutionPaths.Add("Loop", "Loop", null, IterationHint.Iterate);
        }

        public Designer(IFunctionData data, IFunctionDesignerContext context) : base(data, context) { }
    }

    private sealed class Provider : FunctionProvider
    {
        public override IFunctionDesigner CreateDesigner(IFunctionDesignerContext context) => new Designer(context);
        public override IFunctionDesigner CreateDesigner(IFunctionData data, IFunctionDesignerContext context) => new Designer(data, context);
    }

    [Fact]
    public void Function_provider_creates_a_designer_that_gives_back_the_function_data_it_was_inflated_with()
    {
        // Called through IFunctionProvider, whose overload takes the context first and the data
        // second. The test expects the data constructor when data is given, and the context-only
        // one for null.
        IFunctionProvider provider = new Provider();
        // The paths are listed out of order: Each has Order 0 and Done has Order 1, so sorting by
        // Order must give Each and then Done.
        var data = new Data(
            new Dictionary<string, IPropertyData> { ["Count"] = new Property("Count", null, ValueUseOption.Dynamic, 5) },
            new Dictionary<string, IExecutionPathData>
            {
                ["Done"] = new Path("Done", "Done", null, 1, IterationHint.Line, true),
                ["Each"] = new Path("Each", "Each", null, 0, IterationHint.Iterate, false),
            },
            null,
            RuntimeCharacteristics.Default,
            "2.0");

        var saved = provider.CreateDesigner(new Context(), data).GetFunctionData();

        var property = Assert.Single(saved.Properties.Values);
        Assert.Equal(("Count", ValueUseOption.Dynamic, (object)5), (property.Id, property.ValueUsage, property.Value));
        Assert.Equal(["Each", "Done"], saved.ExecutionPaths.Values.OrderBy(p => p.Order).Select(p => p.Id));
        Assert.Equal("2.0", saved.Version);
        // The same instance is expected, not just an equal value.
        Assert.Same(RuntimeCharacteristics.Default, saved.RuntimeCharacteristics);

        // Null data must give the defaults: only Count, and a Loop path marked Iterate.
        var fresh = provider.CreateDesigner(new Context(), null).GetFunctionData();
        Assert.Equal(["Count"], fresh.Properties.Keys);
        Assert.Equal(IterationHint.Iterate, fresh.ExecutionPaths["Loop"].IterationHint);
    }

    [Fact]
    public void Editing_a_property_value_tells_the_host_to_save()
    {
        var designer = new Designer(new Context());
        var saves = 0;
        ((IFunctionDesigner)designer).DataChanged += (_, _) => saves++;

        designer.Properties["Count"].Value = 2;

        // One assignment must raise DataChanged exactly once, and the new value must show in data
        // taken afterwards.
        Assert.Equal(1, saves);
        Assert.Equal(2, designer.GetFunctionData().Properties["Count"].Value);
    }

    [Fact]
    public void Static_property_refuses_an_expression()
    {
        var property = new Context().CreateProperty("Name", null, ValueUseOption.Static, "a");

        // Assert.Throws matches the exact type, so the setter must throw System.Exception itself
        // and not a subclass.
        Assert.Throws<Exception>(() => property.Value = new Expression());
    }

    /// <summary>
    /// An empty IExpression is enough to hit the check on static properties.
    /// </summary>
    private sealed class Expression : IExpression;

    [Fact]
    public void Designer_event_becomes_event_data_keyed_by_parameter_name()
    {
        var context = new Context();
        // The event has a single parameter "Body" with no type.
        var designerEvent = context.CreateEvent("Received", context.CreateEventParameter("Body", (ITypeReference)null));

        var data = context.CreateEventData(designerEvent);

        // The event's name gives both the Id and the Name of the data, and its parameters are
        // keyed by their names.
        Assert.Equal(("Received", "Received"), (data.Id, data.Name));
        Assert.Equal("Body", Assert.Single(data.Parameters).Key);
    }

    [Fact]
    public void Updating_an_execution_path_keeps_its_order_and_refuses_duplicate_ids()
    {
        IFunctionData data = new Data(
            new Dictionary<string, IPropertyData>(),
            new Dictionary<string, IExecutionPathData> { ["A"] = new Path("A", "A", null, 3, IterationHint.Line, true) },
            null, RuntimeCharacteristics.Default, "1");

        // Path A has Order 3 and ConstitutesControlFlow set to true. Replacing it with id B and
        // hint Iterate must keep both, giving ("B", 3, true).
        var updated = data.UpdateExecutionPath(data.ExecutionPaths["A"], "B", "B", null, IterationHint.Iterate);

        var path = Assert.Single(updated.ExecutionPaths.Values);
        Assert.Equal(("B", 3, true), (path.Id, path.Order, path.ConstitutesControlFlow));
        // Adding the updated path again clashes with the B already present, so it must throw.
        Assert.Throws<Exception>(() => updated.AddExecutionPath(path));
    }
}
