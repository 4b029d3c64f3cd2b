using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
	/// A list of assemblies and their references
	/// </summary>
	public class Assemblies
	{
        /// <summary>
        /// A list of assembly references
        /// </summary>
		private List<AssemblyReference> references = new List<AssemblyReference>();

        /// <summary>
        /// Gets the assembly references
        /// </summary>
		public IEnumerable<AssemblyReference> References => references;

        /// <summary>
        /// Adds one or more assemblies
        /// </summary>
        /// <param name="assemblies">The assemblies to add</param>
		public void AddAssemblies(params Assembly[] assemblies)
		{
			// Distinct only drops the same Assembly object passed twice; two assemblies that share
			// a file name are still merged by the name checks below.
			foreach (var assembly in assemblies.Distinct())
			{
				// GAC assemblies are referenced by file name alone, and their directory is later
				// passed to the compiler as a /lib search path.
				if (assembly.GlobalAssemblyCache)
				{
					var refAssembly = System.IO.Path.GetFileName(assembly.Location);
					// Matching by file name ignoring case means a second GAC assembly with the
					// same file name, from another directory, is skipped.
					if (!references.Any(gr => gr.Reference.Equals(refAssembly, StringComparison.InvariantCultureIgnoreCase)))
						references.Add(new AssemblyReference { Reference = refAssembly, Location = System.IO.Path.GetDirectoryName(assembly.Location), InGAC = assembly.GlobalAssemblyCache });
				}
				else
				{
					// Assemblies outside the GAC are referenced by full path, so the same file at
					// two paths gives two references.
					if (!references.Any(x => x.Reference.Equals(assembly.Location, StringComparison.InvariantCultureIgnoreCase)))
						references.Add(new AssemblyReference { Reference = assembly.Location, Location = System.IO.Path.GetDirectoryName(assembly.Location), InGAC = assembly.GlobalAssemblyCache });
				}
			}
		}
	}
}
