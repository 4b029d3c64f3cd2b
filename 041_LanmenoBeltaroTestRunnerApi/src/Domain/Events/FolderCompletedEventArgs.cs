using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Events;

/// <summary>
/// Event arguments for when a folder has finished its execution.
/// </summary>
public class FolderCompletedEventArgs : FolderEventArgs
{
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public FolderCompletedEventArgs( string id, FolderResult folderResult ) : base( id )
    {
        // The result is stored as given without a null check; handlers reading FolderResult should
        // expect whatever the raiser supplied, including null.
        FolderResult = folderResult;
    }

    /// <summary>
    /// The folder's execution result.
    /// </summary>
    public FolderResult FolderResult { get; }
}
