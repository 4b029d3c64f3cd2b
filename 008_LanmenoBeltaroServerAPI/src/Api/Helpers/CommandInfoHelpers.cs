/*
 * Extension methods that read typed values from a command's additional-information dictionary
 * under fixed keys. Server fills the solution-name and service-id keys when it raises
 * CommandStatusChange.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Server.Api.Model;

namespace Lanmeno.Beltaro.Server.Api.Helpers
{
    /// <summary>
    /// Reads the values the server puts in the additional information of a command status change.
    /// </summary>
    public static class CommandInfoHelpers
    {
        internal const string SolutionNameKey = "SolutionName";
        internal const string ServiceIdKey = "ServiceId";
        internal const string SolutionStateKey = "SolutionState";

        /// <summary>
        /// The dictionary is indexed directly and the value cast. A missing key makes the indexer
        /// throw, and a value of another type fails the cast.
        /// </summary>
        public static string GetSolutionName(this IDictionary<string, object> additionalCommandInfo) => (string)additionalCommandInfo[SolutionNameKey];

        public static string GetServiceId(this IDictionary<string, object> additionalCommandInfo) => (string)additionalCommandInfo[ServiceIdKey];

        public static Solution GetSolutionState(this IDictionary<string, object> additionalCommandInfo) => (Solution)additionalCommandInfo[SolutionStateKey];
    }
}
