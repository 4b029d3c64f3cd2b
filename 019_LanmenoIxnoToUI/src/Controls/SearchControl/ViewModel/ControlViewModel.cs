using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Lanmeno.IxnoTo.UI.Controls.SearchControl.ViewModel
{
    internal class ControlViewModel : INotifyPropertyChanged
    {
        private readonly MainViewController controller;
        private List<SearchResultModel> searchResults;

        public ControlViewModel(MainViewController controller)
        {
            this.controller = controller;
            // Results arrive and are cleared only through these two events.
            controller.UIController.SearchComplete += UIController_SearchComplete;
            controller.UIController.SolutionClosed += UIController_SolutionClosed;
        }

        /// <summary>
        /// Indicates whether or not results of a search are available
        /// </summary>
        public bool HasSearchResults
        {
            // Null and empty count alike, and the list is collapsed while this is false.
            get { return searchResults != null && searchResults.Count != 0; }
        }

        /// <summary>
        /// The Search result collection that will be shown
        /// </summary>
        public List<SearchResultModel> SearchResults
        {
            get { return searchResults; }
            private set
            {
                searchResults = value;
                NotifyPropertyChanged();
                // HasSearchResults is derived from the list, so it is announced on every
                // replacement.
                NotifyPropertyChanged(nameof(HasSearchResults));
            }
        }

        /// <summary>
        /// Called when a search operation is complete and results have been fetched.
        /// </summary>
        /// <param name="searchResults">The results of the fetch operation</param>
        private void UIController_SearchComplete(List<Domain.Search.SearchResult> searchResults)
        {
            // A new list is built on each search. List raises no change events, so replacing it is
            // what refreshes the view. A null argument throws from Select.
            this.SearchResults = searchResults.Select(r => new SearchResultModel(controller, r)).ToList();
        }

        /// <summary>
        /// Called when a solution is closed
        /// </summary>
        /// <param name="name">The name of the solution</param>
        /// <param name="path">The path to the solution file</param>
        private void UIController_SolutionClosed(string name, string path)
        {
            // Null hides the list until the next search completes.
            this.SearchResults = null;
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
