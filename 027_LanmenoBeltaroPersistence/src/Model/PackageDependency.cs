namespace Lanmeno.Beltaro.Persistence.Model
{
    /// <summary>
    /// A plugin or dependency package of a solution, by id and version; stored in the solution file
    /// as "Id, Version".
    /// </summary>
    internal sealed record PackageDependency(string Id, string Version);
}
