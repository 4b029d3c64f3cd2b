namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Events;

/// <summary>
/// Event arguments for when a folder has started its execution.
/// </summary>
public class FolderStartedEventArgs : FolderEventArgs
{
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public FolderStartedEventArgs( string id ) : base( id ) { }
}
