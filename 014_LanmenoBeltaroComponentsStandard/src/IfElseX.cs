/*
 * Maps named boolean conditions to execution paths, yielding a NextResult named after each true
 * condition and, only when none is true and showElse is set, one named Else.
 */
using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Components;
using Lanmeno.Beltaro.Common.SDK.System.Properties;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Utilities;

namespace Lanmeno.Beltaro.Components.Standard
{
	public class IfElseX
	{
		public static IEnumerable<NextResult> EvaluateConditions(IDictionary<string, Reference<bool>> conditions, bool stopWhenTrue, bool showElse, Action<string> logger)
		{
			var isAnyConditionTrue = false;
			foreach (var condition in conditions)
			{
				if (condition.Value.Value)
				{
					logger($"Execution path: {condition.Key}");
					yield return new NextResult(condition.Key, new object());

					isAnyConditionTrue = true;
					// Breaking here makes the first true condition, in dictionary order, the only
					// path taken.
					if (stopWhenTrue)
					{
						break;
					}
				}
			}

			if (!isAnyConditionTrue && showElse) 
			{
				logger("Else execution path");
				yield return new NextResult("Else", new object());
			}
		}
	}
}
