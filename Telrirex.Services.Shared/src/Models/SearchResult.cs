/*
 * Wraps a search hit together with a score. Two wrappers are equal when their hits share Id, Name
 * and Description, whatever their MatchScore. This lets SearchResults merge a repeated hit by
 * adding its score to the existing entry.
 */
using System;

namespace Telrirex.Services.Shared.Models
{
    internal class SearchResult<T>
    {
        public ISearchResult<T> Result { get; private set; }
        public int MatchScore { get; set; }

        public SearchResult(ISearchResult<T> result, int matchScore = 1)
        {
            // A null result is rejected. matchScore defaults to 1, so each added hit counts once.
            Result = result ?? throw new ArgumentNullException(nameof(result));
            MatchScore = matchScore;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var result = (SearchResult<T>)obj;

            if (!Result.Id.Equals(result.Result.Id))
            {
                return false;
            }

            if (Result.Name != result.Result.Name)
            {
                return false;
            }

            if (Result.Description != result.Result.Description)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            int hashCode = 0;

            // XOR of the same three fields that Equals compares, so equal results hash alike.
            hashCode ^= Result.Id.GetHashCode();
            hashCode ^= Result.Name.GetHashCode();
            hashCode ^= Result.Description.GetHashCode();

            return hashCode;
        }
    }
}
