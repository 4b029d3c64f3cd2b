/*
 * Checks that DependencyRegistration finds service implementations by scanning the assemblies it
 * is given, and that Resolver hands them out. The two stubs in this file are what a scan of this
 * test assembly is expected to find. Create must refuse an assembly set that holds no type
 * reference factory.
 */
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Xunit;

namespace Lanmeno.Beltaro.Interfaces.Tests;

// Found by DependencyRegistration in this assembly: a listed service interface, and the type whose name holds
// "TypeReferenceFactory".
public sealed class StubNameUtility : INameUtility
{
    /// <summary>
    /// Only removes spaces, so "Order Line" becomes "OrderLine".
    /// </summary>
    public string GetValidName(string name) => name.Replace(" ", "");

    public bool IsNameValid(string name, out string errorMessage)
    {
        errorMessage = null;
        return true;
    }
}

public sealed class StubTypeReferenceFactory : ITypeReferenceFactory
{
    public ITypeReference CreateCompiled(Type type) => null;
    public ITypeReference CreateList(ITypeReference enumerableType) => null;
    public ITypeReference CreateGenerated(params ITypeProperty[] properties) => null;
    public ITypeProperty CreateTypeProperty(TypePropertyDetail detail) => null;
    public ITypeReferenceBuilder CreateBuilder() => null;
}

public class AssemblyResolutionTests
{
    [Fact]
    public void Resolver_returns_the_singleton_registered_from_the_implementation_assemblies()
    {
        // Only this test assembly is scanned, so any implementation found must come from it.
        var registration = DependencyRegistration.Create([typeof(StubNameUtility).Assembly]);
        Resolver.SetRegistration(registration.GetInstance);

        var nameUtility = Resolver.Get<INameUtility>();

        Assert.IsType<StubNameUtility>(nameUtility);
        // A second Get must return the very same instance, not a new one.
        Assert.Same(nameUtility, Resolver.Get<INameUtility>());
        Assert.IsType<StubTypeReferenceFactory>(Resolver.Get<ITypeReferenceFactory>());
    }

    [Fact]
    public void Create_throws_when_no_type_reference_factory_is_found()
    {
        // The core library's assembly has no ITypeReferenceFactory implementation, so Create must
        // throw ArgumentException.
        Assert.Throws<ArgumentException>(() => DependencyRegistration.Create([typeof(object).Assembly]));
    }
}
