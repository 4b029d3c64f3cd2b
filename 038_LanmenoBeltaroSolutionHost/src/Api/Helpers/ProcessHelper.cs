/*
 * Maps process descriptors to API Process objects sorted by name, with their input and output
 * parameters built by ParameterHelper. It also looks up an input parameter on a process by name.
 */
using System;
using System.Linq;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.SolutionHost.Api.Model;

namespace Lanmeno.Beltaro.SolutionHost.Api.Helpers
{
    internal static class ProcessHelper
    {
        internal static Process[] Create(ProcessDescriptor[] processes)
        {
            return processes
                .Select(process => new Process
                {
                    Id = process.Id,
                    FolderId = process.FolderId,
                    Name = process.Name,
                    WebQualifiedPath = process.WebQualifiedPath,
                    InputParameters = ParameterHelper.Create(process.InputParameters),
                    OutputParameters = ParameterHelper.Create(process.OutputParameters)
                })
                .OrderBy(process => process.Name)
                .ToArray();
        }

        /// <summary>
        /// Names match case-insensitively with the invariant culture, and the first match wins. For
        /// example, "orderid" finds a parameter named OrderId. If nothing matches, it throws
        /// instead of returning null.
        /// </summary>
        internal static Parameter FindInputParameter(this Process process, string parameterName)
        {
            return process.InputParameters.FirstOrDefault(item => item.Name.Equals(parameterName, StringComparison.InvariantCultureIgnoreCase))
                ?? throw new Exception($"Could not locate input parameter [{parameterName}] in process [{process.Name}].");
        }
    }
}
