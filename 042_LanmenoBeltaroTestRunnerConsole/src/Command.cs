/*
 * Enumerates the three commands the runner can be given.
 */
namespace Lanmeno.Beltaro.TestRunner.Console
{
	public enum Command
	{
		RunTests,
		RunTestEvents,
		TestList
	}
}
