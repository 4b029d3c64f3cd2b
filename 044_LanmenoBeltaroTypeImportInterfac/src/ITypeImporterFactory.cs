namespace Lanmeno.Beltaro.TypeImport.Interfaces;

/// <summary>
/// Creates instances of <see cref="ITypeImporter"/>
/// </summary>
public interface ITypeImporterFactory
{
    /// <summary>
    /// Creates an <see cref="ITypeImporter"/>
    /// </summary>
    /// <param name="desiredName">The name to use as the data name</param>
    /// <param name="data">The data to import</param>
    /// <param name="getUniqueName">A <see cref="Func{string, bool, string}"/> used to get a unique Beltaro type name
    /// from a base name</param>
    /// <returns>An <see cref="ITypeImporter"/></returns>
    ITypeImporter Create(string desiredName, string data, Func<string, bool, string> getUniqueName);
}
