using System;

/**
 * DebugValue represents a value (typically a variable or data stack item)
 * during the debugging process.
 * 
 * There are two types of DebugValue: SimpleDebugValue (such as int, string, date time)
 * and ComplexDebugValue. Normally the static method
 * DebugValue.Create is used to convert a normal value into a DebugValue object.
 */

namespace Lanmeno.Beltaro.Runtime.API
{
    [Serializable]
    public abstract class DebugValue
    {
        public const string ItemNamePrefix = "Item";
        public const int maxListItems = 100;

        private DebugValue()
        {

        }

        public DebugValue(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        public bool IsSimpleValue
        {
            // Exact type match, so a subclass of SimpleDebugValue reports false here.
            get { return GetType() == typeof(SimpleDebugValue); }
        }

        public bool IsComplexValue
        {
            get { return GetType() == typeof(ComplexDebugValue); }
        }

        public SimpleDebugValue ToSimpleDebugValue()
        {
            // Throws InvalidCastException unless this is a SimpleDebugValue, so check
            // IsSimpleValue first.
            return (SimpleDebugValue)this;
        }

        public ComplexDebugValue ToComplexDebugValue()
        {
            return (ComplexDebugValue)this;
        }

        public static DebugValue Create(string name, object value, bool isDummy = false)
        {
            // Null has no type to inspect, so it becomes a simple value.
            if (value == null)
            {
                return new SimpleDebugValue(name, value);
            }
            Type valueType = value.GetType();

            // Any value type, including user structs and enums, counts as simple, as do strings;
            // isDummy only reaches complex values.
            if (valueType.IsValueType || valueType == typeof(string))
            {
                return new SimpleDebugValue(name, value);
            }
            else
            {
                return new ComplexDebugValue(name, value, isDummy);
            }
        }
    }
}
