using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;
using Lanmeno.Beltaro.Runtime.Compiler.Extensions;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Resolves functions declarations.
    /// </summary>
    internal class FunctionResolver
    {
        /// <summary>
        /// Hash keys are compared within one component type only, so two identical declarations of
        /// different component types are still emitted separately.
        /// </summary>
        public const string GenericMethodName = "Execute";

        /// <summary>
        /// Cache of function implementations.
        /// Indexed first by BELTARO component type then by implementation hash.
        /// This is so that identical functions used in the project only get compiled once.
        /// </summary>
        /// <remarks>
        /// The method name and declaration are cached as part of the value. 
        /// The method name could be computed but it's easier to cache this as well.
        /// </remarks>
        private readonly Dictionary<Type, Dictionary<string, (string, string)>> functionCache = new Dictionary<Type, Dictionary<string, (string, string)>>();

        /// <summary>
        /// Instantiates a new <see cref="FunctionResolver"/> object.
        /// </summary>
        public FunctionResolver()
        {
            // A fresh GUID per resolver keeps the class name distinct across resolvers compiled
            // together.
            ClassName = string.Format("Functions_{0:N}", Guid.NewGuid()).CreateValidIdentifier();
        }

        /// <summary>
        /// The name of the generated .Net class containing the methods.
        /// </summary>
        public string ClassName { get; }

        /// <summary>
        /// The file name to use for the generated C# file.
        /// </summary>
        public string CodeFileName => $"Functions_{Guid.NewGuid():N}.cs";

        /// <summary>
        /// Gets the unique method implementations in the function cache.
        /// </summary>
        public IEnumerable<string> UniqueMethodDeclarations => functionCache.Values.SelectMany(t => t.Values).Select(m => m.Item2);

        /// <summary>
        /// Gets a unique method name for the function, updating the function cache if necessary.
        /// </summary>
        /// <param name="function">The function for which to get the name.</param>
        /// <param name="methodDeclaration">Function's method implementation.</param>
        /// <returns>A unique method generic name.</returns>
        public string GetUniqueMethodName(Function function, string methodDeclaration)
        {
            // Identical declarations of the same component type share one emitted method, so the
            // earlier name is returned and nothing new is added.
            if (TryFindExistingValue(function, methodDeclaration, out var existingValue))
            {
                return existingValue.Item1;
            }
            else
            {
                // Get unique method name.
                var newMethodName = GetUniqueMethodName(function);
                // The rename happens before caching, but the hash below is taken from the original
                // declaration so later identical inputs still match.
                var newMethodDeclaration = RewriteMethod(methodDeclaration, newMethodName);
                // Returned names are qualified with the generated class so call sites can use them
                // directly.
                var fullMethodName = ClassName + "." + newMethodName;

                // Cache it.
                AddNewValue(function, ComputeHash(methodDeclaration), fullMethodName, newMethodDeclaration);

                return fullMethodName;
            }
        }

        /// <summary>
        /// Gets the unique method name for a function.
        /// </summary>
        /// <param name="function">The function for which to get the name.</param>
        /// <returns>A unique method name for the function.</returns>
        private string GetUniqueMethodName(Function function)
        {
            // The suffix is the count of implementations already cached for the type: the first is
            // unsuffixed, the second gets 1, the third 2, and so on. Because entries are never
            // removed, names stay unique.
            int uniqueness = 0;
            Type functionTypeKey = GetFunctionTypeKey(function);

            if (functionCache.ContainsKey(functionTypeKey))
            {
                uniqueness = functionCache[functionTypeKey].Count;
            }

            // For example, a component type A.B.C yields A_B_C, then A_B_C1, A_B_C2.
            return (functionTypeKey.FullName.Replace(".", "_") + (uniqueness == 0 ? string.Empty : uniqueness.ToString())).CreateValidIdentifier();
        }

        /// <summary>
        /// Rewrites a function implementation method to use a different method name.
        /// </summary>
        /// <param name="methodDeclaration">The method declaration to re-write.</param>
        /// <param name="newMethodName">The new name to use for the method.</param>
        /// <returns>The rewritten method declaration.</returns>
        private string RewriteMethod(string methodDeclaration, string newMethodName)
        {
            // Only the first member of the parsed text is used and it must be a method; anything
            // else throws below.
            var method = CSharpSyntaxTree.ParseText(methodDeclaration).GetCompilationUnitRoot().Members[0] as MethodDeclarationSyntax;

            if (method == null)
            {
                throw new Exception("Cannot parse code to method declaration.");
            }

            var oldIdentifierToken = method.Identifier;
            // Trivia is copied so spacing and comments around the name survive the rename.
            var newIdentifierToken = SyntaxFactory.Identifier(newMethodName)
                .WithTriviaFrom(oldIdentifierToken);
            var newMethod = method.WithIdentifier(newIdentifierToken);

            // ToFullString keeps leading and trailing trivia, so the emitted text keeps its
            // original layout.
            return newMethod.ToFullString();
        }

        /// <summary>
        /// Tries to find an existing entry in the function cache for the specified method.
        /// </summary>
        /// <param name="function">The function for which to try to find an entry in the cache.</param>
        /// <param name="methodDeclaration">The method to search for.</param>
        /// <param name="existingValue">Gets set to the method in the cache if found.</param>
        /// <returns>True if the method is found, otherwise false.</returns>
        private bool TryFindExistingValue(Function function, string methodDeclaration, out (string, string) existingValue)
        {
            // The hash is taken over the exact text, so any whitespace difference produces a
            // separate cache entry.
            string methodHash = ComputeHash(methodDeclaration);
            Type functionTypeKey = GetFunctionTypeKey(function);

            if (functionCache.TryGetValue(functionTypeKey, out var cachedGenericMethods)
                && cachedGenericMethods.TryGetValue(methodHash, out var cachedMethodDeclaration))
            {
                existingValue = cachedMethodDeclaration;
                return true;
            }

            existingValue = default;
            return false;
        }

        /// <summary>
        /// Adds a new value to the function cache.
        /// </summary>
        /// <param name="function">The function for which to cache the implementation.</param>
        /// <param name="methodHash">Hash of the method implementation.</param>
        /// <param name="fullMethodName">The unique method name.</param>
        /// <param name="methodDeclaration">The method implementation.</param>
        private void AddNewValue(Function function, string methodHash, string fullMethodName, string methodDeclaration)
        {
            var functionTypeKey = GetFunctionTypeKey(function);

            if (!functionCache.ContainsKey(functionTypeKey))
            {
                functionCache.Add(functionTypeKey, new Dictionary<string, (string, string)>());
            }

            // The indexer assignment overwrites an entry with the same hash instead of throwing on
            // a duplicate.
            functionCache[functionTypeKey][methodHash] = (fullMethodName, methodDeclaration);
        }

        /// <summary>
        /// Computes a SHA-256 hash for a method declaration.
        /// </summary>
        /// <param name="methodDeclaration">The method declaration for which to generate the hash.</param>
        private static string ComputeHash(string methodDeclaration)
        {
            var methodHashStringBuilder = new StringBuilder();

            using (var sha256 = SHA256.Create())
            {
                var methodHash = sha256.ComputeHash(Encoding.UTF8.GetBytes(methodDeclaration));

                // Each byte becomes two lowercase hex digits, giving a 64-character key for
                // SHA-256.
                foreach (var character in methodHash)
                {
                    methodHashStringBuilder.Append(character.ToString("x2"));
                }
            }

            return methodHashStringBuilder.ToString();
        }

        /// <summary>
        /// Gets the type key for caching a function implementation.
        /// </summary>
        /// <param name="function">The function for which to cache the implemenation.</param>
        /// <returns>The function type key.</returns>
        private static Type GetFunctionTypeKey(Function function)
        {
            // The component type is the outer cache key and the base of the generated method
            // names.
            return function.DomainItem.GetComponentType();
        }
    }
}
