/*
 * Runtime helper called by the generated do-while code. It returns a lazy sequence of Loop
 * results, one per iteration of the loop body.
 */
using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Common.SDK.System.Properties;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class DoWhileX
    {
        /// <summary>
        /// One shared NextResult is yielded for every iteration, since it is built with a null
        /// value and carries no per-iteration data.
        /// </summary>
        private static readonly NextResult result = new NextResult("Loop", null);
        /// <summary>
        /// In After mode one result is yielded before the condition is read, so the body runs at
        /// least once. In Before mode a false condition yields nothing. For example, After with a
        /// condition false from the start gives exactly one result, and no True log line.
        /// </summary>
        public static IEnumerable<NextResult> EvaluateCondition(Reference<bool> condition, DoWhileShared.DoWhileConditionType conditionType, Action<string> logger)
        {

            if (conditionType == DoWhileShared.DoWhileConditionType.After)
                yield return DoWhileX.result;

            while (condition.Value)
            {
                logger(string.Format("Condition evaluated to True {0} iteration", conditionType));
                yield return DoWhileX.result;
            }
            logger(string.Format("Condition evaluated to False {0} iteration", conditionType));
        }
    }
}
