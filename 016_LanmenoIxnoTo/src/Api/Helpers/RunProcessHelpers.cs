using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanmeno.Beltaro.Interfaces.StandardComponent;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    public static class RunProcessHelpers
    {
        public static bool IsRunProcess(Type candidate)
        {
            // With inherit false, only attributes declared on the type itself count.
            var attributes = candidate.GetCustomAttributes(false).OfType<RunProcessAttribute>();
            return attributes.Any();
        }

        /// <summary>
        /// Searches the specified types for the Run Process function type.
        /// </summary>
        /// <param name="searchSet">Search set.</param>
        /// <returns>The Run Process function type or throws an exception if not found.</returns>
        internal static Type FindType(IEnumerable<Type> searchSet)
        {
            // The first match in search order wins. No match throws instead of returning null.
            return searchSet.FirstOrDefault(IsRunProcess) ?? throw new Exception("RunProcess function was not found.");
        }
    }
}
