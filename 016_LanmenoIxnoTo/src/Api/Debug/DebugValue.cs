/*
 * Pairs a name with a delegate that supplies a value, and picks one of two subclasses when
 * created. Create calls the delegate once to inspect the runtime type. GetValueAsString calls it
 * again each time, so the text reflects the current value.
 */
using Lanmeno.Beltaro.Domain.Extensions;

namespace Lanmeno.IxnoTo.Api.Debug
{
    public abstract class DebugValue
    {
        public const string ItemNamePrefix = "Item";
        public const int MaxListItems = 100;
        private readonly Func<object> getValueFunc;

        public abstract string DisplayValue { get; }

        public string Name { get; }

        /// <summary>
        /// This is an exact type comparison, so a type derived from SimpleDebugValue would report
        /// false.
        /// </summary>
        public bool IsSimpleValue => GetType() == typeof(SimpleDebugValue);

        public bool IsComplexValue => GetType() == typeof(ComplexDebugValue);

        public virtual bool IsList => false;

        public SimpleDebugValue AsSimpleDebugValue() => (SimpleDebugValue)this;

        public ComplexDebugValue AsComplexDebugValue() => (ComplexDebugValue)this;

        protected abstract string GetValueAsString(object value);

        public string GetValueAsString() => GetValueAsString(getValueFunc());

        protected DebugValue(string name, Func<object> getValueFunc)
        {
            Name = name;
            this.getValueFunc = getValueFunc;
        }

        public static DebugValue Create(string name, Func<object> getValueFunc)
        {
            var value = getValueFunc();
            var isSimpleValue = IsSimpleDebugType(value?.GetType());
            return isSimpleValue
                ? new SimpleDebugValue(name, getValueFunc, value)
                : new ComplexDebugValue(name, getValueFunc, value);
        }

        /// <summary>
        /// A null type counts as simple. For example, a null value, a string or an int is simple,
        /// while a KeyValuePair&lt;string, int&gt; or any class instance goes to ComplexDebugValue.
        /// </summary>
        static bool IsSimpleDebugType(Type? type)
        {
            bool IsKeyValuePair() =>
                type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);

            return type == null
                || type == typeof(string)
                || (type.IsValueType && !IsKeyValuePair());
        }
    }
}
