using System;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Binds the domain's type names of a previous-version solution file, which name the assembly
    /// Lanmeno.Beltaro.Domain, to the previous domain, and writes them under that name again.
    /// </summary>
    public class DomainSerializationBinder : PluginVersionSerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            return DomainTypes.GetDomainType(assemblyName, typeName) ?? base.BindToType(assemblyName, typeName);
        }

        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            base.BindToName(serializedType, out assemblyName, out typeName);
            if (serializedType.Assembly == typeof(DomainTypes).Assembly)
                assemblyName = DomainTypes.AssemblyName;
        }
    }
}
