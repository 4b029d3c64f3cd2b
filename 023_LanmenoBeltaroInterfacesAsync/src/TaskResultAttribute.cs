using System;

namespace Lanmeno.Beltaro.Interfaces.Async
{
    /// <summary>
    /// Indicates that a property holds the result of an asynchronously running task.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TaskResultAttribute : Attribute
    {
        /// <summary>
        /// TaskResultAttribute constructor.
        /// </summary>
        /// <param name="isAvailablePropertyName">The name of the property that indicates whether the result is yet available or not.</param>
        public TaskResultAttribute(string isAvailablePropertyName)
        {
            // This holds a property name, not a value; renaming that property without updating
            // this string breaks the link to its availability flag.
            IsAvailablePropertyName = isAvailablePropertyName;
        }

        /// <summary>
        /// Gets the name of the property that indicates whether the result is yet available or not.
        /// </summary>
        public string IsAvailablePropertyName { get; }
    }
}
