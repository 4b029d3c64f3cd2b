/*
 * Holds one hit inside a searched value, as a start index and a length fixed at construction.
 */
namespace Lanmeno.Beltaro.Domain.Search
{
    public class Match
    {
        internal Match(int matchIndex, int matchLength)
        {
            MatchIndex = matchIndex;
            MatchLength = matchLength;
        }

        public int MatchIndex { get; private set; }

        public int MatchLength { get; private set; }
    }
}
