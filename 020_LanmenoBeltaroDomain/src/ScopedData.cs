using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The data that can be referenced from a position in the solution, such as the settings,
    /// the process parameters and the results of the preceding functions.
    /// </summary>
    public class ScopedData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScopedData" /> class.
        /// </summary>
        /// <param name="references">The references to the data in scope, outermost first.</param>
        public ScopedData(IEnumerable<IReference> references)
        {
            // Taken as a snapshot, so later changes to the solution do not alter this scope.
            References = references.ToList();
        }

        /// <summary>
        /// The references to the data in scope, outermost first.
        /// </summary>
        public IEnumerable<IReference> References { get; }

        /// <summary>
        /// The Beltaro system variables, which are in scope everywhere.
        /// </summary>
        public IEnumerable<SystemVariableInfo> SysVariables => SystemVariables.All;

        /// <summary>
        /// Resolves the given reference against the data in scope. The data is looked up by ID,
        /// then by name, and the reference's property path is then followed on it.
        /// </summary>
        /// <param name="reference">The reference to resolve.</param>
        /// <returns>The resolved reference, or null if the data or its property path is not in scope.</returns>
        public IReference GetReference(IReference reference)
        {
            var data = References.FirstOrDefault(r => r.Id == reference.Id)
                ?? References.FirstOrDefault(r => r.Name == reference.Name);

            return data?.Resolve(reference);
        }

        /// <summary>
        /// Gets the reference whose full name, as written in an expression, is the given name.
        /// </summary>
        /// <param name="fullName">The full name, e.g. "$.Parameters.Customer.Name".</param>
        /// <returns>The reference, or null if nothing in scope has that name.</returns>
        public IReference GetReference(string fullName)
        {
            // Names of data may themselves hold dots, e.g. "$.Settings", so the longest name that
            // starts the full name wins.
            var reference = References
                .Where(r => StartsWithName(fullName, r.FullName))
                .OrderByDescending(r => r.FullName.Length)
                .FirstOrDefault();

            while (reference != null && reference.FullName != fullName)
            {
                reference = reference.GetProperties().FirstOrDefault(p => StartsWithName(fullName, p.FullName));
            }

            return reference;
        }

        /// <summary>
        /// Whether the full name is the given name, or starts with it followed by a property.
        /// </summary>
        private static bool StartsWithName(string fullName, string name)
        {
            return fullName == name || fullName.StartsWith(name + ".");
        }
    }
}
