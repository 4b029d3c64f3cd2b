using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.TypeImport.Interfaces;

/// <summary>
/// An interface that manages the details of importing <see cref="CustomType"/> objects from
/// a variety of data types
/// </summary>
public interface ITypeImporter
{
    /// <summary>
    /// Gets the information about the <see cref="ITypeImporter"/>
    /// </summary>
    /// <returns>An <see cref="ImportInfo"/> instance</returns>
    ImportInfo GetImportInfo();

    /// <summary>
    /// Creates the Beltaro types from the underlying data
    /// </summary>
    /// <returns>A <see cref="CustomType"/></returns>
    CustomType[] CreateFromData();
}
