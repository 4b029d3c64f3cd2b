using System;
using System.Linq;
using Lanmeno.Beltaro.Runtime.SDK;
using Lanmeno.Beltaro.SolutionHost.Interfaces;

namespace Lanmeno.Beltaro.SolutionHost.API.Helpers
{
    /// <summary>
    /// Helper class to convert between arrays of process descriptors and remote processes.
    /// </summary>
    internal static class RemoteProcessHelper
    {
        /// <summary>
        /// Create an array of RemoteProcess instances from an array of ProcessDescriptor instances.
        /// </summary>
        /// <param name="processes">Process descriptors to convert</param>
        /// <returns>Returns an array of equivalent remote processes, sorted alphabetically</returns>
        internal static RemoteProcess[] Create(ProcessDescriptor[] processes)
        {
            return processes.Select(process => new RemoteProcess()
            {
                Id = process.Id,
                ExposeAsWebService = process.ExposeAsWebService, 
                FolderID = process.FolderID, 
                Name = process.Name,
                WebQualifiedPath = process.WebQualifiedPath, 
                InputParameters = RemoteParameterHelper.Create(process.InputParameters), 
                OutputParameters = RemoteParameterHelper.Create(process.OutputParameters)
            }).OrderBy(process => process.Name).ToArray();
        }

        /// <summary>
        /// Find an input parameter given its name.
        /// </summary>
        /// <param name="process">The process to search</param>
        /// <param name="parameterName">Name of the parameter to find (case insensitive)</param>
        /// <param name="throwIfNotFound">Whether or not the method should throw an exception if the parameter is not found</param>
        /// <returns>Returns the matching input parameter, or null if not found</returns>
        internal static RemoteParameter FindInputParameter(this RemoteProcess process, string parameterName, bool throwIfNotFound = true)
        {
            // The match ignores case but not culture. When several parameters match, the first one
            // wins.
            var parameter = process.InputParameters.FirstOrDefault(item => item.Name.Equals(parameterName, StringComparison.InvariantCultureIgnoreCase));

            if (parameter == null && throwIfNotFound)
            {
                // This throws a plain Exception. Pass throwIfNotFound as false to get null back
                // instead.
                throw new Exception(string.Format("Could not locate input parameter [{0}] in process [{1}].", parameterName, process.Name));
            }

            return parameter;
        }
    }
}
