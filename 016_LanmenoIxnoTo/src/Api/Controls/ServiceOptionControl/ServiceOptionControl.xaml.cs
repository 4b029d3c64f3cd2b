using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.StandardComponent;

namespace Lanmeno.IxnoTo.Api.Controls.ServiceOptionControl
{
    /// <summary>
    /// Interaction logic for ServiceOptionControl.xaml: lists the solution's services for the
    /// service inline editor's popup.
    /// </summary>
    public partial class ServiceOptionControl : UserControl
    {
        public ServiceOptionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The chosen service, or null when none is selected.
        /// </summary>
        public Service SelectedService => (optionListBox.SelectedItem as ListBoxItem)?.Tag as Service;

        /// <summary>
        /// Lists every service of the solution by its qualified path; the selection is cleared.
        /// </summary>
        public void RefreshValues(Solution solution)
        {
            optionListBox.Items.Clear();
            foreach (var service in solution.AllServices.OrderBy(s => s.QualifiedPath))
            {
                optionListBox.Items.Add(new ListBoxItem
                {
                    Content = service.QualifiedPath.GetDisplayQualifiedPath("."),
                    Tag = service
                });
            }
        }

        /// <summary>
        /// Selects the listed service the reference points at, if it is listed.
        /// </summary>
        public void SetSelectedService(IServiceReference serviceReference)
        {
            optionListBox.SelectedItem = optionListBox.Items.OfType<ListBoxItem>()
                .FirstOrDefault(item => ((Service)item.Tag).Id == serviceReference.Id);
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
