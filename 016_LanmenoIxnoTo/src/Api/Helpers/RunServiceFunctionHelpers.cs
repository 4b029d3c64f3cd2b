using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.StandardComponent;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    internal static class RunServiceFunctionHelpers
    {
        /// <summary>
        /// Searches the specified types for the Run Service Function type.
        /// </summary>
        /// <param name="searchSet">Search set.</param>
        /// <returns>The Run Service Function type or throws an exception if not found.</returns>
        public static Type FindType(IEnumerable<Type> searchSet)
        {
            // The first attributed type in enumeration order wins. No match throws instead of
            // returning null.
            return searchSet.FirstOrDefault(IsRunServiceFunction) ?? throw new Exception("RunServiceFunction function was not found.");

            bool IsRunServiceFunction(Type candidate)
            {
                // With inherit false, attributes on base types are not considered.
                var attributes = candidate.GetCustomAttributes(false).OfType<RunServiceFunctionAttribute>();
                return attributes.Any();
            }
        }
    }
}
