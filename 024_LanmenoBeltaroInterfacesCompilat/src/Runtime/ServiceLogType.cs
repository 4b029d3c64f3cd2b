/*
 * Kinds of service and event log entries for ServiceLogEvent; ServiceStarted and ServiceStopped
 * take 8 and 9 rather than their listed positions.
 */
namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public enum ServiceLogType
    {
        ServiceStart = 0,
        ServiceStarted = 8,
        ServiceException = 1,
        ServiceStop = 2,
        ServiceStopped = 9,
        EventStart = 3,
        EventException = 4,
        EventEnd = 5,
        EventFired = 6,
        EventRejected = 7
    }
}
