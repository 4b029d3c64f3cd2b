using System.Linq;
using System.Collections.Generic;
using ScopedDataFunc = System.Func<Lanmeno.Beltaro.Domain.ScopedData>;
using System;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Runtime.Compiler.Helpers
{
    static class ExpressionHelper
    {
        /// <summary>
        /// Generates a valid 'snippet' of C# from an Expression
        /// </summary>
        /// <returns>Valid C# Code</returns>
        public static string GetCompiledExpression(this IExpression expression, Dictionary<string, string> variableReferenceLookup, ScopedDataFunc getScopedData)
        {
            // Checked before any mapping, so no partial reference list is built for a broken
            // expression.
            if (expression.References.Any(x => !x.IsValid))
                throw new Exception($"Expression {expression} cannot be compiled as it contains invalid references.");

            // build up the list of references i.e. "this.userId", then the ToCSharp method with the list of references will
            // sample the PropertyExpressions list, i.e. "PAR({0})" and will replace the {0} with the reference items. 
            List<string> mappedReferenceElements = new List<string>();
            // Order matters: the position of each mapped element matches the {n} placeholder index
            // in the expression.
            foreach (IReference reference in expression.References)
            {
                // <=> The item is in the dictionary, get it's mapped C# representation.
                if (variableReferenceLookup.ContainsKey(reference.Id))
                    mappedReferenceElements.Add(variableReferenceLookup[reference.Id] + (string.IsNullOrWhiteSpace(reference.PropertyName) ? "" : "." + CreateValidPropertyNames(reference.PropertyName)));
                else
                    throw new Exception($"Unknown reference {reference.Name}");
            }

            return expression.GetCompiledExpression(mappedReferenceElements.ToArray(), getScopedData);
        }

        private static string CreateValidPropertyNames(string propertyNames)
        {
            string newPropName = null;
            // Each dot-separated segment is validated on its own so the dots survive as member
            // access.
            foreach (string propName in propertyNames.Split('.'))
            {
                if (newPropName != null)
                    newPropName += ".";
                newPropName += CodeDomHelpers.Instance.CreateValidIdentifier(propName);
            }
            return newPropName;
        }
    }
}
