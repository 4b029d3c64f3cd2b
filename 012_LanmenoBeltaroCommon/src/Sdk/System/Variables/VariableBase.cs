using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Common.SDK.System.Variables
{
    /// <summary>
    /// A system variable that expressions can read by its qualified name; generated code uses
    /// <see cref="Value"/> in its place.
    /// </summary>
    public abstract class VariableBase
    {
        public abstract string QualifiedName { get; }

        public abstract Type ReturnType { get; }

        /// <summary>
        /// Gets the code that gives the variable's value.
        /// </summary>
        public abstract string Value { get; }

        /// <summary>
        /// Gets one instance of every system variable in this assembly.
        /// </summary>
        public static IEnumerable<VariableBase> AllVariables()
        {
            return typeof(VariableBase).Assembly.GetTypes()
                .Where(type => type.IsSubclassOf(typeof(VariableBase)) && !type.IsAbstract)
                .Select(type => (VariableBase)Activator.CreateInstance(type));
        }
    }
}
