using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

namespace Lanmeno.Beltaro.Interfaces.Compilation.LegacySupport
{
    /// <summary>
    /// Provides legacy support extension methods for <see cref="ICompiledSolution"/>s.
    /// </summary>
    internal static class ICompiledSolutionExtensions
    {
        /// <summary>
        /// Executes a process in a compiled solution, providing a default process context.
        /// </summary>
        /// <param name="compiledSolution">The compiled solution containing the process to execute.</param>
        /// <param name="processId">The ID of the process to execute.</param>
        /// <param name="parameters">A dictionary of named parameters to pass in to the process.</param>
        /// <param name="processContextFactory">A factory that creates process contexts for use in the process.</param>
        /// <returns>The outcome of executing the process, which may or may not contain a value.</returns>
        public static ProcessOutcome ExecuteProcessDefault(
            this ICompiledSolution compiledSolution,
            string processId,
            IReadOnlyDictionary<string, object> parameters,
            IProcessContextFactory processContextFactory)
        {
            try
            {
                // Held as dynamic so the Success overload is picked at runtime from the value's
                // actual type.
                dynamic dynamicOutcome = compiledSolution.ExecuteProcess(processId, parameters, processContextFactory.Create(null));
                return ProcessOutcome.Success(dynamicOutcome);
            }
            catch (Exception ex)
            {
                // Ensure at least basic exception handling behaviour prevails from versions prior to 4.8

                // Create an exception type for the caught exception by
                // - removing exception details from the exception messages prepended by Roslyn, e.g.
                //   "System.DivideByZeroException: Attempted to divide by zero." -> "System.DivideByZeroException"
                // - deserializing the JSON string to an instance of the exception type
                var index = ex.Message.IndexOf(": ");
                // With no ": " there is no type prefix to split off, so the original exception is
                // rethrown with its stack trace intact.
                if (index == -1)
                    throw;

                // The text before the first ": " becomes the code; "System.DivideByZeroException:
                // Attempted to divide by zero." gives "System.DivideByZeroException".
                var exceptionCode = ex.Message.Substring(0, index);
                // The lookbehind strips the prefix only where it starts a serialized Message
                // value; Regex.Escape keeps the dots in the code literal.
                var exceptionMessage = Regex.Replace(JsonConvert.SerializeObject(ex), @"(?<=""Message"":\s*"")" + Regex.Escape(exceptionCode) + ": ", string.Empty);
                // Round-trips to the caught exception's own type; a failure here throws out of the
                // catch block.
                var exception = (Exception)JsonConvert.DeserializeObject(exceptionMessage, ex.GetType());

                return ProcessOutcome.Failure(exceptionCode, exception);
            }
        }

    }
}
