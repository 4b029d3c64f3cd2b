/*
 * Public sealed exception that wraps an underlying error with a message.
 */
using System;

namespace Lanmeno.Beltaro.Packages.Api.Exceptions;

public sealed class PackageDownloadException : Exception
{
    /// <summary>
    /// Internal, so only this assembly can create it; outside code only catches.
    /// </summary>
    internal PackageDownloadException(string? message, Exception innerException) : base(message, innerException)
    {
    }
}
