/*
 * Kinds of process, statement and section log events passed to ProcessLogEvent.
 */
namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public enum ProcessLogType
    {
        ProcessStart = 0,
        ProcessInputCreated = 1,
        /// <summary>
        /// Numbered 8 though listed third; the explicit numbers, not the order, define each value.
        /// </summary>
        ProcessReturning = 8,
        ProcessEnd = 2,
        ProcessException = 3,
        StatementStart = 4,
        StatementEnd = 5,
        SectionStart = 6,
        SectionEnd = 7
    }
}
