using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Search;
using Lanmeno.Beltaro.Sdk.UI.Commands;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmeno.IxnoTo.UI.Controls.SearchControl.ViewModel
{
    /// <summary>
    /// Represents a search result in the view.
    /// </summary>
    class SearchResultModel
    {
        private readonly MainViewController controller;
        private readonly SearchResult searchResult;
        private ICommand goToItemCommand;

        public SearchResultModel(MainViewController controller, SearchResult searchResult)
        {
            this.controller = controller;
            this.searchResult = searchResult;
        }

        /// <summary>
        /// Gets the icon for the item on which the match was made (or its parent if it's a label, service input/output, etc).
        /// </summary>
        public ControlTemplate Icon
        {
            get
            {
                var refItem = ReferenceItem;
                return refItem != null ? controller.UIController.Get(refItem).Icon : null;
            }
        }

        /// <summary>
        /// Gets the item whose property matches the words/phrase used in the search.
        /// </summary>
        public DomainItem ReferenceItem
        {
            get
            {
                // A custom type property is shown under its owner: the grandparent when that is a
                // Process, otherwise the direct parent.
                if (searchResult.Item is CustomTypeProperty)
                {
                    if (searchResult.Item.Parent.Parent is Process)
                        return searchResult.Item.Parent.Parent;
                    else
                        return searchResult.Item.Parent;
                }
                return searchResult.Item;
            }
        }

        /// <summary>
        /// Gets the path of the item with the matched property.
        /// </summary>
        public string Path => searchResult.Path;

        /// <summary>
        /// Gets the name of the property that was matched.
        /// </summary>
        public string PropertyName => searchResult.PropertyName;

        /// <summary>
        /// Gets the value of the property that was matched (a matched phrase will not be formatted until later).
        /// </summary>
        public string PropertyValue => searchResult.PropertyValue;

        /// <summary>
        /// Splits the property value into segments that alternate between non-matching and matching words/phrases.
        /// Can be used to render a search result with the matching parts formatted differently.
        /// </summary>
        public IEnumerable<string> TextParts
        {
            get
            {
                var startIndex = 0;

                foreach (var nextMatch in searchResult.Matches)
                {
                    // Matches must be ordered by MatchIndex and must not overlap, or the
                    // plain-piece length goes negative. An empty plain piece is still yielded when
                    // a match starts at startIndex, so the pieces always alternate plain, matched,
                    // plain. For example, "abcdef" with a match at 2 of length 2 gives "ab", "cd",
                    // "ef", and a match at 0 gives "", "ab", "cdef".
                    yield return PropertyValue.Substring(startIndex, nextMatch.MatchIndex - startIndex);
                    yield return PropertyValue.Substring(nextMatch.MatchIndex, nextMatch.MatchLength);

                    startIndex = nextMatch.MatchIndex + nextMatch.MatchLength;
                }

                // The trailing plain piece is left out when the last match reaches the end. With
                // no matches the whole value is the only piece, and an empty value yields nothing.
                if (startIndex < PropertyValue.Length)
                    yield return PropertyValue.Substring(startIndex);
            }
        }

        /// <summary>
        /// Gets a command that will select the item which the match was made on in the IxnoTo UI.
        /// </summary>
        public ICommand GoToItemCommand => goToItemCommand ??= new DelegateCommand(GoToItem);

        /// <summary>
        /// Selects the item which the match was made on in the IxnoTo UI.
        /// </summary>
        private void GoToItem()
        {
            var refItem = ReferenceItem;
            // Items with no Solution among their ancestors are not selected.
            if (IsInSolution(refItem)) controller.SelectItem(refItem);
        }

        /// <summary>
        /// Determines whether the given item is contained within a solution.
        /// </summary>
        /// <param name="item">Domain item.</param>
        /// <returns>True if the item is contained within a solution, otherwise false.</returns>
        private static bool IsInSolution(DomainItem item)
        {
            while (item != null && item is not Solution) item = item.Parent;
            return item is Solution;
        }
    }
}
