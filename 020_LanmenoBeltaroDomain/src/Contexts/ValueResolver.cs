/*
 * Resolves plugin property values against a component. It reports a value's type, using the
 * expression result type for expressions and a compiled type reference for anything else. It also
 * turns setting-variable expression text into the setting's value from the component's solution
 * settings.
 */
using Lanmeno.Beltaro.Domain.Extensions;
using IValueResolver = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IValueResolver;
using ITypeReference = Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference;
using ITypeReferenceFactory = Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReferenceFactory;

namespace Lanmeno.Beltaro.Domain.Contexts
{
    internal sealed class ValueResolver : IValueResolver
    {
        private readonly Component component;
        private readonly ITypeReferenceFactory typeReferenceFactory;
        private readonly Func<ScopedData> getScopedData;

        public ValueResolver(
            Component component, ITypeReferenceFactory typeReferenceFactory, Func<ScopedData> getScopedData)
        {
            this.component = component;
            this.typeReferenceFactory = typeReferenceFactory;
            this.getScopedData = getScopedData;
        }

        public ITypeReference GetTypeReference(object value)
        {
            // Null yields null, and so does an IExpression that is not a CSharpExpression.
            return value == null
                ? null
                : value is IExpression ? GetExpressionResultType(value) : typeReferenceFactory.CreateCompiled(value.GetType());
        }

        public bool TryParsePropertyValue(object value, out object resolvedValue)
        {
            resolvedValue = null;
            // Accepts an expression through its ToString text or a raw string. Any other value, or
            // text that is not an expression, is returned unchanged as a successful parse.
            var expressionText = (value as IExpression)?.ToString() ?? value as string;
            if (expressionText == null || !expressionText.IsExpression())
            {
                resolvedValue = value;
                return true;
            }
            var solution = component.GetSolution();
            // Succeeds only when the component has a solution and the text is a valid setting
            // variable whose value can be read; otherwise false is returned.
            return solution != null && SettingVariableParser.IsValidSettingVariable(expressionText, solution.Settings)
                && SettingVariableParser.TryGetSettingVariableValue(expressionText, solution.Settings, out resolvedValue);
        }

        private ITypeReference GetExpressionResultType(object expression)
        {
            return !(expression is CSharpExpression csharpExpression) ? null : csharpExpression.GetResultType(getScopedData);
        }
    }
}
