/*
 * Holds the two version strings that v005 writes as Metadata rows.
 */
namespace Lanmeno.Beltaro.Persistence.Model
{
    using System;

    [Serializable]
    public class Metadata
    {
        public string BeltaroVersion { get; set; }
        public string BeltaroPluginVersion { get; set; }
    }
}
