/*
 * Wraps a directory identity for display in a list, and supplies one shared placeholder instance
 * that stands for an empty result. A real entry takes its display name from the identity and uses
 * a hand cursor. The placeholder uses a resource caption, an arrow cursor and has no identity.
 * Equality treats the placeholder as equal only to other placeholders, and compares real entries
 * by identity Name and Domain, ignoring FullName.
 */
using Telrirex.Configuration.Console.Resources;
using GartaDex.DomainManagement;
using System;
using System.Reflection;
using System.Windows.Input;

namespace Telrirex.Configuration.Console.ViewModels
{
    [Obfuscation( Exclude = true )]
    internal class IdentityViewModel : GartaDex.ViewModelBase
    {
        public DomainIdentity Identity { get; }

        private string myFullName;

        public string FullName
        {
            get
            {
                return myFullName;
            }
            set
            {
                if( myFullName != value )
                {
                    myFullName = value;
                    OnPropertyChanged( nameof( FullName ) );
                }
            }
        }


        public Cursor IdentityCursor { get; }

        public bool IsNoResultsModel { get; }

        public IdentityViewModel( DomainIdentity identity )
        {
            // Both checks run before any state is set, and an empty FullName is rejected as well
            // as a null one, so every real entry has a display name.
            if( identity == null ) { throw new ArgumentNullException( nameof( identity ) ); }

            if( string.IsNullOrEmpty( identity.FullName ) ) { throw new ArgumentNullException( "identity.FullName" ); }

            FullName = identity.FullName;
            Identity = identity;
            IdentityCursor = Cursors.Hand;
        }

        private IdentityViewModel()
        {
            FullName = ConsoleResources.AddUsersNoResultsCaption;
            IdentityCursor = Cursors.Arrow;
            IsNoResultsModel = true;
        }

        /// <summary>
        /// One shared placeholder instance, built through the private constructor; it is the only
        /// instance whose Identity is null.
        /// </summary>
        public static IdentityViewModel NoResultsModel { get; } = new IdentityViewModel();

        public override bool Equals( object obj )
        {
            if( obj == null )
                return false;
            if( !(obj is IdentityViewModel compare) )
                return false;
            // Identity is null only on the placeholder, so this check keeps the Name and Domain
            // comparisons below from reading it.
            if( IsNoResultsModel || compare.IsNoResultsModel )
                return IsNoResultsModel == compare.IsNoResultsModel;
            if( Identity.Name != compare.Identity.Name )
                return false;
            if( Identity.Domain != compare.Identity.Domain )
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return IsNoResultsModel.GetHashCode() + Identity?.Name?.GetHashCode() ?? Identity?.Domain?.GetHashCode() ?? 0;
        }
    }
}
