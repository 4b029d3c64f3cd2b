using System.Collections.ObjectModel;
using System.Linq;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The settings of a solution.
    /// </summary>
    public class Settings : ObservableCollection<Setting>
    {
        /// <summary>
        /// Gets the type that expressions see for the settings: one read-only property per setting,
        /// carrying the setting's ID, name and type.
        /// </summary>
        /// <returns>A generated type reference.</returns>
        public ITypeReference ToTypeReference()
        {
            var typeReferenceFactory = Resolver.Get<ITypeReferenceFactory>();
            return typeReferenceFactory.CreateGenerated(this
                .Select(s => typeReferenceFactory.CreateTypeProperty(new TypePropertyDetail(s.Id, s.Name, s.TypeReference, AccessType.Read)))
                .ToArray());
        }
    }
}
