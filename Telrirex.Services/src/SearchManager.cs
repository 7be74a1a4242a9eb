/*
 * Ranks items by prefix matching of search words against the words of each item's name and
 * description. Tokenize lowercases every string and splits it on a fixed set of punctuation and
 * space characters. Search adds one SearchResult for every criterion word that begins a word of an
 * item, then orders the results by MatchScore, highest first.
 */
using Telrirex.Services.Shared.Models;
using GartaDex;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Services
{
    internal static class SearchManager
    {
        public static SearchResults<T> Search<T>(IEnumerable<ISearchResult<T>> searchContext, string criteria)
        {
            SearchResults<T> searchResults = new SearchResults<T>();

            // Blank criteria give no words, so the results are empty.
            foreach (string criterionTerm in SearchManager.Tokenize(criteria))
            {
                foreach (ISearchResult<T> searchResult in searchContext)
                {
                    IEnumerable<string> nameTokens = SearchManager.Tokenize(searchResult.Name);
                    IEnumerable<string> descriptionTokens = SearchManager.Tokenize(searchResult.Description);
                    IEnumerable<string> resultTokens = nameTokens.Concat(descriptionTokens);
                    foreach (string resultToken in resultTokens)
                    {
                        // Each matching word adds a separate entry. For example, the criteria
                        // "Sales-Report" give "sales" and "report", and an item named "Sales by
                        // region" is added once, for "sales".
                        if (resultToken.StartsWith(criterionTerm))
                            searchResults.Add(new SearchResult<T>(searchResult));
                    }
                }
            }

            return new SearchResults<T>(searchResults.OrderByDescending(r => r.MatchScore));
        }

        private static StringCollection Tokenize(string item)
        {
            StringCollection tokens = new StringCollection();

            if (!string.IsNullOrWhiteSpace(item))
            {
                string[] delimiters = new string[] { " ", "_", "-", "/", "\\", "@", "$", "#", ".", "(", ")" };
                // RemoveEmptyEntries drops the gaps left by adjacent delimiters, so "a--b" yields
                // "a" and "b".
                string[] itemTokens = item.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
                tokens.AddRange(itemTokens.Select(term => term.ToLowerInvariant()));
            }

            return tokens;
        }
    }
}
