using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler
{
    /// <summary>
    /// This is the .NET client specific contract which is passed to the instance of
    /// <see cref="ICompiler"/> provided by Beltaro Core. The instance of <see cref="ICompiler"/>
    /// performs operations (such as compilation) on a .NET solution. Instances of
    /// <see cref="ICompilerClient"/> interface are task specific either for building
    /// (see <see cref="CompilerParams.BuildTask"/>) or processing
    /// (see <see cref="CompilerParams.ProcessTask"/>) the solution.
    /// <para>
    /// Instances of <see cref="ICompilerClient"/> interface serve specifically to query
    /// <see cref="ICompiler"/> about the instance of <see cref="Solution"/>.
    /// Since <see cref="ICompiler"/> does no longer know details about how the
    /// solution, processes, services, etc. are defined or persisted.
    /// </para>
    /// </summary>
    public interface ICompilerClient
    {
        /// <summary>
        /// Gets a unique identifier of a resource that contains the type definitions of settings for the solution.
        /// </summary>
        string SettingsResourceId { get; }

        /// <summary>
        /// Gets the unique identifier of a resource which provides implementations of the native .NET targets for object type properties.
        /// This resource may be a built-in system that is independent of any Beltaro application.
        /// </summary>
        string SystemResourceId { get; }

        /// <summary>
        /// Gets the instance of <see cref="Solution"/>
        /// </summary>
        /// <returns>Returns the instance of <see cref="Solution"/> to the compiler of Beltaro Core.</returns>
        Solution GetSolution();

        /// <summary>
        /// Checks whether values of a property can be read explicitly (i.e. without an explicit getter).
        /// </summary>
        /// <param name="propertyValue">The value of the property.</param>
        /// <returns>True if the value of the property can be read otherwise false.</returns>
        bool IsPropertyValueReadable(object propertyValue);

        /// <summary>
        /// Checks whether values of a property can be assigned explicitly (i.e. without an explicit setter).
        /// </summary>
        /// <param name="propertyValue">The value of the property.</param>
        /// <returns>True if the value of the property can be assigned otherwise false.</returns>
        bool IsPropertyValueAssignable(object propertyValue);

        /// <summary>
        /// Gets the type of a property.
        /// </summary>
        /// <param name="componentId">The unique identifer of the component that contains the property.</param>
        /// <param name="propertyValue">The value of the property.</param>
        /// <returns>A reference to the type of the property.</returns>
        ITypeReference GetPropertyValueType(string componentId, object propertyValue);

        /// <summary>
        /// Checks whether a property value is an expression.
        /// </summary>
        /// <param name="propertyValue">The value of the property.</param>
        /// <returns>True if the value of the property is an expression otherwise false.</returns>
        bool IsExpression(object propertyValue);

        /// <summary>
        /// Gets the process references of a property.
        /// </summary>
        /// <param name="propertyValue">The value of the property.</param>
        /// <returns>A collection of process references.</returns>
        IReadOnlyList<Reference> GetReferences(object propertyValue);

        /// <summary>
        /// Gets the expression which is specifically compiled to work against a .NET solution.
        /// </summary>
        /// <param name="propertyValue">The value of the property.</param>
        /// <param name="componentId">The unique identifer of the component that contains the property.</param>
        /// <param name="resolvedReferences">The resolved (from IDs to names) references used in the expression.</param>
        /// <param name="conversionStrategy">The conversion strategy to use for the expression compilation.</param>
        /// <returns>An expression that can be compiled by the .NET compiler.</returns>
        string GetCompiledExpression(object propertyValue, string componentId, string[] resolvedReferences, IConversionStrategy conversionStrategy);
    }
}
