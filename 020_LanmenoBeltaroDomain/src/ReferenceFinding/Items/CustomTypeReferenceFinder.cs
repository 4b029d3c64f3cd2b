/*
 * Finds where a custom type is used by scanning every descendant of its solution: processes,
 * functions, execution paths and custom type properties. Two tests are combined. ContainsNestedId
 * matches the type itself or a list of it at any depth. ContainsReference also searches the
 * properties of generated types recursively, keeping a visited Id set so cycles end. Process and
 * property checks look only one level deep, while the results of functions and execution paths are
 * searched deeply.
 */
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Items
{
    internal sealed class CustomTypeReferenceFinder : Finder<CustomType>
    {
        public CustomTypeReferenceFinder(CustomType item) : base(item) { }

        protected override void FindReferences(List<ReferenceFindingResult> results)
        {
            foreach (var subItem in Item.GetSolution().GetDescendants())
            {
                switch (subItem)
                {
                    case Process process:
                        FindReferencesInProcess(process, results);
                        break;
                    case Function function:
                        FindReferencesInFunction(function, results);
                        break;
                    case ExecutionPath executionPath:
                        FindReferencesInExecutionPath(executionPath, results);
                        break;
                    case CustomTypeProperty customTypeProperty:
                        FindReferencesInCustomTypeProperty(customTypeProperty, results);
                        break;
                }
            }
        }

        /// <summary>
        /// Each parameter property is checked one level deep and reported as "Parameters.Name". The
        /// Result is reported as a whole when it is the type itself or a list of it; otherwise its
        /// properties are checked.
        /// </summary>
        private void FindReferencesInProcess(Process process, List<ReferenceFindingResult> results)
        {
            void FindReferenceInProperties(ITypeReference typeReference, List<ReferenceFindingResult> results, string propertyNamePrefix)
            {
                var properties = typeReference.GetProperties();
                foreach (var property in properties)
                {
                    if (ContainsNestedId(property.TypeReference))
                        results.Add(new(process, $"{propertyNamePrefix}.{property.Name}", true));
                }
            }

            if (process.Parameters != null)
            {
                FindReferenceInProperties(process.Parameters, results, "Parameters");
            }
            if (process.Result != null)
            {
                if (ContainsNestedId(process.Result))
                    results.Add(new(process, "Result", true));
                else
                    FindReferenceInProperties(process.Result, results, "Result");
            }
        }

        /// <summary>
        /// Each property whose value is a type reference matching the type gives a result keyed by
        /// property.Id. The function's Result is searched deeply only when no property matched,
        /// adding at most one result with a null property name.
        /// </summary>
        private void FindReferencesInFunction(Function function, List<ReferenceFindingResult> results)
        {
            bool hasFoundNestedReference = false;
            foreach (var property in function.Data.Properties)
            {
                if (property.Value is ITypeReference propertyTypeReference && ContainsNestedId(propertyTypeReference))
                {
                    results.Add(new(function, property.Id, true));
                    hasFoundNestedReference = true;
                }
            }
            if (!hasFoundNestedReference && function.Result != null)
            {
                if (ContainsReference(function.Result))
                {
                    results.Add(new(function, null, true));
                }
            }
        }

        /// <summary>
        /// Execution paths are found only through a deep search of their Result.
        /// </summary>
        private void FindReferencesInExecutionPath(ExecutionPath executionPath, List<ReferenceFindingResult> results)
        {
            if (executionPath.Result != null && ContainsReference(executionPath.Result))
            {
                results.Add(new(executionPath, null, true));
            }
        }

        private void FindReferencesInCustomTypeProperty(CustomTypeProperty customTypeProperty, List<ReferenceFindingResult> results)
        {
            if (ContainsNestedId(customTypeProperty.TypeReference))
            {
                // The result is attributed to the owning custom type, named by the property.
                results.Add(new(customTypeProperty.Parent, customTypeProperty.Name, true));
            }
        }

        private bool ContainsReference(ITypeReference typeReference)
        {
            return ContainsReference(typeReference, []);
        }

        /// <summary>
        /// The Id is recorded before recursing, so a type seen earlier in the same search returns
        /// false and cyclic types end.
        /// </summary>
        private bool ContainsReference(ITypeReference typeReference, HashSet<string> processedTypeReferenceIds)
        {
            if (typeReference == null || processedTypeReferenceIds.Contains(typeReference.Id))
                return false;

            processedTypeReferenceIds.Add(typeReference.Id);
            return ContainsNestedId(typeReference) ||
                    (typeReference.IsGenerated &&
                     typeReference.GetProperties().Any(p => ContainsReference(p.TypeReference, processedTypeReferenceIds)));
        }

        private bool ContainsNestedId(ITypeReference typeReference)
        {
            // Example: for a list of lists of the item, both IsList checks pass and the inner
            // content's Id equals Item.Id. Only lists are unwrapped here, not properties.
            return typeReference.Id == Item.Id ||
                   (typeReference.IsList && ContainsNestedId(typeReference.GetEnumerableContentType()));
        }
    }
}
