/*
 * Turns a ParameterDeclaration into the C# argument text that generated code passes to a function
 * or service call. CreateNamedParameterCodeValue and CreateParameterCodeValue check their inputs,
 * then emit either a plain value or a Reference wrapper with getter and setter lambdas. Which one
 * depends on whether SetPassAsReference was called earlier for that same declaration instance, a
 * mark kept in a static table shared by every call. CreateCodeValue picks a form by the kind of
 * value: reserved function parameter, type reference, C# or complex expression, DateTime, enum,
 * array or static value. When source and target types differ, it falls back to a cast or to the
 * runtime SDK Converter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Common.SDK.System.Variables;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Compiler;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;
using Lanmeno.Beltaro.Runtime.SDK;
using static Lanmeno.Beltaro.Plugin.Compiler.ParameterDeclaration;

namespace Lanmeno.Beltaro.Runtime.Compiler.Extensions
{
    static class ParameterDeclarationExtensions
    {
        /// <summary>
        /// This set of hash codes is unused; pass-as-reference state is held in referenceDeclarations,
        /// keyed by declaration instance and released together with the declarations.
        /// </summary>
        private readonly static HashSet<int> referenceHashCodes;

        /// <summary>
        /// Holds the pass-as-reference marks. The table compares keys by instance identity, so an
        /// equal but distinct declaration is not marked, and an entry does not keep its declaration
        /// alive.
        /// </summary>
        private readonly static ConditionalWeakTable<ParameterDeclaration, object> referenceDeclarations = new ConditionalWeakTable<ParameterDeclaration, object>();

        static ParameterDeclarationExtensions()
        {
            referenceHashCodes = new HashSet<int>();
        }

        /// <summary>
        /// Must run before CreateParameterCodeValue for the mark to change its output; marking the
        /// same instance again leaves the table unchanged.
        /// </summary>
        public static void SetPassAsReference(this ParameterDeclaration parameterDeclaration)
        {
            if (parameterDeclaration == null)
                throw new ArgumentNullException(nameof(parameterDeclaration));

            // GetValue adds the declaration only when it is not already present.
            referenceDeclarations.GetValue(parameterDeclaration, _ => new object());
        }

        /// <summary>
        /// Yields C# named-argument syntax, e.g. "count:  myVar" for a Required parameter (the
        /// empty prefix leaves two spaces) or "result: out myVar" for an Output one.
        /// </summary>
        public static string CreateNamedParameterCodeValue(this ParameterDeclaration parameterDeclaration, Component domainComponent, TypeResolver typeResolver, VariableResolver variableResolver)
        {
            var parameterValue = CreateParameterCodeValue(parameterDeclaration, domainComponent, typeResolver, variableResolver);
            return $"{parameterDeclaration.ParameterName}: {parameterValue}";
        }

        public static string CreateParameterCodeValue(this ParameterDeclaration parameterDeclaration, Component domainComponent, TypeResolver typeResolver, VariableResolver variableResolver)
        {
            if (parameterDeclaration == null)
                throw new ArgumentNullException(nameof(parameterDeclaration));

            if (domainComponent == null)
                throw new ArgumentNullException(nameof(domainComponent));

            // Only Function and Service are accepted, because GetDataInScope and the
            // reserved-parameter lookup handle just those two component kinds.
            if (!(domainComponent is Function) && !(domainComponent is Service))
                throw new Exception($@"Unknown component type ""{domainComponent.GetType().FullName}"" specified.");

            if (typeResolver == null)
                throw new ArgumentNullException(nameof(typeResolver));

            if (variableResolver == null)
                throw new ArgumentNullException(nameof(variableResolver));

            // Marked declarations get a Reference wrapper; all others get the converted value from
            // CreateCodeValue.
            var codeValue = GetPassAsReference(parameterDeclaration) ? CreatePassAsReferenceCodeValue(parameterDeclaration, domainComponent, typeResolver, variableResolver)
                                                                 : CreateCodeValue(parameterDeclaration, domainComponent, typeResolver, variableResolver);

            string directionPrefix;
            // Required adds no modifier and Output adds "out"; any other direction throws before
            // any text is returned.
            switch (parameterDeclaration.Direction)
            {
                case ParameterDirection.Required:
                    directionPrefix = string.Empty;
                    break;
                case ParameterDirection.Output:
                    directionPrefix = "out";
                    break;
                default:
                    throw new NotSupportedException($@"Unknown direction ""{parameterDeclaration.Direction}"" specified.");
            }

            // With an empty prefix the result begins with a space, e.g. " myVar", which is
            // harmless in generated argument lists.
            return $"{directionPrefix} {codeValue}";
        }

        /// <summary>
        /// Builds "new Reference&lt;T&gt;(getter, setter)" with T taken from CodeTypeName. For
        /// example, an assignable, readable expression x whose type the resolver names System.Int32
        /// gives "() =&gt; x" and "(val) =&gt; { x = (System.Int32)val; }".
        /// </summary>
        private static string CreatePassAsReferenceCodeValue(ParameterDeclaration parameterDeclaration, Component domainComponent, TypeResolver typeResolver, VariableResolver variableResolver)
        {
            var scopedData = domainComponent.GetDataInScope();
            
            var typeName = string.Empty;
            // typeName stays empty unless the value is an assignable C# expression; an empty
            // typeName selects the throwing setter.
            if (parameterDeclaration.Value is CSharpExpression cSharpExpression && cSharpExpression.IsAssignable)
                typeName = typeResolver.GetCodeTypeName(cSharpExpression.GetResultType(() => scopedData));

            // Because the declaration is marked, CreateCodeValue returns the compiled expression
            // without conversion, so it can also stand on the left of the setter's assignment.
            var parameterValue = CreateCodeValue(parameterDeclaration, domainComponent, typeResolver, variableResolver);

            // The getter reads the value itself unless it is an expression that is not a readable
            // C# expression; in that case it returns the default of the resolved type.
            var getterExpression = !(parameterDeclaration.Value is Lanmeno.Beltaro.Plugin.Common.IExpression) || parameterDeclaration.Value is CSharpExpression && ((CSharpExpression)parameterDeclaration.Value).IsReadable
                                   ? parameterValue
                                   : $"default({typeName})";
            var getterLambda = "() => " + getterExpression;

            var setterExpression = string.IsNullOrWhiteSpace(typeName)
                                   ? "(val) => { throw new System.NotSupportedException(\"Assignment not allowed.\"); }"
                                   : $"(val) => {{ {parameterValue} = ({typeName})val; }}";

            return $"new Lanmeno.Beltaro.Common.SDK.System.Properties.Reference<{parameterDeclaration.CodeTypeName}>({getterLambda},{setterExpression})";
        }

        /// <summary>
        /// Reserved function parameters are checked first, so they replace whatever Value holds;
        /// the remaining cases are tried in a fixed order and the first match wins.
        /// </summary>
        private static string CreateCodeValue(ParameterDeclaration parameterDeclaration, Component domainComponent, TypeResolver typeResolver, VariableResolver variableResolver)
        {
            if (domainComponent is Function function)
            {
                if (TryGetValueExpressionForReservedFunctionParameters(parameterDeclaration, function, variableResolver, out var valueExpression))
                    return valueExpression;
            }

            // Process, service or function reference
            if (parameterDeclaration.Value is ITypeReference typeDefinition)
                return $"typeof({typeResolver.GetCodeTypeName(typeDefinition)})";

            // Variable or activity reference
            if (parameterDeclaration.Value is CSharpExpression cSharpExpression)
            {
                // Scoped data is computed once and captured by both the compile and the
                // result-type lambdas.
                var scopedData = domainComponent.GetDataInScope();
                var compiledExpression = cSharpExpression.GetCompiledExpression(variableResolver.GetLookup(), () => scopedData);
                // In reference mode the raw expression is needed as an assignment target, so no
                // conversion is wrapped around it.
                if (GetPassAsReference(parameterDeclaration))
                    return compiledExpression;

                // Type.GetType returns null for names it cannot load; such targets are handled by
                // the SDK converter further down.
                var type = Type.GetType(typeResolver.GetTypeName(parameterDeclaration.TypeReference));
                // An object target accepts any expression result, so no conversion is emitted.
                if (type == typeof(object))
                    return compiledExpression;

                var expressionType = cSharpExpression.GetResultType(() => scopedData);
                // When the expression's result type resolves to the same code type name as the
                // parameter, the expression is used unchanged.
                if (expressionType != null && typeResolver.GetCodeTypeName(expressionType) == parameterDeclaration.CodeTypeName)
                    return compiledExpression;

                if (type == null)
                    return CreateSDKConvertToExpression(parameterDeclaration.CodeTypeName, compiledExpression);

                // The expression's underlying type is passed as the source only when it is
                // compiled. A null source skips the cast check, leaving an interface cast or the
                // SDK conversion.
                return CreateTypeConvertToExpression(type, expressionType != null && expressionType.IsCompiled ? expressionType.GetUnderlyingType() : null, typeResolver, compiledExpression);
            }

            // Service function
            if (parameterDeclaration.Value is ComplexExpression complexExpression)
            {
                // Complex expressions are always wrapped in the SDK converter. Here scoped data is
                // fetched only when the lambda runs.
                var compiledExpression = complexExpression.GetCompiledExpression(variableResolver.GetLookup(), () => domainComponent.GetDataInScope());
                return CreateSDKConvertToExpression(parameterDeclaration.CodeTypeName, compiledExpression);
            }

            // DateTime
            if (parameterDeclaration.Value is DateTime dtValue)
                return typeof(DateTime).CreateCodeValue(dtValue);

            // Enum
            if (parameterDeclaration.Value is Enum enumValue)
                return typeof(Enum).CreateCodeValue(enumValue);

            // Array
            if (parameterDeclaration.Value is Array arrayValue)
            {
                // The element type drives both each element's literal and the array's declared
                // type.
                var elementType = arrayValue.GetType().GetElementType();
                if (elementType == null)
                    throw new Exception($@"Cannot determine element type for array of type ""{arrayValue.GetType().FullName}"".");
                var elementValues = new List<string>();
                // Each element is rendered by TypeExtensions.CreateCodeValue, e.g. {1, 2} becomes
                // "new int[] { 1,2 }" when the resolver names the element type int.
                foreach (var element in arrayValue)
                    elementValues.Add(elementType.CreateCodeValue(element));

                return $"new {typeResolver.GetCodeTypeName(elementType)}[] {{ {string.Join(",", elementValues)} }}";
            }

            // Anything not matched above is treated as a static value.
            return CreateConvertToExpressionForStaticValue(parameterDeclaration, typeResolver);
        }

        /// <summary>
        /// Maps reserved parameter names to members of the generated class: the function's
        /// next-result variable, its function context, the process context, or the process
        /// execution context variable.
        /// </summary>
        private static bool TryGetValueExpressionForReservedFunctionParameters(ParameterDeclaration parameterDeclaration, Function function, VariableResolver variableResolver, out string valueExpression)
        {
            valueExpression = null;

            // Execution path parameter value
            if (parameterDeclaration.ParameterName == ExecutionPath.ParameterName)
                valueExpression = variableResolver.GetVariableName(function.GetFunctionNextResultKey());

            // Function context parameter value
            else if (parameterDeclaration.ParameterName == FunctionContext.ParameterName)
                valueExpression = $@"this.{Process.ContextName}.GetFunctionContext(""{function.Id}"")";

            // Process context parameter value
            else if (parameterDeclaration.ParameterName == "parentProcessContext__")
                valueExpression = $"this.{Process.ContextName}";

            // Execution context parameter value
            else if (parameterDeclaration.ParameterName == "parentExecutionContext__")
                valueExpression = variableResolver.GetVariableName(function.GetProcess().GetProcessExecutionContextKey());

            // Returns true only when one of the reserved names produced a non-empty expression;
            // for other names valueExpression stays null.
            return !string.IsNullOrEmpty(valueExpression);
        }

        private static string CreateConvertToExpressionForStaticValue(ParameterDeclaration parameterDeclaration, TypeResolver typeResolver)
        {
            // A null value becomes the literal null, whatever the parameter type.
            if (parameterDeclaration.Value == null)
                return "null";

            // Complex values are serialized to a string literal, and the SDK converter turns that
            // string back into the parameter type at run time.
            if (Lanmeno.Beltaro.Common.SDK.Helpers.ConversionHelpers.IsComplexTypeValue(parameterDeclaration.Value))
            {
                var objAsString = Lanmeno.Beltaro.Common.SDK.Helpers.ConversionHelpers.ConvertComplexTypeValueToString(parameterDeclaration.Value, false);
                var stringParameterValue = typeof(string).CreateCodeValue(objAsString);
                return CreateSDKConvertToExpression(parameterDeclaration.CodeTypeName, stringParameterValue);
            }

            var destinationTypeName = parameterDeclaration.CodeTypeName;
            var sourceType = parameterDeclaration.Value.GetType();
            var sourceCodeValue = sourceType.CreateCodeValue(parameterDeclaration.Value);

            // The literal is used as it is when the value's type full name equals the destination
            // name, or equals the full name of the compiled type reference's underlying type.
            if (sourceType.FullName == destinationTypeName || (parameterDeclaration.TypeReference?.IsCompiled ?? false) && parameterDeclaration.TypeReference?.GetUnderlyingType()?.FullName == sourceType.FullName)
                return sourceCodeValue;

            // A loadable destination type allows a cast; otherwise the SDK converter is used.
            var destinationType = Type.GetType(destinationTypeName);
            if (destinationType != null)
                return CreateTypeConvertToExpression(destinationType, sourceType, typeResolver, sourceCodeValue);

            return CreateSDKConvertToExpression(parameterDeclaration.CodeTypeName, sourceCodeValue);
        }

        /// <summary>
        /// If the source can be cast to the target, an assignable source is returned unchanged and
        /// any other gets "((T)(expr))". Interface targets are cast even without a known source,
        /// and everything else goes through the SDK converter.
        /// </summary>
        private static string CreateTypeConvertToExpression(Type targetType, Type sourceType, TypeResolver typeResolver, string expressionToConvert)
        {
            var targetTypeName = typeResolver.GetCodeTypeName(targetType);
            if (sourceType != null && sourceType.IsCastableTo(targetType, out var isSourceAssignableToTarget))
                return isSourceAssignableToTarget ? expressionToConvert : $"(({targetTypeName})({expressionToConvert}))";

            if (targetType.IsInterface)
                return $"(({targetTypeName})({expressionToConvert}))";

            return CreateSDKConvertToExpression(targetTypeName, expressionToConvert);
        }

        private static string CreateSDKConvertToExpression(string destinationTypeName, string expressionToConvert)
            => $"Lanmeno.Beltaro.Runtime.SDK.Converter.ConvertTo<{destinationTypeName}>({expressionToConvert})";

        /// <summary>
        /// Looks up the mark set by SetPassAsReference; a declaration that was never marked returns
        /// false.
        /// </summary>
        private static bool GetPassAsReference(this ParameterDeclaration parameterDeclaration)
        {
            if (parameterDeclaration == null)
                throw new ArgumentNullException(nameof(parameterDeclaration));

            return referenceDeclarations.TryGetValue(parameterDeclaration, out _);
        }

        /// <summary>
        /// Functions get their scope with the false flag and services their own scope; any other
        /// component gets null.
        /// </summary>
        private static ScopedData GetDataInScope(this Component domainComponent)
        {
            if (domainComponent is Function domainFunction)
                return domainFunction.GetDataInScope(false);

            if (domainComponent is Service domainService)
                return domainService.GetDataInScope();

            return null;
        }
    }
}
