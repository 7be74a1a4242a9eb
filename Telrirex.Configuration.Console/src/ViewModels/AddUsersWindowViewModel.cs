/*
 * Runs an add-users dialog. Setting SearchText clears SearchResults and refills them from a
 * directory search, limited to SelectedDomain when one is set. Picking a result adds it to
 * SelectedIdentities if it is not already there, then resets the search text, which empties the
 * results again. SelectedDomain is loaded on first read from the root domain and becomes an empty
 * string if that lookup throws, which hides the domain through DomainVisibility. Each state change
 * raises property notifications so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GartaDex;
using GartaDex.DomainManagement;

namespace Telrirex.Configuration.Console.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class AddUsersWindowViewModel : ViewModelBase
    {
        private string mySearchText;

        public ObservableCollection<IdentityViewModel> SearchResults { get; } =
            new ObservableCollection<IdentityViewModel>();

        public ObservableCollection<IdentityViewModel> SelectedIdentities { get; } =
            new ObservableCollection<IdentityViewModel>();

        private string mySelectedDomain;

        public string SelectedDomain
        {
            get
            {
                // Runs at most once: a failed lookup stores "" rather than null, so it is never
                // retried.
                if (mySelectedDomain == null)
                {
                    try
                    {
                        var searcher = new JetActiveDirectorySearcher();
                        mySelectedDomain = searcher.GetRootAdDomain();
                    }
                    catch (Exception)
                    {
                        mySelectedDomain = "";
                    }

                    // The getter raises notifications itself because the value changed during a
                    // read, and DomainVisibility is derived from it.
                    OnPropertyChanged(nameof(SelectedDomain));
                    OnPropertyChanged(nameof(DomainVisibility));
                }

                return mySelectedDomain;
            }
            set
            {
                if (mySelectedDomain != value)
                {
                    mySelectedDomain = value;
                    OnPropertyChanged(nameof(SelectedDomain));
                }
            }
        }

        public string SearchText
        {
            get { return mySearchText; }
            set
            {
                if (mySearchText != value)
                {
                    mySearchText = value;
                    // The search runs before SearchText is announced; null or empty text only
                    // clears the results.
                    Search(mySearchText);
                    OnPropertyChanged(nameof(SearchText));
                }
            }
        }

        public bool ResultsVisibility => SearchResults.Any();

        public bool DomainVisibility => !string.IsNullOrEmpty(SelectedDomain);

        public void ClearSearchResults()
        {
            // This goes through the setter, so it clears the results only when the text was not
            // already null; otherwise the setter does nothing.
            SearchText = null;
        }

        public void RemoveResult(IdentityViewModel identity)
        {
            SelectedIdentities.Remove(identity);
            OnPropertyChanged(nameof(SelectedIdentities));
        }

        public void SelectResult(IdentityViewModel identity)
        {
            // The Contains check keeps duplicates out, but the notification is raised even when
            // nothing was added.
            if (!SelectedIdentities.Contains(identity))
                SelectedIdentities.Add(identity);
            OnPropertyChanged(nameof(SelectedIdentities));

            ClearSearchResults();
        }

        private void Search(string searchText)
        {
            SearchResults.Clear();
            if (!string.IsNullOrEmpty(searchText))
            {
                var results = GetSearchResults(searchText);
                // With no matches, a single NoResultsModel placeholder is added, so for text like
                // "zz" the list holds one entry and ResultsVisibility stays true.
                if (results.Any())
                {
                    SearchResults.AddRange(results.Select(r => new IdentityViewModel(r)));
                }
                else
                {
                    SearchResults.Add(IdentityViewModel.NoResultsModel);
                }
            }

            OnPropertyChanged(nameof(SearchResults));
            OnPropertyChanged(nameof(ResultsVisibility));
        }

        private IList<DomainIdentity> GetSearchResults(string searchText)
        {
            // The using declaration disposes the searcher after the result is returned.
            using var searcher = new JetActiveDirectorySearcher();
            // This reads the field, not the property, so it never starts the root-domain lookup; a
            // domain that is still null gives an unscoped search.
            return string.IsNullOrEmpty(mySelectedDomain)
                ? searcher.Search(searchText)
                : searcher.Search(searchText, mySelectedDomain);
        }
    }
}
