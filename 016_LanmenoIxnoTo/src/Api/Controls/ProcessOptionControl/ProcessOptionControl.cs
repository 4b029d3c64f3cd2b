using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Async;

namespace Lanmeno.IxnoTo.Api.Controls.ProcessOptionControl
{
    /// <summary>
    /// Lists the solution's processes for the process inline editor's popup.
    /// </summary>
    public class ProcessOptionControl : DomainItemOptionControl<Process>
    {
        /// <summary>
        /// The chosen process, or null when none is selected.
        /// </summary>
        public Process SelectedProcess => SelectedItem;

        /// <summary>
        /// Lists every process of the solution; the selection is cleared.
        /// </summary>
        public void RefreshValues(Solution solution) => SetItems(solution.AllProcesses);

        /// <summary>
        /// Selects the listed process the reference points at, if it is listed.
        /// </summary>
        public void SetSelectedProcess(IProcessReference processReference) => SelectItem(processReference.Id);
    }
}
