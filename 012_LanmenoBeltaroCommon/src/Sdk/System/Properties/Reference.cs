using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Properties
{
    /// <summary>
    /// Passes a property to a function by reference: generated code wraps the value's expression
    /// in a getter and a setter, so the function reads the current value each time and can assign
    /// it.
    /// </summary>
    /// <typeparam name="T">The type of the referenced value.</typeparam>
    public class Reference<T>
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;

        public Reference(Func<T> getter, Action<T> setter)
        {
            this.getter = getter;
            this.setter = setter;
        }

        public T Value
        {
            get { return getter(); }
            set { setter(value); }
        }
    }
}
