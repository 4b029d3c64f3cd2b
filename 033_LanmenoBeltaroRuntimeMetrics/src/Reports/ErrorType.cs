/*
 * Holds one kind of recorded error as an exception class and a message, both fixed after
 * construction.
 */
namespace Lanmeno.Beltaro.Runtime.Metrics.Reports
{
	public class ErrorType
	{
		public ErrorType(string exceptionClass, string message)
		{
			ExceptionClass = exceptionClass;
			Message = message;
		}

		public string ExceptionClass { get; private set; }
		public string Message { get; private set; }
	}
}
