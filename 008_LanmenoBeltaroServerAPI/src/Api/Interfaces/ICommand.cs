/*
 * Declares the command kinds and statuses the server reports, and the read-only command that
 * CommandStatusChange carries.
 */
namespace Lanmeno.Beltaro.Server.Api.Interfaces
{
    /// <summary>
    /// The command types the server reports through CommandStatusChange.
    /// </summary>
    public enum CommandType
    {
        ResumeExtendedTraversal,
        ResumeDebugging,
        ProcessCreateOrUpdate,
        ProcessDelete,
        ProcessCopy,
        ProcessMove,
        ProcessRename,
        FolderCreate,
        FolderDelete,
        FolderCopy,
        FolderMove,
        FolderRename,
        StartService,
        StopService,
    }

    public enum CommandStatus
    {
        /// <summary>
        /// Server raises InProgress before a service command runs, and one of the two completed
        /// values after it.
        /// </summary>
        InProgress,
        Completed,
        /// <summary>
        /// For a service command, Message carries the service's error message.
        /// </summary>
        CompletedWithErrors,
    }

    public interface ICommand
    {
        CommandType Type { get; }
        string User { get; }
        CommandStatus Status { get; }
        string Message { get; }
    }
}
