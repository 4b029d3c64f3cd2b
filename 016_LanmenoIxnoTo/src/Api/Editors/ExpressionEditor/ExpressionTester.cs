using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Expressions;

namespace Lanmeno.IxnoTo.Api.Editors.ExpressionEditor
{
	/// <summary>
	/// Wraps an evaluator for one expression text. The editor replaces the instance whenever the
	/// expression changes.
	/// </summary>
	public sealed class ExpressionTester : IDisposable
	{
		private readonly ExpressionEvaluator evaluator;

		/// <summary>
		/// Creates a new instance of an ExpressionTester
		/// </summary>
		/// <param name="expression">The expression to test.</param>
		/// <param name="scopedData">The data in scope of this expression.</param>
		public ExpressionTester(string expression, ScopedData scopedData)
		{
			evaluator = new ExpressionEvaluator(expression, scopedData);
		}

		/// <summary>
		/// Cleans up references to allow garbage collection
		/// </summary>
		public void Dispose()
		{
			evaluator.Dispose();
		}

		/// <summary>
		/// Get back if the expression can be evaluated
		/// </summary>
		public bool CanEvaluate(out bool syntaxValid, out bool referencesValid) => evaluator.CanEvaluate(out syntaxValid, out referencesValid);

		/// <summary>
		/// Evaluates the given expression and returns back the result.
		/// If an error is encountered while running the expression, the error message
		/// is returned instead.
		/// </summary>
		public async Task<string> EvaluateAsync(IDictionary<string, object> referenceValues)
		{
			// Failures are returned as text and never thrown. A TargetInvocationException is
			// unwrapped so the expression's own error message is shown.
			try
			{
				using (var result = await evaluator.EvaluateAsync(referenceValues))
				{
					if (result.Result == null)
					{
						// The "<NULL>" marker tells a null result apart from an empty string.
						return "<NULL>";
					}

					if (ConversionHelpers.IsComplexTypeValue(result.Result))
					{
						return ConversionHelpers.ConvertComplexTypeValueToString(result.Result, indented: true);
					}

					return (string)typeof(string).ConvertValue("Result", result.Result);
				}
			}
			catch (Exception ex)
			{
				return "An error has occurred:" + Environment.NewLine + (ex is System.Reflection.TargetInvocationException ? ex.InnerException.Message : ex.Message);
			}
		}

		/// <summary>
		/// The unique references used in the expression being tested.
		/// </summary>
		public IEnumerable<IReference> GetUniqueReferences()
		{
			// Materialized once so callers can enumerate the result repeatedly.
			return evaluator.GetUniqueReferences().ToList();
		}
	}
}
