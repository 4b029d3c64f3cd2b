/*
 * Builds a validation message from an expression's references, reporting capitalised booleans
 * separately from other references that could not be resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    internal class InvalidReferenceErrorMessageHelper
    {
        public static string GetErrorMessage(IEnumerable<IReference> expressionReferences, bool includeUnresolvedSlicesInMessage = true)
        {
            // Only invalid references count, and their slices are deduplicated and sorted. The
            // queries are deferred, so they run again each time a later step enumerates them.
            var unresolvedSlices = expressionReferences
                .Where(r => !r.IsValid)
                .Select(r => r.UnresolvedSlice)
                .Distinct()
                .OrderBy(s => s);

            var trueFalseSlices = GetTrueFalseSlices(unresolvedSlices);
            // Example: slices True, foo, bar, foo sort to bar, foo, True. True is split off and
            // bar, foo remain, giving the boolean hint, a newline, then "Cannot locate
            // reference(s) [bar, foo]."
            var remainingUnresolvedSlices = unresolvedSlices.Except(trueFalseSlices);

            var trueFalseValidationMessage = GetBoolErrorMessage(trueFalseSlices);
            var remainingValidationMessage = GetRemainingInvalidReferencesErrorMessage(remainingUnresolvedSlices, includeUnresolvedSlicesInMessage);

            return CombineMessages(trueFalseValidationMessage, remainingValidationMessage);
        }

        private static IEnumerable<string> GetTrueFalseSlices(IOrderedEnumerable<string> unresolvedSlices)
        {
            // Matching ignores case, so a slice spelled true or FALSE also lands here.
            return unresolvedSlices.Where(x => string.Equals(bool.TrueString, x, StringComparison.InvariantCultureIgnoreCase) ||
                                               string.Equals(bool.FalseString, x, StringComparison.InvariantCultureIgnoreCase));
        }

        private static string GetBoolErrorMessage(IEnumerable<string> trueFalseSlices)
        {
            if (!trueFalseSlices.Any())
                return string.Empty;

            return "Booleans must be lower case ( true / false )";
        }

        private static string GetRemainingInvalidReferencesErrorMessage(IEnumerable<string> remainingSlices, bool includeUnresolvedSlices)
        {
            if (!remainingSlices.Any())
                return string.Empty;

            // With the flag off, the slice names are hidden behind a generic message.
            return !includeUnresolvedSlices
                ? "Expression contains invalid references."
                : $"Cannot locate reference(s) [{string.Join(", ", remainingSlices)}].";
        }

        private static string CombineMessages(string trueFalseValidationMessage, string remainingValidationMessage)
        {
            // Either message may be empty. A newline is added only when both are present, and no
            // invalid references at all gives an empty string.
            return trueFalseValidationMessage != string.Empty
                ? trueFalseValidationMessage + (remainingValidationMessage == string.Empty ? string.Empty : Environment.NewLine + remainingValidationMessage)
                : remainingValidationMessage;
        }
    }
}
