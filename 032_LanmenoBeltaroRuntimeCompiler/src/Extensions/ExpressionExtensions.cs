using System;
using System.Linq;
using System.Collections.Generic;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;

namespace Lanmeno.Beltaro.Runtime.Compiler.Extensions
{
    /// <summary>
    /// Defines methods for generating compiled code for an expression.
    /// </summary>
    static class ExpressionExtensions
    {
        /// <summary>
        /// Gets a valid C# representation of this expression.
        /// Value types are sent as they are, while reference types (e.g. variable and activity references) are passed as lambdas.
        /// </summary>
        /// <param name="expression">Defines the expression to get the compiled code for.</param>
        /// <param name="variableReferenceLookup">Define the lookup for variable names.</param>
        /// <param name="getScopedData">Defines a method which gets the scoped data for this object.</param>
        /// <returns>A valid C# representation of this expression.</returns>
        public static string GetCompiledExpression(this IExpression expression, IReadOnlyDictionary<string, string> variableReferenceLookup, Func<ScopedData> getScopedData)
        {
            // Every reference is validated before any lookup, so an invalid reference is reported
            // in preference to an unknown one.
            if (expression.References.Any(x => !x.IsValid))
                throw new Exception($"Expression {expression} cannot be compiled as it contains invalid references.");

            var variableReferences = new List<string>();
            foreach (var r in expression.References)
            {
                // Reference order is preserved, so the name list lines up with the expression's
                // references for the inner compile call.
                if (variableReferenceLookup.ContainsKey(r.Id))
                    variableReferences.Add(variableReferenceLookup[r.Id] + (string.IsNullOrWhiteSpace(r.PropertyName) ? string.Empty : CreateValidPropertyNames(r.PropertyName)));
                else
                    throw new Exception($@"Unknown reference ""{r.Name}"".");
            }

            return expression.GetCompiledExpression(variableReferences.ToArray(), getScopedData);
        }

        private static string CreateValidPropertyNames(string propertyNames)
        {
            // Empty segments are dropped, so "a..b" and ".a" become ".a.b" and ".a", and each
            // segment is made a valid identifier on its own.
            return "." + string.Join(".", propertyNames.Split(new [] { '.' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.CreateValidIdentifier()));
        }
    }
}
