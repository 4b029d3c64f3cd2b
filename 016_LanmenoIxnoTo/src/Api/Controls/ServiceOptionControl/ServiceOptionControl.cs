using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.StandardComponent;

namespace Lanmeno.IxnoTo.Api.Controls.ServiceOptionControl
{
    /// <summary>
    /// Lists the solution's services for the service inline editor's popup.
    /// </summary>
    public class ServiceOptionControl : DomainItemOptionControl<Service>
    {
        /// <summary>
        /// The chosen service, or null when none is selected.
        /// </summary>
        public Service SelectedService => SelectedItem;

        /// <summary>
        /// Lists every service of the solution; the selection is cleared.
        /// </summary>
        public void RefreshValues(Solution solution) => SetItems(solution.AllServices, ".");

        /// <summary>
        /// Selects the listed service the reference points at, if it is listed.
        /// </summary>
        public void SetSelectedService(IServiceReference serviceReference) => SelectItem(serviceReference.Id);
    }
}
