using System;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Events;

/// <summary>
/// The abstract ancestor of all folder event arguments.
/// </summary>
public abstract class FolderEventArgs : EventArgs
{
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    protected FolderEventArgs( string id )
    {
        // The ID is stored as given, with no null or empty check, so any value the caller passes
        // reaches handlers unchanged.
        Id = id;
    }

    /// <summary>
    /// The ID of the folder that triggered the event.
    /// </summary>
    public string Id { get; }
}
