namespace Lanmeno.Beltaro.Persistence.ServerSupport;

/// <summary>
/// Represents a persistence service with a unique identifier and name.
/// </summary>
public sealed class PersistenceService
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PersistenceService"/> class with the specified unique identifier
    /// and name.
    /// </summary>
    /// <param name="id">The unique identifier for the persistence service. Cannot be null.</param>
    /// <param name="name">The name of the persistence service. Cannot be null.</param>
    public PersistenceService(string id, string name)
    {
        // Both values are stored as given and never changed.
        Id = id;
        Name = name;
    }

    /// <summary>
    /// Gets the unique identifier associated with this instance.
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// Gets the name associated with this instance.
    /// </summary>
    public string Name { get; }
}
