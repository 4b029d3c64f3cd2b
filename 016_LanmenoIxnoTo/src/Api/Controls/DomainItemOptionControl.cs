using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;

namespace Lanmeno.IxnoTo.Api.Controls
{
    /// <summary>
    /// Lists solution items by their qualified path for an inline editor's popup; a click or
    /// Enter closes the popup, which then reads the selection.
    /// </summary>
    public abstract class DomainItemOptionControl<T> : UserControl where T : DomainItem
    {
        private readonly ListBox optionListBox = new ListBox { MaxHeight = 300 };

        protected DomainItemOptionControl()
        {
            optionListBox.MouseLeftButtonUp += (sender, e) => ClosePopup();
            optionListBox.KeyUp += (sender, e) =>
            {
                if (e.Key == Key.Return)
                    ClosePopup();
            };
            Content = optionListBox;
        }

        /// <summary>
        /// The chosen item, or null when none is selected.
        /// </summary>
        protected T SelectedItem => (optionListBox.SelectedItem as ListBoxItem)?.Tag as T;

        /// <summary>
        /// Lists the items ordered by qualified path, shown with the delimiter; the selection is
        /// cleared.
        /// </summary>
        protected void SetItems(IEnumerable<T> items, string delimiter = NamedItemUtilities.QualifiedPathDelimiter)
        {
            optionListBox.Items.Clear();
            foreach (var item in items.OrderBy(i => i.QualifiedPath))
            {
                optionListBox.Items.Add(new ListBoxItem
                {
                    Content = item.QualifiedPath.GetDisplayQualifiedPath(delimiter),
                    Tag = item
                });
            }
        }

        /// <summary>
        /// Selects the listed item with the ID, if it is listed.
        /// </summary>
        protected void SelectItem(string id)
        {
            optionListBox.SelectedItem = optionListBox.Items.OfType<ListBoxItem>()
                .FirstOrDefault(item => ((T)item.Tag).Id == id);
            if (optionListBox.SelectedItem != null)
                optionListBox.ScrollIntoView(optionListBox.SelectedItem);
        }

        private void ClosePopup()
        {
            if (Parent is Popup popup)
                popup.IsOpen = false;
        }
    }
}
