/*
 * Result codes are bit flags that can combine; Success means no flag is set.
 */
using System;
namespace Lanmeno.Beltaro.TestRunner.Console
{
	[Flags]
	public enum Result
	{
		Success = 0,
		TestFailures = 1,
		NoTestsFound = 2,
		Error = 4
	}
}
