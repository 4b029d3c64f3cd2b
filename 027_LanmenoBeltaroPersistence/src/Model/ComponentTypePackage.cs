/*
 * Maps one component type to its package id; ComponentType is the table key.
 */
namespace Lanmeno.Beltaro.Persistence.Model
{
    using System;

    [Serializable]
    public class ComponentTypePackage
    {
        public string ComponentType { get; set; }
        public string PackageId { get; set; }
    }
}
