using System.Collections.ObjectModel;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Domain
{
    public class Settings : ObservableCollection<Setting>
    {
        /// <summary>
        /// A generated type with one read-only property per setting.
        /// </summary>
        public ITypeReference ToTypeReference()
        {
            return TypeReference.CreateGeneratedType(this.Select(s => (ITypeProperty)new TypeProperty(s.Name, s.TypeReference, AccessType.Read)).ToArray());
        }
    }
}
