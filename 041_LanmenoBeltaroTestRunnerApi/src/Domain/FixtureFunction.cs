/*
 * Runs one fixture set-up step as a hosted process and feeds its output back into a shared
 * key/value dictionary. Run builds the step's parameters from the results gathered so far and runs
 * the process through the base class. On success it merges the parsed JSON result into that same
 * dictionary, so the next step sees it. On failure it records a Failure tagged with the subclass's
 * FailureType and the process log. Completed is raised after either outcome.
 */
using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Events;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using Lanmeno.Beltaro.TestRunner.Api.Extensions;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain
{
    public abstract class FixtureFunction : Function
    {
        internal FixtureFunction(Solution solution, SolutionTestHost solutionTestHost, Process solutionHostFunction) 
            : base(solution, solutionTestHost, solutionHostFunction)
        {
        }

        public event EventHandler<FixtureFunctionCompletedEventArgs> Completed;

        protected abstract FailureType FailureType { get; }

        /// <summary>
        /// The message for services of this step failing to start or stop; the global, fixture
        /// and test steps each name their own.
        /// </summary>
        protected virtual string ServicesFailureMessage => null;

        /// <summary>
        /// Returns true when no failure was recorded. On success combinedSetUpResults is changed in
        /// place, so passing one dictionary through successive calls accumulates the outputs of
        /// every step.
        /// </summary>
        internal bool Run(Dictionary<string, string> combinedSetUpResults, out Failure failure)
        {
            failure = null;

            var setUpParameters = GetParameters(combinedSetUpResults);

            var outcome = base.Run(setUpParameters, out IReadOnlyList<string> log);

            if (outcome.DidSucceed(out var _, out var failureInfo))
            {
                var functionOutput = outcome.GetParsedResult();
                CombineResults(combinedSetUpResults, functionOutput);
            }
            else
            {
                failure = new Failure(QualifiedPath, failureInfo, FailureType, log);
            }

            // Raised on success and on failure alike, before the result is returned.
            Completed?.Invoke(this, new FixtureFunctionCompletedEventArgs(Name));

            return failure == null;
        }

        /// <summary>
        /// Later values win: a key that is already present is overwritten, so {a:1} merged with
        /// {a:2,b:3} gives {a:2,b:3}.
        /// </summary>
        protected static void CombineResults(Dictionary<string, string> combinedResult, IReadOnlyDictionary<string, string> result)
        {
            foreach (var kvp in result)
            {
                if (combinedResult.ContainsKey(kvp.Key))
                {
                    combinedResult[kvp.Key] = kvp.Value;
                }
                else
                {
                    combinedResult.Add(kvp.Key, kvp.Value);
                }
            }
        }
    }
}
