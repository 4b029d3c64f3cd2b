using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using Lanmeno.Beltaro.Persistence.Helpers;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Used to ensure .NET objects are serialized for the correct plugin version.
    /// Serializes an object whose type is part of the BELTARO common assembly, so that it refers
    /// to the version of the BELTARO common assembly which introduced the current FMS version.
    /// </summary>
    public class PluginVersionSerializationBinder : DefaultSerializationBinder
    {
        /// <summary>
        /// When serializing an object whose type is part of the BELTARO common assembly,
        /// ensures that it refers to the version of the BELTARO common assembly which introduced the current FMS version.
        /// </summary>
        /// <param name="serializedType">The object type to serialize.</param>
        /// <param name="assemblyName">The assembly name to serialize.</param>
        /// <param name="typeName">The type name to serialize.</param>
        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            // An exact match on the full assembly name, including its version, is required; types
            // from any other assembly use the default binding.
            if (serializedType.Assembly.FullName.Equals(PluginVersionHelper.CurrentCommonAssemblyName))
            {
                typeName = serializedType.FullName;
                // Type names stay as they are and only the assembly is mapped down, so files stay
                // loadable by the oldest compatible common library.
                assemblyName = PluginVersionHelper.LowestCompatibleCommonAssemblyName;
            }
            else
            {
                base.BindToName(serializedType, out assemblyName, out typeName);
            }
        }
    }
}
