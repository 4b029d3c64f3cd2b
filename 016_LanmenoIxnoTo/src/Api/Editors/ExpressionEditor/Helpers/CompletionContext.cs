using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.CodeCompletion;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.IxnoTo.Api.Editors.ExpressionEditor.Helpers
{
	/// <summary>
	/// Functionality related to the code completion context at a position in an expression.
	/// </summary>
	public class CompletionContext
	{
		/// <summary>
		/// Only word characters, '?', '.' and '$' count as part of a reference, so "a?.b" and
		/// "$Sys.x" are read as one identifier while spaces, operators and brackets end it.
		/// </summary>
		private static readonly Regex ReferenceCharacterRegex = new Regex(@"[\w\?\.\$]", RegexOptions.Compiled);

		private readonly ScopedData scopedData;

		/// <summary>
		/// Initialises a CompletionContext.
		/// </summary>
		public CompletionContext(ScopedData scopedData)
		{
			this.scopedData = scopedData;
		}

		/// <summary>
		/// Try to get the identifier immediately preceding/ending at a specific index in some text.
		/// </summary>
		/// <param name="endIndex">The end index to try and get an identifier at.</param>
		/// <param name="expressionText">The expression text containing the identifier.</param>
		/// <param name="identifier">The identifier at the end index.</param>
		/// <param name="terminatingDelimiter">The delimiter terminating the identifier (e.g. '.' or '?.')</param>
		public bool TryGetIdentifierEndingAt(int endIndex, string expressionText, out string identifier, out string terminatingDelimiter)
		{
			// The function-less walk runs first, so the bracket-aware walk is only used when
			// nothing reference-like ends at the index, for example when the caret directly
			// follows ')' or ").".
			return
				TryGetFunctionlessIdentifierEndingAt(endIndex, expressionText, out identifier, out terminatingDelimiter) ||
				TryGetFunctionBearingIdentifierEndingAt(endIndex, expressionText, out identifier, out terminatingDelimiter);
		}

		/// <summary>
		/// Populates the current collection of completion data using a specified identifier and terminating delimiter, based on the current scoped data.
		/// </summary>
		/// <param name="completionIdentifier">The identifier to retrieve completion data for.</param>
		/// <param name="terminatingDelimiter">The delimiter terminating the identifier (e.g. '.' or '?.')</param>
		/// <param name="data">The collection of completion data to populate.</param>
		/// <returns>True if the data collection is not empty, otherwise false.</returns>
		public bool PopulateCompletionData(string completionIdentifier, string terminatingDelimiter, IList<ICompletionData> data)
		{
			// A ')' can only come from the bracket-aware walk, which keeps closing brackets, so
			// its presence selects the function-chain path.
			if (completionIdentifier.Contains(')'))
			{
				return PopulateFunctionCompletionDataForFunctionBearingIdentifier(completionIdentifier, data);
			}
			return PopulateCompletionDataForFunctionlessIdentifier(completionIdentifier, terminatingDelimiter, data);
		}

		/// <summary>
		/// Gets the function-less identifier contained in the given text by walking back from the end index
		/// over reference characters.  The intention is to get the portion of the text from
		/// which completion data is to be retrieved.
		/// <seealso cref="ReferenceCharacterRegex"/>
		/// </summary>
		/// <returns>true if an identifier was found, otherwise false.</returns>
		private bool TryGetFunctionlessIdentifierEndingAt(int endIndex, string expressionText, out string identifier, out string terminatingDelimiter)
		{
			// Walk backwards until we don't find a match for the reference characters.
			var identifierStartIndex = endIndex;
			// Stops at index 0 so expressionText[identifierStartIndex - 1] never reads before the
			// start of the text.
			for (; identifierStartIndex > 0; identifierStartIndex--)
			{
				var testChar = expressionText[identifierStartIndex - 1].ToString();
				if (!ReferenceCharacterRegex.IsMatch(testChar))
				{
					break;
				}
			}

			// If the identifier ends with a terminating property operator such as '.' or '?.', it is removed from the identifier.
			var functionlessIdentifier = expressionText.Substring(identifierStartIndex, endIndex - identifierStartIndex);
			if (functionlessIdentifier.TryGetPropertyOperatorAtEndOfText(out terminatingDelimiter))
			{
				// Strips only the trailing operator, e.g. "input1?." becomes "input1" with
				// terminatingDelimiter "?.".
				functionlessIdentifier = functionlessIdentifier[0..^terminatingDelimiter.Length];
			}

			identifier = functionlessIdentifier.NormalizeItemReferenceExpression();
			return identifier.Length != 0;
		}

		/// <summary>
		/// Tries to get an identifier with embedded function calls ending at the given index,
		/// and with terminating property access operator if it was used.
		/// Function arguments and string literals are not part of the identifier.
		/// </summary>
		private bool TryGetFunctionBearingIdentifierEndingAt(int endIndex, string expressionText, out string identifier, out string terminatingDelimiter)
		{
			var identifier2 = new StringBuilder();
			int bracketLevel = 0;
			var stringLiteralActive = false;

			// Walk backwards until a non-reference character is found outside of brackets.
			// Characters are only collected at bracket level 0.
			// Stop if an unmatched opening bracket is found or a string literal is entered at bracket level 0.
			for (int i = endIndex - 1; i >= 0; i--)
			{
				var currentChar = expressionText[i];
				if (!stringLiteralActive && currentChar == ')')
				{
					bracketLevel++;
					// A closing bracket is kept even though the level rises, so "a.Trim(x)" is
					// collected as "a.Trim()" with the argument dropped.
					identifier2.Insert(0, currentChar);
				}
				else if (!stringLiteralActive && currentChar == '(')
				{
					bracketLevel--;
				}
				else if (currentChar == '"')
				{
					// A quote at the first index cannot be escaped; otherwise count the preceding backslashes
					// to detect whether the quote is escaped.
					if (i > 0)
					{
						var escapeCount = 0;
						// Steps back over the run of backslashes before the quote, e.g. "\\\""
						// holds two backslashes before the quote, so the quote is not escaped.
						while (--i >= 0 && expressionText[i] == '\\')
						{
							escapeCount++;
						}
						// Restores i to the quote's position so the backslashes already counted
						// are still visited by the outer loop.
						i++;

						// An odd number of backslashes means the quote is escaped, an even number means it is not.
						if (escapeCount % 2 == 0)
						{
							stringLiteralActive = !stringLiteralActive;
						}
					}
				}
				else if (bracketLevel == 0 && !ReferenceCharacterRegex.IsMatch(currentChar.ToString()))
				{
					break;
				}

				// A negative level means an unmatched '(' was crossed, so the caret is inside an
				// argument list and nothing to its left belongs to the identifier.
				if (bracketLevel < 0 || (bracketLevel == 0 && stringLiteralActive))
				{
					break;
				}

				// Build the identifier backwards as we go and there is no need to record string literal's
				if (!stringLiteralActive && bracketLevel == 0)
				{
					identifier2.Insert(0, currentChar);
				}
			}
			var compFunctionIdentifier = identifier2.ToString();


			// If the identifier ends with a terminating property operator such as '.' or '?.', it is removed from the identifier.
			if (compFunctionIdentifier.TryGetPropertyOperatorAtEndOfText(out terminatingDelimiter))
			{
				// The text is built back to front, so the delimiter sits at the end of the builder
				// and is cut from there.
				identifier2.Remove(identifier2.Length - terminatingDelimiter.Length, terminatingDelimiter.Length);
			}

			identifier = identifier2.ToString().NormalizeItemReferenceExpression();
			return identifier.Length != 0;
		}

		/// <summary>
		/// Gets the list of completion data for a function-less identifier.
		/// </summary>
		private bool PopulateCompletionDataForFunctionlessIdentifier(string completionIdentifier, string terminatingDelimiter, IList<ICompletionData> data)
		{
			if (string.IsNullOrWhiteSpace(completionIdentifier))
			{
				return false;
			}

			// Always show the system variable data if the text starts with "$".
			AddSystemVariableCompletionData(completionIdentifier, data);

			// A null delimiter means the caret is still inside a name, so names are offered
			// instead of members.
			if (terminatingDelimiter == null)
			{
				// For starts with completion, we can show the list of references in scope that start with what
				// we've typed so far.
				PopulateStartsWithCompletionData(completionIdentifier, data);
			}
			else
			{
				// If we're at the end of an identifier, we can show a list of properties of the type of that identifier.
				var isResolvingNullable = terminatingDelimiter == "?.";
				var reference = scopedData.References.FirstOrDefault(x => x.FullName.Equals(completionIdentifier, StringComparison.InvariantCultureIgnoreCase));
				if (reference != null)
				{
					AddCompletionDataForType(reference.Type, data, isResolvingNullable);
				}
				else
				{
					// The reference may have multiple layers e.g. numberOne.additionalValues as opposed to
					// just numberOne so the complete type must be extracted before enumeration.
					var typeReference = ExtractTypeReference(completionIdentifier);
					if (typeReference != null)
					{
						AddCompletionDataForType(typeReference, data, isResolvingNullable);
					}
					else
					{
						// When no type resolves, names that continue the path past the dot are
						// offered, e.g. "input" gives "input.x" style references.
						PopulateStartsWithCompletionData(completionIdentifier + ".", data);
					}
				}
			}

			return data.Any();
		}

		/// <summary>
		/// Gets the list of completion data for a function-bearing identifier.
		/// </summary>
		private bool PopulateFunctionCompletionDataForFunctionBearingIdentifier(string completionIdentifier, IList<ICompletionData> completionData)
		{
			// Find the type of the part of the identifier preceding the first function call.
			var lastFunctionPosition = completionIdentifier.IndexOf(')');
			// Searches back from the first ')' for the dot before the first call, e.g.
			// "a.b.Trim().Length()" splits into "a.b" and "Trim().Length()".
			var lastPropertyAccessOperatorPositionBeforeLastFunctionPosition = completionIdentifier.LastIndexOf('.', lastFunctionPosition);
			if (lastPropertyAccessOperatorPositionBeforeLastFunctionPosition == -1)
			{
				return false;
			}

			var identifierWithoutFunctionPart = completionIdentifier.Substring(0, lastPropertyAccessOperatorPositionBeforeLastFunctionPosition);
			var typeReference = ExtractTypeReference(identifierWithoutFunctionPart);
			if (typeReference == null)
			{
				return false;
			}

			// Uncompiled types are never treated as nullable here, so the nullable variants of the
			// functions are only offered for compiled nullable types.
			var isResolvingNullable = typeReference.IsCompiled && typeReference.GetUnderlyingType().IsNullableType();

			// Get the core system functions related to the object type we're dealing with.
			var systemFunctions = SystemFunctionHelpers.GetSystemFunctionsForTypeReference(typeReference, isResolvingNullable);

			// Walk forward through the function names.
			// For each function, retrieve the functions available on its output type.
			var functionNamesForCompletionData = completionIdentifier.Substring(lastPropertyAccessOperatorPositionBeforeLastFunctionPosition + 1).Split('.');
			foreach (var functionNameFromIdentifier in functionNamesForCompletionData)
			{
				// Any step with no functions ends the chain, so an unknown output type at any
				// point yields no data.
				if (!systemFunctions.Any())
				{
					return false;
				}

				var funcName = functionNameFromIdentifier;
				if (functionNameFromIdentifier.EndsWith("()"))
				{
					funcName = functionNameFromIdentifier.Remove(functionNameFromIdentifier.Length - 2);
				}

				var systemFunctionForCompletionData = systemFunctions.FirstOrDefault(x => x.Name == funcName);
				if (systemFunctionForCompletionData == null || systemFunctionForCompletionData.OutputType == null)
				{
					return false;
				}

				// Get the system functions to apply to the next piece after the top level type, and so forth.
				systemFunctions = SystemFunctionHelpers.GetSystemFunctionsForType(systemFunctionForCompletionData.OutputType.IsKnownType ? systemFunctionForCompletionData.OutputType.Type : null);
			}

			// If we have functions to show as a result, use them to populate the list.
			if (systemFunctions.Any())
			{
				foreach (var systemFunction in systemFunctions.OrderBy(x => x.Name))
				{
					completionData.Add(new ExpressionCompletionData(systemFunction.TemplateExpression.TrimStart('.')));
				}
			}

			return completionData.Any();
		}

		/// <summary>
		/// Computes the completion data required for a completion identifier that involves system 
		/// variables and functions.
		/// <para/>
		/// If system variables start with the identifier, their names are proposed; otherwise the functions
		/// of the system variable matching the identifier are proposed.
		/// </summary>
		private void AddSystemVariableCompletionData(string completionIdentifier, IList<ICompletionData> data)
		{
			// A '$' prefix marks system variables; other identifiers add nothing here.
			if (completionIdentifier.StartsWith("$", StringComparison.InvariantCultureIgnoreCase))
			{
				// The exact match is left out so a complete name leads on to its functions, not to
				// itself.
				var startingWithText = scopedData.SysVariables.Where(x => x.QualifiedName.StartsWith(completionIdentifier, StringComparison.InvariantCultureIgnoreCase) &&
					!x.QualifiedName.Equals(completionIdentifier, StringComparison.InvariantCultureIgnoreCase));
				if (startingWithText.Any())
				{
					// If there is some more text to complete, we propose that text.
					foreach (var sysVariableName in startingWithText.Select(x => x.QualifiedName))
					{
						data.Add(new ExpressionCompletionData(sysVariableName));
					}
				}
				else
				{
					// Otherwise, we complete around all the functions that follow from this system variable.
					var sysVariableThatMatchesIdentifier = scopedData.SysVariables.FirstOrDefault(x => x.QualifiedName.Equals(completionIdentifier, StringComparison.InvariantCultureIgnoreCase));
					if (sysVariableThatMatchesIdentifier != null)
					{
						foreach (var systemFunction in SystemFunctionHelpers.GetSystemFunctionsForType(sysVariableThatMatchesIdentifier.ReturnType))
						{
							data.Add(new ExpressionCompletionData(systemFunction.TemplateExpression.TrimStart('.')));
						}
					}
				}
			}
		}

		/// <summary>
		/// Computes the completion data to be added given a type and whether or not data is being retrieved
		/// for a nullable type. This data is either a list of functions or properties depending on the type.
		/// </summary>
		private void AddCompletionDataForType(ITypeReference typeReference, IList<ICompletionData> data, bool isResolvingNullable)
		{
			// Simple compiled types and lists offer functions, while complex compiled and
			// uncompiled types offer their properties.
			if (((typeReference.IsCompiled && !typeReference.IsComplexCompiledType()) || typeReference.IsList))
			{
				foreach (var systemFunction in SystemFunctionHelpers.GetSystemFunctionsForTypeReference(typeReference, isResolvingNullable))
				{
					data.Add(new ExpressionCompletionData(systemFunction.TemplateExpression.TrimStart('.')));
				}
			}
			else
			{
				foreach (var property in typeReference.GetProperties().OrderBy(p => p.Name).ToList())
				{
					data.Add(new ExpressionCompletionData(property.Name));
				}
			}
		}

		private ITypeReference ExtractTypeReference(string completionIdentifier)
		{
			// An exact match is found when the reference is a simple variable
			IReference reference = null;
			if (scopedData.References.Any(x => x.FullName.Equals(completionIdentifier, StringComparison.InvariantCultureIgnoreCase)))
			{
				reference = scopedData.References.FirstOrDefault(x => x.FullName.Equals(completionIdentifier, StringComparison.InvariantCultureIgnoreCase));
			}

			// If reference is a property of another type e.g. numberOne.additionalValues it may not be found,
			// we must compose a stack of the properties and walk it up until we reach a point where we can reference a reference or until the reference is not found.
			var identifier = completionIdentifier;
			var propertiesStack = new Stack<string>();
			// Trims one trailing segment per pass until a prefix matches a reference in scope,
			// e.g. "a.b.c" pushes "c" and then "b" if only "a" is in scope.
			while (reference == null && identifier.Contains("."))
			{
				var lastPropertyIndex = identifier.LastIndexOf(".");
				// we've reached the last property.
				if (lastPropertyIndex + 1 == identifier.Length)
				{
					break;
				}
				propertiesStack.Push(identifier.Substring(lastPropertyIndex + 1));
				identifier = identifier.Remove(lastPropertyIndex);
				if (scopedData.References.Any(x => x.FullName.Equals(identifier, StringComparison.InvariantCultureIgnoreCase)))
				{
					reference = scopedData.References.FirstOrDefault(x => x.FullName.Equals(identifier, StringComparison.InvariantCultureIgnoreCase));
				}
			}

			if (reference == null)
			{
				return null;
			}

			if (!propertiesStack.Any())
			{
				return reference.Type;
			}

			// Walk the stack of property names until we pop the last one (which should be the object we're looking for)
			var typeReference = reference.Type;
			while (typeReference != null && propertiesStack.Count > 0)
			{
				var typeReferenceProperties = typeReference.GetProperties();
				var variableName = propertiesStack.Pop();
				// A missing property makes the type null and ends the walk, so
				// ExtractTypeReference returns null.
				typeReference = typeReferenceProperties.FirstOrDefault(p => p.Name.Equals(variableName, StringComparison.InvariantCultureIgnoreCase))?.TypeReference;
			}

			return typeReference;
		}

		/// <summary>
		/// Computes the completion data to be added given that the input (or part of it) can form the start of an identifier.
		/// </summary>
		/// <example>
		/// e.g. getting "inpu" would return a list of completion data with "input1" and "input2".
		/// </example>
		private void PopulateStartsWithCompletionData(string completionIdentifier, IList<ICompletionData> data)
		{
			foreach (var item in scopedData.References
				.Where(x => x.FullName.StartsWith(completionIdentifier, StringComparison.InvariantCultureIgnoreCase))
				.Select(x => new ExpressionCompletionData(x.FullName)))
			{
				data.Add(item);
			}
		}
	}
}
