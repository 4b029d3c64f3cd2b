/*
 * Checks three things about type references: that a plugin function's generated result type
 * survives a save and reload, that an invalid rename is refused, and that replacing a custom type
 * inside a self-referencing generated type keeps its cycle. OrdersFunctionProvider supplies the
 * result type. The save test writes a solution holding that function with SolutionWriter and reads
 * it back with SolutionReader, passing the same in-memory Secrets to both. Each test instance
 * calls SolutionDependencyServices.Register in its constructor before touching domain types, and
 * deletes its own temporary folder in Dispose.
 */
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Persistence;
using Xunit;

namespace Lanmeno.Beltaro.SolutionDependencies.Tests;

/// <summary>
/// A plugin function whose result is a list of orders, an order being a type it generates.
/// </summary>
public sealed class OrdersFunctionProvider() : TextFunctionProvider(_ => { })
{
    public override IFunctionDesigner CreateDesigner(IFunctionDesignerContext context, IFunctionData data)
    {
        // The designer context's factory is used, so the generated type is built the same way the
        // designer would build it.
        var types = context.TypeReferenceFactory;
        // The generated "order" has two properties: Number, a read-write long, and Lines, a
        // read-only list of strings. The save test checks each of these facts after reloading.
        var order = types.CreateGenerated(
            types.CreateTypeProperty(new TypePropertyDetail("Number", types.CreateCompiled(typeof(long)), AccessType.ReadWrite)),
            types.CreateTypeProperty(new TypePropertyDetail("Lines", types.CreateList(types.CreateCompiled(typeof(string))), AccessType.Read)));
        // The declared result is a list of the generated order. The save test compares the
        // reloaded element type's Id with the Id of this one.
        return new Designer([], [], types.CreateList(order));
    }
}

public class TypeReferenceTests : IDisposable
{
    /// <summary>
    /// Keeps secrets in a dictionary, so one instance shared by writer and reader returns what was
    /// saved. Load uses the indexer, so a name never saved throws KeyNotFoundException.
    /// </summary>
    private sealed class Secrets : ISecretLoader, ISecretSaver
    {
        private readonly Dictionary<string, string> values = new();
        public void Save(string name, string value) => values[name] = value;
        public string Load(string name) => values[name];
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder. Dispose
    /// deletes it recursively.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("types").FullName;

    /// <summary>
    /// Register runs its body through a Lazy, so only the first test instance in the process sets
    /// up the resolver. Later calls do nothing.
    /// </summary>
    public TypeReferenceTests() => SolutionDependencyServices.Register();

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// Each call builds a fresh PluginManager, so the writer and the reader do not share one, but
    /// both use the same packages folder.
    /// </summary>
    private PluginManager CreatePluginManager() =>
        new(Path.Combine(folder, "packages"), new ApplicationContext("Designer", null), new PackageLoadContextProvider());

    [Fact]
    public async Task AListOfAGeneratedTypeIsSavedAndReadBackWithItsProperties()
    {
        var solution = new Solution("Shop");
        var process = new Process("Import");
        var function = Function.CreateNew(typeof(OrdersFunctionProvider), solution);
        process.Functions.Add(function);
        solution.Items.Add(process);
        var secrets = new Secrets();
        var context = new ApplicationContext("Designer", null);
        using var loadContextProvider = new PackageLoadContextProvider();
        // The dependency manager uses the same packages folder as the plugin managers and passes
        // null for its last two arguments.
        var dependencyManager = new SolutionDependencyManager(Path.Combine(folder, "packages"), context, loadContextProvider, null, null);
        new SolutionWriter(Path.Combine(folder, "Shop"), secrets, CreatePluginManager(), dependencyManager, context).Save(solution);

        // Single also asserts that the writer produced exactly one .solution file in the solution
        // folder.
        var solutionFile = Directory.GetFiles(Path.Combine(folder, "Shop"), "*.solution").Single();
        var (loaded, dataErrors) = await new SolutionReader(solutionFile, secrets, CreatePluginManager()).LoadAsync(null, CancellationToken.None);

        Assert.Empty(dataErrors);
        // The nested Single calls assert there is exactly one process holding exactly one
        // function, and take that function's result type.
        var result = Assert.Single(Assert.Single(loaded.AllProcesses).Functions).Data.Result;
        Assert.True(result.IsList);
        var order = result.GetEnumerableContentType();
        // Matching Ids show the generated type kept its identity across the save and load, not
        // just its shape.
        Assert.Equal(function.Data.Result.GetEnumerableContentType().Id, order.Id);
        // The properties must come back in the order they were declared.
        Assert.Equal(["Number", "Lines"], order.GetProperties().Select(p => p.Name));
        Assert.Equal(typeof(long), order.GetProperty("Number").TypeReference.GetUnderlyingType());
        var lines = order.GetProperty("Lines");
        // Comparing one tuple checks both facts at once: Lines is still read-only, and its list
        // still holds strings.
        Assert.Equal((AccessType.Read, typeof(string)), (lines.Access, lines.TypeReference.GetEnumerableContentType().GetUnderlyingType()));
    }

    [Fact]
    public void ARenameToAnInvalidNameIsRefusedAndTheValidNameIsAccepted()
    {
        var process = new Process("Import");

        // The setter throws instead of cleaning the name. The next assertions show the old name
        // "Import" is kept.
        var error = Assert.Throws<Exception>(() => process.Name = "2 Orders");

        Assert.Equal("A name can only contain A-Z, a-z, 0-9 and _ (underscore) and may not start with a number.", error.Message);
        Assert.Equal("Import", process.Name);
        // GetValidName turns the invalid text into a legal name. The next line pins its exact
        // output for "2 Orders".
        process.Name = Resolver.Get<INameUtility>().GetValidName("2 Orders");
        Assert.Equal("_2_32Orders", process.Name);
    }
    [Fact]
    public void ReplacingACustomTypeInASelfReferencingGeneratedTypeKeepsItsCycle()
    {
        var types = Resolver.Get<ITypeReferenceFactory>();
        var customer = new ValidCustomTypeReference("Cust", "Customer", [], "Customer");
        var client = new ValidCustomTypeReference("Cust", "Client", [], "Client");
        var builder = types.CreateBuilder();
        builder.AddProperty(types.CreateTypeProperty(new TypePropertyDetail("Owner", customer, AccessType.ReadWrite)));
        // The Children property refers to the builder itself, making the type point back to
        // itself. The test later reads it as a list through GetEnumerableContentType.
        builder.AddProperty("Children", builder, true, AccessType.ReadWrite);
        var node = builder.CreateTypeReference();

        // The call returns true when something was replaced. It hands the new type out through
        // updated and leaves node as it was.
        Assert.True(CustomTypeReferenceHelpers.TryUpdateCustomTypeReference(node, client, customer, types, out var updated));

        // The Owner property now holds the very client instance, not a copy.
        Assert.Same(client, updated.GetProperty("Owner").TypeReference);
        // The cycle is rebuilt on the new type: Children's element type is updated itself, not the
        // old node.
        Assert.Same(updated, updated.GetProperty("Children").TypeReference.GetEnumerableContentType());
        // The original node still points to itself, so the replacement did not change it.
        Assert.Same(node, node.GetProperty("Children").TypeReference.GetEnumerableContentType());
    }
}
