/*
 * A project as an id plus its display name.
 */
namespace Lanmeno.Beltaro.Persistence.Model
{
    using System;

    [Serializable]
    public class Project
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
