/*
 * A plugin package id and its version string, one per row.
 */
namespace Lanmeno.Beltaro.Persistence.Model
{
    using System;

    [Serializable]
    public class Package
    {
        public string Id { get; set; }
        public string Version { get; set; }
    }
}
