/*
 * Holds a mapped type's name, its assembly's simple name, and whether resolution wraps the found
 * type in a List<>.
 */
using System;

namespace Lanmeno.Beltaro.Convert.Api.Helpers;

internal class TypeInfo
{
    public TypeInfo(string typeName, string assemblyName, bool wrapInList = false)
    {
        TypeName = typeName;
        AssemblyName = assemblyName;
        WrapInList = wrapInList;
    }

    public string TypeName { get; set; }
    public string AssemblyName { get; set; }
    public bool WrapInList { get; set; }
}
