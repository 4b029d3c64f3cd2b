namespace Lanmeno.Beltaro.TypeImport.Interfaces;

/// <summary>
/// The information regarding an <see cref="ITypeImporter"/> instance
/// </summary>
/// <param name="CanCreate">True if the <see cref="ITypeImporter"/> can create the <see cref="Domain.CustomType"/> objects</param>
/// <param name="DataType">The detected <see cref="DataType"/> of the importer's underlying data</param>
/// <param name="Error">Error details in the event the importer cannot create any <see cref="Domain.CustomType"/></param>
public sealed record ImportInfo(bool CanCreate, DataType DataType, string? Error = null)
{
    /// <summary>
    /// <para>Creates an instance of <see cref="ImportInfo"/> that represents the importer can create<br/>
    /// the types without error</para>
    /// </summary>
    /// <param name="dataType">The <see cref="DataType"/> that was detected</param>
    /// <returns>An <see cref="ImportInfo"/> instance</returns>
    public static ImportInfo ForDataType(DataType dataType) => new(true, dataType);

    /// <summary>
    /// Creates an instance of <see cref="ImportInfo"/> that represents an error state
    /// </summary>
    /// <param name="error">A message relating to the error</param>
    /// <returns>An <see cref="ImportInfo"/> instance</returns>
    public static ImportInfo ForError(string error) 
        => new(false, TypeImport.Interfaces.DataType.NotSupported, error);
}
