using System;
using System.CodeDom;
using System.Collections.Generic;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Describes a parameter of a generated function method: the property it stands for, its
    /// identifier and its type as written in C#.
    /// </summary>
    public class ParameterDeclaration
    {
        /// <summary>
        /// Gets the parameter that receives the function context; it is always the last parameter.
        /// </summary>
        public static ParameterDeclaration FunctionContext { get; } =
            new ParameterDeclaration("context__", "context__", Common.Types.TypeReference.Create(typeof(IFunctionContext)), null, typeof(IFunctionContext).FullName, FieldDirection.In);

        /// <summary>
        /// Gets the out parameter that receives the execution path results of a function that has execution paths.
        /// </summary>
        public static ParameterDeclaration ExecutionPath { get; } =
            new ParameterDeclaration("executionPaths__", "executionPaths__", Common.Types.TypeReference.Create(typeof(IEnumerable<NextResult>)), null, $"System.Collections.Generic.IEnumerable<{typeof(NextResult).FullName}>", FieldDirection.Out);

        private ParameterDeclaration(string name, string parameterName, ITypeReference typeReference, object value, string codeTypeName, FieldDirection direction)
        {
            Name = name;
            ParameterName = parameterName;
            TypeReference = typeReference;
            Value = value;
            CodeTypeName = codeTypeName;
            Direction = direction;
        }

        /// <summary>
        /// Gets the name of the property that the parameter stands for.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the identifier of the parameter in the generated code.
        /// </summary>
        public string ParameterName { get; }

        /// <summary>
        /// Gets the type of the parameter.
        /// </summary>
        public ITypeReference TypeReference { get; }

        /// <summary>
        /// Gets the value of the property that the parameter stands for.
        /// </summary>
        public object Value { get; }

        /// <summary>
        /// Gets the type of the parameter as it is written in C# source.
        /// </summary>
        public string CodeTypeName { get; }

        /// <summary>
        /// Gets the direction of the parameter.
        /// </summary>
        public FieldDirection Direction { get; }

        /// <summary>
        /// Creates the declaration of a parameter for a property.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="typeReference">The type of the property.</param>
        /// <param name="value">The value of the property.</param>
        /// <param name="typeResolver">Resolves the name of the type.</param>
        public static ParameterDeclaration Create(string name, ITypeReference typeReference, object value, TypeResolver typeResolver)
        {
            return new ParameterDeclaration(name, SyntaxHelpers.CreateValidIdentifier(name), typeReference, value, typeResolver.GetCodeTypeName(typeReference), FieldDirection.In);
        }

        /// <summary>
        /// Creates the declaration of a parameter of a compiled type.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="type">The type of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="typeResolver">Resolves the name of the type.</param>
        public static ParameterDeclaration Create(string name, Type type, object value, TypeResolver typeResolver)
        {
            return Create(name, Common.Types.TypeReference.Create(type), value, typeResolver);
        }
    }
}
