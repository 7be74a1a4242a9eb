/*
 * Prepares a domain picker tree with a single root, and preselects the node whose name matches the
 * current domain, ignoring case.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GartaDex.DomainManagement;

namespace Telrirex.Configuration.Console.ViewModels
{
    internal class SelectDomainViewModel : GartaDex.ViewModelBase
    {
        public ObservableCollection<ActiveDirectoryDomainTree> DomainTree { get; set; }

        private ActiveDirectoryDomainTree mySelectedDomain;

        public ActiveDirectoryDomainTree SelectedDomain
        {
            get
            {
                return mySelectedDomain;
            }
            set
            {
                if( mySelectedDomain != value )
                {
                    mySelectedDomain = value;
                    OnPropertyChanged( nameof( SelectedDomain ) );
                }
            }
        }

        public string CurrentDomain { get; private set; }

        public SelectDomainViewModel( string currentDomain, ActiveDirectoryDomainTree domainTree )
        {
            if( domainTree == null ) { throw new ArgumentNullException( nameof( domainTree ) ); }

            CurrentDomain = currentDomain;

            // The tree is wrapped in a one-item collection so it can be bound as the items source
            // of a tree.
            DomainTree = new ObservableCollection<ActiveDirectoryDomainTree>() { domainTree };

            // The first descendant whose name matches currentDomain is taken. A null or unmatched
            // currentDomain leaves SelectedDomain null and marks nothing. A match is both stored
            // and flagged IsSelected, so the node also shows as highlighted.
            var selectedDomain = domainTree.Descendants().Where( (node) => node.Name.Equals( currentDomain, StringComparison.InvariantCultureIgnoreCase ) ).FirstOrDefault();

            if( null != selectedDomain )
            {
                SelectedDomain = selectedDomain;
                SelectedDomain.IsSelected = true;
            }
        }
    }
}
