using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// The file paths of the assemblies that generated code is compiled against, each listed once.
    /// </summary>
    public class ReferenceAssemblies : IEnumerable<string>
    {
        private readonly List<string> locations = new List<string>();

        /// <summary>
        /// Adds the given assemblies. Assemblies without a file (dynamic or loaded from bytes) are skipped.
        /// </summary>
        /// <param name="assemblies">The assemblies to add.</param>
        public void Add(params Assembly[] assemblies)
        {
            foreach (var assembly in assemblies)
            {
                if (assembly == null || assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location))
                    continue;
                if (!locations.Contains(assembly.Location, StringComparer.InvariantCultureIgnoreCase))
                    locations.Add(assembly.Location);
            }
        }

        /// <inheritdoc/>
        public IEnumerator<string> GetEnumerator() => locations.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
