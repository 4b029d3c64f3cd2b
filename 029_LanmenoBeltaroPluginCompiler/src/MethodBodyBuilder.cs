using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Collects the method body that a code generator writes, and the assemblies that body needs.
    /// </summary>
    public abstract class MethodBodyBuilder
    {
        private readonly StringBuilder methodBody = new StringBuilder();
        private readonly List<Assembly> assembliesToReference = new List<Assembly>();

        /// <summary>
        /// Gets the method body written so far.
        /// </summary>
        public string MethodBody => methodBody.ToString();

        /// <summary>
        /// Gets the assemblies that the method body needs.
        /// </summary>
        public IEnumerable<Assembly> AssembliesToReference => assembliesToReference;

        /// <summary>
        /// Adds a line of code to the method body.
        /// </summary>
        public void AddCode(string code)
        {
            methodBody.AppendLine(code);
        }

        /// <summary>
        /// Adds the assembly of the type to those the method body needs, once.
        /// </summary>
        public void AddAssemblyReference(Type type)
        {
            if (!assembliesToReference.Contains(type.Assembly))
                assembliesToReference.Add(type.Assembly);
        }
    }
}
