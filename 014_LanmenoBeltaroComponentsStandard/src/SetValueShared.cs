using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Components.Standard
{
    /// <summary>
    /// Rules shared by the SetValue provider and designer.
    /// </summary>
    internal static class SetValueShared
    {
        /// <summary>
        /// Gets the Source value to keep once the target type is the given type: an expression is
        /// kept, since it is checked against the type when compiled; a static value is kept only when
        /// it is of that type, and is otherwise cleared.
        /// </summary>
        public static object GetValidSourcePropertyValue(IPropertyData source, ITypeReference typeReference)
        {
            var value = source.Value;
            if (value == null || value is IExpression)
                return value;

            var type = typeReference.GetUnderlyingType();
            return type != null && type.IsInstanceOfType(value) ? value : null;
        }
    }
}
