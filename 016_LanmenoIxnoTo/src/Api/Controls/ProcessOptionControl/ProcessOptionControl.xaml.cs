using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Async;

namespace Lanmeno.IxnoTo.Api.Controls.ProcessOptionControl
{
    /// <summary>
    /// Interaction logic for ProcessOptionControl.xaml: lists the solution's processes for the
    /// process inline editor's popup.
    /// </summary>
    public partial class ProcessOptionControl : UserControl
    {
        public ProcessOptionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The chosen process, or null when none is selected.
        /// </summary>
        public Process SelectedProcess => (optionListBox.SelectedItem as ListBoxItem)?.Tag as Process;

        /// <summary>
        /// Lists every process of the solution by its qualified path; the selection is cleared.
        /// </summary>
        public void RefreshValues(Solution solution)
        {
            optionListBox.Items.Clear();
            foreach (var process in solution.AllProcesses.OrderBy(p => p.QualifiedPath))
            {
                optionListBox.Items.Add(new ListBoxItem
                {
                    Content = NamedItemUtilities.GetDisplayQualifiedPath(process.QualifiedPath),
                    Tag = process
                });
            }
        }

        /// <summary>
        /// Selects the listed process the reference points at, if it is listed.
        /// </summary>
        public void SetSelectedProcess(IProcessReference processReference)
        {
            optionListBox.SelectedItem = optionListBox.Items.OfType<ListBoxItem>()
                .FirstOrDefault(item => ((Process)item.Tag).Id == processReference.Id);
            if (optionListBox.SelectedItem != null)
                optionListBox.ScrollIntoView(optionListBox.SelectedItem);
        }

        private void OptionListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ClosePopup();
        }

        private void OptionListBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ClosePopup();
        }

        /// <summary>
        /// The hosting popup reads the selection when it closes.
        /// </summary>
        private void ClosePopup()
        {
            if (Parent is Popup popup)
                popup.IsOpen = false;
        }
    }
}
