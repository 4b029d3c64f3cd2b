namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A project of a solution: the unit a solution is split into, holding folders, processes,
    /// custom types and services.
    /// </summary>
    public class Project : ItemContainer
    {
        public Project(string name, string id = null)
            : base(name, id)
        {
        }
    }
}
