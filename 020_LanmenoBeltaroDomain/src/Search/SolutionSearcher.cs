/*
 * Performs a case-insensitive text search over every item in a solution. The outer class walks the
 * descendants and decides which values to inspect for each kind of item. The nested
 * SearchOperation holds the search text and the growing result list. It also does the recursive
 * matching that turns any value into searchable strings. The public Search creates a fresh
 * operation on every call, so results never carry over between searches.
 */
using System.Collections;
using System.Reflection;
using Lanmeno.Beltaro.Domain.Extensions;

namespace Lanmeno.Beltaro.Domain.Search
{
    public class SolutionSearcher
    {
        private readonly Solution solution;

        public SolutionSearcher(Solution solution)
        {
            this.solution = solution;
        }

        public List<SearchResult> Search(string searchString)
        {
            SearchOperation searchOperation = new SearchOperation(searchString);
            Search(searchOperation);
            return searchOperation.SearchResults;
        }

        private void Search(SearchOperation searchOperation)
        {
            foreach (DomainItem descendant in solution.GetDescendants())
            {
                // Service events and execution paths are skipped completely; not even their names
                // are searched.
                if (descendant is ServiceEvent || descendant is ExecutionPath)
                    continue;

                searchOperation.Match(descendant, nameof(DomainItem.Name), descendant.Name);

                switch (descendant)
                {
                    case Setting setting:
                        searchOperation.Match(descendant, nameof(Setting.Value), setting.Value);
                        break;
                    case Process process:
                        // Parameters and results are searched only when they are custom-property
                        // types, and then only the display names of their properties. The extended
                        // paths Parameters.<name> and Result.<name> tell the two apart.
                        if (process.Parameters.IsCustomPropertiesType())
                        {
                            foreach (var parameter in process.Parameters.GetProperties())
                            {
                                searchOperation.Match(process, $"{nameof(Process.Parameters)}.{parameter.DisplayName}", nameof(parameter.Name), parameter.DisplayName);
                            }
                        }
                        if (!process.Result.IsCustomPropertiesType())
                            continue;
                        foreach (var result in process.Result.GetProperties())
                        {
                            searchOperation.Match(process, $"{nameof(Process.Result)}.{result.DisplayName}", nameof(result.Name), result.DisplayName);
                        }
                        break;
                    case Function function:
                        // Function and service values are read from a designer created with null,
                        // which exposes each property under its display name.
                        foreach (var property in function.CreateDesigner(null).Properties.Values)
                        {
                            searchOperation.Match(descendant, property.DisplayName, property.Value);
                        }
                        break;
                    case Service service:
                        var designer = service.CreateDesigner(null);
                        foreach (var property in designer.Properties.Values)
                        {
                            searchOperation.Match(descendant, property.DisplayName, property.Value);
                        }
                        break;
                }
            }
        }

        class SearchOperation
        {
            private readonly string searchString;

            public List<SearchResult> SearchResults { get; } = [];

            public SearchOperation(string searchString)
            {
                this.searchString = searchString;
            }

            public void Match(DomainItem item, string propertyName, object propertyValue)
            {
                Match(item, null, propertyName, propertyValue);
            }

            public void Match(DomainItem item, string extendedPath, string propertyName, object propertyValue)
            {
                if (propertyValue is null)
                    return;

                // A value is treated as a leaf when its runtime type overrides ToString anywhere
                // below object, as string and int do. This check comes before the IEnumerable
                // test, so a string is searched whole and not character by character.
                if (propertyValue.GetType().GetMethod(nameof(ToString), Type.EmptyTypes)?.DeclaringType != typeof(object))
                {
                    //This is a leaf node, do the actual search
                    string valueString = propertyValue.ToString();

                    if (GetMatchIndex(valueString, searchString) != -1)
                    {
                        // The closure captures the value string and the search text, so
                        // SearchResult can find every later hit on demand. Each Match takes its
                        // length from the search text.
                        SearchResults.Add(new SearchResult(item, extendedPath, propertyName, valueString,
                            startIndex => GetMatchIndex(valueString, searchString, startIndex) is int matchIndex and >= 0 ? new Match(matchIndex, searchString.Length) : default));
                    }
                }
                else
                {
                    //This needs to be unpacked...
                    if (propertyValue is IEnumerable sourceList)
                    {
                        // Each element is searched under the same item, path and property name, so
                        // a hit inside a list is reported against the property that holds the
                        // list.
                        foreach (var item2 in sourceList)
                        {
                            Match(item, extendedPath, propertyName, item2);
                        }
                    }
                    else
                    {
                        //...or it is a class whose properties likely need searching.
                        foreach (PropertyInfo propertyInfo in propertyValue.GetType().GetProperties())
                        {
                            // Every public property of a plain object is unpacked the same way,
                            // and any hit is again reported under the outer property name.
                            Match(item, extendedPath, propertyName, propertyInfo.GetValue(propertyValue));
                        }
                    }
                }
            }

            private static int GetMatchIndex(string valueString, string searchString, int startIndex = 0)
            {
                // The search uses the invariant culture and ignores case. An empty search string
                // matches at startIndex in every leaf; a null one makes IndexOf throw
                // ArgumentNullException.
                return valueString.IndexOf(searchString, startIndex, StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }
}
