namespace Lanmeno.Beltaro.Interfaces.Plugin.Types
{
    /// <summary>
    /// One property of a type that an <see cref="ITypeReference"/> refers to.
    /// </summary>
    public interface ITypeProperty
    {
        string Id { get; }

        string Name { get; }

        string DisplayName { get; }

        ITypeReference TypeReference { get; }

        AccessType Access { get; }
    }
}
