using System.Windows.Controls;
using Lanmeno.Beltaro.Domain.ReferenceFinding;

namespace Lanmeno.IxnoTo.UI.Controls.FindReferencesControl
{
    /// <summary>
    /// The results of the last Find References; double-clicking a result selects its item.
    /// </summary>
    internal sealed class FindReferencesControl : UserControl
    {
        public FindReferencesControl(MainViewController controller)
        {
            var results = new ListView { DisplayMemberPath = nameof(ReferenceFindingResult.Path) };
            results.MouseDoubleClick += (sender, args) =>
            {
                // The result holds its item weakly, so an item removed since the search gives
                // null.
                if (results.SelectedItem is ReferenceFindingResult { Item: { } item })
                    controller.SelectItem(item);
            };
            Content = results;

            controller.UIController.FindReferencesComplete += (qualifiedPath, referenceResults) => results.ItemsSource = referenceResults;
            controller.UIController.SolutionClosed += (name, path) => results.ItemsSource = null;
        }
    }
}
