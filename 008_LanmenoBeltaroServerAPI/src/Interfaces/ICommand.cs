/*
 * Defines the kinds of command, the states a command moves through, and a read-only view of a
 * command: its type, issuing user, current status and message text.
 */
namespace Lanmeno.Beltaro.Server.API.Interfaces
{
    public enum CommandType
    {
        // Solution management.

        AddSolution = 0,
        LoadSolution,
        PingSolution,
        RestartSolution,
        RemoveSolution,
        StartService,
        StopService,
        UpdateSolution,
        RollbackSolution,
        UpdateSolutionSettingValues,
        WaitForCompletion,

        // Utility.

        Delay,
    };

    public enum CommandStatus
    {
        /// <summary>
        /// Zero is the default value, so an unset status reads as Waiting.
        /// </summary>
        Waiting = 0,
        Executing,
        Finished,
        Error,
    };

    public interface ICommand
    {
        CommandType Type { get; }
        string User { get; }
        CommandStatus Status { get; }
        string Message { get; }
    }
}
