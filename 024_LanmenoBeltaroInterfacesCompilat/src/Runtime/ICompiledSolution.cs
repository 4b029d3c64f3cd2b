/*
 * Runs a compiled solution. Processes execute by identifier with read-only named parameters and a
 * factory for their contexts, returning an outcome. Services are started, stopped and queried by
 * identifier. It also exposes process signatures, typed resources by key and replacement of the
 * settings.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.Runtime;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public interface ICompiledSolution
    {
        ProcessOutcome ExecuteProcess(string processId, IReadOnlyDictionary<string, object> parameters, IProcessContextFactory processContextFactory);

        void StartService(string serviceId);

        void StopService(string serviceId);

        bool IsServiceRunning(string serviceId);

        IProcessInfo GetProcessInfo(string processId);

        T GetResource<T>(string key);

        void UpdateSettings(ISettings newSettings);
    }
}
