/*
 * Describes one component package as loaded from a repository: its own package info, the packages
 * it depends on, a file name, the function and service type names it exposes, a type resolver name
 * and whether loading succeeded. It implements ISerializable by hand so RepositoryData can cache
 * lists of it, and the private constructor reads back the same keys GetObjectData writes.
 */
using System;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Packages.API.Extensions;

namespace Lanmeno.Beltaro.Packages.API
{
    [Serializable]
    public class ComponentInfo : ISerializable
    {
        /// <summary>
        /// Code outside this assembly gets instances only through deserialization.
        /// </summary>
        internal ComponentInfo()
        {
        }

        private ComponentInfo(SerializationInfo info, StreamingContext context)
        {
            Component = (ComponentPackageInfo)info.GetValue("component", typeof(ComponentPackageInfo));
            Dependencies = (ComponentPackageInfo[])info.GetValue("dependencies", typeof(ComponentPackageInfo[]));
            FileName = info.GetString("fileName");
            FunctionTypeNames = (string[])info.GetValue("functionTypeNames", typeof(string[]));
            ServiceTypeNames = (string[])info.GetValue("serviceTypeNames", typeof(string[]));
            // When this key is absent, per the TryGetValue result, the name becomes an empty
            // string instead of the read failing.
            if (info.TryGetValue("typeResolverTypeName", out string typeResolverTypeName))
                TypeResolverTypeName = typeResolverTypeName;
            else
                TypeResolverTypeName = string.Empty;
            IsValid = info.GetBoolean("isValid");
        }

        public ComponentPackageInfo Component { get; set; }

        public ComponentPackageInfo[] Dependencies { get; set; }

        public string FileName { get; set; }

        public string[] FunctionTypeNames { get; set; }

        public string[] ServiceTypeNames { get; set; }

        public string TypeResolverTypeName { get; set; }

        /// <summary>
        /// Only valid entries contribute resolve paths in ComponentInfoManager, and invalid ones
        /// are retried there after a cache load.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Each key here must match the one read in the private constructor, or the value is lost
        /// on reload.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("component", Component);
            info.AddValue("dependencies", Dependencies);
            info.AddValue("fileName", FileName);
            info.AddValue("functionTypeNames", FunctionTypeNames);
            info.AddValue("serviceTypeNames", ServiceTypeNames);
            info.AddValue("typeResolverTypeName", TypeResolverTypeName);
            info.AddValue("isValid", IsValid);
        }
    }
}
