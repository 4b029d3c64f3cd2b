/*
 * Service log callback taking a log type, an identifier and any number of data objects.
 */
namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public delegate void ServiceLogEvent(ServiceLogType logType, string id, params object[] data);
}
