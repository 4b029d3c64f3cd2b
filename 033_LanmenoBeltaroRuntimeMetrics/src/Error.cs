/*
 * Row shape of the Error table, built from an exception's inner exception with a fresh GUID id.
 * The empty constructor serves database.Query<Error> when rows are read back.
 */
using System;
using Lanmeno.Beltaro.Common.Sdk.Helpers;

namespace Lanmeno.Beltaro.Runtime.Metrics
{
	public class Error
	{
		public Error() { }
		public Error(Exception exc)
		{
			ErrorId = Guid.NewGuid().ToString();
			var innerException = ExceptionHelpers.GetInnerOrDefault(exc);
			ExceptionClass = innerException.GetType().Name;
			Message = innerException.Message;
			StackTrace = innerException.StackTrace;
		}

		public string ErrorId { get; set; }
		public string ExceptionClass { get; set; }
		public string Message { get; set; }
		public string StackTrace { get; set; }
	}
}
