namespace Lanmeno.Beltaro.Packages.Api.Exceptions;

/// <summary>
/// Exception thrown when an attempt is made to install a package that is not compatible with the current version of
/// Beltaro.
/// </summary>
public sealed class PackageNotCompatibleException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PackageNotCompatibleException"/> class with a specified error
    /// message.
    /// </summary>
    /// <param name="message">The exception message.</param>
    internal PackageNotCompatibleException(string message)
        : base(message)
    {
    }
}
