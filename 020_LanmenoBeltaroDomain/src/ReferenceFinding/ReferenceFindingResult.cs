using Lanmeno.Beltaro.Domain.Helpers;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding;

public class ReferenceFindingResult
{
    private readonly WeakReference itemReference;

    internal ReferenceFindingResult(DomainItem item, string propertyName = null, bool fullPath = true)
    {
        itemReference = new WeakReference(item); // Weak reference to item to prevent the domain tree being held in memory by the collection.
        // fullPath false gives just the item's name. Item is read from the weak reference that was
        // just set, while item still keeps it alive.
        Path = fullPath ? Item.QualifiedPath.GetDisplayQualifiedPath(".") : item.Name;

        if (propertyName is not null)
        {
            // A property name that contains a space is put in brackets: "My Prop" becomes
            // "Path.[My Prop]".
            Path = Path + string.Format(propertyName.Contains(' ') ? ".[{0}]" : ".{0}", propertyName);
        }
    }

    public string Path { get; private set; }

    public DomainItem Item => itemReference.Target as DomainItem;
}
