/*
 * A named item container that adds nothing to what ItemContainer holds.
 */
namespace Lanmeno.Beltaro.Domain
{
    public class Folder : ItemContainer
    {
        public Folder(string name, string id = null)
            : base(name, id)
        {
        }
    }
}
