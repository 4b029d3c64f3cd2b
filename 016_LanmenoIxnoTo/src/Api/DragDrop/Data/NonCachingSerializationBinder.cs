/*
 * Maps types to and from an assembly simple name and full type name for .NET and Json.NET
 * serialization, resolving the assembly again on every lookup.
 */
using System;
using System.Reflection;
using Newtonsoft.Json.Serialization;

namespace Lanmeno.IxnoTo.Api.DragDrop.Data
{
    internal sealed class NonCachingSerializationBinder : System.Runtime.Serialization.SerializationBinder, ISerializationBinder
    {
        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            // Only the simple assembly name is written, so binding later loads whichever version
            // of that assembly resolves.
            assemblyName = serializedType.Assembly.GetName().Name;
            typeName = serializedType.FullName;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            return Assembly.Load(new AssemblyName(assemblyName)).GetType(typeName);
        }
    }
}
