using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.Interfaces
{
    /// <summary>
    /// An object that can select items within the Project Explorer.
    /// </summary>
    public interface IItemSelector
    {
        /// <summary>
        /// Select the specified item.
        /// </summary>
        void SelectItem(DomainItem item);
    }
}
