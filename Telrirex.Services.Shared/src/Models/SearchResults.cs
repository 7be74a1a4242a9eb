using System.Collections.Generic;
using GartaDex;

namespace Telrirex.Services.Shared.Models
{
    /// <summary>
    /// Equal results are merged by adding their scores, and the list stays sorted by score, highest
    /// first.
    /// </summary>
    internal class SearchResults<T> : CollectionBase<SearchResult<T>>
    {
        #region Constructors

        public SearchResults()
        { }

        public SearchResults(IEnumerable<SearchResult<T>> items)
            : base(items)
        { }

        #endregion

        #region Overrides

        public override void Add(SearchResult<T> item)
        {
            if (Contains(item))
            {
                var resultIndex = IndexOf(item);
                // This adds to the stored item and leaves the incoming object out of the list.
                this[resultIndex].MatchScore += item.MatchScore;
            }
            else
            {
                base.Add(item);
            }

            //sort list by higehst match score so that when the collection is trimmed to the page size, higher match scores get priority
            List.Sort((x, y) => y.MatchScore.CompareTo(x.MatchScore));
        }

        #endregion
    }
}
