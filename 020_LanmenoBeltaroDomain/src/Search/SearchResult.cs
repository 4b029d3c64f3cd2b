/*
 * Describes one property value of a domain item that contains the search text, and holds the item
 * only weakly. The display path is built each time it is read. The matches are found lazily
 * through a callback that the searcher supplies.
 */
using Lanmeno.Beltaro.Domain.Helpers;

namespace Lanmeno.Beltaro.Domain.Search
{
    public class SearchResult
    {
        private readonly WeakReference itemReference;
        private readonly string extendedPath;
        private readonly FindNextMatch findNextMatch;

        internal delegate Match FindNextMatch(int startIndex);

        internal SearchResult(DomainItem item, string extendedPath, string propertyName, string propertyValue, FindNextMatch findNextMatch)
        {
            itemReference = new WeakReference(item); // Weak reference to item to prevent the domain tree being held in memory by the collection.
            this.extendedPath = extendedPath;
            PropertyName = propertyName;
            PropertyValue = propertyValue;
            this.findNextMatch = findNextMatch;
        }

        public DomainItem Item => itemReference.Target as DomainItem;

        public string Path
        {
            get
            {
                DomainItem item = Item;
                if (item == null)
                    return "...";
                string settingPrefix = item is Setting ? ResourceIds.Settings + "." : string.Empty;
                // For a process result entry this gives the process's qualified path, then the
                // extended path Result.<display name>. A setting is prefixed with the settings
                // resource text.
                return string.Format("{0}{1}{2}", settingPrefix, item.QualifiedPath.GetDisplayQualifiedPath("."), extendedPath == null ? string.Empty : ("." + extendedPath));
            }
        }

        public string PropertyName { get; private set; }
        public string PropertyValue { get; private set; }

        public IEnumerable<Match> Matches
        {
            get
            {
                // Every enumeration starts again at index 0 and asks the callback for the next hit
                // after the previous one. Example: for the value abcabc and the search bc, it
                // yields index 1, then index 4, and the call from index 6 returns null.
                int startIndex = 0;
                while (true)
                {
                    Match nextMatch = findNextMatch(startIndex);
                    if (nextMatch is null)
                    {
                        break;
                    }
                    yield return nextMatch;
                    // After a zero-length match, startIndex would stay the same and the loop would
                    // repeat forever, so the sequence stops once that match is yielded.
                    if (nextMatch.MatchLength == 0)
                    {
                        break;
                    }
                    startIndex = nextMatch.MatchIndex + nextMatch.MatchLength;
                }
            }
        }
    }
}
