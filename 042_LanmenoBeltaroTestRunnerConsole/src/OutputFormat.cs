/*
 * Names two output formats: JSON and plain text.
 */
namespace Lanmeno.Beltaro.TestRunner.Console
{
	public enum OutputFormat
	{
		JSON,
		Text
	}
}
