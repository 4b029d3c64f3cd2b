/*
 * Identifies an error by exception class and message; detail reports filter executions on both
 * values.
 */
namespace Lanmeno.Beltaro.Server.API.Metrics.Reports {
	public class ErrorType {

		public ErrorType(string exceptionClass, string message) {
			ExceptionClass = exceptionClass;
			Message = message;
		}

		public string ExceptionClass { get; private set; }

		public string Message { get; private set; }

	}
}
