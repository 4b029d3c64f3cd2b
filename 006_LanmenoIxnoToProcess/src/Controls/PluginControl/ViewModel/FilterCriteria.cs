/*
 * Bundles a search string and three display flags into one filter value, which outside code can
 * read but only set through the static factory.
 */
namespace Lanmeno.IxnoTo.Process.Controls.PluginControl.ViewModel
{
    class FilterCriteria
    {
        public string SearchText { get; private set; }
        public bool DisplayFunctions { get; private set; }
        public bool DisplayServices { get; private set; }
        public bool DisplayTypes { get; private set; }

        /// <summary>
        /// Stores each argument as given, with no trimming or null check.
        /// </summary>
        public static FilterCriteria Create(string searchText, bool displayFunctions, bool displayServices, bool displayTypes)
        {
            return new FilterCriteria
            {
                SearchText = searchText,
                DisplayFunctions = displayFunctions,
                DisplayServices = displayServices,
                DisplayTypes = displayTypes
            };
        }
    }
}
