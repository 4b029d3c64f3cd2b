using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.Model;

/// <summary>
/// This base class represents a specific type of domain item in the UI. It wraps the specific domain item of known type T.
/// </summary>
public abstract class UIItem<T> : UIItem
    where T : Domain.DomainItem
{
    protected UIItem(T domainItem, UIController controller) : base(domainItem, controller)
    {
    }

    protected UIItem(T domainItem, UIController controller, AppIcon icon) : base(domainItem, controller, icon)
    {
    }

    /// <summary>
    /// Hides the base DomainItem with the known type T; the cast gives null if the stored item is
    /// not a T.
    /// </summary>
    public new T DomainItem
    {
        get => domainItem as T;
        // Only values of type T can be passed in, so what is stored is always an instance of the
        // base domain item type.
        private set => domainItem = value; // Setting will always be valid instance of base class
    }
}
